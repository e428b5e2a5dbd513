using System.Collections.Generic;
using System.Xml.Serialization;

namespace XDSepa.DirectDebitTransaction
{
    /// <summary>
    /// A SEPA direct debit initiation (ISO 20022 pain.008.001.02), the file the bank remittance is
    /// exported to: a group header and one payment block per collection date, each with the
    /// customers' debits. Written as XML by XmlSerializer (element names are the standard's).
    /// </summary>
    [XmlRoot("Document", Namespace = "urn:iso:std:iso:20022:tech:xsd:pain.008.001.02")]
    public class Document
    {
        public CustomerDirectDebitInitiation CstmrDrctDbtInitn = new CustomerDirectDebitInitiation();
    }

    public class CustomerDirectDebitInitiation
    {
        public GroupHeader GrpHdr = new GroupHeader();

        [XmlElement("PmtInf")]
        public List<PaymentInstruction> PmtInf = new List<PaymentInstruction>();
    }

    public class GroupHeader
    {
        public string MsgId;
        public string CreDtTm;
        public int NbOfTxs;
        public decimal CtrlSum;
        public Party InitgPty = new Party();
    }

    public class PaymentInstruction
    {
        public string PmtInfId;
        public string PmtMtd = "DD";
        public int NbOfTxs;
        public decimal CtrlSum;
        public PaymentTypeInformation PmtTpInf = new PaymentTypeInformation();
        public string ReqdColltnDt;
        public Party Cdtr = new Party();
        public Account CdtrAcct = new Account();
        public Agent CdtrAgt = new Agent();
        public string ChrgBr = "SLEV";
        public SchemeIdentification CdtrSchmeId = new SchemeIdentification();

        [XmlElement("DrctDbtTxInf")]
        public List<DirectDebitTransactionInformation> DrctDbtTxInf = new List<DirectDebitTransactionInformation>();
    }

    public class PaymentTypeInformation
    {
        public Code SvcLvl = new Code { Cd = "SEPA" };
        public Code LclInstrm = new Code();
        public string SeqTp;
    }

    public class Code
    {
        public string Cd;
    }

    public class Party
    {
        public string Nm;
    }

    public class Account
    {
        public AccountIdentification Id = new AccountIdentification();
    }

    public class AccountIdentification
    {
        public string IBAN;
    }

    public class Agent
    {
        public FinancialInstitution FinInstnId = new FinancialInstitution();
    }

    /// <summary>The bank by its BIC; without one, "NOTPROVIDED" as the standard allows.</summary>
    public class FinancialInstitution
    {
        public string BIC;

        public OtherIdentification Othr;
    }

    public class SchemeIdentification
    {
        public SchemeParty Id = new SchemeParty();
    }

    public class SchemeParty
    {
        public PrivateIdentification PrvtId = new PrivateIdentification();
    }

    public class PrivateIdentification
    {
        public OtherIdentification Othr = new OtherIdentification();
    }

    public class OtherIdentification
    {
        public string Id;

        public SchemeName SchmeNm;
    }

    public class SchemeName
    {
        public string Prtry;
    }

    public class DirectDebitTransactionInformation
    {
        public PaymentIdentification PmtId = new PaymentIdentification();
        public Amount InstdAmt = new Amount();
        public DirectDebitTransaction DrctDbtTx = new DirectDebitTransaction();
        public Agent DbtrAgt = new Agent();
        public Party Dbtr = new Party();
        public Account DbtrAcct = new Account();
        public RemittanceInformation RmtInf = new RemittanceInformation();
    }

    public class PaymentIdentification
    {
        public string EndToEndId;
    }

    public class Amount
    {
        [XmlAttribute]
        public string Ccy = "EUR";

        [XmlText]
        public decimal Value;
    }

    public class DirectDebitTransaction
    {
        public MandateInformation MndtRltdInf = new MandateInformation();
    }

    public class MandateInformation
    {
        public string MndtId;
        public string DtOfSgntr;
    }

    public class RemittanceInformation
    {
        public string Ustrd;
    }
}
