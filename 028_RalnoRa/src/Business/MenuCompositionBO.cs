/*
 * Loads and clears menu compositions, the rows linking a menu item to its component items with
 * layout, price and requirement details. The CRUD methods forward to static Db calls, while
 * SelectAll and DeleteAll build SQL text themselves and run it through Db.CurrentDatabase.
 * SelectAll joins MenuComposition to Items twice to drop lines whose component or menu is
 * discontinued. It can narrow the result to one menu, and it maps each row to a MenuCompositionBE
 * column by column. Both methods log exceptions; SelectAll then returns null and DeleteAll returns
 * 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class MenuCompositionBO
    {
		/// <summary>
		/// Lazily created on the first GetInstance call and reused after that; the public
		/// constructor can still create other instances.
		/// </summary>
		private static MenuCompositionBO _instance;
		public static MenuCompositionBO GetInstance()
		{
			if (MenuCompositionBO._instance == null)
			{
				MenuCompositionBO._instance = new MenuCompositionBO();
			}
			return MenuCompositionBO._instance;
		}
        #region "Constructors"

        public MenuCompositionBO()
        {

        }

        #endregion
        #region CRUD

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
        /// The lookup key is a whole entity rather than an id; the matching row comes back as a new
        /// object from the Db layer.
        /// </summary>
        public MenuCompositionBE DbSelect(MenuCompositionBE menuComposition)
        {
            return Db.MenuCompositionSelect(menuComposition);
        }

        #endregion

        public List<MenuCompositionBE> SelectAll(string menuId)
        {
            try
            {
                DataTable tbMC;
                // The component-item join uses ifnull, so a line whose ItemId has no Items row
                // still counts as not discontinued. The menu join has no ifnull, so a menu with no
                // Items row or a NULL discontinued flag fails the comparison and all its lines are
                // dropped. <<MENUID>> is replaced below, and ordering by MenuId keeps each menu's
                // lines together.
                string sql = @"
						  select
							mc.MenuId,mc.MenuImage,mc.ItemId,mc.LineHeader,mc.LineLevel,mc.LinePosition,mc.ItemPrice,
							mc.ItemDescription,mc.ItemRequired,mc.ItemImage,mc.ItemOrder, mc.LineItems, mc.FamiNZeroPrice  
							FROM MenuComposition mc
							left join Items it on
								mc.itemid = it.keyid 
							left join Items menu on
								mc.menuid = menu.keyid
							where
								ifnull(it.discontinued,0) = 0 and menu.discontinued = 0
								<<MENUID>>
							order by mc.MenuId;
				";

                // A null or empty menuId removes the placeholder, so lines of every menu are
                // returned.
                if (string.IsNullOrEmpty(menuId))
                {
                    sql = sql.Replace("<<MENUID>>", "");
                }
                else
                {
                    // Single quotes are doubled so the id stays inside one SQL string literal. For
                    // example, A'B is written as 'A''B'.
                    sql = sql.Replace("<<MENUID>>", " and mc.MenuId = '" + menuId.Replace("'", "''") + "' ");
                }
                tbMC = Db.CurrentDatabase.GetDataTable(sql);

                List<MenuCompositionBE> lstMC = new List<MenuCompositionBE>();
                if (tbMC != null)
                {
                    for (int i = 0; i < tbMC.Rows.Count; i++)
                    {

                        MenuCompositionBE mc = new MenuCompositionBE();
                        DataRow dr = tbMC.Rows[i];
                        // Each column is copied only when it is not NULL; a NULL column leaves the
                        // entity's default in place.
                        if (!dr.IsNull("MenuId"))
                        {
                            mc.MenuId = dr["MenuId"].ToString();
                        }
                        if (!dr.IsNull("MenuImage"))
                        {
                            mc.MenuImage = dr["MenuImage"].ToString();
                        }
                        if (!dr.IsNull("ItemId"))
                        {
                            mc.ItemId = dr["ItemId"].ToString();
                        }
                        if (!dr.IsNull("LineHeader"))
                        {
                            mc.LineHeader = dr["LineHeader"].ToString();
                        }
                        if (!dr.IsNull("LineLevel"))
                        {
                            mc.LineLevel = Convert.ToInt32(dr["LineLevel"].ToString());
                        }
                        if (!dr.IsNull("LinePosition"))
                        {
                            mc.LinePosition = Convert.ToInt32(dr["LinePosition"].ToString());
                        }
                        if (!dr.IsNull("ItemPrice"))
                        {
                            // The price is read as text and parsed by StringUtils.StringToDecimal,
                            // not converted straight from the column value.
                            mc.ItemPrice = StringUtils.StringToDecimal(dr["ItemPrice"].ToString());
                        }
                        if (!dr.IsNull("ItemDescription"))
                        {
                            mc.ItemDescription = dr["ItemDescription"].ToString();
                        }
                        if (!dr.IsNull("ItemRequired"))
                        {
                            // Any nonzero integer marks the line as required; for example, 2 gives
                            // true. A zero or NULL value never sets the flag, so it keeps its
                            // default.
                            int i_ir = Convert.ToInt32(dr["ItemRequired"].ToString());
                            if (i_ir != 0)
                            {
                                mc.ItemRequired = true;
                            }
                        }
                        if (!dr.IsNull("ItemImage"))
                        {
                            mc.ItemImage = dr["ItemImage"].ToString();
                        }
                        if (!dr.IsNull("ItemOrder"))
                        {
                            mc.ItemOrder = Convert.ToInt32(dr["ItemOrder"].ToString());
                        }
                        if (!dr.IsNull("LineItems"))
                        {
                            mc.LineItems = Convert.ToInt32(dr["LineItems"].ToString());
                        }
                        if (!dr.IsNull("FamiNZeroPrice"))
                        {
                            // This flag goes through DbUtil.GetBoolean instead of the
                            // integer-to-bool test used for ItemRequired.
                            mc.IsFamiNZeroPrice = DbUtil.GetBoolean(dr["FamiNZeroPrice"]);
                        }
                        // IsFamiN is derived, not read: it is true when "FAMI_" appears anywhere
                        // in ItemId. The call has no null check, so a row whose ItemId was NULL
                        // depends on the entity's default. Any exception here goes to the catch
                        // block below, which discards the whole list.
                        mc.IsFamiN = mc.ItemId.Contains("FAMI_");
                        lstMC.Add(mc);
                    }
                    // Both branches return the list, so a null table gives an empty list rather
                    // than null.
                    return lstMC;
                }
                else
                {
                    return lstMC;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // An exception gives null, unlike the empty list for a missing table, so callers
                // must check for both.
                return null;
            }
        }

        public int DeleteAll(string menuId)
        {
            int result;
            try
            {
                // A null menuId becomes an empty string, so the command targets rows whose MenuId
                // is empty. Quotes are doubled as in SelectAll. An exception is logged and gives
                // 0, the same value as a delete that matched no rows.
                result = Db.CurrentDatabase.ExecuteCommand("DELETE FROM MenuComposition WHERE MenuId = '" + (menuId ?? "").Replace("'", "''") + "';");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = 0;
            }
            return result;
        }
    }
}
