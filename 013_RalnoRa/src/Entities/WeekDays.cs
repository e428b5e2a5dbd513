using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Days of the week as bit flags, with the usual groups.
    /// </summary>
    public enum WeekDays
    {
        None = 0,
        Sunday = 1,
        Monday = 2,
        Tuesday = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        WeekendDays = Sunday | Saturday,
        WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday,
        EveryDay = WorkDays | WeekendDays
    }
}
