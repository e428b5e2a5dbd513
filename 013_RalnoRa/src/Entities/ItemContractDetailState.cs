namespace RalnoRa.Entities
{
    /// <summary>
    /// Where a line of a customer's item contract stands: still usable, or spent by quantity or by
    /// value.
    /// </summary>
    public enum ItemContractDetailState
    {
        Valid = 0,
        ExpiredQuantity = 1,
        ExpiredValue = 2
    }
}
