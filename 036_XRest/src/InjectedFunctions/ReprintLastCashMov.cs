/*
 * Reprints the latest cash movement of a business account. The button parameter gives the account
 * id. When it is blank, the operator picks one of the online cashier accounts the current user may
 * access. The chosen id then goes through the same parsing, lookup and print steps as one given by
 * the button. Execution is refused while the employee number is zero.
 */
using System.Linq;

using Gtk;

using RalnoRa.Business;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46370)]
    public class ReprintLastCashMov : XDFunction
    {
        private ReprintLastCashMovFunctionProperties _functionProperties;

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            var providerCaixa = new BusinessAccountLedgerProvider();
            var accountId = buttonParameter;
            // Example: a parameter of "12" skips the prompt and prints the last movement of
            // account 12. A parameter of "abc" also skips the prompt but fails the parse below.
            if (string.IsNullOrWhiteSpace(accountId))
            {
                // A null result from GetAll leaves the list null, and the next check treats that
                // like an empty list.
                var allCaixas = new BusinessAccountProvider().GetAll()?.FindAll(x => x.IsOnlineCashier() && UserHasAccessToAccount(x, SystemSettings.CurrentUser));
                if (allCaixas == null || !allCaixas.Any())
                {
                    MessageDG.ShowError(functionPanel.mainWindow, Language.Translate(65), Language.Translate(42226));
                    return;
                }
                RequestItemOptions cashierSelection = new RequestItemOptions(Language.Translate(10169), 1, allCaixas, "Name", "Id") { CaptionPosition = LabelPosition.Left };
                // Cancelling the selection ends the function without printing.
                if (MessageDispatcher.RequestData(Language.Translate(46324), 500, 0, cashierSelection))
                {
                    accountId = allCaixas.Find(x => x.Id == (int)cashierSelection.Value).Id.ToString();
                }
                else
                {
                    return;
                }
            }

            if (!int.TryParse(accountId, out var id))
            {
                MessageDG.ShowError(functionPanel.mainWindow, Language.Translate(63), Language.Translate(5002));
                return;
            }
            // A null result is reported as an exclamation, and nothing is printed.
            var iLastMov = providerCaixa.GetLastCxMovement(id);
            if (iLastMov == null)
            {
                MessageDG.ShowExclamation(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(44764));
                return;
            }
            XCPrintSystem.PrintFunctionCAIXA(iLastMov);
        }

        private bool UserHasAccessToAccount(BusinessAccount account, UserBE user)
        {
            // Builds a new authorizer with a dummy password requester for each account checked and
            // returns its verdict for the user.
            var authorizer = new BusinessAccountAuthorizer(new DummyBusinessAccountPasswordRequester());
            return authorizer.AuthorizeUserToAccessAccount(user, account);
        }

        public string GetFunctionName() => Language.Translate(46369);

        public FunctionProperties GetFunctionProperties() => _functionProperties ?? (_functionProperties = new ReprintLastCashMovFunctionProperties());
    }

    public class ReprintLastCashMovFunctionProperties : FunctionProperties
    {
        private string _unableToExecuteMessage;

        public override bool CanBeLoaded() => true;

        public override bool CanExecute()
        {
            // Only an employee number of exactly zero blocks execution. The translated message is
            // kept for UnableToExecuteMessage and cleared on success.
            if (GlobalVars.GlobalEmployeeNumber == 0)
            {
                _unableToExecuteMessage = Language.Translate(2004);
                return false;
            }
            else
            {
                _unableToExecuteMessage = "";
                return true;
            }
        }

        public override string UnableToExecuteMessage => _unableToExecuteMessage;
    }
}
