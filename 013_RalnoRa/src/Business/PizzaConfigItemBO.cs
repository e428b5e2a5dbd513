/*
 * Passes pizza configuration item operations straight to Db and adds a query for the highest item
 * Id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class PizzaConfigItemBO
    {
        /// <summary>
        /// Shared instance created on the first GetInstance call and returned by every later call;
        /// PizzaConfigBO.DbSelect uses it to load a configuration's items.
        /// </summary>
        static PizzaConfigItemBO _instance;

        public PizzaConfigItemBO()
        {
        }

        public static PizzaConfigItemBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new PizzaConfigItemBO();
            }
            return _instance;
        }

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
        /// Returns the items of one configuration, selected by the configuration's numeric Id
        /// rather than by item key.
        /// </summary>
        public List<PizzaConfigItemBE> DbSelectAll(int pizzaConfigId)
        {
            return Db.PizzaConfigItemSelectAll(pizzaConfigId);
        }

        /// <summary>
        /// Parameterless overload: returns the items of every configuration.
        /// </summary>
        public List<PizzaConfigItemBE> DbSelectAll()
        {
            return Db.PizzaConfigItemSelectAll();
        }

        /// <summary>
        /// Returns the largest Id in PizzaConfigItem, or 0 for an empty table or when no row comes
        /// back.
        /// </summary>
        public int GetLastId()
        {            
            DataRow datarow = Db.CurrentDatabase.GetDataRow("select ifnull(max(id),0) from PizzaConfigItem;");
            if (datarow != null)
                return Convert.ToInt32(datarow[0].ToString());
            else return 0;
        }
    }
}
