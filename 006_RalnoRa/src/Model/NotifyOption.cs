using System;
using System.Collections.Generic;

namespace RalnoRa.Model
{
    /// <summary>
    /// The unit of an appointment reminder's advance (minutes, hours or days before the
    /// appointment), as the reminder form lists them.
    /// </summary>
    public class NotifyOption
    {
        public const int Minutes = 0;
        public const int Hours = 1;
        public const int Days = 2;

        public static List<NotifyOption> OptionValues => new List<NotifyOption>
        {
            new NotifyOption { Id = Minutes, Description = "Minutos" },
            new NotifyOption { Id = Hours, Description = "Horas" },
            new NotifyOption { Id = Days, Description = "Dias" }
        };

        public int Id { get; set; }

        public string Description { get; set; }

        /// <summary>The span of count units of the option id.</summary>
        public static TimeSpan ToTimeSpan(int id, int count)
        {
            return id == Days ? TimeSpan.FromDays(count) : id == Hours ? TimeSpan.FromHours(count) : TimeSpan.FromMinutes(count);
        }
    }
}
