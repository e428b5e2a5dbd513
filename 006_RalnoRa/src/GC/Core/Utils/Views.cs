/*
 * Shows an entity view model through the view factory registered for its runtime type. It builds a
 * new view or brings an existing one forward, and does nothing when no factory exists.
 */
using System;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Utils
{
    public static class Views
    {
        public static void ShowEntityView<T>(EntityViewModel<T> viewModel, object value)
        {
            var viewFactory = ViewFactoryService.GetService(viewModel.GetType());
            if (viewFactory != null)
            {
                // A new view is made when the view model allows several instances and the user's
                // preferences allow multiple views, or when no view with this ViewId is open yet.
                // Otherwise the open view is shown again with the value.
                if ((viewModel.AllowMultipleInstances && SystemSettings.CurrentUser.Preferences.AllowMultipleViews) || !viewFactory.ViewManager.ViewExists(viewModel.ViewId))
                {
                    var view = viewFactory.CreateOrAppendView(viewModel);
                    // A null value uses the parameterless Show rather than passing null through.
                    if (value == null)
                        view.Show();
                    else
                        view.Show(value);
                }
                else
                {
                    viewFactory.ViewManager.ShowView(viewModel.ViewId, value);
                }
            }
        }
    }
}
