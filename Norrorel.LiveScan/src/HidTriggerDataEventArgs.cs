using System;

namespace Norrorel.LiveScan
{
	/// <summary>
	/// Called from native code with trigger data. The pressed or released state is given by
	/// HidTriggerState.
	/// </summary>
	internal delegate void HidTriggerDataCallback(IntPtr args, IntPtr data);

	/// <summary>Provides the state of the HID Trigger.</summary>
	public enum HidTriggerState : int
	{
		/// <summary>State of the HID Trigger is unknown.</summary>
		Unknown=0,
		/// <summary>The HID Trigger is pressed.</summary>
		Pressed=1,
		/// <summary>The HID Trigger is released.</summary>
		Released=2
	}

	/// <summary>
	/// Provides a report of a custom HID trigger. The handler sets State to tell the library
	/// whether the report means pressed or released.
	/// </summary>
	public class HidTriggerDataEventArgs : EventArgs
	{
		private byte[] report;

		internal HidTriggerDataEventArgs(byte[] report)
		{
			this.report = report;
		}

		/// <summary>The report's bytes.</summary>
		public byte[] Report { get { return report; } }
		/// <summary>The state that the report stands for; Unknown unless a handler sets it.</summary>
		public HidTriggerState State { get; set; }
	}
}
