using System;
using XRest.Interface.Brazil;
using XRest.ViewModel.Brazil;
using XRest.UI_Forms.Brazil;
using RalnoRa.Business.Brazil.NFe.Base.Enum;

namespace XRest.Factory.Brazil
{
    public static class FiscalEventDetailsBuilderFactory
    {
        /// <summary>
        /// Returns a new handler on each call, handing it the caller's view model; only
        /// EventCancellation and IbsCbsDebitAcceptance map to handlers.
        /// </summary>
        public static IFiscalEventDetailsHandler Create(FiscalEventType eventType, FiscalEventsManagementViewModel viewModel)
        {
            switch (eventType)
            {
                case FiscalEventType.EventCancellation:
                    return new EventCancellationBuilder(viewModel);
                case FiscalEventType.IbsCbsDebitAcceptance:
                    return new IbsCbsDebitAcceptanceBuilder(viewModel);
                // Any other event type, including new enum values, throws NotSupportedException
                // instead of returning null.
                default:
                    throw new NotSupportedException($"Event type {eventType} is not supported");
            }
        }
    }
}
