/*
 * Declares a native callback shape: a device pointer, an opaque data pointer, and a cancel flag
 * passed by reference.
 */
using System;

namespace Norrorel.LiveScan
{
	internal delegate void EnumerateDevicesCallback(IntPtr device, IntPtr data, ref bool cancel);
}
