/*
 * Keeps saved filter and view settings in the shared dictionary
 * GlobalVars.GlobalFilterAndViewsSettings, keyed by Guid. The PresenterBase operations change that
 * dictionary, persist the change through FilterAndViewSettingsProvider and raise
 * DataOperationsManager events. The explicit InMemoryOperationProvider members change only the
 * dictionary, with no provider call and no event. Queries by type name and assets type scan the
 * cached values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    public class FilterAndViewSettingsPresenter : PresenterBase<FilterAndViewSettings>, InMemoryOperationProvider
    {
        private FilterAndViewSettingsProvider _provider = new FilterAndViewSettingsProvider();

        /// <summary>
        /// The cached entry, if any, is announced and removed before the database delete. The
        /// provider delete is attempted even when the id is not cached, and its result is what the
        /// method returns.
        /// </summary>
        public bool Delete(string viewId)
        {
            try
            {
                if (GlobalVars.GlobalFilterAndViewsSettings.ContainsKey(viewId))
                {
                    DataOperationsManager.OnDelete(GlobalVars.GlobalFilterAndViewsSettings[viewId]);
                    GlobalVars.GlobalFilterAndViewsSettings.Remove(viewId);
                }
                return _provider.Delete(viewId);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public FilterAndViewSettings Get(string guid)
        {
            if (GlobalVars.GlobalFilterAndViewsSettings.ContainsKey(guid))
            {
                return GlobalVars.GlobalFilterAndViewsSettings[guid];
            }
            return null;
        }

        /// <summary>
        /// Matching settings are collected first and removed in a second pass. Removing them inside
        /// the indexed ElementAt loop would shift the remaining values and skip entries. The cache
        /// is cleared before the provider deletes every row for the type name.
        /// </summary>
        public bool DeleteFromTypeName(string typeName)
        {
            List<FilterAndViewSettings> viewsToDelete = new List<FilterAndViewSettings>();
            for (int i = 0; i < GlobalVars.GlobalFilterAndViewsSettings.Count; i++)
            {
                FilterAndViewSettings filterViewSettings = GlobalVars.GlobalFilterAndViewsSettings.Values.ElementAt(i);
                if (filterViewSettings.TypeName.Equals(typeName))
                {
                    viewsToDelete.Add(filterViewSettings);
                }
            }
            foreach (FilterAndViewSettings da in viewsToDelete)
            {
                GlobalVars.GlobalFilterAndViewsSettings.Remove(da.Guid);
                DataOperationsManager.OnDelete(da);
            }
            return _provider.DeleteFromTypeName(typeName);
        }

        /// <summary>
        /// A provider failure yields an empty collection rather than an exception.
        /// </summary>
        public ObservableCollection<UserGroupBE> GetGroups(string guid)
        {
            try
            {
                return _provider.GetGroups(guid);
            }
            catch (Exception)
            {
                return new ObservableCollection<UserGroupBE>();
            }
        }

        /// <summary>
        /// Matches need both the exact, case-sensitive type name and the same assets type; no match
        /// gives an empty list.
        /// </summary>
        public List<FilterAndViewSettings> GetAll(string modelTypeName, AssetsType assetsType)
        {
            List<FilterAndViewSettings> viewsToReturn = new List<FilterAndViewSettings>();
            for (int i = 0; i < GlobalVars.GlobalFilterAndViewsSettings.Count; i++)
            {
                FilterAndViewSettings filterViewSettings = GlobalVars.GlobalFilterAndViewsSettings.Values.ElementAt(i);
                if (filterViewSettings.TypeName.Equals(modelTypeName) && filterViewSettings.AssetsType == assetsType)
                {
                    viewsToReturn.Add(filterViewSettings);
                }
            }
            return viewsToReturn;
        }

        public override List<FilterAndViewSettings> GetEntityList(bool LoadFullData = false)
        {
            return GlobalVars.GlobalFilterAndViewsSettings.Values.ToList();
        }

        /// <summary>
        /// Inserts or replaces by Guid in the cache before saving to the database. The create or
        /// update event fires whatever the provider returns, and the provider's result is passed
        /// back.
        /// </summary>
        public override bool Save(FilterAndViewSettings settings, bool isNew)
        {
            try
            {
                if (GlobalVars.GlobalFilterAndViewsSettings.ContainsKey(settings.Guid))
                {
                    GlobalVars.GlobalFilterAndViewsSettings[settings.Guid] = settings;
                }
                else
                {
                    GlobalVars.GlobalFilterAndViewsSettings.Add(settings.Guid, settings);
                }

                bool toReturn = _provider.Save(settings, isNew);

                if (isNew) DataOperationsManager.OnCreate(settings);
                else DataOperationsManager.OnUpdate(settings);

                return toReturn;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The cache entry is removed and the delete event raised even when the provider delete
        /// returns false; only an exception skips them.
        /// </summary>
        public override bool Delete(FilterAndViewSettings settings)
        {
            try
            {
                GlobalVars.GlobalFilterAndViewsSettings.Remove(settings.Guid);
                bool toReturn = _provider.Delete(settings);
                DataOperationsManager.OnDelete(settings);
                return toReturn;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }

        /// <summary>
        /// An argument of any other type, or null, returns false without touching the cache.
        /// </summary>
        public override bool Save(object value, bool isNew)
        {
            return value is FilterAndViewSettings && Save((FilterAndViewSettings)value, isNew);
        }

        public override bool Delete(object value)
        {
            return value is FilterAndViewSettings && Delete(value as FilterAndViewSettings);
        }

        /// <summary>
        /// Upserts by Guid in the cache only. Non-settings objects are ignored, and Update below
        /// does the same.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            if (entity is FilterAndViewSettings)
            {
                FilterAndViewSettings settings = (FilterAndViewSettings)entity;
                if (GlobalVars.GlobalFilterAndViewsSettings.ContainsKey(settings.Guid))
                {
                    GlobalVars.GlobalFilterAndViewsSettings[settings.Guid] = settings;
                }
                else
                {
                    GlobalVars.GlobalFilterAndViewsSettings.Add(settings.Guid, settings);
                }
            }
        }

        void InMemoryOperationProvider.Update(object entity)
        {
            if (entity is FilterAndViewSettings)
            {
                FilterAndViewSettings settings = (FilterAndViewSettings)entity;
                if (GlobalVars.GlobalFilterAndViewsSettings.ContainsKey(settings.Guid))
                {
                    GlobalVars.GlobalFilterAndViewsSettings[settings.Guid] = settings;
                }
                else
                {
                    GlobalVars.GlobalFilterAndViewsSettings.Add(settings.Guid, settings);
                }
            }
        }

        /// <summary>
        /// Removes only the cached entry; a Guid that is not present is left as is.
        /// </summary>
        void InMemoryOperationProvider.Delete(object entity)
        {
            if (entity is FilterAndViewSettings)
            {
                FilterAndViewSettings settings = (FilterAndViewSettings)entity;
                GlobalVars.GlobalFilterAndViewsSettings.Remove(settings.Guid);
            }
        }

        /// <summary>
        /// Returns a new list built from the cached values, so a caller changing it does not change
        /// the dictionary.
        /// </summary>
        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GlobalVars.GlobalFilterAndViewsSettings.Values.ToList();
        }

        void InMemoryOperationProvider.ReloadList()
        {
        }
    }
}
