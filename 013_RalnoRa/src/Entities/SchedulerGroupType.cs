namespace RalnoRa.Entities
{
    /// <summary>
    /// How the scheduler groups its appointments: not at all, by date, or by resource (the scheduler control's grouping
    /// numbers); EntityGroup groups by the resources of one entity type (SchedulerUserSettings.EntityType).
    /// Stored in the user's scheduler settings and passed as numbers by the ribbon's grouping buttons.
    /// </summary>
    public enum SchedulerGroupType
    {
        None = 0,
        Date = 1,
        Resource = 2,
        EntityGroup = 3
    }
}
