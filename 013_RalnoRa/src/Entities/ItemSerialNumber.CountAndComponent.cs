namespace RalnoRa.Entities
{
    public partial class ItemSerialNumber
    {
        /// <summary>
        /// Units the serial number stands for (1 for a single unit).
        /// </summary>
        public int Count { get; set; } = 1;

        /// <summary>
        /// Item of the line whose component the serial number belongs to.
        /// </summary>
        public string ComponentBelongs { get; set; }
    }
}
