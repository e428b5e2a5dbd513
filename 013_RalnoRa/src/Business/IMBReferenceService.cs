using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// A Multibanco reference service (a plugin): the entity and sub-entity references are issued
    /// under, whether it is set up, and, for services that issue the references themselves, filling
    /// a new reference for an amount due by a date.
    /// </summary>
    public interface IMBReferenceService
    {
        /// <summary>Key the company setup stores to remember the chosen service.</summary>
        string ServiceId { get; }

        /// <summary>Name shown when choosing the service.</summary>
        string Description { get; }

        /// <summary>The service has settings of its own to fill in (<see cref="ShowConfiguration"/>).</summary>
        bool NeedsConfiguration { get; }

        /// <summary>Shows the service's settings, over the given window.</summary>
        void ShowConfiguration(object parentWindow);

        /// <summary>The service is configured and may be used.</summary>
        bool IsValid { get; }

        /// <summary>Multibanco entity (five digits).</summary>
        string Entity { get; }

        string SubEntity { get; }

        /// <summary>The service issues the reference numbers; otherwise they are generated locally.</summary>
        bool ServiceGeneratesReferences { get; }

        /// <summary>Fills the reference number (and whatever else the service returns) for the amount in <paramref name="reference"/>.</summary>
        void FillReferenceData(MBReference reference, DateTime expirationDate);

        /// <summary>The references paid between the two dates, as the service knows them.</summary>
        List<MBReference> GetPayments(DateTime start, DateTime end);
    }
}
