/*
 * Stores item groups in the ItemsGroups table of a SQLite database: one method rewrites every
 * stored column of a row from an ItemGroupBE, one removes a row, and one rebuilds an ItemGroupBE
 * from a row. All three pick the row by Id, pass values as named SqliteParameter objects instead
 * of placing them in the SQL text, and leave execution to the class's shared ExecuteCommand or
 * GetDataRow helpers. Every method logs an exception through Log.Write and then throws it again,
 * so callers still see the failure. Update and Select use the same columns apart from Id, so a new
 * column usually has to be added to both queries and to the parameter list.
 */
using System;
using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Data;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region "ItemGroup"

        /// <summary>
        /// Overwrites every editable column of the row whose Id matches itemGroup.Id and returns
        /// whatever ExecuteCommand gives back. If no row has that Id, nothing is inserted and the
        /// UPDATE simply matches no row. SyncStamp comes from the clock at call time, not from the
        /// entity, so each save refreshes it.
        /// </summary>
        public int ItemGroupUpdate(ItemGroupBE itemGroup)
        {
            // There is one slot per placeholder in the query: 49 SET values plus the Id in the
            // WHERE clause. Every index from 0 to 49 is filled below, so adding or removing a
            // column means resizing this array and renumbering the slots.
            SqliteParameter[] parameters = new SqliteParameter[50];
            // Each placeholder here has a parameter of the same name below. The Id appears last in
            // the text but is built first, in slot 0. The padding spaces inside the literals only
            // separate tokens.
            string query = "Update ItemsGroups    "  +
                "Set         " +
                "IdParent = @p_idParent, " +
                "ParentOrder = @p_parentOrder, " +
                "Description = @p_description, " +
                "ItemType = @p_itemType        , " +
                "UnitOfSale = @p_unitOfSale, " +
                "ProductionWarehouse = @p_productionWarehouse, " +
                "SaleComission = @p_saleComission        , " +
                "MaxDiscount = @p_maxDiscount, " +
                "OrdersPrintingOrder = @p_ordersPrintingOrder, " +
                "DocumentsPrintingOrder = @p_documentsPrintingOrder        , " +
                "ReplacementReportsIncluded = @p_replacementReportsIncluded, " +
                "Printer1 = @p_printer1, " +
                "Printer2 = @p_printer2        , " +
                "Printer3 = @p_printer3, " +
                "Printer4 = @p_printer4, " +
                "Printer5 = @p_printer5, " +
                "Printer6 = @p_printer6, " +
                "Printer7 = @p_printer7        , " +
                "Printer8 = @p_printer8, " +
                "Printer9 = @p_printer9, " +
                "Printer10 = @p_printer10, " +
                "Printer11 = @p_printer11, " +
                "Printer12 = @p_printer12        , " +
                "Printer13 = @p_printer13, " +
                "Printer14 = @p_printer14, " +
                "Printer15 = @p_printer15, " +
                "Printer16 = @p_printer16        , " +
                "Printer17 = @p_printer17, " +
                "Printer18 = @p_printer18, " +
                "Printer19 = @p_printer19, " +
                "Printer20 = @p_printer20        , " +
                "Remote1 = @p_remote1, " +
                "Remote2 = @p_remote2, " +
                "Remote3 = @p_remote3, " +
                "Remote4 = @p_remote4, " +
                "Remote5 = @p_remote5        , " +
                "StockControl = @p_stockControl, " +
                "Calories = @p_calories, " +
                "Proteins = @p_proteins, " +
                "Fats = @p_fats, " +
                "CarbonHydrates = @p_carbonHydrates        , " +
                "Image = @p_image, " +
                "Video = @p_video, " +
                "ExtraDescription = @p_extraDescription, " +
                "SyncStamp = @p_syncStamp, " +
                "VisibleOnFAMIX = @p_visibleOnFAMIX, " +
                "VisibleOnAUTOPLU = @p_visibleOnAUTOPLU, " +
                "VisibleOnDELIVERY = @p_VisibleOnDELIVERY         , " +
                "VisibleOnMobile = @p_visibleOnMobile             " +
                "Where         " + 
                "Id = @p_id;";

            // Building the parameters sits inside the try, so a failure while building or while
            // running the command follows the same log-and-rethrow path.
            try
            {
                // The Id only selects the row in the WHERE clause and is never changed by this
                // update.
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = itemGroup.Id;

                // IdParent is written exactly as given. The self-parent check exists only on the
                // read side in ItemGroupSelect, so a group saved as its own parent keeps that
                // value in the table.
                parameters[1] = new SqliteParameter("@p_idParent", DbType.Int32);
                parameters[1].Value = itemGroup.IdParent;

                parameters[2] = new SqliteParameter("@p_parentOrder", DbType.Int32);
                parameters[2].Value = itemGroup.ParentOrder;

                // Size is set on this string and on the decimal parameters below, but not on
                // Image, Video or ExtraDescription.
                parameters[3] = new SqliteParameter("@p_description", DbType.String);
                parameters[3].Value = itemGroup.Description;
                parameters[3].Size = 30;

                parameters[4] = new SqliteParameter("@p_itemType", DbType.Int32);
                parameters[4].Value = itemGroup.ItemType;
                
                parameters[5] = new SqliteParameter("@p_unitOfSale", DbType.Int32);
                parameters[5].Value = itemGroup.UnitOfSale;
                
                parameters[6] = new SqliteParameter("@p_productionWarehouse", DbType.Int32);
                parameters[6].Value = itemGroup.ProductionWarehouse;
                
                parameters[7] = new SqliteParameter("@p_saleComission", DbType.Decimal);
                parameters[7].Value = itemGroup.SaleComission;
                parameters[7].Size = 3;
                
                parameters[8] = new SqliteParameter("@p_maxDiscount", DbType.Decimal);
                parameters[8].Value = itemGroup.MaxDiscount;
                parameters[8].Size = 3;

                parameters[9] = new SqliteParameter("@p_ordersPrintingOrder", DbType.Int32);
                parameters[9].Value = itemGroup.OrdersPrintingOrder;

                parameters[10] = new SqliteParameter("@p_documentsPrintingOrder", DbType.Int32);
                parameters[10].Value = itemGroup.DocumentsPrintingOrder;

                // This flag, Printer1 to Printer20 and StockControl are bound as DbType.Boolean.
                // ItemGroupSelect reads them back with Convert.ToBoolean on their text.
                parameters[11] = new SqliteParameter("@p_replacementReportsIncluded", DbType.Boolean);
                parameters[11].Value = itemGroup.ReplacementReportsIncluded;

                // Printer1 to Printer20 fill slots 12 to 31 in order, one Boolean each. The slot
                // is 11 plus the printer number, so Printer20 lands in 31.
                parameters[12] = new SqliteParameter("@p_printer1", DbType.Boolean);
                parameters[12].Value = itemGroup.Printer1;

                parameters[13] = new SqliteParameter("@p_printer2", DbType.Boolean);
                parameters[13].Value = itemGroup.Printer2;

                parameters[14] = new SqliteParameter("@p_printer3", DbType.Boolean);
                parameters[14].Value = itemGroup.Printer3;

                parameters[15] = new SqliteParameter("@p_printer4", DbType.Boolean);
                parameters[15].Value = itemGroup.Printer4;

                parameters[16] = new SqliteParameter("@p_printer5", DbType.Boolean);
                parameters[16].Value = itemGroup.Printer5;

                parameters[17] = new SqliteParameter("@p_printer6", DbType.Boolean);
                parameters[17].Value = itemGroup.Printer6;

                parameters[18] = new SqliteParameter("@p_printer7", DbType.Boolean);
                parameters[18].Value = itemGroup.Printer7;

                parameters[19] = new SqliteParameter("@p_printer8", DbType.Boolean);
                parameters[19].Value = itemGroup.Printer8;

                parameters[20] = new SqliteParameter("@p_printer9", DbType.Boolean);
                parameters[20].Value = itemGroup.Printer9;

                parameters[21] = new SqliteParameter("@p_printer10", DbType.Boolean);
                parameters[21].Value = itemGroup.Printer10;

                parameters[22] = new SqliteParameter("@p_printer11", DbType.Boolean);
                parameters[22].Value = itemGroup.Printer11;

                parameters[23] = new SqliteParameter("@p_printer12", DbType.Boolean);
                parameters[23].Value = itemGroup.Printer12;

                parameters[24] = new SqliteParameter("@p_printer13", DbType.Boolean);
                parameters[24].Value = itemGroup.Printer13;

                parameters[25] = new SqliteParameter("@p_printer14", DbType.Boolean);
                parameters[25].Value = itemGroup.Printer14;

                parameters[26] = new SqliteParameter("@p_printer15", DbType.Boolean);
                parameters[26].Value = itemGroup.Printer15;

                parameters[27] = new SqliteParameter("@p_printer16", DbType.Boolean);
                parameters[27].Value = itemGroup.Printer16;

                parameters[28] = new SqliteParameter("@p_printer17", DbType.Boolean);
                parameters[28].Value = itemGroup.Printer17;

                parameters[29] = new SqliteParameter("@p_printer18", DbType.Boolean);
                parameters[29].Value = itemGroup.Printer18;

                parameters[30] = new SqliteParameter("@p_printer19", DbType.Boolean);
                parameters[30].Value = itemGroup.Printer19;

                parameters[31] = new SqliteParameter("@p_printer20", DbType.Boolean);
                parameters[31].Value = itemGroup.Printer20;

                // Remote1 to Remote5 are integers in slots 32 to 36, unlike the boolean printer
                // flags before them.
                parameters[32] = new SqliteParameter("@p_remote1", DbType.Int32);
                parameters[32].Value = itemGroup.Remote1;

                parameters[33] = new SqliteParameter("@p_remote2", DbType.Int32);
                parameters[33].Value = itemGroup.Remote2;

                parameters[34] = new SqliteParameter("@p_remote3", DbType.Int32);
                parameters[34].Value = itemGroup.Remote3;

                parameters[35] = new SqliteParameter("@p_remote4", DbType.Int32);
                parameters[35].Value = itemGroup.Remote4;

                parameters[36] = new SqliteParameter("@p_remote5", DbType.Int32);
                parameters[36].Value = itemGroup.Remote5;

                parameters[37] = new SqliteParameter("@p_stockControl", DbType.Boolean);
                parameters[37].Value = itemGroup.StockControl;

                // The four nutrition values are decimals with Size 12. ItemGroupSelect reads them
                // back through StringUtils.StringToDecimal.
                parameters[38] = new SqliteParameter("@p_calories", DbType.Decimal);
                parameters[38].Value = itemGroup.Calories;
                parameters[38].Size = 12;

                parameters[39] = new SqliteParameter("@p_proteins", DbType.Decimal);
                parameters[39].Value = itemGroup.Proteins;
                parameters[39].Size = 12;

                parameters[40] = new SqliteParameter("@p_fats", DbType.Decimal);
                parameters[40].Value = itemGroup.Fats;
                parameters[40].Size = 12;

                parameters[41] = new SqliteParameter("@p_carbonHydrates", DbType.Decimal);
                parameters[41].Value = itemGroup.CarbonHydrates;
                parameters[41].Size = 12;

                parameters[42] = new SqliteParameter("@p_image", DbType.String);
                parameters[42].Value = itemGroup.Image;

                parameters[43] = new SqliteParameter("@p_video", DbType.String);
                parameters[43].Value = itemGroup.Video;

                parameters[44] = new SqliteParameter("@p_extraDescription", DbType.String);
                parameters[44].Value = itemGroup.ExtraDescription;

                // The entity's own SyncStamp is ignored here and the local time of the save is
                // stored instead. Reading the row back therefore gives a newer stamp than the one
                // the entity carried.
                parameters[45] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parameters[45].Value = DateTime.Now;

                // The four visibility flags close the list. ItemGroupSelect reads the first three
                // as visible when the column is NULL.
                parameters[46] = new SqliteParameter("@p_visibleOnFAMIX", DbType.Boolean);
                parameters[46].Value = itemGroup.VisibleOnFAMIX;

                parameters[47] = new SqliteParameter("@p_visibleOnAUTOPLU", DbType.Boolean);
                parameters[47].Value = itemGroup.VisibleOnAUTOPLU;

                parameters[48] = new SqliteParameter("@p_VisibleOnDELIVERY", DbType.Boolean);
                parameters[48].Value = itemGroup.VisibleOnDELIVERY;

                parameters[49] = new SqliteParameter("@p_VisibleOnMobile", DbType.Boolean);
                parameters[49].Value = itemGroup.VisibleOnMobile;

                // Control reaches this point only after all 50 slots are set, so ExecuteCommand
                // never receives a null entry from this method.
                return ExecuteCommand(query, parameters);
            }
            catch (Exception exception)
            {
                /* Erro a registar no log */
                Log.Write(exception);
                // The exception is rethrown after logging, so the caller decides how to handle the
                // failure and nothing is swallowed here.
                throw exception;
            }
        }
    
        /// <summary>
        /// Removes the row whose Id matches itemGroup.Id and returns the result of ExecuteCommand
        /// unchanged. No other field of the entity is read. Rows that name this group as IdParent
        /// are not touched by this statement.
        /// </summary>
        public int ItemGroupDelete(ItemGroupBE itemGroup)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            // The WHERE clause limits the delete to the row with this Id. Without it the statement
            // would empty the whole table.
            string query = "Delete from ItemsGroups    " +
                "Where        " +
                "Id = @p_id;";

            try
            {
                // The entity must not be null. Reading its Id is its first use, so a null throws
                // inside the try and is logged and rethrown.
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = itemGroup.Id;

                return ExecuteCommand(query, parameters);
            }
            catch (Exception exception)
            {
                /* Erro a registar no log */
                Log.Write(exception);
                // Uses the same log-then-rethrow pattern as the update.
                throw exception;
            }
        }
    
        /// <summary>
        /// Loads one group by Id and returns null when no row comes back. A NULL column leaves the
        /// matching property at the value ItemGroupBE starts with. SyncStamp and the visibility
        /// flags are the exceptions, because they get explicit fallbacks.
        /// </summary>
        public ItemGroupBE ItemGroupSelect(int itemGroupId)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            // Id is not selected, so the returned entity takes it from the argument. The first
            // three visibility columns are wrapped in ifnull(...,1), so a NULL reads as 1. All
            // four are cast to Integer, so their text is a plain number that the checks at the end
            // compare with "0".
            string query = "Select " +
                "IdParent, ParentOrder, Description, ItemType, UnitOfSale, ProductionWarehouse, SaleComission    " +
                ", MaxDiscount, OrdersPrintingOrder, DocumentsPrintingOrder, ReplacementReportsIncluded, Printer1    " +
                ", Printer2, Printer3, Printer4, Printer5, Printer6, Printer7, Printer8, Printer9, Printer10    " +
                ", Printer11, Printer12, Printer13, Printer14, Printer15, Printer16, Printer17, Printer18, Printer19    " +
                ", Printer20, Remote1, Remote2, Remote3, Remote4, Remote5, StockControl, Calories, Proteins, Fats    " +
                ", CarbonHydrates, Image, Video, ExtraDescription, SyncStamp" +
                " , cast(ifnull(VisibleOnFAMIX,1)as Integer) as VisibleOnFAMIX " +
                " , cast(ifnull(VisibleOnAUTOPLU,1) as Integer) as VisibleOnAUTOPLU " +
                " , cast(ifnull(VisibleOnDELIVERY,1) as Integer) as VisibleOnDELIVERY " +
                " , cast(VisibleOnMobile as Integer) as VisibleOnMobile " +
                " from ItemsGroups    " +
                " Where        " +
                " Id = @p_id;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = itemGroupId;
                
                // If no row is found, the check below turns the null result into a null return
                // instead of an exception.
                DataRow result = GetDataRow(query, parameters);

                if (result != null)
                {
                    ItemGroupBE itemGroup = new ItemGroupBE();
                    itemGroup.Id = itemGroupId;
                    // Integers are read through ToString and then Convert.ToInt32. A column whose
                    // text is not a whole number throws FormatException, which the catch logs and
                    // rethrows.
                    if (!result.IsNull("IdParent")) { itemGroup.IdParent = Convert.ToInt32(result["IdParent"].ToString()); }
                    // Example: Id 7 stored with IdParent 7 comes back with IdParent 0, so this
                    // method never returns a group as its own parent.
                    if (itemGroup.Id == itemGroup.IdParent) { itemGroup.IdParent = 0; /* para evitar eventuais erros de desenho! */}
                    if (!result.IsNull("ParentOrder")) { itemGroup.ParentOrder = Convert.ToInt32(result["ParentOrder"].ToString()); }
                    if (!result.IsNull("Description")) { itemGroup.Description = result["Description"].ToString(); }
                    if (!result.IsNull("ItemType")) { itemGroup.ItemType = Convert.ToInt32(result["ItemType"].ToString()); }
                    if (!result.IsNull("UnitOfSale")) { itemGroup.UnitOfSale = Convert.ToInt32(result["UnitOfSale"].ToString()); }
                    if (!result.IsNull("ProductionWarehouse")) { itemGroup.ProductionWarehouse = Convert.ToInt32(result["ProductionWarehouse"].ToString()); }
                    // Decimals are parsed from the column text by StringUtils.StringToDecimal
                    // instead of Convert, unlike the integer columns.
                    if (!result.IsNull("SaleComission")) { itemGroup.SaleComission = StringUtils.StringToDecimal(result["SaleComission"].ToString()); }                    
                    if (!result.IsNull("MaxDiscount")) { itemGroup.MaxDiscount = StringUtils.StringToDecimal(result["MaxDiscount"].ToString()); }
                    if (!result.IsNull("OrdersPrintingOrder")) { itemGroup.OrdersPrintingOrder = Convert.ToInt32(result["OrdersPrintingOrder"].ToString()); }
                    if (!result.IsNull("DocumentsPrintingOrder")) { itemGroup.DocumentsPrintingOrder = Convert.ToInt32(result["DocumentsPrintingOrder"].ToString()); }
                    // Convert.ToBoolean on a string accepts only "True" or "False" text, ignoring
                    // case and surrounding spaces. Any other text, such as "1", throws
                    // FormatException into the catch. The printer flags and StockControl below
                    // follow the same rule.
                    if (!result.IsNull("ReplacementReportsIncluded")) { itemGroup.ReplacementReportsIncluded = Convert.ToBoolean(result["ReplacementReportsIncluded"].ToString()); }
                    if (!result.IsNull("Printer1")) { itemGroup.Printer1 = Convert.ToBoolean(result["Printer1"].ToString()); }
                     if (!result.IsNull("Printer2")) { itemGroup.Printer2 = Convert.ToBoolean(result["Printer2"].ToString()); }
                     if (!result.IsNull("Printer3")) { itemGroup.Printer3 = Convert.ToBoolean(result["Printer3"].ToString()); }
                    if (!result.IsNull("Printer4")) { itemGroup.Printer4 = Convert.ToBoolean(result["Printer4"].ToString()); }
                    if (!result.IsNull("Printer5")) { itemGroup.Printer5 = Convert.ToBoolean(result["Printer5"].ToString()); }
                    if (!result.IsNull("Printer6")) { itemGroup.Printer6 = Convert.ToBoolean(result["Printer6"].ToString()); }
                    if (!result.IsNull("Printer7")) { itemGroup.Printer7 = Convert.ToBoolean(result["Printer7"].ToString()); }
                    if (!result.IsNull("Printer8")) { itemGroup.Printer8 = Convert.ToBoolean(result["Printer8"].ToString()); }
                    if (!result.IsNull("Printer9")) { itemGroup.Printer9 = Convert.ToBoolean(result["Printer9"].ToString()); }
                    if (!result.IsNull("Printer10")) { itemGroup.Printer10 = Convert.ToBoolean(result["Printer10"].ToString()); }
                    if (!result.IsNull("Printer11")) { itemGroup.Printer11 = Convert.ToBoolean(result["Printer11"].ToString()); }
                    if (!result.IsNull("Printer12")) { itemGroup.Printer12 = Convert.ToBoolean(result["Printer12"].ToString()); }
                    if (!result.IsNull("Printer13")) { itemGroup.Printer13 = Convert.ToBoolean(result["Printer13"].ToString()); }
                    if (!result.IsNull("Printer14")) { itemGroup.Printer14 = Convert.ToBoolean(result["Printer14"].ToString()); }
                    if (!result.IsNull("Printer15")) { itemGroup.Printer15 = Convert.ToBoolean(result["Printer15"].ToString()); }
                    if (!result.IsNull("Printer16")) { itemGroup.Printer16 = Convert.ToBoolean(result["Printer16"].ToString()); }
                    if (!result.IsNull("Printer17")) { itemGroup.Printer17 = Convert.ToBoolean(result["Printer17"].ToString()); }
                    if (!result.IsNull("Printer18")) { itemGroup.Printer18 = Convert.ToBoolean(result["Printer18"].ToString()); }
                    if (!result.IsNull("Printer19")) { itemGroup.Printer19 = Convert.ToBoolean(result["Printer19"].ToString()); }
                    if (!result.IsNull("Printer20")) { itemGroup.Printer20 = Convert.ToBoolean(result["Printer20"].ToString()); }
                    // Remote values are integers and take the same ToString then ToInt32 path as
                    // the integer fields above.
                    if (!result.IsNull("Remote1")) { itemGroup.Remote1 = Convert.ToInt32(result["Remote1"].ToString()); }
                    if (!result.IsNull("Remote2")) { itemGroup.Remote2 = Convert.ToInt32(result["Remote2"].ToString()); }
                    if (!result.IsNull("Remote3")) { itemGroup.Remote3 = Convert.ToInt32(result["Remote3"].ToString()); }
                    if (!result.IsNull("Remote4")) { itemGroup.Remote4 = Convert.ToInt32(result["Remote4"].ToString()); }
                    if (!result.IsNull("Remote5")) { itemGroup.Remote5 = Convert.ToInt32(result["Remote5"].ToString()); }
                    if (!result.IsNull("StockControl")) { itemGroup.StockControl = Convert.ToBoolean(result["StockControl"].ToString()); }
                   
                    // The nutrition values use the same decimal parser as SaleComission and
                    // MaxDiscount, and a NULL leaves the property untouched.
                    if (!result.IsNull("Calories")) { itemGroup.Calories = StringUtils.StringToDecimal(result["Calories"].ToString()); }
                    if (!result.IsNull("Proteins")) { itemGroup.Proteins = StringUtils.StringToDecimal(result["Proteins"].ToString()); }
                    if (!result.IsNull("Fats")) { itemGroup.Fats = StringUtils.StringToDecimal(result["Fats"].ToString()); }
                    if (!result.IsNull("CarbonHydrates")) { itemGroup.CarbonHydrates = StringUtils.StringToDecimal(result["CarbonHydrates"].ToString()); }
                    // Text columns are copied as their string form with no trimming or length
                    // check.
                    if (!result.IsNull("Image")) { itemGroup.Image = result["Image"].ToString(); }
                    if (!result.IsNull("Video")) { itemGroup.Video = result["Video"].ToString(); }
                    if (!result.IsNull("ExtraDescription")) { itemGroup.ExtraDescription = result["ExtraDescription"].ToString(); }
                    // Convert.ToDateTime parses the text using the current culture's date format.
                    // A NULL stamp is replaced by the current local time, so the entity always
                    // carries a value.
                    if (!result.IsNull("SyncStamp")) { itemGroup.SyncStamp = Convert.ToDateTime(result["SyncStamp"].ToString()); }
                    else { itemGroup.SyncStamp = DateTime.Now; }
                    // Worked example: a stored NULL becomes 1 through ifnull, its text is "1", so
                    // the flag is true. A stored 0 gives "0" and false, and any other number, such
                    // as 2, also gives true. Because of ifnull this value is never NULL, so the
                    // property is always assigned.
                    if (!result.IsNull("VisibleOnFAMIX"))
                    {
                        itemGroup.VisibleOnFAMIX = result["VisibleOnFAMIX"].ToString() == "0" ? false : true;
                    }
                    if (!result.IsNull("VisibleOnAUTOPLU"))
                    {
                        itemGroup.VisibleOnAUTOPLU = result["VisibleOnAUTOPLU"].ToString() == "0" ? false : true;
                    }
                    if (!result.IsNull("VisibleOnDELIVERY"))
                    {
                        itemGroup.VisibleOnDELIVERY = result["VisibleOnDELIVERY"].ToString() == "0" ? false : true;
                    }
                    // VisibleOnMobile has neither ifnull nor an IsNull guard. A NULL column
                    // reaches the comparison as DBNull, whose text is not "0", so it also becomes
                    // true. Only a stored 0 gives false.
                    itemGroup.VisibleOnMobile = result["VisibleOnMobile"].ToString() == "0" ? false : true;
                    return itemGroup;
                }
                // Reached when no row came back, so callers must check for null before using the
                // result.
                return null;
            }
            catch (Exception exception)
            {
                /* Erro a registar no log */
                Log.Write(exception);
                // A conversion error from any column above ends up here and is logged and
                // rethrown. One bad column value therefore fails the whole read instead of
                // returning a partly filled entity.
                throw exception;
            }
        }

        #endregion        
    }
}
