/*
 * Reads the rows of a named document-body table and turns each one into a DocumentBodyBE,
 * optionally keeping only the rows of one board. Each column is copied only when it is not NULL
 * and is parsed from its string form, so a NULL column leaves the property at its default. After
 * its columns are read, each line is enriched from the caches in GlobalVars: attribute details
 * from SalesDocumentProvider when the cached item has attributes, then batch and serial-number
 * data keyed by the line's Guid. Those caches must be loaded before the call, or the lines come
 * back without that data. Any exception during the query or a row's conversion is logged and makes
 * the whole call return null, so null means failure while an empty list means no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {

        /// <summary>
        /// The dataTable text is put straight into the SQL as the table name, so it must name an
        /// existing table that has every column read below. boardNumber selects the filter, and
        /// rows always come back in id order.
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBody(string dataTable,int boardNumber)
        {
            try
            {
                DataTable dt;
                // Zero means no filter. Any other value, negative ones included, filters on
                // SaleZoneAreaObjectId: boardNumber 5 gives "select * from <table> where
                // SaleZoneAreaObjectId = 5 order by id;".
                if (boardNumber == 0)
                {
                    dt = Db.CurrentDatabase.GetDataTable("select * from " + dataTable + " order by id;");
                }
                else
                {
                    dt = Db.CurrentDatabase.GetDataTable("select * from " + dataTable + " where SaleZoneAreaObjectId = " + boardNumber + " order by id;");
                }
                // The list is created before the null check, so a null DataTable still yields an
                // empty list rather than null.
                List<DocumentBodyBE> bodyList = new List<DocumentBodyBE>();
                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DocumentBodyBE item = new DocumentBodyBE();
                        DataRow row = dt.Rows[i];

                        // Id is the only column read without a null check, so every row must have
                        // one; a NULL Id makes the conversion throw, and the catch returns null
                        // for the whole call.
                        item.Id = Convert.ToInt32(row["Id"]);
                        if (!row.IsNull("Session"))
                        {
                            // Integer columns are turned into text and then parsed with
                            // Convert.ToInt32, which uses the current culture. Text such as "3.0",
                            // or a value outside the Int32 range, throws and ends the whole call
                            // in the catch.
                            item.Session = Convert.ToInt32(row["Session"].ToString());
                        }
                        if (!row.IsNull("Shift"))
                        {
                            item.Shift = Convert.ToInt32(row["Shift"].ToString());
                        }
                        if (!row.IsNull("SaleZoneAreaObjectId"))
                        {
                            item.SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"].ToString());
                        }
                        if (!row.IsNull("SerieId"))
                        {
                            item.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                        }
                        if (!row.IsNull("Number"))
                        {
                            item.Number = Convert.ToInt32(row["Number"].ToString());
                        }
                        if (!row.IsNull("SessionDate"))
                        {
                            // Dates are parsed from the text of the stored value, so the stored
                            // format must be one that Convert.ToDateTime can read under the
                            // current culture.
                            item.SessionDate = Convert.ToDateTime(row["SessionDate"].ToString());
                        }
                        if (!row.IsNull("CreationUserId"))
                        {
                            item.CreationUserId = Convert.ToInt32(row["CreationUserId"].ToString());
                        }
                        if (!row.IsNull("CloseUserId"))
                        {
                            item.CloseUserId = Convert.ToInt32(row["CloseUserId"].ToString());
                        }
                        if (!row.IsNull("SortNumber"))
                        {
                            item.SortNumber = Convert.ToInt32(row["SortNumber"].ToString());
                        }
                        if (!row.IsNull("SortLevel"))
                        {
                            item.SortLevel = Convert.ToInt32(row["SortLevel"].ToString());
                        }
                        if (!row.IsNull("EntityKeyId"))
                        {
                            // The key is kept as text because it later serves as the lookup key
                            // into GlobalDictionaryItems.
                            item.EntityKeyId = row["EntityKeyId"].ToString();
                        }
                        if (!row.IsNull("ItemKeyId"))
                        {
                            item.ItemKeyId = row["ItemKeyId"].ToString();
                        }
                        if (!row.IsNull("ItemGroupId"))
                        {
                            item.ItemGroupId = Convert.ToInt32(row["ItemGroupId"].ToString());
                        }
                        if (!row.IsNull("ItemDescription"))
                        {
                            item.ItemDescription = row["ItemDescription"].ToString();
                        }
                        if (!row.IsNull("ItemType"))
                        {
                            item.ItemType = Convert.ToInt32(row["ItemType"].ToString());
                        }
                        if (!row.IsNull("Quantity"))
                        {
                            // Decimal columns go through StringUtils.StringToDecimal, not Convert,
                            // so that helper's rules decide how the text becomes a number.
                            item.Quantity = StringUtils.StringToDecimal(row["Quantity"].ToString());
                        }
                        if (!row.IsNull("RetailPrice"))
                        {
                            item.RetailPrice = StringUtils.StringToDecimal(row["RetailPrice"].ToString());
                        }
                        if (!row.IsNull("TaxId"))
                        {
                            item.TaxId = Convert.ToInt32(row["TaxId"].ToString());
                        }
                        if (!row.IsNull("TaxValue"))
                        {
                            item.TaxValue = StringUtils.StringToDecimal(row["TaxValue"].ToString());
                        }
                        if (!row.IsNull("Discount"))
                        {
                            // Discount is kept as raw text, while DiscountValue below holds the
                            // parsed amount.
                            item.Discount = row["Discount"].ToString();
                        }
                        if (!row.IsNull("DiscountValue"))
                        {
                            item.DiscountValue = StringUtils.StringToDecimal(row["DiscountValue"].ToString());
                        }
                        if (!row.IsNull("TotalIncome"))
                        {
                            item.TotalIncome = StringUtils.StringToDecimal(row["TotalIncome"].ToString());
                        }
                        if (!row.IsNull("TotalTaxes"))
                        {
                            item.TotalTaxes = StringUtils.StringToDecimal(row["TotalTaxes"].ToString());
                        }
                        if (!row.IsNull("TotalDiscounts"))
                        {
                            item.TotalDiscounts = StringUtils.StringToDecimal(row["TotalDiscounts"].ToString());
                        }
                        if (!row.IsNull("Total"))
                        {
                            item.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                        }
                        if (!row.IsNull("PaymentType"))
                        {
                            item.PaymentType = Convert.ToInt32(row["PaymentType"].ToString());
                        }
                        if (!row.IsNull("Deleted"))
                        {
                            // Convert.ToBoolean on a string accepts only "True" or "False",
                            // ignoring case and surrounding spaces. Numeric text such as "1"
                            // throws, and the whole call then returns null.
                            item.Deleted = Convert.ToBoolean(row["Deleted"].ToString());
                        }
                        if (!row.IsNull("OrderNumber"))
                        {
                            item.OrderNumber = Convert.ToInt32(row["OrderNumber"].ToString());
                        }
                        if (!row.IsNull("CreationDate"))
                        {
                            item.CreationDate = Convert.ToDateTime(row["CreationDate"].ToString());
                        }
                        if (!row.IsNull("CloseDate"))
                        {
                            // The column is CloseDate but the property is ClosedDate.
                            item.ClosedDate = Convert.ToDateTime(row["CloseDate"].ToString());
                        }
                        if (!row.IsNull("DeletedDate"))
                        {
                            item.DeletedDate = Convert.ToDateTime(row["DeletedDate"].ToString());
                        }
                        if (!row.IsNull("Terminal"))
                        {
                            item.Terminal = Convert.ToInt32(row["Terminal"].ToString());
                        }
                        if (!row.IsNull("NumDocCX"))
                        {
                            item.NumDocCX = Convert.ToInt32(row["NumDocCX"].ToString());
                        }
                        if (!row.IsNull("Bar"))
                        {
                            item.Bar = Convert.ToInt32(row["Bar"].ToString());
                        }

                        if (!row.IsNull("DocumentTypeId"))
                        {
                            item.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                        }
                        if (!row.IsNull("IdShop"))
                        {
                            item.IdShop = Convert.ToInt32(row["IdShop"].ToString());
                        }
                        if (!row.IsNull("ReasonsCancellation"))
                        {
                            item.ReasonsCancellation = Convert.ToInt32(row["ReasonsCancellation"].ToString());
                        }
                        if (!row.IsNull("Observation"))
                        {
                            item.Observation = row["Observation"].ToString();
                        }
                        if (!row.IsNull("IsOffer"))
                        {
                            // The value is matched as exact text: "2" gives Automatic, "1" gives
                            // Manual, and any other text, such as "0", "3" or "2.0", gives None. A
                            // NULL column skips this block, and IsOffer keeps its default.
                            string offer = (row["IsOffer"].ToString());
                            if (offer == "2")
                            {
                                item.IsOffer = OfferMethod.Automatic;
                            }
                            else if (offer == "1")
                            {
                                item.IsOffer = OfferMethod.Manual;
                            }
                            else
                            {
                                item.IsOffer = OfferMethod.None;
                            }
                        }

                        if (!row.IsNull("SortKey"))
                        {
                            item.SortKey = Convert.ToInt32(row["SortKey"].ToString());
                        }
                        if (!row.IsNull("HoldingTaxValue"))
                        {
                            item.HoldingTaxValue = StringUtils.StringToDecimal(row["HoldingTaxValue"].ToString());
                        }
                        if (!row.IsNull("TotalHoldingTaxes"))
                        {
                            item.TotalHoldingTaxes = StringUtils.StringToDecimal(row["TotalHoldingTaxes"].ToString());
                        }

                        if (!row.IsNull("CurrencyId"))
                        {
                            item.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                        }
                        if (!row.IsNull("CurrencyRate"))
                        {
                            item.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                        }
                        if (!row.IsNull("PaymentDivisionDiscount"))
                        {
                            item.PaymentDivisionDiscount = StringUtils.StringToDecimal(row["PaymentDivisionDiscount"].ToString());
                        }
                        if (!row.IsNull("ServiceTaxValue"))
                        {
                            item.ServiceTaxValue = StringUtils.StringToDecimal(row["ServiceTaxValue"].ToString());
                        }
                        if (!row.IsNull("ServiceTaxUserId"))
                        {
                            item.ServiceTaxUserId = Convert.ToInt32(row["ServiceTaxUserId"].ToString());
                        }

                        if (!row.IsNull("DocumentGuid"))
                        {
                            // A NULL column and an empty string are both skipped. Any other text
                            // must be valid Guid text, or new Guid throws and the whole list is
                            // lost. The same rule applies to Guid and ParentGuid below.
                            if (!string.IsNullOrEmpty(row["DocumentGuid"].ToString()))
                            {
                                item.DocumentGuid = new Guid(row["DocumentGuid"].ToString());
                            }
                        }
                        if (!row.IsNull("Guid"))
                        {
                            if (!string.IsNullOrEmpty(row["Guid"].ToString()))
                            {
                                item.Guid = new Guid(row["Guid"].ToString());
                            }
                        }
                        if (!row.IsNull("ParentGuid"))
                        {
                            if (!string.IsNullOrEmpty(row["ParentGuid"].ToString()))
                            {
                                item.ParentGuid = new Guid(row["ParentGuid"].ToString());
                            }
                        }

                        if (!row.IsNull("NetPrice"))
                        {
                            item.NetPrice = StringUtils.StringToDecimal(row["NetPrice"].ToString());
                        }

                        if (!row.IsNull("OriginWarehouse"))
                        {
                            item.OriginWarehouse = Convert.ToInt32(row["OriginWarehouse"].ToString());
                        }
                        if (!row.IsNull("DestinationWarehouse"))
                        {
                            item.DestinationWarehouse = Convert.ToInt32(row["DestinationWarehouse"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent1"))
                        {
                            item.DiscountPercent1 = StringUtils.StringToDecimal(row["DiscountPercent1"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent2"))
                        {
                            item.DiscountPercent2 = StringUtils.StringToDecimal(row["DiscountPercent2"].ToString());
                        }
                        if (!row.IsNull("DiscountPercent3"))
                        {
                            item.DiscountPercent3 = StringUtils.StringToDecimal(row["DiscountPercent3"].ToString());
                        }
                        if (!row.IsNull("TotalNetAmount"))
                        {
                            item.TotalNetAmount = StringUtils.StringToDecimal(row["TotalNetAmount"].ToString());
                        }
                        if (!row.IsNull("TotalTaxAmount"))
                        {
                            item.TotalTaxAmount = StringUtils.StringToDecimal(row["TotalTaxAmount"].ToString());
                        }
                        if (!row.IsNull("TotalAmount"))
                        {
                            item.TotalAmount = StringUtils.StringToDecimal(row["TotalAmount"].ToString());
                        }
                        // TaxPointDate is the only field given an explicit fallback when NULL: the
                        // fixed DateTime built in the else branch, not the type default.
                        if (!row.IsNull("TaxPointDate"))
                        {
                            item.TaxPointDate = Convert.ToDateTime(row["TaxPointDate"].ToString());
                        }
                        else
                        {
                            item.TaxPointDate = new DateTime(1900, 1, 1);
                        }
                        if (!row.IsNull("HeaderDiscountAmount"))
                        {
                            item.HeaderDiscountAmount = StringUtils.StringToDecimal(row["HeaderDiscountAmount"].ToString());
                        }
                        if (!row.IsNull("StockFlow"))
                        {
                            item.StockFlow = Convert.ToInt32(row["StockFlow"].ToString());
                        }

                        if (!row.IsNull("StockBehavior"))
                        {
                            item.StockBehavior = Convert.ToInt32(row["StockBehavior"].ToString());
                        }
                        if (!row.IsNull("LastCostPrice"))
                        {
                            item.LastCostPrice = StringUtils.StringToDecimal(row["LastCostPrice"].ToString());
                        }
                        if (!row.IsNull("AverageCostPrice"))
                        {
                            item.AverageCostPrice = StringUtils.StringToDecimal(row["AverageCostPrice"].ToString());
                        }
                        if (!row.IsNull("TaxAmount"))
                        {
                            item.TaxAmount = StringUtils.StringToDecimal(row["TaxAmount"].ToString());
                        }
                        if (!row.IsNull("SecondTaxAmount"))
                        {
                            item.SecondTaxAmount = StringUtils.StringToDecimal(row["SecondTaxAmount"].ToString());
                        }
                        if (!row.IsNull("SecondTaxId"))
                        {
                            item.SecondTaxId = Convert.ToInt32(row["SecondTaxId"].ToString());
                        }

                        if (!row.IsNull("SecondTaxValue"))
                        {
                            item.SecondTaxValue = StringUtils.StringToDecimal(row["SecondTaxValue"].ToString());
                        }
                        if (!row.IsNull("Measure1"))
                        {
                            item.Measure1 = StringUtils.StringToDecimal(row["Measure1"].ToString());
                        }
                        if (!row.IsNull("Measure2"))
                        {
                            item.Measure2 = StringUtils.StringToDecimal(row["Measure2"].ToString());
                        }
                        if (!row.IsNull("Measure3"))
                        {
                            item.Measure3 = StringUtils.StringToDecimal(row["Measure3"].ToString());
                        }

                        // Enrichment begins here. Every column has been copied at this point, so
                        // ItemKeyId and Guid hold their final values for the lookups below.
                        ItemBE _curItem;

                        // Attributes are looked up only when the line's item is in the global item
                        // cache and its AttributeInfo reports attributes. Lines for items missing
                        // from the cache get no attribute data.
                        if (GlobalVars.GlobalDictionaryItems.TryGetValue(item.ItemKeyId, out _curItem))
                        {
                            if (_curItem.AttributeInfo.HasAttributes)
                            {
                                // Attribute details are fetched by the line's Guid. Lines whose
                                // Guid column was NULL or empty are looked up with the property's
                                // default.
                                var _esps = new SalesDocumentProvider().GetDetailAttributes(item.Guid);
                                // AttributesInfo is created only when at least one attribute comes
                                // back. Otherwise it stays as the item constructed it.
                                if (_esps != null && _esps.Count > 0)
                                {
                                    item.AttributesInfo = new ItemDocAttributeInfo();
                                    item.AttributesInfo.Attributes = new SalesDocumentProvider().GetDetailAttributes(item.Guid);
                                }
                            }
                        }

                        ItemBatch __ib;
                        // Batch data is keyed by the line's Guid, not by the item key. Lines with
                        // no cached batch leave ItemBatch unset.
                        if (GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(item.Guid, out __ib))
                        {
                            item.ItemBatch = __ib;
                        }

                        List<ItemSerialNumber> __lis;
                        // The list from the cache is assigned, not copied, so changes made through
                        // ListItemSerialNumber on this line also show in
                        // GlobalVars.GlobalDictionaryItemSerialNumbers.
                        if (GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(item.Guid, out __lis))
                        {
                            item.ListItemSerialNumber = __lis;
                        }


                        // Lines are added in query order, so the list keeps the id order from the
                        // SQL.
                        bodyList.Add(item);
                    }
                    return bodyList;
                }
                // Reached only when the DataTable is null, so this returns the empty list created
                // above.
                return bodyList;

            }
            catch (Exception ex)
            {
                // The error is logged and null is returned instead of a partial list, so the rows
                // converted before the failure are discarded.
                RalnoRa.Utils.Log.Write(ex);
                return null;
            }
        }


    }
}
