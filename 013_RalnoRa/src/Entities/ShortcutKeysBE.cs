namespace RalnoRa.Entities
{
    /// <summary>
    /// A keyboard shortcut of the back office.
    /// </summary>
    public class ShortcutKeysBE
    {
    }
}
