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
        public void ShowExcelView(object extraData)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(typeof(RalnoRa.ViewModel.SpreadSheetViewModel).Name + ".new"))
            {
                var factory = Services.ViewFactoryService.GetService(typeof(RalnoRa.ViewModel.SpreadSheetViewModel));
                if (factory != null)
                {
                    var key = string.Format("View_{0}", typeof(RalnoRa.ViewModel.SpreadSheetViewModel).Name);

                    bool allowCache = false;

                    if (ViewCacheInfo.ContainsKey(typeof(RalnoRa.ViewModel.SpreadSheetViewModel)))
                    {
                        allowCache = ViewCacheInfo[typeof(RalnoRa.ViewModel.SpreadSheetViewModel)].HasFlag(ViewCacheOptions.AllowSingleInstance) && !SystemSettings.CurrentUser.Preferences.AllowMultipleViews;
                    }

                    // The cached spreadsheet is reused only when no data is passed, since data
                    // needs a newly constructed view model.
                    if (allowCache && CachedViews.ContainsKey(key) && extraData == null)
                    {
                        var cachedView = CachedViews[key];
                        if (!factory.ViewManager.ViewExists(cachedView.ViewId))
                        {
                            factory.ViewManager.RegisterView(cachedView);
                        }
                        factory.ViewManager.ShowCachedView(cachedView.ViewId, null);

                    }
                    else
                    {
                        ViewModelBase viewModel;

                        if (extraData != null)
                        {
                            if (extraData.GetType().IsArray)
                            {
                                var array = (object[])extraData;
                                viewModel = (ViewModelBase)Activator.CreateInstance(typeof(RalnoRa.ViewModel.SpreadSheetViewModel), array);
                            }
                            else
                            {
                                viewModel = (ViewModelBase)Activator.CreateInstance(typeof(RalnoRa.ViewModel.SpreadSheetViewModel), extraData);
                            }
                        }
                        else
                        {
                            viewModel = (ViewModelBase)Activator.CreateInstance(typeof(RalnoRa.ViewModel.SpreadSheetViewModel));
                        }

                        // An existing spreadsheet view is reused unless multiple instances are
                        // allowed. When it is reused, a non-Stream extraData reaches SetXLSStream
                        // as null.
                        if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !factory.ViewManager.ViewExists(viewModel.ViewId))
                        {
                            var view = factory.CreateOrAppendView(viewModel);
                            view.Show();

                            if (allowCache && !string.IsNullOrEmpty(key))
                            {
                                AddToCache(key, view);
                            }
                        }
                        else
                        {
                            var viewSS = factory.ViewManager.GetView(viewModel.ViewId).ViewModel as RalnoRa.ViewModel.SpreadSheetViewModel;
                            viewSS.SetXLSStream(extraData as Stream);
                            factory.ViewManager.ShowView(viewModel.ViewId, null);
                        }
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Localization.Language.Translate(33103), Localization.Language.Translate(33104));
            }
        }

        /// <summary>
        /// Same as ShowBaseView, but never reuses or stores a cached view.
        /// </summary>
    }
}
