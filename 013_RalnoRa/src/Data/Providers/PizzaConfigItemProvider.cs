/*
 * Loads and saves pizza configuration items in the PizzaConfigItem table, keyed by an integer Id.
 * The read methods share GetFromDataRow for mapping, and GetAllActiveConfigItems filters one
 * configuration's items against the in-memory GlobalVars.GlobalListItemBE list. Save routes to
 * Insert or Update, which share one parameter set from GetParameters. Database failures are logged
 * and rethrown rather than swallowed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class PizzaConfigItemProvider : IEntityProvider<PizzaConfigItemBE>
    {
        private DbUniversal _currentDb;

        public PizzaConfigItemProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public PizzaConfigItemProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        public PizzaConfigItemBE Get(string KeyId)
        {
            throw new NotImplementedException();
        }

        public List<PizzaConfigItemBE> GetAll()
        {
            var returnList = new List<PizzaConfigItemBE>();
            try
            {
                DataTable dt = this._currentDb.GetDataTable(
                    "Select " +
                    "    id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type " +
                    "    From PizzaConfigItem;");

                // A null table yields an empty list rather than null, so callers can iterate the
                // result directly.
                if (dt == null) return returnList;

                for (int cnt = 0; cnt < dt.Rows.Count; cnt++)
                {
                    PizzaConfigItemBE item = GetFromDataRow(dt.Rows[cnt]);
                    returnList.Add(item);
                }

                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public List<PizzaConfigItemBE> GetAllForPizzaConfig(int pizzaConfigId)
        {
            // The parameters are built before the try, so a failure in CreateParameter is not
            // logged by the catch below.
            var parms = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_pizzaConfigId", pizzaConfigId)
            };
            var returnList = new List<PizzaConfigItemBE>();
            try
            {
                DataTable dt = this._currentDb.GetDataTable(
                    "Select " +
                    "    id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type " +
                    "    From PizzaConfigItem" +
                    "    Where" +
                    "        PizzaConfigId = @p_pizzaConfigId;", parms);

                if (dt == null) return new List<PizzaConfigItemBE>();

                for (int cnt = 0; cnt < dt.Rows.Count; cnt++)
                {
                    PizzaConfigItemBE item = GetFromDataRow(dt.Rows[cnt]);
                    returnList.Add(item);
                }

                return returnList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        
        // Get all the pizza config items whose item is not discontinued in the global list
        public List<PizzaConfigItemBE> GetAllActiveConfigItems(int pizzaConfigId)
        {
            var activeList = GetAllForPizzaConfig(pizzaConfigId)
                .FindAll(pizzaConfigItem =>
                {
                    // SingleOrDefault throws InvalidOperationException when two global items share
                    // a KeyId. An item with no global match is kept, so only items that are found
                    // and marked Discontinued are dropped: keys A (active), B (discontinued) and C
                    // (not in the list) leave A and C.
                    var listItem = GlobalVars.GlobalListItemBE.SingleOrDefault(item => item.KeyId.Equals(pizzaConfigItem.ItemKeyId));
                    if (listItem != null && listItem.Discontinued) return false;
                    
                    return true;
                });

            return activeList;
        }

        #region Privates
        private static PizzaConfigItemBE GetFromDataRow(DataRow dr)
        {
            // Id, PizzaConfigId and Type are parsed from their text form with Convert.ToInt32, so
            // those columns must hold integers; a NULL becomes an empty string and throws
            // FormatException. Price is converted by StringUtils.StringToDecimal.
            return new PizzaConfigItemBE()
            {
                Id = Convert.ToInt32(dr["Id"].ToString()),
                PizzaConfigId = Convert.ToInt32(dr["PizzaConfigId"].ToString()),
                ItemKeyId = dr["ItemKeyId"].ToString(),
                ItemDescription = dr["ItemDescription"].ToString(),
                Description = dr["Description"].ToString(),
                Price = StringUtils.StringToDecimal(dr["Price"].ToString()),
                Type = Convert.ToInt32(dr["Type"].ToString())
            };
        }
        #endregion

        public bool Delete(PizzaConfigItemBE Entity)
        {
            var parms = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", Entity.Id)
            };
            try
            {
                // True when at least one row was removed; an Id that matches nothing returns false
                // rather than throwing.
                return this._currentDb.ExecuteCommand("Delete from PizzaConfigItem" +
                                                     "    Where" +
                                                     "        Id = @p_id;", parms) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Save(PizzaConfigItemBE Entity, bool isNew)
        {
            // isNew decides which statement runs; the chosen method logs and rethrows on failure,
            // and its row-count result is returned unchanged.
            if (!isNew) return Update(Entity);

            return Insert(Entity);
        }

        public bool Insert(PizzaConfigItemBE item)
        {
            var dbParms = GetParameters(item);

            try
            {
                // Id is not in the column list, so the new row's Id comes from the table itself.
                // The @p_id value from GetParameters is passed along but not referenced by this
                // statement, and item.Id is not set after the insert; GetLastId can read the
                // highest Id afterwards.
                return this._currentDb.ExecuteCommand(
                    "Insert into PizzaConfigItem(" +
                    "    PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type " +
                    ")values(" +
                    "    @p_pizzaConfigId, @p_itemKeyId, @p_itemDescription, @p_description, @p_price, @p_type " +
                    ");", dbParms) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(PizzaConfigItemBE item)
        {
            var dbParms = GetParameters(item);

            try
            {
                // Matches on Id and rewrites every other column; returns false when no row has
                // that Id.
                return this._currentDb.ExecuteCommand(
                    "Update PizzaConfigItem" +
                    "    Set " +
                    "        pizzaConfigId = @p_pizzaConfigId," +
                    "        ItemKeyId = @p_itemKeyId," +
                    "        ItemDescription = @p_itemDescription," +
                    "        Description = @p_description," +
                    "        Price = @p_price," +
                    "        Type = @p_type" +
                    "    Where " +
                    "        Id = @p_id;", dbParms) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] GetParameters(PizzaConfigItemBE item)
        {
            // One parameter set serves both Insert and Update, so a new column needs a matching
            // entry here and in both SQL strings.
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", item.Id),
                _currentDb.CreateParameter("@p_pizzaConfigId", item.PizzaConfigId),
                _currentDb.CreateParameter("@p_itemKeyId", item.ItemKeyId),
                _currentDb.CreateParameter("@p_itemDescription", item.ItemDescription),
                _currentDb.CreateParameter("@p_description", item.Description),
                _currentDb.CreateParameter("@p_price", item.Price),
                _currentDb.CreateParameter("@p_type", item.Type)
            };
        }

        public void Fill(PizzaConfigItemBE Entity)
        {
            throw new System.NotImplementedException();
        }

        public int GetLastId()
        {
            // ifnull turns an empty table's NULL maximum into 0, so ids 3 and 7 give 7 and no rows
            // give 0; a missing result row also returns 0.
            DataRow dr = this._currentDb.GetDataRow("select ifnull(max(id),0) from PizzaConfigItem;");
            if (dr == null) return 0;
            return Convert.ToInt32(dr[0].ToString());
        }    
    }
}
