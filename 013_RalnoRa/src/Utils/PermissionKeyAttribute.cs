using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Marks a property whose value only users holding the named action permission may see
    /// (e.g. "ItemViewModel.ViewCostPrice"); grids and exports check it through the current user.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public class PermissionKeyAttribute : Attribute
    {
        public string Key { get; }

        public PermissionKeyAttribute(string key)
        {
            Key = key;
        }
    }
}
