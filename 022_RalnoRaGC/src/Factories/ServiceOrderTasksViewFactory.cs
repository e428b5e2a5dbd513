/*
 * Builds a ServiceOrderTasksView for a ServiceOrderTasksViewModel, appends the pair to the view
 * manager and returns the view; the class is internal and other view model types throw.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    class ServiceOrderTasksViewFactory : ViewFactory
    {
        public ServiceOrderTasksViewFactory(IViewManager manager) : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            var view = new ServiceOrderTasksView((ServiceOrderTasksViewModel)ViewModel);

            ViewManager.AppendView(ViewModel, view);

            return view;
        }
    }
}
