using System;
using System.Collections.Generic;
using System.Data;

namespace RalnoRa.CloudSync
{
    /// <summary>
    /// Rows of one entity type as sent to the cloud: the column names once, then one list of
    /// values per row (in column order), plus the related tables' rows. A table marked
    /// <see cref="Delete"/> carries only the key values of the rows to remove.
    /// </summary>
    public class CloudSyncTable
    {
        public string TypeName { get; set; }

        /// <summary>The rows are deletions identified by their keys.</summary>
        public bool Delete { get; set; }

        public List<string> Columns { get; set; } = new List<string>();

        /// <summary>One entry per row, each holding the values in <see cref="Columns"/> order.</summary>
        public List<List<object>> Values { get; set; } = new List<List<object>>();

        public List<CloudSyncTable> RelatedData { get; set; } = new List<CloudSyncTable>();

        public CloudSyncTable()
        {
        }

        public CloudSyncTable(string typeName)
        {
            TypeName = typeName;
        }

        /// <summary>Takes the column names of a query result (replacing any set before).</summary>
        public void FillColumns(DataColumnCollection columns)
        {
            Columns = new List<string>();
            foreach (DataColumn column in columns)
                Columns.Add(column.ColumnName);
        }

        /// <summary>Adds a row; database nulls become null.</summary>
        public void AddRow(DataRow row)
        {
            var values = new List<object>(Columns.Count);
            foreach (var column in Columns)
            {
                object value = row.Table.Columns.Contains(column) ? row[column] : null;
                values.Add(value == DBNull.Value ? null : value);
            }
            Values.Add(values);
        }

        /// <summary>
        /// Sets one column of a row. The value goes into the last row (a first row is made when
        /// there is none) unless <paramref name="startNewRow"/>; an unknown column is added, and the
        /// rows already present get null for it. With <paramref name="replaceExisting"/> false a
        /// column that already holds a value in that row keeps it.
        /// </summary>
        public void AddValue(string column, object value, bool startNewRow, bool replaceExisting)
        {
            int index = Columns.IndexOf(column);
            if (index < 0)
            {
                Columns.Add(column);
                index = Columns.Count - 1;
                foreach (var existing in Values)
                    existing.Add(null);
            }

            if (startNewRow || Values.Count == 0)
            {
                var newRow = new List<object>(Columns.Count);
                for (int i = 0; i < Columns.Count; i++)
                    newRow.Add(null);
                Values.Add(newRow);
            }

            var row = Values[Values.Count - 1];
            if (replaceExisting || row[index] == null)
                row[index] = value == DBNull.Value ? null : value;
        }

        public void AddRelatedData(IEnumerable<CloudSyncTable> related)
        {
            if (related != null)
                RelatedData.AddRange(related);
        }

        /// <summary>The value of a column in a row, or null when the column is unknown.</summary>
        public object GetValue(int rowIndex, string column)
        {
            int index = Columns.IndexOf(column);
            return index < 0 ? null : Values[rowIndex][index];
        }
    }
}
