/*
 * Runs a card payment through one shared AuttarCTF client in three stages: start, resume and end.
 * Any failing stage raises a message event whose transaction carries the error text in
 * PendingData.SubFieldData. MakeTransaction needs a "00" from InitClient before any stage runs. It
 * then subscribes to the client's message and printing events so that requests raised during the
 * stages reach this class's own events. A successful end, other than a receipt reprint, is saved
 * through TefHistoryProvider. The other public methods reprint through the same path, end a
 * transaction stored in a file, or pass print results back to the client.
 */
using System;
using System.Linq;
using System.Text;
using RalnoRa.Business;
using System.IO;
using Newtonsoft.Json;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class TEFManager
    {
        /// <summary>
        /// One client instance serves every call on this manager, so the subscriptions made in
        /// MakeTransaction and the print confirmations act on the same object.
        /// </summary>
        private AuttarCTF ctf = new AuttarCTF();

        public TEFManager()
        {

        }

        /// <summary>
        /// Raised for error texts built here, with this manager as sender, and for message requests
        /// forwarded from the client, with the client as sender.
        /// </summary>
        public event EventHandler<AuttarCTF.ResponseArgs> MessageRequestReceived;

        /// <summary>
        /// Raised only when the client's printing requests are forwarded; the manager never raises
        /// it on its own.
        /// </summary>
        public event EventHandler<AuttarCTF.ResponseArgs> PrintingRequestReceived;

        public void MakeTransaction(AuttarCTF.Transaction transaction)
        {
            string result = this.ctf.InitClient();

            // Any reply other than "00" stops here: no subscription is made and no stage runs.
            if (!result.Equals("00"))
            {
                // A new PendingData replaces whatever the caller's transaction held, so any
                // earlier pending text is lost.
                transaction.PendingData = new AuttarCTF.PendingTransactionData();

                if (transaction.PendingData.SubFieldData == null)
                {
                    transaction.PendingData.SubFieldData = new StringBuilder();
                }

                transaction.PendingData.SubFieldData.Append("Ocorreu um erro a iniciar o cliente CTF" + "\n" + "Retorno " + transaction.Result.ToString() + ": " + AuttarCTF.GetMessageForReturnCode(transaction.Result.ToString()));

                AuttarCTF.ResponseArgs resp = new AuttarCTF.ResponseArgs();

                resp.Transaction = transaction;

                // Subscribers get the caller's own transaction object, now carrying the error
                // text, and the same text is logged.
                this.OnMessageRequestReceived(this, resp);

                Log.Write(transaction.PendingData.SubFieldData.ToString());

                return;
            }

            // These subscriptions are renewed on every call that gets past init, so each handler
            // is attached once.
            this.ctf.MessageRequestReceived -= Ctf_MessageRequestReceived;
            this.ctf.PrintingRequestReceived -= Ctf_PrintingRequestReceived;
            this.ctf.MessageRequestReceived += Ctf_MessageRequestReceived;
            this.ctf.PrintingRequestReceived += Ctf_PrintingRequestReceived;

            // Start Transaction
            AuttarCTF.Transaction response = ctf.InitTransaction(transaction);

            // Any status other than Initialized counts as a failure, and the status is overwritten
            // with Error before the event is raised.
            if (response.Status != AuttarCTF.TransactionStatus.Initialized)
            {
                response.Status = AuttarCTF.TransactionStatus.Error;

                if (response.PendingData == null)
                {
                    response.PendingData = new AuttarCTF.PendingTransactionData();
                    response.PendingData.SubFieldData = new StringBuilder();
                }

                // The text is built in a new builder that then replaces SubFieldData. It has a
                // header line, the earlier SubFieldData content followed by its error-code
                // message, and the Result with its return-code message.
                StringBuilder errorText = new StringBuilder();

                errorText.AppendLine("Ocorreu um erro a iniciar a transação:");

                // SubFieldData is read here without a null check; a PendingData created just
                // above starts with an empty one.
                errorText.AppendLine(response.PendingData.SubFieldData.ToString() + " " + AuttarCTF.GetMessageForErrorCode(response.PendingData.SubFieldData.ToString()));

                errorText.AppendLine("Retorno " + response.Result.ToString() + ": " + AuttarCTF.GetMessageForReturnCode(response.Result.ToString()));

                response.PendingData.SubFieldData = errorText;

                AuttarCTF.ResponseArgs resp = new AuttarCTF.ResponseArgs();

                resp.Transaction = response;

                this.OnMessageRequestReceived(this, resp);

                Log.Write(response.PendingData.SubFieldData.ToString());
            }
            else
            {
                // Continue Transaction
                AuttarCTF.Transaction transactionTemp = ctf.ResumeTransaction(response);

                // A failure is reported here, but the method does not return: the end stage below
                // still runs, with the status already set to Error.
                if (transactionTemp.Status != AuttarCTF.TransactionStatus.Successful)
                {
                    transactionTemp.Status = AuttarCTF.TransactionStatus.Error;

                    if (transactionTemp.PendingData == null)
                    {
                        transactionTemp.PendingData = new AuttarCTF.PendingTransactionData();
                        transactionTemp.PendingData.SubFieldData = new StringBuilder();
                    }

                    StringBuilder errorText = new StringBuilder();

                    errorText.AppendLine("Ocorreu um erro a efetuar a transação:");

                    errorText.AppendLine(transactionTemp.PendingData.SubFieldData.ToString() + " - " + AuttarCTF.GetMessageForErrorCode(transactionTemp.PendingData.SubFieldData.ToString()));

                    transactionTemp.PendingData.SubFieldData = errorText;

                    AuttarCTF.ResponseArgs resp = new AuttarCTF.ResponseArgs();

                    resp.Transaction = transactionTemp;

                    this.OnMessageRequestReceived(this, resp);

                    Log.Write(transactionTemp.PendingData.SubFieldData.ToString());
                }

                // Captured before EndTransaction so the later check knows whether the resume stage
                // already reported a failure.
                AuttarCTF.TransactionStatus status = transactionTemp.Status;

                // End Transaction
                AuttarCTF.Transaction transactionEnded = ctf.EndTransaction(transactionTemp);

                if (transactionEnded.Status != AuttarCTF.TransactionStatus.Successful)
                {
                    transactionEnded.Status = AuttarCTF.TransactionStatus.Error;

                    if (transactionEnded.PendingData == null)
                    {
                        transactionEnded.PendingData = new AuttarCTF.PendingTransactionData();
                        transactionEnded.PendingData.SubFieldData = new StringBuilder();
                    }

                    StringBuilder errorText = new StringBuilder();

                    errorText.AppendLine("Ocorreu um erro a finalizar a transação:");

                    errorText.AppendLine(transactionEnded.PendingData.SubFieldData.ToString() + " - " + AuttarCTF.GetMessageForErrorCode(transactionEnded.PendingData.SubFieldData.ToString()));

                    transactionEnded.PendingData.SubFieldData = errorText;

                    AuttarCTF.ResponseArgs resp = new AuttarCTF.ResponseArgs();

                    resp.Transaction = transactionEnded;

                    // If the resume stage already failed, a failing end is neither raised nor
                    // logged, so only one error message goes out.
                    if (status != AuttarCTF.TransactionStatus.Error)
                    {
                        this.OnMessageRequestReceived(this, resp);
                        Log.Write(transactionEnded.PendingData.SubFieldData.ToString());
                    }
                }
                else
                {
                    // History is written only after a successful end, and reprints are excluded.
                    // The caller's transaction object is the one saved, and any exception from
                    // Save is swallowed so MakeTransaction returns normally.
                    if (transaction.Operation != AuttarCTF.StartTransactionOperation.ReimpressaoDoUltimoComprovante)
                    {
                        TefHistoryProvider provider = new TefHistoryProvider();

                        try
                        {
                            provider.Save(transaction, true);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public void RePrintLastReceipt()
        {
            // Builds a zero-amount transaction with the reprint operation and runs it through the
            // full start, resume and end path, where the history save is skipped for this
            // operation.
            AuttarCTF.Transaction transaction = new AuttarCTF.Transaction();

            transaction.Amount = 0;
            transaction.InvoiceIdentification = "";
            transaction.Number = 1;
            transaction.Operation = AuttarCTF.StartTransactionOperation.ReimpressaoDoUltimoComprovante;
            transaction.SessionDate = DateTime.Now;
            transaction.DocumentGuid = "";

            this.MakeTransaction(transaction);
        }

        public void CloseFailedTransaction()
        {
            // A missing file means there is nothing to close. The file is deleted only after
            // EndTransaction returns, whatever status it reports. If reading, parsing or ending
            // throws, the exception is logged and the file is kept for a later call.
            if (File.Exists(AuttarCTF.FailedTransactionFilePath))
            {
                try
                {
                    string transactionData = File.ReadAllText(AuttarCTF.FailedTransactionFilePath);

                    AuttarCTF.Transaction transactionTemp = JsonConvert.DeserializeObject<AuttarCTF.Transaction>(transactionData);

                    transactionTemp.Status = AuttarCTF.TransactionStatus.Error;

                    ctf.EndTransaction(transactionTemp);

                    File.Delete(AuttarCTF.FailedTransactionFilePath);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Both forwarders pass on the client as sender, which is how handlers can tell forwarded
        /// requests from errors raised by this manager.
        /// </summary>
        void Ctf_PrintingRequestReceived(object sender, AuttarCTF.ResponseArgs e)
        {
            OnPrintingRequestReceived(sender, e);
        }

        void Ctf_MessageRequestReceived(object sender, AuttarCTF.ResponseArgs e)
        {
            OnMessageRequestReceived(sender, e);
        }

        private void OnMessageRequestReceived(object sender, AuttarCTF.ResponseArgs args)
        {
            // With no subscribers, the request is dropped without notice.
            if (MessageRequestReceived != null)
            {
                MessageRequestReceived(sender, args);
            }
        }

        private void OnPrintingRequestReceived(object sender, AuttarCTF.ResponseArgs args)
        {
            if (PrintingRequestReceived != null)
            {
                PrintingRequestReceived(sender, args);
            }
        }

        /// <summary>
        /// Both confirm methods forward straight to the shared client whose printing requests were
        /// forwarded above.
        /// </summary>
        public void ConfirmPrintSuccess()
        {
            ctf.ConfirmPrintSuccess();
        }

        public void ConfirmPrintFailure()
        {
            ctf.ConfirmPrintFailure();
        }
    }
}
