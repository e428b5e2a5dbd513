/*
 * Creates the layout view for a LayoutViewModel, appends it to the view manager and returns it. It
 * is visible only inside this assembly.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    internal class LayoutViewFactory : ViewFactory
    {
        public LayoutViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type.
            LayoutView xxx = new LayoutView((LayoutViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
