namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// Pizza configuration item types as PediZap splits them: toppings (flavours, type 1) and edges
    /// (borders, type 2), the values of PizzaConfigItemBE.Type.
    /// </summary>
    public enum enumType
    {
        Topping = 1,
        Edges = 2
    }
}
