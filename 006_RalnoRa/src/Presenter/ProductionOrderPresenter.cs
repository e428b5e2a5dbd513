/*
 * Serves production orders to generic list, lookup and search screens through one
 * ProductionOrderProvider. After each successful save, delete or soft delete, it reports the
 * change to DataOperationsManager and notifies those of its own subscribers whose SubscribingTypes
 * include ProductionOrder. Each instance registers itself with SubscriberManager on construction
 * under a fresh random ProviderKey. An optional fixed series narrows GetAll. Lookups identify an
 * order by the text "serie/number", which Find and GetKeyAndDescription produce and GetDescription
 * parses back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using MyObject = RalnoRa.Entities.ProductionOrder;

namespace RalnoRa.Presenter
{
    public class ProductionOrderPresenter: PresenterBase<MyObject>, IProvider, IEntityLookup<MyObject, string>
    {
        private ProductionOrderProvider _provider;

        /// <summary>
        /// A new Guid string per instance, so each presenter has its own key.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();        
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        private List<Type> _providingTypes = new List<Type>() { typeof(MyObject) };
        /// <summary>
        /// Null means GetAll is not limited to one series; the serieId constructor sets it.
        /// </summary>
        private int? _fixedSerieId = null;

        public ProductionOrderPresenter()
        {
            _provider = new ProductionOrderProvider();
            SubscriberManager.Attach(this);
        }

        public ProductionOrderPresenter(int serieId)
        {
            _provider = new ProductionOrderProvider();
            _fixedSerieId = serieId;
            SubscriberManager.Attach(this);
        }

        public MyObject GetProductionOrder(Guid guid)
        {
            return _provider.Get(guid);
        }

        public string ProviderKey
        {
            get { return _providerKey; }
        }

        public IEnumerable<Type> ProvidingTypes
        {
            get { return _providingTypes.AsEnumerable(); }
        }

        public IList<ISubscriber> Subscribers
        {
            get
            {
                return _subscribers;
            }
            set 
            {
                // The setter casts, so an IList that is not a List<ISubscriber> throws here.
                _subscribers = (List<ISubscriber>)value; 
            }
        }

        public void Attach(ISubscriber subscriber)
        {
            // Duplicates are detected by SubscriberKey, so a second object with the same key is
            // ignored.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Detach(ISubscriber subscriber)
        {
            // Removal uses the list's Equals comparison, not SubscriberKey.
            _subscribers.Remove(subscriber);
        }

        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            foreach (ISubscriber subcriber in _subscribers)
            {
                // Only subscribers that declare the notifying type receive the update.
                if (subcriber.SubscribingTypes.Contains(notifyingType))
                {
                    subcriber.Update(notifyingType, entity, action);
                }
            }
        }

        public override bool Delete(MyObject value)
        {
            MessageResult result = MessageResult.Yes;
            // The confirmation prompt appears only when the current user's preference asks for it;
            // otherwise result stays Yes.
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(StringId.GC_ProdOrder), Language.Translate(StringId.ConfirmOrderRemoval), MessageButton.YesNo, MessageImage.Question);
            }

            if (result == MessageResult.Yes || SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation == false)
            {
                try
                {
                    // A false return or an exception (logged) from the provider gives false, and
                    // nothing is reported or notified.
                    if (_provider.Delete(value))
                    {
                        DataOperationsManager.OnDelete(value);
                        Notify(typeof(MyObject), value, NotifyingAction.Delete);
                        return true;
                    }
                    else
                        return false;
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override bool Delete(Object value)
        {
            return Delete((MyObject)value);
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            // Without a fixed series it returns GetEntityList, which passes 0 as the series.
            if (_fixedSerieId == null)
                return this.GetEntityList();
            else
                return this.GetEntiyList((int)_fixedSerieId);
        }

        private IList GetEntiyList(int fixedSerieId)
        {
            return _provider.GetAllForQuickSearch(fixedSerieId);
        }

        public override List<MyObject> GetEntityList(bool LoadFullData = false)
        {
            return _provider.GetAllForQuickSearch(0);
        }
        
        /// <summary>
        /// A string key is parsed as a Guid, and a Guid key is used directly. Unparseable strings,
        /// other types and null give null.
        /// </summary>
        public override MyObject GetEntity<K>(K id)
        {
            if (id != null)
            {
                if (id is String)
                {
                    if (Guid.TryParse(id.ToString(), out var guid))
                        return GetProductionOrder(guid);
                }
                else if (id is Guid)
                {
                    return GetProductionOrder((Guid)Convert.ChangeType(id, typeof(Guid)));
                }
            }

            return null;
        }

        public override bool Save(MyObject value, bool isNew)
        {
            try
            {
                // Only new orders with an empty Guid receive one; a new order that already has a
                // Guid keeps it.
                if (isNew && value.Guid == Guid.Empty)
                    value.Guid = Guid.NewGuid();

                if (_provider.Save(value, isNew))
                {
                    // Reporting and notification happen only after the provider saves. An
                    // exception anywhere returns false without logging.
                    if (isNew)
                        DataOperationsManager.OnCreate(value);
                    else
                        DataOperationsManager.OnUpdate(value);

                    if (isNew)
                        Notify(typeof(MyObject), value, NotifyingAction.Create);
                    else
                        Notify(typeof(MyObject), value, NotifyingAction.Update);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {                
                return false;
            }
        }

        /// <summary>
        /// A soft delete is reported and notified as an Update, not as a Delete.
        /// </summary>
        internal bool SetDeleted(MyObject value)
        {
            try
            {
                if (_provider.SetDeleted(value))
                {
                    DataOperationsManager.OnUpdate(value);
                    Notify(typeof(MyObject), value, NotifyingAction.Update);

                    return true;
                }
                else
                    return false;
            }
            catch (Exception)
            {

                return false;
            }
        }

        public int GetNewSugestedNumber(int serieId)
        {
            return _provider.GetNewSugestedNumber(serieId);
        }

        public override bool Save(Object value, bool isNew)
        {            
            return this.Save((MyObject)value, isNew);
        }

        public MyObject Get(int serieId, int number)
        {
            return _provider.Get(serieId, number);
        }

        public MyObject Find(object parent, string searchString, out string keyId, out string description)
        {
            return Find(searchString, out keyId, out description);
        }

        public MyObject Find(string searchString, out string EntityKeyId, out string description)
        {
            // The key becomes "serie/number", e.g. "3/42" for series 3 number 42; description is
            // always empty.
            EntityKeyId = String.Empty;
            description = "";
            MyObject entity = new MyObject();
            entity = Search.FindEntity<MyObject>(this, entity, searchString);
            if (entity != null)
                EntityKeyId = entity.SerieId + "/" + entity.Number;
            return entity;
        }

        public MyObject Find(object parent, List<MyObject> list, string searchString, out string EntityKeyId, out string description)
        {
            EntityKeyId = String.Empty;
            description = "";
            MyObject entity = new MyObject();
            // Searches only the given list instead of the provider.
            entity = Search.FindEntity<MyObject>(list, entity, searchString);
            if (entity != null)
                EntityKeyId = entity.SerieId + "/" + entity.Number;
            return entity;
        }

        public string GetDescription(ref string EntityKeyId, out MyObject Entity)
        {
            try
            {
                // Splits "3/42" into series 3 and number 42; empty parts are dropped, so "3//42"
                // gives the same result.
                string[] idNumber = EntityKeyId.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                int serieId = Convert.ToInt32(idNumber[0]);
                int number = Convert.ToInt32(idNumber[1]);
                Entity = this.Get(serieId, number);
                // A missing part, non-numeric text, or no stored order throws, and the catch logs
                // it and returns "" with Entity null. EntityKeyId itself is never changed.
                return Entity.SerieId + "/" + Entity.Number;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Entity = null;
                return "";

            }
        }

        public void GetKeyAndDescription(MyObject value, out string keyId, out string Description)
        {
            keyId = String.Empty;
            Description = String.Empty;
            // For a null value, key and description both stay empty.
            if (value != null)
            {
                Description = value.SerieId + "/" + value.Number;
                keyId = Description;
            }
        }
    }
}
