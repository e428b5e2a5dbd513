/*
 * Shows the cashier-opening dialog for an account and blocks in Run until it responds, returning
 * true only for an OK response.
 */
using RalnoRa.BusinessAccountFlow.CashierSession;
using RalnoRa.Entities;
using XRest.UI_Dialog;
using Gtk;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public class CashierOpeningRequester : ICashierOpeningRequester
	{
		public bool RequestOpening(BusinessAccount cashierAccount)
		{
			var ui = new CashierOpeningUI(WidgetUtil.GetActiveWindow(), Language.Translate(10155), cashierAccount.Id);
			ui.ShowAll();

			return ui.Run() == (int)ResponseType.Ok;
		}
	}
}
