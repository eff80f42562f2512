/*
 * Declares a native callback whose result arrives as a raw pointer, not a ResultCode, plus an
 * opaque data pointer.
 */
using System;

namespace Norrorel.LiveScan
{
	internal delegate void OpenEndCallback(IntPtr result, IntPtr data);
}
