/*
 * Loads, deletes and searches rows of the Items table for the SQLite data access class. ItemSelect
 * by numeric id runs one parameterized query through GetDataRow and copies each column onto a new
 * ItemBE, turning the text of each value into ints, decimals, booleans, Guids or dates. ItemDelete
 * runs a parameterized delete through ExecuteCommand. GetItemsSearchList builds a literal SQL
 * string and runs it on Data.Db.CurrentDatabase instead of this instance, filling only Id, KeyId
 * and Description per item. The delete and the id lookup log and rethrow errors, while the search
 * logs and returns the items it has so far.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using Mono.Data.Sqlite;
using MySql.Data.MySqlClient;
using Npgsql;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Linq;
using System.Data.Common;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// Removes the row whose Id equals item.Id; only the Id property of the argument is read,
		/// so a caller can pass an ItemBE holding nothing else. The value returned is whatever
		/// ExecuteCommand returns for the statement.
		/// </summary>
		public int ItemDelete(ItemBE item)
		{
			SqliteParameter[] parameters = new SqliteParameter[1];
				string strSQL = @"Delete from Items    Where        Id = @p_id;";
							
			int result;
			try
			{
		
				// The parameter name has to match the @p_id placeholder in strSQL exactly, or the
				// statement runs with no value bound for the Id.
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters [0].Value = item.Id;
				result = this.ExecuteCommand(strSQL, parameters);
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			}

			return result;
		}
		
		/// <summary>
		/// Builds one ItemBE from the Items row with the given Id, or returns null when GetDataRow
		/// finds no row. Any failed conversion aborts the whole load and is rethrown, so a caller
		/// never gets a half-filled item.
		/// </summary>
		public ItemBE ItemSelect(int itemId)
		{
			ItemBE result = null;
			SqliteParameter[] parameters = new SqliteParameter[1];
			// The ifnull wrappers give fixed values for NULL columns before they reach C#:
			// GroupOnOrders, GroupOnKitchen, AskingPrice, GroupOnAccount, CapacityUnit and
			// FollowItem become 1; PurchasePrice, LocalPrinting, NotMinConsumption,
			// PreparationTime, KerbWeight, ShowComplements, Capacity and MaxQuantityFractionated
			// become 0. Those aliases keep the column names that the code below reads.
			string strSQL = @"Select         KeyId, GroupId, Description, ShortName1, ShortName2, ShortName3, ShortName4, ShortName5, Barcode, RetailPrice1    , RetailPrice2, RetailPrice3, RetailPrice4, RetailPrice5, Tax1, Tax2, Tax3, Tax4, Tax5, ItemType, UnitOfSale    , CurrentStock, WarningStock, ReplacementItem, ProductionWarehouse, SaleComission, MaxDiscount, OrdersPrintingOrder    , DocumentsPrintingOrder, Printer1, Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8    , Printer9, Printer10, Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18    , Printer19, Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, ReplacementReports, Calories, Proteins    , Fats, CarbonHydrates, Image, Video, ExtraDescription, RequiresQuantity, QuantityFromBalance, BarcodeType, ServiceTxAuto     , ifnull(GroupOnOrders,1) as GroupOnOrders, ifnull(PurchasePrice,0.00) as PurchasePrice,ifnull(LocalPrinting,0) as LocalPrinting 	 , ifnull(GroupOnKitchen,1) as GroupOnKitchen, ifnull(AskingPrice, 1) as AskingPrice, ifnull(NotMinConsumption,0) as NotMinConsumption     , ifnull(PreparationTime,0) as PreparationTime, SyncStamp, ifnull(GroupOnAccount,1) as GroupOnAccount, ifnull(KerbWeight,0) as KerbWeight     , ifnull(ShowComplements,0) as ShowComplements, ifnull(Capacity,0) as Capacity, ifnull(CapacityUnit, 1) as CapacityUnit, ifnull(FollowItem,1) as FollowItem    , NetPrice1, NetPrice2, NetPrice3, NetPrice4, NetPrice5, PurchaseNetPrice, PictureId, ThumbId, Discontinued, Commission, SchedulerResource     , NcmCode, NcmRegion, ifnull(MaxQuantityFractionated, 0) as MaxQuantityFractionated, StockType, MinimumStockWarning, NegativeStockPermission     , WarningMessage, CreationDate, MarginRef1, MarginRef2, MarginRef3, MarginRef4, MarginRef5     , IcmsCode, IcmsTax, PisInCode, PisInTax, PisOutCode, PisOutTax, CofinsInCode, CofinsInTax, CofinsOutCode, CofinsOutTax, IpiCode, IpiTax, Cfop     , VisibleOnFamiX, VisibleOnAutoPLU, VisibleOnDelivery, VisibleOnFamiN, VisibleOnMobile, AlternativeTaxId     From Items    Where        Id = @p_id;";
							
			try
			{
				parameters [0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters [0].Value = itemId;
				// A null row leaves result at null, and that null is what the method returns.
				DataRow rs = this.GetDataRow(strSQL, parameters);
				if(rs != null)
				{
					result = new ItemBE();
					// Id is not in the select list, so the argument is copied in; every other
					// property comes from the row.
					result.Id = itemId;
					// Each column is read only when it is not DBNull, so a NULL column leaves the
					// matching property at whatever value a new ItemBE starts with.
					if(!rs.IsNull("KeyId")){result.KeyId = rs["KeyId"].ToString();}
					if(!rs.IsNull("GroupId")){result.GroupId = Convert.ToInt32(rs["GroupId"].ToString());}
					if(!rs.IsNull("Description")){result.Description = rs["Description"].ToString();}
					if(!rs.IsNull("ShortName1")){result.ShortName1 = rs["ShortName1"].ToString();}
					if(!rs.IsNull("ShortName2")){result.ShortName2 = rs["ShortName2"].ToString();}
					if(!rs.IsNull("ShortName3")){result.ShortName3 = rs["ShortName3"].ToString();}
					if(!rs.IsNull("ShortName4")){result.ShortName4 = rs["ShortName4"].ToString();}
					if(!rs.IsNull("ShortName5")){result.ShortName5 = rs["ShortName5"].ToString();}
					if(!rs.IsNull("Barcode")){result.Barcode = rs["Barcode"].ToString();}
					if(!rs.IsNull("RetailPrice1")){result.RetailPrice1 = StringUtils.StringToDecimal(rs["RetailPrice1"].ToString());}
					if(!rs.IsNull("RetailPrice2")){result.RetailPrice2 = StringUtils.StringToDecimal(rs["RetailPrice2"].ToString());}
					if(!rs.IsNull("RetailPrice3")){result.RetailPrice3 = StringUtils.StringToDecimal(rs["RetailPrice3"].ToString());}
					if(!rs.IsNull("RetailPrice4")){result.RetailPrice4 = StringUtils.StringToDecimal(rs["RetailPrice4"].ToString());}
					if(!rs.IsNull("RetailPrice5")){result.RetailPrice5 = StringUtils.StringToDecimal(rs["RetailPrice5"].ToString());}
					if(!rs.IsNull("PurchasePrice")){result.PurchasePrice = StringUtils.StringToDecimal(rs["PurchasePrice"].ToString());}
					// Convert.ToInt32 on a string accepts only whole-number text: "3" gives 3, but
					// "3.0" or an empty string throws FormatException and ends the load.
					if(!rs.IsNull("Tax1")){result.Tax1 = Convert.ToInt32(rs["Tax1"].ToString());}
					if(!rs.IsNull("Tax2")){result.Tax2 = Convert.ToInt32(rs["Tax2"].ToString());}
					if(!rs.IsNull("Tax3")){result.Tax3 = Convert.ToInt32(rs["Tax3"].ToString());}
					if(!rs.IsNull("Tax4")){result.Tax4 = Convert.ToInt32(rs["Tax4"].ToString());}
					if(!rs.IsNull("Tax5")){result.Tax5 = Convert.ToInt32(rs["Tax5"].ToString());}
					if(!rs.IsNull("ItemType")){result.ItemType = Convert.ToInt32(rs["ItemType"].ToString());}
					if(!rs.IsNull("UnitOfSale")){result.UnitOfSale = Convert.ToInt32(rs["UnitOfSale"].ToString());}
					if(!rs.IsNull("CurrentStock")){result.CurrentStock = StringUtils.StringToDecimal(rs["CurrentStock"].ToString());}
					if(!rs.IsNull("WarningStock")){result.WarningStock = StringUtils.StringToDecimal(rs["WarningStock"].ToString());}
					if(!rs.IsNull("ReplacementItem")){result.ReplacementItem = rs["ReplacementItem"].ToString();}
					if(!rs.IsNull("ProductionWarehouse")){result.ProductionWarehouse = Convert.ToInt32(rs["ProductionWarehouse"].ToString());}
					if(!rs.IsNull("SaleComission")){result.SaleComission = StringUtils.StringToDecimal(rs["SaleComission"].ToString());}
					if(!rs.IsNull("MaxDiscount")){result.MaxDiscount = StringUtils.StringToDecimal(rs["MaxDiscount"].ToString());}
					if(!rs.IsNull("OrdersPrintingOrder")){result.OrdersPrintingOrder = Convert.ToInt32(rs["OrdersPrintingOrder"].ToString());}
					if(!rs.IsNull("DocumentsPrintingOrder")){result.DocumentsPrintingOrder = Convert.ToInt32(rs["DocumentsPrintingOrder"].ToString());}
					// Convert.ToBoolean on a string accepts only "True" or "False" in any case; if
					// the column held the text "1", this throws FormatException and the load
					// fails.
					if(!rs.IsNull("Printer1")){result.Printer1 =  Convert.ToBoolean(rs["Printer1"].ToString());}
					if(!rs.IsNull("Printer2")){result.Printer2 =  Convert.ToBoolean(rs["Printer2"].ToString());}
					if(!rs.IsNull("Printer3")){result.Printer3 =  Convert.ToBoolean(rs["Printer3"].ToString());}
					if(!rs.IsNull("Printer4")){result.Printer4 =  Convert.ToBoolean(rs["Printer4"].ToString());}
					if(!rs.IsNull("Printer5")){result.Printer5 =  Convert.ToBoolean(rs["Printer5"].ToString());}
					if(!rs.IsNull("Printer6")){result.Printer6 =  Convert.ToBoolean(rs["Printer6"].ToString());}
					if(!rs.IsNull("Printer7")){result.Printer7 =  Convert.ToBoolean(rs["Printer7"].ToString());}
					if(!rs.IsNull("Printer8")){result.Printer8 =  Convert.ToBoolean(rs["Printer8"].ToString());}
					if(!rs.IsNull("Printer9")){result.Printer9 =  Convert.ToBoolean(rs["Printer9"].ToString());}
					if(!rs.IsNull("Printer10")){result.Printer10 =  Convert.ToBoolean(rs["Printer10"].ToString());}
					if(!rs.IsNull("Printer11")){result.Printer11 =  Convert.ToBoolean(rs["Printer11"].ToString());}
					if(!rs.IsNull("Printer12")){result.Printer12 =  Convert.ToBoolean(rs["Printer12"].ToString());}
					if(!rs.IsNull("Printer13")){result.Printer13 =  Convert.ToBoolean(rs["Printer13"].ToString());}
					if(!rs.IsNull("Printer14")){result.Printer14 =  Convert.ToBoolean(rs["Printer14"].ToString());}
					if(!rs.IsNull("Printer15")){result.Printer15 =  Convert.ToBoolean(rs["Printer15"].ToString());}
					if(!rs.IsNull("Printer16")){result.Printer16 =  Convert.ToBoolean(rs["Printer16"].ToString());}
					if(!rs.IsNull("Printer17")){result.Printer17 =  Convert.ToBoolean(rs["Printer17"].ToString());}
					if(!rs.IsNull("Printer18")){result.Printer18 =  Convert.ToBoolean(rs["Printer18"].ToString());}
					if(!rs.IsNull("Printer19")){result.Printer19 =  Convert.ToBoolean(rs["Printer19"].ToString());}
					if(!rs.IsNull("Printer20")){result.Printer20 =  Convert.ToBoolean(rs["Printer20"].ToString());}
					if(!rs.IsNull("Remote1")){result.Remote1 = Convert.ToInt32(rs["Remote1"].ToString());}
					if(!rs.IsNull("Remote2")){result.Remote2 = Convert.ToInt32(rs["Remote2"].ToString());}
					if(!rs.IsNull("Remote3")){result.Remote3 = Convert.ToInt32(rs["Remote3"].ToString());}
					if(!rs.IsNull("Remote4")){result.Remote4 = Convert.ToInt32(rs["Remote4"].ToString());}
					if(!rs.IsNull("Remote5")){result.Remote5 = Convert.ToInt32(rs["Remote5"].ToString());}
					if(!rs.IsNull("StockControl")){result.StockControl = Convert.ToBoolean(rs["StockControl"].ToString());}
					// The column ReplacementReports fills the property ReplacementReportsIncluded;
					// the two names differ, so a rename must change both places.
					if(!rs.IsNull("ReplacementReports")){result.ReplacementReportsIncluded = Convert.ToBoolean(rs["ReplacementReports"].ToString());}
					if(!rs.IsNull("Calories")){result.Calories = StringUtils.StringToDecimal(rs["Calories"].ToString());}
					if(!rs.IsNull("Proteins")){result.Proteins = StringUtils.StringToDecimal(rs["Proteins"].ToString());}
					if(!rs.IsNull("Fats")){result.Fats = StringUtils.StringToDecimal(rs["Fats"].ToString());}
					if(!rs.IsNull("CarbonHydrates")){result.CarbonHydrates = StringUtils.StringToDecimal(rs["CarbonHydrates"].ToString());}
					if(!rs.IsNull("Image")){result.Image = rs["Image"].ToString();}
					if(!rs.IsNull("Video")){result.Video = rs["Video"].ToString();}
					if(!rs.IsNull("ExtraDescription")){result.ExtraDescription = rs["ExtraDescription"].ToString();}
					if(!rs.IsNull("RequiresQuantity")){result.RequiresQuantity = Convert.ToBoolean(rs["RequiresQuantity"].ToString());}
					if(!rs.IsNull("QuantityFromBalance")){result.QuantityFromBalance = Convert.ToBoolean(rs["QuantityFromBalance"].ToString());}
					if(!rs.IsNull("BarcodeType")){result.BarcodeType = Convert.ToInt32(rs["BarcodeType"].ToString());}
					// This flag is parsed by hand, so both numeric and text storage work: "1",
					// "true" or "TRUE" give true, and anything else, such as "0", "2" or "yes",
					// gives false. A NULL gives false.
					if(!rs.IsNull("ServiceTxAuto")){
						if(rs["ServiceTxAuto"].ToString() == "1" || rs["ServiceTxAuto"].ToString().ToUpper() == "TRUE")
						{
							result.ServiceTxAuto = true;
						}
						else
						{
							result.ServiceTxAuto = false;
						}
					}
					else { result.ServiceTxAuto = false; }

					// The same hand parse, but a NULL here gives true, which matches the 1 that
					// ifnull puts in the query.
					if(!rs.IsNull("GroupOnOrders")){
						if(rs["GroupOnOrders"].ToString() == "1" || rs["GroupOnOrders"].ToString().ToUpper() == "TRUE")
						{
							result.GroupOnOrders = true;
						}
						else
						{
							result.GroupOnOrders = false;
						}
					}
					else { result.GroupOnOrders = true; }
					// There is no else branch, but ifnull in the query turns a NULL into 0, so
					// this reads the text "0" and sets false.
					if(!rs.IsNull("LocalPrinting")){
						if(rs["LocalPrinting"].ToString() == "1" || rs["LocalPrinting"].ToString().ToUpper() == "TRUE")
						{
							result.LocalPrinting = true;
						}
						else
						{
							result.LocalPrinting = false;
						}
					}
					if(!rs.IsNull("GroupOnKitchen")){
						if(rs["GroupOnKitchen"].ToString() == "1" || rs["GroupOnKitchen"].ToString().ToUpper() == "TRUE")
						{
							result.GroupOnKitchen = true;
						}
						else
						{
							result.GroupOnKitchen = false;
						}
					}
					
					if(!rs.IsNull("AskingPrice")){
						if(rs["AskingPrice"].ToString() == "1" || rs["AskingPrice"].ToString().ToUpper() == "TRUE")
						{
				
							result.AskingPrice = true;
						}
						else
						{
							result.AskingPrice = false;
						}
					}

					if(!rs.IsNull("NotMinConsumption")){
						if(rs["NotMinConsumption"].ToString() == "1" || rs["NotMinConsumption"].ToString().ToUpper() == "TRUE")
						{
							result.NotMinConsumption = true;
						}
						else
						{
							result.NotMinConsumption = false;
						}
					}

					if(!rs.IsNull("PreparationTime")){result.PreparationTime = StringUtils.StringToDecimal(rs["PreparationTime"].ToString());}

					// Convert.ToDateTime parses the text with the current culture. A NULL stamp is
					// replaced by the current time, so two loads of the same unstamped row return
					// different SyncStamp values.
					if(!rs.IsNull("SyncStamp")){
						result.SyncStamp = Convert.ToDateTime(rs["SyncStamp"].ToString());
					}
					else
					{
						result.SyncStamp = DateTime.Now;
					}
					
					// This test is the inverse of the others: only "0" or "false" in any case
					// gives false, and any other text, for example "2" or "no", gives true.
					if(!rs.IsNull("GroupOnAccount")){
						if(rs["GroupOnAccount"].ToString() == "0" || rs["GroupOnAccount"].ToString().ToUpper() == "FALSE")
						{
							result.GroupOnAccount = false;
						}
						else
						{
							result.GroupOnAccount = true;
						}
					}
						
					if(!rs.IsNull("KerbWeight")){result.KerbWeight = StringUtils.StringToDecimal(rs["KerbWeight"].ToString());}
					if(!rs.IsNull("ShowComplements")){
						if(rs["ShowComplements"].ToString() == "1" || rs["ShowComplements"].ToString().ToUpper() == "TRUE")
						{
							result.ShowComplements = true;
						}
						else
						{
							result.ShowComplements = false;
						}
					}
					if(!rs.IsNull("Capacity")){result.Capacity = StringUtils.StringToDecimal(rs["Capacity"].ToString());}
					if(!rs.IsNull("CapacityUnit")){result.CapacityUnit = Convert.ToInt32(rs["CapacityUnit"].ToString());}
					if(!rs.IsNull("FollowItem")){
						if(rs["FollowItem"].ToString() == "1" || rs["FollowItem"].ToString().ToUpper() == "TRUE")
						{
							result.FollowItem = true;
						}
						else
						{
							result.FollowItem = false;
						}
					}
					else { result.FollowItem = true; }
					if(!rs.IsNull("NetPrice1")){result.NetPrice1 = StringUtils.StringToDecimal(rs["NetPrice1"].ToString());}
					if(!rs.IsNull("NetPrice2")){result.NetPrice2 = StringUtils.StringToDecimal(rs["NetPrice2"].ToString());}
					if(!rs.IsNull("NetPrice3")){result.NetPrice3 = StringUtils.StringToDecimal(rs["NetPrice3"].ToString());}
					if(!rs.IsNull("NetPrice4")){result.NetPrice4 = StringUtils.StringToDecimal(rs["NetPrice4"].ToString());}
					if(!rs.IsNull("NetPrice5")){result.NetPrice5 = StringUtils.StringToDecimal(rs["NetPrice5"].ToString());}
					if(!rs.IsNull("PurchaseNetPrice")){result.PurchaseNetPrice = StringUtils.StringToDecimal(rs["PurchaseNetPrice"].ToString());}
					// The empty-string check is needed because new Guid("") throws
					// FormatException; an empty or NULL column leaves PictureId unset. Any other
					// text must still be a valid Guid, or the load fails.
					if(!rs.IsNull("PictureId") && !string.IsNullOrEmpty(rs["PictureId"].ToString())){result.PictureId = new Guid(rs["PictureId"].ToString());}
					if(!rs.IsNull("ThumbId") && !string.IsNullOrEmpty(rs["ThumbId"].ToString())){result.ThumbId = new Guid(rs["ThumbId"].ToString());}
					if(!rs.IsNull("Discontinued")){result.Discontinued =  Convert.ToBoolean(rs["Discontinued"].ToString());}
					if(!rs.IsNull("Commission")){result.Commission = StringUtils.StringToDecimal(rs["Commission"].ToString());}
					if(!rs.IsNull("SchedulerResource") && !string.IsNullOrEmpty(rs["SchedulerResource"].ToString())){result.SchedulerResource = new Guid(rs["SchedulerResource"].ToString());}
					if(!rs.IsNull("NcmCode")){result.NcmCode = Convert.ToInt32(rs["NcmCode"].ToString());}
					if(!rs.IsNull("NcmRegion")){result.NcmRegion = Convert.ToInt32(rs["NcmRegion"].ToString());}
					if(!rs.IsNull("MaxQuantityFractionated")){result.MaxQuantityFractionated = Convert.ToInt32(rs["MaxQuantityFractionated"].ToString());}
					if(!rs.IsNull("StockType")){result.StockType = Convert.ToInt32(rs["StockType"].ToString());}
					if(!rs.IsNull("MinimumStockWarning")){result.MinimumStockWarning = Convert.ToInt32(rs["MinimumStockWarning"].ToString());}
					if(!rs.IsNull("NegativeStockPermission")){result.NegativeStockPermission = Convert.ToInt32(rs["NegativeStockPermission"].ToString());}
					if(!rs.IsNull("WarningMessage")){result.WarningMessage = rs["WarningMessage"].ToString();}
					if(!rs.IsNull("CreationDate")){result.CreationDate = Convert.ToDateTime(rs["CreationDate"].ToString());}
					if(!rs.IsNull("MarginRef1")){result.MarginRef1 = StringUtils.StringToDecimal(rs["MarginRef1"].ToString());}
					if(!rs.IsNull("MarginRef2")){result.MarginRef2 = StringUtils.StringToDecimal(rs["MarginRef2"].ToString());}
					if(!rs.IsNull("MarginRef3")){result.MarginRef3 = StringUtils.StringToDecimal(rs["MarginRef3"].ToString());}
					if(!rs.IsNull("MarginRef4")){result.MarginRef4 = StringUtils.StringToDecimal(rs["MarginRef4"].ToString());}
					if(!rs.IsNull("MarginRef5")){result.MarginRef5 = StringUtils.StringToDecimal(rs["MarginRef5"].ToString());}
					if(!rs.IsNull("IcmsCode")){result.IcmsCode = Convert.ToInt32(rs["IcmsCode"].ToString());}
					if(!rs.IsNull("IcmsTax")){result.IcmsTax = StringUtils.StringToDecimal(rs["IcmsTax"].ToString());}
					if(!rs.IsNull("PisInCode")){result.PisInCode = Convert.ToInt32(rs["PisInCode"].ToString());}
					if(!rs.IsNull("PisInTax")){result.PisInTax = StringUtils.StringToDecimal(rs["PisInTax"].ToString());}
					if(!rs.IsNull("PisOutCode")){result.PisOutCode = Convert.ToInt32(rs["PisOutCode"].ToString());}
					if(!rs.IsNull("PisOutTax")){result.PisOutTax = StringUtils.StringToDecimal(rs["PisOutTax"].ToString());}
					if(!rs.IsNull("CofinsInCode")){result.CofinsInCode = Convert.ToInt32(rs["CofinsInCode"].ToString());}
					if(!rs.IsNull("CofinsInTax")){result.CofinsInTax = StringUtils.StringToDecimal(rs["CofinsInTax"].ToString());}
					if(!rs.IsNull("CofinsOutCode")){result.CofinsOutCode = Convert.ToInt32(rs["CofinsOutCode"].ToString());}
					if(!rs.IsNull("CofinsOutTax")){result.CofinsOutTax = StringUtils.StringToDecimal(rs["CofinsOutTax"].ToString());}
					if(!rs.IsNull("IpiCode")){result.IpiCode = Convert.ToInt32(rs["IpiCode"].ToString());}
					if(!rs.IsNull("IpiTax")){result.IpiTax = StringUtils.StringToDecimal(rs["IpiTax"].ToString());}
					if(!rs.IsNull("Cfop")){result.Cfop = Convert.ToInt32(rs["Cfop"].ToString());}
					// These four columns are read without a null check, so a NULL in any of them
					// makes Convert throw and the whole load fails instead of leaving a default.
					result.VisibleOnFamiX = Convert.ToInt32(rs["VisibleOnFamiX"].ToString());
					result.VisibleOnAutoPLU = Convert.ToInt32(rs["VisibleOnAutoPLU"].ToString());
					result.VisibleOnDelivery = Convert.ToInt32(rs["VisibleOnDelivery"].ToString());
					// VisibleOnFamiN goes through DbUtil.GetBoolean with the raw cell value,
					// unlike its three siblings above, which go through Convert.ToInt32.
					result.VisibleOnFamiN = DbUtil.GetBoolean(rs["VisibleOnFamiN"]);
					if(!rs.IsNull("VisibleOnMobile")){result.VisibleOnMobile = Convert.ToInt32(rs["VisibleOnMobile"].ToString());}
					if(!rs.IsNull("AlternativeTaxId")){result.AlternativeTaxId = Convert.ToInt32(rs["AlternativeTaxId"].ToString());}
				}
			}
			catch(Exception error)
			{
				// The error is logged here and thrown again, so the caller still gets the
				// exception and result is never returned.
				Log.Write(error);
				throw error;
			}
			return result;
		}
		

		/// <summary>
		/// Returns light ItemBE objects for a picker or list, with only Id, KeyId and Description
		/// filled, for items that are not discontinued, ordered by Description. searchCriteria must
		/// not be null, because Trim runs before the try block, so that exception is neither caught
		/// nor logged.
		/// </summary>
		public List<ItemBE> GetItemsSearchList(string searchCriteria)
		{
			DataTable dt;
			List<ItemBE> items =new List<ItemBE>();
			ItemBE item;
			string qry;
			
			// Empty or whitespace-only input lists every item that is not discontinued; ifnull
			// treats a NULL discontinued value as 0, so those rows are kept.
			if(searchCriteria.Trim() == ""){ qry = "select Id,KeyId,Description from Items Where ifnull(discontinued, 0) = 0 Order by Description;"; }
			else
			{
				// Each single quote is doubled so that the text stays inside the SQL string
				// literal: Joe's becomes Joe''s. The criteria is not trimmed here, so "  cola " is
				// searched with its spaces.
				string criteria = searchCriteria.Replace("'", "''");
				// The surrounding % signs make this a substring match on either KeyId or
				// Description, so "ola" matches "Cola". Any % or _ the user types is not escaped
				// and acts as a LIKE wildcard too.
				qry = "Select Id,KeyId,Description from Items Where ifnull(discontinued, 0) = 0 and (KeyId like '%" + criteria + "%' or Description like '%" + criteria + "%') order by Description;";
			}
			
			try
			{
				// The query runs through the shared Data.Db.CurrentDatabase rather than through
				// this instance's own helpers, so it hits whatever database that object currently
				// points to.
				dt = Data.Db.CurrentDatabase.GetDataTable(qry);

				for(int i = 0; i < dt.Rows.Count; i++)
				{
					item = new ItemBE();
					// Id goes through its text form, so Convert.ToInt32 succeeds only if that text
					// is a whole number.
					item.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					item.KeyId = dt.Rows[i]["KeyId"].ToString();
					item.Description = dt.Rows[i]["Description"].ToString();
					items.Add(item);
				}
			}
			catch(Exception error)
			{
					// Errors are logged but not rethrown. The caller gets the items added before
					// the failure, which is an empty list if the query itself failed, so an empty
					// result does not show whether the search found nothing or the query failed.
					Log.Write(error);
			}
				
			return items;
		}
		
		/// <summary>
		/// A lookup by KeyId text that hands off to the two-argument overload with false as the
		/// second argument.
		/// </summary>
		public ItemBE ItemSelect(string itemKeyId)
		{
			return ItemSelect(itemKeyId, false);
		}
	}
}
