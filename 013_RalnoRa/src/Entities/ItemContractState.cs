namespace RalnoRa.Entities
{
    /// <summary>
    /// Where a customer's item contract stands: usable, past its term, used up (every line spent,
    /// or closed on first use: FullyCharged), or switched off.
    /// </summary>
    public enum ItemContractState
    {
        Valid = 0,
        Expired = 1,
        ExpiredAmount = 2,
        Inactive = 3
    }
}
