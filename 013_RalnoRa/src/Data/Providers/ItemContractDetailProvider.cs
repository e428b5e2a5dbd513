using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes ItemContractDetail: the lines of a contract item (what it covers, up to
    /// which quantity or value).
    /// </summary>
    public class ItemContractDetailProvider
    {
        private readonly DbUniversal _currentDb;

        public ItemContractDetailProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemContractDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<ItemContractDetail> GetAll(string itemKeyId)
        {
            var list = new List<ItemContractDetail>();
            DataTable dt = _currentDb.GetDataTable("SELECT ItemKeyId, DetailType, ComponentKeyId, MaxQuantity, `MaxValue` FROM ItemContractDetail WHERE ItemKeyId = @p_itemKeyId;",
                _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
            foreach (DataRow dr in dt.Rows)
            {
                list.Add(new ItemContractDetail
                {
                    ItemKeyId = dr["ItemKeyId"].ToString(),
                    DetailType = (ItemContractDetailType)Convert.ToInt32(dr["DetailType"]),
                    ComponentKeyId = dr["ComponentKeyId"].ToString(),
                    MaxQuantity = Convert.ToDecimal(dr["MaxQuantity"]),
                    MaxValue = Convert.ToDecimal(dr["MaxValue"])
                });
            }
            return list;
        }

        /// <summary>
        /// Removes every line of the contract item. Returns false, after logging, when the command
        /// fails.
        /// </summary>
        public bool Delete(string itemKeyId)
        {
            try
            {
                _currentDb.ExecuteCommand("DELETE FROM ItemContractDetail WHERE ItemKeyId = @p_itemKeyId;",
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
        /// A line has no key of its own: a new one is inserted, an existing one (same item and
        /// component) is updated.
        /// </summary>
        public bool Save(ItemContractDetail detail, bool isNew)
        {
            string query = isNew
                ? "INSERT INTO ItemContractDetail (ItemKeyId, DetailType, ComponentKeyId, MaxQuantity, `MaxValue`) VALUES (@p_itemKeyId, @p_detailType, @p_componentKeyId, @p_maxQuantity, @p_maxValue);"
                : "UPDATE ItemContractDetail SET DetailType = @p_detailType, MaxQuantity = @p_maxQuantity, `MaxValue` = @p_maxValue WHERE ItemKeyId = @p_itemKeyId AND ComponentKeyId = @p_componentKeyId;";
            _currentDb.ExecuteCommand(query, new DbParameter[]
            {
                _currentDb.CreateParameter("@p_itemKeyId", detail.ItemKeyId),
                _currentDb.CreateParameter("@p_detailType", (int)detail.DetailType),
                _currentDb.CreateParameter("@p_componentKeyId", detail.ComponentKeyId),
                _currentDb.CreateParameter("@p_maxQuantity", detail.MaxQuantity),
                _currentDb.CreateParameter("@p_maxValue", detail.MaxValue)
            });
            return true;
        }
    }
}
