/*
 * Pivot grid data: a settable list of fields, read-only values and a refresh, plus the four areas
 * a pivot field can occupy, each area with a translated display name.
 */
using System.Collections.Generic;
using System.Collections;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public interface IPivotGridDataAcess
    {
        List<PivotGridField> Fields { get; set; }

        IList Values { get; }

        void Refresh();
    }
    public enum PivotFieldArea
    {
        [EnumDisplayName(31906)]
        Column,
        [EnumDisplayName(31907)]
        RowArea,
        [EnumDisplayName(31908)]
        DataArea,
        [EnumDisplayName(31909)]
        FilterArea
    }
}
