namespace RalnoRa.Entities
{
    /// <summary>
    /// How an eco tax charge is worked out from its item.
    /// </summary>
    public enum EcoTaxCalculationType
    {
        CalculateByUnit = 0,
        CalculateByQuantity = 1,
        CalculateByVolumes = 2,
        CalculateByArticleQuantity = 3
    }
}
