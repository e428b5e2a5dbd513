/*
 * Lets the user define extra fields for the grid behind the passed-in view, each with a name, an
 * expression and a set of user groups. The data lives in DynamicGridFieldsViewModel, which is the
 * DataContext. The window handles buttons, focus and the animations of the permissions panel, and
 * asks the view model to save, create or delete fields. Expressions are edited with the grid's own
 * expression editor, attached either to a real column of that grid or to a temporary hidden one.
 * Group checkboxes add and remove entries in the view model's SelectedGroups, and the checklist is
 * refreshed whenever the view model reports a new GroupsList.
 */
using DevExpress.Data;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Editors.ExpressionEditor;
using DevExpress.Xpf.Editors.ExpressionEditor.Native;
using DevExpress.Xpf.Grid;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DynamicGridFieldsView.xaml
    /// </summary>
    public partial class DynamicGridFieldsView : DXWindow
    {
        /// <summary>
        /// Grid view the fields belong to; its DataControl supplies the columns the expression
        /// editor works against.
        /// </summary>
        DataViewBase _dataViewBase;
        DynamicGridFieldsViewModel _viewModel;
        /// <summary>
        /// The XAML must define the resources NavigationFramePermissions and
        /// NavigationFramePermissionsUndo, since the as casts in the constructor leave these fields
        /// null otherwise.
        /// </summary>
        private Storyboard NavigationFramePermissionsRun;
        private Storyboard NavigationFramePermissionsUndoRun;
        public DynamicGridFieldsView(System.Collections.ObjectModel.ObservableCollection<Column> modelColumns, DataViewBase dataViewBase, Type entityType, string guid = "")
        {
            DXToolWindowStyle dxToolWindow = new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/table_field_new.png",
                IconPathType = UriKind.Absolute
            };
            DXToolWindow cp = new DXToolWindow(this, dxToolWindow);
            InitializeComponent();
            this._dataViewBase = dataViewBase;
            // The view model is built from the grid's columns, the entity type and the optional
            // guid, and becomes the DataContext that the XAML bindings read.
            this._viewModel = new DynamicGridFieldsViewModel(modelColumns, entityType, guid);
            this.DataContext = _viewModel;
            NavigationFramePermissionsRun = this.Resources["NavigationFramePermissions"] as Storyboard;
            NavigationFramePermissionsUndoRun = this.Resources["NavigationFramePermissionsUndo"] as Storyboard;
        
            // Of the view model's property changes, only GroupsList is acted on, by refreshing the
            // group checklist.
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            uiFieldName.Focus();
        }

        private void ShowExpressionEditor()
        {
            // The field name must pass validation first because it becomes the column's FieldName
            // and part of its Name.
            if (!uiFieldName.HasValidationError)
            {
                DevExpress.Xpf.Grid.GridColumn col;
                bool removeCol = false;

                // Only a GridControl has the Columns collection needed here; for any other data
                // control the editor is not shown.
                GridControl gridControl = _dataViewBase.DataControl as GridControl;
                if (gridControl == null)
                    return;

                // If the grid already has a column with this field name, the editor works on that
                // column and leaves it in the grid afterwards.
                col = gridControl.Columns.FirstOrDefault(x => x.FieldName == _viewModel.FieldName);
                if (col == null)
                {
                    // Otherwise a hidden unbound column is added just for the editor and seeded
                    // with the current expression; for field name "Total" it is named
                    // "field_Total". removeCol marks it for removal when the editor closes.
                    col = new DevExpress.Xpf.Grid.GridColumn();
                    col.Name = "field_" + _viewModel.FieldName.Trim();
                    col.FieldName = _viewModel.FieldName;
                    col.UnboundExpression = _viewModel.FieldExpression;
                    col.UnboundType = UnboundColumnType.String;
                    col.AllowUnboundExpressionEditor = true;
                    col.Visible = false;

                    removeCol = true;
                    gridControl.Columns.Add(col);
                }

                // The editor works on the column's unbound expression; the chosen text is read
                // back from editor.Expression in the close callback.
                ExpressionEditorControl editor = new ExpressionEditorControl(col);
                // Runs when the editor closes: the expression is copied back only on OK, the
                // temporary column is removed in every case, and this window is enabled again.
                DialogClosedDelegate dialogClosed = (dialogResult) =>
                    {
                        if (dialogResult == true)
                            _viewModel.FieldExpression = editor.Expression;
                        if (removeCol)
                            (_dataViewBase.DataControl as GridControl).Columns.Remove(col);
                        // The window stayed open, only disabled, so re-enabling it brings it back
                        // with its state intact.
                        this.IsEnabled = true;
                        this.Activate();
                    };

                // The helper shows the editor over the grid control and reports the result through
                // dialogClosed, so the code below runs while the editor is still open.
                ExpressionEditorHelper.ShowExpressionEditor(editor, _dataViewBase.DataControl, dialogClosed);
                // Disabling instead of hiding keeps the caller's modal wait on this dialog intact
                // while the editor is open.
                this.IsEnabled = false;
            }
            else
            {
                // A name with a validation error only produces a warning; no column is created.
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41308), RalnoRa.Utils.Localization.Language.Translate(41309));
            }
        }
        //Gestione eventi

        #region Event

        private void btSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // CanSave reports through error why saving is refused; that text is shown as a
                // warning and the save stops.
                string error = string.Empty;
                if (!_viewModel.CanSave(out error))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41308), error);
                    return;
                }
                // After a successful save, focus returns to the name box for the next field; any
                // exception from saving is shown as a warning and the window stays open.
                if (_viewModel.SaveField())
                {
                    uiFieldName.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(41308), ex.Message);
            }
        }

        private void btExit_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and returns true to the ShowDialog caller.
            this.DialogResult = true;
        }

        private void uiNewBt_Click(object sender, RoutedEventArgs e)
        {
            // After NewField resets the form, the checklist items are refreshed from the view
            // model.
            _viewModel.NewField();
            GroupsCheck.Items.Refresh();
            uiFieldName.Focus();
        }

        private void uiDeleteField_Click(object sender, RoutedEventArgs e)
        {
            // Each delete button carries its field configuration in Tag; a null Tag, or one of
            // another type, is ignored.
            ImageButton imgBtn = (ImageButton)sender;
            if (imgBtn.Tag != null && imgBtn.Tag is DynamicGridFieldConfiguration)
            {
                _viewModel.Delete(imgBtn.Tag as DynamicGridFieldConfiguration);
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control.
            if (e.Key == Key.Return || e.Key == Key.Return)
            {
                RalnoRa.GC.Utils.Utils.FocusNext();
            }
        }

        private void uiExpressionEdit_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Any key pressed in the expression box opens the editor; e.Handled is not set, so the
            // key still reaches the box.
            ShowExpressionEditor();
        }

        private void uiExpressionEdit_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            ShowExpressionEditor();
        }
		#endregion

        #region gestione permessi

		private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)sender;
            // Each checkbox's Tag must hold its UserGroupBE, or the cast throws.
            _viewModel.SelectedGroups.Add((UserGroupBE)cb.Tag);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = (System.Windows.Controls.CheckBox)sender;
            _viewModel.SelectedGroups.Remove((UserGroupBE)cb.Tag);
        }

        private void permissionGroupRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The add-groups button is visible only while the group permission option is checked.
            buttonAddGroups.Visibility = Visibility.Visible;
        }

        private void permissionGroupRadioButton_Unchecked(object sender, RoutedEventArgs e)
        {
            buttonAddGroups.Visibility = Visibility.Collapsed;
        }

        private void buttonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            // Plays the storyboard that shows the group selection panel.
            NavigationFramePermissionsRun.Begin();
        }

        private void btCancelPermissions_Click(object sender, RoutedEventArgs e)
        {
            // Cancel drops every selected group, refreshes the checklist and hides the panel.
            _viewModel.SelectedGroups.Clear();
            GroupsCheck.Items.Refresh();
            NavigationFramePermissionsUndoRun.Begin();
        }

        private void btsavePermissions_Click(object sender, RoutedEventArgs e)
        {
            // Confirming needs at least one selected group; the selection is kept in
            // SelectedGroups and only the panel is hidden.
            if (_viewModel.SelectedGroups == null || _viewModel.SelectedGroups.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(36298), RalnoRa.Utils.Localization.Language.Translate(36304));
                return;
            }
            NavigationFramePermissionsUndoRun.Begin();
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            try
            {
                // When the view model reports a new GroupsList, the checklist items are refreshed
                // to show it.
                if (e.PropertyName == "GroupsList")
                {
                    GroupsCheck.Items.Refresh();
                }
            }
            catch (Exception)
            {

            }
        }

        #endregion 
    }
}
