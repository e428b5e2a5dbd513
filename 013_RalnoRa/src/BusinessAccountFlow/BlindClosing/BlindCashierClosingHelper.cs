using System;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.BusinessAccountFlow.BlindClosing
{
    /// <summary>
    /// Turning blind closing on for a cashier account whose session is open: the session was opened
    /// under the normal closing, so the user is asked to close it first.
    /// </summary>
    public static class BlindCashierClosingHelper
    {
        /// <summary>
        /// Cancel when nothing needs asking (blind closing stays off, was already on, or the cashier
        /// has no open session). Otherwise Yes after showCashierClosing ran, or No when the user
        /// declined (the caller then saves nothing).
        /// </summary>
        public static MessageResult AskForCashierClosingIfBlindConfigWasDisabled(BlindCloseConfig newConfig, bool wasActive, Action showCashierClosing)
        {
            int cashierId;
            if (!newConfig.Active || wasActive || !int.TryParse(newConfig.SecondaryId, out cashierId)
                || !new CashierAccountSessionProvider().IsOpenCashier(cashierId))
            {
                return MessageResult.Cancel;
            }

            if (MessageDispatcher.Show("A caixa tem uma sessão aberta. Para ativar o fecho cego, a caixa tem de ser fechada. Fechar a caixa agora?",
                    RalnoRa.Utils.Constant.ApplicationName, MessageButton.YesNo, MessageImage.Question, MessageResult.No) != MessageResult.Yes)
            {
                return MessageResult.No;
            }

            showCashierClosing?.Invoke();
            return MessageResult.Yes;
        }
    }
}
