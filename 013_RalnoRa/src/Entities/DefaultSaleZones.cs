namespace RalnoRa.Entities
{
    /// <summary>
    /// The sale zones (XConfigSaleZonesAreaObjects.SaleZoneAreaId) that exist in every database:
    /// FreeSell is the zone of the tables made on the fly (free sale, cards, handheld orders).
    /// </summary>
    public enum DefaultSaleZones
    {
        FreeSell = 1
    }
}
