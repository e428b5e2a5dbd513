/*
 * Reads sales document lines and headers that are still open for conversion, and builds the filter
 * clause used to select them. GetConditions turns a DocumentSelectionCriteria into a " WHERE ..."
 * string, or null when no criterion is set. GetUnconvertedLines takes such a clause and adds its
 * own remaining-quantity test. It then copies each result row into a DocumentBodyBE field by
 * field. GetUnconvertedDocumentHeaders places the caller's clause inside a subquery, keeps headers
 * flagged as neither fully converted nor closed, and passes each row to DocumentHeaderBuild. Both
 * readers query through _currentDb, log failures with Utils.Log, and return null when anything
 * inside them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Globalization;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Returns the document lines whose quantity is not yet fully covered by detail references,
        /// each with Quantity reduced to what remains; where is either empty or a clause that
        /// already starts with WHERE.
        /// </summary>
        private List<DocumentBodyBE> GetUnconvertedLines(string where)
        {
            List<DocumentBodyBE> result = null;
            try
            {
                // With no caller filter, the remaining-quantity test becomes the whole WHERE
                // clause. Otherwise it is added with AND in parentheses, so that its OR stays
                // grouped: a clause like the " WHERE ..." string from GetConditions takes the else
                // branch.
                if (string.IsNullOrEmpty(where))
                {
                    where = "WHERE DetailRefs.originBodyGuid is NULL OR DetailRefs.Quantity < db.quantity;";
                }
                else
                {
                    where += " AND (DetailRefs.originBodyGuid is NULL OR DetailRefs.Quantity < db.quantity);";
                }
                // DetailRefs sums the referenced quantity per origin line over RelationType 2
                // references. Example: a line of 10 with references summing 4 passes 4 < 10 and
                // comes back with Quantity 6. With references summing 10 it is excluded. With no
                // references, the join yields NULL and the full 10 is returned.
                string sql = "Select DB.Id, DB.Session, DB.Shift, DB.SaleZoneAreaObjectId, " +
                              "DB.DocumentTypeId, DB.SerieId, DB.Number, DB.SessionDate, DB.CreationUserId, DB.CreationDate, DB.CloseUserId, DB.CloseDate, " +
                              "DB.SortNumber, DB.SortLevel, DB.EntityKeyId, DB.ItemKeyId, DB.ItemGroupId,DB.ItemDescription, DB.ItemType, (case when DetailRefs.Quantity is null " +
                              "then DB.Quantity else DB.Quantity - DetailRefs.Quantity end) as Quantity, (DB.RetailPrice + 0.000000) as RetailPrice, DB.TaxId, DB.TaxValue, " +
                              "(DB.Discount + 0.000000) as Discount, DB.DiscountValue, (DB.TotalIncome + 0.000000) as TotalIncome, (DB.TotalTaxes + 0.000000) as TotalTaxes, " +
                              "(DB.TotalDiscounts + 0.000000) as TotalDiscounts, (DB.HeaderDiscountAmount + 0.000000) as HeaderDiscountAmount, " +
                              "DB.Total, DB.PaymentType, DB.Deleted, DB.DeletedDate, DB.OrderNumber, DB.Terminal, DB.NumDocCX, DB.Bar, DB.IdShop, DB.ReasonsCancellation, DB.Observation, DB.IsOffer, ifnull(DB.SortKey,0) as SortKey,  " +
                              "ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(DB.CurrencyId, 1) as CurrencyId, DB.CurrencyRate, " +
                              "XT.DocumentDescription as TaxDocDescriptionHolder, " +
                              "  ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription, ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit," +
                              "DB.PaymentDivisionDiscount, DB.ServiceTaxValue, DB.ServiceTaxUserId, DB.DocumentGuid, DB.Guid, DB.ParentGuid, DB.NetPrice, " +
                              "DB.OriginWarehouse, DB.DestinationWarehouse, DB.DiscountPercent1, DB.DiscountPercent2, DB.DiscountPercent3, " +
                              "DB.TotalNetAmount, DB.TotalTaxAmount, DB.TotalAmount, DB.TaxPointDate, DB.Commission, " +
                              "DB.StockFlow, DB.StockBehavior, DB.LastCostPrice, DB.AverageCostPrice, DB.VolumeCount " +

                              "From DocumentsBodys as DB " +
                              "LEFT JOIN xconfigtaxes AS XT ON DB.TaxId = XT.Id " +
                              "LEFT JOIN ItemsGroups ON DB.ItemGroupId = ItemsGroups.Id " +
                              "LEFT JOIN Items ON DB.ItemKeyId = Items.KeyId  " +
                              "LEFT JOIN XConfigItemsUnits ON Items.UnitOfSale = XConfigItemsUnits.Id " +
                              "LEFT JOIN ( " +
                              "SELECT originBodyGuid, sum(quantity) as quantity  " +
                              "FROM DocumentsReferences  " +
                              "WHERE RelationType = 2  " +
                              "GROUP BY originBodyGuid " +
                              ") AS DetailRefs ON DB.guid = DetailRefs.originBodyGuid " + where;

                // A null table leaves result null, so callers get null both when the query returns
                // nothing usable and when it throws.
                DataTable dt = _currentDb.GetDataTable(sql);
                if (dt != null)
                {
                    // The list is created before the rows are read. If a conversion throws
                    // partway, the error is logged and null is returned.
                    result = new List<DocumentBodyBE>();

                    // A single DocumentBodyBE variable is reassigned each pass. A fresh object is
                    // created per row before being added, so list entries are distinct.
                    DocumentBodyBE newLine;
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        newLine = new DocumentBodyBE();
                        DataRow row = dt.Rows[i];

                        // Id is converted without a null check, so a null Id raises an error and
                        // ends the loop.
                        newLine.Id = Convert.ToInt32(row["Id"]);

                        // Each optional column is read only when not DBNull; otherwise the
                        // property keeps whatever DocumentBodyBE sets by default.
                        if (!row.IsNull("Session"))
                        {
                            // Integer columns are converted through their text form, so a stored
                            // value whose text is not a whole number, such as "2.5", throws and
                            // sends control to the catch.
                            newLine.Session = Convert.ToInt32(row["Session"].ToString());
                        }
                        if (!row.IsNull("Shift"))
                        {
                            newLine.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }
                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            newLine.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }
                        if (!row.IsNull("DocumentTypeId"))
                        {
                            newLine.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }
                        if (!row.IsNull("SerieId"))
                        {
                            newLine.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if (!row.IsNull("Number"))
                        {
                            newLine.Number = Convert.ToInt32(row["Number"].ToString());
                        }
                        if (!row.IsNull("SessionDate"))
                        {
                            // Dates are parsed from text by Convert.ToDateTime, which follows the
                            // current culture's date format.
                            newLine.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString());
                        }
                        if (!row.IsNull("CreationUserId"))
                        {
                            newLine.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }
                        if (!row.IsNull("CloseUserId"))
                        {
                            newLine.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }
                        if (!row.IsNull("SortNumber"))
                        {
                            newLine.SortNumber = Convert.ToInt32(row["SortNumber"].ToString());
                        }
                        if (!row.IsNull("SortLevel"))
                        {
                            newLine.SortLevel = Convert.ToInt32(row["SortLevel"].ToString());
                        }
                        if (!row.IsNull("EntityKeyId"))
                        {
                            // EntityKeyId and ItemKeyId are kept as text, not numbers.
                            newLine.EntityKeyId = row["EntityKeyId"].ToString();
                        }
                        if (!row.IsNull("ItemKeyId"))
                        {
                            newLine.ItemKeyId = row["ItemKeyId"].ToString();
                        }
                        if (!row.IsNull("ItemGroupId"))
                        {
                            newLine.ItemGroupId = Convert.ToInt32(row["ItemGroupId"].ToString());
                        }
                        if (!row.IsNull("ItemDescription"))
                        {
                            newLine.ItemDescription = row["ItemDescription"].ToString();
                        }
                        if (!row.IsNull("ItemType"))
                        {
                            newLine.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                        }
                        if (!row.IsNull("Quantity"))
                        {
                            // Quantity here is the computed remaining amount from the SQL CASE,
                            // not the stored line quantity whenever references exist.
                            newLine.Quantity = StringUtils.StringToDecimal(row["Quantity"].ToString());
                        }
                        if (!row.IsNull("RetailPrice"))
                        {
                            newLine.RetailPrice = StringUtils.StringToDecimal(row["RetailPrice"].ToString());
                        }
                        if (!row.IsNull("TaxId"))
                        {
                            newLine.TaxId = Convert.ToInt32(row["TaxId"].ToString());
                        }
                        if (!row.IsNull("TaxValue"))
                        {
                            newLine.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());
                        }
                        if (!row.IsNull("Discount"))
                        {
                            // Discount is copied as text, while DiscountValue and the totals are
                            // parsed to decimal with StringUtils.StringToDecimal.
                            newLine.Discount = row["Discount"].ToString();
                        }
                        if (!row.IsNull("DiscountValue"))
                        {
                            newLine.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }
                        if (!row.IsNull("TotalIncome"))
                        {
                            newLine.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                        }
                        if (!row.IsNull("TotalTaxes"))
                        {
                            newLine.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                        }
                        if (!row.IsNull("TotalDiscounts"))
                        {
                            newLine.TotalDiscounts = StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
                        }
                        if (!row.IsNull("Total"))
                        {
                            newLine.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        }
                        if (!row.IsNull("PaymentType"))
                        {
                            newLine.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }
                        if (!row.IsNull("Deleted"))
                        {
                            // Deleted is read with DbUtil.GetBoolean using the current database
                            // type, instead of being parsed from text like the other columns.
                            newLine.Deleted = DbUtil.GetBoolean(_currentDb.DbType, row["Deleted"]);
                        }
                        if (!row.IsNull("OrderNumber"))
                        {
                            newLine.OrderNumber = Convert.ToInt32(row["OrderNumber"].ToString());
                        }
                        if (!row.IsNull("CreationDate"))
                        {
                            newLine.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }
                        if (!row.IsNull("CloseDate"))
                        {
                            // The CloseDate column is stored in the ClosedDate property.
                            newLine.ClosedDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }
                        if (!row.IsNull("DeletedDate"))
                        {
                            newLine.DeletedDate = Convert.ToDateTime(row["DeletedDate"].ToString());
                        }
                        if (!row.IsNull("Terminal"))
                        {
                            newLine.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }
                        if (!row.IsNull("NumDocCX"))
                        {
                            newLine.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }
                        if (!row.IsNull("Bar"))
                        {
                            newLine.Bar = Convert.ToInt32(row["Bar"].ToString());
                        }
                        if (!row.IsNull("IdShop"))
                        {
                            newLine.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }
                        if (!row.IsNull("ReasonsCancellation"))
                        {
                            newLine.ReasonsCancellation = Convert.ToInt32(row["ReasonsCancellation"].ToString());
                        }
                        if (!row.IsNull("Observation"))
                        {
                            newLine.Observation = row["Observation"].ToString();
                        }
                        if (!row.IsNull("IsOffer"))
                        {
                            string retVal = row["IsOffer"].ToString();
                            // Only the text "2" maps to Automatic and "1" to Manual. Any other
                            // value, for example "0" or "3", becomes None.
                            if (retVal == "2")
                                newLine.IsOffer = OfferMethod.Automatic;
                            else if (retVal == "1")
                                newLine.IsOffer = OfferMethod.Manual;
                            else
                                newLine.IsOffer = OfferMethod.None;
                        }
                        if (!row.IsNull("SortKey"))
                        {
                            newLine.SortKey = Convert.ToInt32(row["SortKey"].ToString());
                        }
                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            newLine.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }
                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            newLine.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }
                        if (!row.IsNull("CurrencyId"))
                        {
                            newLine.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }
                        if (!row.IsNull("CurrencyRate"))
                        {
                            newLine.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }
                        if (!row.IsNull("PaymentDivisionDiscount"))
                        {
                            newLine.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        }
                        if (!row.IsNull("ServiceTaxValue"))
                        {
                            newLine.ServiceTaxValue = StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
                        }
                        if (!row.IsNull("ServiceTaxUserId"))
                        {
                            newLine.ServiceTaxUserId = Convert.ToInt32(row["ServiceTaxUserId"].ToString());
                        }
                        // Guid columns are skipped when null or empty text. Non-empty text that is
                        // not a valid GUID makes the constructor throw, which ends the whole read
                        // with null.
                        if (!row.IsNull("DocumentGuid") && !string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
                        {
                            newLine.DocumentGuid = new Guid(row["DocumentGuid"].ToString());
                        }
                        if (!row.IsNull("Guid") && !string.IsNullOrEmpty(row["Guid"].ToString()))
                        {
                            newLine.Guid = new Guid(row["Guid"].ToString());
                        }
                        if (!row.IsNull("ParentGuid") && !string.IsNullOrEmpty(row["ParentGuid"].ToString()))
                        {
                            newLine.ParentGuid = new Guid(row["ParentGuid"].ToString());
                        }
                        if (!row.IsNull("NetPrice"))
                        {
                            newLine.NetPrice = StringUtils.StringToDecimal(row["NetPrice"].ToString());
                        }
                        if (!row.IsNull("OriginWarehouse"))
                        {
                            newLine.OriginWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
                        }
                        if (!row.IsNull("DestinationWarehouse"))
                        {
                            newLine.DestinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent1"))
                        {
                            newLine.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent2"))
                        {
                            newLine.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent3"))
                        {
                            newLine.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        }
                        if (!row.IsNull("TotalNetAmount"))
                        {
                            newLine.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }
                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            newLine.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }
                        if (!row.IsNull("TotalAmount"))
                        {
                            newLine.TotalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                        }
                        if (!row.IsNull("TaxPointDate"))
                        {
                            newLine.TaxPointDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                        }
                        if (!row.IsNull("StockFlow"))
                        {
                            newLine.StockFlow = Convert.ToInt32(row["StockFlow"].ToString());
                        }
                        if (!row.IsNull("StockBehavior"))
                        {
                            newLine.StockBehavior = Convert.ToInt32(row["StockBehavior"].ToString());
                        }
                        if (!row.IsNull("LastCostPrice"))
                        {
                            newLine.LastCostPrice = StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
                        }
                        if (!row.IsNull("AverageCostPrice"))
                        {
                            newLine.AverageCostPrice = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
                        }
                        if (!row.IsNull("VolumeCount"))
                        {
                            newLine.VolumeCount = StringUtils.StringToDecimal(row["VolumeCount"].ToString());
                        }
                        // Rows are added in the order the query returns them, since the statement
                        // has no ORDER BY.
                        result.Add(newLine);
                    }
                }
            }
            catch (Exception ex)
            {
                // Whatever was collected before the failure is discarded, so a partial list is
                // never returned.
                Utils.Log.Write(ex);
                result = null;
            }
            // Any exception inside the block is logged and callers receive null.
            return result;
        }

        /// <summary>
        /// Returns open headers with FullyConverted = 0 and Closed = 0, oldest CreationDate first.
        /// where is appended directly after the text returned by GetHeaderSelectQuery, inside the
        /// dh subquery.
        /// </summary>
        private List<DocumentHeaderBE> GetUnconvertedDocumentHeaders(string where)
        {

            try
            {
                // Several columns are wrapped in ifnull so DocumentHeaderBuild receives 0, '' or 1
                // in place of NULL. For example, TaxRegionId defaults to 1 and EntityAddressId to
                // 0. The outer filter and ordering act on the subquery's result.
                string sql = " SELECT  dh.Id as Id, dh.Terminal as Terminal, dh.Session as Session, dh.Shift as Shift, dh.SaleZoneAreaObjectId as SaleZoneAreaObjectId, dh.SerieId as SerieId, Number, dh.TotalCustomers as TotalCustomers, dh.OsDate as OsDate, dh.CreationDate as CreationDate, dh.CreationUserId as CreationUserId,  " +
                            " dh.CloseUserId as CloseUserId, dh.CloseDate as CloseDate, dh.EntityKeyId as EntityKeyId, dh.EntityDescription as EntityDescription, dh.EntityAddress as EntityAddress, dh.EntityPostalCode as EntityPostalCode, dh.EntityCity as EntityCity,  " +
                            " dh.EntityState as EntityState, dh.EntityVat as EntityVat, dh.CurrencyId as CurrencyId, dh.CurrencyRate as CurrencyRate, dh.Discount as Discount, dh.DiscountValue as DiscountValue, dh.RoundValue as RoundValue, dh.TotalIncome as TotalIncome, dh.TotalTaxes as TotalTaxes,  " +
                            " dh.TotalDiscounts as TotalDiscounts, dh.Total as Total, dh.PaymentType as PaymentType, dh.DocumentCopy as DocumentCopy, dh.Deleted as Deleted, dh.SignatureHashPT as SignatureHashPT, dh.SignatureVersionPT as SignatureVersionPT, dh.SignatureStampPT as SignatureStampPT, dh.NumDocCX as NumDocCX, dh.SubTotalReference as SubTotalReference, dh.DocReference as DocReference,  dh.DocumentTypeId as DocumentTypeId, dh.IdShop as IdShop, " +
                            "dh.DueDate as DueDate, dh.LoadPlaceDate as LoadPlaceDate, dh.UnloadPlaceDate as UnloadPlaceDate, dh.LoadPlaceDescription as LoadPlaceDescription, dh.UnloadPlaceDescription as UnloadPlaceDescription, dh.CarrierDescription as CarrierDescription, dh.Obs as Obs, " +
                            "ifnull(dh.NumberPersons,0) as NumberPersons,  ifnull(dh.HoldingTaxValue,0) as HoldingTaxValue, ifnull(dh.TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(dh.DueValue,0) as DueValue, ifnull(dh.ATDocCodeId,'') as ATDocCodeId, ifnull(dh.StatusReason,'') as StatusReason,  " +
                            "ifnull(dh.EmissionReason,'') as EmissionReason, ifnull(dh.NumberCopies,0) as NumberCopies, ifnull(dh.PaymentModeId,0) as PaymentModeId, dh.PaymentDivisionDiscount as PaymentDivisionDiscount, dh.TotalServiceTax as TotalServiceTax,  " +
                            "dh.Guid as Guid, dh.HasTaxIncludedPrices as HasTaxIncludedPrices, dh.DiscountPercent1 as DiscountPercent1, dh.DiscountPercent2 as DiscountPercent2, dh.DiscountPercent3 as DiscountPercent3, dh.LineDiscountAmount as LineDiscountAmount, dh.PaidAmount as PaidAmount, " +
                            "dh.AdvancementAmount as AdvancementAmount, dh.TotalNetamount as TotalNetamount, dh.TotalTaxAmount as TotalTaxAmount, ifnull(dh.EntityAddressId,0) as EntityAddressId, dh.EntityCountry as EntityCountry,  dh.ExtraDocReference as ExtraDocReference, dh.CashierFlow as CashierFlow, " +
                            "dh.InvoiceType as InvoiceType, dh.DocumentKeyId as DocumentKeyId, ifnull(dh.TaxRegionId,1) as TaxRegionId, dh.CheckingAccountFlow as CheckingAccountFlow, dh.PublicRelationsId as PublicRelationsId, dh.Points as Points, dh.Closed as Closed, dh.ClientVat as ClientVat, dh.CheckSum as CheckSum  " +
                            " FROM      (  " + GetHeaderSelectQuery("DocumentsHeaders") + where +
                            "     )  AS dh  WHERE dh.FullyConverted=0 And dh.Closed=0 order by dh.CreationDate;";

                // Unlike GetUnconvertedLines, a null table here still yields an empty list rather
                // than null.
                DataTable dt = _currentDb.GetDataTable(sql);
                List<DocumentHeaderBE> documentHeaders = new List<DocumentHeaderBE>();
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        // Each row is mapped by DocumentHeaderBuild with true as its second
                        // argument.
                        documentHeaders.Add(DocumentHeaderBuild(dt.Rows[i], true));
                    }


                    return documentHeaders;
                }
                // Both return paths hand back the same list, so an empty or missing result is an
                // empty list.
                return documentHeaders;
            }
            catch (Exception ex)
            {
                // Only an exception leads to null, which lets callers tell a failure from "no open
                // headers".
                Utils.Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Build the where clause 
        /// </summary>
        internal string GetConditions( DocumentSelectionCriteria criteria )
        {
            // Each set criterion adds one condition string. They are joined with AND at the end,
            // so conditions are order-independent.
            List<string> conds = new List<string>();

            string initDate;
            string endDate;

            // Equal initial and final entities collapse to one equality test. Single quotes are
            // doubled inside the literal, so A'B becomes 'A''B'.
            if ( criteria.InitialEntity != null && criteria.FinalEntity != null && criteria.InitialEntity.Equals( criteria.FinalEntity ) )
            {
                conds.Add( string.Format( "EntityKeyId = '{0}' ", criteria.InitialEntity.ToString().Replace( "'", "''" ) ) );
            }
            else if ( criteria.InitialEntity != null && criteria.FinalEntity != null )
            {
                // With two different bounds the range is inclusive at both ends and compared as
                // text, not numerically.
                conds.Add( string.Format( "EntityKeyId BETWEEN '{0}' AND '{1}'", criteria.InitialEntity.ToString().Replace( "'", "''" ), criteria.FinalEntity.ToString().Replace( "'", "''" ) ) );
            }
            else if ( criteria.InitialEntity != null )
                conds.Add( string.Format( "EntityKeyId >= '{0}'", criteria.InitialEntity.ToString().Replace( "'", "''" ) ) );
            else if ( criteria.FinalEntity != null )
                conds.Add( string.Format( "EntityKeyId <= '{0}'", criteria.FinalEntity.ToString().Replace( "'", "''" ) ) );

            // Dates are formatted as yyyy-MM-dd and compared with date(CloseDate), so the time of
            // day is ignored. Example: 2020-01-01 to 2020-01-31 takes every line closed during
            // those days, including the last.
            if ( criteria.InitialDate != null && criteria.FinalDate != null )
            {
                initDate = criteria.InitialDate.Value.ToString( "yyyy-MM-dd" );
                endDate = criteria.FinalDate.Value.ToString( "yyyy-MM-dd" );
                // BETWEEN is inclusive, so documents closed on both boundary days match.
                conds.Add( string.Format( "date(CloseDate) BETWEEN '{0}' AND '{1}'", initDate, endDate ) );
            }
            else if ( criteria.InitialDate != null )
            {
                initDate = criteria.InitialDate.Value.ToString( "yyyy-MM-dd" );
                conds.Add( string.Format( "date(CloseDate) >= '{0}'", initDate ) );
            }
            else if ( criteria.FinalDate != null )
            {
                endDate = criteria.FinalDate.Value.ToString( "yyyy-MM-dd" );
                conds.Add( string.Format( "date(CloseDate) <= '{0}'", endDate ) );
            }
            if ( criteria.InvoiceTypes != null && criteria.InvoiceTypes.Count > 0 )
            {
                // Each invoice type has its quotes doubled. A null entry stays null, and
                // string.Join writes it as empty, giving ''.
                var all = criteria.InvoiceTypes.Select( t => t == null ? null : t.Replace( "'", "''" ) ).ToArray();
                // Values are joined with "','" inside one outer pair of quotes. For example,
                // {"FT","FR"} yields InvoiceType IN ('FT','FR').
                conds.Add( string.Format( " InvoiceType IN ('{0}') ", string.Join( "','", all ) ) );
            }

            // TypeId is written unquoted, as a number.
            if ( criteria.TypeId != null )
                conds.Add( string.Format( " DocumentTypeId={0} ", criteria.TypeId ) );

            // A non-empty SeriesIds list takes precedence, and SeriesId is used only when the list
            // is null or empty. Example: {1,3} gives SerieId IN (1,3).
            if ( criteria.SeriesIds != null && criteria.SeriesIds.Count > 0 )
            {
                var serieIds = criteria.SeriesIds.ToArray();
                conds.Add( string.Format( " SerieId IN ({0}) ", string.Join( ",", serieIds ) ) );
            }
            else if ( criteria.SeriesId != null )
                conds.Add( string.Format( " SerieId={0} ", criteria.SeriesId ) );

            // Number bounds are written inside quotes, so the comparison follows the database's
            // rules for comparing the column against a text literal. Example: 5 and 9 give Number
            // BETWEEN '5' AND '9'.
            if ( criteria.InitialNumber != null && criteria.FinalNumber != null )
                conds.Add( string.Format( "Number BETWEEN '{0}' AND '{1}'", criteria.InitialNumber, criteria.FinalNumber ) );
            else if ( criteria.InitialNumber != null )
                conds.Add( string.Format( "Number >= '{0}'", criteria.InitialNumber ) );
            else if ( criteria.FinalNumber != null )
                conds.Add( string.Format( "Number <= '{0}'", criteria.FinalNumber ) );

            // The result begins with " WHERE ", which matches the else branch of
            // GetUnconvertedLines, where its own test is appended with AND.
            if ( conds != null && conds.Count > 0 )
            {
                return " WHERE " + string.Join( " AND ", conds.ToArray() );
            }
            // Null signals "no filter". GetUnconvertedLines then uses its default clause alone.
            return null;

        }
    }
}
