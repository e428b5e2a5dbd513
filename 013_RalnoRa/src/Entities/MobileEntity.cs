namespace RalnoRa.Entities
{
    /// <summary>
    /// A customer as the mobile POS lists it.
    /// </summary>
    public class MobileEntity
    {
    }
}
