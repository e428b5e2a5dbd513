using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class ItemSupplierProvider
    {
        /// <summary>The suppliers of an item, as its item screen lists them.</summary>
        public List<ItemSupplier> GetAllFromItem(string itemKeyId)
        {
            return GetList("SELECT * FROM ItemSupplier WHERE ItemId = @p_itemId;", _currentDb.CreateParameter("@p_itemId", itemKeyId));
        }

        /// <summary>The keys of the items any of these suppliers (by key) sells.</summary>
        public HashSet<string> GetItemsIdsFromSuppliersIds(IEnumerable<string> supplierKeyIds)
        {
            var result = new HashSet<string>();
            List<string> keys = supplierKeyIds?.ToList() ?? new List<string>();
            if (keys.Count == 0)
                return result;
            IDbDataParameter[] parameters = keys.Select((key, i) => _currentDb.CreateParameter("@p_supplier" + i, key)).ToArray();
            DataTable table = _currentDb.GetDataTable("SELECT DISTINCT ItemId FROM ItemSupplier WHERE SupplierId IN (" +
                string.Join(", ", keys.Select((key, i) => "@p_supplier" + i)) + ");", parameters);
            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                    result.Add(Convert.ToString(row["ItemId"]));
            }
            return result;
        }

        /// <summary>Every item's suppliers go (an import replaces them all).</summary>
        public void DeleteAll()
        {
            _currentDb.ExecuteCommand("DELETE FROM ItemSupplier;");
        }

        public void DeleteFromItem(string itemKeyId)
        {
            _currentDb.ExecuteCommand("DELETE FROM ItemSupplier WHERE ItemId = @p_itemId;", _currentDb.CreateParameter("@p_itemId", itemKeyId));
        }

        /// <summary>Writes a supplier of an item (inserted, or updated when it is stored already).</summary>
        public bool Save(ItemSupplier supplier)
        {
            IDbDataParameter[] parameters =
            {
                _currentDb.CreateParameter("@p_itemId", supplier.ItemId),
                _currentDb.CreateParameter("@p_supplierId", supplier.SupplierId),
                _currentDb.CreateParameter("@p_supplierItemId", supplier.SupplierItemId ?? string.Empty),
                _currentDb.CreateParameter("@p_netPrice", supplier.NetPrice),
                _currentDb.CreateParameter("@p_retailPrice", supplier.RetailPrice),
                _currentDb.CreateParameter("@p_costPriceDate", supplier.CostPriceDate.Year < 1900 ? new System.DateTime(1900, 1, 1) : supplier.CostPriceDate),
                _currentDb.CreateParameter("@p_currency", string.IsNullOrEmpty(supplier.CurrencyKeyId) ? "XXX" : supplier.CurrencyKeyId),
                _currentDb.CreateParameter("@p_currencyRate", supplier.CurrencyRate),
                _currentDb.CreateParameter("@p_discount1", supplier.Discount1),
                _currentDb.CreateParameter("@p_discount2", supplier.Discount2),
                _currentDb.CreateParameter("@p_discount3", supplier.Discount3),
                _currentDb.CreateParameter("@p_minOrder", supplier.MinOrder),
                _currentDb.CreateParameter("@p_unit", supplier.UnitOfMeasure),
            };
            const string set = "NetPrice = @p_netPrice, RetailPrice = @p_retailPrice, CostPriceDate = @p_costPriceDate, CurrencyKeyId = @p_currency, CurrencyRate = @p_currencyRate, " +
                "Discount1 = @p_discount1, Discount2 = @p_discount2, Discount3 = @p_discount3, MinOrder = @p_minOrder, UnitOfMeasure = @p_unit";
            if (_currentDb.ExecuteCommand("UPDATE ItemSupplier SET " + set + " WHERE ItemId = @p_itemId AND SupplierId = @p_supplierId AND SupplierItemId = @p_supplierItemId;", parameters) > 0)
                return true;
            return _currentDb.ExecuteCommand(@"INSERT INTO ItemSupplier (ItemId, SupplierId, SupplierItemId, NetPrice, RetailPrice, CostPriceDate, CurrencyKeyId, CurrencyRate, Discount1, Discount2, Discount3, MinOrder, UnitOfMeasure)
                VALUES (@p_itemId, @p_supplierId, @p_supplierItemId, @p_netPrice, @p_retailPrice, @p_costPriceDate, @p_currency, @p_currencyRate, @p_discount1, @p_discount2, @p_discount3, @p_minOrder, @p_unit);", parameters) > 0;
        }
    }
}
