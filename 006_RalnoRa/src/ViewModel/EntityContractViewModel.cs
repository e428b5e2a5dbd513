using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The customers' contracts of the S.A.T. (ribbon "Contract", opened from the contracts list):
    /// one contract at a time, edited as a copy and saved through EntityContractPresenter. A
    /// contract needs its customer, type and group and an id no other contract has; one that documents
    /// were issued under is not deleted.
    /// </summary>
    public class EntityContractViewModel : RecordViewModel<EntityContract>
    {
        private readonly EntityContractPresenter _presenter = new EntityContractPresenter(true);

        public EntityContract EntityContract
        {
            get { return Record; }
            set { Record = value; }
        }

        public List<EntityContractType> ContractTypes
        {
            get { return _presenter.EntityContractTypeList; }
        }

        public List<EntityContractGroup> ContractGroups
        {
            get { return _presenter.EntityContractGroupList; }
        }

        /// <summary>The contract's customer, by key (an unknown key leaves it without one).</summary>
        public string EntityKeyId
        {
            get { return Record.ContractEntity?.KeyId; }
            set
            {
                Record.ContractEntity = !string.IsNullOrEmpty(value) && GlobalVars.GlobalDictionaryEntities.ContainsKey(value) ? GlobalVars.GlobalDictionaryEntities[value] : null;
                RaiseProperties();
            }
        }

        public int ContractTypeId
        {
            get { return Record.ContractType?.Id ?? 0; }
            set { Record.ContractType = ContractTypes.FirstOrDefault(x => x.Id == value); }
        }

        public int ContractGroupId
        {
            get { return Record.ContractGroup?.Id ?? 0; }
            set { Record.ContractGroup = ContractGroups.FirstOrDefault(x => x.Id == value); }
        }

        protected override void RaiseProperties()
        {
            base.RaiseProperties();
            RaisePropertyChanged("EntityKeyId");
            RaisePropertyChanged("ContractTypeId");
            RaisePropertyChanged("ContractGroupId");
        }

        protected override string RecordProperty
        {
            get { return "EntityContract"; }
        }

        protected override EntityContract NewRecord()
        {
            return new EntityContract { Id = _presenter.GetNextId() };
        }

        protected override bool CanSaveRecord(EntityContract record)
        {
            return record.ContractEntity != null && !string.IsNullOrEmpty(record.ContractEntityKeyId) && record.ContractType != null && record.ContractGroup != null && _presenter.Validate(record, IsNew, false).Success;
        }

        protected override string DeleteRefusal(EntityContract record)
        {
            return _presenter.HasDocuments(record.Id) ? Language.Translate("O contrato tem documentos associados!") : null;
        }

        protected override object KeyOf(EntityContract record)
        {
            return record.Id;
        }

        public override PresenterBase<EntityContract> Presenter
        {
            get { return _presenter; }
        }

        public override string Title
        {
            get { return Language.Translate(38759) + (IsNew ? string.Empty : ": " + Record.Id + " " + Record.ContractEntityName); }
        }
    }
}
