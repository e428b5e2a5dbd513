/*
 * Abstract base for a document header offered for conversion; it holds shared flags, while
 * subclasses supply the document, its type and its checked state.
 */
using System;

namespace RalnoRa.Entities
{
    public abstract class DocHeaderToConvert
    {
        public string Validate { get; set; }
        public Guid InsuranceGroupGuid { get; set; }
        public bool ShowTagLink { get; set; }
        public abstract System.Type DocType { get; }
        public abstract Nullable<bool> IsChecked { get; set; }
        public abstract Nullable<bool> SetIsChecked { set; }
        public abstract ItemTransactionDocument Document { get; }
    }
}
