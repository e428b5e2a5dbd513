/*
 * Stores ExtraTablesAndFieldsSettings records through a provider and acts as an IProvider
 * publisher that notifies subscribers after each successful save or delete. Extra tables and extra
 * fields are wrapped into a settings record: Data holds the object serialized to JSON, Description
 * holds its Name, AssetsType tags the kind and UserId is the current user's. The constructor
 * registers the instance with SubscriberManager and the finalizer unregisters it. Notify reaches
 * only subscribers whose SubscribingTypes contain the notifying type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Presenter
{
    public class ExtraTablesAndFieldsSettingsPresenter : PresenterBase<ExtraTablesAndFieldsSettings>, IProvider
    {
        private ExtraTablesAndFieldsSettingsProvider _provider;
        /// <summary>
        /// A fresh GUID string per instance, so every presenter has its own ProviderKey.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        /// <summary>
        /// ExtraTablesAndFieldsSettings is the only type advertised in ProvidingTypes.
        /// </summary>
        private List<Type> _providingTypes = new List<Type>()
        {
            typeof(ExtraTablesAndFieldsSettings)
        };

        public ExtraTablesAndFieldsSettingsPresenter()
        {
            // Registration happens before _provider is assigned.
            SubscriberManager.Attach(this);
            _provider = new ExtraTablesAndFieldsSettingsProvider();
        }

        /// <summary>
        /// Unregistration happens only when the garbage collector finalizes the instance, not at
        /// any fixed point in the program.
        /// </summary>
        ~ExtraTablesAndFieldsSettingsPresenter()
        {
            SubscriberManager.Detach(this);
        }

        /// <summary>
        /// Returns null on any provider exception, without logging.
        /// </summary>
        public ExtraTablesAndFieldsSettings Get(string guid)
        {
            try
            {
                return _provider.Get(guid);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Description is filled from the table or field Name by the Save overloads, so fieldName
        /// is matched against it. Only the first match is returned; null comes back when nothing
        /// matches or the provider throws.
        /// </summary>
        public ExtraTablesAndFieldsSettings Get(string fieldName, string typeName, int assetsType)
        {
            try
            {
                return _provider.GetAll(typeName, assetsType).FirstOrDefault(x => x.Description == fieldName);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public bool Save(ExtraFieldsTable extraTable, string typeName, bool isNew)
        {
            // SystemSettings.CurrentUser is read while the record is built, outside any try block,
            // so a null current user throws before anything is saved.
            ExtraTablesAndFieldsSettings setting = new ExtraTablesAndFieldsSettings
            {
                Guid = extraTable.Guid,
                TypeName = typeName,
                Description = extraTable.Name,
                AssetsType = AssetsType.ExtraTable,
                UserId = SystemSettings.CurrentUser.Id,
                PermissionType = extraTable.PermissionType,
                AllowInDocuments = extraTable.AllowInDocuments,
                Data = JsonConvert.SerializeObject(extraTable)
            };

            // Subscribers are notified only after the provider accepts the record: Create for a
            // new record, Update otherwise.
            if (_provider.Save(setting, isNew))
            {
                if (isNew)
                    Notify(typeof(ExtraTablesAndFieldsSettings), setting, NotifyingAction.Create);
                else
                    Notify(typeof(ExtraTablesAndFieldsSettings), setting, NotifyingAction.Update);
                return true;
            }

            return false;
        }

        public bool Save(EntityExtraField extraField, string typeName, int permission, bool isNew)
        {
            // Unlike the table overload, the permission comes from the caller and AllowInDocuments
            // is left at its default.
            ExtraTablesAndFieldsSettings setting = new ExtraTablesAndFieldsSettings
            {
                Guid = extraField.Guid,
                TypeName = typeName,
                PermissionType = permission,
                Description = extraField.Name,
                AssetsType = AssetsType.ExtraField,
                UserId = SystemSettings.CurrentUser.Id,
                Data = JsonConvert.SerializeObject(extraField)
            };

            if (_provider.Save(setting, isNew))
            {
                if (isNew)
                    Notify(typeof(ExtraTablesAndFieldsSettings), setting, NotifyingAction.Create);
                else
                    Notify(typeof(ExtraTablesAndFieldsSettings), setting, NotifyingAction.Update);
                return true;
            }

            return false;
        }

        public bool Delete(string guid)
        {
            // The record is read before deletion so subscribers receive the removed record. Notify
            // is passed whatever Get returned.
            ExtraTablesAndFieldsSettings systemSettingExtra = _provider.Get(guid);

            if (_provider.Delete(guid))
            {
                Notify(typeof(ExtraTablesAndFieldsSettings), systemSettingExtra, NotifyingAction.Delete);
                return true;
            }

            return false;
        }

        public override List<ExtraTablesAndFieldsSettings> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

        public override bool Save(object value, bool isNew)
        {
            // A non-ExtraTablesAndFieldsSettings value throws InvalidCastException here.
            return Save((ExtraTablesAndFieldsSettings)value, isNew);
        }

        /// <summary>
        /// Both branches return result. The early return in the new case has the same effect as
        /// falling through.
        /// </summary>
        public override bool Save(ExtraTablesAndFieldsSettings settings, bool isNew)
        {
            var result = _provider.Save(settings, isNew);
            if (result)
            {
                if (isNew)
                {
	                Notify(typeof(ExtraTablesAndFieldsSettings), settings, NotifyingAction.Create);
                    return result;
                }
                else
	                Notify(typeof(ExtraTablesAndFieldsSettings), settings, NotifyingAction.Update);
            }

            return result;
        }

        public override bool Delete(object value)
        {
            return Delete((ExtraTablesAndFieldsSettings)value);
        }

        /// <summary>
        /// Subscribers get a Delete notification only when the provider reports success.
        /// </summary>
        public override bool Delete(RalnoRa.Entities.ExtraTablesAndFieldsSettings settings)
        {
            var result = _provider.Delete(settings);
            if (result)
	            Notify(typeof(ExtraTablesAndFieldsSettings), settings, NotifyingAction.Delete);

            return result;
        }

        #region Provider
        /// <summary>
        /// Unique identifier for Provider. This identifier is created using Guid class.
        /// </summary>
        public string ProviderKey => this._providerKey;

        /// <summary>
        /// Get list of Subscribers connected to current Provider.
        /// </summary>
        public IList<ISubscriber> Subscribers
        {
            get => this._subscribers;
            // The setter casts to List<ISubscriber>, so assigning any other IList implementation
            // throws InvalidCastException.
            set => this._subscribers = (List<ISubscriber>)value;
        }

        /// <summary>
        /// When implementing this interface, return list of types which this provider supports, so update notifications can be sent properly.
        /// </summary>
        public IEnumerable<Type> ProvidingTypes => this._providingTypes;

        /// <summary>
        /// This method is used to notify subscribers on provider changes.
        /// </summary>
        /// <param name="notifyingType">Type being updated.</param>
        /// <param name="entity">Entity being updated.</param>
        /// <param name="action">Notification action.</param>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            // The live _subscribers list is enumerated, so a subscriber that calls Attach or
            // Detach from inside Update changes the list mid-loop and List enumeration throws
            // InvalidOperationException.
            foreach (ISubscriber subscriber in this._subscribers)
            {
                if (subscriber.SubscribingTypes.Contains(notifyingType))
                    subscriber.Update(notifyingType, entity, action);
            }
        }

        /// <summary>
        /// Method used by Subscribers to attach themselves to the subscribers list.
        /// </summary>
        /// <param name="subscriber">Subscriber to be attached.</param>
        public void Attach(ISubscriber subscriber)
        {
            // Duplicates are ignored, so each subscriber receives one notification per change.
            if (!this._subscribers.Contains(subscriber))
                this._subscribers.Add(subscriber);
        }

        /// <summary>
        /// Method used by Subscribers to detach themselves from the subscribers list.
        /// </summary>
        /// <param name="subscriber">Subscriber to be detached.</param>
        public void Detach(ISubscriber subscriber)
        {
            // Removing a subscriber that is not attached is a no-op, because List.Remove just
            // returns false.
            this._subscribers.Remove(subscriber);
        }
        #endregion
    }
}
