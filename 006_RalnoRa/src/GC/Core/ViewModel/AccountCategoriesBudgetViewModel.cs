using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The budget of the account categories (ribbon "BusinessAccountBudgetCategory"): a row per
    /// category (in its tree) and one for the movements without a category; mode 1 takes a year of
    /// the movements the user may see, mode 2 their monthly averages, with the growth rates of
    /// expenses and revenues.
    /// </summary>
    public class AccountCategoriesBudgetViewModel : BudgetViewModel
    {
        private readonly AccountCategoriesBudgetPresenter _presenter = new AccountCategoriesBudgetPresenter();
        private readonly string _businessAccountPermissionClause;

        public AccountCategoriesBudgetViewModel()
        {
            AllowMultipleInstances = false;
            if (GlobalVars.GlobalListBusinessAccount.Count == 0)
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(12236));
            var categories = new List<AccountCategoriesBE>(GlobalVars.GlobalListAccountCategories) { new AccountCategoriesBE { Id = -1, Name = Language.Translate(34566) } };
            FillColumnList(new Column("EntityId", Language.Translate(32681), true, new AccountCategoryCellTemplateAttribute(new ListCellTemplateAttributeParameters<AccountCategoriesBE>(categories, "cell_accountCategory") { Display = "Name" }), 0d, true, true) { Width = 200 });
            _businessAccountPermissionClause = _presenter.GeneratePermissionsClause();
            var ledgerYear = new BudgetParameterGroup(Language.Translate(37215), Language.Translate(37682));
            ledgerYear.Parameters.Add(new ReportParameterList<int> { Name = "LedgerYearList", Description = "", Caption = Language.Translate(32985), ParamHolder = "@BudgetYear", Value = 0, Dynamic = false, ValueWidth = 100, CaptionWidth = 140, ValueList = new BusinessAccountLedgerProvider().GetYearsWithLedgers().Select(y => new KeyValuePair<int, string>(y, y.ToString())).ToList(), ViewType = ReportParameter.ParameterViewType.ComboBox });
            NewParamsGroup(1, ledgerYear);
            NewParamsGroup(1, SetupDescriminatedTax());
            NewParamsGroup(2, new BudgetParameterGroup(Language.Translate(37683), Language.Translate(37684)));
            NewParamsGroup(2, SetupDescriminatedTax());
            OnBudgetViewModelLoaded();
        }

        public override string EntityDataTableName => "AccountCategories";

        public override string EntityDescription => "AccountCategories";

        public override BudgetPresenter Presenter => _presenter;

        public override string EntityIdName => null;

        public override string WhereClause => string.Empty;

        public override string SecundaryId => null;

        public override string BudgetTitle => Language.Translate(32681);

        public override bool AllowDescriminatedTaxes => true;

        public override Type EntityBase => typeof(AccountCategoriesBE);

        public override bool EntityIsPasswordProtected => false;

        public override bool AddNullEntity => true;

        public override EntityAccessResult CheckEntityAccess(string id)
        {
            return EntityAccessResult.Full;
        }

        /// <summary>Mode 1 needs the year of the movements.</summary>
        public override bool CheckParams()
        {
            List<BudgetParameterGroup> groups = GetSelectedParameterGroup();
            switch (groups[0].LocalId)
            {
                case 0:
                    return CheckDefaultParams(groups);
                case 1:
                    return (int)groups[0].GetParamValue(0) != 0;
                default:
                    return true;
            }
        }

        public override List<BusinessAccountBudget> GetValues()
        {
            List<BudgetParameterGroup> groups = GetSelectedParameterGroup();
            decimal expenses = (decimal)groups[1].GetParamValue(0) / 100;
            decimal revenues = (decimal)groups[1].GetParamValue(1) / 100;
            foreach (BusinessAccountBudget item in BudgetEntriesList)
            {
                _presenter.Clear(item);
                if (groups[0].LocalId == 1)
                    _presenter.UpdateValuesFromLedger(item, (int)groups[0].GetParamValue(0), _businessAccountPermissionClause);
                else
                    _presenter.GetAverageMonthAmount(item, item.EntityId, _businessAccountPermissionClause);
                if (!_presenter.CheckIsEmpty(item))
                    _presenter.applyMultipleTax(item, 0, expenses, revenues);
            }
            return BudgetEntriesList.ToList();
        }

        /// <summary>Each category row takes its parent category (the tree of the grid).</summary>
        public override void LoadedBudgetEntries()
        {
            foreach (BusinessAccountBudget item in BudgetEntriesList)
                item.ParentKey = GlobalVars.GlobalListAccountCategories.FirstOrDefault(x => x.Id == item.EntityId)?.IdParent ?? 0;
        }
    }
}
