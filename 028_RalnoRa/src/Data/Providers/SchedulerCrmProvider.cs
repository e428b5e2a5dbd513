/*
 * Reads and replaces the rows of two scheduler CRM tables, one for categories and one for
 * statuses, chosen by the entity type given as T. GetTable maps that type to its table name, and
 * for any other type every public call returns null or false. GetAll selects the rows ordered by
 * SchedulerId and turns each one into an entity with GetRow. Save clears the table through Delete
 * and writes the list back as one batch of insert statements, all inside a single transaction on
 * the shared database object.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class SchedulerCrmProvider
    {
        #region Attributes
        private DbUniversal _currentDb;
        #endregion

        #region CTOR
        public SchedulerCrmProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public SchedulerCrmProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Returns null for an unmapped type or when GetDataTable returns null, and an empty list
        /// when the table has no rows; database errors are logged and thrown again.
        /// </summary>
        public List<T> GetAll<T>() where T : SchedulerCrmBE, new()
        {
            string table;
            if (GetTable(typeof(T), out table))
            {
                try
                {
                    List<T> Entities = new List<T>();
                    // The table name comes only from the fixed names in GetTable, never from the
                    // caller.
                    string sql = "Select * From " + table + " Order By SchedulerId ;";

                    DataTable dt = _currentDb.GetDataTable(sql);
                    if (dt != null)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            Entities.Add(GetRow<T>(dt.Rows[i]));
                        }
                        return Entities;
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw ex;
                }
            }
            else
                return null;
        }

        /// <summary>
        /// Replaces the whole table with the list: every existing row is deleted first, so an empty
        /// list clears it. Returns false on an unmapped type, a failed delete or a failed insert;
        /// the delete and the inserts run in one transaction, so then the old rows stay.
        /// </summary>
        public bool Save<T>(List<T> list) where T : SchedulerCrmBE
        {
            // The transaction opens before Delete so that a failed insert can roll the deletion
            // back.
            _currentDb.StartTransaction();
            //First delete existing
            if (!Delete<T>())
            {
                _currentDb.RollbackTransaction();
                return false;
            }

            string table;
            if (GetTable(typeof(T), out table))
            {
                try
                {
                    StringBuilder sql = new StringBuilder();

                    // All inserts go into one string that a single ExecuteCommand sends: two items
                    // give two Insert statements, each ending in a semicolon. Text values are
                    // quoted and escaped; the two numeric columns are written bare.
                    for (int i = 0; i < list.Count; i++)
                    {
                        sql.Append(" Insert into " + table + " (SchedulerId, Color, DisplayName, CrmId) " +
                                                        "Values ( "
                                                        + list[i].SchedulerId
                                                        + " , '" + EscapeSql(list[i].Color)
                                                        + "' , '" + EscapeSql(list[i].DisplayName)
                                                        + "' , " + list[i].CrmId
                                                        + " ); "
                            );
                    }

                    if (sql.Length > 0)
                        _currentDb.ExecuteCommand(sql.ToString());
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    _currentDb.RollbackTransaction();
                    return false;
                }
            }
            else
            {
                _currentDb.RollbackTransaction();
                return false;
            }

            _currentDb.CommitTransaction();
            return true;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside its quoted literal, e.g. it's
        /// becomes it''s. Null stays null, and concatenating null yields an empty string, so a null
        /// Color is written as ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Deletes every row of the mapped table inside the transaction Save opened; any exception
        /// is logged and reported as false.
        /// </summary>
        private bool Delete<T>()
        {
            string table;
            if (GetTable(typeof(T), out table))
            {
                try
                {
                    string sql = "Delete From " + table + ";";
                    _currentDb.ExecuteCommand(sql);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return false;
                }
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// Only the two types below have a table, and table is null whenever the method returns
        /// false.
        /// </summary>
        private bool GetTable(Type type, out string table)
        {
            table = null;
            if (type == typeof(SchedulerCrmCategoriesBE))
            {
                table = "scheduler_crm_categories";
            }
            else if (type == typeof(SchedulerCrmStatusesBE))
            {
                table = "scheduler_crm_statuses";
            }
            else
                return false;

            return true;
        }

        /// <summary>
        /// A null SchedulerId or CrmId leaves the entity's default value. A DBNull text column
        /// gives an empty string through ToString, so a null or empty Color or DisplayName leaves
        /// the property unset. Numbers are parsed from their string form.
        /// </summary>
        private T GetRow<T>(DataRow row) where T : SchedulerCrmBE, new()
        {
            T entity = new T();

            if (!row.IsNull("SchedulerId"))
                entity.SchedulerId = Convert.ToInt32(row["SchedulerId"].ToString());
            if (row["Color"].ToString() != "")
                entity.Color = row["Color"].ToString();
            if (row["DisplayName"].ToString() != "")
                entity.DisplayName = row["DisplayName"].ToString();
            if (!row.IsNull("CrmId"))
                entity.CrmId = Convert.ToInt32(row["CrmId"].ToString());

            return entity;
        }
        #endregion
    }
}
