using System.Collections.Generic;
using System.Xml.Serialization;
using XDSepa.DirectDebitTransaction;

namespace XDSepa.CreditTransferTransaction
{
    /// <summary>
    /// A SEPA credit transfer initiation (ISO 20022 pain.001.001.03), the file the bulk supplier
    /// payment is exported to: a group header and one payment block (the company's account, the
    /// execution date) with a transfer per supplier payment. Written as XML by XmlSerializer.
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.001.001.03")]
    public class Document
    {
        public CustomerCreditTransferInitiation CstmrCdtTrfInitn = new CustomerCreditTransferInitiation();
    }

    public class CustomerCreditTransferInitiation
    {
        public GroupHeader GrpHdr = new GroupHeader();

        [XmlElement("PmtInf")]
        public List<PaymentInstruction> PmtInf = new List<PaymentInstruction>();
    }

    public class PaymentInstruction
    {
        public string PmtInfId;
        public string PmtMtd = "TRF";
        public int NbOfTxs;
        public decimal CtrlSum;
        public PaymentTypeInformation PmtTpInf = new PaymentTypeInformation();
        public string ReqdExctnDt;
        public Party Dbtr = new Party();
        public Account DbtrAcct = new Account();
        public Agent DbtrAgt = new Agent();
        public string ChrgBr = "SLEV";

        [XmlElement("CdtTrfTxInf")]
        public List<CreditTransferTransactionInformation> CdtTrfTxInf = new List<CreditTransferTransactionInformation>();
    }

    public class PaymentTypeInformation
    {
        public Code SvcLvl = new Code { Cd = "SEPA" };
    }

    public class CreditTransferTransactionInformation
    {
        public PaymentIdentification PmtId = new PaymentIdentification();
        public AmountType Amt = new AmountType();
        public Agent CdtrAgt = new Agent();
        public Party Cdtr = new Party();
        public Account CdtrAcct = new Account();
        public RemittanceInformation RmtInf = new RemittanceInformation();
    }

    public class AmountType
    {
        public Amount InstdAmt = new Amount();
    }
}
