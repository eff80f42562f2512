/*
 * Declares a native callback shape: an image-information pointer, an opaque data pointer, and a
 * cancel flag passed by reference.
 */
using System;

namespace Norrorel.LiveScan
{
	internal delegate void EnumerateSizesCallback(IntPtr imageInformation, IntPtr data, ref bool cancel);
}
