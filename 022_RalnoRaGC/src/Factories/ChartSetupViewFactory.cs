/*
 * Builds a ChartSetupView around a DynamicChartViewModel, appends the pair to the ViewManager
 * supplied at construction, and returns the view.
 */
using System.Diagnostics.CodeAnalysis;
using RalnoRa.Framework;
using System;
using RalnoRa.GC.Views;

namespace RalnoRa.GC.Factories
{
    [GenerateNavBarFactory]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class ChartSetupViewFactory : ViewFactory
    {
        public ChartSetupViewFactory(IViewManager manager) : base(manager)
        {
        }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The type is qualified through Core.ViewModel because this file imports no view model
            // namespace; any other type throws here.
            var view = new ChartSetupView((Core.ViewModel.DynamicChartViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, view);
            return view;
        }
    }
}
