/*
 * Opens the search view so the user can pick one or many entities from a presenter's data, a
 * supplied list or report rows. The result is read from the SearchViewModel after Show returns.
 * With caching requested, the first call for a presenter's BaseType builds the view through the
 * view factory and stores it with a DataListener. The DataListener is registered with
 * DataOperationsManager, so the view refreshes its data when entities of that type are created,
 * updated or deleted. Later cached calls reuse and reconfigure that view. ClearCache closes and
 * unregisters them all.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Utilitaria para obtener entidades mediante el formulario de búsqueda
    /// </summary>
    public static class Search
    {
        /// <summary>
        /// Cached views and their listeners keyed by presenter BaseType, used while the
        /// point-of-sale flag is off; _posCachedViews holds the ones used while it is on.
        /// </summary>
        private static Dictionary<Type, Tuple<IView, IDataOperationListener>> _cachedViews = new Dictionary<Type, Tuple<IView, IDataOperationListener>>();
        private static Dictionary<Type, Tuple<IView, IDataOperationListener>> _posCachedViews = new Dictionary<Type, Tuple<IView, IDataOperationListener>>();

        /// <summary>
        /// Chosen on every access, so a view cached under one state of PosInForeground is not
        /// found, or reused, under the other.
        /// </summary>
        private static Dictionary<Type, Tuple<IView, IDataOperationListener>> CachedViews => GlobalVars.PosInForeground ? _posCachedViews : _cachedViews;

        public static void ClearCache()
        {
            // Each close and unregister runs in its own try, so one failing entry does not stop
            // the rest from being released before the dictionary is cleared.
            foreach (var v in _cachedViews)
            {
                try
                {
                    v.Value.Item1.Close();
                    DataOperationsManager.Unregister(v.Value.Item2);
                }
                catch { }
            }

            _cachedViews.Clear();

            foreach (var v in _posCachedViews)
            {
                try
                {
                    v.Value.Item1.Close();
                    DataOperationsManager.Unregister(v.Value.Item2);
                }
                catch { }
            }

            _posCachedViews.Clear();
        }

        public static T FindEntity<T>(PresenterBase<T> presenter, T currentEntity, bool newEntityButtonVisible = false, bool deleteEntityButtonVisible = false)
            where T : class
        {
            // Shorthand with an empty search string and caching off, so a new view is built on
            // every call.
            return FindEntity(presenter, currentEntity, "", newEntityButtonVisible, false, deleteEntityButtonVisible);
        }

        public static T FindEntity<T>(PresenterBase<T> presenter, T currentEntity, string initialSearchString, bool newEntityButtonVisible = false, bool cached = false, bool deleteEntityButtonVisible = false)
            where T : class
        {
            IView searchView = null;
            SearchViewModel search;

            // Reuse needs both the caller's request and an existing entry. A first cached call
            // falls to the factory branch, which builds the view and stores it.
            if (cached && CachedViews.ContainsKey(presenter.BaseType))
            {
                searchView = GetSearchViewFromCache(presenter, initialSearchString, newEntityButtonVisible, deleteEntityButtonVisible, out search);
            }
            else
            {
                search = GetSearchViewFromViewFactory(presenter, initialSearchString, newEntityButtonVisible, deleteEntityButtonVisible, cached, false, ref searchView);
            }

            // searchView stays null only when no view factory is registered for SearchViewModel,
            // because GetSearchViewFromViewFactory returns before assigning it.
            if (searchView == null)
                return default(T);

            searchView.Show(currentEntity);

            // The cast throws if the chosen entity is not a T.
            return !search.Success ? default(T) : (T)search.ReturnEntity;
        }

        /// <summary>
        /// Searches a caller-supplied list with single selection and the delete button hidden. This
        /// path never uses the cache.
        /// </summary>
        public static T FindEntity<T>(List<T> list, T currentEntity = null, string initialSearchString = "", bool newEntityButtonVisible = false, string title = null)
            where T : class
        {
            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(list, typeof(T), initialSearchString, newEntityButtonVisible, false, title, false);

            if (viewFactory == null)
                return default(T);

            var view = viewFactory.CreateOrAppendView(search);
            view.Show(currentEntity);

            return search.Success ? (T)search.ReturnEntity : default(T);
        }

        /// <summary>
        /// The model type is the runtime type of currentEntity when one is given, so a derived
        /// entity is searched as its own type rather than as the presenter's BaseType.
        /// </summary>
        public static T FindEntity<T>(PresenterBase<T> presenter, T currentEntity, bool newEntityButtonVisible, string initialSearchString)
            where T : class
        {
            object entity = null;
            Type entityType = presenter.BaseType;
            if (currentEntity != null)
            {
                entityType = currentEntity.GetType();
            }

            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(presenter, entityType, initialSearchString, newEntityButtonVisible, false, false);

            if (viewFactory == null)
                return default(T);

            var view = viewFactory.CreateOrAppendView(search);
            // An XDfreeBE current entity is not passed on, so the view opens with nothing
            // preselected.
            if (!(currentEntity is XDfreeBE))
            {
                entity = currentEntity;
            }

            view.Show(entity);

            return search.Success ? (T)search.ReturnEntity : default(T);
        }

        public static T FindEntity<T>(FindEntityOptions<T> options)
            where T : class
        {
            IView searchView = null;
            SearchViewModel search;

            // Branch order matters: the cache wins whenever Cached is set and the type is stored,
            // even if List is also given. A null List with a null Presenter falls to the list
            // branch with a null list.
            if (options.Cached && CachedViews.ContainsKey(options.Presenter.BaseType))
            {
                searchView = GetSearchViewFromCache(options.Presenter, options.InitialSearchString, options.NewEntityButtonVisible, options.DeleteEntityButtonVisible, out search);
            }
            else if (options.List == null && options.Presenter != null)
            {
                search = GetSearchViewFromViewFactory(options.Presenter, options.InitialSearchString, options.NewEntityButtonVisible, options.DeleteEntityButtonVisible, options.Cached, false, ref searchView);
            }
            else
            {
                var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
                search = new SearchViewModel(options.List, typeof(T), options.InitialSearchString, options.NewEntityButtonVisible, false, options.Title, options.DeleteEntityButtonVisible);
                if (viewFactory == null)
                    return default(T);

                searchView = viewFactory.CreateOrAppendView(search);
            }

            // Extra options are added to the view model on every call, including when the view
            // model comes from the cache.
            if (options.ExtraOptions != null)
                foreach (var option in options.ExtraOptions)
                {
                    search.AddExtraOption(option.Item1, option.Item2, option.Item3);
                }

            searchView.Show(options.CurrentEntity);


            return !search.Success ? default(T) : (T)search.ReturnEntity;
        }

        /// <summary>The search over the presenter's list, with nothing chosen yet.</summary>
        public static object FindEntity(PresenterBase presenter) => FindEntity(presenter, null, string.Empty, false);

        /// <summary>
        /// Untyped counterpart of the cached FindEntity. The delete button is always hidden and the
        /// entity is returned as object.
        /// </summary>
        public static object FindEntity(PresenterBase presenter, object currentEntity, string initialSearchString, bool newEntityButtonVisible, bool cached = false)
        {
            IView searchView = null;
            SearchViewModel search;

            if (cached && CachedViews.ContainsKey(presenter.BaseType))
            {
                searchView = GetSearchViewFromCache(presenter, initialSearchString, newEntityButtonVisible, false, out search);
            }
            else
            {
                search = GetSearchViewFromViewFactory(presenter, initialSearchString, newEntityButtonVisible, false, cached, false, ref searchView);
            }

            if (searchView == null)
                return null;

            searchView.Show(currentEntity);

            return !search.Success ? null : search.ReturnEntity;
        }

        /// <summary>
        /// Asks the factory for a multi-selection view. The cache is keyed only by BaseType, so a
        /// cached view keeps the selection mode of whichever call first created it.
        /// </summary>
        public static IList FindMultiple(PresenterBase presenter, string initialSearchString, bool newEntityButtonVisible = false, bool cached = false)
        {
            IView searchView = null;
            SearchViewModel search;

            if (cached && CachedViews.ContainsKey(presenter.BaseType))
            {
                searchView = GetSearchViewFromCache(presenter, initialSearchString, newEntityButtonVisible, false, out search);
            }
            else
            {
                search = GetSearchViewFromViewFactory(presenter, initialSearchString, newEntityButtonVisible, false, cached, true, ref searchView);
            }

            if (searchView == null)
                return null;

            // Shown without an argument, so nothing is preselected. ReturnEntities holds the
            // chosen rows.
            searchView.Show();

            return !search.Success ? null : search.ReturnEntities;
        }

        /// <summary>
        /// Same flow as the untyped FindMultiple, taking a typed presenter.
        /// </summary>
        public static IList FindMultiple<T>(PresenterBase<T> presenter, string initialSearchString, bool newEntityButtonVisible = false, bool cached = false)
        {
            IView searchView = null;
            SearchViewModel search;

            if (cached && CachedViews.ContainsKey(presenter.BaseType))
            {
                searchView = GetSearchViewFromCache(presenter, initialSearchString, newEntityButtonVisible, false, out search);
            }
            else
            {
                search = GetSearchViewFromViewFactory(presenter, initialSearchString, newEntityButtonVisible, false, cached, true, ref searchView);
            }

            if (searchView == null)
                return null;

            searchView.Show();

            return !search.Success ? null : search.ReturnEntities;
        }

        /// <summary>
        /// Returns null for a null or empty sequence. The sequence is enumerated by Count, then
        /// again by First and by the view model, so lazy sources run several times.
        /// </summary>
        public static IList FindMultiple<T>(this IEnumerable<T> list, string initialSearchString = "", bool newEntityButtonVisible = false, string title = null)
        {
            if (list == null || list.Count() <= 0)
                return null;

            // The model type comes from the first element's runtime type, so every column and
            // filter follows that element even in a mixed list.
            var type = list.First().GetType();
            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(list, type, initialSearchString, newEntityButtonVisible, true, title, false);
            search.Cached = false;

            if (viewFactory == null)
                return null;

            var view = viewFactory.CreateOrAppendView(search);
            if (view == null)
                return null;

            view.Show();

            return !search.Success ? null : search.ReturnEntities;
        }

        /// <summary>
        /// Callers check ContainsKey first, because the indexer throws for a missing type. A blank
        /// search string keeps the text left from the previous use, while the button flags and
        /// presenter are overwritten on every reuse and OnRefreshData reloads the rows.
        /// </summary>
        private static IView GetSearchViewFromCache(PresenterBase presenter, string initialSearchString, bool newEntityButtonVisible, bool deleteEntityButtonVisible, out SearchViewModel search)
        {
            var result = CachedViews[presenter.BaseType];
            var searchView = result.Item1;

            search = searchView.ViewModel as SearchViewModel;

            if (!string.IsNullOrWhiteSpace(initialSearchString))
                search.SearchString = initialSearchString;
            search.AllowCreateNewEntity = newEntityButtonVisible;
            search.AllowDeleteEntity = deleteEntityButtonVisible;
            search.Presenter = presenter;
            search.OnRefreshData();

            return searchView;
        }

        /// <summary>
        /// Always returns a new view model and sets searchView only when a factory exists. Only
        /// cached calls store the view and register a listener, so an uncached view is never
        /// tracked here.
        /// </summary>
        private static SearchViewModel GetSearchViewFromViewFactory(PresenterBase presenter, string initialSearchString, bool newEntityButtonVisible, bool deleteEntityButtonVisible, bool cached, bool multiSelection, ref IView searchView)
        {
            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(presenter, presenter.BaseType, initialSearchString, newEntityButtonVisible, multiSelection, deleteEntityButtonVisible);
            search.Cached = cached;

            // No factory means no view and nothing cached; callers see the still-null searchView
            // and give no result.
            if (viewFactory == null)
                return search;

            searchView = viewFactory.CreateOrAppendView(search);

            if (!cached)
                return search;

            var listener = new DataListener(search);

            // Add throws on a duplicate key. Callers reach this only after ContainsKey found no
            // entry in the same CachedViews dictionary.
            CachedViews.Add(presenter.BaseType, new Tuple<IView, IDataOperationListener>(searchView, listener));
            // Read operations are not subscribed to, matching the empty OnRead below.
            DataOperationsManager.Register(listener, DataOperations.Create | DataOperations.Update | DataOperations.Delete, null);

            return search;
        }

        /// <summary>
        /// Lets the user pick a row of a dynamic report and converts the chosen DataRowView into a
        /// report value. It returns null when there is no factory, no selection or a null entity.
        /// </summary>
        public static object GetRegistry(DynamicReport report, string searchString)
        {
            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(report, searchString);
            if (viewFactory != null)
            {
                var view = viewFactory.CreateOrAppendView(search);
                view.Show(null);

                var converter = new DataRowViewToDynamicReportValue();
                if (search.Success && search.ReturnEntity != null)
                {
                    return converter.Convert(search.ReturnEntity, typeof(DynamicReport), null);
                }
            }

            return null;
        }

        /// <summary>
        /// Like the report overload, but over arbitrary values with given columns, and the caller
        /// supplies the converter applied to the chosen entity.
        /// </summary>
        public static object GetRegistry(object values, Type entityType, IEnumerable<Column> columns, AiValueConverter converter, string searchString = null)
        {
            var viewFactory = ViewFactoryService.GetService<SearchViewModel>();
            var search = new SearchViewModel(values, entityType, columns, searchString, null);
            if (viewFactory != null)
            {
                var view = viewFactory.CreateOrAppendView(search);
                view.Show(null);

                if (search.Success && search.ReturnEntity != null)
                {
                    return converter.Convert(search.ReturnEntity, entityType, null);
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps one cached search view in step with data changes for its model type. The cache
        /// stores it and ClearCache unregisters it.
        /// </summary>
        private class DataListener : IDataOperationListener, IDisposable
        {
            private readonly SearchViewModel _viewModel;
            private readonly List<Type> _typesToListen;

            /// <summary>
            /// Crea una instancia del listener
            /// </summary>
            public DataListener(SearchViewModel viewModel)
            {
                _viewModel = viewModel;
                // The single type handed to DataOperationsManager through GetTypesToListen.
                _typesToListen = new List<Type>(1) { _viewModel.ModelType };

                // A second refresh path, independent of registration. It fires for every entity
                // type and is filtered in the handler below.
                DataOperationsManager.RefreshEntityList += DataOperationsManager_RefreshEntityList;
            }

            private void DataOperationsManager_RefreshEntityList(object sender, DataOperationsManager.RefreshDataArgs e)
            {
                if (e.EntityType == _viewModel.ModelType)
                    _viewModel.OnRefreshData();
            }

            #region IDataOperationListener Members

            void IDataOperationListener.OnCreate(object entity)
            {
                _viewModel.OnRefreshData();
            }

            /// <summary>
            /// Reads leave the list unchanged, so no refresh is needed.
            /// </summary>
            void IDataOperationListener.OnRead(object entity)
            {
            }

            void IDataOperationListener.OnUpdate(object entity)
            {
                _viewModel.OnRefreshData();
            }

            void IDataOperationListener.OnDelete(object entity)
            {
                _viewModel.OnRefreshData();
            }

            void IDataOperationListener.OnCheckEdition(EntityCheckMessage message)
            {
            }

            List<Type> IDataOperationListener.GetTypesToListen()
            {
                return _typesToListen;
            }

            #endregion

            #region IDisposable Members

            /// <summary>
            /// Holds nothing to release. Unregistering happens in Search.ClearCache.
            /// </summary>
            void IDisposable.Dispose()
            {
            }

            #endregion
        }
    }
}
