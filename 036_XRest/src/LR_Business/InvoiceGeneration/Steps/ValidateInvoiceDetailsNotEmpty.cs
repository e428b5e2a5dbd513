/*
 * Invoice step that stops invoicing when the board has no chargeable lines. Lines with item keys
 * 9017, 9011 or 9012 are ignored, and so are known items flagged as informative or undeductible
 * eco tax. Item keys missing from the global item dictionary still count as chargeable. When
 * nothing remains, the step resets the displayed total unless the request came from an external
 * device. It also clears the invoicing flag and the selected series and document type globals,
 * then either closes the card or throws.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ValidateInvoiceDetailsNotEmpty: IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;
        private IInvoicingEngine _context;

        public string Identifier => "ValidateInvoiceDetailsNotEmpty";
        
        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var determinationResponse = InvoicingEngineResponses.DefaultSuccess();
            
            // Example: a board holding only a 9011 line and an informative eco-tax item filters
            // down to zero lines and takes this branch, while one unknown key keeps the count at 1
            // and the step succeeds.
            if (_invoiceDetails.InvoiceDetails.Where(x => x.ItemKeyId != "9017" && x.ItemKeyId != "9011" && x.ItemKeyId != "9012" && (!GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) || (GlobalVars.GlobalDictionaryItems.ContainsKey(x.ItemKeyId) && !GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsInformativeEcoTax() && !GlobalVars.GlobalDictionaryItems[x.ItemKeyId].IsUndeductableEcoTax()))).ToList().Count <= 0)
            {
                // For the XDConsumo, XDPub and XDIR programs, GlobalStartRequest is also cleared.
                // With unlimited tables, the card is closed and the engine stops without an error
                // instead of throwing.
                if (SolroMex.XDProgram == XDProg.XDConsumo || SolroMex.XDProgram == XDProg.XDPub || SolroMex.XDProgram == XDProg.XDIR)
                {
                    if (!_properties.FromExternalDevice)
                    {
                        ItemsSelectionWT.GetInstance().SetTotalValue(_properties.OriginalDisplayValue, 32, _properties.DbContext);
                    }

                    MainWindow.FCONTA_FLAG = false;
                    GlobalVars.GlobalStartRequest = false;
                    GlobalVars.GlobalSelectedSerieId = 0;
                    GlobalVars.GlobalSelectedDocumentTypeId = 0;

                    if (IniFile.TerminalConfiguration.UnlimitedNumberTables)
                    {
                        ItemsSelectionWT.GetInstance().CloseCard(_properties.Board.Id, _properties.DbContext);
                        return InvoicingEngineResponses.StopWithNoErrorResponse();
                    }

                    throw new Exception(Language.Translate(2012));
                }

                if (!_properties.FromExternalDevice)
                {
                    ItemsSelectionWT.GetInstance().SetTotalValue(_properties.OriginalDisplayValue, 32, _properties.DbContext);
                }

                MainWindow.FCONTA_FLAG = false;
                GlobalVars.GlobalSelectedSerieId = 0;
                GlobalVars.GlobalSelectedDocumentTypeId = 0;

                // Other programs always throw here, with a different translated message from the
                // branch above.
                throw new Exception(Language.Translate(11000));
            }

            return determinationResponse;
        }
    }
}
