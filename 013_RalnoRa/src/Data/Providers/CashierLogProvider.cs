/*
 * Reads and writes rows of the CXLog table, mapping each row to a CXLogBE. Get and GetAll both
 * pass rows through GetFromDataRow. Save picks Insert or Update, and both of those share the
 * parameter list from GetParameters, so the placeholders in their SQL must stay in step with it.
 * Update and Delete find rows by CashierAccountSessionId rather than CXLogID, which makes the
 * session id the working key for changes. Database errors are logged and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    public class CashierLogProvider : IEntityProvider<CXLogBE>, IEntityProvider<CXLogBE, string>
    {
        /// <summary>
        /// Only the constructors assign it; the parameterless one takes Db.CurrentDatabase at
        /// construction.
        /// </summary>
        private DbUniversal _currentDb;

        public CashierLogProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }
        public CashierLogProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>
        /// Convert.ToInt32 turns null into 0 and throws FormatException on non-numeric text; for
        /// example, "12" looks up id 12.
        /// </summary>
        public CXLogBE Get(string KeyId)
        {
            return Get(Convert.ToInt32(KeyId));
        }

        public CXLogBE Get(int id)
        {
            IDbDataParameter[] parameters = new[]
                                                {
                                                    _currentDb.CreateParameter("@p_id", id)
                                                };

            try
            {
                // Looks the row up by CXLogID. When nothing matches, the null from GetDataRow
                // becomes a null return rather than an exception.
                DataRow dr = _currentDb.GetDataRow
                    (@" Select 
                                    CXLogID, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, CXMovs, Sales, Declared, Difference, CashierAccountSessionId
                               From CXLog
                               Where
                                    CXLogID = @p_id
                           ;", parameters);

                if (dr == null)
                {
                    return null;
                }

                return GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Fills each mapped property from its column through GetValueOrFallback. The entity keeps
        /// CashierAccountSessionId, which Update and Delete later use to find the row again.
        /// </summary>
        private static CXLogBE GetFromDataRow(DataRow dr)
        {
            return new CXLogBE
                       {
                           MovTerminal = dr.GetValueOrFallback<int>("CXMovTerminal"),
                           Date = dr.GetValueOrFallback<DateTime>("CXMovDate"),
                           Time = dr.GetValueOrFallback<string>("CXMovTime"),
                           CloseUser = dr.GetValueOrFallback<int>("CXMovUser"),
                           Sales = dr.GetValueOrFallback<double>("Sales"),
                           Declared = dr.GetValueOrFallback<double>("Declared"),
                           Difference = dr.GetValueOrFallback<double>("Difference"),
                           CXMovs = dr.GetValueOrFallback<double>("CXMovs"),
                           CashierAccountSessionId = dr.GetValueOrFallback<int>("CashierAccountSessionId")
                       };
        }

        /// <summary>
        /// When GetDataTable yields no table, the result is an empty list, never null. Rows are
        /// mapped in table order.
        /// </summary>
        public List<CXLogBE> GetAll()
        {
            CXLogBE entity = null;

            try
            {
                DataTable dt = _currentDb.GetDataTable("SELECT * FROM CXLog");

                List<CXLogBE> lstCXLog = new List<CXLogBE>();

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        entity = GetFromDataRow(dt.Rows[i]);
                        lstCXLog.Add(entity);
                    }
                }

                return lstCXLog;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes every CXLog row carrying the entity's CashierAccountSessionId, not just one, and
        /// returns true when at least one row was removed.
        /// </summary>
        public bool Delete(CXLogBE Entity)
        {
            IDbDataParameter[] parameters = new[]
                                                {
                                                    _currentDb.CreateParameter("@p_cashierAccountSessionId", Entity.CashierAccountSessionId)
                                                };

            try
            {
                return _currentDb.ExecuteCommand
                    (@"
                           Delete from CXLog
                               Where
                                   CashierAccountSessionId = @p_cashierAccountSessionId
                           ", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// With isNew false the rows matching the session id are updated. If no row matches, Update
        /// returns false and nothing is inserted.
        /// </summary>
        public bool Save(CXLogBE Entity, bool isNew)
        {
            if(!isNew)
            {
                return Update(Entity);
            }

            return Insert(Entity);
        }
        public bool Insert(CXLogBE item)
        {
            IDbDataParameter[] parameters = GetParameters(item);

            try
            {
                // CXMovNDOCCX is always written as 0, and the other nine values come from
                // GetParameters. The result is true when the database reports at least one
                // affected row.
                return _currentDb.ExecuteCommand
                    (@"Insert into CXLog
                           (
                               CXMovNDOCCX, CXMovTerminal, CXMovDate, CXMovTime, CXMovUser, Sales, CXMovs, Declared, Difference, CashierAccountSessionId
                           )
                           values
                           (
                               0, @p_terminal, @p_date, @p_time, @p_user, @p_sales, @p_cxmovs, @p_dec, @p_diff, @p_cashierAccountSessionId
                           );", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        public bool Update(CXLogBE item)
        {
            IDbDataParameter[] parameters = GetParameters(item);

            try
            {
                // The session id sits in both SET and WHERE with the same parameter, so this
                // statement never changes it. Every row of that session receives the same values.
                return _currentDb.ExecuteCommand
                    (@"Update CXLog
                               Set
                                   CXMovTerminal = @p_terminal,
                                   CXMovDate = @p_date,
                                   CXMovTime = @p_time,
                                   CXMovUser = @p_user,
                                   CXMovs = @p_cxmovs,
                                   Sales = @p_sales,
                                   Declared = @p_dec,
                                   Difference = @p_diff,
                                   CashierAccountSessionId = @p_cashierAccountSessionId
                               Where
                                   CashierAccountSessionId = @p_cashierAccountSessionId
                           ;", parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        private IDbDataParameter[] GetParameters(CXLogBE item)
        {
            return new[]
                       {
                           _currentDb.CreateParameter("@p_terminal", item.MovTerminal),
                           _currentDb.CreateParameter("@p_date", item.Date),
                           _currentDb.CreateParameter("@p_time", item.Time),
                           _currentDb.CreateParameter("@p_user", item.CloseUser),
                           _currentDb.CreateParameter("@p_sales", item.Sales),
                           _currentDb.CreateParameter("@p_dec", item.Declared),
                           _currentDb.CreateParameter("@p_diff", item.Difference),
                           _currentDb.CreateParameter("@p_cxmovs", item.CXMovs),
                           _currentDb.CreateParameter("@p_cashierAccountSessionId", item.CashierAccountSessionId)
                       };
        }

        public void Fill(CXLogBE Entity)
        {
            throw new NotImplementedException();
        }
    }
}
