/*
 * Uploads fiscal sale documents to an e-invoicing cloud service, stores the resulting short
 * download URL, then notifies the customer and can copy the PDF into the digital archive.
 * UploadElectronicInvoice runs this on a task and waits for it, so the caller blocks until it
 * ends. The flow asks the service whether the document already exists: if not, it exports the PDF,
 * signs it through a SAFE account when one is valid, and uploads it; if so, it reuses the stored
 * or service-provided URL. SendEmail and SendSMS render a layout against the document and try
 * sending up to three times, logging each failure. ProcessAsElectronicInvoice and
 * FindAndLoadPrintLayout are standalone helpers that pick whether this flow applies and which
 * print layout to use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Business.EInvoicing;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;
using RalnoRa.License;
using RalnoRa.Service.FA;
using RalnoRa.Utils;
using RalnoRa.Utils.Engines;
using RalnoRa.Utils.Printing;

using static RalnoRa.Utils.Localization;
using RalnoRa.Business.SMS;

namespace RalnoRa.Utils
{
    public class EInvoicingUtils
    {
        /// <summary>
        /// Uses the option's HTML layout when one is given. Otherwise it uses the mail
        /// configuration's layout with placeholders filled in. It then tries the send up to three
        /// times.
        /// </summary>
        public void SendEmail(Document doc, PrintLayoutOpt option, List<string> listEmailsToSend = null)
        {
            var hme = new HtmlMailingEngine();
            var layoutP = new LayoutPresenter();
            EngineLayout layout;
            EmailConfigurationUsage mail = hme.GetCurrentConfigUsage();
            Boolean sent = false;
            Int32 tries = 0;

            // A layout counts as given only when its Guid is non-empty. Its content is loaded on
            // demand, and a property can't be passed by ref, so it goes through a local. The
            // filled layout is written back to option.HtmlLayout so a later use skips the load.
            if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
            {
                if (option.HtmlLayout.Content == null)
                    { var htmlLayout = option.HtmlLayout; layoutP.FillContent(ref htmlLayout); option.HtmlLayout = htmlLayout; }

                var engineResult = Engine.Process<Document>(doc, option.HtmlLayout);
                // If the engine returns null or an empty result, layout becomes null and is still
                // passed to Send.
                if ((engineResult != null) && (engineResult.Count > 0))
                {
                    // The engine result is keyed by the processed document.
                    layout = engineResult[doc];
                }
                else
                    layout = null;
            }
            else
            {
                layout = mail.Layout;

                // Both spellings of the customer-name placeholder are replaced with the account
                // name. A null Subject or Content is left untouched.
                if (layout.Subject != null)
                {
                    layout.Subject = layout.Subject.Replace("[CUSTOMER_NAME]", doc.Account.Name);
                    layout.Subject = layout.Subject.Replace("[CUSTOMERNAME]", doc.Account.Name);
                    layout.Subject = layout.Subject.Replace("[DOCUMENT_DESCRIPTION]", doc.TypeEntity.Description);
                }

                if (layout.Content != null)
                {
                    layout.Content = layout.Content.Replace("[CUSTOMER_NAME]", doc.Account.Name);
                    layout.Content = layout.Content.Replace("[CUSTOMERNAME]", doc.Account.Name);
                    layout.Content = layout.Content.Replace("[DOCUMENT_DESCRIPTION]", doc.TypeEntity.Description);
                }
            }

            var emailTo = new List<string>();
            // These configured recipients go to Send as its fourth argument, kept apart from the
            // explicit "to" list.
            emailTo.AddRange(mail.Recipients);      // Appended with the selected predefined recipient

            // With no explicit addresses, "to" stays an empty array rather than null.
            String[] to = new String[] { };
            if (listEmailsToSend != null && listEmailsToSend.Count > 0)
            {
                to = listEmailsToSend.ToArray();
            }

            // Attempts are numbered from 1 in the log. If all three fail, the method still returns
            // normally, with no exception or result to signal the failure.
            do
            {
                sent = hme.Send(layout, to, null, emailTo.ToArray(), null);
                if (!sent)
                {
                    Log.Write(
                        Language.Translate("Failled to send E-mail Atempt Nº {0}", (tries + 1).ToString()) + "\n" +
                        String.Join("\n", hme.GetLog()));

                }
                tries += 1;
            } while (!sent && tries < 3);
        }

        /// <summary>
        /// Works like SendEmail, but it has no fallback layout and no extra recipients. If the
        /// option has no layout, or the engine returns nothing, a null layout is sent.
        /// </summary>
        public void SendSMS(Document doc, PrintLayoutOpt option, List<string> listPhoneNumberToSend = null)
        {
            var mme = new SMSMailingEngine();
            var layoutP = new LayoutPresenter();
            EngineLayout layout = null;
            Boolean sent = false;
            Int32 tries = 0;

            if (option.HtmlLayout != null && option.HtmlLayout.Guid != Guid.Empty)
            {
                if (option.HtmlLayout.Content == null)
                    { var htmlLayout = option.HtmlLayout; layoutP.FillContent(ref htmlLayout); option.HtmlLayout = htmlLayout; }

                var engineResult = Engine.Process<Document>(doc, option.HtmlLayout);
                if ((engineResult != null) && (engineResult.Count > 0))
                {
                    layout = engineResult[doc];
                }
            }

            String[] to = new String[] { };
            if (listPhoneNumberToSend != null && listPhoneNumberToSend.Count > 0)
            {
                to = listPhoneNumberToSend.ToArray();
            }

            do
            {
                // Only the phone numbers are passed as destinations; the other address arguments
                // are null.
                sent = mme.Send(layout, to, null, null, null);
                
                if (!sent)
                {
                    Log.Write(
                    Language.Translate("Failled to send SMS Atempt Nº {0}", (tries + 1).ToString()) + "\n" +
                    String.Join("\n", mme.GetLog()));
                }
                tries += 1;
            } while (!sent && tries < 3);
        }

        public static bool ProcessAsElectronicInvoice(ItemTransactionDocument document)
        {
            // The license check comes first, and && short-circuits, so the series and type
            // entities are read only when the GE module is active.
            return SolroMex.IsModuleActive(RalnoRa.License.LicenseModules.GE) &&
                   document.SeriesEntity.SourceBilling == (int)SourceBilling.EInvoicing && document.TypeEntity.IsFiscalSaleDocument();
        }

        /// <summary>
        /// Task.WaitAll blocks until the work finishes. An exception rethrown inside the task
        /// reaches the caller wrapped in an AggregateException.
        /// </summary>
        public void UploadElectronicInvoice(ItemTransactionDocument document, RalnoRa.Utils.Printing.Layout layout)
        {
            var eInvoicingManager = new EInvoicingManager();
            var task2 = Task.Factory.StartNew(() =>
            {
                try
                {
                    document.IsNew = false; //to force the requestURL flow to be the same as it's normally after saving
                    var exists = false;
                    // Since IsNew was just cleared, InvoiceCanBeUploaded takes its branch that
                    // queries the service and sets "exists".
                    if (InvoiceCanBeUploaded(document, out exists))
                    {
                        string invoiceUrl = string.Empty;
                        // A new invoice is exported, signed and uploaded. An existing one only has
                        // its URL resolved.
                        if (!exists)
                        {
                            invoiceUrl= UploaAndSignInvoice(document, layout, eInvoicingManager);
                        }
                        else
                        {
                            invoiceUrl = GetInvoiceUrl(document, eInvoicingManager);
                        }

                        //after upload, insert the url on the database
                        try
                        {
                            // The extra info is re-read from the database before DownloadUrl is
                            // set, so the other stored fields survive the update. This also
                            // replaces document.ExtraInfo, whose DownloadUrl
                            // AppendInvoiceToDigitalArchive reads later.
                            var key = new SalesDocumentProvider();
                            document.ExtraInfo = key.GetExtraInfo(document.Guid);
                            document.ExtraInfo.DownloadUrl = invoiceUrl;
                            key.InsertOrUpdateHeaderExtraData(document.Guid, document.ExtraInfo);
                        }
                        catch (Exception ex)
                        {
                            // A failure here skips notification and archiving. The outer catch
                            // logs the exception again before rethrowing it.
                            Log.Write(ex);
                            throw;
                        }

                        SendInvoiceNotification(document);

                        AppendInvoiceToDigitalArchive(eInvoicingManager, document);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw;
                }
            });

            Task.WaitAll(task2);
        }

        private static string GetInvoiceUrl(ItemTransactionDocument document, EInvoicingManager eInvoicingManager)
        {
            // A stored DownloadUrl is returned as is. Only when it is null or empty does the
            // service get asked by database identifier and document Guid, and the answer is
            // shortened. document.ExtraInfo must not be null.
            string url;
            if (string.IsNullOrEmpty(document.ExtraInfo.DownloadUrl))
            {
                url = eInvoicingManager.GetDocumentUrl(GlobalVars.GlobalXConfigBE.DatabaseIdentifier.ToString(), 
                    document.Guid.ToString());
                url = XDUrlShortnerServiceManager.GetShortURL(url);
            }
            else
            {
                url = document.ExtraInfo.DownloadUrl;
            }

            return url;
        }

        private static string UploaAndSignInvoice(ItemTransactionDocument document, RalnoRa.Utils.Printing.Layout layout, 
            EInvoicingManager eInvoicingManager)
        {
            // The path is relative to the working directory. For example, type "FT", series 1 and
            // number 42 give tmpInvoices/FT_1_42.pdf, so re-exporting the same document overwrites
            // the same file.
            var tmpFilePath = Path.Combine("tmpInvoices",
                $"{document.TypeEntity.KeyId}_{document.SeriesEntity.Id}_{document.Number}.pdf");
            PrintingSetting settings = new PrintingSetting
            {
                PrintMode = PrintingMode.Export,
                LayoutName = tmpFilePath
            };

            // In Export mode, LayoutName holds the target file path rather than a layout name.
            PrintEngine.Export(document, layout,settings);
            var safeManager = new SafeManager();
            var accountStatus = safeManager.ValidateAccount();
            // A valid account signs the PDF in place. With no account, the unsigned PDF is
            // uploaded. Any other status throws before the upload.
            if (accountStatus == SafeAccountStatus.Valid)
            {
                safeManager.SignPdf(tmpFilePath);
            }
            else if (accountStatus != SafeAccountStatus.NoAccount)
            {
                throw new DocumentValidationException("A conta SAFE está num estado inválido. Impossivel assinar documento. " +
                                                      "Por favor tente reconfigurar a sua conta SAFE");
            }
            
            // The upload returns the cloud URL, which is shortened before it is stored.
            return XDUrlShortnerServiceManager.GetShortURL(eInvoicingManager.VerifyAndUploadDocumentToCloud(
                GlobalVars.GlobalXConfigBE.DatabaseIdentifier.ToString(), document.Guid.ToString(), tmpFilePath));
        }

        /// <summary>
        /// Email and SMS are each sent only when their own config flag is set. Each uses the layout
        /// Guid from the e-invoicing config and a single recipient taken from the document's
        /// entity.
        /// </summary>
        private void SendInvoiceNotification(ItemTransactionDocument doc)
        {
            var layoutP = new LayoutPresenter();
            if (GlobalVars.GlobalEInvoicingConfig.SendEmail)
            {
                var option = new PrintLayoutOpt(
                    1, null, null, false, true, false,
                    layoutP.GetLayout(GlobalVars.GlobalEInvoicingConfig.LayoutEmail));
                List<string> emails = new List<string> { doc.Entity.ContactEmail };
                SendEmail(doc, option, emails);
            }

            if (GlobalVars.GlobalEInvoicingConfig.SendSMS)
            {
                var option = new PrintLayoutOpt(
                    1, null, null, false, false, false,
                    layoutP.GetLayout(GlobalVars.GlobalEInvoicingConfig.LayoutSMS));
                List<string> phoneList = new List<string> { doc.Entity.MobilePhone1 };
                SendSMS(doc, option, phoneList);
            }
        }

        private static void AppendInvoiceToDigitalArchive(EInvoicingManager eInvoicingManager, 
            ItemTransactionDocument doc)
        {
            // Runs only with the advanced flag set and a non-blank URL, which the upload step
            // stored just before.
            if (GlobalVars.GlobalXConfigBE.OtherConfigurations.AdvancedFlags.HasFlag(AdvancedFlags.AddToDigitArchiveAfterSend) 
                && !string.IsNullOrWhiteSpace(doc.ExtraInfo.DownloadUrl))
            {
                // Uses hyphens where the upload path uses underscores, e.g. FT-1-42.pdf, relative
                // to the working directory.
                var downloadedFilePath = $"{doc.TypeEntity.KeyId}-{doc.SeriesEntity.Id}-{doc.Number}.pdf";
                var path=eInvoicingManager.DownloadDocumentUntraced(doc.ExtraInfo.DownloadUrl, downloadedFilePath);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    DigitalArchiveManager archiveManager = new DigitalArchiveManager();
                    // Saves under a per-entity folder, e.g. Entidades/C001/Documents/EInvoicing
                    // for entity key C001.
                    var dir = archiveManager.GetFolder<Entity>($@"Entidades/{doc.Entity.KeyId}/Documents/EInvoicing", doc.Entity.KeyId);
                    archiveManager.SaveDocument(path, dir, true, "");
                    try
                    {
                        // The local download is removed after archiving; a failed delete is
                        // ignored so archiving still counts as done.
                        System.IO.File.Delete(path);
                    }
                    catch { }
                }
            }
        }

        private bool InvoiceCanBeUploaded(ItemTransactionDocument docToPrint, out bool invoiceExists)
        {
            invoiceExists = false;

            // New documents are rejected. Any other document returns true, with invoiceExists set
            // from the service.
            if (!docToPrint.IsNew)
            {
                var eInvoicingManager = new EInvoicingManager();
                invoiceExists = eInvoicingManager.DocumentExists(GlobalVars.GlobalXConfigBE.DatabaseIdentifier.ToString(),
                    docToPrint.Guid.ToString());
                return true;
            }

            return false;
        }

        public bool FindAndLoadPrintLayout(List<RalnoRa.Utils.Printing.Layout> layouts, 
            XConfigDocumentsTypesBE docType, out RalnoRa.Utils.Printing.Layout layout)
        {
            // An empty configured Guid selects the document type's default layout. Otherwise only
            // an active layout with that exact Guid matches, and List.Find yields null when none
            // does, which returns false.
            if (GlobalVars.GlobalEInvoicingConfig.LayoutToPrint.Equals(Guid.Empty))
            {
                layout = layouts.GetDefaultLayout(docType);
            }
            else
            {
                layout = layouts.Find(x => x.Guid == GlobalVars.GlobalEInvoicingConfig.LayoutToPrint && !x.Inactive);
            }

            if (layout != null)
            {
                // An unset EntityType defaults to SalesDocument, and content is loaded only when
                // missing, so a layout that is already filled is not reloaded.
                if (layout.EntityType == null)
                {
                    layout.EntityType = typeof(SalesDocument);
                }
                if (layout.Content == null)
                {
                    var lp = new LayoutProvider();
                    lp.FillContent(ref layout);
                }
                return true;
            }

            return false;
        }
    }
}
