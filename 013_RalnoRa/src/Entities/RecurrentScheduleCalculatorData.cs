/*
 * Carries a start date, an end date and a recurrence id as one set of values.
 */
using System;

namespace RalnoRa.Entities
{
    public class RecurrentScheduleCalculatorData
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public Guid RecurrenceId { get; set; }
    }
}
