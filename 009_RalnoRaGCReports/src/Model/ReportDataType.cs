using System;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>Names the type of the rows of a report (ReportManager finds reports by it).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ReportDataType : Attribute
    {
        public ReportDataType(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    /// <summary>Marks a report parameter type as the one used for the given entity type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParameterEntityType : Attribute
    {
        public ParameterEntityType(Type type)
        {
            Type = type;
        }

        public Type Type { get; }
    }
}
