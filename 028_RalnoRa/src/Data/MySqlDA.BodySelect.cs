/*
 * Reads one document body row from a table named by the caller and maps it into a DocumentBodyBE.
 * DocumentBodySelect builds one SELECT whose <<WHERE>> marker is replaced either by an Id match or
 * by a five-column match taken from a filter entity. It then passes the SQL and its parameters to
 * GetDataRow and copies each column into the entity, handling nulls column by column. Any
 * exception is logged through Log.Write and thrown again to the caller.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        #region "DocumentBodySelect"
        /// <summary>
        /// Returns the mapped row, or null when GetDataRow yields no row. When bodyFilter is null
        /// the lookup is by documentBodyId. Otherwise documentBodyId is not used at all, and the
        /// row is located by the filter's ItemKeyId, ItemDescription, RetailPrice, Discount and
        /// SaleZoneAreaObjectId. dataTable is spliced into the SQL text as the table name, while
        /// only the filter values travel as parameters.
        /// </summary>
        public DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable, DocumentBodyBE bodyFilter)
        {
            // A new entity is created only when a row comes back; nothing is kept between calls.
            DocumentBodyBE documentBodyBE;
            DataRow dataRow;
            // The array size must match the number of parameters set below: five for the filter
            // branch, one for the Id branch. A slot left unset would stay null in the array handed
            // to GetDataRow.
            MySqlParameter[] filterParams; if (bodyFilter != null) { filterParams = new MySqlParameter[5]; }else { filterParams = new MySqlParameter[1]; }
            
            // SortKey, HoldingTaxValue, TotalHoldingTaxes and Commission are wrapped in ifnull to
            // 0, and CurrencyId in ifnull to 1. Those columns therefore arrive non-null, and their
            // guards below always take the value path. The <<WHERE>> marker must stay in this text
            // exactly as written, because both branches replace it; without it Replace changes
            // nothing and the query has no WHERE clause.
            string strSql = @"Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId,CreationDate, CloseUserId, CloseDate    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation, Observation, IsOffer, ifnull(SortKey,0) as SortKey     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId     , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate     , ifnull(Commission,0) as Commission     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount,SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3     From " + dataTable + "        <<WHERE>> ;";
            try
            {
                // A non-null filter always selects the five-column match, even when its fields are
                // blank.
                if (bodyFilter == null)
                {
                    // Id mode binds exactly one parameter, to documentBodyId.
                    strSql = strSql.Replace("<<WHERE>>", "    Where Id = @p_id");
                    filterParams[0] = new MySqlParameter("@p_id", documentBodyId);
                }
                else
                {
                    // All five conditions must hold for a row to match. Because they are
                    // equalities, a filter RetailPrice of 2.50 matches only rows stored with
                    // exactly 2.50. Discount is a string on the entity and is bound as that
                    // string.
                    string strWhere = " where ItemKeyId = @p_itemKeyId and ItemDescription = @p_itemDescription and RetailPrice = @p_retailPrice and Discount = @p_discount and SaleZoneAreaObjectId = @p_saleZoneAreaObjectId";
                    filterParams[0] = new MySqlParameter("@p_itemKeyId", bodyFilter.ItemKeyId);
                    filterParams[1] = new MySqlParameter("@p_itemDescription", bodyFilter.ItemDescription);
                    filterParams[2] = new MySqlParameter("@p_retailPrice", bodyFilter.RetailPrice);
                    filterParams[3] = new MySqlParameter("@p_discount", bodyFilter.Discount);
                    filterParams[4] = new MySqlParameter("@p_saleZoneAreaObjectId", bodyFilter.SaleZoneAreaObjectId);
                    strSql = strSql.Replace("<<WHERE>>",strWhere);
                }
                // GetDataRow receives the finished SQL and the parameter array; a null result is
                // the only sign that nothing matched.
                dataRow = GetDataRow(strSql, filterParams);
                if (dataRow != null)
                {
                    // Each column below is guarded by IsNull, so DBNull never reaches a
                    // conversion. Most of the earlier guards write a fallback of 0, an empty
                    // string or 1900-01-01 when the column is null. Many later guards, from
                    // SortKey on, have no else branch and leave the property as the new object
                    // holds it.
                    documentBodyBE = new DocumentBodyBE();
                    // Integer columns go through ToString and Convert.ToInt32. A stored 12 maps to
                    // 12, but text that is not a whole number, such as 12.5, raises a
                    // FormatException that ends in the catch block.
                    if (!dataRow.IsNull("Id")) { documentBodyBE.Id = Convert.ToInt32(dataRow["Id"].ToString()); }
                    if (!dataRow.IsNull("Session")) { documentBodyBE.Session = Convert.ToInt32(dataRow["Session"].ToString()); } else { documentBodyBE.Session = 0; }
                    if (!dataRow.IsNull("Shift")) { documentBodyBE.Shift = Convert.ToInt32(dataRow["Shift"].ToString()); } else { documentBodyBE.Shift = 0; }
                    if (!dataRow.IsNull("Terminal")) { documentBodyBE.Terminal = Convert.ToInt32(dataRow["Terminal"].ToString()); } else { documentBodyBE.Terminal = 0; }
                    if (!dataRow.IsNull("NumDocCX")) { documentBodyBE.NumDocCX = Convert.ToInt32(dataRow["NumDocCX"].ToString()); } else { documentBodyBE.NumDocCX = 0; }
                    if (!dataRow.IsNull("SaleZoneAreaObjectId")) { documentBodyBE.SaleZoneAreaObjectId = Convert.ToInt32(dataRow["SaleZoneAreaObjectId"].ToString()); } else { documentBodyBE.SaleZoneAreaObjectId = 0; }
                    if (!dataRow.IsNull("SerieId")) { documentBodyBE.SerieId = Convert.ToInt32(dataRow["SerieId"].ToString()); } else { documentBodyBE.SerieId = 0; }
                    if (!dataRow.IsNull("Number")) { documentBodyBE.Number = Convert.ToInt32(dataRow["Number"].ToString()); } else { documentBodyBE.Number = 0; }
                    if (!dataRow.IsNull("OrderNumber")) { documentBodyBE.OrderNumber = Convert.ToInt32(dataRow["OrderNumber"].ToString()); } else { documentBodyBE.OrderNumber = 0; }
                    // Dates are turned into text and parsed back with Convert.ToDateTime, which
                    // uses the current culture's format. A null date becomes 1900-01-01, and
                    // CreationDate, CloseDate and DeletedDate use the same fallback.
                    if (!dataRow.IsNull("SessionDate")) { documentBodyBE.SessionDate = Convert.ToDateTime(dataRow["SessionDate"].ToString()); } else { documentBodyBE.SessionDate = new DateTime(1900, 1, 1); }
                    if (!dataRow.IsNull("CreationUserId")) { documentBodyBE.CreationUserId = Convert.ToInt32(dataRow["CreationUserId"].ToString()); } else { documentBodyBE.CreationUserId = 0; }
                    if (!dataRow.IsNull("CreationDate")) { documentBodyBE.CreationDate = Convert.ToDateTime(dataRow["CreationDate"].ToString()); } else { documentBodyBE.CreationDate = new DateTime(1900, 1, 1); }
                    if (!dataRow.IsNull("CloseUserId")) { documentBodyBE.CloseUserId = Convert.ToInt32(dataRow["CloseUserId"].ToString()); } else { documentBodyBE.CloseUserId = 0; }
                    // The CloseDate column is stored in the property named ClosedDate.
                    if (!dataRow.IsNull("CloseDate")) { documentBodyBE.ClosedDate = Convert.ToDateTime(dataRow["CloseDate"].ToString()); } else { documentBodyBE.ClosedDate = new DateTime(1900, 1, 1); }
                    if (!dataRow.IsNull("SortNumber")) { documentBodyBE.SortNumber = Convert.ToInt32(dataRow["SortNumber"].ToString()); } else { documentBodyBE.SortNumber = 0; }
                    if (!dataRow.IsNull("SortLevel")) { documentBodyBE.SortLevel = Convert.ToInt32(dataRow["SortLevel"].ToString()); } else { documentBodyBE.SortLevel = 0; }
                    // Text columns fall back to an empty string, so EntityKeyId, ItemKeyId,
                    // ItemDescription, Discount and Observation are never null on the returned
                    // entity.
                    if (!dataRow.IsNull("EntityKeyId")) { documentBodyBE.EntityKeyId = dataRow["EntityKeyId"].ToString(); } else { documentBodyBE.EntityKeyId = ""; }
                    if (!dataRow.IsNull("ItemKeyId")) { documentBodyBE.ItemKeyId = dataRow["ItemKeyId"].ToString(); } else { documentBodyBE.ItemKeyId = ""; }
                    if (!dataRow.IsNull("ItemGroupId")) { documentBodyBE.ItemGroupId = Convert.ToInt32(dataRow["ItemGroupId"].ToString()); } else { documentBodyBE.ItemGroupId = 0; }
                    if (!dataRow.IsNull("ItemDescription")) { documentBodyBE.ItemDescription = dataRow["ItemDescription"].ToString(); } else { documentBodyBE.ItemDescription = ""; }
                    if (!dataRow.IsNull("ItemType")) { documentBodyBE.ItemType = Convert.ToInt32(dataRow["ItemType"].ToString()); } else { documentBodyBE.ItemType = 0; }
                    // Decimal columns are read as text, parsed by StringUtils.StringToDecimal, and
                    // set to 0 when the column is null.
                    if (!dataRow.IsNull("Quantity")) { documentBodyBE.Quantity = StringUtils.StringToDecimal(dataRow["Quantity"].ToString()); } else { documentBodyBE.Quantity = 0; }
                    if (!dataRow.IsNull("RetailPrice")) { documentBodyBE.RetailPrice = StringUtils.StringToDecimal(dataRow["RetailPrice"].ToString()); } else { documentBodyBE.RetailPrice = 0; }
                    if (!dataRow.IsNull("TaxId")) { documentBodyBE.TaxId = Convert.ToInt32(dataRow["TaxId"].ToString()); } else { documentBodyBE.TaxId = 0; }
                    if (!dataRow.IsNull("TaxValue")) { documentBodyBE.TaxValue = StringUtils.StringToDecimal(dataRow["TaxValue"].ToString()); } else { documentBodyBE.TaxValue = 0; }
                    // Discount is kept as text, alongside the numeric DiscountValue read on the
                    // next line.
                    if (!dataRow.IsNull("Discount")) { documentBodyBE.Discount = dataRow["Discount"].ToString(); } else { documentBodyBE.Discount = ""; }
                    if (!dataRow.IsNull("DiscountValue")) { documentBodyBE.DiscountValue = StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString()); } else { documentBodyBE.DiscountValue = 0; }
                    if (!dataRow.IsNull("TotalIncome")) { documentBodyBE.TotalIncome = StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString()); } else { documentBodyBE.TotalIncome = 0; }
                    if (!dataRow.IsNull("TotalTaxes")) { documentBodyBE.TotalTaxes = StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString()); } else { documentBodyBE.TotalTaxes = 0; }
                    if (!dataRow.IsNull("TotalDiscounts")) { documentBodyBE.TotalDiscounts = StringUtils.StringToDecimal(dataRow["TotalDiscounts"].ToString()); } else { documentBodyBE.TotalDiscounts = 0; }
                    if (!dataRow.IsNull("HeaderDiscountAmount")) { documentBodyBE.HeaderDiscountAmount = StringUtils.StringToDecimal(dataRow["HeaderDiscountAmount"].ToString()); } else { documentBodyBE.HeaderDiscountAmount = 0; }
                    if (!dataRow.IsNull("Total")) { documentBodyBE.Total = StringUtils.StringToDecimal(dataRow["Total"].ToString()); } else { documentBodyBE.Total = 0; }
                    if (!dataRow.IsNull("PaymentType")) { documentBodyBE.PaymentType = Convert.ToInt32(dataRow["PaymentType"].ToString()); } else { documentBodyBE.PaymentType = 0; }
                    // Deleted has no else branch, so a null column leaves the property as the new
                    // object initialised it. The raw value goes to DbUtil.GetBoolean instead of
                    // through text.
                    if (!dataRow.IsNull("Deleted")) { documentBodyBE.Deleted = DbUtil.GetBoolean(dataRow["Deleted"]); }
                    if (!dataRow.IsNull("DeletedDate")) { documentBodyBE.DeletedDate = Convert.ToDateTime(dataRow["DeletedDate"].ToString()); } else { documentBodyBE.DeletedDate = new DateTime(1900, 1, 1); }
                    if (!dataRow.IsNull("Bar")) { documentBodyBE.Bar = Convert.ToInt32(dataRow["Bar"].ToString()); } else { documentBodyBE.Bar = 0; }
                    if (!dataRow.IsNull("DocumentTypeId")) { documentBodyBE.DocumentTypeId = Convert.ToInt32(dataRow["DocumentTypeId"].ToString()); } else { documentBodyBE.DocumentTypeId = 0; }
                    if (!dataRow.IsNull("IdShop")) { documentBodyBE.IdShop = Convert.ToInt32(dataRow["IdShop"].ToString()); } else { documentBodyBE.IdShop = 0; }
                    if (!dataRow.IsNull("ReasonsCancellation")) { documentBodyBE.ReasonsCancellation = Convert.ToInt32(dataRow["ReasonsCancellation"].ToString()); } else { documentBodyBE.ReasonsCancellation = 0; }
                    if (!dataRow.IsNull("Observation")) { documentBodyBE.Observation = dataRow["Observation"].ToString(); } else { documentBodyBE.Observation = ""; }
                    // IsOffer is matched on its text. "2" gives Automatic and "1" gives Manual.
                    // Anything else, such as "0", "3" or a null column, gives None.
                    if (!dataRow.IsNull("IsOffer"))
                    {
                        string IsOffer = dataRow["IsOffer"].ToString();
                                 if (IsOffer == "2"){             documentBodyBE.IsOffer = OfferMethod.Automatic;}
                        else if (IsOffer == "1") {             documentBodyBE.IsOffer = OfferMethod.Manual;}
                        else {                              documentBodyBE.IsOffer = OfferMethod.None;}
                    }else {documentBodyBE.IsOffer = OfferMethod.None;}
                    // From here on, most guards have no else branch, so a null column leaves the
                    // property unchanged from the newly created entity. SortKey itself cannot be
                    // null here because the query wraps it in ifnull.
                    if (!dataRow.IsNull("SortKey")) { documentBodyBE.SortKey = Convert.ToInt32(dataRow["SortKey"].ToString()); }
                    if (!dataRow.IsNull("HoldingTaxValue")) { documentBodyBE.HoldingTaxValue = StringUtils.StringToDecimal(dataRow["HoldingTaxValue"].ToString()); } else { documentBodyBE.HoldingTaxValue = documentBodyBE.HoldingTaxValue; }
                    if (!dataRow.IsNull("TotalHoldingTaxes")) { documentBodyBE.TotalHoldingTaxes = StringUtils.StringToDecimal(dataRow["TotalHoldingTaxes"].ToString()); }
                    // CurrencyId arrives as 1 when the stored column is null, because of the
                    // ifnull in the query, so this assignment always runs.
                    if (!dataRow.IsNull("CurrencyId")) { documentBodyBE.CurrencyId = Convert.ToInt32(dataRow["CurrencyId"].ToString()); }
                    if (!dataRow.IsNull("CurrencyRate")) { documentBodyBE.CurrencyRate = StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString()); }
                    if (!dataRow.IsNull("PaymentDivisionDiscount")) { documentBodyBE.PaymentDivisionDiscount = StringUtils.StringToDecimal(dataRow["PaymentDivisionDiscount"].ToString()); }
                    if (!dataRow.IsNull("ServiceTaxValue")) { documentBodyBE.ServiceTaxValue = StringUtils.StringToDecimal(dataRow["ServiceTaxValue"].ToString()); }
                    if (!dataRow.IsNull("ServiceTaxUserId")) { documentBodyBE.ServiceTaxUserId = Convert.ToInt32(dataRow["ServiceTaxUserId"].ToString()); }
                    // Guid columns need both checks: IsNull rejects DBNull, and IsNullOrEmpty
                    // rejects an empty string, which the Guid constructor would not accept.
                    // Non-empty text that is not in a Guid format still throws a FormatException,
                    // which the catch block logs and rethrows.
                    if (!dataRow.IsNull("DocumentGuid") && !string.IsNullOrEmpty(dataRow["DocumentGuid"].ToString())) { documentBodyBE.DocumentGuid = new Guid(dataRow["DocumentGuid"].ToString()); }
                    if (!dataRow.IsNull("Guid") && !string.IsNullOrEmpty(dataRow["Guid"].ToString())) { documentBodyBE.Guid = new Guid(dataRow["Guid"].ToString()); }
                    if (!dataRow.IsNull("ParentGuid") && !string.IsNullOrEmpty(dataRow["ParentGuid"].ToString())) { documentBodyBE.ParentGuid = new Guid(dataRow["ParentGuid"].ToString()); }
                    if (!dataRow.IsNull("NetPrice")) { documentBodyBE.NetPrice = StringUtils.StringToDecimal(dataRow["NetPrice"].ToString()); }
                    if (!dataRow.IsNull("OriginWarehouse")) { documentBodyBE.OriginWarehouse = Convert.ToInt32(dataRow["OriginWarehouse"].ToString()); }
                    if (!dataRow.IsNull("DestinationWarehouse")) { documentBodyBE.DestinationWarehouse = Convert.ToInt32(dataRow["DestinationWarehouse"].ToString()); }
                    if (!dataRow.IsNull("DiscountPercent1")) { documentBodyBE.DiscountPercent1 = StringUtils.StringToDecimal(dataRow["DiscountPercent1"].ToString()); }
                    if (!dataRow.IsNull("DiscountPercent2")) { documentBodyBE.DiscountPercent2 = StringUtils.StringToDecimal(dataRow["DiscountPercent2"].ToString()); }
                    if (!dataRow.IsNull("DiscountPercent3")) { documentBodyBE.DiscountPercent3 = StringUtils.StringToDecimal(dataRow["DiscountPercent3"].ToString()); }
                    if (!dataRow.IsNull("TotalNetAmount")) { documentBodyBE.TotalNetAmount = StringUtils.StringToDecimal(dataRow["TotalNetAmount"].ToString()); }
                    if (!dataRow.IsNull("TotalTaxAmount")) { documentBodyBE.TotalTaxAmount = StringUtils.StringToDecimal(dataRow["TotalTaxAmount"].ToString()); }
                    if (!dataRow.IsNull("TotalAmount")) { documentBodyBE.TotalAmount = StringUtils.StringToDecimal(dataRow["TotalAmount"].ToString()); }
                    // TaxPointDate has no 1900-01-01 fallback, unlike the date columns above, so a
                    // null column leaves the property unchanged.
                    if (!dataRow.IsNull("TaxPointDate")) { documentBodyBE.TaxPointDate = Convert.ToDateTime(dataRow["TaxPointDate"].ToString()); }
                    if (!dataRow.IsNull("Commission")) { documentBodyBE.Commission = StringUtils.StringToDecimal(dataRow["Commission"].ToString()); }
                    if (!dataRow.IsNull("StockFlow")) { documentBodyBE.StockFlow = Convert.ToInt32(dataRow["StockFlow"].ToString()); }
                    if (!dataRow.IsNull("StockBehavior")) { documentBodyBE.StockBehavior = Convert.ToInt32(dataRow["StockBehavior"].ToString()); }
                    if (!dataRow.IsNull("LastCostPrice")) { documentBodyBE.LastCostPrice = StringUtils.StringToDecimal(dataRow["LastCostPrice"].ToString()); }
                    if (!dataRow.IsNull("AverageCostPrice")) { documentBodyBE.AverageCostPrice = StringUtils.StringToDecimal(dataRow["AverageCostPrice"].ToString()); }
                    // The tax and measure columns from here to the end go back to setting an
                    // explicit 0 when the column is null.
                    if (!dataRow.IsNull("TaxAmount")) { documentBodyBE.TaxAmount = StringUtils.StringToDecimal(dataRow["TaxAmount"].ToString()); } else { documentBodyBE.TaxAmount = 0; }
                    if (!dataRow.IsNull("SecondTaxAmount")) { documentBodyBE.SecondTaxAmount = StringUtils.StringToDecimal(dataRow["SecondTaxAmount"].ToString()); } else { documentBodyBE.SecondTaxAmount = 0; }
                    if (!dataRow.IsNull("SecondTaxId")) { documentBodyBE.SecondTaxId = Convert.ToInt32(dataRow["SecondTaxId"].ToString()); } else { documentBodyBE.SecondTaxId = 0; }
                    if (!dataRow.IsNull("SecondTaxValue")) { documentBodyBE.SecondTaxValue = StringUtils.StringToDecimal(dataRow["SecondTaxValue"].ToString()); } else { documentBodyBE.SecondTaxValue = 0; }
                    if (!dataRow.IsNull("Measure1")) { documentBodyBE.Measure1 = StringUtils.StringToDecimal(dataRow["Measure1"].ToString()); } else { documentBodyBE.Measure1 = 0; }
                    if (!dataRow.IsNull("Measure2")) { documentBodyBE.Measure2 = StringUtils.StringToDecimal(dataRow["Measure2"].ToString()); } else { documentBodyBE.Measure2 = 0; }
                    if (!dataRow.IsNull("Measure3")) { documentBodyBE.Measure3 = StringUtils.StringToDecimal(dataRow["Measure3"].ToString()); } else { documentBodyBE.Measure3 = 0; }
                    
                    
                    // Only a fully mapped entity is returned; any conversion failure above skips
                    // this line and goes to the catch block.
                    return documentBodyBE;
                }
                // No matching row yields null rather than an empty entity, so callers must check
                // for null before using the result.
                return null;
            }
            catch (Exception ex)
            {
                // The exception is logged before it is thrown again, so a failure both reaches the
                // log and propagates to the caller.
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion
}
}
