/*
 * Creates the generic dashboard view for a generic dashboard view model, appends it to the view
 * manager under that view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class GenericDashboardViewFactory : ViewFactory
    {
        public GenericDashboardViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Passing any other view model type throws InvalidCastException at this cast.
            GenericDashboardView xxx = new GenericDashboardView((GenericDashboardViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
