namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// What was done with a B2B document.
    /// </summary>
    public enum B2BDocumentOperationType
    {
        Transmit,
        Integrate,
        Ignore,
        Make,
        Update,
        Remove
    }
}
