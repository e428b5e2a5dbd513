namespace RalnoRa.Entities
{
    public partial class BatchType
    {
        /// <summary>
        /// Batches of this type are picked automatically on outgoing lines.
        /// </summary>
        public bool UseAutoFill { get; set; }
    }
}
