using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes ItemAttributeMapping: the attribute values each item has.
    /// </summary>
    public class ItemAttributeMappingProvider
    {
        private const string Select = "SELECT ItemKeyId, AttributeId, AttributeValueId, ValueOrder, StockControl, AskPrice FROM ItemAttributeMapping";

        private readonly DbUniversal _currentDb;

        public ItemAttributeMappingProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemAttributeMappingProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemAttributeMapping> GetAll()
        {
            return Read(Select + " ORDER BY ItemKeyId, AttributeId, ValueOrder;");
        }

        /// <summary>
        /// The item's values, by attribute and then by their order.
        /// </summary>
        public List<ItemAttributeMapping> GetForItem(string itemKeyId)
        {
            return Read(Select + " WHERE ItemKeyId = @p_itemKeyId ORDER BY AttributeId, ValueOrder;",
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
        }

        /// <summary>
        /// Removes all the item's values. Returns false, after logging, when the command fails.
        /// </summary>
        public bool DeleteForItem(string itemKeyId)
        {
            try
            {
                _currentDb.ExecuteCommand("DELETE FROM ItemAttributeMapping WHERE ItemKeyId = @p_itemKeyId;",
                    new DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) });
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public void SaveList(List<ItemAttributeMapping> mappings)
        {
            const string insert = "INSERT INTO ItemAttributeMapping (ItemKeyId, AttributeId, AttributeValueId, ValueOrder, StockControl, AskPrice) " +
                                  "VALUES (@p_itemKeyId, @p_attributeId, @p_attributeValueId, @p_valueOrder, @p_stockControl, @p_askPrice);";
            foreach (ItemAttributeMapping mapping in mappings)
            {
                _currentDb.ExecuteCommand(insert, new DbParameter[]
                {
                    _currentDb.CreateParameter("@p_itemKeyId", mapping.ItemKeyId),
                    _currentDb.CreateParameter("@p_attributeId", mapping.AttributeId),
                    _currentDb.CreateParameter("@p_attributeValueId", mapping.AttributeValueId),
                    _currentDb.CreateParameter("@p_valueOrder", mapping.ValueOrder),
                    _currentDb.CreateParameter("@p_stockControl", mapping.StockControl),
                    _currentDb.CreateParameter("@p_askPrice", mapping.AskPrice)
                });
            }
        }

        private List<ItemAttributeMapping> Read(string query, params DbParameter[] parameters)
        {
            var list = new List<ItemAttributeMapping>();
            DataTable dt = _currentDb.GetDataTable(query, parameters);
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new ItemAttributeMapping
                {
                    ItemKeyId = dr["ItemKeyId"].ToString(),
                    AttributeId = Convert.ToInt32(dr["AttributeId"]),
                    AttributeValueId = Convert.ToInt32(dr["AttributeValueId"]),
                    ValueOrder = dr.IsNull("ValueOrder") ? 0 : Convert.ToInt32(dr["ValueOrder"]),
                    StockControl = !dr.IsNull("StockControl") && Convert.ToBoolean(dr["StockControl"]),
                    AskPrice = !dr.IsNull("AskPrice") && Convert.ToBoolean(dr["AskPrice"])
                });
            }
            return list;
        }
    }
}
