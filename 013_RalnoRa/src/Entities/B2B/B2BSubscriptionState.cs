namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// State of a B2B subscription (xdb2bsubscriptions.SubscriptionState): pending until the B2B
    /// service approves the VAT number, then active.
    /// </summary>
    public enum B2BSubscriptionState
    {
        Pendding = 0,
        Active = 1
    }
}
