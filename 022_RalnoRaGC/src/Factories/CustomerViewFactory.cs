/*
 * Builds a CustomerView for a CustomerViewModel along two paths: CreateOrAppendView appends it to
 * the ViewManager, while PreloadView passes it to ViewManager.PreloadView. Each call creates a new
 * view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [GenerateContextMenuFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class CustomerViewFactory: ViewFactory
    {
        public CustomerViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type, so the manager
            // is never called in that case.
            CustomerView view = new CustomerView((CustomerViewModel) ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

        /// <summary>
        /// The view is built the same way as in CreateOrAppendView; only the manager call differs.
        /// </summary>
        public override IView PreloadView(ViewModelBase ViewModel)
        {
            CustomerView view = new CustomerView((CustomerViewModel) ViewModel);
            ViewManager.PreloadView(ViewModel, view);
            return view;
        }
    }
}
