/*
 * Reads, writes and deletes bank receipts stored in the BankReceipt table, each tied to a row of
 * DocumentsHeaders by the document Guid. Every read selects the same column aliases and hands each
 * row to GetFromDataRow. GetFromDataRow fills the document fields and resolves currency, document
 * type, customer, customer bank account, remittance identifier and direct debit from global caches
 * or other providers. Save puts the receipt write, its history entry and, on update, the due-value
 * and checking-account changes made by UpdateCheckingAccount in one transaction on the shared
 * database object. Public methods log any exception and throw it again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Data
{
    /// <summary>
    /// An instance holds only the database object, so one instance can serve many calls; each call
    /// builds its own parameter array and SQL text.
    /// </summary>
    public class BankReceiptProvider
    {
        #region Members

        /// <summary>
        /// Every query runs on this database. It is also handed to the history, sales document,
        /// checking account, entity and bank account providers, so their work joins the transaction
        /// that Save opens on it.
        /// </summary>
        DbUniversal _currentDb;

        #endregion


        #region Constructors

        /// <summary>
        /// Uses Db.CurrentDatabase as the database and passes the document type on to the other
        /// constructor.
        /// </summary>
        public BankReceiptProvider(EDocumentType docType)
            : this(docType, Db.CurrentDatabase)
        {

        }

        /// <summary>
        /// A caller that must share a transaction with other providers passes its own DbUniversal
        /// here.
        /// </summary>
        public BankReceiptProvider(EDocumentType docType, DbUniversal db)
        {
            _currentDb = db;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Loads one receipt by its document Guid, or returns null when GetDataRow gives no row.
        /// The LEFT JOIN keeps a receipt whose header row is missing; its header columns then come
        /// back null and GetFromDataRow leaves those fields at their defaults.
        /// </summary>
        public BankReceipt Get(Guid document)
        {
            DataRow dr;

            DbParameter[] parameters = new DbParameter[1]; 
                                   

            // The aliases match the names GetFromDataRow reads, so a column added here needs the
            // same alias there.
            string sqlStatement = "SELECT BankReceipt.Document AS DocumentId, BankReceipt.Remittance AS Remittance, BankReceipt.Status AS Status, BankReceipt.BankAccount AS BankAccount, BankReceipt.EntityBankAccount AS EntityBankAccount, BankReceipt.DirectDebitId AS DirectDebitId, DocumentsHeaders.SerieId AS SerieId, DocumentsHeaders.Number AS Number, DocumentsHeaders.Total AS Total, DocumentsHeaders.EntityKeyId AS EntityKeyId, DocumentsHeaders.CurrencyId AS CurrencyId, DocumentsHeaders.CreationDate AS CreationDate, DocumentsHeaders.DueDate AS DueDate, DocumentsHeaders.CurrencyId, DocumentsHeaders.CurrencyRate, DocumentsHeaders.DocumentTypeId AS DocumentTypeId FROM BankReceipt AS BankReceipt LEFT JOIN DocumentsHeaders AS DocumentsHeaders ON BankReceipt.Document = DocumentsHeaders.Guid WHERE BankReceipt.Document=@p_document;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_document", document);

                dr = _currentDb.GetDataRow(sqlStatement, parameters);

                if (dr != null)
                    return GetFromDataRow(dr);
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds the display identifier of a remittance from the Type, Serie and Number of its
        /// bankremittance row. It returns an empty string in three cases: no row exists, any of the
        /// three columns is null, or the type id is not in the global document types list. For
        /// example, a row with Type 3, Serie 1 and Number 15 passes every check and yields
        /// DocumentIdentifier.GetIdentifier for the type with Id 3, series 1 and number 15.
        /// </summary>
        string GetDocumentIdentifierRemittance(Guid remittanceGuid)
        {
            // A value of -1 marks a column that was null, so the identifier is built only when all
            // three columns were read.
            int type = -1;
            int serie = -1;
            int number = -1;
            string identifier = "";

            DataRow dr;

            DbParameter[] parameters = new DbParameter[1]; 


            string sqlStatement = "SELECT Type, Serie, Number FROM bankremittance where Guid = @p_remittanceGuid ;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_remittanceGuid", remittanceGuid);

                dr = _currentDb.GetDataRow(sqlStatement, parameters);
                
                if (dr != null)
                {
                    if (!dr.IsNull("Type"))
                        type = Convert.ToInt32(dr["Type"].ToString());

                    if (!dr.IsNull("Serie"))
                        serie = Convert.ToInt32(dr["Serie"].ToString());

                    if (!dr.IsNull("Number"))
                        number = Convert.ToInt32(dr["Number"].ToString());

                    if(type != -1 && serie != -1 && number != -1)
                    {
                        // The type is looked up in the cached list, not in the database, so a type
                        // missing from GlobalListXConfigDocumentsTypes gives an empty identifier.
                        XConfigDocumentsTypesBE docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == type);

                        if(docType != null)
                            identifier = DocumentIdentifier.GetIdentifier(docType, serie, number);
                    }
                }
                return identifier;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the receipts that can go into a remittance for one bank account and one local
        /// instrument code, with due dates in a range of days. It returns only rows whose document
        /// type has DocumentType 0 and whose receipt Status is 0, ordered by document number. The
        /// instrument code is compared with the LocalInstrumentCode of the customer's bank account,
        /// which is joined through EntityBankAccount, so a receipt with no matching bankaccounts
        /// row is left out.
        /// </summary>
        public List<BankReceipt> GetAllReceiptsToRemittance(DateTime initialDate, DateTime finalDate, int bankAccount, LocalInstrumentCode instCode)
        {
            BankReceipt br; 
            List<BankReceipt> ret = new List<BankReceipt>();

            DataTable dt;

            DbParameter[] parameters = new DbParameter[4];

            // Date() drops the time part on both sides, so the range includes whole days at both
            // ends: a finalDate with any time of day still takes every receipt due on that day.
            // The WHERE tests columns of the left-joined tables, so rows whose header or document
            // type is missing fail the filter and are dropped.
            string sqlStatement = " SELECT "
                + @"      BankReceipt.Document AS DocumentId,
                         BankReceipt.Remittance AS Remittance,
                         BankReceipt.Status AS Status,
                         BankReceipt.BankAccount AS BankAccount,
                         BankReceipt.EntityBankAccount AS EntityBankAccount,
                         BankReceipt.DirectDebitId AS DirectDebitId,
                         DocumentsHeaders.SerieId AS SerieId,
                         DocumentsHeaders.Number AS Number,
                         DocumentsHeaders.Total AS Total,
                         DocumentsHeaders.EntityKeyId AS EntityKeyId,
                         DocumentsHeaders.CurrencyId AS CurrencyId,
                         DocumentsHeaders.CreationDate AS CreationDate,
                         DocumentsHeaders.DueDate AS DueDate,
                         DocumentsHeaders.DocumentTypeId AS DocumentTypeId,
                         DocumentsHeaders.CurrencyId,
                         DocumentsHeaders.CurrencyRate,
                         directDebit.FRSTStatus,
                         bankaccounts.LocalInstrumentCode "
                + " FROM "
                + @"      BankReceipt AS BankReceipt
                         LEFT JOIN
                     DocumentsHeaders AS DocumentsHeaders ON DocumentsHeaders.Guid = BankReceipt.Document
                         LEFT join
                     xconfigdocumentstypes as documentstypes ON documentstypes.Id = DocumentsHeaders.DocumentTypeId
                         LEFT JOIN
                     customerdirectdebit AS directDebit ON directDebit.EndToEndId = BankReceipt.DirectDebitId
                         LEFT JOIN
                     bankaccounts AS bankAccounts ON bankAccounts.Id = bankreceipt.EntityBankAccount "
                + @" Where
                     documentstypes.DocumentType = 0
                         AND BankReceipt.BankAccount = @p_bankAccount
                         AND BankReceipt.Status = 0
                         AND Date(DocumentsHeaders.DueDate) >= Date(@p_initialDate)
                         AND Date(DocumentsHeaders.DueDate) <= Date(@p_finalDate)
                         AND LocalInstrumentCode = @p_instCode "
                + " Order by Number; ";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_bankAccount", bankAccount);
                parameters[1] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                parameters[2] = _currentDb.CreateParameter("@p_finalDate", finalDate);
                // The enum is passed as its integer value, the form the column is compared
                // against.
                parameters[3] = _currentDb.CreateParameter("@p_instCode", (int)instCode);

                dt = _currentDb.GetDataTable(sqlStatement, parameters);

                // Each row goes through GetFromDataRow, which may run more queries per row to get
                // the remittance identifier, the bank account and the direct debit.
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                        br = GetFromDataRow(dr);
                        ret.Add(br);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same selection as the overload with an instrument code, but without the direct
        /// debit and bank account joins. It therefore returns receipts of every instrument code for
        /// the given bank account.
        /// </summary>
        public List<BankReceipt> GetAllReceiptsToRemittance(DateTime initialDate, DateTime finalDate, int bankAccount)
        {
            BankReceipt br;
            List<BankReceipt> ret = new List<BankReceipt>();

            DataTable dt;

            DbParameter[] parameters = new DbParameter[3];

            string sqlStatement = " SELECT "
                + @"      BankReceipt.Document AS DocumentId,
                         BankReceipt.Remittance AS Remittance,
                         BankReceipt.Status AS Status,
                         BankReceipt.BankAccount AS BankAccount,
                         BankReceipt.EntityBankAccount AS EntityBankAccount,
                         BankReceipt.DirectDebitId AS DirectDebitId,
                         DocumentsHeaders.SerieId AS SerieId,
                         DocumentsHeaders.Number AS Number,
                         DocumentsHeaders.Total AS Total,
                         DocumentsHeaders.EntityKeyId AS EntityKeyId,
                         DocumentsHeaders.CurrencyId AS CurrencyId,
                         DocumentsHeaders.CreationDate AS CreationDate,
                         DocumentsHeaders.DueDate AS DueDate,
                         DocumentsHeaders.DocumentTypeId AS DocumentTypeId,
                         DocumentsHeaders.CurrencyId,
                         DocumentsHeaders.CurrencyRate " 
                + " FROM "
                + @"      BankReceipt AS BankReceipt
                         LEFT JOIN
                     DocumentsHeaders AS DocumentsHeaders ON DocumentsHeaders.Guid = BankReceipt.Document
                         LEFT join
                     xconfigdocumentstypes as documentstypes ON documentstypes.Id = DocumentsHeaders.DocumentTypeId "
                + @" Where
                     documentstypes.DocumentType = 0
                         AND BankReceipt.BankAccount = @p_bankAccount
                         AND BankReceipt.Status = 0
                         AND Date(DocumentsHeaders.DueDate) >= Date(@p_initialDate)
                         AND Date(DocumentsHeaders.DueDate) <= Date(@p_finalDate)"
               + " Order by Number; ";


            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_bankAccount", bankAccount);
                parameters[1] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                parameters[2] = _currentDb.CreateParameter("@p_finalDate", finalDate);

                dt = _currentDb.GetDataTable(sqlStatement, parameters);

                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                        br = GetFromDataRow(dr);
                        ret.Add(br);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Uses the same selection again with no bank account filter. It returns every receipt with
        /// Status 0, a document type with DocumentType 0 and a due date inside the range of days,
        /// across all bank accounts.
        /// </summary>
        public List<BankReceipt> GetAllReceiptsToRemittance(DateTime initialDate, DateTime finalDate)
        {
            BankReceipt br;
            List<BankReceipt> ret = new List<BankReceipt>();

            DataTable dt;

            DbParameter[] parameters = new DbParameter[2];

            string sqlStatement = " SELECT "
                + @"      BankReceipt.Document AS DocumentId,
                         BankReceipt.Remittance AS Remittance,
                         BankReceipt.Status AS Status,
                         BankReceipt.BankAccount AS BankAccount,
                         BankReceipt.EntityBankAccount AS EntityBankAccount,
                         BankReceipt.DirectDebitId AS DirectDebitId,
                         DocumentsHeaders.SerieId AS SerieId,
                         DocumentsHeaders.Number AS Number,
                         DocumentsHeaders.Total AS Total,
                         DocumentsHeaders.EntityKeyId AS EntityKeyId,
                         DocumentsHeaders.CurrencyId AS CurrencyId,
                         DocumentsHeaders.CreationDate AS CreationDate,
                         DocumentsHeaders.DueDate AS DueDate,
                         DocumentsHeaders.DocumentTypeId AS DocumentTypeId,
                         DocumentsHeaders.CurrencyId,
                         DocumentsHeaders.CurrencyRate " 
                + " FROM "
                + @"      BankReceipt AS BankReceipt
                         LEFT JOIN
                     DocumentsHeaders AS DocumentsHeaders ON DocumentsHeaders.Guid = BankReceipt.Document
                         LEFT join
                     xconfigdocumentstypes as documentstypes ON documentstypes.Id = DocumentsHeaders.DocumentTypeId "
                + @" Where
                     documentstypes.DocumentType = 0
                         AND BankReceipt.Status = 0
                         AND Date(DocumentsHeaders.DueDate) >= Date(@p_initialDate)
                         AND Date(DocumentsHeaders.DueDate) <= Date(@p_finalDate)"
                + " Order by Number; ";


            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                parameters[1] = _currentDb.CreateParameter("@p_finalDate", finalDate);

                dt = _currentDb.GetDataTable(sqlStatement, parameters);

                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                        br = GetFromDataRow(dr);
                        ret.Add(br);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists receipts whose header's customer key lies between entityInitial and entityFinal
        /// and whose due date lies in the range of days. It applies no filter on status, bank
        /// account or document type. Both bounds are inclusive and the keys are compared as
        /// strings: with bounds "A" and "C", a key "B7" is included while "C1" is not, because it
        /// sorts after "C". Rows are ordered by creation date, document type, series and number.
        /// </summary>
        public List<BankReceipt> GetAll(DateTime initialDate, DateTime finalDate, string entityInitial, string entityFinal)
        {
            BankReceipt br;
            List<BankReceipt> ret = new List<BankReceipt>();

            DataTable dt;

            DbParameter[] parameters = new DbParameter[4];

            // The WHERE compares header columns, so receipts whose DocumentsHeaders row is missing
            // are excluded despite the LEFT JOIN.
            string sqlStatement = "SELECT"
                + @" "
                + " BankReceipt.Document AS DocumentId,"
                + " "
                + " BankReceipt.Remittance AS Remittance,"
                + " "
                + " BankReceipt.Status AS Status,"
                + " "
                + " BankReceipt.BankAccount AS BankAccount,"
                + " "
                + " BankReceipt.EntityBankAccount AS EntityBankAccount,"
                + " "
                + " BankReceipt.DirectDebitId AS DirectDebitId,"
                + " "
                + " DocumentsHeaders.SerieId AS SerieId,"
                + " "
                + " DocumentsHeaders.Number AS Number,"
                + " "
                + " DocumentsHeaders.Total AS Total,"
                + " "
                + " DocumentsHeaders.EntityKeyId AS EntityKeyId,"
                + " "
                + " DocumentsHeaders.CurrencyId AS CurrencyId,"
                + " "
                + " DocumentsHeaders.CreationDate AS CreationDate,"
                + " "
                + " DocumentsHeaders.DueDate AS DueDate,"
                + " "
                + " DocumentsHeaders.DocumentTypeId AS DocumentTypeId,"
                + " "
                + " DocumentsHeaders.CurrencyId,"
                + " "
                + " DocumentsHeaders.CurrencyRate"
                + " FROM"
                + @" "
                + " BankReceipt AS BankReceipt"
                + @" "
                + @"         LEFT JOIN"
                + @" "
                + @" 	DocumentsHeaders AS DocumentsHeaders ON DocumentsHeaders.Guid = BankReceipt.Document"
                + @" LEFT join"
                + @" "
                + " xconfigdocumentstypes as documentstypes ON documentstypes.Id = DocumentsHeaders.DocumentTypeId"
                + " "
                + "Where"
                + @"    "
                + " (DocumentsHeaders.EntityKeyId >= @p_entityInitial) AND"
                + @"    "
                + " (DocumentsHeaders.EntityKeyId <= @p_entityFinal) AND"
                + @"    "
                + " Date(DocumentsHeaders.DueDate) >= Date(@p_initialDate) AND"
                + @"    "
                + " Date(DocumentsHeaders.DueDate) <= Date(@p_finalDate)"
                + " Order by CreationDate, DocumentTypeId, SerieId, Number; ";


            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_initialDate", initialDate);
                parameters[1] = _currentDb.CreateParameter("@p_finalDate", finalDate);
                parameters[2] = _currentDb.CreateParameter("@p_entityInitial", entityInitial);
                parameters[3] = _currentDb.CreateParameter("@p_entityFinal", entityFinal);

                dt = _currentDb.GetDataTable(sqlStatement, parameters);

                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                    br = GetFromDataRow(dr);
                    ret.Add(br);
                }
                
                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes the receipt row and the history rows whose Guid equals the document Guid, both
        /// in one command. It returns true or throws; it never returns false.
        /// </summary>
        public bool Delete(Guid DocumentGuid)
        {
            string sqlStatement = "DELETE from BankReceipt WHERE Document = @p_document; DELETE from BankReceiptHistory WHERE Guid = @p_document;";
            DbParameter[] parameters = new DbParameter[1];

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_document", DocumentGuid);

                _currentDb.ExecuteCommand(sqlStatement, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Raises OnDelete only after the delete succeeds. Delete(Guid) returns true or throws, so
        /// the notification runs whenever no exception escapes. Entity.Document must not be null.
        /// </summary>
        public bool Delete(BankReceipt Entity)
        {
            bool success = Delete(Entity.Document.Guid);
            if (success)
                DataOperationsManager.OnDelete(Entity);

            return success;
        }

        /// <summary>
        /// Saves the receipt with the message its history entry records for the status change.
        /// </summary>
        public bool Save(BankReceipt Entity, bool isNew, string newStatusMessage)
        {
            Entity.NewStatusMessage = newStatusMessage;
            return Save(Entity, isNew);
        }

        /// <summary>
        /// Inserts or updates the receipt and records a history entry; an update also adjusts the
        /// sales document and the customer's checking account. All of this happens in one
        /// transaction. Any exception in these steps, including one thrown by an OnCreate or
        /// OnUpdate handler, rolls back every write before it is logged and thrown again.
        /// </summary>
        public bool Save(BankReceipt Entity, bool isNew)
        {
            BankReceiptHistoryProvider bh;

            try
            {
                // The transaction must start before the history provider and the later providers
                // use _currentDb, so that their commands belong to it.
                _currentDb.StartTransaction();

                 bh = new BankReceiptHistoryProvider(_currentDb);

                DbParameter[] parameters = new DbParameter[6];
                parameters[0] = _currentDb.CreateParameter("@p_document", Entity.Document.Guid);
                parameters[1] = _currentDb.CreateParameter("@p_remittance", Entity.Remittance);
                // A new receipt is stored with its current Status. An update stores NewStatus, so
                // Status still holds the previous value that UpdateCheckingAccount compares
                // against.
                if (isNew)
                    parameters[2] = _currentDb.CreateParameter("@p_status", (int)Entity.Status);
                else
                    parameters[2] = _currentDb.CreateParameter("@p_status", (int)Entity.NewStatus);
                parameters[3] = _currentDb.CreateParameter("@p_bankAccount", Entity.BankAccount);
                // A receipt without a customer bank account is stored with 0.
                parameters[4] = _currentDb.CreateParameter("@p_entityBankAccount", Entity.EntityBankAccount != null ? Entity.EntityBankAccount.Id : 0);
                parameters[5] = _currentDb.CreateParameter("@p_DirectDebitId", Entity.DirectDebitId);

                string sqlStatement = string.Empty;

                if (isNew)
                    sqlStatement = "INSERT INTO BankReceipt (Document, Remittance, Status, BankAccount, EntityBankAccount, DirectDebitId) values(@p_document, @p_remittance, @p_status, @p_bankAccount, @p_entityBankAccount, @p_DirectDebitId);";
                else
                    sqlStatement = @"UPDATE BankReceipt 
                                SET 
                                    Remittance = @p_remittance, 
                                    Status = @p_status, 
                                    BankAccount = @p_bankAccount, 
                                    EntityBankAccount = @p_entityBankAccount, 
                                    DirectDebitId = @p_DirectDebitId 
                                WHERE 
                                    Document = @p_document;";

                _currentDb.ExecuteCommand(sqlStatement, parameters);

                if (isNew)
                {
                    // NewStatus is copied from Status before the history save, so the entity
                    // passed to it carries the stored status in both properties.
                    Entity.NewStatus = Entity.Status;
                    bh.Save(Entity);
                }
                else
                { 
                    // The history entry is written before the checking-account changes; both run
                    // inside the same transaction.
                    bh.Save(Entity);

                    UpdateCheckingAccount(Entity);                 
                }
                    
                // The notifications run before the commit, so handlers fire while the writes can
                // still be rolled back.
                if(isNew)
                    DataOperationsManager.OnCreate(Entity);
                else
                    DataOperationsManager.OnUpdate(Entity);

                _currentDb.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                // Undoes the receipt write, the history entry and the checking-account changes
                // made on _currentDb since StartTransaction.
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Keeps the sales document and the customer's checking account in step with a status
        /// change into or out of Paid, by comparing the stored Status with NewStatus. Entering Paid
        /// calls UpdateHeadersDueValue with true and adds a payment movement. Leaving Paid calls it
        /// with false and deletes that movement. Any other change, such as Paid to Paid, does
        /// nothing. Afterwards the customer's balance is computed again from the checking account
        /// and written to the cached entity and the database.
        /// </summary>
        void UpdateCheckingAccount(BankReceipt receipt)
        {
            // Holds 0 when there is no Paid transition, 1 when entering Paid and 2 when leaving
            // Paid.
            int flag1 = 0;

            SalesDocumentProvider dp = new SalesDocumentProvider(_currentDb);

            // Both directions pass the full document total, so moving into Paid and back again
            // passes the same amount with opposite flags.
            if (receipt.Status != BankReceiptStatus.Paid && receipt.NewStatus == BankReceiptStatus.Paid)
            {
                dp.UpdateHeadersDueValue(receipt.Document.Guid, receipt.Document.TotalAmount, true);
                flag1 = 1;
            }
            else if (receipt.Status == BankReceiptStatus.Paid && receipt.NewStatus != BankReceiptStatus.Paid)
            {
                dp.UpdateHeadersDueValue(receipt.Document.Guid, receipt.Document.TotalAmount, false);
                flag1 = 2;
            }

            if (flag1 != 0)
            {
                CheckingAccountCustomerProvider cp = new CheckingAccountCustomerProvider(_currentDb);

                if (flag1 == 1)
                {
                    // The movement copies the document's customer, number, total, series, type and
                    // currency. Its dates come from the holder properties set in GetFromDataRow.
                    CheckingAccountCustomersBE ca = new CheckingAccountCustomersBE();
                    ca.CustomerKeyId = receipt.Document.EntityId;
                    ca.CustomerName = receipt.Document.EntityName;
                    ca.RegisterDate = receipt.CreateDateHolder;
                    ca.ExpirationDate = receipt.DueDateHolder;
                    ca.Description = receipt.Document.TypeEntity.Description;
                    ca.DocNumber = receipt.Document.Number;
                    ca.Total = receipt.Document.TotalAmount;
                    ca.SerieId = receipt.Document.Series;
                    ca.DocumentTypeId = receipt.Document.Type;
                    ca.CurrencyRate = receipt.Document.Currency.EuroConvertionRate;
                    ca.CurrencyId = receipt.Document.Currency.Id;

                    // The payment takes the side opposite to the document's movement: a type whose
                    // flow is debit (written "D" when issued) is paid with "C", any other flow with
                    // "D". The reversal branch below relies on this same mapping to find the rows it created.
                    if (receipt.Document.TypeEntity.CheckingAccountFlow == (int)BalanceTypes.debit)
                        ca.Type = "C";
                    else
                        ca.Type = "D";

                    // Saved as a new row through cp, which uses the same database object and
                    // transaction.
                    cp.Save(ca, true);
                }
                else if (flag1 == 2)
                {
                    // Loads every movement for this document type, series and number. It deletes
                    // only the payment side: "C" for a debit flow and "D" for a credit flow. The
                    // document's own movements are left in place.
                    List<CheckingAccountCustomersBE> elementsToDelete = cp.GetAll(receipt.Document.Type, receipt.Document.Series, receipt.Document.Number);

                    for (int i = 0; i < elementsToDelete.Count; ++i)
                    {
                        if (elementsToDelete[i].Type == "C" && receipt.Document.TypeEntity.CheckingAccountFlow == (int)BalanceTypes.debit)
                        {
                            cp.Delete(elementsToDelete[i]);
                        }
                        else if (elementsToDelete[i].Type == "D" && receipt.Document.TypeEntity.CheckingAccountFlow == (int)BalanceTypes.credit)
                        {
                            cp.Delete(elementsToDelete[i]);
                        }

                    }
                }

                // The balance is refreshed only when the customer is in the global entity cache;
                // otherwise the movements change but this method updates no stored balance.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(receipt.Document.EntityId))
                {
                    // GetCustomerBalance runs on _currentDb, inside the same transaction as the
                    // movement just added or deleted.
                    receipt.Document.Entity.Balance = cp.GetCustomerBalance(receipt.Document.EntityId);
                    EntityProvider entityProvider = new EntityProvider(_currentDb);

                    // The cached entity gets the same balance as the receipt's entity, so the two
                    // agree. OnUpdate then announces the changed entity.
                    Entity modifiedEntity = GlobalVars.GlobalDictionaryEntities[receipt.Document.EntityId];
                    modifiedEntity.Balance = receipt.Document.Entity.Balance;
                    entityProvider.UpdateEntityBalance(modifiedEntity);                    
                    
                    DataOperationsManager.OnUpdate(modifiedEntity);     
                }
            }
        }

        /// <summary>
        /// Get BankReceipt from a datarow
        /// </summary>
        /// <param name="dr">Datarow with associated BankReceipt </param>
        /// <returns>Retorns a new BankReceipt</returns>
        BankReceipt GetFromDataRow(DataRow dr)
        {
            // Fields with no value in the row keep the values BankReceipt gives them on
            // construction.
            BankReceipt br = new BankReceipt();
            // A value of -1 means the row had no customer bank account, which skips the lookup
            // below.
            int entityBankAccountId = -1;
            string entitykey = "";
            // This is the fallback currency when CurrencyId is null.
            int currencyId = GlobalVars.GlobalActualCurrency.Id;
         
            // Guids arrive as strings and are parsed with new Guid, which throws on text that is
            // not a Guid.
            if (!dr.IsNull("DocumentId"))
                br.Document.Guid = new Guid(dr["DocumentId"].ToString());

            if (!dr.IsNull("Remittance"))
                br.Remittance = new Guid(dr["Remittance"].ToString());

            // A Status value not defined in BankReceiptStatus is ignored, which leaves the default
            // status instead of an out-of-range enum.
            if (!dr.IsNull("Status") && Enum.IsDefined(typeof(BankReceiptStatus), Convert.ToInt32(dr["Status"].ToString())))
                br.Status = (BankReceiptStatus)Convert.ToInt32(dr["Status"].ToString());

            if (!dr.IsNull("BankAccount"))
                br.BankAccount = Convert.ToInt32(dr["BankAccount"].ToString());

            if (!dr.IsNull("EntityBankAccount"))
                entityBankAccountId = Convert.ToInt32(dr["EntityBankAccount"].ToString());

            if (!dr.IsNull("SerieId"))
                br.Document.Series = Convert.ToInt32(dr["SerieId"].ToString());

            if (!dr.IsNull("Number"))
                br.Document.Number = Convert.ToInt32(dr["Number"].ToString());

            if (!dr.IsNull("Total"))
                br.Document.TotalAmount = Convert.ToDecimal(dr["Total"].ToString());

            if (!dr.IsNull("EntityKeyId"))
                entitykey = dr["EntityKeyId"].ToString();

            if (!dr.IsNull("CurrencyId"))
                br.Document.Currency = GlobalVars.GlobalCurrencyList.Find(x => x.Id == Convert.ToInt32(dr["CurrencyId"].ToString()));

            if (!dr.IsNull("CreationDate"))
                br.Document.CreateDate = Convert.ToDateTime(dr["CreationDate"].ToString());

            if (!dr.IsNull("DueDate"))
                br.Document.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());

            // The grids and the current account read the dates under these names.
            br.CreateDateHolder = br.Document.CreateDate;
            br.DueDateHolder = br.Document.DueDate;

            if (!dr.IsNull("DocumentTypeId"))
                br.Document.Type = Convert.ToInt32(dr["DocumentTypeId"].ToString());

            if (!dr.IsNull("DirectDebitId"))
                br.DirectDebitId = dr["DirectDebitId"].ToString();

            // The currency is settled here: the row's CurrencyId, or the current global currency
            // when the column is null.
            if (!dr.IsNull("CurrencyId"))
                currencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
             

            // SingleOrDefault returns null when no currency has the id and throws if the list
            // holds two with it.
            br.Document.Currency = GlobalVars.GlobalCurrencyList.SingleOrDefault(x => x.Id == currencyId);

            // An id not in the cached list still yields a currency object carrying only the Id.
            // Code reading Currency below and in UpdateCheckingAccount therefore gets a non-null
            // value.
            if (br.Document.Currency == null)
            {
                br.Document.Currency = new DocumentCurrencyBE();
                br.Document.Currency.Id = currencyId;
            }

            if (!dr.IsNull("CurrencyRate"))
                br.Document.Currency.EuroConvertionRate = Convert.ToDecimal(dr["CurrencyRate"].ToString());

            // Each receipt in a remittance costs one more query to build its identifier. "ND" is
            // shown for receipts in no remittance.
            if (br.Remittance != Guid.Empty)
                br.RemittanceDocumentIdentidier = GetDocumentIdentifierRemittance(br.Remittance);
            else 
                br.RemittanceDocumentIdentidier = "ND";

            // Every receipt built here starts out checked.
            br.IsChecked = true;

            // TypeEntity is null when the type id is not in the cached document types.
            br.Document.TypeEntity = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(X => X.Id == br.Document.Type);


            // Customers are resolved only from the global cache, so an unknown key leaves Entity
            // and Account unset. When set, Account and Entity refer to the same object.
            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(entitykey))
            {
                br.Document.Entity = GlobalVars.GlobalDictionaryEntities[entitykey];
                br.Document.Account = br.Document.Entity;
            }

            // The bank account is taken from the customer's cached AccountList, or read when the
            // list does not hold it (the entities are loaded without their bank accounts).
            if (entityBankAccountId != -1 && br.Document.Entity != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(br.Document.Entity.KeyId))
            {
                br.EntityBankAccount = GlobalVars.GlobalDictionaryEntities[br.Document.Entity.KeyId].AccountList?.FirstOrDefault(x => x.Id == entityBankAccountId)
                    ?? new BankAccountProvider(_currentDb).Get(entityBankAccountId);
            }

            // A failed direct debit lookup is logged and swallowed, so the receipt is still
            // returned with DirectDebit unset. The provider is created without _currentDb.
            if (!string.IsNullOrEmpty(br.DirectDebitId))
            {
                try
                {
                    CustomerDirectDebitProvider ccdp = new CustomerDirectDebitProvider();

                    br.DirectDebit = ccdp.Get(br.DirectDebitId);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }

            return br;
        }

        /// <summary>
        /// Returns every receipt whose DirectDebitId equals endToEndId, ordered by header number,
        /// or an empty list when none match.
        /// </summary>
        public List<BankReceipt> GetFromEndtoEndId(string endToEndId)
        {
            BankReceipt br;

            DbParameter[] parameters = new DbParameter[1];

            List<BankReceipt> ret = new List<BankReceipt>();

            DataTable dt;

            string sqlStatement = " SELECT "
                + @"      BankReceipt.Document AS DocumentId,
                         BankReceipt.Remittance AS Remittance,
                         BankReceipt.Status AS Status,
                         BankReceipt.BankAccount AS BankAccount,
                         BankReceipt.EntityBankAccount AS EntityBankAccount,
                         BankReceipt.DirectDebitId AS DirectDebitId,
                         DocumentsHeaders.SerieId AS SerieId,
                         DocumentsHeaders.Number AS Number,
                         DocumentsHeaders.Total AS Total,
                         DocumentsHeaders.EntityKeyId AS EntityKeyId,
                         DocumentsHeaders.CurrencyId AS CurrencyId,
                         DocumentsHeaders.CreationDate AS CreationDate,
                         DocumentsHeaders.DueDate AS DueDate,
                         DocumentsHeaders.DocumentTypeId AS DocumentTypeId,
                         DocumentsHeaders.CurrencyId,
                         DocumentsHeaders.CurrencyRate " 
                + " FROM "
                + @"      BankReceipt AS BankReceipt
                         LEFT JOIN
                     DocumentsHeaders AS DocumentsHeaders ON DocumentsHeaders.Guid = BankReceipt.Document
                         LEFT join
                     xconfigdocumentstypes as documentstypes ON documentstypes.Id = DocumentsHeaders.DocumentTypeId "
                + @" WHERE BankReceipt.DirectDebitId = @p_endToEndId "
                + " Order by DocumentsHeaders.Number; ";

            try
            {             
                parameters[0] = _currentDb.CreateParameter("@p_endToEndId", endToEndId);

                dt = _currentDb.GetDataTable(sqlStatement, parameters);

                for (int i = 0; i < dt.Rows.Count; ++i )
                {
                    DataRow dr = dt.Rows[i];
                    br = GetFromDataRow(dr);
                    ret.Add(br);
                }

                return ret;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Sets a receipt's status without going through Save. It appends a history entry linked to
        /// the receipt document, then updates the Status column. This method opens no transaction
        /// and does not call UpdateCheckingAccount, so it changes no due values or checking account
        /// movements.
        /// </summary>
        public void UpdateStatusFromReceiptDocument(Guid receiptId, BankReceiptStatus newStatus, Guid receiptDocumentGuid)
        {
            // The parameters are created before the try, so a failure while creating them is
            // thrown without being logged.
            DbParameter[] parameters =  new DbParameter[2];

            parameters[0] = _currentDb.CreateParameter("@p_document", receiptId);
            parameters[1] = _currentDb.CreateParameter("@p_status", (int)newStatus);

            string sqlStatement = "Update BankReceipt Set Status=@p_status where document=@p_document;";

            try
            {
                BankReceiptHistoryProvider bh = new BankReceiptHistoryProvider(_currentDb);
                // The history is appended first. If the update then fails, the entry stays in
                // place unless a transaction opened by the caller rolls it back.
                bh.AppendHistory(receiptId, newStatus, receiptDocumentGuid, null);
                _currentDb.ExecuteCommand(sqlStatement, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
    }
}
