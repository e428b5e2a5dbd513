namespace RalnoRa.Business
{
    /// <summary>
    /// Where a document type's value goes (its MoveSetting column; same values as DocMoveSetting):
    /// Cash documents go to the customer's current account, Settled ones are paid at once.
    /// </summary>
    public enum MoveSetting
    {
        Both = 0,
        Cash = 1,
        Settled = 2
    }
}
