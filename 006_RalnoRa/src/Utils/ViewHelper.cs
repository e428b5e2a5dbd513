/*
 * Keeps one process-wide cache of opened views and decides, per view model type and per sales
 * document type, whether a view is reused, created anew or preloaded. Requests arrive through the
 * ShowView overloads, ShowIView, ShowUncachedView and ShowSaleDocumentView. Each of them resolves
 * a ViewFactory, builds a string cache key and checks ViewCacheInfo and the user's
 * AllowMultipleViews preference. It then either re-registers and shows a cached IView, or creates
 * a view model and passes it to Show or ShowNew, which store the new view in CachedViews when
 * caching is allowed. LoadCacheInfo fills the rule tables that every one of these checks reads;
 * while they are empty, every allowCache check here is false and PreloadCachedViews does nothing.
 * The dictionaries are static, so all ViewHelper instances share one cache, and
 * CloseAllCachedViews empties the view cache while keeping its rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.License;
using RalnoRa.Plugins.Manager;
using RalnoRa.Utils.Exceptions;

namespace RalnoRa.Utils
{
    public partial class ViewHelper
    {
        /// <summary>
        /// Maps cache keys to views. A key is "View_" plus a view model type name (for sales
        /// documents optionally followed by a document type), "ItemTransactionDocumentView_" plus a
        /// document type or nature, or a view model's ViewId, depending on which method stored the
        /// view.
        /// </summary>
        public static Dictionary<string, IView> CachedViews = new Dictionary<string, IView>();
        /// <summary>
        /// Caching rules per view model type as ViewCacheOptions flags. AllowSingleInstance lets a
        /// shown view be reused, AllowEntityBrowser makes preloading build the type's entity list
        /// view, and Preload marks types built ahead of time. A type missing here is never reused
        /// by the show methods.
        /// </summary>
        public static Dictionary<Type, ViewCacheOptions> ViewCacheInfo = new Dictionary<Type, ViewCacheOptions>();
        /// <summary>
        /// For each sales document type, whether a document view opened with an entity of that type
        /// may be cached; SetEntity and AllowsCache read it, and a missing type counts as false.
        /// </summary>
        public static Dictionary<EDocumentType, bool> SalesCacheInfo = new Dictionary<EDocumentType, bool>();

        /// <summary>
        /// Handler that CloseAllCachedViews attaches to cached view models whose own
        /// ViewClosureRequest is still null, so their closure request reaches a listener.
        /// </summary>
        public static ViewClosureRequestEventHandler ViewClosureRequest;
        public static EventHandler RefreshSplahScreen;

        /// <summary>
        /// Looks up the view cached under "View_" plus the type's short name; for example,
        /// typeof(CustomerViewModel) gives "View_CustomerViewModel". Returns null when nothing is
        /// stored. Only Name is used, so two types with the same name in different namespaces share
        /// one key.
        /// </summary>
        public IView GetCachedView(Type type)
        {
            string key = string.Format("View_{0}", type.Name);
            if (CachedViews.ContainsKey(key))
            {
                return CachedViews[key];
            }

            return null;
        }

        /// <summary>
        /// Looks up a view by its full cache key exactly as it was stored; returns null when
        /// absent.
        /// </summary>
        public static IView GetCachedView(string viewId)
        {
            if (CachedViews.ContainsKey(viewId))
            {
                return CachedViews[viewId];
            }

            return null;
        }

        public static int CachedViewsCount
        {
            get
            {
                return CachedViews.Count();
            }
        }

        public static bool IsCached(string key)
        {
            return CachedViews.ContainsKey(key);
        }

        /// <summary>
        /// Stores the view under the key, replacing any view already there, and marks an
        /// ICachedViewModel as cached. Every exception inside is swallowed, so a failure here gives
        /// the caller no signal.
        /// </summary>
        public static void AddToCache(string key, IView view)
        {
            try
            {
                if (!CachedViews.ContainsKey(key))
                {
                    CachedViews.Add(key, view);
                }
                else
                {
                    CachedViews[key] = view;
                }

                if (view.ViewModel != null && view.ViewModel is ICachedViewModel)
                {
                    ((ICachedViewModel)(view.ViewModel)).Cached = true;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Reverse of AddToCache: drops the key and clears the Cached mark on its view model. A
        /// missing key does nothing, and exceptions are swallowed.
        /// </summary>
        public static void RemoveFromCache(string key)
        {
            try
            {
                if (CachedViews.ContainsKey(key))
                {
                    var view = CachedViews[key];
                    CachedViews.Remove(key);
                    if (view.ViewModel != null && view.ViewModel is ICachedViewModel)
                    {
                        ((ICachedViewModel)(view.ViewModel)).Cached = false;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Looks up a sales document view under "View_SalesDocumentViewModel_" plus the invoice
        /// type; returns null when absent.
        /// </summary>
        public IView GetSalesDocumentView(string invoiceType)
        {
            string key = string.Format("View_SalesDocumentViewModel_{0}", invoiceType);
            if (CachedViews.ContainsKey(key))
            {
                return CachedViews[key];
            }

            return null;
        }

        /// <summary>
        /// Routes a command by the type in Parameter1. A type named EntityListViewModel goes to the
        /// entity list, the SalesDocumentViewModel type goes to the sales document view, and
        /// everything else goes to ShowBaseView with caching on.
        /// </summary>
        public void ShowView(CommandParameter parameter)
        {
            if (parameter.Parameter1 is Type listType && listType.Name == "EntityListViewModel")
            {
                // The entity list views are opened in ViewHelper.EntityList.cs.
                ShowEntityListView(parameter);
            }
            else if (parameter.Parameter1 == typeof(SalesDocumentViewModel))
            {
                // ExtraData carries the document nature; a value that is neither null nor a string
                // throws InvalidCastException here, and this method does not catch it.
                ShowSaleDocumentView((string)parameter.ExtraData);
            }
            else
            {
                ShowBaseView(parameter);
            }
        }

        /// <summary>
        /// Opens the edit view for an entity, with the compile-time type T, not the runtime type,
        /// choosing the view model. A cached single-instance view is reused when the rules allow
        /// it; otherwise a new view model is created, given the entity and shown through ShowNew.
        /// The optional LinkHelper links a source property path to the chosen view model.
        /// </summary>
        public void ShowView<T>(T entity, LinkHelper helper = null)
        {
            Type entityType = typeof(T);
            Type viewModelType;
            ViewFactory factory;
            object[] args = null;

            // XDfree01 to XDfree03 share one view model type, which receives the entity type's
            // name as its constructor argument.
            if (entityType == typeof(XDfree01) || entityType == typeof(XDfree02) || entityType == typeof(XDfree03))
            {
                factory = null;
                viewModelType = null;
                // The free tables' view model is looked up in ViewHelper.XDfree.cs.
                GetXDfreeViewFactory(ref factory, ref viewModelType);
                args = new object[] { entityType.Name };
            }
            else
            {
                factory = Services.ViewFactoryService.GetServiceFromEntity(entityType, out viewModelType);
            }

            // No factory or no view model type means the entity has no registered view, and the
            // call returns silently.
            if (factory == null || viewModelType == null)
            {
                return;
            }

            // Either the edit or the new permission on the view model type's name is enough; with
            // neither, an error message is shown and nothing opens.
            if (!SystemSettings.CurrentUser.CheckActionPermission(viewModelType.Name + ".edit") && !SystemSettings.CurrentUser.CheckActionPermission(viewModelType.Name + ".new"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), Localization.Language.Translate(39165));
                return;
            }

            var key = string.Format("View_{0}", viewModelType.Name);

            // Reuse needs both the type's AllowSingleInstance flag and a user preference that
            // forbids multiple views; a type missing from ViewCacheInfo is never reused.
            bool allowCache = false;
            if (ViewCacheInfo.ContainsKey(viewModelType))
            {
                allowCache = ViewCacheInfo[viewModelType].HasFlag(ViewCacheOptions.AllowSingleInstance) && !SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
            }

            if (allowCache && CachedViews.ContainsKey(key))
            {
                var cachedView = CachedViews[key];
                // The cached view is registered with the view manager again when the manager does
                // not know its ViewId, before ShowCachedView is asked to show it by that id.
                if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                {
                    factory.ViewManager.RegisterView(cachedView);
                }

                var viewModel = cachedView.ViewModel;
                if (helper != null)
                {
                    helper.Source.LinkTo(viewModel, helper.SourcePropertyPath, helper.TargetPropertyPath, false);
                }

                if(entity != null)
                {
                    // SetEntity may return a different view model and change allowCache; the
                    // cached view is still shown by its own ViewId, with the entity passed along.
                    viewModel = SetEntity(entity, viewModel, key, ref allowCache);
                    factory.ViewManager.ShowCachedView(cachedView.ViewId, entity);
                }
                else
                {
                    factory.ViewManager.ShowCachedView(cachedView.ViewId, null);
                }
            }
            else
            {
                // With args null the parameterless constructor runs; for the free tables args
                // holds the table type name.
                var viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType, args);
                if (viewModel != null)
                {
                    if (helper != null)
                    {
                        helper.Source.LinkTo(viewModel, helper.SourcePropertyPath, helper.TargetPropertyPath, false);
                    }
                    if (entity != null)
                    {
                        // For a sales document this replaces the view model with one built for the
                        // document's type and sets allowCache from SalesCacheInfo, so whether the
                        // new view is cached follows the document type.
                        viewModel = SetEntity(entity, viewModel, key, ref allowCache);
                    }
                    ShowNew(factory, viewModel, entity, allowCache, key);
                }
            }
        }

        /// <summary>
        /// Opens the edit view for an entity given by key. With isKeyId true, keyId is resolved
        /// through the presenter's GetEntity; with false, keyId is the entity itself. lockView sets
        /// the view model's LockView, bypasses any cached view and keeps the new view out of the
        /// cache.
        /// </summary>
        public void ShowView(Type entityType, object keyId, LinkHelper helper = null, bool isKeyId = true, bool lockView = false)
        {
            Type viewModelType;
            ViewFactory factory;
            object[] args = null;

            if (entityType == typeof(XDfree01) || entityType == typeof(XDfree02) || entityType == typeof(XDfree03))
            {
                factory = null;
                viewModelType = null;
                // The free tables' view model is looked up in ViewHelper.XDfree.cs.
                GetXDfreeViewFactory(ref factory, ref viewModelType);
                args = new object[] { entityType.Name };
            }
            else
            {
                factory = Services.ViewFactoryService.GetServiceFromEntity(entityType, out viewModelType);
            }

            if (factory == null || viewModelType == null)
            {
                return;
            }

            // When keyId already is the entity, the presenter lookups below are skipped because
            // entityValue is not null.
            object entityValue = isKeyId ? null : keyId;

            var key = string.Format("View_{0}", viewModelType.Name);
            bool newView = true;
            // Sales documents are loaded up front because the document type decides both the cache
            // key and whether caching applies.
            if (viewModelType == typeof(SalesDocumentViewModel))
            {
                // A separate SalesDocumentViewModel instance is created only to reach its
                // presenter and load the document; an unknown key yields null and nothing opens.
                var entty = (new SalesDocumentViewModel().Presenter as SalesDocumentPresenter).GetEntity<object>(keyId);
                if (entty == null)
                {
                    return;
                }

                var documentType = entty.TypeEntity.DocumentType;
                // Only documents of type Sales may use the cache; any other document type always
                // gets a new view.
                newView = documentType == (int)EDocumentType.Sales;

                entityValue = entty;

                // Worked keys for document type 1: with display by nature the key is
                // "View_SalesDocumentViewModel1"; otherwise it is "ItemTransactionDocumentView_1".
                if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature)
                {
                    key += documentType;
                }
                else
                {
                    key = _documentKey + documentType;
                }
            }

         
            bool allowCache = false;
            if (newView && ViewCacheInfo.ContainsKey(viewModelType))
            {
                allowCache = ViewCacheInfo[viewModelType].HasFlag(ViewCacheOptions.AllowSingleInstance) && !SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
            }

            // A locked view always takes the creation branch, even when a cached view exists.
            if (!lockView & allowCache && CachedViews.ContainsKey(key))
            {
                var cachedView = CachedViews[key];
                if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                {
                    factory.ViewManager.RegisterView(cachedView);
                }

                var viewModel = cachedView.ViewModel;
                if (helper != null)
                {
                    helper.Source.LinkTo(viewModel, helper.SourcePropertyPath, helper.TargetPropertyPath, false);
                }

                // The presenter is read by reflection because viewModelType is only known at run
                // time; a null presenter means nothing is shown.
                var presenter = (PresenterBase)viewModelType.GetProperty("Presenter").GetValue(viewModel, null);
                if (presenter != null)
                {
                    if (entityValue == null)
                    {
                        try
                        {
                            // GetEntity is invoked as a generic method closed over the key's
                            // runtime type, so an int key calls GetEntity<int>. Any failure,
                            // including a null key, is swallowed and leaves entityValue null.
                            entityValue = presenter.GetType().GetMethod("GetEntity").MakeGenericMethod(keyId.GetType()).Invoke(presenter, new object[] { keyId });
                        }
                        catch { }
                    }
                    // The cached view is shown only when an entity was found; otherwise the call
                    // ends without a message.
                    if (entityValue != null)
                    {
                        factory.ViewManager.ShowCachedView(cachedView.ViewId, entityValue);
                    }
                }
            }
            else
            {
                var viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType, args);
                if (viewModel != null)
                {
                    if (helper != null)
                    {
                        helper.Source.LinkTo(viewModel, helper.SourcePropertyPath, helper.TargetPropertyPath, false);
                    }

                    var presenter = (PresenterBase)viewModelType.GetProperty("Presenter").GetValue(viewModel, null);

                    if (presenter != null)
                    {
                        if (entityValue == null)
                        {
                            try
                            {
                                entityValue = presenter.GetType().GetMethod("GetEntity").MakeGenericMethod(keyId.GetType()).Invoke(presenter, new object[] { keyId });
                            }
                            catch { }
                        }
                        if (entityValue != null)
                        {
                            viewModel = SetEntity(entityValue, viewModel, key, ref allowCache);
                            viewModel.LockView = lockView;
                            // lockView forces allowCache to false, so a locked view is never
                            // stored in the cache.
                            ShowNew(factory,viewModel,entityValue, lockView ? false : allowCache, key);
                        }
                    }                  
                }
            }
        }

        /// <summary>
        /// Shows a view for an existing IView's view model type. Reuse needs the type's
        /// single-instance rule, a view cached under "View_" plus the type name, and no extraData;
        /// in that case the passed view, not the cached one, is registered and shown. Otherwise a
        /// new view model of the same type is created and shown through Show.
        /// </summary>
        public void ShowIView(IView view, object extraData = null)
        {
            Type viewModelType = view.ViewModel.GetType();
            var factory = Services.ViewFactoryService.GetService(viewModelType);
            if (factory != null)
            {
                var key = string.Format("View_{0}", viewModelType.Name);

                bool allowCache = false;
                if (ViewCacheInfo.ContainsKey(viewModelType))
                {
                    allowCache = ViewCacheInfo[viewModelType].HasFlag(ViewCacheOptions.AllowSingleInstance) && !SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
                }

                if (allowCache && CachedViews.ContainsKey(key) && extraData == null)
                {
                    if (!factory.ViewManager.ViewExists(view.ViewId))
                    {
                        factory.ViewManager.RegisterView(view);
                    }

                    factory.ViewManager.ShowCachedView(view.ViewId, null);
                }
                else
                {
                    ViewModelBase viewModel;
                    if (extraData != null)
                    {
                        // extraData is passed as one constructor argument even when it is an
                        // array, unlike the array spreading in ShowBaseView.
                        viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType, extraData);
                    }
                    else
                    {
                        viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType);
                    }

                    Show(factory, viewModel, null, allowCache, key);
                }
            }
        }

        /// <summary>
        /// Never reads or writes the cache. A new view model is always created, and Show opens it
        /// as a new view unless one with its ViewId is already open and multiple instances are not
        /// allowed.
        /// </summary>
        public void ShowUncachedView(CommandParameter parameter)
        {
            ShowBaseView(parameter, false);
        }

        /// <summary>
        /// Opens the view model type in Parameter1 for a command. It checks the protection
        /// restrictions, then the null parameter, then the ".new" permission, and then reuses a
        /// cached view or builds a view model from ExtraData. Failures are logged and shown as an
        /// error message.
        /// </summary>
        private void ShowBaseView(CommandParameter parameter, bool useCache = true)
        {
            // While active protection is expired, six command ids, compared case-insensitively,
            // are refused; other commands proceed. The parameter != null test is needed because
            // parameter.CommandId is read inside.
            if (SolroMex.IsActiveProtectionExpired && parameter != null)
            {
                if (parameter.CommandId.Equals("SalesDocsConverter", StringComparison.InvariantCultureIgnoreCase) ||
                    parameter.CommandId.Equals("BulkPrintSales", StringComparison.InvariantCultureIgnoreCase) ||
                    parameter.CommandId.Equals("BulkPrintPurchases", StringComparison.InvariantCultureIgnoreCase) ||
                    parameter.CommandId.Equals("PurchaseDocsConverter", StringComparison.InvariantCultureIgnoreCase) ||
                    parameter.CommandId.Equals("DigitalArchive", StringComparison.InvariantCultureIgnoreCase) ||
                    parameter.CommandId.Equals("Layout", StringComparison.InvariantCultureIgnoreCase))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                    return;
                }
            }
            try
            {
                // Parameter1 is used below as a Type: its Name forms the permission and cache key,
                // and it is the type that gets instantiated.
                if (parameter == null || parameter.Parameter1 == null)
                {
                    MessageDispatcher.Show(Localization.Language.Translate(32286));
                    return;
                }

                if (SystemSettings.CurrentUser.CheckActionPermission(parameter.Parameter1.Name + ".new"))
                {
                    var factory = Services.ViewFactoryService.GetService(parameter.Parameter1);
                    if (factory != null)
                    {
                        var key = string.Format("View_{0}", parameter.Parameter1.Name);

                        bool allowCache = false;
                        // Only the AllowSingleInstance flag decides here; unlike the ShowView
                        // overloads, the AllowMultipleViews preference is not consulted. A
                        // useCache of false turns off both reuse and storing.
                        if (useCache && ViewCacheInfo.ContainsKey(parameter.Parameter1))
                        {
                            allowCache = ViewCacheInfo[parameter.Parameter1].HasFlag(ViewCacheOptions.AllowSingleInstance);
                        }

                        if (allowCache && CachedViews.ContainsKey(key))
                        {
                            var cachedView = CachedViews[key];
                            if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                            {
                                factory.ViewManager.RegisterView(cachedView);
                            }

                            // A cached view receives ExtraData as its show argument, while a new
                            // view model receives it as constructor arguments.
                            factory.ViewManager.ShowCachedView(cachedView.ViewId, parameter.ExtraData);
                        }
                        else
                        {
                            ViewModelBase viewModel;
                            if (parameter.ExtraData != null)
                            {
                                // An array in ExtraData is spread into separate constructor
                                // arguments; any other value is passed as the single argument.
                                if (parameter.ExtraData.GetType().IsArray)
                                {
                                    var array = (object[])parameter.ExtraData;
                                    viewModel = (ViewModelBase)Activator.CreateInstance(parameter.Parameter1, array);
                                }
                                else
                                {
                                    viewModel = (ViewModelBase)Activator.CreateInstance(parameter.Parameter1, parameter.ExtraData);
                                }
                            }
                            else
                            {
                                viewModel = (ViewModelBase)Activator.CreateInstance(parameter.Parameter1);
                                // Extension binding is applied only to view models built with the
                                // parameterless constructor.
                                SimpleViewExtensionManager.BindView(viewModel);
                            }

                            Show(factory, viewModel, null, allowCache, key);
                        }
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33103), Localization.Language.Translate(33104));
                }
            }
            catch (Exception e)
            {
                // Activator.CreateInstance wraps a constructor exception in a
                // TargetInvocationException, so the inner exception holds the real cause; that is
                // the exception logged and reported.
                if (e.InnerException != null)
                {
                    Log.Write(e.InnerException);
                    if (e.InnerException is XDGeneralException)
                    {
                        XDGeneralException exc = e.InnerException as XDGeneralException;
                        // An XDGeneralException with both a help link and an action command gets a
                        // message that offers them; otherwise only its text is appended to the
                        // generic error.
                        if (!String.IsNullOrEmpty(exc.HelpLink) && exc.ActionCommand != null)
                        {
                            MessageDispatcher.ViewMessage(Localization.Language.Translate(32284), exc.Message, exc.HelpLink, exc.ActionCommand, ViewMessageImage.Error);
                        }
                        else
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), Localization.Language.Translate(32758) + ":\n" + exc.Message);
                        }
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), Localization.Language.Translate(32758) + ":\n" + e.InnerException.Message);
                    }
                }
                else
                {
                    Log.Write(e);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), Localization.Language.Translate(32758) + ":\n" + e.Message);
                }
            }
        }

        /// <summary>Opens the entity list of the parameter (in ViewHelper.EntityList.cs).</summary>
        partial void ShowEntityListView(CommandParameter parameter);

        /// <summary>
        /// Prefix of the sales document cache keys, used by ShowSaleDocumentView and by ShowView
        /// for sales documents shown without grouping by nature.
        /// </summary>
        private string _documentKey = "ItemTransactionDocumentView_";

        /// <summary>
        /// Opens a sales document view for a document nature, or shows the given view model. When
        /// SalesDocumentPresenter.ValidateLastOsDate fails, the user gets a yes/no question and the
        /// view opens only on Yes. Errors are logged and reported, not rethrown.
        /// </summary>
        public void ShowSaleDocumentView(string docNature, SalesDocumentViewModel viewmodel = null)
        {
            try
            {
                bool ok = false;
                if(SalesDocumentPresenter.ValidateLastOsDate())
                {
                    ok = true;
                }
                else if(MessageDispatcher.Show(Localization.Language.Translate(32766), "", MessageButton.YesNo) == MessageResult.Yes)
                {
                    ok = true;
                }

                if (ok)
                {
                    var factory = Services.ViewFactoryService.GetService(typeof(SalesDocumentViewModel));
                    if (factory != null)
                    {
                        bool allowCache = false;
                        // Worked key: docNature "A" gives "ItemTransactionDocumentView_Sales_A",
                        // and a blank nature leaves "ItemTransactionDocumentView_Sales".
                        var key = _documentKey + "Sales";
                        if (!string.IsNullOrWhiteSpace(docNature))
                        {
                            key = key + "_" + docNature;
                        }

                        if (ViewCacheInfo.ContainsKey(typeof(SalesDocumentViewModel)))
                        {
                            allowCache = ViewCacheInfo[typeof(SalesDocumentViewModel)].HasFlag(ViewCacheOptions.AllowSingleInstance);
                            // A passed view model is cached under its own ViewId whatever the user
                            // preference; without one, caching also needs the preference to forbid
                            // multiple views.
                            if (allowCache)
                            {
                                if (viewmodel != null)
                                {
                                    key = viewmodel.ViewId;
                                }
                                else
                                {
                                    allowCache = !SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
                                }
                            }
                        }

                        if (allowCache && CachedViews.ContainsKey(key))
                        {
                            var cachedView = CachedViews[key];
                            if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                            {
                                factory.ViewManager.RegisterView(cachedView);
                            }
                            var viewModel = (SalesDocumentViewModel)cachedView.ViewModel;
                            // Before being shown, the reused view gets the requested nature,
                            // through SetNatureKeyId (with StockFlow.None) or SetTypeByNatureKeyId
                            // depending on the ShowDocumentsByNature preference.
                            if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature)
                            {
                                viewModel.SetNatureKeyId(docNature, StockFlow.None, false);
                            }
                            else
                            {
                                viewModel.SetTypeByNatureKeyId(docNature);
                            }
                            
                            factory.ViewManager.ShowCachedView(cachedView.ViewId, null);
                        }
                        else
                        {
                            SalesDocumentViewModel viewModel;
                            if (viewmodel == null)
                            {
                                if (string.IsNullOrWhiteSpace(docNature))
                                {
                                    viewModel = new SalesDocumentViewModel(EDocumentType.Sales);
                                }
                                else
                                {
                                    viewModel = new SalesDocumentViewModel(EDocumentType.Sales, docNature);
                                }                        
                            }
                            else
                            {
                                viewModel = viewmodel;
                            }

                            // A new view is created when both the view model and the user allow
                            // multiple instances, or when no view with this ViewId is open yet;
                            // otherwise the open view is shown.
                            if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !factory.ViewManager.ViewExists(viewModel.ViewId))
                            {
                                var view = factory.CreateOrAppendView(viewModel);
                                if (allowCache)
                                {
                                    AddToCache(key, view);
                                }
                                // On this path the view is cached before it is shown, and
                                // view.Show runs without SimpleViewExtensionManager, unlike Show.
                                view.Show();
                            }
                            else
                            {
                                factory.ViewManager.ShowView(viewModel.ViewId, null);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32284), Localization.Language.Translate(32758) + ":\n" + e.Message);
            }
        }

        /// <summary>
        /// Gives the entity to the view model and returns the view model to show, which may be a
        /// new instance. For an ItemTransactionDocument paired with a SalesDocumentViewModel, a new
        /// SalesDocumentViewModel is built for the document's type with the cache key passed to its
        /// constructor, and allowCache is overwritten from SalesCacheInfo. Other entities go
        /// through SetOtherDocumentEntity, which may also replace the view model; BaseSetModel then
        /// runs on the final instance.
        /// </summary>
        private ViewModelBase SetEntity(object entity, ViewModelBase viewModel, string key, ref bool allowCache)
        {
            
            if (entity is ItemTransactionDocument && viewModel is SalesDocumentViewModel)
            {
                var document = (ItemTransactionDocument)entity;
                viewModel = new SalesDocumentViewModel((EDocumentType)document.TypeEntity.DocumentType, null, key);

                if (SalesCacheInfo.ContainsKey((EDocumentType)document.TypeEntity.DocumentType))
                {
                    allowCache = SalesCacheInfo[(EDocumentType)document.TypeEntity.DocumentType];
                }
                else
                {
                    allowCache = false;
                }
            }
            else
            {
                // Receipts, points discounts and manual checking account documents are handed to
                // their view models in ViewHelper.Documents.cs.
                SetOtherDocumentEntity(entity, ref viewModel);
            }

            viewModel.BaseSetModel(entity);
            return viewModel;
        }

        partial void SetOtherDocumentEntity(object entity, ref ViewModelBase viewModel);

        partial void GetXDfreeViewFactory(ref ViewFactory factory, ref Type viewModelType);

        /// <summary>
        /// Shows a view model through a newly created view or an already open one. A new view is
        /// shown, passed to SimpleViewExtensionManager and only then cached under the key. A null
        /// view from the factory ends the call without caching, and an empty key disables caching
        /// even when allowCache is true.
        /// </summary>
        private void Show(ViewFactory factory, ViewModelBase viewModel, object entity, bool allowCache, string key = "")
        {
            // A view is created when both the view model and the user allow multiple instances, or
            // when no view with this ViewId is open yet.
            if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !factory.ViewManager.ViewExists(viewModel.ViewId))
            {
                var view = factory.CreateOrAppendView(viewModel);
                if (view == null)
                {
                    return;
                }

                view.Show();

                SimpleViewExtensionManager.ShowView(viewModel);
                if (allowCache && !string.IsNullOrEmpty(key))
                {
                    AddToCache(key, view);
                }
            }
            else
            {
                // The open view is shown with the entity, which is null when called from ShowIView
                // and ShowBaseView.
                factory.ViewManager.ShowView(viewModel.ViewId, entity);
            }
        }

        /// <summary>
        /// Like Show, except that the entity and the new view are handed to the view manager's
        /// ShowNewView instead of view.Show and the extension manager; the ShowView overloads use
        /// it to open an entity.
        /// </summary>
        private void ShowNew(ViewFactory factory, ViewModelBase viewModel, object entity, bool allowCache, string key = "")
        {
            
            if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !factory.ViewManager.ViewExists(viewModel.ViewId))
            {
                var view = factory.CreateOrAppendView(viewModel);
                factory.ViewManager.ShowNewView(entity, view);
                if (allowCache && !string.IsNullOrEmpty(key))
                {
                    AddToCache(key, view);
                }               
            }
            else
            {
                factory.ViewManager.ShowView(viewModel.ViewId, entity);
            }
        }

        /// <summary>
        /// Returns the ViewCacheInfo entries carrying the Preload flag, in the dictionary's
        /// enumeration order.
        /// </summary>
        public List<KeyValuePair<Type, ViewCacheOptions>> GetPreloadableViews()
        {
            var views = new List<KeyValuePair<Type, ViewCacheOptions>>();

            foreach (var key in ViewCacheInfo)
            {
                if (key.Value.HasFlag(ViewCacheOptions.Preload))
                {
                    views.Add(key);
                }
            }

            return views;
        }

        /// <summary>
        /// Preloads every type flagged Preload, one at a time through PreloadableView.
        /// </summary>
        public void PreloadCachedViews()
        {
            foreach (var key in ViewCacheInfo)
            {
                if (key.Value.HasFlag(ViewCacheOptions.Preload))
                {
                    PreloadableView(key);
                }
            }
        }

        /// <summary>
        /// Preloads one type. An AllowEntityBrowser flag builds its entity list view, and an
        /// AllowSingleInstance flag also builds its edit view, so a type with both flags gets both.
        /// The sales document view is built with the invoice type of the terminal's default
        /// document type when documents are shown by nature, is skipped when that type is not
        /// found, and is built with an empty nature otherwise.
        /// </summary>
        public void PreloadableView(KeyValuePair<Type, ViewCacheOptions> keyPair)
        {
            if (keyPair.Value.HasFlag(ViewCacheOptions.AllowEntityBrowser))
            {
                BuildEntityListView(keyPair.Key);
            }

            if (keyPair.Value.HasFlag(ViewCacheOptions.AllowSingleInstance))
            {
                if (keyPair.Key == typeof(SalesDocumentViewModel))
                {
                    if (SystemSettings.CurrentUser.Preferences.ShowDocumentsByNature)
                    {
                        // The default document type is matched by Id against
                        // IniFile.TerminalConfiguration.DefaultDocumentTypeId.
                        var type = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == IniFile.TerminalConfiguration.DefaultDocumentTypeId);
                        if (type != null)
                        {
                            CreateSalesDocumentView(type.InvoiceType);
                        }
                    }
                    else
                    {
                        CreateSalesDocumentView(string.Empty);
                    }
                }
                else
                {
                    CreateEntityView(keyPair.Key);
                }
            }
        }        

        /// <summary>
        /// Closes every cached view and empties CachedViews while keeping the cache rules. The rule
        /// tables are copied and cleared before closure requests are raised, so lookups in
        /// ViewCacheInfo and SalesCacheInfo find nothing while views close. The copies are
        /// installed afterwards. Nothing happens when the cache is empty.
        /// </summary>
        public void CloseAllCachedViews()
        {
            if (CachedViews.Count > 0)
            {
                var dictViewCache = new Dictionary<Type, ViewCacheOptions>();
                var dictSalesCache = new Dictionary<EDocumentType, bool>();

                foreach (var item in ViewCacheInfo)
                {
                    if (dictViewCache.ContainsKey(item.Key))
                    {
                        dictViewCache[item.Key] = item.Value;
                    }
                    else
                    {
                        dictViewCache.Add(item.Key, item.Value);
                    }
                }

                ViewCacheInfo.Clear();

                foreach (var item in SalesCacheInfo)
                {
                    if (!dictSalesCache.ContainsKey(item.Key))
                    {
                        dictSalesCache.Add(item.Key, item.Value);
                    }
                }

                SalesCacheInfo.Clear();
                
                // Each view model is unmarked as cached, given the static closure handler when it
                // has none, and has RaiseViewClosureRequest called with false.
                foreach (var item in CachedViews.Values)
                {
                    if (item.ViewModel != null)
                    {
                        if (item.ViewModel is ICachedViewModel)
                        {
                            ((ICachedViewModel)(item.ViewModel)).Cached = false;
                        }

                        if (item.ViewModel.ViewClosureRequest == null)
                        {
                            item.ViewModel.ViewClosureRequest += ViewClosureRequest;
                        }
                        item.ViewModel.RaiseViewClosureRequest(false);
                    }
                }
                
                // The dictionary is cleared only after the loop, because removing entries while
                // enumerating CachedViews.Values would throw.
                CachedViews.Clear();

                // New dictionary instances are assigned rather than refilled, so references to
                // ViewCacheInfo or SalesCacheInfo taken before the call still point at the cleared
                // dictionaries.
                ViewCacheInfo = dictViewCache;
                SalesCacheInfo = dictSalesCache;
            }
        }

        /// <summary>
        /// Builds a sales document view for a nature without showing it and caches it under its
        /// view model's ViewId, not under a "View_" key. Exceptions are only logged.
        /// </summary>
        private void CreateSalesDocumentView(string docNature)
        {
            try
            {
                var factory = Services.ViewFactoryService.GetService(typeof(SalesDocumentViewModel));
                if (factory != null)
                {
                    var viewModel = new SalesDocumentViewModel(EDocumentType.Sales, docNature);
                    var view = factory.PreloadView(viewModel);
                    if (view != null)
                    {
                        AddToCache(viewModel.ViewId, view);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds and caches an edit view for the type without showing it. This happens only when
        /// the user has the ".new" permission and nothing is cached yet under "View_" plus the type
        /// name. Extra field data is loaded into the view model whether or not a view came back,
        /// and exceptions are only logged.
        /// </summary>
        private void CreateEntityView(Type viewModelType)
        {
            IView view = null;
            if (SystemSettings.CurrentUser.CheckActionPermission(viewModelType.Name + ".new"))
            {
                try
                {
                    var factory = Services.ViewFactoryService.GetService(viewModelType);
                    if (factory != null)
                    {
                        var key = string.Format("View_{0}", viewModelType.Name);
                        if (!CachedViews.ContainsKey(key))
                        {
                            var viewModel = (ViewModelBase)Activator.CreateInstance(viewModelType);
                            view = factory.PreloadView(viewModel);
                            if (view != null)
                            {
                                AddToCache(key, view);
                            }

                            if (viewModel is IEntityExtraFieldData)
                            {
                                EntityExtraFieldHelper.Load((IEntityExtraFieldData)viewModel);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// True when the type has a ViewCacheInfo entry with AllowSingleInstance or
        /// AllowEntityBrowser; false for unknown types.
        /// </summary>
        public static bool AllowsCache(Type viewModelType)
        {
            return (ViewCacheInfo.ContainsKey(viewModelType) && (ViewCacheInfo[viewModelType].HasFlag(ViewCacheOptions.AllowSingleInstance) || ViewCacheInfo[viewModelType].HasFlag(ViewCacheOptions.AllowEntityBrowser)));
        }

        /// <summary>
        /// Decides caching for a view model instance in order. The entity list hook answers first
        /// whenever it sets a value. A sales document view model is then judged by its presenter's
        /// DocumentType in SalesCacheInfo, false when missing. Any other view model is judged by
        /// its type's flags.
        /// </summary>
        public static bool AllowsCache(ViewModelBase viewModelBase)
        {
            bool? entityListAllowsCache = null;
            EntityListAllowsCache(viewModelBase, ref entityListAllowsCache);
            if (entityListAllowsCache.HasValue)
            {
                return entityListAllowsCache.Value;
            }
            else if (viewModelBase is SalesDocumentViewModel)
            {
                var presenter = (SalesDocumentPresenter)((SalesDocumentViewModel)viewModelBase).Presenter;
                return SalesCacheInfo.ContainsKey(presenter.DocumentType) && SalesCacheInfo[presenter.DocumentType];
            }
            else
            {
                return AllowsCache(viewModelBase.GetType());
            }
        }

        /// <summary>
        /// For an entity list: whether its base view model's type allows the entity browser cache
        /// (in ViewHelper.EntityList.cs); left null for other view models.
        /// </summary>
        static partial void EntityListAllowsCache(ViewModelBase viewModelBase, ref bool? allowsCache);

        /// <summary>
        /// Tests one flag for a type; a type without an entry gives false.
        /// </summary>
        public static bool AllowsCache(Type viewModelType, ViewCacheOptions option)
        {
            if (ViewCacheInfo.TryGetValue(viewModelType, out ViewCacheOptions opt))
            {
                return opt.HasFlag(option);
            }

            return false;
        }

        /// <summary>Preloads the entity list view of the type (in ViewHelper.EntityList.cs).</summary>
        partial void BuildEntityListView(Type viewModelType);

        /// <summary>
        /// Clears both rule tables but leaves CachedViews untouched.
        /// </summary>
        public static void ClearCacheInfo()
        {
            ViewCacheInfo.Clear();
            SalesCacheInfo.Clear();
        }

        /// <summary>
        /// Fills the cache rules, optionally clearing them first. Existing entries are kept, so
        /// without clear a second call changes nothing for types already present, even if the user
        /// preference changed.
        /// </summary>
        public static void LoadCacheInfo(bool clear = false)
        {
            if (clear)
            {
                ViewCacheInfo.Clear();
                SalesCacheInfo.Clear();
            }

            // Single-instance caching is added only when a user with preferences exists and
            // forbids multiple views; without a user, options stays None.
            ViewCacheOptions options = ViewCacheOptions.None;
            if (SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.Preferences != null && !SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
            {
                options = ViewCacheOptions.AllowSingleInstance;
            }

            // Exposes AllowsCache through AllowCacheST.AllowCacheDelegate; the overload is chosen
            // by the delegate's signature.
            AllowCacheST.AllowCacheDelegate = AllowsCache;

            if (!ViewCacheInfo.ContainsKey(typeof(CustomerViewModel)))
            {
                // Customers and items always get the entity browser and preload flags, and get
                // single-instance reuse only through options.
                ViewCacheInfo.Add(typeof(CustomerViewModel), ViewCacheOptions.AllowEntityBrowser | options | ViewCacheOptions.Preload);
            }

            if (!ViewCacheInfo.ContainsKey(typeof(ItemViewModel)))
            {
                ViewCacheInfo.Add(typeof(ItemViewModel), ViewCacheOptions.AllowEntityBrowser | options | ViewCacheOptions.Preload);
            }

            if (!ViewCacheInfo.ContainsKey(typeof(CrmViewModel)))
            {
                // The CRM view is single-instance and preloaded regardless of the user preference.
                ViewCacheInfo.Add(typeof(CrmViewModel), ViewCacheOptions.AllowSingleInstance | ViewCacheOptions.Preload);
            }

            // Sales documents are cached only when multiple views are forbidden; in that case the
            // Sales document type is also marked cacheable for SetEntity and AllowsCache.
            if (options != ViewCacheOptions.None)
            {
                if (!ViewCacheInfo.ContainsKey(typeof(SalesDocumentViewModel)))
                {
                    ViewCacheInfo.Add(typeof(SalesDocumentViewModel), ViewCacheOptions.AllowSingleInstance | ViewCacheOptions.Preload);
                }

                if (!SalesCacheInfo.ContainsKey(EDocumentType.Sales))
                {
                    SalesCacheInfo.Add(EDocumentType.Sales, true);
                }
            }
        }
    }
}
