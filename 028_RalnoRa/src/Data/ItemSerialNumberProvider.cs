/*
 * Stores and reads item serial numbers in the ItemSerialNumber table, reads and clears their links
 * to document lines in ItemSerialNumberDetail, and works out how many of each serial number every
 * warehouse holds. Every query runs through the single DbUniversal fixed at construction. On
 * PostgreSQL, reads, inserts, updates and deletes also pass the entity through
 * ExtendableObjectDataProvider. The entity readers share GetItemSerialNumber to turn a row into an
 * ItemSerialNumber. The stock methods replay an item's document lines in date order, keeping one
 * running quantity per serial number and warehouse. A traceability report returns a DataTable with
 * translated labels and readable attribute text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Linq;

using MySql.Data.MySqlClient;
using Npgsql;

using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
    /// <summary>
    /// Error handling differs by method. Delete and the list readers log the exception and return
    /// false or an empty list. Get(Guid), Save, the identifier lookup and VerifyIfExist log it and
    /// rethrow. DeleteDetails and the traceability report have no handler, so their exceptions
    /// reach the caller unlogged.
    /// </summary>
    public class ItemSerialNumberProvider : IEntityProvider<ItemSerialNumber>
    {
        /// <summary>
        /// The connection that every command and query in this class uses. Its DbType decides
        /// whether the extendable-field provider is called.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Captures Db.CurrentDatabase once, when the object is built. If the current database is
        /// reassigned later, this instance keeps the connection it took here.
        /// </summary>
        public ItemSerialNumberProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given DbUniversal instead of the current database for every call on this
        /// instance.
        /// </summary>
        public ItemSerialNumberProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Deletes the serial number row whose Guid matches. On PostgreSQL the extendable data is
        /// deleted through ExtendableObjectDataProvider first, then the row itself. Rows in
        /// ItemSerialNumberDetail that point at this serial number are not touched here. It returns
        /// true only when both steps ran without throwing; any exception is logged and gives false.
        /// </summary>
        public bool Delete(ItemSerialNumber Entity)
        {
            try
            {
                string sql = "DELETE FROM ItemSerialNumber WHERE Guid = @p_guid";
                DbParameter[] dbParameters = { _currentDb.CreateParameter("@p_guid", Entity.Guid) };

                if (_currentDb.DbType == DatabaseType.PostgreSQL)
                {
                    new ExtendableObjectDataProvider<ItemSerialNumber>(_currentDb).Delete(Entity);
                }

                _currentDb.ExecuteCommand(sql, dbParameters);

                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Removes every link between serial numbers and the lines of one document, and leaves the
        /// ItemSerialNumber rows in place. There is no try/catch, so a failing command reaches the
        /// caller.
        /// </summary>
        public void DeleteDetails(System.Guid DocumentGuid)
        {
            string sql = "DELETE FROM ItemSerialNumberDetail WHERE DocumentGuid = @p_documentGuid";
            DbParameter[] dbParameters = { _currentDb.CreateParameter("@p_documentGuid", DocumentGuid) };
            _currentDb.ExecuteCommand(sql, dbParameters);
        }

        public void Fill(ItemSerialNumber Entity)
        {
        }

        public ItemSerialNumber Get(string KeyId)
        {
            return null;
        }

        /// <summary>
        /// Appends a Guid filter to GetSelect. It returns null when no row matches, and also when
        /// the row's ItemKeyId is NULL, because GetItemSerialNumber returns null in that case.
        /// Database errors are logged and rethrown.
        /// </summary>
        public ItemSerialNumber Get(Guid guid)
        {
            DbParameter[] dbParameters = new DbParameter[1];
            string sSQL = GetSelect() + " WHERE Guid = @p_guid";

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_guid", guid);
                System.Data.DataRow dr = _currentDb.GetDataRow(sSQL, dbParameters);
                if (dr != null)
                {
                    ItemSerialNumber item = GetItemSerialNumber(dr);
                    return item;
                }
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
        /// Maps every row of the table through GetItemSerialNumber. A null table gives an empty
        /// list. An exception is logged and also gives an empty list, so callers cannot tell a
        /// failure from a table with no rows.
        /// </summary>
        public List<ItemSerialNumber> GetAll()
        {
            try
            {
                List<ItemSerialNumber> list = new List<ItemSerialNumber>();
                string sSQL = GetSelect();
                System.Data.DataTable dt = _currentDb.GetDataTable(sSQL);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        ItemSerialNumber item = GetItemSerialNumber(dr);
                        list.Add(item);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemSerialNumber>();
            }
        }

        /// <summary>
        /// Returns the serial numbers linked to one document line through ItemSerialNumberDetail.
        /// Errors are logged and give an empty list.
        /// </summary>
        public List<ItemSerialNumber> GetAll(System.Guid detailGuid)
        {
            try
            {
                List<ItemSerialNumber> list = new List<ItemSerialNumber>();

                DbParameter[] dbParameters = { _currentDb.CreateParameter("@p_detailGuid", detailGuid) };

                // Selects the same eight columns as GetSelect, taken from the isn alias, so
                // GetItemSerialNumber can read them by name. The LEFT JOIN starts from the detail
                // rows of the line.
                string sSql = "SELECT " + "\r\n                                   " + "isn.Guid," + "\r\n                                   " + "isn.ItemKeyId," + "\r\n                                   " + "isn.Identifier1," + "\r\n                                   " + "isn.Identifier2," + "\r\n                                   " + "isn.Identifier3," + "\r\n                                   " + "isn.SerialNumberType," + "\r\n                                   " + "isn.AttributeCode," + "\r\n                                   " + "isn.BatchGuid" + "\r\n                               FROM" +
                                                    "\r\n                                   " + "ItemSerialNumberDetail AS isnd" + "\r\n                                       " + "LEFT JOIN" + "\r\n                                   " + "ItemSerialNumber AS isn ON isnd.SerialNumberGuid = isn.Guid" + "\r\n                               WHERE" + "\r\n                                   " + "DetailGuid = @p_detailGuid";

                System.Data.DataTable dt = _currentDb.GetDataTable(sSql, dbParameters);
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var dr = dt.Rows[i];
                        ItemSerialNumber item = GetItemSerialNumber(dr);
                        list.Add(item);
                    }
                }
                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemSerialNumber>();
            }
        }

        /// <summary>
        /// Inserts a serial number still marked new, updates one that was loaded; it counts as
        /// stored afterwards.
        /// </summary>
        public bool Save(ItemSerialNumber Entity)
        {
            // IsNew is cleared only after Save(Entity, isNew) has returned. That overload rethrows
            // on failure, so an entity whose insert failed stays marked new and a second Save
            // tries the INSERT again.
            bool saved = Save(Entity, Entity.IsNew);
            Entity.IsNew = false;
            return saved;
        }

        /// <summary>
        /// The serial numbers of the rows of a document's serial number select (DetailGuid and the
        /// ItemSerialNumber columns), by document line.
        /// </summary>
        public Dictionary<Guid, List<ItemSerialNumber>> GetAll(System.Data.DataTable serialNumbersTable)
        {
            var results = new Dictionary<Guid, List<ItemSerialNumber>>();
            foreach (System.Data.DataRow dr in serialNumbersTable.Rows)
            {
                ItemSerialNumber item = GetItemSerialNumber(dr);
                Guid detailGuid;
                // A row is skipped when GetItemSerialNumber returns null (its ItemKeyId is NULL)
                // or when DetailGuid does not parse; a DBNull, for example, turns into an empty
                // string and fails TryParse. For example, rows (A,s1), (A,s2) and (B,s3) give
                // {A:[s1,s2], B:[s3]}.
                if (item == null || !Guid.TryParse(dr["DetailGuid"].ToString(), out detailGuid))
                {
                    continue;
                }
                if (!results.ContainsKey(detailGuid))
                {
                    results[detailGuid] = new List<ItemSerialNumber>();
                }
                results[detailGuid].Add(item);
            }
            return results;
        }

        /// <summary>
        /// Chooses INSERT or UPDATE only from isNew and ignores Entity.IsNew; it also leaves IsNew
        /// unchanged, unlike the one-argument overload. Failures are logged and rethrown, so the
        /// only value it returns is true.
        /// </summary>
        public bool Save(ItemSerialNumber Entity, bool isNew)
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

        /// <summary>
        /// Writes all eight columns of a new row. The serial number type is stored as its Id, and
        /// the batch is stored as BatchGuid.
        /// </summary>
        private void Insert(ItemSerialNumber itemSerialNumber)
        {
            DbParameter[] dbParameters = new DbParameter[8];
            string sSql = "INSERT INTO ItemSerialNumber\r\n\t\t          (\r\n\t\t            Guid, ItemKeyId, Identifier1, Identifier2, Identifier3, SerialNumberType, AttributeCode, BatchGuid\r\n\t\t          )\r\n\t\t          VALUES\r\n\t\t          (\r\n                    @p_guid, @p_itemKeyId, @p_identifier1, @p_identifier2, @p_identifier3, @p_serialNumberType, @p_attributeCode, @p_batchGuid\r\n\t\t          );";

            dbParameters[0] = _currentDb.CreateParameter("@p_guid", itemSerialNumber.Guid);
            dbParameters[1] = _currentDb.CreateParameter("@p_itemKeyId", itemSerialNumber.ItemKeyId);
            dbParameters[2] = _currentDb.CreateParameter("@p_identifier1", itemSerialNumber.Identifier1);
            dbParameters[3] = _currentDb.CreateParameter("@p_identifier2", itemSerialNumber.Identifier2);
            dbParameters[4] = _currentDb.CreateParameter("@p_identifier3", itemSerialNumber.Identifier3);
            dbParameters[5] = _currentDb.CreateParameter("@p_serialNumberType", itemSerialNumber.SerialNumberType.Id);
            dbParameters[6] = _currentDb.CreateParameter("@p_attributeCode", itemSerialNumber.AttributeCode);
            dbParameters[7] = _currentDb.CreateParameter("@p_batchGuid", itemSerialNumber.BatchGuid);

            // On PostgreSQL the extendable fields are saved through ExtendableObjectDataProvider
            // before the INSERT runs. Other database types run only the INSERT.
            if (_currentDb.DbType == DatabaseType.PostgreSQL)
            {
                new ExtendableObjectDataProvider<ItemSerialNumber>(_currentDb).Save(itemSerialNumber, false);
            }

            _currentDb.ExecuteCommand(sSql, dbParameters);
        }

        /// <summary>
        /// Overwrites the seven data columns of the row matched by Guid; the Guid itself is never
        /// changed. The parameter set and the PostgreSQL step are the same as in Insert.
        /// </summary>
        private void Update(ItemSerialNumber itemSerialNumber)
        {
            string sSql = "UPDATE ItemSerialNumber " +
                            "\r\n                            SET\r\n                                ItemKeyId = @p_itemKeyId, " +
                            "\r\n                                Identifier1 = @p_identifier1, " +
                            "\r\n                                Identifier2 = @p_identifier2, " +
                            "\r\n                                Identifier3 = @p_identifier3, " +
                            "\r\n                                SerialNumberType = @p_serialNumberType, " +
                            "\r\n                                AttributeCode = @p_attributeCode, " +
                            "\r\n                                BatchGuid = @p_batchGuid" +
                            "\r\n                            WHERE Guid = @p_guid;";

            DbParameter[] dbParameters = new DbParameter[8];

            dbParameters[0] = _currentDb.CreateParameter("@p_guid", itemSerialNumber.Guid);
            dbParameters[1] = _currentDb.CreateParameter("@p_itemKeyId", itemSerialNumber.ItemKeyId);
            dbParameters[2] = _currentDb.CreateParameter("@p_identifier1", itemSerialNumber.Identifier1);
            dbParameters[3] = _currentDb.CreateParameter("@p_identifier2", itemSerialNumber.Identifier2);
            dbParameters[4] = _currentDb.CreateParameter("@p_identifier3", itemSerialNumber.Identifier3);
            dbParameters[5] = _currentDb.CreateParameter("@p_serialNumberType", itemSerialNumber.SerialNumberType.Id);
            dbParameters[6] = _currentDb.CreateParameter("@p_attributeCode", itemSerialNumber.AttributeCode);
            dbParameters[7] = _currentDb.CreateParameter("@p_batchGuid", itemSerialNumber.BatchGuid);

            if (_currentDb.DbType == DatabaseType.PostgreSQL)
            {
                new ExtendableObjectDataProvider<ItemSerialNumber>(_currentDb).Save(itemSerialNumber, false);
            }

            _currentDb.ExecuteCommand(sSql, dbParameters);
        }

        /// <summary>
        /// Looks up one serial number of an item by an identifier value, with its quantity in a
        /// warehouse. identifier 1, 2 or 3 chooses which Identifier column is compared to keyid;
        /// any other value adds no identifier condition. A null or empty attributeCode adds no
        /// attribute condition. It returns the first entry left by FillListItemSerialNumber, or
        /// null when none is left. Errors are logged and rethrown.
        /// </summary>
        public ItemSerialNumber Get(string keyid, int identifier, string itemKeyId, string attributeCode, Guid batchGuid, int warehouse)
        {
            DbParameter[] dbParameters = new DbParameter[4];
            // Pairs every document line of the item with every serial number of that item. The
            // LEFT JOIN to the detail table matches only when that line actually references that
            // serial number. Ordering by TaxPointDate and then id lets FillListItemSerialNumber
            // replay the movements in date order. The <<WHERE>> placeholder is replaced further
            // down.
            string sql = "SELECT isn.*, \r\n                                  isnd.SerialNumberGuid, \r\n                                  db.stockflow,\r\n                                  db.OriginWarehouse,\r\n                                  db.DestinationWarehouse\r\n                           FROM\r\n                               DocumentsBodys AS db\r\n                                   INNER JOIN\r\n                               ItemSerialNumber AS isn ON db.ItemKeyId = isn.ItemKeyId\r\n                                   LEFT JOIN\r\n                               ItemSerialNumberDetail AS isnd ON isn.Guid = isnd.SerialNumberGuid\r\n                                   AND db.Guid = isnd.DetailGuid\r\n                           WHERE\r\n                               <<WHERE>>\r\n                           ORDER BY db.TaxPointDate , db.id;";

            // Keeps a pair when the line has stock flow 1, 2 or 3 and references the serial
            // number, or when it has stock flow 5 with or without a link. So a flow-5 line yields
            // a row for every serial number of the item, and SerialNumberGuid is NULL on the rows
            // it does not reference.
            string where = "db.itemKeyId = @p_itemKeyId\r\n                                   AND BatchGuid = @p_batchGuid\r\n                                   AND (((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)\r\n                                   AND NOT isnd.SerialNumberGuid IS NULL) OR (db.StockFlow = 5)) ";

            if (identifier == 1)
            {
                where += " AND isn.Identifier1 = @p_keyId";
            }
            else if (identifier == 2)
            {
                where += " AND isn.Identifier2 = @p_keyId";
            }
            else if (identifier == 3)
            {
                where += " AND isn.Identifier3 = @p_keyId";
            }

            if (!string.IsNullOrEmpty(attributeCode))
            {
                where += " AND isn.AttributeCode = @p_atributeCode ";
            }

            // Only fixed condition text is spliced into the SQL; keyid, itemKeyId, the attribute
            // code and the batch are passed as parameters.
            sql = sql.Replace("<<WHERE>>", where);

            try
            {
                // All four parameters are always created, including @p_keyId and @p_atributeCode
                // when the condition text does not refer to them.
                dbParameters[0] = _currentDb.CreateParameter("@p_keyId", keyid);
                dbParameters[1] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dbParameters[2] = _currentDb.CreateParameter("@p_atributeCode", attributeCode);
                dbParameters[3] = _currentDb.CreateParameter("@p_batchGuid", batchGuid);

                System.Data.DataTable dt = _currentDb.GetDataTable(sql, dbParameters);

                List<ItemSerialNumber> itemSerialNumbers = new();
                if (dt != null)
                {
                    itemSerialNumbers = FillListItemSerialNumber(dt, warehouse);
                }

                // With a warehouse greater than 0, the list holds only that warehouse's entries,
                // so this is the first serial number found there.
                if (itemSerialNumbers.Count > 0) return itemSerialNumbers[0];

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The same query as the identifier lookup, without the identifier condition. It returns
        /// every serial number entry of the item and batch, one entry per warehouse, kept only for
        /// the given warehouse when that is greater than 0. Errors are logged and give an empty
        /// list.
        /// </summary>
        public List<ItemSerialNumber> GetAll(string itemKeyId, string attributeCode, Guid batchGuid, int warehouse)
        {
            try
            {
                List<ItemSerialNumber> itemSerialNumbers = new();
                string sql = "SELECT isn.*, \r\n                                      isnd.SerialNumberGuid, \r\n                                      db.stockflow,\r\n                                      db.OriginWarehouse,\r\n                                      db.DestinationWarehouse\r\n                               FROM\r\n                                   DocumentsBodys AS db\r\n                                       INNER JOIN\r\n                                   ItemSerialNumber AS isn ON db.ItemKeyId = isn.ItemKeyId\r\n                                       LEFT JOIN\r\n                                   ItemSerialNumberDetail AS isnd ON isn.Guid = isnd.SerialNumberGuid\r\n                                       AND db.Guid = isnd.DetailGuid\r\n                               WHERE\r\n                                   <<WHERE>>\r\n                               ORDER BY db.TaxPointDate , db.id;";

                string where = "db.itemKeyId = @p_itemKeyId\r\n                                       AND BatchGuid = @p_batchGuid\r\n                                       AND (((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)\r\n                                       AND NOT isnd.SerialNumberGuid IS NULL) OR (db.StockFlow = 5)) ";

                if (!string.IsNullOrEmpty(attributeCode))
                {
                    where += "AND isn.AttributeCode = @p_atributeCode ";
                }

                sql = sql.Replace("<<WHERE>>", where);

                DbParameter[] dbParameters = new DbParameter[3];
                dbParameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dbParameters[1] = _currentDb.CreateParameter("@p_atributeCode", attributeCode);
                dbParameters[2] = _currentDb.CreateParameter("@p_batchGuid", batchGuid);

                System.Data.DataTable dt = _currentDb.GetDataTable(sql, dbParameters);
                if (dt != null)
                {
                    itemSerialNumbers = FillListItemSerialNumber(dt, warehouse);
                }

                return itemSerialNumbers;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemSerialNumber>();
            }
        }

        /// <summary>
        /// Replays the rows of an availability query into running quantities. Each pair of serial
        /// number Guid and warehouse gets one entry, and that entry is reused for every later row
        /// with the same pair. For example, a flow-1 line into warehouse 1, followed by a flow-2
        /// line from warehouse 1 to warehouse 3, raises warehouse 1 by one and lowers it by one,
        /// and raises warehouse 3 by one.
        /// </summary>
        private List<ItemSerialNumber> FillListItemSerialNumber(System.Data.DataTable dt, int warehouse) { 
            List<ItemSerialNumber> itemSerialNumbers = new();
            Dictionary<string, ItemSerialNumber> dicItemSerialNumbers = new();
            ItemSerialNumber itemSerialNumber;

            Guid guid = Guid.Empty;
            Guid? serialNumberGuid = null;
            int stockFlow = -1;
            int originWarehouse = 0;
            int destinationWarehouse = 0;

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                // The per-row values are reset at the start of each pass, so a NULL column in this
                // row never reuses the value read from the row before.
                guid = Guid.Empty;
                serialNumberGuid = null;
                stockFlow = -1;
                originWarehouse = 0;
                destinationWarehouse = 0;

                var dr = dt.Rows[i];

                if (!dr.IsNull("Guid"))
                {
                    // A NULL Guid leaves Guid.Empty, so all such rows share the same key for each
                    // warehouse.
                    guid = new Guid(dr["Guid"].ToString());
                }

                if (!dr.IsNull("OriginWarehouse"))
                {
                    originWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString());
                }

                if (!dr.IsNull("DestinationWarehouse"))
                {
                    destinationWarehouse = Convert.ToInt32(dr["DestinationWarehouse"].ToString());
                }

                // The key is the Guid text joined by "_" to the origin warehouse number. The same
                // serial number in warehouses 1 and 3 therefore has two separate entries.
                if (dicItemSerialNumbers.ContainsKey(guid + "_" + originWarehouse))
                {
                    itemSerialNumber = dicItemSerialNumbers[guid + "_" + originWarehouse];
                }
                else
                {
                    // The first row for a key maps the full entity, with its extendable fields on
                    // PostgreSQL, and tags it with the origin warehouse. Later rows with that key
                    // only change its quantity.
                    itemSerialNumber = GetItemSerialNumber(dr);
                    itemSerialNumber.WarehouseId = originWarehouse;
                    dicItemSerialNumbers.Add(guid + "_" + originWarehouse, itemSerialNumber);
                }

                if (!dr.IsNull("SerialNumberGuid"))
                {
                    serialNumberGuid = new Guid(dr["SerialNumberGuid"].ToString());
                }
                if (!dr.IsNull("Stockflow"))
                {
                    stockFlow = Convert.ToInt32(dr["Stockflow"].ToString());
                }

                // Stock flow 1 adds one to the origin entry, and flows 2 and 3 take one away. Flow
                // 5 sets the quantity outright: 1 when this line references the serial number and
                // 0 when it does not. Any other value leaves the quantity as it is.
                if (stockFlow == 1)
                {
                    itemSerialNumber.AvailableQuantity++;
                }
                else if (stockFlow == 2 || stockFlow == 3)
                {
                    itemSerialNumber.AvailableQuantity--;
                }
                else if (stockFlow == 5)
                {
                    if (serialNumberGuid.HasValue)
                    {
                        itemSerialNumber.AvailableQuantity = 1;
                    }
                    else
                    {
                        itemSerialNumber.AvailableQuantity = 0;
                    }
                }

                //Fazer o mesmo para o destínado
                if (destinationWarehouse != 0)
                {
                    // For a line that also has a destination warehouse, the mirror entry moves the
                    // opposite way: flow 1 takes one away and flows 2 and 3 add one. Flow 5 does
                    // not change the destination. A new destination entry starts as Clone() of the
                    // origin entry, with its quantity set to 0 and its warehouse set to the
                    // destination. A NULL or 0 destination skips this block.
                    ItemSerialNumber destinationItemSerialNumber = new ItemSerialNumber();

                    if (dicItemSerialNumbers.ContainsKey(guid + "_" + destinationWarehouse))
                    {
                        destinationItemSerialNumber = dicItemSerialNumbers[guid + "_" + destinationWarehouse];
                    }
                    else
                    {
                        destinationItemSerialNumber = itemSerialNumber.Clone();
                        destinationItemSerialNumber.AvailableQuantity = 0;
                        destinationItemSerialNumber.WarehouseId = destinationWarehouse;
                        dicItemSerialNumbers.Add(guid + "_" + destinationWarehouse, destinationItemSerialNumber);
                    }

                    if (stockFlow == 1)
                    {
                        destinationItemSerialNumber.AvailableQuantity--;
                    }
                    else if (stockFlow == 2 || stockFlow == 3)
                    {
                        destinationItemSerialNumber.AvailableQuantity++;
                    }
                }
            }

            if (dicItemSerialNumbers.Count > 0)
            {
                // Every key in the dictionary becomes one entry of the result.
                itemSerialNumbers = dicItemSerialNumbers.Values.ToList();
            }

            // A warehouse of 0 or below keeps every warehouse. Entries whose quantity is 0 or
            // negative stay in the list here, unlike in GetAllItemSerialNumberStock.
            if (itemSerialNumbers.Count > 0
                && warehouse != -1 && warehouse > 0)
            {
                itemSerialNumbers = itemSerialNumbers.Where(x => x.WarehouseId == warehouse).ToList();
            }

            return itemSerialNumbers;
        }

        /// <summary>
        /// Counts the serial numbers of the given type whose chosen identifier equals value.
        /// identifier 1, 2 or 3 picks the column; any other value adds no identifier condition, so
        /// every serial number of that type is counted. It returns true when at least one matches.
        /// Errors are logged and rethrown.
        /// </summary>
        public bool VerifyIfExist(string value, int identifier, string itemKeyId, int typeId, bool isGlobal)
        {
            int count = 0;

            string sql = "SELECT\r\n                               COUNT(Guid) AS Count\r\n                           FROM\r\n                               ItemSerialNumber\r\n                           WHERE\r\n                                SerialNumberType = @p_serialNumberTypeId\r\n                               <<WHERE>>\r\n                                ";

            string sqlWhere = "";

            DbParameter[] dbParameters = new DbParameter[3];

            if (identifier == 1)
            {
                sqlWhere += " AND Identifier1 = @p_value";
            }
            else if (identifier == 2)
            {
                sqlWhere += " AND Identifier2 = @p_value";
            }
            else if (identifier == 3)
            {
                sqlWhere += " AND Identifier3 = @p_value";
            }

            // When isGlobal is true the item condition is left out, so a value already used on
            // another item of the same type also counts as existing.
            if (!isGlobal)
            {
                sqlWhere += " AND ItemKeyId = @p_itemKeyId";
            }

            sql = sql.Replace("<<WHERE>>", sqlWhere);

            try
            {
                // All three parameters are created even when the condition text does not refer to
                // @p_value or @p_itemKeyId.
                dbParameters[0] = _currentDb.CreateParameter("@p_value", value);
                dbParameters[1] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
                dbParameters[2] = _currentDb.CreateParameter("@p_serialNumberTypeId", typeId);

                System.Data.DataRow dr = _currentDb.GetDataRow(sql, dbParameters);

                // A missing row or a NULL Count leaves count at 0, so the method returns false.
                if (dr != null)
                {
                    if (!dr.IsNull("Count"))
                    {
                        count = Convert.ToInt32(dr["Count"].ToString());
                    }

                    if (count > 0)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Has no WHERE clause, so callers can append their own. It lists the columns that
        /// GetItemSerialNumber reads.
        /// </summary>
        private string GetSelect()
        {
            return "SELECT Guid, ItemKeyId, Identifier1, Identifier2, Identifier3, SerialNumberType, AttributeCode, BatchGuid FROM ItemSerialNumber";
        }

        /// <summary>
        /// Builds an entity from a row and marks it as not new, because it came from the database.
        /// DataRow.IsNull throws when a column is missing, so the row must carry all eight columns
        /// read here. The Guid is set first, but a NULL ItemKeyId returns null and discards the
        /// object; that is the only case that returns null.
        /// </summary>
        public ItemSerialNumber GetItemSerialNumber(System.Data.DataRow dr)
        {
            ItemSerialNumber itemSerialNumber = new ItemSerialNumber();
            itemSerialNumber.IsNew = false;

            int id = 0;
            
            if (!dr.IsNull("Guid"))
            {
                itemSerialNumber.Guid = new Guid(dr["Guid"].ToString());
            }
            
            if (!dr.IsNull("ItemKeyId"))
            {
                itemSerialNumber.ItemKeyId = dr["ItemKeyId"].ToString();
            }
            else
            {
                return null;
            }

            if (!dr.IsNull("Identifier1"))
            {
                itemSerialNumber.Identifier1 = dr["Identifier1"].ToString();
            }
            if (!dr.IsNull("Identifier2"))
            {
                itemSerialNumber.Identifier2 = dr["Identifier2"].ToString();
            }
            if (!dr.IsNull("Identifier3"))
            {
                itemSerialNumber.Identifier3 = dr["Identifier3"].ToString();
            }

            // The type is looked up by id in GlobalVars.GlobalSerialNumberTypes. An id that is not
            // there leaves SerialNumberType as the new entity had it.
            if (!dr.IsNull("SerialNumberType"))
            {
                id = Convert.ToInt32(dr["SerialNumberType"].ToString());
                if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(id))
                {
                    itemSerialNumber.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[id];
                }
            }

            if (!dr.IsNull("AttributeCode"))
            {
                itemSerialNumber.AttributeCode = dr["AttributeCode"].ToString();
            }

            if (!dr.IsNull("BatchGuid"))
            {
                itemSerialNumber.BatchGuid = new Guid(dr["BatchGuid"].ToString());
            }

            //Campos estendíveis
            if (_currentDb.DbType == DatabaseType.PostgreSQL)
            {
                // Fill takes the variable by ref, so whatever instance the provider leaves in it
                // is the one returned.
                new ExtendableObjectDataProvider<ItemSerialNumber>(_currentDb).Fill(ref itemSerialNumber);
            }

            return itemSerialNumber;
        }

        /// <summary>
        /// Lists the item's serial numbers with their quantity per warehouse, plus batch key, batch
        /// type and warehouse description, across all batches and attributes. A null or empty
        /// itemKeyId returns an empty list without running a query. Errors are logged and give an
        /// empty list.
        /// </summary>
        public List<ItemSerialNumberStock> GetAllItemSerialNumberStock(string itemKeyId)
        {

            if (string.IsNullOrEmpty(itemKeyId))
            {
                return new List<ItemSerialNumberStock>();
            }

            try
            {
                List<ItemSerialNumberStock> itemSerialNumbers = new();
                Dictionary<string, ItemSerialNumberStock> dicItemSerialNumbers = new Dictionary<string, ItemSerialNumberStock>();

                // The same movement query as the availability lookups, with a LEFT JOIN to
                // ItemBatch for the batch key and type, and without batch or attribute conditions.
                string sql = "SELECT isn.*,\r\n" +
                                      "ib.KeyId AS BatchKeyId,\r\n" +
                                      "ib.BatchTypeId AS BatchTypeId,\r\n" +
                                      "isnd.SerialNumberGuid, \r\n" +
                                      "db.stockflow,\r\n" +
                                      "db.OriginWarehouse,\r\n" +
                                      "db.DestinationWarehouse\r\n" +
                               "FROM\r\n" +
                                   "DocumentsBodys AS db\r\n" +
                                       "INNER JOIN\r\n" +
                                   "ItemSerialNumber AS isn ON db.ItemKeyId = isn.ItemKeyId\r\n" +
                                       "LEFT JOIN\r\n" +
                                   "ItemSerialNumberDetail AS isnd ON isn.Guid = isnd.SerialNumberGuid\r\n" +
                                       "AND db.Guid = isnd.DetailGuid\r\n" +
                                      "LEFT JOIN\r\n" +
                                   "ItemBatch AS ib ON isn.BatchGuid = ib.Guid\r\n" +
                               "WHERE\r\n" +
                                   "db.itemKeyId = @p_itemKeyId\r\n" +
                                   "AND (((db.StockFlow = 1 OR db.StockFlow = 2 OR db.StockFlow = 3)\r\n" +
                                   "AND NOT isnd.SerialNumberGuid IS NULL) OR (db.StockFlow = 5))\r\n" +
                               "ORDER BY db.TaxPointDate , db.id;";

                DbParameter[] dbParameters = { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) };
                System.Data.DataTable dt = _currentDb.GetDataTable(sql, dbParameters);

                if (dt != null)
                {
                    int type = 0;
                    Guid guid = Guid.Empty;
                    Guid? serialNumberGuid = null;
                    int stockFlow = -1;
                    int originWarehouse = 0;
                    int destinationWarehouse = 0;

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // A fresh stock object is made for every row, but it is replaced by the
                        // stored entry when the key already exists; only the entries in the
                        // dictionary reach the result.
                        var itemSerialNumberStock = new ItemSerialNumberStock();

                        type = 0;
                        guid = Guid.Empty;
                        serialNumberGuid = null;
                        stockFlow = -1;
                        originWarehouse = 0;
                        destinationWarehouse = 0;

                        var dr = dt.Rows[i];

                        if (!dr.IsNull("Guid"))
                        {
                            guid = new Guid(dr["Guid"].ToString());
                        }

                        if (!dr.IsNull("OriginWarehouse"))
                        {
                            originWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString());
                        }

                        if (!dr.IsNull("DestinationWarehouse"))
                        {
                            destinationWarehouse = Convert.ToInt32(dr["DestinationWarehouse"].ToString());
                        }

                        if (dicItemSerialNumbers.ContainsKey(guid + "_" + originWarehouse))
                        {
                            itemSerialNumberStock = dicItemSerialNumbers[guid + "_" + originWarehouse];
                        }
                        else
                        {
                            // The stock entry is filled straight from the columns instead of
                            // through GetItemSerialNumber. It gets no Guid and no extendable
                            // fields, and a NULL ItemKeyId still creates an entry.
                            if (!dr.IsNull("ItemKeyId"))
                            {
                                itemSerialNumberStock.ItemKeyId = dr["ItemKeyId"].ToString();
                            }

                            itemSerialNumberStock.WarehouseId = originWarehouse;

                            // The description comes from GlobalVars.GlobalListWarehouses; a
                            // warehouse id not in that list leaves WarehouseDescription unset.
                            WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == itemSerialNumberStock.WarehouseId);

                            if (warehouse != null)
                            {
                                itemSerialNumberStock.WarehouseDescription = warehouse.Description;
                            }

                            if (!dr.IsNull("Identifier1"))
                            {
                                itemSerialNumberStock.Identifier1 = dr["Identifier1"].ToString();
                            }
                            if (!dr.IsNull("Identifier2"))
                            {
                                itemSerialNumberStock.Identifier2 = dr["Identifier2"].ToString();
                            }
                            if (!dr.IsNull("Identifier3"))
                            {
                                itemSerialNumberStock.Identifier3 = dr["Identifier3"].ToString();
                            }

                            if (!dr.IsNull("SerialNumberType"))
                            {
                                type = Convert.ToInt32(dr["SerialNumberType"].ToString());
                                if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(type))
                                {
                                    itemSerialNumberStock.SerialNumberType = GlobalVars.GlobalSerialNumberTypes[type];
                                }
                            }

                            if (!dr.IsNull("AttributeCode"))
                            {
                                itemSerialNumberStock.AttributeCode = dr["AttributeCode"].ToString();
                            }

                            if (!dr.IsNull("BatchGuid"))
                            {
                                itemSerialNumberStock.BatchGuid = new Guid(dr["BatchGuid"].ToString());
                            }

                            if (!dr.IsNull("BatchKeyId"))
                            {
                                itemSerialNumberStock.BatchKeyId = dr["BatchKeyId"].ToString();
                            }

                            if (!dr.IsNull("BatchTypeId"))
                            {
                                itemSerialNumberStock.BatchTypeId = Convert.ToInt32(dr["BatchTypeId"].ToString());
                            }

                            dicItemSerialNumbers.Add(guid + "_" + originWarehouse, itemSerialNumberStock);
                        }

                        if (!dr.IsNull("SerialNumberGuid"))
                        {
                            serialNumberGuid = new Guid(dr["SerialNumberGuid"].ToString());
                        }
                        if (!dr.IsNull("Stockflow"))
                        {
                            stockFlow = Convert.ToInt32(dr["Stockflow"].ToString());
                        }

                        // Uses the same counting rule as FillListItemSerialNumber: flow 1 adds
                        // one, flows 2 and 3 take one away, and flow 5 sets 1 or 0 depending on
                        // whether this line references the serial number.
                        if (stockFlow == 1)
                        {
                            itemSerialNumberStock.AvailableQuantity++;
                        }
                        else if (stockFlow == 2 || stockFlow == 3)
                        {
                            itemSerialNumberStock.AvailableQuantity--;
                        }
                        else if (stockFlow == 5)
                        {
                            if (serialNumberGuid.HasValue)
                            {
                                itemSerialNumberStock.AvailableQuantity = 1;
                            }
                            else
                            {
                                itemSerialNumberStock.AvailableQuantity = 0;
                            }
                        }

                        //Fazer o mesmo para o destínado
                        if (destinationWarehouse != 0)
                        {
                            ItemSerialNumberStock destinationItemSerialNumber = new ItemSerialNumberStock();

                            if (dicItemSerialNumbers.ContainsKey(guid + "_" + destinationWarehouse))
                            {
                                destinationItemSerialNumber = dicItemSerialNumbers[guid + "_" + destinationWarehouse];
                            }
                            else
                            {
                                // A new destination entry copies the origin entry, starts at
                                // quantity 0, and gets the destination warehouse and its
                                // description.
                                destinationItemSerialNumber = itemSerialNumberStock.Clone();
                                destinationItemSerialNumber.AvailableQuantity = 0;
                                destinationItemSerialNumber.WarehouseId = destinationWarehouse;

                                WarehouseBE warehouse = GlobalVars.GlobalListWarehouses.FirstOrDefault(x => x.Id == destinationItemSerialNumber.WarehouseId);
                                if (warehouse != null)
                                {
                                    destinationItemSerialNumber.WarehouseDescription = warehouse.Description;
                                }

                                dicItemSerialNumbers.Add(guid + "_" + destinationWarehouse, destinationItemSerialNumber);
                            }

                            if (stockFlow == 1)
                            {
                                destinationItemSerialNumber.AvailableQuantity--;
                            }
                            else if (stockFlow == 2 || stockFlow == 3)
                            {
                                destinationItemSerialNumber.AvailableQuantity++;
                            }
                        }
                    }
                }

                if (dicItemSerialNumbers.Count > 0)
                {
                    // Drops entries whose net quantity is 0 and keeps negative ones. A serial
                    // number received into warehouse 1 and later issued from it ends at 0 there
                    // and is not listed.
                    itemSerialNumbers = dicItemSerialNumbers.Values.ToList().Where(x => x.AvailableQuantity != 0).ToList();
                }

                return itemSerialNumbers;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemSerialNumberStock>();
            }
        }

        /// <summary>
        /// Returns one row per movement of each of the item's serial numbers: document, batch,
        /// attributes, stock flow, stock behaviour, warehouse and entity, newest first. The rows
        /// are grouped by serial number, attribute, batch, warehouse and stock flow.
        /// </summary>
        public DataTable ItemSerialNumberTraceabilityReport(string itemKeyId)
        {
            DbParameter[] dbParameters = new DbParameter[1];

            // Non-PostgreSQL engines build the document identifier with ||, and PostgreSQL uses
            // Concat. This choice reads IniFile.DbType, not _currentDb. Translated labels for
            // stock flows 1 to 5 and stock behaviours 0 to 2 are written into the SQL as literals
            // through EscapeSqlText; any other value gets the label for 32201.
            var sql = "SELECT " +
                            (IniFile.DbType != DatabaseType.PostgreSQL ? "xconfigdocumentstypes.KeyId || ' ' || documentsBodys.SerieId || '/' || documentsBodys.Number " : "\r\n                                " + "Concat(xconfigdocumentstypes.KeyId, " + "' ', " + "documentsBodys.SerieId, '/', documentsBodys.Number) " + "\r\n                            ")
                            + " AS DocumentIdentifier,\r\n                                iso.ItemKeyId AS ItemKeyId,\r\n                                documentsBodys.ItemDescription AS ItemDescription,\r\n                                isn.AttributeCode AS AttributeCode,\r\n                                serialnumbertype.Description as SerialNumberDescription,\r\n                                ib.KeyId AS BatchKeyId,\r\n                                batchtype.Description AS BatchTypeDescription,\r\n                                isn.Identifier1 AS Identifier1,\r\n                                isn.Identifier2 AS Identifier2,\r\n                                isn.Identifier3 AS Identifier3,\r\n                                iso.TaxPointDate AS StockDate,\r\n                                case\r\n                                     when iso.StockFlow = 1 then '"
                            + EscapeSqlText(Language.Translate(32202))
                            + "'\r\n                                     when iso.StockFlow = 2 then '"
                            + EscapeSqlText(Language.Translate(32203))
                            + "'\r\n                                     when iso.StockFlow = 3 then '"
                            + EscapeSqlText(Language.Translate(20320))
                            + "'\r\n                                     when iso.StockFlow = 4 then '"
                            + EscapeSqlText(Language.Translate(20321))
                            + "'\r\n                                     when iso.StockFlow = 5 then '"
                            + EscapeSqlText(Language.Translate(20322))
                            + "'\r\n                                     else '"
                            + EscapeSqlText(Language.Translate(32201))
                            + "'\r\n                                end as StockFlow, \r\n                                case\r\n                                     when DocumentsBodys.StockBehavior = 0 then '"
                            + EscapeSqlText(Language.Translate(37144))
                            + "'\r\n                                     when DocumentsBodys.StockBehavior = 1 then '"
                            + EscapeSqlText(Language.Translate(37145))
                            + "'\r\n                                     when DocumentsBodys.StockBehavior = 2 then '"
                            + EscapeSqlText(Language.Translate(37146))
                            + "'                                     \r\n                                     else '"
                            + EscapeSqlText(Language.Translate(32201))
                            + "'\r\n                                end as StockBehavior,                                 \r\n                                xconfigwarehouses.Description AS WarehouseDescription,\r\n                                documentsBodys.EntityKeyId AS EntityKeyId,\r\n                                entities.Name as EntityDescription,\r\n                                documentsBodys.Terminal AS Terminal\r\n                            FROM\r\n                                ItemSerialNumberDetail AS isnd\r\n                                    LEFT JOIN\r\n                                ItemSerialNumber AS isn ON isnd.SerialNumberGuid = isn.Guid\r\n                                    left join\r\n                                serialnumbertype ON serialnumbertype.id = isn.SerialNumberType\r\n                                    LEFT JOIN\r\n                                ItemStockOrders AS iso ON isnd.DetailGuid = iso.DetailGuid\r\n                                    LEFT JOIN\r\n                                ItemBatch AS ib ON isn.BatchGuid = ib.Guid\r\n                                    LEFT JOIN\r\n                                batchtype ON batchtype.id = ib.BatchTypeId\r\n                                    LEFT JOIN\r\n                                documentsbodys ON documentsbodys.Guid = isnd.DetailGuid\r\n                                    left join\r\n                                xconfigdocumentstypes ON xconfigdocumentstypes.id = documentsbodys.DocumentTypeId\r\n                                    left join\r\n                                Entities ON entities.keyid = documentsBodys.EntityKeyId\r\n                                    left join\r\n                                xconfigwarehouses ON xconfigwarehouses.id = iso.WarehouseId\r\n                            where\r\n                                iso.ItemKeyId = @p_itemKeyId\r\n                            GROUP BY isn.Guid , isn.AttributeCode , isn.BatchGuid , iso.WarehouseId , iso.StockFlow\r\n                            ORDER by iso.TaxPointDate DESC;"
                ;

            dbParameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
            DataTable dataTable = _currentDb.GetDataTable(sql, dbParameters);

            // Clone copies the columns but no rows. Each row's AttributeCode is overwritten in the
            // source table and then copied across by ImportRow, so the result holds readable
            // attribute text instead of the stored code.
            DataTable dataTableTemp = dataTable.Clone();

            DataRow[] rowsTemp = dataTable.Select();
            for (int i = 0; i < rowsTemp.Length; i++)
            {
                rowsTemp[i]["AttributeCode"] = FillAttributesColumn(rowsTemp[i]["AttributeCode"].ToString());
                dataTableTemp.ImportRow(rowsTemp[i]);
            }

            return dataTableTemp;
        }

        /// <summary>
        /// Makes a translated text safe inside a single-quoted SQL literal by doubling its quotes.
        /// A null text becomes an empty string, and it's becomes it''s.
        /// </summary>
        private static string EscapeSqlText(string text)
        {
            return (text ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        /// Turns a stored attribute code into readable text. ItemAttributeElement.FromKey splits
        /// the code into attribute and value ids. Each pair is looked up in
        /// GlobalVars.GlobalDicItemAttribute and the attribute's Values, and written as "Name:
        /// Value". The pairs are joined by "; ", for example "Colour: Red; Size: M". An element
        /// with an unknown attribute or value is left out.
        /// </summary>
        public string FillAttributesColumn(string attributeString)
        {

            if (!string.IsNullOrEmpty(attributeString))
            {
                List<ItemAttributeElement> list = ItemAttributeElement.FromKey(attributeString);
                List<string> attributes = new List<string>();
                foreach (var element in list)
                {
                    if (GlobalVars.GlobalDicItemAttribute.ContainsKey(element.ItemAttributeId))
                    {
                        ItemAttribute itemAttribute = GlobalVars.GlobalDicItemAttribute[element.ItemAttributeId];
                        ItemAttributeValue itemAttributeValue = itemAttribute.Values.FirstOrDefault(x => x.Id == element.ItemAttributeValueId);

                        if (itemAttributeValue != null)
                        {
                            attributes.Add(itemAttribute.Name + ": " + itemAttributeValue.Value);
                        }
                    }
                }

                return string.Join("; ", attributes);
            }
            else
            {
                // A null or empty code gives the translated text 39617 instead of an empty cell.
                return Language.Translate(39617);
            }
        }
    }
}
