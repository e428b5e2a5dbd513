using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// How a grid sorts the property's column when plain text order is wrong, e.g. numbers held in text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ColumnCustomSort : Attribute
    {
        public enum ColumnCustomSortMode
        {
            Default,
            StringNumber,
            StringToIntSort,
            Natural,
            AsNumber = StringNumber
        }

        public ColumnCustomSort(ColumnCustomSortMode customSort)
        {
            CustomSort = customSort;
        }

        public ColumnCustomSortMode CustomSort { get; private set; }
    }
}
