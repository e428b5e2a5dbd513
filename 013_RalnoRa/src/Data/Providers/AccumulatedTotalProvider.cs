using System;
using System.Data;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The state of the accumulated totals (per item, family, terminal, salesman and hour) kept by
    /// day in cloudaccsync: NeedUpdate marks a day whose totals must be recalculated, NeedSync one
    /// that must be sent to the cloud.
    /// </summary>
    public class AccumulatedTotalProvider
    {
        private readonly DbUniversal _currentDb;

        public AccumulatedTotalProvider() : this(Db.CurrentDatabase)
        {
        }

        public AccumulatedTotalProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The query of the days of one totals table already sent (Sync) and still to send
        /// (NotSync).
        /// </summary>
        public static string GetSyncStatusQuery(string tableName)
        {
            return "SELECT SUM(CASE WHEN NeedSync = 0 THEN 1 ELSE 0 END) AS Sync, SUM(CASE WHEN NeedSync <> 0 THEN 1 ELSE 0 END) AS NotSync " +
                   "FROM cloudaccsync WHERE EntityType = '" + tableName.Replace("'", "''") + "';";
        }

        /// <summary>
        /// Marks every totals day between the two dates (inclusive) to be recalculated and sent
        /// again.
        /// </summary>
        public void ForceRecalcBetweenDates(DateTime startDate, DateTime endDate)
        {
            _currentDb.ExecuteCommand("UPDATE cloudaccsync SET NeedUpdate = 1, NeedSync = 1 WHERE SyncDate BETWEEN @p_startDate AND @p_endDate;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_startDate", startDate.Date),
                    _currentDb.CreateParameter("@p_endDate", endDate.Date)
                });
        }
    }
}
