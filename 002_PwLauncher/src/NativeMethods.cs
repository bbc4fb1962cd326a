/*
 * Declares three user32 functions for interop: marking the process DPI-aware, bringing a window to
 * the foreground, and setting a window's show state.
 */
using System;
using System.Runtime.InteropServices;

namespace PwLauncher
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll")]
        internal static extern bool SetProcessDPIAware();

        [DllImport("user32.dll")]
        internal static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        internal static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
    }
}
