/*
 * Extension methods that give WPF and DevExpress controls shared behaviour. They lock and unlock
 * dock layout panels, hide title-bar buttons, and push pending editor values into their bindings.
 * They also add custom column sorting, set unbound column types from framework column metadata,
 * build grid format conditions, and walk the visual tree to clear bindings. Several methods take a
 * sender and event arguments so a view can call them from its handlers, for example to block
 * mouse-wheel spins, launch a mail or web link, tint a row, or expand and collapse master-detail
 * grids.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Utils
{
    public static class Extensions
    {
        /// <summary>Shows the element, or collapses it.</summary>
        public static void SetVisible(this UIElement element, bool visible)
        {
            element.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Only LayoutPanel items are counted; groups and other layout items returned by GetItems
        /// are skipped.
        /// </summary>
        public static int GetPanelsCount(this DockLayoutManager layoutManager)
        {
            int result = 0;
            foreach (var item in layoutManager.GetItems())
            {
                if (item is LayoutPanel)
                    result++;
            }
            return result;
        }

        /// <summary>
        /// Panel names are returned in GetItems order, one for each LayoutPanel, with duplicates
        /// and empty names kept as they are.
        /// </summary>
        public static List<string> GetPanelsName(this DockLayoutManager layoutManager)
        {
            List<string> result = new List<string>();
            foreach (var item in layoutManager.GetItems())
            {
                if (item is LayoutPanel)
                    result.Add(((LayoutPanel)item).Name);
            }

            return result;
        }

        /// <summary>
        /// LockPanels and UnlockPanels work as a pair. Locking removes the close button and turns
        /// off dragging, floating and sizing on panels and tabbed groups; only panels also lose the
        /// pin button.
        /// </summary>
        public static void LockPanels(this DockLayoutManager layoutManager)
        {
            foreach (var item in layoutManager.GetItems())
            {
                if (item is LayoutPanel)
                {
                    LayoutPanel panel = (LayoutPanel)item;
                    panel.ShowCloseButton = false;
                    panel.AllowDrag = false;
                    panel.AllowFloat = false;
                    panel.AllowSizing = false;
                    panel.ShowPinButton = false;
                }
                else if (item is TabbedGroup)
                {
                    BaseLayoutItem tabbedGroup = (TabbedGroup)item;
                    tabbedGroup.ShowCloseButton = false;
                    tabbedGroup.AllowDrag = false;
                    tabbedGroup.AllowFloat = false;
                    tabbedGroup.AllowSizing = false;
                }
            }
        }

        public static void UnlockPanels(this DockLayoutManager layoutManager)
        {
            foreach (var item in layoutManager.GetItems())
            {
                if (item is LayoutPanel)
                {
                    LayoutPanel panel = (LayoutPanel)item;
                    // The close button comes back only where AllowClose permits it, so a panel
                    // that may not be closed stays without one after unlocking.
                    panel.ShowCloseButton = panel.AllowClose;
                    panel.AllowDrag = true;
                    panel.AllowFloat = true;
                    panel.AllowSizing = true;
                    panel.ShowPinButton = true;
                }
                else if (item is TabbedGroup)
                {
                    BaseLayoutItem tabbedGroup = (TabbedGroup)item;
                    tabbedGroup.ShowCloseButton = tabbedGroup.AllowClose;
                    tabbedGroup.AllowDrag = true;
                    tabbedGroup.AllowFloat = true;
                    tabbedGroup.AllowSizing = true;
                }
            }
        }

        /// <summary>
        /// Each title-bar button is looked up by its template part name. It is hidden by setting it
        /// transparent and not hit-testable rather than collapsing it, so the bar layout does not
        /// shift.
        /// </summary>
        public static void ShowHideButtonsFromBar(this DXWindow window, bool minimize, bool maximize, bool close)
        {
            Button _button = (Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_MinimizeButton.ToString());
            if (minimize)
            {
                _button.IsHitTestVisible = true;
                _button.Opacity = 100;
            }
            else
            {
                _button.IsHitTestVisible = false;
                _button.Opacity = 0;
            }

            _button = (Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_MaximizeButton.ToString());
            if (maximize)
            {
                _button.IsHitTestVisible = true;
                _button.Opacity = 100;
            }
            else
            {
                _button.IsHitTestVisible = false;
                _button.Opacity = 0;
            }

            _button = (Button)LayoutHelper.FindElementByName(window, DXWindow.ButtonParts.PART_CloseButton.ToString());
            if (close)
            {
                _button.IsHitTestVisible = true;
                _button.Opacity = 100;
            }
            else
            {
                _button.IsHitTestVisible = false;
                _button.Opacity = 0;
            }
        }

        /// <summary>
        /// Gets the binding expression that carries the editor's value and calls UpdateSource, so
        /// the bound source is updated before the caller continues, for example before a save. A
        /// TextEdit uses its EditValue binding first and falls back to its Text binding. For an
        /// IView no expression is taken; focus is moved away and back instead.
        /// </summary>
        public static void ForceCommitEditing(this FrameworkElement element, object sender, EventArgs e)
        {
            //VERY IMPORTANT - DO NOT REVERT THIS BACK!!!! IT MAKES EDITORS UPDATE THE 2WAY BINDING BEFORE THE SAVE COMMAND IS RUN
            //http://stackoverflow.com/questions/1522626/to-trigger-binding-validationrules-in-wpf-without-textboxes
            //http://stackoverflow.com/questions/661828/how-do-i-force-wpf-to-commit-a-binding-in-code
            if (element != null)
            {
                BindingExpression expression = null;
                if (element is TextEdit)
                {
                    expression = ((TextEdit)element).GetBindingExpression(TextEdit.EditValueProperty);
                    if (expression == null)
                        expression = ((TextEdit)element).GetBindingExpression(TextEdit.TextProperty);
                }
                else if (element is TextBox)
                {
                    expression = ((TextBox)element).GetBindingExpression(TextBox.TextProperty);
                }
                else if (element is IView)
                {
                    FrameworkElement elemntWithFocus = Keyboard.FocusedElement as FrameworkElement;
                    if (elemntWithFocus != null)
                    {
                        // Leaving the focused element triggers its LostFocus binding update.
                        // Focusing the element again restores focus where the user was.
                        elemntWithFocus.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                        elemntWithFocus.Focus();
                    }
                }

                // The expression stays null for an IView or any other element type, so only
                // TextEdit and TextBox reach UpdateSource.
                if (expression != null)
                    expression.UpdateSource();
            }
        }

        /// <summary>
        /// Custom sort is applied only when the column Tag carries a CellTemplateAttribute with a
        /// sort mode other than Default. In every other case Handled stays false and the grid sorts
        /// normally.
        /// </summary>
        public static void ColumnSort(this GridControl gc, object sender, CustomColumnSortEventArgs e)
        {
            if (e != null && e.Column != null && e.Column.Tag != null && e.Column.Tag is RalnoRa.Utils.CellTemplateAttribute)
            {
                RalnoRa.Utils.ColumnCustomSort.ColumnCustomSortMode mode = ((RalnoRa.Utils.CellTemplateAttribute)e.Column.Tag).ColumnSortMode;
                if (mode != RalnoRa.Utils.ColumnCustomSort.ColumnCustomSortMode.Default)
                {
                    try
                    {
                        // Result is written only in StringToIntSort mode, but in every non-Default
                        // mode Handled comes from the comparer. If the comparer throws, Handled is
                        // false and the grid sorts normally.
                        RalnoRa.Utils.StringAsIntegerComparer comparer = new RalnoRa.Utils.StringAsIntegerComparer(e.Value1, e.Value2);
                        if (mode == RalnoRa.Utils.ColumnCustomSort.ColumnCustomSortMode.StringToIntSort)
                            e.Result = comparer.StringNumberCompare();
                        e.Handled = comparer.Handled;
                    }
                    catch
                    {
                        e.Handled = false;
                    }
                }
                else
                    e.Handled = false;
            }
            else
                e.Handled = false;
        }

        /// <summary>
        /// Gives grid columns an UnboundType that matches the FieldType set in the
        /// ExtendableObjectParameters of the matching framework column. The lookup is keyed by
        /// FieldName, so ToDictionary throws if two such columns share a name. For example, a grid
        /// column whose FieldType is object, mapped to Decimal, gets UnboundType Decimal.
        /// </summary>
        public static void FixGridColumnsExtendableObjectType(this ObservableCollection<GridColumn> gridColumns, IList<RalnoRa.Framework.Column> columns)
        {
            if (gridColumns != null && gridColumns.Count > 0 && columns != null && columns.Count > 0)
            {
                Dictionary<string, RalnoRa.Utils.ExtendableObjectParameters> dictionary = columns.Where(x => x.CellTemplateAttribute != null && x.CellTemplateAttribute is RalnoRa.Utils.ExtendableObjectCellTemplateAttribute).ToDictionary(y => y.FieldName, y => (RalnoRa.Utils.ExtendableObjectParameters)y.CellTemplateAttribute.Parameters);
                foreach (GridColumn gridColumn in gridColumns)
                {
                    // A mapped type of object carries no information and is skipped. The grid
                    // column is changed only if its own type is object or differs from the mapped
                    // type.
                    if (dictionary.ContainsKey(gridColumn.FieldName) && !typeof(object).Equals(dictionary[gridColumn.FieldName].FieldType))
                    {
                        if (typeof(object).Equals(gridColumn.FieldType) || !gridColumn.FieldType.Equals(dictionary[gridColumn.FieldName].FieldType))
                        {
                            //avoid overwritting the FieldType
                            //the binding is already done and it seems that the DevExpress Grid honours the FieldType byond the UnboundType
                            //so we just define the UnboundType to the correct DevExpress column as long as is settled on the XDColumn
                            switch (dictionary[gridColumn.FieldName].FieldType.Name)
                            {
                                case "Boolean":
                                    gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.Boolean;
                                    break;
                                case "Int32":
                                    gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.Integer;
                                    break;
                                case "Decimal":
                                    gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.Decimal;
                                    break;
                                case "String":
                                // A type named LongText is treated the same as String; any type
                                // name not listed leaves UnboundType unchanged.
                                case "LongText":
                                    gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.String;
                                    break;
                                case "DateTime":
                                    gridColumn.UnboundType = DevExpress.Data.UnboundColumnType.DateTime;
                                    break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds one FormatCondition for each attribute. A Format is created only when at least one
        /// style applies: an icon, a brush name that resolves, or bold. If none applies, the
        /// condition is added without a Format.
        /// </summary>
        public static void SetFormatConditions(this FormatConditionCollection fcc, IList<RalnoRa.Utils.ConditionFormatAttribute> cfaList)
        {
            foreach (var cfa in cfaList)
            {
                Format format = null;
                FormatCondition condition = new FormatCondition
                {
                    FieldName = cfa.FieldName,
                    Expression = cfa.Expression,
                    ApplyToRow = cfa.ApplyToRow
                };

                if (!string.IsNullOrEmpty(cfa.Icon))
                {
                    if (format == null)
                        format = new Format();

                    // The icon string may be a relative or an absolute URI.
                    format.Icon = new BitmapImage(new Uri(cfa.Icon, UriKind.RelativeOrAbsolute));
                }

                if (!string.IsNullOrEmpty(cfa.Foreground))
                {
                    // The brush is resolved by name as a static property of Brushes, so "Red"
                    // gives Brushes.Red. A name that matches no property is ignored.
                    PropertyInfo brushReflection = typeof(System.Windows.Media.Brushes).GetProperty(cfa.Foreground);
                    if (brushReflection != null)
                    {
                        if (format == null)
                            format = new Format();

                        format.Foreground = (System.Windows.Media.Brush)brushReflection.GetValue(null, null);
                    }
                }

                if (!string.IsNullOrEmpty(cfa.Background))
                {
                    PropertyInfo brushReflection = typeof(System.Windows.Media.Brushes).GetProperty(cfa.Background);
                    if (brushReflection != null)
                    {
                        if (format == null)
                            format = new Format();

                        format.Background = (System.Windows.Media.Brush)brushReflection.GetValue(null, null);
                    }
                }

                if (cfa.IsBold)
                {
                    if (format == null)
                        format = new Format();

                    format.FontWeight = FontWeights.Bold;
                }

                if (format != null)
                    condition.Format = format;

                fcc.Add(condition);
            }
        }

        /// <summary>
        /// Clears bindings on the object itself and then on every visual descendant, in the
        /// pre-order produced by EnumerateVisualDescendents.
        /// </summary>
        public static void ClearBindings(this DependencyObject dependencyObject)
        {
            foreach (DependencyObject child in EnumerateVisualDescendents(dependencyObject))
            {
                BindingOperations.ClearAllBindings(child);
            }
        }

        /// <summary>
        /// Lazily yields the direct visual children, reading the child count again on each step.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateVisualChildren(this DependencyObject dependencyObject)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
            {
                yield return VisualTreeHelper.GetChild(dependencyObject, i);
            }
        }

        /// <summary>
        /// Walks the tree in pre-order by recursion. For a node A with children B and D, where B
        /// has a child C, the order is A, B, C, D.
        /// </summary>
        public static IEnumerable<DependencyObject> EnumerateVisualDescendents(this DependencyObject dependencyObject)
        {
            yield return dependencyObject; //first return self

            foreach (DependencyObject child in EnumerateVisualChildren(dependencyObject))
            {
                foreach (DependencyObject desendent in EnumerateVisualDescendents(child))
                {
                    yield return desendent;
                }
            }
        }
        
        /// <summary>
        /// Cancels a spin, for example from the mouse wheel, on an editor that does not have
        /// keyboard focus, so scrolling the page does not change its value. ComboBoxEdit and
        /// DateEdit may also spin while their popup is open. The specific editors are tested before
        /// TextEdit, so an editor that matches several branches gets the first matching rule.
        /// </summary>
        public static void PreventScrollingOnScrollEditorsWithoutFocus(this object parent, object sender, SpinEventArgs e)
        {
            if (sender != null && sender is ComboBoxEdit)
            {
                ComboBoxEdit comboboxEdit = (ComboBoxEdit)sender;
                if (!comboboxEdit.IsPopupOpen && !comboboxEdit.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                }
            }
            else if (sender != null && sender is DateEdit)
            {
                DateEdit dateEdit = (DateEdit)sender;
                if (!dateEdit.IsPopupOpen && !dateEdit.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                }
            }
            else if (sender != null && sender is SpinEdit)
            {
                SpinEdit spinEdit = (SpinEdit)sender;
                if (!spinEdit.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                }
            }
            else if (sender != null && sender is TextEdit)
            {
                TextEdit textEdit = (TextEdit)sender;
                if (!textEdit.IsKeyboardFocusWithin)
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Opens the default mail handler with a mailto link built from the editor text. Empty text
        /// does nothing, and any failure to start the handler is ignored.
        /// </summary>
        public static void SendEmail_Click(this object parent, object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit)
            {
                string email = ((TextEdit)sender).Text;
                if (!string.IsNullOrEmpty(email))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(string.Format("mailto:{0}", email));
                    }
                    catch (Exception) { }
                }
            }
        }

        public static void OpenWeb_Click(this object parent, object sender, RoutedEventArgs e)
        {
            if (sender is TextEdit)
            {
                string url = ((TextEdit)sender).Text;
                if (!string.IsNullOrEmpty(url))
                {
                    try
                    {
                        if (!url.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) && !url.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
                        {
                            url = "http://" + url;
                        }
                        System.Diagnostics.Process.Start(url);
                    }
                    catch { }
                }
            }
        }
        
        /// <summary>
        /// Tints one grid row, or restores it when color is null. The row is found by its list
        /// index in ItemsSource, converted to a row handle, and its row element is fetched. The
        /// first ContentControl child holding a GridRowContent has its background changed, and the
        /// original brush is kept in that control's Tag. Nothing happens if the item is not in
        /// ItemsSource or no row element is returned.
        /// </summary>
        public static void PaintRow(this GridControl grid, object row, SolidColorBrush color)
        {
            if (grid != null && row != null && grid.ItemsSource != null && grid.ItemsSource is System.Collections.IEnumerable && grid.View != null && grid.View is TableView)
            {
                int RowHandleIndex = 0;
                bool Found = false;
                foreach (object rowItem in (System.Collections.IEnumerable)grid.ItemsSource)
                {
                    // Items are matched by reference with ==, so an equal but distinct object is
                    // not found.
                    if (rowItem == row)
                    {
                        Found = true;
                        break;
                    }
                    RowHandleIndex++;
                }

                if (Found)
                {
                    GridRow gridRow = grid.View.GetRowElementByRowHandle(grid.GetRowHandleByListIndex(RowHandleIndex)) as GridRow;
                    if (gridRow != null)
                    {
                        var firstChildList = gridRow.EnumerateVisualChildren();
                        if (firstChildList != null && firstChildList.Count() > 0)
                        {
                            foreach (var firstChild in firstChildList)
                            {
                                if (firstChild != null && firstChild is ContentControl)
                                {
                                    ContentControl content = (ContentControl)firstChild;
                                    if (content.Content != null && content.Content is GridRowContent)
                                    {
                                        GridRowContent rContent = (GridRowContent)content.Content;
                                        // Restoring works only if a brush was saved earlier;
                                        // otherwise the loop ends and the row is left as it is.
                                        if (color == null)
                                        {
                                            if (content.Tag != null && content.Tag is SolidColorBrush)
                                                rContent.Background = (SolidColorBrush)content.Tag; // original color               
                                            else
                                                break;

                                            content.Tag = null; // restore tag
                                        }
                                        else
                                        {
                                            // The background is saved only when Tag does not
                                            // already hold a brush. After repeated paints, a later
                                            // restore still returns the color from before the
                                            // first paint.
                                            if (content.Tag == null || !(content.Tag is SolidColorBrush))
                                                content.Tag = rContent.Background; // save the color        

                                            rContent.Background = color;
                                        }
                                        // Only the first GridRowContent found is changed.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// BeginDataUpdate and EndDataUpdate wrap the recursive walk. levels limits the depth: with
        /// 1 only this grid's rows are expanded, and with 2 their detail grids are expanded too.
        /// </summary>
        public static void ExpandAllDetails(this GridControl grid, int levels = 50)
        {
            grid.BeginDataUpdate();
            expandAllDetails(grid, levels);
            grid.EndDataUpdate();
        }

        private static void expandAllDetails(GridControl grid, int levels)
        {
            for (int i = 0; i < grid.VisibleRowCount; i++)
            {
                int containingRowHandle = grid.GetRowHandleByVisibleIndex(i);
                grid.ExpandMasterRow(containingRowHandle);

                if (levels > 1)
                {
                    GridControl detailGrid = grid.GetDetail(containingRowHandle) as GridControl;
                    // A row without a detail GridControl ends the loop at this level, so later
                    // rows of the same grid are not expanded further.
                    if (detailGrid == null)
                        return;

                    expandAllDetails(detailGrid, levels - 1);

                }
            }
        }

        public static void CollapseAllDetails(this GridControl grid)
        {
            grid.BeginDataUpdate();
            collapseAllDetails(grid);
            grid.EndDataUpdate();
        }

        /// <summary>
        /// Each detail is collapsed through the public CollapseAllDetails, so every detail grid
        /// gets its own data-update bracket. A detail is collapsed before its master row, and the
        /// first row without a detail GridControl ends the loop at that level.
        /// </summary>
        private static void collapseAllDetails(GridControl grid)
        {
            for (int i = 0; i < grid.VisibleRowCount; i++)
            {
                int containingRowHandle = grid.GetRowHandleByVisibleIndex(i);
                GridControl detailGrid = grid.GetDetail(containingRowHandle) as GridControl;
                if (detailGrid == null)
                    return;

                CollapseAllDetails(detailGrid);
                grid.CollapseMasterRow(containingRowHandle);
            }
        }
    }
}
