/*
 * Stores and reads MenuComposition rows, each keyed by the pair MenuId and ItemId, which place an
 * item within a menu together with its line layout, price, description, images and flags. Insert,
 * update, delete and select build parameterized SQL and go through the shared ExecuteCommand and
 * GetDataRow helpers, logging and rethrowing any exception. The copy method duplicates every row
 * of one menu under a new menu id in a single INSERT ... SELECT and returns false on error instead
 * of throwing. ItemRequired is written as 1 or 0 and read back as nonzero meaning true, while
 * FamiNZeroPrice is read through DbUtil.GetBoolean.
 */
using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

		/// <summary>
		/// inserta una composición a la base de datos
		/// </summary>
		/// <param name="menuComposition">composicion a insertar</param>
		public int MenuCompositionInsert(MenuCompositionBE menuComposition)
		{
			// Thirteen parameters, one for each inserted column, bound by name.
			MySqlParameter[] pars = new MySqlParameter[13];
			string SQL = "Insert into MenuComposition(" +
					" MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription, ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice " +
					")values(" +
					" @p_menuId, @p_itemId, @p_lineHeader, @p_lineLevel, @p_linePosition, @p_itemPrice, @p_itemDescription, @p_itemRequired, @p_itemImage, @p_menuImage, @p_itemOrder, @p_lineItems, @p_famiNZeroPrice" +
					" );";
			int retVal;
			try
			{
				pars[0] = new MySqlParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new MySqlParameter("@p_itemId", menuComposition.ItemId);
				pars[2] = new MySqlParameter("@p_lineHeader", menuComposition.LineHeader);
				pars[3] = new MySqlParameter("@p_lineLevel", menuComposition.LineLevel);
				pars[4] = new MySqlParameter("@p_linePosition", menuComposition.LinePosition);
				pars[5] = new MySqlParameter("@p_itemPrice", menuComposition.ItemPrice);
				pars[6] = new MySqlParameter("@p_itemDescription", menuComposition.ItemDescription);
				// The bool is stored as an integer, and the select turns any nonzero value back
				// into true.
				pars[7] = new MySqlParameter("@p_itemRequired", (menuComposition.ItemRequired ? 1 : 0));
				pars[8] = new MySqlParameter("@p_itemImage", menuComposition.ItemImage);
				pars[9] = new MySqlParameter("@p_menuImage", menuComposition.MenuImage);
				pars[10] = new MySqlParameter("@p_itemOrder", menuComposition.ItemOrder);
				pars[11] = new MySqlParameter("@p_lineItems", menuComposition.LineItems);
				// IsFamiNZeroPrice is passed as the bool itself, unlike ItemRequired, which is
				// converted to 1/0 by hand.
				pars[12] = new MySqlParameter("@p_famiNZeroPrice", menuComposition.IsFamiNZeroPrice);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}

		/// <summary>
		/// actualiza una composición en la base de datos
		/// </summary>
		/// <param name="menuComposition">menú a actualizar</param>
		public int MenuCompositionUpdate(MenuCompositionBE menuComposition)
		{
			MySqlParameter[] pars = new MySqlParameter[13];
			// MenuId and ItemId appear only in the WHERE clause, so an update cannot move a
			// composition to another menu or item; that takes a delete followed by an insert.
			string SQL = "Update MenuComposition " +
						" Set " +
						"     LineHeader = @p_lineHeader, LineLevel = @p_lineLevel, LinePosition = @p_linePosition, " +
						"     ItemPrice = @p_itemPrice, ItemDescription = @p_itemDescription" +
						"     , ItemRequired = @p_itemRequired, ItemImage = @p_itemImage, MenuImage = @p_menuImage, " +
						"     ItemOrder = @p_itemOrder, LineItems = @p_lineItems" +
						"     , FamiNZeroPrice = @p_famiNZeroPrice" +
						"  Where " +
						"     MenuId = @p_menuId AND " +
						"     ItemId = @p_itemId;";
			int retVal;
			try
			{
				// These two values are the key that identifies the row; the other eleven are
				// written over its columns.
				pars[0] = new MySqlParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new MySqlParameter("@p_itemId", menuComposition.ItemId);
				pars[2] = new MySqlParameter("@p_lineHeader", menuComposition.LineHeader);
				pars[3] = new MySqlParameter("@p_lineLevel", menuComposition.LineLevel);
				pars[4] = new MySqlParameter("@p_linePosition", menuComposition.LinePosition);
				pars[5] = new MySqlParameter("@p_itemPrice", menuComposition.ItemPrice);
				pars[6] = new MySqlParameter("@p_itemDescription", menuComposition.ItemDescription);
				pars[7] = new MySqlParameter("@p_itemRequired", (menuComposition.ItemRequired ? 1 : 0));
				pars[8] = new MySqlParameter("@p_itemImage", menuComposition.ItemImage);
				pars[9] = new MySqlParameter("@p_menuImage", menuComposition.MenuImage);
				pars[10] = new MySqlParameter("@p_itemOrder", menuComposition.ItemOrder);
				pars[11] = new MySqlParameter("@p_lineItems", menuComposition.LineItems);
				pars[12] = new MySqlParameter("@p_famiNZeroPrice", menuComposition.IsFamiNZeroPrice);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}

		/// <summary>
		/// elimina una composición de un menú en la base de datos
		/// </summary>
		/// <param name="menuComposition">composición a eliminar</param>
		public int MenuCompositionDelete(MenuCompositionBE menuComposition)
		{
			MySqlParameter[] pars = new MySqlParameter[2];
			// Only rows matching both MenuId and ItemId are removed, and the other fields of the
			// entity are ignored.
			string SQL = "Delete from MenuComposition" +
						"  Where" +
						"     MenuId = @p_menuId AND" +
						"     ItemId = @p_itemId;";
			int retVal;
			try
			{
				pars[0] = new MySqlParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new MySqlParameter("@p_itemId", menuComposition.ItemId);

				retVal = ExecuteCommand(SQL, pars);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
			return retVal;
		}


		/// <summary>
		/// busca una composición de menú
		/// </summary>
		/// <param name="menuComposition">composición a buscar</param>
		public MenuCompositionBE MenuCompositionSelect(MenuCompositionBE menuComposition)
		{
			DataRow dr;
			MySqlParameter[] pars = new MySqlParameter[2];

			// cast(ifnull(FamiNZeroPrice,0) as signed) makes the column a non-null integer, with
			// NULL in the table arriving as 0, so the read below needs no IsNull check.
			string SQL = "Select " +
						"     MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription, " +
						"     ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, cast(ifnull(FamiNZeroPrice,0) as signed) as FamiNZeroPrice " + 
						" From MenuComposition" +
						"  Where" +
						"     MenuId = @p_menuId AND" +
						"     ItemId = @p_itemId;";

			try
			{
				pars[0] = new MySqlParameter("@p_menuId", menuComposition.MenuId);
				pars[1] = new MySqlParameter("@p_itemId", menuComposition.ItemId);
				dr = GetDataRow(SQL, pars);

				if (dr != null)
				{
					// The parameter is reassigned to a fresh object, so the caller's instance,
					// which only supplied the key, is left unchanged.
					menuComposition = new MenuCompositionBE();
					if (!dr.IsNull("MenuId")) menuComposition.MenuId = dr["MenuId"].ToString();
					if (!dr.IsNull("ItemId")) menuComposition.ItemId = dr["ItemId"].ToString();
					if (!dr.IsNull("LineHeader")) menuComposition.LineHeader = dr["LineHeader"].ToString();
					if (!dr.IsNull("LineLevel")) menuComposition.LineLevel = Convert.ToInt32(dr["LineLevel"].ToString());
					if (!dr.IsNull("LinePosition")) menuComposition.LinePosition = Convert.ToInt32(dr["LinePosition"].ToString());
					if (!dr.IsNull("ItemPrice")) menuComposition.ItemPrice = StringUtils.StringToDecimal(dr["ItemPrice"].ToString());
					if (!dr.IsNull("ItemDescription")) menuComposition.ItemDescription = dr["ItemDescription"].ToString();
					// ItemRequired becomes true only for a nonzero value, such as "2"; a 0 or a
					// NULL leaves the default of the new object.
					if (!dr.IsNull("ItemRequired"))
					{
						int iReq = Convert.ToInt32(dr["ItemRequired"].ToString());
						if (iReq != 0) menuComposition.ItemRequired = true;
					}
					if (!dr.IsNull("ItemImage")) menuComposition.ItemImage = dr["ItemImage"].ToString();
					if (!dr.IsNull("MenuImage")) menuComposition.MenuImage = dr["MenuImage"].ToString();
					if (!dr.IsNull("ItemOrder")) menuComposition.ItemOrder = Convert.ToInt32(dr["ItemOrder"].ToString());
					if (!dr.IsNull("LineItems")) menuComposition.LineItems = Convert.ToInt32(dr["LineItems"].ToString());
					menuComposition.IsFamiNZeroPrice = DbUtil.GetBoolean(dr["FamiNZeroPrice"]);
					return menuComposition;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Copia la composición de un menú a otro.
		/// </summary>
		/// <param name="fromKeyId">menu a copiar</param>
		/// <param name="toKeyId">menú donde se copia</param>
		/// <returns>si la copia se realiza o no</returns>
		public bool MenuCompositionCopy(string fromKeyId, string toKeyId)
		{
			MySqlParameter[] pars = new MySqlParameter[2];
			// INSERT ... SELECT copies every row of the source menu in one statement, replacing
			// only MenuId and keeping ItemId and all other columns. A source menu with no rows
			// inserts nothing.
			string SQL = @"
					insert into MenuComposition(
						MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice)
					select 
						@p_toKeyId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice
						from MenuComposition 
					where MenuId = @p_fromKeyId;";

			// The parameters are built outside the try block, so nothing in their setup is logged
			// or turned into false.
			pars[0] = new MySqlParameter("@p_fromKeyid", fromKeyId);
			pars[1] = new MySqlParameter("@p_toKeyId", toKeyId);

			try
			{
				// The result of ExecuteCommand is ignored, so true means only that no exception
				// occurred, not that rows were copied; copying an empty menu also returns true.
				ExecuteCommand(SQL, pars);
				return true;
			}
			catch (Exception ex)
			{
				// Unlike the other methods, a failure is logged and reported as false instead of
				// being thrown.
				Log.Write(ex);
				return false;
			}
		}
    }
}
