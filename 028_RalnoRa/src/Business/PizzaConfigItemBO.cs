/*
 * Data access for PizzaConfigItem rows, the entries belonging to a pizza configuration. CRUD,
 * select by id and both select-all overloads forward to static Db methods. PizzaConfigBO.DbSelect
 * uses the per-configuration DbSelectAll to fill a configuration's item list. GetLastId queries
 * the table's highest id directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;

namespace RalnoRa.Business
{
    public class PizzaConfigItemBO
    {
		/// <summary>
		/// Created on the first GetInstance call and shared with callers such as PizzaConfigBO.
		/// </summary>
		private static PizzaConfigItemBO _instance;
		public static PizzaConfigItemBO GetInstance()
		{
			if (PizzaConfigItemBO._instance == null)
			{
				PizzaConfigItemBO._instance = new PizzaConfigItemBO();
			}
			return PizzaConfigItemBO._instance;
		}
        #region "Constructors"
        public PizzaConfigItemBO()
        {

        }

        #endregion
        #region CRUD

        public int DbInsert(PizzaConfigItemBE entityBE)
        {
            return Db.PizzaConfigItemInsert(entityBE);
        }

        public int DbUpdate(PizzaConfigItemBE entityBE)
        {
            return Db.PizzaConfigItemUpdate(entityBE);
        }

        public int DbDelete(PizzaConfigItemBE entityBE)
        {
            return Db.PizzaConfigItemDelete(entityBE);
        }

        public PizzaConfigItemBE DbSelect(int entityID)
        {
            return Db.PizzaConfigItemSelect(entityID);
        }

        /// <summary>
        /// This overload returns only the rows of one configuration; the parameterless overload
        /// returns the rows of every configuration.
        /// </summary>
        public List<PizzaConfigItemBE> DbSelectAll(int pizzaConfigId)
        {
            return Db.PizzaConfigItemSelectAll(pizzaConfigId);
        }
        public List<PizzaConfigItemBE> DbSelectAll()
        {
            return Db.PizzaConfigItemSelectAll();
        }
        #endregion

        public int GetLastId()
        {
            // ifnull(max(id),0) returns 0 for an empty table, and a missing result row also gives
            // 0. For example, ids 1, 2 and 4 return 4.
            System.Data.DataRow drMax = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from PizzaConfigItem;");
            if (drMax != null)
            {
                return Convert.ToInt32(drMax[0].ToString());
            }
            else
            {
                return 0;
            }
        }
    }
}
