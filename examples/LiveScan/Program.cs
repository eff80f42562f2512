/*
 * Console program that opens the first live-scan device through the manager's event-based
 * asynchronous API, prints its options and version information, acquires one print of the type
 * named in the first argument and saves it. The open and acquire completions share one
 * ManualResetEvent, and the handlers write error, image and frames as shared locals. Because of
 * that, the event is Reset between the two waits. When acquiring takes longer than two seconds,
 * the program triggers the capture itself and then waits with no time limit.
 */
using System;
using System.Drawing;
using System.Threading;
using Norrorel.LiveScan;

// LiveScan <PrintType> <file.png>: lists the devices, opens the first, prints a few of its
// options, acquires one print of the given type and saves it.
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 2)
        {
            Console.Error.WriteLine("usage: LiveScan <FbiRoll|Fbi1Slap|Fbi4Slap|Type14Slap> <file.png>");
            return 2;
        }
        using (var manager = new LiveScanManager())
        {
            manager.Initialize();
            foreach (LiveScanDevice d in manager.Devices)
                Console.WriteLine("device: {0} {1} serial {2} ({3})", d.Identification.Make, d.Identification.Model,
                    d.Identification.SerialNumber, d.Identification.LiveScanType);
            LiveScanDevice device = manager.FirstDevice();
            if (device == null)
            {
                Console.Error.WriteLine("no device");
                return 1;
            }

            var done = new ManualResetEvent(false);
            Exception error = null;
            Image image = null;
            int frames = 0;
            // All handlers are attached before OpenAsync, so a fast completion cannot fire before
            // its handler exists.
            device.AsyncOpenComplete += (s, e) => { error = e.Exception; done.Set(); };
            device.FrameAvailable += (s, e) => frames++;
            // DisposeImage is set to false so that the image can still be saved after the handler
            // returns.
            device.CaptureEnd += (s, e) => { e.DisposeImage = false; image = e.Image; };
            device.AsyncAcquireComplete += (s, e) => { error = e.Exception; done.Set(); };

            device.OpenAsync(true, false);
            done.WaitOne();
            if (error != null)
                throw error;
            Console.WriteLine("options: RollOneWay={0} AutoTriggerStillTime={1} PlatenClearThreshold={2} SlapSpeed={3}",
                device.Options.RollOneWay, device.Options.AutoTriggerStillTime, device.Options.PlatenClearThreshold, device.Options.SlapSpeed);
            Console.WriteLine("api {0}, firmware {1}", device.FileInformation().LiveScanApiVersion, device.FirmwareInformation().CameraVersion);

            // The open completion left the event set; without Reset, the next WaitOne would return
            // at once.
            done.Reset();
            // Enum.Parse is case-sensitive here, so an unknown name such as "fbiroll" throws. Main
            // has no catch block, so the exception ends the program.
            device.AcquireAsync((PrintType)Enum.Parse(typeof(PrintType), args[0]), false);
            if (!done.WaitOne(2000))
            {
                Console.WriteLine("nothing on the platen: triggering");
                device.PerformTrigger();
                done.WaitOne();
            }
            if (error != null)
                throw error;
            // Image.Save with only a path does not pick the format from the file extension.
            image.Save(args[1]);
            Console.WriteLine("{0} frames; saved {1}x{2} to {3}", frames, image.Width, image.Height, args[1]);
            // The device is closed before the using block disposes the manager.
            device.Close();
        }
        return 0;
    }
}
