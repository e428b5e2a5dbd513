/*
 * A dialog that edits a grid's total summaries one column at a time. Selecting a column in the
 * list shows a summary editor for it, which is created on first selection and cached per column so
 * edits survive switching between columns. Apply runs every cached editor's controller against the
 * grid, first wiping the grid's summaries if Clean was pressed, then refreshes the totals and
 * closes. Cancel closes without applying anything.
 */
using DevExpress.Data.Summary;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System.Collections.Generic;
using System.Windows;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views.CustomControls
{
    /// <summary>
    /// Lógica interna para TotalSummaryEditor.xaml
    /// </summary>
    public partial class TotalSummaryEditor : DXWindow
    {
        private GridControl _grid;
        /// <summary>
        /// Holds one editor per column visited, and only these are applied, so columns never
        /// selected keep their summaries unless Clean was pressed.
        /// </summary>
        private Dictionary<GridColumn, SummaryEditorControl> _editors = new Dictionary<GridColumn, SummaryEditorControl>();
        /// <summary>
        /// Set by Clean and never reset while this window is open, so Apply then clears every grid
        /// summary before applying.
        /// </summary>
        private bool _cleanSummaries;

        public TotalSummaryEditor(GridControl grid)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/table-summary.png",
                IconPathType = System.UriKind.Absolute
            });
            _grid = grid;
            InitializeComponent();

            // The list source is a copy of the column collection; selecting index 0 starts on the
            // first column, and on a grid with no columns there is nothing to select.
            ColumnsListBox.ItemsSource = new List<GridColumn>(_grid.Columns);
            ColumnsListBox.SelectedIndex = 0;
        }

        private void ListBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            var col = ColumnsListBox.SelectedItem as GridColumn;

            if (col != null)
            {
                if (_editors.ContainsKey(col))
                {
                    TotalSummaryEditorPanel.Content = _editors[col];
                }
                else
                {
                    // The lambda captures this handler's local col, so the helper always resolves
                    // to the column it was made for, even after the selection moves.
                    _editors.Add(col, new GridColumnTotalSummaryHelper(_grid.View, () => col).Editor);
                    TotalSummaryEditorPanel.Content = _editors[col];
                }
            }
        }

        private void Button_CleanSummaries_Click(object sender, RoutedEventArgs e)
        {
            _cleanSummaries = true;
            // Editors for all other columns are dropped, so after Clean only the columns opened
            // again contribute summaries on Apply.
            _editors.Clear();
            var col = ColumnsListBox.SelectedItem as GridColumn;

            if (col != null)
            {
                // The editor is built while the grid has no summaries so it starts empty; the
                // grid's summaries are put back until Apply.
                var savedSummaries = new List<GridSummaryItem>(_grid.TotalSummary);
                _grid.TotalSummary.Clear();
                _editors.Add(col, new GridColumnTotalSummaryHelper(_grid.View, () => col).Editor);
                foreach (var item in savedSummaries)
                    _grid.TotalSummary.Add(item);
                TotalSummaryEditorPanel.Content = _editors[col];
            }
        }

        private void Button_ApplySummaries_Click(object sender, RoutedEventArgs e)
        {
            if (_cleanSummaries)
                _grid.TotalSummary.Clear();

            foreach (var editor in _editors.Values)
                editor.Controller.Apply();

            _grid.UpdateTotalSummary();
            Close();
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }

    public class GridColumnTotalSummaryHelper : GridTotalSummaryHelper
    {
        public GridColumnTotalSummaryHelper(DevExpress.Xpf.Grid.DataViewBase view, System.Func<ColumnBase> getColumn) : base(view, getColumn)
        {
        }

        /// <summary>
        /// Each read builds a new SummaryEditorControl around a new controller, so callers must
        /// keep the instance they show and later apply.
        /// </summary>
        public SummaryEditorControl Editor
        {
            get { return new SummaryEditorControl(CreateSummaryItemController(), SummaryEditorType.Regular); }
        }
    }
}
