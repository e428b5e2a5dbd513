using System;
using Newtonsoft.Json;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The contacts of the customers (ribbon "EntityContacts": all of them; a customer's CRM tab:
    /// that customer's, once the customer is given), one contact at a time, edited as a copy and
    /// saved through EntityContactsPresenter. A contact needs a name and its customer.
    /// </summary>
    public class EntityContactsViewModel : EntityViewModel<EntityContactsBE>
    {
        private readonly EntityContactsPresenter _presenter;
        private EntityContactsBE _contact;
        private bool _isNew;

        public EntityContactsViewModel() : this(null, false)
        {
        }

        public EntityContactsViewModel(string entityKeyId, bool useEntity)
        {
            _presenter = new EntityContactsPresenter(entityKeyId, useEntity);
            AllowMultipleInstances = true;
            SupportsNavigation = true;
            NewEntity(null);
        }

        public EntityContactsBE Contact
        {
            get { return _contact; }
            set
            {
                _isNew = false;
                _contact = JsonConvert.DeserializeObject<EntityContactsBE>(JsonConvert.SerializeObject(value));
                SetModel(_contact);
                RaiseProperties();
            }
        }

        /// <summary>In a customer's CRM tab the contacts become that customer's.</summary>
        public override void UpdateModel(object model, bool isEntityModel)
        {
            if (model is EntityContactsBE)
                Contact = (EntityContactsBE)model;
            else if (model is Account)
            {
                _presenter.CurrentEntityKeyId = ((Account)model).KeyId;
                NewEntity(null);
            }
        }

        /// <summary>
        /// The user of the makers' community site for the contact (the community menu of the
        /// contacts' CRM tab): that site isn't part of this program, so it is refused.
        /// </summary>
        public void CreateUser(CommandParameter param)
        {
            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(36700));
        }

        public void ResetPassword(CommandParameter param)
        {
            CreateUser(param);
        }

        public override void NewEntity(CommandParameter param)
        {
            if (param != null && !CanCloseRecord())
                return;
            _isNew = true;
            _contact = new EntityContactsBE() { EntityKeyId = _presenter.CurrentEntityKeyId ?? string.Empty, Name = string.Empty, PicturePath = string.Empty };
            SetModel(_contact);
            RaiseProperties();
        }

        public override void SaveEntity(CommandParameter param)
        {
            if (string.IsNullOrWhiteSpace(_contact.Name) || string.IsNullOrWhiteSpace(_contact.EntityKeyId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Title, Language.Translate(37424));
                return;
            }
            if (_presenter.Save(_contact, _isNew))
            {
                _isNew = false;
                OnResponseSuccess();
                RaiseRefreshData();
                OnEntitySaved(_contact);
                RaiseProperties();
            }
        }

        public override void DeleteEntity(CommandParameter param)
        {
            if (!_isNew && _presenter.Delete(_contact))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        protected override void NavigateFirst()
        {
            Navigate(0);
        }

        protected override void NavigateLast()
        {
            Navigate(_presenter.LastContactIndex);
        }

        protected override void NavigateNext()
        {
            Navigate(_isNew ? 0 : _presenter.GetContactIndex(_contact) + 1);
        }

        protected override void NavigatePrevious()
        {
            Navigate(_isNew ? _presenter.LastContactIndex : _presenter.GetContactIndex(_contact) - 1);
        }

        private void Navigate(int index)
        {
            EntityContactsBE contact = index < 0 ? null : _presenter.GetContactFromIndex(index);
            if (contact != null)
                Contact = contact;
        }

        protected override void RaiseProperties()
        {
            RaisePropertyChanged("Contact");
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
            get { return new string[] { _contact.Id.ToString() }; }
        }

        public override EntityContactsBE Model
        {
            get { return _contact; }
        }

        public override PresenterBase<EntityContactsBE> Presenter
        {
            get { return _presenter; }
        }

        public override PresenterBase BasePresenter
        {
            get { return _presenter; }
        }

        public override object BaseModel
        {
            get { return _contact; }
        }

        public override Type ModelType
        {
            get { return typeof(EntityContactsBE); }
        }

        public override string Title
        {
            get { return Language.Translate(38040) + (_isNew ? string.Empty : ": " + _contact.Name); }
        }
    }
}
