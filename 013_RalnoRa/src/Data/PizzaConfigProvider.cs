using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads the pizza building rules (PizzaConfig) of the pizza items with their flavors, borders
    /// and extras (PizzaConfigItem), on a given database. Errors are logged and rethrown.
    /// </summary>
    public class PizzaConfigProvider
    {
        private const string Columns = "Id, ItemKeyId, NumberItems, MinimumPrice, MaximumItems, SellingRules, PayBorder, NumberFreeItems, Free, IsTablet, TabletTerminals, CloseAfterFlavor, NumberFreeIngredients, GroupIdForObservations, PvpForObservations";

        private readonly DbUniversal _currentDb;

        public PizzaConfigProvider() : this(Db.CurrentDatabase)
        {
        }

        public PizzaConfigProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// The rule of the pizza item with its items, or null when the item has none. Items whose
        /// article is discontinued are left out unless includeDiscontinuedItems.
        /// </summary>
        public PizzaConfigBE DbSelect(string itemKeyId, bool includeDiscontinuedItems = false)
        {
            try
            {
                DataRow row = _currentDb.GetDataRow("SELECT " + Columns + " FROM PizzaConfig WHERE ItemKeyId = @p_itemKeyId;",
                    _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
                if (row == null)
                {
                    return null;
                }

                PizzaConfigBE config = FromDataRow(row);
                var itemProvider = new PizzaConfigItemProvider(_currentDb);
                config.ListConfigItems = includeDiscontinuedItems
                    ? itemProvider.GetAllForPizzaConfig(config.Id)
                    : itemProvider.GetAllActiveConfigItems(config.Id);
                return config;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Every rule, without its items.
        /// </summary>
        public List<PizzaConfigBE> GetAll()
        {
            try
            {
                var result = new List<PizzaConfigBE>();
                DataTable table = _currentDb.GetDataTable("SELECT " + Columns + " FROM PizzaConfig;");
                if (table != null)
                {
                    foreach (DataRow row in table.Rows)
                    {
                        result.Add(FromDataRow(row));
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes the rule of the item and its items; an item without a rule is left as it is.
        /// </summary>
        public void DeletePizzaConfig(ItemBE item)
        {
            try
            {
                DataRow row = _currentDb.GetDataRow("SELECT Id FROM PizzaConfig WHERE ItemKeyId = @p_itemKeyId;",
                    _currentDb.CreateParameter("@p_itemKeyId", item.KeyId));
                if (row == null)
                {
                    return;
                }

                int id = Convert.ToInt32(row["Id"]);
                _currentDb.ExecuteCommand("DELETE FROM PizzaConfigItem WHERE PizzaConfigId = @p_id;", _currentDb.CreateParameter("@p_id", id));
                _currentDb.ExecuteCommand("DELETE FROM PizzaConfig WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private static PizzaConfigBE FromDataRow(DataRow row)
        {
            return new PizzaConfigBE
            {
                Id = row.GetValueOrFallback<int>("Id"),
                ItemKeyId = row.GetValueOrFallback<string>("ItemKeyId"),
                NumberItems = row.GetValueOrFallback<int>("NumberItems"),
                MinimumPrice = row.GetValueOrFallback<decimal>("MinimumPrice"),
                MaximumItems = row.GetValueOrFallback<int>("MaximumItems"),
                SellingRules = row.GetValueOrFallback<int>("SellingRules"),
                PayBorder = row.GetValueOrFallback<bool>("PayBorder"),
                NumberFreeItems = row.GetValueOrFallback<int>("NumberFreeItems"),
                Free = row.GetValueOrFallback<bool>("Free"),
                IsTablet = row.GetValueOrFallback<bool>("IsTablet"),
                TabletTerminals = row.GetValueOrFallback<string>("TabletTerminals"),
                CloseAfterFlavor = row.GetValueOrFallback<bool>("CloseAfterFlavor"),
                NumberFreeIngredients = row.GetValueOrFallback<int>("NumberFreeIngredients"),
                GroupIdForObservations = row.GetValueOrFallback<int>("GroupIdForObservations"),
                PvpForObservations = row.GetValueOrFallback<int>("PvpForObservations")
            };
        }
    }
}
