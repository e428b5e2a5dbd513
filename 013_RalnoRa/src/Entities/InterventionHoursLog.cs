using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One period of work on an intervention (a row of InterventionHoursLog); ClosureTime stays
    /// null while the period is open.
    /// </summary>
    public class InterventionHoursLog
    {
        public int Id { get; set; }

        public Guid InterventionGuid { get; set; }

        public DateTime OpeningTime { get; set; }

        public DateTime? ClosureTime { get; set; }
    }
}
