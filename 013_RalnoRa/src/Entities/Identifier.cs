namespace RalnoRa.Entities
{
    /// <summary>
    /// Text ids used as class names (employee checking).
    /// </summary>
    public static class Identifier
    {
        public const int Checkin = 30068;
    }
}
