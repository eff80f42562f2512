using System;
using System.Drawing;
using System.Runtime.InteropServices;
using Norrorel.LiveScan.Properties;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// These callback signatures take two native pointers each. The second one, data, carries the
    /// context that was given when the callback was registered.
    /// </summary>
    internal delegate void AcquireEndCallback(IntPtr result, IntPtr data);

    internal delegate void ButtonDownEventCallback(IntPtr args, IntPtr data);

    internal delegate void ButtonUpEventCallback(IntPtr args, IntPtr data);

    internal delegate void CalibrateEndCallback(IntPtr result, IntPtr data);

    internal delegate void CaptureEndEventCallback(IntPtr args, IntPtr data);

    internal delegate void ClearPlatenEventCallback(IntPtr args, IntPtr data);

    internal delegate void DeviceEventCallback(IntPtr args, IntPtr data);

    internal delegate void DeviceAddedEventCallback(IntPtr args, IntPtr data);

    /// <summary>
    /// Enumeration indicating the values that can be specified when setting 
    /// discarding image data.
    /// </summary>
    public enum DataPresent : int
    {
        /// <summary>
        /// Zero is Unknown, so a DataPresent left at its default means neither Yes nor No.
        /// </summary>
        Unknown = 0,
        Yes = 1,
        No = 2
    }

    /// <summary>
    /// Enumeration indicating the device button modified.
    /// </summary>
    public enum ButtonType
    {
        /// <summary>
        /// These values are fixed at 0 and 1, so they must match the button codes the device
        /// reports.
        /// </summary>
        Left = 0,
        Right = 1
    }

    /// <summary>
    /// Enumeration indicating the bandwidth control mode used during a fingerprint capture.
    /// This value is a modifier for format conversion, when using an imager that
    /// supports both intensity and delta compression. In none mode, no compressed 
    /// image data is created during a fingerprint capture. In manual or auto mode, 
    /// compressed image data may be created for bandwidth control. However, the
    /// quality of the compression depends on which mode is specified. In auto mode,
    /// the delta compression scheme is always used. In manual mode, image and delta
    /// quality are specified through the Bandwidth Control Compression Mode and 
    /// Bandwidth Control Delta Compression Image Quality usage parameters. 
    /// </summary>
    public enum BandwidthControlMode
    {
        /// <summary>
        /// These numbers are fixed explicitly at 0, 1 and 2, so they must stay the same or the
        /// values passed to the device change.
        /// </summary>
        None = 0,
        Auto = 1,
        Manual = 2
    }

    /// <summary>
    /// A live-scan device: opens, acquires prints and reports them through its events, which are
    /// raised on the library's threads with the device as sender. The event arguments are
    /// disposed after the handlers ran, so a handler keeps an image by clearing DisposeImage.
    /// </summary>
    public sealed class LiveScanDevice : IDisposable
    {
        public event EventHandler<AsyncOpenCompleteEventArgs> AsyncOpenComplete;
        public event EventHandler<FrameAvailableEventArgs> FrameAvailable;
        public event EventHandler<CaptureEndEventArgs> CaptureEnd;
        public event EventHandler<AsyncAcquireCompleteEventArgs> AsyncAcquireComplete;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeFrame
        {
            public IntPtr Bitmap;
            public int Width, Height, Resolution;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeCaptureEnd
        {
            public IntPtr Bitmap, RawData;
            public SchemaState SchemaState;
            public int SchemaResetDelay, Width, Height, Resolution;
        }

        private DeviceIdentification identification;
        private IntPtr handle;
        private DeviceOptions options;
        private UsageData usageData;
        private bool open;
        private volatile bool canceled;
        // The delegates are kept in fields so they stay reachable while the native library holds them.
        private OpenEndCallback openEndCallback;
        private AcquireEndCallback acquireEndCallback;
        private FrameAvailableEventCallback frameAvailableCallback;
        private CaptureEndEventCallback captureEndCallback;

        internal LiveScanDevice(DeviceIdentification identification, IntPtr handle)
        {
            this.identification = identification;
            this.handle = handle;
            options = new DeviceOptions(handle);
            usageData = new UsageData(handle);
            openEndCallback = OpenEndHandler;
            acquireEndCallback = AcquireEndHandler;
            frameAvailableCallback = FrameAvailableHandler;
            captureEndCallback = CaptureEndHandler;
        }

        /// <summary>
        /// Closes the device if it is open.
        /// </summary>
        public void Dispose()
        {
            if (open)
            {
                try
                {
                    Close();
                }
                catch (LiveScanException) { }
            }
        }

        public DeviceIdentification Identification { get { return identification; } }
        public DeviceOptions Options { get { return options; } }
        public UsageData UsageData { get { return usageData; } }

        public DeviceFileInformation FileInformation()
        {
            return LiveScanExternals.DeviceGetFileInformation(handle);
        }

        public DeviceFirmwareInformation FirmwareInformation()
        {
            return LiveScanExternals.DeviceGetFirmwareInformation(handle);
        }

        /// <summary>
        /// Starts opening the device; AsyncOpenComplete tells how it ended.
        /// </summary>
        public void OpenAsync(bool openFull, bool calibrate)
        {
            LiveScanExternals.DeviceOpenAsync(handle, openFull, calibrate, openEndCallback, IntPtr.Zero);
        }

        public void Close()
        {
            open = false;
            LiveScanExternals.DeviceClose(handle);
        }

        /// <summary>
        /// Starts acquiring a print: FrameAvailable for each live frame, CaptureEnd with the
        /// image, then AsyncAcquireComplete. With manualTrigger only PerformTrigger captures.
        /// </summary>
        public void AcquireAsync(PrintType printType, bool manualTrigger)
        {
            canceled = false;
            LiveScanExternals.DeviceAcquireAsync(handle, printType, manualTrigger, acquireEndCallback,
                frameAvailableCallback, captureEndCallback, IntPtr.Zero);
        }

        /// <summary>
        /// Cancels the pending acquire, which completes as canceled.
        /// </summary>
        public void CancelOperation()
        {
            canceled = true;
            LiveScanExternals.DeviceCancelOperation(handle);
        }

        /// <summary>
        /// Captures the print on the platen now.
        /// </summary>
        public void PerformTrigger()
        {
            LiveScanExternals.DevicePerformTrigger(handle);
        }

        private void Raise<T>(EventHandler<T> handler, T e) where T : EventArgs
        {
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OpenEndHandler(IntPtr result, IntPtr data)
        {
            Exception exception = LiveScanExternals.ToException((ResultCode)result.ToInt32(), null);
            open = exception == null;
            Raise(AsyncOpenComplete, new AsyncOpenCompleteEventArgs(exception));
        }

        private void AcquireEndHandler(IntPtr result, IntPtr data)
        {
            Exception exception = LiveScanExternals.ToException((ResultCode)result.ToInt32(), null);
            Raise(AsyncAcquireComplete, canceled ? new AsyncAcquireCompleteEventArgs(true) :
                exception != null ? new AsyncAcquireCompleteEventArgs(exception) : new AsyncAcquireCompleteEventArgs(false));
        }

        private void FrameAvailableHandler(IntPtr args, IntPtr data)
        {
            NativeFrame frame = (NativeFrame)Marshal.PtrToStructure(args, typeof(NativeFrame));
            using (FrameAvailableEventArgs e = new FrameAvailableEventArgs(frame.Bitmap,
                new Size(frame.Width, frame.Height), frame.Resolution))
            {
                Raise(FrameAvailable, e);
            }
        }

        private void CaptureEndHandler(IntPtr args, IntPtr data)
        {
            NativeCaptureEnd end = (NativeCaptureEnd)Marshal.PtrToStructure(args, typeof(NativeCaptureEnd));
            using (CaptureEndEventArgs e = new CaptureEndEventArgs(end.Bitmap, end.RawData, end.SchemaState,
                TimeSpan.FromMilliseconds(end.SchemaResetDelay), new Size(end.Width, end.Height), end.Resolution))
            {
                Raise(CaptureEnd, e);
            }
        }
    }
}
