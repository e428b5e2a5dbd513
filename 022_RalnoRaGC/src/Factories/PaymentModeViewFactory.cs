/*
 * Creates the payment mode view for a PaymentModeViewModel, appends it to the view manager under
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
    public class PaymentModeViewFactory : ViewFactory
    {
        public PaymentModeViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // Any other view model type throws InvalidCastException.
            PaymentModeView xxx = new PaymentModeView((PaymentModeViewModel)ViewModel);
            ViewManager.AppendView(ViewModel, xxx);
            return xxx;
        }
    }
}
