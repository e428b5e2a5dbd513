using System;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class ItemStockProvider
    {
        /// <summary>
        /// The quantity of an item already on a board (open table). The board's lines keep no
        /// attributes, so the item counts whatever attributes it was ordered with.
        /// </summary>
        public decimal GetBoardQuantityOfItemByKeyId(int boardNumber, ItemBE item, ItemDocAttributeInfo attributes)
        {
            object total = _currentDb.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @p_board AND ItemKeyId = @p_itemKeyId;",
                _currentDb.CreateParameter("@p_board", boardNumber), _currentDb.CreateParameter("@p_itemKeyId", item.KeyId));
            return total == null || total == DBNull.Value ? 0 : Convert.ToDecimal(total);
        }

        /// <summary>The quantity of a family's items already on a board (open table).</summary>
        public decimal GetBoardQuantityOfItemGroupById(int boardNumber, int itemGroupId)
        {
            object total = _currentDb.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = @p_board AND ItemGroupId = @p_itemGroupId;",
                _currentDb.CreateParameter("@p_board", boardNumber), _currentDb.CreateParameter("@p_itemGroupId", itemGroupId));
            return total == null || total == DBNull.Value ? 0 : Convert.ToDecimal(total);
        }
    }
}
