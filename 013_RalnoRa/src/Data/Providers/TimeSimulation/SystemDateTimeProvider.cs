/*
 * Reports the current local time and UTC time straight from the system clock, behind the
 * ISystemDateTimeProvider interface.
 */
using System;

namespace RalnoRa.Data.Providers.TimeSimulation
{
    public class SystemDateTimeProvider : ISystemDateTimeProvider
    {
        public DateTime Now
        {
            get { return DateTime.Now; }
        }

        public DateTime NowUtc
        {
            get { return DateTime.UtcNow; }
        }
    }
}
