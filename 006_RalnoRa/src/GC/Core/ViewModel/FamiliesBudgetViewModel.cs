/*
 * Builds the budget view model for item families, either for all families (parameterless
 * constructor) or for one family and its sub-families. Both constructors warn when no item groups
 * exist, add the EntityId column, register two auto-generation parameter groups and then call
 * OnBudgetViewModelLoaded. The family id drives WhereClause, SecundaryId, EntityDescription and
 * the title, while the presenter supplies sub-family ids, document years and generated values.
 * GetValues fills one record per budget entry, either from a chosen year's documents or from a
 * monthly average, and can scale it by a growth percentage. Once entries are loaded, each one gets
 * its ParentKey from the global item groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Core.ViewModel
{
    public class FamiliesBudgetViewModel: BudgetViewModel
    {
        #region construtor
        /// <summary>
        /// Zero selects the general budget; any other value restricts the budget to that family and
        /// its sub-families.
        /// </summary>
        private int _familyId;
        /// <summary>
        /// Created with the instance, so it is already available when the constructors call
        /// InitAutoGenParameters and fill the year list.
        /// </summary>
        private FamiliesBudgetPresenter _presenter = new FamiliesBudgetPresenter();
        /// <summary>
        /// Stays empty in the general budget, so BudgetTitle then ends with " - ".
        /// </summary>
        private string _familyDescription = string.Empty;

        /// <summary>
        /// consutrutor sem familia = Budget geral
        /// </summary>
        public FamiliesBudgetViewModel()
        {
            AllowMultipleInstances = false;
            
            // Runs before the column and parameter groups are set up, so the user sees the notice
            // even when the budget will be empty.
            WarnNoContent();

            FillColumnList(new Column("EntityId", Language.Translate(30011), true, new FamilyCellTemplateAttribute(), 0, true, true) { Width = 200 });
            InitAutoGenParameters();
            OnBudgetViewModelLoaded();
        }
        /// <summary>
        /// contrutor com familia, para budget de cada familia
        /// </summary>
        /// <param name="FamilyId"></param>
        public FamiliesBudgetViewModel(int FamilyId)
        {
            AllowMultipleInstances = false;
            _familyId = FamilyId;

            // If no global item group has this id, the description stays empty.
            ItemGroupBE fam = GlobalVars.GlobalListItemGroups.FirstOrDefault(f => f.Id == FamilyId);
            if (fam != null)
                if (fam  != null)
                    _familyDescription = fam.Description;

            WarnNoContent();

            FillColumnList(new Column("EntityId", Language.Translate(30011), true, new FamilyCellTemplateAttribute(), 0, true, true) { Width = 200 });
            InitAutoGenParameters();
            OnBudgetViewModelLoaded();

            // Notifies listeners after _familyId is set, so bindings read the id of this family
            // rather than zero.
            base.RaisePropertyChanged("SecundaryId");
            base.RaisePropertyChanged("ViewId");
        }
        #endregion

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
                // Family 12 gives "ItemsGroups12"; the general budget gives "ItemsGroups0".
                return "ItemsGroups" + SecundaryId;
            }
        }

        public override BudgetPresenter Presenter
        {
            get { return _presenter; }
        }
        public override string EntityIdName
        {
            get
            {
                return "Id";
            }
        }

        public override string WhereClause
        {
            get
            {
                // Family 5 with sub-families 8 and 9 gives " where (ItemsGroups.Id = 5  or
                // ItemsGroups.Id = 8 or ItemsGroups.Id = 9 )". The general budget gets no filter.
                if (_familyId != 0)
                {
                    List<int> subFamilies = this._presenter.FindSubFamilyIds(_familyId);
                    string ret = " where (" + EntityDataTableName + ".Id = " + _familyId.ToString() + " ";
                    foreach (int i in subFamilies)
                    {
                        ret += " or " + EntityDataTableName + ".Id = " + i.ToString();
                    }
                    ret += " )";
                    return ret;
                }
                else return string.Empty;
            }
        }

        public override string SecundaryId
        {
            get
            {
                return _familyId.ToString();
            }
        }

        public override string BudgetTitle
        {
            get
            {
                return Language.Translate(4138) + " - " + _familyDescription;
            }
        }

        public override List<BusinessAccountBudget> GetValues()
        {
            // p[0].LocalId is the id given to NewParamsGroup: 1 for values from a year's
            // documents, 2 for the monthly average.
            var p = GetSelectedParameterGroup();
            List<BusinessAccountBudget> ret = new List<BusinessAccountBudget>();
            switch (p[0].LocalId)
            {
                case 1:
                    // Parameter indexes follow the order of insertion in InitAutoGenParameters:
                    // index 0 is the year and index 1 is the growth rate.
                    int serieYear = (int)p[0].GetParamValue(0);
                    decimal growthTax = (decimal)p[0].GetParamValue(1);
                    // Converts the entered percentage to a fraction, so 5 becomes 0.05.
                    growthTax = growthTax != 0 ? growthTax / 100 : 0;
                    foreach (var s in BudgetEntriesList)
                    {
                        BusinessAccountBudget newRecord = new BusinessAccountBudget();
                        newRecord.EntityId = s.EntityId;
                        _presenter.UpdateValuesFromDocument(newRecord, serieYear);
                        // The growth rate is applied only when the presenter found values and the
                        // rate is not zero.
                        if (!_presenter.CheckIsEmpty(newRecord) && growthTax != 0)
                            _presenter.applyMultipleTax(newRecord, growthTax, 0, 0);
                        ret.Add(newRecord);
                    }
                    return ret;
                case 2:
                    decimal growthTax2 = (decimal)p[0].GetParamValue(0);
                    growthTax2 = growthTax2 != 0 ? growthTax2 / 100 : 0;
                    foreach (var s in BudgetEntriesList)
                    {
                        BusinessAccountBudget newRecord = new BusinessAccountBudget();
                        newRecord.EntityId = s.EntityId;
                        // The record returned by the presenter replaces the one built above.
                        newRecord = _presenter.GetAverageMonthAmount(newRecord, s.EntityId);
                        if (!_presenter.CheckIsEmpty(newRecord) && growthTax2 != 0)
                            _presenter.applyMultipleTax(newRecord, growthTax2, 0, 0);
                        ret.Add(newRecord);
                    }
                    return ret;
                // Any other group id returns null instead of a list.
                default:
                    return null;
            }
        }

        #region automatic generation methods

        private void InitAutoGenParameters()
        {
            //apura valores
            BudgetParameterGroup gpg = new BudgetParameterGroup(Language.Translate(10167), Language.Translate(37685));

            // The year combo lists only years that have family documents. Its starting value of 0
            // means no year is chosen, and CheckParams rejects that for group 1.
            ReportParameterList<int> lyl = new ReportParameterList<int>
            {
                Name = "LedgerYearList",
                Description = "",
                Caption = Language.Translate(32985),
                ParamHolder = "@BudgetYear",
                Value = 0,
                Dynamic = false,
                ValueWidth = 100,
                CaptionWidth = 140,
                ValueList = populateYearsListDictionary(),
                ViewType = ReportParameter.ParameterViewType.ComboBox
            };

            gpg.Parameters.Add(lyl);

            // The mask shows the value as a percentage with two decimals. GetValues divides it by
            // 100 before use.
            ReportParameter taxParam = new ReportParameter<decimal>
            {
                Name = "GrowthTax",
                Description = "",
                Caption = Language.Translate(37214),
                CaptionWidth = 140,
                ValueWidth = 100,
                ParamHolder = "@GrowthTax",
                Value = 0,
                Dynamic = false,
                Mask = "##0.00\\%",
                ViewType = ReportParameter.ParameterViewType.TextBoxControl
            };

            gpg.Parameters.Add(taxParam);

            NewParamsGroup(1, gpg);

            //media ultimos 12 meses.

            BudgetParameterGroup gpg2 = new BudgetParameterGroup(Language.Translate(37683), Language.Translate(37686));

            // Group 2 holds only the growth rate, so GetValues reads it at index 0.
            ReportParameter taxParam2 = new ReportParameter<decimal>
            {
                Name = "GrowthTax",
                Description = "",
                Caption = Language.Translate(37214),
                CaptionWidth = 140,
                ValueWidth = 100,
                ParamHolder = "@GrowthTax",
                Value = 0,
                Dynamic = false,
                Mask = "##0.00\\%",
                ViewType = ReportParameter.ParameterViewType.TextBoxControl
            };

            gpg2.Parameters.Add(taxParam2);

            NewParamsGroup(2, gpg2);
        }

        /// <summary>
        /// Each year becomes a pair whose key is the year and whose text is the same number. A null
        /// result from the presenter gives an empty list.
        /// </summary>
        private List<KeyValuePair<int, string>> populateYearsListDictionary()
        {
            List<KeyValuePair<int, string>> ret = new List<KeyValuePair<int, string>>();

            List<int> yearsWithDocs = this._presenter.getYearsWithFamilyDocuments();
            if (yearsWithDocs != null)
            {
                foreach (int y in yearsWithDocs)
                {
                    ret.Add(new KeyValuePair<int, string>(y, y.ToString()));
                }
            }
            return ret;
        }
        #endregion

        #region Warn No Content

        private void WarnNoContent()
        {
            bool noContent = true;

            // The notice appears only when the global item group list is empty.
            if (GlobalVars.GlobalListItemGroups.Count > 0)
            {
                noContent = false;
            }

            //avisar
            if (noContent)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information,
                    Language.Translate(32275),
                    Language.Translate(12236));
            }

        }

        #endregion

        #region CheckParams

        public override bool CheckParams()
        {
            var p = GetSelectedParameterGroup();
            // Group 0 goes to CheckDefaultParams, group 1 needs a year other than 0, and group 2
            // or any other group passes without checks.
            switch (p[0].LocalId)
            {
                case 0:
                    return CheckDefaultParams(p);
                case 1:
                    if ((int)p[0].GetParamValue(0) == 0)
                        return false;
                    else
                        return true;
                default:
                    return true;
            }
        }

        #endregion
        #region save methods
        /// <summary>
        /// Runs once entries are loaded, so parent keys are available before they are used in the
        /// budget.
        /// </summary>
        public override void LoadedBudgetEntries()
        {
            this.UpdateParentKeys();
        }

        /// <summary>
        /// Sets each entry's ParentKey to the IdParent of the global item group whose Id matches
        /// the entry's EntityId.
        /// </summary>
        private void UpdateParentKeys()
        {
            foreach (var item in this.BudgetEntriesList)
            {
                item.ParentKey = GlobalVars.GlobalListItemGroups.Find(x => x.Id == item.EntityId).IdParent;
            }
        }
        #endregion

        public override bool AllowDescriminatedTaxes
        {
            get { return false; }
        }


        /// <summary>
        /// Budget entities are item groups, matching the "ItemsGroups" table and the "Id" key
        /// column.
        /// </summary>
        public override Type EntityBase
        {
            get { return typeof(ItemGroupBE); }
        }

        public override bool EntityIsPasswordProtected
        {
            get { return false; }
        }

        /// <summary>
        /// Returns None for every id, since item family budgets have no access restriction.
        /// </summary>
        public override EntityAccessResult CheckEntityAccess(string id)
        {
            return EntityAccessResult.None;
        }

        public override bool AddNullEntity
        {
            get { return false; }
        }
    }
}
