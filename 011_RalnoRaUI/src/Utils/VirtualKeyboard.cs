/*
 * Shows or hides the system on-screen keyboard by managing processes named osk. Open keeps at most
 * one instance. In the configured keyboard-only mode it closes all of them instead. Otherwise it
 * brings the first existing one to the front after killing the rest, and starts a new one only
 * when none is running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.UI.Utils
{
    public static class VirtualKeyboard
    {
        public static void Open()
        {
            if (GlobalVars.XDSpa && IniFile.TerminalConfiguration.KeyboardOnly)
            {
                Close();
                return;
            }

            Process[] oskProcesses = Process.GetProcessesByName("osk");

            if (oskProcesses != null && oskProcesses.Count() > 0)
            {
                // Starts at 1 so the first instance survives; with three running, indexes 1 and 2
                // are killed.
                for (int i = 1; i < oskProcesses.Count(); i++)
                {
                    oskProcesses[i].Kill();
                }

                SwitchWindow.ToThis(oskProcesses[0].MainWindowHandle);
                return;
            }
             
            Process.Start("osk");
        }
        public static void Close()
        {
            Process[] oskProcesses = Process.GetProcessesByName("osk");

            if (oskProcesses != null && oskProcesses.Count() > 0)
            {
                for (int i = 0; i < oskProcesses.Count(); i++)
                {
                    oskProcesses[i].Kill();
                }
            }
        }
    }
}
