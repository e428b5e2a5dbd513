namespace RalnoRa.Entities.Brazil.Tef
{
    /// <summary>
    /// The kind of operation an authorized TEF transaction was.
    /// </summary>
    public enum TefOperation
    {
        Credit = 0,
        Debit = 1,
        Pix = 2,
        CancellationDirectTicket = 3,
        CancellationTicketBalance = 4
    }
}
