namespace RalnoRa.Entities.Brazil.NFSe
{
    /// <summary>
    /// Item types of a sale line that the NFS-e checks; the values are those of ItemType
    /// (ItemType.Service = 5).
    /// </summary>
    public enum SalesDocItemType
    {
        service = 5
    }
}
