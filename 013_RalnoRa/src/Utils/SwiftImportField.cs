using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Offers the property as a column of the quick (swift) import, required or not.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class SwiftImportField : Attribute
    {
        public SwiftImportField(bool isRequired)
        {
            IsRequired = isRequired;
        }

        public bool IsRequired { get; private set; }
    }
}
