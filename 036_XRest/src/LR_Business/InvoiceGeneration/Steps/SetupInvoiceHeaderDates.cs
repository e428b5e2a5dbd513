/*
 * Sets the invoice header's OsDate and CreationDate, then may flag signed documents dated on or
 * before the last SAF-T submission. Both dates depend on whether a sale is being re-edited
 * (MainWindow.GlobalReEditSaleZoneAreaObjectId above zero) and on
 * GlobalVars.GlobalCurrentDocumentDate. CreationDate also depends on the series' SourceBilling and
 * the external document key. The closing check reads CreationDate, so it must come after the date
 * assignments.
 */
using System;
using RalnoRa.Business;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class SetupInvoiceHeaderDates : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;

        public string Identifier => "SetupInvoiceHeaderDates";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _xconfig = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
            {
                // When re-editing, a set current document date takes precedence over the close
                // date of the sale being re-edited.
                if (GlobalVars.GlobalCurrentDocumentDate > DateTime.MinValue)
                {
                    _invoiceDetails.InvoiceHeader.OsDate = GlobalVars.GlobalCurrentDocumentDate;
                }
                else
                {
                    _invoiceDetails.InvoiceHeader.OsDate = MainWindow.GlobalReEditCloseDate;
                }
            }
            else
            {
                // Only the time of day is kept. Converting the "HH:mm:ss" text back gives today's
                // date with the current time, such as 14:05:09 today.
                _invoiceDetails.InvoiceHeader.OsDate = Convert.ToDateTime(DateTime.Now.ToString("HH:mm:ss"));
            }

            // A series with SourceBilling M keeps the creation date from the external document. So
            // does SourceBilling D, when the external key is valid and its own SourceBilling is
            // "M" or "D".
            if (_properties.DocumentSeries.SourceBilling == (int)SourceBilling.M ||
                (_properties.DocumentSeries.SourceBilling == (int)SourceBilling.D && _invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.IsValid
                && !string.IsNullOrEmpty(_invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.SourceBilling) &&
                (_invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.SourceBilling.Equals("M") ||
                _invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.SourceBilling.Equals("D"))))
            {
                _invoiceDetails.InvoiceHeader.CreationDate = Convert.ToDateTime(_invoiceDetails.InvoiceHeader.ExternalDocumentPrimaryKey.CreationDate);
            }
            else
            {
                if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
                {
                    if (GlobalVars.GlobalCurrentDocumentDate > DateTime.MinValue)
                    {
                        _invoiceDetails.InvoiceHeader.CreationDate = GlobalVars.GlobalCurrentDocumentDate;
                    }
                    else
                    {
                        _invoiceDetails.InvoiceHeader.CreationDate = MainWindow.GlobalReEditCloseDate;
                    }
                }
                else
                {
                    // Outside re-edit, a set document date is combined with the current clock
                    // time: that day at the time the step runs. Without one, the session date and
                    // time from Function.GetSessionDateTime are used.
                    if (GlobalVars.GlobalCurrentDocumentDate != DateTime.MinValue)
                    {
                        _invoiceDetails.InvoiceHeader.CreationDate = Convert.ToDateTime(GlobalVars.GlobalCurrentDocumentDate.ToString("yyyy-MM-dd") + " " + DateTime.Now.ToString("HH:mm:ss"));
                    }
                    else
                    {
                        _invoiceDetails.InvoiceHeader.CreationDate = Function.GetSessionDateTime(_xconfig.Object);
                    }
                }
            }

            if (FlagSettingsManager.HasFlag(AdvancedFlags.DisableSignDocumentWhenLastSAFTSubmissionDateExceeded))
            {
                // Only the dates are compared, so a document dated the same day as the last
                // submission also gets the error. Only signed document types get it, and the error
                // is appended to the response rather than returned on its own.
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate.Date >= _invoiceDetails.InvoiceHeader.CreationDate.Date)
                {
                    if (_properties?.DocumentType != null)
                        if (_properties.DocumentType.IsSignedDocument())
                            response.AppendError("Está a emitir um documento cuja data é inferior à data de submissão do último SAFT. Não é permitido emitir este documento.");
                }
            }

            return response;
        }
    }
}
