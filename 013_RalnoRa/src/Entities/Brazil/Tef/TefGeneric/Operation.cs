namespace RalnoRa.Entities.Brazil.TEF.TefGeneric
{
    /// <summary>
    /// What a TEF transaction asks the TEF client to do; each client maps it to its own function
    /// code.
    /// </summary>
    public enum Operation
    {
        Credit,
        Debit,
        ReprintLast,
        Cancel,
        CardCancellation,
        Pix,
        PixCancellation
    }
}
