using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
        /// The running processes of that name. Under Mono a program's process is named after the
        /// runtime, so there a process whose command line runs name.exe (in a folder written with '/'
        /// or '\') counts too.
        /// </summary>
        public static Process[] GetProcessesByName(string name)
        {
            Process[] processes = Process.GetProcessesByName(name);
            if (processes.Length > 0 || IsWindows || !Directory.Exists("/proc"))
                return processes;
            return Process.GetProcesses().Where(p => RunsProgram(p.Id, name)).ToArray();
        }

        static bool RunsProgram(int processId, string name)
        {
            try
            {
                return File.ReadAllText("/proc/" + processId + "/cmdline").Split('\0').Take(3)
                    .Any(arg => arg.EndsWith(".exe", StringComparison.OrdinalIgnoreCase) && Path.GetFileNameWithoutExtension(arg.Replace('\\', '/')) == name);
            }
            catch (Exception)
            {
                return false;
            }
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
