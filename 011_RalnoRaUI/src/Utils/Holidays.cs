using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraScheduler;

namespace RalnoRa.UI.Utils
{
    /// <summary>
    /// The national holidays of Portugal, which the scheduler marks as days off: the fixed ones and those set by
    /// Easter (Good Friday two days before it, Corpus Christi 60 days after it). Corpus Christi, 5 October, 1 November
    /// and 1 December were not holidays from 2013 to 2015.
    /// </summary>
    public static class Holidays
    {
        /// <summary>The holidays of the year as the scheduler's days off.</summary>
        public static List<Holiday> GetAll(int year)
        {
            return GetDates(year).Select(h => new Holiday(h.Key, h.Value)).ToList();
        }

        /// <summary>The holidays of the year, by date, with their names, in date order.</summary>
        public static List<KeyValuePair<DateTime, string>> GetDates(int year)
        {
            DateTime easter = EasterSunday(year);
            bool suspended = year >= 2013 && year <= 2015;
            var days = new List<KeyValuePair<DateTime, string>>
            {
                Day(new DateTime(year, 1, 1), "Ano Novo"),
                Day(easter.AddDays(-2), "Sexta-feira Santa"),
                Day(easter, "Páscoa"),
                Day(new DateTime(year, 4, 25), "Dia da Liberdade"),
                Day(new DateTime(year, 5, 1), "Dia do Trabalhador"),
                Day(new DateTime(year, 6, 10), "Dia de Portugal"),
                Day(new DateTime(year, 8, 15), "Assunção de Nossa Senhora"),
                Day(new DateTime(year, 12, 8), "Imaculada Conceição"),
                Day(new DateTime(year, 12, 25), "Natal")
            };
            if (!suspended)
            {
                days.Add(Day(easter.AddDays(60), "Corpo de Deus"));
                days.Add(Day(new DateTime(year, 10, 5), "Implantação da República"));
                days.Add(Day(new DateTime(year, 11, 1), "Dia de Todos os Santos"));
                days.Add(Day(new DateTime(year, 12, 1), "Restauração da Independência"));
            }
            return days.OrderBy(d => d.Key).ToList();
        }

        /// <summary>Easter Sunday of the Gregorian calendar (the anonymous Gregorian computus).</summary>
        public static DateTime EasterSunday(int year)
        {
            int a = year % 19;
            int b = year / 100;
            int c = year % 100;
            int d = b / 4;
            int e = b % 4;
            int f = (b + 8) / 25;
            int g = (b - f + 1) / 3;
            int h = (19 * a + b - d - g + 15) % 30;
            int i = c / 4;
            int k = c % 4;
            int l = (32 + 2 * e + 2 * i - h - k) % 7;
            int m = (a + 11 * h + 22 * l) / 451;
            int month = (h + l - 7 * m + 114) / 31;
            int day = (h + l - 7 * m + 114) % 31 + 1;
            return new DateTime(year, month, day);
        }

        private static KeyValuePair<DateTime, string> Day(DateTime date, string name)
        {
            return new KeyValuePair<DateTime, string>(date, name);
        }
    }
}
