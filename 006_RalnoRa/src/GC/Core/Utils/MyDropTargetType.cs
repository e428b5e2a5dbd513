using System;

namespace RalnoRa.GC.Core.Utils
{
    public enum MyDropTargetType
    {
        /// <summary>
        /// None is 0, the default meaning there is no drop target.
        /// </summary>
        None,
        InsertRowsAfter,
        InsertRowsBefore,
        InsertRowsIntoGroup,
        InsertRowsIntoNode,
        DataArea,
        /// <summary>After the target, or at the end when there is none.</summary>
        AfterItem
    }
}
