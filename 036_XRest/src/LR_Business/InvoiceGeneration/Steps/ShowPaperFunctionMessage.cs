/*
 * Asks the user whether to print, and clears ToPrint on the shared PrintingProperties when the
 * answer is No or the default response. The question is skipped for external-device runs with no
 * delivery printer and no context window. It is also skipped when the terminal prints online or
 * the customer uses electronic invoices, and in every skipped case ToPrint keeps its earlier
 * value.
 */
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Asks to the user if he wants to print or not.
    /// </summary>
    public class ShowPaperFunctionMessage : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private PrintingProperties _printingProperties;

        public string Identifier
        {
            get { return "ShowPaperFunctionMessage"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _printingProperties = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.PrintingProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_properties.FromExternalDevice && _properties.DeliveryPrinter == null && _properties.ContextWindow == null)
            {
                return response;
            }

            if (IniFile.TerminalConfiguration.PrintOnline || _properties.Customer.ElectronicInvoice)
            {
                return response;
            }

            InternalExecute();

            return response;
        }

        private void InternalExecute()
        {
            // FCONTA_FLAG is false only while the question is open, and both exits set it back to
            // true.
            MainWindow.FCONTA_FLAG = false;
            
            var result = MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), Constant.ApplicationName, Language.Translate(14459));
            // A default-valued response is handled like No, so it also turns printing off.
            if (result == MessageDG.MessageResponse.No || result == default(MessageDG.MessageResponse))
            {
                // Restore FCONTA_FLAG before leaving without printing.
                _printingProperties.ToPrint = false;
                MainWindow.FCONTA_FLAG = true;
                return;
            }

            MainWindow.FCONTA_FLAG = true;
        }
    }
}
