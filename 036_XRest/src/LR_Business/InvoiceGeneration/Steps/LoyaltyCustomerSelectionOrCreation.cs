using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Loyalty_Processor;
using RalnoRa.License;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class LoyaltyCustomerSelectionOrCreation : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _boardDetails;

        public string Identifier => "LoyaltyCustomerSelectionOrCreation";

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _boardDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_properties.DocumentType.IsInvoice() && !LoyaltyProcessor.Current.IsSubscriber(_properties.Customer) && _properties.RequestLoyaltyProcessorSubscriberData)
                InternalExecute();

            return response;
        }

        private void InternalExecute()
        {
            var customer = _properties.Customer;
            const bool installResult =
#if __MonoCS__
                        true;
#else
                                    false;
#endif
            var option = MessageDispatcher.ShowOptionsMessage(installResult, Language.Translate(40948), "",
                        Language.Translate(40949, LoyaltyProcessor.Current.Name),
                        new List<MessageOption>
                        {
                                new MessageOption("", Language.Translate(40944, LoyaltyProcessor.Current.Name), Language.Translate(40945, LoyaltyProcessor.Current.Name)),
                                new MessageOption("", Language.Translate(40946, LoyaltyProcessor.Current.Name), Language.Translate(40947, LoyaltyProcessor.Current.Name))
                        }
                    );

            if (option != null)
            {
                var identifier = _boardDetails.InvoiceHeader.LoyaltyCustomerIdentifier;
                LoyaltyProcessor.Current.CustomerSetter = MainWindow.SetCustomer;
                if (option.Option == Language.Translate(40944, LoyaltyProcessor.Current.Name))
                    LoyaltyProcessor.Current.GetCustomerIdentifier(_properties.DbContext, ref customer, ref identifier);
                else if (option.Option == Language.Translate(40946, LoyaltyProcessor.Current.Name))
                    LoyaltyProcessor.Current.CreateSubscriptionCustomer(_properties.DbContext, ref customer, ref identifier);

                _boardDetails.InvoiceHeader.LoyaltyCustomerIdentifier = identifier;
            }

            _properties.Customer = customer;
        }
    }
}
