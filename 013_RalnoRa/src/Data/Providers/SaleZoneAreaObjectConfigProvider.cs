/*
 * Reads and writes the per-object printer settings kept in the xconfigsalezonesareaobjectsconfig
 * table. Each row maps to a SaleZoneAreaObjectConfigBE with twenty XPrinter flags and two printer
 * ids. Every query runs through the single database object held in _currentDb, which also picks
 * the insert syntax. Get and GetAll turn rows into entities, while Save routes to Insert or
 * Update, and both of those bind their values through GetParameters. Get, Insert and Update log a
 * failure and rethrow it, GetAll logs it and returns an empty list, and Delete neither catches nor
 * logs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Keyed by int, which is the table's Id column. Nothing is cached between calls, so every
    /// method goes to the database and sees its current contents.
    /// </summary>
    public class SaleZoneAreaObjectConfigProvider : IEntityProvider<SaleZoneAreaObjectConfigBE, int>
    {
        /// <summary>
        /// The one database object used for creating parameters, running queries and commands, and
        /// choosing the insert dialect. It is assigned only in a constructor and is readonly, so a
        /// provider never switches databases after it is built.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Reads Db.CurrentDatabase once, at construction, and keeps that reference for the
        /// lifetime of this provider.
        /// </summary>
        public SaleZoneAreaObjectConfigProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Uses the given database for every call. A null argument is not checked here, so it would
        /// only surface as a NullReferenceException on the first method call.
        /// </summary>
        public SaleZoneAreaObjectConfigProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }


        /// <summary>
        /// Returns null when no row has this id. Otherwise it returns an entity whose Id is the
        /// requested key and whose fields are filled only from the non-null columns.
        /// </summary>
        public SaleZoneAreaObjectConfigBE Get(int primaryKey)
        {
            // The name @p_id must match the placeholder in the query text below, because values
            // are bound by name rather than concatenated into the SQL.
            IDbDataParameter[] parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", primaryKey)
            };

            try
            {
                // The id column is not selected, since the caller already knows it. The entity's
                // Id is therefore taken from primaryKey further down, not from the row.
                DataRow dr = _currentDb.GetDataRow(@"
                select 
                    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, 
                    XPrinter10, XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, 
                    XPrinter19, XPrinter20, SContaPrinterId, FContaPrinterId 
                    FROM xconfigsalezonesareaobjectsconfig
                    where
                        id = @p_id;
            ", parameters);

                // No matching row is reported as null rather than as an exception, so callers must
                // check the result before using it.
                if (dr == null)
                {
                    return null;
                }
                else
                {
                    RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig = new RalnoRa.Entities.SaleZoneAreaObjectConfigBE();

                    // Set from the argument because the query never returned the id column.
                    saleZoneAreaObjectConfig.Id = primaryKey;

                    // Each column is read only when it is not DBNull. A null column leaves the
                    // property at whatever value a new SaleZoneAreaObjectConfigBE starts with, and
                    // GetBoolean is never handed a DBNull from this method.
                    if (!dr.IsNull("XPrinter1"))
                    {
                        saleZoneAreaObjectConfig.XPrinter1 = DbUtil.GetBoolean(dr["XPrinter1"]);
                    }

                    if (!dr.IsNull("XPrinter2"))
                    {
                        saleZoneAreaObjectConfig.XPrinter2 = DbUtil.GetBoolean(dr["XPrinter2"]);
                    }

                    if (!dr.IsNull("XPrinter3"))
                    {
                        saleZoneAreaObjectConfig.XPrinter3 = DbUtil.GetBoolean(dr["XPrinter3"]);
                    }

                    if (!dr.IsNull("XPrinter4"))
                    {
                        saleZoneAreaObjectConfig.XPrinter4 = DbUtil.GetBoolean(dr["XPrinter4"]);
                    }

                    if (!dr.IsNull("XPrinter5"))
                    {
                        saleZoneAreaObjectConfig.XPrinter5 = DbUtil.GetBoolean(dr["XPrinter5"]);
                    }

                    if (!dr.IsNull("XPrinter6"))
                    {
                        saleZoneAreaObjectConfig.XPrinter6 = DbUtil.GetBoolean(dr["XPrinter6"]);
                    }

                    if (!dr.IsNull("XPrinter7"))
                    {
                        saleZoneAreaObjectConfig.XPrinter7 = DbUtil.GetBoolean(dr["XPrinter7"]);
                    }

                    if (!dr.IsNull("XPrinter8"))
                    {
                        saleZoneAreaObjectConfig.XPrinter8 = DbUtil.GetBoolean(dr["XPrinter8"]);
                    }

                    if (!dr.IsNull("XPrinter9"))
                    {
                        saleZoneAreaObjectConfig.XPrinter9 = DbUtil.GetBoolean(dr["XPrinter9"]);
                    }

                    if (!dr.IsNull("XPrinter10"))
                    {
                        saleZoneAreaObjectConfig.XPrinter10 = DbUtil.GetBoolean(dr["XPrinter10"]);
                    }

                    if (!dr.IsNull("XPrinter11"))
                    {
                        saleZoneAreaObjectConfig.XPrinter11 = DbUtil.GetBoolean(dr["XPrinter11"]);
                    }

                    if (!dr.IsNull("XPrinter12"))
                    {
                        saleZoneAreaObjectConfig.XPrinter12 = DbUtil.GetBoolean(dr["XPrinter12"]);
                    }

                    if (!dr.IsNull("XPrinter13"))
                    {
                        saleZoneAreaObjectConfig.XPrinter13 = DbUtil.GetBoolean(dr["XPrinter13"]);
                    }

                    if (!dr.IsNull("XPrinter14"))
                    {
                        saleZoneAreaObjectConfig.XPrinter14 = DbUtil.GetBoolean(dr["XPrinter14"]);
                    }

                    if (!dr.IsNull("XPrinter15"))
                    {
                        saleZoneAreaObjectConfig.XPrinter15 = DbUtil.GetBoolean(dr["XPrinter15"]);
                    }

                    if (!dr.IsNull("XPrinter16"))
                    {
                        saleZoneAreaObjectConfig.XPrinter16 = DbUtil.GetBoolean(dr["XPrinter16"]);
                    }

                    if (!dr.IsNull("XPrinter17"))
                    {
                        saleZoneAreaObjectConfig.XPrinter17 = DbUtil.GetBoolean(dr["XPrinter17"]);
                    }

                    if (!dr.IsNull("XPrinter18"))
                    {
                        saleZoneAreaObjectConfig.XPrinter18 = DbUtil.GetBoolean(dr["XPrinter18"]);
                    }

                    if (!dr.IsNull("XPrinter19"))
                    {
                        saleZoneAreaObjectConfig.XPrinter19 = DbUtil.GetBoolean(dr["XPrinter19"]);
                    }

                    if (!dr.IsNull("XPrinter20"))
                    {
                        saleZoneAreaObjectConfig.XPrinter20 = DbUtil.GetBoolean(dr["XPrinter20"]);
                    }

                    if (!dr.IsNull("SContaPrinterId"))
                    {
                        // The value goes through its string form before Convert.ToInt32. For
                        // example, a stored 12 becomes "12" and then 12. The IsNull guard matters
                        // because DBNull turns into an empty string, which Convert.ToInt32 rejects
                        // with a FormatException.
                        saleZoneAreaObjectConfig.SContaPrinterId = Convert.ToInt32(dr["SContaPrinterId"].ToString());
                    }


                    if (!dr.IsNull("FContaPrinterId"))
                    {
                        saleZoneAreaObjectConfig.FContaPrinterId = Convert.ToInt32(dr["FContaPrinterId"].ToString());
                    }

                    return saleZoneAreaObjectConfig;
                }
            }
            catch (Exception ex)
            {
                // Logged here so the failure is recorded even if a caller swallows it.
                Log.Write(ex);
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers still see the database error itself.
                throw;
            }
        }

        /// <summary>
        /// Returns every configuration row as a new list. It returns an empty list on a null table,
        /// on zero rows and on any failure, so callers cannot tell "no rows" from "query failed" by
        /// the result alone.
        /// </summary>
        public System.Collections.Generic.List<RalnoRa.Entities.SaleZoneAreaObjectConfigBE> GetAll()
        {
            List<RalnoRa.Entities.SaleZoneAreaObjectConfigBE> saleZoneAreaObjectConfigList
                = new List<RalnoRa.Entities.SaleZoneAreaObjectConfigBE>();

            try
            {
                // select * means the columns are found by name below. Any column read there must
                // exist in the table, or the indexer throws and the catch below returns an empty
                // list.
                DataTable dtSaleZoneAreaObjectConfig = _currentDb.GetDataTable(@"select * from xconfigsalezonesareaobjectsconfig");

                // A null table is treated as no data instead of an error.
                if (dtSaleZoneAreaObjectConfig == null)
                {
                    return saleZoneAreaObjectConfigList;
                }

                // With zero rows the loop body never runs and the empty list is returned.
                for (int i = 0; i < dtSaleZoneAreaObjectConfig.Rows.Count; i++)
                {
                    RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig
                        = new RalnoRa.Entities.SaleZoneAreaObjectConfigBE();

                    // Unlike Get, the id is read from the row itself. Like the printer ids it goes
                    // through ToString, so a DBNull id would become an empty string and
                    // Convert.ToInt32 would throw.
                    saleZoneAreaObjectConfig.Id = Convert.ToInt32(dtSaleZoneAreaObjectConfig.Rows[i]["id"].ToString());
                    // Unlike Get, this loop checks only the printer ids for null. Every other column
                    // is converted as it comes, so a null there is left to DbUtil.GetBoolean or
                    // Convert to handle. One failing row discards the whole list.
                    saleZoneAreaObjectConfig.XPrinter1 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter1"]);
                    saleZoneAreaObjectConfig.XPrinter2 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter2"]);
                    saleZoneAreaObjectConfig.XPrinter3 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter3"]);
                    saleZoneAreaObjectConfig.XPrinter4 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter4"]);
                    saleZoneAreaObjectConfig.XPrinter5 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter5"]);
                    saleZoneAreaObjectConfig.XPrinter6 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter6"]);
                    saleZoneAreaObjectConfig.XPrinter7 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter7"]);
                    saleZoneAreaObjectConfig.XPrinter8 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter8"]);
                    saleZoneAreaObjectConfig.XPrinter9 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter9"]);
                    saleZoneAreaObjectConfig.XPrinter10 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter10"]);
                    saleZoneAreaObjectConfig.XPrinter11 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter11"]);
                    saleZoneAreaObjectConfig.XPrinter12 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter12"]);
                    saleZoneAreaObjectConfig.XPrinter13 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter13"]);
                    saleZoneAreaObjectConfig.XPrinter14 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter14"]);
                    saleZoneAreaObjectConfig.XPrinter15 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter15"]);
                    saleZoneAreaObjectConfig.XPrinter16 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter16"]);
                    saleZoneAreaObjectConfig.XPrinter17 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter17"]);
                    saleZoneAreaObjectConfig.XPrinter18 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter18"]);
                    saleZoneAreaObjectConfig.XPrinter19 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter19"]);
                    saleZoneAreaObjectConfig.XPrinter20 = DbUtil.GetBoolean(dtSaleZoneAreaObjectConfig.Rows[i]["XPrinter20"]);
                    // The column is named "ScontaPrinterId" here but "SContaPrinterId" in Get.
                    // DataRow lookup by name falls back to a case-insensitive match, so both
                    // resolve to the same column. A null value is skipped, leaving the entity's
                    // default in place, as in Get.
                    if (!dtSaleZoneAreaObjectConfig.Rows[i].IsNull("ScontaPrinterId"))
                        saleZoneAreaObjectConfig.SContaPrinterId = Convert.ToInt32(dtSaleZoneAreaObjectConfig.Rows[i]["ScontaPrinterId"].ToString());
                    if (!dtSaleZoneAreaObjectConfig.Rows[i].IsNull("FcontaPrinterId"))
                        saleZoneAreaObjectConfig.FContaPrinterId = Convert.ToInt32(dtSaleZoneAreaObjectConfig.Rows[i]["FcontaPrinterId"].ToString());

                    // Rows are added in the order the DataTable returns them. The query has no
                    // ORDER BY, so that order is whatever the database yields.
                    saleZoneAreaObjectConfigList.Add(saleZoneAreaObjectConfig);
                }

                return saleZoneAreaObjectConfigList;
            }
            catch (Exception ex)
            {
                // The exception is logged but not rethrown, which is the opposite of Get.
                RalnoRa.Utils.Log.Write(ex);
                // A new empty list is returned, not the partly filled one, so entities built
                // before the failing row are dropped too.
                return new List<RalnoRa.Entities.SaleZoneAreaObjectConfigBE>();
            }
        }

        /// <summary>
        /// isNew decides the statement: false goes to Update, and true goes to Insert. The result
        /// is passed through unchanged, so false means the chosen command was not reported as
        /// changing anything.
        /// </summary>
        public bool Save(RalnoRa.Entities.SaleZoneAreaObjectConfigBE entity, bool isNew)
        {
            if (isNew == false)
            {
               return Update(entity);
            }

            return Insert(entity);
        }

        /// <summary>
        /// Inserts one row using the entity's own Id, so the caller must supply the key. True comes
        /// back only when ExecuteCommand reports more than zero.
        /// </summary>
        public bool Insert(RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            // Parameters are built before the try block. A failure while creating them is
            // therefore neither logged nor caught here.
            IDbDataParameter[] parameters = GetParameters(saleZoneAreaObjectConfig);

            try
            {
                // The two statements differ only in the conflict keyword: INSERT IGNORE for MySQL,
                // and INSERT OR IGNORE for any other DbType. With either form, a row whose Id
                // already exists is skipped instead of raising a key error, and the stored
                // settings stay as they were. An insert of an existing Id therefore does not
                // overwrite it.
                return _currentDb.ExecuteCommand(_currentDb.DbType == DatabaseType.MySql
                ?
                @"Insert ignore into XConfigSaleZonesAreaObjectsConfig(
                    Id,
                    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, 
                    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, 
                    SContaPrinterId, FContaPrinterId 
                )values(
                    @p_id, 
                    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, 
                    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, 
                    @p_sContaPrinterId, @p_fContaPrinterId 
                );"
                :
                @"Insert or ignore into XConfigSaleZonesAreaObjectsConfig(
                    Id,
                    XPrinter1, XPrinter2, XPrinter3, XPrinter4, XPrinter5, XPrinter6, XPrinter7, XPrinter8, XPrinter9, XPrinter10, 
                    XPrinter11, XPrinter12, XPrinter13, XPrinter14, XPrinter15, XPrinter16, XPrinter17, XPrinter18, XPrinter19, XPrinter20, 
                    SContaPrinterId, FContaPrinterId 
                )values(
                    @p_id, 
                    @p_xPrinter1, @p_xPrinter2, @p_xPrinter3, @p_xPrinter4, @p_xPrinter5, @p_xPrinter6, @p_xPrinter7, @p_xPrinter8, @p_xPrinter9, @p_xPrinter10, 
                    @p_xPrinter11, @p_xPrinter12, @p_xPrinter13, @p_xPrinter14, @p_xPrinter15, @p_xPrinter16, @p_xPrinter17, @p_xPrinter18, @p_xPrinter19, @p_xPrinter20, 
                    @p_sContaPrinterId, @p_fContaPrinterId 
                );", parameters) > 0;
            }
            catch (Exception ex)
            {
                // Logged before rethrowing, so the error is recorded even when the caller handles
                // it.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Overwrites all twenty flags and both printer ids of the row matching the entity's Id. If
        /// no row has that Id, nothing is changed, and the result depends on ExecuteCommand
        /// reporting zero.
        /// </summary>
        public bool Update(RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            IDbDataParameter[] parameters = GetParameters(saleZoneAreaObjectConfig);

            try
            {
                // Id appears only in the WHERE clause, so an update can never move a row to
                // another key. Every other column is written, including ones the caller may not
                // have set, which then get the entity's current values.
                return _currentDb.ExecuteCommand(@"Update XConfigSaleZonesAreaObjectsConfig
                    Set 
                        XPrinter1 = @p_xPrinter1, XPrinter2 = @p_xPrinter2, XPrinter3 = @p_xPrinter3, XPrinter4 = @p_xPrinter4, XPrinter5 = @p_xPrinter5, 
                        XPrinter6 = @p_xPrinter6, XPrinter7 = @p_xPrinter7, XPrinter8 = @p_xPrinter8, XPrinter9 = @p_xPrinter9, XPrinter10 = @p_xPrinter10, 
                        XPrinter11 = @p_xPrinter11, XPrinter12 = @p_xPrinter12, XPrinter13 = @p_xPrinter13, XPrinter14 = @p_xPrinter14, XPrinter15 = @p_xPrinter15, 
                        XPrinter16 = @p_xPrinter16, XPrinter17 = @p_xPrinter17, XPrinter18 = @p_xPrinter18, XPrinter19 = @p_xPrinter19, XPrinter20 = @p_xPrinter20, 
                        SContaPrinterId = @p_sContaPrinterId, FContaPrinterId = @p_fContaPrinterId 
                    Where 
                        Id = @p_id;", parameters) > 0;
            }
            catch (Exception ex)
            {
                // Same log-then-rethrow handling as Insert.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Removes the printer settings of the object; false when it had none.
        /// </summary>
        public bool Delete(RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            // Only the entity's Id is used, so an entity carrying just the key is enough. There is
            // no try/catch here, so a database error reaches the caller without being logged.
            return _currentDb.ExecuteCommand("Delete from XConfigSaleZonesAreaObjectsConfig Where Id = @p_id;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_id", saleZoneAreaObjectConfig.Id) }) > 0;
        }

        /// <summary>
        /// Builds the twenty-three named parameters shared by Insert and Update: the id, twenty
        /// flags and two printer ids. The names must match the placeholders in both statements, so
        /// adding a column means adding it here and in each SQL text. Each call returns a new
        /// array.
        /// </summary>
        private IDbDataParameter[] GetParameters(RalnoRa.Entities.SaleZoneAreaObjectConfigBE saleZoneAreaObjectConfig)
        {
            return new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", saleZoneAreaObjectConfig.Id),
                _currentDb.CreateParameter("@p_xPrinter1", saleZoneAreaObjectConfig.XPrinter1),
                _currentDb.CreateParameter("@p_xPrinter2", saleZoneAreaObjectConfig.XPrinter2),
                _currentDb.CreateParameter("@p_xPrinter3", saleZoneAreaObjectConfig.XPrinter3),
                _currentDb.CreateParameter("@p_xPrinter4", saleZoneAreaObjectConfig.XPrinter4),
                _currentDb.CreateParameter("@p_xPrinter5", saleZoneAreaObjectConfig.XPrinter5),
                _currentDb.CreateParameter("@p_xPrinter6", saleZoneAreaObjectConfig.XPrinter6),
                _currentDb.CreateParameter("@p_xPrinter7", saleZoneAreaObjectConfig.XPrinter7),
                _currentDb.CreateParameter("@p_xPrinter8", saleZoneAreaObjectConfig.XPrinter8),
                _currentDb.CreateParameter("@p_xPrinter9", saleZoneAreaObjectConfig.XPrinter9),
                _currentDb.CreateParameter("@p_xPrinter10", saleZoneAreaObjectConfig.XPrinter10),
                _currentDb.CreateParameter("@p_xPrinter11", saleZoneAreaObjectConfig.XPrinter11),
                _currentDb.CreateParameter("@p_xPrinter12", saleZoneAreaObjectConfig.XPrinter12),
                _currentDb.CreateParameter("@p_xPrinter13", saleZoneAreaObjectConfig.XPrinter13),
                _currentDb.CreateParameter("@p_xPrinter14", saleZoneAreaObjectConfig.XPrinter14),
                _currentDb.CreateParameter("@p_xPrinter15", saleZoneAreaObjectConfig.XPrinter15),
                _currentDb.CreateParameter("@p_xPrinter16", saleZoneAreaObjectConfig.XPrinter16),
                _currentDb.CreateParameter("@p_xPrinter17", saleZoneAreaObjectConfig.XPrinter17),
                _currentDb.CreateParameter("@p_xPrinter18", saleZoneAreaObjectConfig.XPrinter18),
                _currentDb.CreateParameter("@p_xPrinter19", saleZoneAreaObjectConfig.XPrinter19),
                _currentDb.CreateParameter("@p_xPrinter20", saleZoneAreaObjectConfig.XPrinter20),
                _currentDb.CreateParameter("@p_sContaPrinterId", saleZoneAreaObjectConfig.SContaPrinterId),
                _currentDb.CreateParameter("@p_fContaPrinterId", saleZoneAreaObjectConfig.FContaPrinterId)
            };
        }
    }
}
