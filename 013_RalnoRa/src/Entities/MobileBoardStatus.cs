namespace RalnoRa.Entities
{
    /// <summary>
    /// The state of a table as the handhelds show it: status, name, whether it is inactive or a
    /// free table, the employee who opened it, and the card lock on it (night-club cards).
    /// </summary>
    public class MobileBoardStatus
    {
        public int Id { get; set; }
        public int Status { get; set; }
        public string Name { get; set; }
        public bool Inactive { get; set; }
        public bool FreeTable { get; set; }
        public int InitialUser { get; set; }
        public string LockDescription { get; set; }
    }
}
