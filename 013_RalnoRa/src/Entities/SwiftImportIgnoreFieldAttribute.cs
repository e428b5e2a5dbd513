using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a property the quick import (swift import) does not fill.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class SwiftImportIgnoreFieldAttribute : Attribute
    {
    }
}
