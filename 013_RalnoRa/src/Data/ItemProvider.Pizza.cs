using System.Data;

namespace RalnoRa.Data
{
    /// <summary>
    /// The pizzas an item (an ingredient or a border) is configured in, and the price and
    /// description each pizza's configuration gives it (PizzaConfigItem rows).
    /// </summary>
    public partial class ItemProvider
    {
        /// <summary>
        /// One row per pizza configuration that lists the item: the pizza (KeyId, Description),
        /// the configuration row (Id), the item (ItemKeyId, ItemDescription) and its Price in
        /// that pizza; by pizza then configuration row.
        /// </summary>
        public DataTable GetRelatedPizza(string itemKeyId)
        {
            const string sql = @"SELECT pc.ItemKeyId AS KeyId, IFNULL(i.Description, '') AS Description, pci.Id AS Id,
                                        pci.ItemKeyId AS ItemKeyId, pci.ItemDescription AS ItemDescription, pci.Price AS Price
                                 FROM PizzaConfigItem pci
                                 INNER JOIN PizzaConfig pc ON pc.Id = pci.PizzaConfigId
                                 LEFT JOIN Items i ON i.KeyId = pc.ItemKeyId
                                 WHERE pci.ItemKeyId = @p_itemKeyId
                                 ORDER BY pc.ItemKeyId, pci.Id";
            return _currentDb.GetDataTable(sql, _currentDb.CreateParameter("@p_itemKeyId", itemKeyId));
        }

        /// <summary>
        /// The price the configuration row (PizzaConfigItem Id) gives its item.
        /// </summary>
        public int UpdatePizzaConfigItemPrice(int pizzaConfigItemId, decimal price)
        {
            return _currentDb.ExecuteCommand("UPDATE PizzaConfigItem SET Price = @p_price WHERE Id = @p_id",
                _currentDb.CreateParameter("@p_price", price), _currentDb.CreateParameter("@p_id", pizzaConfigItemId));
        }

        /// <summary>
        /// The item's description kept in the configuration row (PizzaConfigItem Id).
        /// </summary>
        public int UpdatePizzaConfigItemDescription(int pizzaConfigItemId, string itemDescription)
        {
            return _currentDb.ExecuteCommand("UPDATE PizzaConfigItem SET ItemDescription = @p_description WHERE Id = @p_id",
                _currentDb.CreateParameter("@p_description", itemDescription ?? string.Empty), _currentDb.CreateParameter("@p_id", pizzaConfigItemId));
        }
    }
}
