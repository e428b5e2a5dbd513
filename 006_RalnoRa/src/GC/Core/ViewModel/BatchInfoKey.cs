namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The document line (or component of a line) whose batches are being chosen, with the item
    /// variant: batches are looked up and kept by it.
    /// </summary>
    public class BatchInfoKey
    {
        public string DetailGuid { get; set; }

        /// <summary>The composite line the component belongs to, when the line is a component.</summary>
        public string ComponentBelongs { get; set; }

        public string ItemKeyId { get; set; }

        public string AttributeKey { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as BatchInfoKey;
            return other != null && other.DetailGuid == DetailGuid && other.ComponentBelongs == ComponentBelongs && other.AttributeKey == AttributeKey;
        }

        public override int GetHashCode()
        {
            return (DetailGuid ?? string.Empty).GetHashCode() ^ (ComponentBelongs ?? string.Empty).GetHashCode() ^ (AttributeKey ?? string.Empty).GetHashCode();
        }
    }
}
