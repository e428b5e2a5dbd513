/*
 * Sets the cashier that the next invoice goes to, stored in
 * GlobalVars.NextInvoiceDestinationCashier. The candidates are business accounts that are online
 * cashiers and that the current user is authorized to access. A numeric button parameter selects a
 * cashier directly, but only if it is among the candidates. An empty parameter opens a selection
 * dialog, and non-numeric text shows a warning. The properties allow execution only when no
 * default business account resolves for the current user and terminal, and give a different
 * message when that default is offline.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.BusinessAccountFlow.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46208)]
    public class AlterCashier : XDFunction
    {
        /// <summary>
        /// Set when the object is built and never reassigned in this class, so
        /// GetFunctionProperties returns this same instance each time.
        /// </summary>
        private AlterCashierProperties _properties = new AlterCashierProperties();
        public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
        {
            UserBE user = SystemSettings.CurrentUser;
            BusinessAccountProvider provider = new BusinessAccountProvider();

            // Only online cashiers that the current user is authorized for are offered; GetAll
            // returning null leaves the list empty.
            List<BusinessAccount> cashierAccounts = provider.GetAll()?.FindAll(x => x.IsOnlineCashier() && UserHasAccessToAccount(x, user)) ?? new List<BusinessAccount>();

            if (!string.IsNullOrWhiteSpace(buttonParameter))
            {
                // Example: "3" parses to 3, and if an account with Id 3 is a candidate it becomes
                // the destination. If it is not, ValidateSelectedCashier shows a warning and the
                // method ends with nothing changed. Text such as "abc" fails to parse and shows
                // warning 46206.
                if (int.TryParse(buttonParameter, out int destinationCashier))
                {
                    if (ValidateSelectedCashier(destinationCashier, cashierAccounts))
                    {
                        GlobalVars.NextInvoiceDestinationCashier = cashierAccounts.First(x => x.Id == destinationCashier);
                        return;
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(46206));
                    return;
                }
            }
            else
            {
                // The list shows each account's Name and uses its Id as the selected value.
                var cashierSelection = new RequestItemOptions(Language.Translate(46204) + ":", 1, cashierAccounts, nameof(BusinessAccount.Name), nameof(BusinessAccount.Id))
                {
                    CaptionPosition = LabelPosition.Left,
                };

                // The destination changes only when the dialog is confirmed. FirstOrDefault gives
                // null if no candidate has that Id, and null is then stored.
                if (MessageDispatcher.RequestData(Language.Translate(46205), 500, 0, cashierSelection))
                    GlobalVars.NextInvoiceDestinationCashier = cashierAccounts.FirstOrDefault(x => x.Id == (int)cashierSelection.Value);
            }
        }

        /// <summary>
        /// Shows the warning itself when the Id is not among the candidates, so the caller only
        /// needs the bool.
        /// </summary>
        private bool ValidateSelectedCashier(int selectedCashierId, List<BusinessAccount> cashierAccounts)
        {
            if (cashierAccounts.Exists(c => c.Id == selectedCashierId))
                return true;

            MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(63), Language.Translate(46207));

            return false;
        }

        private bool UserHasAccessToAccount(BusinessAccount account, UserBE user)
        {
            // Builds a new authorizer for every account checked, passing a
            // DummyBusinessAccountPasswordRequester as its password requester.
            return new BusinessAccountAuthorizer(new DummyBusinessAccountPasswordRequester()).AuthorizeUserToAccessAccount(user, account);
        }

        public string GetFunctionName()
        {
            return Language.Translate(46201);
        }

        public FunctionProperties GetFunctionProperties()
        {
            return _properties ?? new AlterCashierProperties();
        }
    }

    public class AlterCashierProperties : FunctionProperties
    {
        /// <summary>
        /// Set only by CanExecute when it refuses, and translated each time UnableToExecuteMessage
        /// is read, so it reflects the last refusal.
        /// </summary>
        int errorMessageTranslateCode;

        public override bool CanBeLoaded()
        {
            return true;
        }

        public override bool CanExecute()
        {
            var cashierOptions = new DefaultBusinessAccountConfig(GlobalVars.IsOffline)
            {
                User = SystemSettings.CurrentUser,
                Terminal = IniFile.TerminalConfiguration,
            };

            var defaultBusinessAccount = new DefaultBusinessAccountGetter(new BusinessAccountProvider())
                .GetDefaultBusinessAccount(cashierOptions);

            // The offline check runs first because an offline default is also non-null; in the
            // other order, message 46202 could never be chosen.
            if (defaultBusinessAccount?.Offline == true)
            {
                errorMessageTranslateCode = 46202;
                return false;
            }

            // Any other default account that resolves also blocks execution, with its own message.
            if (defaultBusinessAccount != null)
            {
                errorMessageTranslateCode = 46362;
                return false;
            }

            return true;
        }

        public override string UnableToExecuteMessage => Language.Translate(errorMessageTranslateCode);
    }
}
