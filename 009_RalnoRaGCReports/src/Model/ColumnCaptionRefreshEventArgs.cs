using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>The columns whose captions a report changed (ReportBase.ColumnCaptionRefresh).</summary>
    public class ColumnCaptionRefreshEventArgs : EventArgs
    {
        public ColumnCaptionRefreshEventArgs(IEnumerable<Column> columns)
        {
            Columns = columns;
        }

        public IEnumerable<Column> Columns { get; }
    }
}
