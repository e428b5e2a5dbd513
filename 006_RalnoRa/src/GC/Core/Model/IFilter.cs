/*
 * Contract for a list of saved filters and the selected one, with operations to create, apply,
 * save, cancel, delete and validate, most returning a bool.
 */
using System;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.Model
{
    public interface IFilter
    {
        ObservableCollection<Filter> Filters { get; set; }
        Filter SelectedFilter { get; set; }

        void New(string filterString = null);
        bool Apply();
        bool Save();
        void Cancel();
        bool Delete();
        bool Validate();
    }
}
