/*
 * Reads and writes pizza configurations keyed by item, together with their item lists, through the
 * shared Db data layer. Single-record insert, update, delete and select pass straight to Db.
 * DbSelect then attaches the configuration's items, which PizzaConfigItemBO fetches by the
 * configuration's numeric Id. SelectAll builds its own SQL and maps each PizzaConfig column by
 * hand. DeletePrizzaConfig removes the item rows itself before deleting the configuration.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class PizzaConfigBO
    {
        static PizzaConfigBO _instance;

        public PizzaConfigBO()
        {
        }

        /// <summary>
        /// Creates the shared instance on the first call; every later call returns that same
        /// object.
        /// </summary>
        public static PizzaConfigBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PizzaConfigBO();
            }
            return _instance;
        }

        public int DbInsert(PizzaConfigBE entityBE)
        {
            return Db.PizzaConfigInsert(entityBE);
        }

        public int DbUpdate(PizzaConfigBE entityBE)
        {
            return Db.PizzaConfigUpdate(entityBE);
        }

        public int DbDelete(PizzaConfigBE entityBE)
        {
            return Db.PizzaConfigDelete(entityBE);
        }

        /// <summary>
        /// Returns null when no configuration exists for the item key. Otherwise ListConfigItems is
        /// filled from PizzaConfigItem rows whose config Id equals pizza.Id, so the item list
        /// follows the Id read from the database, not the key.
        /// </summary>
        public PizzaConfigBE DbSelect(string itemkeyId)
        {
            PizzaConfigBE pizza = Db.PizzaConfigSelect(itemkeyId);
            if (pizza != null)
            {
                pizza.ListConfigItems = PizzaConfigItemBO.GetInstance().DbSelectAll(pizza.Id);

                return pizza;
            }
            return null;
        }

        /// <summary>
        /// A null or empty pizzaId selects every configuration; otherwise only rows whose ItemKeyId
        /// equals it are selected. Returns an empty list when the query yields no table, and null
        /// (after logging) when the query or any column conversion throws, so callers must handle
        /// both.
        /// </summary>
        public List<PizzaConfigBE> SelectAll(string pizzaId)
        {
            DataRow itemData;
            PizzaConfigBE entity = null;

            try
            {
                string sql = @"SELECT Id, ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations FROM PizzaConfig ";

                // Backslashes and single quotes are each doubled so the key stays inside the
                // quoted literal; for example O'Neil becomes 'O''Neil'.
                if (!String.IsNullOrEmpty(pizzaId))
                    sql += "WHERE ItemKeyId = '" + pizzaId.Replace("\\", "\\\\").Replace("'", "''") + "'";

                DataTable dataTable = Db.CurrentDatabase.GetDataTable(sql);

                List<PizzaConfigBE> resultList = new List<PizzaConfigBE>();
                if (dataTable != null)
                {
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        itemData = dataTable.Rows[i];
                        entity = new PizzaConfigBE();

                        // Each column is copied only when it is not DB NULL; a NULL leaves the
                        // entity's default value for that property.
                        if (!itemData.IsNull("Id"))
                            entity.Id = Convert.ToInt32(itemData["Id"].ToString());
                        if (!itemData.IsNull("ItemKeyId"))
                            entity.ItemKeyId = itemData["ItemKeyId"].ToString();
                        if (!itemData.IsNull("NumberItems"))
                            entity.NumberItems = Convert.ToInt32(itemData["NumberItems"].ToString());
                        if (!itemData.IsNull("MinimumPrice"))
                            entity.MinimumPrice = StringUtils.StringToDecimal(itemData["MinimumPrice"].ToString());
                        if (!itemData.IsNull("MaximumItems"))
                            entity.MaximumItems = Convert.ToInt32(itemData["MaximumItems"].ToString());
                        if (!itemData.IsNull("SellingRules"))
                            entity.SellingRules = Convert.ToInt32(itemData["SellingRules"].ToString());
                        if (!itemData.IsNull("PayBorder"))
                            entity.PayBorder = DbUtil.GetBoolean(itemData["PayBorder"]);
                        if (!itemData.IsNull("NumberFreeItems"))
                            entity.NumberFreeItems = Convert.ToInt32(itemData["NumberFreeItems"].ToString());
                        if (!itemData.IsNull("Free"))
                            entity.Free = DbUtil.GetBoolean(itemData["Free"]);
                        if (!itemData.IsNull("IsTablet"))
                            entity.IsTablet = DbUtil.GetBoolean(itemData["IsTablet"]);
                        if (!itemData.IsNull("TabletTerminals"))
                            entity.TabletTerminals = itemData["TabletTerminals"].ToString();
                        if (!itemData.IsNull("CloseAfterFlavor"))
                            entity.CloseAfterFlavor = DbUtil.GetBoolean(itemData["CloseAfterFlavor"]);
                        if (!itemData.IsNull("NumberFreeIngredients"))
                            entity.NumberFreeIngredients = Convert.ToInt32(itemData["NumberFreeIngredients"].ToString());                        

                        if (!itemData.IsNull("GroupIdForObservations"))
                            entity.GroupIdForObservations = Convert.ToInt32(itemData["GroupIdForObservations"].ToString());                         
                        
                        if (!itemData.IsNull("PvpForObservations"))
                            entity.PvpForObservations = Convert.ToInt32(itemData["PvpForObservations"].ToString());                         

                        resultList.Add(entity);

                    }
                }

                return resultList;
            }
            catch (Exception e)
            {
                Log.Write(e);

                return null;
            }
        }

        /// <summary>
        /// Returns the largest Id in PizzaConfig. It returns 0 when the table is empty (ifnull
        /// turns the NULL max into 0) or when no row comes back.
        /// </summary>
        public int GetLastId()
        {
            DataRow datarow = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from PizzaConfig;");
            if (datarow != null)
                return Convert.ToInt32(datarow[0].ToString());
            else return 0;
        }

        /// <summary>
        /// Looks up the configuration by the item's KeyId, deletes its PizzaConfigItem rows by that
        /// configuration's Id, then deletes the configuration through DbDelete and returns its
        /// result. An item with no configuration returns 1 and nothing is deleted.
        /// </summary>
        public int DeletePizzaConfig(ItemBE currentItem)
        {
            PizzaConfigBE pConfig = Db.PizzaConfigSelect(currentItem.KeyId);
            if (pConfig != null)
            {
                // Items are deleted first so none are left referring to the Id of a configuration
                // that no longer exists.
                string itemconfigsql = "delete from PizzaConfigItem where PizzaConfigId = "+pConfig.Id.ToString()+";";
                Db.CurrentDatabase.ExecuteCommand(itemconfigsql);

                return DbDelete(pConfig);
              
            }
            else {
                return 1;
            }
        }
    }
}
