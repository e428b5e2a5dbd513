namespace RalnoRa.Entities.AirMenu
{
    /// <summary>
    /// Which platform an online order came from.
    /// </summary>
    public enum AirMenuMode
    {
        AirMenu = 0,
        Dralano = 1
    }
}
