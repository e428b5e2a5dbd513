namespace RalnoRa.Entities
{
    public partial class ItemBatch
    {
        /// <summary>
        /// Item of the line whose component the batch belongs to.
        /// </summary>
        public string ComponentBelongs { get; set; }
    }
}
