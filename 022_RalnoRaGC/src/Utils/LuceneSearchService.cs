using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Framework.Search;
using RalnoRa.Utils;
using ISearchEngine = RalnoRa.Framework.Search.ISearchEngine;

namespace RalnoRa.GC.Utils
{
    /// <summary>
    /// The main search's index of records (customers, items, layouts, ...): every ILuceneSearchEntityProvider found in
    /// the loaded assemblies gives the searchable fields of its entity type; the index is kept in memory, built at start
    /// for the providers that ask for it and kept up to date as records are added, changed or removed. A search matches
    /// every word of the term (accents and case ignored) against the fields; a hit scores by the fields it matches.
    /// </summary>
    internal class LuceneSearchService : ISearchEngine
    {
        private readonly Dictionary<Type, ILuceneSearchEntityProvider> _providers = new Dictionary<Type, ILuceneSearchEntityProvider>();
        /// <summary>The indexed entries by entity type and id.</summary>
        private readonly Dictionary<Type, Dictionary<string, EntityIndexData>> _index = new Dictionary<Type, Dictionary<string, EntityIndexData>>();
        private readonly object _lock = new object();

        public bool HasConfiguration => false;

        public string Name => "Registos";

        public void Initialize()
        {
            foreach (ILuceneSearchEntityProvider provider in FindProviders())
            {
                lock (_lock)
                {
                    _providers[provider.Id] = provider;
                    _index[provider.Id] = new Dictionary<string, EntityIndexData>();
                }

                if (!provider.BuildOnStartup)
                    continue;

                foreach (EntityIndexData data in provider.GetIndexData() ?? new List<EntityIndexData>())
                {
                    Store(provider, data);
                }
            }
        }

        public void AddToIndex(object entity)
        {
            UpdateIndex(entity);
        }

        public void UpdateIndex(object entity)
        {
            ILuceneSearchEntityProvider provider = ProviderOf(entity);
            if (provider == null)
                return;
            EntityIndexData data = provider.GetIndexData(entity);
            if (data != null)
                Store(provider, data);
        }

        public void RemoveFromIndex(object entity)
        {
            ILuceneSearchEntityProvider provider = ProviderOf(entity);
            if (provider == null)
                return;
            lock (_lock)
                _index[provider.Id].Remove(provider.GetEntityId(entity));
        }

        public List<SearchResult> Search(string searchTerm)
        {
            List<Type> types;
            lock (_lock)
                types = _index.Keys.ToList();
            return Search(types, searchTerm);
        }

        public List<SearchResult> Search(Type objectType, string searchTerm)
        {
            return Search(new List<Type> { objectType }, searchTerm);
        }

        public List<SearchResult> Search(List<Type> objectTypes, string searchTerm)
        {
            if (string.IsNullOrWhiteSpace(searchTerm) || objectTypes == null)
                return new List<SearchResult>();

            string[] words = Normalize(searchTerm).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var results = new List<SearchResult>();
            foreach (Type type in objectTypes)
            {
                ILuceneSearchEntityProvider provider;
                List<EntityIndexData> entries;
                lock (_lock)
                {
                    if (type == null || !_providers.TryGetValue(type, out provider))
                        continue;
                    entries = _index[type].Values.ToList();
                }

                foreach (EntityIndexData data in entries)
                {
                    var searchable = data.Fields.Where(f => !f.StoreOnly && !string.IsNullOrEmpty(f.Value)).Select(f => Normalize(f.Value)).ToList();
                    // Every word must be found in some field.
                    if (!words.All(word => searchable.Any(field => field.Contains(word))))
                        continue;
                    float score = words.Sum(word => searchable.Count(field => field.Contains(word)) + (searchable.Any(field => field == word) ? 1f : 0f));
                    results.Add(new SearchResult(data) { Result = provider.ConvertToEntity(data), Score = score });
                }
            }
            return results.OrderByDescending(r => r.Score).ToList();
        }

        public void OnConfigCommand(CommandParameter param)
        {
        }

        private void Store(ILuceneSearchEntityProvider provider, EntityIndexData data)
        {
            if (data.EntityType == null)
                data.EntityType = provider.Id;
            lock (_lock)
                _index[provider.Id][data.Id ?? string.Empty] = data;
        }

        private ILuceneSearchEntityProvider ProviderOf(object entity)
        {
            if (entity == null)
                return null;
            lock (_lock)
            {
                // The entity's own type, or the nearest base type with a provider.
                for (Type type = entity.GetType(); type != null; type = type.BaseType)
                {
                    if (_providers.TryGetValue(type, out ILuceneSearchEntityProvider provider))
                        return provider;
                }
            }
            return null;
        }

        private static string Normalize(string text)
        {
            return text.RemoveDiacritics().ToLowerInvariant().Trim();
        }

        /// <summary>The providers (concrete classes with a constructor without arguments) of the loaded assemblies.</summary>
        private static IEnumerable<ILuceneSearchEntityProvider> FindProviders()
        {
            var providers = new List<ILuceneSearchEntityProvider>();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic))
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (System.Reflection.ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }

                foreach (Type type in types.Where(t => typeof(ILuceneSearchEntityProvider).IsAssignableFrom(t) && t.IsClass && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null))
                {
                    try
                    {
                        providers.Add((ILuceneSearchEntityProvider)Activator.CreateInstance(type));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
            return providers;
        }
    }
}
