/*
 * Part of MainWindow that holds a static registry of loaded views, a loading flag and a command
 * that closes a docked view. CanExecute defers to the view model's CanBeClosed. Execute checks
 * cache policy: list view models by their BaseViewModel type with ListView, others by their own
 * type with DetailView. The DocumentPanel is marked closed only when the view model accepts the
 * closure request, caching is not allowed and the view is a UserControl. Dispose drops the
 * subscribers and the view.
 */
using DevExpress.Xpf.Ribbon;
using DevExpress.Xpf.Docking;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;

namespace RalnoRa.GC
{
    public partial class MainWindow : DXRibbonWindow, RalnoRa.Framework.IViewManager, RalnoRa.Framework.ISubscriber
    {
        /// <summary>
        /// Static, so it is shared by every MainWindow instance.
        /// </summary>
        private static Dictionary<string, RalnoRa.Framework.IView> _loadedViews = new Dictionary<string, RalnoRa.Framework.IView>();
        /// <summary>
        /// ThemeViewModel reads this and neither applies nor saves a theme while it is true.
        /// </summary>
        public static bool isLoading = false;

        private class CloseViewCommand : ICommand, IDisposable
        {
            private RalnoRa.Framework.IView _view;

            public CloseViewCommand(RalnoRa.Framework.IView view)
            {
                _view = view;
            }

            public bool CanExecute(object parameter)
            {
                return _view.ViewModel.CanBeClosed;
            }

            public event EventHandler CanExecuteChanged;

            public void Execute(object parameter)
            {
                var control = _view as UserControl;
                bool cache = false;
                if (_view.ViewModel is EntityListViewModel)
                {
                    cache = ViewHelper.AllowsCache(((EntityListViewModel)_view.ViewModel).BaseViewModel.GetType(), ViewCacheOptions.ListView);
                }
                else
                {
                    cache = ViewHelper.AllowsCache(_view.ViewModel.GetType(), ViewCacheOptions.DetailView);
                }

                // The request runs first, so the view model is asked even when caching keeps the
                // panel open. Closing reaches the DocumentPanel through control.Parent (a
                // ContentPresenter) and then its Parent, so the view must sit in that hierarchy.
                if (_view.ViewModel.RaiseViewClosureRequest(false) && !cache && control != null)
                {
                    ((DocumentPanel)((ContentPresenter)control.Parent).Parent).Closed = true;
                }
            }

            public void Dispose()
            {
                // Clears the subscribers and the view so the command holds no references.
                CanExecuteChanged = null;
                _view = null;
            }
        }
    }
}
