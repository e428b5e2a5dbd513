using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A batch of GDPR consent questions (one a month, GDPRSettings.GenerateBatchId): the questions
    /// as they were worded when the batch was made, by their bit; answers name the batch.
    /// </summary>
    public class GDPREntityConsentmentBatch
    {
        public string BatchId { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        /// <summary>Question bit (1, 2, 4...) to its text.</summary>
        public Dictionary<int, string> Questions { get; set; } = new Dictionary<int, string>();
    }
}
