using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One run of a scheduled task: when it ran, on which terminal, and what happened.
    /// </summary>
    public class HistoryTaskScheduler
    {
        public Guid Id { get; set; }

        public Guid TaskId { get; set; }

        public DateTime ExecutionDate { get; set; }

        public string Occurrence { get; set; }

        public string Terminal { get; set; }
    }
}
