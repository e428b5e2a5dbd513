/*
 * Runs the forced update and then shuts the application down. On Windows, unless the update asked
 * only to quit, it first starts xdwin.exe again with /AfterUpdate.
 */
namespace XRest
{
    public class ForcedUpdate
    {
        public static void UpdateAndRestart()
        {
            XDForceUpdate xdupdate = new XDForceUpdate();
            xdupdate.Run();

            if (RalnoRa.Utils.Platform.IsWindows && !xdupdate.JustQuitApplication)
            {
                try
                {
                    System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    startInfo.FileName = "xdwin.exe";
                    startInfo.Arguments = "/AfterUpdate";
                    // Only non-default file names are passed on; for example, an ini named
                    // shop.ini adds " /IniFile=shop.ini".
                    if (RalnoRa.Utils.Constant.IniFile != "xd.ini")
                    {
                        startInfo.Arguments += " /IniFile=" + RalnoRa.Utils.Constant.IniFile;
                    }
                    if (RalnoRa.Utils.Constant.LicFile != "xd.lic")
                    {
                        startInfo.Arguments += " /LicFile=" + RalnoRa.Utils.Constant.LicFile;
                    }
                    // Launch errors are swallowed, so shutdown still happens.
                    System.Diagnostics.Process.Start(startInfo);
                }
                catch { }
            }
            // Runs on every platform, whether or not a restart was started.
            RalnoRa.Utils.Shutdown.Now(false);                       
        }
    }
}
