/*
 * Budgets item groups (families) for one user and builds each family's figures from documents
 * through a UserFamiliesBudgetPresenter. The user constructor hands the user id to the presenter
 * before InitAutoGenParameters runs, so the presenter already holds it when the year list is
 * filled from getYearsWithFamilyDocuments. Two parameter groups are registered under local ids 1
 * and 2. GetValues and CheckParams both branch on the LocalId of the first selected group. Group 1
 * takes a year plus a growth percentage, and group 2 takes a monthly average plus a growth
 * percentage.
 */
using System;
using System.Collections.Generic;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class UserFamiliesBudgetViewModel : BudgetViewModel
    {
        /// <summary>
        /// Stays 0 when the parameterless constructor is used, so SecundaryId is then "0" and the
        /// title ends with an empty name.
        /// </summary>
        private int _userId;
        UserFamiliesBudgetPresenter _presenter = new UserFamiliesBudgetPresenter();
        private string _userDescription = string.Empty;
        public UserFamiliesBudgetViewModel(UserBE user)
        {
            base.AllowMultipleInstances = false;
            _userId = user.Id;
            _userDescription = user.Name;
            _presenter.setUserId(user.Id);

            WarnNoContent();
            FillColumnList(new Framework.Column("EntityId", Language.Translate(30011), true, new Utils.FamilyCellTemplateAttribute(), 0.0, true, true)
            {
                Width = 200.0  
            });
            InitAutoGenParameters();
            OnBudgetViewModelLoaded();
            // The user id is only known after construction starts, so bindings on these ids are
            // notified once it is set.
            RaisePropertyChanged("SecundaryId");
            RaisePropertyChanged("ViewId");
        }

        /// <summary>
        /// Unlike the user constructor, this one sets no user id or name and leaves
        /// AllowMultipleInstances untouched.
        /// </summary>
        public UserFamiliesBudgetViewModel()
        {
            WarnNoContent();
            FillColumnList(new Framework.Column("EntityId", Language.Translate(30011), true, new Utils.FamilyCellTemplateAttribute(), 0.0, true, true)
            {
                Width = 200.0
            });
            InitAutoGenParameters();
            OnBudgetViewModelLoaded();
        }

        /// <summary>
        /// The entity is ItemGroupBE, read from the "ItemsGroups" table and keyed by its "Id"
        /// field.
        /// </summary>
        public override Type EntityBase
        {
            get
            {
                return typeof(ItemGroupBE);
            }
        }

        public override string EntityDataTableName
        {
            get
            {
                return "ItemsGroups";
            }
        }

        public override string EntityDescription
        {
            get
            {
                // Makes the description unique per user, for example user 7 gives "UserFamilies7".
                return "UserFamilies" + SecundaryId;
            }
        } 

        public override BudgetPresenter Presenter
        {
            get
            {
                return _presenter;
            }
        } 

        public override string EntityIdName
        {
            get
            {
                return "Id";
            }
        }

        public override void LoadedBudgetEntries()
        {
            foreach (BusinessAccountBudget item in BudgetEntriesList)
            {
                // An entry whose EntityId is missing from GlobalListItemGroups keeps its ParentKey,
                // since Find returns null for it.
                var group = GlobalVars.GlobalListItemGroups.Find(x => x.Id == item.EntityId);
                if (group != null)
                    item.ParentKey = group.IdParent;
            }
        }

        public override string BudgetTitle
        {
            get
            {
                // Joins two translated texts with a space, then " - " and the user's name.
                return Language.Translate(4138) + " " + Language.Translate(36871) + " - " + _userDescription;
            }
        }

        public override string WhereClause
        {
            get
            {
                return string.Empty;
            }
        }

        public override string SecundaryId
        {
            get
            {
                return this._userId.ToString();
            }
        }

        public override bool AllowDescriminatedTaxes
        {
            get
            {
                return false;
            }
        }

        public override bool EntityIsPasswordProtected
        {
            get
            {
                return false;
            }
        }

        public override EntityAccessResult CheckEntityAccess(string id)
        {
            // Every id gets Full access, with no per-entity check.
            return EntityAccessResult.Full;
        }

        public override List<BusinessAccountBudget> GetValues()
        {
            List<RalnoRa.GC.Core.ViewModel.BudgetParameterGroup> segnowParameterGrop = GetSelectedParameterGroup();
            List<BusinessAccountBudget> resList = new List<BusinessAccountBudget>();
            // Only the first selected group is read, so the list must hold at least one group or
            // this indexing throws.
            int lId = segnowParameterGrop[0].LocalId;
            switch (lId)
            {
                case 1:
                    {
                        // Parameter 0 is the year combo and parameter 1 the growth percentage, in
                        // the order InitAutoGenParameters adds them.
                        int budgetYear = (int)segnowParameterGrop[0].GetParamValue(0);
                        decimal gt = (decimal)segnowParameterGrop[0].GetParamValue(1);
                        // Turns the percentage into a fraction, so 5 becomes 0.05, while 0 stays 0
                        // and skips growth below.
                        gt = gt != 0m ? gt / new decimal(100) : 0m;
                        foreach (BusinessAccountBudget oItem in BudgetEntriesList)
                        {
                            // Builds a fresh entry per existing entry and copies only EntityId.
                            // The presenter fills the amounts from that year's documents.
                            BusinessAccountBudget annualAmount = new BusinessAccountBudget();
                            annualAmount.EntityId = oItem.EntityId;
                            this._presenter.UpdateValuesFromDocument(annualAmount, budgetYear);
                            // Growth is applied only when the presenter finds amounts and the rate
                            // is non-zero. Empty results are still added to the list.
                            if (!this._presenter.CheckIsEmpty(annualAmount) && gt != 0m)
                            {
                                this._presenter.applyMultipleTax(annualAmount, gt, 0m, 0m);
                            }
                            resList.Add(annualAmount);
                        }
                        return resList;
                    }
                case 2:
                    {
                        // Group 2 holds only the growth percentage, so it sits at index 0 here.
                        decimal gt2 = (decimal)segnowParameterGrop[0].GetParamValue(0);
                        gt2 = gt2 != 0m ? gt2 / new decimal(100) : 0m;
                        foreach (BusinessAccountBudget oItem in BudgetEntriesList)
                        {
                            BusinessAccountBudget averageMonthAmount = new BusinessAccountBudget();
                            averageMonthAmount.EntityId = oItem.EntityId;
                            // The presenter's return value replaces the entry passed in, so
                            // EntityId is set first for the presenter to use.
                            averageMonthAmount = this._presenter.GetAverageMonthAmount(averageMonthAmount, oItem.EntityId);
                            if (!this._presenter.CheckIsEmpty(averageMonthAmount) && gt2 != 0m)
                            {
                                this._presenter.applyMultipleTax(averageMonthAmount, gt2, 0m, 0m);
                            }
                            resList.Add(averageMonthAmount);
                        }
                        return resList;
                    }
                default:
                    // Any other LocalId yields null rather than an empty list.
                    return null;
            }
        }

        public override bool CheckParams()
        {
            List<BudgetParameterGroup> segnowParameterGrop = GetSelectedParameterGroup();
            // LocalId 1 breaks out to the year check below. LocalId 0 uses the base default check.
            // Every other id, including 2, passes without checks.
            switch (segnowParameterGrop[0].LocalId)
            {
                case 1:
                    break;
                case 0:
                    return base.CheckDefaultParams(segnowParameterGrop);
                default:
                    return true;
            }
            int budgetYear = (int)segnowParameterGrop[0].GetParamValue(0);
            // The year parameter starts at 0, so group 1 is rejected until a year is chosen.
            return budgetYear != 0;
        }

        private void WarnNoContent()
        {
            bool warn = true;

            // Both constructors call this before building columns, so the warning appears whenever
            // no item groups are loaded globally.
            if (GlobalVars.GlobalListItemGroups.Count > 0)
                warn = false;

            if (warn)
            {
                RalnoRa.Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, RalnoRa.Utils.Localization.Language.Translate(32275), RalnoRa.Utils.Localization.Language.Translate(12236));
            }
        }

        private void InitAutoGenParameters()
        {
            BudgetParameterGroup docGroup = new BudgetParameterGroup(Language.Translate(10167), Language.Translate(37685));

            // The combo's choices come from populateYearsListDictionary, and its initial Value of
            // 0 is the "not chosen" state that CheckParams rejects.
            ReportParameterList<int> docYear = new ReportParameterList<int>()
            {
                Name = "LedgerYearList",
                Description = "",
                Caption = Language.Translate(32985),
                ValueWidth = 100,
                CaptionWidth = 140,
                ParamHolder = "@BudgetYear",
                Value = 0,
                Dynamic = false,
                ValueList = this.populateYearsListDictionary(),
                ViewType = ReportParameter.ParameterViewType.ComboBox
            };

            docGroup.Parameters.Add(docYear);

            // The user enters a percentage, shown with a % suffix by the mask, which GetValues
            // divides by 100.
            ReportParameter docGT = new ReportParameter<decimal>()
            {
                Name = "GrowthTax",
                Description = "",
                Caption = Language.Translate(37214),
                CaptionWidth = 140,
                ValueWidth = 100,
                ParamHolder = "@GrowthTax",
                Value = 0m,
                Dynamic = false,
                Mask = "##0.00\\%",
                ViewType = ReportParameter.ParameterViewType.TextBoxControl
            };

            docGroup.Parameters.Add(docGT);

            // Id 1 is the case that GetValues and CheckParams match for the by-year calculation.
            this.NewParamsGroup(1, docGroup);

            BudgetParameterGroup averageGroup = new BudgetParameterGroup(Language.Translate(37683), Language.Translate(37686));

            // A separate parameter instance with the same name and holder as group 1's, so each
            // group keeps its own growth value.
            ReportParameter marketGT = new ReportParameter<decimal>()
            {
                Name = "GrowthTax",
                Description = "",
                Caption = Language.Translate(37214),
                CaptionWidth = 140,
                ValueWidth = 100,
                ParamHolder = "@GrowthTax",
                Value = 0m,
                Dynamic = false,
                Mask = "##0.00\\%",
                ViewType = ReportParameter.ParameterViewType.TextBoxControl
            };

            averageGroup.Parameters.Add(marketGT);

            // Id 2 selects the monthly-average branch in GetValues.
            this.NewParamsGroup(2, averageGroup);
        }

        private List<KeyValuePair<int, string>> populateYearsListDictionary()
        {
            List<KeyValuePair<int, string>> yearsList1 = new List<KeyValuePair<int, string>>();

            // A null result from the presenter leaves the combo empty. Each year becomes both key
            // and display text, for example 2020 maps to "2020".
            List<int> yearsList2 = this._presenter.getYearsWithFamilyDocuments();

            if (yearsList2 != null)
            {
                foreach (int year in yearsList2)
                {
                    yearsList1.Add(new KeyValuePair<int, string>(year, year.ToString()));
                }
            }
            return yearsList1;
        }

        public override bool AddNullEntity
        {
            get
            {
                return false;
            }
        }
    }
}
