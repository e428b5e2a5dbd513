using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XDSepa.DirectDebitTransaction;

namespace XDSepa.DirectDebitImplementation
{
    /// <summary>
    /// A bank remittance as SEPA direct debits: the creditor (name, identifier, account), the
    /// instrument (CORE or B2B) and sequence, and the customers' debits by collection date.
    /// ConvertToSepa gives the pain.008 document the bank receives.
    /// </summary>
    public class DirecDebitDocument
    {
        public string MessageId { get; set; }
        public string CreditorName { get; set; }
        public string CreditorId { get; set; }
        public string CreditorIban { get; set; }
        public string CreditorBic { get; set; }
        public LocalInstrumentCode LocalInstrument { get; set; }
        public SepaSequenceType SequenceType { get; set; }

        /// <summary>Names and texts keep only the characters of the SEPA character set.</summary>
        public bool ExcludeChars { get; set; }

        /// <summary>The debits by the day they are collected.</summary>
        public SortedDictionary<DateTime, List<BankReceipt>> Collections { get; } = new SortedDictionary<DateTime, List<BankReceipt>>();

        public DirectDebitTransaction.Document ConvertToSepa()
        {
            var document = new DirectDebitTransaction.Document();
            GroupHeader header = document.CstmrDrctDbtInitn.GrpHdr;
            header.MsgId = Text(MessageId, 35);
            header.CreDtTm = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            header.InitgPty.Nm = Text(CreditorName, 70);

            int block = 0;
            foreach (KeyValuePair<DateTime, List<BankReceipt>> collection in Collections)
            {
                var payment = new PaymentInstruction
                {
                    PmtInfId = Text(MessageId + "-" + ++block, 35),
                    ReqdColltnDt = collection.Key.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                };
                payment.PmtTpInf.LclInstrm.Cd = LocalInstrument.ToString();
                payment.PmtTpInf.SeqTp = SequenceType == SepaSequenceType.FRST ? "FRST" : "RCUR";
                payment.Cdtr.Nm = Text(CreditorName, 70);
                payment.CdtrAcct.Id.IBAN = Iban(CreditorIban);
                SetBic(payment.CdtrAgt, CreditorBic);
                payment.CdtrSchmeId.Id.PrvtId.Othr = new OtherIdentification { Id = CreditorId?.Trim(), SchmeNm = new SchemeName { Prtry = "SEPA" } };

                foreach (BankReceipt receipt in collection.Value)
                {
                    var debit = new DirectDebitTransactionInformation();
                    debit.PmtId.EndToEndId = Text(string.IsNullOrEmpty(receipt.DirectDebitId) ? receipt.Document.DocumentIdentifier : receipt.DirectDebitId, 35);
                    debit.InstdAmt.Value = Math.Round(receipt.Document.TotalAmount, 2);
                    debit.DrctDbtTx.MndtRltdInf.MndtId = Text(receipt.DirectDebit?.MandateId ?? receipt.DirectDebitId, 35);
                    debit.DrctDbtTx.MndtRltdInf.DtOfSgntr = (receipt.DirectDebit?.DateOfSignature ?? receipt.Document.CreateDate).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    SetBic(debit.DbtrAgt, receipt.EntityBankAccount?.SwiftCode);
                    debit.Dbtr.Nm = Text(receipt.Document.Entity?.Name ?? receipt.Document.Account?.Name, 70);
                    debit.DbtrAcct.Id.IBAN = Iban(receipt.EntityBankAccount?.IBAN);
                    debit.RmtInf.Ustrd = Text(receipt.Document.DocumentIdentifier, 140);
                    payment.DrctDbtTxInf.Add(debit);
                }
                payment.NbOfTxs = payment.DrctDbtTxInf.Count;
                payment.CtrlSum = payment.DrctDbtTxInf.Sum(x => x.InstdAmt.Value);
                document.CstmrDrctDbtInitn.PmtInf.Add(payment);
            }
            header.NbOfTxs = document.CstmrDrctDbtInitn.PmtInf.Sum(x => x.NbOfTxs);
            header.CtrlSum = document.CstmrDrctDbtInitn.PmtInf.Sum(x => x.CtrlSum);
            return document;
        }

        internal static void SetBic(Agent agent, string bic)
        {
            if (string.IsNullOrWhiteSpace(bic))
                agent.FinInstnId.Othr = new OtherIdentification { Id = "NOTPROVIDED" };
            else
                agent.FinInstnId.BIC = bic.Replace(" ", string.Empty).ToUpperInvariant();
        }

        internal static string Iban(string iban) => iban?.Replace(" ", string.Empty).ToUpperInvariant();

        /// <summary>The text cut to the length the standard allows, in the SEPA character set when asked.</summary>
        private string Text(string value, int length) => Text(value, length, ExcludeChars);

        internal static string Text(string value, int length, bool excludeChars)
        {
            value = value ?? string.Empty;
            if (excludeChars)
            {
                var clean = new StringBuilder();
                foreach (char c in value.Normalize(NormalizationForm.FormD))
                {
                    if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark)
                        continue;
                    clean.Append((c < 128 && (char.IsLetterOrDigit(c) || "/-?:().,'+ ".IndexOf(c) >= 0)) ? c : ' ');
                }
                value = clean.ToString();
            }
            return value.Length > length ? value.Substring(0, length) : value;
        }
    }
}
