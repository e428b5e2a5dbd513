/*
 * Is a docked document view for cashier sessions that passes the view model's requests on to
 * CashierManagementViewHelper. The view model raises events to print a session, close one, edit
 * its declared values or open a new one. Each event, and any grid row double-click, goes to the
 * helper, which is built on the same view model. Both Show overloads are empty because the
 * DataContext is already set in the constructor. Close marks the hosting DocumentPanel closed,
 * tells the view model, and raises ViewClosed.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Helpers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CashierManagementView.xaml
    /// </summary>
    public partial class CashierManagementView : UserControl, IView<CashierManagementViewModel>
    {
        private readonly CashierManagementViewModel _viewModel;
        private readonly CashierManagementViewHelper _helper;

        public CashierManagementView(CashierManagementViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            this.DataContext = _viewModel;
            _helper = new CashierManagementViewHelper(_viewModel);

            // The view model raises these as requests, and the handlers below forward each one to
            // the helper. The work is therefore done in the view layer.
            _viewModel.PrintCashierSessionRequest += OnPrintCashierSessionRequest;
            _viewModel.CloseSessionRequest += OnCloseSessionRequest;
            _viewModel.EditDeclaredValuesInSessionRequest += OnEditDeclaredValuesInSessionRequest;
            _viewModel.OpenSessionRequest += OnOpenSessionRequest;
        }

        private void Grid_RowDoubleClick(object sender, RoutedEventArgs e)
        {
            _helper.GridRowDoubleClick();
        }

        /// <summary>
        /// Only the close request uses e.Session. The edit request ignores the event args and
        /// passes false, and the print request also ignores them.
        /// </summary>
        private void OnEditDeclaredValuesInSessionRequest(object sender, CashierSessionEventArgs e) => _helper.EditDeclaredValuesInSessionClick(false);
        private void OnPrintCashierSessionRequest(object sender, CashierSessionEventArgs e) => _helper.PrintCashierSessionClick();
        private void OnCloseSessionRequest(object sender, CashierSessionEventArgs e) => _helper.CloseSessionClick(e.Session);
        private void OnOpenSessionRequest(object sender, EventArgs e) => _helper.OpenSessionClick();

        public CashierManagementViewModel ViewModel => this._viewModel;
        public object Ribbon => MainRibbon;
        public string ViewId => ViewModel.ViewId;
        public WindowTypes Type => WindowTypes.Entity;
        ViewModelBase IView.ViewModel => ViewModel;

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            try
            {
                // Only a ContentPresenter inside a DocumentPanel is closed. Exceptions are
                // swallowed, so the view model is still notified and ViewClosed still fires.
                ContentPresenter presenter = this.Parent as ContentPresenter;
                if (presenter != null)
                {
                    DocumentPanel parentPanel = presenter.Parent as DocumentPanel;
                    if (parentPanel != null)
                    {
                        parentPanel.Closed = true;
                    }
                }
            }
            catch (Exception) { }

            ViewModel.OnViewClosed();
            OnViewClosed();
        }

        public void Show()
        {
        }

        public void Show(object Entity)
        {
        }

        /// <summary>
        /// ViewClosed carries the view model's ViewId so that listeners can tell which view closed.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var e = new ViewClosedEventArgs(ViewModel.ViewId);
                ViewClosed(this, e);
            }
        }
    }
}
