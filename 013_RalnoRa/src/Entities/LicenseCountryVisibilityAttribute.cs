using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a setting shown only for licences of the given countries.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class LicenseCountryVisibilityAttribute : Attribute
    {
        public LicenseCountryVisibilityAttribute(params CountryCode[] countries)
        {
            Countries = countries;
        }

        public CountryCode[] Countries { get; }
    }
}
