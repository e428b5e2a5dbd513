using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the lines of the customers' item contracts (table
    /// ItemContractDetailRecord): what each line allows and what has been used of it.
    /// </summary>
    public class ItemContractDetailRecordProvider
    {
        private const string Columns = "Guid, RecordGuid, ItemKeyId, DetailType, ComponentKeyId, MaxQuantity, `MaxValue`, TotalQuantity, TotalValue";
        private readonly DbUniversal _currentDb;

        public ItemContractDetailRecordProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemContractDetailRecordProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The line with that guid, or null.</summary>
        public ItemContractDetailRecord Get(Guid guid)
        {
            return Read("SELECT " + Columns + " FROM ItemContractDetailRecord WHERE Guid = @p_guid;", "@p_guid", guid).FirstOrDefault();
        }

        /// <summary>The lines of a contract record.</summary>
        public List<ItemContractDetailRecord> GetAll(Guid recordGuid)
        {
            return Read("SELECT " + Columns + " FROM ItemContractDetailRecord WHERE RecordGuid = @p_recordGuid;", "@p_recordGuid", recordGuid);
        }

        public bool Save(ItemContractDetailRecord detail, bool isNew = false)
        {
            string query = isNew
                ? "INSERT INTO ItemContractDetailRecord (" + Columns + ") VALUES (@p_guid, @p_recordGuid, @p_itemKeyId, @p_detailType, @p_componentKeyId, @p_maxQuantity, @p_maxValue, @p_totalQuantity, @p_totalValue);"
                : "UPDATE ItemContractDetailRecord SET RecordGuid = @p_recordGuid, ItemKeyId = @p_itemKeyId, DetailType = @p_detailType, ComponentKeyId = @p_componentKeyId, MaxQuantity = @p_maxQuantity, `MaxValue` = @p_maxValue, TotalQuantity = @p_totalQuantity, TotalValue = @p_totalValue WHERE Guid = @p_guid;";
            _currentDb.ExecuteCommand(query,
                _currentDb.CreateParameter("@p_guid", detail.Guid.ToString()),
                _currentDb.CreateParameter("@p_recordGuid", detail.RecordGuid.ToString()),
                _currentDb.CreateParameter("@p_itemKeyId", detail.ItemKeyId ?? string.Empty),
                _currentDb.CreateParameter("@p_detailType", (int)detail.DetailType),
                _currentDb.CreateParameter("@p_componentKeyId", detail.ComponentKeyId ?? string.Empty),
                _currentDb.CreateParameter("@p_maxQuantity", detail.MaxQuantity),
                _currentDb.CreateParameter("@p_maxValue", detail.MaxValue),
                _currentDb.CreateParameter("@p_totalQuantity", detail.TotalQuantity),
                _currentDb.CreateParameter("@p_totalValue", detail.TotalValue));
            return true;
        }

        private List<ItemContractDetailRecord> Read(string query, string parameter, Guid guid)
        {
            DataTable table = _currentDb.GetDataTable(query, _currentDb.CreateParameter(parameter, guid.ToString()));
            return table.Rows.Cast<DataRow>().Select(row => new ItemContractDetailRecord
            {
                Guid = new Guid(row["Guid"].ToString()),
                RecordGuid = new Guid(row["RecordGuid"].ToString()),
                ItemKeyId = row["ItemKeyId"].ToString(),
                DetailType = (ItemContractDetailType)Convert.ToInt32(row["DetailType"]),
                ComponentKeyId = row["ComponentKeyId"].ToString(),
                MaxQuantity = Convert.ToDecimal(row["MaxQuantity"]),
                MaxValue = Convert.ToDecimal(row["MaxValue"]),
                TotalQuantity = Convert.ToDecimal(row["TotalQuantity"]),
                TotalValue = Convert.ToDecimal(row["TotalValue"])
            }).ToList();
        }
    }
}
