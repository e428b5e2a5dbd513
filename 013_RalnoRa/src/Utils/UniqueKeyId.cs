using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The fields that identify one object of the class. KeyProperties are the properties that hold
    /// them, the same names unless given.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public class UniqueKeyId : Attribute
    {
        public UniqueKeyId(string keyField) : this(new[] { keyField }, null)
        {
        }

        public UniqueKeyId(string[] keyFields, string[] keyProperties = null)
        {
            KeyFields = keyFields ?? new string[0];
            KeyProperties = keyProperties ?? KeyFields;
        }

        public string[] KeyFields { get; private set; }

        public string[] KeyProperties { get; private set; }
    }
}
