using System;
using System.Threading.Tasks;
using RalnoRa.Entities.TorleDor.Request;

namespace RalnoRa.Entities.TorleDor.DataTypes
{
    /// <summary>
    /// What the TorleDor (mobile payments) service asks of the point of sale: card data, blocking a
    /// card for payment, pricing a charge with its fees, and charging or checking out a card.
    /// The POS application implements it.
    /// </summary>
    public interface IXDPayOperations
    {
        TorleDorCard GetCardData(TorleDorCardRequest cardRequest, int virtualTerminalId);

        bool BlockCard(int boardId);

        TotalWithFeesDataWithResult BlockCardAndCheckSubtotal(int boardId, int virtualTerminalId, decimal torledorTotalValue, Constants.PaymentFeeConfiguration torledorFeeConfiguration);

        TotalWithFeesData CalculateChargeTotalWithFees(int virtualTerminalId, BlockCardData blockCardData);

        DocumentHeaderTorleDor ChargeOrCheckout(int boardId, int virtualTerminalId, PaymentData paymentResponse, Func<TorleDorEmailFile, Task> sendPDF);
    }
}
