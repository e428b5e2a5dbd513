/*
 * Requests a business account's password and answers with a bool.
 */
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Authorization
{
    public interface IBusinessAccountPasswordRequester
    {
        bool RequestPassword(BusinessAccount businessAccount);
    }
}
