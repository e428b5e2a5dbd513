/*
 * Builds an EntityListView for an EntityListViewModel along two paths: CreateOrAppendView appends
 * it to the ViewManager, while PreloadView passes it to ViewManager.PreloadView. Each call creates
 * a new view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class EntityListViewFactory : ViewFactory
    {
        public EntityListViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type, so the manager
            // is never called in that case.
            EntityListView view = new EntityListView((EntityListViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

        /// <summary>
        /// The view is built the same way as in CreateOrAppendView; only the manager call differs.
        /// </summary>
        public override IView PreloadView(ViewModelBase ViewModel)
        {
            EntityListView view = new EntityListView((EntityListViewModel) ViewModel);
            ViewManager.PreloadView(ViewModel, view);
            return view;
        }
    }
}
