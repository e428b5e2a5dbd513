using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The customer (or supplier: any entity type) screen: one entity shown, edited on a copy and
    /// saved through EntityPresenter, with navigation over the stored entities of its type. A new
    /// entity takes the next code of its entity type (or the next free code). Messages and questions
    /// go through the core's MessageDispatcher; the other screens it opens (contacts, addresses,
    /// sensitive data) are asked for through its events.
    /// </summary>
    public class CustomerViewModel : EntityViewModel<Entity>, ISubscriber, ICachedViewModel
    {
        private readonly EntityPresenter _presenter;
        private readonly int _entityType;
        private Entity _customer;
        private string _prevCustomerKeyId;
        private int _currentIndex = -1;
        private bool _canEditHoldingTax = true;
        private bool _canEditCashRegime = true;
        private EntityConsentmentUCViewModel _entityConsentmentUCViewModel;

        /// <summary>Asks the screen to show the entity's contacts.</summary>
        public EventHandler ShowContactsViewRequest;

        /// <summary>Asks the screen to show the entity's addresses.</summary>
        public EventHandler ShowAddressesViewRequest;

        /// <summary>Asks the screen to show the entity's sensitive data (GDPR).</summary>
        public EventHandler OpenShowSensitiveDataViewRequest;

        /// <summary>Asks the screen for the sensitive-data configuration of the entity's type.</summary>
        public EventHandler OpenSensitiveDataConfigViewRequest;

        /// <summary>Asks the screen to re-read the address and coordinates (set by an address or map lookup).</summary>
        public event EventHandler UpdateBinding;

        /// <summary>Asks the screen to place the entity on the map (GeoLocalize).</summary>
        public EventHandler<GeoLocalizeEventArgs> GeoLocalizeRequest;

        public CustomerViewModel() : this(false)
        {
        }

        /// <param name="forCrmPurpose">Shown inside the CRM screen (it then follows the CRM's customer).</param>
        public CustomerViewModel(bool forCrmPurpose) : this(forCrmPurpose, -1, false)
        {
        }

        /// <param name="entityType">The entity type new entities take and navigation runs over (-1: customers).</param>
        public CustomerViewModel(int entityType) : this(false, entityType, false)
        {
        }

        /// <param name="forceCloseAfterSave">The screen closes once the entity is saved (opened as a dialog to make one).</param>
        public CustomerViewModel(bool forCrmPurpose, int entityType, bool forceCloseAfterSave)
        {
            ForCrmPurpose = forCrmPurpose;
            ForceCloseAfterSave = forceCloseAfterSave;
            _entityType = entityType;
            _presenter = new EntityPresenter(entityType);
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            DisplayMessagesWhenInitializing = true;
            ListEntityTypes = LoadEntityTypes();
        }

        private static List<EntityTypes> LoadEntityTypes()
        {
            try
            {
                return new EntityTypesPresenter().GetEntityList() ?? new List<EntityTypes>();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<EntityTypes>();
            }
        }

        #region Properties

        public bool ForCrmPurpose { get; set; }

        public bool ForceCloseAfterSave { get; set; }

        /// <summary>Messages (saved, deleted, errors) are shown; off while a dialog fills the screen in.</summary>
        public bool DisplayMessagesWhenInitializing { get; set; }

        /// <summary>The entity type the screen makes entities of (-1 when opened for customers in general).</summary>
        public int EntityTypeId => _entityType;

        public override bool IsCRM => ForCrmPurpose;

        /// <summary>The entity shown (a copy of the stored one while it is edited).</summary>
        public Entity Customer
        {
            get { return _customer; }
            set { SetCustomer(value); }
        }

        /// <summary>The last entity saved by this screen.</summary>
        public Entity SavedEntity { get; private set; }

        /// <summary>
        /// The shown entity's code. Setting a code shows the stored entity with it; an unknown code
        /// starts a new entity with that code.
        /// </summary>
        public string KeyId
        {
            get { return _customer?.KeyId; }
            set
            {
                if (_customer != null && value == _customer.KeyId)
                    return;
                Entity stored = _presenter.GetCustomer(value);
                if (stored != null)
                {
                    SetCustomer(stored);
                }
                else if (_customer != null && IsNew)
                {
                    _customer.KeyId = value;
                    RaisePropertyChanged("KeyId");
                }
                else
                {
                    NewEntity(null);
                    _customer.KeyId = value;
                    RaisePropertyChanged("KeyId");
                }
            }
        }

        /// <summary>The code the entity had when it was shown (a changed code renames it on save).</summary>
        public string PrevCustomerKeyId
        {
            get { return _prevCustomerKeyId; }
            set { _prevCustomerKeyId = value; RaisePropertyChanged("PrevCustomerKeyId"); }
        }

        public List<EntityTypes> ListEntityTypes { get; private set; }

        public List<DeliveryRegionBE> ListDeliveryRegion => GlobalVars.GlobalListDeliveryRegion?.ToList() ?? new List<DeliveryRegionBE>();

        /// <summary>
        /// Holding tax may be edited by users with the right, on entities that are not the final consumer, while the
        /// screen leaves it open (the chosen holding tax type).
        /// </summary>
        public bool CanEditHoldingTax
        {
            get { return _canEditHoldingTax && _customer != null && !IsFinalConsumer && (SystemSettings.CurrentUser?.CheckActionPermission(nameof(CustomerViewModel) + ".HoldingTax") ?? true); }
            set { _canEditHoldingTax = value; RaisePropertyChanged("CanEditHoldingTax"); }
        }

        /// <summary>The cash VAT regime may be set on entities that are not the final consumer, while the screen leaves it open.</summary>
        public bool CanEditCashRegime
        {
            get { return _canEditCashRegime && _customer != null && !IsFinalConsumer; }
            set { _canEditCashRegime = value; RaisePropertyChanged("CanEditCashRegime"); }
        }

        /// <summary>The GDPR consent panel of the screen (the screen links its Model to Customer).</summary>
        public EntityConsentmentUCViewModel EntityConsentmentUserControlViewModel
        {
            get { return _entityConsentmentUCViewModel ?? (_entityConsentmentUCViewModel = new EntityConsentmentUCViewModel()); }
        }

        /// <summary>The screen is kept by the view cache (ViewHelper) and shown again.</summary>
        public bool Cached { get; set; }

        private bool IsFinalConsumer => _customer != null && _customer.Vat == "999999990";

        public bool CanViewBalance => SystemSettings.CurrentUser?.CheckActionPermission(nameof(CustomerViewModel) + ".ShowBalance") ?? true;

        /// <summary>The shown entity's balance (documents due less paid).</summary>
        public EntityBalance Balance => _customer == null || IsNew ? null : _presenter.GetEntityBalance(_customer.KeyId);

        #endregion

        #region Showing an entity

        /// <summary>Shows a copy of the entity (a new one when null).</summary>
        public void SetCustomer(Entity entity)
        {
            if (entity == null)
            {
                NewEntity(null);
                return;
            }
            _customer = entity.Clone();
            IsNew = entity.IsNew;
            _prevCustomerKeyId = _customer.KeyId;
            _currentIndex = _presenter.GetCustomerIndex(_customer.KeyId);
            IsBeingEdited = false;
            SetModel(_customer);
            RaiseProperties();
        }

        /// <summary>
        /// Starts a new entity, filled from the given one when there is one (an issuer read from
        /// an imported document); askToSave: the shown entity may be left only when its changes are
        /// not wanted.
        /// </summary>
        public void SetNewEntity(bool askToSave = true, Entity template = null)
        {
            if (askToSave && !CanCloseRecord())
                return;
            NewEntity(null);
            if (template != null)
            {
                string keyId = _customer.KeyId;
                _customer = template.Clone();
                _customer.KeyId = string.IsNullOrEmpty(template.KeyId) ? keyId : template.KeyId;
                _customer.EntityType = _entityType < 0 ? EntityTypes.CUSTOMER : _entityType;
                _customer.IsNew = true;
                SetModel(_customer);
                RaiseProperties();
            }
        }

        public override void UpdateModel(object model, bool isEntityModel)
        {
            var entity = model as Entity;
            if (entity == null)
                return;
            if (isEntityModel)
            {
                // A saved entity model fills a new entity: the code stays the new one.
                string keyId = IsNew && _customer != null ? _customer.KeyId : _presenter.GetNextFreeCustomerId();
                _customer = entity.Clone();
                _customer.KeyId = keyId;
                _customer.IsNew = true;
                IsNew = true;
                SetModel(_customer);
                RaiseProperties();
            }
            else
            {
                SetCustomer(entity);
            }
        }

        /// <summary>The types the entity belongs to, by id.</summary>
        public void SetTypesEntity(IEnumerable<int> typeIds)
        {
            if (_customer == null || typeIds == null)
                return;
            _customer.Types = new Dictionary<int, EntityTypes>();
            foreach (int id in typeIds)
            {
                EntityTypes type = ListEntityTypes.FirstOrDefault(x => x.Id == id);
                if (type != null)
                    _customer.Types[id] = type;
            }
            RaisePropertyChanged("Customer");
        }

        /// <summary>Takes the address chosen on the map or in the address search.</summary>
        public void SetEntityAddress(EntityAddress address)
        {
            if (_customer == null || address == null)
                return;
            _customer.Address = address.AddressLine1;
            _customer.PostalCode = address.PostalCode;
            _customer.City = address.City;
            if (!string.IsNullOrEmpty(address.Country))
                _customer.Country = address.Country;
            RaisePropertyChanged("Customer");
            UpdateBinding?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateListEntityTypes()
        {
            ListEntityTypes = LoadEntityTypes();
            RaisePropertyChanged("ListEntityTypes");
        }

        public void UpdateListDeliveryRegion()
        {
            RaisePropertyChanged("ListDeliveryRegion");
        }

        public void ViewRestoredFromCache()
        {
            if (_customer != null && !IsNew)
            {
                Entity stored = _presenter.GetCustomer(_customer.KeyId);
                if (stored != null)
                    SetCustomer(stored);
            }
        }

        public void ShowContactsView(CommandParameter param = null)
        {
            ShowContactsViewRequest?.Invoke(this, EventArgs.Empty);
        }

        public void ShowAddressesView(CommandParameter param = null)
        {
            ShowAddressesViewRequest?.Invoke(this, EventArgs.Empty);
        }

        public void GeoLocalize(CommandParameter param = null)
        {
            if (_customer != null)
                GeoLocalizeRequest?.Invoke(this, new GeoLocalizeEventArgs(_presenter));
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Customer");
            RaisePropertyChanged("KeyId");
            RaisePropertyChanged("PrevCustomerKeyId");
            RaisePropertyChanged("IsNew");
            RaisePropertyChanged("Title");
            RaisePropertyChanged("CanEditHoldingTax");
            RaisePropertyChanged("CanEditCashRegime");
            RaisePropertyChanged("Balance");
        }

        #endregion

        #region Commands

        /// <summary>
        /// A new entity of the screen's type, with the next code of that type (or the next free
        /// code) and the default payment mode and region.
        /// </summary>
        public override void NewEntity(CommandParameter param)
        {
            Entity entity = _presenter.CreateNewEntity();
            int type = _entityType < 0 ? EntityTypes.CUSTOMER : _entityType;
            entity.EntityType = type;
            EntityTypes typeBE = ListEntityTypes.FirstOrDefault(x => x.Id == type);
            string keyId = typeBE != null ? EntityPresenter.GetEntityKeyIdForEntityType(typeBE) : string.Empty;
            entity.KeyId = string.IsNullOrEmpty(keyId) ? _presenter.GetNextFreeCustomerId() : keyId;
            if (typeBE != null)
                entity.Types[type] = typeBE;
            entity.IsNew = true;
            _customer = entity;
            _prevCustomerKeyId = entity.KeyId;
            _currentIndex = -1;
            IsNew = true;
            IsBeingEdited = false;
            SetModel(_customer);
            RaiseProperties();
            NewExtraFieldsRegistries();
            OnCreate(_customer);
        }

        /// <summary>
        /// Checks the rights, the required data and the scripts, then saves (renaming the entity
        /// when its code changed). True when it was saved.
        /// </summary>
        public bool Save()
        {
            if (_customer == null)
                return false;
            string right = IsNew ? ".new" : ".edit";
            if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.CheckActionPermission(nameof(CustomerViewModel) + right))
            {
                Message(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return false;
            }

            FunctionResponse response = _presenter.Validate(_customer);
            response.Merge(ExtraFieldsViewModel.Validate(_customer));
            response.Merge(Validate(null));
            if (string.IsNullOrWhiteSpace(_customer.KeyId))
                response.AppendError(Language.Translate(32316));
            if (!response.Success)
            {
                OnResponseUnsuccess(response);
                return false;
            }

            bool wasNew = IsNew;
            bool renamed = !wasNew && !string.IsNullOrEmpty(_prevCustomerKeyId) && _prevCustomerKeyId != _customer.KeyId;
            bool saved;
            if (renamed)
            {
                string newKeyId = _customer.KeyId;
                _customer.KeyId = _prevCustomerKeyId;
                saved = _presenter.Save(_customer, false, true, newKeyId);
            }
            else
            {
                saved = _presenter.Save(_customer, wasNew);
            }

            if (!saved)
            {
                Message(ViewMessageImage.Error, Language.Translate(32296), Language.Translate(32323));
                return false;
            }

            OnResponseSuccess();
            IsNew = false;
            _customer.IsNew = false;
            _prevCustomerKeyId = _customer.KeyId;
            _currentIndex = _presenter.GetCustomerIndex(_customer.KeyId);
            SavedEntity = _customer;
            Message(ViewMessageImage.Information, Language.Translate(32296), Language.Translate(32420) + " \"" + _customer.Name + "\" " + Language.Translate(wasNew ? 32421 : 32422));
            OnSaved(_customer, wasNew);
            RaiseRefreshData();
            RaiseProperties();
            OnEntitySaved(_customer);
            if (ForceCloseAfterSave)
                RaiseViewClosureRequest(true);
            return true;
        }

        public override void SaveEntity(CommandParameter param)
        {
            Save();
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (_customer == null || IsNew)
                return;
            if (SystemSettings.CurrentUser != null && !SystemSettings.CurrentUser.CheckActionPermission(nameof(CustomerViewModel) + ".delete"))
            {
                Message(ViewMessageImage.Warning, Language.Translate(32302), Language.Translate(32417));
                return;
            }
            FunctionResponse response = ValidateDeletion();
            if (!response.Success)
            {
                OnResponseUnsuccess(response);
                return;
            }
            if (!_presenter.CanDelete(_customer))
                return;
            Entity deleted = _customer;
            if (_presenter.Delete(deleted))
            {
                DeleteExtraFieldsRegistries();
                OnDelete(deleted);
                RaiseRefreshData();
                Entity next = _presenter.GetEntityByIndex(Math.Max(0, Math.Min(_currentIndex, _presenter.LastCustomerIndex)));
                if (next != null)
                    SetCustomer(next);
                else
                    NewEntity(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(0);
        }

        protected override void NavigatePrevious()
        {
            Navigate(_currentIndex <= 0 ? 0 : _currentIndex - 1);
        }

        protected override void NavigateNext()
        {
            Navigate(_currentIndex < 0 ? 0 : Math.Min(_currentIndex + 1, _presenter.LastCustomerIndex));
        }

        protected override void NavigateLast()
        {
            Navigate(_presenter.LastCustomerIndex);
        }

        private void Navigate(int index)
        {
            if (index < 0 || !CanCloseRecord())
                return;
            Entity entity = _presenter.GetEntityByIndex(index);
            if (entity != null)
                SetCustomer(entity);
        }

        private void Message(ViewMessageImage image, string title, string text)
        {
            if (DisplayMessagesWhenInitializing)
                MessageDispatcher.ViewMessage(image, title, text);
        }

        #endregion

        #region ViewModelBase

        public override Entity Model => _customer;

        public override PresenterBase<Entity> Presenter => _presenter;

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => _customer;

        public override Type ModelType => typeof(Entity);

        public override string Title
        {
            get
            {
                string caption = Language.Translate(_entityType == EntityTypes.SUPPLIER ? 30153 : 30152);
                return _customer == null || IsNew ? caption : caption + " " + _customer.KeyId + " - " + _customer.Name;
            }
        }

        public override string[] BindingEntityKeysValues => _customer == null ? new string[0] : new[] { _customer.KeyId };

        public override string EntityTableName => "Entities";

        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;
            switch (param.Action)
            {
                case "save":
                    return _customer != null && (IsNew ? Permission.New || SystemSettings.CurrentUser == null : Permission.Edit || SystemSettings.CurrentUser == null);
                case "delete":
                    return _customer != null && !IsNew;
                case "first":
                case "previous":
                    return _currentIndex != 0 && _presenter.LastCustomerIndex >= 0;
                case "next":
                case "last":
                    return _currentIndex < _presenter.LastCustomerIndex;
                default:
                    return true;
            }
        }

        #endregion
    }
}
