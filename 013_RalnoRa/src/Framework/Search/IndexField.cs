namespace RalnoRa.Framework.Search
{
    /// <summary>One searchable field of an indexed entity (name and text).</summary>
    public class IndexField
    {
        public string Name { get; set; }

        public string Value { get; set; }

        /// <summary>The field is only stored, not searched.</summary>
        public bool StoreOnly { get; set; }

        public IndexField()
        {
        }

        public IndexField(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
