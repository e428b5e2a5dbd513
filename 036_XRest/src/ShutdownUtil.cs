/*
 * Asks Windows to log off, shut down, reboot or power off. It first enables the shutdown privilege
 * on this process's token and then calls ExitWindowsEx with flags chosen by the caller. The EWX
 * constants can be combined; for example EWX_REBOOT | EWX_FORCE gives 6. Each native call's result
 * is stored in ok and then overwritten, so DoExitWin gives no sign of which step, if any, failed.
 */
using System;
using System.Runtime.InteropServices;

namespace XRest
{
    public class ShutdownUtil
    {
        /// <summary>
        /// Laid out like a TOKEN_PRIVILEGES holding one privilege: a count, the 64-bit LUID and its
        /// attribute flags, packed with no padding between them.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        internal struct TokPriv1Luid
        {
            public int Count;
            public long Luid;
            public int Attr;
        }

        internal const int SE_PRIVILEGE_ENABLED = 0x00000002;
        internal const int TOKEN_QUERY = 0x00000008;
        internal const int TOKEN_ADJUST_PRIVILEGES = 0x00000020;
        internal const string SE_SHUTDOWN_NAME = "SeShutdownPrivilege";
        internal const int EWX_LOGOFF = 0x00000000;
        internal const int EWX_SHUTDOWN = 0x00000001;
        internal const int EWX_REBOOT = 0x00000002;
        internal const int EWX_FORCE = 0x00000004;
        internal const int EWX_POWEROFF = 0x00000008;
        internal const int EWX_FORCEIFHUNG = 0x00000010;

        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GetCurrentProcess();

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool OpenProcessToken(IntPtr h, int acc, ref IntPtr phtok);

        [DllImport("advapi32.dll", SetLastError = true)]
        internal static extern bool LookupPrivilegeValue(string host, string name, ref long pluid);

        [DllImport("advapi32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool AdjustTokenPrivileges(IntPtr htok, bool disall, ref TokPriv1Luid newst, int len, IntPtr prev, IntPtr relen);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        internal static extern bool ExitWindowsEx(int flg, int rea);

        public static void DoExitWin(int flg)
        {
            bool ok;
            TokPriv1Luid tp;
            var hproc = GetCurrentProcess();
            var htok = IntPtr.Zero;
            // Both query and adjust rights are requested so that the token's privilege list can be
            // changed.
            ok = OpenProcessToken(hproc, TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, ref htok);
            tp.Count = 1;
            tp.Luid = 0L;
            tp.Attr = SE_PRIVILEGE_ENABLED;
            // The LUID is written straight into the struct field passed by reference.
            ok = LookupPrivilegeValue(null, SE_SHUTDOWN_NAME, ref tp.Luid);
            // Passing 0 and null pointers means the previous privilege state is not returned.
            ok = AdjustTokenPrivileges(htok, false, ref tp, 0, IntPtr.Zero, IntPtr.Zero);
            // Reason code 0 is passed along with the caller's flags.
            ok = ExitWindowsEx(flg, 0);
        }
    }
}
