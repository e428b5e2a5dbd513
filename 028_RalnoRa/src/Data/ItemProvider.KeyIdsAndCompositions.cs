/*
 * Reads and writes item data through _currentDb with named parameters: checks whether an item key
 * is still referenced, suggests the next item key, updates prices, selects keys by criteria,
 * copies menus, compositions and complements between items, stores favourites, validates an
 * inventory import, turns on stock control, and keeps eco taxes (Items rows with ItemType 15) and
 * item composition lines. Several methods also read or update the shared GlobalVars caches, so
 * loaded items stay in step with the database. The three transaction methods let a caller group
 * several of these commands. Error handling differs by method: most log and return a fallback
 * value, while a few log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Entities.CommonStructures;
using System.Data.Common;

namespace RalnoRa.Data
{
	public partial class ItemProvider : IEntityProvider<ItemBE>
	{

		#region IEntityProvider<ItemBE> Members

		/// <summary>
		/// Probes five document-line tables in turn with the same parameter array and returns true
		/// at the first table that holds a line for the key. Later tables are queried only while
		/// nothing has been found, and false means none of the five holds the key.
		/// </summary>
		public bool ItemInUse(string keyId)
		{
			DbParameter[] parameters = new DbParameter[1];

			parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", keyId);

			// string.Format fills the {0} slot with one of the fixed table names below, while the
			// key stays a bound parameter; Limit 1 ends each probe at the first match.
			string commandText = "Select 1 from {0} where ItemKeyId=@p_itemKeyId Limit 1;";

			try
			{
				DataRow dr = null;

				dr = _currentDb.GetDataRow(string.Format(commandText, "DocumentsBodys"), parameters);
				if (dr != null)
				{
					return true;
				}

				dr = null;

				dr = _currentDb.GetDataRow(string.Format(commandText, "DocumentsBodysSub"), parameters);
				if (dr != null)
				{
					return true;
				}

				dr = null;

				dr = _currentDb.GetDataRow(string.Format(commandText, "DocumentsBodysDeleted"), parameters);
				if (dr != null)
				{
					return true;
				}

				dr = null;

				dr = _currentDb.GetDataRow(string.Format(commandText, "DocBodysManual"), parameters);
				if (dr != null)
				{
					return true;
				}

				dr = null;

				dr = _currentDb.GetDataRow(string.Format(commandText, "TmpDocumentsTables"), parameters);
				if (dr != null)
				{
					return true;
				}

				return false;
			}
			catch (Exception e)
			{
				// A failure on any one table ends the probing at once, even if a later table could
				// have been read.
				Log.Write(e);
				//assume que es usado para nao apagar
				return true;
			}
		}

		/// <summary>
		/// Follows the same pattern as ItemInUse for one table: true when any ItemSerialNumber row
		/// pairs this key with the given serial-number type, and also true on any error.
		/// </summary>
		public bool ItemSerialNumberInUse(string keyId, int serialNumberTypeId)
		{
			DbParameter[] parameters = new DbParameter[2];

			parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", keyId);
			parameters[1] = _currentDb.CreateParameter("@p_serialNumberTypeId", serialNumberTypeId);

			string commandText = "Select 1 from ItemSerialNumber WHERE ItemKeyId = @p_itemKeyId AND SerialNumberType = @p_serialNumberTypeId Limit 1;";

			try
			{
				DataRow dr = _currentDb.GetDataRow(commandText, parameters);
				if (dr != null) { return true; }
				
				return false;
			}
			catch (Exception e)
			{
				Log.Write(e);
				//assume que es usado para nao apagar
				return true;
			}
		}

		/// <summary>
		/// Follows the same pattern for ItemBatch, matching the key together with the batch type;
		/// an error also reports the batch as in use.
		/// </summary>
		public bool ItemBatchInUse(string keyId, int batchTypeId)
		{
			DbParameter[] parameters = new DbParameter[2];

			parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", keyId);
			parameters[1] = _currentDb.CreateParameter("@p_batchTypeId", batchTypeId);

			string commandText = "Select 1 from ItemBatch WHERE ItemKeyId = @p_itemKeyId AND BatchTypeId = @p_batchTypeId Limit 1;";

			try
			{
				DataRow dr = _currentDb.GetDataRow(commandText, parameters);
				if (dr != null) { return true; }
				
				return false;
			}
			catch (Exception e)
			{
				Log.Write(e);
				//assume que es usado para nao apagar
				return true;
			}
		}

		public string GetNewSugestedKeyId()
		{
            DataRow dr;
            DbParameter[] parameters = null;
            // Without a prefix, the suggestion is the highest numeric KeyId plus one, and values
            // from 9000 to 9199 are left out of that maximum.
            string commandText =
	            @"select " +
                @"	max(" + DbUtil.CastToInt(_currentDb.DbType, "KeyId", 0) + @") + 1 as newKeyId" +
                @"	from Items" +
                @"	where " +
                @"		" + DbUtil.CastToInt(_currentDb.DbType, "KeyId", 0) + @" < 9000 or " +
	            @"		" + DbUtil.CastToInt(_currentDb.DbType, "KeyId", 0) + @" >= 9200;";

            // A non-blank ItemsPrefix replaces the query. Only keys starting with the prefix
            // count; the prefix is stripped, the rest is read as a number, and the prefix is put
            // back in front of the maximum plus one. With prefix "A" and keys "A7" and "A40", the
            // result is "A41".
            if (IniFile.ItemsPrefix.Trim() != "")
            {
                parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_prefix", IniFile.ItemsPrefix.Trim());

                // The two branches differ in concatenation and cast syntax. When no key starts
                // with the prefix, the first branch yields the prefix followed by 1, while in the
                // second branch the maximum is NULL and so the whole expression is NULL.
                if (this._currentDb.DbType == RalnoRa.Utils.DbTypes.MySql)
                {
                    commandText = @"
					select 	concat(@p_prefix,ifnull(max(cast(replace(keyid,@p_prefix,'') as signed)),0) + 1) as KeyId
					from 
					Items
					where 
					KeyId like concat(@p_prefix,'%');";
                }
                else
                {
                    commandText = @"
					select 	@p_prefix || cast(max(ifnull(cast(replace(KeyId,@p_prefix,'') as INTEGER),0)) + 1 as varchar)
					from Items
					where 
					KeyId like @p_prefix || '%';";
                }
            }
			try
			{
                string strKeyId = "";
                long iKeyId = 0;

				// parameters stays null on the no-prefix path, which selects the GetDataRow
				// overload without parameters.
				if (parameters != null)
				{
					dr = _currentDb.GetDataRow(commandText, parameters);
				}
				else
				{
					dr = _currentDb.GetDataRow(commandText);
				}
				if (dr != null)
				{
                    // A NULL result, such as the maximum of an empty Items table, reads as an
                    // empty string here through DBNull.ToString.
                    strKeyId = dr[0].ToString();
				}
				// Only a fully numeric result gets the range check, and it is re-rendered through
				// long, which drops leading zeros; a prefixed result such as "A41" fails TryParse
				// and passes through unchanged. Example: if the highest key outside the excluded
				// block is 8999, the query gives 9000, which lands in 9000–9199 and is replaced by
				// "9200".
				if (long.TryParse(strKeyId, out iKeyId))
				{
					if (iKeyId >= 9000 && iKeyId < 9200)
					{
						return "9200";
					}

					strKeyId = iKeyId.ToString();
				}

				// An empty result, from no row or a NULL maximum, starts numbering at "1".
				if (strKeyId == "")
				{
					return "1";
				}

                return strKeyId;
			}
			catch (Exception e)
			{
				// On error an empty string is returned, which callers have to tell apart from a
				// real key.
				Log.Write(e);
				return "";
			}
		}

		/// <summary>
		/// Acts only on items already in GlobalVars.GlobalDictionaryItems; for any other key
		/// nothing is written. The row is updated first, and only when that command returns do the
		/// cached ItemBE prices change and OnUpdate get called. Any exception is discarded without
		/// logging.
		/// </summary>
		public void UpdateItemPurchasePrice(string ItemKeyId, Price price)
		{
			if (GlobalVars.GlobalDictionaryItems.ContainsKey(ItemKeyId))
			{
				DbParameter[] parameters = new DbParameter[3];

				parameters[0] = _currentDb.CreateParameter("@p_price", price.TaxIncludedPrice);
                parameters[1] = _currentDb.CreateParameter("@p_netPrice", price.NetPrice);
				parameters[2] = _currentDb.CreateParameter("@p_keyid", ItemKeyId);

                string commandText = "update items set PurchasePrice=@p_price, PurchaseNetPrice=@p_netPrice where keyid=@p_keyid;";

				try
				{
					_currentDb.ExecuteCommand(commandText, parameters);

					ItemBE Item = GlobalVars.GlobalDictionaryItems[ItemKeyId];

                    Item.PurchaseNetPrice = price.NetPrice;
                    Item.PurchasePrice = price.TaxIncludedPrice;

					RalnoRa.Framework.DataOperationsManager.OnUpdate(Item);
				}
				catch
				{
				}
			}
		}

        /// <summary>
        /// Writes the five net prices, the five retail prices and Tax1 of each listed item, found
        /// by KeyId. All rows get one SyncStamp, taken before the loop, so every row of a call
        /// carries the same moment.
        /// </summary>
        public void UpdateItemsPrices(List<ItemBE> itemList)
        {
            List<KeyValuePair<string, DbParameter[]>> commandParametersList = new List<KeyValuePair<string, DbParameter[]>>();

            DateTime dtSyncStamp = DateTime.Now;

            // All commands are built first and executed only afterwards. An exception from
            // ExecuteCommand is not caught here, so rows updated before it stay written unless the
            // caller opened a transaction with StartTransaction and rolls it back.
            for (int i = 0; i < itemList.Count; i++)
            {
                string commandText =" UPDATE Items " + 
                                    " SET NetPrice1 = @p_netPrice1, RetailPrice1 = @p_retailPrice1, " +
                                    " NetPrice2 = @p_netPrice2, RetailPrice2 = @p_retailPrice2, " +
                                    " NetPrice3 = @p_netPrice3, RetailPrice3 = @p_retailPrice3, " +
                                    " NetPrice4 = @p_netPrice4, RetailPrice4 = @p_retailPrice4, " +
                                    " NetPrice5 = @p_netPrice5, RetailPrice5 = @p_retailPrice5, " +
                                    " SyncStamp = @p_syncStamp, Tax1 = @p_tax1 " +
                                    " WHERE KeyId = @p_itemKeyId ";

                ItemBE item = itemList[i];

                DbParameter[] parameters = new DbParameter[13];
                parameters[0] = _currentDb.CreateParameter("@p_netPrice1", item.NetPrice1);
                parameters[1] = _currentDb.CreateParameter("@p_netPrice2", item.NetPrice2);
                parameters[2] = _currentDb.CreateParameter("@p_netPrice3", item.NetPrice3);
                parameters[3] = _currentDb.CreateParameter("@p_netPrice4", item.NetPrice4);
                parameters[4] = _currentDb.CreateParameter("@p_netPrice5", item.NetPrice5);

                parameters[5] = _currentDb.CreateParameter("@p_retailPrice1", item.RetailPrice1);
                parameters[6] = _currentDb.CreateParameter("@p_retailPrice2", item.RetailPrice2);
                parameters[7] = _currentDb.CreateParameter("@p_retailPrice3", item.RetailPrice3);
                parameters[8] = _currentDb.CreateParameter("@p_retailPrice4", item.RetailPrice4);
                parameters[9] = _currentDb.CreateParameter("@p_retailPrice5", item.RetailPrice5);
                parameters[10] = _currentDb.CreateParameter("@p_itemKeyId", item.KeyId);
                parameters[11] = _currentDb.CreateParameter("@p_tax1", item.Tax1);
                parameters[12] = _currentDb.CreateParameter("@p_syncStamp", dtSyncStamp);

                commandParametersList.Add(new KeyValuePair<string, DbParameter[]>(commandText, parameters));
            }

            foreach (var commandParameters in commandParametersList)
            {
                _currentDb.ExecuteCommand(commandParameters.Key, commandParameters.Value);
            }
        }

        /// <summary>
        /// Builds one SELECT DISTINCT over items from a template whose &lt;&lt;JOIN&gt;&gt; and
        /// &lt;&lt;WHERE&gt;&gt; markers are replaced once the optional filters are known. The
        /// group range is always applied, so both group bounds must be set for any row to match.
        /// </summary>
        public List<string> GetKeyIdsFromCriteria(ItemSelectionCriteria criteria)
        {
            List<DbParameter> listParameters = new List<DbParameter>();

            listParameters.Add(_currentDb.CreateParameter("@p_initialGroupId", criteria.InitialGroupId));
            listParameters.Add(_currentDb.CreateParameter("@p_finalGroupId", criteria.FinalGroupId));   

            string commandText = "SELECT DISTINCT items.KeyId FROM items <<JOIN>> <<WHERE>>";
            string commandJoin = "";
            string commandWhere = " WHERE (GroupId >= @p_initialGroupId AND GroupId <= @p_finalGroupId) ";

            // An empty bound leaves that side open: an initial key alone gives KeyId >= initial,
            // and a final key alone gives KeyId <= final.
            if (!string.IsNullOrEmpty(criteria.InitialKeyId))
            {
                if (string.IsNullOrEmpty(criteria.FinalKeyId))
                {
                    commandWhere += " AND (KeyId >= @p_initialKeyId) ";
                    listParameters.Add(_currentDb.CreateParameter("@p_initialKeyId", criteria.InitialKeyId));                   
                }
                else
                {
                    // With both bounds, the two BETWEENs accept them in either order: initial "50"
                    // and final "10" select the same keys as "10" to "50".
                    commandWhere += " AND (KeyId BETWEEN @p_initialKeyId AND @p_finalKeyId OR KeyId BETWEEN @p_finalKeyId AND @p_initialKeyId) ";
                    listParameters.Add(_currentDb.CreateParameter("@p_initialKeyId", criteria.InitialKeyId));
                    listParameters.Add(_currentDb.CreateParameter("@p_finalKeyId", criteria.FinalKeyId));      
                }
            }
            else if (!string.IsNullOrEmpty(criteria.FinalKeyId))
            {
                commandWhere += " AND (KeyId <= @p_finalKeyId) ";
                listParameters.Add(_currentDb.CreateParameter("@p_finalKeyId", criteria.FinalKeyId));
            }

            // Supplier bounds work the same way but test ItemSupp.SupplierId, so the itemsupplier
            // join is added only in these branches. Because the WHERE tests a joined column, items
            // without a supplier row drop out despite the LEFT JOIN, and DISTINCT folds an item
            // with several matching suppliers into one key.
            if (!string.IsNullOrEmpty(criteria.InitialSupplierId))
            {
                if (string.IsNullOrEmpty(criteria.FinalSupplierId))
                {
                    commandWhere += " AND (ItemSupp.SupplierId >= @p_initialSupplierId) ";
                    listParameters.Add(_currentDb.CreateParameter("@p_initialSupplierId", criteria.InitialSupplierId));
                }
                else
                {
                    commandWhere += " AND (ItemSupp.SupplierId >= @p_initialSupplierId AND ItemSupp.SupplierId <= @p_finalSupplierId) ";
                    listParameters.Add(_currentDb.CreateParameter("@p_initialSupplierId", criteria.InitialSupplierId));
                    listParameters.Add(_currentDb.CreateParameter("@p_finalSupplierId", criteria.FinalSupplierId));
                }

                
                commandJoin += " LEFT JOIN itemsupplier AS ItemSupp ON items.KeyId = ItemSupp.ItemId ";
            }
            else if (!string.IsNullOrEmpty(criteria.FinalSupplierId))
            {
                commandWhere += " AND (ItemSupp.SupplierId <= @p_finalSupplierId) ";
                listParameters.Add(_currentDb.CreateParameter("@p_finalSupplierId", criteria.FinalSupplierId));
                
                commandJoin += " LEFT JOIN itemsupplier AS ItemSupp ON items.KeyId = ItemSupp.ItemId ";
            }

            List<string> keyIdsList = new List<string>();

            commandText = commandText.Replace("<<JOIN>>", commandJoin);
            commandText = commandText.Replace("<<WHERE>>", commandWhere);

            // A null DataTable gives an empty list, and rows with a NULL KeyId are skipped.
            var dt = _currentDb.GetDataTable(commandText, listParameters.ToArray());

            if (dt != null)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    if (!dr.IsNull("KeyId"))
                    {
                        keyIdsList.Add(dr["KeyId"].ToString());
                    }
                }
            }

            return keyIdsList;
        }

		/// <summary>
		/// The three transaction methods hand straight through to _currentDb, the same object every
		/// command in this class runs on, so a caller can bracket several of these calls.
		/// </summary>
		public void StartTransaction()
		{
			_currentDb.StartTransaction();
		}

		public void CommitTransaction()
		{
			_currentDb.CommitTransaction();
		}

		public void RollbackTransaction()
		{
			_currentDb.RollbackTransaction();
		}

		/// <summary>
		/// A key is reserved only when it appears as an exact entry in
		/// GlobalVars.GlobalListReservedItemsKeyId.
		/// </summary>
		public bool VerifyPluReserved(string plu)
		{
			if (GlobalVars.GlobalListReservedItemsKeyId.IndexOf(plu) >=0)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

        /// <summary>
        /// Suggests the highest numeric KeyId at or above 9050, plus one; the variable keyId holds
        /// the SQL text, not a key. Keys that do not cast to a number count as 0 and so fall below
        /// 9050. Example: with keys 9050 and 9061 the result is "9062".
        /// </summary>
        public string GetNewSugestedKeyIdGenericItem()
        {
            string keyId = "";

            // The two SQL texts differ only in the cast type each dialect uses.
            if (IniFile.DbType == (int)RalnoRa.Utils.DbTypes.Default)
            {
                keyId = @"
                	select 
                    	max(ifnull(cast(KeyId as integer),0)) + 1 as newKeyId 
                    	from Items 
                    	where 
                    		ifnull(cast(KeyId as integer),0) >= 9050;
				";
            }
            else
            {
                keyId = @"
					select
					    max(ifnull(cast(KeyId as signed),0)) + 1 as newKeyId
					    from Items
					    where
					        ifnull(cast(KeyId as signed),0) >= 9050;
				";	
            }

            // With no key at or above 9050 the maximum is NULL, and Convert.ToString turns a null
            // or DBNull into an empty string, so the caller gets no number.
            return Convert.ToString(_currentDb.ExecuteScalarCommand(keyId));
        }

        /// <summary>
        /// Returns the first matching ItemsBarcodes line as a new ItemBE holding the owning item's
        /// KeyId and that barcode's pack quantity and pack price, or null when nothing matches. A
        /// blank or all-space barcode returns null without a query.
        /// </summary>
        public ItemBE GetAlternativeBarcodes(string barcode)
        {
            if (barcode.Trim() == "")
            {
                return null;
            }

            string commandText = "";

            if (IniFile.DbType == (int)RalnoRa.Utils.DbTypes.Default)
            {
                // A row matches when its barcode is LIKE the input, so % or _ in the input act as
                // wildcards, or when the first seven characters agree after both sides are padded
                // with spaces. Example: input "2001234000152" matches a stored "2001234", and
                // input "123" compares as "123" followed by four spaces.
                commandText = @"
					select
						ItemsBarcodes.ItemKeyId, 
						ItemsBarcodes.Barcode,
						ItemsBarcodes.BarcodeType,
						ItemsBarcodes.Description,
						ItemsBarcodes.Quantity,
						ItemsBarcodes.RetailPrice
						from ItemsBarcodes
						Where
							(ItemsBarcodes.Barcode like @p_barcode) or
							(substr((ItemsBarcodes.Barcode || '       '),1,7) like
							substr((@p_barcode || '       '),1,7));
				";
            }
            else
            {
                // This dialect builds the same padding with concat and space(7), and applies the
                // seven-character match only to rows with BarcodeType above 0; an exact match is
                // accepted for any type.
                commandText = @"
					select
						ItemsBarcodes.ItemKeyId,
						ItemsBarcodes.Barcode,
						ItemsBarcodes.BarcodeType,
						ItemsBarcodes.Description,
						ItemsBarcodes.Quantity,
						ItemsBarcodes.RetailPrice
						from ItemsBarcodes
						Where
							(ItemsBarcodes.Barcode like @p_barcode) or
							((substr(concat(ItemsBarcodes.Barcode,space(7)),1,7) like
							substr(concat(@p_barcode,space(7)),1,7)) and ItemsBarcodes.BarcodeType > 0 );
				";
            }

            DbParameter[] parameters = new DbParameter[1];
            parameters[0] = _currentDb.CreateParameter("@p_barcode", barcode);

            DataRow dr = null;
            ItemBE item = null;
            try
            {
                // Only the single row GetDataRow returns is mapped, even when several lines match.
                dr = _currentDb.GetDataRow(commandText, parameters);
                if (dr != null)
                {
                    item = new ItemBE();
                    item.KeyId = dr["ItemKeyId"].ToString();
                    item.Barcode = dr["Barcode"].ToString();
                    item.BarcodeType = Convert.ToInt32(dr["BarcodeType"]);
                    item.Description = dr["Description"].ToString();
                    item.PackQuantityHolder = Convert.ToDecimal(dr["Quantity"]);
                    item.PackPriceHolder = Convert.ToDecimal(dr["Retailprice"]);
                }

                return item;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, unlike the in-use lookups above, which fall back
                // to a value.
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when at least one Items row has exactly this KeyId; any error is logged and
        /// reported as false, the same answer as a missing key.
        /// </summary>
        public bool VerifyItemKeyId(string itemKeyId)
        {
            try
            {
                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = Db.CurrentDatabase.CreateParameter("@p_keyId", itemKeyId);

                DataTable dt = Db.CurrentDatabase.GetDataTable("select Id from Items where KeyId = @p_keyId;", parameters);

                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Appends a copy of every MenuComposition line of the source menu under the target menu
        /// key, in one INSERT ... SELECT. The target's existing lines are left in place, so running
        /// it twice duplicates them. The method returns false after logging when the command fails.
        /// </summary>
        public bool CopyMenu(string fromKeyId, string toKeyId)
        {
            DbParameter[] parameters = new DbParameter[2];
            string commandText = @"
					insert into MenuComposition(
						MenuId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice)
					select 
						@p_toKeyId, ItemId, LineHeader, LineLevel, LinePosition, ItemPrice, ItemDescription,
						ItemRequired, ItemImage, MenuImage, ItemOrder, LineItems, FamiNZeroPrice
						from MenuComposition 
					where MenuId = @p_fromKeyId;";

            parameters[0] = _currentDb.CreateParameter("@p_fromKeyid", fromKeyId);
            parameters[1] = _currentDb.CreateParameter("@p_toKeyId", toKeyId);

            try
            {
                _currentDb.ExecuteCommand(commandText, parameters);
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Gives the target item the recipe (ItemsComposition lines) of the source item, as
        /// CopyComplements does for the complements.
        /// </summary>
        public bool CopyCompositions(string fromKeyId, string toKeyId)
        {
            try
            {
                // The ItemKeyId != @p_toKeyId test makes a copy onto the same key insert nothing.
                // Lines the target already has are kept, and the source lines are added next to
                // them.
                _currentDb.ExecuteCommand(@"insert into ItemsComposition (ItemKeyId, CompositionKeyId, Description, Quantity)
                    select @p_toKeyId, CompositionKeyId, Description, Quantity from ItemsComposition
                    where ItemKeyId = @p_fromKeyId and ItemKeyId != @p_toKeyId;",
                    _currentDb.CreateParameter("@p_fromKeyId", fromKeyId), _currentDb.CreateParameter("@p_toKeyId", toKeyId));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Stores whether the item is a favourite (item.IsFavorite) in the favourite items list and
        /// refreshes the favourites group.
        /// </summary>
        public bool UpdateFavorite(ItemBE item)
        {
            try
            {
                // The favourites config is loaded on first use, so the list below is not read from
                // a null holder.
                if (GlobalVars.GlobalFavoriteItems == null)
                    GlobalVars.LoadFavoriteItems();
                List<string> favorites = GlobalVars.GlobalFavoriteItems.FavoriteItemList;
                // Removing before the optional Add leaves a favourite listed once and drops a
                // non-favourite, whatever the previous state, as long as the key was listed at
                // most once before.
                favorites.Remove(item.KeyId);
                if (item.IsFavorite)
                    favorites.Add(item.KeyId);
                // When the item is loaded in GlobalDictionaryItems, that cached copy gets the same
                // flag, so readers of the cache see the change.
                if (GlobalVars.GlobalDictionaryItems != null && GlobalVars.GlobalDictionaryItems.TryGetValue(item.KeyId, out ItemBE loaded) && loaded != null)
                    loaded.IsFavorite = item.IsFavorite;
                // The whole favourites list is saved through ConfigProvider. The favourites group
                // is refreshed even when saving fails, and the return value reports only the save.
                bool saved = new ConfigProvider(_currentDb).Save(GlobalVars.GlobalFavoriteItems);
                GlobalVars.RefreshFavoriteItemsGroup();
                return saved;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool CopyComplements(string fromKeyId, string toKeyId)
        {
            DbParameter[] parameters = new DbParameter[2];
            // The INSERT has no column list, so itemscomplements must have exactly these four
            // columns in this order: item key, complement key, complement type, quantity. The !=
            // test keeps a copy onto the same key from inserting anything.
            string commandText = @"
                insert into itemscomplements
                select
                    @p_toKeyId,
                    complementkeyid,
                    complementtype,
                    quantity
                    from itemscomplements
                    where itemkeyid = @p_fromKeyId and itemkeyid != @p_toKeyId;";

            parameters[0] = _currentDb.CreateParameter("@p_fromKeyid", fromKeyId);
            parameters[1] = _currentDb.CreateParameter("@p_toKeyId", toKeyId);

            try
            {
                // The two inserts run as separate commands. If the second fails, the complements
                // already copied stay and the method returns false, unless a surrounding
                // transaction is rolled back.
                _currentDb.ExecuteCommand(commandText, parameters);
                // The eco taxes' calculation types, kept beside the complements, go with them.
                _currentDb.ExecuteCommand(@"insert into ItemsComplementsCalculationTypes (ItemKeyId, ComplementKeyId, CalculationType)
                    select @p_toKeyId, ComplementKeyId, CalculationType from ItemsComplementsCalculationTypes where ItemKeyId = @p_fromKeyId and ItemKeyId != @p_toKeyId;",
                    _currentDb.CreateParameter("@p_fromKeyId", fromKeyId), _currentDb.CreateParameter("@p_toKeyId", toKeyId));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Checks an inventory import line by line and, when every line passes, writes a summary:
        /// distinct check dates (documents to generate), lines with an adjustment, new products,
        /// items becoming discontinued, and the file's stock value. The method writes nothing to
        /// the database; the only change it makes is filling in blank descriptions on the list.
        /// </summary>
        public bool ValidateStockListForInventory(List<RalnoRa.Entities.SAFT.Stock> stockList, out string resultString)
        {
            int newItems = 0;
            int quantityChangedItems = 0;
            int changedDiscontinuedItems = 0;
            decimal closingStock = 0;
            ItemBE item;
            List<DateTime> checkDates = new List<DateTime>();

            // GlobalVars.BuildItemsDictionary runs before the loop, which then looks up each
            // ProductCode in GlobalDictionaryItems.
            GlobalVars.BuildItemsDictionary();
    
            for(int i = 0; i < stockList.Count; i++)
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(stockList[i].ProductCode))
                {
                    item = GlobalVars.GlobalDictionaryItems[stockList[i].ProductCode];
                }
                else
                {
                    item = null;
                }

                if(item == null)
                {
                    // An unknown product with an empty description takes its code as description
                    // and is not counted as new; with a description it is counted as a new item.
                    if (stockList[i].ProductDescription == "")
                    {
                        stockList[i].ProductDescription = stockList[i].ProductCode;
                    }
                    else
                    {
                        newItems++;
                    }

                    // Each line adds (closing quantity + adjustment) × net purchase price to the
                    // file value; for a known item, its own PurchaseNetPrice is used unless it is
                    // 0. Example: quantity 10, adjustment -2 and price 1.50 add 12.00.
                    closingStock += (stockList[i].ClosingStockQuantity + stockList[i].Adjustment) * stockList[i].PurchaseNetPrice;
                }
                else
                {
                    if (item.PurchaseNetPrice != 0)
                    {
                        closingStock += (stockList[i].ClosingStockQuantity + stockList[i].Adjustment) * item.PurchaseNetPrice;
                    }
                    else
                    {
                        closingStock += (stockList[i].ClosingStockQuantity + stockList[i].Adjustment) * stockList[i].PurchaseNetPrice;
                    }

                    // Counted only when the file marks as discontinued an item that is not yet
                    // discontinued.
                    if(!item.Discontinued && stockList[i].Discontinued)
                    {
                        changedDiscontinuedItems++;
                    }
                }

                // Any non-zero adjustment counts as one stock movement to register.
                if(stockList[i].Adjustment != 0)
                {
                    quantityChangedItems++;
                }

                if(!GlobalVars.GlobalListItemGroups.Exists(o => o.Id == stockList[i].GroupId))
                {
                    resultString = "A familia não existe: " + stockList[i].GroupId.ToString() + "\nVerifique a Linha " + (i+2).ToString();
                    return false;
                }

                // Each distinct calendar date of CheckDate counts once; the time of day is dropped
                // before comparing.
                if(stockList[i].CheckDate > DateTime.MinValue)
                {
                    if(!checkDates.Contains(stockList[i].CheckDate.Date))
                    {
                        checkDates.Add(stockList[i].CheckDate.Date);
                    }
                }
                else
                {
                    resultString = "Data Inválida detetada na linha " + (i + 2).ToString();
                    return false;
                }
            }

            // The summary is built only when every line passed; the value is formatted with two
            // decimals in the current culture.
            resultString = "Análise do Ficheiro de Importação:" + 
                "\nDocumentos a gerar : " + checkDates.Count.ToString() + 
                "\nMovimentos a registar: " + quantityChangedItems.ToString() + 
                "\nNovos artigos: " + newItems.ToString() + 
                "\nArtigos a Descontinuar: " + changedDiscontinuedItems.ToString() +
                "\nValor ficheiro Inventário: " + closingStock.ToString("N2");

            return true;
        }

        /// <summary>
        /// Sets stockcontrol to 1 on items whose ItemType is 0 or NULL, optionally narrowed by
        /// whether they have ItemsComposition lines. ItemsWithoutFactsheet keeps items with none,
        /// ItemsWithFactsheet keeps items with at least one, and any other option adds no
        /// condition.
        /// </summary>
        public void ActivateStockControl(StockActivateOption option)
        {
           string commandText = "";

            if (option == RalnoRa.Utils.StockActivateOption.ItemsWithoutFactsheet)
            {
                commandText = "itemscomposition.itemkeyid is null";
            }
            else if (option == RalnoRa.Utils.StockActivateOption.ItemsWithFactsheet)
            {
                commandText = "itemscomposition.itemkeyid is not null";
            }

            // The join serves only to test for composition lines, using the multi-table UPDATE ...
            // LEFT JOIN ... SET form.
            string query =
                @"
				update items
				left join itemscomposition on
					items.keyid = itemscomposition.itemkeyid
				set
					stockcontrol = 1
				where
					ifnull(items.ItemType,0) = 0";

            if (string.IsNullOrEmpty(commandText))
            {
                query += ";";
            }
            else
            {
                query += " and " + commandText;
            }

            // For the Default database type, the built query is replaced by a plain update of
            // every item with ItemType 0 or NULL, so the option has no effect there.
            if (IniFile.DbType == (int)RalnoRa.Utils.DbTypes.Default)
            {
                query = @"update items set stockcontrol = 1 where ifnull(itemtype,0) = 0;";
            }

            try
            {
                // Errors are logged and rethrown to the caller.
                _currentDb.ExecuteCommand(query);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns the ItemType 15 row with the given KeyId, the form in which Save stores eco
        /// taxes. It returns null when there is no such row, when mapping fails, or on error.
        /// </summary>
        public ItemEcoTax GetEcoTax(string keyId)
        {
            try
            {
                string commandText =
                    @"SELECT Id, KeyId, Description, GroupId, Tax1, EcoTaxValue, Formula, InformativeTax, IgnoreTaxDeduction " +
                    @"FROM Items " +
                    @"WHERE ItemType = 15 AND KeyId = @p_keyId;";

                DbParameter[] parameters = new DbParameter[1];
                parameters[0] = _currentDb.CreateParameter("@p_keyId", keyId);

                DataRow dr = _currentDb.GetDataRow(commandText, parameters);
                if(dr != null)
                { return GetItemEcoTaxFromDataRow(dr); }

                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns every ItemType 15 row ordered by Id. Rows that GetItemEcoTaxFromDataRow cannot
        /// map are skipped, and any error returns null rather than an empty list, so callers need
        /// to handle both.
        /// </summary>
        public List<ItemEcoTax> GetAllEcoTax()
        {
            try
            {
                string commandText = 
                    @"SELECT Id, KeyId, Description, GroupId, Tax1, EcoTaxValue, Formula, InformativeTax, IgnoreTaxDeduction " +
                    @"FROM Items " +
                    @"WHERE ItemType = 15 " +
                    @"ORDER BY id;";

                DataTable dt = _currentDb.GetDataTable(commandText);

                List<ItemEcoTax> itemList = new List<ItemEcoTax>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    ItemEcoTax item = GetItemEcoTaxFromDataRow(dt.Rows[i]);

                    if (item != null)
                    { itemList.Add(item); }
                }

                return itemList;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Stores an eco-tax as an item of type 15: a new row when isNew, else the row of its KeyId.
        /// </summary>
        public bool Save(ItemEcoTax ecoTax, bool isNew)
        {
            // isNew chooses between an INSERT that sets ItemType to 15 and an UPDATE matched on
            // KeyId and ItemType 15, so the update cannot touch an ordinary item with the same
            // key. KeyId is bound in both cases but never changed by the UPDATE.
            string commandText = isNew
                ? @"INSERT INTO Items (KeyId, Description, GroupId, Tax1, EcoTaxValue, Formula, InformativeTax, IgnoreTaxDeduction, ItemType) " +
                  @"VALUES (@p_keyId, @p_description, @p_groupId, @p_tax1, @p_ecoTaxValue, @p_formula, @p_informativeTax, @p_ignoreTaxDeduction, 15);"
                : @"UPDATE Items SET Description = @p_description, GroupId = @p_groupId, Tax1 = @p_tax1, EcoTaxValue = @p_ecoTaxValue, Formula = @p_formula, " +
                  @"InformativeTax = @p_informativeTax, IgnoreTaxDeduction = @p_ignoreTaxDeduction WHERE ItemType = 15 AND KeyId = @p_keyId;";
            try
            {
                DbParameter[] parameters =
                {
                    _currentDb.CreateParameter("@p_keyId", ecoTax.KeyId),
                    _currentDb.CreateParameter("@p_description", ecoTax.Description),
                    _currentDb.CreateParameter("@p_groupId", ecoTax.GroupId),
                    _currentDb.CreateParameter("@p_tax1", ecoTax.TaxId),
                    _currentDb.CreateParameter("@p_ecoTaxValue", ecoTax.Tax),
                    _currentDb.CreateParameter("@p_formula", ecoTax.Formula),
                    _currentDb.CreateParameter("@p_informativeTax", ecoTax.InformativeTax),
                    _currentDb.CreateParameter("@p_ignoreTaxDeduction", ecoTax.IgnoreTaxDeduction)
                };
                // Success means ExecuteCommand returned a value above zero, so an UPDATE whose
                // KeyId matches no eco-tax row returns false; errors are logged and also give
                // false.
                return _currentDb.ExecuteCommand(commandText, parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// NULL values among the first seven columns leave the ItemEcoTax defaults in place. The
        /// two flags are converted without a NULL check, and Convert.ToBoolean throws on DBNull;
        /// the catch turns that into a null result, so GetAllEcoTax drops such a row.
        /// </summary>
        private ItemEcoTax GetItemEcoTaxFromDataRow(DataRow dr)
        {
            try
            {
                ItemEcoTax item = new ItemEcoTax();

                if (!dr.IsNull("Id"))
                { item.Id = Convert.ToInt32(dr["Id"].ToString()); }

                if (!dr.IsNull("KeyId"))
                { item.KeyId = dr["KeyId"].ToString(); }

                if (!dr.IsNull("Description"))
                { item.Description = dr["Description"].ToString(); }

                if (!dr.IsNull("GroupId"))
                { item.GroupId = Convert.ToInt32(dr["GroupId"]); }

                if (!dr.IsNull("Tax1"))
                { item.TaxId = Convert.ToInt32(dr["Tax1"].ToString()); }

                // EcoTaxValue is read through its string form and StringUtils.StringToDecimal.
                if (!dr.IsNull("EcoTaxValue"))
                { item.Tax = StringUtils.StringToDecimal(dr["EcoTaxValue"].ToString()); }

                if (!dr.IsNull("Formula"))
                { item.Formula = dr["Formula"].ToString(); }

                item.InformativeTax = Convert.ToBoolean(dr["InformativeTax"]);
                item.IgnoreTaxDeduction = Convert.ToBoolean(dr["IgnoreTaxDeduction"]);

                return item;
            }
            catch (Exception ex)
            { 
                Log.Write(ex);
                return null; 
            }
        }

        /// <summary>
        /// Routes to insert or update by isNew. Both helpers log and rethrow on failure, so a
        /// returned value is always true.
        /// </summary>
        public bool SaveItemComposition(ItemCompositionBE itemComposition, bool isNew)
        {
            if (isNew)
            {
                return InsertItemComposition(itemComposition);
            }
            else
            {
                return UpdateItemComposition(itemComposition);
            }
        }

        private bool InsertItemComposition(ItemCompositionBE itemComposition)
        {
            DbParameter[] parameters = new DbParameter[5];

            // A new line stores the item key, component key, description, quantity and the
            // caller's SyncStamp; nothing here checks for an existing line with the same pair of
            // keys.
            string commandText =
	            @"Insert into ItemsComposition(" +
	            @"	ItemKeyId, CompositionKeyId, Description, Quantity, SyncStamp" +
                @")values(" + 
	            @"	@p_itemKeyId, @p_compositionKeyId, @p_description, @p_quantity, @p_syncStamp" +
                @");";    
        
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemComposition.ItemKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_compositionKeyId", itemComposition.CompositionKeyId);
                parameters[2] = _currentDb.CreateParameter("@p_description", itemComposition.Description);
                parameters[3] = _currentDb.CreateParameter("@p_quantity", itemComposition.Quantity);
                parameters[4] = _currentDb.CreateParameter("@p_syncStamp", itemComposition.SyncStamp);

                _currentDb.ExecuteCommand(commandText, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        private bool UpdateItemComposition(ItemCompositionBE itemComposition)
        {
            DbParameter[] parameters = new DbParameter[5];

            // Rows are found by the ItemKeyId and CompositionKeyId pair, and the SET writes those
            // same two values back, so only Description, Quantity and SyncStamp can change. Moving
            // a line to another component takes a delete and an insert.
            string commandText =
	            @"Update ItemsComposition set " +
	            @"	ItemKeyId = @p_itemKeyId, " +
	            @"	CompositionKeyId = @p_compositionKeyId, " +
	            @"	Description = @p_description, " +
	            @"	Quantity = @p_quantity, " +
	            @"	SyncStamp = @p_syncStamp " +
                @"Where ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId " +
                @";";
            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemComposition.ItemKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_compositionKeyId", itemComposition.CompositionKeyId);
                parameters[2] = _currentDb.CreateParameter("@p_description", itemComposition.Description);
                parameters[3] = _currentDb.CreateParameter("@p_quantity", itemComposition.Quantity);
                parameters[4] = _currentDb.CreateParameter("@p_syncStamp", itemComposition.SyncStamp);

                _currentDb.ExecuteCommand(commandText, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Removes every ItemsComposition line for the pair of keys and returns true even when no
        /// row matched; failures are logged and rethrown.
        /// </summary>
        public bool DeleteItemComposition(ItemCompositionBE itemComposition)
        {
            DbParameter[] parameters = new DbParameter[2];

            string commandText =
            @"Delete from ItemsComposition " +
            @"  Where " +
            @"      ItemKeyId = @p_itemKeyId and CompositionKeyId = @p_compositionKeyId;";

            try
            {
                parameters[0] = _currentDb.CreateParameter("@p_itemKeyId", itemComposition.ItemKeyId);
                parameters[1] = _currentDb.CreateParameter("@p_compositionKeyId", itemComposition.CompositionKeyId);

                _currentDb.ExecuteCommand(commandText, parameters);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
		#endregion
	}
}
