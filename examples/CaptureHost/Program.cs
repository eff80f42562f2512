/*
 * Command-line host that loads a capture plug-in assembly, writes or removes its COM class
 * registration, and then drives the plug-in's driver object to list devices, open its settings
 * dialog or capture images to BMP files. Main fills in an installation-location registry value
 * when none is set, then dispatches on the first argument. Every driver-using verb goes through
 * Driver, which takes the CLSID of the first registered capture device and reads back the
 * InprocServer32 Class and CodeBase values that Register writes, so registration has to come
 * first. Capture pulls its results through Save until the plug-in reports EOF.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using EPIBUILDER;
using EPIWinAPI;
using Microsoft.Win32;

// Does the host's part for a capture plug-in, and no more (EPI Builder's, and regasm's):
//   register | unregister                regasm: the COM class's registration, and its register function
//   devices                              the registered capture devices, their drivers and devices
//   capture <device> <list> <outdir>     live capture into the host window
//   captureui <device> <list> <outdir>   the plug-in's capture dialog
//   configure <device>                   the plug-in's settings dialog
static class Program
{
    /// <summary>
    /// Each subkey name under this key is a device's CLSID; Driver uses only the first one and
    /// prints that subkey's Name value.
    /// </summary>
    const string CaptureDevices = @"SOFTWARE\CalveRio Systems\EPIBUILDER\6\CaptureDevices";
    /// <summary>
    /// Register looks for this file beside the executable, not on the search path.
    /// </summary>
    const string PlugIn = "EPICapi3digIDIWS.dll";

    // The host's callback: prints each capture event.
    class HostCallback : IEPICaptureCallback2
    {
        /// <summary>
        /// The plug-in calls this for each event once InitDevice in Capture has been given an
        /// instance.
        /// </summary>
        public void CaptureEvent(EPIEvent e)
        {
            Console.WriteLine("event: {0} {1}", e.Event, e.Info);
        }
    }

    [STAThread]
    static int Main(string[] args)
    {
        // With no arguments the verb is empty, so no case matches and the program prints the usage
        // text and returns 2.
        string verb = args.Length > 0 ? args[0] : "";
        try
        {
            // EPI Builder's installation records where it lives (its licence files are there).
            const string Installed = @"HKEY_LOCAL_MACHINE\SOFTWARE\CalveRio Systems\EPIBUILDER\6\Installed";
            // The value is written only when it is absent, so an existing location is left alone;
            // otherwise it becomes this program's own directory.
            if (Registry.GetValue(Installed, "Location", null) == null)
                Registry.SetValue(Installed, "Location", AppDomain.CurrentDomain.BaseDirectory);
            switch (verb)
            {
                case "register":
                case "unregister":
                    Register(verb == "register");
                    return 0;
                case "devices":
                    Devices();
                    return 0;
                case "capture":
                case "captureui":
                    // Too few arguments leaves the switch through break and reaches the usage
                    // message instead of indexing past the array.
                    if (args.Length < 4)
                        break;
                    Capture(args[1], args[2], args[3], verb == "captureui");
                    return 0;
                case "configure":
                    if (args.Length < 2)
                        break;
                    // The driver is created only to open its settings dialog for the named device,
                    // with no parent window (0) and the admin user level; the loaded interface is
                    // discarded.
                    Driver(out IEPICaptureDriverLoaded _).ConfigureUI(args[1], 0, "Settings", 0, EPICapUserLevel.epiCapUserLevelAdmin);
                    return 0;
            }
            // Reached by an unknown verb or a verb with too few arguments. Exit code 2 marks a
            // usage error, and 1 marks a failure.
            Console.Error.WriteLine("usage: CaptureHost register | unregister | devices | capture|captureui <device> <list> <outdir> | configure <device>");
            return 2;
        }
        catch (Exception ex)
        {
            // Any failure, such as a missing device, a COM error or a missing plug-in file, is
            // printed after the verb and returns 1.
            Console.Error.WriteLine("{0}: {1}", verb, ex.Message);
            return 1;
        }
    }

    // regasm's part: the class's CLSID entry, then its ComRegisterFunction (or the reverse).
    static void Register(bool register)
    {
        Assembly assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, PlugIn));
        // Only exported types that carry ProgIdAttribute are registered; all other types are
        // skipped.
        foreach (Type type in assembly.GetExportedTypes().Where(t => t.IsDefined(typeof(ProgIdAttribute), false)))
        {
            // Guid's default text has no braces, so they are added here to form a key name such as
            // CLSID\{xxxxxxxx-...}.
            string clsid = @"CLSID\{" + type.GUID + "}";
            Type attribute = register ? typeof(ComRegisterFunctionAttribute) : typeof(ComUnregisterFunctionAttribute);
            // Looks among public and non-public static methods for the first one marked with the
            // register or unregister attribute; function stays null when there is none.
            MethodInfo function = type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static)
                .FirstOrDefault(m => m.IsDefined(attribute, false));
            if (register)
            {
                // Class and CodeBase are the two values Driver reads to create the object by
                // reflection.
                using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(clsid + @"\InprocServer32"))
                {
                    key.SetValue("Class", type.FullName);
                    key.SetValue("CodeBase", assembly.Location);
                }
            }
            else
            {
                // Passing false means a key that is already gone does not throw, so unregistering
                // twice still succeeds.
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
            }
            // The order matters: on register the CLSID key already exists when the function runs,
            // and on unregister it has already been removed. The function receives the Type, as
            // regasm passes it.
            if (function != null)
                function.Invoke(null, new object[] { type });
            // The doubled braces print literal braces around the GUID.
            Console.WriteLine("{0} {1} {{{2}}}", register ? "registered" : "unregistered", type.FullName, type.GUID);
        }
    }

    // COM's part: the class of the first registered capture device, made from its CLSID entry.
    static IEPICaptureDriver Driver(out IEPICaptureDriverLoaded loaded)
    {
        // OpenSubKey gives null when the key is absent; the next line turns that into "no capture
        // device".
        using (RegistryKey devices = Registry.LocalMachine.OpenSubKey(CaptureDevices))
        {
            // Only the first subkey name is used, so with several devices registered the others
            // are never reached.
            string clsid = devices == null ? null : devices.GetSubKeyNames().FirstOrDefault();
            if (clsid == null)
                throw new InvalidOperationException("no capture device is registered");
            Console.WriteLine("capture device {0}: {1}", clsid, devices.OpenSubKey(clsid).GetValue("Name"));
            using (RegistryKey server = Registry.ClassesRoot.OpenSubKey(@"CLSID\" + clsid + @"\InprocServer32"))
            {
                // Passing true makes GetType throw when the class name is not found, instead of
                // returning null.
                Type type = Assembly.LoadFrom((string)server.GetValue("CodeBase")).GetType((string)server.GetValue("Class"), true);
                object driver = Activator.CreateInstance(type);
                // One object is cast to both interfaces; either cast throws InvalidCastException
                // if the class lacks that interface.
                loaded = (IEPICaptureDriverLoaded)driver;
                return (IEPICaptureDriver)driver;
            }
        }
    }

    static void Devices()
    {
        IEPICaptureDriverLoaded loaded;
        IEPICaptureDriver driver = Driver(out loaded);
        Console.WriteLine("driver: {0} ({1})", driver.DriverName, driver.DriverNameShort);
        Console.WriteLine("about: {0} {1}, {2}", loaded.get_About(EPICapAbout.epiCapAboutDriverName),
            loaded.get_About(EPICapAbout.epiCapAboutDriverVersion), loaded.get_About(EPICapAbout.epiCapAboutCompany));
        // Three capabilities are queried, all for device index 0.
        foreach (EPIDriverCapabilities cap in new[] { EPIDriverCapabilities.epiDevCapFingerAndPalm,
            EPIDriverCapabilities.epiDevCapFingerWithAutoCapture, EPIDriverCapabilities.epiDevCapLiveVideo })
            Console.WriteLine("capable of {0}: {1}", cap, loaded.get_IsDriverCapable(0, cap));
        int count = driver.DeviceCount;
        Console.WriteLine("{0} device(s)", count);
        for (int i = 0; i < count; i++)
            Console.WriteLine("  {0}: {1}", i, driver.get_DeviceName(i));
    }

    static void Capture(string device, string list, string outdir, bool dialog)
    {
        IEPICaptureDriverLoaded loaded;
        IEPICaptureDriver driver = Driver(out loaded);
        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(outdir);
        using (Form window = new Form { Text = "EPI Builder capture", ClientSize = new System.Drawing.Size(400, 400) })
        {
            window.Show();
            // In dialog mode no window handle (0) is passed. Otherwise the form's handle is
            // narrowed to int, because the interface takes int.
            driver.InitDevice(device, dialog ? 0 : window.Handle.ToInt32(), new HostCallback());
            // The comma-separated capture list is handed to the driver unchanged as its extra
            // data.
            driver.DriverExtraData = list;
            if (dialog)
            {
                // Results are then read from index 0 upward. Because n equals the index, an image
                // at index 2 is saved as image2.bmp.
                driver.CaptureUI(0, 0, "Capture", false);
                // The images come first, then their information, until the plug-in says EOF.
                for (int i = 0; Save(driver, i, outdir, i); i++) { }
            }
            else
            {
                // In live mode, index 0 is the last capture's image and 1 its information.
                for (int n = 0; n < list.Split(',').Length; n++)
                {
                    // There is one capture per list entry: "RS,LS,TTS" gives 3 captures. An empty
                    // list still gives 1, because Split returns one empty element.
                    driver.Capture(0);
                    Save(driver, 0, outdir, n);
                    Save(driver, 1, outdir, n);
                }
                // CloseDevice is called only on the live-capture path.
                driver.CloseDevice(0);
            }
        }
    }

    // Saves the plug-in's image at index as outdir/imageN.bmp, or prints its information; false at EOF.
    static bool Save(IEPICaptureDriver driver, int index, string outdir, int n)
    {
        object item;
        try
        {
            // Reads from device 0 only. Only the EOF COM error ends the loop; any other error goes
            // up to Main.
            item = driver.GetImage(0, index);
        }
        catch (COMException ex) when (ex.ErrorCode == (int)EpiCapError.epiCapErrorEOF)
        {
            return false;
        }
        // An item that is neither an image nor information is ignored, but Save still returns true
        // and reading continues.
        IGAImage image = item as IGAImage;
        IEPIFingerImageInfo info = item as IEPIFingerImageInfo;
        if (image != null)
        {
            string file = Path.Combine(outdir, string.Format("image{0}.bmp", n));
            int hMem, size;
            // The image is written as a 24-bit BMP into a global memory block, and the call
            // returns the block's handle and its byte size.
            image.WriteToMem(out hMem, out size, (int)EPIBUILDER.ImageFormat.BMP, 24, 0, 0, 1);
            File.WriteAllBytes(file, ReadGlobal(hMem, size));
            Console.WriteLine("image {0}: {1}", n, file);
        }
        else if (info != null)
        {
            Console.WriteLine("info {0}: {1} {2}, {3} attempt(s)", n, info.ImageType, info.ImageStatus, info.CaptureAttempts);
        }
        return true;
    }

    /// <summary>
    /// Locks the handle to get a pointer, copies size bytes into a new array, then frees the
    /// handle. The bytes must be copied before GlobalFree runs.
    /// </summary>
    static byte[] ReadGlobal(int hMem, int size)
    {
        byte[] data = new byte[size];
        Marshal.Copy(DLLKernel32.GlobalLock(new IntPtr(hMem)), data, 0, size);
        DLLKernel32.GlobalFree(new IntPtr(hMem));
        return data;
    }
}
