/*
 * Provides the ways to end the process. A static event lets code ask for a shutdown or restart
 * with a message. Now tears subsystems down in a fixed order and kills the current process. The
 * two Restart methods start another executable with "/AfterUpdate" plus any non-default ini and
 * licence file names, then call Now.
 */
using System;
using System.Diagnostics;

namespace RalnoRa.Utils
{
    public class Shutdown
    {
        public delegate void EventHandlerShutDown(String message, Boolean restart, Boolean killAllTerminal, Boolean invokeRequired);
        public static event EventHandlerShutDown ShutDownRequest;
        /// <summary>
        /// Raises the event only when a handler is subscribed, and does no shutdown itself.
        /// </summary>
        public static void OnShutDownRequest(String message, Boolean restart, Boolean killAllTerminal, Boolean invokeRequired = false)
        {
            if (ShutDownRequest != null)
                ShutDownRequest(message, restart, killAllTerminal, invokeRequired);
        }

        /// <summary>
        /// Fecho do programa
        /// </summary>
        /// <param name="skipDatabaseRelatedCleanup">Skip database disposal in case we're shutting down because the db died on us...</param>
        public static void Now(bool skipDatabaseRelatedCleanup = false)
        {
            // Each cleanup step swallows its own exceptions, so one failing subsystem does not
            // stop the rest. Database disposal is skipped on request.
            if(!skipDatabaseRelatedCleanup)
            {
                try
                {
                    RalnoRa.Framework.DataOperationsManager.Dispose();
                }
                catch { }
            }
            try
            {
                AlertSystem.StopAll();
            }
            catch { }
            try
            {
               
                // Runs the cash machine's shutdown operation only when a machine is configured and
                // both Current and ShutdownOperation are non-null.
                if(Business.CashMachine.HasConfiguredMachine)Business.CashMachine.Current?.ShutdownOperation?.Execute(null);
            }
            catch { }
            var p = new Scales.XDGenericScalesPipe();
            p.TurnOffServer();
            // Kill ends the process immediately, so callers should not expect Now to return.
            Process.GetCurrentProcess().Kill();
        }

        /// <summary>
        /// Starts the launcher and exits. If starting fails, the exception is printed and Now still
        /// runs from the finally block.
        /// </summary>
        public static void RestartGC()
        {
            try
            {
                var p = new ProcessStartInfo();
                p.FileName = "RalnoRa.GC.Launcher.exe";
                p.Arguments = "/AfterUpdate";
                // Extra switches are added only for non-default names, so IniFile "shop.ini" adds
                // " /IniFile=shop.ini".
                if (Constant.IniFile != "xd.ini")
                    p.Arguments += " /IniFile=" + Constant.IniFile;
                if (Constant.LicFile != "xd.lic")
                    p.Arguments += " /LicFile=" + Constant.LicFile;
                Process.Start(p);
                GlobalVars.GlobalHideShutdownConfirmation = true;
                Now();
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                Now();
            }
        }

        /// <summary>
        /// Same steps as RestartGC but starts xdwin.exe. There is no finally block, so if
        /// Process.Start throws, the error is printed and the current process keeps running.
        /// </summary>
        public static void RestartXD()
        {
            try
            {
                var p = new ProcessStartInfo();
                p.FileName = "xdwin.exe";
                p.Arguments = "/AfterUpdate";
                if (Constant.IniFile != "xd.ini")
                    p.Arguments += " /IniFile=" + Constant.IniFile;
                if (Constant.LicFile != "xd.lic")
                    p.Arguments += " /LicFile=" + Constant.LicFile;
                Process.Start(p);
                GlobalVars.GlobalHideShutdownConfirmation = true;
                Now();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }
    }
}
