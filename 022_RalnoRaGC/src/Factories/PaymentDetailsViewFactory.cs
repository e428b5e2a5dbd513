/*
 * Builds the payment details view for its view model and returns it without appending or
 * registering it with the view manager.
 */
using System;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Factories
{
    public class PaymentDetailsViewFactory : ViewFactory
    {
        public PaymentDetailsViewFactory(IViewManager manager)
            : base(manager) { }

        public override IView CreateOrAppendView(ViewModelBase ViewModel)
        {
            // The hard cast throws for any other view model type.
            return new PaymentDetailsView((PaymentDetailsViewModel)ViewModel);
        }
    }
}
