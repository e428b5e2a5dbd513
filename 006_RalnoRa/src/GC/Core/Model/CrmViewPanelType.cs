/*
 * Enumerates panel kinds: a view, dynamic or default reports and charts, or undefined.
 */
using System;

namespace RalnoRa.GC.Core.Model
{
    public enum CrmViewPanelType
    {
        Undefined,
        View,
        DynamicReport,
        DynamicChart,
        DefaultReport,
        DefaultChart
    }
}
