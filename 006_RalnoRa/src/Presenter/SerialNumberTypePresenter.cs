/*
 * Manages serial number types held in a global dictionary keyed by Id, reading from that cache and
 * writing through a provider. A delete must pass a can-delete check, a permission check and an
 * optional confirmation before the provider is called. A successful save or delete then updates
 * the dictionary and notifies the subscribers registered for SerialNumberType. The presenter
 * attaches itself to the subscriber manager on construction, detaches in its finalizer, and keeps
 * its own subscriber list for notifications.
 */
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
    public class SerialNumberTypePresenter : PresenterBase<SerialNumberType>, IProvider
    {
        #region " Private vars"

        private SerialNumberTypeProvider _provider;

        /// <summary>
        /// A new GUID for each instance, so every presenter has its own provider key.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        /// <summary>
        /// Notify serves only subscribers whose subscribing types include one of these. Here
        /// SerialNumberType is the only entry.
        /// </summary>
        private List<Type> _providingTypes = new List<Type>() { typeof(SerialNumberType) };

        #endregion

        #region " Constructor"

        public SerialNumberTypePresenter()
        {
            _provider = new SerialNumberTypeProvider();
            SubscriberManager.Attach(this);
        }

        ~SerialNumberTypePresenter()
        {
            SubscriberManager.Detach(this);
        }

        #endregion

        #region " Implementation"

        public override SerialNumberType GetEntity<K>(K id)
        {
            // Converts any key type to int first: the string "7" and the long 7 both look up Id 7.
            // A value that cannot be converted throws.
            return Get((int)Convert.ChangeType(id, typeof(int)));
        }

        public SerialNumberType Get(int id)
        {
            if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(id))
                return GlobalVars.GlobalSerialNumberTypes[id];
            else
                return null;
        }

        public int GetNextFreeId()
        {            
           return _provider.GetNextFreeId();           
        }        

        /// <summary>
        /// Count minus one, so an empty cache gives -1, which GetFromIndex turns into null.
        /// </summary>
        public int LastSerialNumberTypeIndex
        {
            get
            {
                return GlobalVars.GlobalSerialNumberTypes.Count - 1;
            }
        }

        public SerialNumberType GetFromIndex(int index)
        {
            // The position follows the dictionary's enumeration order, not the Id. An index at or
            // past Count throws.
            if (index >= 0)
                return GlobalVars.GlobalSerialNumberTypes.ElementAt(index).Value;
            else
                return null;
        }

        public override bool Delete(SerialNumberType value)
        {
            // This runs before the permission check, so a type the provider refuses shows this
            // message whatever the user's rights.
            if (!_provider.CanDelete(value.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(39590), Language.Translate(39664));
                return false;
            }

            // The permission name is the view model type name followed by ".delete".
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(SerialNumberTypeViewModel).Name + ".delete"))
            {
                MessageResult result = MessageResult.None;

                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    result = MessageDispatcher.Show(Language.Translate(39587), Language.Translate(39586), MessageButton.YesNo, MessageImage.Question);
                }
                // Goes ahead after a Yes answer, or without asking when confirmation is switched
                // off.
                if ((result == MessageResult.Yes) || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    try
                    {
                        if (_provider.Delete(value))
                        {
                            DataOperationsManager.OnDelete(value);

                            // The cache entry and the subscribers are updated only after the
                            // provider delete succeeds.
                            if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(value.Id))
                                GlobalVars.GlobalSerialNumberTypes.Remove(value.Id);

                            Notify(typeof(SerialNumberType), value, NotifyingAction.Delete);

                            return true;
                        }
                        else
                            return false;
                    }
                    catch (Exception ex)
                    {
                        // The exception is logged and reported as false; the cache and the
                        // subscribers are left untouched.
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
            return Delete((SerialNumberType)value);
        }       

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList();
        }

        public override List<SerialNumberType> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalSerialNumberTypes.Values.ToList();
        }

        public override bool Save(SerialNumberType value, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // A new type with Id 0 gets the next free Id from the provider before it is
                    // saved. A nonzero Id on a new type is kept.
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

                    // Inserts or replaces the entry: the saved instance itself is stored under its
                    // Id.
                    if (GlobalVars.GlobalSerialNumberTypes.ContainsKey(value.Id))
                        GlobalVars.GlobalSerialNumberTypes[value.Id] = value;
                    else
                        GlobalVars.GlobalSerialNumberTypes.Add(value.Id, value);

                    if (isNew)
                    {
                        Notify(typeof(SerialNumberType), value, NotifyingAction.Create);
                    }
                    else
                    {
                        Notify(typeof(SerialNumberType), value, NotifyingAction.Update);
                    }

                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                // Unlike Delete, this does not log the exception; the caller only sees false.
                return false;
            }
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((SerialNumberType)value, isNew);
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
                // The setter casts to List<ISubscriber>, so assigning any other IList
                // implementation throws.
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

        /// <summary>
        /// Passes the entity and the action to each subscriber that lists notifyingType; all others
        /// are skipped.
        /// </summary>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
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
            // Duplicates are found by SubscriberKey, so a second instance with a key already
            // present is ignored.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Detach(ISubscriber subscriber)
        {
            // Removal uses the list's own equality check on the instance, not SubscriberKey.
            _subscribers.Remove(subscriber);
        }
        #endregion

    }
}
