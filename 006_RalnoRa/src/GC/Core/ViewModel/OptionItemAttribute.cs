/*
 * Item selection options: not defined (-1), all, all in stock, or manual selection.
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum OptionItemAttribute
    {
        NotDefined = -1,
        All = 0,
        AllStock = 1,
        SelectManual = 2
    }
}
