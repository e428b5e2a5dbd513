using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes ItemAttributePrices: the prices of the variants of an item, one row per item
    /// and attributes key.
    /// </summary>
    public class ItemAttributePricesProvider
    {
        private const string Select = "SELECT ItemKeyId, ItemAttributeCode, NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, " +
                                      "TaxIncludedPrice1, TaxIncludedPrice2, TaxIncludedPrice3, TaxIncludedPrice4, TaxIncludedPrice5, " +
                                      "PurchaseNetPrice, PurchaseTaxIncludedPrice FROM ItemAttributePrices";

        private readonly DbUniversal _currentDb;

        public ItemAttributePricesProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemAttributePricesProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemAttributePrices> GetAll()
        {
            return Read(Select + " ORDER BY ItemKeyId;");
        }

        public List<ItemAttributePrices> GetForItem(string itemKeyId)
        {
            return Read(Select + " WHERE ItemKeyId = @p_itemKeyId;", _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
        }

        /// <summary>
        /// Removes all the item's variant prices. Returns false, after logging, when the command
        /// fails.
        /// </summary>
        public bool DeleteForItem(string itemKeyId)
        {
            try
            {
                _currentDb.ExecuteCommand("DELETE FROM ItemAttributePrices WHERE ItemKeyId = @p_itemKeyId;",
                    new DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) });
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Writes the rows of the item (its key is set on each row).
        /// </summary>
        public void SaveForItem(string itemKeyId, List<ItemAttributePrices> prices)
        {
            const string insert = "INSERT INTO ItemAttributePrices (ItemKeyId, ItemAttributeCode, NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, " +
                                  "TaxIncludedPrice1, TaxIncludedPrice2, TaxIncludedPrice3, TaxIncludedPrice4, TaxIncludedPrice5, PurchaseNetPrice, PurchaseTaxIncludedPrice) " +
                                  "VALUES (@p_itemKeyId, @p_code, @p_net1, @p_net2, @p_net3, @p_net4, @p_net5, @p_tax1, @p_tax2, @p_tax3, @p_tax4, @p_tax5, @p_purchaseNet, @p_purchaseTax);";
            foreach (ItemAttributePrices price in prices)
            {
                price.ItemKeyId = itemKeyId;
                _currentDb.ExecuteCommand(insert, Parameters(price));
            }
        }

        /// <summary>
        /// Writes the sale price lines and the purchase price of the row. Returns false, after
        /// logging, when the command fails.
        /// </summary>
        public bool UpdateAttributePrices(ItemAttributePrices price)
        {
            try
            {
                _currentDb.ExecuteCommand("UPDATE ItemAttributePrices SET NetPrice1 = @p_net1, NetPrice2 = @p_net2, NetPrice3 = @p_net3, NetPrice4 = @p_net4, NetPrice5 = @p_net5, " +
                                          "TaxIncludedPrice1 = @p_tax1, TaxIncludedPrice2 = @p_tax2, TaxIncludedPrice3 = @p_tax3, TaxIncludedPrice4 = @p_tax4, TaxIncludedPrice5 = @p_tax5, " +
                                          "PurchaseNetPrice = @p_purchaseNet, PurchaseTaxIncludedPrice = @p_purchaseTax WHERE ItemKeyId = @p_itemKeyId AND ItemAttributeCode = @p_code;",
                    Parameters(price));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void UpdatePurchasePrice(ItemAttributePrices price)
        {
            _currentDb.ExecuteCommand("UPDATE ItemAttributePrices SET PurchaseNetPrice = @p_purchaseNet, PurchaseTaxIncludedPrice = @p_purchaseTax " +
                                      "WHERE ItemKeyId = @p_itemKeyId AND ItemAttributeCode = @p_code;",
                new DbParameter[]
                {
                    _currentDb.CreateParameter("@p_purchaseNet", price.PurchasePrice.NetPrice),
                    _currentDb.CreateParameter("@p_purchaseTax", price.PurchasePrice.TaxIncludedPrice),
                    _currentDb.CreateParameter("@p_itemKeyId", price.ItemKeyId),
                    _currentDb.CreateParameter("@p_code", price.AttributesKey)
                });
        }

        private DbParameter[] Parameters(ItemAttributePrices price)
        {
            return new DbParameter[]
            {
                _currentDb.CreateParameter("@p_itemKeyId", price.ItemKeyId),
                _currentDb.CreateParameter("@p_code", price.AttributesKey),
                _currentDb.CreateParameter("@p_net1", price.Price1.NetPrice),
                _currentDb.CreateParameter("@p_net2", price.Price2.NetPrice),
                _currentDb.CreateParameter("@p_net3", price.Price3.NetPrice),
                _currentDb.CreateParameter("@p_net4", price.Price4.NetPrice),
                _currentDb.CreateParameter("@p_net5", price.Price5.NetPrice),
                _currentDb.CreateParameter("@p_tax1", price.Price1.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_tax2", price.Price2.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_tax3", price.Price3.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_tax4", price.Price4.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_tax5", price.Price5.TaxIncludedPrice),
                _currentDb.CreateParameter("@p_purchaseNet", price.PurchasePrice.NetPrice),
                _currentDb.CreateParameter("@p_purchaseTax", price.PurchasePrice.TaxIncludedPrice)
            };
        }

        private List<ItemAttributePrices> Read(string query, params DbParameter[] parameters)
        {
            var list = new List<ItemAttributePrices>();
            DataTable dt = _currentDb.GetDataTable(query, parameters);
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new ItemAttributePrices(dr["ItemAttributeCode"].ToString())
                {
                    ItemKeyId = dr["ItemKeyId"].ToString(),
                    Price1 = ReadPrice(dr, "NetPrice1", "TaxIncludedPrice1"),
                    Price2 = ReadPrice(dr, "NetPrice2", "TaxIncludedPrice2"),
                    Price3 = ReadPrice(dr, "NetPrice3", "TaxIncludedPrice3"),
                    Price4 = ReadPrice(dr, "NetPrice4", "TaxIncludedPrice4"),
                    Price5 = ReadPrice(dr, "NetPrice5", "TaxIncludedPrice5"),
                    PurchasePrice = ReadPrice(dr, "PurchaseNetPrice", "PurchaseTaxIncludedPrice")
                });
            }
            return list;
        }

        private static Price ReadPrice(DataRow dr, string netColumn, string taxIncludedColumn)
        {
            return new Price
            {
                NetPrice = dr.IsNull(netColumn) ? 0m : Convert.ToDecimal(dr[netColumn]),
                TaxIncludedPrice = dr.IsNull(taxIncludedColumn) ? 0m : Convert.ToDecimal(dr[taxIncludedColumn])
            };
        }
    }
}
