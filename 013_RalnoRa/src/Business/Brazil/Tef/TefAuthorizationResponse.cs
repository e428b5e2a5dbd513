/*
 * Extends the TEF response with the flow and transactions produced by an authorization.
 * AuthorizedTransactions starts as an empty list, so it is never null unless set.
 */
using System.Collections.Generic;
using RalnoRa.Entities.Brazil.Tef;

namespace RalnoRa.Business.Brazil.Tef
{
    public class TefAuthorizationResponse : TefFunctionResponse
    {
        public ITefAuthorizationFlow AuthorizationFlow { get; set; }
        public List<TefTransactionDetail> AuthorizedTransactions { get; set; } = new List<TefTransactionDetail>();

        public TefAuthorizationResponse()
        {
        }

        public TefAuthorizationResponse(bool success) : base(success)
        {
        }

        /// <summary>
        /// Starts from the parameterless base state, then takes on the given response's content.
        /// </summary>
        public TefAuthorizationResponse(TefFunctionResponse functionResponse)
        {
            Merge(functionResponse);
        }

        public TefAuthorizationResponse Merge(TefFunctionResponse tefFunctionResponse)
        {
            // The base merge is followed by copying SuccessMessage, so the merged text is not
            // lost.
            base.Merge(tefFunctionResponse);
            SuccessMessage = tefFunctionResponse.SuccessMessage;
            return this;
        }
    }
}
