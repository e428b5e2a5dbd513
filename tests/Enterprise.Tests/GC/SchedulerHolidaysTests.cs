using System;
using System.Linq;
using RalnoRa.UI.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The days off the back office's scheduler (011) marks: Portugal's national holidays of a year, the movable ones
    /// from Easter. Only the dates are read, so no WPF or scheduler control type is touched.
    /// </summary>
    public class SchedulerHolidaysTests
    {
        [Theory]
        [InlineData(2019, 4, 21)]
        [InlineData(2024, 3, 31)]
        [InlineData(2025, 4, 20)]
        [InlineData(2026, 4, 5)]
        [InlineData(2038, 4, 25)]
        public void EasterSundayFollowsTheGregorianCalendar(int year, int month, int day)
        {
            Assert.Equal(new DateTime(year, month, day), Holidays.EasterSunday(year));
        }

        [Fact]
        public void AYearHasThirteenHolidaysInDateOrderWithTheMovableOnesSetByEaster()
        {
            var days = Holidays.GetDates(2025);

            Assert.Equal(13, days.Count);
            Assert.Equal(days.Select(d => d.Key).OrderBy(d => d), days.Select(d => d.Key));
            Assert.Equal(new DateTime(2025, 1, 1), days[0].Key);
            Assert.Equal(new DateTime(2025, 12, 25), days[days.Count - 1].Key);
            // Good Friday two days before Easter (20 April), Corpus Christi 60 days after it.
            Assert.Contains(days, d => d.Key == new DateTime(2025, 4, 18));
            Assert.Contains(days, d => d.Key == new DateTime(2025, 4, 20));
            Assert.Contains(days, d => d.Key == new DateTime(2025, 6, 19));
            Assert.Contains(days, d => d.Key == new DateTime(2025, 4, 25));
            Assert.Contains(days, d => d.Key == new DateTime(2025, 12, 1));
        }

        [Fact]
        public void FourHolidaysWereNotKeptFrom2013To2015()
        {
            var days = Holidays.GetDates(2014).Select(d => d.Key).ToList();

            Assert.Equal(9, days.Count);
            Assert.DoesNotContain(new DateTime(2014, 6, 19), days); // Corpus Christi (Easter 20 April 2014)
            Assert.DoesNotContain(new DateTime(2014, 10, 5), days);
            Assert.DoesNotContain(new DateTime(2014, 11, 1), days);
            Assert.DoesNotContain(new DateTime(2014, 12, 1), days);
            Assert.Equal(13, Holidays.GetDates(2016).Count);
        }
    }
}
