/*
 * Requests a code for documents of the listed invoice types from TransportationWebService. On
 * success it stores the code in the database and on the header, then shows it to the user. Execute
 * calls the request only when a long set of conditions holds: device origin, customer, SolroMex
 * license state, client country code, the UseTransportationWS setting and invoice type. When
 * protection has expired, it only logs the restriction message. Execute returns the default
 * success on every path through it, so a failed request shows an error dialog but does not stop
 * invoicing.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetTransportationDocumentCode : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;

        public string Identifier => "GetTransportationDocumentCode";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _xconfig = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            // External-device sales qualify only through ExchangeTableWT. A header with EntityVat
            // "999999990" qualifies only when the document type is global.
            if ((!_properties.FromExternalDevice || (_properties.ContextWindow is ExchangeTableWT))
                && (_invoiceDetails.InvoiceHeader.EntityVat != "999999990" || _properties.DocumentType.GlobalDocument)
                && _properties.Customer.HoldingTaxType != 1 && SolroMex.ClientCountryCode == 351
                && _xconfig.Object.UseTransportationWS && !SolroMex.IsActiveProtectionExpired && SolroMex.XDProgramLine != XDProgLine.Enterprise &&
                (_invoiceDetails.InvoiceHeader.InvoiceType.Equals("GT") || _invoiceDetails.InvoiceHeader.InvoiceType.Equals("GR") ||
                _invoiceDetails.InvoiceHeader.InvoiceType.Equals("GA") || _invoiceDetails.InvoiceHeader.InvoiceType.Equals("GC") || _invoiceDetails.InvoiceHeader.InvoiceType.Equals("GD")))
            {
                ItemsSelectionWT.GetInstance().SetTotalValue("Obter Cód. AT...", 15, _properties.DbContext);
                // Pending GTK events are processed so the progress text set above is drawn before
                // the web-service call runs on this thread.
                while (Application.EventsPending())
                {
                    Application.RunIteration();
                }
                InternalExecute();
            }
            else if (SolroMex.IsActiveProtectionExpired) {
                Log.Write(SolroMex.GetActiveProtectionRestrictionMessage());
            }

            return response;
        }
        private void InternalExecute()
        {
            // The result is read by position. Index 0 holds the status, either "OK" or text that
            // may start with "TIMEOUT". On success, 3 and 4 hold the document and the assigned
            // code; otherwise 2 holds the error text.
            List<string> resultado = new TransportationWebService(_invoiceDetails.InvoiceHeader, _invoiceDetails.InvoiceDetails).ValidaEnvio();
            if (resultado != null)
            {
                if (resultado[0] == "OK")
                {
                    // The header's ATDocCodeId is set only after the database update reports
                    // success, so a failed update leaves the header unchanged.
                    if (new DocumentHeaderBO(_properties.DbContext).UpdateATDocCodeID(_invoiceDetails.InvoiceHeader.Number, _invoiceDetails.InvoiceHeader.SerieId,
                        _invoiceDetails.InvoiceHeader.DocumentTypeId, resultado[4]))
                    {
                        _invoiceDetails.InvoiceHeader.ATDocCodeId = resultado[4];
                        MessageDG.ShowInfo(WidgetUtil.GetActiveWindow(), "ATDocCodeID", "Documento: " + resultado[3] + "Código AT atribuído: " + resultado[4]);
                    }
                    else
                    { 
                        MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "ATDocCodeID", "Ocorreu um erro ao tentar actualizar o ATDocCodeID.");
                    }
                }
                else
                {
                    if (resultado[0].StartsWith("TIMEOUT"))
                        MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "ATDocCodeID", resultado[0] + "\nTente a comunicação manual.");
                    else
                        MessageDG.ShowError(WidgetUtil.GetActiveWindow(), "ATDocCodeID", "Erro: " + resultado[2]);
                }
            }
            else
                Log.Write("Erro: Webservice retornou lista a null");
        }
    }
}
