namespace RalnoRa.Business
{
    /// <summary>A document type's stock behaviour as the item screens name it; same values as StockBehaviour.</summary>
    public enum StockBehaviourTypesEnum
    {
        ChangesStock = 0,
        DoesntChangeStock = 1,
        Consignment = 2
    }
}
