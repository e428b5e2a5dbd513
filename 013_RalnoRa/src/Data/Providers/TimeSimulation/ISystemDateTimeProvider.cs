/*
 * Exposes the current local time and UTC time as read-only properties.
 */
using System;

namespace RalnoRa.Data.Providers.TimeSimulation
{
    public interface ISystemDateTimeProvider
    {
        DateTime Now { get; }
        DateTime NowUtc { get; }
    }
}
