/*
 * Contract for saved layout views: the view list, the selected view and its columns, plus creating
 * a view, optionally from layout settings and an applied filter, and applying, saving, cancelling
 * and deleting it.
 */
using System;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.Model
{
    public interface ILayoutView
    {
        ObservableCollection<RalnoRa.Framework.Column> SelectedViewColumns { get; set; }
        ObservableCollection<LayoutView> Views { get; set; }
        LayoutView SelectedView { get; set; }

        void New(string layoutSettings = null, string appliedFilter = null);
        bool Apply();
        bool Save();
        void Cancel();
        bool Delete();
    }
}
