using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One event of the cloud synchronization (table CloudEventLog), as the cloud console lists them.
    /// </summary>
    public class CloudEventLog
    {
        public int Id { get; set; }
        public string EventType { get; set; }
        public string EventCategory { get; set; }
        public DateTime Date { get; set; }
        public string Message { get; set; }
    }
}
