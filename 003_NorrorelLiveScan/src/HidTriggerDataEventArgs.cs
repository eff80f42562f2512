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
}
