using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Names the property of the related object that the generic edit lists show and edit.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class GenericCrudPropertyAttribute : Attribute
    {
        public GenericCrudPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName { get; }
    }
}
