using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a setting shown only with a subscription licence.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class SubscriptionOnlyAttribute : Attribute
    {
    }
}
