/*
 * Backs a dialog for editing the view-model's list of barcode masks in a grid, where keyboard and
 * mouse handlers add, find and remove masks directly in that shared collection. A double click or
 * Return on an empty MaskId cell creates a mask with the next free id. Return on a MaskId that
 * already exists jumps to that mask instead of adding a second one. Ctrl+Delete removes the
 * selected mask. After each change the grid is refreshed and focus moves to the mask's MaskOrder
 * column, so the collection and the grid stay in step.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BarcodeMaskView.xaml
    /// </summary>
    public partial class BarcodeMaskView : DevExpress.Xpf.Core.DXWindow
    {
        #region Fields

        private XConfigViewModel _viewModel = null;

        #endregion
        public BarcodeMaskView(XConfigViewModel viewModel)
        {
            // The tool-window helper is given this window and an icon style and is not kept
            // afterwards.
            new DXToolWindow(this,
                    new DXToolWindowStyle()
                    {
                        IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/barcode.png",
                        IconPathType = UriKind.Absolute
                    });
            this.InitializeComponent();
            this._viewModel = viewModel;
            this.DataContext = this._viewModel;
            // Keeps the dialog above other windows while masks are being edited.
            this.Topmost = true;
        }

        #region Events
        private void OkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
        private void NewLineMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            //insert new barcode mask inside grid
            if (((DevExpress.Xpf.Grid.GridColumn)this.BarcodeMaskGrid.CurrentColumn).FieldName == "MaskId")
            {
                // Only an empty MaskId editor creates a new mask, so double-clicking a filled id
                // does not add a row.
                if (this.BarcodeMaskGrid.View.ActiveEditor.EditValue == null)
                {
                    InsertNewBarcodeMask();
                }
            }
        }

        private void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Delete Barcode Mask in Grid
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                // On the grid's new-item row there is no stored mask to remove, so the pending
                // edit is cancelled instead.
                if (this.BarcodeMaskGrid.View.FocusedRowHandle == DevExpress.Xpf.Grid.GridControl.NewItemRowHandle)
                {
                    this.BarcodeMaskGrid.View.CancelRowEdit();
                    return;
                }

                // Removing from the view-model collection, not just the grid, is what deletes the
                // mask; the refresh then redraws the grid from that collection.
                BarcodeMaskBE deleteBarCode = (BarcodeMaskBE)this.BarcodeMaskGrid.SelectedItem;
                this._viewModel.BarcodeMasks.Remove(deleteBarCode);
                this.BarcodeMaskGrid.RefreshData();
                return;
            }

            if (e.Key == Key.Return && this.BarcodeMaskGrid.View.ActiveEditor != null)
            {
                ObservableCollection<Framework.Column> columns = _viewModel.BarcodeMasksColumns;
                DevExpress.Xpf.Grid.GridColumn currentColumn = (DevExpress.Xpf.Grid.GridColumn)this.BarcodeMaskGrid.CurrentColumn;
                if (currentColumn.FieldName == "MaskId")
                {
                    // Check if Cell is with value equal than another row
                    object CurrentValue = BarcodeMaskGrid.View.ActiveEditor.EditValue;
                    int value = 0;
                    // Text that does not parse leaves value at 0: "7" gives 7, "abc" gives 0.
                    int.TryParse((string)CurrentValue, out value);

                    // Finds an existing mask that already uses the typed id, so a repeated id
                    // never produces a second row.
                    BarcodeMaskBE NewValue = _viewModel.BarcodeMasks.SingleOrDefault(x => x.MaskId == value);

                    if (CurrentValue == null)
                    {
                        // An empty id with no selected mask adds a mask with a generated id; an
                        // empty id on a selected mask removes that mask.
                        if (_viewModel.SelectedBarcodeMask == null)
                        {
                            InsertNewBarcodeMask();
                        }
                        else
                        {
                            _viewModel.BarcodeMasks.Remove(_viewModel.SelectedBarcodeMask);
                            this.BarcodeMaskGrid.RefreshData();
                        }

                        e.Handled = true;
                    }
                    else if (NewValue != null)
                    {
                        // Moves to the existing mask's MaskOrder cell instead of adding a
                        // duplicate.
                        this.BarcodeMaskGrid.CurrentItem = NewValue;
                        this.BarcodeMaskGrid.CurrentColumn = this.BarcodeMaskGrid.Columns["MaskOrder"];
                        this.BarcodeMaskGrid.Focus();
                        e.Handled = true;
                    }
                    else
                    {
                        if (_viewModel.SelectedBarcodeMask == null)
                        {

                            // A new id typed while no mask is selected becomes a new mask with
                            // that id; e stays unhandled, so the code below still moves on to the
                            // next column.
                            InsertNewBarcodeMask(new BarcodeMaskBE() { MaskId = value });
                        }
                    }
                }
                if (!e.Handled)
                {
                    // Unless a branch above already handled the key, Return moves to the next
                    // editable column taken from the view-model's column list.
                    Column nextColumn = columns.GetNextEditableColumn(currentColumn.FieldName);
                    DevExpress.Xpf.Grid.TableView tableView = (DevExpress.Xpf.Grid.TableView)this.BarcodeMaskGrid.View;
                    if (nextColumn == null)
                    {
                        // On the last editable column, the value is validated first, and the caret
                        // stays in a cell that fails validation.
                        this.BarcodeMaskGrid.View.ValidateEditor();
                        if (this.BarcodeMaskGrid.View.ActiveEditor.HasValidationError)
                        {
                            e.Handled = true;
                            return;
                        }

                        // If a next column is found this time, the edit is committed and a new row
                        // is started with its editor open on that column; otherwise the editor is
                        // reopened on the current column.
                        nextColumn = columns.GetNextEditableColumn(currentColumn.FieldName);
                        if (nextColumn != null)
                        {
                            tableView.CommitEditing();
                            tableView.AddNewRow();

                            this.BarcodeMaskGrid.CurrentColumn = this.BarcodeMaskGrid.Columns[nextColumn.FieldName];
                            tableView.ShowEditor();
                            e.Handled = true;
                            return;
                        }

                        this.BarcodeMaskGrid.CurrentColumn = currentColumn;
                        tableView.ShowEditor();
                        e.Handled = true;
                        return;
                    }

                    this.BarcodeMaskGrid.CurrentColumn = this.BarcodeMaskGrid.Columns[nextColumn.FieldName];
                    this.BarcodeMaskGrid.Focus();
                    // The edit is committed after the column has moved, so the value typed into
                    // the previous cell is saved.
                    tableView.CommitEditing();
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Takes the largest mask id plus one, so ids do not depend on list order:
        /// with ids 5 then 2 the result is 6.
        /// </summary>
        private int GenNewMaskId()
        {
            // Max throws on an empty sequence, so an empty list starts the ids at 1.
            if (_viewModel.BarcodeMasks.Count() > 0)
            {
                return this._viewModel.BarcodeMasks.Max(x => x.MaskId) + 1;
            } else
            {
                return 1;
            }
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Return moves keyboard focus to the next element in tab order, the same as Tab.
            if (e.Key == Key.Return)
            {
                this.FocusNext();
            }
        }

        void FocusNext()
        {
            TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
            UIElement elementWithFocus = Keyboard.FocusedElement as UIElement;
            if (elementWithFocus != null) elementWithFocus.MoveFocus(request);
        }

        private void InsertNewBarcodeMask(BarcodeMaskBE newBarCodeMask = null)
        {
            if (newBarCodeMask == null)
            {
                // Without an argument, the new mask gets the next id and starts inactive.
                newBarCodeMask = new BarcodeMaskBE() { MaskId = GenNewMaskId(), Active = false };
            }
            this._viewModel.BarcodeMasks.Add(newBarCodeMask);
            this.BarcodeMaskGrid.RefreshData();
            // The new mask becomes the current row and its MaskOrder cell takes focus, ready for
            // input.
            this.BarcodeMaskGrid.CurrentItem = newBarCodeMask;
            this.BarcodeMaskGrid.CurrentColumn = this.BarcodeMaskGrid.Columns["MaskOrder"];
            this.BarcodeMaskGrid.Focus();
        }

        #endregion

    }
}
