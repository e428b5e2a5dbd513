/*
 * Declares a hook that adds named printing variables for a layout and may replace the current
 * data.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils.Printing;

namespace RalnoRa.GC.Printing
{
    public interface IPrintingExtender
    {
        List<Tuple<string, object>> GetExtraPrintingVariables(ref object currentData, Layout layout, bool desigMode);
    }
}
