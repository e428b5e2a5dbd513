/*
 * Backs a wizard slide where the user spreads an extra cost over the lines of a sales document,
 * with a DistributeCostsDetailsObject as both the data context and the slide's Result. The apply
 * button has that object recompute every line's extra cost and then reloads the grid. Cell edits
 * are committed as soon as they change, so the totals stay current. Return and Tab keep the cursor
 * in the ExtraCost column. Going forward depends on the object's IsValid check, which shows a
 * message or asks for confirmation; going back is always allowed.
 */
namespace RalnoRa.GC.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using DevExpress.Data;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpf.Core;
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Grid;
    using RalnoRa.Entities;
    using RalnoRa.GC.Utils;
    using static RalnoRa.Utils.Localization;
    using Key = System.Windows.Input.Key;
    using RalnoRa.GC.Views.Wizard;
    /// <summary>
    /// Interaction logic for DistributeCostsDetails.xaml
    /// </summary>
    public partial class DistributeCostsDetails : UserControl, IWizardSlide
    {
        #region Members
        private string _keyId = "";
        private DistributeCostsDetailsObject _dataContext;

        #endregion
        #region Constructor

        public DistributeCostsDetails(string keyId, DistributeCostsDetailsObject dataContext)
        {
            _keyId = keyId;
            // The data context is assigned before InitializeComponent, so the XAML bindings find
            // the object as soon as the markup loads.
            DataContext = _dataContext = dataContext;
            InitializeComponent();
        }

        #endregion

        #region IWizardSlide Members

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public object Result
        {
            get { return _dataContext; }
        }

        public string NextButtonText
        {
            get { return Language.Translate(40451); }
        }

        public System.Collections.Generic.List<Button> ExtraButtons
        {
            // Returns null rather than a list, so this slide adds no buttons of its own.
            get { return null; }
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public bool CanNavigateNextSlide()
        {
            // This is more than a plain check: IsValid can open an alert or a yes/no question, so
            // each call may show a dialog.
            return _dataContext.IsValid();
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public void SlideLoaded()
        {

        }

        public void SlideUnLoaded()
        {

        }

        #endregion

        #region GridControl and TableView events
        #region GridControl Buttons
        private void btApplyOption_Click(object sender, RoutedEventArgs e)
        {
            // Any cell still being edited is discarded first, so a half-typed value is not kept in
            // place of the freshly computed amounts.
            GridDetails.View.CancelRowEdit();
            _dataContext.ApplyDistributeCostsOption();
            // The amounts are changed on the line objects themselves, so the grid reloads its rows
            // to show them.
            GridDetails.RefreshData();
        }
        #endregion

        #region GridControl
        private void GridDetails_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the right-button release as handled stops it from reaching the grid's own
            // right-click handling.
            e.Handled = true;
        }

        private void GridDetails_CustomSummary(object sender, CustomSummaryEventArgs e)
        {
            // For the TotalNetAmount column, the custom summary shows a translated text with a
            // trailing space instead of a computed number. Other summary items are left as they
            // are.
            if (((GridSummaryItem)e.Item).FieldName == "TotalNetAmount")
                e.TotalValue = Language.Translate(40438) + " ";
        }
        #endregion

        #region TableView
        private void DetailsTV_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Committing right away writes the new value to the line, so the total summary
            // recalculated next already includes it.
            GridDetails.View.CommitEditing();
            GridDetails.UpdateTotalSummary();
        }

        private void DetailsTV_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return || e.Key == Key.Tab)
            {
                // From any other column, Return or Tab jumps to ExtraCost on the same row. From
                // ExtraCost itself, it moves down one row and stays in ExtraCost. In both cases
                // the key is consumed, so Tab never moves focus out of the grid.
                if(GridDetails.CurrentColumn.FieldName != "ExtraCost")
                {
                    GridDetails.CurrentColumn = GridDetails.Columns["ExtraCost"];
                    GridDetails.View.ShowEditor();
                    e.Handled = true;
                }
                else
                {
                    GridDetails.View.MoveNextRow();
                    GridDetails.CurrentColumn = GridDetails.Columns["ExtraCost"];
                    GridDetails.View.ShowEditor();
                    e.Handled = true;
                }
            }
        }

        private void DetailsTV_ShownEditor(object sender, EditorEventArgs e)
        {
            // If the editor is still not active, it is opened again. Its whole text is then
            // selected, so typing replaces the old amount.
            if (GridDetails.View.ActiveEditor == null)
                GridDetails.View.ShowEditor();

            e.Handled = true;
            e.Editor.SelectAll();
        }

        #endregion
        #endregion
    }
}
