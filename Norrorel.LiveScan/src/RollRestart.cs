/*
 * Declares a native callback that receives a raw arguments pointer and an opaque data pointer.
 */
using System;

namespace Norrorel.LiveScan
{
	internal delegate void RollRestartEventCallback(IntPtr args, IntPtr data);
}
