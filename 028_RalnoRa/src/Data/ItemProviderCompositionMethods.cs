/*
 * Reads and writes an item's composition, barcode, pizza-configuration, menu, category, attribute
 * and detail rows, all as partial methods of ItemProvider that share its _currentDb connection
 * object. Most reads run one parameterized query, then copy each non-null column into a new
 * entity. A null column leaves the property at its default. The pizza and menu methods take the
 * item's state before and after an edit, and push only the changed description, price or image to
 * dependent tables. The private Save methods all follow the same delete-then-insert order, so each
 * call replaces an item's rows in full rather than merging with what is stored.
 */
using System;
using System.Collections.Generic;
using Npgsql;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data.Common;
using System.Linq;
using RalnoRa.License;
using RalnoRa.Data;


namespace RalnoRa.Data
{
	public partial class ItemProvider : IEntityProvider<ItemBE>
	{

		//Composition
		public ItemCompositionBE SelectItemComposition(string itemKeyId, string itemCompositionKeyId)
		{
			// Looks up one composition line by the pair (parent item, component). It returns null
			// when GetDataRow yields no row.
			string query = @"SELECT
								ItemKeyId,
								CompositionKeyId,
								Description,
								Quantity,
								SyncStamp
							FROM ItemsComposition
							WHERE ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId;";
			try
			{
				DbParameter[] parameters = new DbParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
				parameters[1] = _currentDb.CreateParameter("@p_compositionKeyId", itemCompositionKeyId);
				DataRow rdr = _currentDb.GetDataRow(query, parameters);
				if (rdr != null)
				{
					ItemCompositionBE itemComposition = new ItemCompositionBE();
					if (!rdr.IsNull("ItemKeyId"))
					{
						itemComposition.ItemKeyId = rdr["ItemKeyId"].ToString();
					}
					if (!rdr.IsNull("CompositionKeyId"))
					{
						itemComposition.CompositionKeyId = rdr["CompositionKeyId"].ToString();
					}
					if (!rdr.IsNull("Description"))
					{
						itemComposition.Description = rdr["Description"].ToString();
					}
					if (!rdr.IsNull("Quantity"))
					{
						// Quantity goes through StringUtils.StringToDecimal on the column's string
						// form rather than a direct cast. Any parsing rules for the stored format
						// therefore live in that helper.
						itemComposition.Quantity = StringUtils.StringToDecimal(rdr["Quantity"].ToString());
					}
					if (!rdr.IsNull("SyncStamp"))
					{
						itemComposition.SyncStamp = Convert.ToDateTime(rdr["SyncStamp"].ToString());
					}
					return itemComposition;
				}
				return null;
			}
			catch (Exception e)
			{
				Log.Write(e);
				// The exception is logged here and then rethrown, so callers still see the failure
				// and must handle it themselves.
				throw e;
			}
		}

		/// <summary>
		/// Returns every component line of one parent item, mapped with the same null checks as
		/// SelectItemComposition.
		/// </summary>
		public List<ItemCompositionBE> SelectAllItemComposition(string itemKeyId)
		{
			string query = @"SELECT
								ItemKeyId,
								CompositionKeyId,
								Description,
								Quantity,
								SyncStamp
							FROM ItemsComposition
							WHERE ItemKeyId = @p_itemKeyId;";
			try
			{
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
				DataTable dt = _currentDb.GetDataTable(query, parameters);
				// A null table gives a null result. A query that matches nothing gives an empty
				// list, so callers must handle both cases.
				if (dt != null)
				{
					List<ItemCompositionBE> itemsComposition = new List<ItemCompositionBE>();
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						DataRow rdr = dt.Rows[i];
						if (rdr != null)
						{
							ItemCompositionBE itemComposition = new ItemCompositionBE();
							if (!rdr.IsNull("ItemKeyId"))
							{
								itemComposition.ItemKeyId = rdr["ItemKeyId"].ToString();
							}
							if (!rdr.IsNull("CompositionKeyId"))
							{
								itemComposition.CompositionKeyId = rdr["CompositionKeyId"].ToString();
							}
							if (!rdr.IsNull("Description"))
							{
								itemComposition.Description = rdr["Description"].ToString();
							}
							if (!rdr.IsNull("Quantity"))
							{
								itemComposition.Quantity = StringUtils.StringToDecimal(rdr["Quantity"].ToString());
							}
							if (!rdr.IsNull("SyncStamp"))
							{
								itemComposition.SyncStamp = Convert.ToDateTime(rdr["SyncStamp"].ToString());
							}
							itemsComposition.Add(itemComposition);
						}
					}
					return itemsComposition;
				}
				return null;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// Loads the whole ItemsComposition table with no filter. Any grouping by parent must be
		/// done by the caller through ItemKeyId.
		/// </summary>
		public List<ItemCompositionBE> SelectAllItemComposition()
		{
			string query = @"SELECT
								ItemKeyId,
								CompositionKeyId,
								Description,
								Quantity,
								SyncStamp
							FROM ItemsComposition ;";
			try
			{
				DataTable dt = _currentDb.GetDataTable(query);
				if (dt != null)
				{
					List<ItemCompositionBE> itemsComposition = new List<ItemCompositionBE>();
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						DataRow rdr = dt.Rows[i];
						if (rdr != null)
						{
							ItemCompositionBE itemComposition = new ItemCompositionBE();
							if (!rdr.IsNull("ItemKeyId"))
							{
								itemComposition.ItemKeyId = rdr["ItemKeyId"].ToString();
							}
							if (!rdr.IsNull("CompositionKeyId"))
							{
								itemComposition.CompositionKeyId = rdr["CompositionKeyId"].ToString();
							}
							if (!rdr.IsNull("Description"))
							{
								itemComposition.Description = rdr["Description"].ToString();
							}
							if (!rdr.IsNull("Quantity"))
							{
								itemComposition.Quantity = StringUtils.StringToDecimal(rdr["Quantity"].ToString());
							}
							if (!rdr.IsNull("SyncStamp"))
							{
								itemComposition.SyncStamp = Convert.ToDateTime(rdr["SyncStamp"].ToString());
							}
							itemsComposition.Add(itemComposition);
						}
					}
					return itemsComposition;
				}
				return null;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// Removes every component line of the item. It returns true whether or not any row
		/// matched, and any failure surfaces as an exception instead of false.
		/// </summary>
		public bool DeleteAllItemComposition(string itemKeyId)
		{
			string query = @"Delete from ItemsComposition
                         Where
                               ItemKeyId = @p_itemKeyId;";
			try
			{
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
				_currentDb.ExecuteCommand(query, parameters);
				return true;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// The number is appended to the column name, so number 3 targets column printer3. With no
		/// WHERE clause, every row in Items is set to 1 when toMark is true and to 0 otherwise.
		/// </summary>
		public bool UpdatePrinters(int number, bool toMark)
		{
			string query;
			try
			{
				if (toMark)
				{
					query = " UPDATE Items SET printer" + number + " = 1;";
				}
				else
				{
					query = " UPDATE Items SET printer" + number + " = 0;";
				}
				_currentDb.ExecuteCommand(query);
				return true;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// True when at least one composition row uses KeyId as its component, meaning the item is
		/// part of some other item; the parent side is not checked.
		/// </summary>
		public bool IsFactsheetAttachment(string KeyId)
		{
			string query = @"SELECT *
                  FROM
                      itemscomposition
                  WHERE
                      CompositionKeyId = @p_keyId;";
			try
			{
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_keyId", KeyId);
				DataRow rdr = _currentDb.GetDataRow(query, parameters);
				if (rdr != null)
				{
					return true;
				}
				return false;
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		/// <summary>
		/// An empty barcode is always allowed, while a missing item key with a non-empty barcode is
		/// refused. Otherwise the barcode is allowed unless another item already owns it.
		/// </summary>
		public bool CanOwnBarcode(string itemKeyId, string barcode)
		{
			if (string.IsNullOrEmpty(barcode))
			{
				return true;
			}
			else if (string.IsNullOrEmpty(itemKeyId))
			{
				return false;
			}
			var barcodeOwner = VerifyWichItemHasBarcode(barcode);
			// Keys are compared in upper case, so owner "abc12" and item "ABC12" count as the same
			// item. An empty owner means no item holds the barcode yet.
			if (!string.IsNullOrEmpty(barcodeOwner) && barcodeOwner.ToUpper() != itemKeyId.ToUpper())
			{
				return false;
			}

			return true;
		}
		public string VerifyWichItemHasBarcode(string barcode)
		{
			// Searches both each item's main barcode in Items and its extra barcodes in
			// ItemsBarcodes, so a code held in either place is found.
			string query = @"
					select
						keyid
						from (
					select
						keyid,
						barcode
						from items
					union all
					select
						itemkeyid,
						barcode
						from itemsbarcodes
					) tabx
					where
						tabx.Barcode = @p_barcode;
					";
			IDbDataParameter[] parameters = new IDbDataParameter[1];
			parameters[0] = _currentDb.CreateParameter("@p_barcode", barcode);
			try
			{
				DataTable dtItem = _currentDb.GetDataTable(query, parameters);
				if (dtItem != null && dtItem.Rows.Count > 0)
				{
					// Only the first matching key is returned. If several items share the barcode,
					// which one comes back depends on the database's row order.
					return Convert.ToString(dtItem.Rows[0][0]);
				}

			}
			catch (Exception e)
			{
				// Errors are logged and swallowed here, and the method then returns an empty
				// string, so a failed lookup looks the same as an unused barcode to CanOwnBarcode.
				RalnoRa.Utils.Log.Write(e);
			}
			return string.Empty;
		}

		public bool CanUpdatePizzaItems(ItemBE item)
		{
			IDbDataParameter[] parameters = new IDbDataParameter[1];
			// Counts the item's pizza configuration rows with a positive price; rows priced at
			// zero do not count.
			string query = @"
                select
                    ifnull(count(id),0) as counter
                    from pizzaconfigitem
                    where
                        itemkeyid = @p_itemKeyId and
                        Price > 0;
            ";
			try
			{
				parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", item.KeyId);
				// The parameter is built from _currentDb, but the command runs on
				// Db.CurrentDatabase. Any error is logged and gives false.
				if (System.Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand(query, parameters)) > 0)
				{
					return true;
				}
			}
			catch (Exception e)
			{
				RalnoRa.Utils.Log.Write(e);
			}
			return false;
		}

		/// <summary>
		/// The return value is the number of pizza configuration rows whose price changed. A
		/// description-only change returns 0 even though rows were updated.
		/// </summary>
		public int UpdatePizzaItem(ItemBE currentItem, ItemBE itemBeforeUpdate)
		{
			if (currentItem == null || itemBeforeUpdate == null)
			{
				return 0;
			}

			string query = "";

			// Keeps the copied description in PizzaConfigItem in step with the item's own
			// description.
			if (currentItem.Description != itemBeforeUpdate.Description)
			{
				IDbDataParameter[] parameters = new IDbDataParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_description", currentItem.Description);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
				query = " update PizzaConfigItem set ItemDescription = @p_description where ItemKeyId = @p_keyId;";
				Db.CurrentDatabase.ExecuteCommand(query, parameters);
			}

			// When both prices are positive, each positive configuration price is scaled by
			// new/old. For example, old 10, new 12 and a stored 5.00 gives round(12*5/10,2) =
			// 6.00. Requiring the old price to be positive keeps the divisor away from zero.
			if (itemBeforeUpdate.RetailPrice1 > 0 && currentItem.RetailPrice1 > 0 &&
				itemBeforeUpdate.RetailPrice1 != currentItem.RetailPrice1)
			{
				IDbDataParameter[] parameters = new IDbDataParameter[3];
				string query2 = @"
				update pizzaconfigitem
					set
						price = round(@p_newPrice * price / @p_oldPrice,2)
					where
						ItemKeyId = @p_keyid and
						Price > 0";
				parameters[0] = _currentDb.CreateParameter("@p_newPrice", currentItem.RetailPrice1);
				parameters[1] = _currentDb.CreateParameter("@p_oldPrice", itemBeforeUpdate.RetailPrice1);
				parameters[2] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
				return Db.CurrentDatabase.ExecuteCommand(query2, parameters);
			}
			else if (itemBeforeUpdate.RetailPrice1 != currentItem.RetailPrice1)
			{
				// Reached when the price changed but one side is zero or negative, so scaling is
				// impossible. Every positive configuration price is then set straight to the new
				// price, and a new price of 0 therefore zeroes them all.
				IDbDataParameter[] parameters = new IDbDataParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_newPrice", currentItem.RetailPrice1);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
				return Db.CurrentDatabase.ExecuteCommand("update pizzaconfigitem set price = @p_newPrice where price > 0 and ItemKeyId = @p_keyId;", parameters);
			}
			// The price is unchanged, so no price rows are touched.
			return 0;
		}

		public void UpdateMenuItem(ItemBE currentItem, ItemBE itemBeforeUpdate)
		{
			if (currentItem == null || itemBeforeUpdate == null)
			{
				return;
			}

			string query;

			// For a menu item, the new image is copied to the menu's header rows matched by
			// MenuId.
			if (currentItem.ItemType == Convert.ToInt32(RalnoRa.Utils.ItemType.Menu) && currentItem.Image != itemBeforeUpdate.Image)
			{
				IDbDataParameter[] parameters = new IDbDataParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_image", currentItem.Image);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
				query = " update menucomposition set MenuImage = @p_image where MenuId = @p_keyid;";
				Db.CurrentDatabase.ExecuteCommand(query, parameters);
			}
			else if (currentItem.Image != itemBeforeUpdate.Image)
			{
				// For any other item type, the image is copied to the rows where it appears as a
				// menu entry, matched by ItemId.
				IDbDataParameter[] parameters = new IDbDataParameter[2];
				parameters[0] = _currentDb.CreateParameter("@p_image", currentItem.Image);
				parameters[1] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
				query = " update menucomposition set ItemImage = @p_image where ItemId = @p_keyId;";
				Db.CurrentDatabase.ExecuteCommand(query, parameters);
			}
		}

		/// <summary>
		/// Removes all pizza configuration rows of the item and returns how many were deleted. A
		/// null currentItem throws here, because there is no guard.
		/// </summary>
		public int DeletePizzaItem(ItemBE currentItem)
		{
			IDbDataParameter[] parameters = new IDbDataParameter[1];
			parameters[0] = _currentDb.CreateParameter("@p_keyId", currentItem.KeyId);
			string query = " delete from PizzaConfigItem where ItemKeyId = @p_keyId";
			return Db.CurrentDatabase.ExecuteCommand(query, parameters);
		}

		public List<RalnoRa.Entities.ItemShortInfo> GetLatestItemInfoForEntity(RalnoRa.Entities.EDocumentType docType, string itemKeyId, string entityKeyId, int MaxRecords = 5)
		{
			// Placeholder {0} adds the entity filter only when entityKeyId is non-empty, {1} is
			// the row limit and {2} is the numeric document type. With MaxRecords 5 the newest
			// five lines by CloseDate come back.
			var query = string.Format(@"
				SELECT
					db.DocumentTypeId,
					db.SerieId,
					db.Number,
					db.ItemKeyId,
					db.ItemDescription,
					DATE(db.CloseDate) AS CloseDate,
					db.RetailPrice,
					db.NetPrice,
                    db.Discount,
                    db.DiscountPercent1,
                    db.DiscountPercent2,
                    db.DiscountPercent3
				FROM DocumentsBodys as db INNER JOIN XConfigDocumentsTypes as xcdt ON db.DocumentTypeId = xcdt.id
				WHERE
					db.ItemKeyId = @p_itemKeyId{0} 
                    AND xcdt.DocumentType = {2}
				ORDER BY db.CloseDate DESC
				LIMIT {1};", !string.IsNullOrEmpty(entityKeyId) ? " AND db.EntityKeyId = @p_entityKeyId " : string.Empty, MaxRecords.ToString(), (int)docType);

			// Both parameters are always created; the entity parameter is referenced only when the
			// {0} clause was inserted.
			DbParameter[] parameters = new DbParameter[2];
			parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemKeyId);
			parameters[1] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);

			var list = new List<RalnoRa.Entities.ItemShortInfo>();
			// This read has no try/catch, so database errors reach the caller unlogged. A null
			// table still yields an empty list, never null.
			DataTable dt = _currentDb.GetDataTable(query, parameters);
			if (dt != null)
			{
				RalnoRa.Entities.ItemShortInfo item;
				foreach (DataRow row in dt.Rows)
				{
					item = new RalnoRa.Entities.ItemShortInfo();
					if (!row.IsNull("ItemKeyId"))
					{
						item.KeyId = row["ItemKeyId"].ToString();
					}
					if (!row.IsNull("ItemDescription"))
					{
						item.Description = row["ItemDescription"].ToString();
					}
					if (!row.IsNull("DocumentTypeId"))
					{
						item.DocTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
					}
					if (!row.IsNull("SerieId"))
					{
						item.SerieId = Convert.ToInt32(row["SerieId"].ToString());
					}
					if (!row.IsNull("Number"))
					{
						item.Number = Convert.ToInt32(row["Number"].ToString());
					}
					if (!row.IsNull("CloseDate"))
					{
						item.LastSaleDate = Convert.ToDateTime(row["CloseDate"].ToString());
					}
					if (!row.IsNull("RetailPrice"))
					{
						item.RetailPrice = Convert.ToDecimal(row["RetailPrice"].ToString());
					}
					if (!row.IsNull("NetPrice"))
					{
						item.NetPrice = Convert.ToDecimal(row["NetPrice"].ToString());
					}
					if (!row.IsNull("Discount"))
					{
						// Discount goes through StringUtils.StringToDecimal, while the three
						// percentage discounts use Convert.ToDecimal.
						item.Discount = RalnoRa.Utils.StringUtils.StringToDecimal(row["Discount"].ToString());
					}
					if (!row.IsNull("DiscountPercent1"))
					{
						item.Discount1 = Convert.ToDecimal(row["DiscountPercent1"].ToString());
					}
					if (!row.IsNull("DiscountPercent2"))
					{
						item.Discount2 = Convert.ToDecimal(row["DiscountPercent2"].ToString());
					}
					if (!row.IsNull("DiscountPercent3"))
					{
						item.Discount3 = Convert.ToDecimal(row["DiscountPercent3"].ToString());
					}
					list.Add(item);
				}
			}
			return list;
		}

		private void SaveItemCategories(string ItemKeyId, Dictionary<int, ItemCategories> itemCategories)
		{
			// Existing links are deleted even when the new dictionary is null or empty, so passing
			// nothing clears the item's categories.
			DeleteItemCategories(ItemKeyId);
			if (itemCategories != null && itemCategories.Count > 0)
			{
				string query = "";
				// Two parameters per category are bundled into one batched INSERT command that
				// runs once.
				DbParameter[] parameters = new DbParameter[2 * itemCategories.Count];

				try
				{
					for (int i = 0; i < itemCategories.Count; i++)
					{
						ItemCategories itemCategory = itemCategories.ElementAt(i).Value;
						query += string.Format("INSERT INTO ItemCategoriesReference (ItemKeyId, ItemCategoriesId) VALUES (@p_itemKeyId{0}, @p_ItemCategorieId{0});", i);
						// Slot i+i holds the item key and slot i+i+1 the category id, so for i = 1
						// they land in slots 2 and 3. Each name carries the suffix i to keep it
						// unique in the batch.
						parameters[i + i] = _currentDb.CreateParameter("@p_itemKeyId" + i, ItemKeyId);
						parameters[i + i + 1] = _currentDb.CreateParameter("@p_ItemCategorieId" + i, itemCategory.Id);
					}
					if (!string.IsNullOrEmpty(query))
					{
						_currentDb.ExecuteCommand(query, parameters);
					}
				}
				catch (Exception e)
				{
					Log.Write(e);
					throw e;
				}
			}
		}

		private int DeleteItemCategories(string ItemKeyId)
		{
			string query = "DELETE FROM ItemCategoriesReference WHERE ItemKeyId = @p_ItemkeyId;";
			try
			{
				DbParameter[] parameters = new DbParameter[1];
				parameters[0] = _currentDb.CreateParameter("@p_ItemkeyId", ItemKeyId);
				return _currentDb.ExecuteCommand(query, parameters);
			}
			catch (Exception e)
			{
				Log.Write(e);
				throw e;
			}
		}

		private void SaveAttributeInfo(ItemBE item)
		{
			// Replaces the attribute-value mapping first and the attribute prices second;
			// item.AttributeInfo and its price info must not be null.
			SaveAttributeMapping(item.KeyId, item.AttributeInfo.Attributes);
			SaveItemAttributePrices(item.KeyId, item.AttributeInfo.AttributePriceInfo.Prices);
		}

		private void SaveItemAttributePrices(string itemKeyId, List<ItemAttributePrices> prices)
		{
			var provider = new RalnoRa.Data.Providers.ItemAttributePricesProvider(_currentDb);
			// New prices are written only when the delete reports success. Otherwise the old rows
			// stay as they were.
			if (provider.DeleteForItem(itemKeyId))
			{
				provider.SaveForItem(itemKeyId, prices);
			}
		}

		private void SaveAttributeMapping(string itemKeyId, List<ItemAttribute> itemAttributes)
		{
			var provider = new RalnoRa.Data.Providers.ItemAttributeMappingProvider(_currentDb);
			if (provider.DeleteForItem(itemKeyId))
			{
				var attributeMapping = new List<ItemAttributeMapping>();
				// Each attribute yields one mapping row per value, carrying the attribute's
				// StockControl and AskPrice flags along with the value's order.
				foreach (var attribute in itemAttributes)
				{
					foreach (var value in attribute.Values)
					{
						var newAttrMapping = new ItemAttributeMapping();
						newAttrMapping.ItemKeyId = itemKeyId;
						newAttrMapping.AttributeId = attribute.Id;
						newAttrMapping.AttributeValueId = value.Id;
						newAttrMapping.StockControl = attribute.StockControl;
						newAttrMapping.AskPrice = attribute.AskPrice;
						newAttrMapping.ValueOrder = value.Order;
						attributeMapping.Add(newAttrMapping);
					}
				}
				provider.SaveList(attributeMapping);
			}
		}

		private void SaveItemCompositeDetails(string ItemKeyId, List<CompositeDetail> itemDetails)
		{
			var provider = new RalnoRa.Data.Providers.CompositeDetailProvider(_currentDb);

			if (provider.Delete(ItemKeyId))
			{
				// Ids are handed out in sequence from the provider's next free id. With 40 free
				// and three details, they get 40, 41 and 42.
				int nextId = provider.GetNextFreeId();
				foreach (var it in itemDetails)
				{
					// The caller's detail objects are modified in place, so they keep the new ids
					// after saving.
					it.Id = nextId;
					nextId++;
					provider.Save(it, true);
				}
			}
		}

		private void SaveItemContractDetails(string keyId, List<ItemContractDetail> itemDetails)
		{
			var provider = new RalnoRa.Data.Providers.ItemContractDetailProvider(_currentDb);
			// As with the other saves, details are rewritten only after a successful delete of the
			// item's old rows.
			if (provider.Delete(keyId))
			{
				foreach (var item in itemDetails)
				{
					provider.Save(item, true);
				}
			}
		}

		/// <summary>
		/// Reads go through providers built with their parameterless constructor, unlike the Save
		/// methods, which pass _currentDb.
		/// </summary>
		private List<CompositeDetail> LoadItemCompositeDetails(string keyId)
		{
			RalnoRa.Data.Providers.CompositeDetailProvider _provider = new RalnoRa.Data.Providers.CompositeDetailProvider();
			return _provider.GetAll(keyId);
		}

		private List<ItemContractDetail> LoadItemContractDetails(string ItemKeyId)
		{
			var _provider = new RalnoRa.Data.Providers.ItemContractDetailProvider();
			return _provider.GetAll(ItemKeyId);
		}
	}
}
