/*
 * Code-behind for the retail cashier management window, which hands nearly all its work to a
 * CashierManagementViewHelper built around the same view model. The grid double-click, the edit,
 * print and cancel buttons, and the view model's open-session and close-session requests each go
 * to one helper call. The window itself only sets the data context and the cancel result.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Helpers;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class CashierManagementRetailView
    {
        #region Contructors

        private CashierManagementViewModel _viewModel;
        private readonly CashierManagementViewHelper _helper;
        private DXToolWindow _dXTool;
        public CashierManagementRetailView(CashierManagementViewModel viewModel)
        {
            _dXTool = new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-edit.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            _viewModel = viewModel;

            this.DataContext = _viewModel;

            //Carrega o helper com as propriedades e métodos específicos para a view.
            _helper = new CashierManagementViewHelper(_viewModel);

            // Events
            _viewModel.CloseSessionRequest += OnCloseSessionRequest;
            // Both requests are raised by the view model. The helper then runs the same session
            // actions a button click would.
            _viewModel.OpenSessionRequest += OnOpenSessionRequest;
        }
        #endregion

        #region UI Actions

        private void Grid_RowDoubleClick(object sender, RoutedEventArgs e)
        {
            _helper.GridRowDoubleClick();
        }
        private void BtEditValues_Click(object sender, RoutedEventArgs e)
        {
            // The isRetail flag tells the shared helper that this call comes from the retail view.
            _helper.EditDeclaredValuesInSessionClick(isRetail: true);
        }

        private void BtPrintSession_Click(object sender, RoutedEventArgs e)
        {
            _helper.PrintCashierSessionClick();
        }

        private void OnCloseSessionRequest(object sender, CashierSessionEventArgs e)
        {
            // Only the close request carries a session. It is passed unchanged to the helper.
            _helper.CloseSessionClick(e.Session);
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window and makes its ShowDialog call return false.
            DialogResult = false;
        }
        #endregion

        #region ViewModel Events

        private void OnOpenSessionRequest(object sender, EventArgs e)
        {
            _helper.OpenSessionClick();
        }

        #endregion

    }
}
