using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace EPIWinAPI
{
    /// <summary>
    /// kernel32 global memory calls. The library is named without ".dll": Mono's own map sends
    /// "kernel32.dll" to its runtime, which has none of these.
    /// </summary>
    internal static class DLLKernel32
    {
        [DllImport("kernel32")]
        public static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

        [DllImport("kernel32")]
        public static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32")]
        public static extern IntPtr GlobalFree(IntPtr hMem);
    }

    /// <summary>
    /// user32 window calls.
    /// </summary>
    internal static class DLLUser32
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;

            public Size Size { get { return new Size(Right - Left, Bottom - Top); } }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetClientRect(IntPtr hWnd, ref RECT lpRect);
    }
}
