using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.GC.Reports.Model;

namespace RalnoRa.GC.Reports.Data
{
    /// <summary>
    /// Runs the queries of the reports on the current database (Db.CurrentDatabase, MySQL or SQLite).
    /// </summary>
    public class ReportDataProvider
    {
        private static readonly ReportDataProvider _instance = new ReportDataProvider();

        public static ReportDataProvider GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Runs the query (its where clause in place) with each parameter of the groups whose ParamHolder the SQL names
        /// as an SQL parameter. Gives the rows as a table named after the query, or null when there is no query.
        /// </summary>
        public DataTable ExecuteQuery(ReportQuery query, List<ReportParameterGroup> parameterGroups)
        {
            if (query == null || string.IsNullOrWhiteSpace(query.Sql))
                return null;

            string sql = query.Sql.Replace(ReportQuery.WHERE_CLAUSE, query.WhereClause ?? string.Empty);
            var database = Db.CurrentDatabase;
            var parameters = new List<DbParameter>();
            foreach (ReportParameter parameter in (parameterGroups ?? new List<ReportParameterGroup>()).Where(g => g?.Parameters != null).SelectMany(g => g.Parameters))
            {
                if (!string.IsNullOrEmpty(parameter?.ParamHolder) && sql.Contains(parameter.ParamHolder)
                    && !parameters.Any(p => p.ParameterName == parameter.ParamHolder))
                {
                    parameters.Add(database.CreateParameter(parameter.ParamHolder, parameter.SqlValue));
                }
            }

            DataTable data = database.GetDataTable(sql, parameters.ToArray());
            if (data != null && !string.IsNullOrEmpty(query.DataTableName))
                data.TableName = query.DataTableName;
            return data;
        }
    }
}
