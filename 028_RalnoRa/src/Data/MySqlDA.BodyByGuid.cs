/*
 * Loads one document body line by its Guid from a table the caller names, and copies its columns
 * into a new DocumentBodyBE entity. The method puts the table name into a fixed select statement,
 * runs it through GetDataRow with the Guid bound as a parameter, and then maps the columns one at
 * a time. Most cells are turned into text and parsed back with Convert or
 * StringUtils.StringToDecimal. A NULL cell either gets a fixed fallback here, such as 0, an empty
 * string or 1900-01-01, or keeps the value the entity starts with. A missing row gives null, and
 * any failure is logged and rethrown.
 */
using System;
using System.Data;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Takes the Guid to match and the table to read. The table argument goes straight into the
        /// statement text, so it must name a table that has every selected column; if it does not,
        /// the query fails and the error goes through the catch. Returns the mapped entity, or null
        /// when GetDataRow gives no row.
        /// </summary>
        public RalnoRa.Entities.DocumentBodyBE DocumentBodySelect(Guid documentBodyGuid, string table)
        {
            RalnoRa.Entities.DocumentBodyBE documentBodyBE;
            DataRow dataRow;
            // The column list is fixed, and the <<TABLE>> marker is the only part replaced later.
            // Several columns are wrapped in ifnull so the row already carries a default: 0 for
            // SortKey, HoldingTaxValue, TotalHoldingTaxes and Commission, and 1 for CurrencyId.
            // Every name read from dataRow below must be selected here, because IsNull and the
            // indexer throw for a column the row does not have.
            string sqlStatement = "Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId," +
                                  "CreationDate, CloseUserId, CloseDate" +
                                  "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity" +
                                  "    , RetailPrice, TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts" +
                                  "    , HeaderDiscountAmount, Total, PaymentType" +
                                  "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId" +
                                  ", IdShop, ReasonsCancellation, Observation, IsOffer" +
                                  ", ifnull(SortKey,0) as SortKey" +
                                  "     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes" +
                                  ", ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate" +
                                  "    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId " +
                                  "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2" +
                                  ", DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate" +
                                  "     , ifnull(Commission,0) as Commission " +
                                  "     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice,TaxAmount,SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3 " +
                                  "     From <<TABLE>> WHERE Guid=@p_guid;";

            // The try covers the table replacement, the query and all of the mapping, so every
            // failure takes the same log-and-rethrow path at the end.
            try
            {
                // The marker appears once, in the From clause, so after Replace the statement
                // reads From followed by the given table name.
                sqlStatement = sqlStatement.Replace("<<TABLE>>", table);
                // The Guid is bound as a MySqlParameter named @p_guid rather than written into the
                // text, so only the table name changes the statement between calls.
                dataRow = GetDataRow(sqlStatement, new IDbDataParameter[] { new MySql.Data.MySqlClient.MySqlParameter("@p_guid", documentBodyGuid) });
                // A null row means no line matched the Guid. The method then skips all mapping and
                // falls through to return null.
                if (dataRow != null)
                {
                    // A new entity is built on each call, and the code below fills it column by
                    // column.
                    documentBodyBE = new RalnoRa.Entities.DocumentBodyBE();
                    // Id has no else branch. When the cell is NULL, the entity keeps whatever Id
                    // its constructor leaves.
                    if (!dataRow.IsNull("Id"))
                    {
                        // Integer columns are read by turning the cell into text and parsing it
                        // with Convert.ToInt32. A cell whose text is "42" becomes 42, while text
                        // that is not a whole number, such as "4.5", throws FormatException and
                        // ends in the catch below.
                        documentBodyBE.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }
                    // From here on, most columns follow one pattern: parse the value when it is
                    // present, otherwise write an explicit fallback. For integers the fallback is
                    // 0, so a NULL Session or Shift reads as 0 rather than being left untouched.
                    if (!dataRow.IsNull("Session"))
                    {
                        documentBodyBE.Session = Convert.ToInt32(dataRow["Session"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Session = 0;
                    }
                    if (!dataRow.IsNull("Shift"))
                    {
                        documentBodyBE.Shift = Convert.ToInt32(dataRow["Shift"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Shift = 0;
                    }
                    if (!dataRow.IsNull("Terminal"))
                    {
                        documentBodyBE.Terminal = Convert.ToInt32(dataRow["Terminal"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Terminal = 0;
                    }
                    if (!dataRow.IsNull("NumDocCX"))
                    {
                        documentBodyBE.NumDocCX = Convert.ToInt32(dataRow["NumDocCX"].ToString());
                    }
                    else
                    {
                        documentBodyBE.NumDocCX = 0;
                    }
                    if (!dataRow.IsNull("SaleZoneAreaObjectId"))
                    {
                        documentBodyBE.SaleZoneAreaObjectId = Convert.ToInt32(dataRow["SaleZoneAreaObjectId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SaleZoneAreaObjectId = 0;
                    }
                    if (!dataRow.IsNull("SerieId"))
                    {
                        documentBodyBE.SerieId = Convert.ToInt32(dataRow["SerieId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SerieId = 0;
                    }
                    if (!dataRow.IsNull("Number"))
                    {
                        documentBodyBE.Number = Convert.ToInt32(dataRow["Number"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Number = 0;
                    }
                    if (!dataRow.IsNull("OrderNumber"))
                    {
                        documentBodyBE.OrderNumber = Convert.ToInt32(dataRow["OrderNumber"].ToString());
                    }
                    else
                    {
                        documentBodyBE.OrderNumber = 0;
                    }
                    // Dates are parsed from the cell's text with Convert.ToDateTime, which follows
                    // the current culture. A NULL date is stored as 1900-01-01, so code that reads
                    // SessionDate sees that date wherever the column was empty.
                    if (!dataRow.IsNull("SessionDate"))
                    {
                        documentBodyBE.SessionDate = Convert.ToDateTime(dataRow["SessionDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SessionDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("CreationUserId"))
                    {
                        documentBodyBE.CreationUserId = Convert.ToInt32(dataRow["CreationUserId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CreationUserId = 0;
                    }
                    if (!dataRow.IsNull("CreationDate"))
                    {
                        documentBodyBE.CreationDate = Convert.ToDateTime(dataRow["CreationDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CreationDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("CloseUserId"))
                    {
                        documentBodyBE.CloseUserId = Convert.ToInt32(dataRow["CloseUserId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.CloseUserId = 0;
                    }
                    // The CloseDate column is stored in the ClosedDate property. The names differ,
                    // so a search for one will not find the other.
                    if (!dataRow.IsNull("CloseDate"))
                    {
                        documentBodyBE.ClosedDate = Convert.ToDateTime(dataRow["CloseDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ClosedDate = new DateTime(1900, 01, 01);
                    }
                    if (!dataRow.IsNull("SortNumber"))
                    {
                        documentBodyBE.SortNumber = Convert.ToInt32(dataRow["SortNumber"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SortNumber = 0;
                    }
                    if (!dataRow.IsNull("SortLevel"))
                    {
                        documentBodyBE.SortLevel = Convert.ToInt32(dataRow["SortLevel"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SortLevel = 0;
                    }
                    // EntityKeyId and ItemKeyId are kept as text, not parsed. A NULL becomes the
                    // empty string, so these properties are not null after this step.
                    if (!dataRow.IsNull("EntityKeyId"))
                    {
                        documentBodyBE.EntityKeyId = dataRow["EntityKeyId"].ToString();
                    }
                    else
                    {
                        documentBodyBE.EntityKeyId = "";
                    }
                    if (!dataRow.IsNull("ItemKeyId"))
                    {
                        documentBodyBE.ItemKeyId = dataRow["ItemKeyId"].ToString();
                    }
                    else
                    {
                        documentBodyBE.ItemKeyId = "";
                    }
                    if (!dataRow.IsNull("ItemGroupId"))
                    {
                        documentBodyBE.ItemGroupId = Convert.ToInt32(dataRow["ItemGroupId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ItemGroupId = 0;
                    }
                    if (!dataRow.IsNull("ItemDescription"))
                    {
                        documentBodyBE.ItemDescription = dataRow["ItemDescription"].ToString();
                    }
                    else
                    {
                        documentBodyBE.ItemDescription = "";
                    }
                    // ItemType is parsed as a plain integer with a 0 fallback. No mapping to named
                    // values happens here, unlike IsOffer further down.
                    if (!dataRow.IsNull("ItemType"))
                    {
                        documentBodyBE.ItemType = Convert.ToInt32(dataRow["ItemType"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ItemType = 0;
                    }
                    // Decimal columns go through StringUtils.StringToDecimal on the cell text,
                    // with 0m as the NULL fallback. The integer and decimal patterns must stay
                    // apart, because Convert.ToInt32 throws on decimal text such as "2.50".
                    if (!dataRow.IsNull("Quantity"))
                    {
                        documentBodyBE.Quantity = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Quantity"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Quantity = 0m;
                    }
                    if (!dataRow.IsNull("RetailPrice"))
                    {
                        documentBodyBE.RetailPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["RetailPrice"].ToString());
                    }
                    else
                    {
                        documentBodyBE.RetailPrice = 0m;
                    }
                    if (!dataRow.IsNull("TaxId"))
                    {
                        documentBodyBE.TaxId = Convert.ToInt32(dataRow["TaxId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxId = 0;
                    }
                    if (!dataRow.IsNull("TaxValue"))
                    {
                        documentBodyBE.TaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxValue = 0m;
                    }
                    // Discount is copied as raw text, unlike DiscountValue and TotalDiscounts,
                    // which are parsed as decimals. A NULL becomes the empty string.
                    if (!dataRow.IsNull("Discount"))
                    {
                        documentBodyBE.Discount = dataRow["Discount"].ToString();
                    }
                    else
                    {
                        documentBodyBE.Discount = "";
                    }
                    if (!dataRow.IsNull("DiscountValue"))
                    {
                        documentBodyBE.DiscountValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DiscountValue = 0m;
                    }
                    if (!dataRow.IsNull("TotalIncome"))
                    {
                        documentBodyBE.TotalIncome = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalIncome = 0m;
                    }
                    if (!dataRow.IsNull("TotalTaxes"))
                    {
                        documentBodyBE.TotalTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalTaxes = 0m;
                    }
                    if (!dataRow.IsNull("TotalDiscounts"))
                    {
                        documentBodyBE.TotalDiscounts = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalDiscounts"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TotalDiscounts = 0m;
                    }
                    if (!dataRow.IsNull("HeaderDiscountAmount"))
                    {
                        documentBodyBE.HeaderDiscountAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["HeaderDiscountAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.HeaderDiscountAmount = 0m;
                    }
                    if (!dataRow.IsNull("Total"))
                    {
                        documentBodyBE.Total = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Total"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Total = 0m;
                    }
                    // PaymentType is read as an integer with a 0 fallback, in the same way as the
                    // identifiers above.
                    if (!dataRow.IsNull("PaymentType"))
                    {
                        documentBodyBE.PaymentType = Convert.ToInt32(dataRow["PaymentType"].ToString());
                    }
                    else
                    {
                        documentBodyBE.PaymentType = 0;
                    }
                    // Deleted has no else branch, so a NULL keeps the entity's initial value. A
                    // non-null cell is handed to DbUtil.GetBoolean as the raw cell object, not as
                    // its text.
                    if (!dataRow.IsNull("Deleted"))
                    {
                        documentBodyBE.Deleted = DbUtil.GetBoolean(dataRow["Deleted"]);
                    }
                    // DeletedDate uses the same 1900-01-01 fallback as the other dates, whatever
                    // value Deleted received.
                    if (!dataRow.IsNull("DeletedDate"))
                    {
                        documentBodyBE.DeletedDate = Convert.ToDateTime(dataRow["DeletedDate"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DeletedDate = new DateTime(1900, 01, 01);
                    }

                    if (!dataRow.IsNull("Bar"))
                    {
                        documentBodyBE.Bar = Convert.ToInt32(dataRow["Bar"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Bar = 0;
                    }
                    // DocumentTypeId, IdShop and ReasonsCancellation are all parsed as integers,
                    // and each falls back to 0 when NULL.
                    if (!dataRow.IsNull("DocumentTypeId"))
                    {
                        documentBodyBE.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.DocumentTypeId = 0;
                    }
                    if (!dataRow.IsNull("IdShop"))
                    {
                        documentBodyBE.IdShop = Convert.ToInt32(dataRow["IdShop"].ToString());
                    }
                    else
                    {
                        documentBodyBE.IdShop = 0;
                    }
                    if (!dataRow.IsNull("ReasonsCancellation"))
                    {
                        documentBodyBE.ReasonsCancellation = Convert.ToInt32(dataRow["ReasonsCancellation"].ToString());
                    }
                    else
                    {
                        documentBodyBE.ReasonsCancellation = 0;
                    }
                    // Observation is free text, copied as it stands. A NULL becomes the empty
                    // string.
                    if (!dataRow.IsNull("Observation"))
                    {
                        documentBodyBE.Observation = dataRow["Observation"].ToString();
                    }
                    else
                    {
                        documentBodyBE.Observation = "";
                    }
                    // IsOffer is compared as text to choose an OfferMethod. "2" gives Automatic,
                    // "1" gives Manual, and any other text, such as "0" or "3", gives None, as
                    // does a NULL cell.
                    if (!dataRow.IsNull("IsOffer"))
                    {
                        string isOffer = dataRow["IsOffer"].ToString();
                        if (isOffer == "2")
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.Automatic;
                        }
                        else if (isOffer == "1")
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.Manual;
                        }
                        else
                        {
                            documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.None;
                        }
                    }
                    else
                    {
                        documentBodyBE.IsOffer = RalnoRa.Utils.OfferMethod.None;
                    }

                    // SortKey is selected as ifnull(SortKey,0), so the cell is not NULL here. A
                    // NULL in the table reaches this line as 0 and is parsed to 0.
                    if (!dataRow.IsNull("SortKey"))
                    {
                        documentBodyBE.SortKey = Convert.ToInt32(dataRow["SortKey"].ToString());
                    }
                    // HoldingTaxValue also comes through ifnull with 0, so the parse branch is the
                    // one taken and a NULL in the table ends up as 0.
                    if (!dataRow.IsNull("HoldingTaxValue"))
                    {
                        documentBodyBE.HoldingTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["HoldingTaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.HoldingTaxValue = documentBodyBE.HoldingTaxValue;
                    }
                    // TotalHoldingTaxes gets the same ifnull default of 0 in the select, so it is
                    // parsed on every row.
                    if (!dataRow.IsNull("TotalHoldingTaxes"))
                    {
                        documentBodyBE.TotalHoldingTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalHoldingTaxes"].ToString());
                    }

                    // CurrencyId is selected as ifnull(CurrencyId, 1), so a NULL in the table
                    // arrives as 1 and is parsed to 1, not 0.
                    if (!dataRow.IsNull("CurrencyId"))
                    {
                        documentBodyBE.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString());
                    }
                    // From CurrencyRate onward, most columns have no else branch. A NULL cell
                    // leaves the property at the value the entity starts with, instead of getting
                    // a fallback here.
                    if (!dataRow.IsNull("CurrencyRate"))
                    {
                        documentBodyBE.CurrencyRate = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
                    }

                    // PaymentDivisionDiscount, ServiceTaxValue and ServiceTaxUserId follow that
                    // no-fallback rule. Only non-null cells are parsed, as decimal, decimal and
                    // integer respectively.
                    if (!dataRow.IsNull("PaymentDivisionDiscount"))
                    {
                        documentBodyBE.PaymentDivisionDiscount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["PaymentDivisionDiscount"].ToString());
                    }
                    if (!dataRow.IsNull("ServiceTaxValue"))
                    {
                        documentBodyBE.ServiceTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["ServiceTaxValue"].ToString());
                    }
                    if (!dataRow.IsNull("ServiceTaxUserId"))
                    {
                        documentBodyBE.ServiceTaxUserId = Convert.ToInt32(dataRow["ServiceTaxUserId"].ToString());
                    }
                    // Guid columns are parsed only when the cell is non-NULL and its text is
                    // non-empty. An empty string would make the Guid constructor throw, so such
                    // cells leave the property unchanged. Text in any other form the Guid
                    // constructor does not accept still throws FormatException.
                    if (!dataRow.IsNull("DocumentGuid") && !string.IsNullOrEmpty(dataRow["DocumentGuid"].ToString()))
                    {
                        documentBodyBE.DocumentGuid = new Guid(dataRow["DocumentGuid"].ToString());
                    }
                    // The row's own Guid is read back from the row, not copied from the
                    // documentBodyGuid argument.
                    if (!dataRow.IsNull("Guid") && !string.IsNullOrEmpty(dataRow["Guid"].ToString()))
                    {
                        documentBodyBE.Guid = new Guid(dataRow["Guid"].ToString());
                    }
                    // ParentGuid passes the same two-step test, so a line with an empty parent
                    // keeps the entity's initial ParentGuid.
                    if (!dataRow.IsNull("ParentGuid") && !string.IsNullOrEmpty(dataRow["ParentGuid"].ToString()))
                    {
                        documentBodyBE.ParentGuid = new Guid(dataRow["ParentGuid"].ToString());
                    }
                    // NetPrice is parsed as a decimal only when present, with no 0m fallback,
                    // unlike RetailPrice above.
                    if (!dataRow.IsNull("NetPrice"))
                    {
                        documentBodyBE.NetPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["NetPrice"].ToString());
                    }
                    // OriginWarehouse and DestinationWarehouse are parsed as integers only when
                    // present, and each NULL is handled on its own.
                    if (!dataRow.IsNull("OriginWarehouse"))
                    {
                        documentBodyBE.OriginWarehouse = Convert.ToInt32(dataRow["OriginWarehouse"].ToString());
                    }
                    if (!dataRow.IsNull("DestinationWarehouse"))
                    {
                        documentBodyBE.DestinationWarehouse = Convert.ToInt32(dataRow["DestinationWarehouse"].ToString());
                    }
                    // The three discount percentages are parsed independently. A NULL in one of
                    // them leaves only that property untouched.
                    if (!dataRow.IsNull("DiscountPercent1"))
                    {
                        documentBodyBE.DiscountPercent1 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent1"].ToString());
                    }
                    if (!dataRow.IsNull("DiscountPercent2"))
                    {
                        documentBodyBE.DiscountPercent2 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent2"].ToString());
                    }
                    if (!dataRow.IsNull("DiscountPercent3"))
                    {
                        documentBodyBE.DiscountPercent3 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent3"].ToString());
                    }
                    // TotalNetAmount, TotalTaxAmount and TotalAmount are read as stored. None of
                    // them is computed from the other amounts in this method.
                    if (!dataRow.IsNull("TotalNetAmount"))
                    {
                        documentBodyBE.TotalNetAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalNetAmount"].ToString());
                    }
                    if (!dataRow.IsNull("TotalTaxAmount"))
                    {
                        documentBodyBE.TotalTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxAmount"].ToString());
                    }
                    if (!dataRow.IsNull("TotalAmount"))
                    {
                        documentBodyBE.TotalAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalAmount"].ToString());
                    }
                    // TaxPointDate has no 1900-01-01 fallback, unlike the earlier dates, so a NULL
                    // leaves it as the entity starts.
                    if (!dataRow.IsNull("TaxPointDate"))
                    {
                        documentBodyBE.TaxPointDate = Convert.ToDateTime(dataRow["TaxPointDate"].ToString());
                    }

                    // Commission is selected through ifnull with 0, so a NULL in the table is read
                    // here as 0.
                    if (!dataRow.IsNull("Commission"))
                    {
                        documentBodyBE.Commission = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Commission"].ToString());
                    }
                    // StockFlow and StockBehavior are parsed as integers with no fallback, so a
                    // NULL leaves them unchanged.
                    if (!dataRow.IsNull("StockFlow"))
                    {
                        documentBodyBE.StockFlow = Convert.ToInt32(dataRow["StockFlow"].ToString());
                    }
                    if (!dataRow.IsNull("StockBehavior"))
                    {
                        documentBodyBE.StockBehavior = Convert.ToInt32(dataRow["StockBehavior"].ToString());
                    }
                    // LastCostPrice and AverageCostPrice are decimal cells. Each is parsed only
                    // when present.
                    if (!dataRow.IsNull("LastCostPrice"))
                    {
                        documentBodyBE.LastCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["LastCostPrice"].ToString());
                    }
                    if (!dataRow.IsNull("AverageCostPrice"))
                    {
                        documentBodyBE.AverageCostPrice = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["AverageCostPrice"].ToString());
                    }

                    // The tax, second-tax and measure columns go back to the explicit-fallback
                    // pattern, writing 0m or 0 when the cell is NULL.
                    if (!dataRow.IsNull("TaxAmount"))
                    {
                        documentBodyBE.TaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TaxAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.TaxAmount = 0m;
                    }
                    if (!dataRow.IsNull("SecondTaxAmount"))
                    {
                        documentBodyBE.SecondTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["SecondTaxAmount"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxAmount = 0m;
                    }
                    if (!dataRow.IsNull("SecondTaxId"))
                    {
                        documentBodyBE.SecondTaxId = Convert.ToInt32(dataRow["SecondTaxId"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxId = 0;
                    }
                    if (!dataRow.IsNull("SecondTaxValue"))
                    {
                        documentBodyBE.SecondTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["SecondTaxValue"].ToString());
                    }
                    else
                    {
                        documentBodyBE.SecondTaxValue = 0m;
                    }
                    // Measure1 to Measure3 each fall back to 0m, so a line with no measures reads
                    // as three zeros.
                    if (!dataRow.IsNull("Measure1"))
                    {
                        documentBodyBE.Measure1 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure1"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure1 = 0m;
                    }
                    if (!dataRow.IsNull("Measure2"))
                    {
                        documentBodyBE.Measure2 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure2"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure2 = 0m;
                    }
                    if (!dataRow.IsNull("Measure3"))
                    {
                        documentBodyBE.Measure3 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Measure3"].ToString());
                    }
                    else
                    {
                        documentBodyBE.Measure3 = 0m;
                    }

                    // The filled entity is returned from inside the try, so if any column fails to
                    // map, no partial entity reaches the caller.
                    return documentBodyBE;
                }
                // Reached only when GetDataRow gave null, which is the method's sign that no line
                // matched.
                return null;
            }
            catch (Exception ex)
            {
                // Any exception, whether from the query or from a parse, is written to the log
                // before it leaves the method.
                RalnoRa.Utils.Log.Write(ex);
                // The exception is thrown again so callers still see the failure. An error does
                // not become a null result; null is kept for the no-row case.
                throw ex;
            }
        }
    }
}
