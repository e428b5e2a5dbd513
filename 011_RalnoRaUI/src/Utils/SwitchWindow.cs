using System;
using System.Runtime.InteropServices;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Brings another program's window to the front (Windows).
    /// </summary>
    public static class SwitchWindow
    {
        [DllImport("user32.dll")]
        private static extern void SwitchToThisWindow(IntPtr hWnd, bool fAltTab);

        public static void ToThis(IntPtr windowHandle)
        {
            SwitchToThisWindow(windowHandle, true);
        }
    }
}
