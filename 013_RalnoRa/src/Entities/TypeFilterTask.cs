namespace RalnoRa.Entities
{
    /// <summary>
    /// Parts of the Brazilian monthly report a task sends (bit flags).
    /// </summary>
    public enum TypeFilterTask
    {
        Shops = 1,
        Items = 2,
        Info = 4,
        Channels = 8
    }
}
