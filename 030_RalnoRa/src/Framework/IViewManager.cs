/*
 * A registry of views keyed by view id. It registers views or appends them with their view models,
 * preloads and caches them, and shows a view by id with an optional entity. It can also rename an
 * id and list the loaded views.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    public interface IViewManager
    {
        void AppendView(ViewModelBase ViewModel, IView view);
        void RegisterView(IView view);
        Boolean ViewExists(string ViewId);
        void ShowView(string ViewId, Object EntityObject = null);
        IView GetView(string ViewId);
        void ShowNewView(Object EntityObject, IView view);
        void PreloadView(ViewModelBase ViewModel, IView view);
        void ShowCachedView(string ViewId, Object EntityObject = null);
        void ReplaceViewId(string oldViewId, string newViewId);
        List<IView> GetLoadedViews();

    }
}
