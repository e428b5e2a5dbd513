using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Marks the property that holds the latitude of the object's position.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class Latitude : Attribute
    {
    }
}
