/*
 * Manages customer, supplier and other entity records. It works against a shared in-memory cache
 * in GlobalVars and a database reached through EntityProvider. Saves run inside a transaction and
 * collect DataOperationsManager notifications as deferred actions, which run only after the commit
 * succeeds. A key change also rewrites references held by other records and swaps the cached
 * entry. The class also acts as a SwiftImport target (validating rows, building columns, parsing
 * DataRows into entities), serves lookups by key or search text, and builds the next key for an
 * entity type from its prefix, padding and starting number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;


namespace RalnoRa.GC.Core.Presenter
{
    public class EntityPresenter :
        PresenterBase<Entity>, ISwiftImport, IEntityLookup<Entity, string>, IGeoLocalize
    {
        /// <summary>
        /// When true, inactive entities are left out of GetAll, but only when a specific entity
        /// type is requested; the all-types path returns the shared list unfiltered.
        /// </summary>
        private bool _hideInactive;
        /// <summary>
        /// Provider bound to _currentDb; SaveEntity creates its own providers on whatever context
        /// it is given instead of using this one.
        /// </summary>
        private EntityProvider _entityProvider;
        private DbUniversal _currentDb;
        /// <summary>
        /// Created lazily by the ModelPresenter property; null until the first import of a new row.
        /// </summary>
        private RalnoRa.Presenter.EntityModelPresenter _modelPresenter;
        /// <summary>
        /// Created lazily by the EntityTypePresenter property, which also loads its type list once.
        /// </summary>
        private EntityTypesPresenter _entityTypePresenter;

        /// <summary>
        /// Binds the presenter to the application's current database and filters by the given type;
        /// -1 means every type.
        /// </summary>
        public EntityPresenter(int entityType) : this(entityType, Data.Db.CurrentDatabase)
        {

        }

        /// <summary>The entities of every type.</summary>
        public EntityPresenter() : this(-1)
        {
        }

        /// <summary>The entities of a document direction: customers for sales, suppliers for purchases, every type for any other.</summary>
        public EntityPresenter(EDocumentType documentType)
            : this(documentType == EDocumentType.Sales ? EntityTypes.CUSTOMER : documentType == EDocumentType.Purchase ? EntityTypes.SUPPLIER : -1)
        {
        }

        /// <summary>
        /// hideInactive takes effect only when entityType is 0 or more, because a negative type
        /// makes GetAll return the whole cached list untouched.
        /// </summary>
        public EntityPresenter(int entityType, bool hideInactive) : this(entityType, Data.Db.CurrentDatabase)
        {
            _hideInactive = hideInactive;
        }

        /// <summary>
        /// -1 selects every entity type; any value of 0 or more is matched against each entity's
        /// Types dictionary keys.
        /// </summary>
        private int _entityType = -1;

        /// <summary>
        /// The main constructor; the others chain here, so every instance has a database and a
        /// provider on it.
        /// </summary>
        public EntityPresenter(int entityType, DbUniversal CurrentDb)
        {
            _currentDb = CurrentDb;
            _entityProvider = new EntityProvider(_currentDb);
            _entityType = entityType;
        }

        public int EntityType => _entityType;

        /// <summary>
        /// Saves the entity and, when updateKeyId is set, renames its key to newKeyId. The key is
        /// swapped on the object before the transaction and restored if anything throws. The
        /// DataOperationsManager notifications gathered by SaveEntity and UpdateEntityKeyId run
        /// only after CommitTransaction, so listeners never hear of a change that was rolled back.
        /// Returns false after logging, rather than throwing.
        /// </summary>
        public bool Save(Entity customer, bool isNew, bool updateKeyId, string newKeyId)
        {
            var oldKeyId = string.Empty;

            if (updateKeyId)
            {
                // When the client VAT is one of these two fixed values and the listing plugin is
                // offline, a key change is refused before anything is touched.
                if (SolroMex.ClientVat == "999999990" || SolroMex.ClientVat == "B00000000")
                {
                    if (!GlobalVars.ListingPluginOnline)
                    {
                        Log.Write(new Exception(Language.Translate(41644)));
                        return false;
                    }
                }

                // A new key already used by another entity is rejected. Otherwise the old key is
                // kept so the rename can be propagated and reverted.
                if (!_entityProvider.CheckIfExists(newKeyId))
                {
                    oldKeyId = customer.KeyId;
                    customer.KeyId = newKeyId;
                }
                else
                {
                    Log.Write(new Exception(Language.Translate(32300)));
                    return false;
                }
            }

            try
            {
                // This outer transaction wraps SaveEntity, which starts and commits its own
                // transaction on the same database, and the key-rename updates.
                _currentDb.StartTransaction();
                var operations = SaveEntity(customer, isNew, _currentDb);

                if (updateKeyId)
                {
                    // UpdateEntityKeyId writes to the database and cache now; only the Action it
                    // returns is held back until after the commit.
                    operations.Add(UpdateEntityKeyId(customer, newKeyId, oldKeyId));
                }

                // The cached list is re-sorted by key with StringAsIntegerComparer only when the
                // key set could have changed (a new entity or a renamed key) and the configuration
                // asks for numeric key sorting.
                if (((isNew) || updateKeyId) &&
                    GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber
                   )
                {
                    GlobalVars.GlobalListEntity.Sort(
                        (X, Y) => new StringAsIntegerComparer(X.KeyId, Y.KeyId).StringNumberCompare());
                }

                _currentDb.CommitTransaction();

                foreach (var operation in operations)
                {
                    operation();
                }

                SubscriberManager.Notify(typeof(List<Entity>), customer, NotifyingAction.Update);
                return true;
            }
            catch (Exception ex)
            {
                // Restores the in-memory key so the object matches the rolled-back database row.
                if (updateKeyId)
                    customer.KeyId = oldKeyId;
                _currentDb.RollbackTransaction();
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Saves on the presenter's own database with no key change.
        /// </summary>
        public override bool Save(Entity customer, bool isNew)
        {
            return Save(customer, isNew, _currentDb);
        }

        /// <summary>
        /// Saves against a caller-supplied context without opening an outer transaction. Failures
        /// are logged by message and return false. The deferred notifications run only when
        /// SaveEntity returned normally, so operations is never null when they are iterated.
        /// </summary>
        public bool Save(Entity customer, bool isNew, DbUniversal currentContext)
        {
            List<Action> operations = null;
            var result = false;
            try
            {
                operations = SaveEntity(customer, isNew, currentContext);
                result = true;
            }
            catch (Exception ex)
            {
                result = false;
                Log.Write(ex.Message);
            }

            if (result)
            {
                foreach (var operation in operations)
                {
                    operation();
                }
            }

            return result;
        }

        /// <summary>
        /// Writes the entity inside its own transaction and returns the notifications to raise once
        /// the caller is done. It throws on failure after rolling back, so callers decide how to
        /// report. For an existing entity it first deletes contacts and addresses that are in the
        /// global caches under this key but no longer in the entity's own lists. The cache changes
        /// and scheduler refreshes happen as each step runs; only the DataOperationsManager calls
        /// are deferred.
        /// </summary>
        private List<Action> SaveEntity(Entity customer, bool isNew, DbUniversal currentContext)
        {
            List<Action> operations = new List<Action>();

            var entityProvider = new EntityProvider(currentContext);
            var entityTypesProvider = new EntityTypesProvider(currentContext);

            // Every saved entity must carry its own EntityType in Types. The type is loaded from
            // the database when missing, and an unknown type aborts the save before any
            // transaction starts.
            if (!customer.Types.ContainsKey(customer.EntityType))
            {
                var entityTypeBE = entityTypesProvider.Get(customer.EntityType);
                if (entityTypeBE != null)
                {
                    customer.Types.Add(customer.EntityType, entityTypeBE);
                }
                else
                {
                    throw new Exception(Language.Translate(41645));
                }
            }

            try
            {
                currentContext.StartTransaction();

                if (isNew)
                {
                    // Saved as new without deleting appointments. The entity is then flagged
                    // not-new so a later save of the same object takes the update path.
                    entityProvider.Save(customer, true, false);
                    operations.Add(() => DataOperationsManager.OnCreate(customer));

                    customer.IsNew = false;
                    GlobalVars.AddEntityToMemory(customer);
                    if (customer.IsSchedulerResource)
                    {
                        MainWindowViewModel.ChangeSchedulerResourceData();
                    }
                }
                else
                {
                    //get the to be deleted contacts
                    var toBeDeletedContacts = GlobalVars.GlobalListAllEntityContacts.Where(x =>
                            x.EntityKeyId == customer.KeyId &&
                            customer.ContactList.Find(y => y.Id == x.Id) == null)
                        .ToList();

                    //delete the contacts
                    if (toBeDeletedContacts.Count > 0)
                    {
                        var resourceManager = new PictureResourceManager(currentContext);
                        var contactProvider = new EntityContactsProvider(currentContext);
                        foreach (var contact in toBeDeletedContacts)
                        {
                            contactProvider.Delete(contact);
                            // Pictures are deleted only when a thumbnail id is set, and then both
                            // the thumbnail and the full picture go.
                            if (!object.Equals(contact.ThumbId, (object)Guid.Empty))
                            {
                                resourceManager.Delete(contact.ThumbId);
                                resourceManager.Delete(contact.PictureId);
                            }

                            GlobalVars.GlobalListAllEntityContacts.Remove(contact);
                            // Each lambda captures its own loop variable, so each queued
                            // notification refers to the contact deleted in that iteration.
                            operations.Add(() => DataOperationsManager.OnDelete(contact));
                        }
                    }

                    //get the to be deleted addresses
                    var toBeDeletedAddresses = GlobalVars.GlobalListAllEntityAddresses.Where(x =>
                            x.EntityKeyId == customer.KeyId &&
                            customer.AddressList.Find(y => y.Id == x.Id) == null)
                        .ToList();

                    //delete the addresses
                    if (toBeDeletedAddresses.Count > 0)
                    {
                        var entityAddresProvider = new EntityAddressProvider(currentContext);
                        foreach (var address in toBeDeletedAddresses)
                        {
                            entityAddresProvider.Delete(address);
                            GlobalVars.GlobalListAllEntityAddresses.Remove(address);
                            operations.Add(() => DataOperationsManager.OnDelete(address));
                        }
                    }

                    // Looks up the scheduler resource the entity pointed to before this save. It
                    // is null when the entity was never a resource.
                    var oldResource = GlobalVars.GlobalListSchedulerResources
                        .FirstOrDefault(x => x.KeyId == customer.SchedulerResource);
                    var deleteAppointments = false;

                    // Only an entity that has stopped being a scheduler resource is checked. The
                    // user is asked only when the provider reports appointments for that resource,
                    // and a No answer sets deleteAppointments, which is passed to the provider's
                    // Save.
                    if (!customer.IsSchedulerResource && oldResource != null)
                    {
                        var dataProvider = new SchedulerResourceProvider(currentContext);
                        if (dataProvider.VerifyAppointmentsWithSingleResource(oldResource.Id))
                        {
                            if (MessageDispatcher.Show(Language.Translate(36868), Language.Translate(32275),
                                    MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                            {
                                deleteAppointments = true;
                            }
                        }
                    }

                    entityProvider.Save(customer, false, deleteAppointments);
                    operations.Add(() => DataOperationsManager.OnUpdate(customer));

                    GlobalVars.AddEntityToMemory(customer);

                    // The scheduler's resource data is refreshed when the previous resource equals
                    // the entity or the entity is now a resource. An entity that never was a
                    // resource causes no refresh.
                    if (oldResource?.Equals(customer) == true)
                    {
                        MainWindowViewModel.ChangeSchedulerResourceData();
                    }
                    else if (customer.IsSchedulerResource)
                    {
                        MainWindowViewModel.ChangeSchedulerResourceData();
                    }
                }

                currentContext.CommitTransaction();
                // Subscribers are notified here as well as in the key-changing Save, so that path
                // notifies twice.
                SubscriberManager.Notify(typeof(List<Entity>), customer, NotifyingAction.Update);
                return operations;
            }
            catch (Exception)
            {
                currentContext.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Renames every reference from oldKeyId to newKeyId and returns the notification to raise
        /// later. The database updates run immediately, inside the caller's transaction. The cached
        /// list entry at the old key is replaced by the entity, the CRM view is told of the rename,
        /// and entities whose RelatedEntityKeyId pointed at the old key are repointed and
        /// re-cached.
        /// </summary>
        private Action UpdateEntityKeyId(Entity customer, string newKeyId, string oldKeyId)
        {
            _entityProvider.UpdateCustomersKeyId(newKeyId, oldKeyId);
            _entityProvider.UpdateRelatedEntityKeyId(newKeyId, oldKeyId);

            var index = GlobalVars.GlobalListEntity.FindIndex(x => x.KeyId == oldKeyId);
            if (index != -1)
            {
                GlobalVars.GlobalListEntity[index] = customer;
            }

            var arg = new CustomerKeyIdEditedArgs()
            {
                OldKeyId = oldKeyId,
                NewKeyId = newKeyId
            };

            CrmViewModel.OnCustomerKeyIdEdited(this, arg);

            // ToList takes a snapshot before the loop, so updating and re-caching related entities
            // does not alter the sequence being iterated.
            var relatedEntities =
                GlobalVars.GlobalListEntity.Where(x => x.RelatedEntityKeyId == oldKeyId).ToList();

            foreach (var relatedEntity in relatedEntities)
            {
                relatedEntity.RelatedEntityKeyId = newKeyId;
                GlobalVars.AddEntityToMemory(relatedEntity, relatedEntity.KeyId);
            }

            // A clone carrying the old key is sent as deleted and the renamed entity as created,
            // so listeners see a removal and an addition instead of an update.
            Entity customerOld = customer.Clone();
            customerOld.KeyId = oldKeyId;

            GlobalVars.AddEntityToMemory(customer, oldKeyId);

            return new Action(() =>
            {
                DataOperationsManager.OnDelete(customerOld);
                DataOperationsManager.OnCreate(customer);
            });
        }

        /// <summary>
        /// Writes the subscriber fields through the provider and, only if that does not throw,
        /// notifies and refreshes the cached copy. Errors are logged and reported as false.
        /// </summary>
        public bool UpdateQeroSubscriberEntity(Entity customer)
        {
            try
            {
                _entityProvider.UpdateQeroSubscriberEntity(customer);
                DataOperationsManager.OnUpdate(customer);
                GlobalVars.AddEntityToMemory(customer);
            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes an entity after three gates: no other entity may name it as related, the user
        /// must confirm when the AskUpdateConfirmation preference is on, and the provider must
        /// report success. On success its pictures, notification, cache entry and scheduler data
        /// are handled and a confirmation message naming the entity is shown. Every refusal or
        /// failure shows an error or simply returns false.
        /// </summary>
        public override bool Delete(Entity customer)
        {
            if (!IsRelatedEntity(customer.KeyId))
            {
                var resultDelete = MessageResult.None;

                if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    resultDelete = MessageDispatcher.Show(
                        Language.Translate(32318),
                        Language.Translate(32319),
                        MessageButton.YesNo,
                        MessageImage.Question);
                }

                // With confirmation off, resultDelete stays None and the second condition lets the
                // delete through.
                if (resultDelete == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
                {
                    var resourceImpacted = false;
                    var deleteAppointments = false;
                    var oldResource = GlobalVars.GlobalListSchedulerResources
                        .FirstOrDefault(x => x.KeyId == customer.SchedulerResource);

                    // An entity linked to a scheduler resource marks the scheduler for refresh.
                    // When the provider reports appointments for that resource, a No answer to the
                    // question sets deleteAppointments for the provider call.
                    if (oldResource != null)
                    {
                        resourceImpacted = true;
                        var dataProvider = new SchedulerResourceProvider();
                        if (dataProvider.VerifyAppointmentsWithSingleResource(oldResource.Id))
                        {
                            if (MessageDispatcher.Show(Language.Translate(36868), Language.Translate(32275),
                                    MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                            {
                                deleteAppointments = true;
                            }
                        }
                    }

                    if (customer != null && _entityProvider.Delete(customer, deleteAppointments))
                    {
                        // Pictures are removed only for a non-empty thumbnail id, after the
                        // database delete has succeeded.
                        if (!object.Equals(customer.ThumbId, Guid.Empty))
                        {
                            var resourceManager = new PictureResourceManager();
                            resourceManager.Delete(customer.ThumbId);
                            resourceManager.Delete(customer.PictureId);
                        }

                        DataOperationsManager.OnDelete(customer);

                        GlobalVars.DeleteCustomerInMemory(customer);

                        MessageDispatcher.ViewMessage(
                            Language.Translate(32320),
                            Language.Translate(32321) + " \"" +
                            customer.Name + "\" " + Language.Translate(32322));

                        if (resourceImpacted)
                        {
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }

                        return true;
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                            Language.Translate(32320),
                            Language.Translate(32323));
                        return false;
                    }


                }
                else
                {
                    return false;
                }
            }

            // Reached only when another entity references this key as its related entity.
            MessageDispatcher.ViewMessage(ViewMessageImage.Error,
                Language.Translate(32320),
                Language.Translate(37917));
            return false;
        }

        /// <summary>
        /// Wraps the filtered list in a new ObservableCollection, so adding to or removing from the
        /// result does not change the cache.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return new ObservableCollection<Entity>(GetAll(_entityType));
        }

        /// <summary>
        /// A type of 0 or more builds a new list of cached entities whose Types contain the
        /// presenter's _entityType, skipping inactive ones when _hideInactive is set. A negative
        /// type returns the cached list itself, so a caller changing it changes the cache.
        /// </summary>
        List<Entity> GetAll(int entityType)
        {
            List<Entity> list;

            if (entityType >= 0)
            {
                list = new List<Entity>();
                for (int i = 0; i < GlobalVars.GlobalListEntity.Count; i++)
                {
                    if (GlobalVars.GlobalListEntity[i].Types.ContainsKey(_entityType))
                    {
                        if (!_hideInactive || (_hideInactive && !GlobalVars.GlobalListEntity[i].Inactive))
                            list.Add(GlobalVars.GlobalListEntity[i]);
                    }
                }
            }
            else
                list = GlobalVars.GlobalListEntity;

            return list;
        }

        public override bool Save(object value, bool isNew)
        {
            return Save((Entity)value, isNew);
        }

        #region Methods

        public override bool Delete(object value)
        {
            return Delete((Entity)value);
        }

        /// <summary>
        /// Returns the List from GetAll directly, without the ObservableCollection copy.
        /// </summary>
        public override List<Entity> GetEntityList(bool LoadFullData = false)
        {
            return GetAll(_entityType);
        }

        /// <summary>
        /// Blank or whitespace keys return null without a lookup. The cached dictionary is tried
        /// first, and only a key missing there reaches the database.
        /// </summary>
        public Entity GetCustomer(string keyId)
        {
            if (string.IsNullOrWhiteSpace(keyId))
                return null;

            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(keyId))
                return GlobalVars.GlobalDictionaryEntities[keyId];

            return _entityProvider.Get(keyId);
        }



        public bool HasDocumentsAssociatedCustomer(string keyId)
        {
            return _entityProvider.HasDocumentsAssociatedCustomer(keyId);
        }

        /// <summary>
        /// Gets the next free customer id.
        /// </summary>
        public string GetNextFreeCustomerId()
        {
            return _entityProvider.GetNextFreeCustomerId();
        }

        /// <summary>
        /// Determines whether this instance can delete the specified value.
        /// </summary>
        public override bool CanDelete(object value)
        {
            Entity entity = (Entity)value;

            // document exists, show warning
            if (_entityProvider.HasDocumentsAssociatedCustomer(entity.KeyId))
            {
                MessageDispatcher.ViewMessage(
                    ViewMessageImage.Error,
                    Language.Translate(32305),
                    Language.Translate(32315));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts any key type to string with Convert.ChangeType, so a numeric id of 42 is looked
        /// up as "42".
        /// </summary>
        public override Entity GetEntity<K>(K id)
        {
            return GetCustomer((string)Convert.ChangeType(id, typeof(string)));
        }

        /// <summary>
        /// Indexes the cached list; an index at or past Count returns null.
        /// </summary>
        public Entity GetEntityByIndex(int index)
        {
            if (index < GlobalVars.GlobalListEntity.Count)
                return GlobalVars.GlobalListEntity[index];
            else
                return null;
        }

        /// <summary>
        /// Equals -1 when the cache is empty.
        /// </summary>
        public int LastCustomerIndex => GlobalVars.GlobalListEntity.Count - 1;

        /// <summary>
        /// Returns -1 when no cached entity has this exact, case-sensitive key.
        /// </summary>
        public int GetCustomerIndex(string keyId)
        {
            return GlobalVars.GlobalListEntity.FindIndex(x => x.KeyId == keyId);
        }

        public EntityBalance GetEntityBalance(string keyId)
        {
            return _entityProvider.GetEntityBalance(keyId);
        }

        /// <summary>
        /// Rebuilds the checking account of the entity on the presenter's database; nothing is
        /// returned.
        /// </summary>
        public void ReCalculateEntityBalance(string keyId)
        {
            var checkingAccountCustomerProvider = new CheckingAccountCustomerProvider(_currentDb);
            checkingAccountCustomerProvider.RebuildEntityCheckingAccount(keyId);
        }

        /// <summary>
        /// True when any cached entity names keyId as its related entity. Delete uses this to
        /// refuse removing an entity that others point to.
        /// </summary>
        public bool IsRelatedEntity(string keyId)
        {
            var relation = GlobalVars.GlobalListEntity.FirstOrDefault(x => x.RelatedEntityKeyId == keyId);
            if (relation != null)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A card number conflicts only with a different entity: both the card and key comparisons
        /// ignore case, and the entity with the same key is skipped so it never clashes with
        /// itself. An empty card never conflicts.
        /// </summary>
        public bool CardIdInUse(Entity entity)
        {
            if (string.IsNullOrEmpty(entity.CustomerCard))
            {
                return false;
            }

            return (GlobalVars.GlobalListEntity.FirstOrDefault(x =>
                !string.IsNullOrEmpty(x.CustomerCard) &&
                !x.KeyId.Equals(entity.KeyId, StringComparison.InvariantCultureIgnoreCase) &&
                x.CustomerCard.Equals(entity.CustomerCard, StringComparison.InvariantCultureIgnoreCase)) != null);
        }

        #endregion

        #region ISwiftImport Implemented Members

        public Type ModelType => typeof(Entity);

        public PresenterBase Presenter => this;

        public SwiftImportConfig Config { get; set; }

        public SwiftImportDataSource Source { get; set; }

        /// <summary>
        /// validates if the data is ok to import
        /// </summary>
        public FunctionResponse Validate(object obj)
        {
            FunctionResponse response = new FunctionResponse(true);
            if (obj is Entity)
            {
                Entity entity = (Entity)obj;
                AppendErrorIfEntityIsNullOrEmpty(entity.Name, response, 41646);


                if (!string.IsNullOrEmpty(entity.Country) && !string.IsNullOrEmpty(entity.Vat) &&
                    FunctionValidation.ValidateVat(entity.Vat, entity.Country) == false)
                {
                    response.AppendError(Language.Translate(41647));
                }

                if (GlobalVars.GlobalXConfigBE.CustomerFields)
                {
                    AppendErrorIfEntityIsNullOrEmpty(entity.Address, response, 41648);
                    AppendErrorIfEntityIsNullOrEmpty(entity.PostalCode, response, 41649);
                    AppendErrorIfEntityIsNullOrEmpty(entity.City, response, 37922);
                    AppendErrorIfEntityIsNullOrEmpty(entity.Vat, response, 32317);
                }
            }
            else
            {
                response.AppendError(
                    Language.Translate(41651));
            }

            return response;
        }

        private void AppendErrorIfEntityIsNullOrEmpty(string fieldValue, FunctionResponse response, int errorCode)
        {
            if (string.IsNullOrEmpty(fieldValue))
                response.AppendError(Language.Translate(errorCode));
        }

        public List<ImportDataField> GetFields()
        {
            return new List<ImportDataField>(RalnoRa.Utils.Extensions.GetSwiftImportFields(typeof(Entity), true, true));
        }

        /// <summary>
        /// Builds one grid column per configured import field that has a data header, numbering
        /// VisibleIndex 0, 1, 2 in the order added. Config must be set before calling. The property
        /// lookup ignores case, but GetProperty is case-sensitive, so a field name differing only
        /// in case falls through to a plain column of width 100 named after the property. A null
        /// from GetColumn skips the field.
        /// </summary>
        public ObservableCollection<Column> GetColumns()
        {
            ObservableCollection<Column> newList = new ObservableCollection<Column>();

            var fieldsToImport = Config.Fields;

            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(typeof(Entity));
            for (int i = 0; i < fieldsToImport.Count; i++)
            {
                if (!string.IsNullOrEmpty(fieldsToImport[i].DataHeader))
                {
                    PropertyDescriptor propertyDescriptor =
                        properties.Find(fieldsToImport[i].FieldName, true);

                    if (propertyDescriptor != null)
                    {
                        PropertyInfo PI =
                            propertyDescriptor.ComponentType.GetProperty(fieldsToImport[i].FieldName);

                        if (PI != null)
                        {
                            Column column = RalnoRa.Framework.Extensions.GetColumn(PI);
                            if (column != null)
                            {
                                column.VisibleIndex = newList.Count;
                                newList.Add(column);
                            }
                        }
                        else
                        {
                            Column column = new Column(true)
                            {
                                FieldName = propertyDescriptor.Name,
                                FieldCaption = propertyDescriptor.Name,
                                PropertyType = propertyDescriptor.PropertyType,
                                Width = 100,
                                VisibleIndex = newList.Count
                            };

                            newList.Add(column);
                        }
                    }
                }
            }

            return newList;
        }

        /// <summary>
        /// Turns one import row into an entity and reports through isNew whether it is a new
        /// entity. The key comes from the column mapped to the "keyid" field, matched
        /// case-insensitively. An existing entity is cloned so the cached instance stays unchanged
        /// until the import saves it. A new one gets the payment and region defaults plus the
        /// default entity model before the row's values are applied.
        /// </summary>
        public object Parse(DataRow tableRow, out bool isNew)
        {
            isNew = true;

            Entity customer = null;
            var keyId = string.Empty;
            var fieldsToImport = Config.Fields;
            var keyIdField = fieldsToImport.FirstOrDefault(x => x.FieldName.Equals("keyid", StringComparison.InvariantCultureIgnoreCase));
            if (keyIdField != null && tableRow.Table.Columns.Contains(keyIdField.DataHeader))
            {
                keyId = tableRow[keyIdField.DataHeader].ToString();
            }

            if (GlobalVars.GlobalDictionaryEntities.ContainsKey(keyId))
            {
                customer = GlobalVars.GlobalDictionaryEntities[keyId].Clone();
                isNew = false;
            }
            else
            {
                customer = CreateNewEntity();
                var entityModel = ModelPresenter.GetDefaultModel(customer.GetType());
                if (entityModel != null)
                {
                    customer = ModelPresenter.ApplyEntityModel(entityModel, customer) as Entity;
                }
            }

            SwiftImportApplyViewModel.SetValues(typeof(Entity), tableRow, fieldsToImport, customer);

            if (customer != null)
            {
                // As in SaveEntity, the entity's own type must be present in Types; an unknown
                // type aborts the row with an exception.
                if (!customer.Types.ContainsKey(customer.EntityType))
                {
                    var entityTypeBE = EntityTypePresenter.GetEntityTypeList(customer.EntityType);
                    if (entityTypeBE == null)
                    {
                        throw new Exception(Language.Translate(41645));
                    }

                    customer.Types.Add(customer.EntityType, entityTypeBE);
                }

                // A country that is not an ISO 3166-1 alpha-2 code is matched case-insensitively,
                // after trimming, against the country descriptions and replaced by the matching
                // code. When nothing matches, the default pair has a null Key and the value is
                // left as imported.
                if (!string.IsNullOrWhiteSpace(customer.Country) && !Localization.GetISO31661Alpha2()
                        .ContainsKey(customer.Country))
                {
                    var country = customer.Country.Trim();
                    var countryFromDescription = Localization.GetISO31661Alpha2()
                        .FirstOrDefault(x => x.Value.Equals(country, StringComparison.InvariantCultureIgnoreCase));
                    if (countryFromDescription.Key != null)
                    {
                        customer.Country = countryFromDescription.Key;
                    }
                }
            }

            return customer;
        }

        public bool ShowMessages => true;

        #endregion

        /// <summary>
        /// A new entity takes the first payment mode in the cached list, if any, as its default,
        /// and always takes the configured region.
        /// </summary>
        public Entity CreateNewEntity()
        {
            Entity ent;

            var defaultPaymentMode = GlobalVars.GlobalListPaymentMode.FirstOrDefault();

            if (defaultPaymentMode != null)
            {
                ent = new Entity()
                {
                    DefaultPaymentMode = defaultPaymentMode.Id,
                    RegionId = GlobalVars.GlobalXConfigBE.RegionId
                };
            }
            else
            {
                ent = new Entity()
                {
                    RegionId = GlobalVars.GlobalXConfigBE.RegionId
                };
            }

            return ent;
        }

        private RalnoRa.Presenter.EntityModelPresenter ModelPresenter
        {
            get
            {
                if (_modelPresenter == null)
                {
                    _modelPresenter = new RalnoRa.Presenter.EntityModelPresenter();
                }

                return _modelPresenter;
            }
        }

        /// <summary>
        /// GetAll is called once, right after creation and before the instance is returned, so
        /// GetEntityTypeList has its types loaded.
        /// </summary>
        private EntityTypesPresenter EntityTypePresenter
        {
            get
            {
                if (_entityTypePresenter == null)
                {
                    _entityTypePresenter = new EntityTypesPresenter();
                    _entityTypePresenter.GetAll();
                }

                return _entityTypePresenter;
            }
        }

        #region EntityLookup

        /// <summary>
        /// The parent argument is ignored; the search runs over this presenter's entities.
        /// </summary>
        public Entity Find(object parent, string searchString, out string keyId, out string description)
        {
            return Find(searchString, out keyId, out description);
        }

        public Entity Find(string searchString, out string EntityKeyId, out string description)
        {
            // The outputs are cleared first so a failed search returns empty strings rather than
            // leaving them unset.
            EntityKeyId = "";
            description = "";

            Entity ent = null;
            ent = Search.FindEntity<Entity>(this, ent, searchString);

            if (ent != null)
            {
                EntityKeyId = ent.KeyId;
                description = ent.Name;
            }

            return ent;
        }

        /// <summary>
        /// Searches the supplied list instead of the presenter's entities; the outputs are empty
        /// when nothing is found.
        /// </summary>
        public Entity Find(object parent, List<Entity> list, string searchString, out string EntityKeyId,
            out string description)
        {
            EntityKeyId = "";
            description = "";

            Entity ent = null;
            ent = Search.FindEntity<Entity>(list, ent, searchString);

            if (ent != null)
            {
                EntityKeyId = ent.KeyId;
                description = ent.Name;
            }

            return ent;
        }

        /// <summary>
        /// The key is taken by ref but never changed. It returns the entity's name, or an empty
        /// string with a null entity when the key is unknown.
        /// </summary>
        public string GetDescription(ref string EntityKeyId, out Entity Entity)
        {
            Entity entity = GetEntity(EntityKeyId);
            Entity = entity;

            if (entity != null)
            {
                return entity.Name;
            }

            return "";
        }

        public void GetKeyAndDescription(Entity value, out string keyId, out string Description)
        {
            keyId = "";
            Description = "";

            if (value != null)
            {
                keyId = value.KeyId;
                Description = value.Name;
            }
        }

        #endregion

        #region methods

        public static string GetEntityKeyIdForEntityType(EntityTypes entityType)
        {
            return GetEntityKeyIdForEntityType(entityType, false);
        }

        /// <summary>
        /// Builds the next key for an entity type: prefix, then the next number, zero-padded to at
        /// least Padding digits. The highest number comes from the database when useDatabase is
        /// set, else from the cached list. With prefix "CL", padding 4 and highest key "CL0041", 41
        /// becomes 42 and is formatted with "{0:0000}" as "CL0042". A type with UseConfig off gets
        /// an empty key.
        /// </summary>
        public static string GetEntityKeyIdForEntityType(EntityTypes entityType, bool useDatabase)
        {
            if (entityType.UseConfig)
            {
                string keyId = "";
                int lastNumber = 0;
                int nr = 0;

                if (!string.IsNullOrWhiteSpace(entityType.Prefix))
                {
                    keyId += entityType.Prefix;
                }

                if (useDatabase)
                {
                    lastNumber = new EntityProvider().GetEntityKeyIdForEntityType(entityType);
                }
                else
                {
                    // Scans the in-memory list instead of the database. Without a prefix, only
                    // keys at least Padding long that parse as integers count: with padding 5,
                    // "00042" and "100000" count but "42" does not.
                    foreach (var entity in RalnoRa.Utils.GlobalVars.GlobalListEntity)
                    {
                        if (string.IsNullOrEmpty(entityType.Prefix) || string.IsNullOrWhiteSpace(entityType.Prefix))
                        {
                            if ((entity.KeyId.Length >= entityType.Padding) && int.TryParse(entity.KeyId, out nr))
                            {
                                if (lastNumber < nr)
                                    lastNumber = nr;
                            }
                        }
                        else
                        {
                            // The prefix match ignores case. Upper-casing both sides before
                            // Replace strips it regardless of case, so with prefix "cl" the key
                            // "CL0041" yields "0041" and parses to 41.
                            if (entity.KeyId.StartsWith(entityType.Prefix, StringComparison.InvariantCultureIgnoreCase))
                            {
                                var idWithoutPrefix = entity.KeyId.ToUpper()
                                    .Replace(entityType.Prefix.ToUpper(), string.Empty);
                                int value3;
                                if (int.TryParse(idWithoutPrefix, out value3))
                                {
                                    nr = value3;
                                    if (lastNumber < nr)
                                        lastNumber = nr;
                                }
                            }
                        }
                    }
                }

                // Finding no number starts at StartingNumber as is; otherwise the highest number
                // found is incremented.
                if (lastNumber == 0)
                {
                    lastNumber = entityType.StartingNumber;
                }
                else
                {
                    lastNumber++;
                }

                var numberLength = lastNumber.ToString().Length;

                // Numbers longer than Padding keep their full width: with padding 3, the number
                // 1500 is written as "1500", not cut to three digits.
                if (numberLength < entityType.Padding)
                {
                    numberLength = entityType.Padding;
                }

                var format = "{0:" + new string('0', numberLength) + "}";

                keyId += string.Format(format, lastNumber);
                return keyId;
            }
            else
            {
                return "";
            }
        }

        #endregion

        /// <summary>
        /// ToList builds a new list on every read, so changes to it do not reach the cache.
        /// </summary>
        public List<IEntityGeoLocalize> AllEntities => GlobalVars.GlobalListEntity.ToList<IEntityGeoLocalize>();

        /// <summary>
        /// Writes only the entity's coordinates through the provider; the cached entity is not
        /// touched here.
        /// </summary>
        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            _entityProvider.UpdateGeoCoordinates(entity);
        }

        /// <summary>
        /// Broadcasts over NetworkSyncUtils that the Entity data list should be reloaded.
        /// </summary>
        public void SendReloadDataListMessage()
        {
            NetworkSyncUtils.SendReloadDataListMessage(typeof(Entity));
        }
    }
}
