/*
 * Reads optional /IniFile= and /LicFile= startup arguments into Constant, keeping a name only when
 * that file exists in a cfg folder two levels above the working directory. It then opens
 * MainWindow as a modal dialog if the language file is present, and kills the process otherwise.
 * Parse errors are shown and written to log.txt, but startup continues. Exiting the application
 * also kills the process outright.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using RalnoRa.UI;
using RalnoRa.Utils;
using QUAMEVEL.Views;
using DevExpress.Xpf.Core;
using QUAMEVEL.Utils;
using QUAMEVEL.ViewModel;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;

namespace QUAMEVEL
{
    public partial class App : Application
    {
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // Kill ends the process at once, stopping any threads still running instead of waiting
            // for normal shutdown to finish.
            Process.GetCurrentProcess().Kill();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                for (int i = 0; i != e.Args.Length; ++i)
                {
                    // A bare argument ending in .lic is skipped, while one carrying the switch
                    // passes, so "/LicFile=xd.lic" is handled and "xd.lic" is not.
                    if (e.Args[i].ToLower().EndsWith(".lic") == false || e.Args[i].Contains("/LicFile=", StringComparison.InvariantCultureIgnoreCase))
                    {
                        if (e.Args[i].Contains("/IniFile=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string[] arg1 = e.Args[i].Split('=');

                            // Only the text between the first and second '=' is used, so
                            // "/IniFile=xd.ini" checks ..\..\cfg\xd.ini relative to the working
                            // directory, and Constant stays unchanged when that file is missing.
                            if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg") + Path.DirectorySeparatorChar.ToString() + arg1[1])))
                            {
                                Constant.IniFile = arg1[1];
                            }
                        }

                        if (e.Args[i].Contains("/LicFile=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            string[] arg2 = e.Args[i].Split('=');

                            if (File.Exists(Path.GetFullPath(Path.Combine("..", "..", "cfg") + Path.DirectorySeparatorChar.ToString() + arg2[1])))
                            {
                                Constant.LicFile = arg2[1];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                File.WriteAllText("log.txt", ex.ToString());
            }

            if (File.Exists(Constant.PathConfig + Constant.LangFile) == false)
            {
                Process.GetCurrentProcess().Kill();
            }
            else
            {
                MainWindow frmMainWindow = new MainWindow();
                // ShowDialog blocks until the main window closes, so the theme update below runs
                // only after that.
                frmMainWindow.ShowDialog();
            }

            ApplicationThemeHelper.UpdateApplicationThemeName();
        }
    }
}
