using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The items each supplier sells (table ItemSupplier): the supplier's code for the item, and
    /// the price, discounts and document of the last purchase.
    /// </summary>
    public partial class ItemSupplierProvider
    {
        private readonly DbUniversal _currentDb;

        public ItemSupplierProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemSupplierProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemSupplier> GetAll()
        {
            return GetList("SELECT * FROM ItemSupplier;");
        }

        public List<ItemSupplier> GetAllFromSupplier(string supplierKeyId)
        {
            return GetList("SELECT * FROM ItemSupplier WHERE SupplierId = @p_supplierId;", _currentDb.CreateParameter("@p_supplierId", supplierKeyId));
        }

        /// <summary>
        /// Records, for each item line of a purchase, the supplier's code for the item (the item's
        /// own key when the line names none) with the unit net price, discounts and document of
        /// this purchase. With updateItemPrices the items' purchase prices become the ones paid.
        /// Lines of shipping costs, comments, returnable packages, eco taxes and discount lines are
        /// left out.
        /// </summary>
        public void UpdateItemSupplierInfo(ItemTransactionDocument transaction, bool updateItemPrices)
        {
            string supplierId = transaction.EntityId;
            if (string.IsNullOrWhiteSpace(supplierId) || supplierId == "0")
                return;

            foreach (SalesDocumentDetail detail in transaction.Details)
            {
                if (string.IsNullOrWhiteSpace(detail.ItemKeyId) || detail.Item == null || detail.Quantity == 0)
                    continue;

                switch (detail.Item.ItemType)
                {
                    case (int)ItemType.ShipmentCosts:
                    case (int)ItemType.comment:
                    case (int)ItemType.ReturnablePackage:
                    case (int)ItemType.EcoTax:
                    case 22:
                    case 23:
                        continue;
                }

                decimal netPrice = detail.TotalNetAmount / detail.Quantity;
                decimal retailPrice = detail.TotalAmount / detail.Quantity;
                IDbDataParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_itemId", detail.ItemKeyId),
                    _currentDb.CreateParameter("@p_supplierId", supplierId),
                    _currentDb.CreateParameter("@p_supplierItemId", string.IsNullOrWhiteSpace(detail.SupplierItemKeyId) ? detail.ItemKeyId : detail.SupplierItemKeyId),
                    _currentDb.CreateParameter("@p_netPrice", netPrice),
                    _currentDb.CreateParameter("@p_retailPrice", retailPrice),
                    _currentDb.CreateParameter("@p_costPriceDate", transaction.CreateDate),
                    _currentDb.CreateParameter("@p_currencyKeyId", transaction.Currency?.KeyId ?? "XXX"),
                    _currentDb.CreateParameter("@p_currencyRate", transaction.Currency?.EuroConvertionRate ?? 1),
                    _currentDb.CreateParameter("@p_discount1", detail.DiscountPercent.Percentage1),
                    _currentDb.CreateParameter("@p_discount2", detail.DiscountPercent.Percentage2),
                    _currentDb.CreateParameter("@p_discount3", detail.DiscountPercent.Percentage3),
                    _currentDb.CreateParameter("@p_lastDocSeries", transaction.Series),
                    _currentDb.CreateParameter("@p_lastDocType", transaction.TypeEntity?.KeyId ?? "XXX"),
                    _currentDb.CreateParameter("@p_lastDocNumber", transaction.Number),
                    _currentDb.CreateParameter("@p_lastQuantity", detail.Quantity),
                    _currentDb.CreateParameter("@p_lastNetAmount", detail.TotalNetAmount)
                };

                const string set = @"NetPrice = @p_netPrice, RetailPrice = @p_retailPrice, CostPriceDate = @p_costPriceDate, CurrencyKeyId = @p_currencyKeyId,
                    CurrencyRate = @p_currencyRate, Discount1 = @p_discount1, Discount2 = @p_discount2, Discount3 = @p_discount3, LastDocSeries = @p_lastDocSeries,
                    LastDocType = @p_lastDocType, LastDocNumber = @p_lastDocNumber, LastQuantity = @p_lastQuantity, LastNetAmount = @p_lastNetAmount";
                if (_currentDb.ExecuteCommand("UPDATE ItemSupplier SET " + set + " WHERE ItemId = @p_itemId AND SupplierId = @p_supplierId AND SupplierItemId = @p_supplierItemId;", parameters) == 0)
                {
                    _currentDb.ExecuteCommand(@"INSERT INTO ItemSupplier (ItemId, SupplierId, SupplierItemId, NetPrice, RetailPrice, CostPriceDate, CurrencyKeyId, CurrencyRate,
                        Discount1, Discount2, Discount3, LastDocSeries, LastDocType, LastDocNumber, LastQuantity, LastNetAmount)
                        VALUES (@p_itemId, @p_supplierId, @p_supplierItemId, @p_netPrice, @p_retailPrice, @p_costPriceDate, @p_currencyKeyId, @p_currencyRate,
                        @p_discount1, @p_discount2, @p_discount3, @p_lastDocSeries, @p_lastDocType, @p_lastDocNumber, @p_lastQuantity, @p_lastNetAmount);", parameters);
                }

                if (updateItemPrices)
                {
                    _currentDb.ExecuteCommand("UPDATE Items SET PurchaseNetPrice = @p_netPrice, PurchasePrice = @p_retailPrice WHERE KeyId = @p_itemId;", parameters);
                    ItemBE item;
                    if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(detail.ItemKeyId, out item))
                    {
                        item.PurchaseNetPrice = netPrice;
                        item.PurchasePrice = retailPrice;
                    }
                }
            }
        }

        private List<ItemSupplier> GetList(string query, params IDbDataParameter[] parameters)
        {
            DataTable table = _currentDb.GetDataTable(query, parameters);
            return table == null ? new List<ItemSupplier>() : table.Rows.Cast<DataRow>().Select(DataRowMapper.Fill<ItemSupplier>).ToList();
        }
    }
}
