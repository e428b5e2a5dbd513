/*
 * Wraps the given DashboardViewModel in a new DashboardView, appends the pair to the ViewManager
 * passed in, and returns the view.
 */
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    public class DashboardViewFactory : ViewFactory
    {
        public DashboardViewFactory(IViewManager viewManager)
            : base(viewManager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type makes this cast throw.
            var view = new DashboardView((DashboardViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
