/*
 * Drives the cashier-session grid's actions: each handler loads the selected session, or the one
 * passed in, through one CashierAccountSessionProvider and opens a modal view for it. Viewing
 * movements, printing and closing first call VerifyAccountPermission, which shows a warning and
 * stops the action when the current user is refused access to the session's business account.
 * Handlers whose dialogs can change sessions call RebuildItensInGrid on the view model after the
 * dialog, since ShowDialog blocks until it closes.
 */
using System;
using System.Linq;
using System.Windows;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views.Helpers
{
    public class CashierManagementViewHelper
    {
        #region Members

        readonly CashierManagementViewModel _viewModel;
        readonly CashierAccountSessionProvider _cashierAccountSessionProvider;

        #endregion

        #region Constructors

        public CashierManagementViewHelper(CashierManagementViewModel viewModel)
        {
            _viewModel = viewModel;
            _cashierAccountSessionProvider = new CashierAccountSessionProvider();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Does nothing when no row is selected; otherwise opens the movements dialog for that
        /// session only if the user may access its account.
        /// </summary>
        public void GridRowDoubleClick()
        {
            if (_viewModel.SelectedCashierSession == null)
                return;

            CashierAccountSession session = _cashierAccountSessionProvider.Get(_viewModel.SelectedCashierSession.Id);

            if (!VerifyAccountPermission(session))
                return;

            var movementsView = new CashierManagementMovementsView(new CashierManagementMovementsViewModel(session));
            movementsView.ShowDialog();
        }

        public void EditDeclaredValuesInSessionClick(bool isRetail)
        {
            FunctionResponse response = _viewModel.CanEditDeclaredValuesInCashier();
            // The can-edit check blocks only retail callers; for non-retail callers a failed
            // response is ignored and the editor opens anyway, and a null response is treated as
            // allowed.
            if (isRetail && response != null && !response.Success)
            {
                MessageDispatcher.Show(response.GetErrorMessage(), RalnoRa.Utils.Localization.Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                return;
            }

            CashierAccountSession session = _cashierAccountSessionProvider.Get(_viewModel.SelectedCashierSession.Id);

            // The CloseCashierViewModel is given the session and no business account here, the
            // reverse of CloseSessionClick.
            var openCashierView = new CloseCashierView(new CloseCashierViewModel(true, null, session));
            openCashierView.ShowDialog();
            _viewModel.RebuildItensInGrid();
        }

        public void PrintCashierSessionClick()
        {
            CashierAccountSession session = _cashierAccountSessionProvider.Get(_viewModel.SelectedCashierSession.Id);

            if (!VerifyAccountPermission(session))
                return;

            RalnoRa.Utils.CashierSessionClosingPrinter printer = new RalnoRa.Utils.CashierSessionClosingPrinter();
            printer.DoPrint(_viewModel.SelectedCashierSession.Id);
        }

        public void CloseSessionClick(CashierAccountSession session)
        {
            // The account is looked up from the session's CashierAccountId and passed to the close
            // view in place of a session.
            BusinessAccount ba = new BusinessAccountProvider().Get(session.CashierAccountId);

            if (!VerifyAccountPermission(session))
                return;

            var closeCashierView = new CloseCashierView(new CloseCashierViewModel(true, ba, null));
            closeCashierView.ShowDialog();
            _viewModel.RebuildItensInGrid();
        }

        public void OpenSessionClick()
        {
            var openCashierView = new OpenCashierView(new OpenCashierViewModel());
            openCashierView.ShowDialog();
            _viewModel.RebuildItensInGrid();
        }

        private bool VerifyAccountPermission(CashierAccountSession cashierSession)
        {
            // The account is found in the in-memory global list; FirstOrDefault yields null when
            // no entry has the session's account id.
            BusinessAccount account = RalnoRa.Utils.GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == cashierSession.CashierAccountId);
            bool authorize = new BusinessAccountAuthorizer(new BusinessAccountPasswordRequester()).AuthorizeUserToAccessAccount(SystemSettings.CurrentUser, account);

            if (!authorize)
            {
                MessageDispatcher.Show(RalnoRa.Utils.Localization.Language.Translate(46986), RalnoRa.Utils.Localization.Language.Translate(63), MessageButton.OK, MessageImage.Warning);
            }

            return authorize;
        }

        #endregion
    }
}
