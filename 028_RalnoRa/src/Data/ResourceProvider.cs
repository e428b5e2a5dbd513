/*
 * Stores and reads rows of the Resources table, each holding an Id, a content blob, a hash and a
 * manager version, for a content type T chosen by the caller. When T is byte[] the blob is passed
 * through unchanged; for any other T it is turned into bytes and back with
 * DatabaseResourceManager's ObjectToByteArray and ByteArrayToObject. Every query goes through the
 * DbUniversal in _currentDb, which comes from Db.CurrentDatabase or from the constructor argument.
 * Most methods log a failure, keep it in LastException and rethrow it, while Save turns failures
 * into result codes instead. Save chooses between Insert and Update, and Fill copies a stored row
 * onto an entity the caller already holds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace RalnoRa.Data
{
    public class ResourceProvider<T>
    {
        #region Atributos
        /// <summary>
        /// Holds the last exception caught by a method that logs it, and is set before the rethrow
        /// or result code. It is never cleared, so after a later success it still holds the earlier
        /// failure.
        /// </summary>
        private Exception _lastException;
        /// <summary>
        /// Connection used for every query. The parameterless constructor takes the process-wide
        /// Db.CurrentDatabase, and the other constructor lets a caller pass a different one.
        /// </summary>
        private DbUniversal _currentDb;
        #endregion

        #region Construtores
        public ResourceProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public ResourceProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #endregion

        #region Propriedades
        public Exception LastException
        {
            get { return _lastException; }
        }
        #endregion

        #region Metodos
        /// <summary>
        /// Builds a map from every Id to its Hash without loading any content. There is no catch
        /// here, so a query error or an Id that is not valid Guid text reaches the caller without
        /// being logged or kept in LastException.
        /// </summary>
        public Dictionary<Guid, string> GetIdentifiers()
        {
            Dictionary<Guid, string> resources = new Dictionary<Guid, string>();
            DataTable dt = new DataTable();
            string query = "select Id, Hash from Resources;";
            dt = _currentDb.GetDataTable(query);
            // An empty table gives an empty dictionary, not null.
            if (dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    Guid id = new Guid(dt.Rows[i]["Id"].ToString());
                    string hash = dt.Rows[i]["Hash"].ToString();
                    // Dictionary.Add throws if the same Id appears twice in the result.
                    resources.Add(id, hash);
                }
            }
            return resources;
        }

        /// <summary>
        /// Returns the stored hash for one Id, or an empty string when no row matches. A NULL Hash
        /// also yields an empty string because DBNull's text is empty, so a caller cannot tell a
        /// missing resource from one with no hash.
        /// </summary>
        public string GetHash(Guid id)
        {
            DbParameter[] parameters = new DbParameter[1];
            DataRow dr;
            string query = @"SELECT Hash FROM Resources WHERE Id = @p_Id";
            try
            {
                // The Id is bound as the Guid's string form, the same form Insert stores.
                parameters[0] = _currentDb.CreateParameter("@p_Id", id.ToString());
                dr = _currentDb.GetDataRow(query, parameters);
                if (dr != null)
                {
                    return dr["Hash"].ToString();
                }
                else
                {
                    return "";
                }
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Rebuilds a Resource&lt;T&gt; from one row, or returns null when no row matches. A NULL
        /// column leaves the matching property at its default, so a row with no content gives
        /// Content equal to default(T).
        /// </summary>
        public Resource<T> Get(Guid id)
        {
            DbParameter[] parameters = new DbParameter[1];
            DataRow dr;
            Resource<T> resource;
            string query = @"SELECT Id, Content, Hash, ManagerVersion FROM Resources WHERE Id = @p_Id";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", id.ToString());
                dr = _currentDb.GetDataRow(query, parameters);
                if (dr != null)
                {
                    resource = new Resource<T>();
                    resource.Id = id;
                    if (!dr.IsNull("Content"))
                    {
                        // For byte[] the column value is cast straight to T. For any other type
                        // the bytes are deserialized and then cast, which throws
                        // InvalidCastException if the stored object is not a T; that error is
                        // logged and rethrown.
                        if (typeof(T) == typeof(byte[]))
                        {
                            resource.Content = (T)dr["Content"];
                        }
                        else
                        {
                            T entity = (T)DatabaseResourceManager.ByteArrayToObject(dr["Content"] as byte[]);
                            resource.Content = entity;
                        }
                    }
                    if (!dr.IsNull("Hash"))
                    {
                        resource.Hash = dr["Hash"].ToString();
                    }
                    if (!dr.IsNull("ManagerVersion"))
                    {
                        // ManagerVersion is parsed from its text, so a stored 3 is read as "3" and
                        // converted back to 3.
                        resource.ManagerVersion = Convert.ToInt32(dr["ManagerVersion"].ToString());
                    }
                    return resource;
                }
                return null;
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// new Guid throws FormatException for text that is not a Guid, before any query runs and
        /// without being logged.
        /// </summary>
        public Resource<T> Get(string id)
        {
            return Get(new Guid(id));
        }

        /// <summary>
        /// Both Delete overloads return true whenever the command runs without error, even if no
        /// row had that Id. Failures are rethrown, so false is never returned.
        /// </summary>
        public bool Delete(Resource<T> Entity)
        {
            DbParameter[] parameters = new DbParameter[1];
            string query = @"DELETE FROM Resources WHERE Id = @p_Id;";
            bool result;
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", Entity.Id);
                _currentDb.ExecuteCommand(query, parameters);
                result = true;
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
            return result;
        }

        public bool Delete(Guid id)
        {
            DbParameter[] parameters = new DbParameter[1];
            string query = @"DELETE FROM Resources WHERE Id = @p_Id;";
            bool result;
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_Id", id);
                _currentDb.ExecuteCommand(query, parameters);
                result = true;
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
            return result;
        }

        /// <summary>
        /// Works as an upsert. A new entity is inserted; otherwise Update runs first, and when it
        /// changes 0 rows the entity is inserted instead, so isNew false also works for an Id not
        /// yet stored.
        /// </summary>
        public DatabaseResourceManager.ResultCode Save(Resource<T> Entity, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    Insert(Entity);
                }
                else
                {
                    int updated = Update(Entity);
                    if (updated == 0)
                    {
                        Insert(Entity);
                    }
                }
                return DatabaseResourceManager.ResultCode.OK;
            }
            catch (DbException dbe)
            {
                _lastException = dbe;
                Log.Write(dbe);
                // Insert and Update have already logged before rethrowing, so a failure is logged
                // twice. A DbException whose message mentions max_allowed_packet becomes
                // MySqlFileSize, any other DbException becomes MySqlGeneric, and every other
                // exception becomes GenericError. Nothing is rethrown from Save.
                if (dbe.Message.Contains("max_allowed_packet"))
                {
                    return DatabaseResourceManager.ResultCode.MySqlFileSize;
                }
                else
                {
                    return DatabaseResourceManager.ResultCode.MySqlGeneric;
                }
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                return DatabaseResourceManager.ResultCode.GenericError;
            }
        }

        /// <summary>
        /// Copies Content, Hash and ManagerVersion from the stored row onto Entity. When no row has
        /// its Id, Entity is left unchanged. Errors from Get propagate to the caller.
        /// </summary>
        public void Fill(Resource<T> Entity)
        {
            Resource<T> stored = Get(Entity.Id);
            if (stored != null)
            {
                Entity.Content = stored.Content;
                Entity.Hash = stored.Hash;
                Entity.ManagerVersion = stored.ManagerVersion;
            }
        }

        #region private
        /// <summary>
        /// Writes all four columns and returns ExecuteCommand's result, which Save does not read.
        /// </summary>
        private int Insert(Resource<T> resource)
        {
            DbParameter[] parameters = new DbParameter[4];
            string query = "INSERT INTO Resources ( " +
                           "Id, Content, Hash, ManagerVersion " +
                           ") " +
                           "VALUES ( " +
                           "@p_id, @p_content, @p_hash, @p_managerVersion " +
                           ") ";
            byte[] data;
            int result;
            try
            {
                // The step through object allows the as conversion on a generic T. For byte[] it
                // yields the array itself, or null when Content is null.
                if (typeof(T) == typeof(byte[]))
                {
                    data = (object)resource.Content as byte[];
                }
                else
                {
                    //tenta serializar e guardar
                    data = DatabaseResourceManager.ObjectToByteArray(resource.Content);
                }
                parameters[0] = _currentDb.CreateParameter("@p_id", resource.Id.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_content", data);
                parameters[2] = _currentDb.CreateParameter("@p_hash", resource.Hash);
                parameters[3] = _currentDb.CreateParameter("@p_managerVersion", resource.ManagerVersion);
                result = _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
            return result;
        }

        /// <summary>
        /// Rewrites content, hash and version for the row with this Id and returns ExecuteCommand's
        /// result. Save reads 0 as meaning that no row was changed and then falls back to Insert.
        /// </summary>
        private int Update(Resource<T> resource)
        {
            DbParameter[] parameters = new DbParameter[4];
            string query = "UPDATE Resources SET " +
                           "	Content = @p_content, " +
                           "	Hash = @p_hash, " +
                           "	ManagerVersion = @p_managerVersion " +
                           "WHERE Id = @p_Id;";
            byte[] data;
            int result;
            try
            {
                if (typeof(T) == typeof(byte[]))
                {
                    data = (object)resource.Content as byte[];
                }
                else
                {
                    //tenta serializar e guardar
                    data = DatabaseResourceManager.ObjectToByteArray(resource.Content);
                }
                parameters[0] = _currentDb.CreateParameter("@p_id", resource.Id.ToString());
                parameters[1] = _currentDb.CreateParameter("@p_content", data);
                parameters[2] = _currentDb.CreateParameter("@p_hash", resource.Hash);
                parameters[3] = _currentDb.CreateParameter("@p_managerVersion", resource.ManagerVersion);
                result = _currentDb.ExecuteCommand(query, parameters);
            }
            catch (Exception e)
            {
                _lastException = e;
                Log.Write(e);
                throw e;
            }
            return result;
        }
        #endregion
        #endregion
    }
}
