/*
 * Declares the user32 SetForegroundWindow call and marshals its Win32 BOOL result to a .NET bool.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalbeLor.Utils
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);
    }
}
