/*
 * Wraps the given view model in a new DynamicDashboardConfigView, appends the pair to the
 * ViewManager supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DynamicDashboardConfigViewFactory : ViewFactory
    {
        public DynamicDashboardConfigViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any view model not of type
            // DynamicDashboardConfigViewModel, before any append happens.
            DynamicDashboardConfigView view = new DynamicDashboardConfigView((DynamicDashboardConfigViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
