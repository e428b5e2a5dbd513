/*
 * Shows a modal PasswordUI dialog over the active window for a business account and returns true
 * only on an Accept response.
 */
using RalnoRa;
using RalnoRa.BusinessAccountFlow.Authorization;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class BusinessAccountPasswordUIRequester : IBusinessAccountPasswordRequester
    {
        public bool RequestPassword(BusinessAccount businessAccount)
        {
            var dialog = new PasswordUI(WidgetUtil.GetActiveWindow(), businessAccount.Password, Language.Translate(2450) + " - " + businessAccount.Name);
            var result = dialog.Run();
            // Any other response, including closing the dialog, counts as refusal.
            return result == (int)Gtk.ResponseType.Accept;
        }
    }
}
