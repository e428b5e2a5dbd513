/*
 * Direction of a variation comparison, superior or inferior, each tagged with a display-name
 * attribute.
 */
using System;
using RalnoRa.Utils;


namespace RalnoRa.GC.Core.Model
{
    public enum VariationTypeEnum
    {
        [EnumDisplayNameAttribute(32261)]
        SuperiorTo = 1,
        [EnumDisplayNameAttribute(32262)]
        InferiorTo = 2
    }
}
