// Stand-in for the FenbeRo SEPA direct-debit library (found nowhere): the Customer Payment Status Report
// (ISO 20022 pain.002) a bank returns for a direct-debit file, read from its XML by the elements' names.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace FenbeRo.DirectDebit
{
    /// <summary>The ISO 20022 status codes of a group, a payment or a transaction.</summary>
    public static class PaymentStatusCodes
    {
        public const string Accepted = "ACCP";
        public const string AcceptedTechnical = "ACTC";
        public const string AcceptedSettlement = "ACSC";
        public const string PartiallyAccepted = "PART";
        public const string Pending = "PDNG";
        public const string Rejected = "RJCT";
    }
}

namespace FenbeRo.ImplementationCPSR
{
    /// <summary>A pain.002 report: its header with the original group and its payments' statuses.</summary>
    public class CustomerPaymentStatusReport
    {
        public GroupHeader GroupHeader { get; set; } = new GroupHeader();

        /// <summary>Reads the report from its file (CstmrPmtStsRpt of any pain.002 version).</summary>
        public void ReadFromXML(string fileName)
        {
            XElement report = XDocument.Load(fileName).Root;
            if (report != null && report.Name.LocalName == "Document")
                report = Child(report, "CstmrPmtStsRpt") ?? report;
            var header = new GroupHeader();
            XElement grpHdr = Child(report, "GrpHdr");
            header.MessageIdentification = Text(grpHdr, "MsgId");
            header.CreationDateTime = Text(grpHdr, "CreDtTm");
            XElement group = Child(report, "OrgnlGrpInfAndSts");
            header.OriginalGroupInformationAndStatus = new OriginalGroupInformationAndStatus
            {
                OriginalMessageIdentification = Text(group, "OrgnlMsgId"),
                OriginalMessageNameIdentification = Text(group, "OrgnlMsgNmId"),
                GroupStatus = Text(group, "GrpSts"),
                StatusReasonInformation = Reasons(group)
            };
            foreach (XElement payment in Children(report, "OrgnlPmtInfAndSts"))
            {
                var status = new OriginalPaymentInformationAndStatus
                {
                    OriginalPaymentInformationIdentification = Text(payment, "OrgnlPmtInfId"),
                    PaymentInformationStatus = Text(payment, "PmtInfSts"),
                    StatusReasonInformation = Reasons(payment)
                };
                foreach (XElement tx in Children(payment, "TxInfAndSts"))
                {
                    XElement reference = Child(tx, "OrgnlTxRef");
                    status.TransactionInformationAndStatus.Add(new TransactionInformationAndStatus
                    {
                        StatusIdentification = Text(tx, "StsId"),
                        OriginalEndToEndIdentification = Text(tx, "OrgnlEndToEndId"),
                        TransactionStatus = Text(tx, "TxSts") ?? status.PaymentInformationStatus,
                        StatusReasonInformation = Reasons(tx),
                        OriginalTransactionReference = new OriginalTransactionReference
                        {
                            Amount = Text(Child(reference, "Amt"), "InstdAmt"),
                            RequestedCollectionDate = Text(reference, "ReqdColltnDt"),
                            MandateIdentification = Text(Child(reference, "MndtRltdInf"), "MndtId"),
                            DocumentNumber = Text(Child(reference, "RmtInf"), "Ustrd"),
                            DebtorName = Text(Child(reference, "Dbtr"), "Nm")
                        }
                    });
                }
                header.OriginalPaymentInformationAndStatus.Add(status);
            }
            GroupHeader = header;
        }

        private static IEnumerable<XElement> Children(XElement parent, string name)
        {
            return parent == null ? Enumerable.Empty<XElement>() : parent.Elements().Where(x => x.Name.LocalName == name);
        }

        private static XElement Child(XElement parent, string name)
        {
            return Children(parent, name).FirstOrDefault();
        }

        private static string Text(XElement parent, string name)
        {
            return Child(parent, name)?.Value;
        }

        private static List<StatusReasonInformation> Reasons(XElement parent)
        {
            return Children(parent, "StsRsnInf").Select(x => new StatusReasonInformation
            {
                ReasonCode = Text(Child(x, "Rsn"), "Cd") ?? Text(Child(x, "Rsn"), "Prtry"),
                AdditionalInformation = string.Join(" ", Children(x, "AddtlInf").Select(a => a.Value))
            }).ToList();
        }
    }

    public class GroupHeader
    {
        public string MessageIdentification { get; set; }
        public string CreationDateTime { get; set; }
        public OriginalGroupInformationAndStatus OriginalGroupInformationAndStatus { get; set; } = new OriginalGroupInformationAndStatus();
        public List<OriginalPaymentInformationAndStatus> OriginalPaymentInformationAndStatus { get; set; } = new List<OriginalPaymentInformationAndStatus>();
    }

    /// <summary>The direct-debit file the report answers and its status as a whole.</summary>
    public class OriginalGroupInformationAndStatus
    {
        public string OriginalMessageIdentification { get; set; }
        public string OriginalMessageNameIdentification { get; set; }
        public string GroupStatus { get; set; }
        public List<StatusReasonInformation> StatusReasonInformation { get; set; } = new List<StatusReasonInformation>();
    }

    /// <summary>A payment (collection) of the file and its transactions' statuses.</summary>
    public class OriginalPaymentInformationAndStatus
    {
        public string OriginalPaymentInformationIdentification { get; set; }
        public string PaymentInformationStatus { get; set; }
        public List<StatusReasonInformation> StatusReasonInformation { get; set; } = new List<StatusReasonInformation>();
        public List<TransactionInformationAndStatus> TransactionInformationAndStatus { get; set; } = new List<TransactionInformationAndStatus>();
    }

    /// <summary>A debit of the file (a receipt) and its status: RJCT when the bank refused it.</summary>
    public class TransactionInformationAndStatus
    {
        public string StatusIdentification { get; set; }
        public string OriginalEndToEndIdentification { get; set; }
        public string TransactionStatus { get; set; }
        public List<StatusReasonInformation> StatusReasonInformation { get; set; } = new List<StatusReasonInformation>();
        public OriginalTransactionReference OriginalTransactionReference { get; set; } = new OriginalTransactionReference();

        /// <summary>The debit was not refused.</summary>
        public bool IsValidHolder
        {
            get { return TransactionStatus != FenbeRo.DirectDebit.PaymentStatusCodes.Rejected; }
        }

        /// <summary>The reasons given, each as its code and text.</summary>
        public string StatusReasonInformationHolder
        {
            get { return string.Join("; ", StatusReasonInformation.Select(x => string.IsNullOrEmpty(x.AdditionalInformation) ? x.ReasonCode : x.ReasonCode + " " + x.AdditionalInformation)); }
        }
    }

    /// <summary>What the debit was: amount, date, mandate, receipt number (remittance text) and debtor.</summary>
    public class OriginalTransactionReference
    {
        public string Amount { get; set; }
        public string RequestedCollectionDate { get; set; }
        public string MandateIdentification { get; set; }
        public string DocumentNumber { get; set; }
        public string DebtorName { get; set; }
    }

    public class StatusReasonInformation
    {
        public string ReasonCode { get; set; }
        public string AdditionalInformation { get; set; }
    }
}
