/*
 * Layout of a view: table (0) or card (1).
 */
using System;

namespace RalnoRa.GC.Core.ViewModel
{
    public enum ViewType
    {
        TableView =0,
        CardView =1
    }
}
