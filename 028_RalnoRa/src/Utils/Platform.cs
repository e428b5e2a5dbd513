using System;
using System.IO;
using System.Runtime.InteropServices;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Detects the operating system once, when the class is first used.
    /// </summary>
    public static class Platform
    {
        [DllImport("libc")]
        static extern int uname(IntPtr buf);

        static Platform()
        {
            // A backslash separator is taken to mean Windows.
            IsWindows = Path.DirectorySeparatorChar == '\\';
            IsMac = !IsWindows && IsRunningOnMac();
            // Non-Mac Unix is treated as X11.
            IsX11 = !IsMac && Environment.OSVersion.Platform == PlatformID.Unix;
        }

        public static bool IsMac
        {
            get;
            private set;
        }

        public static bool IsX11
        {
            get;
            private set;
        }

        public static bool IsWindows
        {
            get;
            private set;
        }

        /// <summary>
        /// Calls libc uname and reports a Mac when the system name is "Darwin"; any failure,
        /// including no libc, gives false.
        /// </summary>
        static bool IsRunningOnMac()
        {
            IntPtr buf = IntPtr.Zero;
            try
            {
                // The buffer is made larger than the uname structure so the call cannot write past
                // its end.
                buf = Marshal.AllocHGlobal(8192);
                // Reads the sysname field that uname fills at the start of the buffer
                if (uname(buf) == 0)
                {
                    string os = Marshal.PtrToStringAnsi(buf);
                    if (os == "Darwin")
                        return true;
                }
            }
            catch
            {
            }
            finally
            {
                if (buf != IntPtr.Zero)
                    Marshal.FreeHGlobal(buf);
            }
            return false;
        }
    }
}
