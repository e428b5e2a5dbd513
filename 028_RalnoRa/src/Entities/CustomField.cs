/*
 * Pairs a name with a Type, both fixed by the constructor and not settable from outside the class.
 */
using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class CustomField
    {
        public CustomField(string name, Type dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; private set; }
        public Type DataType { get; private set; }
    }
}
