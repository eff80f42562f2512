using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Norrorel.LiveScan;
using Xunit;

// The live-scan library against the native stand-in (stubs/lscan.c).
public class LiveScanTests : IDisposable
{
    // The devices of every test: the plug-in's tests share the library with these.
    internal const string Devices = "Make1,ModelA,S1,1;Make2,ModelB,S2,3";
    readonly LiveScanManager manager = new LiveScanManager();
    readonly string platen = Path.GetTempFileName();

    public LiveScanTests()
    {
        Environment.SetEnvironmentVariable("LSCAN_DEVICES", Devices);
        Environment.SetEnvironmentVariable("LSCAN_HIDS", "0x10:0x20");
        // Setting the variable to null removes it, so by default the platen is blank and an
        // acquisition waits for a trigger or a cancel.
        Environment.SetEnvironmentVariable("LSCAN_PLATEN", null);
    }

    public void Dispose()
    {
        // Disposing releases this test's hold on the library.
        manager.Dispose();
        File.Delete(platen);
    }

    // Writes a PGM platen image and returns its pixels as the image they should come back as.
    internal static Bitmap WritePlaten(string file, int width, int height)
    {
        var bitmap = new Bitmap(width, height);
        using (var stream = File.Create(file))
        {
            // The file is a binary greyscale PGM ("P5"): a text header with width, height and a
            // maximum of 255, followed by one byte per pixel, row by row.
            var header = System.Text.Encoding.ASCII.GetBytes(string.Format("P5 {0} {1} 255\n", width, height));
            stream.Write(header, 0, header.Length);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    // The pixel values vary across the image: (1, 1) is 10, and (37, 0) is 259 mod
                    // 256 = 3.
                    int v = (x * 7 + y * 3) % 256;
                    stream.WriteByte((byte)v);
                    bitmap.SetPixel(x, y, Color.FromArgb(v, v, v));
                }
        }
        return bitmap;
    }

    LiveScanDevice Open()
    {
        manager.Initialize();
        var device = manager.FirstDevice();
        var opened = new ManualResetEvent(false);
        AsyncOpenCompleteEventArgs result = null;
        // The sender must be the device itself. The result is stored before the event is set, so
        // it is in place when WaitOne returns.
        device.AsyncOpenComplete += (s, e) => { Assert.Same(device, s); result = e; opened.Set(); };
        device.OpenAsync(true, false);
        // A failed open shows up as a non-null Exception.
        Assert.True(opened.WaitOne(5000));
        Assert.Null(result.Exception);
        return device;
    }

    [Fact]
    public void InitializeListsTheDevicesSyncAndAsync()
    {
        manager.Initialize();
        Assert.Equal(new[] { "S1", "S2" }, manager.Devices.Select(d => d.Identification.SerialNumber));
        Assert.Equal("ModelA", manager.FirstDevice().Identification.Model);
        // Type 3 in the device list comes back as Mini.
        Assert.Equal(LiveScanType.Mini, manager.Devices[1].Identification.LiveScanType);
        Assert.Same(manager.Devices[1], manager.Device(manager.Devices[1].Identification));
        // The same manager can be initialized again after Dispose.
        manager.Dispose();
        manager.Initialize();
        Assert.Equal(2, manager.Devices.Count);
        manager.Dispose();

        using (var second = new LiveScanManager())
        {
            var done = new ManualResetEvent(false);
            AsyncInitializeCompleteEventArgs args = null;
            second.AsyncInitializeComplete += (s, e) => { args = e; done.Set(); };
            // InitializeAsync reports through its event, and Initialized is true once that event
            // has fired.
            second.InitializeAsync();
            Assert.True(done.WaitOne(5000));
            Assert.Null(args.Exception);
            Assert.True(second.Initialized);
            Assert.Equal(2, second.Devices.Count);
        }
    }

    [Fact]
    public void DevicePluggedInLaterJoinsDevicesWithOneDevicesChange()
    {
        // The library starts anew only when no manager holds it: the plug-in's process-wide
        // manager, left initialized by the plug-in's tests, is let go first.
        FieldInfo Shared(string name) => typeof(CalveRio.EPIBuilder.EPICapi3digIDIWS.Device).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
        ((LiveScanManager)Shared("s_liveScanManager").GetValue(null))?.Dispose();
        Shared("s_liveScanManager").SetValue(null, null);
        Shared("s_device").SetValue(null, null);
        Shared("s_iDeviceConnected").SetValue(null, -1);

        Environment.SetEnvironmentVariable("LSCAN_DEVICES", "Make1,ModelA,S1,1;+Make3,ModelC,S3,2");
        int changes = 0;
        var changed = new ManualResetEvent(false);
        manager.DevicesChange += (s, e) => { changes++; changed.Set(); };
        manager.Initialize();
        // Only S1 is present when Initialize returns.
        Assert.Single(manager.Devices);
        Assert.True(changed.WaitOne(5000));
        // The pause gives any second DevicesChange event time to arrive, so a count of one also
        // shows that the event was not repeated.
        Thread.Sleep(300);
        Assert.Equal(1, changes);
        Assert.Equal(new[] { "S1", "S3" }, manager.Devices.Select(d => d.Identification.SerialNumber));
        var added = manager.Devices[1].Identification;
        // Type 2 comes back as IdFlats.
        Assert.Equal(("Make3", "ModelC", LiveScanType.IdFlats), (added.Make, added.Model, added.LiveScanType));
    }

    [Fact]
    public void OptionsAreKeptPerDeviceAndCheckedByTheLibrary()
    {
        manager.Initialize();
        var options = manager.FirstDevice().Options;
        options.KeepLightOn = true;
        options.AutoTriggerStillTime = TimeSpan.FromSeconds(2);
        options.SlapSpeed = SlapSpeed.Downsample2;
        Assert.True(options.KeepLightOn);
        // Options belong to a single device, so the second device's KeepLightOn is still false.
        Assert.False(manager.Devices[1].Options.KeepLightOn);
        Assert.Equal(TimeSpan.FromSeconds(2), options.AutoTriggerStillTime);
        Assert.Equal(SlapSpeed.Downsample2, options.SlapSpeed);

        // The library rejects a zero still time, a clear threshold of 2 and a SlapSpeed value
        // outside the enum.
        Assert.Equal("Invalid auto trigger still time.", Assert.Throws<ArgumentException>(() => options.AutoTriggerStillTime = TimeSpan.Zero).Message);
        Assert.Equal("Invalid platen clear threshold.", Assert.Throws<ArgumentException>(() => options.PlatenClearThreshold = 2).Message);
        Assert.Throws<ArgumentException>(() => options.SlapSpeed = (SlapSpeed)9);

    }

    [Fact]
    public void UsageDataNeedsAnOpenDeviceAndAValidValue()
    {
        manager.Initialize();
        var usage = manager.FirstDevice().UsageData;
        // Writing usage data before the device is opened throws DeviceNotOpenException.
        Assert.Throws<DeviceNotOpenException>(() => usage[Usage.Failed] = 1);

        var device = Open();
        usage[Usage.Failed] = 3;
        Assert.Equal(3, usage[Usage.Failed]);
        // A negative value is refused and leaves the stored 0 unchanged.
        Assert.Equal("Invalid usage value.", Assert.Throws<ArgumentException>(() => usage[Usage.Canceled] = -1).Message);
        Assert.Equal(0, usage[Usage.Canceled]);
        // Clear resets the counters, so Failed goes from 3 back to 0.
        usage.Clear();
        Assert.Equal(0, usage[Usage.Failed]);
    }

    [Fact]
    public void HidTriggersAreAddedReportedAndRemoved()
    {
        // No trigger is connected before Initialize.
        Assert.False(manager.HidTriggerConnected());
        manager.Initialize();
        var connected = new List<HidTrigger>();
        manager.HidTriggerConnectedChange += (s, e) => connected.Add(e.HidTrigger);

        // The pair 0x10 and 0x20 is the one listed in LSCAN_HIDS. Adding it raises
        // HidTriggerConnectedChange once, with 0x20 as the vendor id.
        var trigger = manager.AddHidTrigger(0x10, 0x20, 1, 0, 1);
        Assert.Equal(0x20, Assert.Single(connected).VendorId);
        Assert.True(manager.HidTriggerConnected());
        // A pair that is not in LSCAN_HIDS is rejected by both overloads, and nothing is added.
        Assert.Throws<ArgumentException>(() => manager.AddHidTrigger(0x11, 0x20, 1, 0, 1));
        Assert.Throws<ArgumentException>(() => manager.AddHidTrigger(0x11, 0x20));
        Assert.Single(manager.HidTriggers);

        // A custom trigger's reports go to the caller, and the state it sets goes back to the
        // library: pressed captures on a device that acquires with HID triggers on.
        var custom = manager.AddHidTrigger(0x10, 0x20);
        byte[] report = null;
        custom.Data += (s, e) => { report = e.Report; e.State = HidTriggerState.Pressed; };
        var device = Open();
        device.Options.HidTriggers = true;
        var captured = new ManualResetEvent(false);
        device.CaptureEnd += (s, e) => captured.Set();
        // With HID triggers on, the blank-platen acquisition waits for a press. The custom
        // trigger's handler answers Pressed, so capture happens and CaptureEnd fires.
        device.AcquireAsync(PrintType.Fbi1Slap, true);
        Assert.True(captured.WaitOne(5000));
        Assert.Equal(new byte[] { 1, 0 }, report);

        manager.RemoveHidTrigger(trigger);
        Assert.Equal(new HidTrigger[] { custom }, manager.HidTriggers);
        manager.RemoveHidTrigger(custom);
        // Removing a trigger that is already gone does nothing.
        manager.RemoveHidTrigger(custom);
        Assert.Empty(manager.HidTriggers);
        // With both triggers removed, no trigger counts as connected.
        Assert.False(manager.HidTriggerConnected());
    }

    [Fact]
    public void AcquireGivesFramesThenThePlatenImageThenCompletion()
    {
        using (var expected = WritePlaten(platen, 40, 30))
        {
            Environment.SetEnvironmentVariable("LSCAN_PLATEN", platen);
            var device = Open();
            Assert.Equal("Make1", device.Identification.Make);
            Assert.NotEmpty(device.FileInformation().LiveScanApiVersion);
            Assert.NotEmpty(device.FirmwareInformation().CameraVersion);

            var events = new List<string>();
            Image image = null;
            var done = new ManualResetEvent(false);
            AsyncAcquireCompleteEventArgs completion = null;
            device.FrameAvailable += (s, e) => { Assert.Same(device, s); events.Add("frame " + e.Image.Width); };
            // Setting DisposeImage to false keeps the captured image usable after the handler
            // returns, so it can be compared below.
            device.CaptureEnd += (s, e) => { events.Add("end"); e.DisposeImage = false; image = e.Image; };
            device.AsyncAcquireComplete += (s, e) => { completion = e; done.Set(); };
            device.AcquireAsync(PrintType.Fbi4Slap, false);
            Assert.True(done.WaitOne(5000));

            Assert.Null(completion.Exception);
            Assert.False(completion.Canceled);
            // The events arrive in order: three frames of the platen's width, 40, then a single
            // capture end.
            Assert.Equal(new[] { "frame 40", "frame 40", "frame 40", "end" }, events);
            var bitmap = (Bitmap)image;
            for (int y = 0; y < 30; y++)
                for (int x = 0; x < 40; x++)
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
            device.Close();
            // After Close, acquiring throws DeviceNotOpenException.
            Assert.Throws<DeviceNotOpenException>(() => device.AcquireAsync(PrintType.FbiRoll, false));
        }
    }

    [Fact]
    public void BlankPlatenWaitsForTriggerOrCancel()
    {
        var device = Open();
        // An AutoResetEvent resets itself on each successful WaitOne, so the same event serves
        // both acquisitions.
        var done = new AutoResetEvent(false);
        AsyncAcquireCompleteEventArgs completion = null;
        Size captured = Size.Empty;
        device.CaptureEnd += (s, e) => captured = e.ImageSize;
        device.AsyncAcquireComplete += (s, e) => { completion = e; done.Set(); };

        // A trigger with no acquisition running is refused.
        Assert.Throws<InvalidOperationException>(() => device.PerformTrigger());
        device.AcquireAsync(PrintType.FbiRoll, false);
        // With a blank platen, the acquisition does not complete on its own within half a second,
        // and a second AcquireAsync while it runs is refused.
        Assert.False(done.WaitOne(500));
        Assert.Throws<InvalidOperationException>(() => device.AcquireAsync(PrintType.FbiRoll, false));
        // The software trigger completes the acquisition with a captured image of non-empty size.
        device.PerformTrigger();
        Assert.True(done.WaitOne(5000));
        Assert.False(completion.Canceled);
        Assert.NotEqual(Size.Empty, captured);

        captured = Size.Empty;
        device.AcquireAsync(PrintType.FbiRoll, false);
        // Cancelling ends the acquisition as canceled without raising CaptureEnd, so the size
        // stays empty.
        device.CancelOperation();
        Assert.True(done.WaitOne(5000));
        Assert.True(completion.Canceled);
        Assert.Equal(Size.Empty, captured);
    }
}
