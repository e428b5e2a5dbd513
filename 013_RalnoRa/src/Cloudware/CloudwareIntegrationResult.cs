/*
 * Outcome of a Cloudware submission: the assigned document id and date, the payment ids, and error
 * or warning text. All of these can be set only inside this assembly.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Cloudware
{
    public class CloudwareIntegrationResult
    {
        public int ComunicatedDocumentId { get; internal set; }

        public DateTime? ComunicatedDocumentDate { get; internal set; }

        public List<string> ComunicatedPaymentsIds { get; internal set; }

        public string IntegrationErrorResult { get; internal set; }

        public string IntegrationWarningResult { get; internal set; }
    }
}
