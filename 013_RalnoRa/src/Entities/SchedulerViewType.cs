namespace RalnoRa.Entities
{
    /// <summary>
    /// The calendar view the scheduler shows. The values are the scheduler control's view numbers and are stored in the
    /// user's scheduler settings and passed as numbers by the ribbon's view buttons.
    /// </summary>
    public enum SchedulerViewType
    {
        Day = 0,
        WorkWeek = 1,
        Week = 2,
        Month = 3,
        Timeline = 4
    }
}
