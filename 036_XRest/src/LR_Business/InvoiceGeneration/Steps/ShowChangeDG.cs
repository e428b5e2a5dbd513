/*
 * Decides whether to show the change dialog. If it does, it puts the total on the customer display
 * and the video overlay, then copies the dialog's change, delivered, cancel and tip values onto
 * the shared properties. Execute returns early for a cancelled payment, for external devices
 * outside ExchangeTableWT, for PaymentWT, when neither change, tips nor an advance apply, and when
 * the total rounds to zero or less. The amount offered is the header's paid amount plus any
 * cashier detail amounts.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.DivAccount;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Shows the change if needed and updates the invoice details properties.
    /// </summary>
    public class ShowChangeDG : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private AdvanceForTableProperties _upfront;
        /// <summary>
        /// True only when suggested tips are allowed and the configured percentage is above zero.
        /// It is computed once in Setup, so later configuration changes are not seen.
        /// </summary>
        private bool _tipsEnabled;
        
        public string Identifier
        {
            get { return "ShowChangeDG"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
            _upfront = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.AdvanceForTableProperties>();
            _tipsEnabled = GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0.0M;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_properties.CancelPayment)
            {
                return response;
            }

            if (_properties.FromExternalDevice && !(_properties.ContextWindow is XRest.ExchangeTableWT))
            {
                return response;
            }

            if (_properties.ContextWindow is XRest.PaymentWT)
            {
                return response;
            }

            if( !_properties.PaymentTypeBE.RequiresExchange && !_tipsEnabled && _upfront.AdvancedNonFiscalTotal <= 0.0M )
            {
                return response;
            }

            // Example: a total of 0.004 rounds to 0.00 and skips the dialog, while 0.005 rounds
            // away from zero to 0.01 and continues.
            if (Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, MidpointRounding.AwayFromZero) <= 0.0M)
            {
                return response;
            }

            InternalExecute();

            return response;
        }

        private void InternalExecute()
        {
            // With DisplayDriver 0 the display is skipped. Otherwise it shows the header total
            // formatted with the currency mask and followed by the currency key.
            if (IniFile.TerminalConfiguration.DisplayDriver != 0)
            {
                Display.SetMessage("", "", "", string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _invoiceDetails.InvoiceHeader.Total) + GlobalVars.GlobalActualCurrency.KeyId
                    , true, DisplayState.Total);
            }
            // The overlay gets the same total without the currency key, and only when a video port
            // is configured.
            if (!String.IsNullOrEmpty(IniFile.TerminalConfiguration.VideoPort))
            {
                var overlay = new RalnoRa.Business.VideoOverlayBO();
                overlay.ConfigurePort(IniFile.TerminalConfiguration.VideoPort);
                overlay.EmulateDisplay("", "", "", string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(false, false) + "}", _invoiceDetails.InvoiceHeader.Total), true, DisplayState.Total);
            }

            // Example: paid 30 with cashier amounts 5 and 2.50 gives 37.50 to pay. sumAmount keeps
            // the 7.50 for the ExchangeTableWT check below.
            decimal actualValueToPay = _invoiceDetails.InvoiceHeader.PaidAmount;
            decimal sumAmount = 0.0M;
            if (_invoiceDetails.CashierDetails != null && _invoiceDetails.CashierDetails.Count >0)
            {
                sumAmount = _invoiceDetails.CashierDetails.Sum(x => x.TotalAmount);
                actualValueToPay += sumAmount;
            }

            ItemsSelectionWT.GetInstance().SetTotalValue(actualValueToPay);

            if ((_properties.PaymentTypeBE.RequiresExchange || _tipsEnabled) && !_properties.ExternalFunction)
            {
                // A negative amount is not sent to the dialog. It becomes DeliveredValue and is
                // reported in an info message, while ExchangeValue keeps its earlier value.
                if (actualValueToPay < 0)
                {
                    _properties.DeliveredValue = actualValueToPay;
                    MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), Language.Translate(44499) + ": " + String.Format("{0:" + RalnoRa.Utils.GlobalVars.GlobalActualCurrency.MaskCurrency(false, true) + "}", actualValueToPay), string.Empty);
                }
                else
                {
                    // FCONTA_FLAG is false only while the dialog runs and is set back after it
                    // returns. An exception from the dialog would leave it false.
                    MainWindow.FCONTA_FLAG = false;
                    CallAndFillChange(actualValueToPay);
                    MainWindow.FCONTA_FLAG = true;
                }
            }

            else if ((_properties.PaymentTypeBE.RequiresExchange || _tipsEnabled) && _properties.ContextWindow is DivAccountUI)
            {
                MainWindow.FCONTA_FLAG = false;
                // For external functions run from a DivAccountUI window, the dialog is shown
                // without a cancel option.
                CallAndFillChange(actualValueToPay, false);
                MainWindow.FCONTA_FLAG = true;
            }

            else if ((_properties.PaymentTypeBE.RequiresExchange || _tipsEnabled) && _properties.ContextWindow is XRest.ExchangeTableWT)
            {
                // With no cashier detail amounts nothing is written. Otherwise delivered becomes
                // the paid amount and change is cleared.
                if (Math.Abs(sumAmount) <= 0.0M)
                {
                    return;
                }
                _properties.DeliveredValue = _invoiceDetails.InvoiceHeader.PaidAmount;
                _properties.ExchangeValue = 0.0M;
            }

            else
            {
                // Every remaining case records the paid amount as delivered, with no change.
                _properties.DeliveredValue = _invoiceDetails.InvoiceHeader.PaidAmount;
                _properties.ExchangeValue = 0.0M;
            }
        }

        private void CallAndFillChange(decimal totalToPay, bool canCancel = true)
        {
           // The dialog gets the amount, the advance and whether cancelling is allowed. Its four
           // outputs overwrite the shared properties, so later steps see the CancelPayment and
           // TipValue set here.
           var changeResult = new ChangeDG(WidgetUtil.GetActiveWindow(), _properties.PaymentTypeBE, totalToPay, _upfront.AdvancedNonFiscalTotal, canCancel);
           decimal exchangeValue;
           decimal deliveredValue;
           bool cancelPayment;
           decimal tipValue;
           changeResult.Run(out exchangeValue, out deliveredValue, out cancelPayment, out tipValue);
           _properties.ExchangeValue = exchangeValue;
           _properties.DeliveredValue = deliveredValue;
           _properties.CancelPayment = cancelPayment;
           _properties.TipValue = tipValue;
        }       
    }
}
