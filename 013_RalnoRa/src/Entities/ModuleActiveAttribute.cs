using System;
using RalnoRa.License;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a setting shown only while the given licence module is active.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class ModuleActiveAttribute : Attribute
    {
        public ModuleActiveAttribute(LicenseModules module)
        {
            Module = module;
        }

        public LicenseModules Module { get; }
    }
}
