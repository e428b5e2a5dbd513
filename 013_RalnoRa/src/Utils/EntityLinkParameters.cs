/*
 * Settable property bag with no logic: a target Type, several field names held as strings, a
 * DocTypeField value and a LockView flag.
 */
using System;
namespace RalnoRa.Utils
{
    public class EntityLinkParameters
    {
        public Type EntityLinkType { get; set; }
        public string EntityLinkTypeField { get; set;}
        public string DocumentTypeField { get; set; }
        public DocTypeField DocumentFieldType { get; set; }
        public string SerieIdField { get; set; }
        public string NumberField { get; set; }
        public string KeyIdField { get; set; }
        public string EntityField { get; set; }
        public bool LockView { get; set; }
    }
}
