/*
 * Shows the view model's ledger movements in a DevExpress grid and answers the view model's
 * requests by acting on that grid: focusing it, opening quick-filter, filter-manager and
 * column-sort dialogs, returning the visible rows, and applying a filter string. Three combo boxes
 * and the grid's filter criteria are kept in step both ways. A combo change rebuilds the grid
 * filter, and a grid filter change moves the combos to the matching entries. The filtertoCombo
 * flag is raised during the second direction so the resulting combo events do not rebuild the
 * filter again.
 */
using DevExpress.Data;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    public partial class ExpenseAndRevenueProcessingView : UserControl, IView<ExpenseAndRevenueProcessingViewModel>
    {
        /// <summary>
        /// Set once in the constructor and read by every handler, so each request is answered
        /// against this one view model.
        /// </summary>
        private ExpenseAndRevenueProcessingViewModel _viewModel;

        public ExpenseAndRevenueProcessingView(ExpenseAndRevenueProcessingViewModel ViewModel)
        {
            InitializeComponent();

            this._viewModel = ViewModel;
            // Attached before DataContext and Loaded so a focus request raised while the view is
            // still being set up already reaches the grid.
            this._viewModel.RequestGridFocus += RequestGridFocus;

            this.DataContext = this._viewModel;

            this._viewModel.QuickFilterRequest += QuickFilterRequest;
            this._viewModel.ManageFiltersRequest += ManageFiltersRequest;
            this._viewModel.SortColumnsRequest += SortColumnsRequest;
            this._viewModel.GetVisibleRowsRequest += GetVisibleRowsRequest;
            this._viewModel.RequestGridFilterStringToCriteria += RequestGridFilterStringToCriteria;


            this.Loaded += View_Loaded;
        }

        /// <summary>
        /// Runs only when the garbage collector reclaims the view. The null check covers a
        /// constructor that threw, for example in InitializeComponent, before the view model was
        /// assigned.
        /// </summary>
        ~ExpenseAndRevenueProcessingView()
        {
            if (_viewModel == null)
            {
                return;
            }
            this._viewModel.QuickFilterRequest -= QuickFilterRequest;
            this._viewModel.ManageFiltersRequest -= ManageFiltersRequest;
            this._viewModel.SortColumnsRequest -= SortColumnsRequest;
            this._viewModel.GetVisibleRowsRequest -= GetVisibleRowsRequest;
            this._viewModel.RequestGridFilterStringToCriteria -= RequestGridFilterStringToCriteria;
        }

        /// <summary>
        /// Hands back the view model's entries that are currently visible. With zero visible rows
        /// the result is an empty list. Otherwise each value from 0 to VisibleRowCount - 1 is used
        /// as a row handle and matched with == against MovementList, so rows not found in the list
        /// are skipped. Example: 10 movements with a filter leaving 3 visible gives handles 0, 1, 2
        /// and up to 3 entries.
        /// </summary>
        void GetVisibleRowsRequest(object sender, GetVisibleRows e)
        {
            var elements = new List<BusinessAccountLedgerBE>();
            if (this.GridLedgerDocuments.VisibleRowCount > 0)
            {
                // When every movement is visible, the view model's own list instance is returned
                // without scanning. Callers then receive that list itself, not a copy.
                if(this.GridLedgerDocuments.VisibleRowCount == this._viewModel.MovementList.Count)
                    elements = this._viewModel.MovementList;
                else
                {
                    for (int rowHandle = 0; rowHandle < GridLedgerDocuments.VisibleRowCount; rowHandle++)
                    {
                        BusinessAccountLedgerBE grid_ba = GridLedgerDocuments.GetRow(rowHandle) as BusinessAccountLedgerBE;
                        BusinessAccountLedgerBE ba = this._viewModel.MovementList.Find(x => x == grid_ba);
                        if (ba != null)
                            elements.Add(ba);
                    }
                }
            }

            e.VisibleBusinessAccountLedgers = elements;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing first limits OnViewLoaded to the first Loaded, since WPF raises Loaded
            // again each time the control re-enters the visual tree.
            this.Loaded -= this.View_Loaded;
            this._viewModel.OnViewLoaded();
        }

        public ExpenseAndRevenueProcessingViewModel ViewModel { get { return this._viewModel; } }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon { get { return this.MainRibbon; } }
        public string ViewId { get { return this._viewModel.ViewId; } }
        public void Show() { }
        public void Show(object Entity) { }

        public void Close()
        {
            // The cast throws when the parent is not a DocumentPanel. The exception is swallowed
            // so the view model and ViewClosed listeners are still notified.
            try
            {
                ((DevExpress.Xpf.Docking.DocumentPanel)this.Parent).Closed = true;
            }
            catch (Exception) { }

            // The view model is told first, then external ViewClosed subscribers.
            this._viewModel.OnViewClosed();
            this.OnViewClosed();
        }

        /// <summary>
        /// The null check skips raising when nobody is subscribed. Listeners get the view model's
        /// ViewId to identify which view closed.
        /// </summary>
        private void OnViewClosed()
        {
            if (this.ViewClosed != null)
            {
                var evArgs = new ViewClosedEventArgs(this._viewModel.ViewId);
                this.ViewClosed(this, evArgs);
            }
        }

        public WindowTypes Type { get { return WindowTypes.Sale; } }

        ViewModelBase IView.ViewModel { get { return this._viewModel; } }


        public void RequestGridFocus(object sender, RequestEventArgsViewModel e)
        {
            this.GridLedgerDocuments.Focus();
        }

        /// <summary>
        /// The dialog receives the grid itself and the model type, so it changes the grid's filter
        /// directly rather than going through the view model.
        /// </summary>
        private void QuickFilterRequest(object sender, EventArgs e)
        {
            //Provide current grid to fastfilter
            FastFilterView fv = new FastFilterView(this.GridLedgerDocuments, this._viewModel.ModelType);
            fv.ShowDialog();
        }

        private void ManageFiltersRequest(object sender, EventArgs e)
        {
            FilterManagerView fmv = new FilterManagerView(this._viewModel);
            fmv.ShowDialog();
        }

        private void SortColumnsRequest(object sender, EventArgs e)
        {
            SortColumnsView scv = new SortColumnsView(this.GridLedgerDocuments, "", null);
            scv.ShowDialog();
        }

        /// <summary>
        /// Pushes the grid's filter back into the combos. Only two shapes are handled: a
        /// GroupOperator, whose binary operands are each examined, or a lone BinaryOperator; any
        /// other criteria leaves the combos untouched. Each binary operand must have a property on
        /// the left and a value on the right, because the casts rely on that.
        /// </summary>
        private void GridLedgerDocuments_FilterChanged(object sender, RoutedEventArgs e)
        {
            //Filter Changed

            CriteriaOperator filter = this.GridLedgerDocuments.FilterCriteria;

            if (filter is GroupOperator)
            {
                foreach (CriteriaOperator operand in ((GroupOperator)filter).Operands)
                {
                    if (operand is BinaryOperator)
                    {
                        BinaryOperator binaryOp = (BinaryOperator)operand;

                        if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "BusinessAccountId")
                        {
                            int BA_id;
                            // A value that does not parse leaves the id at 0, so the lookup then
                            // searches for an entity with Id 0.
                            int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(),out BA_id);

                            BusinessAccount baSelected = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == BA_id);
                            // With the flag raised, the combo's EditValueChanged reaches
                            // ComboFilterValueChanged, which skips the rebuild. Example: a grid
                            // filter [BusinessAccountId] = 7 moves the business account combo to
                            // account 7 and leaves the filter as it is.
                            filtertoCombo = true;
                            this.BusinessAccountComboBox.SelectedIndex = this._viewModel.BusinessAccounts.IndexOf(baSelected);
                            filtertoCombo = false;
                        }

                        if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "AccountHeadingId")
                        {
                            int AH_id;
                            int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(), out AH_id);

                            AccountHeadingBE aSelected = GlobalVars.GlobalListAccountHeading.FirstOrDefault(x => x.Id == AH_id);
                            filtertoCombo = true;
                            this.AccountHeadingComboBox.SelectedIndex = this._viewModel.AccountHeadings.IndexOf(aSelected);
                            filtertoCombo = false;
                        }

                        if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "AccountCategoryId")
                        {
                            int AC_id;
                            int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(), out AC_id);

                            AccountCategoriesBE acSelected = GlobalVars.GlobalListAccountCategories.FirstOrDefault(x => x.Id == AC_id);
                            filtertoCombo = true;
                            this.AccountCategoryComboBox.SelectedIndex = this._viewModel.AccountCategories.IndexOf(acSelected);
                            filtertoCombo = false;
                        }
                    }
                }
            }
            else if (filter is BinaryOperator)
            {
                // Same three property checks as the group branch, applied to the single condition.
                BinaryOperator binaryOp = (BinaryOperator)filter;

                if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "BusinessAccountId")
                {
                    int BA_id;
                    int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(), out BA_id);

                    BusinessAccount baSelected = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id == BA_id);
                    filtertoCombo = true;
                    this.BusinessAccountComboBox.SelectedIndex = this._viewModel.BusinessAccounts.IndexOf(baSelected);
                    filtertoCombo = false;
                }

                if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "AccountHeadingId")
                {
                    int AH_id;
                    int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(), out AH_id);

                    AccountHeadingBE aSelected = GlobalVars.GlobalListAccountHeading.FirstOrDefault(x => x.Id == AH_id);
                    filtertoCombo = true;
                    this.AccountHeadingComboBox.SelectedIndex = this._viewModel.AccountHeadings.IndexOf(aSelected);
                    filtertoCombo = false;
                }

                if (((OperandProperty)binaryOp.LeftOperand).PropertyName == "AccountCategoryId")
                {
                    int AC_id;
                    int.TryParse(((OperandValue)binaryOp.RightOperand).Value.ToString(), out AC_id);

                    AccountCategoriesBE acSelected = GlobalVars.GlobalListAccountCategories.FirstOrDefault(x => x.Id == AC_id);
                    filtertoCombo = true;
                    this.AccountCategoryComboBox.SelectedIndex = this._viewModel.AccountCategories.IndexOf(acSelected);
                    filtertoCombo = false;
                }
            }

        }

        /// <summary>
        /// All three combos funnel into one rebuild, so the resulting filter always reflects all
        /// three selections together.
        /// </summary>
        private void BusinessAccountComboBox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ComboFilterValueChanged();
        }

        private void AccountHeadingComboBox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ComboFilterValueChanged();
        }


        private void AccountCategoryComboBox_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            ComboFilterValueChanged();
        }

        /// <summary>
        /// True only while FilterChanged sets a combo's SelectedIndex. ComboFilterValueChanged
        /// resets it afterwards.
        /// </summary>
        bool filtertoCombo = false;

        /// <summary>
        /// Rebuilds the grid filter from the combos while keeping conditions on other columns.
        /// Existing operands are collected first; for a group this is the group's own Operands
        /// collection. Conditions on the three combo properties are removed, one equality is added
        /// per combo whose SelectedIndex is above 0, and the rest is wrapped in a new
        /// GroupOperator. Example: a condition on another column plus [BusinessAccountId] = 7, with
        /// the account combo back at index 0 and heading 3 chosen, gives that other condition AND
        /// [AccountHeadingId] = 3.
        /// </summary>
        private void ComboFilterValueChanged()
        {
            if (!this.filtertoCombo)
            {
                GroupOperator filter;
                CriteriaOperatorCollection operands = new CriteriaOperatorCollection();

                // Criteria that are neither a group nor a binary operator leave the collection
                // empty, so such a filter is dropped by the rebuild.
                if (this.GridLedgerDocuments.FilterCriteria is GroupOperator)
                {
                    filter = (GroupOperator)this.GridLedgerDocuments.FilterCriteria;
                    operands = filter.Operands;
                }
                else if (this.GridLedgerDocuments.FilterCriteria is BinaryOperator)
                    operands.Add(this.GridLedgerDocuments.FilterCriteria);

                if (operands.Count > 0)
                {
                    // Iterating a ToList copy allows removing from the collection inside the loop;
                    // removing from the list being enumerated would throw.
                    foreach (CriteriaOperator operand in operands.ToList())
                        if (operand is BinaryOperator)
                        {
                            switch (((OperandProperty)((BinaryOperator)operand).LeftOperand).PropertyName)
                            {
                                case "BusinessAccountId":
                                    operands.Remove(operand);
                                    break;
                                case "AccountHeadingId":
                                    operands.Remove(operand);
                                    break;
                                case "AccountCategoryId":
                                    operands.Remove(operand);
                                    break;
                            }
                        }
                }

                // Index 0 counts as no selection. EditValue is cast to int, so each combo's value
                // must be an integer id.
                if (this.BusinessAccountComboBox.SelectedIndex > 0)
                    operands.Add(new BinaryOperator("BusinessAccountId", (int)this.BusinessAccountComboBox.EditValue));

                if (this.AccountHeadingComboBox.SelectedIndex > 0)
                    operands.Add(new BinaryOperator("AccountHeadingId", (int)this.AccountHeadingComboBox.EditValue));

                if (this.AccountCategoryComboBox.SelectedIndex > 0)
                    operands.Add(new BinaryOperator("AccountCategoryId", (int)this.AccountCategoryComboBox.EditValue));

                if (operands.Count > 0)
                {
                    CriteriaOperator[] o = new CriteriaOperator[operands.Count];
                    int i = 0;

                    // Copies the operands into an array because GroupOperator is built from an
                    // operand array.
                    foreach (CriteriaOperator operand in operands.ToList())
                        o[i++] = operand;

                    filter = new GroupOperator(o);

                    this.GridLedgerDocuments.FilterCriteria = filter;
                }
                else
                    this.GridLedgerDocuments.FilterCriteria = null;

            }
            this.filtertoCombo = false;
        }

        /// <summary>
        /// TryParse yields null for text it cannot parse, so an invalid GridFilter string clears
        /// the grid filter instead of throwing.
        /// </summary>
        private void RequestGridFilterStringToCriteria(object sender, EventArgs e)
        {
            CriteriaOperator crit = CriteriaOperator.TryParse(this._viewModel.GridFilter);
            this.GridLedgerDocuments.FilterCriteria = crit;
        }
    }
}
