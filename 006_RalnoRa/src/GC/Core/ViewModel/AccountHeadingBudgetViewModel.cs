/*
 * Builds the budget screen for account headings and fills budget entries from ledger figures. The
 * constructor warns when there are no business accounts and adds an entity column listing the
 * global account headings plus an extra entry with Id -1. It then gets a permission clause from
 * the presenter, registers two numbered sets of parameter groups, and signals that loading has
 * finished. GetValues reads the selected groups and, per entry, asks the presenter either for
 * ledger totals of a chosen year or for monthly averages, then applies growth and tax percentages.
 * CheckParams decides whether generation may run, and LoadedBudgetEntries seeds empty entries
 * whose heading defaults to a credit balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Data;

namespace RalnoRa.GC.Core.ViewModel
{
    public class AccountHeadingBudgetViewModel : BudgetViewModel
    {
        #region Private Vars

        /// <summary>
        /// The single presenter instance used by every query here; the Presenter override returns
        /// this same object to the base class.
        /// </summary>
        private AccountHeadingBudgetPresenter _presenter = new AccountHeadingBudgetPresenter();
        /// <summary>
        /// Filled once in the constructor, before the parameter groups exist, and then passed to
        /// the ledger and average queries in GetValues; it stays empty until then.
        /// </summary>
        private string _businessAccountPermissionClause = string.Empty;

        #endregion

        #region Constructors

        public AccountHeadingBudgetViewModel() : base()
        {
            // cannot open multiple instances
            AllowMultipleInstances = false;

            // Only shows a warning; construction carries on whether or not business accounts
            // exist.
            WarnNoContent();

            //do the column Stuff
            var categoryList = new List<AccountHeadingBE>();
            // Copying into a new list lets the extra entry be added without changing
            // GlobalVars.GlobalListAccountHeading itself.
            categoryList.AddRange(GlobalVars.GlobalListAccountHeading);
            // The Id -1 entry gives budget rows without a real heading a translated name in the
            // cell list; GetValues sends such rows (EntityId <= 0) down its null-entity branches.
            categoryList.Add(new AccountHeadingBE { Id = -1, Name = Language.Translate(34566) });

            ListCellTemplateAttributeParameters<AccountHeadingBE> listCellTemplateAttributeParameters = new ListCellTemplateAttributeParameters<AccountHeadingBE>(categoryList, "cell_accountHeading");
            listCellTemplateAttributeParameters.Display = "Name";
            // The column binds the EntityId of each budget row to the heading list above, showing
            // each heading's Name, at a width of 200.
            FillColumnList(new Framework.Column("EntityId", Language.Translate(31456), true, new AccountHeadingCellTemplateAttribute(listCellTemplateAttributeParameters), 0d, true, true) { Width = 200 });

            //get permissions string
            _businessAccountPermissionClause = _presenter.GeneratePermissionsClause();

            //Initialize the automatic generation parameters
            InitAutoGenParameters();

            // Called last, once columns, the permission clause and the parameter groups are all in
            // place.
            OnBudgetViewModelLoaded();
        }

        #endregion

        #region Public Properties

        public override string EntityDataTableName
        {
            get { return "AccountHeadings"; }
        }

        public override string EntityDescription
        {
            get { return "AccountHeadings"; }
        }

        public override Presenter.BudgetPresenter Presenter
        {
            get { return _presenter; }
        }

        public override string EntityIdName
        {
            get { return null; }
        }

        public override string WhereClause
        {
            get { return string.Empty; }
        }

        public override string SecundaryId
        {
            get { return null; }
        }

        public override string BudgetTitle
        {
            get { return Language.Translate(31456); }
        }

        public override List<BusinessAccountBudget> GetValues()
        {
            // Element 0 of the selected groups carries the mode in LocalId and its own values;
            // element 1 holds the two tax percentages.
            var selectedGroup = GetSelectedParameterGroup();
            var budgetList = new List<BusinessAccountBudget>();

            // LocalId 1 is the ledger-year mode and 2 the monthly-average mode; any other value
            // falls to default and returns null.
            switch (selectedGroup[0].LocalId)
            {
                case 1:
                    //create change values
                    var ledgerYear = (int)selectedGroup[0].GetParamValue(0);
                    var growthTaxValue = (decimal)selectedGroup[0].GetParamValue(1);

                    // ammount Changes
                    var descriminatedTax = (decimal)selectedGroup[1].GetParamValue(0);
                    var normalTax = (decimal)selectedGroup[1].GetParamValue(1);

                    // Apply all Taxes
                    descriminatedTax = descriminatedTax != 0 ? descriminatedTax / 100 : 0;
                    normalTax = normalTax != 0 ? normalTax / 100 : 0;
                    growthTaxValue = growthTaxValue != 0 ? growthTaxValue / 100 : 0;

                    foreach (var item in BudgetEntriesList)
                    {
                        // Rows with a positive id take ledger figures for that year filtered by
                        // the permission clause; rows with id 0 or below, such as the -1 entry,
                        // get the null-entity total, which takes no clause.
                        if (item.EntityId > 0)
                        {
                            _presenter.UpdateValuesFromLedger(item, ledgerYear, _businessAccountPermissionClause);
                        }
                        else
                        {
                            _presenter.GetTotalAmountForNullEntity(item, ledgerYear);
                        }

                        // Rates are applied only to rows the presenter does not report as empty,
                        // and only when at least one rate is nonzero; every row is added to the
                        // result either way.
                        if (!_presenter.CheckIsEmpty(item))
                        {
                            if (growthTaxValue != 0 || normalTax != 0 || descriminatedTax != 0)
                            {
                                _presenter.applyMultipleTax(item, growthTaxValue, descriminatedTax, normalTax);
                            }
                        }
                        budgetList.Add(item);
                    }
                    // The returned list holds the same objects as BudgetEntriesList, after the
                    // presenter calls above.
                    return budgetList;
                case 2:
                    // Monthly average
                    var avgGrowthTax = (decimal)selectedGroup[0].GetParamValue(0);
                    var descTax = (decimal)selectedGroup[1].GetParamValue(0);
                    var normTax = (decimal)selectedGroup[1].GetParamValue(1);

                    // Apply all Taxes
                    descTax = descTax != 0 ? descTax / 100 : 0;
                    normTax = normTax != 0 ? normTax / 100 : 0;
                    avgGrowthTax = avgGrowthTax != 0 ? avgGrowthTax / 100 : 0;

                    foreach (BusinessAccountBudget buda in BudgetEntriesList)
                    {
                        if (buda.EntityId > 0)
                        {
                            _presenter.GetAverageMonthAmount(buda, buda.EntityId, _businessAccountPermissionClause);
                        }
                        else
                        {
                            // Rows without a positive id are averaged with entity id 0.
                            _presenter.GetAverageMonthAmount(buda, 0, _businessAccountPermissionClause);
                        }
                        if (!_presenter.CheckIsEmpty(buda))
                        {
                            if (avgGrowthTax != 0 || normTax != 0 || descTax != 0)
                            {
                                _presenter.applyMultipleTax(buda, avgGrowthTax, descTax, normTax);
                            }
                        }
                        budgetList.Add(buda);
                    }
                    return budgetList;
                default:
                    // Unknown modes yield null, not an empty list.
                    return null;
            }
        }

        #endregion

        #region Private Methods

        private void InitAutoGenParameters()
        {
            //auto group
            var autoGen = new BudgetParameterGroup(Language.Translate(37215), Language.Translate(37682));
            // The year choices come from the years that have ledgers; Value 0 means no year
            // chosen, which CheckParams rejects for LocalId 1.
            autoGen.Parameters.Add(new ReportParameterList<int> { Name = "LedgerYearList", Description = "", Caption = Language.Translate(32985), ParamHolder = "@BudgetYear", Value = 0, Dynamic = false, ValueWidth = 100, CaptionWidth = 140, ValueList = populateYearsListDictionary(), ViewType = ReportParameter.ParameterViewType.ComboBox });
            autoGen.Parameters.Add(new ReportParameter<decimal> { Name = "GrowthTax", Description = "", Caption = Language.Translate(37214), CaptionWidth = 140, ValueWidth = 100, ParamHolder = "@GrowthTax", Value = 0, Dynamic = false, Mask = @"##0.00\%", ViewType = ReportParameter.ParameterViewType.TextBoxControl });

            // Key 1 gets two groups: the year/growth group and a tax group.
            NewParamsGroup(1, autoGen);
            NewParamsGroup(1, SetupDescriminatedTax());

            // monthly avg
            var monthlyAvgParam = new BudgetParameterGroup(Language.Translate(37683), Language.Translate(37684));
            // Same growth parameter as in group 1, but without a year, because averages take no
            // ledger year.
            monthlyAvgParam.Parameters.Add(new ReportParameter<decimal> { Name = "GrowthTax", Description = "", Caption = Language.Translate(37214), CaptionWidth = 140, ValueWidth = 100, ParamHolder = "@GrowthTax", Value = 0, Dynamic = false, Mask = @"##0.00\%", ViewType = ReportParameter.ParameterViewType.TextBoxControl });

            // Key 2 likewise gets its own group plus a fresh tax group.
            NewParamsGroup(2, monthlyAvgParam);
            NewParamsGroup(2, SetupDescriminatedTax());
        }

        private List<KeyValuePair<int, string>> populateYearsListDictionary()
        {
            var provider = new BusinessAccountLedgerProvider();
            List<KeyValuePair<int, string>> valueList = new List<KeyValuePair<int, string>>();

            // Each year becomes a pair whose key is the number and whose label is the same number
            // as text, so the combo shows and returns the year.
            foreach (var year in provider.GetYearsWithLedgers())
            {
                valueList.Add(new KeyValuePair<int, string>(year, year.ToString()));
            }

            return valueList;
        }

        private void WarnNoContent()
        {
            bool display = true;

            // The warning is shown only when the global business account list is empty.
            if (GlobalVars.GlobalListBusinessAccount.Count > 0)
            {
                display = false;
            }

            if (display)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(12236));
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// LocalId 0 is delegated to CheckDefaultParams, LocalId 1 fails while the year is still 0,
        /// and every other value passes.
        /// </summary>
        public override bool CheckParams()
        {
            var selectedGroup = GetSelectedParameterGroup();

            switch (selectedGroup[0].LocalId)
            {
                case 0:
                    return CheckDefaultParams(selectedGroup);

                case 1:
                    // Verify if the PM has filled the ledger year
                    if ((int)selectedGroup[0].GetParamValue(0) == 0)
                    {
                        return false;
                    }
                    return true;
                default:
                    return true;
            }
        }

        public override void LoadedBudgetEntries()
        {
            // Only rows the presenter reports as empty are considered, and their heading is looked
            // up by EntityId; rows with no matching heading, such as the -1 row, are skipped, and
            // the default balance is applied only for headings whose default is credit.
            foreach (BusinessAccountBudget item in BudgetEntriesList)
            {
                if (_presenter.CheckIsEmpty(item))
                {
                    AccountHeadingBE accountHeading = GlobalVars.GlobalListAccountHeading.FirstOrDefault(x => x.Id == item.EntityId);
                    if (accountHeading != null)
                        if (_presenter.CheckIsEmpty(item) && accountHeading.DefaultBalanceType == (int)BalanceTypes.credit)
                            _presenter.ApplyDefaultBalance(item, accountHeading.DefaultBalanceType);
                }
            }
        }

        #endregion

        #region EntityViewModel

        public override bool AllowDescriminatedTaxes
        {
            get { return true; }
        }

        public override Type EntityBase
        {
            get { return typeof(Entities.AccountHeadingBE); }
        }

        public override bool EntityIsPasswordProtected
        {
            get { return true; }
        }

        /// <summary>
        /// Returns Full for any id.
        /// </summary>
        public override EntityAccessResult CheckEntityAccess(string id)
        {
            // This module must be always available
            return EntityAccessResult.Full;
        }

        /// <summary>
        /// Allows a budget row with no entity; GetValues handles such rows in its EntityId &lt;= 0
        /// branches.
        /// </summary>
        public override bool AddNullEntity
        {
            get { return true; }
        }

        #endregion
    }
}
