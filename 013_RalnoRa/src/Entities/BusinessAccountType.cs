namespace RalnoRa.Entities
{
    /// <summary>
    /// The kind of a business account (its Type column).
    /// </summary>
    public enum BusinessAccountType
    {
        Cashier = 1,
        Bank = 2
    }
}
