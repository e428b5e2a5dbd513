/*
 * Event data for a column request: the visible columns, the column chooser view model and a
 * Handled flag that a handler can set.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    public class RequestDocumentFieldsEventArgs: EventArgs
    {
        public List<Column> VisibleFields {get;set;}

        public bool Handled { get; set; }

        public ColumnChooserViewModel ViewModel { get; internal set; }
    }
}
