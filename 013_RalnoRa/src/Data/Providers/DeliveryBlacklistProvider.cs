/*
 * Reads and writes rows of the DeliveryBlackList table (phone numbers with descriptions) through
 * one DbUniversal kept for the instance's lifetime. Every read goes through GetAll, which builds a
 * SELECT and maps each row with GetFromDataRow; Get filters that full list in memory. Writes use
 * named parameters from GetParameters and report success when the command affects at least one
 * row. Database errors are logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    public class DeliveryBlacklistProvider : IEntityProvider<DeliveryBlackListBE, int>
    {
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Uses the shared current database; the other constructor lets a caller supply its own
        /// connection.
        /// </summary>
        public DeliveryBlacklistProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DeliveryBlacklistProvider(DbUniversal db)
        {
            _currentDb = db;
        }

        public int GetLastId()
        {
            // ifnull turns the max of an empty table into 0, so a new table yields 0 rather than a
            // null value.
            var dataRow = _currentDb.GetDataRow("select ifnull(max(id),0) from DeliveryBlackList;"); ;
            return dataRow == null ? 0 : Convert.ToInt32(dataRow[0].ToString());
        }


        #region Consultas

        public DeliveryBlackListBE Get(int primaryKey)
        {
            // Loads every row and searches in memory; returns null if no row matches or if GetAll
            // returned null.
            var list = GetAll();
            return list?.Find(e => e.Id == primaryKey);
        }

        public List<DeliveryBlackListBE> GetAll()
        {
            return GetAll(null);
        }

        public List<DeliveryBlackListBE> GetAll(string phoneNumber)
        {
            // With no phone number the filter stays empty and the query returns the whole table.
            string filter = string.Empty;

                if (!string.IsNullOrEmpty(phoneNumber))
                    filter = "  WHERE Phone = '" + phoneNumber.Replace("\\", "").Replace("'", "''") + "'";

            var cmd = "SELECT        Id,        Phone,        Description   FROM DeliveryBlackList " +
                filter +
                "  ORDER BY Description ;";

            try
            {
                var dataTable = _currentDb.GetDataTable(cmd);

                // A null table yields null rather than an empty list, so callers must handle both.
                if (dataTable == null)
                    return null;

                var list = new List<DeliveryBlackListBE>();
                for (var i = 0; i < dataTable.Rows.Count; i++)
                {
                    var row = dataTable.Rows[i];

                    if (row != null)
                    {
                        var entity = GetFromDataRow(row);
                        list.Add(entity);
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // The bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        /// <summary>
        /// Null columns are skipped, leaving the entity's default values for those properties.
        /// </summary>
        private static DeliveryBlackListBE GetFromDataRow(DataRow dr)
        {
            var result = new DeliveryBlackListBE();

            if (!dr.IsNull("Id"))
                result.Id = Convert.ToInt32(dr["Id"].ToString());

            if (!dr.IsNull("Phone"))
                result.Phone = dr["Phone"].ToString();

            if (!dr.IsNull("Description"))
                result.Description = dr["Description"].ToString();

            return result;
        }

        #endregion

        #region Metodos

        public bool Delete(DeliveryBlackListBE entity)
        {
            IDbDataParameter[] parameters = {
             _currentDb.CreateParameter("@p_id", entity.Id)
            };

            try
            {
                // True only when a row with this Id existed and was removed.
                return _currentDb.ExecuteCommand("Delete from DeliveryBlackList   Where       Id = @p_id;", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Save(DeliveryBlackListBE entity, bool isNew)
        {
            // The isNew flag alone picks the statement; nothing checks whether the Id already
            // exists.
            return isNew ? Insert(entity) : Update(entity);
        }

        public bool Insert(DeliveryBlackListBE entity)
        {
            IDbDataParameter[] parameters = GetParameters(entity);
            try
            {
                // Id is not among the inserted columns, so @p_id from GetParameters goes unused
                // here.
                return _currentDb.ExecuteCommand("Insert into DeliveryBlackList(   Phone, Description)values(   @p_phone, @p_description);", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(DeliveryBlackListBE entity)
        {
            IDbDataParameter[] parameters = GetParameters(entity);
            try
            {
                // Returns false when no row has the given Id, since nothing is updated.
                return _currentDb.ExecuteCommand("Update DeliveryBlackList set    Phone = @p_phone, Description = @p_description  Where Id = @p_id ;", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] GetParameters(DeliveryBlackListBE entity)
        {
            // Insert and Update share this one array, so parameter names must match both
            // statements.
            IDbDataParameter[] parameters = {
               _currentDb.CreateParameter("@p_id", entity.Id),
               _currentDb.CreateParameter("@p_phone", entity.Phone),
               _currentDb.CreateParameter("@p_description", entity.Description)
            };

            return parameters;
        }
        #endregion
    }
}
