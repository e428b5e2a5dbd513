using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a property that holds an e-mail address (grids show it as a mail link).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class EmailAddress : Attribute
    {
    }
}
