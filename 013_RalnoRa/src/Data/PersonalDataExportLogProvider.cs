/*
 * Records and reads entries of the PersonalDataExportLog table, each holding a user id, view id,
 * file extension, terminal number and OS date, through a DbUniversal handle chosen at
 * construction. Save routes to Insert, which leaves Id out so the table supplies it, or to Update,
 * which rewrites a row by Id. Rows can be removed one by one or purged by date with DeleteAll.
 * GetFromDataRow maps rows for both read paths, and failures are logged with Utils.Log.Write and
 * rethrown; string-key Get and Fill throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel.DataAnnotations;
using System.Data.Common;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class PersonalDataExportLogProvider : IEntityProvider<PersonalDataExportLog>,
                                                       IEntityProvider<PersonalDataExportLog, string>
    {
        #region Constructors
        /// <summary>
        /// Database handle used by every statement; set once by a constructor.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Binds to Db.CurrentDatabase as it stands when the provider is created.
        /// </summary>
        public PersonalDataExportLogProvider()
        {
            this._currentDb = Db.CurrentDatabase;
        }

        public PersonalDataExportLogProvider(DbUniversal context)
        {
            this._currentDb = context;
        }
        #endregion

        #region Interface IEntityProvider<PersonalDataExportLog> Implementation
        /// <summary>
        /// Returns every log entry with no ordering; an empty table gives an empty list, and null
        /// is returned only when GetDataTable yields null.
        /// </summary>
        public List<PersonalDataExportLog> GetAll()
        {
            List<PersonalDataExportLog> personalDataExport = new List<PersonalDataExportLog>();
            PersonalDataExportLog PersonalDataExportLog;
            DataTable dt;
            string sql = @"SELECT Id,       
                                  UserId,
                                  ViewId,
                                  FileExtension, 
                                  Terminal, 
                                  OSDate
                           FROM PersonalDataExportLog;";
            try
            {
                dt = _currentDb.GetDataTable(sql);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow dr = dt.Rows[i];
                        PersonalDataExportLog = GetFromDataRow(dr);
                        personalDataExport.Add(PersonalDataExportLog);
                    }

                    return personalDataExport;
                }

                return null;
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Lookup by string key is not supported for this entity.
        /// </summary>
        public PersonalDataExportLog Get(string KeyId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the entry with the given Id, or null when no row comes back.
        /// </summary>
        public PersonalDataExportLog Get(int id)
        {
            DataRow dr;
            DbParameter[] parameters = new DbParameter[1];
            string sql = @"SELECT Id,       
                                  UserId,   
                                  ViewId,
                                  FileExtension,
                                  Terminal, 
                                  OSDate
                           FROM PersonalDataExportLog
                           WHERE Id = @p_id;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                dr = _currentDb.GetDataRow(sql, parameters);

                if (dr != null)
                    return GetFromDataRow(dr);
                else
                    return null;

            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// isNew selects Insert or Update; the result is true or an exception, never false.
        /// </summary>
        public bool Save(PersonalDataExportLog Entity, bool isNew)
        {
            try
            {
                if (isNew)
                    Insert(Entity);
                else
                    Update(Entity);

                return true;
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Id is not part of the INSERT, so the table provides it and the entity's own Id is
        /// neither sent nor updated afterwards.
        /// </summary>
        private void Insert(PersonalDataExportLog entity)
        {
            DbParameter[] parameters = new DbParameter[5];
            string sql = @"INSERT INTO PersonalDataExportLog
                                (UserId, ViewId, FileExtension, Terminal, OSDate) 
                           VALUES
                                (@p_userId, @p_viewId, @p_fileExtension, @p_terminal, @p_osDate)";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_userId", entity.UserId);
                parameters[1] = _currentDb.CreateParameter("@p_viewId", entity.ViewId);
                parameters[2] = _currentDb.CreateParameter("@p_fileExtension", entity.FileExtension);
                parameters[3] = _currentDb.CreateParameter("@p_terminal", entity.Terminal);
                parameters[4] = _currentDb.CreateParameter("@p_osDate", entity.OSDate);
                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Overwrites all five data columns of the row whose Id matches the entity; no row matching
        /// is not reported.
        /// </summary>
        private void Update(PersonalDataExportLog entity)
        {
            DbParameter[] parameters = new DbParameter[6];
            string sql = @"UPDATE PersonalDataExportLog
                           SET UserId = @p_userId,
                               ViewId = @p_viewId,
                               FileExtension = @p_fileExtension,
                               Terminal = @p_terminal, 
                               OSDate = @p_osDate
                           WHERE Id = @p_id; ";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", entity.Id);
                parameters[1] = _currentDb.CreateParameter("@p_userId", entity.UserId);
                parameters[2] = _currentDb.CreateParameter("@p_viewId", entity.ViewId);
                parameters[3] = _currentDb.CreateParameter("@p_fileExtension", entity.FileExtension);
                parameters[4] = _currentDb.CreateParameter("@p_terminal", entity.Terminal);
                parameters[5] = _currentDb.CreateParameter("@p_osDate", entity.OSDate);
                _currentDb.ExecuteCommand(sql, parameters);
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// A null entity returns false without any database call; otherwise deletion is delegated
        /// to Delete(int).
        /// </summary>
        public bool Delete(PersonalDataExportLog Entity)
        {
            if (Entity == null)
                return false;

            return Delete(Entity.Id);
        }

        /// <summary>
        /// Returns true whenever the command completes, even when no row had that Id.
        /// </summary>
        public bool Delete(int id)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = @"DELETE FROM PersonalDataExportLog WHERE Id = @p_id;";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", id);
                _currentDb.ExecuteCommand(sql, parameters);
                return true;
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Purges every entry whose OSDate is on or before the given date, inclusive, so a row
        /// stamped exactly at the date is removed too; returns true on completion.
        /// </summary>
        public bool DeleteAll(DateTime date)
        {
            DbParameter[] parameters = new DbParameter[1];

            string sql = @"DELETE FROM PersonalDataExportLog
                           WHERE OSDate <= @p_date";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_date", date);
                _currentDb.ExecuteCommand(sql, parameters);
                return true;
            }
            catch (Exception exception)
            {
                Utils.Log.Write(exception);
                throw exception;
            }
        }

        /// <summary>
        /// Filling an existing entity is not supported.
        /// </summary>
        public void Fill(PersonalDataExportLog Entity)
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Support Methods
        /// <summary>
        /// Copies each column only when it is not DBNull, leaving the property at its default
        /// otherwise. Numeric columns pass through ToString before Convert.ToInt32, so non-numeric
        /// text throws FormatException, and OSDate is reparsed from its string form with
        /// Convert.ToDateTime under the current culture.
        /// </summary>
        private PersonalDataExportLog GetFromDataRow(DataRow dr)
        {
            PersonalDataExportLog personalDataExport = new PersonalDataExportLog();

            if (!dr.IsNull("Id"))
                personalDataExport.Id = Convert.ToInt32(dr["Id"].ToString());

            if (!dr.IsNull("UserId"))
                personalDataExport.UserId = Convert.ToInt32((dr["UserId"].ToString()));

            if (!dr.IsNull("ViewId"))
                personalDataExport.ViewId = dr["ViewId"].ToString();

            if (!dr.IsNull("FileExtension"))
                personalDataExport.FileExtension = dr["FileExtension"].ToString();

            if (!dr.IsNull("Terminal"))
                personalDataExport.Terminal = Convert.ToInt32(dr["Terminal"].ToString());

            if (!dr.IsNull("OSDate"))
                personalDataExport.OSDate = Convert.ToDateTime(dr["OSDate"].ToString());

            return personalDataExport;
        }
        #endregion
    }
}
