using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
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

            string sql = query.FinalQuery;
            DataTable data = Db.CurrentDatabase.GetDataTable(sql, Parameters(sql, parameterGroups, null));
            if (data != null && !string.IsNullOrEmpty(query.DataTableName))
                data.TableName = query.DataTableName;
            return data;
        }

        /// <summary>Runs the query on an external connection (a dynamic report's DataAccess), its parameters as there.</summary>
        public DataTable ExecuteExternalQuery(ReportQuery query, List<ReportParameterGroup> parameterGroups, ExternalConnectionConfig connection)
        {
            if (query == null || string.IsNullOrWhiteSpace(query.Sql))
                return null;

            string sql = query.FinalQuery;
            using (var dbConnection = connection.CreateConnection())
            using (var command = dbConnection.CreateCommand())
            {
                dbConnection.Open();
                command.CommandText = sql;
                foreach (IDbDataParameter source in Parameters(sql, parameterGroups, null))
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = source.ParameterName;
                    parameter.Value = source.Value;
                    command.Parameters.Add(parameter);
                }
                var data = new DataTable(query.DataTableName ?? string.Empty);
                using (var reader = command.ExecuteReader())
                    data.Load(reader);
                return data;
            }
        }

        /// <summary>Runs a query of several statements and gives each one's rows as a table of the set.</summary>
        public DataSet ExecuteMultipleQuery(ReportQuery query, List<ReportParameterGroup> parameterGroups)
        {
            return ExecuteMultipleQuery(query, parameterGroups, null);
        }

        /// <summary>As ExecuteMultipleQuery, with parameters that are in no group as well.</summary>
        public DataSet ExecuteMultipleQuery(ReportQuery query, List<ReportParameterGroup> parameterGroups, List<ReportParameter> extraParameters)
        {
            if (query == null || string.IsNullOrWhiteSpace(query.Sql))
                return null;

            string sql = query.FinalQuery;
            return Db.CurrentDatabase.GetDataSet(sql, Parameters(sql, parameterGroups, extraParameters));
        }

        /// <summary>Each parameter whose ParamHolder the SQL names, once.</summary>
        private static IDbDataParameter[] Parameters(string sql, List<ReportParameterGroup> parameterGroups, List<ReportParameter> extraParameters)
        {
            var database = Db.CurrentDatabase;
            var parameters = new List<IDbDataParameter>();
            var all = (parameterGroups ?? new List<ReportParameterGroup>()).Where(g => g?.Parameters != null).SelectMany(g => g.Parameters)
                .Concat(extraParameters ?? new List<ReportParameter>());
            foreach (ReportParameter parameter in all)
            {
                if (!string.IsNullOrEmpty(parameter?.ParamHolder) && sql.Contains(parameter.ParamHolder)
                    && !parameters.Any(p => p.ParameterName == parameter.ParamHolder))
                {
                    parameters.Add(database.CreateParameter(parameter.ParamHolder, parameter.SqlValue));
                }
            }
            return parameters.ToArray();
        }
    }
}
