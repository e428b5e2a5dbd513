using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Framework;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Chooses which columns a grid (or a document's field list) shows and in what order: the
    /// visible columns on one side in their order, the hidden ones on the other, moved across and
    /// up and down; the Column objects themselves are changed (Visible, VisibleIndex).
    /// </summary>
    public class ColumnChooserViewModel : BindableBase
    {
        private List<Column> _columns = new List<Column>();
        private ObservableCollection<Column> _visibleColumns = new ObservableCollection<Column>();
        private ObservableCollection<Column> _hiddenColumns = new ObservableCollection<Column>();

        public ColumnChooserViewModel()
        {
        }

        /// <param name="documentFields">The columns are a document's fields (their Editable and
        /// EnterKeyFocusable flags are edited as well).</param>
        public ColumnChooserViewModel(bool documentFields)
        {
            DocumentFields = documentFields;
        }

        public bool DocumentFields { get; }

        /// <summary>Every column; setting it splits them into visible (by VisibleIndex) and hidden.</summary>
        public List<Column> Columns
        {
            get { return _columns; }
            set
            {
                _columns = value ?? new List<Column>();
                VisibleColumns = new ObservableCollection<Column>(_columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex));
                HiddenColumns = new ObservableCollection<Column>(_columns.Where(c => !c.Visible).OrderBy(c => c.FieldCaption));
                RaisePropertyChanged("Columns");
            }
        }

        public ObservableCollection<Column> VisibleColumns
        {
            get { return _visibleColumns; }
            private set { SetProperty(ref _visibleColumns, value, "VisibleColumns"); }
        }

        public ObservableCollection<Column> HiddenColumns
        {
            get { return _hiddenColumns; }
            private set { SetProperty(ref _hiddenColumns, value, "HiddenColumns"); }
        }

        public Column SelectedVisibleColumn { get; set; }

        public Column SelectedHiddenColumn { get; set; }

        public void MoveColumnUp()
        {
            Move(-1);
        }

        public void MoveColumnDown()
        {
            Move(1);
        }

        private void Move(int step)
        {
            int index = SelectedVisibleColumn == null ? -1 : _visibleColumns.IndexOf(SelectedVisibleColumn);
            int target = index + step;
            if (index < 0 || target < 0 || target >= _visibleColumns.Count)
                return;
            _visibleColumns.Move(index, target);
            Renumber();
        }

        /// <summary>Shows the selected hidden column, last.</summary>
        public void SetVisible()
        {
            Column column = SelectedHiddenColumn;
            if (column == null)
                return;
            _hiddenColumns.Remove(column);
            column.Visible = true;
            _visibleColumns.Add(column);
            SelectedHiddenColumn = null;
            Renumber();
        }

        /// <summary>Hides the selected visible column.</summary>
        public void SetHidden()
        {
            Column column = SelectedVisibleColumn;
            if (column == null)
                return;
            _visibleColumns.Remove(column);
            column.Visible = false;
            column.VisibleIndex = -1;
            _hiddenColumns.Add(column);
            SelectedVisibleColumn = null;
            Renumber();
        }

        /// <summary>Back to each column's default visibility and order.</summary>
        public void SetDefault()
        {
            foreach (Column column in _columns)
            {
                column.Visible = column.VisibleDefault;
                column.VisibleIndex = column.VisibleIndexDefault;
            }
            Columns = _columns;
        }

        private void Renumber()
        {
            for (int i = 0; i < _visibleColumns.Count; i++)
                _visibleColumns[i].VisibleIndex = i;
        }
    }

    /// <summary>Asks the screen to show a column chooser; Handle tells whether the user confirmed.</summary>
    public class ColumnChooserViewModelArgs : EventArgs
    {
        public ColumnChooserViewModel ViewModel { get; set; }

        public bool Handle { get; set; }
    }
}
