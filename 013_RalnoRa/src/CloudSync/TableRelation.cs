using System.Collections.Generic;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// A table whose rows go to the cloud together with a main table's rows: the join from the
    /// origin (parent) table to the destination table, column by column, an optional GROUP BY on
    /// the destination, and relations nested under it.
    /// </summary>
    public class TableRelation
    {
        /// <summary>Entity name the cloud knows the destination rows by.</summary>
        public string TypeName { get; set; }

        public string OriginTable { get; set; }

        public string DestinationTable { get; set; }

        /// <summary>Columns of the origin table, matched by position with <see cref="DestinationColumns"/>.</summary>
        public List<string> OriginColumns { get; set; } = new List<string>();

        public List<string> DestinationColumns { get; set; } = new List<string>();

        /// <summary>Destination columns to group by; null or empty for none.</summary>
        public List<string> GroupBy { get; set; }

        /// <summary>Relations whose origin is this relation's destination table.</summary>
        public List<TableRelation> InnerTableRelation { get; set; }

        public TableRelation()
        {
        }

        public TableRelation(string typeName, string originTable, string destinationTable, IEnumerable<string> originColumns, IEnumerable<string> destinationColumns)
        {
            TypeName = typeName;
            OriginTable = originTable;
            DestinationTable = destinationTable;
            OriginColumns = new List<string>(originColumns);
            DestinationColumns = new List<string>(destinationColumns);
        }
    }
}
