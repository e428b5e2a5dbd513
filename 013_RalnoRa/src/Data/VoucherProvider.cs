/*
 * Reads and writes rows of the Voucher table through one DbUniversal handle, and turns rows into
 * Voucher entities. Every voucher read starts from the column list in GetSelect, appends a WHERE
 * clause, and builds each returned entity with GetVoucher. Inserts and updates bind the same
 * thirteen named parameters. Voiding sets Deleted to 1 and keeps the row. Several methods are
 * keyed on DocGuid instead of the voucher's own Guid, so callers must pick the method that matches
 * the key they hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class VoucherProvider : IEntityProvider<Entities.Voucher>, IEntityProvider<Entities.Voucher, string>
    {
        /// <summary>
        /// Database handle that every query in this class runs against. It is assigned once, in a
        /// constructor, and never replaced.
        /// </summary>
        private readonly DbUniversal _currentDb;

        public VoucherProvider()
        {
            // Takes whatever Db.CurrentDatabase refers to at construction time and keeps that
            // reference for the life of the instance.
            _currentDb = Db.CurrentDatabase;
        }

        public VoucherProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Looks up a voucher by its own Guid. Returns null when GetDataRow yields no row.
        /// </summary>
        public Entities.Voucher Get(Guid voucherGuid)
        {
            Entities.Voucher item = null;
            var parameters = new List<DbParameter>();
            parameters.Add(_currentDb.CreateParameter("@p_guid", voucherGuid));
            var query = GetSelect() + " WHERE Voucher.Guid = @p_guid";

            var dr = _currentDb.GetDataRow(query, parameters.ToArray());

            if (dr != null)
                item = GetVoucher(dr);

            return item;
        }

        /// <summary>
        /// Looks up a voucher by the type, series and number of its issuing document. The first row
        /// GetDataRow returns is mapped, or null if there is none.
        /// </summary>
        public Entities.Voucher Get(int type, int series, int number)
        {
            Entities.Voucher item = null;

            var parameters = new List<DbParameter>();
            parameters.Add(_currentDb.CreateParameter("@p_docTypeId", type));
            parameters.Add(_currentDb.CreateParameter("@p_serieId", series));
            parameters.Add(_currentDb.CreateParameter("@p_number", number));
            var query = GetSelect() + " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_serieId AND DocNumber = @p_number;";

            var dr = _currentDb.GetDataRow(query, parameters.ToArray());

            if (dr != null)
                item = GetVoucher(dr);

            return item;
        }

        /// <summary>
        /// Same as Get(Guid), but matches the DocGuid column, which holds the issuing document.
        /// </summary>
        public Entities.Voucher GetForDocument(Guid docGuid)
        {
            Entities.Voucher item = null;

            var parameters = new List<DbParameter>();
            parameters.Add(_currentDb.CreateParameter("@p_guid", docGuid));
            var query = GetSelect() + " WHERE Voucher.DocGuid = @p_guid";

            var dr = _currentDb.GetDataRow(query, parameters.ToArray());

            if (dr != null)
                item = GetVoucher(dr);

            return item;
        }

        /// <summary>
        /// Returns vouchers for any of the given document Guids whose expiration day is on or after
        /// expirationDate. Both sides of that test are compared as dates only.
        /// </summary>
        public List<Entities.Voucher> GetForDocuments(List<Guid> docGuids, DateTime expirationDate)
        {
            List<Entities.Voucher> items = new List<Entities.Voucher>();
            // Gives each Guid its own numbered parameter so that no values are spliced into the
            // SQL. For two Guids the clause becomes "IN (@p_docGuid0,@p_docGuid1)".
            var parameters = docGuids.Select((x, i) => _currentDb.CreateParameter($"@p_docGuid{i}", x)).ToList();
            var guids = string.Join(",", parameters.Select(x => x.ParameterName));
            var query = GetSelect() + $" WHERE Voucher.DocGuid IN ({guids}) AND DATE(ExpirationDate)>=@expirationDate;";
            parameters.Add(_currentDb.CreateParameter("@expirationDate", expirationDate));
            // The list passed here holds the Guid parameters followed by @expirationDate. The
            // names in the SQL text must match these parameter names.
            var dt = _currentDb.GetDataTable(query, parameters.ToArray());

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    items.Add(GetVoucher(dr));
                }
            }

            return items;
        }
        /// <summary>
        /// Inserts a new row and writes all thirteen columns from the entity.
        /// </summary>
        public void VoucherInsert(Entities.Voucher voucher)
        {
            var parameters = new DbParameter[13];
            var query = @"INSERT INTO Voucher
		          (
		            Guid, DocGuid, DocTypeId, DocSerieId, DocNumber, CreationDate, UsageDate, ExpirationDate, TotalValue, SpentValue, CurrencyId, CurrencyRate, Deleted
		          )
		          VALUES
		          (
		            @p_guid, @p_docGuid, @p_docTypeId, @p_serieId, @p_number, @p_creationDate, @p_usageDate, @p_expirationDate, @p_totalValue, @p_spentValue, @p_currencyId, @p_currencyRate, @p_deleted
		          );";


            parameters[0] = _currentDb.CreateParameter("@p_guid", voucher.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_docGuid", voucher.DocGuid);
            parameters[2] = _currentDb.CreateParameter("@p_docTypeId", voucher.DocTypeId);
            parameters[3] = _currentDb.CreateParameter("@p_serieId", voucher.DocSerieId);
            parameters[4] = _currentDb.CreateParameter("@p_number", voucher.DocNumber);
            parameters[5] = _currentDb.CreateParameter("@p_creationDate", voucher.CreationDate);
            // UsageDate and ExpirationDate are stored without their time of day, but CreationDate
            // keeps its full value. The same truncation happens in both update methods.
            parameters[6] = _currentDb.CreateParameter("@p_usageDate", voucher.UsageDate.Date);
            parameters[7] = _currentDb.CreateParameter("@p_expirationDate", voucher.ExpirationDate.Date);
            parameters[8] = _currentDb.CreateParameter("@p_totalValue", voucher.TotalValue);
            parameters[9] = _currentDb.CreateParameter("@p_spentValue", voucher.SpentValue);
            parameters[10] = _currentDb.CreateParameter("@p_currencyId", voucher.CurrencyId);
            parameters[11] = _currentDb.CreateParameter("@p_currencyRate", voucher.CurrencyRate);
            parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

            _currentDb.ExecuteCommand(query, parameters);
        }
        /// <summary>
        /// Overwrites every column except Guid on the row whose Guid matches the entity. If no row
        /// matches, nothing changes.
        /// </summary>
        public void VoucherUpdate(Entities.Voucher voucher)
        {
            var parameters = new DbParameter[13];
            var query = @"UPDATE Voucher
                    SET 
                        DocGuid = @p_docGuid,
                        DocTypeId = @p_docTypeId,
                        DocSerieId = @p_serieId,
                        DocNumber = @p_number,
                        CreationDate = @p_creationDate,
                        UsageDate = @p_usageDate,
                        ExpirationDate = @p_expirationDate, 
                        TotalValue = @p_totalValue,
                        SpentValue = @p_spentValue,
                        CurrencyId = @p_currencyId,
                        CurrencyRate = @p_currencyRate,
                        Deleted = @p_deleted 
                    WHERE Guid = @p_guid;
                    ";

            parameters[0] = _currentDb.CreateParameter("@p_guid", voucher.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_docGuid", voucher.DocGuid);
            parameters[2] = _currentDb.CreateParameter("@p_docTypeId", voucher.DocTypeId);
            parameters[3] = _currentDb.CreateParameter("@p_serieId", voucher.DocSerieId);
            parameters[4] = _currentDb.CreateParameter("@p_number", voucher.DocNumber);
            parameters[5] = _currentDb.CreateParameter("@p_creationDate", voucher.CreationDate);
            parameters[6] = _currentDb.CreateParameter("@p_usageDate", voucher.UsageDate.Date);
            parameters[7] = _currentDb.CreateParameter("@p_expirationDate", voucher.ExpirationDate.Date);
            parameters[8] = _currentDb.CreateParameter("@p_totalValue", voucher.TotalValue);
            parameters[9] = _currentDb.CreateParameter("@p_spentValue", voucher.SpentValue);
            parameters[10] = _currentDb.CreateParameter("@p_currencyId", voucher.CurrencyId);
            parameters[11] = _currentDb.CreateParameter("@p_currencyRate", voucher.CurrencyRate);
            parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

            _currentDb.ExecuteCommand(query, parameters);
        }

        /// <summary>
        /// Counts rows whose DocGuid equals the argument, despite the parameter's name. Returns
        /// true when at least one row exists.
        /// </summary>
        public bool Exists(Guid voucherGuid)
        {
            var parameters = new DbParameter[1];
            var query = @"SELECT COUNT(*) FROM Voucher WHERE DocGuid = @p_docGuid;";

            parameters[0] = _currentDb.CreateParameter("@p_docGuid", voucherGuid);

            return Convert.ToInt32(_currentDb.ExecuteScalarCommand(query, parameters)) > 0;
        }

        /// <summary>
        /// Matches rows by DocGuid and writes all other columns, including Guid. Every row that
        /// shares the DocGuid receives the same values.
        /// </summary>
        public void UpdateFromDocGuid(Entities.Voucher voucher)
        {
            var parameters = new DbParameter[13];
            var query = @"UPDATE Voucher
                    SET
                        Guid = @p_guid,
                        DocTypeId = @p_docTypeId,
                        DocSerieId = @p_serieId,
                        DocNumber = @p_number,
                        CreationDate = @p_creationDate,
                        UsageDate = @p_usageDate,
                        ExpirationDate = @p_expirationDate, 
                        TotalValue = @p_totalValue,
                        SpentValue = @p_spentValue,
                        CurrencyId = @p_currencyId,
                        CurrencyRate = @p_currencyRate,
                        Deleted = @p_deleted 
                    WHERE DocGuid = @p_docGuid;
                    ";

            parameters[0] = _currentDb.CreateParameter("@p_guid", voucher.Guid);
            parameters[1] = _currentDb.CreateParameter("@p_docGuid", voucher.DocGuid);
            parameters[2] = _currentDb.CreateParameter("@p_docTypeId", voucher.DocTypeId);
            parameters[3] = _currentDb.CreateParameter("@p_serieId", voucher.DocSerieId);
            parameters[4] = _currentDb.CreateParameter("@p_number", voucher.DocNumber);
            parameters[5] = _currentDb.CreateParameter("@p_creationDate", voucher.CreationDate);
            parameters[6] = _currentDb.CreateParameter("@p_usageDate", voucher.UsageDate.Date);
            parameters[7] = _currentDb.CreateParameter("@p_expirationDate", voucher.ExpirationDate.Date);
            parameters[8] = _currentDb.CreateParameter("@p_totalValue", voucher.TotalValue);
            parameters[9] = _currentDb.CreateParameter("@p_spentValue", voucher.SpentValue);
            parameters[10] = _currentDb.CreateParameter("@p_currencyId", voucher.CurrencyId);
            parameters[11] = _currentDb.CreateParameter("@p_currencyRate", voucher.CurrencyRate);
            parameters[12] = _currentDb.CreateParameter("@p_deleted", voucher.Deleted);

            _currentDb.ExecuteCommand(query, parameters);
        }
        /// <summary>
        /// Chooses insert or update from the caller's isNew flag, not from the entity. Returns true
        /// whenever the chosen call returns.
        /// </summary>
        public bool Save(Entities.Voucher Entity, bool isNew)
        {
            if (isNew)
                VoucherInsert(Entity);
            else
                VoucherUpdate(Entity);

            return true;
        }

        /// <summary>
        /// Marks one voucher as deleted, matched by its own Guid.
        /// </summary>
        public void SetVoid(Guid doGuid)
        {
            var parameters = new DbParameter[2];
            var query = "UPDATE Voucher SET Deleted = @p_deleted WHERE Guid = @p_guid; ";

            parameters[0] = _currentDb.CreateParameter("@p_guid", doGuid);
            parameters[1] = _currentDb.CreateParameter("@p_deleted", 1);

            _currentDb.ExecuteCommand(query, parameters);
        }

        /// <summary>
        /// Marks as deleted every voucher issued by the given document.
        /// </summary>
        public void SetVoidFromDocGuid(Guid docGuid)
        {
            var parameters = new DbParameter[2];
            var query = "UPDATE Voucher SET Deleted = @p_deleted WHERE DocGuid = @p_docGuid; ";

            parameters[0] = _currentDb.CreateParameter("@p_docGuid", docGuid);
            parameters[1] = _currentDb.CreateParameter("@p_deleted", 1);

            _currentDb.ExecuteCommand(query, parameters);
        }

        public void SetVoidFromDocGuids(List<Guid> docGuids)
        {
            List<DbParameter> parameters = new List<DbParameter>();
            var guidParameters = docGuids.Select((x, i) => _currentDb.CreateParameter($"@p_docGuid{i}", x)).ToList();
            var guids = string.Join(",", guidParameters.Select(x => x.ParameterName));

            parameters.Add(_currentDb.CreateParameter("@p_deleted", 1));
            parameters.AddRange(guidParameters);

            var query = $"UPDATE Voucher SET Deleted = @p_deleted WHERE DocGuid IN ({guids});";

            _currentDb.ExecuteCommand(query, parameters.ToArray());
        }

        /// <summary>
        /// With no arguments this resolves to GetAll(false, true, false). That returns vouchers
        /// that are not deleted, not fully spent, and not expired.
        /// </summary>
        public List<Entities.Voucher> GetAll()
        {
            return GetAll(false, true);
        }

        public List<Entities.Voucher> GetAll(bool nonUsed)
        {
            return GetAll(false, nonUsed);
        }

        public List<Entities.Voucher> GetAll(bool includeDeleted, bool nonUsed)
        {
            return GetAll(includeDeleted, nonUsed, false);
        }

        /// <summary>
        /// Builds the filter from three flags. If includeDeleted and nonUsed are both false, only
        /// rows with Deleted = 0 are kept. If nonUsed is true, rows must also have SpentValue &lt;
        /// TotalValue, and deleted rows are excluded even when includeDeleted is true. If
        /// includeDeleted is true and nonUsed is false, no row filter is added.
        /// </summary>
        public List<Entities.Voucher> GetAll(bool includeDeleted, bool nonUsed, bool expired)
        {
            var items = new List<Entities.Voucher>();
            var query = GetSelect();

            if (!includeDeleted && !nonUsed)
                query += " WHERE Deleted = 0";
            else if (nonUsed)
                query += " WHERE Deleted = 0 AND SpentValue < TotalValue";

            // When expired is false, rows must expire today or later. Today comes from the
            // database clock: SQLite uses date('now','localtime') and other databases use
            // Curdate(). The " WHERE " check decides whether this clause is joined with AND or
            // starts the WHERE.
            if (!expired)
                query += (query.Contains(" WHERE ") ? " AND" : " WHERE") + " date(ExpirationDate)>=" + (_currentDb.DbType == DatabaseType.SQLite ? "date('now', 'localtime')" : "Curdate()");

            // This query binds no parameters, because every condition above is a literal.
            var dt = _currentDb.GetDataTable(query);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    var item = GetVoucher(dr);

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// The vouchers GetAll(includeDeleted, nonUsed) gives, of the issuing document type and
        /// series the criteria name (none or 0: any); unless includeDeletedSeries, only those whose
        /// series still exists.
        /// </summary>
        public List<Entities.Voucher> GetAll(bool includeDeleted, bool nonUsed, bool includeDeletedSeries, DocumentSelectionCriteria criteria)
        {
            // Through the three-flag overload this uses expired = false, so expired vouchers never
            // reach the filters below. All later filtering runs in memory on the fetched list.
            IEnumerable<Entities.Voucher> items = GetAll(includeDeleted, nonUsed);
            // When criteria is null, criteria?.TypeId is null and the comparison is false. The
            // filter is then skipped, and the same holds for SeriesId below.
            if (criteria?.TypeId > 0)
                items = items.Where(v => v.DocTypeId == criteria.TypeId);
            if (criteria?.SeriesId > 0)
                items = items.Where(v => v.DocSerieId == criteria.SeriesId);
            if (!includeDeletedSeries)
            {
                var series = new HashSet<int>();
                // Reads the Ids of existing series. If the table comes back null, the set stays
                // empty and every voucher is filtered out.
                DataTable dt = _currentDb.GetDataTable("SELECT Id FROM XConfigDocumentsSeries;");
                if (dt != null)
                    foreach (DataRow row in dt.Rows)
                        series.Add(Convert.ToInt32(row["Id"]));
                // This Where is lazy, so it runs at the ToList below, after the set has been
                // filled.
                items = items.Where(v => series.Contains(v.DocSerieId));
            }
            return items.ToList();
        }

        /// <summary>
        /// Returns vouchers of one document type and series. Rows must always be unspent
        /// (SpentValue &lt; TotalValue), while deleted rows are included only on request. No
        /// expiration filter is applied.
        /// </summary>
        public List<Entities.Voucher> GetAll(int docTypeId, int serieId, bool includeDeleted)
        {
            var items = new List<Entities.Voucher>();
            var query = GetSelect();

            if (!includeDeleted)
                query += " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_serieId AND Deleted = 0";
            else
                query += " WHERE DocTypeId = @p_docTypeId AND DocSerieId = @p_serieId";

            query += " AND SpentValue < TotalValue";

            var parameters = new DbParameter[2];
            parameters[0] = _currentDb.CreateParameter("@p_docTypeId", docTypeId);
            parameters[1] = _currentDb.CreateParameter("@p_serieId", serieId);

            var dt = _currentDb.GetDataTable(query, parameters);
            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow dr = dt.Rows[i];
                    var item = GetVoucher(dr);

                    items.Add(item);
                }
            }

            return items;
        }

        /// <summary>
        /// Maps one row to a Voucher and marks it as not new. A NULL column leaves the matching
        /// property at its default or at the value set in the else branch. Numbers and dates are
        /// parsed from the value's string form.
        /// </summary>
        private Entities.Voucher GetVoucher(DataRow dr)
        {
            var item = new Entities.Voucher();

            item.IsNew = false;

            // new Guid() is Guid.Empty. A NULL or unparsable Guid therefore ends as Guid.Empty,
            // since TryParse also yields Empty when it fails.
            Guid itemGuid = new Guid();
            if (!dr.IsNull("Guid"))
                Guid.TryParse(dr["Guid"].ToString(), out itemGuid);
            item.Guid = itemGuid;

            Guid itemDocGuid = new Guid();
            if (!dr.IsNull("DocGuid"))
                Guid.TryParse(dr["DocGuid"].ToString(), out itemDocGuid);
            item.DocGuid = itemDocGuid;

            if (!dr.IsNull("DocTypeId"))
                item.DocTypeId = Convert.ToInt32(dr["DocTypeId"].ToString());

            if (!dr.IsNull("DocSerieId"))
                item.DocSerieId = Convert.ToInt32(dr["DocSerieId"].ToString());

            if (!dr.IsNull("DocNumber"))
                item.DocNumber = Convert.ToInt32(dr["DocNumber"].ToString());

            // Missing dates become DateTime.MinValue, so callers can test for that value instead
            // of a null.
            if (!dr.IsNull("CreationDate"))
                item.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
            else
                item.CreationDate = DateTime.MinValue;

            if (!dr.IsNull("ExpirationDate"))
                item.ExpirationDate = Convert.ToDateTime(dr["ExpirationDate"].ToString());
            else
                item.ExpirationDate = DateTime.MinValue;

            if (!dr.IsNull("UsageDate"))
                item.UsageDate = Convert.ToDateTime(dr["UsageDate"].ToString());
            else
                item.UsageDate = DateTime.MinValue;

            if (!dr.IsNull("TotalValue"))
                item.TotalValue = StringUtils.StringToDecimal(dr["TotalValue"].ToString());

            if (!dr.IsNull("SpentValue"))
                item.SpentValue = StringUtils.StringToDecimal(dr["SpentValue"].ToString());

            if (!dr.IsNull("CurrencyId"))
                item.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
            else
                item.CurrencyId = 0;

            if (!dr.IsNull("CurrencyRate"))
                item.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());

            // The stored value is converted by DbUtil.GetBoolean according to the database type.
            if (!dr.IsNull("Deleted"))
                item.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]);

            // Attaches the matching entry from the global document-type list by Id. If none
            // matches, TypeEntity is left as the new entity had it.
            var docType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id.Equals(item.DocTypeId));

            if (docType != null)
                item.TypeEntity = docType;

            return item;
        }

        /// <summary>
        /// Lists each DocTypeId found in the table once. Deleted, spent and expired vouchers are
        /// included.
        /// </summary>
        public List<int> GetAvailableDocTypes()
        {
            List<int> items = new List<int>();
            var query = "select distinct doctypeid from voucher";
            var dt = _currentDb.GetDataTable(query);

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    items.Add(Convert.ToInt32(dt.Rows[i][0].ToString()));
                }
            }

            return items;
        }
        /// <summary>
        /// Shared SELECT for all voucher reads. It has no WHERE, so callers append a clause that
        /// starts with " WHERE", and GetVoucher expects exactly these column names.
        /// </summary>
        private string GetSelect()
        {
            return @"SELECT
	                        Guid,
	                        DocGuid,
                            DocTypeId,
                            DocSerieId,
                            DocNumber,
	                        CreationDate,
                            UsageDate,
	                        ExpirationDate,
	                        TotalValue,
	                        SpentValue,
	                        CurrencyId,
	                        CurrencyRate,
                            Deleted
                        FROM
                            Voucher";
        }

        /// <summary>
        /// Counts rows whose DocGuid equals documentGuid. Returns true when there is at least one.
        /// </summary>
        public bool VoucherInUse(Guid documentGuid)
        {
            DbParameter[] parameters = {
                _currentDb.CreateParameter("@p_docguid", documentGuid)
            };

            var query = @"SELECT 
    Count(*)
FROM
    voucher
WHERE
    voucher.docGuid = @p_docguid;";

            object scalar = _currentDb.ExecuteScalarCommand(query, parameters);

            // A null, DBNull or non-integer scalar counts as 0. A count that comes back as the
            // long 3 turns into the string "3", parses, and gives 3.
            int numResults = (scalar is DBNull ? 0 : (scalar == null ? 0 : int.TryParse(scalar.ToString(), out numResults) ? Convert.ToInt32(scalar) : 0));

            return numResults > 0;
        }

        /// <summary>
        /// Recomputes SpentValue as the sum of this voucher's payment detail amounts. The subquery
        /// is grouped, so a voucher with no detail rows yields no group and SpentValue is then set
        /// to 0.
        /// </summary>
        public void UpdateSpentValueFromDetails(Entities.Voucher voucher)
        {
            // Only voucher.Guid is read. The entity's own SpentValue is not changed by this
            // method.
            DbParameter[] parameters = {
                _currentDb.CreateParameter("@p_guid", voucher.Guid)
            };

            var query = @"
                UPDATE voucher 
                SET 
                    voucher.spentvalue = COALESCE((SELECT 
                            SUM(voucherpaymentdetail.amount)
                        FROM
                            voucherpaymentdetail
                        WHERE
                            voucherpaymentdetail.voucherguid = @p_guid
                        GROUP BY voucherpaymentdetail.voucherguid), 0)
                WHERE
                    voucher.Guid = @p_guid;";

            _currentDb.ExecuteCommand(query, parameters);
        }

        /// <summary>
        /// Text that is not a valid Guid returns null without querying the database.
        /// </summary>
        public Entities.Voucher Get(string id)
        {
            System.Guid guid;
            return System.Guid.TryParse(id, out guid) ? Get(guid) : null;
        }

        /// <summary>
        /// A voucher is never removed: it is voided.
        /// </summary>
        public bool Delete(Entities.Voucher Entity)
        {
            // Voids the row by the entity's own Guid and always returns true once SetVoid returns.
            SetVoid(Entity.Guid);
            return true;
        }

        public void Fill(Entities.Voucher Entity)
        {
            // Filling an existing entity is not supported. Every call throws
            // NotSupportedException.
            throw new System.NotSupportedException();
        }
    }
}
