/*
 * Creates the fixed expenses and revenues view for its view model, appends it to the view manager
 * under that view model and returns the view.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class FixedExpensesAndRevenuesViewFactory : ViewFactory
    {
        public FixedExpensesAndRevenuesViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast requires a FixedExpensesAndRevenuesViewModel; any other type throws before
            // a view exists.
            FixedExpensesAndRevenuesView xxx = new FixedExpensesAndRevenuesView((FixedExpensesAndRevenuesViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
