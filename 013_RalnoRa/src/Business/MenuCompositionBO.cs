/*
 * Loads and maintains menu compositions, the rows that describe each line and item of a menu.
 * Single-row operations forward to static Db methods. SelectAll builds and runs a query for one
 * menu or for all menus, and maps each row to a MenuCompositionBE. DeleteAll removes every row of
 * one menu with a direct SQL command. Failures are logged; SelectAll then returns null and
 * DeleteAll returns 0.
 */
namespace RalnoRa.Business
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using RalnoRa.Data;
    using RalnoRa.Entities;
    using RalnoRa.Utils;

    public class MenuCompositionBO
    {
        private static MenuCompositionBO _instance;

        public static MenuCompositionBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new MenuCompositionBO();
            }
            return _instance;
        }

        public MenuCompositionBO()
        {
        }

        public int DbInsert(MenuCompositionBE menuComposition)
        {
            return Db.MenuCompositionInsert(menuComposition);
        }

        public int DbUpdate(MenuCompositionBE menuComposition)
        {
            return Db.MenuCompositionUpdate(menuComposition);
        }

        public int DbDelete(MenuCompositionBE menuComposition)
        {
            return Db.MenuCompositionDelete(menuComposition);
        }

        /// <summary>
        /// The lookup takes a whole record rather than an id, and returns Db's result unchanged.
        /// </summary>
        public MenuCompositionBE DbSelect(MenuCompositionBE menuComposition)
        {
            return Db.MenuCompositionSelect(menuComposition);
        }

        /// <summary>
        /// A null or empty menuId returns the compositions of all menus, ordered by MenuId. An
        /// empty list means no rows or no table; null means an exception was logged.
        /// </summary>
        public List<MenuCompositionBE> SelectAll(string menuId)
        {
            try
            {
                DataTable data;

                // Rows whose item is discontinued are dropped. Rows with no matching item are
                // kept, because ifnull turns the missing flag into 0. The join on the menu item
                // adds no columns. <<MENUID>> is a placeholder that is filled in below.
                string sql =
                    @"
						  select
							mc.MenuId,mc.MenuImage,mc.ItemId,mc.LineHeader,mc.LineLevel,mc.LinePosition,mc.ItemPrice,
							mc.ItemDescription,mc.ItemRequired,mc.ItemImage,mc.ItemOrder, mc.LineItems, mc.FamiNZeroPrice  
							FROM MenuComposition mc
							left join Items it on
								mc.itemid = it.keyid 
							left join Items menu on
								mc.menuid = menu.keyid
							where
								ifnull(it.discontinued,0) = 0
								<<MENUID>>
							order by mc.MenuId;
				";

                // With a menu id, the placeholder becomes an extra AND condition with single
                // quotes doubled, so A'1 becomes 'A''1'. Otherwise the placeholder is removed and
                // no menu filter applies.
                if (string.IsNullOrEmpty(menuId))
                    sql = sql.Replace("<<MENUID>>", "");
                else
                    sql = sql.Replace("<<MENUID>>", " and mc.MenuId = '" + menuId.Replace("'", "''") + "' ");

                data = Db.CurrentDatabase.GetDataTable(sql);

                List<MenuCompositionBE> allMenus = new List<MenuCompositionBE>();

                if (data != null)
                {
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        MenuCompositionBE currentItem = new MenuCompositionBE();

                        DataRow row = data.Rows[i];

                        if (!row.IsNull("MenuId"))
                            currentItem.MenuId = row["MenuId"].ToString();

                        if (!row.IsNull("MenuImage"))
                            currentItem.MenuImage = row["MenuImage"].ToString();

                        if (!row.IsNull("ItemId"))
                            currentItem.ItemId = row["ItemId"].ToString();

                        if (!row.IsNull("LineHeader"))
                            currentItem.LineHeader = row["LineHeader"].ToString();

                        if (!row.IsNull("LineLevel"))
                            currentItem.LineLevel = Convert.ToInt32(row["LineLevel"].ToString());

                        if (!row.IsNull("LinePosition"))
                            currentItem.LinePosition = Convert.ToInt32(row["LinePosition"].ToString());

                        if (!row.IsNull("ItemPrice"))
                            currentItem.ItemPrice = StringUtils.StringToDecimal(row["ItemPrice"].ToString());

                        if (!row.IsNull("ItemDescription"))
                            currentItem.ItemDescription = row["ItemDescription"].ToString();

                        // Only a nonzero value sets ItemRequired; 0 leaves the entity's default.
                        if (!row.IsNull("ItemRequired"))
                        {
                            int tempItemRequired = Convert.ToInt32(row["ItemRequired"].ToString());

                            if (tempItemRequired != 0)
                                currentItem.ItemRequired = true;
                        }

                        if (!row.IsNull("ItemImage"))
                            currentItem.ItemImage = row["ItemImage"].ToString();

                        if (!row.IsNull("ItemOrder"))
                            currentItem.ItemOrder = Convert.ToInt32(row["ItemOrder"].ToString());

                        if (!row.IsNull("LineItems"))
                            currentItem.LineItems = Convert.ToInt32(row["LineItems"].ToString());

                        // This flag is converted from the raw column value by DbUtil.GetBoolean
                        // rather than parsed from its text.
                        if (!row.IsNull("FamiNZeroPrice"))
                            currentItem.IsFamiNZeroPrice = DbUtil.GetBoolean(row["FamiNZeroPrice"]);

                        // IsFamiN is derived from the item key: an ItemId such as FAMI_12 gives
                        // true, and any id without FAMI_ gives false.
                        currentItem.IsFamiN = currentItem.ItemId.Contains("FAMI_");

                        allMenus.Add(currentItem);
                    }

                    return allMenus;
                }
                else
                {
                    return allMenus;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes every composition row of one menu and returns the affected row count. A null
        /// menuId is treated as an empty string. On failure the method returns 0, which looks the
        /// same as a menu with no rows.
        /// </summary>
        public int DeleteAll(string menuId)
        {
            try
            {
                // Quotes are doubled as in SelectAll so that the id stays a single string literal.
                string sql = "DELETE FROM MenuComposition WHERE MenuId = '" + (menuId ?? "").Replace("'", "''") + "';";

                int rowsAffectedd = Db.CurrentDatabase.ExecuteCommand(sql);

                return rowsAffectedd;
            }
            catch (Exception ex)
            {
                Log.Write(ex);

                return 0;
            }
        }
    }
}
