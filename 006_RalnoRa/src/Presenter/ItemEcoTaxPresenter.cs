/*
 * Manages eco-tax entries, which are stored as items. Saves and deletes turn the entry into an
 * ItemBE with ToItem and go through ItemProvider or ItemPresenter. After a successful save,
 * GlobalListItemEcoTax and GlobalDictionaryItemEcoTax are updated to match. Reads use the global
 * list unless full data is asked for, which goes to the provider. The lookup members search with
 * Search.FindEntity, either through this presenter or over a given list, and return the key and
 * description through out parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Presenter
{
    public class ItemEcoTaxPresenter : PresenterBase<ItemEcoTax> , IEntityLookup<ItemEcoTax,string>
    {
        private ItemProvider _provider;
        private ItemPresenter _itemPresenter;

        public ItemEcoTaxPresenter():
           base() 
        {
            _provider = new ItemProvider();
            _itemPresenter = new ItemPresenter();
        }
        public override bool Delete(object value)
        {
           // The cast throws for a value that is not an ItemEcoTax, while Save(object) returns
           // false for one.
           return this.Delete((ItemEcoTax)value);
        }

        public override bool Delete(ItemEcoTax value)
        {
            // An eco-tax that is in use is refused with an exception carrying a translated
            // message, not with false, so callers must catch it.
            if (_provider.ItemInUse(value.KeyId))
            {
                throw new Exception(Language.Translate(32381));
            }

            ItemBE item = value.ToItem();
            return _itemPresenter.Delete(item);
        }

        public override System.Collections.IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// With LoadFullData the entries are read from the provider. Without it, the shared global
        /// list itself is returned, so any change a caller makes to it also changes the cache.
        /// </summary>
        public override List<ItemEcoTax> GetEntityList(bool LoadFullData = false)
        {
            if (LoadFullData)
            {
                return _provider.GetAllEcoTax();
            }

           return GlobalVars.GlobalListItemEcoTax;
        }

        public override bool Save(object value, bool isNew)
        {
            // A value of any other type gives false, and no exception is thrown.
            if (value is ItemEcoTax ecoTax)
            {
                return this.Save(ecoTax, isNew);
            }

            return false;
        }

        public override bool Save(ItemEcoTax value, bool isNew)
        {
            try
            {
                ItemProvider provider = new ItemProvider();

                if (isNew)
                {
                    // Caches and subscribers are touched only after the provider reports a
                    // successful insert.
                    if (provider.Save(value.ToItem(), true))
                    {
                        DataOperationsManager.OnCreate(value);

                        // The key check keeps an entry that is already cached from being added a
                        // second time to either the list or the dictionary.
                        if (!GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(value.KeyId))
                        {
                            GlobalVars.GlobalDictionaryItemEcoTax.Add(value.KeyId, value);
                            GlobalVars.GlobalListItemEcoTax.Add(value);
                        }

                        return true;
                    }

                    return false;
                }

                if (provider.Save(value.ToItem(), false))
                {
                    // The cache is replaced only when both the list and the dictionary hold the
                    // key, and in the list only the last matching entry is replaced. An entry
                    // missing from the cache stays missing, but the method still returns true.
                    int lastIndex = GlobalVars.GlobalListItemEcoTax.FindLastIndex(x => x.KeyId == value.KeyId);
                    if (lastIndex >= 0 && GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(value.KeyId))
                    {
                        GlobalVars.GlobalListItemEcoTax[lastIndex] = value;
                        GlobalVars.GlobalDictionaryItemEcoTax[value.KeyId] = value;
                    }

                    // OnUpdate runs for every successful provider save, whether or not the cache
                    // was changed.
                    DataOperationsManager.OnUpdate(value);

                    return true;
                }

                return false;

            }
            catch (Exception ex)
            {
                // Any exception, including one from the cache update or the notifications, is
                // logged and becomes false.
                Log.Write(ex);
                return false;
            }
        }

        public override ItemEcoTax GetEntity<K>(K id)
        {
            // The id is turned into a string with Convert.ChangeType, so the integer 12 looks for
            // KeyId "12". The search runs over the cached global list from GetEntityList().
            return GetEntityList().FirstOrDefault(x => x.KeyId == (string)Convert.ChangeType(id, typeof(string)));
        }
        /// <summary>
        /// The parent is ignored, and the search runs over the whole entity set through this
        /// presenter.
        /// </summary>
        public ItemEcoTax Find(object parent, string searchString, out string entityKeyId, out string description)
        {
            return this.Find(searchString, out entityKeyId, out description);
        }

        public ItemEcoTax Find(string searchString, out string entityKeyId, out string description)
        {
            // These are the outputs when nothing is found: a null key and an empty description.
            entityKeyId = null;
            description = string.Empty;

            // A null search string becomes empty before it is handed to Search.FindEntity.
            if (string.IsNullOrEmpty(searchString))
            {
                searchString = String.Empty;
            }

            ItemEcoTax value = new ItemEcoTax();
            value = Search.FindEntity(this, value, searchString);

            if (value != null)
            {
                entityKeyId = value.KeyId;
                description = value.Description;
            }

            return value;
        
        }

        public ItemEcoTax Find(object parent, List<ItemEcoTax> list, string searchString, out string entityKeyId, out string description)
        {
            entityKeyId = null;
            description = string.Empty;

            // A null list falls back to the cached global eco-tax list.
            if (list == null)
            {
                list = GlobalVars.GlobalListItemEcoTax;
            }

            if (string.IsNullOrEmpty(searchString))
            {
                searchString = String.Empty;
            }

            ItemEcoTax value = new ItemEcoTax();
            value = Search.FindEntity(list, value, searchString);

            if (value != null)
            {
                entityKeyId = value.KeyId;
                description = value.Description;
            }

            return value;
            
        }

        public string GetDescription(ref string entityKeyId, out ItemEcoTax Entity)
        {
            // A ref parameter cannot be used inside a lambda, so the key is copied into a local
            // first. entityKeyId itself is never changed.
            string keyId = entityKeyId;
            ItemEcoTax entity = RalnoRa.Utils.GlobalVars.GlobalListItemEcoTax.FirstOrDefault(x => x.KeyId == keyId);
            Entity = entity;
            return entity != null ? entity.Description : string.Empty;
        }

        /// <summary>
        /// A null value gives a null key and an empty description, without throwing.
        /// </summary>
        public void GetKeyAndDescription(ItemEcoTax value, out string keyId, out string description)
        {
            keyId = value == null ? null : value.KeyId;
            description = value == null ? string.Empty : value.Description;
        }
    }
}
