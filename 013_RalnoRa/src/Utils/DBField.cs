using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Ties a property to its database column: the column's name where it differs from the
    /// property's, or that the property has no column at all (InDB false).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class DBField : Attribute
    {
        public DBField(bool inDB)
        {
            InDB = inDB;
        }

        public DBField(string fieldName)
        {
            FieldName = fieldName;
            InDB = true;
        }

        public string FieldName { get; private set; }

        public bool InDB { get; private set; }
    }
}
