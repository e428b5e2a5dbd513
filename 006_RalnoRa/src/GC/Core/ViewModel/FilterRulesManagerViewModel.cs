using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Data.Filtering;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The entity filter rules of a document kind (the POS's rule editor): each rule is a criteria over the entity
    /// type with the message (its description) shown when a document's entity meets it. The rules are kept as
    /// filters (FilterAndViewSettings of AssetsType.Filter) under TypeNameFor(entity type, document kind).
    /// </summary>
    public class FilterRulesManagerViewModel : BindableBase
    {
        private readonly FilterAndViewSettingsPresenter _presenter = new FilterAndViewSettingsPresenter();
        private readonly string _typeName;
        private FilterRule _selectedRule;
        private FilterRule _editedRule;
        private bool _isNew;

        public FilterRulesManagerViewModel(Type entityType, EDocumentType docType)
        {
            _typeName = TypeNameFor(entityType, docType);
            Rules = new ObservableCollection<FilterRule>(_presenter.GetAll(_typeName, AssetsType.Filter).Select(FilterRule.From));
        }

        /// <summary>The name the rules of an entity type and a document kind are kept under.</summary>
        public static string TypeNameFor(Type entityType, EDocumentType docType) => "FilterRules" + entityType.Name + (int)docType;

        public ObservableCollection<FilterRule> Rules { get; }

        public FilterRule SelectedRule
        {
            get { return _selectedRule; }
            set { _selectedRule = value; RaisePropertyChanged(nameof(SelectedRule)); }
        }

        public void NewRule()
        {
            _isNew = true;
            _editedRule = null;
            SelectedRule = new FilterRule { Guid = Guid.NewGuid().ToString() };
        }

        /// <summary>The selected rule is edited on a copy; Save writes it back.</summary>
        public void EditRule()
        {
            _isNew = false;
            _editedRule = _selectedRule;
            SelectedRule = new FilterRule { Guid = _editedRule.Guid, Description = _editedRule.Description, Criteria = _editedRule.Criteria };
        }

        /// <summary>Empty when the rule can be saved: it needs a message and criteria.</summary>
        public string ValidateRule()
        {
            if (_selectedRule == null || string.IsNullOrEmpty(_selectedRule.Description) || ReferenceEquals(_selectedRule.Criteria, null))
                return Language.Translate(31330);
            return string.Empty;
        }

        public bool Save()
        {
            var settings = new FilterAndViewSettings
            {
                Guid = _selectedRule.Guid, Description = _selectedRule.Description, UserId = SystemSettings.CurrentUser.Id, TypeName = _typeName,
                PermissionType = (int)PermissionTypes.AllUsers, FilterAndViewData = _selectedRule.Criteria?.ToString(), AssetsType = AssetsType.Filter
            };
            if (!_presenter.Save(settings, _isNew))
                return false;
            if (_isNew)
                Rules.Add(_selectedRule);
            else
                Rules[Rules.IndexOf(_editedRule)] = _selectedRule;
            _isNew = false;
            return true;
        }

        public void Delete()
        {
            _presenter.Delete(_selectedRule.Guid);
            Rules.Remove(_selectedRule);
            SelectedRule = Rules.FirstOrDefault();
        }
    }

    /// <summary>One entity filter rule: the message shown (Description) when the entity meets the criteria.</summary>
    public class FilterRule
    {
        public string Guid { get; set; }
        public string Description { get; set; }
        public CriteriaOperator Criteria { get; set; }

        public static FilterRule From(FilterAndViewSettings settings) => new FilterRule
        {
            Guid = settings.Guid, Description = settings.Description, Criteria = string.IsNullOrEmpty(settings.FilterAndViewData) ? null : CriteriaOperator.Parse(settings.FilterAndViewData)
        };
    }
}
