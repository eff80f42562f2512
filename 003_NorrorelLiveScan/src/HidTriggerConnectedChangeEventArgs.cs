using System;

namespace Norrorel.LiveScan
{
	/// <summary>
	/// Called from native code when the HID trigger connects or disconnects.
	/// </summary>
	internal delegate void HidTriggerConnectedChangeEventCallback(IntPtr args, IntPtr data);
}
