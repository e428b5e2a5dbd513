using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Names the property that describes an object of the class in lists and lookups.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class DescriptionFieldAttribute : Attribute
    {
        public DescriptionFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }
}
