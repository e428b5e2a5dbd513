namespace RalnoRa.Entities.B2B
{
    /// <summary>
    /// How other businesses find this one on the B2B network.
    /// </summary>
    public enum B2BBusinessAccessType
    {
        Public = 0,
        SharedCode = 1
    }
}
