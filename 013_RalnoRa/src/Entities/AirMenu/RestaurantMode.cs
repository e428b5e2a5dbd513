namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Whether the restaurant exported to AirMenu is a real one (written with its categories) or only
    /// a menu.
    /// </summary>
    public enum RestaurantMode
    {
        Virtual = 0,
        Real = 1
    }
}
