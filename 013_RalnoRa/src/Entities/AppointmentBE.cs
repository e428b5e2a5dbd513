using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An appointment of the scheduler: its time, the entity it is for, the resources it takes and,
    /// for interventions, the intervention it belongs to. Changes received from other terminals
    /// reach the shared list through SchedulerSynchronizer.
    /// </summary>
    [DataSyncProvider(typeof(RalnoRa.DataSync.Syncers.SchedulerSynchronizer))]
    public class AppointmentBE : ICloneable
    {
        public AppointmentBE()
        {
            ResourceIds = new List<int>();
        }

        public int Id { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
        public int Status { get; set; }
        public int Label { get; set; }
        public int EventType { get; set; }
        public string RecurrenceInfo { get; set; }
        public string ReminderInfo { get; set; }
        public int ResourceId { get; set; }
        public List<int> ResourceIds { get; set; }
        public string EntityKeyId { get; set; }
        public string EntityName { get; set; }
        public string EntityType { get; set; }
        public Guid InterventionGuid { get; set; }

        /// <summary>The name of the scheduler resource the appointment is for; blank when none is known.</summary>
        public string UserName => Utils.GlobalVars.GlobalListSchedulerResources?.FirstOrDefault(r => r.Id == ResourceId)?.Name ?? string.Empty;

        public string StartTimeHolder => StartTime.ToString("yyyy-MM-dd HH:mm");

        public string EndTimeHolder => EndTime.ToString("yyyy-MM-dd HH:mm");

        /// <summary>The status and the label by the scheduler's names (its 5 statuses and 11 labels).</summary>
        public string StatusHolder => Status >= 0 && Status < 5 ? Utils.Localization.Language.Translate(37009 + Status) : string.Empty;

        public string LabelHolder => Label >= 0 && Label < 11 ? Utils.Localization.Language.Translate(36998 + Label) : string.Empty;

        /// <summary>
        /// A copy with its own list of resource ids, so that the shared appointment list and the
        /// calendar's copies can change apart.
        /// </summary>
        public object Clone()
        {
            var copy = (AppointmentBE)MemberwiseClone();
            copy.ResourceIds = ResourceIds == null ? null : new List<int>(ResourceIds);
            return copy;
        }
    }
}
