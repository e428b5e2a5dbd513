using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Framework.Search
{
    /// <summary>
    /// The engines of the back office's main search (the main window registers them): a search
    /// asks each of them and gives their hits together, best first.
    /// </summary>
    public static class SearchEngineManager
    {
        private static readonly List<ISearchEngine> _engines = new List<ISearchEngine>();

        public static void Register(ISearchEngine engine)
        {
            lock (_engines)
                _engines.Add(engine);
        }

        /// <summary>
        /// Builds each engine's index; an engine that fails is logged and left out of searches.
        /// </summary>
        public static void InitializeService()
        {
            foreach (ISearchEngine engine in Engines)
            {
                try
                {
                    engine.Initialize();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    lock (_engines)
                        _engines.Remove(engine);
                }
            }
        }

        public static List<SearchResult> Search(string searchTerm)
        {
            return Engines.SelectMany(engine => engine.Search(searchTerm) ?? new List<SearchResult>()).OrderByDescending(result => result.Score).ToList();
        }

        private static List<ISearchEngine> Engines
        {
            get
            {
                lock (_engines)
                    return _engines.ToList();
            }
        }
    }
}
