/*
 * Maps ItemGroupBE objects to rows of the ItemsGroups MySQL table. Insert, update and delete each
 * build named parameters, hand the object to an ExtendableObjectDataProvider, and then run their
 * SQL through ExecuteCommand. The select reads one row by Id through GetDataRow and copies its
 * columns back onto a new ItemGroupBE. In the three writes the provider call comes first, so it
 * has already run when the SQL itself fails. Every method logs any exception with Log.Write and
 * rethrows it. SyncStamp is written from the clock on each insert and update, not taken from the
 * object.
 */
using System;
using System.Data;
using System.Data.Common;

using MySql.Data.MySqlClient;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data.Providers;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		#region ItemGroup

		/// <summary>
		/// Inserts one ItemGroupBE as a new row and returns whatever ExecuteCommand reports for the
		/// statement. The Id column is filled from itemGroup.Id as given, so the caller must set
		/// the Id before calling.
		/// </summary>
		public int ItemGroupInsert(ItemGroupBE itemGroup)
		{
			// Fifty-one slots, indices 0 to 50, one for each placeholder in cmdText. Adding a
			// column means enlarging this array, adding the placeholder to the SQL and filling the
			// new slot, and all three must stay in step.
			MySqlParameter[] dataParameters = new MySqlParameter[51];
			// Columns and values pair up by position in the SQL, but parameters bind by name. The
			// order of the array entries below is therefore free, while every @p_ name must match
			// exactly, including the capitalised @p_VisibleOnDELIVERY.
			string cmdText = @"Insert into ItemsGroups(                    Id, IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission, MaxDiscount                    , OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3                    , Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13                    , Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3                    , Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp, VisibleOnFAMIX, VisibleOnAUTOPLU,VisibleOnDELIVERY, Commission                     , VisibleOnMobile                )values(                    @p_id, @p_idParent, @p_parentOrder, @p_description, @p_itemType, @p_unitOfSale, @p_productionWarehouse, @p_saleComission                    , @p_maxDiscount, @p_ordersPrintingOrder, @p_documentsPrintingOrder, @p_replacementReportsIncluded, @p_printer1                    , @p_printer2, @p_printer3, @p_printer4, @p_printer5, @p_printer6, @p_printer7, @p_printer8, @p_printer9                    , @p_printer10, @p_printer11, @p_printer12, @p_printer13, @p_printer14, @p_printer15, @p_printer16, @p_printer17                    , @p_printer18, @p_printer19, @p_printer20, @p_remote1, @p_remote2, @p_remote3, @p_remote4, @p_remote5                    , @p_stockControl, @p_calories, @p_proteins, @p_fats, @p_carbonHydrates, @p_image, @p_video, @p_extraDescription, @p_syncStamp, @p_visibleOnFAMIX, @p_visibleOnAUTOPLU,@p_VisibleOnDELIVERY, @p_commission                     , @p_visibleOnMobile );";
			// The -1 starting value is never returned: the method either returns what
			// ExecuteCommand gave or rethrows from the catch.
			int res = -1;

			try
			{



				// Each MySqlParameter is built from a name and a value, so its MySQL type is
				// inferred from the .NET type of the property.
				dataParameters[0] = new MySqlParameter("@p_id", itemGroup.Id);
				dataParameters[1] = new MySqlParameter("@p_idParent", itemGroup.IdParent);
				dataParameters[2] = new MySqlParameter("@p_parentOrder", itemGroup.ParentOrder);
				dataParameters[3] = new MySqlParameter("@p_description", itemGroup.Description);
				dataParameters[4] = new MySqlParameter("@p_itemType", itemGroup.ItemType);
				dataParameters[5] = new MySqlParameter("@p_unitOfSale", itemGroup.UnitOfSale);
				dataParameters[6] = new MySqlParameter("@p_productionWarehouse", itemGroup.ProductionWarehouse);
				dataParameters[7] = new MySqlParameter("@p_saleComission", itemGroup.SaleComission);
				dataParameters[8] = new MySqlParameter("@p_maxDiscount", itemGroup.MaxDiscount);
				dataParameters[9] = new MySqlParameter("@p_ordersPrintingOrder", itemGroup.OrdersPrintingOrder);
				dataParameters[10] = new MySqlParameter("@p_documentsPrintingOrder", itemGroup.DocumentsPrintingOrder);
				dataParameters[11] = new MySqlParameter("@p_replacementReportsIncluded", itemGroup.ReplacementReportsIncluded);
				dataParameters[12] = new MySqlParameter("@p_printer1", itemGroup.Printer1);
				dataParameters[13] = new MySqlParameter("@p_printer2", itemGroup.Printer2);
				dataParameters[14] = new MySqlParameter("@p_printer3", itemGroup.Printer3);
				dataParameters[15] = new MySqlParameter("@p_printer4", itemGroup.Printer4);
				dataParameters[16] = new MySqlParameter("@p_printer5", itemGroup.Printer5);
				dataParameters[17] = new MySqlParameter("@p_printer6", itemGroup.Printer6);
				dataParameters[18] = new MySqlParameter("@p_printer7", itemGroup.Printer7);
				dataParameters[19] = new MySqlParameter("@p_printer8", itemGroup.Printer8);
				dataParameters[20] = new MySqlParameter("@p_printer9", itemGroup.Printer9);
				dataParameters[21] = new MySqlParameter("@p_printer10", itemGroup.Printer10);
				dataParameters[22] = new MySqlParameter("@p_printer11", itemGroup.Printer11);
				dataParameters[23] = new MySqlParameter("@p_printer12", itemGroup.Printer12);
				dataParameters[24] = new MySqlParameter("@p_printer13", itemGroup.Printer13);
				dataParameters[25] = new MySqlParameter("@p_printer14", itemGroup.Printer14);
				dataParameters[26] = new MySqlParameter("@p_printer15", itemGroup.Printer15);
				dataParameters[27] = new MySqlParameter("@p_printer16", itemGroup.Printer16);
				dataParameters[28] = new MySqlParameter("@p_printer17", itemGroup.Printer17);
				dataParameters[29] = new MySqlParameter("@p_printer18", itemGroup.Printer18);
				dataParameters[30] = new MySqlParameter("@p_printer19", itemGroup.Printer19);
				dataParameters[31] = new MySqlParameter("@p_printer20", itemGroup.Printer20);
				dataParameters[32] = new MySqlParameter("@p_remote1", itemGroup.Remote1);
				dataParameters[33] = new MySqlParameter("@p_remote2", itemGroup.Remote2);
				dataParameters[34] = new MySqlParameter("@p_remote3", itemGroup.Remote3);
				dataParameters[35] = new MySqlParameter("@p_remote4", itemGroup.Remote4);
				dataParameters[36] = new MySqlParameter("@p_remote5", itemGroup.Remote5);
				dataParameters[37] = new MySqlParameter("@p_stockControl", itemGroup.StockControl);
				dataParameters[38] = new MySqlParameter("@p_calories", itemGroup.Calories);
				dataParameters[39] = new MySqlParameter("@p_proteins", itemGroup.Proteins);
				dataParameters[40] = new MySqlParameter("@p_fats", itemGroup.Fats);
				dataParameters[41] = new MySqlParameter("@p_carbonHydrates", itemGroup.CarbonHydrates);
				dataParameters[42] = new MySqlParameter("@p_image", itemGroup.Image);
				dataParameters[43] = new MySqlParameter("@p_video", itemGroup.Video);
				dataParameters[44] = new MySqlParameter("@p_extraDescription", itemGroup.ExtraDescription);
				// SyncStamp takes the current local time, so any SyncStamp already on the object
				// is ignored. Two writes a second apart store two different stamps.
				dataParameters[45] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				dataParameters[46] = new MySqlParameter("@p_visibleOnFAMIX", itemGroup.VisibleOnFAMIX);
				dataParameters[47] = new MySqlParameter("@p_visibleOnAUTOPLU", itemGroup.VisibleOnAUTOPLU);
				dataParameters[48] = new MySqlParameter("@p_VisibleOnDELIVERY", itemGroup.VisibleOnDELIVERY);
				dataParameters[49] = new MySqlParameter("@p_commission", itemGroup.Commission);
				dataParameters[50] = new MySqlParameter("@p_visibleOnMobile", itemGroup.VisibleOnMobile);

				// The provider gets the same object before the row is inserted. If its Save
				// throws, the insert never runs; if the insert throws, Save has already returned.
				ExtendableObjectDataProvider<ItemGroupBE> itemGroupEOPSync = new ExtendableObjectDataProvider<ItemGroupBE>();
				itemGroupEOPSync.Save(itemGroup, false);

				// Any database error from the statement arrives here as an exception and goes to
				// the catch below.
				res = this.ExecuteCommand(cmdText, dataParameters);

			}
			catch (Exception ex)
			{
				// Logs and then rethrows, so the error is both recorded and passed on to the
				// caller rather than swallowed.
				Log.Write(ex);
				throw ex;
			}

			return res;
		}

		/// <summary>
		/// Overwrites every column except Id in the row whose Id matches itemGroup.Id. Because Id
		/// appears only in the Where clause, this method cannot change it. When no row has that Id,
		/// the statement matches nothing and ExecuteCommand's result is returned as usual.
		/// </summary>
		public int ItemGroupUpdate(ItemGroupBE itemGroup)
		{
			MySqlParameter[] dataParameters = new MySqlParameter[51];
			// Uses the same 51 named placeholders as the insert, with @p_id used only in the Where
			// clause. The parameter array below is therefore identical to the insert's.
			string cmdText = @"Update ItemsGroups    Set             IdParent = @p_idParent, ParentOrder = @p_parentOrder, Description = @p_description, ItemType = @p_itemType            , UnitOfSale = @p_unitOfSale, ProductionWarehouse = @p_productionWarehouse, SaleComission = @p_saleComission            , MaxDiscount = @p_maxDiscount, OrdersPrintingOrder = @p_ordersPrintingOrder, DocumentsPrintingOrder = @p_documentsPrintingOrder            , ReplacementReportsIncluded = @p_replacementReportsIncluded, Printer1 = @p_printer1, Printer2 = @p_printer2            , Printer3 = @p_printer3, Printer4 = @p_printer4, Printer5 = @p_printer5, Printer6 = @p_printer6, Printer7 = @p_printer7            , Printer8 = @p_printer8, Printer9 = @p_printer9, Printer10 = @p_printer10, Printer11 = @p_printer11, Printer12 = @p_printer12            , Printer13 = @p_printer13, Printer14 = @p_printer14, Printer15 = @p_printer15, Printer16 = @p_printer16            , Printer17 = @p_printer17, Printer18 = @p_printer18, Printer19 = @p_printer19, Printer20 = @p_printer20    
				      , Remote1 = @p_remote1, Remote2 = @p_remote2, Remote3 = @p_remote3, Remote4 = @p_remote4, Remote5 = @p_remote5            , StockControl = @p_stockControl, Calories = @p_calories, Proteins = @p_proteins, Fats = @p_fats, CarbonHydrates = @p_carbonHydrates            , Image = @p_image, Video = @p_video, ExtraDescription = @p_extraDescription, SyncStamp = @p_syncStamp, VisibleOnFAMIX = @p_visibleOnFAMIX, VisibleOnAUTOPLU = @p_visibleOnAUTOPLU, VisibleOnDELIVERY = @p_VisibleOnDELIVERY, Commission = @p_commission             , VisibleOnMobile = @p_visibleOnMobile                 Where            Id = @p_id;";
			int res = -1;

			try
			{
				dataParameters[0] = new MySqlParameter("@p_id", itemGroup.Id);
				dataParameters[1] = new MySqlParameter("@p_idParent", itemGroup.IdParent);
				dataParameters[2] = new MySqlParameter("@p_parentOrder", itemGroup.ParentOrder);
				dataParameters[3] = new MySqlParameter("@p_description", itemGroup.Description);
				dataParameters[4] = new MySqlParameter("@p_itemType", itemGroup.ItemType);
				dataParameters[5] = new MySqlParameter("@p_unitOfSale", itemGroup.UnitOfSale);
				dataParameters[6] = new MySqlParameter("@p_productionWarehouse", itemGroup.ProductionWarehouse);
				dataParameters[7] = new MySqlParameter("@p_saleComission", itemGroup.SaleComission);
				dataParameters[8] = new MySqlParameter("@p_maxDiscount", itemGroup.MaxDiscount);
				dataParameters[9] = new MySqlParameter("@p_ordersPrintingOrder", itemGroup.OrdersPrintingOrder);
				dataParameters[10] = new MySqlParameter("@p_documentsPrintingOrder", itemGroup.DocumentsPrintingOrder);
				dataParameters[11] = new MySqlParameter("@p_replacementReportsIncluded", itemGroup.ReplacementReportsIncluded);
				dataParameters[12] = new MySqlParameter("@p_printer1", itemGroup.Printer1);
				dataParameters[13] = new MySqlParameter("@p_printer2", itemGroup.Printer2);
				dataParameters[14] = new MySqlParameter("@p_printer3", itemGroup.Printer3);
				dataParameters[15] = new MySqlParameter("@p_printer4", itemGroup.Printer4);
				dataParameters[16] = new MySqlParameter("@p_printer5", itemGroup.Printer5);
				dataParameters[17] = new MySqlParameter("@p_printer6", itemGroup.Printer6);
				dataParameters[18] = new MySqlParameter("@p_printer7", itemGroup.Printer7);
				dataParameters[19] = new MySqlParameter("@p_printer8", itemGroup.Printer8);
				dataParameters[20] = new MySqlParameter("@p_printer9", itemGroup.Printer9);
				dataParameters[21] = new MySqlParameter("@p_printer10", itemGroup.Printer10);
				dataParameters[22] = new MySqlParameter("@p_printer11", itemGroup.Printer11);
				dataParameters[23] = new MySqlParameter("@p_printer12", itemGroup.Printer12);
				dataParameters[24] = new MySqlParameter("@p_printer13", itemGroup.Printer13);
				dataParameters[25] = new MySqlParameter("@p_printer14", itemGroup.Printer14);
				dataParameters[26] = new MySqlParameter("@p_printer15", itemGroup.Printer15);
				dataParameters[27] = new MySqlParameter("@p_printer16", itemGroup.Printer16);
				dataParameters[28] = new MySqlParameter("@p_printer17", itemGroup.Printer17);
				dataParameters[29] = new MySqlParameter("@p_printer18", itemGroup.Printer18);
				dataParameters[30] = new MySqlParameter("@p_printer19", itemGroup.Printer19);
				dataParameters[31] = new MySqlParameter("@p_printer20", itemGroup.Printer20);
				dataParameters[32] = new MySqlParameter("@p_remote1", itemGroup.Remote1);
				dataParameters[33] = new MySqlParameter("@p_remote2", itemGroup.Remote2);
				dataParameters[34] = new MySqlParameter("@p_remote3", itemGroup.Remote3);
				dataParameters[35] = new MySqlParameter("@p_remote4", itemGroup.Remote4);
				dataParameters[36] = new MySqlParameter("@p_remote5", itemGroup.Remote5);
				dataParameters[37] = new MySqlParameter("@p_stockControl", itemGroup.StockControl);
				dataParameters[38] = new MySqlParameter("@p_calories", itemGroup.Calories);
				dataParameters[39] = new MySqlParameter("@p_proteins", itemGroup.Proteins);
				dataParameters[40] = new MySqlParameter("@p_fats", itemGroup.Fats);
				dataParameters[41] = new MySqlParameter("@p_carbonHydrates", itemGroup.CarbonHydrates);
				dataParameters[42] = new MySqlParameter("@p_image", itemGroup.Image);
				dataParameters[43] = new MySqlParameter("@p_video", itemGroup.Video);
				dataParameters[44] = new MySqlParameter("@p_extraDescription", itemGroup.ExtraDescription);
				// As in the insert, the stamp is the current time rather than the object's own
				// SyncStamp.
				dataParameters[45] = new MySqlParameter("@p_syncStamp", DateTime.Now);
				dataParameters[46] = new MySqlParameter("@p_visibleOnFAMIX", itemGroup.VisibleOnFAMIX);
				dataParameters[47] = new MySqlParameter("@p_visibleOnAUTOPLU", itemGroup.VisibleOnAUTOPLU);
				dataParameters[48] = new MySqlParameter("@p_VisibleOnDELIVERY", itemGroup.VisibleOnDELIVERY);
				dataParameters[49] = new MySqlParameter("@p_commission", itemGroup.Commission);
				dataParameters[50] = new MySqlParameter("@p_visibleOnMobile", itemGroup.VisibleOnMobile);

				// The provider save runs before the Update, so the two stores are written in that
				// order. A failure in the Update therefore comes after Save has returned.
				ExtendableObjectDataProvider<ItemGroupBE> itemGroupEOPSync = new ExtendableObjectDataProvider<ItemGroupBE>();
				itemGroupEOPSync.Save(itemGroup, false);

				// Runs the Update with the same 51 parameters and returns its result unchanged.
				res = this.ExecuteCommand(cmdText, dataParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}

			return res;
		}

		/// <summary>
		/// Deletes the row whose Id equals itemGroup.Id. The SQL uses only that Id, while the whole
		/// object goes to the provider.
		/// </summary>
		public int ItemGroupDelete(ItemGroupBE itemGroup)
		{
			MySqlParameter[] dataParameters = new MySqlParameter[1];
			string cmdText = @"Delete from ItemsGroups    Where            Id = @p_id;";
			int res = -1;

			try
			{
				// The provider delete runs first. If it throws, the Id parameter is never built
				// and the row stays in ItemsGroups.
				ExtendableObjectDataProvider<ItemGroupBE> itemGroupEOPSync = new ExtendableObjectDataProvider<ItemGroupBE>();
				itemGroupEOPSync.Delete(itemGroup);

				dataParameters[0] = new MySqlParameter("@p_id", itemGroup.Id);

				// Returns what ExecuteCommand reports. When no row matches, the Delete simply
				// affects nothing and this code raises no error of its own.
				res = this.ExecuteCommand(cmdText, dataParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}

			return res;
		}

		/// <summary>
		/// Loads one item group by Id, or returns null when no row is found. Numeric and text
		/// columns fall back to 0 or an empty string when DBNull. Most boolean flags are set only
		/// when the column has a value, and otherwise keep whatever a new ItemGroupBE starts with.
		/// </summary>
		public ItemGroupBE ItemGroupSelect(int itemGroupId)
		{
			MySqlParameter[] dataParameters = new MySqlParameter[1];
			// Id is not selected because the caller's itemGroupId is placed on the object
			// directly. The three VisibleOn flags are wrapped in ifnull(...,1) and cast to signed,
			// so a stored NULL reaches the code as the integer 1, never as DBNull.
			string cmdText = @"Select             IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission, MaxDiscount            , OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1, Printer2, Printer3            , Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10, Printer11, Printer12, Printer13            , Printer14, Printer15, Printer16, Printer17, Printer18, Printer19, Printer20, Remote1, Remote2, Remote3            , Remote4, Remote5, StockControl, Calories, Proteins, Fats, CarbonHydrates, Image, Video, ExtraDescription, SyncStamp, cast(ifnull(VisibleOnFAMIX,1) as signed) as VisibleOnFAMIX, cast(ifnull(VisibleOnAUTOPLU,1) as signed) as VisibleOnAUTOPLU, cast(ifnull(VisibleOnDELIVERY,1) as signed) as VisibleOnDELIVERY, Commission             , VisibleOnMobile            From ItemsGroups        Where            Id = @p_id;";
			DataRow row;
			ItemGroupBE itemGroup;

			try
			{
				dataParameters[0] = new MySqlParameter("@p_id", itemGroupId);

				row = this.GetDataRow(cmdText, dataParameters);

				// A null row means no group has this Id. The method then skips all mapping and
				// returns null.
				if (row != null)
				{
					itemGroup = new ItemGroupBE();

					// Id comes from the argument because the query does not return it.
					itemGroup.Id = itemGroupId;

					if (!row.IsNull("IdParent"))
					{
						// Integers go through ToString and Convert.ToInt32, so a stored 7 becomes
						// "7" and then 7. A value whose text is not a whole number, such as "3.5",
						// makes Convert.ToInt32 throw a FormatException, which is logged and
						// rethrown.
						itemGroup.IdParent = Convert.ToInt32(row["IdParent"].ToString());
					}
					else
					{
						// A NULL parent maps to 0, so after loading, 0 stands for both a NULL and
						// a stored 0.
						itemGroup.IdParent = 0;
					}

					if (!row.IsNull("ParentOrder"))
					{
						itemGroup.ParentOrder = Convert.ToInt32(row["ParentOrder"].ToString());
					}
					else
					{
						itemGroup.ParentOrder = 0;
					}

					if (!row.IsNull("Description"))
					{
						itemGroup.Description = row["Description"].ToString();
					}
					else
					{
						// A NULL description becomes an empty string, so callers never get a null
						// Description from this method.
						itemGroup.Description = "";
					}

					if (!row.IsNull("ItemType"))
					{
						itemGroup.ItemType = Convert.ToInt32(row["ItemType"].ToString());
					}
					else
					{
						itemGroup.ItemType = 0;
					}

					if (!row.IsNull("UnitOfSale"))
					{
						itemGroup.UnitOfSale = Convert.ToInt32(row["UnitOfSale"].ToString());
					}
					else
					{
						itemGroup.UnitOfSale = 0;
					}

					if (!row.IsNull("ProductionWarehouse"))
					{
						itemGroup.ProductionWarehouse = Convert.ToInt32(row["ProductionWarehouse"].ToString());
					}
					else
					{
						itemGroup.ProductionWarehouse = 0;
					}

					if (!row.IsNull("SaleComission"))
					{
						// Decimal columns are read through their text form by
						// StringUtils.StringToDecimal, and NULL becomes 0.
						itemGroup.SaleComission = StringUtils.StringToDecimal(row["SaleComission"].ToString());
					}
					else
					{
						itemGroup.SaleComission = 0;
					}

					if (!row.IsNull("MaxDiscount"))
					{
						itemGroup.MaxDiscount = StringUtils.StringToDecimal(row["MaxDiscount"].ToString());
					}
					else
					{
						itemGroup.MaxDiscount = 0;
					}

					if (!row.IsNull("OrdersPrintingOrder"))
					{
						itemGroup.OrdersPrintingOrder = Convert.ToInt32(row["OrdersPrintingOrder"].ToString());
					}
					else
					{
						itemGroup.OrdersPrintingOrder = 0;
					}

					if (!row.IsNull("DocumentsPrintingOrder"))
					{
						itemGroup.DocumentsPrintingOrder = Convert.ToInt32(row["DocumentsPrintingOrder"].ToString());
					}
					else
					{
						itemGroup.DocumentsPrintingOrder = 0;
					}

					// Boolean flags have no else branch. A NULL column leaves the property at the
					// default that a new ItemGroupBE gives it.
					if (!row.IsNull("ReplacementReportsIncluded"))
					{
						itemGroup.ReplacementReportsIncluded = DbUtil.GetBoolean(row["ReplacementReportsIncluded"]);
					}

					if (!row.IsNull("Printer1"))
					{
						itemGroup.Printer1 = DbUtil.GetBoolean(row["Printer1"]);
					}

					if (!row.IsNull("Printer2"))
					{
						itemGroup.Printer2 = DbUtil.GetBoolean(row["Printer2"]);
					}

					if (!row.IsNull("Printer3"))
					{
						itemGroup.Printer3 = DbUtil.GetBoolean(row["Printer3"]);
					}

					if (!row.IsNull("Printer4"))
					{
						itemGroup.Printer4 = DbUtil.GetBoolean(row["Printer4"]);
					}

					if (!row.IsNull("Printer5"))
					{
						itemGroup.Printer5 = DbUtil.GetBoolean(row["Printer5"]);
					}

					if (!row.IsNull("Printer6"))
					{
						itemGroup.Printer6 = DbUtil.GetBoolean(row["Printer6"]);
					}

					if (!row.IsNull("Printer7"))
					{
						itemGroup.Printer7 = DbUtil.GetBoolean(row["Printer7"]);
					}

					if (!row.IsNull("Printer8"))
					{
						itemGroup.Printer8 = DbUtil.GetBoolean(row["Printer8"]);
					}

					if (!row.IsNull("Printer9"))
					{
						itemGroup.Printer9 = DbUtil.GetBoolean(row["Printer9"]);
					}

					if (!row.IsNull("Printer10"))
					{
						itemGroup.Printer10 = DbUtil.GetBoolean(row["Printer10"]);
					}

					if (!row.IsNull("Printer11"))
					{
						itemGroup.Printer11 = DbUtil.GetBoolean(row["Printer11"]);
					}

					if (!row.IsNull("Printer12"))
					{
						itemGroup.Printer12 = DbUtil.GetBoolean(row["Printer12"]);
					}

					if (!row.IsNull("Printer13"))
					{
						itemGroup.Printer13 = DbUtil.GetBoolean(row["Printer13"]);
					}

					if (!row.IsNull("Printer14"))
					{
						itemGroup.Printer14 = DbUtil.GetBoolean(row["Printer14"]);
					}

					if (!row.IsNull("Printer15"))
					{
						itemGroup.Printer15 = DbUtil.GetBoolean(row["Printer15"]);
					}

					if (!row.IsNull("Printer16"))
					{
						itemGroup.Printer16 = DbUtil.GetBoolean(row["Printer16"]);
					}

					if (!row.IsNull("Printer17"))
					{
						itemGroup.Printer17 = DbUtil.GetBoolean(row["Printer17"]);
					}

					if (!row.IsNull("Printer18"))
					{
						itemGroup.Printer18 = DbUtil.GetBoolean(row["Printer18"]);
					}

					if (!row.IsNull("Printer19"))
					{
						itemGroup.Printer19 = DbUtil.GetBoolean(row["Printer19"]);
					}

					if (!row.IsNull("Printer20"))
					{
						itemGroup.Printer20 = DbUtil.GetBoolean(row["Printer20"]);
					}

					// The five Remote columns are read as integers, not as flags like the Printer
					// columns, and NULL maps to 0.
					if (!row.IsNull("Remote1"))
					{
						itemGroup.Remote1 = Convert.ToInt32(row["Remote1"].ToString());
					}
					else
					{
						itemGroup.Remote1 = 0;
					}

					if (!row.IsNull("Remote2"))
					{
						itemGroup.Remote2 = Convert.ToInt32(row["Remote2"].ToString());
					}
					else
					{
						itemGroup.Remote2 = 0;
					}

					if (!row.IsNull("Remote3"))
					{
						itemGroup.Remote3 = Convert.ToInt32(row["Remote3"].ToString());
					}
					else
					{
						itemGroup.Remote3 = 0;
					}

					if (!row.IsNull("Remote4"))
					{
						itemGroup.Remote4 = Convert.ToInt32(row["Remote4"].ToString());
					}
					else
					{
						itemGroup.Remote4 = 0;
					}

					if (!row.IsNull("Remote5"))
					{
						itemGroup.Remote5 = Convert.ToInt32(row["Remote5"].ToString());
					}
					else
					{
						itemGroup.Remote5 = 0;
					}

					if (!row.IsNull("StockControl"))
					{
						itemGroup.StockControl = DbUtil.GetBoolean(row["StockControl"]);
					}

					// Calories, Proteins, Fats and CarbonHydrates are decimals read the same way
					// as SaleComission, with NULL becoming 0.
					if (!row.IsNull("Calories"))
					{
						itemGroup.Calories = StringUtils.StringToDecimal(row["Calories"].ToString());
					}
					else
					{
						itemGroup.Calories = 0;
					}

					if (!row.IsNull("Proteins"))
					{
						itemGroup.Proteins = StringUtils.StringToDecimal(row["Proteins"].ToString());
					}
					else
					{
						itemGroup.Proteins = 0;
					}

					if (!row.IsNull("Fats"))
					{
						itemGroup.Fats = StringUtils.StringToDecimal(row["Fats"].ToString());
					}
					else
					{
						itemGroup.Fats = 0;
					}

					if (!row.IsNull("CarbonHydrates"))
					{
						itemGroup.CarbonHydrates = StringUtils.StringToDecimal(row["CarbonHydrates"].ToString());
					}
					else
					{
						itemGroup.CarbonHydrates = 0;
					}

					// Image, Video and ExtraDescription become an empty string when NULL, never
					// null.
					if (!row.IsNull("Image"))
					{
						itemGroup.Image = row["Image"].ToString();
					}
					else
					{
						itemGroup.Image = "";
					}

					if (!row.IsNull("Video"))
					{
						itemGroup.Video = row["Video"].ToString();
					}
					else
					{
						itemGroup.Video = "";
					}

					if (!row.IsNull("ExtraDescription"))
					{
						itemGroup.ExtraDescription = row["ExtraDescription"].ToString();
					}
					else
					{
						itemGroup.ExtraDescription = "";
					}

					if (!row.IsNull("SyncStamp"))
					{
						// The date goes through its string form and is parsed back by
						// Convert.ToDateTime using the current culture. A NULL stamp is replaced
						// by the time of this read, so repeated reads of such a row give different
						// stamps.
						itemGroup.SyncStamp = Convert.ToDateTime(row["SyncStamp"].ToString());
					}
					else
					{
						itemGroup.SyncStamp = DateTime.Now;
					}

					// Because of the ifnull in the query, these three columns are never DBNull
					// here. A NULL in the table arrives as 1 and is passed to DbUtil.GetBoolean
					// like any stored value.
					if (!row.IsNull("VisibleOnFAMIX"))
					{
						itemGroup.VisibleOnFAMIX = DbUtil.GetBoolean(row["VisibleOnFAMIX"]);
					}

					if (!row.IsNull("VisibleOnAUTOPLU"))
					{
						itemGroup.VisibleOnAUTOPLU = DbUtil.GetBoolean(row["VisibleOnAUTOPLU"]);
					}

					if (!row.IsNull("VisibleOnDELIVERY"))
					{
						itemGroup.VisibleOnDELIVERY = DbUtil.GetBoolean(row["VisibleOnDELIVERY"]);
					}

					// Unlike the other decimal columns, Commission has no else branch. A NULL
					// leaves the property at the default of a new ItemGroupBE instead of 0.
					if (!row.IsNull("Commission"))
					{
						itemGroup.Commission = StringUtils.StringToDecimal(row["Commission"].ToString());
					}

					// VisibleOnMobile goes to DbUtil.GetBoolean with no IsNull check. A NULL
					// column therefore reaches GetBoolean as DBNull.Value, and the outcome rests
					// on that method.
					itemGroup.VisibleOnMobile = DbUtil.GetBoolean(row["VisibleOnMobile"]);

					return itemGroup;
				}

				return null;
			}
			catch (Exception ex)
			{
				// Errors from GetDataRow or from any conversion above are logged and rethrown. The
				// method returns either a fully mapped object or null, never a partly filled one.
				Log.Write(ex);
				throw ex;
			}
		}

		#endregion
	}
}
