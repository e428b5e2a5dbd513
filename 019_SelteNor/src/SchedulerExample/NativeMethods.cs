/*
 * Declares the user32 calls and the registered message ids that let a later launch post commands
 * to the running scheduler window.
 */
using System;
using System.Runtime.InteropServices;

namespace SchedulerExample;

internal class NativeMethods
{
    [DllImport("user32", EntryPoint = "PostMessage")]
    public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    [DllImport("user32", EntryPoint = "RegisterWindowMessage")]
    public static extern int RegisterWindowMessage(string message);

    public const int HWND_BROADCAST = 0xffff;
    /// <summary>
    /// RegisterWindowMessage gives the same id for the same string in every process, so sender and
    /// receiver agree.
    /// </summary>
    public static readonly int XDSPA_SHOWSCHEDULER =
        RegisterWindowMessage("XDSPA_SHOWSCHEDULER");

    public static readonly int XDSPA_CLOSESCHEDULER =
        RegisterWindowMessage("XDSPA_CLOSESCHEDULER");

    public static readonly int XDSPA_REFRESHSCHEDULER =
        RegisterWindowMessage("XDSPA_REFRESHSCHEDULER");

}
