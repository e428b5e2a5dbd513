namespace RalnoRa.Entities.Brazil
{
    /// <summary>
    /// The origin whose approximate tax rate of the item's NCM applies (ItemBE.NcmRegion), as the item screen sets it.
    /// </summary>
    public enum BRNCMRegion
    {
        National = 0,
        Imported = 1,
        State = 2,
        Municipal = 3
    }
}
