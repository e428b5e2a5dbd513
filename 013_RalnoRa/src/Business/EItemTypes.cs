namespace RalnoRa.Business
{
    /// <summary>Item types (the ItemType column) the advancement rules look for; same values as ItemType.</summary>
    public enum EItemTypes
    {
        Normal = 0,
        Service = 5,
        Advancement = 9
    }
}
