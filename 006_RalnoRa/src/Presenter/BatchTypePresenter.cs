using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Windows.Forms;
using RalnoRa.Data.Providers;

namespace RalnoRa.Presenter
{
    /// <summary>
    /// Serves batch types from GlobalVars.GlobalBatchTypes. As an IProvider it tells
    /// subscribers of BatchType about each create, update and delete.
    /// </summary>
    public class BatchTypePresenter : PresenterBase<BatchType>, IProvider
    {
        #region " Private vars"

        private BatchTypeProvider _provider;

        /// <summary>
        /// One key per instance.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        private List<Type> _providingTypes = new List<Type>() { typeof(BatchType) };

        #endregion

        #region " Constructor"

        public BatchTypePresenter()
        {
            _provider = new BatchTypeProvider();
            // Registers with SubscriberManager; the finalizer detaches it.
            SubscriberManager.Attach(this);
        }

        ~BatchTypePresenter()
        {
            SubscriberManager.Detach(this);
        }

        #endregion

        #region " Implementation"

        public override BatchType GetEntity<K>(K id)
        {
            // The id must convert to int: "5" gives 5, while a non-numeric string throws.
            return Get((int)Convert.ChangeType(id, typeof(int)));
        }

        /// <summary>
        /// Looks only in the cache and returns null for an unknown id.
        /// </summary>
        public BatchType Get(int id)
        {
            if (GlobalVars.GlobalBatchTypes.ContainsKey(id))
                return GlobalVars.GlobalBatchTypes[id];
            else
                return null;
        }

        public int GetNextFreeId()
        {            
           return _provider.GetNextFreeId();           
        }        

        public int LastBatchTypeIndex
        {
            get
            {
                // Gives -1 when the cache is empty, which GetFromIndex turns into null.
                return GlobalVars.GlobalBatchTypes.Count - 1;
            }
        }

        public BatchType GetFromIndex(int index)
        {
            // Positions follow the cache's enumeration order, and an index past the last one
            // throws.
            if (index >= 0)
                return GlobalVars.GlobalBatchTypes.ElementAt(index).Value;
            else
                return null;
        }

        /// <summary>The position of the type in the cache (navigation), -1 when it is not there.</summary>
        public int GetIndex(BatchType batchType)
        {
            if (batchType == null)
                return -1;
            return GlobalVars.GlobalBatchTypes.Keys.ToList().IndexOf(batchType.Id);
        }

        /// <summary>Batches of this type have moved stock (its movement kind may no longer change).</summary>
        public bool HaveMovimentation(int batchTypeId)
        {
            var row = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(
                "SELECT COUNT(*) AS Total FROM ItemBatchStockOrders AS o INNER JOIN ItemBatch AS b ON b.Guid = o.BatchGuid WHERE b.BatchTypeId = @p_typeId;",
                RalnoRa.Data.Db.CurrentDatabase.CreateParameter("@p_typeId", batchTypeId));
            return row != null && Convert.ToInt64(row["Total"]) > 0;
        }

        public override bool Delete(BatchType value)
        {
            // The provider's refusal is checked before permission and before any prompt, so a
            // blocked type never asks for confirmation.
            if (!_provider.CanDelete(value.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39590), Language.Translate(39664));
                return false;
            }

            // The action name is the view model's type name plus ".delete", here
            // "BatchTypeViewModel.delete".
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(BatchTypeViewModel).Name + ".delete"))
            {
                MessageResult result = MessageResult.None;

                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    result = MessageDispatcher.Show(Language.Translate(39587), Language.Translate(39586), MessageButton.YesNo, MessageImage.Question);
                }
                if ((result == MessageResult.Yes) || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    try
                    {
                        if (_provider.Delete(value))
                        {
                            // Sync, cache removal and notification run only after the provider
                            // delete succeeds, and in that order.
                            DataOperationsManager.OnDelete(value);

                            if (GlobalVars.GlobalBatchTypes.ContainsKey(value.Id))
                                GlobalVars.GlobalBatchTypes.Remove(value.Id);

                            Notify(typeof(BatchType), value, NotifyingAction.Delete);

                            return true;
                        }
                        else
                            return false;
                    }
                    catch (Exception ex)
                    {
                        // Exceptions are logged and reported as false.
                        Log.Write(ex);
                        return false;
                    }
                }
                else
                {
                    return false;
                }                
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39579), Language.Translate(39588));
                return false;
            }                       
        }

        public override bool Delete(object value)
        {
            return Delete((BatchType)value);
        }       

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList();
        }

        public override List<BatchType> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalBatchTypes.Values.ToList();
        }

        public override bool Save(BatchType value, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // A new type with Id 0 gets the next free id before saving, so the cache key
                    // and the notification carry the stored id.
                    if (value.Id == 0)
                    {
                        value.Id = _provider.GetNextFreeId();
                    }
                }

                if (_provider.Save(value, isNew))
                {
                    if (isNew)
                    {
                        DataOperationsManager.OnCreate(value);
                    }
                    else
                    {
                        DataOperationsManager.OnUpdate(value);
                    }

                    // Inserts or replaces, so the cache holds the saved instance whether or not
                    // the id was already present.
                    if (GlobalVars.GlobalBatchTypes.ContainsKey(value.Id))
                        GlobalVars.GlobalBatchTypes[value.Id] = value;
                    else
                        GlobalVars.GlobalBatchTypes.Add(value.Id, value);

                    // Subscribers are told after the cache is updated, so a lookup made from
                    // Update already finds the new value.
                    if (isNew)
                    {
                        Notify(typeof(BatchType), value, NotifyingAction.Create);
                    }
                    else
                    {
                        Notify(typeof(BatchType), value, NotifyingAction.Update);
                    }

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((BatchType)value, isNew);
        }

        #endregion

        #region "IProvider"

        public string ProviderKey
        {
            get
            {
                return _providerKey;
            }
        }

        public IList<ISubscriber> Subscribers
        {
            get
            {
                return _subscribers;
            }
            set
            {
                // Only a List<ISubscriber> is accepted; other IList implementations throw
                // InvalidCastException.
                _subscribers = (List<ISubscriber>)value;
            }
        }

        public IEnumerable<Type> ProvidingTypes
        {
            get
            {
                return _providingTypes;
            }
        }

        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            // Subscribers must not attach or detach from inside Update, because changing the list
            // during this loop throws.
            foreach (ISubscriber Subscriber in _subscribers)
            {
                if (Subscriber.SubscribingTypes.Contains(notifyingType))
                {
                    Subscriber.Update(notifyingType, entity, action);
                }
            }
        }

        public void Attach(ISubscriber subscriber)
        {
            // Deduplicates by SubscriberKey, so a second subscriber with the same key is ignored.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Detach(ISubscriber subscriber)
        {
            // Removes by equality, not by key.
            _subscribers.Remove(subscriber);
        }
        #endregion

    }
}
