namespace RalnoRa.Entities
{
    /// <summary>
    /// An item family as the mobile devices receive it.
    /// </summary>
    public class MobileItemFamily
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int ParentId { get; set; }
        public bool Visible { get; set; }
    }
}
