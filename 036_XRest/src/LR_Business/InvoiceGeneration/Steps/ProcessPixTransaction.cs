/*
 * Charges the invoice's PX payment line through a QR-code transaction and prints a receipt once it
 * is paid. Execute does nothing unless the global PixConfig is active and a PX line exists.
 * ProcessPixPayment creates the transaction with PixManager, shows a modal QRCodePaymentDG and,
 * when configured, a second-screen view, and waits for the dialog to close. Status changes raised
 * by the manager are queued on the GTK main loop to update both views, and destroying the dialog
 * also destroys the second screen. Only a paid transaction is attached to the payment line as a
 * PixPaymentDetail; any other outcome stops the engine with a warning.
 */
using System;
using RalnoRa.Business.Brazil.Pix;
using RalnoRa.Business.Brazil.PIX;
using RalnoRa.BusinessAccountFlow.Operation;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.Pix;
using RalnoRa.Framework;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Dialog;
using XRest.UI_Dialog.QRCodePayment;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ProcessPixTransaction : IInvoiceStep
    {

        private BoardInvoiceDetails _invoiceDetails;
        private PixConfig _pixConfig;
        private XRestInvoiceProperties _properties;
        private QRCodePaymentDG _pixPaymentDg;
        private QrCodePaymentSecondScreen _pixPaymentSecondScreen;
        /// <summary>
        /// Starts as an empty instance so the field is non-null when the engine has no
        /// CashierSaleOperationProperties loaded.
        /// </summary>
        private XRest.LR_Entity.InvoiceGeneration.CashierSaleOperationProperties _cashierSaleOperationProps = new CashierSaleOperationProperties();

        public string Identifier => nameof(ProcessPixTransaction);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            // These properties are optional in the engine context, so they are read only when
            // loaded.
            if (context.ArePropertiesLoaded<CashierSaleOperationProperties>())
            {
                _cashierSaleOperationProps = context.GetProperties<CashierSaleOperationProperties>();
            }
            _pixConfig = GlobalVars.GlobalPixConfig;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();
            // A null config or an inactive one skips the step with success.
            if (_pixConfig is { Active: true })
            {
                var pixPayment = _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Find(p => p.PaymentMechanism == "PX");
                if (pixPayment == null ) return response;

                response = ProcessPixPayment(pixPayment);
                if (!response.Success) return response;

                // The receipt needs the open cashier session of the sale's business account,
                // looked up only after the payment succeeded.
                var businessAccount = _cashierSaleOperationProps.CashierSaleOperation.BusinessAccount;

                // ProcessPixPayment sets this on success, so it is the paid transaction.
                var transaction = pixPayment.PixPaymentDetail.PixTransaction;

                var openCashierSession = new CashierAccountSessionProvider(_properties.DbContext).GetOpenCashierSession(businessAccount.Id);
                XCPrintSystem.PrintFunctionPIX(_invoiceDetails.InvoiceHeader, transaction, openCashierSession);
            }
            return response;
        }

        private FunctionResponse<InvoiceStepSummary> ProcessPixPayment(InvoicePaymentDetailsBE pixPayment)
        {
            var pixManager = new PixManager(_properties.DbContext);
            // Ties the transaction to the invoice by the header Guid, for the payment line's total
            // and the current customer.
            var pixTransaction = pixManager.CreatePixTransaction(_invoiceDetails.InvoiceHeader.Guid, pixPayment.Total, _properties.Customer );

            if (pixTransaction.Status == StatusQrCodePaymentTransaction.TransactionError)
            {
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.WARNING,
                    MessageTitle = Constant.ApplicationName,
                    Message = "Não foi possivel criar a transação PIX, tente novamente. \nMensagem de erro: " + pixTransaction.ErrorMessage
                });
            }
            _pixPaymentDg = GetPaymentDG(pixTransaction);
            // Subscribed before Run so that closing the dialog also tears down the second screen.
            _pixPaymentDg.Destroyed += OnPixPaymentDgDestroyed;

            _pixPaymentSecondScreen = GetPaymentSecondScreen(pixTransaction);
            // Subscribed before the dialog runs so status updates from the manager reach the views
            // while it is open.
            pixManager.StatusPixTransactionChange += OnStatusPixTransactionChange;

            _pixPaymentSecondScreen?.ShowAll();

            // Run blocks as a modal GTK dialog until it closes, and the status is read afterwards,
            // so the final status decides the outcome.
            _pixPaymentDg.Run();

            if (pixTransaction.Status != StatusQrCodePaymentTransaction.TransactionPaid)
            {

                string message;
                // A cancelled transaction is also aborted with the manager; in both branches the
                // transaction's own error message wins over the default text.
                if (pixTransaction.Status == StatusQrCodePaymentTransaction.Cancelled)
                {
                    pixManager.AbortTransaction(pixTransaction);
                    message = pixTransaction.ErrorMessage ?? "Transação cancelada pelo usuário.";
                    
                }
                else
                {
                    message = pixTransaction.ErrorMessage ?? "Não foi possivel realizar a transação de recebimento PIX";
                }
               

                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.WARNING,
                    MessageTitle = Constant.ApplicationName,
                    Message = message
                });
            }

            // The detail copies the payment line's series, number and document type, and links the
            // transaction both by id and by reference; Execute uses the reference for printing.
            pixPayment.PixPaymentDetail = new PixPaymentDetail()
            {
                Guid = Guid.NewGuid(),
                DocumentSerieId = pixPayment.SerieId,
                DocumentNumber = pixPayment.InvoiceNumber,
                DocumentTypeId = pixPayment.DocumentTypeId,
                Amount = pixTransaction.Amount,
                PixTransactionGuid = pixTransaction.Id,
                PixTransaction = pixTransaction
            };

            // ChildGuid ties the payment line to the new detail record.
            pixPayment.ChildGuid = pixPayment.PixPaymentDetail.Guid;

            return InvoicingEngineResponses.DefaultSuccess();
        }

        private QRCodePaymentDG GetPaymentDG(PixTransactionBE pixTransaction)
        {
            return new QRCodePaymentDG(WidgetUtil.GetActiveWindow(), pixTransaction, Constant.PathImageControls + "pix.png");
        }

        private QrCodePaymentSecondScreen GetPaymentSecondScreen(PixTransactionBE pixTransaction)
        {

            var confg = new SecondScreenConfig();
            var configProvider = new ConfigProvider(_properties.DbContext);
            QrCodePaymentSecondScreen secondScreen = null;
            // Stays null when no second screen should be shown, and every second-screen call is
            // made with ?., so those calls do nothing; the screen config is loaded only in the
            // shown case.
            if (GTKViewUtils.ShouldShowSecondScreen())
            {
                configProvider.Get(confg);
                secondScreen = new QrCodePaymentSecondScreen(pixTransaction, confg, Constant.PathImageControls + "pix.png");
            }

            return secondScreen;
        }

        /// <summary>
        /// Gtk.Application.Invoke queues the view update on the GTK main loop. Any status other
        /// than TransactionPaid shows the failed view on both screens.
        /// </summary>
        private void OnStatusPixTransactionChange(object sender, StatusPixTransactionEventArgs e) => Gtk.Application.Invoke((_, _) =>
        {
            var pixTransaction = e.PixTransaction;
            if (pixTransaction.Status == StatusQrCodePaymentTransaction.TransactionPaid)
            {
                // The paid view lasts for SuccessScreenLifetime from the PIX config.
                _pixPaymentDg.ShowPaidTransaction(pixTransaction, _pixConfig.SuccessScreenLifetime);
                _pixPaymentSecondScreen?.ShowPaidTransaction(pixTransaction, _pixConfig.SuccessScreenLifetime);
            }
            else
            {
                _pixPaymentDg.ShowFailedTransaction(pixTransaction);
                _pixPaymentSecondScreen?.ShowFailedTransaction(pixTransaction);
            }
        });

        /// <summary>
        /// Whenever the payment dialog is destroyed, the second screen is destroyed too, also on
        /// the GTK main loop.
        /// </summary>
        private void OnPixPaymentDgDestroyed(object sender, EventArgs e) => Gtk.Application.Invoke((_, _) =>
        {
            _pixPaymentSecondScreen?.Destroy();
        });
    }
}
