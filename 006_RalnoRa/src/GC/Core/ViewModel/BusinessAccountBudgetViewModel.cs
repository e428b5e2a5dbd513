using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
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
    /// The budget of the business accounts (ribbon "BusinessAccountBudgetAccount"): a row per
    /// account; mode 1 takes a year of the account's movements, mode 2 its monthly averages, with
    /// the growth rates of expenses and revenues. A password protected account is shown in full to
    /// its owner, with the user's own movements to a user it is shared with, and to anyone else once
    /// its password is given.
    /// </summary>
    public class BusinessAccountBudgetViewModel : BudgetViewModel
    {
        private readonly BusinessAccountBudgetPresenter _presenter = new BusinessAccountBudgetPresenter();

        public BusinessAccountBudgetViewModel()
        {
            AllowMultipleInstances = false;
            if (GlobalVars.GlobalListBusinessAccount.Count == 0)
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(32275), Language.Translate(12236));
            FillColumnList(new Column("EntityId", Language.Translate(32680), true, new BusinessAccountCellTemplateAttribute(), 0d, true, true) { Width = 200 });
            var ledgerYear = new BudgetParameterGroup(Language.Translate(37215), Language.Translate(37682));
            ledgerYear.Parameters.Add(new ReportParameterList<int> { Name = "LedgerYearList", Description = "", Caption = Language.Translate(32985), ParamHolder = "@BudgetYear", Value = 0, Dynamic = false, ValueWidth = 100, CaptionWidth = 140, ValueList = new BusinessAccountLedgerProvider().GetYearsWithLedgers().Select(y => new KeyValuePair<int, string>(y, y.ToString())).ToList(), ViewType = ReportParameter.ParameterViewType.ComboBox });
            NewParamsGroup(1, ledgerYear);
            NewParamsGroup(1, SetupDescriminatedTax());
            NewParamsGroup(2, new BudgetParameterGroup(Language.Translate(37683), Language.Translate(37684)));
            NewParamsGroup(2, SetupDescriminatedTax());
            OnBudgetViewModelLoaded();
        }

        public override string EntityDataTableName => "BusinessAccounts";

        public override string EntityDescription => "BusinessAccounts";

        public override BudgetPresenter Presenter => _presenter;

        public override string EntityIdName => null;

        public override string WhereClause => string.Empty;

        public override string SecundaryId => null;

        public override string BudgetTitle => Language.Translate(31337);

        public override bool AllowDescriminatedTaxes => true;

        public override Type EntityBase => typeof(BusinessAccount);

        public override bool EntityIsPasswordProtected => true;

        public override bool AddNullEntity => false;

        public override EntityAccessResult CheckEntityAccess(string id)
        {
            BusinessAccount account = GlobalVars.GlobalListBusinessAccount.FirstOrDefault(x => x.Id.ToString() == id);
            if (account == null || string.IsNullOrEmpty(account.Password) || account.AccountOwner == SystemSettings.CurrentUser.Id)
                return EntityAccessResult.Full;
            if (!string.IsNullOrEmpty(account.UserPermissions) && JsonConvert.DeserializeObject<List<string>>(account.UserPermissions).Contains(SystemSettings.CurrentUser.Id.ToString()))
                return EntityAccessResult.Partial;
            return AskPassword(account.Password) ? EntityAccessResult.Full : EntityAccessResult.None;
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
                    _presenter.UpdateValuesFromLedger(item, (int)groups[0].GetParamValue(0), AccessOf(item.EntityId));
                else
                    _presenter.GetAverageMonthAmount(item, item.EntityId, AccessOf(item.EntityId));
                if (!_presenter.CheckIsEmpty(item))
                    _presenter.applyMultipleTax(item, 0, expenses, revenues);
            }
            return BudgetEntriesList.ToList();
        }

        public override void LoadedBudgetEntries()
        {
        }
    }
}
