namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// A family (item group) exported to the AirMenu menu; parentid 0 for a top-level family.
    /// </summary>
    public class AmJSONFamily
    {
        public AmJSONFamily()
        {
        }

        public AmJSONFamily(ItemGroupBE family)
        {
            Family = family;
            id = family.Id;
            parentid = family.IdParent;
            title = family.Description;
        }

        public ItemGroupBE Family { get; set; }
        public int id { get; set; }
        public int parentid { get; set; }
        public string title { get; set; }
    }
}
