namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// The SQL of a report. The text WHERE_CLAUSE in Sql is replaced by WhereClause when the query runs; the report's
    /// parameters reach the SQL as parameters named by their ParamHolder.
    /// </summary>
    public class ReportQuery
    {
        public const string WHERE_CLAUSE = "<<WHERE_CLAUSE>>";

        public string Sql { get; set; }

        public string WhereClause { get; set; }

        /// <summary>What follows the where clause (GROUP BY, ORDER BY...) in a query written in parts (dynamic reports).</summary>
        public string OtherClauses { get; set; }

        /// <summary>Name given to the table of the query's rows.</summary>
        public string DataTableName { get; set; }

        /// <summary>The SQL that runs: Sql with the where clause in its place, then the other clauses.</summary>
        public string FinalQuery => (Sql ?? string.Empty).Replace(WHERE_CLAUSE, WhereClause ?? string.Empty) + (string.IsNullOrEmpty(OtherClauses) ? string.Empty : " " + OtherClauses);
    }
}
