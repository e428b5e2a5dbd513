/*
 * Reads and writes the BusinessAccounts table, mapping its thirteen columns onto BusinessAccount
 * objects by hand in each reader. Saves and deletes go through _currentDb. When that database is
 * SQL CE, an ExtendableObjectDataProvider call for the same account runs first, before the main
 * statement. Helper queries count related rows in BusinessAccountLedger, XconfigTerminals and
 * bankreceipt to tell whether an account is in use, and GetNextFreeBusinessAccountId proposes the
 * next Id. Most methods log an exception and rethrow it, but the ledger and terminal checks answer
 * true on any failure.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Of the IEntityProvider members, Get(string) and Fill throw NotImplementedException, so
    /// lookups go through the integer Get overloads.
    /// </summary>
    public class BusinessAccountProvider : IEntityProvider<BusinessAccount>
    {
        /// <summary>
        /// Chosen by the constructor and used both for queries and for its DbType, which turns on
        /// the extra SQL CE step in Delete, Insert and Update.
        /// </summary>
        private DbUniversal _currentDb;

        public BusinessAccountProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public BusinessAccountProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        #region IEntityProvider Members
        /// <summary>
        /// String keys are not supported: every call throws NotImplementedException.
        /// </summary>
        public BusinessAccount Get(string KeyId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns null when no row comes back. Each column other than Id is copied only when it is
        /// not DBNull, so null columns leave the BusinessAccount defaults in place.
        /// </summary>
        public BusinessAccount Get(int accountId)
        {
            BusinessAccount account;
            DataRow dataRow;
            DbParameter[] localParameters = new DbParameter[1];

            string sql = @"Select  Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl     From BusinessAccounts    Where        Id = @p_Id;";

            try
            {
                localParameters[0] = _currentDb.CreateParameter("@p_Id", accountId);

                dataRow = _currentDb.GetDataRow(sql, localParameters);
                if (dataRow != null)
                {
                    account = new BusinessAccount();

                    // Id is copied from the argument; the selected Id column is never read.
                    account.Id = accountId;
                    if (!dataRow.IsNull("Description"))
                    {
                        account.Description = dataRow["Description"].ToString();
                    }
                    if (!dataRow.IsNull("Name"))
                    {
                        account.Name = dataRow["Name"].ToString();
                    }
                    if (!dataRow.IsNull("Balance"))
                    {
                        // Decimal columns are read through their text and
                        // StringUtils.StringToDecimal, so the conversion follows that helper
                        // rather than the driver's own type.
                        account.Balance = StringUtils.StringToDecimal(dataRow["Balance"].ToString());
                    }
                    if (!dataRow.IsNull("MaxBalance"))
                    {
                        account.MaxBalance = StringUtils.StringToDecimal(dataRow["MaxBalance"].ToString());
                    }
                    if (!dataRow.IsNull("WarningBalance"))
                    {
                        account.WarningBalance = StringUtils.StringToDecimal(dataRow["WarningBalance"].ToString());
                    }
                    if (!dataRow.IsNull("Type"))
                    {
                        // Type and AccountOwner go through Convert.ToInt32 of the text, which
                        // throws FormatException on non-integer text. The catch below logs that
                        // error and rethrows it.
                        account.Type = Convert.ToInt32(dataRow["Type"].ToString());
                    }
                    if (!dataRow.IsNull("Password"))
                    {
                        account.Password = dataRow["Password"].ToString();
                    }
                    if (!dataRow.IsNull("UserPermissions"))
                    {
                        account.UserPermissions = dataRow["UserPermissions"].ToString();
                    }
                    if (!dataRow.IsNull("AccountOwner"))
                    {
                        account.AccountOwner = Convert.ToInt32(dataRow["AccountOwner"].ToString());
                    }
                    if (!dataRow.IsNull("CreditorSchemeId"))
                    {
                        account.CreditorSchemeId = dataRow["CreditorSchemeId"].ToString();
                    }

                    if (!dataRow.IsNull("WorkingCapital"))
                    {
                        account.WorkingCapital = StringUtils.StringToDecimal(dataRow["WorkingCapital"].ToString());
                    }
                    if (!dataRow.IsNull("CashierControl"))
                    {
                        // CashierControl is likewise read as text and turned into a flag by
                        // StringUtils.StringToBool.
                        account.CashierControl = StringUtils.StringToBool(dataRow["CashierControl"].ToString());
                    }

                    return account;

                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same mapping as Get(int), but the row must also have the given Type. An existing Id
        /// stored with another Type therefore yields null.
        /// </summary>
        public BusinessAccount Get(int accountId, int accountType)
        {
            BusinessAccount account;
            DataRow dataRow;
            DbParameter[] localParameters = new DbParameter[2];

            string sql = @"Select  Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl     From BusinessAccounts    Where        Id = @p_Id AND Type = @p_type;";

            try
            {
                localParameters[0] = _currentDb.CreateParameter("@p_Id", accountId);
                localParameters[1] = _currentDb.CreateParameter("@p_type", accountType);
                dataRow = _currentDb.GetDataRow(sql, localParameters);
                if (dataRow != null)
                {
                    account = new BusinessAccount();

                    account.Id = accountId;
                    if (!dataRow.IsNull("Description"))
                    {
                        account.Description = dataRow["Description"].ToString();
                    }
                    if (!dataRow.IsNull("Name"))
                    {
                        account.Name = dataRow["Name"].ToString();
                    }
                    if (!dataRow.IsNull("Balance"))
                    {
                        account.Balance = StringUtils.StringToDecimal(dataRow["Balance"].ToString());
                    }
                    if (!dataRow.IsNull("MaxBalance"))
                    {
                        account.MaxBalance = StringUtils.StringToDecimal(dataRow["MaxBalance"].ToString());
                    }
                    if (!dataRow.IsNull("WarningBalance"))
                    {
                        account.WarningBalance = StringUtils.StringToDecimal(dataRow["WarningBalance"].ToString());
                    }
                    if (!dataRow.IsNull("Type"))
                    {
                        account.Type = Convert.ToInt32(dataRow["Type"].ToString());
                    }
                    if (!dataRow.IsNull("Password"))
                    {
                        account.Password = dataRow["Password"].ToString();
                    }
                    if (!dataRow.IsNull("UserPermissions"))
                    {
                        account.UserPermissions = dataRow["UserPermissions"].ToString();
                    }
                    if (!dataRow.IsNull("AccountOwner"))
                    {
                        account.AccountOwner = Convert.ToInt32(dataRow["AccountOwner"].ToString());
                    }
                    if (!dataRow.IsNull("CreditorSchemeId"))
                    {
                        account.CreditorSchemeId = dataRow["CreditorSchemeId"].ToString();
                    }

                    if (!dataRow.IsNull("WorkingCapital"))
                    {
                        account.WorkingCapital = StringUtils.StringToDecimal(dataRow["WorkingCapital"].ToString());
                    }
                    if (!dataRow.IsNull("CashierControl"))
                    {
                        account.CashierControl = StringUtils.StringToBool(dataRow["CashierControl"].ToString());
                    }

                    return account;

                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns all accounts ordered by Id. The result is null when GetDataTable returns null,
        /// and an empty list when the table has no rows.
        /// </summary>
        public List<BusinessAccount> GetAll()
        {
            List<BusinessAccount> accountList = new List<BusinessAccount>();
            DataTable dataTable = new DataTable();
            string sql = @"Select Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl  From Businessaccounts  Order By Id ;";

            try
            {

                dataTable = _currentDb.GetDataTable(sql);


                if (dataTable != null)
                {

                    // Rows are mapped in table order, which the SQL sorts by Id. A conversion
                    // error in any row ends the loop and, after logging, the whole call.
                    for (var x = 0; x < dataTable.Rows.Count; x++)
                    {
                        var account = new BusinessAccount();
                        // Id is read without a null check. A null Id becomes "" through
                        // DBNull.ToString(), which makes Convert.ToInt32 throw.
                        account.Id = Convert.ToInt32(dataTable.Rows[x]["Id"].ToString());
                        // Description and Name are compared with the empty string instead of
                        // tested with IsNull. Because DBNull.ToString() returns "", both a null
                        // and an empty value leave the property unset.
                        if (dataTable.Rows[x]["Description"].ToString() != "")
                        {
                            account.Description = dataTable.Rows[x]["Description"].ToString();
                        }
                        if (dataTable.Rows[x]["Name"].ToString() != "")
                        {
                            account.Name = dataTable.Rows[x]["Name"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("Balance"))
                        {
                            account.Balance = StringUtils.StringToDecimal(dataTable.Rows[x]["Balance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("MaxBalance"))
                        {
                            account.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["MaxBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("WarningBalance"))
                        {
                            account.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["WarningBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("Type"))
                        {
                            account.Type = Convert.ToInt32(dataTable.Rows[x]["Type"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("Password"))
                        {
                            account.Password = dataTable.Rows[x]["Password"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("UserPermissions"))
                        {
                            account.UserPermissions = dataTable.Rows[x]["UserPermissions"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("AccountOwner"))
                        {
                            account.AccountOwner = Convert.ToInt32(dataTable.Rows[x]["AccountOwner"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CreditorSchemeId"))
                        {
                            account.CreditorSchemeId = dataTable.Rows[x]["CreditorSchemeId"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("WorkingCapital"))
                        {
                            account.WorkingCapital = StringUtils.StringToDecimal(dataTable.Rows[x]["WorkingCapital"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CashierControl"))
                        {
                            account.CashierControl = StringUtils.StringToBool(dataTable.Rows[x]["CashierControl"].ToString());
                        }

                        accountList.Add(account);
                    }

                    return accountList;

                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes by Id and returns true once the statement has run. No row count is checked, so
        /// an Id with no row also gives true.
        /// </summary>
        public bool Delete(BusinessAccount account)
        {
            DbParameter[] localParameters = new DbParameter[1];
            string sql = @"Delete from BusinessAccounts    Where        Id = @p_Id;";
            try
            {
                // The parameter is built from account.Id before the SQL CE step, so a null account
                // fails here and the error is logged and rethrown.
                localParameters[0] = _currentDb.CreateParameter("@p_Id", account.Id);

                if (_currentDb.DbType == DbTypes.SqlCe)
                {
                    ExtendableObjectDataProvider<BusinessAccount> dataProvider = new ExtendableObjectDataProvider<BusinessAccount>(_currentDb);
                    dataProvider.Delete(account);
                }

                _currentDb.ExecuteCommand(sql, localParameters);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Dispatches on isNew: true runs Insert, false runs Update, and both are keyed by the
        /// caller's account.Id. Returns true on success. A failure is logged inside Insert or
        /// Update and again here before being rethrown, so it appears twice in the log.
        /// </summary>
        public bool Save(BusinessAccount Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    Update(Entity);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        private void Insert(BusinessAccount account)
        {
            // Thirteen parameters, one for each column named in the statement. Id comes from the
            // caller rather than from the database, for example from GetNextFreeBusinessAccountId.
            DbParameter[] localParameters = new DbParameter[13];
            string sql = @"Insert into BusinessAccounts(   Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl )values(  @p_Id, @p_Description, @p_Name, @p_Type, @p_Balance, @p_MaxBalance, @p_WarningBalance, @p_Password, @p_UserPermissions, @p_AccountOwner, @p_CreditorSchemeId, @p_workingCapital, @p_CashierControl );";
            try
            {

                localParameters[0] = _currentDb.CreateParameter("@p_Id", account.Id);
                localParameters[1] = _currentDb.CreateParameter("@p_Description", account.Description);
                localParameters[2] = _currentDb.CreateParameter("@p_Name", account.Name);
                localParameters[3] = _currentDb.CreateParameter("@p_Balance", account.Balance);
                localParameters[4] = _currentDb.CreateParameter("@p_MaxBalance", account.MaxBalance);
                localParameters[5] = _currentDb.CreateParameter("@p_WarningBalance", account.WarningBalance);
                localParameters[6] = _currentDb.CreateParameter("@p_Type", account.Type);
                localParameters[7] = _currentDb.CreateParameter("@p_Password", account.Password);
                localParameters[8] = _currentDb.CreateParameter("@p_UserPermissions", account.UserPermissions);
                localParameters[9] = _currentDb.CreateParameter("@p_AccountOwner", account.AccountOwner);
                localParameters[10] = _currentDb.CreateParameter("@p_CreditorSchemeId", account.CreditorSchemeId);
                localParameters[11] = _currentDb.CreateParameter("@p_workingCapital", account.WorkingCapital);
                localParameters[12] = _currentDb.CreateParameter("@p_CashierControl", account.CashierControl);

                // On SQL CE, Save(account, false) is called on an ExtendableObjectDataProvider
                // before the INSERT runs. Update makes the same call before its UPDATE.
                if (_currentDb.DbType == DbTypes.SqlCe)
                {
                    ExtendableObjectDataProvider<BusinessAccount> dataProvider = new ExtendableObjectDataProvider<BusinessAccount>(_currentDb);
                    dataProvider.Save(account, false);
                }

                _currentDb.ExecuteCommand(sql, localParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        private void Update(BusinessAccount account)
        {
            DbParameter[] localParameters = new DbParameter[13];
            // Sets Id to the same value it searches by, so the Id never changes. An Id with no row
            // updates nothing, and the method still completes.
            string sql = @"Update BusinessAccounts    Set    Id = @p_Id, Description = @p_Description, Name = @p_Name, Type = @p_Type, Balance = @p_Balance, MaxBalance = @p_MaxBalance, WarningBalance = @p_WarningBalance, Password = @p_Password, UserPermissions = @p_UserPermissions, AccountOwner = @p_AccountOwner, CreditorSchemeId = @p_CreditorSchemeId, WorkingCapital = @p_workingCapital, CashierControl = @p_CashierControl    Where         Id = @p_Id;";
            try
            {
                localParameters[0] = _currentDb.CreateParameter("@p_Id", account.Id);
                localParameters[1] = _currentDb.CreateParameter("@p_Description", account.Description);
                localParameters[2] = _currentDb.CreateParameter("@p_Name", account.Name);
                localParameters[3] = _currentDb.CreateParameter("@p_Balance", account.Balance);
                localParameters[4] = _currentDb.CreateParameter("@p_MaxBalance", account.MaxBalance);
                localParameters[5] = _currentDb.CreateParameter("@p_WarningBalance", account.WarningBalance);
                localParameters[6] = _currentDb.CreateParameter("@p_Type", account.Type);
                localParameters[7] = _currentDb.CreateParameter("@p_Password", account.Password);
                localParameters[8] = _currentDb.CreateParameter("@p_UserPermissions", account.UserPermissions);
                localParameters[9] = _currentDb.CreateParameter("@p_AccountOwner", account.AccountOwner);
                localParameters[10] = _currentDb.CreateParameter("@p_CreditorSchemeId", account.CreditorSchemeId);
                localParameters[11] = _currentDb.CreateParameter("@p_workingCapital", account.WorkingCapital);
                localParameters[12] = _currentDb.CreateParameter("@p_CashierControl", account.CashierControl);

                if (_currentDb.DbType == DbTypes.SqlCe)
                {
                    ExtendableObjectDataProvider<BusinessAccount> dataProvider = new ExtendableObjectDataProvider<BusinessAccount>(_currentDb);
                    dataProvider.Save(account, false);
                }

                _currentDb.ExecuteCommand(sql, localParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Not supported: every call throws NotImplementedException.
        /// </summary>
        public void Fill(BusinessAccount Entity)
        {
            throw new NotImplementedException();
        }

        #endregion

        /// <summary>
        /// Builds the same account objects as GetAll, but into a non-generic ArrayList, and returns
        /// null when the table is null. The difference is that Password and UserPermissions are
        /// compared with the empty string, so an empty stored value is skipped here but copied by
        /// GetAll.
        /// </summary>
        public ArrayList DbSelectAll()
        {

            ArrayList accountList = new ArrayList();
            DataTable dataTable = new DataTable();
            string sql = @"Select Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl  From Businessaccounts  Order By Id ;";

            try
            {

                dataTable = _currentDb.GetDataTable(sql);

                if (dataTable != null)
                {

                    for (var x = 0; x < dataTable.Rows.Count; x++)
                    {
                        var account = new BusinessAccount();
                        account.Id = Convert.ToInt32(dataTable.Rows[x]["Id"].ToString());
                        if (dataTable.Rows[x]["Description"].ToString() != "")
                        {
                            account.Description = dataTable.Rows[x]["Description"].ToString();
                        }
                        if (dataTable.Rows[x]["Name"].ToString() != "")
                        {
                            account.Name = dataTable.Rows[x]["Name"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("Balance"))
                        {
                            account.Balance = StringUtils.StringToDecimal(dataTable.Rows[x]["Balance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("MaxBalance"))
                        {
                            account.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["MaxBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("WarningBalance"))
                        {
                            account.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["WarningBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("Type"))
                        {
                            account.Type = Convert.ToInt32(dataTable.Rows[x]["Type"].ToString());
                        }
                        if (dataTable.Rows[x]["Password"].ToString() != "")
                        {
                            account.Password = dataTable.Rows[x]["Password"].ToString();
                        }
                        if (dataTable.Rows[x]["UserPermissions"].ToString() != "")
                        {
                            account.UserPermissions = dataTable.Rows[x]["UserPermissions"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("AccountOwner"))
                        {
                            account.AccountOwner = Convert.ToInt32(dataTable.Rows[x]["AccountOwner"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CreditorSchemeId"))
                        {
                            account.CreditorSchemeId = dataTable.Rows[x]["CreditorSchemeId"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("WorkingCapital"))
                        {
                            account.WorkingCapital = StringUtils.StringToDecimal(dataTable.Rows[x]["WorkingCapital"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CashierControl"))
                        {
                            account.CashierControl = StringUtils.StringToBool(dataTable.Rows[x]["CashierControl"].ToString());
                        }

                        accountList.Add(account);
                    }

                    return accountList;

                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public List<BusinessAccount> BusinessAccountSelectAllByType(int type)
        {
            DataTable dataTable = new DataTable();
            DbParameter[] localParameters = new DbParameter[1];
            List<BusinessAccount> accountList = new List<BusinessAccount>();
            string sql = @"Select Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner, CreditorSchemeId, WorkingCapital, CashierControl  From Businessaccounts     Where        Type = @p_Id;";

            try
            {
                localParameters[0] = _currentDb.CreateParameter("@p_Id", type);
                dataTable = _currentDb.GetDataTable(sql, localParameters);

                if (dataTable != null)
                {

                    for (var x = 0; x < dataTable.Rows.Count; x++)
                    {
                        var account = new BusinessAccount();
                        account.Id = Convert.ToInt32(dataTable.Rows[x]["Id"].ToString());
                        if (dataTable.Rows[x]["Description"].ToString() != "")
                        {
                            account.Description = dataTable.Rows[x]["Description"].ToString();
                        }
                        if (dataTable.Rows[x]["Name"].ToString() != "")
                        {
                            account.Name = dataTable.Rows[x]["Name"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("Balance"))
                        {
                            account.Balance = StringUtils.StringToDecimal(dataTable.Rows[x]["Balance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("MaxBalance"))
                        {
                            account.MaxBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["MaxBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("WarningBalance"))
                        {
                            account.WarningBalance = StringUtils.StringToDecimal(dataTable.Rows[x]["WarningBalance"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("Type"))
                        {
                            account.Type = Convert.ToInt32(dataTable.Rows[x]["Type"].ToString());
                        }
                        if (dataTable.Rows[x]["Password"].ToString() != "")
                        {
                            account.Password = dataTable.Rows[x]["Password"].ToString();
                        }
                        if (dataTable.Rows[x]["UserPermissions"].ToString() != "")
                        {
                            account.UserPermissions = dataTable.Rows[x]["UserPermissions"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("AccountOwner"))
                        {
                            account.AccountOwner = Convert.ToInt32(dataTable.Rows[x]["AccountOwner"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CreditorSchemeId"))
                        {
                            account.CreditorSchemeId = dataTable.Rows[x]["CreditorSchemeId"].ToString();
                        }
                        if (!dataTable.Rows[x].IsNull("WorkingCapital"))
                        {
                            account.WorkingCapital = StringUtils.StringToDecimal(dataTable.Rows[x]["WorkingCapital"].ToString());
                        }
                        if (!dataTable.Rows[x].IsNull("CashierControl"))
                        {
                            account.CashierControl = StringUtils.StringToBool(dataTable.Rows[x]["CashierControl"].ToString());
                        }
                        accountList.Add(account);
                    }

                    return accountList;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Answers whether any ledger rows reference the account. Any failure, such as a null row
        /// or a conversion error, returns true without logging, so callers treat the account as in
        /// use rather than free.
        /// </summary>
        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                DbParameter[] localParameters = new DbParameter[1];
                localParameters[0] = _currentDb.CreateParameter("@p_accountId", creationAccountId);
                // The outer COUNT over the derived table tab yields one row with one value: the
                // number of ledger rows whose BusinessAccountId is this account.
                string sql = "select Count(Id) from ( select Id from BusinessAccountLedger where BusinessAccountId = @p_accountId ) as tab";
                DataRow dr = _currentDb.GetDataRow(sql, localParameters);
                // dr[0] holds that count. Reading it through ToString and Convert.ToInt32 accepts
                // whatever integer type the driver uses.
                int a = Convert.ToInt32(dr[0].ToString());
                if (a > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                return true;
            }
        }

        public int GetNextFreeBusinessAccountId()
        {
            // ifnull turns an empty table into 1; otherwise the result is the highest Id plus one.
            // For example, Ids 1, 2 and 7 yield 8, so gaps below the maximum are never reused.
            string sql = @"Select ifnull( Max(Id) + 1,1) From BusinessAccounts";
            try
            {
                DataRow dataRow = _currentDb.GetDataRow(sql);
                // 0 is returned only when no row comes back at all.
                if (dataRow != null)
                {
                    return Convert.ToInt32(dataRow[0].ToString());
                }
                else
                    return 0;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Same pattern as HasDocumentsAssociated, counting XconfigTerminals rows whose
        /// DefaultAccountId is this account. Failures here also answer true without logging.
        /// </summary>
        public bool HasConfigAssociated(int accountID)
        {
            try
            {
                DbParameter[] localParameters = new DbParameter[1];
                localParameters[0] = _currentDb.CreateParameter("@p_accountId", accountID);
                string sql = "select Count(Id) from ( select Id from XconfigTerminals where DefaultAccountId = @p_accountId ) as tab";
                DataRow dr = _currentDb.GetDataRow(sql, localParameters);
                int a = Convert.ToInt32(dr[0].ToString());
                if (a > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                return true;
            }

        }

        /// <summary>
        /// Counts bank receipts where the account appears as either BankAccount or
        /// EntityBankAccount, with one parameter serving both conditions. Unlike the ledger and
        /// terminal checks, a failure here is logged and rethrown rather than answered with true.
        /// </summary>
        public bool HasBankReceipts(int bankAccountId)
        {
            try
            {
                DbParameter[] localParameters;
                localParameters = new DbParameter[1];
                localParameters[0] = _currentDb.CreateParameter("@p_bankAccountId", bankAccountId);

                string sql = "SELECT COUNT(*) from bankreceipt where BankAccount = @p_bankAccountId OR EntityBankAccount = @p_bankAccountId";
                // Convert.ToInt32 turns the scalar object into an int whatever integer type the
                // driver returns for COUNT(*); a null reference would give 0.
                int a = Convert.ToInt32(_currentDb.ExecuteScalarCommand(sql, localParameters));

                if (a > 0)
                    return true;
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

    }
}
