/*
 * Stores IExtraConfigData objects as one serialized text value in the ExtraConfigData table, keyed
 * by the pair of Id and the string form of ObjectType. Get reads the Data column back into the
 * given object through its Deserialize. Save writes config.Serialize() either as a forced insert
 * or update, or after ConfigExists has checked whether the row is there. Every command binds the
 * same two key parameters and runs on the DbUniversal chosen at construction. Each method logs any
 * exception through Log.Write and then throws it again, so failures reach the caller as exceptions
 * rather than as a false result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class ExtraConfigDataProvider : IEntityProvider<IExtraConfigData>
    {
        /// <summary>
        /// Database used by every command in this provider; it is set only by the constructors.
        /// </summary>
        private DbUniversal _currentDb;

        /// <summary>
        /// Reads Db.CurrentDatabase once, so a later change to it does not affect this instance.
        /// </summary>
        public ExtraConfigDataProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets a caller bind the provider to a specific DbUniversal instead of the current one.
        /// </summary>
        public ExtraConfigDataProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Returns true and fills config only when a row matches both Id and ObjectType; on false,
        /// config is left as it was.
        /// </summary>
        public bool Get(RalnoRa.Entities.IExtraConfigData config)
        {
            // Stays empty when the Data column is NULL, so Deserialize receives "" and never a
            // null.
            string data = "";

            string cmdCabecGet =
                "Select " +
                "	Data " +
                "From " +
                "ExtraConfigData " +
                "Where " +
                "	Id = @p_id" +
                "	AND " +
                "	ObjectType = @p_objectType;";

            try
            {

                DbParameter[] parameters = new DbParameter[2];

                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                // ObjectType is stored as its ToString() text, and every query here converts it
                // the same way so the key pair matches.
                parameters[1] = _currentDb.CreateParameter("@p_objectType", config.ObjectType.ToString());

                DataRow drConfigData = _currentDb.GetDataRow(cmdCabecGet, parameters);

                // A null row is treated as not found.
                if (drConfigData != null)
                {
                    if (!drConfigData.IsNull("Data"))
                        data = drConfigData["Data"].ToString();

                    // Deserialize's own return value is not checked, so Get still returns true
                    // when the stored text cannot be parsed.
                    config.Deserialize(data);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// isNew alone picks the SQL: true runs an INSERT and false an UPDATE, with no check of the
        /// table first; the result is true whenever no exception is thrown.
        /// </summary>
        public bool Save(RalnoRa.Entities.IExtraConfigData config, bool isNew) //Forçar Insert ou Update
        {
            bool saved;

            try
            {
                if (isNew)
                    Insert(config);
                else
                    Update(config);

                saved = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return saved;
        }

        /// <summary>
        /// Costs one extra SELECT before the write. Example: the first save of a key pair inserts a
        /// row, and a second save of the same pair updates its Data.
        /// </summary>
        public bool Save(RalnoRa.Entities.IExtraConfigData config) //O provider faz a escolha entre Insert ou Update
        {
            bool saved;

            try
            {
                if (ConfigExists(config))
                    Update(config);
                else
                    Insert(config);


                saved = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return saved;
        }

        /// <summary>
        /// Reached only through the two Save overloads, which handle logging of any failure a
        /// second time.
        /// </summary>
        private void Insert(RalnoRa.Entities.IExtraConfigData config)
        {
            DbParameter[] parameters = null;
            string cmdCabecIns = "";

            try
            {
                cmdCabecIns =
                "Insert into ExtraConfigData(" +
                "    Id, " +
                "ObjectType, " +
                "Data" +
                ")" +
                "values(" +
                "    @p_id, " +
                "@p_objectType, " +
                "@p_data" +
                ");";

                parameters = new DbParameter[3];

                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_objectType", config.ObjectType.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());

                _currentDb.ExecuteCommand(cmdCabecIns, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites only the Data column; if no row has this key pair, nothing changes and no error
        /// is raised here.
        /// </summary>
        private void Update(RalnoRa.Entities.IExtraConfigData config)
        {
            DbParameter[] parameters = null;
            string cmdCabecUpd = "";

            try
            {
                cmdCabecUpd =
                "Update ExtraConfigData " +
                "   Set     " +
                "    Data = @p_data " +
                "   Where     " +
                "    Id = @p_id    " +
                "    AND " +
                "ObjectType = @p_objectType;";

                parameters = new DbParameter[3];

                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_objectType", config.ObjectType.ToString());
                parameters[2] = _currentDb.CreateParameter("@p_data", config.Serialize());

                _currentDb.ExecuteCommand(cmdCabecUpd, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public bool ConfigExists(IExtraConfigData config)
        {
            DbParameter[] parameters = new DbParameter[2];
            // SELECT 1 returns a non-null value in column 0 whenever a row exists.
            string cmdCabecGet = "Select 1 FROM ExtraConfigData WHERE Id = @p_id AND ObjectType = @p_objectType;";

            try
            {
                bool exists = false;

                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_objectType", config.ObjectType.ToString());

                DataRow drConfigData = _currentDb.GetDataRow(cmdCabecGet, parameters);

                // Treats both a missing row and a null first column as not existing.
                if (drConfigData != null && !drConfigData.IsNull(0))
                    exists = true; //Existe

                return exists;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns true whenever the command runs, including when no row matched the key pair.
        /// </summary>
        public bool Delete(Entities.IExtraConfigData config)
        {
            DbParameter[] parameters = new DbParameter[2];

            string cmdCabecDel =
                "Delete from ExtraConfigData " +
                "   Where" +
                "    Id = @p_id" +
                "    AND " +
                "ObjectType = @p_objectType;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_id", config.Id);
                parameters[1] = _currentDb.CreateParameter("@p_objectType", config.ObjectType.ToString());

                _currentDb.ExecuteCommand(cmdCabecDel, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Same as Get(config), but the found or not-found result is dropped.
        /// </summary>
        public void Fill(Entities.IExtraConfigData config)
        {
            Get(config);
        }

        /// <summary>
        /// Extra config data is read into a given object (Get(config)), not by id or as a list.
        /// </summary>
        public RalnoRa.Entities.IExtraConfigData Get(string id)
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Like Get(string), listing is not offered; callers work through an object that already
        /// carries its keys.
        /// </summary>
        public List<RalnoRa.Entities.IExtraConfigData> GetAll()
        {
            throw new System.NotSupportedException();
        }
    }
}
