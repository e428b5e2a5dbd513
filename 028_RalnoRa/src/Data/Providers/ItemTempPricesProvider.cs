/*
 * Stores and reads pending item prices in the ItemTempPrices table: five net and five retail
 * prices per item, five ignore flags, a new tax value, an apply date and flag, and the task,
 * document and detail they belong to. Writes go through Save or SaveList as MySQL upserts, so a
 * row whose key already exists is overwritten rather than duplicated. Reads map each DataRow
 * through FillItemTempPrice into entities collected as lists, a dictionary or a key set. Every
 * query and transaction goes through the DbUniversal held in _currentDb, so a caller can group
 * several calls with StartTransaction, CommitTransaction and RollbackTransaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
      public class ItemTempPricesProvider
	  {
        /// <summary>
        /// Connection every method uses; the transaction methods at the end of the class act on
        /// this same object, so a transaction a caller starts covers later Save or Delete calls
        /// made on this provider.
        /// </summary>
        private DbUniversal _currentDb;
          
        /// <summary>
        /// Binds the provider to the database returned by Db.CurrentDatabase.
        /// </summary>
        public ItemTempPricesProvider()
		{
            this._currentDb = Db.CurrentDatabase;
		}

        /// <summary>
        /// Binds the provider to the given DbUniversal instead, so its commands and transactions
        /// run on that connection.
        /// </summary>
        public ItemTempPricesProvider(DbUniversal context)
        {
            this._currentDb = context;
        }

        //CRUD TRANSACTION

        public void Save(ItemTempPrices itemPrices)
        {
            // One parameter per inserted column, 22 in all; each named parameter is referenced
            // twice in the SQL below, once in VALUES and once in the UPDATE list.
            System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[22];
            parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemPrices.ItemKeyId);
            parameters[1] = _currentDb.CreateParameter("@p_netPrice1", itemPrices.NetPrice1);
            parameters[2] = _currentDb.CreateParameter("@p_netPrice2", itemPrices.NetPrice2);
            parameters[3] = _currentDb.CreateParameter("@p_netPrice3", itemPrices.NetPrice3);
            parameters[4] = _currentDb.CreateParameter("@p_netPrice4", itemPrices.NetPrice4);
            parameters[5] = _currentDb.CreateParameter("@p_netPrice5", itemPrices.NetPrice5);
            parameters[6] = _currentDb.CreateParameter("@p_retailPrice1", itemPrices.RetailPrice1);
            parameters[7] = _currentDb.CreateParameter("@p_retailPrice2", itemPrices.RetailPrice2);
            parameters[8] = _currentDb.CreateParameter("@p_retailPrice3", itemPrices.RetailPrice3);
            parameters[9] = _currentDb.CreateParameter("@p_retailPrice4", itemPrices.RetailPrice4);
            parameters[10] = _currentDb.CreateParameter("@p_retailPrice5", itemPrices.RetailPrice5);
            parameters[11] = _currentDb.CreateParameter("@p_applypricesdate", itemPrices.ApplyPricesDate);
            parameters[12] = _currentDb.CreateParameter("@p_applyondate", itemPrices.ApplyOnDate);
            parameters[13] = _currentDb.CreateParameter("@p_appTaskGuid", itemPrices.AppTaskGuid);
            parameters[14] = _currentDb.CreateParameter("@p_ignoreprice1", itemPrices.IgnorePrice1);
            parameters[15] = _currentDb.CreateParameter("@p_ignoreprice2", itemPrices.IgnorePrice2);
            parameters[16] = _currentDb.CreateParameter("@p_ignoreprice3", itemPrices.IgnorePrice3);
            parameters[17] = _currentDb.CreateParameter("@p_ignoreprice4", itemPrices.IgnorePrice4);
            parameters[18] = _currentDb.CreateParameter("@p_ignoreprice5", itemPrices.IgnorePrice5);
            parameters[19] = _currentDb.CreateParameter("@p_documentGuid", itemPrices.DocumentGuid);
            parameters[20] = _currentDb.CreateParameter("@p_detailGuid", itemPrices.DetailGuid);
            parameters[21] = _currentDb.CreateParameter("@p_newTax", itemPrices.NewTax);

            // MySQL upsert: when the insert hits an existing unique or primary key, the ON
            // DUPLICATE KEY UPDATE part overwrites every listed column except ItemKeyId with the
            // same parameter values instead of failing.
            string sql = "INSERT INTO ItemTempPrices (ItemKeyId, NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, RetailPrice1, RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, ApplyPricesDate, ApplyOnDate, AppTaskGuid, IgnorePrice1, IgnorePrice2, IgnorePrice3, IgnorePrice4, IgnorePrice5, DocumentGuid, DetailGuid, NewTax) VALUES ( @p_itemKeyId, @p_netPrice1, @p_netPrice2, @p_netPrice3, @p_netPrice4, @p_netPrice5, @p_retailPrice1, @p_retailPrice2, @p_retailPrice3, @p_retailPrice4, @p_retailPrice5, @p_applypricesdate, @p_applyondate, @p_appTaskGuid, @p_ignoreprice1, @p_ignoreprice2, @p_ignoreprice3, @p_ignoreprice4, @p_ignoreprice5, @p_documentGuid, @p_detailGuid, @p_newTax) ON DUPLICATE KEY UPDATE  NetPrice1 = @p_netPrice1, NetPrice2 = @p_netPrice2, NetPrice3 = @p_netPrice3, NetPrice4 = @p_netPrice4, NetPrice5 = @p_netPrice5, RetailPrice1 = @p_retailPrice1, RetailPrice2 = @p_retailPrice2, RetailPrice3 = @p_retailPrice3, RetailPrice4 = @p_retailPrice4, RetailPrice5 = @p_retailPrice5, ApplyPricesDate = @p_applypricesdate, ApplyOnDate = @p_applyondate, AppTaskGuid = @p_appTaskGuid, IgnorePrice1 = @p_ignoreprice1, IgnorePrice2 = @p_ignoreprice2, IgnorePrice3 = @p_ignoreprice3, IgnorePrice4 = @p_ignoreprice4, IgnorePrice5 = @p_ignoreprice5, DocumentGuid = @p_documentGuid, DetailGuid = @p_detailGuid, NewTax = @p_newTax";
            _currentDb.ExecuteCommand(sql, parameters);
        }

        public void Delete(ItemTempPrices tempPrices)
        {
            System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[2];

            // Both conditions must match, so the same item held under a different task keeps its
            // row.
            string sql = "DELETE FROM ItemTempPrices WHERE ItemKeyId =@p_itemKeyId AND AppTaskGuid = @p_taskGuid";
            parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", tempPrices.ItemKeyId);
            // The task Guid is sent in its string form, the same form GetAllFromTask and
            // DeleteAllFromTaskJoinTask take as their parameter.
            parameters[1] = _currentDb.CreateParameter("@p_taskGuid", tempPrices.AppTaskGuid.ToString());
            _currentDb.ExecuteCommand(sql, parameters);
        }

        public void DeleteAllFromTaskJoinTask(string taskGuid)
        {
            System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];

            // MySQL multi-table delete: it removes the matching ItemTempPrices rows and their
            // AppTasks row in one statement. Because of the INNER JOIN, temp prices whose task row
            // no longer exists are not matched and stay in the table.
            string sql = "DELETE ItemTempPrices , task FROM ItemTempPrices INNER JOIN AppTasks task ON task.Guid = ItemTempPrices.AppTaskGuid WHERE ItemTempPrices.AppTaskGuid = @p_taskGuid";
            parameters[0] = _currentDb.CreateParameter("@p_taskGuid", taskGuid);
            _currentDb.ExecuteCommand(sql, parameters);
        }

        //SELECTS
        public List<ItemTempPrices> GetAll()
        {
            List<ItemTempPrices> tempPricesList = new List<ItemTempPrices>();
            string sql = "SELECT * FROM ItemTempPrices";
            DataTable dt = _currentDb.GetDataTable(sql);
            // GetDataTable may return null here, in which case the caller gets an empty list
            // rather than null.
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ItemTempPrices tempPrice = new ItemTempPrices();
                    FillItemTempPrice(dr, tempPrice);
                    tempPricesList.Add(tempPrice);
                }
            }
            return tempPricesList;
        }

        public List<ItemTempPrices> GetAllFromTask(string taskGuid)
        {
            List<ItemTempPrices> tempPricesList = new List<ItemTempPrices>();
            System.Data.Common.DbParameter[] parameters = new System.Data.Common.DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_taskGuid", taskGuid);

            // Rows are selected by the task Guid text; rows of other tasks are left out, and a
            // null table again gives an empty list.
            string sql = "SELECT * FROM ItemTempPrices WHERE AppTaskGuid = @p_taskGuid";
            DataTable dt = _currentDb.GetDataTable(sql, parameters);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ItemTempPrices tempPrice = new ItemTempPrices();
                    FillItemTempPrice(dr, tempPrice);
                    tempPricesList.Add(tempPrice);
                }
            }
            return tempPricesList;
        }

        public void Fill(Dictionary<string, ItemTempPrices> dictionary)
        {
            string sql = "SELECT * FROM ItemTempPrices";
            DataTable dt = _currentDb.GetDataTable(sql);
            // A null argument is replaced only inside this method, so rows read into it are not
            // visible to the caller; pass an existing dictionary to receive them.
            if (dictionary == null) { dictionary = new Dictionary<string, ItemTempPrices>(); }
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ItemTempPrices tempPrice = new ItemTempPrices();
                    FillItemTempPrice(dr, tempPrice);
                    // Entries are keyed by ItemKeyId; the first row read for a key wins and later
                    // rows with the same key are only logged. For example, two rows for item "A"
                    // under different tasks leave just the first one in the dictionary.
                    if (!dictionary.ContainsKey(tempPrice.ItemKeyId))
                    {
                        dictionary.Add(tempPrice.ItemKeyId, tempPrice);
                    }
                    else
                    {
                        Log.Write("Duplicate Key Fill ItemTempPricesDictionary: " + tempPrice.ItemKeyId);
                    }
                }
            }
        }

        //Data Fills
        private static void FillItemTempPrice(DataRow dr, ItemTempPrices tempPrices)
        {
            // Each column is copied only when not DBNull, so a null column leaves the property at
            // the value the new ItemTempPrices already holds.
            if (!dr.IsNull("ItemKeyId"))
            {
                tempPrices.ItemKeyId = dr["ItemKeyId"].ToString();
            }
            if (!dr.IsNull("NetPrice1"))
            {
                // Prices are read by turning the column value into text and parsing it with
                // StringUtils.StringToDecimal rather than by a direct cast.
                tempPrices.NetPrice1 = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
            }
            if (!dr.IsNull("NetPrice2"))
            {
                tempPrices.NetPrice2 = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
            }
            if (!dr.IsNull("NetPrice3"))
            {
                tempPrices.NetPrice3 = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
            }
            if (!dr.IsNull("NetPrice4"))
            {
                tempPrices.NetPrice4 = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
            }
            if (!dr.IsNull("NetPrice5"))
            {
                tempPrices.NetPrice5 = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
            }
            if (!dr.IsNull("RetailPrice1"))
            {
                tempPrices.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
            }
            if (!dr.IsNull("RetailPrice2"))
            {
                tempPrices.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
            }
            if (!dr.IsNull("RetailPrice3"))
            {
                tempPrices.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
            }
            if (!dr.IsNull("RetailPrice4"))
            {
                tempPrices.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
            }
            if (!dr.IsNull("RetailPrice5"))
            {
                tempPrices.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
            }
            if (!dr.IsNull("ApplyOnDate"))
            {
                // Convert.ToBoolean accepts a bool or a numeric column value, where any non-zero
                // number becomes true.
                tempPrices.ApplyOnDate =  Convert.ToBoolean(dr["ApplyOnDate"]);
            }
            if (!dr.IsNull("ApplyPricesDate"))
            {
                tempPrices.ApplyPricesDate = Convert.ToDateTime(dr["ApplyPricesDate"]);
            }
            if (!dr.IsNull("IgnorePrice1")){
                tempPrices.IgnorePrice1 = Convert.ToBoolean(dr["IgnorePrice1"]);
            }
            if (!dr.IsNull("IgnorePrice2"))
            {
                tempPrices.IgnorePrice2 = Convert.ToBoolean(dr["IgnorePrice2"]);
            }
            if (!dr.IsNull("IgnorePrice3"))
            {
                tempPrices.IgnorePrice3 = Convert.ToBoolean(dr["IgnorePrice3"]);
            }
            if (!dr.IsNull("IgnorePrice4"))
            {
                tempPrices.IgnorePrice4 = Convert.ToBoolean(dr["IgnorePrice4"]);
            }
            if (!dr.IsNull("IgnorePrice5"))
            {
                tempPrices.IgnorePrice5 = Convert.ToBoolean(dr["IgnorePrice5"]);
            }
            if (!dr.IsNull("DocumentGuid"))
            {
                tempPrices.DocumentGuid = dr["DocumentGuid"].ToString();
            }
            if (!dr.IsNull("DetailGuid"))
            {
                tempPrices.DetailGuid = dr["DetailGuid"].ToString();
            }
            if (!dr.IsNull("NewTax"))
            {
                // The column is converted to text and then to int, so Convert.ToInt32 throws a
                // FormatException if that text is not a whole number.
                tempPrices.NewTax = Convert.ToInt32(dr["NewTax"].ToString());
            }
            // new Guid() is the default Guid; it stays in place when AppTaskGuid is null or its
            // text does not parse, because TryParse does not throw.
            Guid taskGuid = new Guid();
            if (!dr.IsNull("AppTaskGuid")) { Guid.TryParse(dr["AppTaskGuid"].ToString(), out taskGuid); }
            tempPrices.AppTaskGuid = taskGuid;
        }
        //------------------------------------------------------------------------------
        //                          CUSTOM SELECTS
        //-----------------------------------------------------------------------------
        public Dictionary<string, string> GetScheduleTasks()
        {
            Dictionary<string, string> tasks = new Dictionary<string,string>();
            // Joins each temp price to its task and keeps only distinct task, description and date
            // combinations, giving one row per task that still has pending prices.
            string sql = "SELECT DISTINCT AppTaskGuid, APP.Description, APP.ExecutionDate FROM itemtempprices INNER JOIN apptasks as APP ON AppTaskGuid = APP.Guid";
            System.Data.DataTable dataTable = _currentDb.GetDataTable(sql);
            if(dataTable != null)
            {
                foreach (System.Data.DataRow dr in dataTable.Rows)
                {
                    string guid = dr["AppTaskGuid"].ToString();
                    string description = dr["Description"].ToString();
                    string date = dr["ExecutionDate"].ToString();
                    // The first row seen for a task Guid is kept; its value is the description and
                    // execution date joined as "description - date".
                    if(!tasks.ContainsKey(guid))
                    {
                        tasks.Add(guid, string.Format("{0} - {1}", description, date));
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Devolve Keys para ItemTempPrices
        /// </summary>
        public HashSet<string> GetAllItemKeyId()
        {
            HashSet<string> list = new HashSet<string>();
            // DISTINCT already removes repeated keys in SQL; the null check and Contains below
            // also skip null keys and any repeats left after string conversion.
            string sql = "SELECT DISTINCT ItemKeyId FROM ItemTempPrices";

            DataTable dt = _currentDb.GetDataTable(sql);
            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (!dr.IsNull("ItemKeyId") && !list.Contains(dr["ItemKeyId"].ToString()))
                    {
                        list.Add(dr["ItemKeyId"].ToString());
                    }
                }
            }

            return list;
        }
        public void SaveList(List<ItemTempPrices> data)
        {
            // Every row contributes 22 parameters whose names end in the row index, so one
            // statement can carry many rows. For two rows, parameters 0 to 21 end in "_0", 22 to
            // 43 end in "_1", and sql becomes "( @p_itemKeyId_0, ... @p_newTax_0), (
            // @p_itemKeyId_1, ... @p_newTax_1)".
            IDbDataParameter[] parameters = new IDbDataParameter[data.Count * 22];
            int iter = 0;
            string sql = string.Empty;
            for (int i = 0; i < data.Count; ++i)
            {
                ItemTempPrices itemPrices = data[i];
                parameters[iter++] = _currentDb.CreateParameter("@p_itemKeyId_" + i, itemPrices.ItemKeyId);
                parameters[iter++] = _currentDb.CreateParameter("@p_netPrice1_" + i, itemPrices.NetPrice1);
                parameters[iter++] = _currentDb.CreateParameter("@p_netPrice2_" + i, itemPrices.NetPrice2);
                parameters[iter++] = _currentDb.CreateParameter("@p_netPrice3_" + i, itemPrices.NetPrice3);
                parameters[iter++] = _currentDb.CreateParameter("@p_netPrice4_" + i, itemPrices.NetPrice4);
                parameters[iter++] = _currentDb.CreateParameter("@p_netPrice5_" + i, itemPrices.NetPrice5);
                parameters[iter++] = _currentDb.CreateParameter("@p_retailPrice1_" + i, itemPrices.RetailPrice1);
                parameters[iter++] = _currentDb.CreateParameter("@p_retailPrice2_" + i, itemPrices.RetailPrice2);
                parameters[iter++] = _currentDb.CreateParameter("@p_retailPrice3_" + i, itemPrices.RetailPrice3);
                parameters[iter++] = _currentDb.CreateParameter("@p_retailPrice4_" + i, itemPrices.RetailPrice4);
                parameters[iter++] = _currentDb.CreateParameter("@p_retailPrice5_" + i, itemPrices.RetailPrice5);
                parameters[iter++] = _currentDb.CreateParameter("@p_applypricesdate_" + i, itemPrices.ApplyPricesDate);
                parameters[iter++] = _currentDb.CreateParameter("@p_applyondate_" + i, itemPrices.ApplyOnDate);
                parameters[iter++] = _currentDb.CreateParameter("@p_appTaskGuid_" + i, itemPrices.AppTaskGuid);
                parameters[iter++] = _currentDb.CreateParameter("@p_ignoreprice1_" + i, itemPrices.IgnorePrice1);
                parameters[iter++] = _currentDb.CreateParameter("@p_ignoreprice2_" + i, itemPrices.IgnorePrice2);
                parameters[iter++] = _currentDb.CreateParameter("@p_ignoreprice3_" + i, itemPrices.IgnorePrice3);
                parameters[iter++] = _currentDb.CreateParameter("@p_ignoreprice4_" + i, itemPrices.IgnorePrice4);
                parameters[iter++] = _currentDb.CreateParameter("@p_ignoreprice5_" + i, itemPrices.IgnorePrice5);
                parameters[iter++] = _currentDb.CreateParameter("@p_documentGuid_" + i, itemPrices.DocumentGuid);
                parameters[iter++] = _currentDb.CreateParameter("@p_detailGuid_" + i , itemPrices.DetailGuid);
                parameters[iter++] = _currentDb.CreateParameter("@p_newTax_" + i , itemPrices.NewTax);
                // The row tuple for the last element gets no trailing ", ", so the joined VALUES
                // list ends cleanly before ON DUPLICATE KEY UPDATE.
                if (itemPrices.Equals(data.Last()))
                {
                    sql += "( @p_itemKeyId_" + i +", @p_netPrice1_" + i +", @p_netPrice2_" + i +", @p_netPrice3_" + i +", @p_netPrice4_" + i +", @p_netPrice5_" + i +", @p_retailPrice1_" + i +", @p_retailPrice2_" + i +", @p_retailPrice3_" + i +", @p_retailPrice4_" + i +", @p_retailPrice5_" + i +", @p_applypricesdate_" + i +", @p_applyondate_" + i +", @p_appTaskGuid_" + i +", @p_ignoreprice1_" + i +", @p_ignoreprice2_" + i +", @p_ignoreprice3_" + i +", @p_ignoreprice4_" + i +", @p_ignoreprice5_" + i +", @p_documentGuid_" + i +", @p_detailGuid_" + i +", @p_newTax_" + i +")";
                }
                else
                {
                    sql += "( @p_itemKeyId_" + i +", @p_netPrice1_" + i +", @p_netPrice2_" + i +", @p_netPrice3_" + i +", @p_netPrice4_" + i +", @p_netPrice5_" + i +", @p_retailPrice1_" + i +", @p_retailPrice2_" + i +", @p_retailPrice3_" + i +", @p_retailPrice4_" + i +", @p_retailPrice5_" + i +", @p_applypricesdate_" + i +", @p_applyondate_" + i +", @p_appTaskGuid_" + i +", @p_ignoreprice1_" + i +", @p_ignoreprice2_" + i +", @p_ignoreprice3_" + i +", @p_ignoreprice4_" + i +", @p_ignoreprice5_" + i +", @p_documentGuid_" + i +", @p_detailGuid_"+ i +", @p_newTax_"+ i +"), ";
                }
            }
            // The tuples fill the {0} slot. VALUES(column) in the update list refers to the value
            // that row tried to insert, which is needed because each row's parameters carry a
            // different suffix and cannot be named once as in Save.
            string statement = string.Format("INSERT INTO ItemTempPrices (ItemKeyId, NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, RetailPrice1, RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, ApplyPricesDate, ApplyOnDate, AppTaskGuid, IgnorePrice1, IgnorePrice2, IgnorePrice3, IgnorePrice4, IgnorePrice5, DocumentGuid, DetailGuid, NewTax) VALUES {0} ON DUPLICATE KEY UPDATE  NetPrice1 = VALUES(NetPrice1), NetPrice2 = VALUES(NetPrice2), NetPrice3 = VALUES(NetPrice3), NetPrice4 = VALUES(NetPrice4), NetPrice5 = VALUES(NetPrice5), RetailPrice1 = VALUES(RetailPrice1), RetailPrice2 = VALUES(RetailPrice2), RetailPrice3 =VALUES(RetailPrice3), RetailPrice4 = VALUES(RetailPrice4), RetailPrice5 = VALUES(RetailPrice5), ApplyPricesDate = VALUES(ApplyPricesDate), ApplyOnDate = VALUES(ApplyOnDate), AppTaskGuid = VALUES(AppTaskGuid), IgnorePrice1 = VALUES(IgnorePrice1), IgnorePrice2 = VALUES(IgnorePrice2), IgnorePrice3 = VALUES(IgnorePrice3), IgnorePrice4 = VALUES(IgnorePrice4), IgnorePrice5 = VALUES(IgnorePrice5), DocumentGuid = VALUES(DocumentGuid), DetailGuid = VALUES(DetailGuid), NewTax = VALUES(NewTax)", sql);
            _currentDb.ExecuteCommand(statement, parameters);
        }

        public void DeleteByItems(List<string> items)
        {
            List<KeyValuePair<string, System.Data.Common.DbParameter[]>> list = new List<KeyValuePair<string, System.Data.Common.DbParameter[]>>();
            for (int i = 0; i < items.Count; i++)
            {
                // MySQL multi-table delete: removes every temp price row for the item plus the
                // itemcostchanges rows sharing its DetailGuid. The LEFT JOIN lets temp prices with
                // no matching cost change still be deleted.
                string sql = "DELETE ItemTempPrices , costchanges FROM ItemTempPrices LEFT JOIN itemcostchanges costchanges ON costchanges.DetailGuid = ItemTempPrices.DetailGuid WHERE ItemTempPrices.ItemKeyId = @p_itemKeyId";
                string item = items[i];
                // Each statement gets its own one-element parameter array, so reusing the name
                // @p_itemKeyId across statements does not clash.
                var parameter = new System.Data.Common.DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", item) };
                list.Add(new KeyValuePair<string, System.Data.Common.DbParameter[]>(sql, parameter));
            }

            // All statements are built first and then run inside one transaction, so either every
            // item is removed or, on the first failure, none are.
            _currentDb.StartTransaction();
            foreach (var pair in list)
            {
                try
                {
                    _currentDb.ExecuteCommand(pair.Key, pair.Value);
                }
                catch (Exception ex)
                {
                    // The rollback comes before rethrowing, so the exception reaches the caller
                    // with nothing committed; statements after the failing one are not attempted.
                    _currentDb.RollbackTransaction();
                    throw ex;
                }
            }
            _currentDb.CommitTransaction();
        }

        public void DeleteItemPricesList(List<ItemTempPrices> tempPricesList)
        { 
                // Runs Delete for each entry inside one transaction; each call uses the same
                // _currentDb on which this transaction was started.
                _currentDb.StartTransaction();
                try
                {
                    foreach (var item in tempPricesList)
                    {
                        // Each call deletes only the row matching that entry's ItemKeyId and
                        // AppTaskGuid.
                        Delete(item);
                    }
                    _currentDb.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Any failure rolls back the deletes already made for earlier entries before
                    // the exception is rethrown.
                    _currentDb.RollbackTransaction();
                    throw ex;
                }
        }
        //STARTTRASACTION
        public void StartTransaction()
        {
            // Opens a transaction on _currentDb so the caller can group several calls on this
            // provider, such as Save, and finish them with CommitTransaction or
            // RollbackTransaction.
            _currentDb.StartTransaction();
        }

        public void CommitTransaction()
        {
            // Commits the transaction opened on _currentDb, making the grouped writes permanent
            // together.
            _currentDb.CommitTransaction();
        }

        public void RollbackTransaction()
        {
            // Discards the writes made on _currentDb since the transaction was started.
            _currentDb.RollbackTransaction();
        }
    }
}
