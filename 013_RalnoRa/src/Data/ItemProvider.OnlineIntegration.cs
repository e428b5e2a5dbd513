using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class ItemProvider
    {
        /// <summary>Whether an item has this key.</summary>
        public bool Exists(string keyId)
        {
            return _currentDb.GetDataRow("SELECT KeyId FROM Items WHERE KeyId = @p_keyId;", _currentDb.CreateParameter("@p_keyId", keyId)) != null;
        }

        /// <summary>The complements of all items, as the online menus list them with their items.</summary>
        public List<ItemComplementBE> GetAllItemsComplementsForOnlineIntegration()
        {
            return new ItemComplementProvider(_currentDb).GetAll();
        }
    }
}
