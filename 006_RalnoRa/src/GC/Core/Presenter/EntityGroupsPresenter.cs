/*
 * Manages CRM entity groups: it loads them from EntityGroupsProvider and saves and deletes them
 * through it. It also acts as its own IProvider, pushing create, update and delete notices to
 * attached subscribers that list EntityGroups among their subscribing types. Each instance
 * registers with SubscriberManager on construction and detaches only in its finalizer. The index
 * helpers read _entityGroupsList, which GetEntityList reloads on every call. Group settings can
 * also be pushed to customers, followed by a reload of the global entity cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using System.Windows.Forms;
using System.ComponentModel.Design;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter para os grupos de entidades de CRM.
    /// </summary>
    public class EntityGroupsPresenter : PresenterBase<EntityGroups>, IProvider
    {
        /// <summary>
        /// The parameterless form loads the group list at once.
        /// </summary>
        public EntityGroupsPresenter()
            : this(true)
        {
        }

        EntityGroupsProvider _provider = new EntityGroupsProvider();
        /// <summary>
        /// The list stays null when constructed with load false, until GetEntityList runs. Until
        /// then the index members throw NullReferenceException.
        /// </summary>
        List<EntityGroups> _entityGroupsList;

        #region IProvider

        /// <summary>
        /// A new GUID per instance gives each presenter a distinct key.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();
        private List<ISubscriber> _subscribers = new List<ISubscriber>();
        private List<Type> _providingTypes = new List<Type>()
        {
                typeof(EntityGroups)
        };

        public EntityGroupsPresenter(bool load)
        {
            SubscriberManager.Attach(this);
            if (load)
                _entityGroupsList = _provider.GetAll();
        }

        /// <summary>
        /// Detaching happens only when the garbage collector finalizes the instance, not at a
        /// predictable point.
        /// </summary>
        ~EntityGroupsPresenter()
        {
            SubscriberManager.Detach(this);
        }

        public override List<EntityGroups> GetEntityList(bool LoadFullData = false)
        {
            // Each call queries the provider and replaces the cache, so the index members reflect
            // the latest load.
            this._entityGroupsList = _provider.GetAll();
            return this._entityGroupsList;
        }

        public override bool Save(EntityGroups value, bool isNew)
        {
            try
            {
                // The action sent to subscribers follows isNew. Provider exceptions become false
                // without being logged.
                if (this._provider.Save(value, isNew))
                {
                    if (isNew)
                        this.Notify(typeof(EntityGroups), value, NotifyingAction.Create);
                    else
                        this.Notify(typeof(EntityGroups), value, NotifyingAction.Update);

                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public override bool Delete(EntityGroups value)
        {
            // Valida a permissÃ£o para realizar a exclusÃ£o.
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityGroupsViewModel).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36693), Language.Translate(36694));
                return false;
            }


            // The prompt depends on AskUpdateConfirmation. When that is off, result stays None,
            // and the second condition below still lets the delete proceed.
            MessageResult result = MessageResult.None;
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                result = MessageDispatcher.Show(Language.Translate(36695), Language.Translate(36696), MessageButton.YesNo, MessageImage.Question);

            if (result == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                try
                {
                    // After a successful delete by Id, the group is announced both through
                    // DataOperationsManager and to this instance's own subscribers before the
                    // message is shown.
                    if (this._provider.Delete(value.Id))
                    {
                        DataOperationsManager.OnDelete(value);

                        this.Notify(typeof(EntityGroups), value, NotifyingAction.Delete);
                        MessageDispatcher.ViewMessage(Language.Translate(36697), Language.Translate(36698) + " \"" + value.Description + "\" " + Language.Translate(36699));

                        return true;

                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36697), Language.Translate(36700));
                        return false;
                    }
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

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        public override bool Save(object value, bool isNew)
        {
            // The cast throws InvalidCastException for a value that is not an EntityGroups.
            return this.Save((EntityGroups)value, isNew);
        }

        public override bool Delete(object value)
        {
            return this.Delete((EntityGroups)value);
        }

        #endregion

        public EntityGroups GetEntityGroup(int id)
        {
            return _provider.Get(id);
        }

        /// <summary>
        /// Retorna o prÃ³ximo ID disponÃ­vel de um grupo de entidade.
        /// </summary>
        /// <returns></returns>
        public int GetNextFreeEntityGroupId()
        {
            return _provider.GetNextFreeEntityGroupId();
        }

        public int GetEntityGroupIndex(EntityGroups entityGroup)
        {
            // Returns -1 when the group is not in the last loaded list.
            return _entityGroupsList.FindIndex(x => x.Id == entityGroup.Id);
        }

        public int LastEntityGroupIndex
        {
            get { return _entityGroupsList.Count - 1; }
        }

        public EntityGroups GetEntityGroupList(int p)
        {
            // A position at or beyond the count returns null.
            if (p < _entityGroupsList.Count)
                return _entityGroupsList[p];

            return null;
        }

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
                // The cast requires a List<ISubscriber>; any other IList implementation throws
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
            // This loop enumerates _subscribers directly, so a subscriber that attaches or
            // detaches during Update makes List throw InvalidOperationException.
            foreach (ISubscriber subscriber in _subscribers)
            {
                if (subscriber.SubscribingTypes.Contains(notifyingType))
                {
                    subscriber.Update(notifyingType, entity, action);
                }
            }
        }

        public void Attach(ISubscriber subscriber)
        {
            // A subscriber whose SubscriberKey is already present is ignored, which keeps
            // duplicate notices out.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        public void Detach(ISubscriber subscriber)
        {
            // Removal uses the list's equality check, not SubscriberKey.
            _subscribers.Remove(subscriber);
        }

        /// <summary>
        /// Aplica as configuraÃ§Ãµes de grupo de entidade em seus clientes.
        /// </summary>
        public bool ApplyEntityGroupSettingsToCustomers(EntityGroups settings)
        {
            EntityProvider customerProvider = new EntityProvider();
            if (customerProvider.UpdateCustomerByEntityGroup(settings))
            {
                // After the bulk customer update, the global entity cache is reloaded so that the
                // changed customers appear in memory.
                GlobalVars.LoadListEntities();
                return true;
            }
            return false;
        }
    }
}
