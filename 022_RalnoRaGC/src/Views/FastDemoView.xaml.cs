/*
 * Tool window that imports the current demo and then restarts the application. The constructor
 * binds a new view model as DataContext. The Import button runs ImportCurrentDemo under a progress
 * dialog and reports a failure, or, after the user confirms with OK, starts the launcher and shuts
 * down.
 */
using DevExpress.Xpf.Core;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class FastDemoView : DXWindow
    {
        private FastDemoViewModel _viewModel = null;
        
        public FastDemoView()
        {
            // Applies tool-window styling with a gear icon and the main window as owner, without
            // keeping the window topmost.
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPathType = System.UriKind.Absolute,
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", 
                Topmost = false, 
                Owner= Application.Current.MainWindow });
            
            this.InitializeComponent();
            this._viewModel = new FastDemoViewModel();
            this.DataContext = this._viewModel;
        }

        private void Exit_Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Import_Button_Click(object sender, RoutedEventArgs e)
        {
            // The import runs inside ProgressDialog.Execute, and OperationFailed decides between
            // the error message and the restart prompt.
            ProgressDialogResult result = ProgressDialog.Execute(Window.GetWindow(this), Language.Translate(41343), () =>
            {
                _viewModel.ImportCurrentDemo();
            });
            if (result.OperationFailed)
            {
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Error, Language.Translate(41344),
                    Language.Translate(41346));
            }
            else
            {
                if (MessageDispatcher.Show(Language.Translate(41345), Language.Translate(41344),
                    RalnoRa.Framework.MessageButton.OK)
                    == RalnoRa.Framework.MessageResult.OK)
                {
                    GlobalVars.GlobalHideShutdownConfirmation = true;

                    try
                    {
                        ProcessStartInfo si = new ProcessStartInfo();
                        si.FileName = "RalnoRa.GC.Launcher.exe";
                        // Only non-default file names are passed on. Example: IniFile "other.ini"
                        // with the default license file gives Arguments " /IniFile=other.ini";
                        // with both defaults, no arguments are passed.
                        if (Constant.IniFile != "xd.ini")
                        {
                            si.Arguments += " /IniFile=" + Constant.IniFile;
                        }
                        if (Constant.LicFile != "xd.lic")
                        {
                            si.Arguments += " /LicFile=" + Constant.LicFile;
                        }
                        Process.Start(si);
                    }
                    catch (Exception ex)
                    {
                    }                    

                    // Shutdown runs whether or not the launcher started, because any exception
                    // from Process.Start is discarded above.
                    Shutdown.Now(false);
                    
                }

            }
        }
    }
}
