/*
 * Keeps the in-memory CRM contact caches in step with the database. Save and Delete go through
 * EntityContactsProvider first, then patch both the global contact list and the ContactList of the
 * owning entity in GlobalVars.GlobalDictionaryEntities, and finally raise DataOperationsManager
 * and CrmViewModel notifications. The _useEntity flag decides whether the index, lookup and list
 * members work on one entity's contacts or on the global list. The explicit
 * InMemoryOperationProvider members apply the same cache changes without touching the database.
 * The lookup members resolve contacts by Id or by search string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.HtmlEngine;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.GC.Widgets;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Presenter para os contatos das entidades de CRM.
    /// </summary>
    public class EntityContactsPresenter : PresenterBase<EntityContactsBE>, InMemoryOperationProvider, IGeoLocalize, IEntityLookup<EntityContactsBE, int>
    {
        /// <summary>
        /// When true, the index and lookup members read _contactList, which holds the contacts of
        /// the entity named by CurrentEntityKeyId. When false, they read
        /// GlobalVars.GlobalListAllEntityContacts.
        /// </summary>
        bool _useEntity;
        private string _entityKeyId;
        EntityContactsProvider _provider = new EntityContactsProvider();
        List<EntityContactsBE> _contactList = new List<EntityContactsBE>();

        public EntityContactsPresenter(string customerKeyId, bool useEntity)
        {
            this.CurrentEntityKeyId = customerKeyId;
            this._useEntity = useEntity;
            // The order of these steps matters. The key setter may load the entity's ContactList,
            // and then GetEntityList returns _contactList itself when useEntity is true, so the
            // field is unchanged. When useEntity is false, the field becomes the global contact
            // list.
            this._contactList = this.GetEntityList();
        }

        /// <summary>
        /// Yields -1 for an empty list; with 3 contacts it yields 2.
        /// </summary>
        public int LastContactIndex
        {
            get
            {
                if (_useEntity)
                {
                    return _contactList.Count() - 1;
                }
                return GlobalVars.GlobalListAllEntityContacts.Count - 1;
            }
        }

        public string CurrentEntityKeyId
        {
            get { return _entityKeyId; }
            set
            {
                _entityKeyId = value;
                // When the key is null or unknown, _contactList keeps its previous contents rather
                // than being cleared.
                if (value != null && GlobalVars.GlobalDictionaryEntities.ContainsKey(value))
                    _contactList = GlobalVars.GlobalDictionaryEntities[value].ContactList;
            }
        }

        /// <summary>
        /// Returns null when no contact in the chosen list has the id.
        /// </summary>
        public EntityContactsBE Get(int id)
        {
            if (_useEntity)
            {
                return _contactList.FirstOrDefault(x => x.Id == id);
            }
            return GlobalVars.GlobalListAllEntityContacts.FirstOrDefault(x => x.Id == id);
        }

        /// <summary>
        /// An index equal to or beyond the count returns null instead of throwing.
        /// </summary>
        public EntityContactsBE GetContactFromIndex(int index)
        {
            if (_useEntity)
            {
                if (index < _contactList.Count)
                    return _contactList[index];
            }
            else
            {
                if (index < GlobalVars.GlobalListAllEntityContacts.Count)
                    return GlobalVars.GlobalListAllEntityContacts[index];
            }
            return null;
        }

        /// <summary>
        /// Searches entities, not contacts, through a new EntityPresenter. Returns true only when a
        /// match is found, and entity stays null otherwise.
        /// </summary>
        public bool FindEntity(out Entity entity, string searchString)
        {
            EntityPresenter presenter = new EntityPresenter(-1);
            entity = Search.FindEntity<Entity>(presenter, null, searchString, false, false, false);
            return (entity != null);
        }

        /// <summary>
        /// The cast runs outside the typed overload's try block, so a non-contact value throws
        /// InvalidCastException to the caller.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return Save((EntityContactsBE)value, isNew);
        }

        public override bool Save(EntityContactsBE value, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // The provider returns the new id, which is copied into value before it is
                    // checked. A failed insert therefore leaves value.Id at the returned
                    // non-positive number.
                    int id = _provider.Save(value, true);
                    value.Id = id;
                    if (id <= 0)
                        return false;

                    // The caches are only updated when the owning entity is already in the
                    // dictionary. Otherwise the save still returns true, but the contact is added
                    // to neither list.
                    if (id > 0 && GlobalVars.GlobalDictionaryEntities.ContainsKey(value.EntityKeyId))
                    {
                        GlobalVars.GlobalDictionaryEntities[value.EntityKeyId].ContactList.Add(value);

                        GlobalVars.GlobalListAllEntityContacts.Add(value);

                        // notificar no UpdatedList de assinantes.
                        DataOperationsManager.OnUpdate(GlobalVars.GlobalDictionaryEntities[value.EntityKeyId]);
                        // Subscribers are told about the parent entity first, then about the new
                        // contact.
                        DataOperationsManager.OnCreate(value);
                    }
                }
                else if (_provider.Save(value, false) > 0)
                {
                    // The cached copy is looked up by Id because the old EntityKeyId is needed to
                    // detect a change of parent. If the contact is not cached, the index is -1,
                    // the indexer throws, and the catch returns false after the database row is
                    // already saved.
                    int result = GlobalVars.GlobalListAllEntityContacts.FindIndex(x => x.Id == value.Id);
                    EntityContactsBE oldValue = GlobalVars.GlobalListAllEntityContacts[result];
                    GlobalVars.GlobalListAllEntityContacts[result] = value;

                    // The keys are compared case-insensitively, so "abc" and "ABC" count as the
                    // same parent and the contact is replaced in place.
                    if (oldValue.EntityKeyId.Equals(value.EntityKeyId, StringComparison.InvariantCultureIgnoreCase))
                    {
                        int foundInLocalEntityListIndex = GlobalVars.GlobalDictionaryEntities[value.EntityKeyId].ContactList.FindIndex(x => x.Id == value.Id);
                        GlobalVars.GlobalDictionaryEntities[value.EntityKeyId].ContactList[foundInLocalEntityListIndex] = value;
                    }
                    else
                    {
                        // When the parent changes, the contact is removed from the old entity's
                        // list and appended to the new one. Both entities are announced as
                        // updated.
                        Entity oldParent = GlobalVars.GlobalDictionaryEntities[oldValue.EntityKeyId];
                        int oldParentLocalEntityListIndex = oldParent.ContactList.FindIndex(x => x.Id == value.Id);
                        oldParent.ContactList.RemoveAt(oldParentLocalEntityListIndex);
                        DataOperationsManager.OnUpdate(oldParent);

                        Entity newParent = GlobalVars.GlobalDictionaryEntities[value.EntityKeyId];
                        newParent.ContactList.Add(value);
                        DataOperationsManager.OnUpdate(newParent);
                    }

                    // notificar no UpdatedList de assinantes.
                    DataOperationsManager.OnUpdate(value);
                }
                else
                {
                    return false;
                }

                // This runs for both inserts and updates. The old and new keys are both this
                // presenter's current entity key, so listeners refresh the same entity.
                CrmViewModel.OnCustomerKeyIdEdited(this, new CustomerKeyIdEditedArgs() { NewKeyId = this._entityKeyId, OldKeyId = this._entityKeyId });

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// The confirmation's default answer is No. Because &amp;&amp; short-circuits, the typed
        /// Delete and its permission check only run after a Yes or when confirmation is turned off.
        /// </summary>
        public override bool Delete(object value)
        {
            MessageResult result = MessageResult.Yes;
            if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
                result = MessageDispatcher.Show(Language.Translate(33762), Language.Translate(33763), MessageButton.YesNo, MessageImage.Question, MessageResult.No);

            return (result == MessageResult.Yes && Delete((EntityContactsBE)value));
        }

        /// <summary>
        /// The permission checked is named "EntityContactsViewModel.delete".
        /// </summary>
        public override bool Delete(EntityContactsBE value)
        {
            // Valida a permissÃ£o para realizar a exclusÃ£o.
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityContactsViewModel).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(36196), Language.Translate(36197));
                return false;
            }

            try
            {
                // The caches are touched only after the database delete succeeds. Both removals
                // match by Id, so a different instance with the same Id still clears the cached
                // copies. An EntityKeyId missing from the dictionary throws, and the catch returns
                // false.
                if (_provider.Delete(value))
                {
                    EntityContactsBE entityContactEntity = GlobalVars.GlobalDictionaryEntities[value.EntityKeyId].ContactList.FirstOrDefault(x => x.Id == value.Id);
                    if (entityContactEntity != null)
                        GlobalVars.GlobalDictionaryEntities[value.EntityKeyId].ContactList.Remove(entityContactEntity);

                    EntityContactsBE entityContactsBEEntity = GlobalVars.GlobalListAllEntityContacts.FirstOrDefault(x => x.Id == value.Id);
                    if (entityContactsBEEntity != null)
                        GlobalVars.GlobalListAllEntityContacts.Remove(entityContactsBEEntity);

                    DataOperationsManager.OnDelete(value);

                    CrmViewModel.OnCustomerKeyIdEdited(this, new CustomerKeyIdEditedArgs() { NewKeyId = this._entityKeyId, OldKeyId = this._entityKeyId });
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }


        public override IList GetAll(bool LoadFullData = false)
        {
            // Returns the live list object, not a copy, so callers that change it change the
            // cache. LoadFullData does not affect the result.
            return this.GetEntityList(LoadFullData);
        }

        public override List<EntityContactsBE> GetEntityList(bool LoadFullData = false)
        {
            if (this._useEntity)
                return _contactList;

            return GlobalVars.GlobalListAllEntityContacts;
        }

        /// <summary>
        /// Returns -1 when the contact's Id is not in the chosen list.
        /// </summary>
        public int GetContactIndex(EntityContactsBE contact)
        {
            if (_useEntity)
                return _contactList.FindIndex(x => x.Id == contact.Id);

            return GlobalVars.GlobalListAllEntityContacts.FindIndex(x => x.Id == contact.Id);
        }

        /// <summary>
        /// Applies a contact created elsewhere to the caches only. Unlike Save, it adds to the
        /// global list even when the owning entity is unknown. Any exception is swallowed.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            try
            {
                EntityContactsBE contact = ((EntityContactsBE)entity);

                // Adiciona o registro na lista global de contatos.
                GlobalVars.GlobalListAllEntityContacts.Add(contact);

                // Adiciona o contato na empresa relacionada, caso seja encontrada.
                if (GlobalVars.GlobalDictionaryEntities.ContainsKey(contact.EntityKeyId))
                    GlobalVars.GlobalDictionaryEntities[contact.EntityKeyId].ContactList.Add(contact);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The global entry is replaced only when it is found. The entity-list lookup is not
        /// guarded, so a missing entity or contact throws and is swallowed, leaving the global list
        /// updated but the entity list unchanged.
        /// </summary>
        void InMemoryOperationProvider.Update(object entity)
        {
            try
            {
                EntityContactsBE contact = ((EntityContactsBE)entity);

                // Atualiza o registro na lista global de contatos.
                int localIndex = GlobalVars.GlobalListAllEntityContacts.FindIndex(x => x.Id == contact.Id);
                if (localIndex >= 0)
                    GlobalVars.GlobalListAllEntityContacts[localIndex] = contact;

                // Atualiza o contato na empresa relacionada.
                int foundInLocalEntityListIndex = GlobalVars.GlobalDictionaryEntities[contact.EntityKeyId].ContactList.FindIndex(x => x.Id == contact.Id);
                GlobalVars.GlobalDictionaryEntities[contact.EntityKeyId].ContactList[foundInLocalEntityListIndex] = contact;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The global removal happens before the dictionary lookup. An unknown EntityKeyId
        /// therefore still removes the contact from the global list before the swallowed exception.
        /// </summary>
        void InMemoryOperationProvider.Delete(object entity)
        {
            try
            {
                EntityContactsBE contact = ((EntityContactsBE)entity);

                // Remove o contato da lista global de contatos.
                int localIndex = GlobalVars.GlobalListAllEntityContacts.FindIndex(x => x.Id == contact.Id);
                if (localIndex >= 0)
                    GlobalVars.GlobalListAllEntityContacts.RemoveAt(localIndex);

                // Remove o contato da empresa relacionada.
                EntityContactsBE entityContactEntity = GlobalVars.GlobalDictionaryEntities[contact.EntityKeyId].ContactList.FirstOrDefault(x => x.Id == contact.Id);
                if (entityContactEntity != null)
                    GlobalVars.GlobalDictionaryEntities[contact.EntityKeyId].ContactList.Remove(entityContactEntity);
            }
            catch (Exception) { }
        }

        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalListAllEntityContacts;
        }

        void InMemoryOperationProvider.ReloadList()
        {
            // Rebuilds the global contact cache through GlobalVars rather than through this
            // presenter's provider.
            GlobalVars.LoadListCustomerContacts();
        }

        public List<IEntityGeoLocalize> AllEntities
        {
            get
            {
                // ToList builds a new list on each call, so changes to the result do not alter the
                // cache.
                return GlobalVars.GlobalListAllEntityContacts.ToList<IEntityGeoLocalize>();
            }
        }

        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            // Writes the coordinates through the provider only; the cached contacts are not
            // touched here.
            this._provider.UpdateGeoCoordinates(entity);
        }

        public void SendReloadDataListMessage()
        {
            // Broadcasts a reload request keyed by the contact type through NetworkSyncUtils.
            NetworkSyncUtils.SendReloadDataListMessage(typeof(EntityContactsBE));
        }

        public EntityContactsBE Find(String searchString, out Int32 EntityKeyId, out String description)
        {
            // Both short overloads search the global contact list, even when _useEntity is true.
            return Find(null, GlobalVars.GlobalListAllEntityContacts, searchString, out EntityKeyId, out description);
        }

        public EntityContactsBE Find(Object parent, String searchString, out Int32 EntityKeyId, out String description)
        {
            return Find(parent, GlobalVars.GlobalListAllEntityContacts, searchString, out EntityKeyId, out description);
        }

        /// <summary>
        /// When nothing matches, the outputs are 0 and an empty string. On a match they are the
        /// contact's Id and Name.
        /// </summary>
        public EntityContactsBE Find(Object parent, List<EntityContactsBE> list, String searchString, out Int32 EntityKeyId, out String description)
        {
            EntityKeyId = 0;
            description = "";
            EntityContactsBE Entity = null;

            Entity = Search.FindEntity<EntityContactsBE>(list, Entity, searchString, false, null);
            if (Entity != null)
            {
                EntityKeyId = Entity.Id;
                description = Entity.Name;
            }

            return Entity;
        }

        /// <summary>
        /// Resolves the contact through Get, so the _useEntity choice applies. An empty string is
        /// returned when nothing is found.
        /// </summary>
        public String GetDescription(ref Int32 EntityKeyId, out EntityContactsBE Entity)
        {
            Entity = this.Get(EntityKeyId);
            if (Entity != null)
            {
                return Entity.Name;
            }
            return String.Empty;
        }

        /// <summary>
        /// A null value yields key 0 and an empty description.
        /// </summary>
        public void GetKeyAndDescription(EntityContactsBE value, out Int32 keyId, out String Description)
        {
            Description = String.Empty;
            keyId = 0;
            if (value != null)
            {
                keyId = value.Id;
                Description = value.Name;
            }
        }
    }
}
