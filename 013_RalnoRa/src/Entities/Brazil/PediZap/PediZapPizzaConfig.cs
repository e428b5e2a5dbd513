using RalnoRa.Business;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A pizza item with its pizza configuration (flavours, edges), as the menu upload pairs them.
    /// </summary>
    public class PediZapPizzaConfig
    {
        public ItemBE Item { get; }
        public PizzaConfigBE Config { get; }

        public PediZapPizzaConfig(ItemBE item)
        {
            Item = item;
            Config = new PizzaConfigBO().DbSelect(item.KeyId) ?? new PizzaConfigBE { ItemKeyId = item.KeyId };
        }
    }
}
