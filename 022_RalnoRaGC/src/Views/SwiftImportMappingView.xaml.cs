/*
 * Dialog for editing the Swift import column mapping, where all the work is done by a view model
 * built from the import and the loadConfig flag, and the window only reports the outcome.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SwiftImportMappingView.xaml
    /// </summary>
    public partial class SwiftImportMappingView : DevExpress.Xpf.Core.DXWindow
    {
        #region Content
        private RalnoRa.GC.Core.ViewModel.SwiftImportMappingViewModel _viewModel;
        #endregion

        #region Constructor
        public SwiftImportMappingView(ISwiftImport iSwiftImport, bool loadConfig)
        {
            new RalnoRa.GC.Utils.DXToolWindow(this, new RalnoRa.GC.Utils.DXToolWindowStyle() { IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            _viewModel = new SwiftImportMappingViewModel(iSwiftImport, loadConfig);
            this.DataContext = _viewModel;
        }

        #endregion

        #region Events
        private void btApply_Click(object sender, RoutedEventArgs e)
        {
            // The dialog stays open when Apply returns false; callers run PreProcess only when
            // DialogResult is true.
            if (_viewModel.Apply())
            {
                this.DialogResult = true;
            }
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing without setting DialogResult leaves it null, which callers treat the same as
            // cancelling because they test for true.
            this.Close();
        }
        #endregion
    }
}
