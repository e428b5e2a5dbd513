using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The customer groups screen (ribbon "EntityGroups", EntityGroupsView): one group at a time,
    /// edited as a copy and saved through EntityGroupsPresenter (which asks before a delete). A
    /// group needs a description; its values can be given to the customers of the group.
    /// </summary>
    public class EntityGroupsViewModel : RecordViewModel<EntityGroups>
    {
        private readonly EntityGroupsPresenter _presenter = new EntityGroupsPresenter();

        public EntityGroups EntityGroup
        {
            get { return Record; }
            set { Record = value; }
        }

        protected override string RecordProperty
        {
            get { return "EntityGroup"; }
        }

        protected override EntityGroups NewRecord()
        {
            return new EntityGroups() { Id = _presenter.GetNextFreeEntityGroupId() };
        }

        protected override bool CanSaveRecord(EntityGroups record)
        {
            return !string.IsNullOrWhiteSpace(record.Description);
        }

        protected override object KeyOf(EntityGroups record)
        {
            return record.Id;
        }

        /// <summary>The customers of the stored group take its values.</summary>
        public void ApplySettingsToCustomers()
        {
            if (!IsNew)
                _presenter.ApplyEntityGroupSettingsToCustomers(Record);
        }

        public override PresenterBase<EntityGroups> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(36692) + (IsNew ? string.Empty : ": " + Record.Description); }
        }
    }
}
