/*
 * Lets the user finish a licence dialog in one of three ways: save through the view model, import
 * a replacement .lic file, or quit. Importing first renames any existing licence file aside with a
 * time suffix. It then moves the chosen file into the cfg folder under the configured licence
 * name, starts the launcher with any non-default ini and licence names, and shuts the application
 * down so the new licence level takes effect on restart. Errors from the file moves are logged,
 * and the application then keeps running.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;

using DevExpress.Xpf.Core;
using Microsoft.Win32;

using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for LicenceUsageView.xaml
    /// </summary>
    public partial class LicenceUsageView : DXWindow
    {
        private LicenceUsageViewModel _viewModel;


        public LicenceUsageView()
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/piece.png",
                IconPathType = UriKind.Absolute
            });

            InitializeComponent();

            _viewModel = new LicenceUsageViewModel();
            DataContext = _viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The window closes only when SaveChanges reports true; on false it stays open.
            if (_viewModel.SaveChanges() == true)
            {
                this.Close();
            }
        }

        private void Browse_Button_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".lic";
            dlg.Filter = RalnoRa.Utils.Localization.Language.Translate(44211) + " (*.lic)|*.lic";

            if (dlg.ShowDialog() == true)
            {
                string tempfile = dlg.FileName;

                try
                {
                    string Dest = Constant.PathLicense + Constant.LicFile;
                    if (File.Exists(Dest))
                    {
                        // Year, month, day, hour, minute and second are appended as plain numbers
                        // with no separators, so the previous licence is kept instead of being
                        // overwritten by the move below.
                        File.Move(Dest, Constant.PathLicense + "LicMovedOn" + DateTime.Now.Year.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Day.ToString() + DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + ".lic");
                    }
                    // File.Move throws if the target already exists or the source is gone; that
                    // reaches the outer catch, which logs the error and skips both the restart and
                    // the shutdown.
                    File.Move(tempfile, Path.Combine("..\\..\\cfg", Constant.LicFile));

                    //Arranca com o nivel de licenca do novo ficheiro lic

                    try
                    {
                        System.Diagnostics.ProcessStartInfo Info = new System.Diagnostics.ProcessStartInfo();
                        Info.FileName = "RalnoRa.GC.Launcher.exe";
                        // A switch is appended only for a name that differs from xd.ini or xd.lic,
                        // so with both defaults the launcher is started with no switches.
                        if (Constant.IniFile != "xd.ini")
                        {
                            Info.Arguments += " /IniFile=" + Constant.IniFile;
                        }
                        if (Constant.LicFile != "xd.lic")
                        {
                            Info.Arguments += " /LicFile=" + Constant.LicFile;
                        }
                        System.Diagnostics.Process.Start(Info);
                    }
                    catch
                    {

                    }
                    // Runs whether or not the launcher started, because the inner catch swallows
                    // any launch failure.
                    Shutdown.Now();
                }
                catch (Exception xpto)
                {

                    Log.Write(xpto);
                }
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // Ends the application through Shutdown.Now without calling SaveChanges.
            Shutdown.Now();
        }

    }
}
