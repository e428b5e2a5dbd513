/*
 * Reads data for an export over a date range from the current database and maps raw rows into
 * entity objects. GetAllItemsSaft collects the distinct items used by document lines of selected
 * document types, and GetInvoicePaymentsDetails totals payments per invoice, series, document
 * type, currency and payment type for one certification number. GetAllItemSerialNumbersForDetails
 * groups serial numbers by the detail GUIDs it is given, and SolveCommonIssues resets negative
 * discount totals in place. The first two methods and SolveCommonIssues go through
 * Db.CurrentDatabase, while the serial-number lookup and the payment query use _currentDb. The
 * item and payment readers catch every exception, log it and return null, whereas the
 * serial-number lookup and SolveCommonIssues let exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using RalnoRa.Entities;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        #region Methods

        /// <summary>
        /// Builds one query for the date range, maps every returned row to a new ItemBE and returns
        /// the list. Any exception, whether from the query, a missing column or a failed
        /// conversion, is logged and turns into a null result. Callers must therefore treat null as
        /// failure and an empty list as "no matching items".
        /// </summary>
        public List<ItemBE> GetAllItemsSaft(DateTime startDate, DateTime endDate, RalnoRa.Utils.SaftPTVersion saftVersion)
        {
            try
            {
                // The four UNION ALL branches pull ItemKeyId and DocumentTypeId from four body
                // tables, each limited to lines closed between the two dates inclusive. Because
                // date() drops the time on both sides, an endDate at 18:30 still covers lines
                // closed later that same day. The inner join to Items keeps only items that appear
                // in at least one such line. The WHERE on InvoiceType discards lines whose type
                // row is missing, even though that join is a LEFT JOIN. GROUP BY items.KeyId
                // collapses repeats, so an item used in ten lines comes back once. The {0}
                // placeholder sits inside the OR list, just before its closing parenthesis.
                String sql = @" SELECT Items.*    FROM Items         INNER JOIN (       SELECT ItemKeyId,             DocumentTypeId        FROM documentsbodys       WHERE ( date( CloseDate ) >= '" + startDate.ToString("yyyy-MM-dd") + @"' )               AND             ( date( CloseDate ) <= '" + endDate.ToString("yyyy-MM-dd") + @"' )       UNION ALL      SELECT ItemKeyId,             DocumentTypeId        FROM docbodysmanual       WHERE ( date( CloseDate ) >= '" + startDate.ToString("yyyy-MM-dd") + @"' )               AND             ( date( CloseDate ) <= '" + endDate.ToString("yyyy-MM-dd") + @"' )       UNION ALL      SELECT ItemKeyId,             DocumentTypeId        FROM docbodyscanceled       WHERE ( date( CloseDate ) >= '" + startDate.ToString("yyyy-MM-dd") + @"' )               AND             ( date( CloseDate ) <= '" + endDate.ToString("yyyy-MM-dd") + @"' )       UNION ALL      SELECT ItemKeyId,             DocumentTypeId        FROM documentsBodysSub       WHERE ( date( CloseDate ) >= '" + startDate.ToString("yyyy-MM-dd") + @"' )               AND             ( date( CloseDate ) <= '" + endDate.ToString("yyyy-MM-dd") + @"' )    )   AS BodySelect         ON BodySelect.ItemKeyId = items.KeyId         LEFT JOIN xconfigdocumentstypes                ON xconfigdocumentstypes.id = BodySelect.DocumentTypeId   WHERE ( xconfigdocumentstypes.InvoiceType = 'FT'              OR             xconfigdocumentstypes.InvoiceType = 'VD'              OR             xconfigdocumentstypes.InvoiceType = 'NC'              OR             xconfigdocumentstypes.InvoiceType = 'ND'              OR             xconfigdocumentstypes.InvoiceType = 'FS'              OR             xconfigdocumentstypes.InvoiceType = 'FR'              OR             xconfigdocumentstypes.InvoiceType = 'DC'              OR            xconfigdocumentstypes.InvoiceType = 'FC'            OR xconfigdocumentstypes.InvoiceType = 'GR'            OR xconfigdocumentstypes.InvoiceType = 'GT'  			OR xconfigdocumentstypes.InvoiceType = 'GA'  			OR xconfigdocumentstypes.InvoiceType = 'GC'  			OR xconfigdocumentstypes.InvoiceType = 'GD'  			OR xconfigdocumentstypes.InvoiceType = 'GAF'  			OR xconfigdocumentstypes.InvoiceType = 'GDF'
            OR xconfigdocumentstypes.InvoiceType = 'NGT'
{0})    GROUP BY items.KeyId; ";
                // Only Version_1_04 appends three more InvoiceType alternatives through the {0}
                // slot. Every other version formats with an empty string, and that call is still
                // required, because otherwise the literal {0} would reach the database.
                // string.Format treats braces specially, so any literal brace added to the query
                // text must be doubled or Format throws.
                if (saftVersion == RalnoRa.Utils.SaftPTVersion.Version_1_04)
                    sql = string.Format(sql, " or invoicetype = 'NE' or invoicetype = 'ORC' or invoicetype = 'FPF' ");
                else
                    sql = string.Format(sql, "");
                // If this returns null, reading dt.Rows below throws, and the catch turns that
                // into a null result rather than an empty list.
                DataTable dt = Db.CurrentDatabase.GetDataTable(sql);

                // The list stays empty when the query matches no rows, and in that case the method
                // returns it empty rather than null.
                List<ItemBE> itemsList = new List<ItemBE>();

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DataRow r = dt.Rows[i];

                    ItemBE item = new ItemBE();
                    // Id is read without a null check: a DBNull Id becomes "" through ToString,
                    // Convert.ToInt32("") throws FormatException, and the whole call returns null.
                    // Every column name read below must exist in Items, because the query selects
                    // Items.*, and r.IsNull on an absent column throws.
                    item.Id = System.Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    // key id
                    if (!r.IsNull("KeyId"))
                    {
                        // Text columns follow the same pattern throughout: DBNull becomes an empty
                        // string, so these properties are never left null for consumers.
                        item.KeyId = r["KeyId"].ToString();
                    }
                    else
                    {
                        item.KeyId = "";
                    }
                    // GroupId
                    if (!r.IsNull("GroupId"))
                    {
                        // Integer columns are converted from their text form, so a stored value
                        // such as "3.0" would throw FormatException and abort the whole list.
                        // DBNull becomes 0.
                        item.GroupId = Convert.ToInt32(r["GroupId"].ToString());
                    }
                    else
                    {
                        item.GroupId = 0;
                    }
                    // Description
                    if (!r.IsNull("Description"))
                    {
                        item.Description = r["Description"].ToString();
                    }
                    else
                    {
                        item.Description = "";
                    }
                    // ShortName1
                    if (!r.IsNull("ShortName1"))
                    {
                        item.ShortName1 = r["ShortName1"].ToString();
                    }
                    else
                    {
                        item.ShortName1 = "";
                    }
                    // ShortName2
                    if (!r.IsNull("ShortName2"))
                    {
                        item.ShortName2 = r["ShortName2"].ToString();
                    }
                    else
                    {
                        item.ShortName2 = "";
                    }
                    // ShortName3
                    if (!r.IsNull("ShortName3"))
                    {
                        item.ShortName3 = r["ShortName3"].ToString();
                    }
                    else
                    {
                        item.ShortName3 = "";
                    }
                    // ShortName4
                    if (!r.IsNull("ShortName4"))
                    {
                        item.ShortName4 = r["ShortName4"].ToString();
                    }
                    else
                    {
                        item.ShortName4 = "";
                    }
                    // ShortName5
                    if (!r.IsNull("ShortName5"))
                    {
                        item.ShortName5 = r["ShortName5"].ToString();
                    }
                    else
                    {
                        item.ShortName5 = "";
                    }
                    // Barcode
                    if (!r.IsNull("Barcode"))
                    {
                        item.Barcode = r["Barcode"].ToString();
                    }
                    else
                    {
                        item.Barcode = "";
                    }
                    // RetailPrice1
                    if (!r.IsNull("RetailPrice1"))
                    {
                        // Price-like columns are turned into text and parsed back by
                        // StringUtils.StringToDecimal. DBNull becomes an explicit 0.
                        item.RetailPrice1 = RalnoRa.Utils.StringUtils.StringToDecimal(r["RetailPrice1"].ToString());
                    }
                    else
                    {
                        item.RetailPrice1 = 0;
                    }
                    // RetailPrice2
                    if (!r.IsNull("RetailPrice2"))
                    {
                        item.RetailPrice2 = RalnoRa.Utils.StringUtils.StringToDecimal(r["RetailPrice2"].ToString());
                    }
                    else
                    {
                        item.RetailPrice2 = 0;
                    }
                    // RetailPrice3
                    if (!r.IsNull("RetailPrice3"))
                    {
                        item.RetailPrice3 = RalnoRa.Utils.StringUtils.StringToDecimal(r["RetailPrice3"].ToString());
                    }
                    else
                    {
                        item.RetailPrice3 = 0;
                    }
                    // RetailPrice4
                    if (!r.IsNull("RetailPrice4"))
                    {
                        item.RetailPrice4 = RalnoRa.Utils.StringUtils.StringToDecimal(r["RetailPrice4"].ToString());
                    }
                    else
                    {
                        item.RetailPrice4 = 0;
                    }
                    // RetailPrice5
                    if (!r.IsNull("RetailPrice5"))
                    {
                        item.RetailPrice5 = RalnoRa.Utils.StringUtils.StringToDecimal(r["RetailPrice5"].ToString());
                    }
                    else
                    {
                        item.RetailPrice5 = 0;
                    }
                    // Tax1
                    if (!r.IsNull("Tax1"))
                    {
                        // Tax1 to Tax5 are read as integers with the same DBNull-to-0 rule as the
                        // other integer columns.
                        item.Tax1 = Convert.ToInt32(r["Tax1"].ToString());
                    }
                    else
                    {
                        item.Tax1 = 0;
                    }
                    // Tax2
                    if (!r.IsNull("Tax2"))
                    {
                        item.Tax2 = Convert.ToInt32(r["Tax2"].ToString());
                    }
                    else
                    {
                        item.Tax2 = 0;
                    }
                    // Tax3
                    if (!r.IsNull("Tax3"))
                    {
                        item.Tax3 = Convert.ToInt32(r["Tax3"].ToString());
                    }
                    else
                    {
                        item.Tax3 = 0;
                    }
                    // Tax4
                    if (!r.IsNull("Tax4"))
                    {
                        item.Tax4 = Convert.ToInt32(r["Tax4"].ToString());
                    }
                    else
                    {
                        item.Tax4 = 0;
                    }
                    // Tax5
                    if (!r.IsNull("Tax5"))
                    {
                        item.Tax5 = Convert.ToInt32(r["Tax5"].ToString());
                    }
                    else
                    {
                        item.Tax5 = 0;
                    }
                    // ItemType
                    if (!r.IsNull("ItemType"))
                    {
                        item.ItemType = Convert.ToInt32(r["ItemType"].ToString());
                    }
                    else
                    {
                        item.ItemType = 0;
                    }
                    // UnitOfSale
                    if (!r.IsNull("UnitOfSale"))
                    {
                        item.UnitOfSale = Convert.ToInt32(r["UnitOfSale"].ToString());
                    }
                    else
                    {
                        item.UnitOfSale = 0;
                    }
                    // CurrentStock
                    if (!r.IsNull("CurrentStock"))
                    {
                        // Stock quantities use the decimal path, so fractional stock survives the
                        // conversion.
                        item.CurrentStock = RalnoRa.Utils.StringUtils.StringToDecimal(r["CurrentStock"].ToString());
                    }
                    else
                    {
                        item.CurrentStock = 0;
                    }
                    // WarningStock
                    if (!r.IsNull("WarningStock"))
                    {
                        item.WarningStock = RalnoRa.Utils.StringUtils.StringToDecimal(r["WarningStock"].ToString());
                    }
                    else
                    {
                        item.WarningStock = 0;
                    }
                    // ReplacementItem
                    if (!r.IsNull("ReplacementItem"))
                    {
                        item.ReplacementItem = r["ReplacementItem"].ToString();
                    }
                    else
                    {
                        item.ReplacementItem = "";
                    }
                    // ProductionWarehouse
                    if (!r.IsNull("ProductionWarehouse"))
                    {
                        item.ProductionWarehouse = Convert.ToInt32(r["ProductionWarehouse"].ToString());
                    }
                    else
                    {
                        item.ProductionWarehouse = 0;
                    }
                    // SaleComission
                    if (!r.IsNull("SaleComission"))
                    {
                        item.SaleComission = RalnoRa.Utils.StringUtils.StringToDecimal(r["SaleComission"].ToString());
                    }
                    else
                    {
                        item.SaleComission = 0;
                    }
                    // MaxDiscount
                    if (!r.IsNull("MaxDiscount"))
                    {
                        item.MaxDiscount = RalnoRa.Utils.StringUtils.StringToDecimal(r["MaxDiscount"].ToString());
                    }
                    else
                    {
                        item.MaxDiscount = 0;
                    }
                    // OrdersPrintingOrder
                    if (!r.IsNull("OrdersPrintingOrder"))
                    {
                        item.OrdersPrintingOrder = Convert.ToInt32(r["OrdersPrintingOrder"].ToString());
                    }
                    else
                    {
                        item.OrdersPrintingOrder = 0;
                    }
                    // DocumentsPrintingOrder
                    if (!r.IsNull("DocumentsPrintingOrder"))
                    {
                        item.DocumentsPrintingOrder = Convert.ToInt32(r["DocumentsPrintingOrder"].ToString());
                    }
                    else
                    {
                        item.DocumentsPrintingOrder = 0;
                    }
                    // Printer1
                    if (!r.IsNull("Printer1"))
                    {
                        // Flag columns have no else branch, so DBNull leaves the property at
                        // whatever a freshly constructed ItemBE holds. Each row gets its own new
                        // ItemBE, so no value leaks over from the previous row.
                        item.Printer1 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer1"]);
                    }
                    // Printer2
                    if (!r.IsNull("Printer2"))
                    {
                        item.Printer2 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer2"]);
                    }
                    // Printer3
                    if (!r.IsNull("Printer3"))
                    {
                        item.Printer3 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer3"]);
                    }
                    // Printer4
                    if (!r.IsNull("Printer4"))
                    {
                        item.Printer4 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer4"]);
                    }
                    // Printer5
                    if (!r.IsNull("Printer5"))
                    {
                        item.Printer5 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer5"]);
                    }
                    // Printer6
                    if (!r.IsNull("Printer6"))
                    {
                        item.Printer6 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer6"]);
                    }
                    // Printer7
                    if (!r.IsNull("Printer7"))
                    {
                        item.Printer7 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer7"]);
                    }
                    // Printer8
                    if (!r.IsNull("Printer8"))
                    {
                        item.Printer8 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer8"]);
                    }
                    // Printer9
                    if (!r.IsNull("Printer9"))
                    {
                        item.Printer9 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer9"]);
                    }
                    // Printer10
                    if (!r.IsNull("Printer10"))
                    {
                        item.Printer10 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer10"]);
                    }
                    // Printer11
                    if (!r.IsNull("Printer11"))
                    {
                        item.Printer11 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer11"]);
                    }
                    // Printer12
                    if (!r.IsNull("Printer12"))
                    {
                        item.Printer12 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer12"]);
                    }
                    // Printer13
                    if (!r.IsNull("Printer13"))
                    {
                        item.Printer13 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer13"]);
                    }
                    // Printer14
                    if (!r.IsNull("Printer14"))
                    {
                        item.Printer14 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer14"]);
                    }
                    // Printer15
                    if (!r.IsNull("Printer15"))
                    {
                        item.Printer15 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer15"]);
                    }
                    // Printer16
                    if (!r.IsNull("Printer16"))
                    {
                        item.Printer16 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer16"]);
                    }
                    // Printer17
                    if (!r.IsNull("Printer17"))
                    {
                        item.Printer17 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer17"]);
                    }
                    // Printer18
                    if (!r.IsNull("Printer18"))
                    {
                        item.Printer18 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer18"]);
                    }
                    // Printer19
                    if (!r.IsNull("Printer19"))
                    {
                        item.Printer19 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer19"]);
                    }
                    // Printer20
                    if (!r.IsNull("Printer20"))
                    {
                        item.Printer20 = RalnoRa.Data.DbUtil.GetBoolean(r["Printer20"]);
                    }
                    // Remote1
                    if (!r.IsNull("Remote1"))
                    {
                        // Remote1 to Remote5 are integer columns with an explicit 0 when the
                        // column is DBNull.
                        item.Remote1 = Convert.ToInt32(r["Remote1"].ToString());
                    }
                    else
                    {
                        item.Remote1 = 0;
                    }
                    // Remote2
                    if (!r.IsNull("Remote2"))
                    {
                        item.Remote2 = Convert.ToInt32(r["Remote2"].ToString());
                    }
                    else
                    {
                        item.Remote2 = 0;
                    }
                    // Remote3
                    if (!r.IsNull("Remote3"))
                    {
                        item.Remote3 = Convert.ToInt32(r["Remote3"].ToString());
                    }
                    else
                    {
                        item.Remote3 = 0;
                    }
                    // Remote4
                    if (!r.IsNull("Remote4"))
                    {
                        item.Remote4 = Convert.ToInt32(r["Remote4"].ToString());
                    }
                    else
                    {
                        item.Remote4 = 0;
                    }
                    // Remote5
                    if (!r.IsNull("Remote5"))
                    {
                        item.Remote5 = Convert.ToInt32(r["Remote5"].ToString());
                    }
                    else
                    {
                        item.Remote5 = 0;
                    }
                    // StockControl
                    if (!r.IsNull("StockControl"))
                    {
                        item.StockControl = RalnoRa.Data.DbUtil.GetBoolean(r["StockControl"]);
                    }
                    // ReplacementReports
                    if (!r.IsNull("ReplacementReports"))
                    {
                        // The column ReplacementReports maps onto a property with a different
                        // name, ReplacementReportsIncluded. Renaming either side needs both kept
                        // in step.
                        item.ReplacementReportsIncluded = RalnoRa.Data.DbUtil.GetBoolean(r["ReplacementReports"]);
                    }
                    // Calories
                    if (!r.IsNull("Calories"))
                    {
                        // The nutrition values, Calories through CarbonHydrates, use the decimal
                        // path with 0 for DBNull.
                        item.Calories = RalnoRa.Utils.StringUtils.StringToDecimal(r["Calories"].ToString());
                    }
                    else
                    {
                        item.Calories = 0;
                    }
                    // Proteins
                    if (!r.IsNull("Proteins"))
                    {
                        item.Proteins = RalnoRa.Utils.StringUtils.StringToDecimal(r["Proteins"].ToString());
                    }
                    else
                    {
                        item.Proteins = 0;
                    }
                    // Fats
                    if (!r.IsNull("Fats"))
                    {
                        item.Fats = RalnoRa.Utils.StringUtils.StringToDecimal(r["Fats"].ToString());
                    }
                    else
                    {
                        item.Fats = 0;
                    }
                    // CarbonHydrates
                    if (!r.IsNull("CarbonHydrates"))
                    {
                        item.CarbonHydrates = RalnoRa.Utils.StringUtils.StringToDecimal(r["CarbonHydrates"].ToString());
                    }
                    else
                    {
                        item.CarbonHydrates = 0;
                    }
                    // Image
                    if (!r.IsNull("Image"))
                    {
                        item.Image = r["Image"].ToString();
                    }
                    else
                    {
                        item.Image = "";
                    }
                    // Video
                    if (!r.IsNull("Video"))
                    {
                        item.Video = r["Video"].ToString();
                    }
                    else
                    {
                        item.Video = "";
                    }
                    // ExtraDescription
                    if (!r.IsNull("ExtraDescription"))
                    {
                        item.ExtraDescription = r["ExtraDescription"].ToString();
                    }
                    else
                    {
                        item.ExtraDescription = "";
                    }
                    // RequiresQuantity
                    if (!r.IsNull("RequiresQuantity"))
                    {
                        item.RequiresQuantity = RalnoRa.Data.DbUtil.GetBoolean(r["RequiresQuantity"]);
                    }
                    // QuantityFromBalance
                    if (!r.IsNull("QuantityFromBalance"))
                    {
                        item.QuantityFromBalance = RalnoRa.Data.DbUtil.GetBoolean(r["QuantityFromBalance"]);
                    }
                    // BarcodeType
                    if (!r.IsNull("BarcodeType"))
                    {
                        // BarcodeType must hold integral text, like the other Convert.ToInt32
                        // columns.
                        item.BarcodeType = Convert.ToInt32(r["BarcodeType"].ToString());
                    }
                    else
                    {
                        item.BarcodeType = 0;
                    }
                    // ServiceTxAuto
                    if (!r.IsNull("ServiceTxAuto"))
                    {
                        item.ServiceTxAuto = RalnoRa.Data.DbUtil.GetBoolean(r["ServiceTxAuto"]);
                    }
                    // GroupOnOrders
                    if (!r.IsNull("GroupOnOrders"))
                    {
                        item.GroupOnOrders = RalnoRa.Data.DbUtil.GetBoolean(r["GroupOnOrders"]);
                    }
                    // PurchasePrice
                    if (!r.IsNull("PurchasePrice"))
                    {
                        item.PurchasePrice = RalnoRa.Utils.StringUtils.StringToDecimal(r["PurchasePrice"].ToString());
                    }
                    else
                    {
                        item.PurchasePrice = 0;
                    }
                    // LocalPrinting
                    if (!r.IsNull("LocalPrinting"))
                    {
                        item.LocalPrinting = RalnoRa.Data.DbUtil.GetBoolean(r["LocalPrinting"]);
                    }
                    // GroupOnKitchen
                    if (!r.IsNull("GroupOnKitchen"))
                    {
                        item.GroupOnKitchen = RalnoRa.Data.DbUtil.GetBoolean(r["GroupOnKitchen"]);
                    }
                    // AskingPrice
                    if (!r.IsNull("AskingPrice"))
                    {
                        item.AskingPrice = RalnoRa.Data.DbUtil.GetBoolean(r["AskingPrice"]);
                    }
                    // NotMinConsumption
                    if (!r.IsNull("NotMinConsumption"))
                    {
                        item.NotMinConsumption = RalnoRa.Data.DbUtil.GetBoolean(r["NotMinConsumption"]);
                    }
                    // GroupOnAccount
                    if (!r.IsNull("GroupOnAccount"))
                    {
                        item.GroupOnAccount = RalnoRa.Data.DbUtil.GetBoolean(r["GroupOnAccount"]);
                    }
                    // KerbWeight
                    if (!r.IsNull("KerbWeight"))
                    {
                        item.KerbWeight = RalnoRa.Utils.StringUtils.StringToDecimal(r["KerbWeight"].ToString());
                    }
                    else
                    {
                        item.KerbWeight = 0;
                    }
                    // FollowItem
                    if (!r.IsNull("FollowItem"))
                    {
                        item.FollowItem = RalnoRa.Data.DbUtil.GetBoolean(r["FollowItem"]);
                    }
                    // NetPrice1
                    if (!r.IsNull("NetPrice1"))
                    {
                        // Unlike the RetailPrice columns, the NetPrice columns and the ones after
                        // them have no else branch. DBNull therefore leaves ItemBE's initial value
                        // instead of setting an explicit 0.
                        item.NetPrice1 = RalnoRa.Utils.StringUtils.StringToDecimal(r["NetPrice1"].ToString());
                    }
                    // NetPrice2
                    if (!r.IsNull("NetPrice2"))
                    {
                        item.NetPrice2 = RalnoRa.Utils.StringUtils.StringToDecimal(r["NetPrice2"].ToString());
                    }
                    // NetPrice3
                    if (!r.IsNull("NetPrice3"))
                    {
                        item.NetPrice3 = RalnoRa.Utils.StringUtils.StringToDecimal(r["NetPrice3"].ToString());
                    }
                    // NetPrice4
                    if (!r.IsNull("NetPrice4"))
                    {
                        item.NetPrice4 = RalnoRa.Utils.StringUtils.StringToDecimal(r["NetPrice4"].ToString());
                    }
                    // NetPrice5
                    if (!r.IsNull("NetPrice5"))
                    {
                        item.NetPrice5 = RalnoRa.Utils.StringUtils.StringToDecimal(r["NetPrice5"].ToString());
                    }
                    // PurchaseNetPrice
                    if (!r.IsNull("PurchaseNetPrice"))
                    {
                        item.PurchaseNetPrice = RalnoRa.Utils.StringUtils.StringToDecimal(r["PurchaseNetPrice"].ToString());
                    }
                    // PictureId
                    if (!r.IsNull("PictureId") && !string.IsNullOrEmpty(r["PictureId"].ToString()))
                    {
                        // The empty-string check runs alongside the null check because new
                        // Guid("") would throw. Non-empty text that is not a valid GUID still
                        // throws FormatException, and the call then returns null.
                        item.PictureId = new Guid(r["PictureId"].ToString());
                    }
                    // ThumbId
                    if (!r.IsNull("ThumbId") && !string.IsNullOrEmpty(r["ThumbId"].ToString()))
                    {
                        item.ThumbId = new Guid(r["ThumbId"].ToString());
                    }
                    // Discontinued
                    if (!r.IsNull("Discontinued"))
                    {
                        item.Discontinued = RalnoRa.Data.DbUtil.GetBoolean(r["Discontinued"]);
                    }
                    // Commission
                    if (!r.IsNull("Commission"))
                    {
                        item.Commission = RalnoRa.Utils.StringUtils.StringToDecimal(r["Commission"].ToString());
                    }
                    // SchedulerResource
                    if (!r.IsNull("SchedulerResource") && !string.IsNullOrEmpty(r["SchedulerResource"].ToString()))
                    {
                        // SchedulerResource is guarded the same way as PictureId and ThumbId
                        // before the Guid constructor runs.
                        item.SchedulerResource = new Guid(r["SchedulerResource"].ToString());
                    }
                    // NCMCode
                    if (!r.IsNull("NcmCode"))
                    {
                        // NcmCode, NcmRegion and MaxQuantityFractionated are integer reads with no
                        // else branch, so DBNull leaves ItemBE's initial value.
                        item.NcmCode = Convert.ToInt32(r["NcmCode"].ToString());
                    }
                    if (!r.IsNull("NcmRegion"))
                    {
                        item.NcmRegion = Convert.ToInt32(r["NcmRegion"].ToString());
                    }
                    // MaxQuantityFractionated
                    if (!r.IsNull("MaxQuantityFractionated"))
                    {
                        item.MaxQuantityFractionated = Convert.ToInt32(r["MaxQuantityFractionated"].ToString());
                    }
                    // An item is added only after every column has been mapped. A failure on any
                    // single row aborts the whole list and returns null; no partial list is
                    // returned.
                    itemsList.Add(item);
                }

                return itemsList;
            }
            catch (Exception ex)
            {
                // The exception is logged here and not rethrown, so the null result is the
                // caller's only sign of failure.
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns payment totals for documents whose header creation date falls in the range and
        /// whose series carries the given certification number. Every failure, including a
        /// certification number that does not parse, is caught, logged and returned as null.
        /// </summary>
        public List<InvoicePaymentDetailsBE> GetInvoicePaymentsDetails(DateTime startDate, DateTime endDate, string certificationNumber)
        {
            try
            {
                // Rows are grouped by invoice number, series, document type, currency and payment
                // type. Total is the absolute value of the group sum: payments of -12.5 and -7.5
                // give -20, which is reported as 20. A NULL PaymentMechanism is replaced with the
                // text 'OU'. The WHERE conditions on dh and XConfigDocumentsSeries columns reject
                // NULLs, so payments with no matching header or series drop out despite the LEFT
                // JOINs. The three <<...>> placeholders must all be replaced before the query
                // runs.
                string sql = @" SELECT ipd.Id,
		ipd.InvoiceNumber,
		ipd.SerieId,
		ipd.DocumentTypeId,
		ipd.CurrencyId,
		ipd.CurrencyRate,
		ipd.PaymentTypeId,
		abs(sum(ipd.Total)) as Total,
		xpt.SendToCheckingAccount,
		ifnull(ipd.PaymentMechanism,'OU') as PaymentMechanism, 
        ChildGuid
	FROM InvoicePaymentDetails ipd
	LEFT JOIN documentsheaders AS dh
		ON ipd.InvoiceNumber = dh.Number 
		AND 
		ipd.SerieId = dh.SerieId 
		AND 
		ipd.DocumentTypeId = dh.DocumentTypeId
	left join XConfigPaymentTypes as xpt on xpt.id=ipd.PaymentTypeId
	left join XConfigDocumentsSeries on XConfigDocumentsSeries.Id = dh.SerieId
	WHERE date( dh.creationdate ) >= date( '<<INIDATE>>' )   
		AND 
		date( dh.creationdate ) <= date( '<<FINALDATE>>'  ) and xconfigdocumentsseries.sourcebilling <> " + 4 + @" <<CERTIFICATIONNUMBER>> 
	GROUP BY ipd.InvoiceNumber,
		ipd.SerieId,
		ipd.DocumentTypeId,
		ipd.CurrencyId,
		ipd.PaymentTypeId; ";

                // Replace substitutes every occurrence. The yyyy-MM-dd form is what the date()
                // calls in the query compare against.
                sql = sql.Replace("<<INIDATE>>", startDate.ToString("yyyy-MM-dd"));
                sql = sql.Replace("<<FINALDATE>>", endDate.ToString("yyyy-MM-dd"));
                long certification;
                // NumberStyles.Integer accepts surrounding whitespace and a leading sign, so " 42
                // " parses as 42, while "4.2", "" and null fail. The throw happens inside this
                // try, so it ends up in the catch below and the caller receives null, not the
                // exception.
                if (!long.TryParse(certificationNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out certification))
                    throw new ArgumentException("Invalid certification number.", "certificationNumber");
                // The parsed long is written back with the invariant culture, so only digits and
                // an optional sign reach the SQL. For 42 the placeholder becomes " AND
                // XConfigDocumentsSeries.CertificationNumber = 42".
                sql = sql.Replace("<<CERTIFICATIONNUMBER>>" , " AND XConfigDocumentsSeries.CertificationNumber = " + certification.ToString(CultureInfo.InvariantCulture));

                DataTable dt = _currentDb.GetDataTable(sql);

                List<InvoicePaymentDetailsBE> itemsList = new List<InvoicePaymentDetailsBE>();
                // A null DataTable yields an empty list here, whereas GetAllItemsSaft turns the
                // same case into null.
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        InvoicePaymentDetailsBE item = new InvoicePaymentDetailsBE();
                        DataRow r = dt.Rows[i];
                        // Id is converted straight from the object. A DBNull Id makes
                        // Convert.ToInt32 throw InvalidCastException, and the whole call returns
                        // null.
                        item.Id = Convert.ToInt32(r["Id"]);
                        // InvoiceNumber
                        if (!r.IsNull("InvoiceNumber")) item.InvoiceNumber = Convert.ToInt32(r["InvoiceNumber"].ToString());
                        // SerieId
                        if (!r.IsNull("SerieId")) item.SerieId = Convert.ToInt32(r["SerieId"].ToString());
                        // DocumentTypeId
                        if (!r.IsNull("DocumentTypeId")) item.DocumentTypeId = Convert.ToInt32(r["DocumentTypeId"].ToString());
                        // CurrencyId
                        if (!r.IsNull("CurrencyId")) item.CurrencyId = Convert.ToInt32(r["CurrencyId"].ToString());
                        // CurrencyRate
                        if (!r.IsNull("CurrencyRate")) item.CurrencyRate = RalnoRa.Utils.StringUtils.StringToDecimal(r["CurrencyRate"].ToString());
                        // PaymentTypeId
                        if (!r.IsNull("PaymentTypeId")) item.PaymentTypeId = Convert.ToInt32(r["PaymentTypeId"].ToString());
                        // Total
                        if (!r.IsNull("Total")) item.Total = RalnoRa.Utils.StringUtils.StringToDecimal(r["Total"].ToString());
                        // SendToCheckingAccount
                        if (!r.IsNull("SendToCheckingAccount"))
                        {
                            bool send = false;
                            // Boolean.TryParse only accepts "True" or "False" text, in any letter
                            // case. A column stored as 1 gives "1", which fails to parse and
                            // leaves send false.
                            Boolean.TryParse(r["SendToCheckingAccount"].ToString(), out send);
                            // The value lands in SendToCheckingAccountHolder, whose name differs
                            // from the SendToCheckingAccount column.
                            item.SendToCheckingAccountHolder = send;
                        }
                        // PaymentMechanism
                        if (!r.IsNull("PaymentMechanism"))
                        {
                            item.PaymentMechanism = r["PaymentMechanism"].ToString();
                        }

                        if (!r.IsNull("ChildGuid"))
                        {
                            // Empty text becomes Guid.Empty, and DBNull leaves the property at its
                            // initial value. Any other text must be a valid GUID, or the
                            // constructor throws and the call returns null.
                            if (string.IsNullOrEmpty(r["ChildGuid"].ToString()))
                                item.ChildGuid = Guid.Empty;
                            else
                                item.ChildGuid = new Guid(r["ChildGuid"].ToString());
                        }

                        itemsList.Add(item);
                    }

                    return itemsList;
                }
                else
                {
                    return itemsList;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns a dictionary from each detail GUID to the serial numbers linked to it. A null or
        /// empty bodyGuids returns an empty dictionary without touching the database. Nothing here
        /// is caught: an element that is not a string or not a valid GUID throws to the caller.
        /// </summary>
        public Dictionary<Guid, List<ItemSerialNumber>> GetAllItemSerialNumbersForDetails(ArrayList bodyGuids)
        {
            Dictionary<Guid, List<ItemSerialNumber>> result = new Dictionary<Guid, List<ItemSerialNumber>>();

            if (bodyGuids != null && bodyGuids.Count > 0)
            {
                // ArrayList.ToArray(typeof(string)) throws InvalidCastException if any element is
                // not a string.
                string[] guidValues = (string[])bodyGuids.ToArray(typeof(string));
                for (int g = 0; g < guidValues.Length; g++)
                {
                    // Each entry is rewritten in place as a validated, single-quoted literal.
                    // Duplicates are kept, and the IN list below tolerates them.
                    guidValues[g] = ToGuidLiteral(guidValues[g]);
                }
                // With two entries the result reads 'g1','g2', which becomes the content of the IN
                // (...) list.
                string guids = string.Join(",", guidValues);
                string sql = "select DetailGuid, itemserialnumber.* from itemserialnumberdetail " +
                            "left join itemserialnumber on itemserialnumber.Guid = itemserialnumberdetail.SerialNumberGuid " +
                            "where itemserialnumberdetail.detailguid in ({0})";

                sql = string.Format(sql, guids);

                DataTable data = _currentDb.GetDataTable(sql);

                if (data != null)
                {
                    // One provider is created for the whole loop and reused for every row, against
                    // the same database as the query.
                    ItemSerialNumberProvider provider = new ItemSerialNumberProvider(_currentDb);
                    for (int i = 0; i < data.Rows.Count; i++)
                    {
                        // Rows without a DetailGuid have no key to group under and are skipped.
                        if (!data.Rows[i].IsNull("DetailGuid"))
                        {
                            // The key is a parsed Guid rather than the raw text, so lookups do not
                            // depend on how the GUID text was cased in the database.
                            Guid detailGuid = Guid.Parse(data.Rows[i]["DetailGuid"].ToString());
                            // The first row for a GUID creates its list and later rows append to
                            // it. A detail with three serial-number rows ends up with a list of
                            // three, in the order the rows came back.
                            if (!result.ContainsKey(detailGuid))
                            {
                                result.Add(detailGuid, new List<ItemSerialNumber>());
                            }

                            result[detailGuid].Add(provider.GetItemSerialNumber(data.Rows[i]));
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Trims the value and strips one pair of matching outer quotes, single or double, when
        /// both ends are the same character. It then checks the remaining text with Guid.TryParse
        /// and returns it wrapped in single quotes. For example, "\"abc\"" with a valid GUID inside
        /// yields 'abc'-style output, while mismatched quotes such as 'x" are not stripped and then
        /// fail the check.
        /// </summary>
        private static string ToGuidLiteral(string value)
        {
            string inner = value == null ? null : value.Trim();
            if (inner != null && inner.Length >= 2 && (inner[0] == '\'' || inner[0] == '"') && inner[inner.Length - 1] == inner[0])
                inner = inner.Substring(1, inner.Length - 2);
            Guid parsed;
            // Null input or text that does not parse throws ArgumentException, naming the caller's
            // parameter bodyGuids.
            if (inner == null || !Guid.TryParse(inner, out parsed))
                throw new ArgumentException("Invalid detail identifier.", "bodyGuids");
            // The trimmed input text is returned, not parsed.ToString(), so whatever form TryParse
            // accepted, for instance with braces, is what gets quoted into the SQL.
            return "'" + inner + "'";
        }

        /// <summary>
        /// Sets every negative totaldiscounts to 0 in the header and body tables and in their sub
        /// variants. Body rows with a negative totaldiscounts also get headerdiscountamount reset,
        /// so a row holding -1.5 and 2 ends with 0 and 0. Rows with zero or positive totals are
        /// untouched, and a second run finds no negative rows left from the first. The call has no
        /// try/catch, so database errors reach the caller.
        /// </summary>
        public void SolveCommonIssues()
        {
            Db.CurrentDatabase.ExecuteCommand(@"
                    update documentsheaders set totaldiscounts = 0 where totaldiscounts < 0;
                    update documentsbodys set totaldiscounts = 0, headerdiscountamount = 0 where totaldiscounts < 0;
                    update documentsheaderssub set totaldiscounts = 0 where totaldiscounts < 0;
                    update documentsbodyssub set totaldiscounts = 0, headerdiscountamount = 0 where totaldiscounts < 0;
            ");
        }

        #endregion
    }
}
