namespace RalnoRa.Cloudware
{
    /// <summary>
    /// What an item is for the Cloudware invoicing service.
    /// </summary>
    public enum CloudwareItemType
    {
        NotValid,
        Product,
        Service,
        TaxDescriptor
    }
}
