using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XDSepa.DirectDebitImplementation;

namespace RalnoRa.Business
{
    /// <summary>Makes the SEPA direct debit document of a bank remittance (its checked receipts).</summary>
    public class SEPADocManager
    {
        /// <summary>
        /// The creditor is the issuing business (its name and SEPA creditor identifier) on the
        /// remittance's bank account; the debits are collected on the payment date, or on each
        /// receipt's due date when grouped by it.
        /// </summary>
        public DirecDebitDocument GetDirectDebitDocPT(BankRemittance remittance, BusinessAccount business, BankAccount bank, bool groupByDueDate, bool excludeChars, LocalInstrumentCode instrumentCode, DateTime paymentDate)
        {
            return Build(remittance, business.Name, business.CreditorSchemeId, bank, groupByDueDate, excludeChars, instrumentCode, paymentDate);
        }

        /// <summary>
        /// Spain (norm 19.14): the creditor is the account's holder, identified by the company's
        /// tax number with the account's suffix (SpanishCreditorId); collected on the remittance's
        /// date, or on each receipt's due date when grouped by it.
        /// </summary>
        public DirecDebitDocument GetDirectDebitDocES(BankRemittance remittance, BankAccount bank, bool groupByDueDate)
        {
            return Build(remittance, bank.Holder, SpanishCreditorId(SolroMex.ClientVat, bank.Suffix), bank, groupByDueDate, true, remittance.LocalInstrumentCode, remittance.Date);
        }

        /// <summary>
        /// Writes the supplier payments as SEPA credit transfers (pain.001) from the company's
        /// account, executed on the payment date, to the file (or, for a folder, a file named by
        /// the date in it). A supplier without an IBAN is left out and named in ErrorList; with none
        /// to pay the export fails.
        /// </summary>
        public FunctionResponse ExportCreditTransfer(List<ReceiptDocument> documents, BankAccount debtorAccount, DateTime paymentDate, string exportPath)
        {
            var response = new FunctionResponse();
            var document = new XDSepa.CreditTransferTransaction.Document();
            string messageId = "TRF" + DateTime.Now.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            BusinessAccount company = int.TryParse(debtorAccount.EntityKeyId, out int companyId) ? GlobalVars.GlobalListBusinessAccount?.FirstOrDefault(x => x.Id == companyId) : null;
            string debtorName = DirecDebitDocument.Text(company?.Name ?? debtorAccount.Holder, 70, true);

            var payment = new XDSepa.CreditTransferTransaction.PaymentInstruction { PmtInfId = messageId, ReqdExctnDt = paymentDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) };
            payment.Dbtr.Nm = debtorName;
            payment.DbtrAcct.Id.IBAN = DirecDebitDocument.Iban(debtorAccount.IBAN);
            DirecDebitDocument.SetBic(payment.DbtrAgt, debtorAccount.SwiftCode);
            var accounts = new BankAccountProvider();
            foreach (ReceiptDocument receipt in documents)
            {
                string supplier = receipt.EntityId;
                // The account the payment names (the bulk payment's account matching), else the
                // supplier's default one for payments, else any with an IBAN.
                int chosen = receipt.PaymentDetails?.Select(x => x.PaymentBankDetail?.EntityBusinessAccountId ?? 0).FirstOrDefault(x => x > 0) ?? 0;
                BankAccount account = (receipt.Entity?.AccountList ?? new List<BankAccount>()).Concat(accounts.GetAll(supplier, BankAccountType.Entity))
                    .Where(x => !string.IsNullOrWhiteSpace(x.IBAN)).OrderByDescending(x => x.Id == chosen).ThenByDescending(x => x.DefaultPayments).FirstOrDefault();
                if (account == null)
                {
                    response.ErrorList.Add(supplier + " " + receipt.Account?.Name + ": IBAN");
                    continue;
                }
                var transfer = new XDSepa.CreditTransferTransaction.CreditTransferTransactionInformation();
                transfer.PmtId.EndToEndId = DirecDebitDocument.Text(receipt.DocumentIdentifier, 35, true);
                transfer.Amt.InstdAmt.Value = Math.Round(receipt.TotalAmount, 2);
                DirecDebitDocument.SetBic(transfer.CdtrAgt, account.SwiftCode);
                transfer.Cdtr.Nm = DirecDebitDocument.Text(receipt.Account?.Name, 70, true);
                transfer.CdtrAcct.Id.IBAN = DirecDebitDocument.Iban(account.IBAN);
                transfer.RmtInf.Ustrd = DirecDebitDocument.Text(string.IsNullOrEmpty(receipt.ExtraDocReference) ? receipt.DocumentIdentifier : receipt.ExtraDocReference, 140, true);
                payment.CdtTrfTxInf.Add(transfer);
            }
            if (payment.CdtTrfTxInf.Count == 0)
            {
                response.Success = false;
                return response;
            }
            payment.NbOfTxs = payment.CdtTrfTxInf.Count;
            payment.CtrlSum = payment.CdtTrfTxInf.Sum(x => x.Amt.InstdAmt.Value);
            document.CstmrCdtTrfInitn.PmtInf.Add(payment);
            document.CstmrCdtTrfInitn.GrpHdr.MsgId = messageId;
            document.CstmrCdtTrfInitn.GrpHdr.CreDtTm = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            document.CstmrCdtTrfInitn.GrpHdr.NbOfTxs = payment.NbOfTxs;
            document.CstmrCdtTrfInitn.GrpHdr.CtrlSum = payment.CtrlSum;
            document.CstmrCdtTrfInitn.GrpHdr.InitgPty.Nm = debtorName;

            string file = Directory.Exists(exportPath) ? Path.Combine(exportPath, messageId + ".xml") : exportPath;
            document.XmlSerializeToString(file);
            response.Success = true;
            return response;
        }

        /// <summary>
        /// The creditor identifier of a Spanish company: "ES", two check digits (ISO 7064 mod 97-10
        /// of the tax number followed by "ES00", letters as 10 to 35), the three-digit suffix and the
        /// tax number.
        /// </summary>
        public static string SpanishCreditorId(string taxNumber, int suffix)
        {
            string nif = new string((taxNumber ?? string.Empty).Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
            string digits = string.Concat((nif + "ES00").Select(c => char.IsDigit(c) ? c.ToString() : (c - 'A' + 10).ToString()));
            int check = 98 - digits.Aggregate(0, (rest, digit) => (rest * 10 + (digit - '0')) % 97);
            return "ES" + check.ToString("00") + suffix.ToString("000") + nif;
        }

        private static DirecDebitDocument Build(BankRemittance remittance, string creditorName, string creditorId, BankAccount bank, bool groupByDueDate, bool excludeChars, LocalInstrumentCode instrumentCode, DateTime collectionDate)
        {
            var document = new DirecDebitDocument
            {
                MessageId = remittance.DocumentIdentifier.Replace(" ", string.Empty).Replace("/", "-"),
                CreditorName = creditorName, CreditorId = creditorId, CreditorIban = bank.IBAN, CreditorBic = bank.SwiftCode,
                LocalInstrument = instrumentCode, SequenceType = remittance.SequenceType, ExcludeChars = excludeChars
            };
            foreach (BankReceipt receipt in remittance.ListBankReceipt.Where(x => x.IsChecked))
            {
                DateTime date = (groupByDueDate ? receipt.Document.DueDate : collectionDate).Date;
                if (!document.Collections.TryGetValue(date, out List<BankReceipt> debits))
                    document.Collections[date] = debits = new List<BankReceipt>();
                debits.Add(receipt);
            }
            return document;
        }
    }
}
