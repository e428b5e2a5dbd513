using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes ItemsExtraFields: up to ten named free fields of an item (one row per item),
    /// and the item's references in outside systems (ExternalReferences, a JSON dictionary).
    /// </summary>
    public class ItemsExtraFieldsProvider
    {
        private const int FieldCount = 10;

        private readonly DbUniversal _currentDb;

        public ItemsExtraFieldsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ItemsExtraFieldsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The extra fields of the items, one row an item, for printing their lines.
        /// </summary>
        public DataTable GetAllItemsExtraFields(string[] itemKeyIds)
        {
            return _currentDb.GetAllItemsExtraFields(itemKeyIds);
        }

        /// <summary>
        /// The extra fields of the printed items and of the other items the print needs (such as
        /// the fuels whose tax lines are printed apart).
        /// </summary>
        public DataTable GetAllItemsExtraFields(string[] itemKeyIds, string[] otherItemKeyIds)
        {
            return GetAllItemsExtraFields(itemKeyIds.Union(otherItemKeyIds).ToArray());
        }

        /// <summary>
        /// The item's fields, or null when it has no row.
        /// </summary>
        public ItemsExtraFieldsBE Get(string itemKeyId)
        {
            DataRow dr = _currentDb.GetDataRow("SELECT * FROM ItemsExtraFields WHERE ItemKeyId = @p_itemKeyId;",
                new DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) });
            if (dr == null)
            {
                return null;
            }

            var fields = new ItemsExtraFieldsBE { ItemKeyId = dr["ItemKeyId"].ToString() };
            for (int i = 1; i <= FieldCount; i++)
            {
                typeof(ItemsExtraFieldsBE).GetProperty("PropertyName" + i).SetValue(fields, dr.IsNull("PropertyName" + i) ? null : dr["PropertyName" + i].ToString(), null);
                typeof(ItemsExtraFieldsBE).GetProperty("PropertyValue" + i).SetValue(fields, dr.IsNull("PropertyValue" + i) ? null : dr["PropertyValue" + i].ToString(), null);
            }
            return fields;
        }

        /// <summary>
        /// isNew picks INSERT or UPDATE of the ten fields; an update of an item that has no row yet
        /// inserts it. A null argument writes nothing and returns false.
        /// </summary>
        public bool Save(ItemsExtraFieldsBE fields, bool isNew)
        {
            if (fields == null)
            {
                return false;
            }

            var parameters = new List<DbParameter> { _currentDb.CreateParameter("@p_itemKeyId", fields.ItemKeyId) };
            var columns = new List<string>();
            for (int i = 1; i <= FieldCount; i++)
            {
                foreach (string name in new[] { "PropertyName" + i, "PropertyValue" + i })
                {
                    columns.Add(name);
                    parameters.Add(_currentDb.CreateParameter("@p_" + name, typeof(ItemsExtraFieldsBE).GetProperty(name).GetValue(fields, null)));
                }
            }

            if (!isNew && _currentDb.ExecuteCommand("UPDATE ItemsExtraFields SET " + string.Join(", ", columns.ConvertAll(c => c + " = @p_" + c)) + " WHERE ItemKeyId = @p_itemKeyId;", parameters.ToArray()) > 0)
            {
                return true;
            }
            _currentDb.ExecuteCommand("INSERT INTO ItemsExtraFields (ItemKeyId, " + string.Join(", ", columns) + ") VALUES (@p_itemKeyId, @p_" + string.Join(", @p_", columns) + ");", parameters.ToArray());
            return true;
        }

        public bool Delete(string itemKeyId)
        {
            _currentDb.ExecuteCommand("DELETE FROM ItemsExtraFields WHERE ItemKeyId = @p_itemKeyId;",
                new DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", itemKeyId) });
            return true;
        }

        /// <summary>
        /// Fills fields.ExternalReferences from the item's row; it stays null when the item has no
        /// row or no references.
        /// </summary>
        public void GetItemExternalReferences(ref ItemsExtraFieldsBE fields)
        {
            object references = _currentDb.ExecuteScalarCommand("SELECT ExternalReferences FROM ItemsExtraFields WHERE ItemKeyId = @p_itemKeyId;",
                new DbParameter[] { _currentDb.CreateParameter("@p_itemKeyId", fields.ItemKeyId) });
            if (references != null && references != DBNull.Value && !string.IsNullOrWhiteSpace(references.ToString()))
            {
                fields.ExternalReferences = JsonConvert.DeserializeObject<Dictionary<string, string>>(references.ToString());
            }
        }

        /// <summary>
        /// Stores fields.ExternalReferences, creating the item's row when it has none.
        /// </summary>
        public void UpdateItemExternalReferences(ItemsExtraFieldsBE fields)
        {
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_itemKeyId", fields.ItemKeyId),
                _currentDb.CreateParameter("@p_references", JsonConvert.SerializeObject(fields.ExternalReferences))
            };
            if (_currentDb.ExecuteCommand("UPDATE ItemsExtraFields SET ExternalReferences = @p_references WHERE ItemKeyId = @p_itemKeyId;", parameters) == 0)
            {
                _currentDb.ExecuteCommand("INSERT INTO ItemsExtraFields (ItemKeyId, ExternalReferences) VALUES (@p_itemKeyId, @p_references);", parameters);
            }
        }
    }
}
