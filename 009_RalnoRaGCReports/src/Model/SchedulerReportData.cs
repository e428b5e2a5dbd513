using System;
using System.Collections.Generic;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>
    /// A report row shown as an appointment of the scheduler report (ShowSchedulerReportView): its subject, place and
    /// time, and the row's other values by their captions (each with its type).
    /// </summary>
    public class SchedulerReportBaseData
    {
        public string Subject { get; set; }

        public string Location { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>The row's other values, by caption.</summary>
        public Dictionary<string, KeyValuePair<Type, object>> CustomValues { get; } = new Dictionary<string, KeyValuePair<Type, object>>();

        public KeyValuePair<Type, object> this[string name]
        {
            get { return CustomValues.TryGetValue(name, out KeyValuePair<Type, object> value) ? value : default(KeyValuePair<Type, object>); }
            set { CustomValues[name] = value; }
        }
    }

    /// <summary>
    /// Names the properties of a report's rows that give an appointment's subject, start, end and place (optional: ""),
    /// for rows that are not SchedulerReportBaseData.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SchedulerReportMapping : Attribute
    {
        public SchedulerReportMapping(string subject, string startTime, string endTime, string location = "")
        {
            Subject = subject;
            StartTime = startTime;
            EndTime = endTime;
            Location = location ?? string.Empty;
        }

        public string Subject { get; }

        public string StartTime { get; }

        public string EndTime { get; }

        public string Location { get; }
    }
}
