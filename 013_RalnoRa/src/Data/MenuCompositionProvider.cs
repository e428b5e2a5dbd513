using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The composition of menus (table MenuComposition): the items a menu offers, by choice level.
    /// </summary>
    public class MenuCompositionProvider
    {
        private readonly DbUniversal _currentDb;

        public MenuCompositionProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The lines of a menu (of every menu when none is given), in level and position order.</summary>
        public List<MenuCompositionBE> GetAll(string menuId = null)
        {
            var result = new List<MenuCompositionBE>();
            var rows = _currentDb.GetDataTable(
                @"SELECT MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription, ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems,
                         CAST(IFNULL(FamiNZeroPrice, 0) AS SIGNED) AS FamiNZeroPrice
                  FROM MenuComposition WHERE @p_menuId IS NULL OR MenuId = @p_menuId ORDER BY MenuId, LineLevel, LinePosition;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_menuId", (object)menuId ?? System.DBNull.Value) });

            foreach (DataRow row in rows.Rows)
            {
                result.Add(new MenuCompositionBE
                {
                    MenuId = row.GetValueOrFallback<string>("MenuId"),
                    ItemId = row.GetValueOrFallback<string>("ItemId"),
                    LineHeader = row.GetValueOrFallback<string>("LineHeader"),
                    LineLevel = row.GetValueOrFallback("LineLevel", 1),
                    LinePosition = row.GetValueOrFallback("LinePosition", 1),
                    ItemPrice = row.GetValueOrFallback<decimal>("ItemPrice"),
                    ItemDescription = row.GetValueOrFallback<string>("ItemDescription"),
                    ItemRequired = row.GetValueOrFallback<int>("ItemRequired") != 0,
                    ItemImage = row.GetValueOrFallback<string>("ItemImage"),
                    MenuImage = row.GetValueOrFallback<string>("MenuImage"),
                    ItemOrder = row.GetValueOrFallback<int>("ItemOrder"),
                    LineItems = row.GetValueOrFallback<int>("LineItems"),
                    IsFamiNZeroPrice = row.GetValueOrFallback<int>("FamiNZeroPrice") != 0
                });
            }
            return result;
        }
    }
}
