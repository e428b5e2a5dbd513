using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One user's scheduler settings (stored per user through ConfigHelper): the view and grouping the calendar opens
    /// with, which resources it shows (all, or those of one kind; for entities, of one entity type, -1 for all types)
    /// and which appointment fields its tooltips and cells show.
    /// </summary>
    public class SchedulerUserSettings
    {
        public SchedulerViewType ViewType { get; set; } = SchedulerViewType.Day;

        public SchedulerGroupType GroupType { get; set; } = SchedulerGroupType.None;

        public ResourcesTypes ResourceType { get; set; } = ResourcesTypes.All;

        public int EntityType { get; set; } = -1;

        public AppointmentPreferencesBE AppointmentPreferences { get; set; } = new AppointmentPreferencesBE();

        /// <summary>
        /// A shallow copy: the copy shares AppointmentPreferences, which the caller clones on its own when it edits them.
        /// </summary>
        public SchedulerUserSettings Clone()
        {
            return (SchedulerUserSettings)MemberwiseClone();
        }
    }
}
