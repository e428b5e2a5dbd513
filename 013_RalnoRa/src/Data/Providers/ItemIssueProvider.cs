/*
 * Reads and writes ItemIssue rows and their links to document lines through a DbUniversal
 * connection, and maps every result row to an ItemIssue with FillFromDataRow. The flags given at
 * construction (stock flow, origin body guid, stock control and negative stock) steer
 * GetAll(itemKeyId, warehouseId) and the three-argument Get. Depending on them, these methods read
 * stock from ItemIssueStock, read what one origin document line recorded, or fall back to a plain
 * lookup when GlobalVars.IsOffline is set. Writes come in two shapes: single-row Save, and batched
 * InsertItemIssue and InsertDetailItemIssue, which each build one multi-statement command with
 * indexed parameters per issue. Most read methods log exceptions and return null or an empty list,
 * while the batch writers and DeleteDetails let exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class ItemIssueProvider: IEntityProvider<ItemIssue>, IEntityProvider<ItemIssue, string>
    {
        /// <summary>
        /// Connection every query runs on; each constructor sets it, either from Db.CurrentDatabase
        /// or from the passed context.
        /// </summary>
        private readonly DbUniversal _currentDb;
        /// <summary>
        /// Direction of the stock movement. Only outgoing and transfer engage stock control in
        /// GetAll(itemKeyId, warehouseId), and only outgoing enables the reference lookup in the
        /// three-argument Get.
        /// </summary>
        private StockFlow _stockFlow;
        /// <summary>
        /// When true, and the flow is outgoing or transfer, GetAll(itemKeyId, warehouseId) reads
        /// stock-aware lists through GetList.
        /// </summary>
        private bool _controlStock;
        /// <summary>
        /// When false under stock control, GetAll asks GetList to keep only stock rows with a
        /// positive available quantity.
        /// </summary>
        private bool _allowNegativeStock;

        /// <summary>
        /// Guid of an origin document line. Guid.Empty means none; any other value switches lookups
        /// to what that line recorded in ItemIssueDetail.
        /// </summary>
        private Guid _originBodyGuid = Guid.Empty;

        /// <summary>
        /// Uses the shared current database; the nullable origin guid is stored only when it has a
        /// value, otherwise it stays Guid.Empty.
        /// </summary>
        public ItemIssueProvider(StockFlow stockFlow, Guid? originBodyGuid, bool controlStock, bool allowNegativeStock)
        {
            this._currentDb = Db.CurrentDatabase;
            this._stockFlow = stockFlow;
            this._controlStock = controlStock;
            this._allowNegativeStock = allowNegativeStock;

            if (originBodyGuid.HasValue)
            {
                this._originBodyGuid = originBodyGuid.Value;
            }
        }

        /// <summary>
        /// Same as the first constructor, but every query runs on the given context instead of the
        /// shared database.
        /// </summary>
        public ItemIssueProvider(DbUniversal context, StockFlow stockFlow, Guid? originBodyGuid, bool controlStock, bool allowNegativeStock)
        {
            _currentDb = context;
            this._stockFlow = stockFlow;
            this._controlStock = controlStock;
            this._allowNegativeStock = allowNegativeStock;

            if (originBodyGuid.HasValue)
            {
                this._originBodyGuid = originBodyGuid.Value;
            }
        }

        /// <summary>
        /// Leaves controlStock and allowNegativeStock false and the origin guid empty, so the
        /// reference and stock-control branches of the lookups are never taken.
        /// </summary>
        public ItemIssueProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Same defaults as the context-only constructor, but bound to Db.CurrentDatabase.
        /// </summary>
        public ItemIssueProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        #region  IEntityProvider<ItemIssue, string> Members

        /// <summary>
        /// Looks up one issue by its guid text. A missing row and a query error (which is logged)
        /// both yield null, so callers cannot tell the two apart.
        /// </summary>
        public ItemIssue Get(string guid)
        {
            var dparams = new DbParameter[1];
            string query = "SELECT * FROM ItemIssue Where Guid = @p_guid";

            try
            {
                dparams[0] = _currentDb.CreateParameter("@p_guid", guid);

                var dr = _currentDb.GetDataRow(query, dparams);

                if (dr == null)
                {
                    return null;
                }

                return FillFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Matches on item key and issue id without regard to warehouse; this is the offline
        /// fallback of the three-argument Get. Errors are logged and turned into null.
        /// </summary>
        public ItemIssue Get(string itemKeyId, string issueId)
        {
            var dparams = new DbParameter[2];
            string query = "SELECT * FROM ItemIssue Where ItemKeyId = @p_itemKeyId AND IssueId = @p_issueId;";
            
            try
            {
                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dparams[1] = _currentDb.CreateParameter("@p_issueId", issueId);

                var dr = _currentDb.GetDataRow(query, dparams);

                if (dr == null)
                {
                    return null;
                }

                return FillFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every ItemIssue row with no filter. Rows that FillFromDataRow rejects are
        /// skipped, and a null table or an error gives an empty list, never null.
        /// </summary>
        public List<ItemIssue> GetAll()
        {
            try
            {
                List<ItemIssue> itemIsssues = new List<ItemIssue>();
                string query = GetSelect();

                DataTable dataTable = _currentDb.GetDataTable(query);

                if (dataTable == null)
                {
                    return itemIsssues;
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var dr = dataTable.Rows[i];
                    var findSchemesPayment = FillFromDataRow(dr);

                    if (findSchemesPayment != null)
                    {
                        itemIsssues.Add(findSchemesPayment);
                    }
                }

                return itemIsssues;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemIssue>();
            }
        }

        /// <summary>
        /// Deletes by Guid only. Returns true whenever the command ran, even if no row matched, and
        /// false after logging an exception.
        /// </summary>
        public bool Delete(ItemIssue itemIssue)
        {
            try
            {
                const string query = "DELETE FROM ItemIssue WHERE Guid = @p_guid";

                var dparams = new DbParameter[1];
                dparams[0] = _currentDb.CreateParameter("@p_guid", (object) itemIssue.Guid);

                _currentDb.ExecuteCommand(query, dparams);
                
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// isNew picks Insert or Update. Update writes only week, year and price, so a changed
        /// ItemKeyId or IssueId on an existing issue is not persisted.
        /// </summary>
        public bool Save(ItemIssue itemIssue, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    this.Insert(itemIssue);
                }
                else
                {
                    this.Update(itemIssue);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void Fill(ItemIssue itemIssue)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Chooses a lookup in priority order: an origin line guid wins, then offline mode, then
        /// stock control for outgoing or transfer flows, then a non-empty item key. Example: with
        /// no origin guid, online, controlStock true, flow outgoing and allowNegativeStock false,
        /// the call goes to GetList with moreThanZero true. With an empty item key and no stock
        /// control it ends in GetAll(itemKeyId), which matches ItemKeyId against that empty value.
        /// </summary>
        public List<ItemIssue> GetAll(string itemKeyId, int warehouseId)
        {
            if(_originBodyGuid != Guid.Empty)
            {
                return GetListReferences(itemKeyId, warehouseId);
            }

            if (GlobalVars.IsOffline)
            {
                return GetAll(itemKeyId);
            }

            if (_controlStock && (_stockFlow == StockFlow.outgoing || _stockFlow == StockFlow.transfer))
            {
                if (!_allowNegativeStock)
                {
                    return GetList(itemKeyId, warehouseId, true);
                }
                else
                {
                    return GetList(itemKeyId, warehouseId);
                }
            }

            if (!string.IsNullOrEmpty(itemKeyId))
            {
                return GetList(itemKeyId, warehouseId);
            }

            return GetAll(itemKeyId);
        }

        /// <summary>
        /// Joins each issue to its ItemIssueStock rows and sums AvailableQuantity into Quantity,
        /// grouped per issue. Optional clauses are appended as text, but the values they compare
        /// against stay parameters.
        /// </summary>
        private List<ItemIssue> GetList(string itemKeyId, int warehouseId, bool moreThanZero = false)
        {
            try
            {
                List<ItemIssue> itemIssues = new List<ItemIssue>();

                // A warehouseId of 0 or less drops the warehouse clause, so quantities are summed
                // over all warehouses. For example, warehouseId 3 adds " AND iis.WarehouseId =
                // @p_warehouseId".
                string filterWarehouse = warehouseId > 0 ? " AND iis.WarehouseId = @p_warehouseId" : string.Empty;
                // The filter applies to each stock row before the sum, so only rows with stock
                // above zero contribute to Quantity, and an issue with no such row is left out.
                string filterAvailableQuantity = moreThanZero ? " AND iis.AvailableQuantity > 0" : string.Empty;

                string query = @"SELECT
    ii.Guid,
    ii.ItemKeyId,
    ii.IssueId,
    ii.ReturnWeek,
    ii.ReturnYear,
    ii.RetailPrice,
    iis.WarehouseId AS WarehouseId,
    Sum(iis.AvailableQuantity) AS Quantity
FROM ItemIssue AS ii
LEFT JOIN ItemIssueStock AS iis ON iis.ItemIssueGuid = ii.Guid
WHERE ii.ItemKeyId = @p_itemKeyId " + filterWarehouse + " " + filterAvailableQuantity + @"
GROUP BY ii.Guid, ii.ItemKeyId, ii.IssueId;";

                // @p_warehouseId is always created, even when the clause that uses it was left out
                // of the query.
                var dparams = new DbParameter[2];
                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dparams[1] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);

                DataTable dataTable = _currentDb.GetDataTable(query, dparams);

                if (dataTable == null)
                {
                    return itemIssues;
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var dr = dataTable.Rows[i];
                    var itemIssue = FillFromDataRow(dr);

                    if (itemIssue != null)
                    {
                        itemIssues.Add(itemIssue);
                    }
                }

                return itemIssues;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemIssue>();
            }
        }

        /// <summary>
        /// Reads the issue columns only, with no stock join, so WarehouseId and Quantity are not
        /// taken from the row and keep their ItemIssue defaults.
        /// </summary>
        public List<ItemIssue> GetAll(string itemKeyId)
        {
            try
            {
                List<ItemIssue> itemIssues = new List<ItemIssue>();

                
                var dparams = new DbParameter[1];

                string query = @"SELECT Guid, ItemKeyId, IssueId, ReturnWeek, ReturnYear, RetailPrice
FROM ItemIssue
WHERE ItemKeyId = @p_itemKeyId;";

                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);

                DataTable dataTable = _currentDb.GetDataTable(query, dparams);

                if (dataTable == null)
                {
                    return itemIssues;
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var dr = dataTable.Rows[i];
                    var itemIssue = FillFromDataRow(dr);

                    if (itemIssue != null)
                    {
                        itemIssues.Add(itemIssue);
                    }
                }

                return itemIssues;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemIssue>();
            }
        }

        /// <summary>
        /// Starts from the origin document line in DocumentsBodys and follows ItemIssueDetail to
        /// the issues that line recorded. It reports the line's origin warehouse and the per-issue
        /// quantity stored in the detail. All three parameters must match, so a line in another
        /// warehouse gives an empty list. On error it logs and returns null rather than an empty
        /// list.
        /// </summary>
        private List<ItemIssue> GetListReferences(string itemKeyId, int warehouseId)
        {
            var dparams = new DbParameter[3];
            string query = @"SELECT
   ii.Guid,
   ii.ItemKeyId ,
   ii.IssueId,
   ii.ReturnWeek,
   ii.ReturnYear,
   ii.RetailPrice,
   db.OriginWarehouse AS WarehouseId,
   iiDetail.Quantity AS Quantity
   FROM
       DocumentsBodys AS db
           LEFT JOIN
       ItemIssueDetail AS iiDetail ON db.DocumentGuid = iiDetail.DocumentGuid AND db.Guid = iiDetail.DetailGuid
           LEFT JOIN
       ItemIssue AS ii ON iiDetail.ItemIssueGuid = ii.Guid
   WHERE
       db.ItemKeyId = @p_itemKeyId
       AND db.OriginWarehouse = @p_warehouseId
       AND db.Guid = @p_originBodyGuid
   ORDER BY db.TaxPointDate, db.id;";

            try
            {
                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dparams[1] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
                dparams[2] = _currentDb.CreateParameter("@p_originBodyGuid", _originBodyGuid);

                var dataTable = _currentDb.GetDataTable(query, dparams);
                var list = new List<ItemIssue>();

                if (dataTable == null) 
                {
                    return list;
                }

                for (int i = 0; i < dataTable.Rows.Count; i++)
                {
                    var dr = dataTable.Rows[i];
                    var item = this.FillFromDataRow(dr);

                    if (item != null)
                    {
                        list.Add(item);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Resolves a single issue for a warehouse. For an outgoing flow with an origin line it
        /// defers to GetReference, and offline it ignores the warehouse. Otherwise it reads the
        /// issue together with one stock row's AvailableQuantity, which is not a sum.
        /// </summary>
        public ItemIssue Get(string itemKeyId,string issueId, int warehouseId)
        {
            try
            {
                if(_originBodyGuid != Guid.Empty && _stockFlow == StockFlow.outgoing)
                {
                    return GetReference(itemKeyId, issueId, warehouseId);
                }

                if (GlobalVars.IsOffline)
                {
                    return Get(itemKeyId, issueId);
                }

                // The OR IS NULL keeps an issue that has no ItemIssueStock row at all, because the
                // LEFT JOIN then yields a NULL warehouse. Such an issue comes back without
                // warehouse or quantity set.
                string filterWarehouse = warehouseId > 0 ? " AND (iis.WarehouseId = @p_warehouseId OR iis.WarehouseId IS NULL) " : string.Empty;

                string query = @"SELECT
    ii.Guid,
    ii.ItemKeyId,
    ii.IssueId,
    ii.ReturnWeek,
    ii.ReturnYear,
    ii.RetailPrice,
    iis.WarehouseId AS WarehouseId,
    iis.AvailableQuantity AS Quantity
FROM ItemIssue AS ii
LEFT JOIN ItemIssueStock AS iis ON iis.ItemIssueGuid = ii.Guid
WHERE ii.ItemKeyId = @p_itemKeyId AND
      ii.IssueId = @p_issueId " + filterWarehouse + ";";

                var dparams = new DbParameter[3];
                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dparams[1] = _currentDb.CreateParameter("@p_issueId", issueId);
                dparams[2] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
                
                var dr = _currentDb.GetDataRow(query, dparams);

                if (dr == null)
                {
                    return null;
                }

                return FillFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Like GetListReferences but narrowed to one issue id, and it returns db.Quantity, the
        /// document line's quantity, rather than the per-issue detail quantity. The condition on
        /// ii.IssueId discards rows where the LEFT JOIN found no issue.
        /// </summary>
        public ItemIssue GetReference(string itemKeyId, string issueId, int warehouseId)
        {
            var dparams = new DbParameter[4];
            string query = @"SELECT
   ii.Guid,
   ii.ItemKeyId ,
   ii.IssueId,
   ii.ReturnWeek,
   ii.ReturnYear,
   ii.RetailPrice,
   db.OriginWarehouse AS WarehouseId,
   db.Quantity AS Quantity
   FROM
       DocumentsBodys AS db
           LEFT JOIN
       ItemIssueDetail AS iiDetail ON db.DocumentGuid = iiDetail.DocumentGuid AND db.Guid = iiDetail.DetailGuid
           LEFT JOIN
       ItemIssue AS ii ON iiDetail.ItemIssueGuid = ii.Guid
   WHERE
       db.ItemKeyId = @p_itemKeyId
       AND db.OriginWarehouse = @p_warehouseId
       AND ii.IssueId = @p_issueId
       AND db.Guid = @p_originBodyGuid
   ORDER BY db.TaxPointDate, db.id;";

            try
            {
                dparams[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dparams[1] = _currentDb.CreateParameter("@p_issueId", issueId);
                dparams[2] = _currentDb.CreateParameter("@p_warehouseId", warehouseId);
                dparams[3] = _currentDb.CreateParameter("@p_originBodyGuid", _originBodyGuid);

                var dr = _currentDb.GetDataRow(query, dparams);

                if (dr == null)
                {
                    return null;
                }

                return FillFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        public int InsertItemIssue(DocumentDetail detail)
        {
            // Six parameters per issue; the array size must stay in step with the six
            // CreateParameter calls in the loop.
            var dparams = new DbParameter[detail.ItemIssues.Count * 6];
            int dparamIndex = 0;

            string query = string.Empty;
            for (int i = 0; i < detail.ItemIssues.Count; i++)
            {
                ItemIssue itemIssue = detail.ItemIssues[i];

                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_guid_" + i.ToString(), itemIssue.Guid);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_itemKeyId_" + i.ToString(), itemIssue.ItemKeyId);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_issueId_" + i.ToString(), itemIssue.IssueId);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_returnWeek_" + i.ToString(), itemIssue.ReturnWeek);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_returnYear_" + i.ToString(), itemIssue.ReturnYear);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_retailPrice_" + i.ToString(), itemIssue.RetailPrice);

                // MySQL upserts with ON DUPLICATE KEY UPDATE. Other engines use INSERT OR IGNORE
                // followed by an UPDATE matched on Guid, so a row already stored under that Guid
                // gets its week, year and price refreshed. Every format placeholder receives the
                // same index i.
                if (_currentDb.DbType == DbTypes.MYSQL)
                {
                    query += string.Format(@"INSERT INTO ItemIssue (Guid, ItemKeyId, IssueId, ReturnWeek, ReturnYear, RetailPrice)
VALUES (@p_guid_{0}, @p_itemKeyId_{1}, @p_issueId_{2}, @p_returnWeek_{3}, @p_returnYear_{4}, @p_retailPrice_{5})
ON DUPLICATE KEY UPDATE ReturnWeek = @p_returnWeek_{6}, ReturnYear = @p_returnYear_{7}, RetailPrice = @p_retailPrice_{8};", i, i, i, i, i, i, i, i, i);
                }
                else
                {
                    query += string.Format(@"INSERT OR IGNORE INTO ItemIssue (Guid, ItemKeyId, IssueId, ReturnWeek, ReturnYear, RetailPrice)
VALUES (@p_guid_{0}, @p_itemKeyId_{1}, @p_issueId_{2}, @p_returnWeek_{3}, @p_returnYear_{4}, @p_retailPrice_{5});
UPDATE ItemIssue SET ReturnWeek = @p_returnWeek_{6}, ReturnYear = @p_returnYear_{7}, RetailPrice = @p_retailPrice_{8} WHERE Guid = @p_guid_{9};", i, i, i, i, i, i, i, i, i, i);

                }
            }

            return _currentDb.ExecuteCommand(query, dparams);
        }

        /// <summary>
        /// Links each issue of the detail to its document and line in ItemIssueDetail with one
        /// multi-row INSERT, using four parameters per issue indexed like InsertItemIssue. The
        /// detail must carry at least one issue, because stripping the trailing comma needs a
        /// non-empty values string.
        /// </summary>
        public int InsertDetailItemIssue(DocumentDetail detail)
        {
            var dparams = new DbParameter[detail.ItemIssues.Count * 4];
            int dparamIndex = 0;

            string values = string.Empty;
            for (int i = 0; i < detail.ItemIssues.Count; i++)
            {
                ItemIssue itemIssue = detail.ItemIssues[i];

                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_documentGuid_" + i.ToString(), detail.DocumentGuid);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_detailGuid_" + i.ToString(), detail.Guid);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_itemIssueGuid_" + i.ToString(), itemIssue.Guid);
                dparams[dparamIndex++] = _currentDb.CreateParameter("@p_quantity_" + i.ToString(), itemIssue.Quantity);

                // Example: two issues build "(...0...),(...1...)," and the last comma is removed
                // before the query is assembled.
                values += string.Format("(@p_documentGuid_{0}, @p_detailGuid_{1}, @p_itemIssueGuid_{2}, @p_quantity_{3}),", i, i, i, i);
            }
            values = values.Remove(values.Length - 1, 1);

            string query = @"INSERT INTO ItemIssueDetail (DocumentGuid, DetailGuid, ItemIssueGuid, Quantity)
VALUES " + values + ";";

            return _currentDb.ExecuteCommand(query, dparams);
        }

        /// <summary>
        /// Removes every issue link stored for the document, across all of its lines; exceptions
        /// are not caught here.
        /// </summary>
        public void DeleteDetails(Guid DocumentGuid)
        {
            string query = "DELETE FROM ItemIssueDetail WHERE DocumentGuid = @p_documentGuid";

            var dparams = new DbParameter[1];
            dparams[0] = _currentDb.CreateParameter("@p_documentGuid", DocumentGuid);

            _currentDb.ExecuteCommand(query, dparams);
        }

        /* Fill data */
        public void FillItemIssue(DocumentDetail detail)
        {
            try
            {
                // Loads the issues linked to this detail line only when SolroMex reports the
                // module cast from 101 as active; otherwise the detail is left unchanged.
                if (SolroMex.IsModuleActive((LicenseModules) 101))
                {
                    var dparams = new DbParameter[1];
                    dparams[0] = _currentDb.CreateParameter("@p_detailGuid", detail.Guid);

                    // Selects neither RetailPrice nor WarehouseId, so filled issues carry only
                    // guid, key, issue id, return week and year, and the quantity recorded for
                    // this line.
                    string query = @" SELECT
  	   ii.Guid,
  	   ii.ItemKeyId,
  	   ii.IssueId,
  	   ii.ReturnWeek,
  	   ii.ReturnYear,
      iid.Quantity
  FROM
      ItemIssueDetail AS iid
          LEFT JOIN
      DocumentsBodys AS db ON iid.DocumentGuid = db.DocumentGuid AND iid.DetailGuid = db.Guid
          LEFT JOIN
      ItemIssue AS ii ON iid.ItemIssueGuid = ii.Guid
  WHERE
      iid.DetailGuid = @p_detailGuid;";

                    DataTable dt = _currentDb.GetDataTable(query, dparams);
                    if (dt != null)
                    {
                        var rows = dt.Rows;
                        if (rows != null && rows.Count > 0)
                        {
                            for (int i = 0; i < dt.Rows.Count; i++)
                            {
                                var dr = dt.Rows[i];
                                var issue = FillFromDataRow(dr);

                                if (issue == null)
                                    continue;
                                // Appends to an existing list, so calling this twice for the same
                                // detail adds the issues twice. A null list is created on the
                                // first row.
                                if (detail.ItemIssues != null)
                                {
                                    detail.ItemIssues.Add(issue);
                                }
                                else 
                                    detail.ItemIssues = new List<ItemIssue>(1) { issue };
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; issues added before the failure stay on the
                // detail.
                Log.Write(ex);
            }
            
        }
        /// <summary>
        /// Groups rows that were already fetched by their DetailGuid column, so one query can fill
        /// many document lines. Rows with a null DetailGuid fall under Guid.Empty. The table must
        /// contain a DetailGuid column and its non-null values must parse as guids, since nothing
        /// here catches the resulting exceptions.
        /// </summary>
        internal Dictionary<Guid,List<ItemIssue>> GetAll(DataTable dt)
        {
            var dict = new Dictionary<Guid, List<ItemIssue>>();

            if (dt != null)
            {
                var rows = dt.Rows;
                if (rows != null && rows.Count > 0)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        Guid detailGuid = Guid.Empty;

                        if (!dr.IsNull("DetailGuid"))
                        {
                            detailGuid = new Guid(dr["DetailGuid"].ToString());
                        }

                        var issue = FillFromDataRow(dr);

                        if (issue != null)
                        {
                            if (!dict.ContainsKey(detailGuid))
                            {
                                dict.Add(detailGuid, new List<ItemIssue>());
                            }

                            dict[detailGuid].Add(issue);
                        }
                    }
                }
            }
            return dict;
        }

        #endregion

        #region private methods
        /// <summary>
        /// Plain INSERT with no duplicate handling; any error raised by ExecuteCommand reaches
        /// Save, which logs it and returns false.
        /// </summary>
        private void Insert(ItemIssue itemIssue)
        {
            string query = @"INSERT INTO ItemIssue
(
   Guid, ItemKeyId, IssueId, ReturnWeek, ReturnYear, RetailPrice
)
VALUES
(
  @p_guid, @p_itemKeyId, @p_issueId, @p_returnWeek, @p_returnYear, @p_retailPrice
);";

            var dparams = new DbParameter[6];
            dparams[0] = _currentDb.CreateParameter("@p_guid", itemIssue.Guid);
            dparams[1] = _currentDb.CreateParameter("@p_itemKeyId", itemIssue.ItemKeyId);
            dparams[2] = _currentDb.CreateParameter("@p_issueId", itemIssue.IssueId);
            dparams[3] = _currentDb.CreateParameter("@p_returnWeek", itemIssue.ReturnWeek);
            dparams[4] = _currentDb.CreateParameter("@p_returnYear", itemIssue.ReturnYear);
            dparams[5] = _currentDb.CreateParameter("@p_retailPrice", itemIssue.RetailPrice);

            _currentDb.ExecuteCommand(query, dparams);
        }

        /// <summary>
        /// Keys ItemKeyId and IssueId are not touched; the row is found by Guid alone.
        /// </summary>
        private void Update(ItemIssue itemIssue)
        {
            string query = @"UPDATE ItemIssue SET
      ReturnWeek = @p_returnWeek,
      ReturnYear = @p_returnYear,
      RetailPrice = @p_retailPrice
WHERE Guid = @p_guid;";

            var dparams = new DbParameter[4];
            dparams[0] = _currentDb.CreateParameter("@p_guid", itemIssue.Guid);
            dparams[1] = _currentDb.CreateParameter("@p_returnWeek", itemIssue.ReturnWeek);
            dparams[2] = _currentDb.CreateParameter("@p_returnYear", itemIssue.ReturnYear);
            dparams[3] = _currentDb.CreateParameter("@p_retailPrice", itemIssue.RetailPrice);

            _currentDb.ExecuteCommand(query, dparams);
        }

        /// <summary>
        /// Column list used by the parameterless GetAll; it has no WarehouseId or Quantity.
        /// </summary>
        private string GetSelect()
        {
            return "SELECT Guid, ItemKeyId, IssueId, ReturnWeek, ReturnYear, RetailPrice FROM ItemIssue";
        }

        /// <summary>
        /// Maps a row to an ItemIssue marked as not new. It reads each column only when
        /// IsNullOrNotExists allows it, so the same mapper serves queries with different column
        /// sets. Guid stays Guid.Empty when absent or unparseable. Week, year, warehouse and price
        /// go through ToString and Convert, so a non-numeric value throws; Quantity instead uses
        /// StringUtils.StringToDecimal.
        /// </summary>
        private ItemIssue FillFromDataRow(DataRow dr)
        {
            if (dr == null)
            {
                return null;
            }

            var itemIssue = new ItemIssue
            {
                IsNew = false,
                Guid = Guid.Empty
            };

            Guid guid;
            if (!dr.IsNullOrNotExists("Guid") && Guid.TryParse(dr["Guid"].ToString(), out guid))
            {
                itemIssue.Guid = guid;
            }

            if (!dr.IsNullOrNotExists("ItemKeyId"))
            {
                itemIssue.ItemKeyId = dr["ItemKeyId"].ToString();
            }

            if (!dr.IsNullOrNotExists("IssueId"))
            {
                itemIssue.IssueId = dr["IssueId"].ToString();
            }

            if (!dr.IsNullOrNotExists("ReturnWeek"))
            {
                itemIssue.ReturnWeek = Convert.ToInt32(dr["ReturnWeek"].ToString());
            }

            if (!dr.IsNullOrNotExists("ReturnYear"))
            {
                itemIssue.ReturnYear = Convert.ToInt32(dr["ReturnYear"].ToString());
            }

            if (!dr.IsNullOrNotExists("WarehouseId"))
            {
                itemIssue.WarehouseId = Convert.ToInt32(dr["WarehouseId"].ToString());
            }

            if (!dr.IsNullOrNotExists("RetailPrice"))
            {
                itemIssue.RetailPrice = Convert.ToDecimal(dr["RetailPrice"].ToString());
            }

            if (!dr.IsNullOrNotExists("Quantity"))
            {
                itemIssue.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
            }

            return itemIssue;
        }
        #endregion
    }
}
