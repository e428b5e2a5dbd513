using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Width of the property's column in lists and grids (the column builders use 100 without it).
    /// A fixed width is not resized with the grid.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ColumnWidth : Attribute
    {
        public ColumnWidth(double width, bool fixedWidth = false)
        {
            Width = width;
            FixedWidth = fixedWidth;
        }

        public double Width { get; private set; }

        public bool FixedWidth { get; private set; }
    }
}
