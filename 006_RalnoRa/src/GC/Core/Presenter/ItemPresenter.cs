/*
 * Serves item records to views from the shared in-memory caches in GlobalVars, and writes item
 * changes through an ItemProvider before mirroring them into those caches. The caches kept in step
 * are the item list and dictionary, the eco-tax list and dictionary, the barcode dictionary and
 * list, the composition dictionary and the complement list. Save and Delete always call the
 * provider first and touch memory only when it reports success; afterwards they notify subscribers
 * so open views can refresh. The same instance also acts as a swift-import source, where Parse
 * turns a DataRow into an item and Validate checks it before it is saved. It is also a subscriber
 * hub through IProvider, and a key or description lookup through IEntityLookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;

using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Nearly all reads here come from GlobalVars rather than the database, so a maintainer
    /// changing a write path must update the matching global list and dictionary together, or later
    /// reads through GetItem or GetEntityList will disagree.
    /// </summary>
    public class ItemPresenter : PresenterBase<ItemBE>, ISwiftImport, IProvider, IEntityLookup<ItemBE, string>
    {
        #region Members

        /// <summary>
        /// Created by every constructor; SaveItemSupplierData, GetItemSupplierData and
        /// DeleteAllItemSupplierData all go through this one instance.
        /// </summary>
        ItemSupplierPresenter _itemSupplierPresenter = null;
        /// <summary>
        /// Left null until first use; the ModelPresenter property creates it on demand for Parse.
        /// </summary>
        EntityModelPresenter _modelPresenter = null;
        /// <summary>
        /// Set only by the constructor; GetEntityList hides discontinued items when either this
        /// flag or the current user's preference is true.
        /// </summary>
        private bool _hideDiscountinued = false;

        /// <summary>
        /// When true, GetEntityList drops items whose ItemType is Composite and whose CompositeType
        /// is also Composite; composite items with any other CompositeType stay in the list.
        /// </summary>
        public bool HideCompositeItems { get; set; } = false;

        /// <summary>
        /// Passes false, so discontinued items are listed unless the user preference hides them.
        /// </summary>
        public ItemPresenter() : this(false) { }
        /// <summary>
        /// Detaching happens in the finalizer, so its timing follows garbage collection rather than
        /// any call made on this class.
        /// </summary>
        ~ItemPresenter() { SubscriberManager.Detach(this); }

        /// <summary>
        /// Asks whether a scheduler resource still has appointments, so Save and Delete can ask the
        /// user before unlinking or removing it.
        /// </summary>
        private SchedulerResourceProvider _schedulerResourceProvider = new SchedulerResourceProvider();
        /// <summary>
        /// All database writes for items in this class go through this provider, which is built on
        /// Db.CurrentDatabase.Clone() when the presenter is constructed.
        /// </summary>
        private ItemProvider itemProvider = new ItemProvider(Db.CurrentDatabase.Clone());

        /// <summary>
        /// A value of -1 means no group filter; any other value keeps only items whose ItemGroup
        /// has this Id.
        /// </summary>
        private int _itemGroupIdFilter = -1;
        /// <summary>
        /// A value of -1 means no category filter; any other value keeps only items whose
        /// Categories contain this key.
        /// </summary>
        private int _itemCategoryIdFilter = -1;
        #endregion
        #region Constructors
        /// <summary>
        /// Registers with SubscriberManager at construction, so the presenter receives and sends
        /// notifications from the moment it exists.
        /// </summary>
        public ItemPresenter(bool HideDiscontinued)
        {
            SubscriberManager.Attach(this);
            _hideDiscountinued = HideDiscontinued;
            _itemSupplierPresenter = new ItemSupplierPresenter();
        }

        /// <summary>
        /// Chains to the one-argument constructor first, so subscription and the supplier presenter
        /// are set up before the filters are stored. For example, (true, 3, -1) lists
        /// non-discontinued items of group 3 in any category.
        /// </summary>
        public ItemPresenter(bool HideDiscontinued, int ItemGroupId,int ItemCategory)
            : this(HideDiscontinued)
        {
            _itemGroupIdFilter = ItemGroupId;
            _itemCategoryIdFilter = ItemCategory;
        }
        #endregion Constructors

        #region override functions

        /// <summary>
        /// List.FindAll returns a new list, so the RemoveAll filters below shrink only this result
        /// and never the global item list; the item objects themselves are still the shared cached
        /// instances.
        /// </summary>
        public override List<ItemBE> GetEntityList(bool LoadFullData = false)
        {
            // Eco-tax items are never returned here, whatever filters are set.
            List<ItemBE> result = GlobalVars.GlobalListItemBE.FindAll(x => x.ItemType != (int)ItemType.EcoTax);



            // Either the constructor flag or the user preference is enough to hide items where
            // Discontinued is true.
            if (_hideDiscountinued || SystemSettings.CurrentUser.Preferences.HideDiscontinuedItems)
                result.RemoveAll(x => x.Discontinued == true);

            // With a group filter set, items that have no ItemGroup are removed as well as items
            // of other groups.
            if (_itemGroupIdFilter != -1)
             result.RemoveAll(x => x.ItemGroup == null || x.ItemGroup.Id != _itemGroupIdFilter);

            // Categories is keyed by category id, so an item is kept only when the filter id is
            // among its keys.
            if (_itemCategoryIdFilter != -1)
                result.RemoveAll(x => !x.Categories.ContainsKey(_itemCategoryIdFilter));

            

            if (HideCompositeItems)
                result.RemoveAll(x => x.ItemType == (int)ItemType.Composite && x.CompositeType == CompositeType.Composite);



            return result;
        }

        /// <summary>
        /// Normalizes the item's barcode by its BarcodeType and looks it up in the global barcode
        /// dictionary. A hit returns true when the entry belongs to a different item key (compared
        /// case-insensitively) or when the entry's id is above zero. For example, an entry for "a1"
        /// with id 0, checked against item "A1", gives false; the same entry with id 5 gives true.
        /// </summary>
        public bool BarcodeAlreadyAssigned(ItemBE item, out string itemKeyId)
        {
            // Stays null when the item has no barcode or the normalized barcode is not in the
            // dictionary; on a hit it holds the key of the item the barcode is stored for.
            itemKeyId = null;

            if (!string.IsNullOrEmpty(item.Barcode))
            {
                var barcodeNormalized = item.Barcode.GetNormalizedBarcode(item.BarcodeType);

                if (GlobalVars.GlobalDictionaryItemBarcodes.TryGetValue(barcodeNormalized, out var itemBarcode))
                {
                    itemKeyId = itemBarcode.ItemKeyId;
                    return !string.Equals(itemKeyId, item.KeyId, StringComparison.InvariantCultureIgnoreCase) || itemBarcode.id > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Handles both insert and update; any exception in either branch is logged and turned into
        /// a false return, so callers see false both for a provider refusal and for a failure while
        /// the caches are updated.
        /// </summary>
        public override bool Save(ItemBE item, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    // The database insert comes first; the global caches, eco-tax mirror, barcode
                    // entry and notification below happen only when it succeeds.
                    if (itemProvider.Save(item, true))
                    {
                        // The new item is added to both the list and the dictionary, so GetItem by
                        // key and GetItem by index both find it.
                        GlobalVars.GlobalListItemBE.Add(item);
                        GlobalVars.GlobalDictionaryItems.Add(item.KeyId, item);

                        DataOperationsManager.OnCreate(item);

                        // Eco-tax items are also mirrored as ItemEcoTax objects, but only when
                        // ToEcoTax gives a value and its key is not already cached, so a repeated
                        // save does not add a duplicate.
                        if (item.ItemType == (int)ItemType.EcoTax)
                        {
                            ItemEcoTax etax = item.ToEcoTax();

                            if (etax != null && !GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(etax.KeyId))
                            {
                                GlobalVars.GlobalDictionaryItemEcoTax.Add(etax.KeyId, etax);
                                GlobalVars.GlobalListItemEcoTax.Add(etax);
                            }
                        }      

                        // Refreshes the main window's scheduler resource data only when the new
                        // item is itself a scheduler resource.
                        if(item.IsSchedulerResource)
                        {
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }
                        
                        // The barcode entry is keyed by the raw Barcode string as typed, takes the
                        // item's first net and retail price, uses the item price and a quantity of
                        // one, and is added only if that exact string is not yet a key.
                        if (!string.IsNullOrEmpty(item.Barcode) && !GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(item.Barcode))
                        {
                            var itmBarcode = new ItemBarcodeBE()
                            {
                                Barcode = item.Barcode,
                                BarcodeType = item.BarcodeType,
                                ItemKeyId = item.KeyId,
                                NetPrice = item.NetPrice1,
                                RetailPrice = item.RetailPrice1,
                                UseItemPrice = true,
                                Quantity = decimal.One,
                            };

                            GlobalVars.GlobalDictionaryItemBarcodes.Add(itmBarcode.Barcode, itmBarcode);
                        }

                        // Subscribers to List<ItemBE> are told about the new item with the Create
                        // action.
                        SubscriberManager.Notify(typeof(List<ItemBE>), (Object)item, NotifyingAction.Create);

                        return true;
                    }
                    else
                        return false;
                }
                else
                {
                    // Looks up the scheduler resource linked to the item by its SchedulerResource
                    // key before saving, so the link that existed at call time can be checked
                    // below and used again after the save.
                    var itemResource = GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.KeyId == item.SchedulerResource);

                    bool removeScheduledMeetings = false;

                    // The appointment question is asked only when the item is no longer marked as
                    // a scheduler resource but a linked resource still exists.
                    if (!item.IsSchedulerResource)
                    {
                        // If the resource still has appointments, the user is asked; answering
                        // Cancel sets removeScheduledMeetings to true and OK leaves it false, and
                        // that flag is passed on to the provider save.
                        if (itemResource != null && _schedulerResourceProvider.VerifyAppointmentsWithSingleResource(itemResource.Id))
                        {
                            if (MessageDispatcher.Show(Language.Translate(36869), Language.Translate(32275),
                                MessageButton.OKCancel, MessageImage.Question) == MessageResult.Cancel)
                            {
                                removeScheduledMeetings = true;
                            }
                        }


                    }

                    // Updates the database; nothing in memory changes unless this returns true.
                    if (itemProvider.Save(item, false, removeScheduledMeetings))
                    {
                        if (item.ItemType == (int)ItemType.EcoTax)
                        {
                            // The cached ItemEcoTax is replaced with a fresh ToEcoTax only when
                            // the item is present in both the eco-tax list and dictionary; an
                            // eco-tax item missing from those caches is not added here.
                            int ecoTaxIndex = GlobalVars.GlobalListItemEcoTax.FindLastIndex(x => x.KeyId == item.KeyId);
                            if (ecoTaxIndex >= 0 && GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(item.KeyId))
                            {
                                GlobalVars.GlobalListItemEcoTax[ecoTaxIndex] = item.ToEcoTax();
                                GlobalVars.GlobalDictionaryItemEcoTax[item.KeyId] = GlobalVars.GlobalListItemEcoTax[ecoTaxIndex];
                            }
                        }
                        
                        DataOperationsManager.OnUpdate(item);

                        // This step reads the cached copy's barcode, which is still the old one;
                        // it must run before the item list and dictionary are overwritten further
                        // down, or the old barcode key could no longer be found and removed.
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(item.KeyId))
                        {
                            var barcode = GlobalVars.GlobalDictionaryItems[item.KeyId].Barcode;

                            // When the old barcode has an entry, it is removed and, if the item
                            // still has a barcode, put back under the new value. For example, old
                            // "123" and new "456" move the entry from key "123" to key "456"; a
                            // cleared barcode just drops the entry.
                            if (!string.IsNullOrEmpty(barcode) && GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(barcode))
                            {
                                var itmBarcode = GlobalVars.GlobalDictionaryItemBarcodes[barcode];
                                GlobalVars.GlobalDictionaryItemBarcodes.Remove(barcode);

                                if (!string.IsNullOrEmpty(item.Barcode))
                                {
                                    itmBarcode.Barcode = item.Barcode;
                                    itmBarcode.BarcodeType = item.BarcodeType;

                                    GlobalVars.GlobalDictionaryItemBarcodes.Add(itmBarcode.Barcode, itmBarcode);
                                }
                            }
                            else if (!string.IsNullOrEmpty(item.Barcode) && !GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(item.Barcode))
                            {
                                var itmBarcode = new ItemBarcodeBE();
                                itmBarcode.Barcode = item.Barcode;
                                itmBarcode.BarcodeType = item.BarcodeType;
                                itmBarcode.ItemKeyId = item.KeyId;
                                itmBarcode.UseItemPrice = true;
                                itmBarcode.Quantity = decimal.One;

                                if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(itmBarcode.Barcode))
                                {
                                    GlobalVars.GlobalDictionaryItemBarcodes[itmBarcode.Barcode] = itmBarcode;
                                }
                                else
                                {
                                    GlobalVars.GlobalDictionaryItemBarcodes.Add(itmBarcode.Barcode, itmBarcode);
                                }
                            }
                        }

                        // Replaces the cached item by a case-insensitive key search, and sets the
                        // dictionary through the indexer, which adds the key or overwrites it.
                        int itemIndex = GlobalVars.GlobalListItemBE.FindIndex(x =>
                            x.KeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase));
                        GlobalVars.GlobalListItemBE[itemIndex] = item;
                        GlobalVars.GlobalDictionaryItems[item.KeyId] = item;

                        // The scheduler view is refreshed when the resource linked before the save
                        // compares equal to the item, or when the item is now a scheduler
                        // resource.
                        if (itemResource != null && itemResource.Equals(item))
                        {
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }
                        else if (item.IsSchedulerResource)
                        {
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }

                        // An update is reported to subscribers with the same Create action that
                        // inserts use.
                        SubscriberManager.Notify(typeof(List<ItemBE>), (Object)item, NotifyingAction.Create);

                        return true;
                    }
                    else {
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Runs in a fixed order: permission check, factsheet check, optional confirmation,
        /// scheduler check, provider delete, then cache cleanup and messages. Each failed step
        /// shows a message and returns false without touching the database.
        /// </summary>
        public override bool Delete(ItemBE item)
        {
            //verificar permissões na função
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(ItemViewModel).Name + ".delete"))
            {
                // The permission checked is the ItemViewModel type name followed by ".delete".
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32302), Language.Translate(32374));
                return false;
            }

            // An item used in another item's factsheet cannot be deleted; the provider decides
            // this, not the composition cache.
            if (IsFactsheetAttachment(item.KeyId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(41654), Language.Translate(41655));
                return false;
            }

            // Starts as None, so when no confirmation is asked the check below passes only through
            // its second condition.
            MessageResult result = MessageResult.None;
            if (SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
            {
                // Eco-tax items get a different confirmation text; the buttons and the handling of
                // the answer are the same.
                if (item.ItemType == (int)ItemType.EcoTax)
                {
                    result = MessageDispatcher.Show(Language.Translate(32375), Language.Translate(41656),
                    MessageButton.OKCancel, MessageImage.Question);
                } else
                {
                    result = MessageDispatcher.Show(Language.Translate(32375), Language.Translate(32376),
                                   MessageButton.OKCancel, MessageImage.Question);
                }
            }

            // Deletion goes on when the user pressed OK, or when the preference says not to ask at
            // all.
            if (result == MessageResult.OK || !SystemSettings.CurrentUser.Preferences.AskDeleteConfirmation)
            {
                // Set whenever the item is linked to a scheduler resource, so the scheduler view
                // is refreshed after a successful delete even when no appointments existed.
                bool printScheduledMeetings = false;
                bool removeScheduledMeetings = false;

                SchedulerResourceBE itemResource = GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.KeyId ==
                    item.SchedulerResource);

                if(itemResource != null)
                {
                    printScheduledMeetings = true;

                    //Check if there is any schedule associated with this resource
                    //If so, ask the user confirmation to remove
                    if (_schedulerResourceProvider.VerifyAppointmentsWithSingleResource(itemResource.Id))
                    {
                        // As in Save, answering Cancel sets removeScheduledMeetings to true and OK
                        // leaves it false; that flag goes to the provider delete.
                        if (MessageDispatcher.Show(Language.Translate(36869), Language.Translate(32275),
                        MessageButton.OKCancel, MessageImage.Question) == MessageResult.Cancel)
                        {
                            removeScheduledMeetings = true;
                        }
                    }
                }

                // Cached and related data below are cleared only after the provider reports that
                // the delete succeeded.
                if (item != null && this.itemProvider.Delete(item, removeScheduledMeetings))
                {
                    // Removes any stored manual price changes kept under this item key.
                    new ManualItemPriceChangesPresenter().Delete(item.KeyId);

                    // Pictures are deleted only when ThumbId is not Guid.Empty; both the thumbnail
                    // and the full picture go together in that case.
                    if (!Equals(item.ThumbId, Guid.Empty))
                    {
                        var presenter = new PictureResourceManager();
                        presenter.Delete(item.ThumbId);
                        presenter.Delete(item.PictureId);
                    }

                    // The list removal is guarded by the found index, and Dictionary.Remove just
                    // returns false for a missing key, so an item absent from either cache does
                    // not stop the cleanup.
                    int itemIndex = GlobalVars.GlobalListItemBE.FindIndex(x =>
                        x.KeyId.Equals(item.KeyId,StringComparison.InvariantCultureIgnoreCase));

                    if(itemIndex >= 0 )
                         GlobalVars.GlobalListItemBE.RemoveAt(itemIndex);

                    GlobalVars.GlobalDictionaryItems.Remove(item.KeyId);

                    DataOperationsManager.OnDelete(item);

                    // Eco-tax items also leave the ItemEcoTax list and dictionary; RemoveAll takes
                    // every list entry with this key.
                    if (item.ItemType == (int)ItemType.EcoTax)
                    {
                        GlobalVars.GlobalListItemEcoTax.RemoveAll(x => x.KeyId == item.KeyId);

                        if (GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(item.KeyId))
                        {
                            GlobalVars.GlobalDictionaryItemEcoTax.Remove(item.KeyId);
                        }
                    }
                    
                    // Removes every cached barcode entry that belongs to this item, not only its
                    // main barcode.
                    ClearInMemoryBarcodes(item);

                    // The success message uses different text for eco-tax items, with the item
                    // description in quotes.
                    if (item.ItemType == (int)ItemType.EcoTax)
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(41657) + "\"" + item.Description + "\" " + Language.Translate(32379));
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(32378) + " \"" + item.Description + "\" " + Language.Translate(32379));
                    }

                    if (printScheduledMeetings)
                    {
                        MainWindowViewModel.ChangeSchedulerResourceData();
                    }

                    // Deletes are reported to subscribers with the Create action, the same as
                    // inserts and updates.
                    SubscriberManager.Notify(typeof(List<ItemBE>), (Object)item, NotifyingAction.Create);

                    return true;
                }
                else
                {
                    // Reached when the provider delete fails; the caches are left untouched.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32377), Language.Translate(32380));
                    return false;
                }
            }
            // Reached when the user declined the confirmation.
            return false;
        }

        /// <summary>
        /// Wraps the filtered list in an ObservableCollection, so all GetEntityList filters apply
        /// here too.
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            return new ObservableCollection<ItemBE>(GetEntityList(LoadFullData));
        }

        public override bool Save(object value, bool isNew)
        {
            // Casts the value directly, so passing anything that is not an ItemBE throws
            // InvalidCastException instead of returning false.
            return Save((ItemBE)value, isNew);
        }

        public override bool Delete(object value)
        {
            return Delete((ItemBE)value);
        }

        /// <summary>
        /// Asks the provider whether the key is in use and shows an alert when it is; the cast to
        /// ItemBE has the same rule as the object overloads of Save and Delete.
        /// </summary>
        public override bool CanDelete(object value)
        {
            ItemBE item = (ItemBE)value;
            if (itemProvider.ItemInUse(item.KeyId))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Alert, Language.Translate(32305), Language.Translate(32381));
                return false;
            }
            return true;
        }

        public override ItemBE GetEntity<K>(K id)
        {
            // Converts any key type to a string through Convert.ChangeType; for example an int 42
            // looks up the item with key "42".
            return GetItem((string) Convert.ChangeType(id, typeof(string)));
        }

        #endregion

        #region Member function
          /// <summary>
          /// Gives null for a null or empty key or a key that is not in the global dictionary.
          /// </summary>
          public ItemBE GetItem(string keyId)
        {
            if (string.IsNullOrEmpty(keyId)) return null;
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(keyId))
                return GlobalVars.GlobalDictionaryItems[keyId];
            else
                return null;
        }

        /// <summary>
        /// Looks up by position in the global item list, which includes eco-tax and discontinued
        /// items; an index outside 0 to Count-1 gives null.
        /// </summary>
        public ItemBE GetItem(int index)
        {
            if(index >= 0 && index < GlobalVars.GlobalListItemBE.Count)
                return GlobalVars.GlobalListItemBE[index];
            return null;
        }

        /// <summary>
        /// Parses the full barcode string into a barcode record and finds the item by that record's
        /// item key; a string that does not parse, or an unknown key, gives null.
        /// </summary>
        public ItemBE GetItemByBarcode(string barcode)
        {
            var itmBarcode = BarcodeGenerator.ParseFullBarcode(barcode);
            if (itmBarcode != null)
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(itmBarcode.ItemKeyId))
                    return GlobalVars.GlobalDictionaryItems[itmBarcode.ItemKeyId];
                else
                    return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Equals -1 when the global item list is empty.
        /// </summary>
        public int LastItemIndex
        {
            get
            {
                return GlobalVars.GlobalListItemBE.Count - 1;
            }
        }

        /// <summary>
        /// Case-insensitive search over the whole global list; gives -1 when the key is not found.
        /// </summary>
        public int GetItemIndex(string keyId)
        {
            return GlobalVars.GlobalListItemBE.FindIndex(x =>
                x.KeyId.Equals(keyId, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// The suggested key comes from the provider, not from the in-memory list.
        /// </summary>
        public string GetNextFreeItemId()
        {
            return itemProvider.GetNewSugestedKeyId();
        }

        public bool ItemInUse(string keyId) 
        {
            return itemProvider.ItemInUse(keyId);
        }

        public bool ItemSerialNumberInUse(string keyId, int serialNumberTypeId)
        {
            return itemProvider.ItemSerialNumberInUse(keyId, serialNumberTypeId);
        }

        public bool ItemBatchInUse(string keyId, int batchTypeId)
        {
            return itemProvider.ItemBatchInUse(keyId, batchTypeId);
        }

         /// <summary>
         /// Opens a search over a fresh ItemPresenter with default filters, seeded with the
         /// composition key of the given detail, or with an empty key when the detail is null.
         /// Returns true only when an item was picked.
         /// </summary>
         public bool FindItem(out ItemBE _item_, ItemCompositionBE selectedTechnicalDetail)
         {
             string key;
             if (selectedTechnicalDetail != null) { key = selectedTechnicalDetail.CompositionKeyId;} else { key = ""; }
             ItemPresenter _itemPresenter = new ItemPresenter();
             _item_ = Search.FindEntity<ItemBE>(_itemPresenter, new ItemBE() { KeyId = key }, false, false);
             return (_item_ != null);
         }

         /// <summary>
         /// Any exception from the tax lookup is swallowed and replaced by an empty XConfigTaxesBE,
         /// so callers receive a non-null object in that case.
         /// </summary>
         public XConfigTaxesBE GetTax(int taxCodeId, int regionId)
         {
             var taxCodeProv = new TaxCodeProvider();
             try
             {
                 return taxCodeProv.GetPrimaryTax(taxCodeId, regionId);
             }
             catch
             {
                 return new XConfigTaxesBE();
             }
         }

        /// <summary>
        /// Scans the global item list for an item whose own Barcode matches case-insensitively and
        /// returns the first match; unlike GetItemByBarcode, it neither parses the string nor uses
        /// the barcode dictionary.
        /// </summary>
        public ItemBE GetItemFromBarcode(string barcode)
        {
           return GlobalVars.GlobalListItemBE.Find(x=>
               x.Barcode != null && x.Barcode.Equals(barcode,StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// FindAll builds a separate list first, so removing entries from the global barcode list
        /// inside the loop does not disturb the iteration; the dictionary entry is removed only
        /// when its barcode key exists.
        /// </summary>
        private void ClearInMemoryBarcodes(ItemBE item)
        {
            var itemInBarcodes = GlobalVars.GlobalListItemBarcodeBE.FindAll(x =>
                 x.ItemKeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase));

            for (int i = 0; i < itemInBarcodes.Count; i++)
            {
                GlobalVars.GlobalListItemBarcodeBE.Remove(itemInBarcodes[i]);

                if (GlobalVars.GlobalDictionaryItemBarcodes.ContainsKey(itemInBarcodes[i].Barcode))
                {
                    GlobalVars.GlobalDictionaryItemBarcodes.Remove(itemInBarcodes[i].Barcode);
                }

            }
        }

        /// <summary>
        /// Reads from the database through a new provider each call; the result may be null, which
        /// SaveExtraFields uses to choose insert over update.
        /// </summary>
        public ItemsExtraFieldsBE SelectExtraFields(string itemKeyId)
        {
            var itemExtraFieldsProvider = new ItemsExtraFieldsProvider();

            var itemExtraFields = itemExtraFieldsProvider.Get(itemKeyId);
            return itemExtraFields;
        }

        /// <summary>
        /// Does nothing for null extra fields; otherwise it stamps the item key and inserts when no
        /// record exists yet for that key, or updates when one does.
        /// </summary>
        public void SaveExtraFields(ItemsExtraFieldsBE extraFields, string keyId)
        {
            if (extraFields != null)
            {
                extraFields.ItemKeyId = keyId;

                var itemExtraFieldsProvider = new ItemsExtraFieldsProvider();

                if (SelectExtraFields(keyId) == null)
                {
                    itemExtraFieldsProvider.Save(extraFields, true);
                }
                else
                {
                    itemExtraFieldsProvider.Save(extraFields, false);
                }
            }
        }

        public void DeleteExtraFields(string keyId)
        {
            var itemExtraFieldsProvider = new ItemsExtraFieldsProvider();

            itemExtraFieldsProvider.Delete(keyId);
        }

        /// <summary>
        /// Replaces all complements of one type for an item in both the database and the global
        /// list, then asks other clients to reload. For Alternative, the link works both ways, so
        /// rows where the item appears as the complement are deleted and dropped from memory too.
        /// Incoming rows missing either key are skipped.
        /// </summary>
        public void SaveItemComplements(string itemKeyId, ObservableCollection<ItemComplementBE> alternativeProducts, ComplementType complementType)
        {
            var itemComplementProvider = new ItemComplementProvider();

            itemComplementProvider.DeleteAll(itemKeyId, complementType);

            // Collects the cached rows first and removes them in a second loop, because removing
            // from GlobalListItemsComplements while enumerating it would throw.
            var toRemove = new List<ItemComplementBE>();
            if (complementType == ComplementType.Alternative)
            {
                itemComplementProvider.DeleteAllWhereComplement(itemKeyId, complementType);
                toRemove = GlobalVars.GlobalListItemsComplements.FindAll(x => (x.ItemKeyId.Equals(itemKeyId, StringComparison.InvariantCultureIgnoreCase) 
                     || x.ComplementKeyId.Equals(itemKeyId, StringComparison.InvariantCultureIgnoreCase)) && x.ComplementType == complementType);
            } else
            {
                toRemove = GlobalVars.GlobalListItemsComplements.FindAll(x => x.ItemKeyId.Equals(itemKeyId, StringComparison.InvariantCultureIgnoreCase) && x.ComplementType == complementType);
            }

            foreach (var item in toRemove)
            {
                GlobalVars.GlobalListItemsComplements.Remove(item);
            }

            foreach (ItemComplementBE item in alternativeProducts)
            {
                if (!string.IsNullOrEmpty(item.ItemKeyId) && !string.IsNullOrEmpty(item.ComplementKeyId))
                {
                    itemComplementProvider.Save(item);
                    GlobalVars.GlobalListItemsComplements.Add(item);
                }
            }

            // Broadcast after the database and memory have both been rewritten, so other clients
            // reload the same state.
            NetworkSyncUtils.SendReloadDataListMessage(typeof(ItemComplementBE));
        }

        /// <summary>
        /// Writes to the database only: the global complement list is not changed and no reload
        /// message is sent, so memory keeps the old rows until a reload.
        /// </summary>
        public void SaveSimpleItemComplements(string itemKeyId, ObservableCollection<ItemComplementBE> associatedProducts, ComplementType complementType)
        {
            var itemComplementProvider = new ItemComplementProvider();

            itemComplementProvider.DeleteAll(itemKeyId, complementType);

            foreach (ItemComplementBE item in associatedProducts)
            {
                if (!string.IsNullOrEmpty(item.ItemKeyId) && !string.IsNullOrEmpty(item.ComplementKeyId))
                    itemComplementProvider.Save(item);
            }
        }

        /// <summary>
        /// Returns clones of the item's own Alternative rows plus rows where the item is the
        /// complement, flipped to point back. For example, a cached row B→A with quantity 2, asked
        /// for A, yields a new row A→B with quantity 2.
        /// </summary>
        public ObservableCollection<ItemComplementBE> GetAllAlternativeProducts(string KeyId)
        {
            ObservableCollection<ItemComplementBE> alternatives = new ObservableCollection<ItemComplementBE>(
                            from x in GlobalVars.GlobalListItemsComplements.FindAll(x => x.ItemKeyId.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase)
                               && x.ComplementType == ComplementType.Alternative)
                            select x.Clone());

            foreach (ItemComplementBE item in GlobalVars.GlobalListItemsComplements.FindAll(x => x.ComplementKeyId.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase)
                              && x.ComplementType == ComplementType.Alternative).Select(x => new ItemComplementBE()
                              {
                                  ItemKeyId = KeyId,
                                  ComplementKeyId = x.ItemKeyId,
                                  ComplementType = ComplementType.Alternative,
                                  Quantity = x.Quantity
                              }))
            {
                alternatives.Add(item);
            }

            return alternatives;
        }

        /// <summary>
        /// Clones each row so that editing the returned collection does not change the global
        /// cache.
        /// </summary>
        public ObservableCollection<ItemComplementBE> GetAllAssociatedProducts(string KeyId)
        {
            return new ObservableCollection<ItemComplementBE>(
                            from x in GlobalVars.GlobalListItemsComplements.FindAll(x => x.ItemKeyId.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase) 
                               && x.ComplementType == ComplementType.Associates)
                            select x.Clone());
        }

        /// <summary>
        /// Same cloning as the associated products, filtered to the EcoTax complement type.
        /// </summary>
        public ObservableCollection<ItemComplementBE> GetAllEcoTaxes(string KeyId)
        {
            return new ObservableCollection<ItemComplementBE>(
                            from x in GlobalVars.GlobalListItemsComplements.FindAll(x => x.ItemKeyId.Equals(KeyId, StringComparison.InvariantCultureIgnoreCase)
                               && x.ComplementType == ComplementType.EcoTax)
                            select x.Clone());
        }

        /// <summary>
        /// When the item already has compositions in memory, all its composition rows are deleted
        /// from the database first. An empty new factsheet then drops the cache entry, while a
        /// non-empty one resets the cached list and inserts each valid row. The reload broadcast is
        /// sent only when something was deleted or written; an empty factsheet for an item without
        /// compositions changes nothing.
        /// </summary>
        public void SaveFactsheet(string itemKeyId, ObservableCollection<ItemCompositionBE> factsheet)
        {
            bool save = false;
            if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(itemKeyId) && GlobalVars.GlobalDictionaryItemCompositions[itemKeyId].Count > 0)
            {
                save = true;
                this.itemProvider.DeleteAllItemComposition(itemKeyId);
            }

            if ((factsheet != null && factsheet.Count == 0) && save)
            {
                GlobalVars.GlobalDictionaryItemCompositions.Remove(itemKeyId);
            }
            else if (factsheet != null && factsheet.Count > 0)
            {
                if (GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(itemKeyId))
                {
                    GlobalVars.GlobalDictionaryItemCompositions[itemKeyId] = new List<ItemCompositionBE>();
                } else
                {
                    GlobalVars.GlobalDictionaryItemCompositions.Add(itemKeyId, new List<ItemCompositionBE>());
                }

                foreach (ItemCompositionBE item in factsheet)
                {
                    if (!string.IsNullOrEmpty(item.ItemKeyId) && !string.IsNullOrEmpty(item.CompositionKeyId))
                    {
                        // Every row is written as an insert, which relies on the delete above
                        // having cleared the old rows when there were any.
                        this.itemProvider.SaveItemComposition(item, true);
                        GlobalVars.GlobalDictionaryItemCompositions[itemKeyId].Add(item);
                    }
                }
                save = true;
            }

            if (save)
            {
                NetworkSyncUtils.SendReloadDataListMessage(typeof(ItemCompositionBE));
            }
        }

        /// <summary>
        /// Builds a new collection around the cached composition objects without cloning them, so
        /// editing a returned element changes the cache itself.
        /// </summary>
        public ObservableCollection<ItemCompositionBE> GetFactsheet(string KeyId)
        {
            if (!string.IsNullOrWhiteSpace(KeyId) && GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(KeyId))
                return new ObservableCollection<ItemCompositionBE>(GlobalVars.GlobalDictionaryItemCompositions[KeyId]);
            else
                return new ObservableCollection<ItemCompositionBE>();
        }

        /// <summary>
        /// True only for a non-blank key with at least one cached composition row.
        /// </summary>
        public bool HaveFactsheet(string KeyId)
        {
            return !string.IsNullOrWhiteSpace(KeyId) && GlobalVars.GlobalDictionaryItemCompositions.ContainsKey(KeyId)
                && GlobalVars.GlobalDictionaryItemCompositions[KeyId].Count > 0;
        }

        /// <summary>
        /// Checks if an article is part of at least one other's factsheet
        /// </summary>
        /// <param name="KeyId"></param>
        /// <returns></returns>
        public bool IsFactsheetAttachment(string KeyId)
        {
            return itemProvider.IsFactsheetAttachment(KeyId);
        }

        /// <summary>
        /// Deletes all supplier rows for the item, then saves each given row as new. One failure
        /// makes the result false, but the loop goes on saving the rest; subscribers are notified
        /// only when every save succeeded.
        /// </summary>
        public bool SaveItemSupplierData(string itemKeyId, ObservableCollection<ItemSupplier> itemSupplierData)
        {
            bool result = true;
            _itemSupplierPresenter.DeleteFromItem(itemKeyId);
            foreach (ItemSupplier supplier in itemSupplierData)
            {
                if (!_itemSupplierPresenter.Save(supplier, true))
                    result = false;
            }

            if (result)
            {
                SubscriberManager.Notify(typeof(ObservableCollection<ItemSupplier>), itemSupplierData, NotifyingAction.Create);
            }


            return result;
        }

        public ObservableCollection<ItemSupplier> GetItemSupplierData(string itemKeyId)
        {
            return new ObservableCollection<ItemSupplier>(_itemSupplierPresenter.GetAllFromItem(itemKeyId));
        }

        /// <summary>
        /// Always returns true, whatever the supplier presenter does.
        /// </summary>
        public bool DeleteAllItemSupplierData(string itemKeyId)
        {
            _itemSupplierPresenter.DeleteFromItem(itemKeyId);
            return true;
        }


        /// <summary>
        /// Updates article BD in memory when an article needs to be updated
        /// </summary>
        public void UpdateItemsPrices(List<ItemBE> listItemCostChangeFinal, BackgroundWorker bw, bool delete = false, bool reportPercent = false)
        {
            // Prices are written through ItemManager, and then the whole global item list is
            // reloaded instead of updating single entries.
            ItemManager itemManager = new ItemManager();
            try
            {
                 itemManager.UpdateItemsPrices(listItemCostChangeFinal, bw, delete, reportPercent);
                 GlobalVars.LoadListItemBE();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            finally
            {
                // Runs on success and on failure, so the item list is reloaded, other clients are
                // told to reload, and this instance's own subscribers are notified with a null
                // entity either way.
                ReloadList();
                NetworkSyncUtils.SendReloadDataListMessage(typeof(ItemBE));
                this.Notify(typeof(List<ItemBE>), null, NotifyingAction.Create);
            }
        }

        public bool UpdateItemsPrices(ItemBE item)
        {
            // The provider writes the prices or throws; the memory copies follow once it is done.
            itemProvider.UpdateItemsPrices(new List<ItemBE> { item });
            // Runs only after the provider update returns, since an exception from it leaves this
            // method before any cache is touched.
            DataOperationsManager.OnUpdate(item);

            // Replaces the cached item found by a case-insensitive key search, and the dictionary
            // entry through the indexer.
            var itemIndex = GlobalVars.GlobalListItemBE.FindIndex(x =>
                x.KeyId.Equals(item.KeyId, StringComparison.InvariantCultureIgnoreCase));

            GlobalVars.GlobalListItemBE[itemIndex] = item;
            GlobalVars.GlobalDictionaryItems[item.KeyId] = item;

            SubscriberManager.Notify(typeof(List<ItemBE>), (Object)item, NotifyingAction.Create);

            return true;
        }

        /// <summary>
        /// Two modes. With no item given, every row's CostPrice becomes its Quantity times the
        /// component's PurchasePrice. With an item given, only the first row with that composition
        /// key is set, from the quantity argument. For example, PurchasePrice 2.50 and quantity 4
        /// give 10.00; an unknown component counts as 0, and the default quantity 0 gives a cost of
        /// 0.
        /// </summary>
        public void FillCostPrice(ObservableCollection<ItemCompositionBE> factSheet, decimal quantity = 0, ItemCompositionBE item = null)
        {
            if (factSheet == null) return;
            foreach (ItemCompositionBE fact in factSheet)
            {
                if (item != null && fact.CompositionKeyId == item.CompositionKeyId)
                {
                    // Component keys here are compared with ==, which is case-sensitive, unlike
                    // the key searches elsewhere in this class.
                    fact.CostPrice = (GlobalVars.GlobalListItemBE.Find(x => x.KeyId == item.CompositionKeyId)?.PurchasePrice ?? 0) * quantity;

                    break;
                }
                else if (item == null)
                {
                    decimal purchasePrice = GlobalVars.GlobalListItemBE.Find(x => x.KeyId == fact.CompositionKeyId)?.PurchasePrice ?? 0;

                    fact.CostPrice = (fact.Quantity * purchasePrice);
                }
            }
        }

        /// <summary>
        /// Errors from ItemManager are logged and turned into an empty list, so callers cannot tell
        /// a failure from a criteria match of no items.
        /// </summary>
        public List<ItemBE> GetItemsFromCriteria(ItemSelectionCriteria itemSelectionCriteria)
        {
            try
            {
                ItemManager itemManager = new ItemManager();

                return itemManager.GetItemsFromCriteria(itemSelectionCriteria);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<ItemBE>();
            }
        }

        public void ReloadList()
        {
            // Rebuilds the global item list; callers that changed items directly in the database
            // rely on this to refresh memory.
            GlobalVars.LoadListItemBE();
        }

        /// <summary>
        /// Updates all the articles available printers
        /// </summary>
        /// <param name="number">Number of the printer</param>
        /// <param name="toMark">True/false</param>
        /// <returns>False if there's an error while updating the articles in the DataBase</returns>
        public bool UpdatePrinters(int number, bool toMark)
        {
            // The database update comes first; memory is updated and other clients are told to
            // reload only when it succeeds.
            bool result = itemProvider.UpdatePrinters(number, toMark);

            if(result)
            {
                UpdateItemsInMemory(number, toMark);
                NetworkSyncUtils.SendReloadDataListMessage(typeof(ItemBE));
            }

            return result;
        }

        /// <summary>
        /// Sets the matching PrinterN flag on every cached item, for numbers 1 through 20. For
        /// example, number 3 with true marks Printer3 on all items; any other number leaves every
        /// item unchanged.
        /// </summary>
        private void UpdateItemsInMemory(int number, bool toMark)
        {
            foreach(ItemBE item in GlobalVars.GlobalListItemBE)
            {
                switch(number)
                {
                    case 1:
                        item.Printer1 = toMark;
                        break;
                    case 2:
                        item.Printer2 = toMark;
                        break;
                    case 3:
                        item.Printer3 = toMark;
                        break;
                    case 4:
                        item.Printer4 = toMark;
                        break;
                    case 5:
                        item.Printer5 = toMark;
                        break;
                    case 6:
                        item.Printer6 = toMark;
                        break;
                    case 7:
                        item.Printer7 = toMark;
                        break;
                    case 8:
                        item.Printer8 = toMark;
                        break;
                    case 9:
                        item.Printer9 = toMark;
                        break;
                    case 10:
                        item.Printer10 = toMark;
                        break;
                    case 11:
                        item.Printer11 = toMark;
                        break;
                    case 12:
                        item.Printer12 = toMark;
                        break;
                    case 13:
                        item.Printer13 = toMark;
                        break;
                    case 14:
                        item.Printer14 = toMark;
                        break;
                    case 15:
                        item.Printer15 = toMark;
                        break;
                    case 16:
                        item.Printer16 = toMark;
                        break;
                    case 17:
                        item.Printer17 = toMark;
                        break;
                    case 18:
                        item.Printer18 = toMark;
                        break;
                    case 19:
                        item.Printer19 = toMark;
                        break;
                    case 20:
                        item.Printer20 = toMark;
                        break;
                    default:
                        break;
                }
            }
        }

        public List<ItemShortInfo> GetLatestItemInfoForEntity(EDocumentType docType, SalesDocumentDetail detail, string entityKeyId = null, int MaxRecords = 5)
        {
            try
            {
                // A null detail passes a null item key to the provider; any error is logged and
                // gives an empty list.
                return itemProvider.GetLatestItemInfoForEntity(docType, detail?.ItemKeyId, entityKeyId, MaxRecords);

            }catch(Exception ex)
            {
                Log.Write(ex);
                return new List<ItemShortInfo>();
            }
        }
        #endregion

        #region Swiftimport interface implementation

        /// <summary>
        /// The members in this region are what the swift-import feature uses to map columns, parse
        /// rows and validate items.
        /// </summary>
        public Type ModelType => typeof(ItemBE);
        public PresenterBase Presenter => this;
        public SwiftImportConfig Config { get; set; }
        public SwiftImportDataSource Source { get; set; }
        /// <summary>
        /// Collects every rule failure into one response instead of stopping at the first. The key
        /// must be non-blank and at most 25 characters, and the description must be longer than one
        /// character. ItemType must be a defined value, the group must be non-zero and must exist,
        /// Tax1 must match a tax group, and the unit of sale must exist. Composite items need Tax1
        /// zero while other types need it non-zero, reserved keys are refused, and a barcode
        /// conflict names the item that holds the barcode.
        /// </summary>
        public FunctionResponse Validate(object entit)
        {
            FunctionResponse response = new FunctionResponse(true);
            if (entit is ItemBE item)
            {
                if (string.IsNullOrWhiteSpace(item.KeyId))
                    response.AppendError(Language.Translate(41658));
                else if (item.KeyId.Length > 25)
                    response.AppendError(Language.Translate(41659));

                if (string.IsNullOrEmpty(item.Description))
                    response.AppendError(Language.Translate(41660));
                else if (item.Description.Length == 1)
                    response.AppendError(Language.Translate(41661));

                if (!Enum.IsDefined(typeof(ItemType), item.ItemType))
                    response.AppendError(Language.Translate(41662));

                // A GroupId of 0 fails this check and, unless some group has Id 0, the existence
                // check below as well, so it produces two errors.
                if (item.GroupId == 0)
                    response.AppendError(Language.Translate(41663));

                if (GlobalVars.GlobalListItemGroups.Find(x => x.Id == item.GroupId) == null)
                    response.AppendError(string.Format(Language.Translate(41664), item.GroupId));

                if (GlobalVars.GlobalListTaxesGroups.Find(x => x.TaxCodeId == item.Tax1) == null)
                    response.AppendError(Language.Translate(41665));

                if (GlobalVars.GlobalListItemUnit.Find(x => x.Id == item.UnitOfSale) == null)
                    response.AppendError(Language.Translate(41666));

                if (item.ItemType == (int)ItemType.Composite)
                {
                    if (item.Tax1 != 0)
                        response.AppendError(Language.Translate(41667));
                }
                else
                {
                    if (item.Tax1 == 0)
                        response.AppendError(Language.Translate(41668));
                }

                if (ItemBE.Reserved.ReservedItems.Contains(item.KeyId))
                    response.AppendError(Language.Translate(14214));

                if  (BarcodeAlreadyAssigned(item, out var keyId))
                    response.AppendError(Language.Translate(34008) + keyId);

            }
            else
            {
                // Anything that is not an ItemBE yields a single error and none of the item
                // checks.
                response.AppendError(Language.Translate(41651));
            }

            return response;
        }
        public List<ImportDataField> GetFields()
        {
            // The importable fields are read from ItemBE itself through GetSwiftImportFields.
            return new List<ImportDataField>(typeof(ItemBE).GetSwiftImportFields(true, true));
        }
        public System.Collections.ObjectModel.ObservableCollection<Framework.Column> GetColumns()
        {
            // Reads Config.Fields, so Config must be assigned before the import grid asks for its
            // columns.
            return SwiftImportApplyViewModel.GetColumns<ItemBE>(Config.Fields);
        }
        /// <summary>
        /// Finds the column mapped to the "keyid" field (matched case-insensitively) and trims its
        /// value. A known key gives a clone of the cached item marked as not new; otherwise a new
        /// item gets the default entity model. The row values are then applied, ShortName1 falls
        /// back to the description, and missing net or retail prices are derived from the tax of
        /// Tax1.
        /// </summary>
        public object Parse(DataRow tableRow, out bool isNew)
        {
            isNew = true;
            ItemBE importItem = null;
            string itemKeyId = string.Empty;

            var configFields = Config.Fields;
            var keyIdField = configFields.FirstOrDefault(x => x.FieldName.Equals("keyid", StringComparison.InvariantCultureIgnoreCase));
            if (keyIdField != null && tableRow.Table.Columns.Contains(keyIdField.DataHeader))
            {
                //to be 100% sure that the AIDC we receive doesn't have hidden spaces
                itemKeyId = tableRow[keyIdField.DataHeader].ToString()?.Trim();
            }

            // When no key column is mapped, the key stays empty, and the row normally becomes a
            // new item.
            if (GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId))
            {
                // Works on a clone, so the cached item is not changed before Validate and Save
                // run.
                importItem = GlobalVars.GlobalDictionaryItems[itemKeyId].Clone();
                isNew = false;
            }
            else
            {
                importItem = ItemBE.NewItem();

                // New items start from the default model for ItemBE when one exists, so columns
                // that are not mapped keep the model's values.
                var model = this.ModelPresenter.GetDefaultModel(importItem.GetType());
                if (model != null)
                    importItem = this.ModelPresenter.ApplyEntityModel(model, importItem);
            }

            SwiftImportApplyViewModel.SetValues(typeof(ItemBE), tableRow, configFields, importItem);

            if (string.IsNullOrWhiteSpace(importItem.ShortName1))
            {
                importItem.ShortName1 = importItem.Description;
            }

            // With Tax1 zero no tax is looked up, so imported prices stay exactly as given.
            if (importItem.Tax1 != 0)
            {
                XConfigTaxesBE tax = GetTax(importItem.Tax1, GlobalVars.GlobalXConfigBE.RegionId);

                if (tax != null)
                {
                    // Each mapped net price first sets its tax-included twin, and afterwards each
                    // mapped tax-included price sets its net twin. When both columns of a tier are
                    // mapped, the imported retail value is overwritten from the net one, and the
                    // net value is then derived back from that result.
                    if (configFields.IsMapped(nameof(ItemBE.PurchaseNetPrice)))
                    {
                        importItem.PurchasePrice = Calculate.CalculateTaxIncludedPrice(importItem.PurchaseNetPrice, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.NetPrice1)))
                    {
                        importItem.RetailPrice1 = Calculate.CalculateTaxIncludedPrice(importItem.NetPrice1, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.NetPrice2)))
                    {
                        importItem.RetailPrice2 = Calculate.CalculateTaxIncludedPrice(importItem.NetPrice2, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.NetPrice3)))
                    {
                        importItem.RetailPrice3 = Calculate.CalculateTaxIncludedPrice(importItem.NetPrice3, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.NetPrice4)))
                    {
                        importItem.RetailPrice4 = Calculate.CalculateTaxIncludedPrice(importItem.NetPrice4, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.NetPrice5)))
                    {
                        importItem.RetailPrice5 = Calculate.CalculateTaxIncludedPrice(importItem.NetPrice5, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.PurchasePrice)))
                    {
                        importItem.PurchaseNetPrice = Calculate.CalculateNetPrice(importItem.PurchasePrice, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.RetailPrice1)))
                    {
                        importItem.NetPrice1 = Calculate.CalculateNetPrice(importItem.RetailPrice1, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.RetailPrice2)))
                    {
                        importItem.NetPrice2 = Calculate.CalculateNetPrice(importItem.RetailPrice2, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.RetailPrice3)))
                    {
                        importItem.NetPrice3 = Calculate.CalculateNetPrice(importItem.RetailPrice3, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.RetailPrice4)))
                    {
                        importItem.NetPrice4 = Calculate.CalculateNetPrice(importItem.RetailPrice4, tax.Tax);
                    }

                    if (configFields.IsMapped(nameof(ItemBE.RetailPrice5)))
                    {
                        importItem.NetPrice5 = Calculate.CalculateNetPrice(importItem.RetailPrice5, tax.Tax);
                    }
                }
            }

            return importItem;
        }

        public bool ShowMessages => true;

        /// <summary>
        /// True when any config field has exactly this name, compared case-sensitively.
        /// </summary>
        private bool FieldExists(List<ImportDataField> configFields, string fieldName)
        {
            return configFields.FindIndex(x => x.FieldName == fieldName) >= 0;
        }

        #endregion

        /// <summary>
        /// Creates the EntityModelPresenter on first use and returns the same instance afterwards.
        /// </summary>
        private EntityModelPresenter ModelPresenter
        {
            get
            {
                if (_modelPresenter == null)
                {
                    _modelPresenter = new EntityModelPresenter();
                }
                return _modelPresenter;
            }
        }

        #region ISubsriber and IProvider implementation

        /// <summary>
        /// A fresh GUID per instance, so each presenter has its own provider key.
        /// </summary>
        string _providerKey = Guid.NewGuid().ToString();

        public string ProviderKey
        {
            get { return _providerKey; }
        }

        List<ISubscriber> _subscribers = new List<ISubscriber> { };

        public IList<ISubscriber> Subscribers
        {
            get { return _subscribers; ; }
            // The setter casts to List<ISubscriber>, so it accepts only that list type.
            set { _subscribers =(List<ISubscriber>)value; }
        }
        /// <summary>
        /// Subscribers get notifications from this instance only for these two types.
        /// </summary>
        List<Type> _providingTypes = new List<Type> { typeof(List<ItemBE>), typeof(ObservableCollection<ItemSupplier>)};

        public IEnumerable<Type> ProvidingTypes
        {
            get { return _providingTypes; }
        }

        /// <summary>
        /// Delivers a notification only to the attached subscribers that list the type among their
        /// SubscribingTypes.
        /// </summary>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            foreach (ISubscriber item in _subscribers)
            {
                if (item.SubscribingTypes.Contains(notifyingType))
                    item.Update(notifyingType, entity, action);
            }
        }
        public void Attach(ISubscriber subscriber)
        {
            // Subscribers are kept unique by SubscriberKey, so attaching the same key twice adds
            // nothing.
            if (_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey) == false)
                _subscribers.Add(subscriber);
        }
        public void Detach(ISubscriber subscriber)
        {
            // Removes by object reference, unlike Attach, which checks by key.
            _subscribers.Remove(subscriber);
        }

        #endregion

        #region IEntityLookup members
        public ItemBE Find(object parent, string searchString, out string keyId, out string description)
        {
            // The parent argument is not used; the search is the same as in the overload without
            // it.
            return Find(searchString, out keyId, out description);
        }

        /// <summary>
        /// Searches through this presenter and returns the picked item; the key and description out
        /// values stay empty strings when nothing is found.
        /// </summary>
        public ItemBE Find(string searchString, out string ItemKeyId, out string description)
        {
            ItemKeyId = "";
            description = "";
            var itemFinder = new ItemBE();
            itemFinder = RalnoRa.GC.Core.Utils.Search.FindEntity<ItemBE>(this, itemFinder, searchString, false, false, false);

            if (itemFinder != null)
            {
                ItemKeyId = itemFinder.KeyId;
                description = itemFinder.Description;
            }
            return itemFinder;

        }

        /// <summary>
        /// Same as the search above, but over the given list instead of this presenter.
        /// </summary>
        public ItemBE Find(object parent, List<ItemBE> list, string searchString, out string ItemKeyId, out string description)
        {
            ItemKeyId = "";
            description = "";
            var itemFinder = new ItemBE();
            itemFinder = RalnoRa.GC.Core.Utils.Search.FindEntity<ItemBE>(list, itemFinder, searchString, false);

            if (itemFinder != null)
            {
                ItemKeyId = itemFinder.KeyId;
                description = itemFinder.Description;
            }
            return itemFinder;

        }

        /// <summary>
        /// Treats the input first as an item key and then as a barcode, and rewrites the ref
        /// argument to the found item's own key. For example, a barcode that parses to item "A1"
        /// changes the argument to "A1" and returns its description. When nothing matches, the
        /// argument is left as it was, Entity is null and an empty string is returned.
        /// </summary>
        public string GetDescription(ref string ItemKeyId, out ItemBE Entity)
        {
            ItemBE item = null;
            if (!string.IsNullOrWhiteSpace(ItemKeyId))
            {

                if (GlobalVars.GlobalDictionaryItems.ContainsKey(ItemKeyId))
                {
                    item = GlobalVars.GlobalDictionaryItems[ItemKeyId];
                }

                if (item == null)
                {
                    ItemBarcodeBE itmBarcode = BarcodeGenerator.ParseBarcode(ItemKeyId);
                    if (itmBarcode != null)
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(itmBarcode.ItemKeyId))
                        {
                            item = GlobalVars.GlobalDictionaryItems[itmBarcode.ItemKeyId];
                        }
                    }
                }
            }

            if (item != null)
            {
                ItemKeyId = item.KeyId;
            }
            Entity = item;
            if (item != null)
                return item.Description;
            else
                return "";
        }

        public void GetKeyAndDescription(ItemBE value, out string keyId, out string Description)
        {
            // Both out values are empty strings for a null item.
            keyId = "";
            Description = "";
            if (value != null)
            {
                keyId = value.KeyId;
                Description = value.Description;
            }
        }
        #endregion
    }


}
