using System;

namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Days of the week, combinable; AllWeek is every day. The upper-case names are the same days.
    /// </summary>
    [Flags]
    public enum AirMenuSchedule
    {
        Sunday = 1,
        Monday = 2,
        Tuesady = 4,
        Wednesday = 8,
        Thursday = 16,
        Friday = 32,
        Saturday = 64,
        AllWeek = Sunday | Monday | Tuesady | Wednesday | Thursday | Friday | Saturday,

        SUNDAY = Sunday,
        MONDAY = Monday,
        TUESDAY = Tuesady,
        WEDNESDAY = Wednesday,
        THURSDAY = Thursday,
        FRIDAY = Friday,
        SATURDAY = Saturday
    }
}
