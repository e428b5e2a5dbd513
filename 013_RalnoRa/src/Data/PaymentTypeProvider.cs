/*
 * Reads and writes payment-type rows in the XConfigPaymentTypes table through a DbUniversal handle
 * fixed when the provider is built. Every read builds one shared SELECT in
 * GetPaymentTypeSelectQuery, which normalises many columns to integers per database type, and
 * GetFromDataRow maps each resulting row to a PaymentTypeBE. Writes enter through Save, which
 * picks Insert or Update, and both bind the same parameter set from CreateDatabaseParameters. On
 * PostgreSQL, Insert, Update and Delete first call ExtendableObjectDataProvider for the same
 * entity. Most methods log failures with Utils.Log.Write and rethrow, but GetAllPaymentsTypes
 * returns null and HasDocumentsAssociated returns false instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class PaymentTypeProvider : IEntityProvider<PaymentTypeBE>, IEntityProvider<PaymentTypeBE, string>
    {
        #region Constructors
        /// <summary>
        /// Database handle used by every query in this provider; assigned once by a constructor and
        /// never replaced.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to whatever Db.CurrentDatabase holds at construction time; later changes to that
        /// global do not affect this instance.
        /// </summary>
        public PaymentTypeProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets a caller supply a specific DbUniversal instead of the global current database.
        /// </summary>
        public PaymentTypeProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        #endregion

        #region Interface IEntityProvider<PaymentTypeBE> Implementation

        /// <summary>
        /// Looks up one payment type by its numeric Id; when the query yields no row,
        /// GetFromDataRow turns the null row into a null result.
        /// </summary>
        public PaymentTypeBE Get(int paymentTypeId)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            // The where clause is pasted verbatim after the table name, so it carries its own
            // leading spaces and keyword.
            string query = GetPaymentTypeSelectQuery(whereClause: "    Where Id = @p_id");

            try
            {
                parameters.Add(_currentDb.CreateParameter("@p_id", paymentTypeId));
                DataRow dataRow = _currentDb.GetDataRow(query, parameters.ToArray());
                return GetFromDataRow(dataRow);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw;
            }
        }

        /// <summary>
        /// Get Payment Type By its Id given as text
        /// </summary>
        /// <param Name="KeyId"></param>
        /// <returns></returns>
        public PaymentTypeBE Get(string KeyId)
        {
            // Non-numeric keys return null without touching the database, e.g. "abc" gives null
            // while "12" becomes Get(12).
            int paymentTypeId = 0;
            if (!int.TryParse(KeyId, out paymentTypeId))
            {
                return null;
            }

            return Get(paymentTypeId);
        }

        /// <summary>
        /// Get Payment Type list
        /// </summary>
        /// <returns>Payment Type list</returns>
        public List<PaymentTypeBE> GetAll()
        {
            // Returns every payment type ordered by Id, as produced by GetAllPaymentsTypes.
            try
            {
                DataTable dt = GetAllPaymentsTypes();

                return GetPaymentTypesListFromDataTable(dt);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw;
            }
        }

        /// <summary>
        /// Returns (synced, not synced) counts: Item1 counts rows whose SyncStamp equals
        /// CloudSyncStamp, Item2 rows where they differ or CloudSyncStamp is null. A row with a
        /// null SyncStamp and a non-null CloudSyncStamp makes both comparisons null, so it falls
        /// into neither count.
        /// </summary>
        public Tuple<int, int> GetCloudSyncStatus()
        {
            var cmd = @"select
                sum(case when SyncStamp = CloudSyncStamp THEN 1 ELSE 0 END) AS Sync,
                sum(case when SyncStamp != CloudSyncStamp or cloudsyncstamp is null THEN 1 ELSE 0 END) as NotSync
            from xconfigpaymenttypes;";

            var dr = _currentDb.GetDataRow(cmd);
            // SUM over an empty table yields NULL rather than 0, which is why each column is
            // null-checked; an empty table gives (0, 0).
            if (dr != null)
                return new Tuple<int, int>(
                    (dr.IsNull("Sync")) ? 0 : Convert.ToInt32(dr["Sync"].ToString()),
                    (dr.IsNull("NotSync")) ? 0 : Convert.ToInt32(dr["NotSync"].ToString()));
            else
                return new Tuple<int, int>(0, 0);

        }

        /// <summary>
        /// Filters by the enum's integer value against the PaymentGroup column; results keep the
        /// ORDER BY Id added by GetAllPaymentsTypes.
        /// </summary>
        public List<PaymentTypeBE> GetPaymentTypesByGroup(Utils.PaymentTypeGroup ptg)
        {
            try
            {
                DbParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_paymentGroup", (int) ptg)
                };

                string whereClause = " WHERE PaymentGroup = @p_paymentGroup";

                // The parameter array must define every placeholder used in the where clause.
                DataTable dt = GetAllPaymentsTypes(whereClause, parameters);

                return GetPaymentTypesListFromDataTable(dt);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw;
            }
        }

        /// <summary>
        /// Delete Payment Type
        /// </summary>
        /// <param Name="paymentType"></param>
        /// <returns>true if delete succesfully otherwise false</returns>
        public bool Delete(PaymentTypeBE paymentType)
        {
            // Deletes one payment type by the entity's Id; a null entity makes the Id access
            // throw, which is logged and rethrown like any other failure.
            DbParameter[] parameters = new DbParameter[1];

            string query = @"Delete from XConfigPaymentTypes    Where        Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", paymentType.Id);

                // On PostgreSQL the entity's extendable-object data is removed before the
                // payment-type row itself; other database types skip this step.
                if (_currentDb.DbType == DbTypes.PostgreSQL)
                    new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb).Delete(paymentType);

                // Returns true whenever the command completes, regardless of how many rows were
                // removed.
                _currentDb.ExecuteCommand(query, parameters);
                return true;
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// isNew selects Insert or Update; the method returns true or throws, never false.
        /// </summary>
        public bool Save(PaymentTypeBE Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity); ;

                return true;
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// Insert Payment Type into the database.
        /// </summary>
        /// <param Name="paymentType">Payment Type to insert.</param>
        private void Insert(PaymentTypeBE paymentType)
        {
            // Id is written explicitly, so the caller must supply a fresh value, for example one
            // from GetNextSugestedId.
            string query = @"INSERT INTO XConfigPaymentTypes (
    Id,
    Description,
    RequiresExchange,
    SendToCheckingAccount,
    SyncStamp,
    PaymentMechanism,
    PaymentGroup,
    BusinessAccountId,
    VisibleDelivery,
    CurrencyId,
    SortOrder,
    CashierAccountId,
    ImageName,
    IssueDirectDebit,
    Inactive,
    GenerateMBReference,
    BrPaymentTypeId,
    BrPaymentTypeProviderId,
    BrPaymentTypeDescription,
    VisibleOnXDOrders
)
VALUES (
    @p_id,
    @p_description,
    @p_requiresExchange,
    @p_sendToCheckingAccount,
    @p_syncStamp,
    @p_paymentMechanism,
    @p_group,
    @p_businessAccountId,
    @p_visibleDelivery,
    @p_currencyId,
    @p_sortOrder,
    @p_cashierAccountId,
    @p_imageName,
    @p_issueDirectDebit,
    @p_inactive,
    @p_generateMBReference,
    @p_brPaymentTypeId,
    @p_brPaymentTypeProviderId,
    @p_brPaymentTypeDescription,
    @p_visibleOnXDOrders
);";

            try
            {
                // The second argument to ExtendableObjectDataProvider.Save is false here and in
                // Update alike.
                if (_currentDb.DbType == DbTypes.PostgreSQL)
                    new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb).Save(paymentType, false);

                // Placeholder names in the INSERT must match those produced by
                // CreateDatabaseParameters.
                _currentDb.ExecuteCommand(query, CreateDatabaseParameters(paymentType));
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// Update a Payment Type in the database
        /// </summary>
        /// <param Name="paymentType">Payment Type to update</param>
        private void Update(PaymentTypeBE paymentType)
        {
            // Rewrites every column except Id for the row matching the entity's Id; the
            // affected-row count is not checked, so an unknown Id still returns normally.
            string query = @"UPDATE XConfigPaymentTypes
SET 
    Description = @p_description,
    RequiresExchange = @p_requiresExchange,
    SendToCheckingAccount = @p_sendToCheckingAccount,
    PaymentGroup = @p_group,
    SyncStamp = @p_syncStamp,
    PaymentMechanism = @p_paymentMechanism,
    BusinessAccountId = @p_businessAccountId,
    VisibleDelivery = @p_visibleDelivery,
    CurrencyId = @p_currencyId,
    SortOrder = @p_sortOrder,
    CashierAccountId = @p_cashierAccountId,
    ImageName = @p_imageName,
    IssueDirectDebit = @p_issueDirectDebit,
    Inactive = @p_inactive,
    GenerateMBReference = @p_generateMBReference,
    BrPaymentTypeId = @p_brPaymentTypeId,
    BrPaymentTypeProviderId = @p_brPaymentTypeProviderId,
    BrPaymentTypeDescription = @p_brPaymentTypeDescription,
    VisibleOnXDOrders = @p_visibleOnXDOrders
WHERE 
    Id = @p_id;";


            try
            {
                if (_currentDb.DbType == DbTypes.PostgreSQL)
                    new ExtendableObjectDataProvider<PaymentTypeBE>(_currentDb).Save(paymentType, false);

                _currentDb.ExecuteCommand(query, CreateDatabaseParameters(paymentType));
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// Builds one parameter per table column, shared by Insert and Update; SyncStamp is taken
        /// from DateTime.Now at call time rather than from the entity, so every save stamps the
        /// current local time. Adding a column means adding it here and to both statements.
        /// </summary>
        private IDbDataParameter[] CreateDatabaseParameters(PaymentTypeBE paymentType)
        {
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", paymentType.Id),
                _currentDb.CreateParameter("@p_description", paymentType.Description),
                _currentDb.CreateParameter("@p_requiresExchange", paymentType.RequiresExchange),
                _currentDb.CreateParameter("@p_sendToCheckingAccount", paymentType.SendToCheckingAccount),
                _currentDb.CreateParameter("@p_syncStamp", DateTime.Now),
                _currentDb.CreateParameter("@p_paymentMechanism", paymentType.PaymentMechanism),
                _currentDb.CreateParameter("@p_group", paymentType.Group),
                _currentDb.CreateParameter("@p_businessAccountId", paymentType.BusinessAccountId),
                _currentDb.CreateParameter("@p_visibleDelivery", paymentType.VisibleDelivery),
                _currentDb.CreateParameter("@p_currencyId", paymentType.CurrencyId),
                _currentDb.CreateParameter("@p_sortOrder", paymentType.SortOrder),
                _currentDb.CreateParameter("@p_cashierAccountId", paymentType.CashierAccountId),
                _currentDb.CreateParameter("@p_imageName", paymentType.ImageName),
                _currentDb.CreateParameter("@p_issueDirectDebit", paymentType.IssueDirectDebit),
                _currentDb.CreateParameter("@p_inactive", paymentType.Inactive),
                _currentDb.CreateParameter("@p_generateMBReference", paymentType.GenerateMBReference),
                _currentDb.CreateParameter("@p_brPaymentTypeId", paymentType.BrPaymentTypeId),
                _currentDb.CreateParameter("@p_brPaymentTypeProviderId", paymentType.BrPaymentTypeProviderId),
                _currentDb.CreateParameter("@p_brPaymentTypeDescription", paymentType.BrPaymentTypeDescription),
                _currentDb.CreateParameter("@p_visibleOnXDOrders", paymentType.VisibleOnXDOrders)
            };
        }

        /// <summary>
        /// Filling an existing entity is not supported by this provider.
        /// </summary>
        public void Fill(PaymentTypeBE Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns true when the payment-type Id is referenced in any of the five document and
        /// payment tables; the ORed EXISTS checks stop at the first match. Any error is logged and
        /// reported as false, so a failed query reads the same as "no documents".
        /// </summary>
        public bool HasDocumentsAssociated(int paymentTypeId)
        {
            try
            {
                string query = @"
                    SELECT 
                        EXISTS (SELECT 1 FROM DocumentsHeaders WHERE PaymentType = @p_paymentTypeId LIMIT 1) 
                        OR EXISTS (SELECT 1 FROM docheaderscanceled WHERE PaymentType = @p_paymentTypeId LIMIT 1)
                        OR EXISTS (SELECT 1 FROM receiptspaymentdetails WHERE PaymentTypeId = @p_paymentTypeId LIMIT 1)
                        OR EXISTS (SELECT 1 FROM docheadersmanual WHERE PaymentType = @p_paymentTypeId LIMIT 1)
                        OR EXISTS (SELECT 1 FROM InvoicePaymentDetails WHERE PaymentTypeId = @p_paymentTypeId LIMIT 1)";

                IDbDataParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_paymentTypeId", paymentTypeId)
                };

                object result = _currentDb.ExecuteScalarCommand(query, parameters);
                // DbUtil.GetBoolean converts the scalar returned by the database into a bool.
                return DbUtil.GetBoolean(result);
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Suggests the highest Id plus one: a table whose max Id is 7 gives 8, an empty table
        /// gives 0 + 1 = 1. Nothing is reserved, and 0 is returned only when no row comes back.
        /// </summary>
        public int GetNextSugestedId()
        {
            const string sql = @"select ifnull(max(id),0) + 1 as Id from XConfigPaymentTypes";

            var dr = _currentDb.GetDataRow(sql);

            if (dr != null)
                return Convert.ToInt32(dr[0].ToString());
            else
                return 0;
        }

        /// <summary>
        /// Resolves the mechanism from the in-memory Utils.GlobalVars.GlobalListPaymentType, not
        /// the database. The first entry with a matching Id returns its mechanism, or
        /// PaymentMechanism.NU as text when that is empty; when no entry matches,
        /// PaymentMechanism.OU as text is returned.
        /// </summary>
        public string GetPaymentMechanism(int paymentTypeId)
        {
            for (int i = 0; i < Utils.GlobalVars.GlobalListPaymentType.Count; i++)
            {
                if (paymentTypeId == Utils.GlobalVars.GlobalListPaymentType[i].Id)
                {
                    if (!String.IsNullOrEmpty(Utils.GlobalVars.GlobalListPaymentType[i].PaymentMechanism))
                    {
                        return Utils.GlobalVars.GlobalListPaymentType[i].PaymentMechanism;
                    }
                    else
                    {
                        return Utils.PaymentMechanism.NU.ToString();
                    }
                }
            }

            return Utils.PaymentMechanism.OU.ToString();
        }


        /// <summary>
        /// Insert a Payment Type into the database, or update its description if it exists
        /// </summary>
        /// <param Name="paymentBE">Payment Type to insert or update</param>
        /// <returns>Affected rows</returns>
        public int InsertOrUpdate(PaymentTypeBE paymentBE)
        {
            // Inserts the payment type or, if its Id already exists, updates only its Description;
            // returns the affected-row count from ExecuteCommand. The Id and the two flags are
            // written into the SQL text, e.g. Id 5 with RequiresExchange true and
            // SendToCheckingAccount false produces values (5,@p_description,1,0).
            string sql;
            string sqlTest;
            int result;
            try
            {
                sql = "";
                sqlTest = " SELECT Id FROM XConfigPaymentTypes WHERE Id = " + paymentBE.Id;

                // Existence is decided by whether the Id query returns any row at all.
                if (_currentDb.GetDataRow(sqlTest) != null)
                    sql = " UPDATE XConfigPaymentTypes SET  Description = @p_description WHERE Id = " + paymentBE.Id;
                else
                    sql = " INSERT INTO XConfigPaymentTypes  (Id, Description, RequiresExchange, SendToCheckingAccount)"
                        + "  values (" + paymentBE.Id + ",@p_description," + ((paymentBE.RequiresExchange) ? '1' : '0') + "," + ((paymentBE.SendToCheckingAccount) ? "1" : "0") + ")";

                // A null Description is stored as an empty string in both the insert and update
                // paths.
                IDbDataParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_description", paymentBE.Description ?? string.Empty)
                };

                result = _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
            return result;
        }

        /// <summary>
        /// Same rows as GetAll in a non-generic ArrayList; returns null when GetAllPaymentsTypes
        /// returned null after a logged error.
        /// </summary>
        public System.Collections.ArrayList GetArrayList()
        {
            try
            {
                ArrayList paymentTypeArrayList = new ArrayList();

                DataTable dataTable = new DataTable();
                dataTable = GetAllPaymentsTypes();

                if (dataTable != null)
                {
                    foreach (DataRow dr in dataTable.Rows)
                    {
                        PaymentTypeBE paymentType = GetFromDataRow(dr);
                        paymentTypeArrayList.Add(paymentType);
                    }
                    return paymentTypeArrayList;
                }
                else
                    return null;
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw Ex;
            }
        }

        /// <summary>
        /// Looks up a payment type by mechanism code; the query has no ORDER BY, and a missing row
        /// yields null through GetFromDataRow.
        /// </summary>
        public PaymentTypeBE GetByPaymentMechanism(string paymentMechanism)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();
            string query = GetPaymentTypeSelectQuery(whereClause: "    Where PaymentMechanism = @p_paymentMechanism");

            try
            {
                parameters.Add(_currentDb.CreateParameter("@p_paymentMechanism", paymentMechanism));
                DataRow dataRow = _currentDb.GetDataRow(query, parameters.ToArray());
                return GetFromDataRow(dataRow);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                throw;
            }
        }
        #endregion

        #region Support Methods
        /// <summary>
        /// Maps one SELECT row to an entity, or returns null for a null row. Integer flag columns
        /// become bools by comparison with 0 (e.g. 2 is true), PaymentGroup fills Group, and absent
        /// values fall back to 0, empty string, DateTime.MinValue or false.
        /// </summary>
        internal PaymentTypeBE GetFromDataRow(DataRow dr)
        {
            if (dr == null)
                return null;

            // Use SystemDataExtensions for safe extraction with type conversion
            var pe = new PaymentTypeBE
            {
                Id = dr.GetValueOrFallback<int>("Id", 0),
                Description = dr.GetValueOrFallback<string>("Description", string.Empty),
                RequiresExchange = dr.GetValueOrFallback<int>("RequiresExchange", 0) != 0,
                SendToCheckingAccount = dr.GetValueOrFallback<int>("SendToCheckingAccount", 0) != 0,
                SyncStamp = dr.GetValueOrFallback<DateTime>("SyncStamp", DateTime.MinValue),
                Group = dr.GetValueOrFallback<int>("PaymentGroup", 0),
                PaymentMechanism = dr.GetValueOrFallback<string>("PaymentMechanism", string.Empty),
                BusinessAccountId = dr.GetValueOrFallback<int>("BusinessAccountId", 0),
                VisibleDelivery = dr.GetValueOrFallback<int>("VisibleDelivery", 0) != 0,
                CurrencyId = dr.GetValueOrFallback<int>("CurrencyId", 0),
                SortOrder = dr.GetValueOrFallback<int>("SortOrder", 0),
                CashierAccountId = dr.GetValueOrFallback<int>("CashierAccountId", 0),
                ImageName = dr.GetValueOrFallback<string>("ImageName", string.Empty),
                IssueDirectDebit = dr.GetValueOrFallback<int>("IssueDirectDebit", 0) != 0,
                Inactive = dr.GetValueOrFallback<int>("Inactive", 0) != 0,
                GenerateMBReference = dr.GetValueOrFallback<int>("GenerateMBReference", 0) != 0,
                BrPaymentTypeId = dr.GetValueOrFallback<int>("BrPaymentTypeId", 0),
                BrPaymentTypeProviderId = dr.GetValueOrFallback<int>("BrPaymentTypeProviderId", 0),
                BrPaymentTypeDescription = dr.GetValueOrFallback<string>("BrPaymentTypeDescription", string.Empty),
                VisibleOnXDOrders = dr.GetValueOrFallback<bool>("VisibleOnXDOrders", false)
            };

            return pe;
        }

        /// <summary>
        /// Produces one entity per row in table order; an empty table yields an empty list.
        /// </summary>
        private List<PaymentTypeBE> GetPaymentTypesListFromDataTable(DataTable dt)
        {
            List<PaymentTypeBE> paymentTypeList = new List<PaymentTypeBE>();
            foreach (DataRow dr in dt.Rows)
            {
                PaymentTypeBE paymentType = GetFromDataRow(dr);
                paymentTypeList.Add(paymentType);
            }
            return paymentTypeList;
        }

        /// <summary>
        /// Builds the shared SELECT; whereClause and orderClause are inserted as-is, so callers
        /// supply their own keywords and spacing, and null arguments interpolate as empty text.
        /// DbUtil.CastToInt emits database-specific casting for each listed column, and a null
        /// SyncStamp is replaced by 1900-01-01.
        /// </summary>
        internal string GetPaymentTypeSelectQuery(string whereClause = null, string orderClause = null)
        {
            return $@"
                SELECT 
                    Id,  Description,
                    {DbUtil.CastToInt(_currentDb.DbType, "RequiresExchange", 0)} AS RequiresExchange,
                    {DbUtil.CastToInt(_currentDb.DbType, "PaymentGroup", 0)} AS PaymentGroup,
                    {DbUtil.CastToInt(_currentDb.DbType, "SendToCheckingAccount", 0)} AS SendToCheckingAccount,
                    IFNULL(SyncStamp, '1900-01-01') AS SyncStamp,
                    PaymentMechanism,
                    {DbUtil.CastToInt(_currentDb.DbType, "BusinessAccountId", 0)} AS BusinessAccountId,
                    {DbUtil.CastToInt(_currentDb.DbType, "VisibleDelivery", 0)} AS VisibleDelivery,
                    CurrencyId,
                    SortOrder,
                    {DbUtil.CastToInt(_currentDb.DbType, "CashierAccountId", 0)} AS CashierAccountId,
                    ImageName,
                    {DbUtil.CastToInt(_currentDb.DbType, "IssueDirectDebit", 0)} AS IssueDirectDebit,
                    {DbUtil.CastToInt(_currentDb.DbType, "Inactive", 0)} AS Inactive,
                    {DbUtil.CastToInt(_currentDb.DbType, "GenerateMBReference", 0)} AS GenerateMBReference,
                    {DbUtil.CastToInt(_currentDb.DbType, "BrPaymentTypeId", 0)} AS BrPaymentTypeId,
                    {DbUtil.CastToInt(_currentDb.DbType, "BrPaymentTypeProviderId", 0)} AS BrPaymentTypeProviderId,
                    BrPaymentTypeDescription,
                    {DbUtil.CastToInt(_currentDb.DbType, "VisibleOnXDOrders", 0)} AS VisibleOnXDOrders
                FROM XConfigPaymentTypes  {whereClause} {orderClause} ;";
        }

        /// <summary>
        /// Runs the shared SELECT with an optional where clause and always appends ORDER BY Id.
        /// Errors are logged and turned into a null result, so callers must handle null.
        /// </summary>
        internal DataTable GetAllPaymentsTypes(string whereClause = null, IDbDataParameter[] parameters = null)
        {
            try
            {
                string query = GetPaymentTypeSelectQuery(whereClause, orderClause:" ORDER BY Id");
                
                return _currentDb.GetDataTable(query, parameters);
            }
            catch (Exception Ex)
            {
                Utils.Log.Write(Ex);
                return null;
            }
        }
        #endregion
    }
}
