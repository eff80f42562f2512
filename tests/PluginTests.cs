/*
 * Exercises the plug-in through its host interfaces: COM registration keys, self-description and
 * the device list, the licence refusal, the Device class on its own, live capture into a host
 * window, a live timeout, and the debug trace switch. PluginTestBase sets the LSCAN_DEVICES and
 * LSCAN_PLATEN environment variables and writes a 64x48 platen file before each test. Afterwards
 * it deletes that file and the second device's config key. BehindLicence builds a Plugin and sets
 * its private fields by reflection, so tests can reach capture without passing the licence check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CalveRio.EPIBuilder.EPICapi3digIDIWS;
using CalveRio.EPIBuilder.Livescan;
using EPIBUILDER;
using EPIUtils;
using Microsoft.Win32;
using Xunit;

// The plug-in as its host uses it. The licence check refuses (its stand-in always does): what
// lies behind it starts from the state that InitDevice leaves after the check.
public abstract class PluginTestBase : IDisposable
{
    /// <summary>
    /// The second of the two listed devices; its name carries the Make2 ModelB info the tests read
    /// back.
    /// </summary>
    internal const string Device2 = "i3 digID (Make2 ModelB - 2)";
    /// <summary>
    /// Each test instance gets its own temporary platen file, which Dispose deletes.
    /// </summary>
    protected readonly string platen = Path.GetTempFileName();
    /// <summary>
    /// Filled by HostCallback with one "event info" string per callback, in the order they arrive.
    /// </summary>
    internal readonly List<string> Events = new List<string>();

    internal class HostCallback : IEPICaptureCallback2
    {
        readonly List<string> events;
        public HostCallback(List<string> events) { this.events = events; }
        public void CaptureEvent(EPIEvent e) { events.Add(e.Event + " " + e.Info); }
    }

    protected PluginTestBase()
    {
        // Environment variables are process-wide. Tests that clear LSCAN_PLATEN rely on the next
        // constructor setting it again.
        Environment.SetEnvironmentVariable("LSCAN_DEVICES", LiveScanTests.Devices);
        Environment.SetEnvironmentVariable("LSCAN_PLATEN", platen);
        // The returned object is disposed at once; only the written file is needed.
        LiveScanTests.WritePlaten(platen, 64, 48).Dispose();
    }

    public void Dispose()
    {
        File.Delete(platen);
        // Removes settings for Device2 that configure or a dialog wrote; false makes a missing key
        // harmless.
        Registry.CurrentUser.DeleteSubKeyTree(LivescanSettingsTests.Profiles + Plugin.ShortName + ";" + Device2, false);
    }

    static void Set(object o, string field, object value)
    {
        // Looks up private instance fields only.
        FieldInfo f = o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
        // A string given for an enum field is parsed by name, so a mode can be passed as text.
        f.SetValue(o, f.FieldType.IsEnum && value is string ? Enum.Parse(f.FieldType, (string)value) : value);
    }

    internal static T Get<T>(object o, string field)
    {
        return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    // InitDevice's work after CheckLicense, as it does it.
    internal static Plugin BehindLicence(string deviceName, int hWnd, IEPICaptureCallback callback, Action<EPIConfig, string> configure = null)
    {
        var plugin = new Plugin();
        // Same key form the settings tests use: short name, ';', device name.
        string key = Plugin.ShortName + ";" + deviceName;
        // configure writes the store before LoadSettings, so its values are the ones the plug-in
        // loads.
        configure?.Invoke(new EPIConfigClass { BaseKey = @"Profiles\Plug-ins" }, key);
        Set(plugin, "DeviceName", deviceName);
        Get<LivescanSettings>(plugin, "Settings").LoadSettings(key);
        Set(plugin, "CaptureCallback", callback);
        // Clears any images held from earlier use.
        Get<FingerprintImages>(plugin, "Images").DeleteImages();
        // With hWnd 0 the setup stops here, in the state CaptureUI starts from. A window handle
        // goes on to open the device and enter live mode.
        if (hWnd != 0)
        {
            // The flag is set before the device opens, and WaitForInitialization is called
            // afterwards, before the handle and mode are set.
            Set(plugin, "InitializationRunning", true);
            Get<Device>(plugin, "Device").InitDevice(deviceName, Get<LivescanSettings>(plugin, "Settings"));
            plugin.GetType().GetMethod("WaitForInitialization", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(plugin, null);
            Set(plugin, "CaptureHwnd", new IntPtr(hWnd));
            Set(plugin, "CurrentMode", "live");
        }
        return plugin;
    }
}

public class PluginTests : PluginTestBase
{
    [Fact]
    public void RegistrationWritesAndRemovesTheCaptureDeviceKey()
    {
        // The registration key is named after the Plugin class's GUID in braces, under the local
        // machine hive.
        string key = @"SOFTWARE\CalveRio Systems\EPIBUILDER\6\CaptureDevices\{" + typeof(Plugin).GUID + "}";
        Plugin.RegisterFunction(typeof(Plugin));
        Assert.Equal("EPICAPUI_I3LiveScan", Registry.LocalMachine.OpenSubKey(key).GetValue("Name"));
        Plugin.UnregisterFunction(typeof(Plugin));
        Assert.Null(Registry.LocalMachine.OpenSubKey(key));
        // Unregistering again when the key is already gone must not throw.
        Plugin.UnregisterFunction(typeof(Plugin));
    }

    [Fact]
    public void DriverDescribesItselfAndItsDevices()
    {
        IEPICaptureDriver driver = new Plugin();
        var loaded = (IEPICaptureDriverLoaded)driver;
        Assert.Equal("CalveRio Systems i3 digID (FENVOZO API)", driver.DriverName);
        Assert.Equal("EPICAPUI_I3LiveScan", driver.DriverNameShort);
        Assert.Equal("EPICapi3digIDIWS.dll", loaded.get_About(EPICapAbout.epiCapAboutDriverName));
        Assert.Equal("6.9.91.0", loaded.get_About(EPICapAbout.epiCapAboutDriverVersion));
        Assert.Equal("CalveRio Systems", loaded.get_About(EPICapAbout.epiCapAboutCompany));
        Assert.True(loaded.get_IsDriverCapable(0, EPIDriverCapabilities.epiDevCapFingerWithAutoCapture));
        Assert.False(loaded.get_IsDriverCapable(0, EPIDriverCapabilities.epiDevCapMultipleFingers));
        Assert.False(loaded.get_IsDriverCapable(0, EPIDriverCapabilities.epiDevCapLiveVideo));
        // 0x80004001 is the COM E_NOTIMPL HRESULT, thrown for features the driver lacks.
        Assert.Equal(unchecked((int)0x80004001), Assert.Throws<COMException>(() => driver.CameraZoomIn(0, 1)).ErrorCode);
        Assert.Equal(unchecked((int)0x80004001), Assert.Throws<COMException>(() => loaded.get_CanReturnImageFormats(0)).ErrorCode);

        // The two devices come from the LSCAN_DEVICES list set in the constructor.
        Assert.Equal(2, driver.DeviceCount);
        Assert.Equal("i3 digID (Make1 ModelA)", driver.get_DeviceName(0));
        Assert.Equal(Device2, driver.get_DeviceName(1));
        // No device has been opened, so there is no device info.
        Assert.Null(driver.DeviceInfo);
    }

    [Fact]
    public void LicenceRefusesInitDeviceAndConfigureUI()
    {
        const string Installed = @"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed";
        object location = Registry.GetValue(Installed, "Location", null);
        // The install location is replaced with the temp folder while both calls are checked, and
        // restored in finally.
        Registry.SetValue(Installed, "Location", Path.GetTempPath());
        try
        {
            IEPICaptureDriver driver = new Plugin();
            Assert.Throws<COMException>(() => driver.InitDevice(Device2, 1, new HostCallback(Events)));
            Assert.Throws<COMException>(() => driver.ConfigureUI(Device2, 0, "Settings", 0, EPICapUserLevel.epiCapUserLevelAdmin));
            Assert.Null(driver.DeviceInfo);
        }
        finally
        {
            // If the value did not exist before, it is deleted rather than set.
            if (location == null)
                Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed", true).DeleteValue("Location");
            else
                Registry.SetValue(Installed, "Location", location);
        }
    }

    [Fact]
    public void DeviceOpensCapturesAndStops()
    {
        var settings = new LivescanSettings();
        // Nothing is saved under this key, so default settings are used.
        settings.LoadSettings("device test");
        var device = new Device();
        var initialized = new ManualResetEvent(false);
        var captured = new ManualResetEvent(false);
        var errors = new List<string>();
        int frames = 0;
        Size size = Size.Empty;
        // Handlers are attached before opening, so no event is missed.
        device.Initialized += () => initialized.Set();
        device.LiveImage += image => frames++;
        device.ImageCaptured += (image, ok, message) => { size = image.Size; captured.Set(); };
        device.Error += errors.Add;

        // An unknown name throws at once.
        var error = Assert.Throws<Exception>(() => device.InitDevice("no such device", settings));
        Assert.Equal("Unable to find device '{0}'", error.Message);

        device.InitDevice(Device2, settings);
        device.InitDevice(Device2, settings); // again while the first open is pending: no second set of handlers
        Assert.True(initialized.WaitOne(5000));
        // A short pause before device info is read.
        Thread.Sleep(300);
        Assert.Equal("Make2 ModelB", device.DeviceInfo.DeviceInfo.Info);
        Assert.Equal("S2", device.DeviceInfo.DeviceInfo.Version);
        Assert.Equal("CAM-1.0,DS-1.0", device.DeviceInfo.DeviceInfo.SoftwareVersion);

        device.StartCapture(EPIFingerImageType.FingerRightFourSlap, 4);
        Assert.True(captured.WaitOne(5000));
        Assert.Equal(3, frames);
        // The captured size matches the 64x48 platen written in the constructor, after three live
        // frames.
        Assert.Equal(new Size(64, 48), size);
        // A palm type is refused with CaptureTypeException.
        Assert.Throws<CaptureTypeException>(() => device.StartCapture(EPIFingerImageType.PalmRightLower, 0));

        // A blank platen: the capture waits; on demand it captures, and a stop is a cancel.
        Environment.SetEnvironmentVariable("LSCAN_PLATEN", null);
        // Reset so the wait below sees only the next capture.
        captured.Reset();
        device.StartCapture(EPIFingerImageType.FingerRightThumbRoll, 1);
        // 400 ms with nothing captured shows that the capture is waiting.
        Assert.False(captured.WaitOne(400));
        // CaptureImage takes the capture on demand, without waiting for a print.
        device.CaptureImage();
        Assert.True(captured.WaitOne(5000));
        device.StartCapture(EPIFingerImageType.FingerRightThumbRoll, 1);
        device.StopCapture();
        // Stopping reports exactly one error through the Error event; the earlier captures
        // reported none.
        Assert.Equal(new[] { "Capture canceled" }, errors);
        device.CloseDevice();
    }

    [Fact]
    public void LiveCaptureDrawsIntoTheHostWindowAndHandsOverTheImages()
    {
        // A real, shown form supplies the handle that BehindLicence uses to enter live mode.
        using (var window = new Form { ClientSize = new Size(200, 100) })
        {
            window.Show();
            Plugin plugin = BehindLicence(Device2, window.Handle.ToInt32(), new HostCallback(Events));
            IEPICaptureDriver driver = plugin;
            Assert.Equal("Make2 ModelB", driver.DeviceInfo.Info);

            driver.DriverExtraData = "RS,LS";
            // Each Capture takes the next type from the list. The first call raises start and end
            // events for the right slap, in the order asserted below.
            driver.Capture(0);
            var slap = EPIFingerImageType.FingerRightFourSlap;
            Assert.Equal(new[] { "epievStartFingerCapture " + slap, "epievStartImageCapture " + slap,
                "epievEndImageCapture " + slap, "epievEndFingerCapture " + slap }, Events);
            driver.Capture(0);

            // In live mode index 0 is the last capture's image, 1 its information.
            var image = (IGAImage)driver.GetImage(0, 0);
            int width, height;
            image.GetSize(out width, out height);
            Assert.Equal(new Size(64, 48), new Size(width, height));
            var info = (IEPIFingerImageInfo)driver.GetImage(0, 1);
            Assert.Equal(EPIFingerImageType.FingerLeftFourSlap, info.ImageType);
            Assert.Equal(EPIImageStatus.epiisOK, info.ImageStatus);
            // Index 2 is past the pair and gives EOF, while a negative index throws
            // IndexOutOfRangeException.
            Assert.Equal((int)EpiCapError.epiCapErrorEOF, Assert.Throws<COMException>(() => driver.GetImage(0, 2)).ErrorCode);
            Assert.Throws<IndexOutOfRangeException>(() => driver.GetImage(0, -1));
            driver.CloseDevice(0);
            // After CloseDevice, Capture throws.
            Assert.Throws<Exception>(() => driver.Capture(0));
        }
    }

    [Fact]
    public void LiveCaptureTimesOutWithNothingOnThePlaten()
    {
        // A blank platen, so the live capture never gets a print.
        Environment.SetEnvironmentVariable("LSCAN_PLATEN", null);
        using (var window = new Form())
        {
            window.Show();
            IEPICaptureDriver driver = BehindLicence(Device2, window.Handle.ToInt32(), new HostCallback(Events),
                (config, key) => config.SetIntValue(key, "CaptureTimeout", 1));
            driver.DriverExtraData = "RIS,RMS";
            // The timeout comes out as a plain Exception, with the general capture prefix followed
            // by the timeout text.
            var error = Assert.Throws<Exception>(() => driver.Capture(0));
            Assert.Equal("An error occurred during image capture\n\nImpression request timed out, please try again!", error.Message);

            // The next capture, with a finger on the platen, is not failed by the timed-out one's cancel.
            Environment.SetEnvironmentVariable("LSCAN_PLATEN", platen);
            driver.Capture(0);
            driver.CloseDevice(0);
        }
    }

    [Fact]
    public void DebugTraceGoesOutOnlyWhenTheRegistryFlagIsSet()
    {
        // The per-user Debug key; a value named like the log turns that log on.
        const string Debug = @"HKEY_CURRENT_USER\Software\CalveRio Systems\EPIBUILDER\6\Debug";
        var console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            // Written before the flag exists, so nothing is printed.
            new EPIDebugLog("EPICaptureTraceLog").Write("quiet {0}", 1);
            Registry.SetValue(Debug, "EPICaptureTraceLog", 1);
            // A fresh instance made after the flag is set writes to the console.
            new EPIDebugLog("EPICaptureTraceLog").Write("traced {0}", 2);
        }
        finally
        {
            Console.SetOut(console);
            // Removes the flag so later runs start quiet.
            Registry.CurrentUser.OpenSubKey(@"Software\CalveRio Systems\EPIBUILDER\6\Debug", true).DeleteValue("EPICaptureTraceLog");
        }
        // Only the second call appears, formatted and ending with a newline.
        Assert.Equal("traced 2" + Environment.NewLine, output.ToString());
    }
}
