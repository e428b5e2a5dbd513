using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes one of the free tables (XDfree01 to XDfree03: Id, KeyId, Name), with the
    /// extra fields users add to them.
    /// </summary>
    public class XDfreeProvider
    {
        private readonly string _tableId;
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// tableId is the table (and type) name, as XDfreeBE.CreateNew knows it.
        /// </summary>
        public XDfreeProvider(string tableId) : this(tableId, Db.CurrentDatabase)
        {
        }

        public XDfreeProvider(string tableId, DbUniversal context)
        {
            if (XDfreeBE.CreateNew(tableId) == null)
                throw new ArgumentException("Unknown free table: " + tableId, "tableId");
            _tableId = tableId;
            _currentDb = context;
        }

        /// <summary>
        /// Every record; with loadFullData, with their extra fields.
        /// </summary>
        public List<XDfreeBE> GetAll(bool loadFullData)
        {
            switch (_tableId)
            {
                case "XDfree01":
                    return Read<XDfree01>(null, loadFullData);
                case "XDfree02":
                    return Read<XDfree02>(null, loadFullData);
                default:
                    return Read<XDfree03>(null, loadFullData);
            }
        }

        /// <summary>
        /// The record with this Id, with its extra fields, or null.
        /// </summary>
        public XDfreeBE Select(int id)
        {
            return Select("Id", id);
        }

        /// <summary>
        /// The record with this code, with its extra fields, or null.
        /// </summary>
        public XDfreeBE Select(string keyId)
        {
            return Select("KeyId", keyId);
        }

        /// <summary>
        /// Writes the record and its extra fields; a new record gets the next free Id.
        /// </summary>
        public bool Save(XDfreeBE entity, bool isNew)
        {
            if (isNew)
            {
                entity.Id = Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT IFNULL(MAX(Id), 0) + 1 FROM " + _tableId + ";"));
                _currentDb.ExecuteCommand("INSERT INTO " + _tableId + " (Id, KeyId, Name) VALUES (@p_id, @p_keyId, @p_name);", Parameters(entity));
            }
            else
            {
                _currentDb.ExecuteCommand("UPDATE " + _tableId + " SET Id = @p_id, Name = @p_name WHERE KeyId = @p_keyId;", Parameters(entity));
            }

            switch (_tableId)
            {
                case "XDfree01":
                    new ExtendableObjectDataProvider<XDfree01>(_currentDb).Save((XDfree01)entity);
                    break;
                case "XDfree02":
                    new ExtendableObjectDataProvider<XDfree02>(_currentDb).Save((XDfree02)entity);
                    break;
                default:
                    new ExtendableObjectDataProvider<XDfree03>(_currentDb).Save((XDfree03)entity);
                    break;
            }
            return true;
        }

        /// <summary>
        /// True when a record with this code exists.
        /// </summary>
        public bool Exists(string keyId)
        {
            object count = _currentDb.ExecuteScalarCommand("SELECT COUNT(*) FROM " + _tableId + " WHERE KeyId = @p_keyId;", _currentDb.CreateParameter("@p_keyId", keyId));
            return count != null && count != DBNull.Value && Convert.ToInt32(count) > 0;
        }

        /// <summary>
        /// Gives the record stored under oldKeyId the code newKeyId.
        /// </summary>
        public bool Rename(string oldKeyId, string newKeyId)
        {
            return _currentDb.ExecuteCommand("UPDATE " + _tableId + " SET KeyId = @p_new WHERE KeyId = @p_old;",
                _currentDb.CreateParameter("@p_new", newKeyId), _currentDb.CreateParameter("@p_old", oldKeyId)) > 0;
        }

        /// <summary>
        /// Removes the record (by code).
        /// </summary>
        public bool Delete(XDfreeBE entity)
        {
            return _currentDb.ExecuteCommand("DELETE FROM " + _tableId + " WHERE KeyId = @p_keyId;", _currentDb.CreateParameter("@p_keyId", entity.KeyId)) > 0;
        }

        private XDfreeBE Select(string column, object value)
        {
            DbParameter parameter = _currentDb.CreateParameter("@p_value", value);
            string where = " WHERE " + column + " = @p_value";
            switch (_tableId)
            {
                case "XDfree01":
                    return Read<XDfree01>(where, true, parameter).FirstOrDefault();
                case "XDfree02":
                    return Read<XDfree02>(where, true, parameter).FirstOrDefault();
                default:
                    return Read<XDfree03>(where, true, parameter).FirstOrDefault();
            }
        }

        private List<XDfreeBE> Read<T>(string where, bool loadFullData, params DbParameter[] parameters) where T : XDfreeBE, new()
        {
            DataTable dt = _currentDb.GetDataTable("SELECT Id, KeyId, Name FROM " + _tableId + where + " ORDER BY KeyId;", parameters);
            var list = new List<T>();
            foreach (DataRow dr in dt.Rows)
            {
                var entity = new T
                {
                    Id = dr.IsNull("Id") ? 0 : Convert.ToInt32(dr["Id"]),
                    KeyId = dr["KeyId"].ToString(),
                    Name = dr["Name"].ToString()
                };
                list.Add(entity);
            }

            if (loadFullData && list.Count > 0)
            {
                new ExtendableObjectDataProvider<T>(_currentDb).FillAll(list);
            }
            return list.Cast<XDfreeBE>().ToList();
        }

        private DbParameter[] Parameters(XDfreeBE entity)
        {
            return new DbParameter[]
            {
                _currentDb.CreateParameter("@p_id", entity.Id),
                _currentDb.CreateParameter("@p_keyId", entity.KeyId),
                _currentDb.CreateParameter("@p_name", entity.Name)
            };
        }
    }
}
