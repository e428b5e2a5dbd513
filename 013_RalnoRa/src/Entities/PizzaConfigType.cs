namespace RalnoRa.Entities
{
    /// <summary>
    /// Kind of a pizza configuration item (PizzaConfigItemBE.Type).
    /// </summary>
    public enum PizzaConfigType
    {
        Flavor = 1,
        Border = 2,
        Extra = 3
    }
}
