namespace RalnoRa.Entities
{
    /// <summary>
    /// The kinds of item (ItemBE.ItemType) the items import wizard puts on a document, by the
    /// wizard's names; the numbers are those of RalnoRa.Utils.ItemType: a product (normal), a
    /// variable-quantity one (weight), a part (complement), a final product (composite) and a
    /// service.
    /// </summary>
    public enum EItemType
    {
        Product = Utils.ItemType.Normal,
        Variable = Utils.ItemType.Weight,
        Part = Utils.ItemType.Complement,
        Service = Utils.ItemType.Service,
        FinalProduct = Utils.ItemType.Composite
    }
}
