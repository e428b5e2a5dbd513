using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The points plans screen (ribbon "Points", PointsView): one plan at a time, saved through
    /// PointsConfigPresenter with the criteria its CriteriaType names, as the POS's plan window
    /// builds them: on the document header, or on the lines of a list of items or of families
    /// (or of one item or family), PointsBase points by formula (every EachY when the formula
    /// isn't the first).
    /// </summary>
    public class PointsViewModel : EntityViewModel<PointsConfig>
    {
        private readonly PointsConfigPresenter _presenter = new PointsConfigPresenter();
        private PointsConfig _config;
        private bool _isNew;

        public PointsViewModel()
        {
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public PointsConfig PointConfig
        {
            get { return _config; }
            set
            {
                _isNew = false;
                _config = value.Clone();
                ItemsPool = new List<ItemBE>();
                FamiliesPool = new List<ItemGroupBE>();
                Item = null;
                Family = null;
                var header = _config.Criteria as DefaultHeaderCriteria;
                var items = _config.Criteria as DefaultDetailsWithItemSearchCriteria;
                var families = _config.Criteria as DefaultDetailsWithFamilySearchCriteria;
                if (header != null)
                {
                    SelectedFormulaBaseHeader = (int)header.FormulaBase;
                    Field = (int)header.DocumentField;
                    PointsBase = header.PointsBase;
                    EachY = header.EachY;
                }
                else if (items != null)
                {
                    SelectedFormulaBase = (int)items.FormulaBase;
                    SelectedSearchType = (int)items.SearchType;
                    Field = (int)items.DetailField;
                    PointsBase = items.PointsBase;
                    EachY = items.EachY;
                    ItemsPool = items.SearchPool ?? new List<ItemBE>();
                    Item = items.SearchType == SearchTypeEnum.SingleSelect ? ItemsPool.FirstOrDefault() : null;
                }
                else if (families != null)
                {
                    SelectedFormulaBaseFamily = (int)families.FormulaBase;
                    SelectedSearchType = (int)families.SearchType;
                    Field = (int)families.DetailField;
                    PointsBase = families.PointsBase;
                    EachY = families.EachY;
                    FamiliesPool = families.SearchPool ?? new List<ItemGroupBE>();
                    Family = families.SearchType == SearchTypeEnum.SingleSelect ? FamiliesPool.FirstOrDefault() : null;
                }
                SetModel(_config);
                RaiseProperties();
            }
        }

        public int SelectedFormulaBaseHeader { get; set; }

        public int SelectedFormulaBase { get; set; }

        public int SelectedFormulaBaseFamily { get; set; }

        /// <summary>SearchTypeEnum: a list of items or families, or one.</summary>
        public int SelectedSearchType { get; set; }

        /// <summary>The document field (header) or line field (details) the points are counted on.</summary>
        public int Field { get; set; }

        public decimal PointsBase { get; set; }

        public decimal EachY { get; set; }

        public List<ItemBE> ItemsPool { get; private set; }

        public List<ItemGroupBE> FamiliesPool { get; private set; }

        public ItemBE SelectedItem { get; set; }

        public ItemGroupBE SelectedFamily { get; set; }

        /// <summary>The one item of an individual search.</summary>
        public ItemBE Item { get; private set; }

        public ItemGroupBE Family { get; private set; }

        public void FindItem()
        {
            ItemBE item = MessageDispatcher.FindEntity(GlobalVars.GlobalListItemBE);
            if (item != null && !ItemsPool.Any(x => x.KeyId == item.KeyId))
                ItemsPool.Add(item);
        }

        public void RemoveItem()
        {
            ItemsPool.Remove(SelectedItem);
        }

        /// <summary>The item with the code (any case); none for an unknown or no code.</summary>
        public void SetItem(string keyId)
        {
            Item = keyId == null ? null : GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId.ToUpper() == keyId.ToUpper());
            RaisePropertyChanged("Item");
        }

        public bool SetItemByKeyId(string keyId)
        {
            SetItem(keyId);
            return Item != null;
        }

        public void FindFamily()
        {
            ItemGroupBE family = MessageDispatcher.FindEntity(GlobalVars.GlobalListItemGroups);
            if (family != null && !FamiliesPool.Any(x => x.Id == family.Id))
                FamiliesPool.Add(family);
        }

        public void RemoveFamily()
        {
            FamiliesPool.Remove(SelectedFamily);
        }

        public void SetFamily(string id)
        {
            int familyId;
            Family = int.TryParse(id, out familyId) ? GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == familyId) : null;
            RaisePropertyChanged("Family");
        }

        public bool SetFamilyById(string id)
        {
            SetFamily(id);
            return Family != null;
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            PointConfig = new PointsConfig() { Order = _presenter.GetEntityList().Count + 1, StartDate = DateTime.Today, EndDate = DateTime.Today.AddYears(1).AddMinutes(-1), Active = true, Criteria = new DefaultHeaderCriteria() };
            _isNew = true;
            RaiseProperties();
        }

        /// <summary>
        /// As the POS's plan window: a description, a priority, a start not after the end, the
        /// items or families (or the one) of a detail criteria, points, and points every EachY
        /// for a formula past the first.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            var errors = new List<string>();
            bool single = SelectedSearchType == (int)SearchTypeEnum.SingleSelect;
            int formula = _config.CriteriaType == PointsConfigCriteriaType.Header ? SelectedFormulaBaseHeader : _config.CriteriaType == PointsConfigCriteriaType.DetailItem ? SelectedFormulaBase : SelectedFormulaBaseFamily;
            if (string.IsNullOrEmpty(_config.Description))
                errors.Add(Language.Translate(40117));
            if (_config.Order <= 0)
                errors.Add(Language.Translate(40118));
            if (_config.StartDate > _config.EndDate)
                errors.Add(Language.Translate(40119));
            if (_config.CriteriaType == PointsConfigCriteriaType.DetailItem && (single ? Item == null : ItemsPool.Count == 0))
                errors.Add(Language.Translate(single ? 40121 : 40120));
            if (_config.CriteriaType == PointsConfigCriteriaType.DetailItemGroup && (single ? Family == null : FamiliesPool.Count == 0))
                errors.Add(Language.Translate(single ? 40124 : 40123));
            if (PointsBase <= 0)
                errors.Add(Language.Translate(40127));
            if (formula > 0 && EachY <= 0)
                errors.Add(Language.Translate(40128));
            if (errors.Count > 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(40116) + " : \n\n- " + string.Join("\n- ", errors));
                return;
            }

            decimal eachY = formula > 0 ? EachY : 0;
            switch (_config.CriteriaType)
            {
                case PointsConfigCriteriaType.Header:
                    _config.Criteria = new DefaultHeaderCriteria() { FormulaBase = (FormulaBaseEnum)formula, DocumentField = (DocumentFieldsEnum)Field, PointsBase = PointsBase, EachY = eachY };
                    break;
                case PointsConfigCriteriaType.DetailItem:
                    _config.Criteria = new DefaultDetailsWithItemSearchCriteria() { FormulaBase = (FormulaBaseEnum)formula, DetailField = (DetailFieldsEnum)Field, PointsBase = PointsBase, EachY = eachY, SearchType = (SearchTypeEnum)SelectedSearchType, SearchPool = single ? new List<ItemBE>() { Item } : ItemsPool };
                    break;
                default:
                    _config.Criteria = new DefaultDetailsWithFamilySearchCriteria() { FormulaBase = (FormulaBaseEnum)formula, DetailField = (DetailFieldsEnum)Field, PointsBase = PointsBase, EachY = eachY, SearchType = (SearchTypeEnum)SelectedSearchType, SearchPool = single ? new List<ItemGroupBE>() { Family } : FamiliesPool };
                    break;
            }
            _config.PreCompiledType = _config.Criteria.GetType().ToString();
            _config.IsPreCompiled = true;
            if (_presenter.Save(_config, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_config);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (!_isNew && _presenter.Delete(_config))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(list => 0);
        }

        protected override void NavigateLast()
        {
            Navigate(list => list.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(list => list.FindIndex(x => x.Id == _config.Id) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(list => _isNew ? list.Count - 1 : list.FindIndex(x => x.Id == _config.Id) - 1);
        }

        private void Navigate(Func<List<PointsConfig>, int> index)
        {
            List<PointsConfig> list = _presenter.GetEntityList();
            int i = index(list);
            if (i >= 0 && i < list.Count)
                PointConfig = list[i];
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("PointConfig");
            RaisePropertyChanged("SelectedFormulaBaseHeader");
            RaisePropertyChanged("SelectedFormulaBase");
            RaisePropertyChanged("SelectedFormulaBaseFamily");
            RaisePropertyChanged("Title");
        }

        protected override bool CanExecute(CommandParameter param)
        {
            return param == null || param.Action != "delete" || !_isNew;
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        public override string[] BindingEntityKeysValues
        {
            get { return new string[] { _config.Id.ToString() }; }
        }

        public override PointsConfig Model
        {
            get { return _config; }
        }

        public override PresenterBase<PointsConfig> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _config; }
        }

        public override Type ModelType
        {
            get { return typeof(PointsConfig); }
        }

        public override string Title
        {
            get { return Language.Translate(36988) + (_isNew ? string.Empty : ": " + _config.Description); }
        }
    }
}
