/*
 * Lets the user pick one blocked cashier account and unblock it. Blocked cashiers are filtered
 * from the global business-account list, and an informational message ends the call when none
 * exist. On confirmation, the chosen account's blocked flag is cleared, its blind-close try
 * counter is set to zero, and both are saved.
 */
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.CASHIER_UNLOCK)]
    public class UnlockCashier : XDFunction
    {
        /// <summary>
        /// Created on first request and reused for later requests.
        /// </summary>
        private UnlockCashierProperties _functionProperties;

        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Null entries are skipped; an account qualifies only when its type is Cashier and it
            // is flagged as blocked.
            List<BusinessAccount> blockedCashiers = GlobalVars.GlobalListBusinessAccount.FindAll(x =>
                x != null && x.Type == (int)BusinessAccountType.Cashier && x.IsCashierBlocked);
            // FindAll returns an empty list when nothing matches, so the count test decides this
            // branch.
            if (blockedCashiers == null || blockedCashiers.Count <= 0)
            {
                MessageDG.ShowExclamation(
                    functionPanel.mainWindow,
                    Language.Translate(LanguageIndex.MESSAGE_TITLE_INFORMATION),
                    Language.Translate(LanguageIndex.NO_BLOCKED_CASHIER));
                return;
            }
            // The first blocked cashier is preselected, and the entries are displayed by their
            // Name property.
            RequestItemOptions<BusinessAccount> businessAccountRequestItemOptions = new RequestItemOptions<BusinessAccount>(
                Language.Translate(LanguageIndex.SELECT_CASHIER), blockedCashiers.First(), blockedCashiers, "Name");
            // A false result skips every change below.
            var dialog = MessageDispatcher.RequestData(Language.Translate(LanguageIndex.BLOCKED_CASHIER), 500, 0, businessAccountRequestItemOptions);
            if (dialog)
            {
                BusinessAccount selectedCashier = businessAccountRequestItemOptions.Value;
                ConfigProvider configProvider = new ConfigProvider();
                // The blind-close settings are keyed by the cashier id as text, and Get is called
                // with this object before TriesCount is changed.
                BlindCloseConfig blindCloseConfig = new BlindCloseConfig { SecondaryId = selectedCashier.Id.ToString() };
                configProvider.Get(blindCloseConfig);
                selectedCashier.IsCashierBlocked = false;
                blindCloseConfig.TriesCount = 0;
                // The account and the configuration are saved by two separate calls, account
                // first.
                DataOperationsManager.Save(new BusinessAccountProvider(), selectedCashier);
                DataOperationsManager.Save(configProvider, blindCloseConfig);
            }
        }

        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.UNLOCK_CASHIER);
        }

        public FunctionProperties GetFunctionProperties()
        {
            return _functionProperties ?? (_functionProperties = new UnlockCashierProperties());
        }
    }
}
