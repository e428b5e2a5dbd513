namespace RalnoRa.Business
{
    /// <summary>Item types of generated document lines; same values as ItemType.</summary>
    public enum BodyItemType
    {
        Normal = 0,
        EcoTax = 15
    }
}
