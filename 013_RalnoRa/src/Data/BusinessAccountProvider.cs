/*
 * Reads, writes and deletes rows of the BusinessAccounts table through a DbUniversal connection,
 * turning each row into a BusinessAccount with GetBusinessAccountByDataRow. Every read starts from
 * the shared SELECT text and appends a WHERE clause, an ORDER BY or an alias, and values are bound
 * as named parameters. Save sends the entity to Insert or Update, which share one parameter set
 * from CreateDbParameters. For one database type, Insert, Update and Delete also call
 * ExtendableObjectDataProvider before the main command runs. The Has* methods report whether
 * ledger, configuration or bank receipt rows refer to an account. Errors are logged and rethrown,
 * except in HasDocumentsAssociated, which returns true instead.
 */
#region libs

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Data;
using System.Data.Common;
using Dapper;
using Dapper.Contrib.Extensions;
using MySqlConnector;
using Mono.Data.Sqlite;
using Npgsql;
using Org.BouncyCastle.Crypto.Digests;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.Data
{
    /// <summary>
    /// Implements the provider contract twice: once keyed by int and once keyed by string, where
    /// the string key is parsed and passed to the int overload.
    /// </summary>
    public class BusinessAccountProvider : IEntityProvider<BusinessAccount>, IEntityProvider<BusinessAccount, string>
    {
        /// <summary>
        /// Connection wrapper used by every query and command; it is set once in a constructor and
        /// never replaced.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Ends at the table name with no clause or semicolon, so callers can append a WHERE, an
        /// ORDER BY or a table alias directly.
        /// </summary>
        private string SelectBusinessAccountQuery => @"
            SELECT * FROM BusinessAccounts
        ";

        #region Construtor

        public BusinessAccountProvider()
        {
            // Captures Db.CurrentDatabase when the object is built; if that property later points
            // to another database, this instance keeps using the one it captured.
            _currentDb = Db.CurrentDatabase;
        }

        public BusinessAccountProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public BusinessAccount Get(string KeyId)
        {
            // A key that does not parse as an int, such as "abc" or an empty string, returns null
            // without touching the database; "42" becomes Get(42).
            if (int.TryParse(KeyId, out int accountId)) return Get(accountId);
            return null;
        }

        #endregion

        #region Métodos de Consulta

        public BusinessAccount Get(int accountId)
        {
            DbParameter[] parms = new DbParameter[1];

            DataRow dr;

            var query = SelectBusinessAccountQuery
                        + " WHERE Id = @p_id";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", accountId);
                // A null row means no account has this Id, and the method then returns null.
                dr = _currentDb.GetDataRow(query, parms);

                if (dr != null)
                {
                    var account = GetBusinessAccountByDataRow(dr);
                    // Replaces the Id read by the mapper with the requested value, so the returned
                    // object always carries the id the caller asked for.
                    account.Id = accountId;
                    return account;
                }

                return null;
            }
            catch (System.Exception ex)
            {
                // The exception is logged and rethrown with "throw;", so callers get the original
                // exception and stack trace.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Obtém uma conta com base no seu ID e no tipo
        /// O uso desta sobrecarga releva de uma segurança extra uma vez que evita qualquer ambiguidade entre ids de diferentes tipos de conta
        /// </summary>
        /// <param name="accountId"></param>
        /// <param name="accountType"></param>
        /// <returns></returns>
        public BusinessAccount Get(int accountId, int accountType)
        {
            DbParameter[] parms = new DbParameter[2];

            DataRow dr;

            // Both Id and Type must match, so asking for an existing id with the wrong type
            // returns null instead of an account of another kind.
            var query = SelectBusinessAccountQuery
                        + " WHERE Id = @p_id AND Type = @p_type";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", accountId);
                parms[1] = _currentDb.CreateParameter("@p_type", accountType);
                dr = _currentDb.GetDataRow(query, parms);

                if (dr != null)
                {
                    var account = GetBusinessAccountByDataRow(dr);
                    account.Id = accountId;
                    return account;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<BusinessAccount> GetAll()
        {
            BusinessAccount businessAccount;

            var businessAccounts = new List<BusinessAccount>();

            // Rows come back in ascending Id order, and the returned list keeps that order.
            var query = SelectBusinessAccountQuery
                        + " Order By Id;";

            try
            {
                var dt = _currentDb.GetDataTable(query);
                // A null table makes the method return null rather than an empty list, so callers
                // must handle both null and an empty result.
                if (dt != null)
                {
                    foreach (DataRow currentRow in dt.Rows)
                    {
                        businessAccount = GetBusinessAccountByDataRow(currentRow);
                        // Sets Id again from the raw column text after mapping, so the value used
                        // is the stored one.
                        businessAccount.Id = Convert.ToInt32(currentRow["Id"].ToString());

                        // DBNull.ToString() gives an empty string, so Description and Name are
                        // copied again only when the column holds non-empty text; otherwise the
                        // mapper's value stays.
                        if (currentRow["Description"].ToString() != "")
                            businessAccount.Description = currentRow["Description"].ToString();

                        if (currentRow["Name"].ToString() != "")
                            businessAccount.Name = currentRow["Name"].ToString();

                        businessAccounts.Add(businessAccount);
                    }

                    return businessAccounts;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Obtém as contas do tipo caixa que estão habilitadas para o Offline e ainda não têm uma configuração de terminal associada
        /// </summary>
        /// <returns></returns>
        public List<BusinessAccount> GetAvailableOfflineCashiers()
        {
            // The alias b, appended to the base query, lets the correlated subquery compare b.Id
            // with OfflineDefaultAccountId. Only rows with Type 1 and Offline 1 that no
            // xconfigterminals row names as its offline default are returned.
            var query = $@"{SelectBusinessAccountQuery} b
                            WHERE Type = 1 
                                AND Offline = 1 
                                AND NOT EXISTS (
                                    SELECT 1 FROM xconfigterminals
                                    WHERE b.Id = OfflineDefaultAccountId
                                );";

            var accounts = new List<BusinessAccount>();

            try
            {
                var dt = _currentDb.GetDataTable(query);

                // Unlike GetAll, a null table here gives an empty list.
                if (dt == null) return new List<BusinessAccount>();

                foreach (DataRow row in dt.Rows)
                {
                    // No Id or text columns are re-read here, so every field comes only from
                    // GetBusinessAccountByDataRow.
                    accounts.Add(GetBusinessAccountByDataRow(row));
                }

                return accounts;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion

        #region Métodos de Eliminação

        public bool Delete(BusinessAccount account)
        {
            DbParameter[] parms = new DbParameter[1];

            var query = "Delete from BusinessAccounts " +
                "   Where        Id = @p_id;";

            try
            {
                // Only account.Id is used; a null account throws inside the try, and that
                // exception is logged and rethrown.
                parms[0] = _currentDb.CreateParameter("@p_id", account.Id);

                // For this database type, the extension data is deleted first, and if that call
                // throws, the account row is not deleted.
                if (_currentDb.DbType == DbTypes.CubeCommerceDB)
                    new ExtendableObjectDataProvider<BusinessAccount>(_currentDb).Delete(account);

                _currentDb.ExecuteCommand(query, parms);
                // Returns true whether or not any row matched the Id; a failure shows up only as
                // an exception.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        #endregion

        #region Métodos de Gravação

        public bool Save(BusinessAccount Entity, bool isNew)
        {
            try
            {
                // The caller's flag alone picks INSERT or UPDATE; nothing here checks whether the
                // Id already exists.
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private void Insert(BusinessAccount account)
        {
            // The Id is written explicitly and is not generated by the database;
            // GetNextFreeBusinessAccountId gives one candidate value for it.
            const string query = @"
                INSERT INTO BusinessAccounts 
                (
                    Id, Description, Name, Type, Balance, MaxBalance, WarningBalance, Password, UserPermissions, AccountOwner,
                    CreditorSchemeId, WorkingCapital, CashierControl, DailySession, Offline, IsCashierBlocked
                )
                VALUES
                (
                    @p_id, @p_description, @p_name, @p_type, @p_balance, @p_maxBalance, @p_warningBalance, @p_password, @p_userPermissions, 
                    @p_accountOwner, @p_creditorSchemeId, @p_workingCapital, @p_cashierControl, @p_dailySession, @p_offline, @p_isCashierBlocked
                );
            ";

            // The extension provider is called with false on both the insert and the update path,
            // always before the main row command.
            if (_currentDb.DbType == DbTypes.CubeCommerceDB)
                new ExtendableObjectDataProvider<BusinessAccount>(_currentDb).Save(account, false);

            // Parameters are bound by name, so the order in CreateDbParameters does not need to
            // match the column order of this INSERT.
            _currentDb.ExecuteCommand(query, CreateDbParameters(account));
        }

        private void Update(BusinessAccount account)
        {
            // SET assigns Id from the same @p_id used in WHERE, so an update rewrites Id with its
            // current value and cannot change an account's id.
            const string query = @"
                UPDATE BusinessAccounts
                SET 
                    Id = @p_id,
                    Description = @p_description, 
                    Name = @p_name, 
                    Type = @p_type, 
                    Balance = @p_balance, 
                    MaxBalance = @p_maxBalance, 
                    WarningBalance = @p_warningBalance, 
                    Password = @p_password, 
                    UserPermissions = @p_userPermissions, 
                    AccountOwner = @p_accountOwner, 
                    CreditorSchemeId = @p_creditorSchemeId, 
                    WorkingCapital = @p_workingCapital, 
                    CashierControl = @p_cashierControl,
                    DailySession = @p_dailySession,
                    Offline = @p_offline,
                    IsCashierBlocked = @p_isCashierBlocked
                WHERE Id = @p_id;
            ";

            if (_currentDb.DbType == DbTypes.CubeCommerceDB)
                new ExtendableObjectDataProvider<BusinessAccount>(_currentDb).Save(account, false);

            // If no row has this Id, the UPDATE matches nothing; this method does not check how
            // many rows were affected.
            _currentDb.ExecuteCommand(query, CreateDbParameters(account));
        }

        #endregion

        #region Métodos Não Implementados

        public void Fill(BusinessAccount Entity)
        {
            // Fill is not supported and always throws, so callers must load accounts through Get
            // or the list methods.
            throw new NotSupportedException();
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Does the same query and row handling as GetAll but returns an untyped ArrayList, again
        /// null when no table comes back.
        /// </summary>
        public ArrayList DbSelectAll()
        {
            var businessAccounts = new ArrayList();

            BusinessAccount businessAccount;

            var query = SelectBusinessAccountQuery
                + " Order By Id;";

            try
            {
                var dt = _currentDb.GetDataTable(query);
                if (dt != null)
                {
                    foreach (DataRow currentRow in dt.Rows)
                    {
                        businessAccount = GetBusinessAccountByDataRow(currentRow);
                        businessAccount.Id = Convert.ToInt32(currentRow["Id"].ToString());

                        if (currentRow["Description"].ToString() != "")
                            businessAccount.Description = currentRow["Description"].ToString();

                        if (currentRow["Name"].ToString() != "")
                            businessAccount.Name = currentRow["Name"].ToString();

                        businessAccounts.Add(businessAccount);
                    }

                    return businessAccounts;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<BusinessAccount> BusinessAccountSelectAllByType(int type)
        {
            DbParameter[] parms = new DbParameter[1];

            BusinessAccount businessAccount;

            var businessAccounts = new List<BusinessAccount>();

            // The parameter is named @p_id but holds the account type, and it filters on Type.
            var query = SelectBusinessAccountQuery
                + " WHERE Type = @p_id;";

            try
            {
                parms[0] = _currentDb.CreateParameter("@p_id", type);

                var dt = _currentDb.GetDataTable(query, parms);

                if (dt != null)
                {
                    foreach (DataRow currentRow in dt.Rows)
                    {
                        businessAccount = GetBusinessAccountByDataRow(currentRow);

                        businessAccount.Id = Convert.ToInt32(currentRow["Id"].ToString());

                        if (currentRow["Description"].ToString() != "")
                            businessAccount.Description = currentRow["Description"].ToString();

                        if (currentRow["Name"].ToString() != "")
                            businessAccount.Name = currentRow["Name"].ToString();

                        businessAccounts.Add(businessAccount);
                    }

                    return businessAccounts;
                }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool HasDocumentsAssociated(int creationAccountId)
        {
            try
            {
                DbParameter[] parms = new DbParameter[1];
                parms[0] = _currentDb.CreateParameter("@p_accountId", creationAccountId);

                // Counts ledger rows that reference the account; any count above zero means the
                // account has documents.
                var query = "select Count(Id) from ( select Id from BusinessAccountLedger where BusinessAccountId = @p_accountId ) as tab";

                // Indexes the returned row directly, so a null row throws and falls into the catch
                // below.
                int count = Convert.ToInt32(_currentDb.GetDataRow(query, parms)[0].ToString());
                if (count > 0) return true;

                return false;
            }
            catch (Exception)
            {
                // Any failure, including a missing row, returns true, so callers treat the account
                // as having documents; this exception is not logged.
                return true;
            }

        }

        public int GetNextFreeBusinessAccountId()
        {
            DataRow dr;

            // When the table is empty, Max(Id) is NULL, NULL + 1 is NULL, and ifnull yields 1.
            // With ids 1, 2 and 7 the result is 8, so gaps are not reused.
            var query =
                "Select ifnull( Max(Id) + 1,1) From BusinessAccounts";
            try
            {
                dr = _currentDb.GetDataRow(query);
                if (dr != null)
                    return Convert.ToInt32(dr[0].ToString());

                // Returns 0 only when no row comes back at all.
                return 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool HasConfigAssociated(int accountID)
        {
            // Each entry pairs a table with a condition. Both are fixed strings placed into the
            // SQL text, while the account id is always a bound parameter.
            var tablesToCheck = new List<(string TableName, string Condition)>
            {
                ("xconfigterminals", "DefaultAccountId = @accountId OR OfflineDefaultAccountId = @accountId"),
                ("users", "DefaultAccountId = @accountId"),
                ("xconfigpaymenttypes", "BusinessAccountId = @accountId OR CashierAccountId = @accountId")
            };

            // One parameter array is reused for all three queries, and every @accountId in a
            // condition binds to this single value.
            var parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@accountId", accountID)
            };

            try
            {
                // Tables are checked in list order, and the first match returns true without
                // querying the remaining tables.
                foreach (var (tableName, condition) in tablesToCheck)
                {
                    var query = $@"
                        SELECT EXISTS (
                            SELECT 1 FROM {tableName}
                            WHERE { condition }
                        );
                    ";

                    // DbUtil.GetBoolean turns the scalar returned by SELECT EXISTS into a bool.
                    if (DbUtil.GetBoolean(_currentDb.ExecuteScalarCommand(query, parameters)))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool HasBankReceipts(int bankAccountId)
        {
            try
            {
                DbParameter[] parms = new DbParameter[1];

                parms[0] = _currentDb.CreateParameter("@p_bankAccountId", bankAccountId);

                // Counts receipts where the account appears either as BankAccount or as
                // EntityBankAccount.
                var query = "SELECT COUNT(*) from bankreceipt where BankAccount = @p_bankAccountId OR EntityBankAccount = @p_bankAccountId";

                // True when at least one receipt refers to the account; errors are logged and
                // rethrown.
                return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, parms)) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }

        }

        #endregion

        #region
        /// <summary>
        /// Builds all sixteen named parameters used by both the INSERT and the UPDATE, so a column
        /// added to either statement needs a matching entry here.
        /// </summary>
        private IDbDataParameter[] CreateDbParameters(BusinessAccount account)
        {
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", account.Id),
                _currentDb.CreateParameter("@p_description", account.Description),
                _currentDb.CreateParameter("@p_name", account.Name),
                _currentDb.CreateParameter("@p_balance", account.Balance),
                _currentDb.CreateParameter("@p_maxBalance", account.MaxBalance),
                _currentDb.CreateParameter("@p_warningBalance", account.WarningBalance),
                _currentDb.CreateParameter("@p_type", account.Type),
                _currentDb.CreateParameter("@p_password", account.Password),
                _currentDb.CreateParameter("@p_userPermissions", account.UserPermissions),
                _currentDb.CreateParameter("@p_accountOwner", account.AccountOwner),
                _currentDb.CreateParameter("@p_creditorSchemeId", account.CreditorSchemeId),
                _currentDb.CreateParameter("@p_workingCapital", account.WorkingCapital),
                _currentDb.CreateParameter("@p_cashierControl", account.CashierControl),
                _currentDb.CreateParameter("@p_dailySession", account.DailySession),
                _currentDb.CreateParameter("@p_offline", account.Offline),
                _currentDb.CreateParameter("@p_isCashierBlocked", account.IsCashierBlocked)
            };
        }

        /// <summary>
        /// Maps each column by name with a typed GetValueOrFallback call; GetAll, DbSelectAll and
        /// BusinessAccountSelectAllByType then overwrite Id, Description and Name from the raw row.
        /// </summary>
        private BusinessAccount GetBusinessAccountByDataRow(DataRow dr)
        {
            return new BusinessAccount
            {
                Id = dr.GetValueOrFallback<int>("Id"),
                Description = dr.GetValueOrFallback<string>("Description"),
                Name = dr.GetValueOrFallback<string>("Name"),
                Balance = dr.GetValueOrFallback<decimal>("Balance"),
                MaxBalance = dr.GetValueOrFallback<decimal>("MaxBalance"),
                WarningBalance = dr.GetValueOrFallback<decimal>("WarningBalance"),
                Type = dr.GetValueOrFallback<int>("Type"),
                Password = dr.GetValueOrFallback<string>("Password"),
                UserPermissions = dr.GetValueOrFallback<string>("UserPermissions"),
                AccountOwner = dr.GetValueOrFallback<int>("AccountOwner"),
                CreditorSchemeId = dr.GetValueOrFallback<string>("CreditorSchemeId"),
                WorkingCapital = dr.GetValueOrFallback<decimal>("WorkingCapital"),
                CashierControl = dr.GetValueOrFallback<int>("CashierControl"),
                DailySession = dr.GetValueOrFallback<bool>("DailySession"),
                Offline = dr.GetValueOrFallback<bool>("Offline"),
                IsCashierBlocked = dr.GetValueOrFallback<bool>("IsCashierBlocked")
            };
        }

        #endregion
    }
}
