using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Marks a property that is not part of the entity's data model (not stored nor exported).
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class EntityModelIgnoreAttribute : Attribute
    {
    }
}
