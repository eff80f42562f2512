/*
 * Declares a native callback that receives a ResultCode, marshalled as a four-byte integer, plus
 * an opaque data pointer.
 */
using System;
using System.Runtime.InteropServices;

namespace Norrorel.LiveScan
{
	internal delegate void FinalizeEndCallback([MarshalAs(UnmanagedType.I4)] ResultCode result, IntPtr data);
}
