/*
 * Marker attribute, usable only on properties, that carries no data.
 */
using System;

namespace RalnoRa.Entities
{
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public class SensitiveField : System.Attribute
    {
        public SensitiveField()
        { }
    }
}
