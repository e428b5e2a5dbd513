/*
 * Maps rows of the BankAccounts table to BankAccount entities and back, running every query
 * against one DbUniversal chosen when the provider is built. The read methods build a
 * parameterized SELECT and get a DataRow or DataTable from that database. They copy each non-null
 * column onto a new entity and leave a property at its default where its column is null. Save
 * issues an INSERT or an UPDATE keyed by Id and Delete removes a row by Id; the caller chooses the
 * Id of a new row, and GetNextSugestedBankAccountId offers max(Id)+1 for it. HasBankReceipts
 * counts the bankreceipt rows that point at an account. Apart from the Id suggestion, every method
 * writes a failure to Log and then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Provides database access methods to perform operations on BankAccount objects.
    /// </summary>
    public class BankAccountProvider
    {
        #region Attributes
        /// <summary>
        /// Database used by every query in this class; a constructor sets it once and nothing
        /// reassigns it afterwards.
        /// </summary>
        private DbUniversal _currentDb;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public BankAccountProvider()
        {
            // Db.CurrentDatabase is read only once, here, so a provider keeps the database that
            // was current when it was built even if Db.CurrentDatabase changes later.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Constructor with DbUniversal parameter.
        /// </summary>
        /// <param name="db">Data base object to use during DB operation.</param>
        public BankAccountProvider(DbUniversal db)
        {
            // Every method runs against this database.
            _currentDb = db;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Reads a record from the BankAccount table of the database. Returns null if it doesn't exist.
        /// </summary>
        public BankAccount Get(string entityKeyId, BankAccountType type)
        {
            try
            {
                // EntityKeyId and BankAccountType are used only as filters and are not selected;
                // the entity takes those two values from the arguments below instead.
                string sql = @"SELECT  Id, Description, Country, CABank, CAAgency, CASimpleAccount, CheckDigit, Iban, BankName, SwiftCode, Password, RemittanceAccount, Suffix, SuffixStandard58, DefaultPayments, LocalInstrumentCode, Holder " + 
                                " FROM BankAccounts " +
                            " WHERE EntityKeyId = @p_entityKeyId and BankAccountType = @p_type;";

                DbParameter[] p = new DbParameter[2];
                p[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                // The enum is sent as its int value, the same cast used by the other type filters
                // and by Save, so stored and queried numbers line up.
                p[1] = _currentDb.CreateParameter("@p_type", (int)type);
                // Only the single DataRow returned by GetDataRow is mapped; GetAll(string,
                // BankAccountType) runs the same filter and returns every matching row.
                DataRow data = _currentDb.GetDataRow(sql, p);

                if (data != null)
                {
                    BankAccount entity = new BankAccount();
                    entity.EntityKeyId = entityKeyId;
                    entity.BankAccountType = type;
                    // Each column is copied only when it is not DBNull, so a null column leaves
                    // the property as the BankAccount constructor set it. Integer columns go
                    // through ToString and Convert.ToInt32, which parses text: a stored 42 becomes
                    // "42" and then 42, while text that is not a whole number throws
                    // FormatException, which is logged and rethrown.
                    if (!data.IsNull("Id")) entity.Id = Convert.ToInt32(data["Id"].ToString());
                    if (!data.IsNull("Description")) entity.Description = data["Description"].ToString();
                    if (!data.IsNull("Country")) entity.Country = data["Country"].ToString();
                    if (!data.IsNull("CABank")) entity.CABank = data["CABank"].ToString();
                    if (!data.IsNull("CAAgency")) entity.CAAgency = data["CAAgency"].ToString();
                    if (!data.IsNull("CASimpleAccount")) entity.CASimpleAccount = data["CASimpleAccount"].ToString();
                    if (!data.IsNull("CheckDigit")) entity.CheckDigit = data["CheckDigit"].ToString();
                    // The column is named Iban but the property is IBAN; the casing differs
                    // between the two.
                    if (!data.IsNull("Iban")) entity.IBAN = data["Iban"].ToString();
                    if (!data.IsNull("BankName")) entity.BankName = data["BankName"].ToString();
                    if (!data.IsNull("SwiftCode")) entity.SwiftCode = data["SwiftCode"].ToString();
                    if (!data.IsNull("Password")) entity.Password = data["Password"].ToString();
                    // This is the object overload of Convert.ToBoolean, which converts numbers as
                    // well as booleans: 0 gives false and any other number gives true.
                    if (!data.IsNull("RemittanceAccount")) entity.RemittanceAccount = Convert.ToBoolean(data["RemittanceAccount"]);
                    if (!data.IsNull("Suffix")) entity.Suffix = Convert.ToInt32(data["Suffix"].ToString());
                    if (!data.IsNull("SuffixStandard58")) entity.SuffixStandard58 = Convert.ToInt32(data["SuffixStandard58"].ToString());
                    if (!data.IsNull("DefaultPayments")) entity.DefaultPayments = Convert.ToBoolean(data["DefaultPayments"]);
                    if (!data.IsNull("LocalInstrumentCode")) entity.LocalInstrumentCode = Convert.ToInt32(data["LocalInstrumentCode"].ToString());
                    if (!data.IsNull("Holder")) entity.Holder = data["Holder"].ToString();
                    
                    return entity;
                }
                return null;
            }
            catch (Exception ex) 
            { 
                Log.Write(ex); 
                // The exception is logged and still reaches the caller, so a database or
                // conversion failure is never reported as a null result.
                throw ex;
            }
        }
        
        /// <summary>
        /// Reads a record from the BankAccount table of the database. Returns null if it doesn't exist.
        /// </summary>
        public BankAccount Get(int id)
        {
            DbParameter[] p = new DbParameter[1];
            p[0] = _currentDb.CreateParameter("@p_id", id);
            // Only the Id is known here, so unlike the keyed overload this query also selects
            // BankAccountType and EntityKeyId and maps them from the row.
            string sql = @"SELECT  Id, BankAccountType, EntityKeyId, Description, Country, CABank, CAAgency, CASimpleAccount, CheckDigit, Iban, BankName, SwiftCode, Password, RemittanceAccount, Suffix, SuffixStandard58, DefaultPayments, LocalInstrumentCode, Holder " + 
                            " FROM BankAccounts " +
                            " WHERE Id = @p_id";
            try
            {
                DataRow data = _currentDb.GetDataRow(sql, p);

                if (data != null)
                {
                    BankAccount entity = new BankAccount();
                    if (!data.IsNull("Id")) entity.Id = Convert.ToInt32(data["Id"].ToString());
                    // The stored int is cast straight to the enum, and C# accepts any int in that
                    // cast, so a number with no named member still yields a BankAccountType value
                    // without error.
                    if (!data.IsNull("BankAccountType")) entity.BankAccountType = (BankAccountType)Convert.ToInt32(data["BankAccountType"].ToString());
                    if (!data.IsNull("EntityKeyId")) entity.EntityKeyId = data["EntityKeyId"].ToString();
                    if (!data.IsNull("Description")) entity.Description = data["Description"].ToString();
                    if (!data.IsNull("Country")) entity.Country = data["Country"].ToString();
                    if (!data.IsNull("CABank")) entity.CABank = data["CABank"].ToString();
                    if (!data.IsNull("CAAgency")) entity.CAAgency = data["CAAgency"].ToString();
                    if (!data.IsNull("CASimpleAccount")) entity.CASimpleAccount = data["CASimpleAccount"].ToString();
                    if (!data.IsNull("CheckDigit")) entity.CheckDigit = data["CheckDigit"].ToString();
                    if (!data.IsNull("Iban")) entity.IBAN = data["Iban"].ToString();
                    if (!data.IsNull("BankName")) entity.BankName = data["BankName"].ToString();
                    if (!data.IsNull("SwiftCode")) entity.SwiftCode = data["SwiftCode"].ToString();
                    if (!data.IsNull("Password")) entity.Password = data["Password"].ToString();
                    if (!data.IsNull("RemittanceAccount")) entity.RemittanceAccount = Convert.ToBoolean(data["RemittanceAccount"]);
                    if (!data.IsNull("Suffix")) entity.Suffix = Convert.ToInt32(data["Suffix"].ToString());
                    if (!data.IsNull("SuffixStandard58")) entity.SuffixStandard58 = Convert.ToInt32(data["SuffixStandard58"].ToString());
                    if (!data.IsNull("DefaultPayments")) entity.DefaultPayments = Convert.ToBoolean(data["DefaultPayments"]);
                    if (!data.IsNull("LocalInstrumentCode")) entity.LocalInstrumentCode = Convert.ToInt32(data["LocalInstrumentCode"].ToString());
                    if (!data.IsNull("Holder")) entity.Holder = data["Holder"].ToString();
                    return entity;
                }
                // Null is returned when GetDataRow yields no row for the Id.
                return null;
            }
            catch (Exception ex) 
            { 
                Log.Write(ex); 
                throw ex;
            }
        }

        /// <summary>
        /// Returns a list of entitys with all the records of BankAccount table of the database. Returns an empty list if it is empty.
        /// </summary>
        public List<BankAccount> GetAll()
        {

            // The list is created before the query so that a table with no rows returns an empty
            // list rather than null.
            List<BankAccount> list = new List<BankAccount>();
            try
            {
                // There is no WHERE clause, so every row is loaded into one DataTable and mapped,
                // and the cost grows with the size of the table.
                string sql = @"SELECT  Id, BankAccountType, EntityKeyId, Description, Country, CABank, CAAgency, CASimpleAccount, CheckDigit, Iban, BankName, SwiftCode, Password, RemittanceAccount, Suffix, SuffixStandard58, DefaultPayments, LocalInstrumentCode, Holder " + 
                               " FROM BankAccounts;";

                DataTable dataTable = _currentDb.GetDataTable(sql);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow data = dataTable.Rows[i];
                    BankAccount entity = new BankAccount();
                    if (!data.IsNull("Id")) entity.Id = Convert.ToInt32(data["Id"].ToString());
                    if (!data.IsNull("BankAccountType")) entity.BankAccountType = (BankAccountType)Convert.ToInt32(data["BankAccountType"].ToString());
                    if (!data.IsNull("EntityKeyId")) entity.EntityKeyId = data["EntityKeyId"].ToString();
                    if (!data.IsNull("Description")) entity.Description = data["Description"].ToString();
                    if (!data.IsNull("Country")) entity.Country = data["Country"].ToString();
                    if (!data.IsNull("CABank")) entity.CABank = data["CABank"].ToString();
                    if (!data.IsNull("CAAgency")) entity.CAAgency = data["CAAgency"].ToString();
                    if (!data.IsNull("CASimpleAccount")) entity.CASimpleAccount = data["CASimpleAccount"].ToString();
                    if (!data.IsNull("CheckDigit")) entity.CheckDigit = data["CheckDigit"].ToString();
                    if (!data.IsNull("Iban")) entity.IBAN = data["Iban"].ToString();
                    if (!data.IsNull("BankName")) entity.BankName = data["BankName"].ToString();
                    if (!data.IsNull("SwiftCode")) entity.SwiftCode = data["SwiftCode"].ToString();
                    if (!data.IsNull("Password")) entity.Password = data["Password"].ToString();
                    if (!data.IsNull("RemittanceAccount")) entity.RemittanceAccount = Convert.ToBoolean(data["RemittanceAccount"]);
                    if (!data.IsNull("Suffix")) entity.Suffix = Convert.ToInt32(data["Suffix"].ToString());
                    if (!data.IsNull("SuffixStandard58")) entity.SuffixStandard58 = Convert.ToInt32(data["SuffixStandard58"].ToString());
                    if (!data.IsNull("DefaultPayments")) entity.DefaultPayments = Convert.ToBoolean(data["DefaultPayments"]);
                    if (!data.IsNull("LocalInstrumentCode")) entity.LocalInstrumentCode = Convert.ToInt32(data["LocalInstrumentCode"].ToString());
                    if (!data.IsNull("Holder")) entity.Holder = data["Holder"].ToString();
                    
                    list.Add(entity);
                }

                return list;
            }
            catch (Exception ex) 
            { 
                Log.Write(ex); 
                throw ex;
            }
        }

        /// <summary>
        /// Returns a list of entitys with all the records of the table BankAccount of the database. Returns an empty list if it is empty.
        /// </summary>
        public List<BankAccount> GetAll(string entityKeyId,BankAccountType type)
        {

            List<BankAccount> list = new List<BankAccount>();
            try
            {
                string sql = @"SELECT  Id, Description, Country, CABank, CAAgency, CASimpleAccount, CheckDigit, Iban, BankName, SwiftCode, Password, RemittanceAccount, Suffix, SuffixStandard58, DefaultPayments, LocalInstrumentCode, Holder " +
                               " FROM BankAccounts " +
                               " WHERE EntityKeyId = @p_entityKeyId and BankAccountType = @p_type;";

                DbParameter[] p = new DbParameter[2];
                p[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                p[1] = _currentDb.CreateParameter("@p_type", (int)type);

                // One DataTable holds all matches, and each row becomes a new entity added in the
                // order the table returns them.
                DataTable dataTable = _currentDb.GetDataTable(sql, p);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow data = dataTable.Rows[i];
                    BankAccount entity = new BankAccount();
                    // Every returned entity gets the filter values that were passed in, because
                    // the query returns only rows whose EntityKeyId and BankAccountType equal
                    // them.
                    entity.EntityKeyId = entityKeyId;
                    entity.BankAccountType = type;
                    if (!data.IsNull("Id")) entity.Id = Convert.ToInt32(data["Id"].ToString());
                    if (!data.IsNull("Description")) entity.Description = data["Description"].ToString();
                    if (!data.IsNull("Country")) entity.Country = data["Country"].ToString();
                    if (!data.IsNull("CABank")) entity.CABank = data["CABank"].ToString();
                    if (!data.IsNull("CAAgency")) entity.CAAgency = data["CAAgency"].ToString();
                    if (!data.IsNull("CASimpleAccount")) entity.CASimpleAccount = data["CASimpleAccount"].ToString();
                    if (!data.IsNull("CheckDigit")) entity.CheckDigit = data["CheckDigit"].ToString();
                    if (!data.IsNull("Iban")) entity.IBAN = data["Iban"].ToString();
                    if (!data.IsNull("BankName")) entity.BankName = data["BankName"].ToString();
                    if (!data.IsNull("SwiftCode")) entity.SwiftCode = data["SwiftCode"].ToString();
                    if (!data.IsNull("Password")) entity.Password = data["Password"].ToString();
                    // Unlike Get, this overload turns the value into text first, so
                    // Convert.ToBoolean parses the string and accepts only True or False in any
                    // casing. A column read back as a number, say 1, becomes "1" and throws
                    // FormatException.
                    if (!data.IsNull("RemittanceAccount")) entity.RemittanceAccount = Convert.ToBoolean(data["RemittanceAccount"].ToString());
                    if (!data.IsNull("Suffix")) entity.Suffix = Convert.ToInt32(data["Suffix"].ToString());
                    if (!data.IsNull("SuffixStandard58")) entity.SuffixStandard58 = Convert.ToInt32(data["SuffixStandard58"].ToString());
                    if (!data.IsNull("DefaultPayments")) entity.DefaultPayments = Convert.ToBoolean(data["DefaultPayments"].ToString());
                    if (!data.IsNull("LocalInstrumentCode")) entity.LocalInstrumentCode = Convert.ToInt32(data["LocalInstrumentCode"].ToString());
                    if (!data.IsNull("Holder")) entity.Holder = data["Holder"].ToString();
                    list.Add(entity);
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every account of one BankAccountType across all entities; EntityKeyId is read
        /// from each row while the type is copied from the argument, and no match gives an empty
        /// list.
        /// </summary>
        public List<BankAccount> GetAll(BankAccountType type)
        {
            List<BankAccount> list = new List<BankAccount>();
            
            try
            {
                string sql = @"SELECT  Id, Description, EntityKeyId, Country, CABank, CAAgency, CASimpleAccount, CheckDigit, Iban, BankName, SwiftCode, Password, RemittanceAccount, Suffix, SuffixStandard58, DefaultPayments, LocalInstrumentCode, Holder " +
                               " FROM BankAccounts " +
                               " WHERE BankAccountType = @p_type;";

                DbParameter[] p = new DbParameter[1];

                p[0] = _currentDb.CreateParameter("@p_type", (int)type);

                DataTable dataTable = _currentDb.GetDataTable(sql,p);

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    DataRow data = dataTable.Rows[i];
                    BankAccount entity = new BankAccount();
                    entity.BankAccountType = type;
                    if (!data.IsNull("Id")) entity.Id = Convert.ToInt32(data["Id"].ToString());
                    if (!data.IsNull("Description")) entity.Description = data["Description"].ToString();
                    if (!data.IsNull("EntityKeyId")) entity.EntityKeyId = data["EntityKeyId"].ToString();
                    if (!data.IsNull("Country")) entity.Country = data["Country"].ToString();
                    if (!data.IsNull("CABank")) entity.CABank = data["CABank"].ToString();
                    if (!data.IsNull("CAAgency")) entity.CAAgency = data["CAAgency"].ToString();
                    if (!data.IsNull("CASimpleAccount")) entity.CASimpleAccount = data["CASimpleAccount"].ToString();
                    if (!data.IsNull("CheckDigit")) entity.CheckDigit = data["CheckDigit"].ToString();
                    if (!data.IsNull("Iban")) entity.IBAN = data["Iban"].ToString();
                    if (!data.IsNull("BankName")) entity.BankName = data["BankName"].ToString();
                    if (!data.IsNull("SwiftCode")) entity.SwiftCode = data["SwiftCode"].ToString();
                    if (!data.IsNull("Password")) entity.Password = data["Password"].ToString();
                    // Same text-based boolean conversion as in GetAll(string, BankAccountType):
                    // True or False parse, and any other text throws.
                    if (!data.IsNull("RemittanceAccount")) entity.RemittanceAccount = Convert.ToBoolean(data["RemittanceAccount"].ToString());
                    if (!data.IsNull("Suffix")) entity.Suffix = Convert.ToInt32(data["Suffix"].ToString());
                    if (!data.IsNull("SuffixStandard58")) entity.SuffixStandard58 = Convert.ToInt32(data["SuffixStandard58"].ToString());
                    if (!data.IsNull("DefaultPayments")) entity.DefaultPayments = Convert.ToBoolean(data["DefaultPayments"].ToString());
                    if (!data.IsNull("LocalInstrumentCode")) entity.LocalInstrumentCode = Convert.ToInt32(data["LocalInstrumentCode"].ToString());
                    if (!data.IsNull("Holder")) entity.Holder = data["Holder"].ToString();
                    list.Add(entity);
                }


                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a record from the BankAccount table of the database.
        /// </summary>
        public bool Delete(BankAccount Entity)
        {
            // The flag is read only after a normal run, because the catch rethrows, so false never
            // reaches the caller.
            bool deletedSuccessfully = false;
            try
            {
                DbParameter[] p = new DbParameter[1];

                // Only Entity.Id picks the row and the entity's other properties are ignored; a
                // null Entity throws NullReferenceException here, which is logged and rethrown.
                p[0] = _currentDb.CreateParameter("@p_id", Entity.Id);

                string sql = "DELETE from BankAccounts WHERE Id = @p_id;";

                _currentDb.ExecuteCommand(sql, p);
                // Set as soon as ExecuteCommand returns without throwing; the number of rows
                // actually removed is not read here.
                deletedSuccessfully = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return deletedSuccessfully;
        }

        /// <summary>
        /// Saves the record to the database. If isNew parameter is false, it will update the record. Otherwise, will create a new one.
        /// </summary>
        /// <param name="Entity">The entity to be saved.</param>
        /// <param name="isNew">Is a new row, otherwise update existing row.</param>
        /// <returns>If the object has been saved successfully, returns true.</returns>
        public bool Save(BankAccount Entity, bool isNew)
        {
            try
            {
                DbParameter[] paramenters;
                string sql;

                // isNew picks the statement: true inserts a row with all nineteen columns, and
                // false updates the existing row found by Id.
                if (isNew)
                {
                    
                    // The array length must equal the number of parameters filled below; adding a
                    // column means raising it, or the extra assignment throws
                    // IndexOutOfRangeException.
                    paramenters = new DbParameter[19];
                    sql=@"INSERT INTO BankAccounts (
                                  Id
                                 ,BankAccountType
                                 ,EntityKeyId
                                 ,Description
                                 ,Country
                                 ,CABank
                                 ,CAAgency
                                 ,CASimpleAccount
                                 ,CheckDigit
                                 ,Iban
                                 ,BankName
                                 ,SwiftCode
                                 ,Password
                                 ,RemittanceAccount
                                 ,Suffix
                                 ,SuffixStandard58
                                 ,DefaultPayments
                                 ,LocalInstrumentCode
                                 ,Holder
                                 ) 
                                 values(@p_id
                                            ,@p_bankAccountType
                                            ,@p_entityKeyId
                                            ,@p_description
                                            ,@p_country
                                            ,@p_cABank
                                            ,@p_cAAgency
                                            ,@p_cASimpleAccount
                                            ,@p_checkDigit
                                            ,@p_iban
                                            ,@p_bankName
                                            ,@p_swiftCode
                                            ,@p_password
                                            ,@p_remittanceAccount
                                            ,@p_suffix
                                            ,@p_suffixStandard58
                                            ,@p_defaultPayments
                                            ,@p_localInstrumentCode
                                            ,@p_holder
                                            );";

                    // The caller supplies Id and nothing here generates it; a value can come from
                    // GetNextSugestedBankAccountId first.
                    paramenters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                    paramenters[1] = _currentDb.CreateParameter("@p_bankAccountType", (int)Entity.BankAccountType);
                    paramenters[2] = _currentDb.CreateParameter("@p_entityKeyId", Entity.EntityKeyId);
                    paramenters[3] = _currentDb.CreateParameter("@p_description", Entity.Description);
                    paramenters[4] = _currentDb.CreateParameter("@p_country", Entity.Country);
                    paramenters[5] = _currentDb.CreateParameter("@p_cABank", Entity.CABank);
                    paramenters[6] = _currentDb.CreateParameter("@p_cAAgency", Entity.CAAgency);
                    paramenters[7] = _currentDb.CreateParameter("@p_cASimpleAccount", Entity.CASimpleAccount);
                    paramenters[8] = _currentDb.CreateParameter("@p_checkDigit", Entity.CheckDigit);
                    paramenters[9] = _currentDb.CreateParameter("@p_iban", Entity.IBAN);
                    paramenters[10] = _currentDb.CreateParameter("@p_bankName", Entity.BankName);
                    paramenters[11] = _currentDb.CreateParameter("@p_swiftCode", Entity.SwiftCode);
                    paramenters[12] = _currentDb.CreateParameter("@p_password", Entity.Password);
                    paramenters[13] = _currentDb.CreateParameter("@p_remittanceAccount", Entity.RemittanceAccount);
                    paramenters[14] = _currentDb.CreateParameter("@p_suffix", Entity.Suffix);
                    paramenters[15] = _currentDb.CreateParameter("@p_suffixStandard58", Entity.SuffixStandard58);
                    paramenters[16] = _currentDb.CreateParameter("@p_defaultPayments", Entity.DefaultPayments);
                    paramenters[17] = _currentDb.CreateParameter("@p_localInstrumentCode", Entity.LocalInstrumentCode);
                    // Holder is the only value given a fallback: a null Holder is stored as an
                    // empty string, while the other reference properties are passed as they are.
                    paramenters[18] = _currentDb.CreateParameter("@p_holder", Entity.Holder??String.Empty);
                    _currentDb.ExecuteCommand(sql,paramenters);
                    return true;

                }
               
                // The update needs two fewer parameters than the insert because BankAccountType
                // and EntityKeyId are not in its SET list. An account's owner and type therefore
                // stay as inserted, and Id is used only in the WHERE clause.
                paramenters = new DbParameter[17];
                sql = @"UPDATE BankAccounts
                           SET    Description = @p_description
                                 ,Country = @p_country
                                 ,CABank = @p_cABank
                                 ,CAAgency = @p_cAAgency
                                 ,CASimpleAccount = @p_cASimpleAccount
                                 ,CheckDigit = @p_checkDigit
                                 ,Iban = @p_iban
                                 ,BankName = @p_bankName
                                 ,SwiftCode = @p_swiftCode
                                 ,Password = @p_password
                                 ,RemittanceAccount = @p_remittanceAccount
                                 ,Suffix = @p_suffix
                                 ,SuffixStandard58 = @p_suffixStandard58
                                 ,DefaultPayments = @p_defaultPayments
                                 ,LocalInstrumentCode = @p_localInstrumentCode
                                 ,Holder = @p_holder
                           WHERE         Id = @p_id;";

                paramenters[0] = _currentDb.CreateParameter("@p_id", Entity.Id);
                paramenters[1] = _currentDb.CreateParameter("@p_description", Entity.Description);
                paramenters[2] = _currentDb.CreateParameter("@p_country", Entity.Country);
                paramenters[3] = _currentDb.CreateParameter("@p_cABank", Entity.CABank);
                paramenters[4] = _currentDb.CreateParameter("@p_cAAgency", Entity.CAAgency);
                paramenters[5] = _currentDb.CreateParameter("@p_cASimpleAccount", Entity.CASimpleAccount);
                paramenters[6] = _currentDb.CreateParameter("@p_checkDigit", Entity.CheckDigit);
                paramenters[7] = _currentDb.CreateParameter("@p_iban", Entity.IBAN);
                paramenters[8] = _currentDb.CreateParameter("@p_bankName", Entity.BankName);
                paramenters[9] = _currentDb.CreateParameter("@p_swiftCode", Entity.SwiftCode);
                paramenters[10] = _currentDb.CreateParameter("@p_password", Entity.Password);
                paramenters[11] = _currentDb.CreateParameter("@p_remittanceAccount", Entity.RemittanceAccount);
                paramenters[12] = _currentDb.CreateParameter("@p_suffix", Entity.Suffix);
                paramenters[13] = _currentDb.CreateParameter("@p_suffixStandard58", Entity.SuffixStandard58);
                paramenters[14] = _currentDb.CreateParameter("@p_defaultPayments", Entity.DefaultPayments);
                paramenters[15] = _currentDb.CreateParameter("@p_localInstrumentCode", Entity.LocalInstrumentCode);
                // Same empty-string fallback for Holder as in the insert.
                paramenters[16] = _currentDb.CreateParameter("@p_holder", Entity.Holder ?? String.Empty);
                _currentDb.ExecuteCommand(sql,paramenters);
                // True is returned once ExecuteCommand completes; whether any row matched the Id
                // is not checked.
                return true;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Get next default bankaccount id
        /// </summary>
        public int GetNextSugestedBankAccountId()
        {
            // Starts at 0 so that a failed query or a null row returns 0. Callers can tell that
            // apart from a real suggestion, since the query never yields less than 1.
            int nextSugestedId=0;
            try
            {
                // ifnull turns the max of an empty table into 0, so the first suggestion is 1;
                // with Ids 3, 7 and 12 present it returns 12 + 1 = 13. The number is only read,
                // not reserved, so two callers asking before either saves get the same value.
                string sql = @"Select ifnull(max(Id),0) + 1 from BankAccounts;";
                // Like every other method, this query goes to _currentDb, so a provider built
                // with its own DbUniversal takes its suggestion from that database.
                DataRow data = _currentDb.GetDataRow(sql);
                // The query's single unnamed column is read by index 0.
                if (data != null)
                    nextSugestedId = Convert.ToInt32(data[0].ToString());
                
            }

            catch (Exception ex)
            {
                // Unlike the other methods, the exception is only logged and not rethrown, so the
                // method then returns the initial 0.
                Log.Write(ex);
            }

            return nextSugestedId;
        }

        /// <summary>
        /// Returns true when at least one bankreceipt row refers to the account, either as
        /// BankAccount or as EntityBankAccount; the same Id is bound to both conditions.
        /// </summary>
        public bool HasBankReceipts(int bankAccountId)
        {
            // Assigned only inside try; the compiler accepts reading it at the end because the
            // catch always rethrows.
            int bankReceiptsCount;
            try
            {
                DbParameter[] paramenters = new DbParameter[1];

                paramenters[0] = _currentDb.CreateParameter("@p_bankAccountId", bankAccountId);

                // The OR counts a receipt once even when it references the account in both
                // columns, so the result is a count of receipts, not of references.
                string sql = @"SELECT COUNT(*) from bankreceipt where BankAccount = @p_bankAccountId OR EntityBankAccount = @p_bankAccountId";

                // COUNT(*) comes back as a scalar whose numeric type depends on the provider, so
                // Convert.ToInt32 normalizes it; 2 matching receipts give 2 and a true result,
                // while 0 gives false.
                bankReceiptsCount = Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, paramenters));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return bankReceiptsCount > 0;
        }

        #endregion
    }
}
