using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using RalnoRa.Data;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// Recalculates the accumulated sales totals of the days that cloudaccsync marks NeedUpdate:
    /// per item, family, terminal and salesman, from the sale documents of the day (credit notes
    /// subtract), and marks those days to be sent to the cloud.
    /// </summary>
    public class AccumulatedTotalsUpdateManager
    {
        /// <summary>Totals table and the key it groups the lines by.</summary>
        private static readonly Dictionary<string, Tuple<string, string>> Tables = new Dictionary<string, Tuple<string, string>>
        {
            { "itemaccumulatedtotal", Tuple.Create("ItemKeyId", "DB.ItemKeyId") },
            { "itemgroupaccumulatedtotal", Tuple.Create("GroupId", "DB.ItemGroupId") },
            { "terminalaccumulatedtotal", Tuple.Create("TerminalId", "DH.Terminal") },
            { "salesmanaccumulatedtotal", Tuple.Create("SalesmanId", "DH.CreationUserId") }
        };

        /// <summary>
        /// Recalculates every marked day before today (today too with <paramref name="includeToday"/>).
        /// The totals are kept by day, so <paramref name="ignoreHour"/> changes nothing here.
        /// </summary>
        public Task UpdateAllTotals(DbUniversal database, bool includeToday, bool ignoreHour)
        {
            return Task.Run(() =>
            {
                var lastDay = includeToday ? DateTime.Today : DateTime.Today.AddDays(-1);
                foreach (var table in Tables)
                {
                    var days = database.GetDataTable("SELECT SyncDate FROM cloudaccsync WHERE EntityType = @p_entityType AND NeedUpdate <> 0 AND SyncDate <= @p_lastDay;",
                        new IDbDataParameter[] { database.CreateParameter("@p_entityType", table.Key), database.CreateParameter("@p_lastDay", lastDay) });
                    foreach (DataRow day in days.Rows)
                        UpdateDay(database, table.Key, table.Value.Item1, table.Value.Item2, Convert.ToDateTime(day["SyncDate"]).Date);
                }
            });
        }

        private static void UpdateDay(DbUniversal database, string table, string keyColumn, string keyExpression, DateTime day)
        {
            // Sale documents (document type 0) that are not deleted; a credit note counts negative.
            string sign = "(CASE WHEN DT.InvoiceType = 'NC' THEN -1 ELSE 1 END)";
            string taxFactor = "(1 + IFNULL(DB.TaxValue, 0) / 100)";
            string cost = "(DB.Quantity * IFNULL(DB.LastCostPrice, 0))";
            string command =
                "DELETE FROM " + table + " WHERE SyncDate = @p_day;" +
                "INSERT INTO " + table + " (SyncDate, " + keyColumn + ", TotalNet, Total, Qnt, TotalDiscountsNet, TotalDiscounts, CostNet, Cost, ProfitNet, Profit) " +
                "SELECT @p_day, " + keyExpression + ", " +
                "SUM(" + sign + " * DB.TotalNetAmount), SUM(" + sign + " * DB.TotalAmount), SUM(" + sign + " * DB.Quantity), " +
                "SUM(" + sign + " * DB.TotalDiscounts), SUM(" + sign + " * DB.TotalDiscounts * " + taxFactor + "), " +
                "SUM(" + sign + " * " + cost + "), SUM(" + sign + " * " + cost + " * " + taxFactor + "), " +
                "SUM(" + sign + " * (DB.TotalNetAmount - " + cost + ")), SUM(" + sign + " * (DB.TotalAmount - " + cost + " * " + taxFactor + ")) " +
                "FROM DocumentsBodys AS DB INNER JOIN DocumentsHeaders AS DH ON DH.Guid = DB.DocumentGuid " +
                "INNER JOIN XConfigDocumentsTypes AS DT ON DT.Id = DH.DocumentTypeId " +
                "WHERE DT.DocumentType = 0 AND DH.Deleted = 0 AND DH.OsDate >= @p_day AND DH.OsDate < @p_nextDay " +
                "GROUP BY " + keyExpression + ";" +
                "UPDATE cloudaccsync SET NeedUpdate = 0, NeedSync = 1 WHERE EntityType = @p_entityType AND SyncDate = @p_day;";

            database.ExecuteCommand(command, new IDbDataParameter[]
            {
                database.CreateParameter("@p_day", day),
                database.CreateParameter("@p_nextDay", day.AddDays(1)),
                database.CreateParameter("@p_entityType", table)
            });
        }
    }
}
