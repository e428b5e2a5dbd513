/*
 * One type-filter entry for the search drop-down: caption, result type, selection state.
 */
using System;

namespace RalnoRa.GC.Views
{
    public class SearchResultFilter
    {
        public string Name { get; set; }

        public Type Type { get; set; }

        public bool? IsCurrenFilter { get; set; }
    }
}
