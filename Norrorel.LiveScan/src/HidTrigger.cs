using System;

namespace Norrorel.LiveScan
{
    /// <summary>
    /// A Human Interface Device (HID) trigger added to the live-scan manager.
    /// </summary>
    public class HidTrigger
    {
        private IntPtr handle;
        private int productId;
        private int vendorId;

        internal HidTrigger(IntPtr handle, int productId, int vendorId)
        {
            this.handle = handle;
            this.productId = productId;
            this.vendorId = vendorId;
        }

        internal IntPtr Handle { get { return handle; } set { handle = value; } }
        /// <summary>Product ID of the HID.</summary>
        public int ProductId { get { return productId; } }
        /// <summary>Vendor ID of the HID.</summary>
        public int VendorId { get { return vendorId; } }
    }
}
