using System;
using System.Linq;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    /// <summary>
    /// An option (an enum member of a flags setting) shown only to licences of the given countries.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class LicenseCountryVisibilityAttribute : Attribute
    {
        private readonly CountryCode[] _countries;

        public LicenseCountryVisibilityAttribute(params CountryCode[] countries)
        {
            _countries = countries ?? new CountryCode[0];
        }

        public bool IsValid()
        {
            return _countries.Contains((CountryCode)SolroMex.ClientCountryCode);
        }
    }

    /// <summary>
    /// An option shown only to subscription licences.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class SubscriptionOnlyAttribute : Attribute
    {
        public bool IsValid => SolroMex.IsSubscription;
    }

    /// <summary>
    /// An option shown only when the licence has the module.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class ModuleActiveAttribute : Attribute
    {
        private readonly LicenseModules _module;

        public ModuleActiveAttribute(LicenseModules module)
        {
            _module = module;
        }

        public bool IsValid => SolroMex.IsModuleActive(_module);
    }
}
