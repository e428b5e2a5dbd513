/*
 * Window for managing plugins. The constructor creates a PluginManagerViewModel and binds it as
 * DataContext. Browse lets the user pick a .dll, copies it into the "plugins" folder under the
 * working directory, registers it with the view model and refreshes the grid. The save button
 * commits the view model's changes and then closes the window.
 */
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PluginManagerView.xaml
    /// </summary>
    public partial class PluginManagerView
    {
        PluginManagerViewModel _viewModel;

        public PluginManagerView()
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/piece.png",
                IconPathType = UriKind.Absolute
            });

            this.InitializeComponent();
            PluginManagerViewModel _viewModel = new PluginManagerViewModel();
            this._viewModel = _viewModel;
            this.DataContext = _viewModel;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Changes are committed before Close, so closing never skips the save.
            this._viewModel.SaveChanges();
            this.Close();
        }

        private void LoadFile()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.DefaultExt = ".dll"; // Required file extension (default)
            openFileDialog.Filter = "Plugin Files (*.dll)|*.dll";

            Nullable<bool> result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool; cancelling yields false, and only true goes on.
            if (result == true)
            {
                string pathFile = openFileDialog.FileName;
                string namePlugin = Path.GetFileName(pathFile);
                try
                {
                    // File.Copy is called without overwrite, so a plugin with the same file name
                    // already present throws IOException. A missing plugins folder throws
                    // DirectoryNotFoundException. Either way the exception is logged, and
                    // LoadNewPlugin and the refresh are skipped.
                    File.Copy(pathFile, Path.Combine("plugins", namePlugin));
                    // Only the bare file name is passed on, matching the copy's name inside the
                    // plugins folder.
                    this._viewModel.LoadNewPlugin(namePlugin);
                    this.grid.RefreshData();

                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        private void Browse_Button_Click(object sender, RoutedEventArgs e)
        {
            this.LoadFile();
        }
    }
}
