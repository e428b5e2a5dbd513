using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalnoRa.Business.Guita;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The Guita wallet dialog of a payment line (PaymentGuitaDetailsViewModel, as the payment,
    /// receipt and point of sale screens open it): the customer's mobile number opens a checkout of
    /// the amount; once Guita accepts it the one-time code is asked, and the code pays. The line
    /// keeps Guita's transaction; a checkout Guita refuses asks no code.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class PaymentGuitaJobTests
    {
        /// <summary>Guita as it answers: a location per request, accepted unless the number is refused.</summary>
        private sealed class AnsweringGuita : IApiManager
        {
            public readonly List<string> Calls = new List<string>();
            public string RefusedMobile;

            public Task<LocationResponse> CreateCheckout(GenerateCheckout request)
            {
                Calls.Add("checkout " + request.Mobile + " " + request.Amount);
                return Task.FromResult(new LocationResponse { Location = request.Mobile == RefusedMobile ? "refused" : "checkout-1" });
            }

            public Task<LocationResponse> GeneratePayment(GeneratePayment request)
            {
                Calls.Add("pay " + request.Otp + " " + request.ParentTransactionId);
                return Task.FromResult(new LocationResponse { Location = "0f8fad5b-d9cb-469f-a165-70867728950e" });
            }

            public Task<LocationResponse> GenerateRefundPayment(GenerateRefund request) => throw new NotSupportedException();

            public Task<TransactionDataResponse> GetPaymentStatus(string id)
            {
                Calls.Add("status " + id);
                return Task.FromResult(new TransactionDataResponse { Status = id == "refused" ? "rejected" : "accepted" });
            }
        }

        [Fact]
        public async Task TheMobileNumberOpensTheCheckoutAndTheCodePaysIt()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var messages = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = messages;
            try
            {
                var guita = new AnsweringGuita { RefusedMobile = "911111111" };
                var line = new InvoicePaymentDetailsBE { PaymentTypeId = 7, Total = 12.50m, InvoiceNumber = 4, SerieId = 2, DocumentTypeId = 3 };

                var refused = new PaymentGuitaDetailsViewModel(line, 0, guita) { Mobile = "911111111" };
                Assert.False(await refused.Save());
                Assert.False(refused.IsOptEnabled);
                Assert.Null(refused.PaymentGuitaDetail);

                var dialog = new PaymentGuitaDetailsViewModel(line, 0, guita) { Mobile = "912345678" };
                Assert.False(await dialog.Save());
                Assert.True(dialog.IsOptEnabled);
                dialog.Otp = "4321";
                Assert.True(await dialog.Save());

                Assert.Equal(new[] { "checkout 911111111 12.50", "status refused", "checkout 912345678 12.50", "status checkout-1", "pay 4321 checkout-1", "status 0f8fad5b-d9cb-469f-a165-70867728950e" }, guita.Calls);
                Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), dialog.PaymentGuitaDetail.TransactionId);
                Assert.Equal(12.50m, dialog.PaymentGuitaDetail.Amount);
                Assert.Equal(4, dialog.PaymentGuitaDetail.DocumentNumber);
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
