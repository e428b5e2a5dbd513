using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the RMAs (returns of components or equipment to their suppliers, table Rma),
    /// on their own or under a service order. Each column holds the RMA property of its name.
    /// </summary>
    public class RMAProvider
    {
        private static readonly string[] Fields =
        {
            "Guid", "RmaId", "RmaType", "ComponentKeyId", "Quantity", "Date", "ReturnType", "ReturnReason", "Observations", "ItemNotModified",
            "WarrantyValid", "InappropriateUsage", "EquipmentId", "ServiceOrderGuid", "Status", "SupplierKey", "ServiceOrderDesignation"
        };

        private readonly DbUniversal _currentDb;

        public RMAProvider() : this(Db.CurrentDatabase)
        {
        }

        public RMAProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public List<RMA> GetAll()
        {
            return Select(string.Empty);
        }

        public List<RMA> GetAllFromServiceOrder(Guid serviceOrderGuid)
        {
            return Select(" WHERE ServiceOrderGuid = @p_guid", _currentDb.CreateParameter("@p_guid", serviceOrderGuid.ToString()));
        }

        /// <summary>The RMA with this id; null when there is none.</summary>
        public RMA Get(string rmaId)
        {
            return Select(" WHERE RmaId = @p_rmaId", _currentDb.CreateParameter("@p_rmaId", rmaId ?? string.Empty)).FirstOrDefault();
        }

        public bool Save(RMA rma, bool isNew)
        {
            string sql = isNew
                ? "INSERT INTO Rma (" + string.Join(", ", Fields) + ") VALUES (" + string.Join(", ", Fields.Select(x => "@p_" + x)) + ");"
                : "UPDATE Rma SET " + string.Join(", ", Fields.Skip(1).Select(x => x + " = @p_" + x)) + " WHERE Guid = @p_Guid;";
            try
            {
                _currentDb.ExecuteCommand(sql, Fields.Select(x => _currentDb.CreateParameter("@p_" + x, Value(rma, x))).ToArray());
                rma.IsNew = false;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool Delete(RMA rma)
        {
            try
            {
                _currentDb.ExecuteCommand("DELETE FROM Rma WHERE Guid = @p_guid;", new DbParameter[] { _currentDb.CreateParameter("@p_guid", rma.Guid.ToString()) });
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>The id the next RMA takes: the highest numeric id plus one.</summary>
        public string GetNextFreeId()
        {
            DataTable dt = _currentDb.GetDataTable("SELECT RmaId FROM Rma;");
            long last = 0;
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    if (long.TryParse(row["RmaId"].ToString(), out long id) && id > last)
                        last = id;
                }
            }
            return (last + 1).ToString();
        }

        private static object Value(RMA rma, string field)
        {
            object value = typeof(RMA).GetProperty(field).GetValue(rma);
            if (value is Guid)
                return value.ToString();
            return value is Enum ? (object)Convert.ToInt32(value) : value;
        }

        private List<RMA> Select(string where, params DbParameter[] parameters)
        {
            var list = new List<RMA>();
            DataTable dt = _currentDb.GetDataTable("SELECT * FROM Rma" + where + " ORDER BY Date;", parameters);
            if (dt == null)
                return list;
            foreach (DataRow row in dt.Rows)
            {
                var rma = new RMA();
                foreach (string field in Fields)
                {
                    if (row.IsNull(field))
                        continue;
                    var property = typeof(RMA).GetProperty(field);
                    Type type = property.PropertyType;
                    object value = row[field];
                    if (type == typeof(Guid))
                        value = Guid.TryParse(value.ToString(), out Guid guid) ? guid : Guid.Empty;
                    else if (type == typeof(bool))
                        value = DbUtil.GetBoolean(_currentDb.DbType, value);
                    else if (type.IsEnum)
                        value = Enum.ToObject(type, Convert.ToInt32(value));
                    else
                        value = Convert.ChangeType(value, type);
                    property.SetValue(rma, value);
                }
                list.Add(rma);
            }
            return list;
        }
    }
}
