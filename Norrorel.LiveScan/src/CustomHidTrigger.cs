using System;
using System.Runtime.InteropServices;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// A HID trigger whose reports the caller interprets: each report is handed to the Data
    /// event, and the state that a handler sets goes back to the library.
    /// </summary>
    public class CustomHidTrigger : HidTrigger
    {
        /// <summary>Raised for each report of the HID.</summary>
        public event EventHandler<HidTriggerDataEventArgs> Data;

        // Kept in a field so that it stays reachable while the native library holds it.
        private HidTriggerDataCallback dataCallback;

        [StructLayout(LayoutKind.Sequential)]
        private struct NativeReport
        {
            public IntPtr Report;
            public int Size;
            public HidTriggerState State;
        }

        internal CustomHidTrigger(int productId, int vendorId) : base(IntPtr.Zero, productId, vendorId)
        {
            dataCallback = DataHandler;
        }

        internal HidTriggerDataCallback DataCallback { get { return dataCallback; } }

        private void DataHandler(IntPtr args, IntPtr data)
        {
            NativeReport native = (NativeReport)Marshal.PtrToStructure(args, typeof(NativeReport));
            byte[] report = new byte[native.Size];
            Marshal.Copy(native.Report, report, 0, native.Size);
            HidTriggerDataEventArgs e = new HidTriggerDataEventArgs(report);

            var handler = Data;
            if (handler != null)
            {
                handler(this, e);
            }

            native.State = e.State;
            Marshal.StructureToPtr(native, args, false);
        }
    }
}
