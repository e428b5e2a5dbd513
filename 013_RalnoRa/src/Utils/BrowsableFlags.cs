using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Where a property shows: lists, quick searches, reports, edit forms, grids. The column
    /// builders (Framework.Extensions.GetColumns) and the searches read Flags by reflection.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
    public class BrowsableFlagsAttribute : Attribute
    {
        public BrowsableFlagsAttribute(BrowsableFlagTypes flags)
        {
            Flags = flags;
        }

        public BrowsableFlagTypes Flags { get; private set; }
    }
}
