/*
 * Builds a DynamicDashboardViewerView around a GenericDashboardViewModel, appends the pair to the
 * ViewManager supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateContextMenuFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DynamicDashboardViewerViewFactory : ViewFactory
    {
        public DynamicDashboardViewerViewFactory(IViewManager viewManager)
            : base(viewManager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any view model not of type
            // GenericDashboardViewModel, before any append happens.
            var view = new DynamicDashboardViewerView((GenericDashboardViewModel) ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
