/*
 * Provides the docked editor for an item attribute and its list of values, implementing IView and
 * IViewConfig so a host can show, close and persist the view's layout. The constructor snapshots
 * the XAML-defined dock layout as default settings before anything is restored; on the first
 * Loaded the view model is notified and saved settings are applied over those defaults. Changes to
 * the values grid are gated by CanEditDeleteAttributeValue in three places: opening an editor, the
 * delete button and Ctrl+Delete. Cell and row validation require a positive, unique Id and a
 * non-empty Value, and Return in the Value column commits the row and opens the next one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using CommandParameter = RalnoRa.Framework.CommandParameter;
using DataObject = System.Windows.DataObject;
using DataFormats = System.Windows.DataFormats;
using DragDropEffects = System.Windows.DragDropEffects;
using RalnoRa.GC.Core;

namespace RalnoRa.GC.Views
{
    public partial class ItemAttributeView : UserControl, IView, IViewConfig
    {
        #region Variaveis

        private ItemAttributeViewModel _viewModel;
        /// <summary>
        /// Layout captured right after InitializeComponent; later passed to RestoreLayout as the
        /// fallback.
        /// </summary>
        private EntityModelSettings _defaultSettings;

        #endregion

        #region Construtor

        public ItemAttributeView(ItemAttributeViewModel viewModel)
        {
            InitializeComponent();
            // The layout is saved here, before LoadSettings ever runs, so _defaultSettings holds
            // the XAML layout as Base64 text together with the panel names and panel count.
            var memoryStream = new System.IO.MemoryStream();
            uiLayoutManager.SaveLayoutToStream(memoryStream);

            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(memoryStream.ToArray()), uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());
            _viewModel = viewModel;

            ItemAttributeValuesGrid.Loaded += this.ItemAttributeValuesGrid_Loaded;
            this.Loaded += View_Loaded;
        }
        #endregion

        #region Eventos

        private void ItemAttributeValuesGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Detached first so the column setup happens only once even if the grid loads again.
            ItemAttributeValuesGrid.Loaded -= this.ItemAttributeValuesGrid_Loaded;
            foreach (var item in ItemAttributeValuesGrid.Columns)
            {
                if (item.FieldName != "Id")
                {
                    // Every column except Id gets CommitOnValueChangedProperty set to true.
                    item.SetValue(GridColumCommitHelper.CommitOnValueChangedProperty, true);
                }
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once: the view model is told first, then the saved layout is restored in full.
            Loaded -= this.View_Loaded;
            _viewModel.OnViewLoaded();

            LoadSettings(LoadSettingsMode.All);
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public WindowTypes Type => WindowTypes.Entity;

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public void Close()
        {
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        public void Show()
        {
            _viewModel.NewEntity();
        }

        public void Show(object Entity)
        {
            // Entity must be an ItemAttribute, or the cast throws InvalidCastException.
            _viewModel.SetItemAttribute((ItemAttribute)Entity);
        }

        private void OnViewClosed()
        {
            // Nothing is raised when no handler is attached; the args carry the view model's
            // ViewId.
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        #endregion

        private void DeleteItemAttributeValue(object sender, RoutedEventArgs e)
        {
            // A row still being entered as the new-item row is simply discarded; an existing row
            // is removed through the view model only when CanEditDeleteAttributeValue allows it,
            // otherwise a warning is shown.
            if (ItemAttributeValuesGridView.FocusedRowHandle == GridControl.NewItemRowHandle)
            {
                ItemAttributeValuesGridView.CancelRowEdit();
            }
            else if (_viewModel.CanEditDeleteAttributeValue())
            {
                _viewModel.RemoveAttributeValue();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41321), Language.Translate(41367));
            }
        }

        private void ItemAttributeValuesGridView_InitNewRow(object sender, InitNewRowEventArgs e)
        {
            _viewModel.NewItemAttributeValue();
        }

        private void ItemAttributeValuesGridView_ValidateRow(object sender, GridRowValidationEventArgs e)
        {
            var itemAttributeValue = e.Row as ItemAttributeValue;
            // A null or empty Value fails the row with a critical error, so it cannot be committed
            // until a value is entered.
            if (String.IsNullOrEmpty(itemAttributeValue.Value))
            {
                e.ErrorType = DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical;
                e.SetError(Language.Translate(39468));
                e.IsValid = false;
            }
            else
            {
                e.IsValid = true;
                
            }
        }

        private void ItemAttributeValuesGridView_InvalidRowException(object sender, InvalidRowExceptionEventArgs e)
        {
            // NoAction keeps the grid from taking any action of its own on the invalid row beyond
            // the error set in ValidateRow.
            e.ExceptionMode = ExceptionMode.NoAction;
            e.Handled = true;
        }

        private void ItemAttributeValuesGridView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Delete removes the selected value directly from the collection. It goes
            // through CanEditDeleteAttributeValue the way the delete button does.
            if (e.Key == Key.Delete && Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (ItemAttributeValuesGrid.View.FocusedRowHandle == GridControl.NewItemRowHandle)
                {
                    ItemAttributeValuesGrid.View.CancelRowEdit();
                }
                else if (_viewModel.CanEditDeleteAttributeValue())
                {
                    _viewModel.ItemAttribute.Values.Remove(_viewModel.SelectedItemAttributeValue);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41321), Language.Translate(41367));
                }
            }
            else if (e.Key == Key.Return && ItemAttributeValuesGrid.View.ActiveEditor != null && ItemAttributeValuesGrid.CurrentColumn.FieldName == "Value")
            {
                // If validation passes, the row is committed, focus moves to the next row and the
                // first column's editor opens scrolled into view, so values can be typed one after
                // another; if it fails, the editor stays open. The key is marked handled either
                // way.
                this.ItemAttributeValuesGridView.ValidateEditor();
                if (!this.ItemAttributeValuesGridView.HasValidationError)
                {
                    this.ItemAttributeValuesGridView.CommitEditing();
                    this.ItemAttributeValuesGridView.MoveNextRow();
                    ItemAttributeValuesGrid.CurrentColumn = ItemAttributeValuesGrid.Columns[0];
                    this.ItemAttributeValuesGridView.ShowEditor();
                    this.ItemAttributeValuesGridView.ScrollIntoView(this.ItemAttributeValuesGridView.FocusedRowHandle);
                }
                e.Handled = true;
            }
        }

        private void ValidateAttributeId(object sender, GridCellValidationEventArgs e)
        {
            if (e.Column.FieldName == "Id")
            {
                if (e.Value == null)
                {
                    // A null Id on the row with handle -2147483647 is accepted and that row's edit
                    // is cancelled, so leaving it empty discards it; on any other row a null Id is
                    // an error.
                    if (ItemAttributeValuesGrid.View.FocusedRowHandle == -2147483647)
                    {
                        e.IsValid = true;
                        ItemAttributeValuesGrid.View.CancelRowEdit();
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorContent = Language.Translate(41368);
                    }
                }
                else
                {
                    var id = (int) e.Value;
                    // Example: with values of Id 1 and 2, entering 2 on the row at handle
                    // -2147483647 finds the item with Id 2, which is not that row, and fails as a
                    // duplicate; on any other focused row any match fails. Entering 0 or a
                    // negative number fails with a separate message.
                    if (id > 0)
                    {
                        var ItemAttributeValue = this._viewModel.ItemAttribute.Values.FirstOrDefault(x => x.Id == id);
                        if (ItemAttributeValue != null && (ItemAttributeValuesGrid.View.FocusedRowHandle != -2147483647 || ItemAttributeValue != ItemAttributeValuesGrid.GetRow(-2147483647)))
                        {
                            e.IsValid = false;
                            e.ErrorContent = Language.Translate(41369);
                        }
                    }
                    else
                    {
                        e.IsValid = false;
                        e.ErrorContent = Language.Translate(41370);
                    }
                }
            }
        }

        private void ItemAttributeValuesGridView_ShownEditor(object sender, EditorEventArgs e)
        {
            // When an editor opens on handle -2147483647 before any row object exists there, the
            // row is created first, the value from the event is put back into the editor and the
            // event is marked handled.
            if (e.RowHandle == -2147483647 && ItemAttributeValuesGrid.GetRow(-2147483647) == null)
            {
                this.ItemAttributeValuesGridView.AddNewRow(false);
                e.Editor.EditValue = e.Value;
                e.Handled = true;
            }
        }

        private void ItemAttributeOrderUpClick(object sender, RoutedEventArgs e)
        {
            // Ordering is done entirely by the view model.
            _viewModel.ItemAttributeOrderUp();
        }

        private void ItemAttributeOrderDownClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ItemAttributeOrderDown();
        }

        /// <summary>
        /// The IViewConfig members below return this control and its layout objects;
        /// AllowIncludeReports is always true.
        /// </summary>
        public IView Iview { get { return this; } }

        public object RootGroup { get { return uiRootGroup; } }

        public object ExtraFieldsPanel { get { return uiLayoutManager.GetItem(Utils.Utils.ExtraFieldsPanelName); } }

        public object DockLayoutManager { get { return uiLayoutManager; } }

        public bool AllowIncludeReports { get { return true; } }

        public ViewModelBase ViewModelBase { get { return _viewModel; } }

        public EntityModelSettings DefaultSettings { get { return _defaultSettings; } }

        public void SaveSettings()
        {
            // The layout is serialized to Base64 and handed with the view model to
            // SaveViewSettings; any exception is caught and discarded, so callers never see a
            // failure.
            try
            {
                var memoryStream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(memoryStream);
                Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(memoryStream.ToArray()));
            }
            catch (Exception) { }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // RestoreLayout receives _defaultSettings as well; exceptions are discarded here
                // too.
                Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception) { }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        public bool UseViewId => false;        

        private void ItemAttributeValuesGridView_OnShowingEditor(object sender, ShowingEditorEventArgs e)
        {
            bool canChange;
            // Here cancel only means the checks below are skipped: with no selected value, or a
            // column other than Id or Value, the editor opens freely.
            bool cancel = _viewModel.SelectedItemAttributeValue == null || !(e.Column.FieldName == "Id" || e.Column.FieldName == "Value");
            if(!cancel)
            {
                canChange = _viewModel.CanEditDeleteAttributeValue();
                // With a selected value in the Id or Value column, the editor opens only when
                // CanEditDeleteAttributeValue returns true; otherwise it is blocked and a warning
                // is shown.
                e.Cancel = !canChange;
                if (!canChange)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41321), Language.Translate(41367));
                }
            }
            else
                e.Cancel = false;

        }
    }
}
