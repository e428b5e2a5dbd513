using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the item contracts sold to customers (table ItemContractRecord), each with
    /// its lines (ItemContractDetailRecordProvider).
    /// </summary>
    public class ItemContractRecordProvider
    {
        private const string Columns = "Guid, DocumentGuid, DocumentBodyGuid, ItemKeyId, EntityKeyId, RecordDate, ExpirationDate, Quantity, `MaxValue`, TotalValue, TaxInclude, CloseOnFirstUse, FullyCharged, Credited, Active";
        private readonly DbUniversal _currentDb;

        public ItemContractRecordProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemContractRecordProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The record with that guid and its lines, or null.</summary>
        public ItemContractRecord Get(Guid guid)
        {
            return Read("SELECT " + Columns + " FROM ItemContractRecord WHERE Guid = @p_key;", guid.ToString()).FirstOrDefault();
        }

        /// <summary>The active records of a customer, oldest first, with their lines.</summary>
        public List<ItemContractRecord> GetAllForEntity(string entityKeyId)
        {
            return Read("SELECT " + Columns + " FROM ItemContractRecord WHERE EntityKeyId = @p_key AND Active = 1 ORDER BY RecordDate;", entityKeyId);
        }

        /// <summary>Saves the record and its lines (inserted when isNew, updated otherwise).</summary>
        public bool Save(ItemContractRecord record, bool isNew = true)
        {
            string query = isNew
                ? "INSERT INTO ItemContractRecord (" + Columns + ") VALUES (@p_guid, @p_documentGuid, @p_documentBodyGuid, @p_itemKeyId, @p_entityKeyId, @p_recordDate, @p_expirationDate, @p_quantity, @p_maxValue, @p_totalValue, @p_taxInclude, @p_closeOnFirstUse, @p_fullyCharged, @p_credited, @p_active);"
                : "UPDATE ItemContractRecord SET DocumentGuid = @p_documentGuid, DocumentBodyGuid = @p_documentBodyGuid, ItemKeyId = @p_itemKeyId, EntityKeyId = @p_entityKeyId, RecordDate = @p_recordDate, ExpirationDate = @p_expirationDate, Quantity = @p_quantity, `MaxValue` = @p_maxValue, TotalValue = @p_totalValue, TaxInclude = @p_taxInclude, CloseOnFirstUse = @p_closeOnFirstUse, FullyCharged = @p_fullyCharged, Credited = @p_credited, Active = @p_active WHERE Guid = @p_guid;";
            _currentDb.ExecuteCommand(query,
                _currentDb.CreateParameter("@p_guid", record.Guid.ToString()),
                _currentDb.CreateParameter("@p_documentGuid", record.DocumentGuid.ToString()),
                _currentDb.CreateParameter("@p_documentBodyGuid", record.DocumentBodyGuid.ToString()),
                _currentDb.CreateParameter("@p_itemKeyId", record.ItemKeyId ?? string.Empty),
                _currentDb.CreateParameter("@p_entityKeyId", record.EntityKeyId ?? string.Empty),
                _currentDb.CreateParameter("@p_recordDate", record.RecordDate),
                _currentDb.CreateParameter("@p_expirationDate", record.ExpirationDate.HasValue ? (object)record.ExpirationDate.Value : DBNull.Value),
                _currentDb.CreateParameter("@p_quantity", record.Quantity),
                _currentDb.CreateParameter("@p_maxValue", record.MaxValue),
                _currentDb.CreateParameter("@p_totalValue", record.TotalValue),
                _currentDb.CreateParameter("@p_taxInclude", record.TaxInclude),
                _currentDb.CreateParameter("@p_closeOnFirstUse", record.CloseOnFirstUse),
                _currentDb.CreateParameter("@p_fullyCharged", record.FullyCharged),
                _currentDb.CreateParameter("@p_credited", record.Credited),
                _currentDb.CreateParameter("@p_active", record.Active));

            var detailProvider = new ItemContractDetailRecordProvider(_currentDb);
            foreach (ItemContractDetailRecord detail in record.Details)
            {
                detail.RecordGuid = record.Guid;
                detailProvider.Save(detail, isNew);
            }
            return true;
        }

        private List<ItemContractRecord> Read(string query, string key)
        {
            DataTable table = _currentDb.GetDataTable(query, _currentDb.CreateParameter("@p_key", key));
            var detailProvider = new ItemContractDetailRecordProvider(_currentDb);
            return table.Rows.Cast<DataRow>().Select(row =>
            {
                var record = new ItemContractRecord
                {
                    Guid = new Guid(row["Guid"].ToString()),
                    DocumentGuid = new Guid(row["DocumentGuid"].ToString()),
                    DocumentBodyGuid = new Guid(row["DocumentBodyGuid"].ToString()),
                    ItemKeyId = row["ItemKeyId"].ToString(),
                    EntityKeyId = row["EntityKeyId"].ToString(),
                    RecordDate = Convert.ToDateTime(row["RecordDate"]),
                    ExpirationDate = row["ExpirationDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["ExpirationDate"]),
                    Quantity = Convert.ToDecimal(row["Quantity"]),
                    MaxValue = Convert.ToDecimal(row["MaxValue"]),
                    TotalValue = Convert.ToDecimal(row["TotalValue"]),
                    TaxInclude = Convert.ToBoolean(row["TaxInclude"]),
                    CloseOnFirstUse = Convert.ToBoolean(row["CloseOnFirstUse"]),
                    FullyCharged = Convert.ToBoolean(row["FullyCharged"]),
                    Credited = Convert.ToBoolean(row["Credited"]),
                    Active = Convert.ToBoolean(row["Active"])
                };
                record.Details = detailProvider.GetAll(record.Guid);
                return record;
            }).ToList();
        }
    }
}
