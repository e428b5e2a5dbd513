/*
 * Reads and writes the rows that link items to their complements in the itemscomplements table,
 * and also reads pizza configuration items and the full Items rows that a complement list points
 * to. Each method builds SQL text with named @p_ parameters and passes it to the shared
 * GetDataTable or ExecuteCommand helpers of the partial MySqlDA class. It then copies each
 * returned DataRow into an entity field by field. The insert and delete methods cast the
 * complement enum to int before binding it, and the readers turn the stored number back into the
 * enum. Errors go to Log.Write; the select, insert and delete methods rethrow them, while the two
 * bulk readers at the end return null instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		#region PizzaConfigItem
		/// <summary>
		/// Loads every item row that belongs to one pizza configuration. It returns null only when
		/// GetDataTable yields no table; a table with zero rows gives an empty list. Each column is
		/// read through its string form, so a NULL Id, PizzaConfigId or Type becomes an empty
		/// string that Convert.ToInt32 rejects. That exception reaches the catch and is logged and
		/// rethrown.
		/// </summary>
		public List<PizzaConfigItemBE> PizzaConfigItemSelectAll(int pizzaConfigId)
		{
			PizzaConfigItemBE pizzaConfigItem;
			DataTable result;
			MySqlParameter[] parms = new MySqlParameter[1];
			List<PizzaConfigItemBE> pizzaConfigItemList = new List<PizzaConfigItemBE>();

			// The configuration id is bound as a parameter, so it never becomes part of the SQL
			// text.
			string sqlCmd = @"Select
			         	id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type
			         	From PizzaConfigItem
			         	Where
			         	PizzaConfigId = @p_pizzaConfigId;";

			try
			{
				parms[0] = new MySqlParameter("@p_pizzaConfigId", pizzaConfigId);

				result = this.GetDataTable(sqlCmd, parms);

				if(result!=null)
				{
					// Builds one entity per row, in the order the database returns the rows; the
					// query has no ORDER BY, so that order is not fixed.
					for(int i = 0;i<result.Rows.Count;i++)
					{
						pizzaConfigItem = new PizzaConfigItemBE();
						pizzaConfigItem.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
						pizzaConfigItem.PizzaConfigId = Convert.ToInt32(result.Rows[i]["PizzaConfigId"].ToString());
						pizzaConfigItem.ItemKeyId = result.Rows[i]["ItemKeyId"].ToString();
						pizzaConfigItem.ItemDescription = result.Rows[i]["ItemDescription"].ToString();
						pizzaConfigItem.Description = result.Rows[i]["Description"].ToString();
						// Price is parsed through StringUtils rather than Convert, unlike the
						// integer columns around it.
						pizzaConfigItem.Price = StringUtils.StringToDecimal(result.Rows[i]["Price"].ToString());
						pizzaConfigItem.Type = Convert.ToInt32(result.Rows[i]["Type"].ToString());

						pizzaConfigItemList.Add(pizzaConfigItem);
					}

					return pizzaConfigItemList;
				}

				return null;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

		/// <summary>
		/// Uses the same mapping as the overload above, but over the whole table. Unlike that
		/// overload, it returns an empty list rather than null when GetDataTable yields no table,
		/// so callers of the two must handle different empty results.
		/// </summary>
		public List<PizzaConfigItemBE> PizzaConfigItemSelectAll()
		{
			PizzaConfigItemBE pizzaConfigItem;
			DataTable result;
			MySqlParameter[] parms = new MySqlParameter[1];
			List<PizzaConfigItemBE> pizzaConfigItemList = new List<PizzaConfigItemBE>();

			string sqlCmd = @"Select
			         	id, PizzaConfigId, ItemKeyId, ItemDescription, Description, Price, Type
			         	From PizzaConfigItem;";

			try
			{
				result = this.GetDataTable(sqlCmd);

				if(result!=null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
						pizzaConfigItem = new PizzaConfigItemBE();
						pizzaConfigItem.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
						pizzaConfigItem.PizzaConfigId = Convert.ToInt32(result.Rows[i]["PizzaConfigId"].ToString());
						pizzaConfigItem.ItemKeyId = result.Rows[i]["ItemKeyId"].ToString();
						pizzaConfigItem.ItemDescription = result.Rows[i]["ItemDescription"].ToString();
						pizzaConfigItem.Description = result.Rows[i]["Description"].ToString();
						pizzaConfigItem.Price = StringUtils.StringToDecimal(result.Rows[i]["Price"].ToString());
						pizzaConfigItem.Type = Convert.ToInt32(result.Rows[i]["Type"].ToString());

						pizzaConfigItemList.Add(pizzaConfigItem);
					}
				}

				return pizzaConfigItemList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}
		#endregion
		
		#region ItemsComplements

        /// <summary>
        /// Adds one link from an item to a complement. The complement type is cast to int because
        /// the column stores a number. Nothing here checks for an existing identical link, so
        /// whether duplicates are allowed depends on the table itself.
        /// </summary>
        public int ItemComplementInsert(ItemComplementBE itemComplement)
        {
            MySqlParameter[] parms = new MySqlParameter[4];
            string sqlCmd = @"insert into itemscomplements
					          (
					ItemKeyId, ComplementKeyId, ComplementType, Quantity
					          )
					          values
					          (
					@p_ItemKeyId, @p_ComplementKeyId, @p_complementType, @p_quantity
					          )";

            int result;
            try
            {
                parms[0] = new MySqlParameter("@p_ItemKeyId", itemComplement.ItemKeyId);
                parms[1] = new MySqlParameter("@p_ComplementKeyId", itemComplement.ComplementKeyId);
                parms[2] = new MySqlParameter("@p_complementType", (int)itemComplement.ComplementType);
                parms[3] = new MySqlParameter("@p_quantity", itemComplement.Quantity);

                // The method returns whatever ExecuteCommand reports for the statement; the value
                // is passed through unchanged.
                result = this.ExecuteCommand(sqlCmd, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

		/// <summary>
		/// Removes the link that matches the item key, the complement key and the type. The type
		/// comes from the separate complementType argument; itemComplement.ComplementType is never
		/// read, so a type argument that differs from the stored row simply matches nothing.
		/// </summary>
		public int ItemComplementDelete(ItemComplementBE itemComplement, RalnoRa.Utils.ComplementType complementType)
		{
			MySqlParameter[] parms = new MySqlParameter[3];

			string sqlCmd = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementKeyId = @p_complementKeyId and ComplementType = @p_complementType;";

			int result;
			try
			{
				parms[0] = new MySqlParameter("@p_keyId", itemComplement.ItemKeyId);
				parms[1] = new MySqlParameter("@p_complementKeyId", itemComplement.ComplementKeyId);
				parms[2] = new MySqlParameter("@p_complementType", (int)complementType);

				result = this.ExecuteCommand(sqlCmd, parms);
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}

			return result;
		}
		
		/// <summary>
		/// Clears every link of one type for an item, whatever its complement key, and leaves links
		/// of other types for that item in place. Calling this first and then ItemComplementInsert
		/// once per link replaces an item's whole set for that type.
		/// </summary>
		public int ItemComplementDeleteAllItemKeyId(string itemKeyId, RalnoRa.Utils.ComplementType complementType)
		{
			MySqlParameter[] parms = new MySqlParameter[2];

			string sqlCmd = @"delete from itemscomplements
          				Where ItemKeyId = @p_keyId and ComplementType = @p_complementType;";

			int result;
			try
			{
				parms[0] = new MySqlParameter("@p_keyId", itemKeyId);
				parms[1] = new MySqlParameter("@p_complementType", (int)complementType);

				result = this.ExecuteCommand(sqlCmd, parms);
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}

			return result;
		}
		
		/// <summary>
		/// Returns all links for one item across every complement type, as an empty list when
		/// nothing matches or no table comes back.
		/// </summary>
		public List<ItemComplementBE> ItemComplementSelect(string keyId)
		{
            MySqlParameter[] parms = new MySqlParameter[1];
			DataTable result;
			List<ItemComplementBE> itemComplList = new List<ItemComplementBE>();
 
			// ifnull turns a NULL complement key into an empty string, so the IsNull check on that
			// column below never fires and callers see an empty string rather than the entity
			// default.
			string sqlCmd = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, ComplementType, Quantity
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId          ";

			try
			{
                // The item key is bound as a parameter; the trailing spaces in the SQL text are
                // harmless.
                parms[0] = new MySqlParameter("@p_itemKeyId", keyId);
				result = this.GetDataTable(sqlCmd, parms);
                
				if(result != null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
					    ItemComplementBE itemComplement = new ItemComplementBE();
						
						DataRow dr = result.Rows[i];
						
                        // The item key is not selected; every returned row matched the argument,
                        // so the argument is copied into each entity.
                        itemComplement.ItemKeyId = keyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							itemComplement.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
						if (!dr.IsNull("ComplementType"))
						{
							// The raw column value is cast straight to the enum here, without the
							// string round trip that GetAllItemsComplements uses.
							itemComplement.ComplementType = (RalnoRa.Utils.ComplementType)dr["ComplementType"];
						}
                        if (!dr.IsNull("Quantity"))
						{
                            // When Quantity is NULL it keeps whatever value ItemComplementBE
                            // starts with.
                            itemComplement.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
						}
						
						itemComplList.Add(itemComplement);
						
					}//for
				}
 
				return itemComplList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}
		
		/// <summary>
		/// Works like ItemComplementSelect but is narrowed to one complement type, so the type is
		/// not selected and each entity takes it from the argument instead.
		/// </summary>
		public List<ItemComplementBE> ItemComplementSelectAll(string keyId, RalnoRa.Utils.ComplementType complementType)
		{
			MySqlParameter[] parms = new MySqlParameter[2];
			DataTable result;
			List<ItemComplementBE> itemComplList = new List<ItemComplementBE>();
 
			string sqlCmd = @"select 
					  ifnull(ComplementKeyId,'') as ComplementKeyId, Quantity
			          from itemscomplements
			          Where ItemKeyId = @p_itemKeyId and ComplementType = @p_complementType ";

			try
			{
				parms[0] = new MySqlParameter("@p_itemKeyId", keyId);
				parms[1] = new MySqlParameter("@p_complementType", complementType);

				result = this.GetDataTable(sqlCmd, parms);
				
				if(result != null)
				{
					for(int i = 0;i<result.Rows.Count;i++)
					{
						ItemComplementBE itemComplement = new ItemComplementBE();
						DataRow dr = result.Rows[i];
						
                        // Both the key and the type come from the arguments, because the WHERE
                        // clause fixes them for every returned row.
                        itemComplement.ItemKeyId = keyId;
						if (!dr.IsNull("ComplementKeyId"))
						{
							itemComplement.ComplementKeyId = dr["ComplementKeyId"].ToString();
						}
	                    itemComplement.ComplementType = complementType;
                        if (!dr.IsNull("Quantity")) {
                            itemComplement.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                        }
						
						itemComplList.Add(itemComplement);
						
					}//for
				}
 
				return itemComplList;
			}
			catch(Exception ex)
			{
				Log.Write( ex );
				throw ex;
			}
		}

        /// <summary>
        /// Copies the whole ItemsComplements table into entities. Any failure is logged and turned
        /// into a null return instead of an exception, so callers must test for null. This includes
        /// GetDataTable yielding no table, because dt.Rows then throws inside the try.
        /// </summary>
        public List<ItemComplementBE> GetAllItemsComplements()
        {
            List<ItemComplementBE> result = new List<ItemComplementBE>();
            try
            {
                string sql = "SELECT * FROM ItemsComplements;";

                DataTable dt = GetDataTable(sql);
                // No NULL checks here: every column goes through its string form, so a NULL
                // ComplementType fails in Convert.ToInt32 and sends the whole call to the catch.
                for (int i = 0; i < dt.Rows.Count; ++i)
                {
                    DataRow dr = dt.Rows[i];
                    ItemComplementBE temp = new ItemComplementBE();
                    temp.ItemKeyId = dr["ItemKeyId"].ToString();
                    temp.ComplementKeyId = dr["ComplementKeyId"].ToString();
                    // The type is converted to its string, then to an int, and only then cast to
                    // the enum.
                    temp.ComplementType = (RalnoRa.Utils.ComplementType)Convert.ToInt32(dr["ComplementType"].ToString());
                    temp.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                    result.Add(temp);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                result = null;
            }

            return result;
        }

        /// <summary>
        /// Returns the full Items rows that are complements of itemBE for one complement type,
        /// optionally adding the complements attached to the item's group. When nothing is found
        /// and recursive is true, the result is replaced by GetAllItemGroupComplement for the
        /// item's GroupId. Errors are logged and yield null.
        /// </summary>
        public List<ItemBE> GetAllItemComplement(ItemBE itemBE, bool recursive, RalnoRa.Utils.ComplementType complementType, bool showGroupComplements)
        {
            MySqlParameter[] parms = new MySqlParameter[3];
            List<ItemBE> itemList = new List<ItemBE>();

            // This fragment is appended to the inner union. The 0 = @p_complementType test makes
            // group complements count only when the requested type's integer value is 0; for any
            // other value this branch adds no rows. For example, with type 0, an item link to key
            // A and group links to keys A and B, the union gives A, A, B, which distinct reduces
            // to A, B.
            string complemetsGroup = @"
								union all
								select
									ComplementKeyId
									from ItemsGroupsComplements
									where
										GroupId = @p_itemGroupId and
                                        0 = @p_complementType
			";

            // The outer IN returns each matching Items row once, even when its key appears several
            // times in the inner list. The placeholder must be replaced before the query is sent.
            string sqlCmd = @"
				select 
					* 
					from Items 
					where
						KeyId in (
							select distinct ComplementKeyId from
							(
								select
									ComplementKeyId
									From ItemsComplements
									where 
										ItemKeyId = @p_itemKeyId and
										ComplementType = @p_complementType 
									<<GROUPCOMPLEMENTS>>
							) tab										
						);";

            // Both branches remove the placeholder; if it stayed, the literal marker would be sent
            // to MySQL as invalid SQL.
            if (showGroupComplements)
            {
                sqlCmd = sqlCmd.Replace("<<GROUPCOMPLEMENTS>>", complemetsGroup);
            }
            else
            {
                sqlCmd = sqlCmd.Replace("<<GROUPCOMPLEMENTS>>", "");
            }

            // All three parameters are bound in both cases, although only the group fragment
            // refers to the group id. These lines run outside the try, so a null itemBE throws to
            // the caller instead of producing a null return.
            parms[0] = new MySqlParameter("@p_itemKeyId", itemBE.KeyId);
            parms[1] = new MySqlParameter("@p_itemGroupId", itemBE.GroupId);
            parms[2] = new MySqlParameter("@p_complementType", (int)complementType);

            try
            {
                DataTable result = this.GetDataTable(sqlCmd, parms);

                // If GetDataTable yields no table, result.Rows throws here and the catch turns
                // that into a null return.
                for (int i = 0; i < result.Rows.Count; i++)
                {
					var itemDR = result.Rows[i];
                    
					ItemBE item = new ItemBE();
                    // Id is the only column read without a NULL check, so a NULL Id fails the
                    // conversion and ends the whole call in the catch.
                    item.Id = Convert.ToInt32(result.Rows[i]["Id"].ToString());
					
					// From here on, a NULL text column becomes an empty string and a NULL numeric
					// column becomes 0, so those properties never keep an earlier value.
					if (!itemDR.IsNull("KeyId"))
					{
						item.KeyId =  itemDR["KeyId"].ToString();
					}
					else
					{
						item.KeyId = "";
					}
					if (!itemDR.IsNull("GroupId"))
					{
						item.GroupId = Convert.ToInt32(itemDR["GroupId"].ToString());
					}
					else
					{
						item.GroupId = 0;
					}
					if (!itemDR.IsNull("Description"))
					{
						item.Description =  itemDR["Description"].ToString();
					}
					else
					{
						item.Description = "";
					}
					if (!itemDR.IsNull("ShortName1"))
					{
					 	item.ShortName1 =  itemDR["ShortName1"].ToString();
					}
					else
					{
					 	item.ShortName1 = "";
					}
					if (!itemDR.IsNull("ShortName2"))
					{
					 	item.ShortName2 =  itemDR["ShortName2"].ToString();
					}
					else
					{
					 	item.ShortName2 = "";
					}
					if (!itemDR.IsNull("ShortName3"))
					{
					 	item.ShortName3 =  itemDR["ShortName3"].ToString();
					}
					else
					{
					 	item.ShortName3 = "";
					}
					if (!itemDR.IsNull("ShortName4"))
					{
					 	item.ShortName4 =  itemDR["ShortName4"].ToString();
					}
					else
					{
					 	item.ShortName4 = "";
					}
					if (!itemDR.IsNull("ShortName5"))
					{
					 	item.ShortName5 =  itemDR["ShortName5"].ToString();
					}
					else
					{
					 	item.ShortName5 = "";
					}
					if (!itemDR.IsNull("Barcode"))
					{
				 	 	item.Barcode =  itemDR["Barcode"].ToString();
					}
					else
					{
				 	 	item.Barcode = "";
					}
					
					if (!itemDR.IsNull("RetailPrice1"))
					{
						item.RetailPrice1 = StringUtils.StringToDecimal(itemDR["RetailPrice1"].ToString());
					}
					else
					{
						item.RetailPrice1 = 0;
					}
					if (!itemDR.IsNull("RetailPrice2"))
					{
						item.RetailPrice2 = StringUtils.StringToDecimal(itemDR["RetailPrice2"].ToString());
					}
					else
					{
						item.RetailPrice2 = 0;
					}
					if (!itemDR.IsNull("RetailPrice3"))
					{
						item.RetailPrice3 = StringUtils.StringToDecimal(itemDR["RetailPrice3"].ToString());
					}
					else
					{
						item.RetailPrice3 = 0;
					}
					if (!itemDR.IsNull("RetailPrice4"))
					{
						item.RetailPrice4 = StringUtils.StringToDecimal(itemDR["RetailPrice4"].ToString());
					}
					else
					{
						item.RetailPrice4 = 0;
					}
					if (!itemDR.IsNull("RetailPrice5"))
					{
						item.RetailPrice5 = StringUtils.StringToDecimal(itemDR["RetailPrice5"].ToString());
					}
					else
					{
						item.RetailPrice5 = 0;
					}
					
					if (!itemDR.IsNull("Tax1"))
					{
						item.Tax1 = Convert.ToInt32(itemDR["Tax1"].ToString());
					}
					else
					{
						item.Tax1 = 0;
					}
					if (!itemDR.IsNull("Tax2"))
					{
						item.Tax2 = Convert.ToInt32(itemDR["Tax2"].ToString());
					}
					else
					{
						item.Tax2 = 0;
					}
					if (!itemDR.IsNull("Tax3"))
					{
						item.Tax3 = Convert.ToInt32(itemDR["Tax3"].ToString());
					}
					else
					{
						item.Tax3 = 0;
					}
					if (!itemDR.IsNull("Tax4"))
					{
						item.Tax4 = Convert.ToInt32(itemDR["Tax4"].ToString());
					}
					else
					{
						item.Tax4 = 0;
					}
					if (!itemDR.IsNull("Tax5"))
					{
						item.Tax5 = Convert.ToInt32(itemDR["Tax5"].ToString());
					}
					else
					{
						item.Tax5 = 0;
					}
					
					if (!itemDR.IsNull("ItemType"))
					{
						item.ItemType = Convert.ToInt32(itemDR["ItemType"].ToString());
					}
					else
					{
						item.ItemType = 0;
					}
					
					if (!itemDR.IsNull("UnitOfSale"))
					{
						item.UnitOfSale = Convert.ToInt32(itemDR["UnitOfSale"].ToString());
					}
					else
					{
						item.UnitOfSale = 0;
					}
					
                    // Boolean columns go through DbUtil.GetBoolean and have no else branch, so a
                    // NULL leaves the property at whatever ItemBE initializes it to.
                    if (!itemDR.IsNull("RequiresQuantity")) {
					 	item.RequiresQuantity =  DbUtil.GetBoolean(itemDR["RequiresQuantity"]);
					}
                    if (!itemDR.IsNull("QuantityFromBalance")) {
					 	item.QuantityFromBalance =  DbUtil.GetBoolean(itemDR["QuantityFromBalance"]);
					}
					
					if (!itemDR.IsNull("CurrentStock"))
					{
						item.CurrentStock = StringUtils.StringToDecimal(itemDR["CurrentStock"].ToString());
					}
					else
					{
						item.CurrentStock = 0;
					}
					
					if (!itemDR.IsNull("WarningStock"))
					{
						item.WarningStock = StringUtils.StringToDecimal(itemDR["WarningStock"].ToString());
					}
					else
					{
						item.WarningStock = 0;
					}
					
					if (!itemDR.IsNull("ReplacementItem"))
					{
						item.ReplacementItem = itemDR["ReplacementItem"].ToString();
					}
					else
					{
						item.ReplacementItem = "";
					}
					
					if (!itemDR.IsNull("ProductionWarehouse"))
					{
						item.ProductionWarehouse = Convert.ToInt32(itemDR["ProductionWarehouse"].ToString());
					}
					else
					{
						item.ProductionWarehouse = 0;
					}
					
					if (!itemDR.IsNull("SaleComission"))
					{
						item.SaleComission = StringUtils.StringToDecimal(itemDR["SaleComission"].ToString());
					}
					else
					{
						item.SaleComission = 0;
					}
					
					if (!itemDR.IsNull("MaxDiscount"))
					{
						item.MaxDiscount = StringUtils.StringToDecimal(itemDR["MaxDiscount"].ToString());
					}
					else
					{
						item.MaxDiscount = 0;
					}
					
					if (!itemDR.IsNull("OrdersPrintingOrder"))
					{
						item.OrdersPrintingOrder = Convert.ToInt32(itemDR["OrdersPrintingOrder"].ToString());
					}
					else
					{
						item.OrdersPrintingOrder = 0;
					}
					
					if (!itemDR.IsNull("DocumentsPrintingOrder"))
					{
						item.DocumentsPrintingOrder = Convert.ToInt32(itemDR["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						item.DocumentsPrintingOrder = 0;
					}
					
                    // The twenty printer flags follow the same rule: each is set only when its
                    // column is not NULL.
                    if (!itemDR.IsNull("Printer1")) {
					 	item.Printer1 = DbUtil.GetBoolean(itemDR["Printer1"]);
					}
                    if (!itemDR.IsNull("Printer2")) {
					 	item.Printer2 = DbUtil.GetBoolean(itemDR["Printer2"]);
					}
                    if (!itemDR.IsNull("Printer3")) {
					 	item.Printer3 = DbUtil.GetBoolean(itemDR["Printer3"]);
					}
                    if (!itemDR.IsNull("Printer4")) {
					 	item.Printer4 = DbUtil.GetBoolean(itemDR["Printer4"]);
					}
                    if (!itemDR.IsNull("Printer5")) {
					 	item.Printer5 = DbUtil.GetBoolean(itemDR["Printer5"]);
					}
                    if (!itemDR.IsNull("Printer6")) {
					 	item.Printer6 = DbUtil.GetBoolean(itemDR["Printer6"]);
					}
                    if (!itemDR.IsNull("Printer7")) {
					 	item.Printer7 = DbUtil.GetBoolean(itemDR["Printer7"]);
					}
                    if (!itemDR.IsNull("Printer8")) {
					 	item.Printer8 = DbUtil.GetBoolean(itemDR["Printer8"]);
					}
                    if (!itemDR.IsNull("Printer9")) {
					 	item.Printer9 = DbUtil.GetBoolean(itemDR["Printer9"]);
					}
                    if (!itemDR.IsNull("Printer10")) {
					 	item.Printer10 = DbUtil.GetBoolean(itemDR["Printer10"]);
					}
                    if (!itemDR.IsNull("Printer11")) {
					 	item.Printer11 = DbUtil.GetBoolean(itemDR["Printer11"]);
					}
                    if (!itemDR.IsNull("Printer12")) {
					 	item.Printer12 = DbUtil.GetBoolean(itemDR["Printer12"]);
					}
                    if (!itemDR.IsNull("Printer13")) {
					 	item.Printer13 = DbUtil.GetBoolean(itemDR["Printer13"]);
					}
                    if (!itemDR.IsNull("Printer14")) {
					 	item.Printer14 = DbUtil.GetBoolean(itemDR["Printer14"]);
					}
                    if (!itemDR.IsNull("Printer15")) {
					 	item.Printer15 = DbUtil.GetBoolean(itemDR["Printer15"]);
					}
                    if (!itemDR.IsNull("Printer16")) {
					 	item.Printer16 = DbUtil.GetBoolean(itemDR["Printer16"]);
					}
                    if (!itemDR.IsNull("Printer17")) {
					 	item.Printer17 = DbUtil.GetBoolean(itemDR["Printer17"]);
					}
                    if (!itemDR.IsNull("Printer18")) {
					 	item.Printer18 = DbUtil.GetBoolean(itemDR["Printer18"]);
					}
                    if (!itemDR.IsNull("Printer19")) {
					 	item.Printer19 = DbUtil.GetBoolean(itemDR["Printer19"]);
					}
                    if (!itemDR.IsNull("Printer20")) {
					 	item.Printer20 = DbUtil.GetBoolean(itemDR["Printer20"]);
					}
					
					if (!itemDR.IsNull("Remote1"))
					{
						item.Remote1 = Convert.ToInt32(itemDR["Remote1"].ToString());
					}
					else
					{
						item.Remote1 = 0;
					}
					if (!itemDR.IsNull("Remote2"))
					{
						item.Remote2 = Convert.ToInt32(itemDR["Remote2"].ToString());
					}
					else
					{
						item.Remote2 = 0;
					}
					if (!itemDR.IsNull("Remote3"))
					{
						item.Remote3 = Convert.ToInt32(itemDR["Remote3"].ToString());
					}
					else
					{
						item.Remote3 = 0;
					}
					if (!itemDR.IsNull("Remote4"))
					{
						item.Remote4 = Convert.ToInt32(itemDR["Remote4"].ToString());
					}
					else
					{
						item.Remote4 = 0;
					}
					if (!itemDR.IsNull("Remote5"))
					{
						item.Remote5 = Convert.ToInt32(itemDR["Remote5"].ToString());
					}
					else
					{
						item.Remote5 = 0;
					}
					
                    if (!itemDR.IsNull("StockControl")) {
					 	item.StockControl = DbUtil.GetBoolean(itemDR["StockControl"]);
					}
                    if (!itemDR.IsNull("ReplacementReports")) {
					 	// The column is named ReplacementReports but the property is
					 	// ReplacementReportsIncluded, so a rename must change both sides.
					 	item.ReplacementReportsIncluded = DbUtil.GetBoolean(itemDR["ReplacementReports"]);
					}
					
					if (!itemDR.IsNull("Calories"))
					{
						item.Calories = StringUtils.StringToDecimal(itemDR["Calories"].ToString());
					}
					else
					{
						item.Calories = 0;
					}
					
					if (!itemDR.IsNull("Proteins"))
					{
						item.Proteins = StringUtils.StringToDecimal(itemDR["Proteins"].ToString());
					}
					else
					{
						item.Proteins = 0;
					}

					if (!itemDR.IsNull("Fats"))
					{
						item.Fats = StringUtils.StringToDecimal(itemDR["Fats"].ToString());
					}
					else
					{
						item.Fats = 0;
					}
					
					if (!itemDR.IsNull("CarbonHydrates"))
					{
						item.CarbonHydrates = StringUtils.StringToDecimal(itemDR["CarbonHydrates"].ToString());
					}
					else
					{
						item.CarbonHydrates = 0;
					}

                    // Unlike the other numeric columns, PreparationTime has no else branch, so a
                    // NULL leaves the ItemBE default.
                    if (!itemDR.IsNull("PreparationTime"))
                    {
                        item.PreparationTime = StringUtils.StringToDecimal(itemDR["PreparationTime"].ToString());
                    }

					if (!itemDR.IsNull("Image"))
					{
						item.Image =  itemDR["Image"].ToString();
					}
					else
					{
						item.Image = "";
					}
					
					if (!itemDR.IsNull("Video"))
					{
						item.Video =  itemDR["Video"].ToString();
					}
					else
					{
						item.Video = "";
					}
					
					if (!itemDR.IsNull("ExtraDescription"))
					{
						item.ExtraDescription = itemDR["ExtraDescription"].ToString();
					}
					else
					{
						item.ExtraDescription = "";
					}
					
					if (!itemDR.IsNull("BarcodeType"))
					{
						item.BarcodeType = Convert.ToInt32(itemDR["BarcodeType"].ToString());
					}
					else
					{
						item.BarcodeType = 0;
					}
					
                    if (!itemDR.IsNull("ServiceTxAuto")) {
					 	item.ServiceTxAuto = DbUtil.GetBoolean(itemDR["ServiceTxAuto"]);
					}
                    if (!itemDR.IsNull("GroupOnOrders")) {
					 	item.GroupOnOrders = DbUtil.GetBoolean(itemDR["GroupOnOrders"]);
					}
					
					if (!itemDR.IsNull("PurchasePrice"))
					{
						item.PurchasePrice = StringUtils.StringToDecimal(itemDR["PurchasePrice"].ToString());
					}
					else
					{
						item.PurchasePrice = 0;
					}
					
                    if (!itemDR.IsNull("LocalPrinting")) {
					 	item.LocalPrinting = DbUtil.GetBoolean(itemDR["LocalPrinting"]);
					}
                    if (!itemDR.IsNull("GroupOnKitchen")) {
					 	item.GroupOnKitchen = DbUtil.GetBoolean(itemDR["GroupOnKitchen"]);
					}
                    if (!itemDR.IsNull("AskingPrice")) {
					 	item.AskingPrice = DbUtil.GetBoolean(itemDR["AskingPrice"]);
					}
                    if (!itemDR.IsNull("NotMinConsumption")) {
					 	item.NotMinConsumption = DbUtil.GetBoolean(itemDR["NotMinConsumption"]);
					}

                    // Stamps each item with the type that was requested, because the Items row
                    // itself carries no complement type.
                    item.ComplementTypeHolder = complementType;

                    itemList.Add(item);
                }//for

                // The group fallback runs only when this query found nothing. A non-empty result
                // is returned as it is even when recursive is true, and the fallback list replaces
                // the empty one rather than being merged with it.
                if (itemList.Count == 0)
                {
                    if (recursive)
                    {
                        itemList = GetAllItemGroupComplement(itemBE.GroupId);
                    }
                }
            }//try
            catch (Exception ex)
            {
                Log.Write(ex);
                // Failures inside the fallback call also end here, so the caller receives null
                // rather than an exception.
                itemList = null;
            }

            return itemList;
        }

		#endregion
	}
}
