/*
 * Bundles every setting that Search.FindEntity(FindEntityOptions) reads, letting a caller choose
 * between searching a fixed list, a presenter's data or a cached presenter view in one call.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Utils
{
    public class FindEntityOptions<T>
        where T : class
    {
        /// <summary>
        /// When set, and the cached path does not apply, the search runs over this list instead of
        /// the presenter. If Cached is true, Presenter must be non-null, because its BaseType is
        /// read first.
        /// </summary>
        public List<T> List { get; set; }
        public PresenterBase<T> Presenter { get; set; }
        public T CurrentEntity { get; set; }
        public string InitialSearchString { get; set; }
        public bool NewEntityButtonVisible { get; set; }
        public bool Cached { get; set; }
        public bool DeleteEntityButtonVisible { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Starts empty rather than null. Each tuple is passed to SearchViewModel.AddExtraOption as
        /// (Item1, Item2, Item3), after the view is built and before it is shown.
        /// </summary>
        public List<Tuple<string, Uri, Action<SearchViewModel, object>>> ExtraOptions { get; set; } = new List<Tuple<string, Uri, Action<SearchViewModel, object>>>();
    }
}
