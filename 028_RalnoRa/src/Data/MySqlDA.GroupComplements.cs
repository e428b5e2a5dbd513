/*
 * Reads and removes the links between an item group and its complement items in the
 * ItemsGroupsComplements table, and loads full Items rows for the group. ItemGroupComplementDelete
 * and ItemGroupComplementSelect work on the link rows only, while GetAllItemGroupComplement and
 * GetAvaiableItemGroupComplement return whole ItemBE objects. The two ItemBE methods use the same
 * column-by-column mapping, so a change to the Items columns must be made in both. Each method
 * builds MySqlParameter objects and runs its SQL through the class's ExecuteCommand or
 * GetDataTable helpers. On error, the two link methods log and rethrow, but the two ItemBE methods
 * log and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {

        #region ItemGroupComplement

        /// <summary>
        /// Removes the link between one group and one complement item, matching on both GroupId and
        /// ComplementKeyId. If no link row holds that pair, nothing is deleted and no error is
        /// raised. If the pair appears more than once, every matching row is removed in a single
        /// call.
        /// </summary>
        public int ItemGroupComplementDelete(ItemGroupComplementBE itemGroupComplement)
        {
            // Slot 0 holds the group and slot 1 holds the complement key, filled in that order
            // below. The parameter names must match the @p_ placeholders in SQL exactly, or the
            // provider cannot bind them.
            IDbDataParameter[] parms = new IDbDataParameter[2];

            // Both conditions are joined with "and", so a row is removed only when its group and
            // complement key both match. Links of the same complement to other groups are left
            // alone.
            const string SQL = @"delete from ItemsGroupsComplements
          			Where groupId = @p_groupId and ComplementKeyId = @p_complementKeyId;";
            try
            {
                // A null itemGroupComplement fails here, inside the try, so the
                // NullReferenceException is logged and rethrown like any database error.
                parms[0] = new MySqlParameter("@p_groupId", itemGroupComplement.GroupId);
                parms[1] = new MySqlParameter("@p_complementKeyId", itemGroupComplement.ComplementKeyId);


                // Whatever ExecuteCommand returns is passed back unchanged; this method does not
                // interpret it.
                return (ExecuteCommand(SQL, parms));
            }
            catch (Exception Ex)
            {
                // The failure is recorded before it propagates, so the log holds it even if the
                // caller swallows the exception.
                Log.Write(Ex);
                // Unlike the ItemBE loaders below, this path does not return a fallback value, so
                // callers of the delete must be ready to catch.
                throw Ex;
            }
        }

        /// <summary>
        /// Retorna lista de compelementos de um item grupo
        /// </summary>
        /// <param name="groupId">KeyId do grupo de items</param>
        /// <returns></returns>
        public List<string> ItemGroupComplementSelect(int groupId)
        {
            IDbDataParameter[] parms = new IDbDataParameter[2];
            // The list is created before the query runs, so an empty result or a null table both
            // end in an empty list, never null.
            List<string> itemsGroupsComplements = new List<string>();

            // ifnull turns a null ComplementKeyId into an empty string, so the list can hold ""
            // but never a null taken from the database. There is no ORDER BY, so the order of keys
            // is whatever the server returns. Duplicate link rows are not collapsed: links
            // (7,'A'), (7,'B'), (7,'B') for group 7 yield ["A","B","B"].
            const string SQL = @"select 
					ifnull(ComplementKeyId,'') as ComplementKeyId
				          from ItemsGroupsComplements
				          Where groupId = @p_groupId;";

            try
            {
                // groupId is bound as a parameter rather than concatenated into the SQL text, so
                // its value cannot change the statement's shape.
                parms[0] = new MySqlParameter("@p_groupId", groupId);

                // The returned table has a single column, ComplementKeyId, because the select
                // names only that column.
                DataTable table = this.GetDataTable(SQL, parms);

                // A null table is treated the same as a query with no rows, leaving the list
                // empty.
                if (table != null)
                {
                    for (int i = 0; i < table.Rows.Count; i++)
                    {
                        // Index 0 is the only selected column. Because of the ifnull above,
                        // ToString never sees DBNull here and gives the key text directly.
                        itemsGroupsComplements.Add(table.Rows[i][0].ToString());
                    }
                }

            }
            catch (Exception Ex)
            {
                // As with the delete, the exception is logged and then rethrown, so this method
                // has no null or partial result on failure.
                Log.Write(Ex);
                throw Ex;
            }

            // Reached only when no exception was raised, with one entry per link row found.
            return itemsGroupsComplements;
        }

        /// <summary>
        /// Retorna todos os items que pertencem a um determinado grupo
        /// </summary>
        /// <param name="groupId">chave do grupo</param>
        /// <returns></returns>
        public List<ItemBE> GetAllItemGroupComplement(int groupId)
        {

            // One slot is enough because the statement has only the @p_groupId placeholder.
            IDbDataParameter[] parms = new IDbDataParameter[1];
            // Filled with one ItemBE per returned row. Returned as is, so zero matching items give
            // an empty list rather than null.
            List<ItemBE> itemsComplements = new List<ItemBE>();

            // The IN subquery acts as a filter on Items, so each item appears at most once even
            // when the group links it several times. With links (7,'A'), (7,'B'), (7,'B'), group 7
            // returns items A and B once each. select * returns every Items column, and the loop
            // below reads columns by name, so a renamed or dropped column makes IsNull or the
            // indexer throw, and the whole call returns null.
            string SQL = @"select 	* 	from Items 	where 		KeyId in ( 			select  				ComplementKeyId 				From ItemsGroupsComplements 				where 					groupId = @p_groupId 				); ";

            // The parameter is built before the try. It takes only an int, so there is no null
            // input to guard here.
            parms[0] = new MySqlParameter("@p_groupId", groupId);

            try
            {
                // If GetDataTable returned null, reading Rows would throw inside the try, and the
                // method would return null, the same as a query error.
                DataTable tableItems = this.GetDataTable(SQL, parms);

                for (int i = 0; i < tableItems.Rows.Count; i++)
                {

                    // dr and tableItems.Rows[i] refer to the same row. The Id line reads through
                    // the table and every later field reads through dr.
                    DataRow dr = tableItems.Rows[i];

                    // A fresh ItemBE for each row. Fields not set below, such as the boolean flags
                    // on null columns, keep whatever a new ItemBE holds.
                    ItemBE itemBE = new ItemBE();
                    // Id has no null check. A DBNull Id gives "" from ToString,
                    // Convert.ToInt32("") throws FormatException, and the catch turns the whole
                    // list into null, dropping every row read so far.
                    itemBE.Id = Convert.ToInt32(tableItems.Rows[i]["Id"].ToString());

                    // The text fields follow one rule: a null column becomes the empty string, so
                    // callers never see null in KeyId, Description, the ShortNames, Barcode,
                    // ReplacementItem, Image, Video or ExtraDescription.
                    if (!dr.IsNull("KeyId"))
                    {
                        itemBE.KeyId = dr["KeyId"].ToString();
                    }
                    else
                    {
                        itemBE.KeyId = "";
                    }
                    // Integer columns are read as text and parsed. "12" becomes 12, null becomes
                    // 0, and text with a decimal point such as "12.0" makes Convert.ToInt32 throw,
                    // which the catch turns into a null result.
                    if (!dr.IsNull("GroupId"))
                    {
                        itemBE.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                    }
                    else
                    {
                        itemBE.GroupId = 0;
                    }
                    // Description defaults to "" like the other text columns, so an item with no
                    // description still has a usable string.
                    if (!dr.IsNull("Description"))
                    {
                        itemBE.Description = dr["Description"].ToString();
                    }
                    else
                    {
                        itemBE.Description = "";
                    }
                    // ShortName1 through ShortName5 are mapped one by one with the same
                    // null-to-empty rule. Adding a sixth name column means adding another block
                    // here and in the loader below.
                    if (!dr.IsNull("ShortName1"))
                    {
                        itemBE.ShortName1 = dr["ShortName1"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName1 = "";
                    }
                    if (!dr.IsNull("ShortName2"))
                    {
                        itemBE.ShortName2 = dr["ShortName2"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName2 = "";
                    }
                    if (!dr.IsNull("ShortName3"))
                    {
                        itemBE.ShortName3 = dr["ShortName3"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName3 = "";
                    }
                    if (!dr.IsNull("ShortName4"))
                    {
                        itemBE.ShortName4 = dr["ShortName4"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName4 = "";
                    }
                    if (!dr.IsNull("ShortName5"))
                    {
                        itemBE.ShortName5 = dr["ShortName5"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName5 = "";
                    }
                    // Barcode stays a string and is not parsed, so leading zeros in the stored
                    // code are kept.
                    if (!dr.IsNull("Barcode"))
                    {
                        itemBE.Barcode = dr["Barcode"].ToString();
                    }
                    else
                    {
                        itemBE.Barcode = "";
                    }
                    // Prices go through StringUtils.StringToDecimal on the column's text form. A
                    // null price becomes 0, so a missing price cannot be told apart from a zero
                    // price once loaded.
                    if (!dr.IsNull("RetailPrice1"))
                    {
                        itemBE.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice1 = 0;
                    }
                    if (!dr.IsNull("RetailPrice2"))
                    {
                        itemBE.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice2 = 0;
                    }
                    if (!dr.IsNull("RetailPrice3"))
                    {
                        itemBE.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice3 = 0;
                    }
                    if (!dr.IsNull("RetailPrice4"))
                    {
                        itemBE.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice4 = 0;
                    }
                    if (!dr.IsNull("RetailPrice5"))
                    {
                        itemBE.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice5 = 0;
                    }
                    // Tax1 through Tax5 are parsed with Convert.ToInt32, so these columns must
                    // hold whole numbers. A stored "23" gives 23, while a non-integer text fails
                    // the whole call.
                    if (!dr.IsNull("Tax1"))
                    {
                        itemBE.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
                    }
                    else
                    {
                        itemBE.Tax1 = 0;
                    }
                    if (!dr.IsNull("Tax2"))
                    {
                        itemBE.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
                    }
                    else
                    {
                        itemBE.Tax2 = 0;
                    }
                    if (!dr.IsNull("Tax3"))
                    {
                        itemBE.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
                    }
                    else
                    {
                        itemBE.Tax3 = 0;
                    }
                    if (!dr.IsNull("Tax4"))
                    {
                        itemBE.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
                    }
                    else
                    {
                        itemBE.Tax4 = 0;
                    }
                    if (!dr.IsNull("Tax5"))
                    {
                        itemBE.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
                    }
                    else
                    {
                        itemBE.Tax5 = 0;
                    }
                    // ItemType is the same column the availability query filters on, read here as
                    // an integer with 0 for null.
                    if (!dr.IsNull("ItemType"))
                    {
                        itemBE.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
                    }
                    else
                    {
                        itemBE.ItemType = 0;
                    }
                    // UnitOfSale is parsed as an integer like the tax fields, with 0 when the
                    // column is null.
                    if (!dr.IsNull("UnitOfSale"))
                    {
                        itemBE.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
                    }
                    else
                    {
                        itemBE.UnitOfSale = 0;
                    }
                    // Stock levels are decimals, so fractional quantities such as 2.5 survive.
                    // Both CurrentStock and WarningStock default to 0 on null.
                    if (!dr.IsNull("CurrentStock"))
                    {
                        itemBE.CurrentStock = StringUtils.StringToDecimal(dr["CurrentStock"].ToString());
                    }
                    else
                    {
                        itemBE.CurrentStock = 0;
                    }
                    if (!dr.IsNull("WarningStock"))
                    {
                        itemBE.WarningStock = StringUtils.StringToDecimal(dr["WarningStock"].ToString());
                    }
                    else
                    {
                        itemBE.WarningStock = 0;
                    }
                    // ReplacementItem is kept as text, not parsed, so any stored key form passes
                    // through unchanged.
                    if (!dr.IsNull("ReplacementItem"))
                    {
                        itemBE.ReplacementItem = dr["ReplacementItem"].ToString();
                    }
                    else
                    {
                        itemBE.ReplacementItem = "";
                    }
                    // ProductionWarehouse is an integer. Null maps to 0, so a warehouse numbered 0
                    // and a missing one look the same after loading.
                    if (!dr.IsNull("ProductionWarehouse"))
                    {
                        itemBE.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
                    }
                    else
                    {
                        itemBE.ProductionWarehouse = 0;
                    }
                    // SaleComission and MaxDiscount are decimals read through StringToDecimal,
                    // with 0 on null.
                    if (!dr.IsNull("SaleComission"))
                    {
                        itemBE.SaleComission = StringUtils.StringToDecimal(dr["SaleComission"].ToString());
                    }
                    else
                    {
                        itemBE.SaleComission = 0;
                    }
                    if (!dr.IsNull("MaxDiscount"))
                    {
                        itemBE.MaxDiscount = StringUtils.StringToDecimal(dr["MaxDiscount"].ToString());
                    }
                    else
                    {
                        itemBE.MaxDiscount = 0;
                    }
                    // The two printing-order columns are integers parsed from text, with 0 on
                    // null.
                    if (!dr.IsNull("OrdersPrintingOrder"))
                    {
                        itemBE.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.OrdersPrintingOrder = 0;
                    }
                    if (!dr.IsNull("DocumentsPrintingOrder"))
                    {
                        itemBE.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.DocumentsPrintingOrder = 0;
                    }
                    // The boolean columns have no else branch. A null Printer column leaves the
                    // ItemBE's own default in place instead of writing false, which differs from
                    // the explicit 0 or "" used for other types.
                    if (!dr.IsNull("Printer1"))
                    {
                        itemBE.Printer1 = DbUtil.GetBoolean(dr["Printer1"]);
                    }
                    if (!dr.IsNull("Printer2"))
                    {
                        itemBE.Printer2 = DbUtil.GetBoolean(dr["Printer2"]);
                    }
                    if (!dr.IsNull("Printer3"))
                    {
                        itemBE.Printer3 = DbUtil.GetBoolean(dr["Printer3"]);
                    }
                    if (!dr.IsNull("Printer4"))
                    {
                        itemBE.Printer4 = DbUtil.GetBoolean(dr["Printer4"]);
                    }
                    if (!dr.IsNull("Printer5"))
                    {
                        itemBE.Printer5 = DbUtil.GetBoolean(dr["Printer5"]);
                    }
                    // Printer1 through Printer20 repeat the same guarded DbUtil.GetBoolean
                    // pattern, each mapped only to its own property.
                    if (!dr.IsNull("Printer6"))
                    {
                        itemBE.Printer6 = DbUtil.GetBoolean(dr["Printer6"]);
                    }
                    if (!dr.IsNull("Printer7"))
                    {
                        itemBE.Printer7 = DbUtil.GetBoolean(dr["Printer7"]);
                    }
                    if (!dr.IsNull("Printer8"))
                    {
                        itemBE.Printer8 = DbUtil.GetBoolean(dr["Printer8"]);
                    }
                    if (!dr.IsNull("Printer9"))
                    {
                        itemBE.Printer9 = DbUtil.GetBoolean(dr["Printer9"]);
                    }
                    if (!dr.IsNull("Printer10"))
                    {
                        itemBE.Printer10 = DbUtil.GetBoolean(dr["Printer10"]);
                    }
                    if (!dr.IsNull("Printer11"))
                    {
                        itemBE.Printer11 = DbUtil.GetBoolean(dr["Printer11"]);
                    }
                    if (!dr.IsNull("Printer12"))
                    {
                        itemBE.Printer12 = DbUtil.GetBoolean(dr["Printer12"]);
                    }
                    if (!dr.IsNull("Printer13"))
                    {
                        itemBE.Printer13 = DbUtil.GetBoolean(dr["Printer13"]);
                    }
                    if (!dr.IsNull("Printer14"))
                    {
                        itemBE.Printer14 = DbUtil.GetBoolean(dr["Printer14"]);
                    }
                    if (!dr.IsNull("Printer15"))
                    {
                        itemBE.Printer15 = DbUtil.GetBoolean(dr["Printer15"]);
                    }
                    if (!dr.IsNull("Printer16"))
                    {
                        itemBE.Printer16 = DbUtil.GetBoolean(dr["Printer16"]);
                    }
                    if (!dr.IsNull("Printer17"))
                    {
                        itemBE.Printer17 = DbUtil.GetBoolean(dr["Printer17"]);
                    }
                    if (!dr.IsNull("Printer18"))
                    {
                        itemBE.Printer18 = DbUtil.GetBoolean(dr["Printer18"]);
                    }
                    if (!dr.IsNull("Printer19"))
                    {
                        itemBE.Printer19 = DbUtil.GetBoolean(dr["Printer19"]);
                    }
                    if (!dr.IsNull("Printer20"))
                    {
                        itemBE.Printer20 = DbUtil.GetBoolean(dr["Printer20"]);
                    }
                    // Remote1 through Remote5 are integer columns with the usual null-to-0 rule.
                    if (!dr.IsNull("Remote1"))
                    {
                        itemBE.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
                    }
                    else
                    {
                        itemBE.Remote1 = 0;
                    }
                    if (!dr.IsNull("Remote2"))
                    {
                        itemBE.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
                    }
                    else
                    {
                        itemBE.Remote2 = 0;
                    }
                    if (!dr.IsNull("Remote3"))
                    {
                        itemBE.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
                    }
                    else
                    {
                        itemBE.Remote3 = 0;
                    }
                    if (!dr.IsNull("Remote4"))
                    {
                        itemBE.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
                    }
                    else
                    {
                        itemBE.Remote4 = 0;
                    }
                    if (!dr.IsNull("Remote5"))
                    {
                        itemBE.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
                    }
                    else
                    {
                        itemBE.Remote5 = 0;
                    }
                    // StockControl follows the boolean pattern: set only when the column is not
                    // null.
                    if (!dr.IsNull("StockControl"))
                    {
                        itemBE.StockControl = DbUtil.GetBoolean(dr["StockControl"]);
                    }
                    // The column is ReplacementReports but the property is
                    // ReplacementReportsIncluded. A rename on either side must update this line
                    // and its twin in the loader below.
                    if (!dr.IsNull("ReplacementReports"))
                    {
                        itemBE.ReplacementReportsIncluded = DbUtil.GetBoolean(dr["ReplacementReports"]);
                    }
                    // Calories, Proteins, Fats and CarbonHydrates are decimals. A null value
                    // becomes 0, the same as a real zero.
                    if (!dr.IsNull("Calories"))
                    {
                        itemBE.Calories = StringUtils.StringToDecimal(dr["Calories"].ToString());
                    }
                    else
                    {
                        itemBE.Calories = 0;
                    }
                    if (!dr.IsNull("Proteins"))
                    {
                        itemBE.Proteins = StringUtils.StringToDecimal(dr["Proteins"].ToString());
                    }
                    else
                    {
                        itemBE.Proteins = 0;
                    }
                    if (!dr.IsNull("Fats"))
                    {
                        itemBE.Fats = StringUtils.StringToDecimal(dr["Fats"].ToString());
                    }
                    else
                    {
                        itemBE.Fats = 0;
                    }
                    if (!dr.IsNull("CarbonHydrates"))
                    {
                        itemBE.CarbonHydrates = StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString());
                    }
                    else
                    {
                        itemBE.CarbonHydrates = 0;
                    }
                    // Image and Video are stored as text and copied as is, with "" when absent.
                    if (!dr.IsNull("Image"))
                    {
                        itemBE.Image = dr["Image"].ToString();
                    }
                    else
                    {
                        itemBE.Image = "";
                    }
                    if (!dr.IsNull("Video"))
                    {
                        itemBE.Video = dr["Video"].ToString();
                    }
                    else
                    {
                        itemBE.Video = "";
                    }
                    // ExtraDescription defaults to "" like Description.
                    if (!dr.IsNull("ExtraDescription"))
                    {
                        itemBE.ExtraDescription = dr["ExtraDescription"].ToString();
                    }
                    else
                    {
                        itemBE.ExtraDescription = "";
                    }
                    // RequiresQuantity and QuantityFromBalance are booleans, left untouched when
                    // their columns are null.
                    if (!dr.IsNull("RequiresQuantity"))
                    {
                        itemBE.RequiresQuantity = DbUtil.GetBoolean(dr["RequiresQuantity"]);
                    }
                    if (!dr.IsNull("QuantityFromBalance"))
                    {
                        itemBE.QuantityFromBalance = DbUtil.GetBoolean(dr["QuantityFromBalance"]);
                    }
                    // BarcodeType is an integer separate from the Barcode text, with 0 on null.
                    if (!dr.IsNull("BarcodeType"))
                    {
                        itemBE.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
                    }
                    else
                    {
                        itemBE.BarcodeType = 0;
                    }
                    // ServiceTxAuto and GroupOnOrders use the guarded boolean pattern.
                    if (!dr.IsNull("ServiceTxAuto"))
                    {
                        itemBE.ServiceTxAuto = DbUtil.GetBoolean(dr["ServiceTxAuto"]);
                    }
                    if (!dr.IsNull("GroupOnOrders"))
                    {
                        itemBE.GroupOnOrders = DbUtil.GetBoolean(dr["GroupOnOrders"]);
                    }
                    // PurchasePrice defaults to 0 like the retail prices.
                    if (!dr.IsNull("PurchasePrice"))
                    {
                        itemBE.PurchasePrice = StringUtils.StringToDecimal(dr["PurchasePrice"].ToString());
                    }
                    else
                    {
                        itemBE.PurchasePrice = 0;
                    }
                    // LocalPrinting, GroupOnKitchen, AskingPrice and NotMinConsumption are all
                    // guarded booleans with no else branch.
                    if (!dr.IsNull("LocalPrinting"))
                    {
                        itemBE.LocalPrinting = DbUtil.GetBoolean(dr["LocalPrinting"]);
                    }
                    if (!dr.IsNull("GroupOnKitchen"))
                    {
                        itemBE.GroupOnKitchen = DbUtil.GetBoolean(dr["GroupOnKitchen"]);
                    }
                    if (!dr.IsNull("AskingPrice"))
                    {
                        itemBE.AskingPrice = DbUtil.GetBoolean(dr["AskingPrice"]);
                    }
                    if (!dr.IsNull("NotMinConsumption"))
                    {
                        itemBE.NotMinConsumption = DbUtil.GetBoolean(dr["NotMinConsumption"]);
                    }
                    // PreparationTime is a decimal but, unlike the other decimals, has no else
                    // branch, so a null column keeps the ItemBE default rather than an explicit 0.
                    if (!dr.IsNull("PreparationTime"))
                    {
                        itemBE.PreparationTime = StringUtils.StringToDecimal(dr["PreparationTime"].ToString());
                    }
                    // The item is added only after every field has been read. A failure midway
                    // through a row drops that row along with the whole list.
                    itemsComplements.Add(itemBE);
                }

                // Returned on success. A group with no links yields an empty list here.
                return itemsComplements;

            }
            catch (Exception ex)
            {
                // A failure is logged and reported as null, not rethrown. Callers must check for
                // null, which means an error, separately from an empty list, which means no items.
                Log.Write(ex);
                return null;
            }

        }

        /// <summary>
        /// Devolve todos os itens do tipo Complementos
        /// que não estão no grupoId passado por argumento
        /// Estes items podem ser usados como complementos noutros grupos
        /// </summary>
        /// <param name="itemGroupBE"></param>
        /// <returns></returns>
        public List<ItemBE> GetAvaiableItemGroupComplement(ItemGroupBE itemGroupBE)
        {
            // A single slot is enough even though the SQL uses @p_groupId twice, because the same
            // named parameter binds both places.
            IDbDataParameter[] parms = new IDbDataParameter[1];
            // Empty on success when no candidate item exists, and never returned when the query
            // fails.
            List<ItemBE> itemsComplements = new List<ItemBE>();

            // Keeps items whose ItemType is 3 or 8 and drops two kinds: any item whose KeyId
            // equals the group's Id, and any item already linked to the group. For group 7 with
            // candidates A and C, where A is already linked, only C is returned. If a link row for
            // this group has a null complementKeyId, NOT IN is unknown for every item and no rows
            // come back.
            string SQL = @"select 	* 	from Items 	where 		(ItemType = 3 or ItemType = 8) and 		KeyId != @p_groupId and 		KeyId not in (select complementKeyId from ItemsGroupsComplements where groupId = @p_groupId); ";

            // itemGroupBE.Id is read before the try, so a null argument throws to the caller
            // unlogged instead of turning into null. The group's integer Id is used here, not a
            // key string.
            parms[0] = new MySqlParameter("@p_groupId", itemGroupBE.Id);

            try
            {
                // A null table or a query failure ends in the catch, which returns null just as in
                // GetAllItemGroupComplement.
                DataTable tableItems = this.GetDataTable(SQL, parms);

                for (int i = 0; i < tableItems.Rows.Count; i++)
                {

                    // The row loop matches the one in GetAllItemGroupComplement field for field.
                    // Keep the two in step when a column is added or its type changes.
                    DataRow dr = tableItems.Rows[i];

                    ItemBE itemBE = new ItemBE();
                    // Same unchecked Id parse as above. A null Id fails the whole call, and the
                    // caller sees null.
                    itemBE.Id = Convert.ToInt32(tableItems.Rows[i]["Id"].ToString());

                    // The text columns again fall back to "", so the items listed for picking
                    // never carry null strings.
                    if (!dr.IsNull("KeyId"))
                    {
                        itemBE.KeyId = dr["KeyId"].ToString();
                    }
                    else
                    {
                        itemBE.KeyId = "";
                    }
                    if (!dr.IsNull("GroupId"))
                    {
                        itemBE.GroupId = Convert.ToInt32(dr["GroupId"].ToString());
                    }
                    else
                    {
                        itemBE.GroupId = 0;
                    }
                    if (!dr.IsNull("Description"))
                    {
                        itemBE.Description = dr["Description"].ToString();
                    }
                    else
                    {
                        itemBE.Description = "";
                    }
                    if (!dr.IsNull("ShortName1"))
                    {
                        itemBE.ShortName1 = dr["ShortName1"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName1 = "";
                    }
                    if (!dr.IsNull("ShortName2"))
                    {
                        itemBE.ShortName2 = dr["ShortName2"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName2 = "";
                    }
                    if (!dr.IsNull("ShortName3"))
                    {
                        itemBE.ShortName3 = dr["ShortName3"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName3 = "";
                    }
                    if (!dr.IsNull("ShortName4"))
                    {
                        itemBE.ShortName4 = dr["ShortName4"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName4 = "";
                    }
                    if (!dr.IsNull("ShortName5"))
                    {
                        itemBE.ShortName5 = dr["ShortName5"].ToString();
                    }
                    else
                    {
                        itemBE.ShortName5 = "";
                    }
                    if (!dr.IsNull("Barcode"))
                    {
                        itemBE.Barcode = dr["Barcode"].ToString();
                    }
                    else
                    {
                        itemBE.Barcode = "";
                    }
                    // Prices use StringToDecimal with 0 on null, identical to the group loader, so
                    // the same item shows the same values from either method.
                    if (!dr.IsNull("RetailPrice1"))
                    {
                        itemBE.RetailPrice1 = StringUtils.StringToDecimal(dr["RetailPrice1"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice1 = 0;
                    }
                    if (!dr.IsNull("RetailPrice2"))
                    {
                        itemBE.RetailPrice2 = StringUtils.StringToDecimal(dr["RetailPrice2"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice2 = 0;
                    }
                    if (!dr.IsNull("RetailPrice3"))
                    {
                        itemBE.RetailPrice3 = StringUtils.StringToDecimal(dr["RetailPrice3"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice3 = 0;
                    }
                    if (!dr.IsNull("RetailPrice4"))
                    {
                        itemBE.RetailPrice4 = StringUtils.StringToDecimal(dr["RetailPrice4"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice4 = 0;
                    }
                    if (!dr.IsNull("RetailPrice5"))
                    {
                        itemBE.RetailPrice5 = StringUtils.StringToDecimal(dr["RetailPrice5"].ToString());
                    }
                    else
                    {
                        itemBE.RetailPrice5 = 0;
                    }
                    // Tax columns must hold integer text here too, or the FormatException empties
                    // the whole result to null.
                    if (!dr.IsNull("Tax1"))
                    {
                        itemBE.Tax1 = Convert.ToInt32(dr["Tax1"].ToString());
                    }
                    else
                    {
                        itemBE.Tax1 = 0;
                    }
                    if (!dr.IsNull("Tax2"))
                    {
                        itemBE.Tax2 = Convert.ToInt32(dr["Tax2"].ToString());
                    }
                    else
                    {
                        itemBE.Tax2 = 0;
                    }
                    if (!dr.IsNull("Tax3"))
                    {
                        itemBE.Tax3 = Convert.ToInt32(dr["Tax3"].ToString());
                    }
                    else
                    {
                        itemBE.Tax3 = 0;
                    }
                    if (!dr.IsNull("Tax4"))
                    {
                        itemBE.Tax4 = Convert.ToInt32(dr["Tax4"].ToString());
                    }
                    else
                    {
                        itemBE.Tax4 = 0;
                    }
                    if (!dr.IsNull("Tax5"))
                    {
                        itemBE.Tax5 = Convert.ToInt32(dr["Tax5"].ToString());
                    }
                    else
                    {
                        itemBE.Tax5 = 0;
                    }
                    // ItemType is read back from the row. Given the filter above, every returned
                    // item holds 3 or 8 here.
                    if (!dr.IsNull("ItemType"))
                    {
                        itemBE.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
                    }
                    else
                    {
                        itemBE.ItemType = 0;
                    }
                    if (!dr.IsNull("UnitOfSale"))
                    {
                        itemBE.UnitOfSale = Convert.ToInt32(dr["UnitOfSale"].ToString());
                    }
                    else
                    {
                        itemBE.UnitOfSale = 0;
                    }
                    // Stock columns keep fractional values and fall back to 0 on null.
                    if (!dr.IsNull("CurrentStock"))
                    {
                        itemBE.CurrentStock = StringUtils.StringToDecimal(dr["CurrentStock"].ToString());
                    }
                    else
                    {
                        itemBE.CurrentStock = 0;
                    }
                    if (!dr.IsNull("WarningStock"))
                    {
                        itemBE.WarningStock = StringUtils.StringToDecimal(dr["WarningStock"].ToString());
                    }
                    else
                    {
                        itemBE.WarningStock = 0;
                    }
                    if (!dr.IsNull("ReplacementItem"))
                    {
                        itemBE.ReplacementItem = dr["ReplacementItem"].ToString();
                    }
                    else
                    {
                        itemBE.ReplacementItem = "";
                    }
                    if (!dr.IsNull("ProductionWarehouse"))
                    {
                        itemBE.ProductionWarehouse = Convert.ToInt32(dr["ProductionWarehouse"].ToString());
                    }
                    else
                    {
                        itemBE.ProductionWarehouse = 0;
                    }
                    if (!dr.IsNull("SaleComission"))
                    {
                        itemBE.SaleComission = StringUtils.StringToDecimal(dr["SaleComission"].ToString());
                    }
                    else
                    {
                        itemBE.SaleComission = 0;
                    }
                    if (!dr.IsNull("MaxDiscount"))
                    {
                        itemBE.MaxDiscount = StringUtils.StringToDecimal(dr["MaxDiscount"].ToString());
                    }
                    else
                    {
                        itemBE.MaxDiscount = 0;
                    }
                    if (!dr.IsNull("OrdersPrintingOrder"))
                    {
                        itemBE.OrdersPrintingOrder = Convert.ToInt32(dr["OrdersPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.OrdersPrintingOrder = 0;
                    }
                    if (!dr.IsNull("DocumentsPrintingOrder"))
                    {
                        itemBE.DocumentsPrintingOrder = Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString());
                    }
                    else
                    {
                        itemBE.DocumentsPrintingOrder = 0;
                    }
                    // Printer flags, as above, are only written when their column is not null.
                    if (!dr.IsNull("Printer1"))
                    {
                        itemBE.Printer1 = DbUtil.GetBoolean(dr["Printer1"]);
                    }
                    if (!dr.IsNull("Printer2"))
                    {
                        itemBE.Printer2 = DbUtil.GetBoolean(dr["Printer2"]);
                    }
                    if (!dr.IsNull("Printer3"))
                    {
                        itemBE.Printer3 = DbUtil.GetBoolean(dr["Printer3"]);
                    }
                    if (!dr.IsNull("Printer4"))
                    {
                        itemBE.Printer4 = DbUtil.GetBoolean(dr["Printer4"]);
                    }
                    if (!dr.IsNull("Printer5"))
                    {
                        itemBE.Printer5 = DbUtil.GetBoolean(dr["Printer5"]);
                    }
                    if (!dr.IsNull("Printer6"))
                    {
                        itemBE.Printer6 = DbUtil.GetBoolean(dr["Printer6"]);
                    }
                    if (!dr.IsNull("Printer7"))
                    {
                        itemBE.Printer7 = DbUtil.GetBoolean(dr["Printer7"]);
                    }
                    if (!dr.IsNull("Printer8"))
                    {
                        itemBE.Printer8 = DbUtil.GetBoolean(dr["Printer8"]);
                    }
                    if (!dr.IsNull("Printer9"))
                    {
                        itemBE.Printer9 = DbUtil.GetBoolean(dr["Printer9"]);
                    }
                    if (!dr.IsNull("Printer10"))
                    {
                        itemBE.Printer10 = DbUtil.GetBoolean(dr["Printer10"]);
                    }
                    if (!dr.IsNull("Printer11"))
                    {
                        itemBE.Printer11 = DbUtil.GetBoolean(dr["Printer11"]);
                    }
                    if (!dr.IsNull("Printer12"))
                    {
                        itemBE.Printer12 = DbUtil.GetBoolean(dr["Printer12"]);
                    }
                    if (!dr.IsNull("Printer13"))
                    {
                        itemBE.Printer13 = DbUtil.GetBoolean(dr["Printer13"]);
                    }
                    if (!dr.IsNull("Printer14"))
                    {
                        itemBE.Printer14 = DbUtil.GetBoolean(dr["Printer14"]);
                    }
                    if (!dr.IsNull("Printer15"))
                    {
                        itemBE.Printer15 = DbUtil.GetBoolean(dr["Printer15"]);
                    }
                    if (!dr.IsNull("Printer16"))
                    {
                        itemBE.Printer16 = DbUtil.GetBoolean(dr["Printer16"]);
                    }
                    if (!dr.IsNull("Printer17"))
                    {
                        itemBE.Printer17 = DbUtil.GetBoolean(dr["Printer17"]);
                    }
                    if (!dr.IsNull("Printer18"))
                    {
                        itemBE.Printer18 = DbUtil.GetBoolean(dr["Printer18"]);
                    }
                    if (!dr.IsNull("Printer19"))
                    {
                        itemBE.Printer19 = DbUtil.GetBoolean(dr["Printer19"]);
                    }
                    if (!dr.IsNull("Printer20"))
                    {
                        itemBE.Printer20 = DbUtil.GetBoolean(dr["Printer20"]);
                    }
                    // Remote columns parse as integers with 0 on null.
                    if (!dr.IsNull("Remote1"))
                    {
                        itemBE.Remote1 = Convert.ToInt32(dr["Remote1"].ToString());
                    }
                    else
                    {
                        itemBE.Remote1 = 0;
                    }
                    if (!dr.IsNull("Remote2"))
                    {
                        itemBE.Remote2 = Convert.ToInt32(dr["Remote2"].ToString());
                    }
                    else
                    {
                        itemBE.Remote2 = 0;
                    }
                    if (!dr.IsNull("Remote3"))
                    {
                        itemBE.Remote3 = Convert.ToInt32(dr["Remote3"].ToString());
                    }
                    else
                    {
                        itemBE.Remote3 = 0;
                    }
                    if (!dr.IsNull("Remote4"))
                    {
                        itemBE.Remote4 = Convert.ToInt32(dr["Remote4"].ToString());
                    }
                    else
                    {
                        itemBE.Remote4 = 0;
                    }
                    if (!dr.IsNull("Remote5"))
                    {
                        itemBE.Remote5 = Convert.ToInt32(dr["Remote5"].ToString());
                    }
                    else
                    {
                        itemBE.Remote5 = 0;
                    }
                    if (!dr.IsNull("StockControl"))
                    {
                        itemBE.StockControl = DbUtil.GetBoolean(dr["StockControl"]);
                    }
                    // Same column-to-property name difference as in the other loader:
                    // ReplacementReports feeds ReplacementReportsIncluded.
                    if (!dr.IsNull("ReplacementReports"))
                    {
                        itemBE.ReplacementReportsIncluded = DbUtil.GetBoolean(dr["ReplacementReports"]);
                    }
                    // Nutrition values parse as decimals with 0 on null.
                    if (!dr.IsNull("Calories"))
                    {
                        itemBE.Calories = StringUtils.StringToDecimal(dr["Calories"].ToString());
                    }
                    else
                    {
                        itemBE.Calories = 0;
                    }
                    if (!dr.IsNull("Proteins"))
                    {
                        itemBE.Proteins = StringUtils.StringToDecimal(dr["Proteins"].ToString());
                    }
                    else
                    {
                        itemBE.Proteins = 0;
                    }
                    if (!dr.IsNull("Fats"))
                    {
                        itemBE.Fats = StringUtils.StringToDecimal(dr["Fats"].ToString());
                    }
                    else
                    {
                        itemBE.Fats = 0;
                    }
                    if (!dr.IsNull("CarbonHydrates"))
                    {
                        itemBE.CarbonHydrates = StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString());
                    }
                    else
                    {
                        itemBE.CarbonHydrates = 0;
                    }
                    // Media and extra-description text default to "".
                    if (!dr.IsNull("Image"))
                    {
                        itemBE.Image = dr["Image"].ToString();
                    }
                    else
                    {
                        itemBE.Image = "";
                    }
                    if (!dr.IsNull("Video"))
                    {
                        itemBE.Video = dr["Video"].ToString();
                    }
                    else
                    {
                        itemBE.Video = "";
                    }
                    if (!dr.IsNull("ExtraDescription"))
                    {
                        itemBE.ExtraDescription = dr["ExtraDescription"].ToString();
                    }
                    else
                    {
                        itemBE.ExtraDescription = "";
                    }
                    // Quantity-related booleans keep the ItemBE default when null.
                    if (!dr.IsNull("RequiresQuantity"))
                    {
                        itemBE.RequiresQuantity = DbUtil.GetBoolean(dr["RequiresQuantity"]);
                    }
                    if (!dr.IsNull("QuantityFromBalance"))
                    {
                        itemBE.QuantityFromBalance = DbUtil.GetBoolean(dr["QuantityFromBalance"]);
                    }
                    // BarcodeType falls back to 0 when null.
                    if (!dr.IsNull("BarcodeType"))
                    {
                        itemBE.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
                    }
                    else
                    {
                        itemBE.BarcodeType = 0;
                    }
                    if (!dr.IsNull("ServiceTxAuto"))
                    {
                        itemBE.ServiceTxAuto = DbUtil.GetBoolean(dr["ServiceTxAuto"]);
                    }
                    if (!dr.IsNull("GroupOnOrders"))
                    {
                        itemBE.GroupOnOrders = DbUtil.GetBoolean(dr["GroupOnOrders"]);
                    }
                    // PurchasePrice defaults to 0 on null.
                    if (!dr.IsNull("PurchasePrice"))
                    {
                        itemBE.PurchasePrice = StringUtils.StringToDecimal(dr["PurchasePrice"].ToString());
                    }
                    else
                    {
                        itemBE.PurchasePrice = 0;
                    }
                    if (!dr.IsNull("LocalPrinting"))
                    {
                        itemBE.LocalPrinting = DbUtil.GetBoolean(dr["LocalPrinting"]);
                    }
                    if (!dr.IsNull("GroupOnKitchen"))
                    {
                        itemBE.GroupOnKitchen = DbUtil.GetBoolean(dr["GroupOnKitchen"]);
                    }
                    if (!dr.IsNull("AskingPrice"))
                    {
                        itemBE.AskingPrice = DbUtil.GetBoolean(dr["AskingPrice"]);
                    }
                    if (!dr.IsNull("NotMinConsumption"))
                    {
                        itemBE.NotMinConsumption = DbUtil.GetBoolean(dr["NotMinConsumption"]);
                    }
                    // PreparationTime again has no fallback branch and keeps the ItemBE default on
                    // null.
                    if (!dr.IsNull("PreparationTime"))
                    {
                        itemBE.PreparationTime = StringUtils.StringToDecimal(dr["PreparationTime"].ToString());
                    }
                    // Rows are added in the order the query returned them. With no ORDER BY, that
                    // order is not guaranteed.
                    itemsComplements.Add(itemBE);
                }

                return itemsComplements;

            }
            catch (Exception ex)
            {
                // Logging and returning null keeps the error contract identical to
                // GetAllItemGroupComplement, so both can be handled by the same null check.
                Log.Write(ex);
                return null;
            }
        }
        #endregion
    }
}
