/*
 * Serves sales zones from the shared list GlobalVars.GlobalListSalesZones and keeps that list, the
 * provider and the subscribers notified through IProvider in step. Construction registers the
 * presenter with SubscriberManager, and finalization detaches it. A successful Save or Delete
 * calls DataOperationsManager and then the global list, then notifies subscribers, and finally
 * shows a message. A zone with Id 0 is never handed out by GetEntity or GetSaleZoneFromGlobalVars.
 * The IEntityLookup members resolve search text or ids to a zone plus its Id and Description.
 */
namespace RalnoRa.Presenter
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Entities;
    using Framework;
    using GC.Core.ViewModel;
    using Data;
    using RalnoRa.GC.Reports.Utils;
    using static RalnoRa.Utils.Localization;
    using RalnoRa.Utils;

    public class SalesZonePresenter : PresenterBase<SalesZone>, IProvider, IEntityLookup<SalesZone, int>
    {
        SalesZoneProvider _provider;
        /// <summary>
        /// Each instance gets a random GUID string as its ProviderKey.
        /// </summary>
        string _providerKey = System.Guid.NewGuid().ToString();
        List<ISubscriber> _subscribers = new List<ISubscriber>();
        List<Type> _providingTypes = new List<Type>() { typeof(SalesZone)};

        public SalesZonePresenter()
        {
            SubscriberManager.Attach(this);
			_provider = new SalesZoneProvider();
        }

		~SalesZonePresenter()
        {
            SubscriberManager.Detach(this);
        }

        public bool Exists(int id)
        {
            return _provider.Exists(id);
        }

        /// <summary>
        /// The next id comes from the provider, not from the cached list.
        /// </summary>
        public int GetNextId() {
            return _provider.GetNextId();
        }

        // Overloaded member for convenience.
        public bool Save(SalesZone _model)
        {
            // Determine whether isNew or not.
            return this.Save(_model, !this.Exists(_model.Id));
        }

        public SalesZone GetSaleZone(int id)
        {
            return GlobalVars.GlobalListSalesZones.FirstOrDefault(x => x.Id == id);
        }

        #region PresenterBase members
        /// <summary>
        /// The shared global list itself is returned, so a caller that changes it changes the cache
        /// every other presenter sees.
        /// </summary>
        public override List<SalesZone> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalListSalesZones;
        }

        public override SalesZone GetEntity<K>(K id)
        {
            int _id;
            SalesZone saleZone = null;


            // Any key type is converted to a string and parsed, so both the int 5 and the string
            // "5" find zone 5. Text that does not parse falls through to the "not found" message.
            if (int.TryParse((string)Convert.ChangeType(id, typeof(string)), out _id))
            {
                saleZone = GlobalVars.GlobalListSalesZones.FirstOrDefault(x => x.Id == _id);
            }

            if (saleZone != null)
            {
                // A zone with Id 0 is shown a message and yields null instead of being returned.
                if (saleZone.Id == 0)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32284), Language.Translate(32456) + " \"" + saleZone.Id.ToString() + "\" " + Language.Translate(32457));
                }
                else
                {
                    return saleZone;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32284), Language.Translate(32456) + " \"" + id + "\" " + Language.Translate(32458));
            }
            
            return null;
        }

        public override bool Save(SalesZone value, bool isNew)
        {
            bool ret = false;
            try
            {
                if (_provider.Save(value, isNew))
                {
                    if (isNew)
                    {
                        DataOperationsManager.OnCreate(value);
                        GlobalVars.GlobalListSalesZones.Add(value);
                        this.Notify(typeof(SalesZone), value, NotifyingAction.Create);
                        ret = true;
                    }
                    else
                    {
                        DataOperationsManager.OnUpdate(value);
                        // The cached zone is replaced by position. If no cached zone has this Id,
                        // FindIndex gives -1, the indexer throws, and the catch below turns this
                        // into the failure message after the provider has already saved.
                        int i = GlobalVars.GlobalListSalesZones.FindIndex(x => x.Id == value.Id);

                        GlobalVars.GlobalListSalesZones[i] = value;
                    this.Notify(typeof(SalesZone), value, NotifyingAction.Update);
            ret = true;
                    }
                }
            }
            catch (Exception ex)
            {

            }

            // Every path, including a swallowed exception, ends in exactly one user message
            // matching the result.
            if (ret)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Ok, Language.Translate(32296), Language.Translate(32459));
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32296), Language.Translate(32460));
            }

            return  ret;
        }

        public override bool Delete(SalesZone value)
        {
            // The permission name is built from the view model type, giving
            // "SalesZoneViewModel.delete".
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(SalesZoneViewModel).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32302), Language.Translate(32417));
                return false;
            }

            MessageResult result = MessageResult.None;

            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(32461), Language.Translate(32462), MessageButton.YesNo, MessageImage.Question);
            }

            // When confirmation is turned off, result stays None and the delete proceeds without
            // asking.
            if (result == MessageResult.Yes || !Framework.SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                if (_provider.Delete(value))
                {
                    DataOperationsManager.OnDelete(value);
                    // There is no try here, so the zone must be in the global list. A missing one
                    // makes RemoveAt(-1) throw after the provider has already deleted it.
                    int i = GlobalVars.GlobalListSalesZones.FindIndex(x => x.Id == value.Id);

                    GlobalVars.GlobalListSalesZones.RemoveAt(i);
                    this.Notify(typeof(SalesZone), value, NotifyingAction.Delete);
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(32456) + " \"" + value.Description + "\" " + Language.Translate(32463));

                    return true;
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32377), Language.Translate(32464));
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike GetEntityList, this reads fresh data from the provider and ignores the global
        /// cache.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return _provider.GetAll();
        }

		public override bool Save(object value, bool isNew)
        {
            return this.Save((SalesZone)value, isNew);
        }

        public override bool Delete(object value)
        {
            return this.Delete((SalesZone)value);
        }
        #endregion

        public int LastSaleZoneIndex {
			get {
				// With three zones this gives 2. An empty list gives -1.
				return GlobalVars.GlobalListSalesZones.Count - 1;
			}
		}

        public SalesZone GetSaleZoneFromGlobalVars(int currentIndex)
        {
            
            // An index past the end, or a zone with Id 0, gives null. A negative index is not
            // checked and makes the indexer throw.
            if (currentIndex < GlobalVars.GlobalListSalesZones.Count)
            {
                if (GlobalVars.GlobalListSalesZones[currentIndex].Id == 0)
                {
                    return null;
                }
                else
                {
                    return GlobalVars.GlobalListSalesZones[currentIndex];
                }

            }

            return null;
        }

		public int GetSaleZoneIndex(SalesZone saleZone)
		{
			// Zones are matched by Id, not by reference. An absent zone gives -1.
			return GlobalVars.GlobalListSalesZones.FindIndex(x => x.Id == saleZone.Id);
		}


        #region IProvider members

        public string ProviderKey
        {
            get { return _providerKey; }
        }

        public IList<ISubscriber> Subscribers
        {
            get
            {
                return _subscribers;
            }
            set
            {
                // The setter casts to List<ISubscriber>, so any other IList implementation throws
                // InvalidCastException.
                _subscribers = (List<ISubscriber>)value;
            }
        }

        public IEnumerable<Type> ProvidingTypes
        {
            get { return _providingTypes; }
        }

        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            foreach (ISubscriber s in _subscribers)
            {
                // Only subscribers that declare the notifying type receive the update.
                if (s.SubscribingTypes.Contains(notifyingType))
                    s.Update(notifyingType, entity, action);
            }
        }

        public void Attach(ISubscriber subscriber)
        {
            // A second subscriber with an existing SubscriberKey is ignored, so repeated attaches
            // never cause duplicate notifications.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
                _subscribers.Add(subscriber);
        }

        public void Detach(ISubscriber subscriber)
        {
            _subscribers.Remove(subscriber);
        }
        #endregion

        #region IEntityLookup members
        /// <summary>
        /// Method that finds an entity in the search box.
        /// </summary>
        /// <param name="parent">all the entities' list</param>
        /// <param name="searchString">string typed in the search box</param>
        /// <param name="id">returns the id of the entity</param>
        /// <param name="description">returns the description of the entity</param>
        /// <returns>the entity found, or null</returns>
        public SalesZone Find(object parent, string searchString, out int id, out string description)
        {
            // The parent argument is not used. The search runs the same way as the overload
            // without it.
            return this.Find(searchString, out id, out description);
        }

        public SalesZone Find(string searchString, out int EntityKeyId, out string description)
        {
            // The outputs default to 0 and an empty string, so callers get these when nothing
            // matches.
            EntityKeyId = 0;
            description = string.Empty;
            SalesZone _saleZone;
            //Find the entity
            _saleZone = RalnoRa.GC.Core.Utils.Search.FindEntity(this, (SalesZone)null, searchString, false, false, false);

            if (_saleZone != null)
            {
                EntityKeyId = _saleZone.Id;
                description = _saleZone.Description;
            }

            return _saleZone;
        }

        public SalesZone Find(object parent, List<SalesZone> list, string searchString, out int EntityKeyId, out string description)
        {
            EntityKeyId = 0;
            description = string.Empty;
            SalesZone _saleZone;

            // The search runs over the caller's list rather than the global one.
            _saleZone = RalnoRa.GC.Core.Utils.Search.FindEntity<SalesZone>(list, null, searchString, false, null);
            if (_saleZone != null)
            {
                EntityKeyId = _saleZone.Id;
                description = _saleZone.Description;
            }

            return _saleZone;
        }

        public string GetDescription(ref int EntityKeyId, out SalesZone Entity)
        {
            // The ref parameter is copied into a local because C# lambdas cannot capture ref
            // parameters. EntityKeyId itself is never changed.
            int zoneid = EntityKeyId;
            Entity = GlobalVars.GlobalListSalesZones.FirstOrDefault(x => x.Id == zoneid);
            if (Entity != null)
            {
                return Entity.Description;
            }

            return string.Empty;
        }

        public void GetKeyAndDescription(SalesZone value, out int keyId, out string Description)
        {
            // A null zone maps to key 0 and an empty description.
            keyId = value == null ? 0 : value.Id;
            Description = value == null ? string.Empty : value.Description;
        }
        #endregion


    }
}
