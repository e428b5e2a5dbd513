using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Authorization
{
    /// <summary>
    /// Requester for flows with no one to ask (no screen): the password counts as given.
    /// </summary>
    public class DummyBusinessAccountPasswordRequester : IBusinessAccountPasswordRequester
    {
        public bool RequestPassword(BusinessAccount businessAccount)
        {
            return true;
        }
    }
}
