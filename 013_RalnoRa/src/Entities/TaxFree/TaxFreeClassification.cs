namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// Whether goods may be sold tax free.
    /// </summary>
    public enum TaxFreeClassification
    {
        NotElegible = 0,
        Elegible = 1
    }
}
