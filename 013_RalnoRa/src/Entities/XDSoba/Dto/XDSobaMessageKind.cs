namespace RalnoRa.Entities.XDSoba.Dto
{
    /// <summary>
    /// Kind of an XDSoba message.
    /// </summary>
    public enum XDSobaMessageKind
    {
        None = 0
    }
}
