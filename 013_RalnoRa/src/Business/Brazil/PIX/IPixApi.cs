/*
 * Creates Pix charges and reads them back. A charge is read by transaction id with an optional
 * revision (default 0), or several are matched by a filter.
 */
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Business.Brazil.Pix
{
    public interface IPixApi
    {
        PixApiResponse<ChargeCreated> CreateCharge(Charge chargeRequest);
        PixApiResponse<ChargeComplete> GetCharge(string transactionId, int revision = 0);
        PixApiResponse<ChargeComplete> GetCharges(ChargeFilter chargeFilter);
    } 
}
