using System.Windows;
using DevExpress.Xpf.Grid;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// CommitOnValueChanged on a grid column: what is typed in the column's cells reaches the row
    /// at each change (its view posts the editor), not only when the cell is left.
    /// </summary>
    public static class GridColumCommitHelper
    {
        public static readonly DependencyProperty CommitOnValueChangedProperty = DependencyProperty.RegisterAttached(
            "CommitOnValueChanged", typeof(bool), typeof(GridColumCommitHelper), new PropertyMetadata(false, OnCommitOnValueChanged));

        public static bool GetCommitOnValueChanged(DependencyObject column)
        {
            return (bool)column.GetValue(CommitOnValueChangedProperty);
        }

        public static void SetCommitOnValueChanged(DependencyObject column, bool value)
        {
            column.SetValue(CommitOnValueChangedProperty, value);
        }

        private static void OnCommitOnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var column = d as ColumnBase;
            if (column?.View is GridViewBase view && (bool)e.NewValue)
                view.CellValueChanging += (sender, args) =>
                {
                    if (args.Column == column && GetCommitOnValueChanged(column))
                        view.PostEditor();
                };
        }
    }
}
