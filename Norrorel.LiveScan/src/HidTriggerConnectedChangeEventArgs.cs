using System;

namespace Norrorel.LiveScan
{
	/// <summary>
	/// Called from native code when the HID trigger connects or disconnects.
	/// </summary>
	internal delegate void HidTriggerConnectedChangeEventCallback(IntPtr args, IntPtr data);

	/// <summary>Provides the HID trigger whose connection status changed.</summary>
	public class HidTriggerConnectedChangeEventArgs : EventArgs
	{
		private HidTrigger hidTrigger;

		internal HidTriggerConnectedChangeEventArgs(HidTrigger hidTrigger)
		{
			this.hidTrigger = hidTrigger;
		}

		/// <summary>The HID trigger.</summary>
		public HidTrigger HidTrigger { get { return hidTrigger; } }
	}

	/// <summary>Native layout of the HID trigger connected-change event.</summary>
	[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
	internal class NativeHidTriggerConnectedChangeEventArgs
	{
		public IntPtr Handle;
		public int ProductId;
		public int VendorId;
	}
}
