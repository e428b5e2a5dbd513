/*
 * Prints the finished invoice when PrintingProperties.ToPrint is set. A sale with cashier lines
 * and no invoice lines instead prints each processed cashier ledger entry separately; an entry
 * that throws is logged and skipped. Otherwise the document type's PrintSystemType chooses between
 * A4 report printing (value 1) and the POS ticket path (any other value). The POS path first
 * configures image export through PrintExportHelper and then prints through the items screen.
 * Fiscal document properties are optional and are passed on only when they are loaded.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;
using RalnoRa.Utils;

using XRest.LR_Entity.InvoiceGeneration;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

public class PrintInvoice : IInvoiceStep
{
    private BoardInvoiceDetails _invoiceDetails;
    private BRFiscalDocumentProperties _fiscalDocumentProperties;
    private PrintingProperties _printingProperties;
    private XRestInvoiceProperties _properties;
    private List<BusinessAccountLedgerBE> _processedCashierProducts;

    public string Identifier => "PrintInvoice";

    public void Setup(IInvoicingEngine context)
    {
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        _printingProperties = context.GetProperties<PrintingProperties>();
        // These properties are read only when loaded, so the field may stay null; PrintA4 uses ?.
        // for that reason.
        if (context.ArePropertiesLoaded<BRFiscalDocumentProperties>())
        {
            _fiscalDocumentProperties = context.GetProperties<BRFiscalDocumentProperties>();
        }

        // When no cashier properties are returned the list stays null, and the cashier-only path
        // then returns without printing.
        _processedCashierProducts = context.GetProperties<CashierSaleOperationProperties>()?.ProcessedCashierProducts;
    }

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        // The response is never changed. Errors in the A4, cashier and export paths are logged
        // rather than reported, but an exception from the POS print call still propagates.
        if (_printingProperties.ToPrint)
        {
            InternalExecute();
        }

        return response;
    }

    private void InternalExecute()
    {
        // The pattern matches only a non-null list with at least one line.
        if (_invoiceDetails.CashierDetails is List<DocumentBodyBE> { Count: > 0 } && _invoiceDetails.InvoiceDetails.Count == 0)
        {
            if (_processedCashierProducts is null) return;

            foreach (BusinessAccountLedgerBE item in _processedCashierProducts)
            {
                // Each product prints inside its own try, so one failed print does not stop the
                // rest.
                try
                {
                    XCPrintSystem.PrintFunctionCAIXA(item);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            return;
        }

        if (_properties.DocumentType.PrintSystemType == 1) // A4
        {
            PrintA4();
        }
        else // default (0) includes POS printing
        {
            PrintPOS();
        }
    }

    private void PrintPOS()
    {
        // For sessions that do not come from an external device, this shows a translated text in
        // the total display. It then processes pending GTK events so the screen updates before
        // printing.
        if (!_properties.FromExternalDevice)
        {
            ItemsSelectionWT.GetInstance().SetTotalValue(Language.Translate(4292), 25, _properties.DbContext);

            while (Gtk.Application.EventsPending())
            {
                Gtk.Application.RunIteration();
            }
        }

        // Export is configured before the ticket prints so that the helper's state applies to this
        // document.
        ShouldExportImg(
            _invoiceDetails.InvoiceHeader!.DocumentTypeId.ToString(),
            _properties.DocumentType.KeyId,
            _properties.DocumentSeries.Id,
            _invoiceDetails.InvoiceHeader.Number
        );

        ItemsSelectionWT.GetInstance().FCONTA_PRINT(
            _invoiceDetails.InvoiceHeader,
            _invoiceDetails.InvoiceDetails,
            _properties.DeliveredValue,
            _properties.ExchangeValue,
            "DocumentsBodys",
            string.Empty,
            "DocumentsHeaders",
            _properties.DocumentSeries,
            _properties.DocumentType,
            _properties.Board,
            _properties.User,
            _properties.Customer,
            _properties.DeliveryPrinter,
            _properties.Voucher,
            _processedCashierProducts
        );
    }

    private void PrintA4()
    {
        try
        {
            // Takes the last visible report named "FCONTA," followed by the type key; for example,
            // key "FT" gives "FCONTA,FT". If no report matches, nothing prints.
            ReportBE reportBE = new ReportProvider(_properties.DbContext).GetAll(IniFile.Terminal).LastOrDefault(o => o.Name.Equals("FCONTA," + _properties.DocumentType.KeyId) && o.Visible);

            if (reportBE is not null)
            {
                // Parameters are comma-separated. The fifth entry turns SaveA4Enabled on when it
                // contains "TRUE" in any letter case. With fewer than five entries the flag keeps
                // its current value.
                string[] st = reportBE.Parameters.Split(',');

                if (st.Length >= 4 && st.Length >= 5)
                {
                    _printingProperties.SaveA4Enabled = st[4].ToUpper().Contains("TRUE");
                }

                bool isElectronicInvoiceEntity = EInvoicingManager.IsElectronicInvoiceToPublicEntity(_properties.Customer, _properties.DocumentType);
                SyvoVansUtil.Print(
                    reportBE,
                    _invoiceDetails.InvoiceHeader,
                    _invoiceDetails.InvoiceDetails,
                    _properties.DocumentType,
                    _properties.DocumentSeries,
                    true,
                    null,
                    false,
                    _fiscalDocumentProperties?.FiscalDocumentInfo,
                    isElectronicInvoiceEntity,
                    false
                );
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex);
        }
    }

    /// <summary>
    /// Configures image export for the ticket: a printer configuration with saving enabled wins;
    /// otherwise the document type's own saving flag (KeepPDF) uses the default invoice report.
    /// </summary>
    private void ShouldExportImg(string documentTypeId, string documentKeyId, int seriesId, int number)
    {
        try
        {
            // Resetting first keeps export settings from an earlier document from carrying over.
            // The catch block resets again, so a failure leaves export off.
            PrintExportHelper.Reset();

            // The filter already requires SaveDocuments to be true and returns the last match, so
            // the check below passes whenever any matching configuration exists.
            XConfigDocumentsPrintersBE reportConfig = new DocumentsPrintersProvider(_properties.DbContext)
                .GetDocumentsPrinters("FCONTA_N", documentTypeId, IniFile.Terminal)
                .LastOrDefault(doc => doc.TerminalId == IniFile.Terminal && doc.FunctionParameter == documentTypeId && doc.SaveDocuments == true);

            if (reportConfig?.SaveDocuments == true)
            {
                PrintExportHelper.EnableExport(
                    documentKeyId,
                    seriesId,
                    number,
                    reportConfig.Report
                );

                return;
            }

            // This fallback runs only when no printer configuration matched. It exports with the
            // default invoice report when the type's KeepPDF flag is true; a missing type leaves
            // export off.
            XConfigDocumentsTypesBE documentType = new DocumentTypeProvider(_properties.DbContext).Get(documentKeyId);

            if (documentType?.KeepPDF == true)
            {
                PrintExportHelper.EnableExport(
                    documentKeyId,
                    seriesId,
                    number,
                    Constant.DOKInvoice
                );
            }
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            PrintExportHelper.Reset();
        }
    }
}
