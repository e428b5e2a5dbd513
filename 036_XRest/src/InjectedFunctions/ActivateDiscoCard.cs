/*
 * Registers a function named CARD_ACTIVATE that asks for a card number on an on-screen keyboard
 * and activates that card when Enter is pressed. The typed text becomes a number in one of three
 * ways: through the barcode masks if any are configured, through digit extraction if the terminal
 * reads numbers only, or from the raw text. A number of zero or below, or a non-null result from
 * the lock check, stops with a warning. Otherwise the card is activated and a success message
 * names it. The properties object allows loading and execution only when the product is
 * XDPOSDisco.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest;

namespace XRest.InjectedFunctions
{
	[FunctionDescription(46117)]
	public class ActivateDiscoCard : XDFunction
	{
		/// <summary>
		/// Created on the first call to GetFunctionProperties and returned on every later call, so
		/// CanExecute and UnableToExecuteMessage work on the same instance.
		/// </summary>
		private CardStatusFunctionProperties _propertires;

		public FunctionProperties GetFunctionProperties()
		{
			if (_propertires == null)
				_propertires = new CardStatusFunctionProperties();

			return _propertires;
		}

		public string GetFunctionName()
		{
			return "CARD_ACTIVATE";
		}

		public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
		{
			var strCardNumber = "";
			var iCardNumber = 0;

			var kb = new KeyboardWT((Window) functionPanel.mainWindow, true, true, Language.Translate(12271));
			kb.OnEnterKeyPress += () =>
			{
				strCardNumber = kb.ModifyEntry.Text;

				if (string.IsNullOrWhiteSpace(strCardNumber))
					return;

				// With masks configured, only a match of mask type Card sets the number. Any other
				// outcome, or masked text that does not parse, leaves it at 0 and ends in the
				// warning below.
				if (GlobalVars.GlobalBarcodeMasksList.Count > 0)
				{
					MaskTypes maskType;

					if (functionPanel.mainWindow.commandReceiver.ApplyBarcodeMasks(strCardNumber, out string maskedCode, out maskType) && maskType == MaskTypes.Card)
						int.TryParse(maskedCode, out iCardNumber);
				}
				else if (IniFile.TerminalConfiguration.ReadNumberOnly)
				{
					iCardNumber = Function.GetCardNumber(StringUtils.GetDigitsFromString(strCardNumber));
				}
				else
				{
					iCardNumber = Function.GetCardNumber(strCardNumber);
				}

				// This one check covers a failed mask match, a failed parse, and a GetCardNumber
				// result of zero or below.
				if (iCardNumber <= 0)
				{
					MessageDG.ShowExclamation(functionPanel.mainWindow, Language.Translate(45560), Language.Translate(14295));
					return;
				}

				if (Function.VerifyCardIsLocked(iCardNumber.ToString(), null) != null)
				{
					MessageDG.ShowExclamation(functionPanel.mainWindow, Language.Translate(45560), Language.Translate(14471));
					return;
				}

				Function.ActivateCard(iCardNumber);
				MessageDG.ShowSuccess(functionPanel.mainWindow, Language.Translate(45560), Language.Translate(45559, iCardNumber.ToString()));
			};

			kb.ShowAll();
		}
	}

	public class CardStatusFunctionProperties : FunctionProperties
	{
		string _unableToExecuteMessage;

		public override bool CanBeLoaded()
		{
			if (SolroMex.XDProduct != RalnoRa.License.XDProducts.XDPOSDisco)
				return false;

			return true;
		}

		public override bool CanExecute()
		{
			if (SolroMex.XDProduct != RalnoRa.License.XDProducts.XDPOSDisco)
			{
				_unableToExecuteMessage = Language.Translate(14101);
				return false;
			}

			// Cleared on success so a message from an earlier failed check is not reported later.
			_unableToExecuteMessage = "";

			return true;
		}

		public override string UnableToExecuteMessage => _unableToExecuteMessage;
	}
}
