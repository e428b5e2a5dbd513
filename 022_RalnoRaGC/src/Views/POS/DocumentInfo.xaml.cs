/*
 * Shows a sales document's view model in a window bound to it as DataContext, where Enter moves
 * focus to the next field and OK just closes the window.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RalnoRa.GC.Views.POS
{
    public partial class DocumentInfo : DXWindow
    {
        private SalesDocumentViewModel _viewModel;

        public DocumentInfo(SalesDocumentViewModel viewModel)
        {
            _viewModel = viewModel;
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            DataContext = _viewModel;
            // PreviewKeyDown tunnels down from the window, so Enter is seen here before the
            // focused editor handles it.
            PreviewKeyDown += DocumentInfo_KeyDown;
        }

        private void DocumentInfo_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return) Utils.Utils.FocusNext();
        }

        #region EVENTS

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
