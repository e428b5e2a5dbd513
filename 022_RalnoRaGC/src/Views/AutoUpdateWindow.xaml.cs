/*
 * Update window that, depending on its start mode, runs an update check, starts a download, or
 * applies a local file through an AutoUpdateViewModel. Static UpdateUtils events set the progress
 * bar's range and position. A single action button acts on the view model's Status. After a
 * success it sets the static ClosingApp flag, restarts the launcher with /AfterUpdate and shuts
 * the application down. When already up to date or offline it closes the window. Any other status
 * runs the view model's next operation.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using RalnoRa.GC.Core.ViewModel;
using AutoUpdateViewModel = RalnoRa.ViewModel.AutoUpdateViewModel;
using RalnoRa.Utils;
using System.Configuration;
using System.Reflection;

namespace RalnoRa.GC.Views
{
    public partial class AutoUpdateWindow : ISimpleView
    {
        /// <summary>
        /// Static, so once a successful update starts the restart it stays set for the rest of the
        /// process; nothing in this class clears it.
        /// </summary>
        static bool _closingApp = false;

        public static bool ClosingApp { get { return _closingApp; } }

        public AutoUpdateViewModel ViewModel
        {
            get;
            private set;
        }

        /// <summary>
        /// localFile is used only in LocalFileStart mode.
        /// </summary>
        public AutoUpdateWindow( AutoUpdateViewModel.UpdateMode uMode = AutoUpdateViewModel.UpdateMode.NormalStart, String localFile = null )
        {
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle { IconPathType = UriKind.Absolute, IconPath="pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-update.png" });
            InitializeComponent();
            ViewModel = new AutoUpdateViewModel(this);
            this.DataContext = ViewModel;
            // The handlers are attached to the static events before any operation starts, so the
            // first progress report already finds them.
            RalnoRa.Utils.UpdateUtils.SetProgressCounter += new EventHandler<RalnoRa.Utils.UpdateUtils.SetProgressCounterArgs>(UpdateUtils_SetProgressCounter);
            RalnoRa.Utils.UpdateUtils.IncrementedProgress += new EventHandler<RalnoRa.Utils.UpdateUtils.IncrementedProgressArgs>(UpdateUtils_IncrementedProgress);

            switch ( uMode )
            {
                case AutoUpdateViewModel.UpdateMode.NormalStart:
                    // Fires a synthetic click on the CheckUpdate button, so normal start runs
                    // whatever that button triggers. This happens during construction, before the
                    // window is shown.
                    CheckUpdate.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent)); 
                    // Only normal start adds the right-click spy hook; the download and local-file
                    // modes skip it.
                    VerifySpyPlugin();
                    break;
                case AutoUpdateViewModel.UpdateMode.DownloadStart:
                    // Download mode first puts the view model into its pre-download state, then
                    // starts the operation at once without waiting for the user.
                    ViewModel.SetPreDownloadMode();
                    ViewModel.DoOperation();
                    break;
                case AutoUpdateViewModel.UpdateMode.LocalFileStart:
                    ViewModel.StartAutoPen(localFile);
                    break;
            }

        }

        private void VerifySpyPlugin()
        {
            //we need to get the assembly config

            var assemblyConfig =
              ConfigurationManager.OpenExeConfiguration(
                Assembly.GetExecutingAssembly().Location);

            bool enableSpy = false;

            try
            {
                //find the entry in the settings and read an boolean out of it

                if (assemblyConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    enableSpy =
                        Convert.ToBoolean(assemblyConfig.AppSettings.Settings["Spy Enable"].Value);
            }
            catch
            {
                //something went wrong... we will disable the spy then
                enableSpy = false;
            }

            if (enableSpy)
            {
                if (System.IO.File.Exists("plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll"))
                {
                    this.MouseRightButtonDown += (s, ev) => { ((MainWindowViewModel)(Application.Current.MainWindow.DataContext)).SpyEvent.MouseDown(); };
                }
            }
        }

        void UpdateUtils_IncrementedProgress(object sender, RalnoRa.Utils.UpdateUtils.IncrementedProgressArgs e)
        {
            // Invoke runs the update on the bar's own thread and blocks the raising thread until
            // it is done, which works whichever thread UpdateUtils raises on.
            updateProgress.Dispatcher.Invoke( (Action)(() => updateProgress.Value = e.Progress) );
        }

        void UpdateUtils_SetProgressCounter(object sender, RalnoRa.Utils.UpdateUtils.SetProgressCounterArgs e)
        {
            // Maximum is the total step count, and IncrementedProgress sets Value directly, so
            // e.Progress is an absolute position. For example, Count 40 followed by Progress 10
            // shows the bar a quarter filled.
            updateProgress.Dispatcher.Invoke((Action)(()=>updateProgress.Maximum=e.Count));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // WaitCursor is disposed at the end of the using block, so the busy cursor covers
            // whichever branch runs, including the launcher start.
            using ( new RalnoRa.GC.Utils.WaitCursor() )
            {

                if ( ViewModel.Status == AutoUpdateViewModel.UpdateStatus.Success )
                {
                    // Set before the restart attempt, so it stays true even if the launcher cannot
                    // be started.
                    _closingApp = true;
                    // Restart Launcher
                    // Add argument '/AfterUpdate' to launcher

                    try
                    {
                        ProcessStartInfo psi = new ProcessStartInfo();
                        psi.FileName = "RalnoRa.GC.Launcher.exe";
                        psi.Arguments = "/AfterUpdate";
                        // Extra switches are added only when the current files differ from the
                        // default names. For example, IniFile "site.ini" gives the arguments
                        // /AfterUpdate /IniFile="site.ini".
                        if (Constant.IniFile != "xd.ini")
                            psi.Arguments += " /IniFile=\"" + Constant.IniFile + "\"";
                        if (Constant.LicFile != "xd.lic")
                            psi.Arguments += " /LicFile=\"" + Constant.LicFile + "\"";
                        // Any failure to start the launcher is swallowed by the empty catch below.
                        Process.Start(psi);
                    }
                    catch { }

                    // Runs whether or not the launcher started.
                    RalnoRa.Utils.Shutdown.Now(false);

                }
                else if ( ViewModel.Status == AutoUpdateViewModel.UpdateStatus.UpToDate || ViewModel.Status == AutoUpdateViewModel.UpdateStatus.NoConnection )
                {
                    // There is nothing to install or no server was reached, so the button only
                    // closes the window.
                    Close();
                }
                else if ( ViewModel.Status == AutoUpdateViewModel.UpdateStatus.Error )
                {
                    // Error and every remaining status both call DoOperation, whose effect depends
                    // on the view model's current state.
                    ViewModel.DoOperation();
                }
                else
                {
                    ViewModel.DoOperation();
                }
            }
        }
    }
}
