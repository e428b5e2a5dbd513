/*
 * Reads item-group records from the ItemsGroups table through Db.CurrentDatabase and either maps
 * each row onto an ItemGroupBE or hands back the raw DataTable for tree building and product
 * listings. It also answers three questions used when editing groups: the next suggested Id,
 * whether reparenting a group would create a loop, and whether a group still has items. Each
 * method runs its own query and keeps no state between calls. Failure handling differs by method:
 * some log and return null, an empty list, a partial list, an empty table or 0, while two have no
 * try block and let exceptions reach the caller.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;

// added directives
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		#region Requests of information

		/// <summary>
		/// Get all ItemGroups from the main table
		/// </summary>
		public List<ItemGroupBE> GetAllItemsGroup() {
			// The ObjectType test sits in the ON clause rather than a WHERE, so every group is
			// returned even when it has no ExtraConfigData row; for such groups the joined
			// columns, including Data, are null.
			try {
				DataTable dt = Db.CurrentDatabase.GetDataTable("select * from ItemsGroups left join ExtraConfigData on ItemsGroups.Id = ExtraConfigData.Id "+
				                                               "and ExtraConfigData.ObjectType = '" + typeof(RalnoRa.Entities.ItemGroupBE).ToString() + "' order by ItemsGroups.Id;");
				// The list stays empty when the query yields null or no rows; null is returned
				// only from the catch below, so callers can tell "no groups" from "query failed".
				List<ItemGroupBE> groupsList = new List<ItemGroupBE>();
				if (dt != null) {
					DataRow row;
					ItemGroupBE oItemsGroup;
					for (int i = 0; i < dt.Rows.Count; i++) {
						row = dt.Rows[i];
						oItemsGroup = new ItemGroupBE();
						// Each column is tested for DBNull before conversion, so a null column
						// leaves the property at whatever ItemGroupBE starts with. Values go
						// through text first, e.g. an integer 12 becomes "12" and then 12.
						if (!row.IsNull("Id"))
							oItemsGroup.Id = Convert.ToInt32(row["Id"].ToString());
						if (!row.IsNull("IdParent"))
							oItemsGroup.IdParent = Convert.ToInt32(row["IdParent"].ToString());
						if (!row.IsNull("ParentOrder")) 
							oItemsGroup.ParentOrder = Convert.ToInt32(row["ParentOrder"].ToString());
						if (!row.IsNull("Description"))
							oItemsGroup.Description = row["Description"].ToString();
						if (!row.IsNull("ItemType"))
							oItemsGroup.ItemType = Convert.ToInt32(row["ItemType"].ToString());
						if (!row.IsNull("UnitOfSale"))
							oItemsGroup.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
						if (!row.IsNull("ProductionWarehouse"))
							oItemsGroup.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
						if (!row.IsNull("SaleComission"))
							oItemsGroup.SaleComission = StringUtils.StringToDecimal(row["SaleComission"].ToString());
						if (!row.IsNull("MaxDiscount"))
							oItemsGroup.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
						if (!row.IsNull("OrdersPrintingOrder"))
							oItemsGroup.OrdersPrintingOrder = Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
						if (!row.IsNull("DocumentsPrintingOrder"))
							oItemsGroup.DocumentsPrintingOrder = Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
						if (!row.IsNull("ReplacementReportsIncluded"))
							oItemsGroup.ReplacementReportsIncluded = Convert.ToBoolean(row["ReplacementReportsIncluded"].ToString());
						if (!row.IsNull("Printer1"))
							oItemsGroup.Printer1 = Convert.ToBoolean(row["Printer1"].ToString());
						if (!row.IsNull("Printer2"))
							oItemsGroup.Printer2 = Convert.ToBoolean(row["Printer2"].ToString());
						if (!row.IsNull("Printer3"))
							oItemsGroup.Printer3 = Convert.ToBoolean(row["Printer3"].ToString());
						if (!row.IsNull("Printer4"))
							oItemsGroup.Printer4 = Convert.ToBoolean(row["Printer4"].ToString());
						if (!row.IsNull("Printer5"))
							oItemsGroup.Printer5 = Convert.ToBoolean(row["Printer5"].ToString());
						if (!row.IsNull("Printer6"))
							oItemsGroup.Printer6 = Convert.ToBoolean(row["Printer6"].ToString());
						if (!row.IsNull("Printer7"))
							oItemsGroup.Printer7 = Convert.ToBoolean(row["Printer7"].ToString());
						if (!row.IsNull("Printer8"))
							oItemsGroup.Printer8 = Convert.ToBoolean(row["Printer8"].ToString());
						if (!row.IsNull("Printer9"))
							oItemsGroup.Printer9 = Convert.ToBoolean(row["Printer9"].ToString());
						if (!row.IsNull("Printer10"))
							oItemsGroup.Printer10 = Convert.ToBoolean(row["Printer10"].ToString());
						if (!row.IsNull("Printer11"))
							oItemsGroup.Printer11 = Convert.ToBoolean(row["Printer11"].ToString());
						if (!row.IsNull("Printer12"))
							oItemsGroup.Printer12 = Convert.ToBoolean(row["Printer12"].ToString());
						if (!row.IsNull("Printer13"))
							oItemsGroup.Printer13 = Convert.ToBoolean(row["Printer13"].ToString());
						if (!row.IsNull("Printer14"))
							oItemsGroup.Printer14 = Convert.ToBoolean(row["Printer14"].ToString());
						if (!row.IsNull("Printer15"))
							oItemsGroup.Printer15 = Convert.ToBoolean(row["Printer15"].ToString());
						if (!row.IsNull("Printer16"))
							oItemsGroup.Printer16 = Convert.ToBoolean(row["Printer16"].ToString());
						if (!row.IsNull("Printer17"))
							oItemsGroup.Printer17 = Convert.ToBoolean(row["Printer17"].ToString());
						if (!row.IsNull("Printer18"))
							oItemsGroup.Printer18 = Convert.ToBoolean(row["Printer18"].ToString());
						if (!row.IsNull("Printer19"))
							oItemsGroup.Printer19 = Convert.ToBoolean(row["Printer19"].ToString());
						if (!row.IsNull("Printer20"))
							oItemsGroup.Printer20 = Convert.ToBoolean(row["Printer20"].ToString());
						if (!row.IsNull("Remote1"))
							oItemsGroup.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
						if (!row.IsNull("Remote2"))
							oItemsGroup.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
						if (!row.IsNull("Remote3"))
							oItemsGroup.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
						if (!row.IsNull("Remote4"))
							oItemsGroup.Remote4 = Convert.ToInt32(row["Remote4"].ToString());
						if (!row.IsNull("Remote5"))
							oItemsGroup.Remote5 = Convert.ToInt32(row["Remote5"].ToString());
						if (!row.IsNull("StockControl"))
							oItemsGroup.StockControl = Convert.ToBoolean(row["StockControl"].ToString());
						if (!row.IsNull("Calories"))
							oItemsGroup.Calories = StringUtils.StringToDecimal(row["Calories"].ToString());
						if (!row.IsNull("Proteins"))
							oItemsGroup.Proteins = StringUtils.StringToDecimal(row["Proteins"].ToString());
						if (!row.IsNull("Fats"))
							oItemsGroup.Fats = StringUtils.StringToDecimal(row["Fats"].ToString());
						if (!row.IsNull("CarbonHydrates"))
							oItemsGroup.CarbonHydrates = StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
						if (!row.IsNull("Image"))
							oItemsGroup.Image = row["Image"].ToString();
						// adição do artigo "Video"
						if (!row.IsNull("Video"))
							oItemsGroup.Video = row["Video"].ToString();
						if (!row.IsNull("ExtraDescription"))
							oItemsGroup.ExtraDescription = row["ExtraDescription"].ToString();
						// A missing SyncStamp is replaced by the current time, so every returned
						// group carries a stamp.
						if (!row.IsNull("SyncStamp"))
							oItemsGroup.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
						else 
							oItemsGroup.SyncStamp = DateTime.Now;

						// Here the visibility flags go through Convert.ToBoolean on their text,
						// unlike GetItemsGroupsArrayList, which treats any text other than "0" as
						// true.
						if (!row.IsNull("VisibleOnFAMIX"))
							oItemsGroup.VisibleOnFAMIX = Convert.ToBoolean(row["VisibleOnFAMIX"].ToString());
						if (!row.IsNull("VisibleOnAUTOPLU"))
							oItemsGroup.VisibleOnAUTOPLU = Convert.ToBoolean(row["VisibleOnAUTOPLU"].ToString());
						if (!row.IsNull("VisibleOnDELIVERY"))
							oItemsGroup.VisibleOnDELIVERY = Convert.ToBoolean(row["VisibleOnDELIVERY"].ToString());
						// Like the other visibility columns, a null VisibleOnMobile leaves the
						// property at its initial value.
						if (!row.IsNull("VisibleOnMobile"))
							oItemsGroup.VisibleOnMobile = Convert.ToBoolean(row["VisibleOnMobile"].ToString());
						// Data comes from the joined ExtraConfigData row and is only non-null when
						// that join matched. Its XML text is deserialized into a fresh
						// ItemGroupExtraConfigData; groups without it keep ExtraConfigData at its
						// initial value.
						if (!row.IsNull("Data")) {
							string strXML = row["Data"].ToString();
							oItemsGroup.ExtraConfigData = new ItemGroupExtraConfigData();
							oItemsGroup.ExtraConfigData.Deserialize(strXML);
						}

						// Groups are added in the query's ItemsGroups.Id order.
						groupsList.Add(oItemsGroup);
					}
				}
				return groupsList;
			} catch (Exception ex) {
				// Any failure, whether in the query or in converting a single row, discards the
				// groups read so far and yields null.
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Used to fill the Items Groups Treeview
		/// </summary>
		/// <returns>Array List of Data base Entities</returns>
		public ArrayList GetItemsGroupsArrayList() {
			// The list is created outside the try so the catch can return it: if row 3 fails to
			// convert, the caller receives the first two groups rather than null.
			DataTable dt = new DataTable();
			DataRow row;
			ArrayList list = new ArrayList();
			ItemGroupBE oItemsGroup;
			// Columns are listed explicitly and there is no join, so ExtraConfigData is never
			// filled here. The three ifnull wrappers turn a null flag into 1, so those groups
			// count as visible; VisibleOnMobile has no ifnull and can still come back null.
			string strSql = "Select " + 
					"Id," + 
					"IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission, MaxDiscount" + 
					", OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3" + 
					", Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13" + 
					", Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3" + 
					", Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp" +
				    ", ifnull(cast(VisibleOnFAMIX as integer),1) as VisibleOnFAMIX" +
				    ", ifnull(cast(VisibleOnAUTOPLU as integer),1) as VisibleOnAUTOPLU" +
				    ", ifnull(cast(VisibleOnDELIVERY as integer),1) as VisibleOnDELIVERY" +
				    ", cast(VisibleOnMobile as Integer) as VisibleOnMobile " +
					"From ItemsGroups Order by Id ;";
			try {
				// A null result from GetDataTable skips the loop and returns the empty list.
				dt = Db.CurrentDatabase.GetDataTable(strSql);
				if (dt != null)
					for (int i = 0; i < dt.Rows.Count; i++) {
						row = dt.Rows[i];
						oItemsGroup = new ItemGroupBE();
						if (!row.IsNull("Id"))
							oItemsGroup.Id = Convert.ToInt32(row["Id"].ToString());
						if (!row.IsNull("IdParent"))
							oItemsGroup.IdParent = Convert.ToInt32(row["IdParent"].ToString());
						if (!row.IsNull("ParentOrder")) 
							oItemsGroup.ParentOrder = Convert.ToInt32(row["ParentOrder"].ToString());
						if (!row.IsNull("Description"))
							oItemsGroup.Description = row["Description"].ToString();
	
						if (!row.IsNull("ItemType"))
							oItemsGroup.ItemType = Convert.ToInt32(row["ItemType"].ToString());
						if (!row.IsNull("UnitOfSale"))
							oItemsGroup.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
						if (!row.IsNull("ProductionWarehouse"))
							oItemsGroup.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
						if (!row.IsNull("SaleComission"))
							oItemsGroup.SaleComission = StringUtils.StringToDecimal(row["SaleComission"].ToString());
						if (!row.IsNull("MaxDiscount"))
							oItemsGroup.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
						
						if (!row.IsNull("OrdersPrintingOrder"))
							oItemsGroup.OrdersPrintingOrder = Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
						if (!row.IsNull("DocumentsPrintingOrder"))
							oItemsGroup.DocumentsPrintingOrder = Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
						if (!row.IsNull("ReplacementReportsIncluded"))
							oItemsGroup.ReplacementReportsIncluded = Convert.ToBoolean(row["ReplacementReportsIncluded"].ToString());
	
						if (!row.IsNull("Printer1"))
							oItemsGroup.Printer1 = Convert.ToBoolean(row["Printer1"].ToString());
						if (!row.IsNull("Printer2"))
							oItemsGroup.Printer2 = Convert.ToBoolean(row["Printer2"].ToString());
						if (!row.IsNull("Printer3"))
							oItemsGroup.Printer3 = Convert.ToBoolean(row["Printer3"].ToString());
						if (!row.IsNull("Printer4"))
							oItemsGroup.Printer4 = Convert.ToBoolean(row["Printer4"].ToString());
						if (!row.IsNull("Printer5"))
							oItemsGroup.Printer5 = Convert.ToBoolean(row["Printer5"].ToString());
						if (!row.IsNull("Printer6"))
							oItemsGroup.Printer6 = Convert.ToBoolean(row["Printer6"].ToString());
						if (!row.IsNull("Printer7"))
							oItemsGroup.Printer7 = Convert.ToBoolean(row["Printer7"].ToString());
						if (!row.IsNull("Printer8"))
							oItemsGroup.Printer8 = Convert.ToBoolean(row["Printer8"].ToString());
						if (!row.IsNull("Printer9"))
							oItemsGroup.Printer9 = Convert.ToBoolean(row["Printer9"].ToString());
						if (!row.IsNull("Printer10"))
							oItemsGroup.Printer10 = Convert.ToBoolean(row["Printer10"].ToString());
						if (!row.IsNull("Printer11"))
							oItemsGroup.Printer11 = Convert.ToBoolean(row["Printer11"].ToString());
						if (!row.IsNull("Printer12"))
							oItemsGroup.Printer12 = Convert.ToBoolean(row["Printer12"].ToString());
						if (!row.IsNull("Printer13"))
							oItemsGroup.Printer13 = Convert.ToBoolean(row["Printer13"].ToString());
						if (!row.IsNull("Printer14"))
							oItemsGroup.Printer14 = Convert.ToBoolean(row["Printer14"].ToString());
						if (!row.IsNull("Printer15"))
							oItemsGroup.Printer15 = Convert.ToBoolean(row["Printer15"].ToString());
						if (!row.IsNull("Printer16"))
							oItemsGroup.Printer16 = Convert.ToBoolean(row["Printer16"].ToString());
						if (!row.IsNull("Printer17"))
							oItemsGroup.Printer17 = Convert.ToBoolean(row["Printer17"].ToString());
						if (!row.IsNull("Printer18"))
							oItemsGroup.Printer18 = Convert.ToBoolean(row["Printer18"].ToString());
						if (!row.IsNull("Printer19"))
							oItemsGroup.Printer19 = Convert.ToBoolean(row["Printer19"].ToString());
						if (!row.IsNull("Printer20"))
							oItemsGroup.Printer20 = Convert.ToBoolean(row["Printer20"].ToString());
											
						if (!row.IsNull("Remote1"))
							oItemsGroup.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
						if (!row.IsNull("Remote2"))
							oItemsGroup.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
						if (!row.IsNull("Remote3"))
							oItemsGroup.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
						if (!row.IsNull("Remote4"))
							oItemsGroup.Remote4 = Convert.ToInt32(row["Remote4"].ToString());
						if (!row.IsNull("Remote5"))
							oItemsGroup.Remote5 = Convert.ToInt32(row["Remote5"].ToString());
						if (!row.IsNull("StockControl"))
							oItemsGroup.StockControl = Convert.ToBoolean(row["StockControl"].ToString());
	
						if (!row.IsNull("Calories"))
							oItemsGroup.Calories = StringUtils.StringToDecimal(row["Calories"].ToString());
						if (!row.IsNull("Proteins"))
							oItemsGroup.Proteins = StringUtils.StringToDecimal(row["Proteins"].ToString());
						if (!row.IsNull("Fats"))
							oItemsGroup.Fats = StringUtils.StringToDecimal(row["Fats"].ToString());
						if (!row.IsNull("CarbonHydrates"))
							oItemsGroup.CarbonHydrates = StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
	
						if (!row.IsNull("Image"))
							oItemsGroup.Image = row["Image"].ToString();
						// adição do artigo "Video"
						if (!row.IsNull("Video"))
							oItemsGroup.Video = row["Video"].ToString();
						if (!row.IsNull("ExtraDescription"))
							oItemsGroup.ExtraDescription = row["ExtraDescription"].ToString();
						if (!row.IsNull("SyncStamp"))
							oItemsGroup.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
						else 
							oItemsGroup.SyncStamp = DateTime.Now;

						// The comparison is against the text "0" only: "1", or any other text,
						// gives true.
						if (!row.IsNull("VisibleOnFAMIX"))
							oItemsGroup.VisibleOnFAMIX = (row["VisibleOnFAMIX"].ToString() == "0" ? false : true);
						if (!row.IsNull("VisibleOnAUTOPLU"))
							oItemsGroup.VisibleOnAUTOPLU = (row["VisibleOnAUTOPLU"].ToString() == "0" ? false : true);
						if (!row.IsNull("VisibleOnDELIVERY"))
							oItemsGroup.VisibleOnDELIVERY = (row["VisibleOnDELIVERY"].ToString() == "0" ? false : true);
						// VisibleOnMobile is read without an IsNull check; a null value's text is
						// not "0", so it is set to true, matching the default the other three
						// flags get from ifnull in the query.
						oItemsGroup.VisibleOnMobile = (row["VisibleOnMobile"].ToString() == "0" ? false : true);

						list.Add(oItemsGroup);
					}
				// The list holds ItemGroupBE objects as untyped entries, in Id order.
				return list;
			} catch (Exception ex) {
				Log.Write(ex);
				return list;
			}
		}

		/// <summary>
		/// With parentGroup 0 or above, returns the direct children of that group ordered by
		/// ParentOrder then Description; with a negative value, returns the root groups (IdParent 0
		/// or null) ordered by Id. Null IdParent and ParentOrder come back as 0.
		/// </summary>
		public DataTable GetItemsGroupsTreeList(int parentGroup) {
			string strSql = "select " +
				"	Id" +
				",ifnull(IdParent,0) as IdParent" +
				",ifnull(ParentOrder,0) as ParentOrder" + 
				", Description " +
				"from ItemsGroups ";

			// With parentGroup 5 the query ends in "Where IdParent = 5 order by
			// ParentOrder,Description;". Passing 0 matches only rows stored as 0, not rows with a
			// null IdParent; the negative branch covers both.
			if (parentGroup > -1)
				strSql += "Where IdParent = " + parentGroup.ToString() + " order by ParentOrder,Description;";
			else
				strSql += "Where (IdParent = 0 or IdParent is null) Order by Id";
			
			try {
				DataTable dt = Db.CurrentDatabase.GetDataTable(strSql);
				return dt;
			} catch (Exception ex) {
				Log.Write(ex);
				// On failure the caller gets an empty DataTable with no columns instead of null.
				return new DataTable();
			}
		}

		/// <summary>
		/// Suggests max(Id) + 1: ids 1, 2 and 7 give 8, and an empty table gives ifnull(null,0) + 1
		/// = 1. Gaps below the maximum are not reused, and 0 means no row came back or the query
		/// failed.
		/// </summary>
		public int GetItemsGroupsNextSugestedId() {
			string strSql = "Select ifnull(max(Id),0) + 1 from ItemsGroups;";
			try {
				DataRow dr = Db.CurrentDatabase.GetDataRow(strSql);
				if (dr != null) {
					return Convert.ToInt32(dr[0].ToString());
				} else 
					return 0;
			} catch (Exception ex) {
				Log.Write(ex);
				return 0;
			}
		}

		/// <summary>
		/// Checkks if the itemGroup movement is possible. avoiding infinite recursion
		/// </summary>
		/// <param name="originalGroup">original group edited</param>
		/// <param name="destinationGroup">Parent Group</param>
		public bool CheckIfItemGroupIsPossible(int originalGroup,int destinationGroup) {
			// Walks upward from destinationGroup one parent per call, recursing until a parent of
			// 0 is reached; the query for id 0 normally finds no row, so that call returns true.
			// There is no try block, so database errors reach the caller.
			string strSql = "select id,ifnull(idparent,0) as idparent from ItemsGroups where id = " + destinationGroup.ToString() + ";";
			DataTable dt = Db.CurrentDatabase.GetDataTable(strSql);
			int parentgroup = 0;
			if (dt != null) {
				for (int i = 0; i < dt.Rows.Count; i++) {
					parentgroup = Convert.ToInt32(dt.Rows[i]["idparent"].ToString());
					// Refuses the move when a group names itself as parent, or when originalGroup
					// is an ancestor of the destination. Example: 1 is a root, 2 has parent 1, 3
					// has parent 2; moving 1 under 3 checks 3's parent 2, then recurses to 2,
					// whose parent 1 equals originalGroup, so false.
					if ((parentgroup == destinationGroup) || originalGroup == parentgroup) {
						return false;
					} else {
						// A false result from any ancestor level propagates straight up and
						// rejects the move.
						if (!CheckIfItemGroupIsPossible(originalGroup, parentgroup))
							return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true only when no Items row references this GroupId. Only items directly in the
		/// group are checked, not items in its subgroups or the subgroups themselves. There is no
		/// try block, so failures reach the caller.
		/// </summary>
		public bool CanDeleteItemGroup(int groupId) {
			string strSql = "select 1 from Items where GroupId = " + groupId.ToString() + ";";
			DataTable dt = Db.CurrentDatabase.GetDataTable(strSql);
			if (dt.Rows.Count > 0)
				return false;
			return true;
		}

		/// <summary>
		/// Returns all Groups that have products associated
		/// </summary>
		/// <returns>Datatable</returns>
		public DataTable GetDataTableOfAllGroupsWithProducts() {
			// Stays null when the query throws, so callers get null on failure rather than an
			// empty table.
			DataTable dataReaderItems = null;
			try	{				
				// Grouping by Id returns one row per group that holds products.
				dataReaderItems = Db.CurrentDatabase.GetDataTable("SELECT " +
						"ItemsGroups.Id, " +
						"ItemsGroups.Description, " +
						"ItemsGroups.IdParent " +
					"FROM " +
						"ItemsGroups " +
						"INNER JOIN Items ON ItemsGroups.Id = Items.GroupId " +
					"GROUP BY " +
						"ItemsGroups.Id ");
			} catch (Exception ex) {
				Log.Write(ex);
			}
			// Returns the query result, or null when the catch above ran.
			return dataReaderItems;
		}

		#endregion
	}
}
