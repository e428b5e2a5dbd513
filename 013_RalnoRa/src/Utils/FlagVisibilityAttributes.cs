using System;
using System.Linq;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    /// <summary>
    /// An option (an enum member of a flags setting) shown only to licences of the given countries
    /// (their dialing codes).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class LicenseCountryVisibilityAttribute : Attribute
    {
        private readonly int[] _countryCodes;

        public LicenseCountryVisibilityAttribute(params int[] countryCodes)
        {
            _countryCodes = countryCodes ?? new int[0];
        }

        public bool IsValid()
        {
            return _countryCodes.Contains(SolroMex.ClientCountryCode);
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
