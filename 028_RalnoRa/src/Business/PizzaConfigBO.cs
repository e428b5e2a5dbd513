/*
 * Manages pizza configurations in the PizzaConfig table and their component rows in
 * PizzaConfigItem. Single-row CRUD goes through static Db calls. DbSelect also fills the
 * configuration's ListConfigItems through PizzaConfigItemBO, so a loaded configuration arrives
 * with its items. SelectAll reads the table directly through Db.CurrentDatabase and does not load
 * items. GetLastId reports the highest stored id. DeletePizzaConfig removes a configuration's item
 * rows before deleting the configuration itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class PizzaConfigBO
    {
		/// <summary>
		/// Created on the first GetInstance call and reused after that; the public constructor
		/// still allows separate instances.
		/// </summary>
		private static PizzaConfigBO _instance;
		public static PizzaConfigBO GetInstance()
		{
			if (PizzaConfigBO._instance == null)
			{
				PizzaConfigBO._instance = new PizzaConfigBO();
			}
			return PizzaConfigBO._instance;
		}
        #region "Constructors"

        public PizzaConfigBO()
        {

        }

        #endregion
        #region CRUD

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
        /// Items are attached only when a configuration is found. For example, an item whose
        /// configuration has Id 7 gets the PizzaConfigItem rows with PizzaConfigId 7. When no
        /// configuration exists, the method returns null.
        /// </summary>
        public PizzaConfigBE DbSelect(string itemkeyId)
        {
            PizzaConfigBE result = Db.PizzaConfigSelect(itemkeyId);
            if (result != null)
            {
                result.ListConfigItems = PizzaConfigItemBO.GetInstance().DbSelectAll(result.Id);
                return result;
            }
            return null;
        }

        public List<PizzaConfigBE> SelectAll(string pizzaId)
        {
            try
            {
                // Every column named here is read by name below, so adding a property means
                // changing both places. There is no ORDER BY, so rows come in whatever order the
                // database returns.
                string sql = "SELECT Id, ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations FROM PizzaConfig ";

                // A null or empty pizzaId returns every configuration. Otherwise the id is
                // filtered on ItemKeyId with its single quotes doubled.
                if (!string.IsNullOrEmpty(pizzaId))
                {
                    sql += "WHERE ItemKeyId = '" + pizzaId.Replace("'", "''") + "'";
                }

                // Unlike DbSelect, this path leaves ListConfigItems unfilled on every returned
                // configuration.
                System.Data.DataTable tbPizzaConfigs = Db.CurrentDatabase.GetDataTable(sql);

                List<PizzaConfigBE> listPizzaConfigs = new List<PizzaConfigBE>();
                if (tbPizzaConfigs != null)
                {
                    for (int i = 0; i < tbPizzaConfigs.Rows.Count; i++)
                    {
                        System.Data.DataRow dr = tbPizzaConfigs.Rows[i];

                        PizzaConfigBE pConfig = new PizzaConfigBE();

                        // NULL columns are skipped and keep the entity's defaults.
                        if (!dr.IsNull("Id"))
                        {
                            pConfig.Id = Convert.ToInt32(dr["Id"].ToString());
                        }
                        if (!dr.IsNull("ItemKeyId"))
                        {
                            pConfig.ItemKeyId = dr["ItemKeyId"].ToString();
                        }
                        if (!dr.IsNull("NumberItems"))
                        {
                            // The integer columns are converted from their text form. A fractional
                            // value such as "2.5" throws a FormatException and ends in the catch
                            // block, which discards the whole list.
                            pConfig.NumberItems = Convert.ToInt32(dr["NumberItems"].ToString());
                        }
                        if (!dr.IsNull("MinimumPrice"))
                        {
                            pConfig.MinimumPrice = StringUtils.StringToDecimal(dr["MinimumPrice"].ToString());
                        }
                        if (!dr.IsNull("MaximumItems"))
                        {
                            pConfig.MaximumItems = Convert.ToInt32(dr["MaximumItems"].ToString());
                        }
                        if (!dr.IsNull("SellingRules"))
                        {
                            pConfig.SellingRules = Convert.ToInt32(dr["SellingRules"].ToString());
                        }
                        if (!dr.IsNull("PayBorder"))
                        {
                            // Flag columns are read through DbUtil.GetBoolean rather than compared
                            // as integers.
                            pConfig.PayBorder = DbUtil.GetBoolean(dr["PayBorder"]);
                        }
                        if (!dr.IsNull("NumberFreeItems"))
                        {
                            pConfig.NumberFreeItems = Convert.ToInt32(dr["NumberFreeItems"].ToString());
                        }
                        if (!dr.IsNull("Free"))
                        {
                            pConfig.Free = DbUtil.GetBoolean(dr["Free"]);
                        }
                        if (!dr.IsNull("IsTablet"))
                        {
                            pConfig.IsTablet = DbUtil.GetBoolean(dr["IsTablet"]);
                        }
                        if (!dr.IsNull("TabletTerminals"))
                        {
                            pConfig.TabletTerminals = dr["TabletTerminals"].ToString();
                        }
                        if (!dr.IsNull("CloseAfterFlavor"))
                        {
                            pConfig.CloseAfterFlavor = DbUtil.GetBoolean(dr["CloseAfterFlavor"]);
                        }
                        if (!dr.IsNull("NumberFreeIngredients"))
                        {
                            pConfig.NumberFreeIngredients = Convert.ToInt32(dr["NumberFreeIngredients"].ToString());
                        }
                        if (!dr.IsNull("GroupIdForObservations"))
                        {
                            pConfig.GroupIdForObservations = Convert.ToInt32(dr["GroupIdForObservations"].ToString());
                        }
                        if (!dr.IsNull("PvpForObservations"))
                        {
                            // PvpForObservations is converted as an integer, like the count
                            // columns, not as a decimal like MinimumPrice.
                            pConfig.PvpForObservations = Convert.ToInt32(dr["PvpForObservations"].ToString());
                        }
                        listPizzaConfigs.Add(pConfig);
                    }
                }
                return listPizzaConfigs;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // An exception gives null, while a null table gives an empty list.
                return null;
            }
        }
        #endregion

        public int GetLastId()
        {
            // ifnull(max(id),0) makes an empty table return 0. For example, ids 3, 5 and 9 return
            // 9.
            System.Data.DataRow drMax = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from PizzaConfig;");
            if (drMax != null)
            {
                return Convert.ToInt32(drMax[0].ToString());
            }
            else
            {
                return 0;
            }
        }

        public int DeletePizzaConfig(ItemBE currentItem)
        {
            // currentItem is dereferenced without a null check, and the lookup is by its KeyId.
            PizzaConfigBE pConfig = Db.PizzaConfigSelect(currentItem.KeyId);
            if (pConfig != null)
            {
                // The child rows are removed first, so no PizzaConfigItem row is left pointing at
                // a deleted configuration. The two deletes run as separate statements, and the
                // result of this first one is not checked.
                string sql = "delete from PizzaConfigItem where PizzaConfigId = " +
                    pConfig.Id + ";";
                Db.CurrentDatabase.ExecuteCommand(sql);
                // The return value is whatever DbDelete reports for the configuration row alone.
                return DbDelete(pConfig);
            }
            // An item with no configuration returns 1 and nothing is deleted.
            return 1;
        }
    }
}
