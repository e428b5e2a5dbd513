using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The equipment screen of the S.A.T. (ribbon "Equipment"): one equipment at a time, edited as a
    /// copy and saved through EquipmentPresenter, with its type, brand and model; a brand or model
    /// typed in that doesn't exist yet is made on the spot and stored with the equipment (the
    /// presenter saves it when it is marked temporary). The type, brand, model and customer
    /// screens open from here.
    /// </summary>
    public class EquipmentViewModel : EntityViewModel<Equipment>
    {
        private readonly EquipmentPresenter _presenter = new EquipmentPresenter();
        private readonly EquipmentBrandPresenter _brandPresenter = new EquipmentBrandPresenter();
        private readonly EquipmentModelPresenter _modelPresenter = new EquipmentModelPresenter();
        private Equipment _equipment;
        private bool _isNew;

        public EquipmentViewModel()
        {
            SupportsNavigation = true;
            NewEntity(null);
        }

        public Equipment Equipment
        {
            get { return _equipment; }
        }

        /// <summary>The key of the customer the equipment belongs to; empty when it has none.</summary>
        public string EntityId
        {
            get { return _equipment.Entity == null ? string.Empty : _equipment.Entity.KeyId; }
        }

        public void SetEquipment(Equipment equipment)
        {
            _isNew = false;
            _equipment = JsonConvert.DeserializeObject<Equipment>(JsonConvert.SerializeObject(equipment));
            SetModel(_equipment);
            RaiseProperties();
        }

        public void AddNewBrand(string description)
        {
            _equipment.Brand = new EquipmentBrand() { KeyId = _brandPresenter.GetNextFreeKeyId(), Description = description, Temporary = true };
            RaisePropertyChanged("Equipment");
        }

        /// <summary>A model typed in belongs to the equipment's brand.</summary>
        public void AddNewModel(string description)
        {
            _equipment.Model = new EquipmentModel() { KeyId = _modelPresenter.GetNextFreeKeyId(), Description = description, BrandKeyId = _equipment.Brand.KeyId, Temporary = true };
            RaisePropertyChanged("Equipment");
        }

        public void NewEquipmentType()
        {
            Views.ShowEntityView(new EquipmentTypeViewModel(), null);
        }

        public void NewEquipmentBrand()
        {
            Views.ShowEntityView(new EquipmentBrandViewModel(), null);
        }

        public void NewEquipmentModel()
        {
            Views.ShowEntityView(new EquipmentModelViewModel(), null);
        }

        public void EditCustomerInfo()
        {
            if (_equipment.Entity != null)
                Views.ShowEntityView(new CustomerViewModel(), _equipment.Entity);
        }

        public override void NewEntity(CommandParameter param = null)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _equipment = new Equipment() { Id = _presenter.GetNextFreeId() };
            RaiseProperties();
        }

        /// <summary>An equipment needs a description; the customer's address is its own.</summary>
        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_equipment.Description))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_equipment, _isNew))
            {
                _isNew = false;
                _equipment.Brand.Temporary = false;
                _equipment.Model.Temporary = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_equipment);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_isNew || !_presenter.Delete(_equipment))
                return;
            RaiseRefreshData();
            SetModel(null);
            CloseView(null);
        }

        protected override void NavigateFirst()
        {
            Navigate(0);
        }

        protected override void NavigateLast()
        {
            Navigate(_presenter.EquipmentList.Count - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(IndexOf(_equipment) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(IndexOf(_equipment) - 1);
        }

        private int IndexOf(Equipment equipment)
        {
            for (int i = 0; i < _presenter.EquipmentList.Count; i++)
                if (_presenter.EquipmentList[i].Id == equipment.Id)
                    return i;
            return -1;
        }

        private void Navigate(int index)
        {
            if (index >= 0 && index < _presenter.EquipmentList.Count)
                SetEquipment(_presenter.EquipmentList[index]);
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Equipment");
            RaisePropertyChanged("EntityId");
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
            get { return null; }
        }

        public override Equipment Model
        {
            get { return _equipment; }
        }

        public override PresenterBase<Equipment> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _equipment; }
        }

        public override Type ModelType
        {
            get { return typeof(Equipment); }
        }

        public override string Title
        {
            get { return Language.Translate(37478) + (_isNew || _equipment == null ? string.Empty : ": " + _equipment.Description); }
        }
    }
}
