/*
 * Wraps the given view model in a new ConfigureScalesView, appends the pair to the ViewManager
 * supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ConfigureScalesViewFactory : ViewFactory
    {
        public ConfigureScalesViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws InvalidCastException for any other view model type, so nothing
            // reaches AppendView in that case.
            ConfigureScalesView view = new ConfigureScalesView((ConfigureScalesViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }

    }
}
