/*
 * Reads the lines of a sales document from the database into DocumentBodyBE objects, and assembles
 * whole typed documents from a header and its lines. The guid-based query selects every line
 * column, plus joined tax, unit and extra-info columns. The private DataTable overload then turns
 * each row into an object and nests child lines under their parent, either as components of a
 * composite item or as rolled-up children. The generic Get methods find a header by id or guid in
 * three header tables in turn, load the lines from the matching body table, build the document and
 * attach the first related document as its origin reference. GetDocumentIdentifier reads only the
 * type, series, number and creation date of a saved header by guid.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using System.Data.Common;
using Newtonsoft.Json;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// The lines of the saved (closed) document with this guid (table DocumentsBodys).
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBodyOf(Guid documentGuid)
        {
            // Delegates to the two-argument overload with the body table of saved documents. Any
            // exception from the query or from row conversion is logged there and rethrown to the
            // caller.
            return GetAllDocumentBodyOf(documentGuid, "DocumentsBodys");
        }

        /// <summary>
        /// Reads all lines with a matching DocumentGuid from the given body table and converts them
        /// through the DataTable overload. The query joins the extra-info table, the tax table and
        /// the item and unit tables. dataTable is concatenated into the SQL text, so it is checked
        /// before use, while the guid travels as a parameter.
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBodyOf(Guid documentGuid, string dataTable)
        {
            try
            {
                // Only letters, digits, underscore and dot pass. For example "DocBodysCanceled" or
                // "schema.Table" is accepted, while a name with a space, quote or semicolon throws
                // ArgumentException, as does null; the catch below logs and rethrows it.
                if (dataTable == null || !Regex.IsMatch(dataTable, @"^[A-Za-z0-9_\.]+$"))
                    throw new ArgumentException("Invalid table name.", nameof(dataTable));

                // The single parameter must be named @p_guid to match the WHERE clause.
                DbParameter[] parameters = new DbParameter[1] { _currentDb.CreateParameter("@p_guid", documentGuid) };
                // Money columns are selected as expressions with + 0.000000 and aliased back to
                // their own names, so the row reader finds them under the usual column name.
                // ifnull gives SortKey and the holding-tax columns 0, CurrencyId 1, and the unit
                // fields an empty string. Unit text comes through Items.UnitOfSale, so a line
                // whose ItemKeyId matches no item gets empty unit text. ORDER BY DB.Id fixes the
                // row order that the parent-linking pass relies on.
                DataTable dt = _currentDb.GetDataTable(@"Select DB.Id, DB.Session, DB.Shift, DB.SaleZoneAreaObjectId, DB.DocumentTypeId, DB.SerieId, DB.Number, DB.SessionDate, DB.CreationUserId, DB.CreationDate, DB.CloseUserId, DB.CloseDate, DB.SortNumber, DB.SortLevel, DB.EntityKeyId, DB.ItemKeyId, DB.ItemGroupId,DB.ItemDescription, DB.ItemType, DB.Quantity, (DB.RetailPrice + 0.000000) as RetailPrice, DB.TaxId, DB.TaxValue, (DB.Discount + 0.000000) as Discount, DB.DiscountValue, (DB.TotalIncome + 0.000000) as TotalIncome, (DB.TotalTaxes + 0.000000) as TotalTaxes, (DB.TotalDiscounts + 0.000000) as TotalDiscounts, (DB.HeaderDiscountAmount + 0.000000) as HeaderDiscountAmount, DB.Total, DB.PaymentType, DB.Deleted, DB.DeletedDate, DB.OrderNumber, DB.Terminal, DB.NumDocCX, DB.Bar, DB.IdShop, DB.ReasonsCancellation, DB.Observation, DB.IsOffer, ifnull(DB.SortKey,0) as SortKey, ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(DB.CurrencyId, 1) as CurrencyId, DB.CurrencyRate, XT.DocumentDescription as TaxDocDescriptionHolder,   ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription, ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit, DB.PaymentDivisionDiscount, DB.ServiceTaxValue, DB.ServiceTaxUserId, DB.DocumentGuid, DB.Guid, DB.ParentGuid, DB.NetPrice, DB.OriginWarehouse, DB.DestinationWarehouse, DB.DiscountPercent1, DB.DiscountPercent2, DB.DiscountPercent3, DB.TotalNetAmount, DB.TotalTaxAmount, DB.TotalAmount, DB.TaxPointDate, DB.Commission, DB.StockFlow, DB.StockBehavior, DB.LastCostPrice, DB.AverageCostPrice, DB.VolumeCount, DB.Measure1, DB.Measure2, DB.Measure3, " + _extraInfoHelper.GetFields("DBEX") + " From " + dataTable + " as DB LEFT JOIN DocumentsBodysExtraInfo AS DBEX ON DB.Guid = DBEX.Guid AND DB.DocumentGuid = DBEX.DocumentGuid LEFT JOIN xconfigtaxes AS XT ON DB.TaxId = XT.Id LEFT JOIN ItemsGroups ON DB.ItemGroupId = ItemsGroups.Id LEFT JOIN Items ON DB.ItemKeyId = Items.KeyId LEFT JOIN XConfigItemsUnits ON Items.UnitOfSale = XConfigItemsUnits.Id WHERE DB.DocumentGuid = @p_guid ORDER BY DB.Id; ", parameters);

                // The conversion returns null only for a null table; a table with no rows gives an
                // empty list.
                return GetAllDocumentBodyOf(dt);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // A bare throw keeps the original stack trace for the caller after the exception
                // is logged.
                throw;
            }
        }

        /// <summary>
        /// Converts rows into line objects in table order and links child lines to parents.
        /// Top-level lines go into result. A line whose parent is not yet in result waits in
        /// orphans and is retried after all rows are read. The document type of the first row that
        /// resolves decides whether negative-quantity top-level lines are kept.
        /// </summary>
        private List<DocumentBodyBE> GetAllDocumentBodyOf(DataTable dt)
        {
            // Cached across iterations: once it is found it is never looked up again, so every
            // later row is filtered by the type of the first row that matched
            // GlobalListXConfigDocumentsTypes.
            XConfigDocumentsTypesBE currentDocumentType = null;
            List<DocumentBodyBE> result = new List<DocumentBodyBE>();
            // Holds children whose parent was not in result when they were read.
            List<DocumentBodyBE> orphans = new List<DocumentBodyBE>();

            // A null table skips everything and returns null at the end, which callers can tell
            // apart from an empty list.
            if (dt != null)
            {
                // Rows are handled in the order the table holds them; for the guid query that is
                // ascending Id.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    DocumentBodyBE docBody = new DocumentBodyBE();

                    // Each field below is read only when IsNullOrNotExists returns false for its
                    // column; otherwise the property keeps whatever DocumentBodyBE gives it. Id
                    // above is converted with no such check.
                    DataRow dtRow = dt.Rows[i];

                    // Id
                    docBody.Id = Convert.ToInt32(dtRow["Id"]);

                    // Session
                    if (!dtRow.IsNullOrNotExists("Session"))
                    {
                        // Integer columns are converted from their string form. Text that is not a
                        // whole number, such as "2.5", makes Convert.ToInt32 throw a
                        // FormatException, which stops the whole read.
                        docBody.Session = Convert.ToInt32(dtRow["Session"].ToString());
                    }

                    // Shift
                    if (!dtRow.IsNullOrNotExists("Shift"))
                    {
                        docBody.Shift = Convert.ToInt32(dtRow["Shift"].ToString());
                    }

                    // SaleZoneAreaObjectId
                    if (!dtRow.IsNullOrNotExists("SaleZoneAreaObjectId"))
                    {
                        docBody.SaleZoneAreaObjectId = Convert.ToInt32(dtRow["SaleZoneAreaObjectId"].ToString());
                    }

                    // DocumentTypeId
                    if (!dtRow.IsNullOrNotExists("DocumentTypeId"))
                    {
                        docBody.DocumentTypeId = Convert.ToInt32(dtRow["DocumentTypeId"].ToString());
                    }

                    // SerieId
                    if (!dtRow.IsNullOrNotExists("SerieId"))
                    {
                        docBody.SerieId = Convert.ToInt32(dtRow["SerieId"].ToString());
                    }

                    // Number
                    if (!dtRow.IsNullOrNotExists("Number"))
                    {
                        docBody.Number = Convert.ToInt32(dtRow["Number"].ToString());
                    }

                    // SessionDate
                    if (!dtRow.IsNullOrNotExists("SessionDate"))
                    {
                        // Convert.ToDateTime on the string form parses with the current culture,
                        // so the text from ToString has to be readable in that culture.
                        docBody.SessionDate = Convert.ToDateTime(dtRow["SessionDate"].ToString());
                    }

                    // CreationUserId
                    if (!dtRow.IsNullOrNotExists("CreationUserId"))
                    {
                        docBody.CreationUserId = Convert.ToInt32(dtRow["CreationUserId"].ToString());
                    }

                    // CloseUserId
                    if (!dtRow.IsNullOrNotExists("CloseUserId"))
                    {
                        docBody.CloseUserId = Convert.ToInt32(dtRow["CloseUserId"].ToString());
                    }

                    // SortNumber
                    if (!dtRow.IsNullOrNotExists("SortNumber"))
                    {
                        docBody.SortNumber = Convert.ToInt32(dtRow["SortNumber"].ToString());
                    }

                    // SortLevel
                    if (!dtRow.IsNullOrNotExists("SortLevel"))
                    {
                        docBody.SortLevel = Convert.ToInt32(dtRow["SortLevel"].ToString());
                    }

                    // EntityKeyId
                    if (!dtRow.IsNullOrNotExists("EntityKeyId"))
                    {
                        // Key ids are kept as text, unlike the numeric ids around them.
                        docBody.EntityKeyId = dtRow["EntityKeyId"].ToString();
                    }

                    // ItemKeyId
                    if (!dtRow.IsNullOrNotExists("ItemKeyId"))
                    {
                        docBody.ItemKeyId = dtRow["ItemKeyId"].ToString();
                    }

                    // ItemGroupId
                    if (!dtRow.IsNullOrNotExists("ItemGroupId"))
                    {
                        docBody.ItemGroupId = Convert.ToInt32(dtRow["ItemGroupId"].ToString());
                    }

                    // ItemDescription
                    if (!dtRow.IsNullOrNotExists("ItemDescription"))
                    {
                        docBody.ItemDescription = dtRow["ItemDescription"].ToString();
                    }

                    // ItemType
                    if (!dtRow.IsNullOrNotExists("ItemType"))
                    {
                        docBody.ItemType = Convert.ToInt32(dtRow["ItemType"].ToString());
                    }

                    // Quantity
                    if (!dtRow.IsNullOrNotExists("Quantity"))
                    {
                        // Decimal columns go through StringUtils.StringToDecimal, taking the text
                        // that ToString produced rather than the raw value.
                        docBody.Quantity = StringUtils.StringToDecimal(dtRow["Quantity"].ToString());
                    }

                    // RetailPrice
                    if (!dtRow.IsNullOrNotExists("RetailPrice"))
                    {
                        docBody.RetailPrice = StringUtils.StringToDecimal(dtRow["RetailPrice"].ToString());
                    }

                    // TaxId
                    if (!dtRow.IsNullOrNotExists("TaxId"))
                    {
                        docBody.TaxId = Convert.ToInt32(dtRow["TaxId"].ToString());
                    }

                    // TaxValue
                    if (!dtRow.IsNullOrNotExists("TaxValue"))
                    {
                        docBody.TaxValue = StringUtils.StringToDecimal(dtRow["TaxValue"].ToString());
                    }

                    // Discount
                    if (!dtRow.IsNullOrNotExists("Discount"))
                    {
                        // Kept as text, unlike the other money columns, even though the query
                        // selects it as a numeric expression; DiscountValue below holds a separate
                        // decimal.
                        docBody.Discount = dtRow["Discount"].ToString();
                    }

                    // DiscountValue
                    if (!dtRow.IsNullOrNotExists("DiscountValue"))
                    {
                        docBody.DiscountValue = StringUtils.StringToDecimal(dtRow["DiscountValue"].ToString());
                    }

                    // TotalIncome
                    if (!dtRow.IsNullOrNotExists("TotalIncome"))
                    {
                        docBody.TotalIncome = StringUtils.StringToDecimal(dtRow["TotalIncome"].ToString());
                    }
                    // TotalTaxes
                    if (!dtRow.IsNullOrNotExists("TotalTaxes"))
                    {
                        docBody.TotalTaxes = StringUtils.StringToDecimal(dtRow["TotalTaxes"].ToString());
                    }

                    // TotalDiscounts
                    if (!dtRow.IsNullOrNotExists("TotalDiscounts"))
                    {
                        docBody.TotalDiscounts = StringUtils.StringToDecimal(dtRow["TotalDiscounts"].ToString());
                    }

                    // HeaderDiscountAmount
                    if (!dtRow.IsNullOrNotExists("HeaderDiscountAmount"))
                    {
                        docBody.HeaderDiscountAmount = StringUtils.StringToDecimal(dtRow["HeaderDiscountAmount"].ToString());
                    }

                    // Total
                    if (!dtRow.IsNullOrNotExists("Total"))
                    {
                        // Total is one of the six amounts that are added into a parent line when
                        // this row turns out to be a non-composite child.
                        docBody.Total = StringUtils.StringToDecimal(dtRow["Total"].ToString());
                    }

                    // PaymentType
                    if (!dtRow.IsNullOrNotExists("PaymentType"))
                    {
                        docBody.PaymentType = Convert.ToInt32(dtRow["PaymentType"].ToString());
                    }

                    // Deleted
                    if (!dtRow.IsNullOrNotExists("Deleted"))
                    {
                        // Deleted is converted by DbUtil.GetBoolean for the current database type
                        // instead of being parsed from text.
                        docBody.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dtRow["Deleted"]);
                    }

                    // ORDERNUMBER
                    if (!dtRow.IsNullOrNotExists("OrderNumber"))
                    {
                        docBody.OrderNumber = Convert.ToInt32(dtRow["OrderNumber"].ToString());
                    }

                    // CREATIONDATE
                    if (!dtRow.IsNullOrNotExists("CreationDate"))
                    {
                        docBody.CreationDate = Convert.ToDateTime(dtRow["CreationDate"].ToString());
                    }

                    // CLOSEDATE
                    if (!dtRow.IsNullOrNotExists("CloseDate"))
                    {
                        // The CloseDate column fills the ClosedDate property.
                        docBody.ClosedDate = Convert.ToDateTime(dtRow["CloseDate"].ToString());
                    }

                    // DELETEDDATE
                    if (!dtRow.IsNullOrNotExists("DeletedDate"))
                    {
                        docBody.DeletedDate = Convert.ToDateTime(dtRow["DeletedDate"].ToString());
                    }

                    // TERMINAL
                    if (!dtRow.IsNullOrNotExists("Terminal"))
                    {
                        docBody.Terminal = Convert.ToInt32(dtRow["Terminal"].ToString());
                    }

                    // NUMDOCCX
                    if (!dtRow.IsNullOrNotExists("NumDocCX"))
                    {
                        docBody.NumDocCX = Convert.ToInt32(dtRow["NumDocCX"].ToString());
                    }

                    // BAR
                    if (!dtRow.IsNullOrNotExists("Bar"))
                    {
                        docBody.Bar = Convert.ToInt32(dtRow["Bar"].ToString());
                    }

                    // IDSHOP
                    if (!dtRow.IsNullOrNotExists("IdShop"))
                    {
                        docBody.IdShop = Convert.ToInt32(dtRow["IdShop"].ToString());
                    }

                    // REASONSCANCELLATION
                    if (!dtRow.IsNullOrNotExists("ReasonsCancellation"))
                    {
                        docBody.ReasonsCancellation = Convert.ToInt32(dtRow["ReasonsCancellation"].ToString());
                    }

                    //OBS
                    if (!dtRow.IsNullOrNotExists("Observation"))
                    {
                        docBody.Observation = dtRow["Observation"].ToString();
                    }

                    //IsOffer
                    if (!dtRow.IsNullOrNotExists("IsOffer"))
                    {
                        // The offer flag maps "2" to Automatic and "1" to Manual. Anything else,
                        // including "0" or any other text, gives None.
                        String offer = dtRow["IsOffer"].ToString();
                        if (offer == "2")
                        {
                            docBody.IsOffer = OfferMethod.Automatic;
                        }
                        else if (offer == "1")
                        {
                            docBody.IsOffer = OfferMethod.Manual;
                        }
                        else
                        {
                            docBody.IsOffer = OfferMethod.None;
                        }
                    }

                    // SortKey
                    if (!dtRow.IsNullOrNotExists("SortKey"))
                    {
                        // The query's ifnull turns a NULL sort key into 0 before it gets here.
                        docBody.SortKey = Convert.ToInt32(dtRow["SortKey"].ToString());
                    }

                    // HoldingTaxValue
                    if (!dtRow.IsNullOrNotExists("HoldingTaxValue"))
                    {
                        docBody.HoldingTaxValue = StringUtils.StringToDecimal(dtRow["HoldingTaxValue"].ToString());
                    }

                    // TotalHoldingTaxes
                    if (!dtRow.IsNullOrNotExists("TotalHoldingTaxes"))
                    {
                        docBody.TotalHoldingTaxes = StringUtils.StringToDecimal(dtRow["TotalHoldingTaxes"].ToString());
                    }

                    // CurrencyId
                    if (!dtRow.IsNullOrNotExists("CurrencyId"))
                    {
                        // A NULL currency arrives here as 1 because of the query's ifnull.
                        docBody.CurrencyId = Convert.ToInt32(dtRow["CurrencyId"].ToString());
                    }

                    // CurrencyRate
                    if (!dtRow.IsNullOrNotExists("CurrencyRate"))
                    {
                        docBody.CurrencyRate = StringUtils.StringToDecimal(dtRow["CurrencyRate"].ToString());
                    }

                    // TaxDocDescriptionHolder
                    if (!dtRow.IsNullOrNotExists("TaxDocDescriptionHolder"))
                    {
                        // Comes from the tax table joined on TaxId; with no matching tax row the
                        // LEFT JOIN yields NULL.
                        docBody.TaxDocDescriptionHolder = dtRow["TaxDocDescriptionHolder"].ToString();
                    }

                    // ItemUnitDescription
                    if (!dtRow.IsNullOrNotExists("ItemUnitDescription"))
                    {
                        docBody.ItemUnitDescriptionHolder = dtRow["ItemUnitDescription"].ToString();
                    }

                    // ItemUnit
                    if (!dtRow.IsNullOrNotExists("ItemUnit"))
                    {
                        docBody.ItemUnitHolder = dtRow["ItemUnit"].ToString();
                    }

                    // PaymentDivisionDiscount
                    if (!dtRow.IsNullOrNotExists("PaymentDivisionDiscount"))
                    {
                        docBody.PaymentDivisionDiscount = StringUtils.StringToDecimal(dtRow["PaymentDivisionDiscount"].ToString());
                    }

                    // ServiceTaxValue
                    if (!dtRow.IsNullOrNotExists("ServiceTaxValue"))
                    {
                        docBody.ServiceTaxValue = StringUtils.StringToDecimal(dtRow["ServiceTaxValue"].ToString());
                    }

                    // ServiceTaxUserId
                    if (!dtRow.IsNullOrNotExists("ServiceTaxUserId"))
                    {
                        docBody.ServiceTaxUserId = Convert.ToInt32(dtRow["ServiceTaxUserId"].ToString());
                    }

                    // DOCUMENTGUID
                    if (!dtRow.IsNullOrNotExists("DocumentGuid"))
                    {
                        if (!string.IsNullOrEmpty(dtRow["DocumentGuid"].ToString()))
                        {
                            // Empty text is skipped and leaves DocumentGuid as it was. Any other
                            // text must be a valid guid, or new Guid throws FormatException.
                            docBody.DocumentGuid = new Guid(dtRow["DocumentGuid"].ToString());
                        }
                    }

                    // GUID
                    if (!dtRow.IsNullOrNotExists("Guid"))
                    {
                        if (!string.IsNullOrEmpty(dtRow["Guid"].ToString()))
                        {
                            // Children are matched against this value through their ParentGuid in
                            // the linking step below.
                            docBody.Guid = new Guid(dtRow["Guid"].ToString());
                        }
                    }

                    // PARENTGUID
                    if (!dtRow.IsNullOrNotExists("ParentGuid"))
                    {
                        if (!string.IsNullOrEmpty(dtRow["ParentGuid"].ToString()))
                        {
                            // ParentGuid stays as initialized when the column is empty. Guid.Empty
                            // there makes the row a top-level line in the linking step.
                            docBody.ParentGuid = new Guid(dtRow["ParentGuid"].ToString());
                        }
                    }

                    // NETPRICE
                    if (!dtRow.IsNullOrNotExists("NetPrice"))
                    {
                        docBody.NetPrice = StringUtils.StringToDecimal(dtRow["NetPrice"].ToString());
                    }

                    // ORIGINWAREHOUSE
                    if (!dtRow.IsNullOrNotExists("OriginWarehouse"))
                    {
                        docBody.OriginWarehouse = Convert.ToInt32(dtRow["OriginWarehouse"].ToString());
                    }

                    // DESTINATIONWAREHOUSE
                    if (!dtRow.IsNullOrNotExists("DestinationWarehouse"))
                    {
                        docBody.DestinationWarehouse = Convert.ToInt32(dtRow["DestinationWarehouse"].ToString());
                    }

                    // DISCOUNTPERCENT1
                    if (!dtRow.IsNullOrNotExists("DiscountPercent1"))
                    {
                        docBody.DiscountPercent1 = StringUtils.StringToDecimal(dtRow["DiscountPercent1"].ToString());
                    }

                    // DISCOUNTPERCENT2
                    if (!dtRow.IsNullOrNotExists("DiscountPercent2"))
                    {
                        docBody.DiscountPercent2 = StringUtils.StringToDecimal(dtRow["DiscountPercent2"].ToString());
                    }

                    // DISCOUNTPERCENT3
                    if (!dtRow.IsNullOrNotExists("DiscountPercent3"))
                    {
                        docBody.DiscountPercent3 = StringUtils.StringToDecimal(dtRow["DiscountPercent3"].ToString());
                    }

                    // TOTALNETAMOUNT
                    if (!dtRow.IsNullOrNotExists("TotalNetAmount"))
                    {
                        docBody.TotalNetAmount = StringUtils.StringToDecimal(dtRow["TotalNetAmount"].ToString());
                    }

                    // TOTALTAXAMOUNT
                    if (!dtRow.IsNullOrNotExists("TotalTaxAmount"))
                    {
                        docBody.TotalTaxAmount = StringUtils.StringToDecimal(dtRow["TotalTaxAmount"].ToString());
                    }

                    // TOTALAMOUNT
                    if (!dtRow.IsNullOrNotExists("TotalAmount"))
                    {
                        docBody.TotalAmount = StringUtils.StringToDecimal(dtRow["TotalAmount"].ToString());
                    }

                    // TAXPOINTDATE
                    if (!dtRow.IsNullOrNotExists("TaxPointDate"))
                    {
                        docBody.TaxPointDate = Convert.ToDateTime(dtRow["TaxPointDate"].ToString());
                    }

                    // COMMISSION
                    if (!dtRow.IsNullOrNotExists("Commission"))
                    {
                        docBody.Commission = StringUtils.StringToDecimal(dtRow["Commission"].ToString());
                    }

                    // STOCKFLOW
                    if (!dtRow.IsNullOrNotExists("StockFlow"))
                    {
                        docBody.StockFlow = Convert.ToInt32(dtRow["StockFlow"].ToString());
                    }

                    // STOCKBEHAVIOR
                    if (!dtRow.IsNullOrNotExists("StockBehavior"))
                    {
                        docBody.StockBehavior = Convert.ToInt32(dtRow["StockBehavior"].ToString());
                    }

                    // LASTCOSTPRICE
                    if (!dtRow.IsNullOrNotExists("LastCostPrice"))
                    {
                        docBody.LastCostPrice = StringUtils.StringToDecimal(dtRow["LastCostPrice"].ToString());
                    }

                    // AVERAGECOSTPRICE
                    if (!dtRow.IsNullOrNotExists("AverageCostPrice"))
                    {
                        docBody.AverageCostPrice = StringUtils.StringToDecimal(dtRow["AverageCostPrice"].ToString());
                    }

                    // VOLUMECOUNT
                    if (!dtRow.IsNullOrNotExists("VolumeCount"))
                    {
                        docBody.VolumeCount = StringUtils.StringToDecimal(dtRow["VolumeCount"].ToString());
                    }

                    // MEASURE1
                    if (!dtRow.IsNullOrNotExists("Measure1"))
                    {
                        docBody.Measure1 = StringUtils.StringToDecimal(dtRow["Measure1"].ToString());
                    }

                    // MEASURE2
                    if (!dtRow.IsNullOrNotExists("Measure2"))
                    {
                        docBody.Measure2 = StringUtils.StringToDecimal(dtRow["Measure2"].ToString());
                    }

                    // MEASURE3
                    if (!dtRow.IsNullOrNotExists("Measure3"))
                    {
                        docBody.Measure3 = StringUtils.StringToDecimal(dtRow["Measure3"].ToString());
                    }

                    // The extra-info columns selected through GetFields("DBEX") are copied in
                    // after the standard fields have been set.
                    _extraInfoHelper.Fill(dtRow, docBody);

                    if (currentDocumentType == null)
                    {
                        // FirstOrDefault returns null when no configured type has this
                        // DocumentTypeId. The lookup then repeats for the next row, and until one
                        // matches no negative-line filtering applies.
                        currentDocumentType = RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == docBody.DocumentTypeId);
                    }

                    // Se tem pai na remessa, é amarrado ao pai
                    if (docBody.ParentGuid != Guid.Empty && docBody.ItemType != (int)ItemTypeEnum.NormalComponent)
                    {
                        // Only rows that have a parent guid and are not NormalComponent get here;
                        // a NormalComponent row with a ParentGuid takes the top-level branch. The
                        // parent is searched only among lines already in result, so under Id
                        // ordering a parent with a higher Id than its child is not found yet.
                        var parent = result.FirstOrDefault(x => x.Guid == docBody.ParentGuid);

                        if (parent != null)
                        {
                            // A composite parent gets the child as a component, built with the
                            // parent's quantity, and its totals stay unchanged. Any other parent
                            // absorbs the child's amounts and keeps the child in ChildList.
                            if (parent.ItemType == (int)ItemType.Composite)
                            {
                                var component = docBody.ToDetailComponent(parent.Quantity);
                                // Components is created on the first child, so a composite with no
                                // children keeps it null.
                                if (parent.Components == null)
                                {
                                    parent.Components = new List<SalesDocumentDetailComponent>();
                                }
                                parent.Components.Add(component);
                            }
                            else
                            {
                                // Six amounts are added into the parent. For example, a parent
                                // with TotalIncome 10.00 and a child with 2.50 ends with 12.50.
                                // Other amounts, such as TotalDiscounts and HeaderDiscountAmount,
                                // are not rolled up.
                                parent.TotalIncome += docBody.TotalIncome;
                                parent.Total += docBody.Total;
                                parent.TotalTaxes += docBody.TotalTaxes;
                                parent.TotalAmount += docBody.TotalAmount;
                                parent.TotalNetAmount += docBody.TotalNetAmount;
                                parent.TotalTaxAmount += docBody.TotalTaxAmount;

                                // The child is not added to result, so it appears only through its
                                // parent.
                                parent.ChildList.Add(docBody);
                            }
                        }
                        else
                        {
                            // Either the parent comes later in the table or it never enters
                            // result; the loop after the rows retries it.
                            orphans.Add(docBody);
                        }
                    }
                    else
                    {
                        // nao adiciona linhas negativas em devoluções de 2ª mão
                        if (currentDocumentType == null || ((currentDocumentType.InvoiceType != "FRT" && currentDocumentType.InvoiceType != "RTF") || docBody.Quantity >= 0))
                        {
                            // A top-level line is dropped only when the type is known, its
                            // InvoiceType is "FRT" or "RTF", and Quantity is below zero. For
                            // example, Quantity -1 in such a document is skipped, while 0 or 1 is
                            // kept. A dropped line never becomes a parent, so its children end up
                            // as orphans.
                            result.Add(docBody);
                        }
                    }
                }

                // Tentar recuperar os orfãos
                foreach (var orphan in orphans)
                {
                    // By now every top-level line from the main loop is in result, so a child that
                    // came before its parent finds it here. Orphans appended to result in this
                    // loop can also act as parents for orphans later in the list.
                    var parent = result.FirstOrDefault(x => x.Guid == orphan.ParentGuid);
                    if (parent != null)
                    {
                        if (parent.ItemType == (int)ItemType.Composite)
                        {
                            // Same composite handling as in the main loop, using the parent's
                            // quantity at this point.
                            var component = orphan.ToDetailComponent(parent.Quantity);
                            if (parent.Components == null)
                            {
                                parent.Components = new List<SalesDocumentDetailComponent>();
                            }
                            parent.Components.Add(component);
                        }
                        else
                        {
                            // Same six-amount roll-up as in the main loop.
                            parent.TotalIncome += orphan.TotalIncome;
                            parent.Total += orphan.Total;
                            parent.TotalTaxes += orphan.TotalTaxes;
                            parent.TotalAmount += orphan.TotalAmount;
                            parent.TotalNetAmount += orphan.TotalNetAmount;
                            parent.TotalTaxAmount += orphan.TotalTaxAmount;

                            parent.ChildList.Add(orphan);
                        }
                    }
                    else
                    {
                        // A child whose parent is still missing is kept as a top-level line, for
                        // example when the parent was a dropped negative line. It goes after every
                        // line added in the main loop and is not subject to the negative-quantity
                        // check.
                        result.Add(orphan);
                    }
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Loads a document by numeric id, trying the saved, then canceled, then manual header
        /// tables, and stops at the first that has the header. The lines come from the body table
        /// paired with that header table. Any failure in loading or building is logged and becomes
        /// a null return, so callers get null rather than an exception.
        /// </summary>
        public T Get<T>(int documentId) where T : ItemTransactionDocument, new()
        {
            // These initial values are replaced by the lookups below. If every header lookup
            // returns null, header ends as null and the not-found exception fires.
            DocumentHeaderBE header = new DocumentHeaderBE();
            List<DocumentBodyBE> body = new List<DocumentBodyBE>();
            // One header provider on _currentDb serves all three lookups.
            var documentHeaderProvider = new Providers.DocumentHeaderProvider(_currentDb);
            T document;

            try
            {
                header = documentHeaderProvider.Get(documentId, "DocumentsHeaders");

                if(header != null)
                {
                    // The lines are fetched by the type, series and number taken from the header,
                    // not by the document's guid.
                    body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");
                }                

                // The canceled tables are tried only when the saved table has no header for this
                // id.
                if (header == null)
                {
                    header = documentHeaderProvider.Get(documentId, "DocHeadersCanceled");
                    if(header != null)
                    {
                        body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocBodysCanceled");
                    }
                }

                // The manual tables are the last fallback.
                if (header == null)
                {
                    header = documentHeaderProvider.Get(documentId, "DocHeadersManual");
                    if (header != null)
                    {
                        body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocBodysManual");
                    }
                }


                // Thrown inside the try, so the catch below logs the translated message and
                // returns null.
                if (header == null)
                    throw new Exception(Language.Translate(41204)); // documento não encontrado

                // body starts as an empty list and is reassigned only by a lines lookup, so only
                // that lookup returning null triggers this; an empty list passes.
                if (body == null)
                    throw new Exception(Language.Translate(41206)); // corpo do documento não encontrado
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            document = new T();

            // Enrich information about origin reference
            try
            {
                // Builds the typed document from the header and lines. An exception here or in the
                // relation lookup is logged, and the method returns null.
                document = BuildFromOldEntities<T>(header, body, true, false);

                DocumentsRelationsProvider documentsRelationsProvider = new DocumentsRelationsProvider(_currentDb);
                // Relations are looked up by the built document's number, series and type. If the
                // built object is not an Entities.Document, the cast throws InvalidCastException,
                // which is caught below.
                var listaPaiFilho = documentsRelationsProvider.GetAllForDocument(((Entities.Document)document).Number, document.Series, document.Type);

                if (listaPaiFilho.Count > 0)
                {
                    // Only the first relation is used. With several, the rest are ignored; with
                    // none, OriginReference is left as the builder set it.
                    document.OriginReference.Type = listaPaiFilho[0].RelatedDocumentTypeId;
                    document.OriginReference.Series = listaPaiFilho[0].RelatedSerieId;
                    document.OriginReference.Number = listaPaiFilho[0].RelatedNumber;
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            return document;

        }

        /// <summary>
        /// Reads only the saved headers table, so a document that exists only in the canceled or
        /// manual tables gives null, as does no matching row. There is no catch here, so conversion
        /// errors reach the caller.
        /// </summary>
        public DocumentIdentifier GetDocumentIdentifier(Guid documentGuid)
        {
            DocumentIdentifier identifier = null;

            string selectCommand = "SELECT DocumentTypeId, SerieId, Number, CreationDate from documentsheaders where guid = @p_guid;";
            DbParameter[] parameters = new DbParameter[1] { _currentDb.CreateParameter("@p_guid", documentGuid) };

            //Registo
            DataRow dr = _currentDb.GetDataRow(selectCommand, parameters);
            if (dr != null)
            {
                identifier = new DocumentIdentifier();
                // Each value is parsed from its text. A NULL column becomes an empty string, and
                // Convert then throws FormatException.
                identifier.Type = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                identifier.Series = Convert.ToInt32(dr["SerieId"].ToString());
                identifier.Number = Convert.ToInt32(dr["Number"].ToString());
                identifier.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
            }

            return identifier;
        }

        /// <summary>
        /// Guid counterpart of the id-based Get&lt;T&gt;. It uses the same three-table fallback,
        /// the same lines lookup and the same logging with a null return on failure; only the
        /// header lookups take the guid.
        /// </summary>
        public T Get<T>(Guid documentGuid) where T : ItemTransactionDocument, new()
        {
            DocumentHeaderBE header = new DocumentHeaderBE();
            List<DocumentBodyBE> body = new List<DocumentBodyBE>();
            var documentHeaderProvider = new Providers.DocumentHeaderProvider(_currentDb);
            T document;

            try
            {
                // Even when the header is found by guid, the lines are fetched by type, series and
                // number, not through GetAllDocumentBodyOf(Guid).
                header = documentHeaderProvider.Get(documentGuid, "DocumentsHeaders");

                if (header != null)
                {
                    body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocumentsBodys");
                }

                // Falls back to the canceled tables when no saved header has this guid.
                if (header == null)
                {
                    header = documentHeaderProvider.Get(documentGuid, "DocHeadersCanceled");
                    if(header != null)
                    {
                        body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocBodysCanceled");
                    }                    
                }

                // The manual tables are checked last.
                if (header == null)
                {
                    header = documentHeaderProvider.Get(documentGuid, "DocHeadersManual");
                    if (header != null)
                    {
                        body = GetAllDocumentBodyOf(header.DocumentTypeId, header.SerieId, header.Number, "DocBodysManual");
                    }
                }

                // The translated not-found message is caught below, so the caller sees only null.
                if (header == null)
                    throw new Exception(Language.Translate(41204)); // documento não encontrado

                if (body == null)
                    throw new Exception(Language.Translate(41206)); // corpo do documento não encontrado
            }
            catch (Exception ex)
            {
                // Both not-found cases and any lookup exception end here.
                Log.Write(ex);
                return null;
            }

            document = new T();

            // Enrich information about origin reference
            try
            {
                // Same build and origin-reference step as the id-based overload, with the same
                // null return on any exception.
                document = BuildFromOldEntities<T>(header, body, true, false);

                DocumentsRelationsProvider documentsRelationsProvider = new DocumentsRelationsProvider(_currentDb);
                var listaPaiFilho = documentsRelationsProvider.GetAllForDocument(((Entities.Document)document).Number, document.Series, document.Type);

                // Only the first related document becomes the origin reference.
                if (listaPaiFilho.Count > 0)
                {
                    document.OriginReference.Type = listaPaiFilho[0].RelatedDocumentTypeId;
                    document.OriginReference.Series = listaPaiFilho[0].RelatedSerieId;
                    document.OriginReference.Number = listaPaiFilho[0].RelatedNumber;
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
                return null;
            }

            return document;
        }
    }
}
