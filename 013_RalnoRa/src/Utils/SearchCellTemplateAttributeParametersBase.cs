using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// What a search cell shows: the entries of a presenter of Type, matched by the Value property
    /// and shown by the Display property, in the DataTemplate named.
    /// </summary>
    public abstract class SearchCellTemplateAttributeParameters
    {
        public RalnoRa.Framework.PresenterBase Presenter { get; set; }
        public Type Type { get; set; }
        public string Value { get; set; }
        public string Display { get; set; }
        public string DataTemplate { get; set; }
    }
}
