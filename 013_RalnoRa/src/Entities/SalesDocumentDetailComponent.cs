namespace RalnoRa.Entities
{
    /// <summary>
    /// A component of a composite line: it is stored as a body of its own, parented to the line,
    /// and moves its own stock. Quantity is the total; ComponentUnits the units per unit of the
    /// parent line.
    /// </summary>
    public class SalesDocumentDetailComponent : DocumentDetail
    {
        public decimal ComponentUnits { get; set; }

        /// <summary>
        /// Key of the parent item the component belongs to.
        /// </summary>
        public string ComponentBelongs { get; set; }

        /// <summary>
        /// Reference to the origin line the component was copied from.
        /// </summary>
        public DocumentReferenceBE Reference { get; set; }

        public new SalesDocumentDetailComponent Clone(bool generateNewGuid)
        {
            var clone = (SalesDocumentDetailComponent)base.Clone(generateNewGuid);
            clone.Item = Item?.Clone();
            return clone;
        }
    }
}
