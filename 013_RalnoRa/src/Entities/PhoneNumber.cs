using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a property that holds a phone number.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class PhoneNumber : Attribute
    {
    }
}
