using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Utils.Engines;
using Layout = RalnoRa.Utils.Printing.Layout;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// The customer mailing (statements and overdue notices) of the mailing screen
    /// (CustomerMailingViewModel) and of the scheduled due notices (DueNoticesTask): its checks,
    /// and the run: each customer of the key range gets the chosen HTML layout filled with its
    /// report (its current account of the period for a layout of the account report, else its
    /// documents due by the period's end), e-mailed to the chosen addresses and/or exported to a
    /// PDF. A customer with nothing due is left out when only those with due values are asked, and
    /// when only overdue notices are sent a customer without an overdue document is too.
    /// MB references (GenerateMBReference) need the MB service's entity, which nothing here
    /// configures: none is generated.
    /// </summary>
    public class HelperSendDueNotices
    {
        public bool ExportPdf { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string ExportDirectory { get; set; }

        public bool GenerateMBReference { get; set; }

        public Guid ConfiguredEmailId { get; set; }

        /// <summary>The customer range (the final key at least) and the period.</summary>
        public FunctionResponse CommonValidations(string initialCustomerKeyId, string finalCustomerKeyId)
        {
            var response = new FunctionResponse(true);
            if (string.IsNullOrEmpty(finalCustomerKeyId))
                response.AppendError("É necessário indicar o cliente final.");
            else if (string.CompareOrdinal(initialCustomerKeyId ?? string.Empty, finalCustomerKeyId) > 0)
                response.AppendError("O cliente inicial não pode ser posterior ao cliente final.");
            if (StartDate > EndDate)
                response.AppendError("A data inicial não pode ser posterior à data final.");
            return response;
        }

        /// <summary>What is sent (a statement and/or an overdue notice), a stored layout and, when given, the e-mail account.</summary>
        public FunctionResponse ValidateSending(bool? sendCustomerExtract, bool? sendLiquidationWarning, Layout layout, Guid configuredEmailId = default(Guid))
        {
            var response = new FunctionResponse(true);
            if (sendCustomerExtract != true && sendLiquidationWarning != true)
                response.AppendError("É necessário escolher o extrato e/ou o aviso de liquidação.");
            if (layout == null || layout.Guid == Guid.Empty)
                response.AppendError(Localization.Language.Translate(40167));
            if (configuredEmailId != Guid.Empty && new EmailConfigurationProvider().Get(configuredEmailId) == null)
                response.AppendError(Localization.Language.Translate(46326));
            return response;
        }

        public FunctionResponse ValidatePdfExport(string exportDirectory)
        {
            var response = new FunctionResponse(true);
            if (string.IsNullOrEmpty(exportDirectory) || !Directory.Exists(exportDirectory))
                response.AppendError("É necessário indicar uma pasta existente para a exportação.");
            return response;
        }

        /// <summary>Runs the mailing; the engine (with its log) is the process's result.</summary>
        public void SendExecute(CustomerMailingViewModel.CustomerMalingProcessArgs args, BackgroundProcess worker = null, ProcessEventArgs e = null)
        {
            DbUniversal db = Db.CurrentDatabase;
            DataTable customers = db.GetDataTable("SELECT KeyId, ContactEmail, Email1, Email2 FROM Entities WHERE EntityType = @p_type AND KeyId >= @p_initial AND KeyId <= @p_final ORDER BY KeyId",
                db.CreateParameter("@p_type", EntityTypes.CUSTOMER), db.CreateParameter("@p_initial", args.InitialCustomerKeyId ?? string.Empty), db.CreateParameter("@p_final", args.FinalCustomerKeyId));
            bool accountLayout = args.SelectedLayout.Path == typeof(CustomerAccountReport).GetReportsLayoutPath();
            int done = 0;
            foreach (DataRow customer in customers.Rows)
            {
                string key = customer["KeyId"].ToString();
                var due = new CustomerDueDocumentsReport();
                SetParameters(due, ("InitialCustomer", key), ("FinalCustomer", key), ("DueDate", (Date)args.EndDate.Date));
                due.Refresh();
                var dueDocuments = due.Values.Cast<CustomerDueDocumentsData>().ToList();
                bool skip = (args.OnlyIncludeWithDueValues && dueDocuments.Sum(x => x.PendingAmount) == 0)
                    || (!args.SendCustomerExtract && !dueDocuments.Any(x => x.DaysOverdue > 0));
                if (!skip)
                {
                    ReportBase report = due;
                    if (accountLayout)
                    {
                        var account = new CustomerAccountReport();
                        SetParameters(account, ("InitialDate", (Date)args.StartDate.Date), ("FinalDate", (Date)args.EndDate.Date), ("Customer", key));
                        account.Refresh();
                        report = account;
                    }
                    EngineLayout layout = Engine.Process(report, args.SelectedLayout).Values.FirstOrDefault();
                    if (layout != null)
                    {
                        if (args.ExportPdfs)
                            ExportToPdf(layout.Content, Path.Combine(args.ExporDirectory, key + "_" + args.SelectedLayout.Name.RemoveInvalidFileNameAndPathChars() + ".pdf"));
                        string[] recipients = args.IsATeste ? new[] { args.TestEmail }
                            : args.EmailList != null ? args.EmailList.ToArray()
                            : new[] { Recipient(customer, "ContactEmail", args.Contacts, SendEmailContacts.ContactEmail), Recipient(customer, "Email1", args.Contacts, SendEmailContacts.Email1), Recipient(customer, "Email2", args.Contacts, SendEmailContacts.Email2) };
                        recipients = recipients.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToArray();
                        if (args.SendEmails && recipients.Length > 0)
                            args.Engine.Send(layout, recipients);
                    }
                }
                done++;
                worker?.UpdateCurrentProcessValue(done * 100 / customers.Rows.Count);
            }
            if (e != null)
                e.Result = args.Engine;
        }

        private static string Recipient(DataRow customer, string column, SendEmailContacts chosen, SendEmailContacts contact)
        {
            return (chosen & contact) != 0 ? customer[column].ToString() : null;
        }

        private static void SetParameters(ReportBase report, params (string Name, object Value)[] values)
        {
            foreach (var value in values)
                report.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == value.Name).SetParameterValue(value.Value, false);
        }

        /// <summary>The filled HTML written to a PDF.</summary>
        private static void ExportToPdf(string html, string file)
        {
            using (var stream = new FileStream(file, FileMode.Create))
            {
                var document = new iTextSharp.text.Document(PageSize.A4);
                PdfWriter.GetInstance(document, stream);
                document.Open();
                foreach (IElement element in HtmlWorker.ParseToList(new StringReader(html ?? string.Empty), null))
                    document.Add(element);
                document.Close();
            }
        }
    }
}
