/*
 * Carries one finalization attempt's transaction, resulting status, authorization time and client
 * response to OnFinalizationAttempted handlers.
 */
using System;
using RalnoRa.Entities.Brazil.Tef;

namespace RalnoRa.Business.Brazil.Tef
{
    internal class TefTransactionFinalizationEventArgs : EventArgs
    {
        public TefTransactionDetail Transaction { get; set; }
        public TefTransactionStatus Status { get; set; }
        public DateTime AuthorizedAt { get; set; }
        public TefFunctionResponse Response { get; set; }
    }
}
