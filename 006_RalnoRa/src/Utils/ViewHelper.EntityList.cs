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
        partial void ShowEntityListView(CommandParameter parameter)
        {
            try
            {
                var factory = Services.ViewFactoryService.GetService(parameter.Parameter1);
                if (factory != null)
                {
                    // List views are keyed by Parameter2, the entity's view model type, while the
                    // factory comes from Parameter1.
                    var key = string.Format("EntityListView_{0}", parameter.Parameter2.Name);

                    bool allowCache = false;
                    if (ViewCacheInfo.ContainsKey(parameter.Parameter2))
                    {
                        allowCache = ViewCacheInfo[parameter.Parameter2].HasFlag(ViewCacheOptions.AllowEntityBrowser);
                    }

                    if (allowCache && CachedViews.ContainsKey(key))
                    {
                        allowCache = true;
                        var cachedView = CachedViews[key];
                        if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                        {
                            factory.ViewManager.RegisterView(cachedView);
                        }
                        factory.ViewManager.ShowCachedView(cachedView.ViewId, null);
                    }
                    else
                    {
                        var viewModel = new EntityListViewModel(parameter.Parameter2);

                        if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !factory.ViewManager.ViewExists(viewModel.ViewId))
                        {
                            var view = factory.CreateOrAppendView(viewModel);
                            if (allowCache)
                            {
                                AddToCache(key, view);
                            }
                            factory.ViewManager.ShowNewView(null, view);
                        }
                        else
                        {
                            factory.ViewManager.ShowView(viewModel.ViewId, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(32763), ex.StackTrace);
            }
        }

        /// <summary>
        /// Shared prefix for sales document keys built here and in ShowView(Type, ...).
        /// </summary>

        partial void BuildEntityListView(Type viewModelType)
        {
            try
            {
                var factory = Services.ViewFactoryService.GetService(typeof(EntityListViewModel));
                if (factory != null)
                {
                    var key = string.Format("EntityListView_{0}", viewModelType.Name);
                    if (!CachedViews.ContainsKey(key))
                    {
                        var viewModel = new EntityListViewModel(viewModelType);
                        var view = factory.PreloadView(viewModel);
                        if (view != null)
                        {
                            AddToCache(key, view);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Clears only the options. Views already in CachedViews stay cached.
        /// </summary>

        static partial void EntityListAllowsCache(ViewModelBase viewModelBase, ref bool? allowsCache)
        {
            if (viewModelBase is EntityListViewModel)
            {
                var viewModel = (EntityListViewModel)viewModelBase;
                allowsCache = viewModel.BaseViewModel != null && AllowsCache(viewModel.BaseViewModel.GetType(), ViewCacheOptions.AllowEntityBrowser);
            }
        }
    }
}
