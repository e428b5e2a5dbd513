/*
 * Lets the user reorder the document types held in GlobalVars.GlobalListXConfigDocumentsTypes and
 * store the new order. A working copy of that list (_documents) fills the main table, and the
 * block being moved (_selectedDocuments) fills its own grid. The move buttons and the Ctrl key
 * shortcuts shift that block within the copy. Two side grids bind through SelectRowConverter to
 * the drag-and-drop target in their DataContext, so each shows the unselected row next to the drop
 * position. Save numbers the copy by position, persists it, reloads the global list from the
 * provider and notifies listeners.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using DevExpress.Xpf.Grid;
    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Framework;
    using RalnoRa.Utils;

    public partial class DocumentsOrderConfigView : UserControl
    {
        /// <summary>
        /// Working copy of the global list; moves change only this copy until Save runs.
        /// </summary>
        private ObservableCollection<XConfigDocumentsTypesBE> _documents = new ObservableCollection<XConfigDocumentsTypesBE>(GlobalVars.GlobalListXConfigDocumentsTypes);
        /// <summary>
        /// Starts with the first global entry, so the global list must hold at least one item when
        /// the control is created, or this initializer throws.
        /// </summary>
        private ObservableCollection<XConfigDocumentsTypesBE> _selectedDocuments = new ObservableCollection<XConfigDocumentsTypesBE>() { GlobalVars.GlobalListXConfigDocumentsTypes[0] };

        public DocumentsOrderConfigView()
        {
            this.InitializeComponent();
        }

        public ObservableCollection<XConfigDocumentsTypesBE> Documents
        {
            get { return _documents; }
        }

        public ObservableCollection<XConfigDocumentsTypesBE> SelectedDocuments
        {
            get { return _selectedDocuments; }
        }

        internal void Save()
        {
            DocumentTypeProvider DocumentTypeProvider = new DocumentTypeProvider();

            // Select assigns 1-based positions as a side effect, which only happens when OrderBy
            // and ToList enumerate it; for A, B, C the orders become 1, 2, 3. IndexOf runs once
            // per item, so the cost grows with the square of the list size.
            DocumentTypeProvider.UpdateDocumentsOrder
            (
            _documents.Select(x => 
            {
                x.DocumentOrder = _documents.IndexOf(x) + 1;
                return x;
            })
            .OrderBy(y => y.DocumentOrder).ToList()
            );


            // The global list is refilled in place from the provider rather than from the copy, so
            // it holds what was stored. The refresh and the Update notification then tell other
            // views about the new order.
            GlobalVars.GlobalListXConfigDocumentsTypes.Clear();
            GlobalVars.GlobalListXConfigDocumentsTypes.AddRange(DocumentTypeProvider.GetAll());

            DataOperationsManager.OnRefreshEntityList(typeof(XConfigDocumentsTypesBE));

            SubscriberManager.Notify(typeof(XConfigDocumentsTypesBE), null, NotifyingAction.Update);
        }

        #region Buttons move delegation

        /// <summary>
        /// Packs the selection at the top in selection order by moving the i-th selected item to
        /// index i, unless it already sits there or above. For [A,B,C,D] with C and D selected, C
        /// goes to 0 and D to 1, giving [C,D,A,B].
        /// </summary>
        private void AllUp_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            for (int i = 0; i < _selectedDocuments.Count; i++)
            {
                int newI = _documents.IndexOf(_selectedDocuments[i]);
                if (newI > i)
                {
                    _documents.Move(newI, i);
                    success = true;
                }
            }

            // Scrolls to the row above the first selected item, or to row 0, so one row of context
            // stays visible.
            if (success)
            {
                int first = _documents.IndexOf(_selectedDocuments[0]);
                uiDocumentsTable.ScrollIntoView(first > 0 ? (first - 1) : 0);
            }
        }

        /// <summary>
        /// Moves each selected item up by one, but never above index i for the i-th selected item.
        /// A block already at the top therefore stays put, and nothing is scrolled. For [A,B,C,D]
        /// with B and D selected, B moves to 0 and D to 2, giving [B,A,D,C].
        /// </summary>
        private void Up_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            for (int i = 0; i < _selectedDocuments.Count; i++)
            {
                int newI = _documents.IndexOf(_selectedDocuments[i]);
                if (newI > i)
                {
                    _documents.Move(newI, newI - 1);
                    success = true;
                }
            }

            if (success)
            {
                int first = _documents.IndexOf(_selectedDocuments[0]);
                uiDocumentsTable.ScrollIntoView(first > 0 ? (first - 1) : 0);
            }
        }

        /// <summary>
        /// Walks the selection from the end. rowHandle is the lowest index the current item may
        /// reach and shrinks by one per item, so a block already at the bottom stays put. For
        /// [A,B,C,D] with A and C selected, C moves to 3 and A to 1, giving [B,A,D,C].
        /// </summary>
        private void Down_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            int rowHandle = _documents.Count - 1;
            for (int i = _selectedDocuments.Count - 1; i >= 0; i--)
            {
                int newI = _documents.IndexOf(_selectedDocuments[i]);
                if (newI < rowHandle)
                {
                    _documents.Move(newI, newI + 1);
                    success = true;
                }
                rowHandle -= 1;
            }

            if (success)
            {
                // Scrolls to the row below the last selected item, or to the last row when that
                // item is within the final two rows.
                int last = _documents.IndexOf(_selectedDocuments[_selectedDocuments.Count - 1]);
                uiDocumentsTable.ScrollIntoView(last < (_documents.Count - 2) ? (last + 1) : (_documents.Count - 1));
            }
        }

        /// <summary>
        /// Uses the same limits as Down_Click, but each item jumps straight to its limit, which
        /// packs the selection at the bottom in selection order.
        /// </summary>
        private void AllDown_Click(object sender, RoutedEventArgs e)
        {
            bool success = false;
            int rowHandle = _documents.Count - 1;
            for (int i = _selectedDocuments.Count - 1; i >= 0; i--)
            {
                int newI = _documents.IndexOf(_selectedDocuments[i]);
                if (newI < rowHandle)
                {
                    _documents.Move(newI, rowHandle);
                    success = true;
                }
                rowHandle -= 1;
            }

            if (success)
            {
                int last = _documents.IndexOf(_selectedDocuments[_selectedDocuments.Count - 1]);
                uiDocumentsTable.ScrollIntoView(last < (_documents.Count - 2) ? (last) : (_documents.Count - 1));
            }
        }

        /// <summary>
        /// Focusing the table on load lets the keyboard shortcuts below work without a click first.
        /// </summary>
        private void uiDocumentsTable_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement element = sender as FrameworkElement;
                element.Focus();
            }
        }

        private void uiDocumentsTable_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Modifiers must equal Control exactly, so Ctrl combined with Shift or Alt does
            // nothing. Handled is set so the grid does not also run its own navigation for the
            // key.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;

            if (e.Key == Key.Home)
            {
                AllUp_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Up || e.Key == Key.Add || e.Key == Key.OemPlus)
            {
                Up_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.Down || e.Key == Key.Subtract || e.Key == Key.OemMinus)
            {
                Down_Click(null, null);
                e.Handled = true;
            }
            else if (e.Key == Key.End)
            {
                AllDown_Click(null, null);
                e.Handled = true;
            }
        }
        #endregion

        /// <summary>
        /// Sizes the grid's parent to half the main table's width, then binds the grid's rows to
        /// the drop target row and drop type from its DataContext. The converter, given "before",
        /// turns these into at most one row to show.
        /// </summary>
        private void uiBeforeGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is GridControl)
            {
                GridControl control = sender as GridControl;

                (control.Parent as FrameworkElement).Width = uiDocumentsTable.ActualWidth / 2;

                MultiBinding multiBinding = new MultiBinding
                {
                    Converter = new SelectRowConverter<XConfigDocumentsTypesBE>(_documents, _selectedDocuments),
                    ConverterParameter = "before",
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                multiBinding.Bindings.Add(new Binding("DropTargetRow")
                {
                    Source = control.DataContext as DragDropViewInfo,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                multiBinding.Bindings.Add(new Binding("DropTargetType")
                {
                    Source = control.DataContext as DragDropViewInfo,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                control.SetBinding(GridControl.ItemsSourceProperty, multiBinding);
            }
        }

        private void uiSelectedGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is GridControl)
            {
                GridControl control = sender as GridControl;

                (control.Parent as FrameworkElement).Width = uiDocumentsTable.ActualWidth / 2;

                // ItemsSource and SelectedItems share one collection, so every row shown is
                // selected. Clearing FocusedRow leaves no row marked as focused.
                control.ItemsSource = _selectedDocuments;
                control.SelectedItems = _selectedDocuments;
                control.View.FocusedRow = null;
            }
        }

        /// <summary>
        /// Uses the same binding as the before grid but with the "after" parameter; this grid's
        /// width is left to the layout.
        /// </summary>
        private void uiAfterGrid_Loaded(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is GridControl)
            {
                GridControl control = sender as GridControl;

                MultiBinding multiBinding = new MultiBinding
                {
                    Converter = new SelectRowConverter<XConfigDocumentsTypesBE>(_documents, _selectedDocuments),
                    ConverterParameter = "after",
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

                multiBinding.Bindings.Add(new Binding("DropTargetRow")
                {
                    Source = control.DataContext as DragDropViewInfo,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                multiBinding.Bindings.Add(new Binding("DropTargetType")
                {
                    Source = control.DataContext as DragDropViewInfo,
                    Mode = BindingMode.OneWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

                control.SetBinding(GridControl.ItemsSourceProperty, multiBinding);
            }
        }

        /// <summary>
        /// Clears the single selection whenever the items source is replaced, so a row from an
        /// earlier result does not stay selected.
        /// </summary>
        private void CleanSelection(object sender, ItemsSourceChangedEventArgs e)
        {
            if (sender != null && sender is GridControl)
            {
                (sender as GridControl).SelectedItem = null;
            }
        }

        #region Multiconvert

        /// <summary>
        /// Maps a drop target row and drop type to a one-row list for the before or after grid, or
        /// to null when there is nothing to show.
        /// </summary>
        public class SelectRowConverter<T> : IMultiValueConverter
        {
            private IList<T> _list;
            private IList<T> _selected;
            private bool _canExecute = false;

            public SelectRowConverter(IList<T> list, IList<T> selected)
            {
                _list = list;
                _selected = selected;
                // Computed once: if either list is null or empty at construction, Convert returns
                // null for the converter's whole life, even after items are added.
                _canExecute = _list != null && _list.Count > 0 && _selected != null && _selected.Count > 0;
            }

            public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                IList<T> toSelect = null;
                // Requires a string parameter and exactly two values: the target row of type T and
                // a DropTargetType. Anything else, or a target row that is itself selected, yields
                // null.
                if (_canExecute && parameter != null && parameter is string && values != null && values.Length == 2 && values[0] != null && values[0] is T && values[1] != null && values[1] is DropTargetType)
                {
                    T data = (T)values[0];

                    if (!_selected.Contains(data))
                    {
                        string dropType = (string)parameter;
                        int findTo;
                        switch (dropType)
                        {
                            case "before":
                                switch ((DropTargetType)values[1])
                                {
                                    case DropTargetType.InsertRowsBefore:
                                        toSelect = new List<T>() { data };
                                        break;
                                    case DropTargetType.InsertRowsAfter:
                                        // Searches upward from the row above the target for the
                                        // nearest unselected row. With [A,B,C,D], B selected and
                                        // target C, index 1 is skipped and A is returned; if the
                                        // search reaches -1, the result stays null.
                                        findTo = _list.IndexOf(data) - 1;
                                        while (findTo >= 0)
                                        {
                                            if (!_selected.Contains(_list[findTo]))
                                            {
                                                toSelect = new List<T>() { _list[findTo] };
                                                break;
                                            }
                                            findTo--;
                                        }
                                        break;
                                }
                                break;
                            case "after":
                                switch ((DropTargetType)values[1])
                                {
                                    case DropTargetType.InsertRowsBefore:
                                        // Searches downward from the row below the target for the
                                        // nearest unselected row; with [A,B,C,D], B selected and
                                        // target A, C is returned.
                                        int rowHandle = _list.IndexOf(data);
                                        for (int i = rowHandle + 1; i < _list.Count; i++)
                                        {
                                            if (!_selected.Contains(_list[i]))
                                            {
                                                toSelect = new List<T>() { _list[i] };
                                                break;
                                            }
                                        }
                                        break;
                                    case DropTargetType.InsertRowsAfter:
                                        toSelect = new List<T>() { data };
                                        break;
                                }
                                break;
                        }
                    }
                }
                return toSelect;
            }

            /// <summary>
            /// Both bindings that use this converter are OneWay, so no value is converted back.
            /// </summary>
            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
            {
                return null;
            }
        }
        #endregion
    }
}
