/*
 * A long-based [Flags] set with one flag, ApplyDiscounts on bit 0 (value 1), beside a zero None.
 */
using System;
using System.ComponentModel;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [Flags]
    public enum DocumentsFlags : long
    {
        [Browsable(false)]
        None = 0L,

        [EnumDisplayName(47204)]
        [EnumGroup(40253)]
        ApplyDiscounts = 1L << 0
    }
}
