/*
 * A window for managing external connections. It passes toolbar clicks to an
 * ExternalConnectionManagerViewModel, which it also uses as its DataContext, and it moves
 * uiExtConnTabControl between its first and second tabs. New and Edit open tab 1, while Back and a
 * successful Save return to tab 0. Edit and Delete show a warning instead of acting when no
 * connection is selected. An app setting can add a right-click hook that forwards to the main
 * window's view model.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using System.IO;
using System.Configuration;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para ExternalConnectionManagerView.xaml
    /// </summary>
    public partial class ExternalConnectionManagerView : DXWindow
    {
        private ExternalConnectionManagerViewModel _viewModel;

        public ExternalConnectionManagerView()
        {
            // The DXToolWindow is built with this window and its icon style before
            // InitializeComponent, and the instance is not kept.
            new DXToolWindow(
                this,
                new DXToolWindowStyle
                {
                    IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/database-gear.png",
                    IconPathType = UriKind.Absolute
                });

            InitializeComponent();

            // The view model is created after InitializeComponent, and every click handler below
            // depends on _viewModel already being set.
            _viewModel = new ExternalConnectionManagerViewModel();
            DataContext = _viewModel;

            VerifySpyPlugin();
        }

        private void VerifySpyPlugin()
        {
            // This opens the .config file that belongs to the executing assembly's path, not
            // necessarily the host process's config.
            Configuration config = ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);
            bool spyEnable = false;

            // If the key is missing, spyEnable stays false. If the value is text Convert.ToBoolean
            // rejects, such as "yes", the FormatException is caught and the flag is also treated
            // as false.
            try
            {
                if (config.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    spyEnable = Convert.ToBoolean(config.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                spyEnable = false;
            }

            if (spyEnable)
            {
                // The path is relative, so it resolves against the current working directory, for
                // example plugins\RalnoRa.Localize.Custom.dll on Windows.
                string filepath = "plugins" + System.IO.Path.DirectorySeparatorChar + "RalnoRa.Localize.Custom.dll";
                if (File.Exists(filepath))
                {
                    // The handler assumes the main window's DataContext is a MainWindowViewModel.
                    MouseRightButtonDown += (a, b) =>
                    {
                        ((MainWindowViewModel)Application.Current.MainWindow.DataContext).SpyEvent.MouseDown();
                    };
                }
            }
        }
        private void uiOkBt_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and
            // returns true to the caller.
            DialogResult = true;
        }

        private void uiNewExtConnBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The tab switches before New runs.
            uiExtConnTabControl.SelectedIndex = 1;
            _viewModel.New();
        }

        private void uiEditExtConnBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedExtConn != null)
            {
                // Editing only switches tabs, so the second tab works on whatever SelectedExtConn
                // already holds.
                uiExtConnTabControl.SelectedIndex = 1;
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    RalnoRa.Utils.Localization.Language.Translate(35938),
                    RalnoRa.Utils.Localization.Language.Translate(35939));
            }
        }

        private void uiDeleteExtConnBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (_viewModel.SelectedExtConn != null)
            {
                // Delete runs only when a connection is selected, and it shows the same warning as
                // Edit otherwise.
                _viewModel.Delete();
            }
            else
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Warning,
                    RalnoRa.Utils.Localization.Language.Translate(35938),
                    RalnoRa.Utils.Localization.Language.Translate(35939));
            }
        }

        private void uiExtConnBackBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Back is called before the tab returns to index 0.
            _viewModel.Back();
            uiExtConnTabControl.SelectedIndex = 0;
        }

        private void uiExtConnSaveBt_ItemClick(object sender, ItemClickEventArgs e)
        {
            // If Save returns false, the second tab stays open.
            if (_viewModel.Save())
            {
                uiExtConnTabControl.SelectedIndex = 0;
            }
        }

        private void uiExtConnDBPathValue_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            FileChooserEventArgs args = new FileChooserEventArgs(FileChooserEventArgs.FileChooserAction.Open);

            // Only the Access type gets an .mdb filter, and other types keep the chooser's default
            // filter.
            if (_viewModel.SelectedExtConnType == ExtConnType.Access) 
            {
                args.Filter = "Microsoft Access Database (.mdb)|*.mdb"; 
            }

            FileChooserDialogResult result = MainWindowViewModel.ShowFileChooserDialogWithResult(this, args);

            // Cancelling leaves SelectedExtConnDBName unchanged, and only an OK result writes the
            // chosen file name.
            if (result.DialogResult == RalnoRa.GC.Core.ViewModel.DialogResult.OK)
            {
                _viewModel.SelectedExtConnDBName = result.FileName;
            }
        }

        private void uiTestConnBt_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
