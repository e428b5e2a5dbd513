using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.BusinessAccountFlow.Operation
{
    /// <summary>
    /// Result of a business account operation: the ledger movements written for the account itself
    /// (principal) and, when the operation moves money to or from another account, the one written there.
    /// </summary>
    public class BusinessAccountFlowResponse : FunctionResponse
    {
        public BusinessAccountFlowResponse()
        {
        }

        public BusinessAccountFlowResponse(bool success)
        {
            Success = success;
        }

        public List<BusinessAccountLedgerBE> PrincipalOperationResult { get; set; }

        public BusinessAccountLedgerBE TransferredOperationResult { get; set; }
    }
}
