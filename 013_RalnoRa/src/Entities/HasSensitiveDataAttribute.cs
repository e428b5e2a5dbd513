using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a class whose properties hold personal data (see SensitiveDataManager).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class HasSensitiveDataAttribute : Attribute
    {
    }
}
