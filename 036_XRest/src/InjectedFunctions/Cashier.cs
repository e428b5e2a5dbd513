/*
 * Opens one cashier window chosen by a numeric button parameter: 0 opens the operation selector, 1
 * opening, 2 to 4 manual movements, and 5 closing. Non-numeric text shows a warning, offline mode
 * refuses 2 to 4, and values outside 0 to 5 give a warning because no window is built. The cached
 * properties refuse execution while the global employee number is zero or below.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Dialog;

namespace XRest.InjectedFunctions
{
	[FunctionDescription(46350)]
	public class Cashier : XDFunction
	{
		private CashierFunctionProperties _functionProperties;

		public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
		{
			int cashierMovement;

			// An empty or null parameter fails TryParse, which leaves cashierMovement at 0 and
			// opens the selector. Only non-empty, non-numeric text is refused.
			if (!int.TryParse(buttonParameter, out cashierMovement) && !string.IsNullOrEmpty(buttonParameter))
			{
				MessageDG.ShowExclamation(functionPanel.mainWindow, Language.Translate(63), Language.Translate(5002));
				return;
			}

			// Example: offline, 3 is refused, while 1 and 5 still open their windows.
			if (GlobalVars.IsOffline && (cashierMovement > 1 && cashierMovement < 5))
			{
				MessageDG.ShowExclamation(functionPanel.mainWindow, "", Language.Translate(38595));
				return;
			}

			var window = GetCashierMovementUI(cashierMovement);

			if (window == null)
			{
				MessageDG.ShowExclamation(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(10171));
				return;
			}

			window.ShowAll();
			window.Modal = true;
		}

		public string GetFunctionName()
		{
			return Language.Translate(46368);
		}

		public FunctionProperties GetFunctionProperties()
		{
			return _functionProperties ?? (_functionProperties = new CashierFunctionProperties());
		}

		Gtk.Window GetCashierMovementUI(int cashierMovement)
		{
			// For example, -1 or 6 returns null, which ExecuteFunction reports as warning 10171.
			if (cashierMovement < 0 || cashierMovement > 5)
				return null;

			Window parentWindow = WidgetUtil.GetActiveWindow();

			switch (cashierMovement)
			{
				case 0:
					return new CashierOperationSelectorUI(parentWindow);
				case 1:
					return new CashierOpeningUI(parentWindow, Language.Translate(10155), 0);
				case 2:
				case 3:
				case 4:
					// The caption code depends on the movement: 2 gives 10156, 3 gives 10157 and 4
					// gives 10158. The movement number is also passed to the window.
					return new ManualCashierMovementsUI(parentWindow, Language.Translate(10154 + cashierMovement), cashierMovement);
				case 5:
					return new CashierClosingUI(parentWindow, Language.Translate(10168), null, null, true);
			}

			// The range check above and the cases cover 0 to 5, but the switch has no default, so
			// the method still needs a return here.
			return null;
		}
	}

	public class CashierFunctionProperties : FunctionProperties
	{
		private string _unableToExecuteMessage;

		public override bool CanBeLoaded()
		{
			return true;
		}

		public override bool CanExecute()
		{
            // Refused when the global employee number is zero or negative.
            if (GlobalVars.GlobalEmployeeNumber <= 0)
			{
				_unableToExecuteMessage = Language.Translate(10170);
				return false;
			}
			else
			{
				_unableToExecuteMessage = "";
			}
			return true;
		}

		public override string UnableToExecuteMessage => _unableToExecuteMessage;
	}
}
