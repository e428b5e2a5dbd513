/*
 * Wraps a flow's Reverse and Confirm so the operator sees the outcome, returning the same response
 * it received. A reversal shows its success message or its errors, while a confirmation shows only
 * errors.
 */
using System;
using System.Linq;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.Brazil.Tef
{
    public static class TefAuthorizationFlowExtensions
    {
        public static TefFunctionResponse ReverseWithFeedback(this ITefAuthorizationFlow flow)
        {
            var response = flow.Reverse();
            if (response.Success)
            {
                // No fallback text is given, so nothing appears when the response carries no
                // success message or one was already displayed.
                response.ShowSuccessMessage(null, MessageImage.Exclamation, false);
            }
            else
            {
                response.ShowErrorMessage(true, false);
            }
            return response;
        }

        public static TefFunctionResponse ConfirmWithFeedback(this ITefAuthorizationFlow flow)
        {
            TefFunctionResponse response = flow.Confirm();

            // A successful confirmation stays silent.
            if (!response.Success)
            {
                response.ShowErrorMessage(true, false);
            }

            return response;
        }
    }
}
