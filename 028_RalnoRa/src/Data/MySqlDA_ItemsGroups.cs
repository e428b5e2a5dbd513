/*
 * Loads item groups from the ItemsGroups table into ItemGroupBE objects, and answers questions
 * about the group tree: children of a parent, the next free Id, whether a reparenting would create
 * a loop, and whether a group still has items. GetAllItemsGroup streams rows through a data reader
 * and also attaches extra configuration stored as a serialized string in ExtraConfigData.
 * GetItemsGroupsArrayList fills the same fields from a DataTable and returns them in an ArrayList.
 * Both readers replace most NULL columns with defaults, but not in the same way. Every query goes
 * through Db.CurrentDatabase, which this partial class shares with its other parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{

        /// <summary>
        /// Returns one ItemGroupBE per ItemsGroups row, ordered by Id. It returns an empty list
        /// when the reader is null and null when any exception is thrown, so callers must check for
        /// both. Unlike GetItemsGroupsArrayList, it resets self-parented groups to the root and
        /// loads ExtraConfigData.
        /// </summary>
        public List<RalnoRa.Entities.ItemGroupBE> GetAllItemsGroup()
        {
            // Declared outside the using block so the catch block can still see the reader and
            // close it if reading fails partway.
            MySqlDataReader reader = null;
            List<RalnoRa.Entities.ItemGroupBE> list = new List<RalnoRa.Entities.ItemGroupBE>();

            try
            {
                // The left join keeps groups that have no ExtraConfigData row; for those, the
                // joined columns, Data included, come back NULL. The ObjectType filter compares
                // against the full type name of ItemGroupBE, so rows stored for other entity types
                // with the same Id are not joined.
                string sql = "select * from ItemsGroups "
                          + "left join ExtraConfigData on ItemsGroups.Id = ExtraConfigData.Id and ExtraConfigData.ObjectType = '"
                          + typeof(RalnoRa.Entities.ItemGroupBE).ToString()
                          + "' order by ItemsGroups.Id;";

                using (reader = (MySqlDataReader)Db.CurrentDatabase.GetDataReader(sql))
                {

                    // A null reader skips the loop, and the method returns the still-empty list
                    // rather than null.
                    if (reader != null)
                    {
                        while (reader.Read())
                        {
                            RalnoRa.Entities.ItemGroupBE itemGroup = new RalnoRa.Entities.ItemGroupBE();
                            if (!reader.IsDBNull(reader.GetOrdinal("Id")))
                                itemGroup.Id = reader.GetInt32("Id");
                            if (!reader.IsDBNull(reader.GetOrdinal("IdParent")))
                                itemGroup.IdParent = reader.GetInt32("IdParent");
                            else
                                itemGroup.IdParent = 0;
                            // A group that names itself as parent is treated as a root (IdParent
                            // 0), the same value a NULL parent gets. Example: a row with Id 7 and
                            // IdParent 7 ends up with IdParent 0.
                            if (itemGroup.IdParent == itemGroup.Id)
                                itemGroup.IdParent = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("ParentOrder")))
                                itemGroup.ParentOrder = reader.GetInt32("ParentOrder");
                            else
                                itemGroup.ParentOrder = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("Description")))
                                itemGroup.Description = reader.GetString("Description");
                            else
                                itemGroup.Description = "";
                            if (!reader.IsDBNull(reader.GetOrdinal("ItemType")))
                                itemGroup.ItemType = reader.GetInt32("ItemType");
                            else
                                itemGroup.ItemType = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("UnitOfSale")))
                                itemGroup.UnitOfSale = reader.GetInt32("UnitOfSale");
                            else
                                itemGroup.UnitOfSale = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("ProductionWarehouse")))
                                itemGroup.ProductionWarehouse = reader.GetInt32("ProductionWarehouse");
                            else
                                itemGroup.ProductionWarehouse = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("SaleComission")))
                                itemGroup.SaleComission = reader.GetDecimal("SaleComission");
                            else
                                itemGroup.SaleComission = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("MaxDiscount")))
                                itemGroup.MaxDiscount = reader.GetDecimal("MaxDiscount");
                            else
                                itemGroup.MaxDiscount = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("OrdersPrintingOrder")))
                                itemGroup.OrdersPrintingOrder = reader.GetInt32("OrdersPrintingOrder");
                            else
                                itemGroup.OrdersPrintingOrder = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("DocumentsPrintingOrder")))
                                itemGroup.DocumentsPrintingOrder = reader.GetInt32("DocumentsPrintingOrder");
                            else
                                itemGroup.DocumentsPrintingOrder = 0;
                            if (!reader.IsDBNull(reader.GetOrdinal("ReplacementReportsIncluded")))
                                itemGroup.ReplacementReportsIncluded = reader.GetBoolean("ReplacementReportsIncluded");
                            else
                                itemGroup.ReplacementReportsIncluded = false;

                            // The Printer flags have no else branch: when a column is NULL, the
                            // property keeps whatever a freshly constructed ItemGroupBE holds.
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer1")))
                                itemGroup.Printer1 = reader.GetBoolean("Printer1");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer2")))
                                itemGroup.Printer2 = reader.GetBoolean("Printer2");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer3")))
                                itemGroup.Printer3 = reader.GetBoolean("Printer3");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer4")))
                                itemGroup.Printer4 = reader.GetBoolean("Printer4");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer5")))
                                itemGroup.Printer5 = reader.GetBoolean("Printer5");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer6")))
                                itemGroup.Printer6 = reader.GetBoolean("Printer6");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer7")))
                                itemGroup.Printer7 = reader.GetBoolean("Printer7");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer8")))
                                itemGroup.Printer8 = reader.GetBoolean("Printer8");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer9")))
                                itemGroup.Printer9 = reader.GetBoolean("Printer9");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer10")))
                                itemGroup.Printer10 = reader.GetBoolean("Printer10");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer11")))
                                itemGroup.Printer11 = reader.GetBoolean("Printer11");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer12")))
                                itemGroup.Printer12 = reader.GetBoolean("Printer12");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer13")))
                                itemGroup.Printer13 = reader.GetBoolean("Printer13");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer14")))
                                itemGroup.Printer14 = reader.GetBoolean("Printer14");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer15")))
                                itemGroup.Printer15 = reader.GetBoolean("Printer15");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer16")))
                                itemGroup.Printer16 = reader.GetBoolean("Printer16");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer17")))
                                itemGroup.Printer17 = reader.GetBoolean("Printer17");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer18")))
                                itemGroup.Printer18 = reader.GetBoolean("Printer18");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer19")))
                                itemGroup.Printer19 = reader.GetBoolean("Printer19");
                            if (!reader.IsDBNull(reader.GetOrdinal("Printer20")))
                                itemGroup.Printer20 = reader.GetBoolean("Printer20");
                            
                            // Unlike the ArrayList loader, NULL Remote columns are not forced to 0
                            // here; the property keeps its constructed value.
                            if (!reader.IsDBNull(reader.GetOrdinal("Remote1")))
                                itemGroup.Remote1 = reader.GetInt32("Remote1");
                            if (!reader.IsDBNull(reader.GetOrdinal("Remote2")))
                                itemGroup.Remote2 = reader.GetInt32("Remote2");
                            if (!reader.IsDBNull(reader.GetOrdinal("Remote3")))
                                itemGroup.Remote3 = reader.GetInt32("Remote3");
							if (!reader.IsDBNull(reader.GetOrdinal("Remote4")))
								itemGroup.Remote4 = reader.GetInt32("Remote4");
							if (!reader.IsDBNull (reader.GetOrdinal ("Remote5")))
								itemGroup.Remote5 = reader.GetInt32 ("Remote5");

                            
                            // StockControl and the four nutrition values also keep their
                            // constructed values on NULL, while GetItemsGroupsArrayList sets the
                            // nutrition values to 0.
                            if (!reader.IsDBNull(reader.GetOrdinal("StockControl")))
                                itemGroup.StockControl = reader.GetBoolean("StockControl");
                            if (!reader.IsDBNull(reader.GetOrdinal("Calories")))
                                itemGroup.Calories = reader.GetDecimal("Calories");
                            if (!reader.IsDBNull(reader.GetOrdinal("Proteins")))
                                itemGroup.Proteins = reader.GetDecimal("Proteins");
                            if (!reader.IsDBNull(reader.GetOrdinal("Fats")))
                                itemGroup.Fats = reader.GetDecimal("Fats");
                            if (!reader.IsDBNull(reader.GetOrdinal("CarbonHydrates")))
                                itemGroup.CarbonHydrates = reader.GetDecimal("CarbonHydrates");
                            if (!reader.IsDBNull(reader.GetOrdinal("Image")))
                                itemGroup.Image = reader.GetString("Image");
                            else
                                itemGroup.Image = "";
                            if (!reader.IsDBNull(reader.GetOrdinal("Video")))
                                itemGroup.Video = reader.GetString("Video");
                            else
                                itemGroup.Video = "";
                            if (!reader.IsDBNull(reader.GetOrdinal("ExtraDescription")))
                                itemGroup.ExtraDescription = reader["ExtraDescription"].ToString();
                            else
                                itemGroup.ExtraDescription = "";
                            // A NULL SyncStamp becomes the current local time at load, so each
                            // load of such a row gives a different stamp.
                            if (!reader.IsDBNull(reader.GetOrdinal("SyncStamp")))
                                itemGroup.SyncStamp = reader.GetDateTime("SyncStamp");
                            else
                                itemGroup.SyncStamp = DateTime.Now;
                            // Missing visibility flags default to visible (true). The ArrayList
                            // loader gets the same result through ifnull(...,1) in its SQL.
                            if (!reader.IsDBNull(reader.GetOrdinal("VisibleOnFAMIX")))
                                itemGroup.VisibleOnFAMIX = reader.GetBoolean("VisibleOnFAMIX");
                            else
                                itemGroup.VisibleOnFAMIX = true;
                            if (!reader.IsDBNull(reader.GetOrdinal("VisibleOnAUTOPLU")))
                                itemGroup.VisibleOnAUTOPLU = reader.GetBoolean("VisibleOnAUTOPLU");
                            else
                                itemGroup.VisibleOnAUTOPLU = true;
                            if (!reader.IsDBNull(reader.GetOrdinal("VisibleOnDELIVERY")))
                                itemGroup.VisibleOnDELIVERY = reader.GetBoolean("VisibleOnDELIVERY");
                            else
                                itemGroup.VisibleOnDELIVERY = true;
                             // Commission keeps its constructed value on NULL. VisibleOnMobile, on
                             // the next line, is passed to DbUtil.GetBoolean with no NULL check,
                             // so how NULL is handled is left to that helper.
                             if (!reader.IsDBNull(reader.GetOrdinal("Commission")))
                                itemGroup.Commission = reader.GetDecimal("Commission");
                             // VisibleOnMobile
                            itemGroup.VisibleOnMobile = DbUtil.GetBoolean(reader["VisibleOnMobile"]);

                            // ExtraConfigData is only created when the joined Data column is
                            // present. Groups without a matching config row keep whatever
                            // ExtraConfigData value the constructor gave them.
                            if(!reader.IsDBNull(reader.GetOrdinal("Data")))
                            {
                                string extraConfigDataXml = reader.GetString(reader.GetOrdinal("Data"));
                                itemGroup.ExtraConfigData = new ItemGroupExtraConfigData();
                                itemGroup.ExtraConfigData.Deserialize(extraConfigDataXml);

                            }
                            

                            // The group is added only after every column has been read, so a
                            // conversion error on any column drops that row and triggers the
                            // catch.
                            list.Add(itemGroup);
                        }
                    }
                }

                return list;
            }
            catch (Exception ex)
            {
                // The using block has already disposed the reader if the exception came from
                // inside it; the IsClosed check avoids closing it a second time. Rows collected
                // before the failure are discarded, because null is returned.
                if (reader != null)
                    if (!reader.IsClosed)
                        reader.Close();
                Log.Write(ex);
                return null;
            }
        }
		/// <summary>
		/// GetItemsGroupsArrayList
		/// </summary>
		public ArrayList GetItemsGroupsArrayList()
		{
			// row and itemGroup are reused on every pass of the loop; each pass assigns a new
			// ItemGroupBE before filling it.
			DataRow row;
            ArrayList list = new ArrayList();
            RalnoRa.Entities.ItemGroupBE itemGroup;
			// The columns are listed explicitly, without the ExtraConfigData join. The three
			// Visible flags are wrapped in ifnull(...,1) and cast to signed, so they come back as
			// 0 or 1 and are never NULL.
			string sql = 
                "Select 		Id,IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission, MaxDiscount"
                    + "	, OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3"
                    + "	, Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13"
                    + "	, Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3"
                    + "	, Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp, cast(ifnull(VisibleOnFAMIX,1) as signed) as VisibleOnFAMIX, cast(ifnull(VisibleOnAUTOPLU,1) as signed) as VisibleOnAUTOPLU, cast(ifnull(VisibleOnDELIVERY,1) as signed) as VisibleOnDELIVERY, Commission    , VisibleOnMobile "
					+"	From ItemsGroups "
					+"Order by Id ;";
			
			try
			{				
				// A null DataTable skips the loop and returns an empty ArrayList.
				DataTable dt = Db.CurrentDatabase.GetDataTable(sql);
				if(dt != null)
				{
					for(int i = 0 ; i < dt.Rows.Count ; i++)
					{
						row = dt.Rows[i];
						itemGroup = new RalnoRa.Entities.ItemGroupBE();
						// Integer columns go through ToString and then Convert.ToInt32, so a value
						// whose text does not parse as an integer throws and ends the load in the
						// catch.
						if (!row.IsNull("Id")) itemGroup.Id = Convert.ToInt32(row["Id"].ToString());
						if (!row.IsNull("IdParent")) itemGroup.IdParent = Convert.ToInt32(row["IdParent"].ToString());
                        else itemGroup.IdParent = 0;
                        if (!row.IsNull("ParentOrder")) itemGroup.ParentOrder = Convert.ToInt32(row["ParentOrder"].ToString());
                        else itemGroup.ParentOrder = 0;
						if (!row.IsNull("Description")) itemGroup.Description = row["Description"].ToString();
                        else itemGroup.Description = "";
						if (!row.IsNull("ItemType")) itemGroup.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                        else itemGroup.ItemType = 0;
                        if (!row.IsNull("UnitOfSale")) itemGroup.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
                        else itemGroup.UnitOfSale = 0;
                        if (!row.IsNull("ProductionWarehouse")) itemGroup.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
                        else itemGroup.ProductionWarehouse = 0;
						// Decimal columns are parsed from their text by
						// StringUtils.StringToDecimal rather than read as decimals.
						if (!row.IsNull("SaleComission")) itemGroup.SaleComission = StringUtils.StringToDecimal(row["SaleComission"].ToString());
                        else itemGroup.SaleComission = 0;
						if (!row.IsNull("MaxDiscount")) itemGroup.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
                        else itemGroup.MaxDiscount = 0;
						
						if (!row.IsNull("OrdersPrintingOrder")) itemGroup.OrdersPrintingOrder = Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
						else itemGroup.OrdersPrintingOrder = 0;
						if (!row.IsNull("DocumentsPrintingOrder")) itemGroup.DocumentsPrintingOrder = Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
						else itemGroup.DocumentsPrintingOrder = 0;
						// ReplacementReportsIncluded, the Printer flags and StockControl have no
						// else branch; on NULL they keep the constructed ItemGroupBE value.
						if (!row.IsNull("ReplacementReportsIncluded")) itemGroup.ReplacementReportsIncluded = DbUtil.GetBoolean(row["ReplacementReportsIncluded"]);
						
						if (!row.IsNull("Printer1")) itemGroup.Printer1 = DbUtil.GetBoolean(row["Printer1"]);
						if (!row.IsNull("Printer2")) itemGroup.Printer2 = DbUtil.GetBoolean(row["Printer2"]);
						if (!row.IsNull("Printer3")) itemGroup.Printer3 = DbUtil.GetBoolean(row["Printer3"]);
						if (!row.IsNull("Printer4")) itemGroup.Printer4 = DbUtil.GetBoolean(row["Printer4"]);
						if (!row.IsNull("Printer5")) itemGroup.Printer5 = DbUtil.GetBoolean(row["Printer5"]);
						if (!row.IsNull("Printer6")) itemGroup.Printer6 = DbUtil.GetBoolean(row["Printer6"]);
						if (!row.IsNull("Printer7")) itemGroup.Printer7 = DbUtil.GetBoolean(row["Printer7"]);
						if (!row.IsNull("Printer8")) itemGroup.Printer8 = DbUtil.GetBoolean(row["Printer8"]);
						if (!row.IsNull("Printer9")) itemGroup.Printer9 = DbUtil.GetBoolean(row["Printer9"]);
						if (!row.IsNull("Printer10")) itemGroup.Printer10 = DbUtil.GetBoolean(row["Printer10"]);
						if (!row.IsNull("Printer11")) itemGroup.Printer11 = DbUtil.GetBoolean(row["Printer11"]);
						if (!row.IsNull("Printer12")) itemGroup.Printer12 = DbUtil.GetBoolean(row["Printer12"]);
						if (!row.IsNull("Printer13")) itemGroup.Printer13 = DbUtil.GetBoolean(row["Printer13"]);
						if (!row.IsNull("Printer14")) itemGroup.Printer14 = DbUtil.GetBoolean(row["Printer14"]);
						if (!row.IsNull("Printer15")) itemGroup.Printer15 = DbUtil.GetBoolean(row["Printer15"]);
						if (!row.IsNull("Printer16")) itemGroup.Printer16 = DbUtil.GetBoolean(row["Printer16"]);
						if (!row.IsNull("Printer17")) itemGroup.Printer17 = DbUtil.GetBoolean(row["Printer17"]);
						if (!row.IsNull("Printer18")) itemGroup.Printer18 = DbUtil.GetBoolean(row["Printer18"]);
						if (!row.IsNull("Printer19")) itemGroup.Printer19 = DbUtil.GetBoolean(row["Printer19"]);
						if (!row.IsNull("Printer20")) itemGroup.Printer20 = DbUtil.GetBoolean(row["Printer20"]);
						// Here a NULL Remote value is set to 0 explicitly, unlike in
						// GetAllItemsGroup.
						if (!row.IsNull("Remote1")) itemGroup.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
						else itemGroup.Remote1 = 0;
						if (!row.IsNull("Remote2")) itemGroup.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
						else itemGroup.Remote2 = 0;
						if (!row.IsNull("Remote3")) itemGroup.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
						else itemGroup.Remote3 = 0;
						if (!row.IsNull("Remote4"))
							itemGroup.Remote4 = Convert.ToInt32 (row ["Remote4"].ToString ());
						else
							itemGroup.Remote4 = 0;
						if (!row.IsNull ("Remote5"))
							itemGroup.Remote5 = Convert.ToInt32 (row ["Remote5"].ToString ());
						else
							itemGroup.Remote5 = 0;
						if (!row.IsNull("StockControl")) itemGroup.StockControl = DbUtil.GetBoolean(row["StockControl"]);
						// The nutrition values default to 0 when NULL.
						if (!row.IsNull("Calories")) itemGroup.Calories = StringUtils.StringToDecimal(row["Calories"].ToString());
                        else itemGroup.Calories = 0;
						if (!row.IsNull("Proteins")) itemGroup.Proteins = StringUtils.StringToDecimal(row["Proteins"].ToString());
                        else itemGroup.Proteins = 0;
						if (!row.IsNull("Fats")) itemGroup.Fats = StringUtils.StringToDecimal(row["Fats"].ToString());
                        else itemGroup.Fats = 0;
						if (!row.IsNull("CarbonHydrates")) itemGroup.CarbonHydrates = StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
                        else itemGroup.CarbonHydrates = 0;
						if (!row.IsNull("Image")) itemGroup.Image = row["Image"].ToString();
						else itemGroup.Image = "";
						if (!row.IsNull("Video")) itemGroup.Video = row["Video"].ToString();
						else itemGroup.Video = "";
						if (!row.IsNull("ExtraDescription")) itemGroup.ExtraDescription = row["ExtraDescription"].ToString();
						else itemGroup.ExtraDescription = "";
						// The DateTime is turned into text and parsed back with
						// Convert.ToDateTime, which uses the current culture in both directions. A
						// NULL value becomes the current local time.
						if (!row.IsNull("SyncStamp")) itemGroup.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
                        else itemGroup.SyncStamp = DateTime.Now;
						// Because of the ifnull in the SQL these columns are never NULL, so these
						// checks always pass and a NULL in the table arrives as true.
						if (!row.IsNull("VisibleOnFAMIX")) itemGroup.VisibleOnFAMIX = DbUtil.GetBoolean(row["VisibleOnFAMIX"]);
						if (!row.IsNull("VisibleOnAUTOPLU")) itemGroup.VisibleOnAUTOPLU = DbUtil.GetBoolean(row["VisibleOnAUTOPLU"]);
						if (!row.IsNull("VisibleOnDELIVERY")) itemGroup.VisibleOnDELIVERY = DbUtil.GetBoolean(row["VisibleOnDELIVERY"]);
						// Commission keeps its constructed value on NULL. VisibleOnMobile is read
						// unconditionally through DbUtil.GetBoolean.
						if (!row.IsNull("Commission")) itemGroup.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
						// VisibleOnMobile
                        itemGroup.VisibleOnMobile = DbUtil.GetBoolean(row["VisibleOnMobile"]);

                        list.Add(itemGroup);

					}
				}
				
				return list;				
			}
			catch(Exception ex)
			{
				// On failure the list is returned with every group added before the exception, so
				// a caller cannot tell a partial result from a full one.
				Log.Write(ex);
				return list;
			}
		}



		/// <summary>
		/// GetItemsGroupsTreeList
		/// </summary>
		public DataTable GetItemsGroupsTreeList(int parentGroup)
		{
			// IdParent and ParentOrder are returned with NULL replaced by 0, so callers always get
			// integers in those columns.
			string sql = "select     Id,ifnull(IdParent,0) as IdParent,ifnull(ParentOrder,0) as ParentOrder, Description     from ItemsGroups ";
			// Any value of 0 or more lists the direct children of that group, sorted by
			// ParentOrder and then Description. Passing 0 matches only rows whose IdParent is
			// exactly 0, because in SQL "= 0" is not true for NULL.
			if(parentGroup > -1) 
			{
				sql += "Where IdParent = " + parentGroup.ToString() 
					+ " order by ParentOrder,Description;";
			}
			else
			{
				// A negative argument lists the root groups, treating both IdParent 0 and NULL as
				// root, sorted by Id.
				sql += "Where (IdParent = 0 or IdParent is null) Order by Id";
			}
			
			try
			{				
				DataTable dt = Db.CurrentDatabase.GetDataTable(sql);
				
				return dt;
			}
			catch(Exception ex)
			{
				// On failure the caller gets an empty table instead of null, so it can bind or
				// iterate the result without a null check.
				Log.Write(ex);
				return new DataTable();
			}
		}

		/// <summary>
		/// GetItemsGroupsNextSugestedId
		/// </summary>
		public int GetItemsGroupsNextSugestedId()
		{
			DataRow row;

			// Adds one to the highest existing Id; ifnull turns an empty table into 1. Example:
			// Ids 1, 4 and 7 give 8. Gaps below the maximum are not reused.
			string sql = "Select ifnull(max(Id),0) + 1 from ItemsGroups;";
			
			try
			{				
				row = Db.CurrentDatabase.GetDataRow(sql);
				// A missing row and a failed query both return 0, which a real suggestion (always
				// at least 1) never produces, so 0 means the lookup failed.
				if(row != null)
				{
					return Convert.ToInt32(row[0].ToString());
				}
				else
				{
					return 0;
				}
			}
			catch(Exception ex)
			{
				Log.Write(ex);
				return 0;
			}
		}
				
		/// <summary>
		/// CheckIfItemGroupIsPossible
		/// </summary>
		public bool CheckIfItemGroupIsPossible(int originalGroup, int destinationGroup)
		{
			// Returns false when moving originalGroup under destinationGroup would put it inside
			// its own subtree, and true otherwise. It walks up destinationGroup's ancestors one
			// query per level.
			if(originalGroup == destinationGroup)
				return false;
			// Only the direct parent of destinationGroup is fetched; the recursion below climbs
			// one level per call. A destination that is not in the table returns no rows and the
			// method returns true.
			string sql = "select id,ifnull(idparent,0) as idparent from ItemsGroups where id = " + destinationGroup.ToString() + ";";
													
			DataTable dt = Db.CurrentDatabase.GetDataTable(sql);
			int idpai = 0;
			if(dt !=null)
			{				
				// Id is expected to be unique, so this loop runs at most once per call.
				for(int i = 0 ; i < dt.Rows.Count ; i++)
				{
					// A NULL parent arrives as 0. The next call then looks up Id 0, which normally
					// finds no row, so the walk ends with true. Example: moving 5 under 3, where 3
					// is under 1 and 1 is a root, checks 3, then 1, then 0, and returns true.
					idpai = Convert.ToInt32(dt.Rows[i]["idparent"].ToString());
					// Stops when a group names itself as parent, or when originalGroup turns up
					// among the ancestors. Example: with 5 under 3 and 3 under 1, moving 1 under 5
					// walks 5 to 3 to 1 and fails. Moving a group under itself directly is refused
					// before the walk starts.
					if((idpai == destinationGroup) || (originalGroup == idpai)) 					
						return false;
					else
						if(!CheckIfItemGroupIsPossible(originalGroup, idpai))
							return false;					
				}
			}
			       
            // Reached when the ancestor chain ended without meeting originalGroup. This method has
            // no try/catch, so query exceptions go to the caller.
            return true;
		}

		/// <summary>
		/// Returns true only when no row in Items has this GroupId. Child groups are not checked,
		/// and query exceptions are not caught here.
		/// </summary>
		public bool CanDeleteItemGroup(int groupId)
		{
			// Only the presence of a row matters, so each matching item yields the constant 1 and
			// no item data is fetched.
			string sql = "select 1 from Items where GroupId = " + groupId.ToString() + ";";

			DataTable dt = Db.CurrentDatabase.GetDataTable(sql);

			if(dt.Rows.Count > 0)
			{			
				return false;
			}

			return true;
		}

        /// <summary>
        /// GetDataTableOfAllGroupsWithProducts
        /// </summary>
        public DataTable GetDataTableOfAllGroupsWithProducts()
        {
            // IdParent is returned as stored, NULL included, unlike GetItemsGroupsTreeList, which
            // replaces NULL with 0.
            DataTable dt = null;
            try
            {
                // Lists groups that have at least one product, grouped by Id, so one row per
                // group comes back. Returns null on failure.
                dt = Db.CurrentDatabase.GetDataTable("SELECT  ItemsGroups.Id, ItemsGroups.Description, ItemsGroups.IdParent FROM ItemsGroups INNER JOIN Items ON ItemsGroups.Id = Items.GroupId GROUP BY ItemsGroups.Id ");
                // Groups with no products at all are left out because of the inner join.
                return dt;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
