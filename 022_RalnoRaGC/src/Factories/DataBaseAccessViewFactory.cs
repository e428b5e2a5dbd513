/*
 * Builds a DataBaseAccessView around a DataBaseAccessViewModel and returns it straight to the
 * caller.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class DataBaseAccessViewFactory : ViewFactory
    {
        public DataBaseAccessViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type; the ViewManager
            // is not called anywhere in this method.
            DataBaseAccessView view = new DataBaseAccessView((DataBaseAccessViewModel)ViewModel);
            return view;
        }
    }
}
