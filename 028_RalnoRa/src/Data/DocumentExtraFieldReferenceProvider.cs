/*
 * Maps rows of the documentextrafieldreference table to DocumentExtraFieldReference objects and
 * back, running every query through the DbUniversal instance chosen at construction. Reads can
 * look up one row by document and detail guid, list the rows of one document, or list the whole
 * table, and each read copies columns through the same null-checked mapping. One overload groups
 * an already loaded DataTable by detail guid. Writes are a keyed delete and an insert-or-update.
 * The database calls sit inside try blocks that pass any exception to Log.Write and then throw it
 * again, so callers still see the failure.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Data.Common;
using Npgsql;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Newtonsoft.Json;
using System.Data.SqlClient;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public class DocumentExtraFieldReferenceProvider : IEntityProvider<DocumentExtraFieldReference>
    {
		/// <summary>
		/// Database used by every query. It is fixed when the provider is built, so one instance
		/// always talks to the same database.
		/// </summary>
		private DbUniversal _currentDb;
		private string _tableName = "documentextrafieldreference";

        /// <summary>
        /// These names serve both as SQL column identifiers in the built queries and as DataRow
        /// column keys when reading, so they must match the table's real column names. Save writes
        /// the column names out literally, so a rename has to be made there as well.
        /// </summary>
        private string _docGuid = "DocGuid";
        private string _detailGuid = "DetailGuid";
        private string _extraTableName = "ExtraTableName";
        private string _extraFieldRegistryId = "ExtraFieldRegistryId";
        private string _baseTypeName = "BaseTypeName";

        public DocumentExtraFieldReferenceProvider()
        {
            // Takes whatever Db.CurrentDatabase holds at construction time; a later change to it
            // does not affect this instance.
            _currentDb = Db.CurrentDatabase;
        }

        public DocumentExtraFieldReferenceProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        public DocumentExtraFieldReference Get(string docGuid)
        {
            // Matches only rows whose DetailGuid equals the empty string. A row whose DetailGuid
            // is NULL is not found, because an SQL equality test against NULL is never true.
            return Get(docGuid, "");
        }

        public DocumentExtraFieldReference Get(string docGuid, string detailGuid)
        {
            // Only the table and column names are concatenated in; both guids travel as
            // parameters.
            string query = "SELECT * FROM " + _tableName + " WHERE " + _docGuid + " = @p_docGuid AND " + _detailGuid + " = @p_detailGuid";
            DbParameter[] parameters = new DbParameter[2];
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_docGuid", docGuid);
                parameters[1] = _currentDb.CreateParameter("@p_detailGuid", detailGuid);

                DataRow row = _currentDb.GetDataRow(query, parameters);

                // A null row means the lookup matched nothing, and the method then returns null
                // instead of throwing.
                if (row != null)
                {
                    DocumentExtraFieldReference reference = new DocumentExtraFieldReference();

                    // Each column is copied only when it is not DBNull, so a NULL column leaves
                    // that property at the entity's default.
                    if (!row.IsNull(_docGuid))
                    {
                        reference.DocGuid = row[_docGuid].ToString();
                    }

                    if (!row.IsNull(_detailGuid))
                    {
                        reference.DetailGuid = row[_detailGuid].ToString();
                    }

                    if (!row.IsNull(_extraTableName))
                    {
                        reference.ExtraTableName = row[_extraTableName].ToString();
                    }

                    if (!row.IsNull(_baseTypeName))
                    {
                        reference.BaseTypeName = row[_baseTypeName].ToString();
                    }

                    if (!row.IsNull(_extraFieldRegistryId))
                    {
                        // The value is turned into text and then parsed, so any stored type whose
                        // text is an integer works. Text that is not a valid Int32 throws, and
                        // that exception is logged and rethrown like the others.
                        reference.ExtraFieldRegistryId = Convert.ToInt32(row[_extraFieldRegistryId].ToString());
                    }

                   
                    return reference;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public List<DocumentExtraFieldReference> GetAll()
        {
            try
            {
                // No filter is applied, so this loads every reference of every document. An empty
                // table gives an empty list, not null.
                DataTable table = _currentDb.GetDataTable("SELECT * FROM " + _tableName);

                List<DocumentExtraFieldReference> lista = new List<DocumentExtraFieldReference>();

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    DocumentExtraFieldReference reference = new DocumentExtraFieldReference();
                    if (!row.IsNull(_docGuid))
                    {
                        reference.DocGuid = row[_docGuid].ToString();
                    }

                    if (!row.IsNull(_detailGuid))
                    {
                        reference.DetailGuid = row[_detailGuid].ToString();
                    }

                    if (!row.IsNull(_extraTableName))
                    {
                        reference.ExtraTableName = row[_extraTableName].ToString();
                    }

                    if (!row.IsNull(_baseTypeName))
                    {
                        reference.BaseTypeName = row[_baseTypeName].ToString();
                    }

                    if (!row.IsNull(_extraFieldRegistryId))
                    {
                        reference.ExtraFieldRegistryId = Convert.ToInt32(row[_extraFieldRegistryId].ToString());
                    }

                    lista.Add(reference);
                }

                return lista;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every row for the document, both the document-level row with an empty detail
        /// guid and the per-line rows. If nothing matches, the list is empty.
        /// </summary>
        public List<DocumentExtraFieldReference> GetAll(string docGuid)
        {
            try
            {
                string query = "SELECT * FROM " + _tableName + " WHERE " + _docGuid + " = @p_docGuid";
                DbParameter[] parameters = new DbParameter[1];
               
                parameters[0] = _currentDb.CreateParameter("@p_docGuid", docGuid);

                DataTable table = _currentDb.GetDataTable(query, parameters);

                List<DocumentExtraFieldReference> lista = new List<DocumentExtraFieldReference>();

                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    DocumentExtraFieldReference reference = FromRow(row);
                    lista.Add(reference);
                }

                return lista;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// The links of a document's extra field reference rows, by document line guid (the last
        /// row of a line wins).
        /// </summary>
        public Dictionary<string, DocumentExtraFieldReference> GetAll(DataTable referencesTable)
        {
            // A null table gives an empty dictionary, and no database call is made.
            Dictionary<string, DocumentExtraFieldReference> references = new Dictionary<string, DocumentExtraFieldReference>();
            if (referencesTable != null)
            {
                foreach (DataRow row in referencesTable.Rows)
                {
                    DocumentExtraFieldReference reference = FromRow(row);
                    // A NULL detail guid is stored under the empty-string key. For example, rows
                    // with detail guids "A", "A" and NULL give two entries: "A" holding the second
                    // row, and "" holding the third.
                    references[reference.DetailGuid ?? string.Empty] = reference;
                }
            }
            return references;
        }

        /// <summary>
        /// DataRow.IsNull throws for a column the table does not contain, so any table passed here
        /// needs all five columns.
        /// </summary>
        private DocumentExtraFieldReference FromRow(DataRow row)
        {
            DocumentExtraFieldReference reference = new DocumentExtraFieldReference();
            if (!row.IsNull(_docGuid))
            {
                reference.DocGuid = row[_docGuid].ToString();
            }

            if (!row.IsNull(_detailGuid))
            {
                reference.DetailGuid = row[_detailGuid].ToString();
            }

            if (!row.IsNull(_extraTableName))
            {
                reference.ExtraTableName = row[_extraTableName].ToString();
            }

            if (!row.IsNull(_baseTypeName))
            {
                reference.BaseTypeName = row[_baseTypeName].ToString();
            }

            if (!row.IsNull(_extraFieldRegistryId))
            {
                reference.ExtraFieldRegistryId = Convert.ToInt32(row[_extraFieldRegistryId].ToString());
            }

            return reference;
        }

        /// <summary>
        /// Returns true once the command runs, and throws on failure, so it never returns false.
        /// Rows match on both guids, so deleting one detail row leaves the document's other rows in
        /// place.
        /// </summary>
        public bool Delete(DocumentExtraFieldReference Entity)
        {
          
            DbParameter[] parameters = new DbParameter[2];

            // The parameters are built outside the try block, so a failure here is not logged.
            parameters[0] = _currentDb.CreateParameter("@p_docGuid", Entity.DocGuid);
            parameters[1] = _currentDb.CreateParameter("@p_detailGuid", Entity.DetailGuid);

            string sqlCommand = "DELETE FROM " + _tableName + " WHERE " + _docGuid + " = @p_docGuid AND " + _detailGuid + " = @p_detailGuid";

            try
            {
                _currentDb.ExecuteCommand(sqlCommand, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public bool Save(DocumentExtraFieldReference Entity, bool isNew)
        {
            try
            {

                DbParameter[] parameters = new DbParameter[5];

                parameters[0] = _currentDb.CreateParameter("@p_docGuid", Entity.DocGuid);
                parameters[1] = _currentDb.CreateParameter("@p_detailGuid", Entity.DetailGuid);
                parameters[2] = _currentDb.CreateParameter("@p_tableName", Entity.ExtraTableName);
                parameters[3] = _currentDb.CreateParameter("@p_registryId", Entity.ExtraFieldRegistryId);
                parameters[4] = _currentDb.CreateParameter("@p_baseTypeName", Entity.BaseTypeName);

                // MySQL's ON DUPLICATE KEY UPDATE: when the insert collides with an existing
                // unique key, the three non-guid columns are overwritten instead. The guid pair
                // then identifies the row only if the table's key covers it.
                string sqlCommand = @"INSERT INTO documentextrafieldreference(DocGuid, DetailGuid, ExtraTableName, BaseTypeName, ExtraFieldRegistryId)
                                VALUES(@p_docGuid, @p_detailGuid, @p_tableName, @p_baseTypeName, @p_registryId)
                               ON DUPLICATE KEY UPDATE ExtraTableName = @p_tableName, BaseTypeName = @p_baseTypeName, ExtraFieldRegistryId = @p_registryId ";
               
                _currentDb.ExecuteCommand(sqlCommand, parameters);

                // Like Delete, this succeeds with true or ends in an exception; it never returns
                // false.
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public void Fill(DocumentExtraFieldReference Entity)
        {
            // Every call throws, so callers of the provider interface must not rely on Fill for
            // this entity.
            throw new System.NotSupportedException();
        }
    }
}
