// DevExpress WPF stand-in: DevExpress.Xpf.PropertyGrid (property grid and its events), plain WPF types with the members
// the back office's code and XAML use.
using System;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.PropertyGrid
{
    public class PropertyGridControl : Control
    {
        public static readonly DependencyProperty SelectedObjectProperty = Dp.Of<PropertyGridControl, object>(nameof(SelectedObject));
        public object SelectedObject { get => GetValue(SelectedObjectProperty); set => SetValue(SelectedObjectProperty, value); }

        public event CellValueChangedEventHandler CellValueChanged;
        public event ValidateCellEventHandler ValidateCell;
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void ValidateCellEventHandler(object sender, ValidateCellEventArgs e);

    /// <summary>A row of the grid: the property path it shows.</summary>
    public class RowDataBase
    {
        public string Path { get; set; }
    }

    public class CellValueChangedEventArgs : RoutedEventArgs
    {
        public RowDataBase Row { get; set; }
        public object NewValue { get; set; }
        public object OldValue { get; set; }
    }

    public class ValidateCellEventArgs : RoutedEventArgs
    {
        public RowDataBase Row { get; set; }
        public object NewValue { get; set; }
        public object ValidationException { get; set; }
    }
}
