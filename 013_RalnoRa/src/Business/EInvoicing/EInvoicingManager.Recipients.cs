using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Business.SMS;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.Business
{
    /// <summary>
    /// Who receives documents electronically and how: public entities (submitted to their
    /// platform, FEAP), customers that take their documents electronically (the PDF kept in the
    /// store, its address sent by e-mail and SMS as the e-invoicing settings say), and the checks a
    /// document of such a customer must pass first.
    /// </summary>
    public partial class EInvoicingManager
    {
        /// <summary>The series source of the series kept for electronic invoices.</summary>
        public const int ElectronicInvoicingSeriesSource = 5;

        /// <summary>
        /// A fiscal sale document of a public entity (holding tax type Public) that has a submission
        /// platform (FEAP broker above 1).
        /// </summary>
        public static bool IsElectronicInvoiceToPublicEntity(Entity customer, XConfigDocumentsTypesBE documentType)
        {
            return customer != null && documentType != null
                && customer.HoldingTaxType == (int)HoldingTaxTypes.Public
                && customer.FEAPBroker > 1
                && documentType.IsFiscalSaleDocument(true);
        }

        /// <summary>
        /// A fiscal sale document of a customer (not a public entity with a platform) that takes its
        /// documents electronically.
        /// </summary>
        public static bool IsElectronicInvoiceToPrivateEntity(Entity customer, XConfigDocumentsTypesBE documentType)
        {
            return customer != null && documentType != null
                && customer.ElectronicInvoice
                && !IsElectronicInvoiceToPublicEntity(customer, documentType)
                && documentType.IsFiscalSaleDocument(true);
        }

        /// <summary>
        /// Checks a document of a customer set up for electronic invoices before it is made: a
        /// public entity needs its tax number; a customer that takes documents electronically needs
        /// a way to receive them (an e-mail when e-mails are sent, a mobile phone when SMS are sent,
        /// and some sending set up at all); the document goes to the series kept for electronic
        /// invoices (source 5) when one is active for this terminal and the current series is not.
        /// </summary>
        public FunctionResponse IsValidDocumentConfig(Entity customer, ref XConfigDocumentsSeriesBE documentSeries, XConfigDocumentsTypesBE documentType)
        {
            var response = new FunctionResponse(true) { CanShowErrorMessage = true };
            if (customer == null)
            {
                response.AppendError("O documento eletrónico precisa de um cliente.");
                return response;
            }

            if (customer.HoldingTaxType == (int)HoldingTaxTypes.Public && customer.FEAPBroker != 0 && string.IsNullOrWhiteSpace(customer.Vat))
            {
                response.AppendError("A entidade pública não tem número de contribuinte.");
            }

            if (customer.ElectronicInvoice)
            {
                EInvoicingConfig config = GlobalVars.GlobalEInvoicingConfig ?? new EInvoicingConfig();
                if (config.NoConfiguration)
                {
                    response.AppendError("A faturação eletrónica não tem envio por e-mail nem por SMS configurado.");
                }
                else
                {
                    bool hasEmail = !string.IsNullOrWhiteSpace(customer.ContactEmail);
                    bool hasPhone = !string.IsNullOrWhiteSpace(customer.MobilePhone1);
                    if ((!config.SendEmail || !hasEmail) && (!config.SendSMS || !hasPhone))
                    {
                        response.AppendError("O cliente não tem e-mail nem telemóvel para receber o documento eletrónico.");
                    }
                }
            }

            if (!response.Success)
            {
                return response;
            }

            if (documentSeries == null || documentSeries.SourceBilling != ElectronicInvoicingSeriesSource)
            {
                XConfigDocumentsSeriesBE electronicSeries = GlobalVars.GlobalListXConfigDocumentsSeries?
                    .FirstOrDefault(s => s.SourceBilling == ElectronicInvoicingSeriesSource && !s.Inactive && s.Offline == GlobalVars.IsOffline);
                if (electronicSeries != null)
                {
                    documentSeries = electronicSeries;
                }
            }

            return response;
        }

        /// <summary>
        /// E-mails the customer the address of the document (the e-invoicing settings' e-mail
        /// layout, or a plain message with the address when there is none); false when the customer
        /// has no e-mail or it could not be sent.
        /// </summary>
        public bool SendEmailViaMailing(Entity customer, DocumentHeaderBE documentHeader, string downloadUrl)
        {
            string email = customer?.ContactEmail;
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            var engine = new HtmlMailingEngine(FunctionsMailling.FiscalDocumentsToCustomers, _context);
            if (!engine.IsEmailConfigured(FunctionsMailling.FiscalDocumentsToCustomers))
            {
                engine = new HtmlMailingEngine(FunctionsMailling.Mailing, _context);
            }

            AddMessageParameters(engine, customer, documentHeader, downloadUrl);
            Layout layout = GetLayout(GlobalVars.GlobalEInvoicingConfig?.LayoutEmail ?? Guid.Empty);
            string subject = layout?.Subject;
            string content = ReadContent(layout);
            if (string.IsNullOrWhiteSpace(content))
            {
                subject = documentHeader?.DocumentIdentifier;
                content = "[DOCUMENT_IDENTIFIER]: [DOWNLOAD_URL]";
            }

            var message = new EngineLayout(engine.DecorateMessage(subject ?? string.Empty), engine.DecorateMessage(content), true);
            return engine.Send(message, new[] { email.Trim() });
        }

        /// <summary>
        /// Sends the customer an SMS with the address of the document (the e-invoicing settings' SMS
        /// layout, or the document and the address); false when the customer has no mobile phone or
        /// it was not sent.
        /// </summary>
        public bool SendSMS(Entity customer, DocumentHeaderBE documentHeader, string downloadUrl)
        {
            string phone = customer?.MobilePhone1;
            if (string.IsNullOrWhiteSpace(phone))
            {
                return false;
            }

            var engine = new HtmlMailingEngine(FunctionsMailling.Mailing, _context);
            AddMessageParameters(engine, customer, documentHeader, downloadUrl);
            string text = ReadContent(GetLayout(GlobalVars.GlobalEInvoicingConfig?.LayoutSMS ?? Guid.Empty));
            if (string.IsNullOrWhiteSpace(text))
            {
                text = "[DOCUMENT_IDENTIFIER]: [DOWNLOAD_URL]";
            }

            var sms = new QuameVel { MessageText = engine.DecorateMessage(text) };
            sms.PhoneNumbers = new List<string> { phone.Trim() };
            var sent = new SmsManager().SendSms(sms);
            return sent != null && sent.Success;
        }

        private static void AddMessageParameters(HtmlMailingEngine engine, Entity customer, DocumentHeaderBE documentHeader, string downloadUrl)
        {
            engine.AddMessageParameter("[DOWNLOAD_URL]", downloadUrl ?? string.Empty);
            engine.AddMessageParameter("[DOCUMENT_IDENTIFIER]", documentHeader?.DocumentIdentifier ?? string.Empty);
            engine.AddMessageParameter("[CUSTOMER_NAME]", customer?.Name ?? string.Empty);
        }

        private Layout GetLayout(Guid layoutGuid)
        {
            if (layoutGuid == Guid.Empty)
            {
                return null;
            }

            try
            {
                var provider = new LayoutProvider(_context);
                Layout layout = provider.Get(layoutGuid);
                provider.FillContent(ref layout);
                return layout;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        private static string ReadContent(Layout layout)
        {
            if (layout?.Content == null)
            {
                return null;
            }

            if (layout.Content.CanSeek)
            {
                layout.Content.Position = 0;
            }

            using (var reader = new StreamReader(layout.Content, Encoding.UTF8, true, 1024, true))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
