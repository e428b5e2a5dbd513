using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>The manual cost changes of items (table ManualItemPriceChanges).</summary>
    public class ManualItemPriceChangesProvider
    {
        private readonly DbUniversal _currentDb;

        public ManualItemPriceChangesProvider() : this(null)
        {
        }

        public ManualItemPriceChangesProvider(DbUniversal context)
        {
            _currentDb = context ?? Db.CurrentDatabase;
        }

        public bool Save(ManualItemPriceChanges change)
        {
            return _currentDb.ExecuteCommand(@"INSERT INTO ManualItemPriceChanges (ItemKeyId, AttributeCode, OldPurchaseNetPrice, OldPurchasePrice, PurchaseNetPrice, PurchasePrice, PriceLine, UserId, Terminal, ChangeDate)
                VALUES (@p_itemKeyId, @p_attributeCode, @p_oldNet, @p_old, @p_net, @p_price, @p_priceLine, @p_userId, @p_terminal, @p_date);",
                _currentDb.CreateParameter("@p_itemKeyId", change.ItemKeyId),
                _currentDb.CreateParameter("@p_attributeCode", change.AttributeCode ?? string.Empty),
                _currentDb.CreateParameter("@p_oldNet", change.OldPurchaseNetPrice),
                _currentDb.CreateParameter("@p_old", change.OldPurchasePrice),
                _currentDb.CreateParameter("@p_net", change.PurchaseNetPrice),
                _currentDb.CreateParameter("@p_price", change.PurchasePrice),
                _currentDb.CreateParameter("@p_priceLine", change.PriceLine),
                _currentDb.CreateParameter("@p_userId", change.UserId),
                _currentDb.CreateParameter("@p_terminal", change.Terminal),
                _currentDb.CreateParameter("@p_date", change.ChangeDate)) > 0;
        }

        /// <summary>Removes the item's cost history (the item is deleted).</summary>
        public void Delete(string itemKeyId)
        {
            _currentDb.ExecuteCommand("DELETE FROM ManualItemPriceChanges WHERE ItemKeyId = @p_itemKeyId;", _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
        }

        /// <summary>The item's cost changes, newest first.</summary>
        public List<ManualItemPriceChanges> GetAll(string itemKeyId)
        {
            var list = new List<ManualItemPriceChanges>();
            DataTable table = _currentDb.GetDataTable("SELECT * FROM ManualItemPriceChanges WHERE ItemKeyId = @p_itemKeyId ORDER BY ChangeDate DESC;",
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
            foreach (DataRow row in (table ?? new DataTable()).Rows)
            {
                list.Add(new ManualItemPriceChanges(row.GetValueOrFallback<string>("ItemKeyId"), row.GetValueOrFallback<string>("AttributeCode"),
                    row.GetValueOrFallback<decimal>("OldPurchaseNetPrice"), row.GetValueOrFallback<decimal>("OldPurchasePrice"),
                    row.GetValueOrFallback<decimal>("PurchaseNetPrice"), row.GetValueOrFallback<decimal>("PurchasePrice"),
                    row.GetValueOrFallback<int>("PriceLine"), row.GetValueOrFallback<int>("UserId"), row.GetValueOrFallback<int>("Terminal"),
                    row.GetValueOrFallback<DateTime>("ChangeDate")));
            }
            return list;
        }
    }
}
