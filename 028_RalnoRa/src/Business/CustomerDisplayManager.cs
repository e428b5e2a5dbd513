/*
 * Drives the customer-facing display during a sale. Each method first checks the terminal
 * configuration, POS mode and the IsSale flag, and does nothing unless all of them hold. When they
 * hold, it sends four text lines and a DisplayState to Display. IsSale must be set true before
 * Initialize or any message call has an effect.
 */
using System;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    public class CustomerDisplayManager
    {
        /// <summary>
        /// Write-only gate that stays false until a caller sets IsSale, so by default every method
        /// here is a no-op.
        /// </summary>
        bool _isSale = false;

        public bool IsSale
        {
            set { _isSale = value; }
        }

        public void Initialize()
        {
            if (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.DisplayPort) &&
                GlobalVars.POSModeActive && _isSale)
            {
                Display.Initialize();
            }
        }

        public void ShowNewDetailMessage(ItemTransactionDocument document, SalesDocumentDetail detail)
        {
            if (IniFile.TerminalConfiguration.DisplayDriver != CustomerDisplay.NONE &&
                !string.IsNullOrEmpty(IniFile.TerminalConfiguration.DisplayPort) &&
                GlobalVars.POSModeActive && _isSale)
            {
                // The total with two decimals in the current culture plus the currency key, e.g.
                // 12.5 becomes "12.50 EUR" when the key is EUR.
                string strTotalAmount = (document.VirtualTotalAmount).ToString("0.00") + " " + GlobalVars.GlobalActualCurrency.KeyId;
                Display.SetMessage(detail.Description, detail.Quantity.ToString(), detail.Price.TaxIncludedPrice.ToString("0.00"), strTotalAmount, false, DisplayState.Price);
            }
        }

        public void ShowTotalAmountMessage(ItemTransactionDocument document)
        {
            if (IniFile.TerminalConfiguration.DisplayDriver != CustomerDisplay.NONE &&
                !string.IsNullOrEmpty(IniFile.TerminalConfiguration.DisplayPort) &&
                GlobalVars.POSModeActive && _isSale)
            {
                string strTotalAmount = (document.VirtualTotalAmount).ToString("0.00") + " " + GlobalVars.GlobalActualCurrency.KeyId;

                // The first payment line marked IsChange, if there is one, selects the change
                // screen; with none, the screen shows only the total.
                InvoicePaymentDetailsBE cashItem = document.PaymentDetails.FirstOrDefault(x => x.IsChange);

                if (cashItem != null)
                {
                    // Math.Abs shows the change amount without a sign, whatever sign the stored
                    // total carries.
                    Display.SetMessage(Language.Translate(14238), "", Math.Abs(cashItem.Total).ToString("0.00") + GlobalVars.GlobalActualCurrency.KeyId, strTotalAmount, true, DisplayState.Change);
                }
                else
                {
                    Display.SetMessage(string.Empty, string.Empty, string.Empty, strTotalAmount, true, DisplayState.Total);
                }
            }
        }
    }
}
