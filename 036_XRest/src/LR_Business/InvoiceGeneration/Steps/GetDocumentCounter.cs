/*
 * Decides which document number the invoice gets and publishes it as InvoiceCounterProperties.
 * When the board has cashier lines but no invoice lines, a counter is set up without the
 * locked-increment check. A re-edit (MainWindow.GlobalReEditSaleZoneAreaObjectId above zero)
 * reuses the old number and removes the old payment and checking-account rows. Otherwise
 * DocumentCounterProvider supplies the next counter, which must pass
 * VerifyLockedIncrementedCounter. Needs XConfigProperties, BoardInvoiceDetails and the document
 * type and series loaded by earlier steps.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Business;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class GetDocumentCounter : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private XConfigProperties _xconfig;
        private IInvoicingEngine _context;

        public string Identifier => "GetDocumentCounter";

        public void Setup(IInvoicingEngine context)
        {
            _context = context;
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _xconfig = context.GetProperties<XConfigProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            var counterProperties = new InvoiceCounterProperties
            {
                Counter = new XConfigDocumentsCountersBE()
            };

            // The properties object is registered before its Counter is filled, so later steps see
            // whatever the branches below assign, including the counter object replaced by
            // GetDocumentCounter.
            _context.SetProperties(counterProperties);

            var detailsProperties = _context.GetProperties<BoardInvoiceDetails>();

            if (detailsProperties.CashierDetails != null && detailsProperties.CashierDetails.Count > 0
                && detailsProperties.InvoiceDetails.Count == 0)
            {
                SetupFakeDocumentCounter(counterProperties);
                return response;
            }

            var counterProvider = new DocumentCounterProvider(_properties.DbContext);

            if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
            {
                counterProperties.Counter.Counter = MainWindow.GlobalReEditDocumentNumber;
                counterProperties.Counter.DocumentDescriptionHolder = _properties.DocumentType.Description;
                counterProperties.Counter.DocumentShortDescriptionHolder = _properties.DocumentType.KeyId;

                // When the re-edited number is still the last one issued for its type and series,
                // only its last-increment date is set back to the original close date.
                if (counterProvider.GetLastNumber(
                        MainWindow.GlobalReEditDocumentTypeId, MainWindow.GlobalReEditDocumentSerieId) == 
                    MainWindow.GlobalReEditDocumentNumber)
                {
                    counterProvider.UpdateLastIncrementDate(MainWindow.GlobalReEditDocumentTypeId, 
                        MainWindow.GlobalReEditDocumentSerieId, MainWindow.GlobalReEditCloseDate);
                }

                // Both deletes go in one command, each keyed by document number, series and
                // document type of the re-edited document.
                _properties.DbContext.ExecuteCommand(
                    "    delete from CheckingAccountCustomers     where     DocNumber = " + 
                    MainWindow.GlobalReEditDocumentNumber.ToString() + "    and SerieId = " + 
                    MainWindow.GlobalReEditDocumentSerieId.ToString() + "    and DocumentTypeId = " + 
                    MainWindow.GlobalReEditDocumentTypeId.ToString() + ";    delete from InvoicePaymentDetails     where     InvoiceNumber = " +
                    MainWindow.GlobalReEditDocumentNumber.ToString() + "    and SerieId = " + 
                    MainWindow.GlobalReEditDocumentSerieId.ToString() + "    and DocumentTypeId = " +
                    MainWindow.GlobalReEditDocumentTypeId.ToString() + ";");

                // The balance is read only after the delete, and the same value goes to the
                // in-memory customer and to the customer's Entities row.
                var balance = 
                    new CheckingAccountCustomerProvider(_properties.DbContext).GetCustomerBalance(
                        MainWindow.GlobalReEditCustomerKeyId);

                _properties.Customer.Balance = balance;

                // The balance is written with two decimals and any comma turned into a dot, e.g.
                // 12.5 formatted as 12,50 in a comma-decimal culture becomes 12.50. Quotes are
                // stripped from the key.
                _properties.DbContext.ExecuteCommand(
                    "update Entities set Balance = " + 
                    balance.ToString("0.00").Replace(",", ".") + " Where KeyId = '" + 
                    MainWindow.GlobalReEditCustomerKeyId.Replace("'", "") + "' and EntityType = 0;");
            }
            else
            {
                counterProperties.Counter = counterProvider.GetDocumentCounter(_properties.DocumentType.Id, _properties.DocumentSeries.Id, _xconfig.Object);

                // A counter that fails the check is deleted when it is number 1 with an empty
                // series id. FCONTA_FLAG is then cleared, and a LicenseMismatchException with a
                // translated message stops the invoice.
                if (!counterProvider.VerifyLockedIncrementedCounter(counterProperties.Counter))
                {
                    if (counterProperties.Counter.Counter == 1 && string.IsNullOrEmpty(counterProperties.Counter.DocumentSeriesId))
                        counterProvider.Delete(counterProperties.Counter);

                    MainWindow.FCONTA_FLAG = false;

                    throw new LicenseMismatchException(RalnoRa.Utils.Localization.Language.Translate(33791));
                }
            }
            return response;
        }

        /// <summary>
        /// Serves boards with only cashier lines. A re-edit reuses the old number; otherwise the
        /// stored counter for the type and series, or a new one when none exists, is set up with
        /// the session date. Neither path runs VerifyLockedIncrementedCounter or any database
        /// cleanup.
        /// </summary>
        private void SetupFakeDocumentCounter(InvoiceCounterProperties counterProperties)
        {
            if (MainWindow.GlobalReEditSaleZoneAreaObjectId > 0)
            {
                counterProperties.Counter.Counter = MainWindow.GlobalReEditDocumentNumber;
                counterProperties.Counter.DocumentDescriptionHolder = _properties.DocumentType.Description;
                counterProperties.Counter.DocumentShortDescriptionHolder = _properties.DocumentType.KeyId;
            }
            else
            {
                var counterProvider = new DocumentCounterProvider(_properties.DbContext);
                var existingCounter = counterProvider.Get(_properties.DocumentType.Id, _properties.DocumentSeries.Id) ?? new XConfigDocumentsCountersBE();

                existingCounter.SetUpDocumentCounter(_properties.DocumentType.Id, _properties.DocumentSeries.Id, _xconfig.Object.SessionDate);
                counterProperties.Counter = existingCounter;
            }
        }
    }
}
