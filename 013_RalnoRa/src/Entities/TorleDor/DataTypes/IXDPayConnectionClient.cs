using System;
using System.Threading.Tasks;
using RalnoRa.Entities.TorleDor.Request;

namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// The calls the TorleDor (mobile payments) hub makes on a point of sale connected to it; the
    /// message id ties each answer to its request.
    /// </summary>
    public interface IXDPayConnectionClient
    {
        Task ConnectionStart(string connectionId, Guid messageId);

        Task GetStatusFromTorleDor(bool status);

        Task GetCardData(TorleDorCardRequest cardRequest, Guid messageId);

        Task BlockCard(int boardId, Guid messageId);

        Task BlockCardAndCheckSubtotal(BlockCardData blockCardData, Guid messageId);

        Task CalculateTotalWithFees(BlockCardData blockCardData, Guid messageId);

        Task ChargeOrCheckout(PaymentData paymentData, Guid messageId);
    }
}
