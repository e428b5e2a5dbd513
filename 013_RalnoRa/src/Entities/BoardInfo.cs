namespace RalnoRa.Entities
{
    /// <summary>
    /// The content of a board (table) sent to the mobile POS.
    /// </summary>
    public class BoardInfo
    {
    }
}
