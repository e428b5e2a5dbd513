namespace RalnoRa.Entities.Brazil.OpenDelivery
{
    /// <summary>
    /// Delivery platforms reached through the Open Delivery API.
    /// </summary>
    public enum OpenDeliveryPlatform
    {
        Keeta = 0,
        NinetyNineFood = 1
    }
}
