/*
 * Keeps entities of type T in an in-memory dictionary keyed by their id, on top of the generic
 * repository's database access, and mirrors that dictionary to a JSON file. LoadOrCreateLocalCache
 * fills the dictionary either from the file, followed by a query for changed or unknown rows, or
 * from a full database read. It needs to run before Get, GetAll or Delete, since those read
 * MemoryCache directly. Save and Delete write through the base repository first, and only on
 * success update the dictionary, rewrite the file in the background and notify
 * DataOperationsManager. The explicit InMemoryOperationProvider members change only the dictionary
 * and file, never the database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Dapper;
using Dapper.Contrib.Extensions;
using RalnoRa.Framework;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using RalnoRa.Data.Repository;
using Key = System.ComponentModel.DataAnnotations.KeyAttribute;
using ExplicitKey = Dapper.Contrib.Extensions.ExplicitKeyAttribute;
using KeyContrib = Dapper.Contrib.Extensions.KeyAttribute;
using TableAttribute = System.ComponentModel.DataAnnotations.Schema.TableAttribute;

namespace  RalnoRa.Data.Providers
{
    /// <summary>
    /// K must be the exact runtime type of the key property, because GetIdValue unboxes the
    /// property value straight to K.
    /// </summary>
    public abstract class BaseCacheBackedProvider<T, K> : GenericRepository<T, K>, InMemoryOperationProvider where T : class, ISynchronizableEntity
    {
        /// <summary>
        /// Supplies the table name used in the SyncLocalCache query.
        /// </summary>
        private readonly TableAttribute _tableAttribute;
        private readonly PropertyInfo _idProperty;
        /// <summary>
        /// The column name comes from a Column attribute on the key property, or else the property
        /// name. It is spliced into the sync SQL.
        /// </summary>
        private readonly string _idDatabaseColumnName;
        protected virtual Dictionary<K, T> MemoryCache { get; set; }

        /// <summary>
        /// Constructor if provider has no original constructor to inherit from without repository source handling
        /// </summary>
        protected BaseCacheBackedProvider() : this(Db.CurrentDatabase.Connection()) {}

        private enum CacheAction
        {
            Save,
            Delete,
        }

        protected virtual string CacheName { get; } = typeof(T).Name;
        /// <summary>
        /// Combined with CacheName, this gives the file path CacheLocation/CacheName.json used by
        /// every read and write of the cache file.
        /// </summary>
        protected virtual string CacheLocation { get; } = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
            , "RalnoRa"
            , SolroMex.Number
            , "InternalCache");

        protected BaseCacheBackedProvider(ISqlDA sqlDa) : base(sqlDa)
        {
            _tableAttribute = typeof(T).GetCustomAttribute<TableAttribute>();

            // The key lookup throws when no key property can be found, so construction fails for
            // such entity types.
            _idProperty = GetInternalKeyPropertyInfo();
            if (_idProperty != null)
            {
                var key = _idProperty.GetCustomAttribute<ColumnAttribute>();
                _idDatabaseColumnName = key?.Name ?? _idProperty.Name;
            }
        }

        /// <summary>
        /// Overriding the base class Get method to handle memory cache
        /// </summary>
        /// <param name="entityId"></param>
        /// <returns></returns>
        public new T Get(K entityId)
        {
            // On a miss the database is queried, and only non-null results are cached, so an id
            // with no row hits the database on every call.
            if (!MemoryCache.ContainsKey(entityId))
            {
                var entity = base.Get(entityId);
                if (entity != null) MemoryCache[entityId] = entity;
                return entity;
            }

            return MemoryCache[entityId];
        }

        public IEnumerable<T> GetAll(IEnumerable<K> ids)
        {
            // Only cached entities are returned; ids missing from memory are not fetched. The
            // result is lazy and rescans the dictionary each time it is enumerated.
            return MemoryCache.Values.Where(x => ids.Contains(GetIdValue(x)));
        }

        public IEnumerable<T> GetAll()
        {
            return MemoryCache.Values.Select(x => x);
        }

        public bool Save(T entity, bool isNew)
        {
            // When the base save reports failure, the method returns false, and the cache and
            // listeners are left untouched.
            if (!base.Save(entity, isNew)) return false;
            
            // The cache is updated before listeners are told, so handlers already see the saved
            // entity in memory.
            UpdateLocalCache(CacheAction.Save, entity);
            if (isNew) DataOperationsManager.OnCreate(entity);
            else DataOperationsManager.OnUpdate(entity);
            return true;
        }

        public bool Delete(T entity)
        {
            return Delete(GetIdValue(entity));
        }

        public bool Delete(K entityId)
        {
            // Only cached ids can be deleted; an uncached id returns false without touching the
            // database.
            if (!MemoryCache.ContainsKey(entityId)) return false;
            if (base.Delete(MemoryCache[entityId]))
            {
                // Listeners get the cached instance, not the caller's, and receive it before it
                // leaves the dictionary.
                DataOperationsManager.OnDelete(MemoryCache[entityId]);
                UpdateLocalCache(CacheAction.Delete, MemoryCache[entityId]);
                return true;
            }
            return false;
        }

        public void LoadOrCreateLocalCache(bool loadFromDataBase = false)
        {
            // Keeps any entries already in memory when loading from the file, where Add throws if
            // a key is already there. A database load replaces them.
            MemoryCache ??= [];
            if (!Directory.Exists(CacheLocation))
                Directory.CreateDirectory(CacheLocation);

            var cacheFile = Path.Combine(CacheLocation, CacheName + ".json");
            if (!File.Exists(cacheFile))
                loadFromDataBase = true;

            if (!loadFromDataBase)
            {
                var fileContent = File.ReadAllText(cacheFile);
                // A whitespace-only file, or "{}" with any spaces, counts as empty and falls back
                // to a database load.
                if (!string.IsNullOrWhiteSpace(fileContent) && fileContent.Replace(" ", "") != "{}")
                {
                    foreach (var item in Deserialize(fileContent))
                        MemoryCache.Add(item.Key, item.Value);
                }
                else
                    loadFromDataBase = true;
            }

            if (loadFromDataBase)
            {
                // The rows are read before Clear, so a failing query leaves the existing entries
                // in place.
                var values = base.GetAll();
                MemoryCache.Clear();
                foreach (var value in values)
                    MemoryCache.Add(GetIdValue(value), value);

                /*
                    * Save cache to file in background
                    * No need to wait for this operation to finish
                    */
                Task.Run(() => File.WriteAllText(cacheFile, MemoryCache.ToJson()));
            }
            else
            {
                // After a file load, the database is asked for rows that changed or were added
                // since the file was written.
                SyncLocalCache();
            }
        }

        /// <summary>
        /// Save upserts by id, and Delete removes the entry if it is present. Either way the whole
        /// dictionary is rewritten to the file in the background.
        /// </summary>
        private void UpdateLocalCache(CacheAction action, T entity)
        {
            MemoryCache ??= [];
            if (action == CacheAction.Save)
                MemoryCache[GetIdValue(entity)] = entity;
            else if (action == CacheAction.Delete && MemoryCache.ContainsKey(GetIdValue(entity)))
                MemoryCache.Remove(GetIdValue(entity));

            var cacheFile = Path.Combine(CacheLocation, CacheName + ".json");

            /*
             * Save cache to file in background
             * No need to wait for this operation to finish
             */
            Task.Run(() => File.WriteAllText(cacheFile, Serializa(MemoryCache)));
        }

        private void SyncLocalCache()
        {
            var whereQryArray = new List<string>();
            var excludeIdQryArray = new List<string>();
            var parameters = new DynamicParameters();
            foreach (var items in MemoryCache.Values)
            {
                // The parameter index is the number of entities seen so far: with three cached
                // entities this gives @id0/@stamp0, @id1/@stamp1 and @id2/@stamp2.
                var idValue = "@id" + excludeIdQryArray.Count;
                var stampValue = "@stamp" + excludeIdQryArray.Count;
                parameters.Add(idValue, GetIdValue(items));
                // The stamp is sent as text at whole-second precision, so a row changed within the
                // same second as the cached stamp is not seen as newer.
                parameters.Add(stampValue, $"{items.SyncStamp:yyyy-MM-dd HH:mm:ss}");
                whereQryArray.Add($"({_idDatabaseColumnName} = {idValue} AND SyncStamp > {stampValue})");
                excludeIdQryArray.Add(idValue);
            }

            // With an empty cache no query runs, so rows added to the database are not picked up
            // here.
            if (whereQryArray.Count == 0 || excludeIdQryArray.Count == 0) return;
            // Rows match if they are newer than their cached stamp or if their id is not cached at
            // all. Rows deleted in the database are not returned, so they stay in memory.
            var query = $"SELECT * FROM {_tableAttribute.Name}\r\n" +
                        $" WHERE {string.Join(" OR\n", whereQryArray)}\r\n" +
                        $"       OR\r\n       {_idDatabaseColumnName} NOT IN ({string.Join(",", excludeIdQryArray)});";

            //Only load rows that are different from cached versions
            var result = InternalSqlDA.CurrentConnection().Query<T>(query, parameters);
            // Each returned row replaces or adds the cached entry with the same id.
            foreach (var items in result)
                MemoryCache[GetIdValue(items)] = items;

            /*
             * Save cache to file in background
             * No need to wait for this operation to finish
             */
            Task.Run(() => File.WriteAllText(Path.Combine(CacheLocation, CacheName + ".json"), MemoryCache.ToJson()));
        }

        private K GetIdValue(T entity)
        {
            if (_idProperty == null)
                throw new InvalidOperationException($"No key property found for entity {typeof(T).Name}. Use attribute to identify entity id property");

            return (K)_idProperty.GetValue(entity);
        }

        /// <summary>
        /// Candidates are tried in order: the DataAnnotations Key, the Dapper Key, then
        /// ExplicitKey, taking the first property carrying each. A class-level UniqueKeyId is used
        /// only if none of these is found.
        /// </summary>
        private PropertyInfo GetInternalKeyPropertyInfo()
        {
            PropertyInfo result = null;
            result ??= typeof(T).GetPropertiesWithAttribute<Key>().FirstOrDefault();
            result ??= typeof(T).GetPropertiesWithAttribute<KeyContrib>().FirstOrDefault();
            result ??= typeof(T).GetPropertiesWithAttribute<ExplicitKey>().FirstOrDefault();
            if(result == null)
            {
                var uniqueKeyIdAttribute = typeof(T).GetCustomAttribute<UniqueKeyId>();
                if (uniqueKeyIdAttribute != null)
                {
                    // A UniqueKeyId with several fields throws. One naming no property leaves
                    // result null, which triggers the throw below.
                    if (uniqueKeyIdAttribute.KeyFields.Length > 1)
                    {
                        throw new InvalidOperationException($"Multiple key fields found for entity {typeof(T).Name}.");
                    }
                    result = typeof(T).GetProperties().FirstOrDefault(x => x.Name == uniqueKeyIdAttribute.KeyFields[0]);
                }
            }
            
            return result ?? throw new InvalidOperationException($"No key property found for entity {typeof(T).Name}. Use attribute to identify entity id property");
        }

        protected virtual string Serializa(Dictionary<K, T> entity)
        {
            return MemoryCache.ToJson();
        }

        /// <summary>
        /// Load from the file adds these pairs with Add, so keys must be unique and absent from
        /// MemoryCache.
        /// </summary>
        protected virtual Dictionary<K, T> Deserialize(string objectString)
        {
            return objectString.ToObject<Dictionary<K, T>>();
        }

        #region InMemoryOperationProvider - explicit interface implementation

        /// <summary>
        /// Upserts into memory and the file without a database write or listener calls.
        /// </summary>
        void InMemoryOperationProvider.Save(object entity)
        {
            if (entity is T casted)
                UpdateLocalCache(CacheAction.Save, casted);
        }

        /// <summary>
        /// Unlike Save, this only replaces entities whose id is already cached and never adds new
        /// ones.
        /// </summary>
        void InMemoryOperationProvider.Update(object entity)
        {
            if (entity is T casted && MemoryCache.ContainsKey(GetIdValue(casted)))
                UpdateLocalCache(CacheAction.Save, casted);
        }

        /// <summary>
        /// The cached instance, not the passed one, is removed, matched by id.
        /// </summary>
        void InMemoryOperationProvider.Delete(object entity)
        {
            if (entity is T casted && MemoryCache.ContainsKey(GetIdValue(casted)))
                UpdateLocalCache(CacheAction.Delete, MemoryCache[GetIdValue(casted)]);
        }

        /// <summary>
        /// Returns the same lazy view as GetAll, so it reflects later changes to the dictionary.
        /// </summary>
        IEnumerable InMemoryOperationProvider.GetList()
        {
            return GetAll();
        }

        void InMemoryOperationProvider.ReloadList()
        {
            // Passing true forces a database read, which replaces the entries already in memory.
            LoadOrCreateLocalCache(true);
        }

        #endregion
    }
}
