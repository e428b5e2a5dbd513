/*
 * Reads and writes product barcode rows in the ItemsBarcodes table as part of the MySqlDA partial
 * class. Each method builds a SQL string and a MySqlParameter array. It then passes both to the
 * class's shared ExecuteCommand, GetDataRow or GetDataTable helpers and copies result columns onto
 * ItemBarcodeBE objects. Any exception is written with Log.Write and thrown again, so callers
 * still see the failure. Insert and update stamp SyncStamp with the local clock at the moment of
 * the call and ignore the entity's own SyncStamp.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

	  /// <summary>
	  /// Inserta código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a insertar</param>
	  public int ItemBarcodeInsert(ItemBarcodeBE itemBarcode)
	  {
		  MySqlParameter[] pars = new MySqlParameter[8];
		  // Placeholders are bound by name, not by their position in pars, so the order of the
		  // array does not have to follow the column list.
		  string SQL = "Insert into ItemsBarcodes(" +
				  "ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp" +
				  ")values(" +
				  "@p_itemKeyId, @p_barcode, @p_barcodeType, @p_description, @p_quantity, @p_retailPrice, @p_syncStamp" +
				  " );";
		  int retVal;
		  try
		  {
			  pars[0] = new MySqlParameter("@p_id", itemBarcode.id);
			  pars[1] = new MySqlParameter("@p_barcode", itemBarcode.Barcode);
			  pars[2] = new MySqlParameter("@p_barcodeType", itemBarcode.BarcodeType);
			  pars[3] = new MySqlParameter("@p_description", itemBarcode.Description);
			  pars[4] = new MySqlParameter("@p_quantity", itemBarcode.Quantity);
			  pars[5] = new MySqlParameter("@p_retailPrice", itemBarcode.RetailPrice);
			  pars[6] = new MySqlParameter("@p_itemKeyId", itemBarcode.ItemKeyId);
			  // SyncStamp comes from DateTime.Now in local time, so any value the caller put in
			  // itemBarcode.SyncStamp is discarded.
			  pars[7] = new MySqlParameter("@p_syncStamp", System.DateTime.Now);

			  // The method returns whatever ExecuteCommand returns, unchanged.
			  retVal = ExecuteCommand(SQL, pars);
		  }
		  catch (Exception ex)
		  {
			  // The exception is logged before being thrown again, so it is recorded even if a
			  // caller later swallows it.
			  Log.Write(ex);
			  throw ex;
		  }
		  return retVal;
	  }

	  /// <summary>
	  /// Actualiza código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a actualizar</param>
	  public int ItemBarcodeUpdate(ItemBarcodeBE itemBarcode)
	  {
		  MySqlParameter[] pars = new MySqlParameter[8];
		  // The row is found by id alone, and every other column is overwritten from the entity,
		  // so a field the caller left unset is written with whatever value the object holds.
		  string SQL = "Update ItemsBarcodes " +
						  " Set " +
						  "     ItemKeyId = @p_itemKeyId, Barcode = @p_barcode, BarcodeType = @p_barcodeType, Description = @p_description, Quantity = @p_quantity" +
						  "     , RetailPrice = @p_retailPrice, SyncStamp = @p_syncStamp" +
						  "  Where " +
						  "     id = @p_id;";
		  int retVal;
		  try
		  {
			  pars[0] = new MySqlParameter("@p_id", itemBarcode.id);
			  pars[1] = new MySqlParameter("@p_barcode", itemBarcode.Barcode);
			  pars[2] = new MySqlParameter("@p_barcodeType", itemBarcode.BarcodeType);
			  pars[3] = new MySqlParameter("@p_description", itemBarcode.Description);
			  pars[4] = new MySqlParameter("@p_quantity", itemBarcode.Quantity);
			  pars[5] = new MySqlParameter("@p_retailPrice", itemBarcode.RetailPrice);
			  // ItemKeyId is trimmed and uppercased before it is stored, so " ab12 " is saved as
			  // "AB12". A null ItemKeyId raises NullReferenceException here, which the catch logs
			  // and throws again.
			  pars[6] = new MySqlParameter("@p_itemKeyId", itemBarcode.ItemKeyId.Trim().ToUpper());
			  pars[7] = new MySqlParameter("@p_syncStamp", System.DateTime.Now);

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
	  /// Elimina código de barras del producto
	  /// </summary>
	  /// <param name="itemBarcode">entidad a eliminar</param>
	  public int ItemBarcodeDelete(ItemBarcodeBE itemBarcode)
	  {
		  MySqlParameter[] pars = new MySqlParameter[1];
		  string SQL = "Delete from ItemsBarcodes" +
						  "  Where" +
						  "     id = @p_id;";
		  int retVal;
		  try
		  {
			  // Only the entity's id matters for the delete, and all other fields are ignored.
			  pars[0] = new MySqlParameter("@p_id", itemBarcode.id);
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
	  /// Busca código de barras de producto
	  /// </summary>
	  /// <param name="itemBarcodeId">id del código de barras a buscar</param>
	  public ItemBarcodeBE ItemBarcodeSelect(int itemBarcodeId)
	  {
		  DataRow dr;
		  MySqlParameter[] pars = new MySqlParameter[1];
		  ItemBarcodeBE itemBarcode;
		  string SQL = "Select " +
						  "     id, ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp " +
						  "From ItemsBarcodes" +
						  "  Where" +
						  "     id = @p_id;";

		  try
		  {
			  pars[0] = new MySqlParameter("@p_id", itemBarcodeId);
			  // A null row from GetDataRow is treated as "not found" and makes this method return
			  // null.
			  dr = GetDataRow(SQL, pars);

			  if (dr != null)
			  {
				  itemBarcode = new ItemBarcodeBE();
				  // Each column is copied only when it is not DBNull, so null columns leave the
				  // defaults of a new ItemBarcodeBE. Values go through their string form first and
				  // are then parsed.
				  if (!dr.IsNull("id")) itemBarcode.id = Convert.ToInt32(dr["id"].ToString());
				  // ItemKeyId is uppercased on read, which matches the normalization applied in
				  // ItemBarcodeUpdate.
				  if (!dr.IsNull("ItemKeyId")) itemBarcode.ItemKeyId = dr["ItemKeyId"].ToString().ToUpper();
				  if (!dr.IsNull("Barcode")) itemBarcode.Barcode = dr["Barcode"].ToString();
				  if (!dr.IsNull("BarcodeType")) itemBarcode.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				  if (!dr.IsNull("Description")) itemBarcode.Description = dr["Description"].ToString();
				  if (!dr.IsNull("Quantity")) itemBarcode.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				  if (!dr.IsNull("RetailPrice")) itemBarcode.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());
				  // A null SyncStamp is replaced with the current local time, so this overload
				  // always returns a timestamp. Convert.ToDateTime parses the string using the
				  // current culture.
				  if (!dr.IsNull("SyncStamp")) itemBarcode.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString()); else itemBarcode.SyncStamp = DateTime.Now;

				  return itemBarcode;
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
	  /// Busca código de barras de producto por código de barras y por id de producto
	  /// </summary>
	  /// <param name="itemKeyId">id del producto</param>
	  /// <param name="barcode">código de barras a buscar</param>
	  public ItemBarcodeBE ItemBarcodeSelect(string itemKeyId, string barcode)
	  {
		  DataRow dr;
		  MySqlParameter[] pars = new MySqlParameter[2];
		  ItemBarcodeBE itemBarcode;
		  // Both the barcode and the product key must match. itemKeyId is passed as given, without
		  // the trimming and uppercasing that ItemBarcodeUpdate applies.
		  string SQL = "Select " +
						  "     Id,ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice, SyncStamp " +
						  " From ItemsBarcodes" +
						  "  Where" +
						  "     Barcode = @p_barcode and ItemKeyId = @p_itemKeyId ;";

		  try
		  {
			  pars[0] = new MySqlParameter("@p_barcode", barcode);
			  pars[1] = new MySqlParameter("@p_itemKeyId", itemKeyId);

			  dr = GetDataRow(SQL, pars);

			  if (dr != null)
			  {
				  itemBarcode = new ItemBarcodeBE();
				  // The SQL selects "Id" but the code reads "id"; this works because the DataRow
				  // column lookup falls back to a case-insensitive match.
				  if (!dr.IsNull("id")) itemBarcode.id = Convert.ToInt32(dr["id"].ToString());
				  if (!dr.IsNull("ItemKeyId")) itemBarcode.ItemKeyId = dr["ItemKeyId"].ToString().ToUpper();
				  if (!dr.IsNull("Barcode")) itemBarcode.Barcode = dr["Barcode"].ToString();
				  if (!dr.IsNull("BarcodeType")) itemBarcode.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				  if (!dr.IsNull("Description")) itemBarcode.Description = dr["Description"].ToString();
				  if (!dr.IsNull("Quantity")) itemBarcode.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				  if (!dr.IsNull("RetailPrice")) itemBarcode.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());
				  // Unlike the overload that searches by id, a null SyncStamp is left at the
				  // entity default here.
				  if (!dr.IsNull("SyncStamp")) itemBarcode.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

				  return itemBarcode;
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
	  /// Recupera todos los códigos de barras de un producto
	  /// </summary>
	  public List<ItemBarcodeBE> ItemBarcodeSelectAll(string itemKeyId)
	  {
		  DataTable dt;
		  ItemBarcodeBE itemBarcode;
		  MySqlParameter[] pars = new MySqlParameter[1];
		  List<ItemBarcodeBE> itemsBarcodesList = new List<ItemBarcodeBE>();
		  // SyncStamp is not selected, so every entity in the returned list keeps its default
		  // SyncStamp.
		  string SQL = "Select " +
						  "     Id, ItemKeyId, Barcode, BarcodeType, Description, Quantity, RetailPrice" +
						  " From ItemsBarcodes" +
						  "  Where" +
						  "     itemKeyId = @p_itemKeyId;";

		  try
		  {
			  pars[0] = new MySqlParameter("@p_itemKeyId", itemKeyId);
			  dt = GetDataTable(SQL, pars);

			  if (dt != null)
			  {
				  // There are no DBNull checks in this loop. A null Id or BarcodeType becomes ""
				  // through ToString, and Convert.ToInt32("") throws a FormatException, which is
				  // logged and thrown again.
				  for (int i = 0; i < dt.Rows.Count; i++)
				  {
					  itemBarcode = new ItemBarcodeBE();
					  itemBarcode.id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					  // ItemKeyId is copied as stored, with no uppercasing as in the single-row
					  // selects.
					  itemBarcode.ItemKeyId = dt.Rows[i]["ItemKeyId"].ToString();
					  itemBarcode.Barcode = dt.Rows[i]["Barcode"].ToString();
					  itemBarcode.BarcodeType = Convert.ToInt32(dt.Rows[i]["BarcodeType"].ToString());
					  itemBarcode.Description = dt.Rows[i]["Description"].ToString();
					  itemBarcode.Quantity = StringUtils.StringToDecimal(dt.Rows[i]["Quantity"].ToString());
					  itemBarcode.RetailPrice = StringUtils.StringToDecimal(dt.Rows[i]["RetailPrice"].ToString());

					  itemsBarcodesList.Add(itemBarcode);
				  }
				  // A product with no barcodes yields an empty list; null comes back only when
				  // GetDataTable itself returns null.
				  return itemsBarcodesList;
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


    }
}
