/*
 * Creates the payment type view for a PaymentTypeViewModel, appends it to the view manager under
 * that view model and returns it.
 */
using System;
using System.Windows;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class PaymentTypeViewFactory : ViewFactory
    {
        public PaymentTypeViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The cast throws for any other view model type.
            PaymentTypeView xxx = new PaymentTypeView((PaymentTypeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
