/*
 * Turns the sales documents in a date range into a fixed-width text journal file.
 * ExportAllDocumentsBetween opens the output file and loads the documents and the list of those
 * already exported. For each document it exports, it asks GetContaPlusSaleRecords for the journal
 * records, writes each one through WriteLine and saves an exportation mark.
 * GetContaPlusSaleRecords finds account codes in the exportation settings with GetAccountSetting
 * and adds debit and credit amounts through AddContaPlusAccount, which merges amounts into
 * matching records. The StreamWriter field is shared state, so WriteLine works only after
 * ExportAllDocumentsBetween has opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using System.IO;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class ContaPlusExportationManager
    {
        public string FilePath { get; set; }
        public int Counter { get; set; }

        /// <summary>
        /// Output writer opened and closed by ExportAllDocumentsBetween; WriteLine writes to it and
        /// must run only between those two steps.
        /// </summary>
        private StreamWriter file;

        /// <summary>
        /// Zero formatted as "0.00" and padded left to 16 characters, like the other amount
        /// columns, and built once in the constructor; the decimal separator follows the current
        /// culture.
        /// </summary>
        private string strZero;

        public ContaPlusExportationManager()
        {
            strZero = String.Format("{0:0.00}", (0)).PadLeft(16);
        }
        /// <summary>
        /// Appends one fixed-width journal line for one record of a document, with the fields
        /// joined in a set order and their widths set by padding. The counter is right-aligned in 6
        /// characters, so 7 becomes five spaces then 7. Amounts use "0.00" then PadLeft(16): a
        /// debit of 123.4 becomes "123.40" after ten spaces. PadLeft and PadRight only add
        /// characters, so a value longer than its width moves every later field; only Series and
        /// Number are cut to size.
        /// </summary>
        private void WriteLine(SalesDocument document, ContaPlusAccountRecord accountRecord, int counter)
        {
            string line = "";
            // The document currency's rate in the same 16-character amount format, written further
            // along the line.
            string changeRate = String.Format("{0:0.00}", (document.Currency.EuroConvertionRate)).PadLeft(16);

            line += counter.ToString().PadLeft(6);
            // The date as eight digits: year, month, day.
            line += accountRecord.AccountingDate.ToString("yyyyMMdd");
            line += accountRecord.Account.ToString().PadRight(12);
            line += accountRecord.RelatedAccount.ToString().PadRight(12);
            line += String.Format("{0:0.00}", (accountRecord.DebitAmount)).PadLeft(16);
            line += accountRecord.Description.PadRight(25);
            line += String.Format("{0:0.00}", (accountRecord.CreditAmount)).PadLeft(16);
            line += "0".PadLeft(8);
            line += String.Format("{0:0.00}", (accountRecord.TaxBaseAmount)).PadLeft(16);
            // VAT rate in five characters: 21 gives "21.00", which fills the width exactly.
            line += String.Format("{0:0.00}", accountRecord.VAT).PadLeft(5);
            line += String.Format("{0:0.00}", 0).PadLeft(5);
            // PadRight followed by Substring forces exactly three characters: a series "A" becomes
            // "A" plus two blanks, and a longer series keeps its first three characters.
            line += document.Series.ToString().PadRight(3).Substring(0,3);
            line +=new string('0',7);
            line +=new string(' ',10);
            line +=new string(' ',5);
            line +="00";
            line += new string(' ', 5);
            line += "0";
            line += changeRate;
            // Debit and credit are written again here in the same 16-character form.
            line += String.Format("{0:0.00}", (accountRecord.DebitAmount)).PadLeft(16);
            line += String.Format("{0:0.00}", (accountRecord.CreditAmount)).PadLeft(16);
            line += " ";
            line += "0";
            // Document number forced to exactly four characters, padded right or cut; further on
            // it is written again, right-aligned in ten characters and not cut.
            line += document.Number.ToString().PadRight(4).Substring(0,4);
            line += document.Currency.Id.ToString().PadRight(5);
            line += strZero;
            line += "2";

            line += String.Format("{0:0.00}", (accountRecord.DebitAmount)).PadLeft(16);
            line += String.Format("{0:0.00}", (accountRecord.CreditAmount)).PadLeft(16);

            line += String.Format("{0:0.00}", (accountRecord.TaxBaseAmount)).PadLeft(16);
            line += "F";

            line += new string(' ', 18);
            line += "0";
            line += strZero;
            line += strZero;
            line += "F";
            line += new string(' ', 8);

            line += "E";
            line += new string(' ', 21);
            line += new string(' ', 16);
            line += new string(' ', 5);
            line += document.Number.ToString().PadLeft(10);
            line += "00.0000.00000000";
            line += strZero;

            line += new string(' ', 200);
            line += "0";
            line += "00000000";
            line += new string(' ', 80);
            line += "0";
            line += new string(' ', 76);

            // Cash records, which GetContaPlusSaleRecords flags among the payment records, write
            // T, the non-zero side of the amount and the customer account. Other records write F,
            // zero and twelve blanks, so both branches take 29 characters when the customer
            // account fits in 12.
            if (accountRecord.Cash)
            {
                // When the debit is zero the credit is written, so a record with both sides zero
                // writes the zero credit.
                if (accountRecord.DebitAmount != 0)
                {
                    line += "T";
                    line += String.Format("{0:0.00}", (accountRecord.DebitAmount)).PadLeft(16);
                }
                else
                {
                    line += "T";
                    line += String.Format("{0:0.00}", (accountRecord.CreditAmount)).PadLeft(16);
                }
                line += accountRecord.CustomerAccount.PadRight(12);
            }
            else
            {
                line += "F";
                line += strZero;
                line += new string(' ', 12);
            }
            line += "1";
            line += new string(' ', 40);
            line += "E";
            line += " ";
            line += new string(' ', 40);
            // T only when a tax base was set, which GetContaPlusSaleRecords does for tax records.
            if (accountRecord.TaxBaseAmount != 0)
            {
                line += "T";
            }
            else
                line += "F";
            if (accountRecord.Cash)
            {
                // PaymentYear is appended with no padding, so it matches the four characters of
                // the non-cash branch only when it has four digits.
                line += accountRecord.PaymentYear;
            }
            else
            {
                line += new string(' ', 4);
                
            }
          
            // The line terminator is part of the string; Write adds none of its own.
            line += "\r\r\n";
            if (line.Length > 0)
                file.Write(line);
        }
        /// <summary>
        /// One journal entry: an account with its debit or credit amount, plus the descriptive and
        /// tax fields that WriteLine prints. The constructor starts RelatedAccount,
        /// AccountDescription and Description as empty strings so WriteLine can pad them without a
        /// null check. Account and CustomerAccount start null and are filled by
        /// GetContaPlusSaleRecords.
        /// </summary>
        public class ContaPlusAccountRecord
        {
            public ContaPlusAccountRecord()
            {
                RelatedAccount = "";
                AccountDescription = "";
                Description = "";
            }
            /// <summary>
            /// Tells apart records that share an account and a cash flag: AddContaPlusAccount only
            /// merges records with equal RecordId. The customer counter-entry for payments uses 1
            /// so it stays apart from the first customer record, which has 0.
            /// </summary>
            public int RecordId { get; set; }
            public string Account { get; set; }
            public string RelatedAccount { get; set; }
            public decimal DebitAmount { get; set; }
            public decimal CreditAmount { get; set; }
            public string Description { get; set; }
            public string AccountDescription { get; set; }
            public decimal TaxBaseAmount { get; set; }
            public decimal VAT { get; set; }
            public decimal RE { get; set; }

            public string FederalTaxID { get; set; }
            public string Address { get; set; }
            public string Locality { get; set; }
            public string Province { get; set; }
            public string PostalCode { get; set; }
            /// <summary>
            /// True for payment records whose mechanism is "NU"; WriteLine then prints the payment
            /// amount and CustomerAccount.
            /// </summary>
            public bool Cash { get; set; }
            public string CustomerAccount { get; set; }
            public DateTime AccountingDate { get; set; }
            public int PaymentYear { get; set; }

        }
        /// <summary>
        /// Builds the journal records for one document in a fixed order: customer, optional
        /// retention, item lines, taxes, then payments. Element 0 is always the customer record,
        /// and later steps read its account from there. The sign flags of the document type choose
        /// the sides. When CheckingAccountFlow is positive the customer is debited and items and
        /// taxes are credited; otherwise it is the reverse. Amounts for the same account and side
        /// add up in one record through AddContaPlusAccount.
        /// </summary>
        private List<ContaPlusAccountRecord> GetContaPlusSaleRecords(SalesDocument transaction)
        {
            var dbExport = new EntityExportationProvider();
            List<ContaPlusAccountRecord> accountList = new List<ContaPlusAccountRecord>();
          
            var isAbono = (transaction.TypeEntity.CheckingAccountFlow == DocumentSign.Positive);
            string descripcion = transaction.DocumentIdentifier;
            bool isDevolucion = (transaction.TypeEntity.CashierFlow == DocumentSign.Positive);

            string settingsAccount = "";
            ContaPlusAccountRecord record_;
            Entity client = transaction.Entity ?? new Entity();

            // Specific settings come first and general ones after. Lookups take the first match,
            // so when both lists hold the same type and key, the row from GetAll is found first.
            var settingsList = dbExport.GetAll();
            settingsList.AddRange(dbExport.GetGeneral());

            //****************************** ENTITY ACCOUNT ******************************//
            settingsAccount = GetAccountSetting(client.GetType(), client.KeyId, settingsList);

            // No setting for this customer, so the lookup falls back to the GeneralCustomer
            // account, which may itself be empty.
            if (settingsAccount == "")
            {
                settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum),ContaPlusAccountsEnum.GeneralCustomer.ToString(), settingsList);
            }
            record_ = new ContaPlusAccountRecord();
            record_.Account = settingsAccount;
            record_.AccountDescription = client.Name;
            record_.Address  = client.Address;
            record_.Province = client.State;
            record_.Locality = client.City;
            record_.AccountingDate = transaction.CreateDate;
            try
            {
                // Keeps the first five characters. A null or shorter postal code throws and is
                // replaced by "00000"; for example "123" gives "00000".
                record_.PostalCode = client.PostalCode.Substring(0, 5);
            }
            catch (Exception)
            {
                record_.PostalCode = "00000";
            }
            record_.FederalTaxID = client.Vat;

            record_.Description = descripcion;
            if (isAbono)
            {
                record_.DebitAmount = transaction.TotalAmount;
            }
            else
            {
                record_.CreditAmount = transaction.TotalAmount;
            }

            accountList.Add(record_);       //Agrego el cliente

            // Retention is booked only when it is positive, and on the same side as the customer.
            if (transaction.HoldingTaxAmount > 0)
            {
                settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.SaleRetention.ToString(), settingsList);
                if (isAbono)
                {
                    record_ = AddContaPlusAccount(settingsAccount, transaction.HoldingTaxAmount, 0, accountList);                   
                }               
                else
                {
                    record_ = AddContaPlusAccount(settingsAccount, 0, transaction.HoldingTaxAmount, accountList);
                }
                record_.Description = descripcion;

            }

            //********************************************** ITEM ***********************************************//
            foreach (SalesDocumentDetail detail in transaction.Details)
            {
                // Return documents, whose CashierFlow is positive, use the item's return account
                // and then the general return account. Sales look up the item's sales account,
                // then the service or freight account by item type, then the general sales
                // account.
                if (isDevolucion)
                {
                    settingsAccount = GetAccountSetting(typeof(ItemBE), ItemAccountTypes.SalesReturnAccount.ToString(), detail.ItemKeyId, settingsList);

                    if (settingsAccount == "")
                    {
                        settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.GeneralSalesReturnAccount.ToString(), settingsList);
                    }
                }
                else
                {
                    settingsAccount = GetAccountSetting(typeof(ItemBE), ItemAccountTypes.SalesAccount.ToString(), detail.ItemKeyId, settingsList);

                    if (settingsAccount == "")
                    {
                        if(detail.Item.ItemType == (int)ItemTypes.Service)
                            settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.ServiceSaleAccount.ToString(), settingsList);
                        else if (detail.Item.ItemType == (int)ItemTypes.Freight)
                            settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.FreightSaleAccount.ToString(), settingsList);

                        if (settingsAccount == "")
                        {
                            settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.GeneralSalesAccount.ToString(), settingsList);
                        }
                    }
                }

                // An item line with no account found or with zero income adds no record.
                if (settingsAccount != "" && detail.TotalIncome != 0)
                {
                    if (isAbono)
                    {
                        record_ = AddContaPlusAccount(settingsAccount, 0, detail.TotalIncome, accountList);
                    }
                    else
                    {
                        record_ = AddContaPlusAccount(settingsAccount, detail.TotalIncome, 0, accountList);
                    }
                }
                record_.Description = descripcion;
            }

            //********************************** TAXES ***********************************//
            foreach (TaxValue tax in transaction.Taxes)
            {
                // The tax account comes from the XConfigTaxesBE setting of account type
                // PayedTaxAccountVAT for this tax id. There is no fallback, so an empty result is
                // used as the account.
                settingsAccount =  GetAccountSetting(typeof(XConfigTaxesBE), "PayedTaxAccountVAT", tax.Id.ToString(), settingsList);

                if (isAbono)
                {
                    record_ = AddContaPlusAccount(settingsAccount, 0, tax.TaxAmount, accountList);
                }
                else
                {
                    record_ = AddContaPlusAccount(settingsAccount, tax.TaxAmount, 0, accountList);
                }
                record_.Description = descripcion;
                // Links the tax record to the customer account and carries the taxable base and
                // rate that WriteLine prints.
                record_.RelatedAccount = accountList[0].Account;
                record_.TaxBaseAmount = tax.TaxIncidenceAmount;
                record_.VAT = tax.Tax;
            }

            // With payments, a counter-entry for the full total goes to the customer account on
            // the side opposite the first record. It uses RecordId 1 so it is not merged into
            // record 0. Each payment then posts to its payment type's account on the customer's
            // original side. Example: a sale of 100 whose CheckingAccountFlow is not positive
            // credits the customer 100. This step debits the customer 100, and payments of 60 and
            // 40 are credited to their own accounts.
            if (transaction.PaymentDetails.Count > 0)
            {
                if (isAbono)
                {
                    record_ = AddContaPlusAccount(accountList[0].Account, 0, transaction.TotalAmount, accountList, 1);
                }
                else
                {
                    record_ = AddContaPlusAccount(accountList[0].Account, transaction.TotalAmount, 0, accountList, 1);
                }
                record_.Description = descripcion;

                //cobros
                foreach (InvoicePaymentDetailsBE payment in transaction.PaymentDetails)
                {
                    settingsAccount = GetAccountSetting(typeof(PaymentTypeBE), payment.PaymentTypeId.ToString(), settingsList);

                    if (settingsAccount == "")
                    {
                        settingsAccount = GetAccountSetting(typeof(ContaPlusAccountsEnum), ContaPlusAccountsEnum.TenderAccount.ToString(), settingsList);
                    }

                    if (isAbono)
                    {
                        // Cash and non-cash payments to one account stay in separate records,
                        // because the cash flag is part of the merge key.
                        record_ = AddContaPlusAccount(settingsAccount, payment.Total, 0, accountList, 0, payment.PaymentMechanism == "NU");
                    }
                    else
                    {
                        record_ = AddContaPlusAccount(settingsAccount, 0, payment.Total, accountList, 0, payment.PaymentMechanism == "NU");
                    }
                    record_.Description = descripcion;
                    // WriteLine prints this customer account for cash records.
                    record_.CustomerAccount = accountList[0].Account;
                }
            }
            return accountList;
        }
        /// <summary>
        /// Member names are the keys of the general settings. Lookups use the type name
        /// ContaPlusAccountsEnum and the member name as XDKey, and EntityExportationProvider
        /// selects general rows by these names as AccountType. Renaming a member therefore breaks
        /// the match with stored rows.
        /// </summary>
        public enum ContaPlusAccountsEnum
        {                              
            GeneralCustomer,
            GeneralSalesAccount,
            GeneralSalesReturnAccount,
            ServiceSaleAccount,
            FreightSaleAccount,
            TenderAccount,
            SaleRetention
        };
        /// <summary>
        /// These names are used as the AccountType in item account lookups.
        /// </summary>
        private enum ItemAccountTypes
        {
            SalesReturnAccount,
            SalesAccount
        }
        /// <summary>
        /// Retrieves a specific account based on its setting type and xd key
        /// </summary>
        /// <param name="settingType">The setting type name. E.g. Item,Entity,XConfigTaxes,PaymentType</param>
        /// <param name="xdKey">The XD Key. E.g. Entity KeyId, Item PLU, Payment Method Id or Tax Id</param>
        /// <param name="settingsList">The loaded settings list</param>
        /// <returns></returns>
        private string GetAccountSetting(Type settingType, string xdKey, List<EntityExportation> settingsList)
        {
            EntityExportation setting;
            string account;
            try
            {
                // Type matches the class name ignoring case and XDKey must match exactly;
                // AccountType is not checked. With no match, FirstOrDefault gives null and reading
                // ExportKey throws. The catch then returns an empty string, which callers treat as
                // not found.
                setting = settingsList.Where(sl => sl.Type.Equals(settingType.Name, StringComparison.InvariantCultureIgnoreCase) &&
                                                         sl.XDKey == xdKey).FirstOrDefault();
                account = setting.ExportKey;
            }
            catch (Exception)
            {
                account = "";
            }
            return account;
        }

        /// <summary>
        /// Retrieves a specific account based on its setting type and xd key
        /// </summary>
        /// <param name="settingType">The setting type name. E.g. Item,Entity,XConfigTaxes,PaymentType</param>
        /// <param name="AccountType">The type of account E.g. SalesAccount,SalesReturnAccount</param>
        /// <param name="xdKey">The XD Key. E.g. Entity KeyId, Item PLU, Payment Method Id or Tax Id</param>
        /// <param name="settingsList">The loaded settings list</param>
        /// <returns></returns>
        private string GetAccountSetting(Type settingType,string AccountType , string xdKey, List<EntityExportation> settingsList)
        {
            EntityExportation setting;
            string account;
            try
            {
                // Works like the two-key lookup but also matches AccountType, ignoring case; no
                // match also yields an empty string.
                setting = settingsList.Where(sl => sl.Type.Equals(settingType.Name, StringComparison.InvariantCultureIgnoreCase) && 
                                                         sl.AccountType.Equals(AccountType, StringComparison.InvariantCultureIgnoreCase) && 
                                                         sl.XDKey == xdKey).FirstOrDefault();
                account = setting.ExportKey;
            }
            catch (Exception)
            {
                account = "";
            }
            return account;
        }

        /// <summary>
        /// Adds the amounts to the record with the same account, cash flag and RecordId if it
        /// already holds that side or has no amounts at all. Otherwise it appends a new record
        /// dated like the first one, so the list must not be empty. Example: a record debited 100
        /// takes a further debit of 50 and becomes 150, but a credit of 30 to the same account
        /// starts a new record. Callers set more fields on the returned record, which may be an
        /// existing one.
        /// </summary>
        private ContaPlusAccountRecord AddContaPlusAccount(string account, decimal debit, decimal credit, List<ContaPlusAccountRecord> currentList, int recordId = 0, bool isCash = false)
        {
            foreach (ContaPlusAccountRecord record in currentList)
            {
                if (record.Account == account
                    && record.Cash == isCash
                    && record.RecordId == recordId)
                {
                    if ((record.DebitAmount != 0 && debit != 0)
                        || (record.CreditAmount != 0 && credit != 0)
                        || (record.DebitAmount == 0 && record.CreditAmount == 0))
                    {
                        record.DebitAmount += debit;
                        record.CreditAmount += credit;
                        return record;
                    }
                }
            }

            ContaPlusAccountRecord newRecord = new ContaPlusAccountRecord();
            newRecord.RecordId = recordId;
            newRecord.Account = account;
            newRecord.DebitAmount = debit;
            newRecord.CreditAmount = credit;
            newRecord.Cash = isCash;
            newRecord.AccountingDate = currentList[0].AccountingDate;
            currentList.Add(newRecord);
            return newRecord;
        }
        /// <summary>
        /// Exports each sales document between the dates to Diario.txt in the working directory,
        /// replacing any earlier file. Documents already recorded as exported are skipped unless
        /// includePrevious is true. Every exported document then gets an exportation row with the
        /// current time.
        /// </summary>
        public void ExportAllDocumentsBetween(DateTime initialDate, DateTime endDate, bool includePrevious)
        {
            FilePath = "Diario.txt";
            try
            {
                // ASCII encoding writes any non-ASCII character as '?'. If opening fails, the
                // error is logged and nothing is exported.
                file = new StreamWriter(FilePath, false, ASCIIEncoding.ASCII);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return;
            }
            List<SalesDocument> tempTransactions = new List<SalesDocument>();
            List<DocumentExportation> transactionsExportation = new List<DocumentExportation>();

            SalesDocumentProvider tempSalesDocumentProvider = new SalesDocumentProvider();
            tempTransactions = tempSalesDocumentProvider.GetBetween<SalesDocument>(initialDate, endDate);

            DocumentExportationProvider transactionExportationProvider = new DocumentExportationProvider();
            transactionsExportation = transactionExportationProvider.GetAll();

            for (int i = 0; i < tempTransactions.Count; i++)
            {
                bool docExported = false;
                int tempExo = 0;
                // A document counts as exported when a row matches its type, series and number.
                for (tempExo = 0; tempExo < transactionsExportation.Count; tempExo++)
                {
                    if (transactionsExportation[tempExo].DocumentTypeId == tempTransactions[i].Type
                        && transactionsExportation[tempExo].SeriesId == tempTransactions[i].Series
                        && transactionsExportation[tempExo].Number == tempTransactions[i].Number)
                    {
                        docExported = true;
                        break;
                    }
                }
                if (docExported && !includePrevious)
                {
                    continue;
                }
                
                List<ContaPlusAccountRecord> accounts = new List<ContaPlusAccountRecord>();
                accounts = GetContaPlusSaleRecords(tempTransactions[i]);
                for (int a = 0; a < accounts.Count; a++)
                {
                    // The counter is the document's position in the loaded list plus one. All
                    // lines of one document share it, and skipped documents leave gaps.
                    WriteLine(tempTransactions[i], accounts[a], i + 1);
                }

                try
                {
                    DocumentExportation docE = new DocumentExportation();
                    docE.DocumentTypeId = tempTransactions[i].Type;
                    docE.SeriesId = tempTransactions[i].Series;
                    docE.Number = tempTransactions[i].Number;
                    DocumentExportationProvider exportDetail = new DocumentExportationProvider();
                    // This always takes the insert path; any failure is caught and the export goes
                    // on.
                    exportDetail.Save(docE,true);
                }
                catch (Exception)
                {

                }
            }
            // Closing flushes the written lines to the file.
            file.Close();
        }


    }
}
