/*
 * Loads the body lines of a document table into DocumentBodyBE objects, either every row or only
 * the rows for one SaleZoneAreaObjectId, ordered by Id. Each non-null column is copied onto the
 * matching property, and DBNull columns leave the property at its default. Each line is then
 * filled in from in-memory global dictionaries: attributes when the cached item has them, plus any
 * batch and serial numbers stored under the line's Guid. Any failure while reading or mapping is
 * logged, and the caller gets null instead of a partial list. The two-argument
 * GetAllTableDocuments forwards to its three-argument overload with false.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using System.Data;
using System.Globalization;
using RalnoRa.Utils;
using System.Data.OleDb;
using System.Drawing.Imaging;
using MySql.Data.MySqlClient;
using System.Linq;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
        /// <summary>
        /// Returns an empty list when the query yields a null table or no rows, and null when any
        /// step throws, so callers must tell these two results apart. The dataTable text is placed
        /// straight into the SQL as the table name.
        /// </summary>
        public List<DocumentBodyBE> GetAllDocumentBody(string dataTable, int boardNumber)
		{
			try
			{
				DataTable dt;
                // A boardNumber of 0 reads the whole table; any other value filters on it, e.g. 7
                // gives "where SaleZoneAreaObjectId = 7". Both queries sort by Id, so lines come
                // back in ascending Id order.
                if (boardNumber == 0) dt = Db.CurrentDatabase.GetDataTable("select * from " + dataTable + " order by Id;");
                else dt = Db.CurrentDatabase.GetDataTable("select * from " + dataTable + " where SaleZoneAreaObjectId = " + boardNumber.ToString() + " order by Id;");

				var l = new List<DocumentBodyBE>();
				// A null DataTable skips the loop and returns the empty list created above.
				if (dt != null) 
				{
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						DocumentBodyBE d = new DocumentBodyBE();
						DataRow dr = dt.Rows[i];
						// Id is read without a null check, so a DBNull Id makes Convert.ToInt32
						// throw, and the whole call returns null through the catch.
						d.Id = Convert.ToInt32(dr["Id"]);
						// Each optional column follows the same pattern: it is skipped when
						// DBNull, otherwise its text form is parsed. A value that does not parse
						// throws and fails the entire list, not just this row.
						if (!dr.IsNull("Session")) d.Session = Convert.ToInt32(dr["Session"].ToString());
						if (!dr.IsNull("Shift")) d.Shift = Convert.ToInt32(dr["Shift"].ToString());
						if (!dr.IsNull("SaleZoneAreaObjectId")) d.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
						if (!dr.IsNull("SerieId")) d.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
						if (!dr.IsNull("Number")) d.Number = Convert.ToInt32(dr["Number"].ToString());
						// Dates go through ToString and back through Convert.ToDateTime, so the
						// text must parse under the current culture.
						if (!dr.IsNull("SessionDate")) d.SessionDate = Convert.ToDateTime(dr["SessionDate"].ToString());
						if (!dr.IsNull("CreationUserId")) d.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
						if (!dr.IsNull("CloseUserId")) d.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
						if (!dr.IsNull("SortNumber")) d.SortNumber = Convert.ToInt32(dr["SortNumber"].ToString());
						if (!dr.IsNull("SortLevel")) d.SortLevel = Convert.ToInt32(dr["SortLevel"].ToString());
						if (!dr.IsNull("EntityKeyId")) d.EntityKeyId = dr["EntityKeyId"].ToString();
						if (!dr.IsNull("ItemKeyId")) d.ItemKeyId = dr["ItemKeyId"].ToString();
						if (!dr.IsNull("ItemGroupId")) d.ItemGroupId = Convert.ToInt32(dr["ItemGroupId"].ToString());
						if (!dr.IsNull("ItemDescription")) d.ItemDescription = dr["ItemDescription"].ToString();
						if (!dr.IsNull("ItemType")) d.ItemType = Convert.ToInt32(dr["ItemType"].ToString());
                        // Decimal columns are converted from their string form by
                        // StringUtils.StringToDecimal rather than by Convert.
                        if (!dr.IsNull("Quantity")) d.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString());
                        if (!dr.IsNull("RetailPrice")) d.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());
						if (!dr.IsNull("TaxId")) d.TaxId = Convert.ToInt32(dr["TaxId"].ToString());
                        if (!dr.IsNull("TaxValue")) d.TaxValue = StringUtils.StringToDecimal(dr["TaxValue"].ToString());
						if (!dr.IsNull("Discount")) d.Discount = dr["Discount"].ToString();
                        if (!dr.IsNull("DiscountValue")) d.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
                        if (!dr.IsNull("TotalIncome")) d.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());
                        if (!dr.IsNull("TotalTaxes")) d.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());
                        if (!dr.IsNull("TotalDiscounts")) d.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString());
                        if (!dr.IsNull("Total")) d.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
						if (!dr.IsNull("PaymentType")) d.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
						// Deleted is handed to DbUtil.GetBoolean as the raw column value, not as a
						// string.
						if (!dr.IsNull("Deleted")) d.Deleted = DbUtil.GetBoolean(dr["Deleted"]);
						if (!dr.IsNull("OrderNumber")) d.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString());
						if (!dr.IsNull("CreationDate")) d.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
						// The CloseDate column fills the ClosedDate property; the names differ.
						if (!dr.IsNull("CloseDate")) d.ClosedDate = Convert.ToDateTime(dr["CloseDate"].ToString());
						if (!dr.IsNull("DeletedDate")) d.DeletedDate = Convert.ToDateTime(dr["DeletedDate"].ToString());
						if (!dr.IsNull("Terminal")) d.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
						if (!dr.IsNull("NumDocCX")) d.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
						if (!dr.IsNull("Bar")) d.Bar = Convert.ToInt32(dr["Bar"].ToString());
						if (!dr.IsNull("DocumentTypeId")) d.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
						if (!dr.IsNull("IdShop")) d.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
						if (!dr.IsNull("ReasonsCancellation")) d.ReasonsCancellation = Convert.ToInt32(dr["ReasonsCancellation"].ToString());
						if (!dr.IsNull("Observation")) d.Observation = dr["Observation"].ToString();
						// IsOffer is matched on its text: "2" gives Automatic, "1" gives Manual,
						// and any other non-null value, such as "0", gives None. A DBNull value
						// leaves the property's default.
						if (!dr.IsNull("IsOffer"))
						{
							string tmpOffer = dr["IsOffer"].ToString();
							if (tmpOffer == "2") d.IsOffer = OfferMethod.Automatic;
							else if (tmpOffer == "1") d.IsOffer = OfferMethod.Manual;
							else d.IsOffer = OfferMethod.None;
						}
						if (!dr.IsNull("SortKey")) d.SortKey = Convert.ToInt32(dr["SortKey"].ToString());
                        if (!dr.IsNull("HoldingTaxValue")) d.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                        if (!dr.IsNull("TotalHoldingTaxes")) d.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
						if (!dr.IsNull("CurrencyId")) d.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                        if (!dr.IsNull("CurrencyRate")) d.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                        if (!dr.IsNull("PaymentDivisionDiscount")) d.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());
                        if (!dr.IsNull("ServiceTaxValue")) d.ServiceTaxValue = StringUtils.StringToDecimal(dr["ServiceTaxValue"].ToString());
						if (!dr.IsNull("ServiceTaxUserId")) d.ServiceTaxUserId = Convert.ToInt32(dr["ServiceTaxUserId"].ToString());
						// Guid columns are skipped when null or empty. A non-empty value that is
						// not in a valid Guid format makes the Guid constructor throw, which fails
						// the whole call.
						if (!dr.IsNull("DocumentGuid") && !string.IsNullOrEmpty(dr["DocumentGuid"].ToString())) d.DocumentGuid = new Guid(dr["DocumentGuid"].ToString());
						if (!dr.IsNull("Guid") && !string.IsNullOrEmpty(dr["Guid"].ToString())) d.Guid = new Guid(dr["Guid"].ToString());
						if (!dr.IsNull("ParentGuid") && !string.IsNullOrEmpty(dr["ParentGuid"].ToString())) d.ParentGuid = new Guid(dr["ParentGuid"].ToString());
                        if (!dr.IsNull("NetPrice")) d.NetPrice = StringUtils.StringToDecimal(dr["NetPrice"].ToString());
						if (!dr.IsNull("OriginWarehouse")) d.OriginWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString());
						if (!dr.IsNull("DestinationWarehouse")) d.DestinationWarehouse= Convert.ToInt32(dr["DestinationWarehouse"].ToString());
                        if (!dr.IsNull("DiscountPercent1")) d.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());
                        if (!dr.IsNull("DiscountPercent2")) d.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());
                        if (!dr.IsNull("DiscountPercent3")) d.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());
                        if (!dr.IsNull("TotalNetAmount")) d.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
                        if (!dr.IsNull("TotalTaxAmount")) d.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
                        if (!dr.IsNull("TotalAmount")) d.TotalAmount = StringUtils.StringToDecimal(dr["TotalAmount"].ToString());
						if (!dr.IsNull("TaxPointDate")) d.TaxPointDate = Convert.ToDateTime(dr["TaxPointDate"].ToString());
                        if (!dr.IsNull("Commission")) d.Commission = StringUtils.StringToDecimal(dr["Commission"].ToString());
						if (!dr.IsNull("StockFlow")) d.StockFlow = Convert.ToInt32(dr["StockFlow"].ToString());
						if (!dr.IsNull("StockBehavior")) d.StockBehavior = Convert.ToInt32(dr["StockBehavior"].ToString());
						if (!dr.IsNull("LastCostPrice"))  d.LastCostPrice = StringUtils.StringToDecimal(dr["LastCostPrice"].ToString());
						if (!dr.IsNull("AverageCostPrice"))  d.AverageCostPrice = StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString());
                        if (!dr.IsNull("TaxAmount")) d.TaxAmount = StringUtils.StringToDecimal(dr["TaxAmount"].ToString());
                        if (!dr.IsNull("SecondTaxAmount")) d.SecondTaxAmount = StringUtils.StringToDecimal(dr["SecondTaxAmount"].ToString());
						if (!dr.IsNull("SecondTaxId")) d.SecondTaxId = Convert.ToInt32(dr["SecondTaxId"].ToString());
                        if (!dr.IsNull("SecondTaxValue")) d.SecondTaxValue = StringUtils.StringToDecimal(dr["SecondTaxValue"].ToString());
                        if (!dr.IsNull("Measure1")) d.Measure1 = StringUtils.StringToDecimal(dr["Measure1"].ToString());
                        if (!dr.IsNull("Measure2")) d.Measure2 = StringUtils.StringToDecimal(dr["Measure2"].ToString());
                        if (!dr.IsNull("Measure3")) d.Measure3 = StringUtils.StringToDecimal(dr["Measure3"].ToString());

						ItemBE item = null;
						List<ItemAttributeElement> Attributes;
						// Attributes are looked up only when ItemKeyId is found in the global item
						// cache and that item's AttributeInfo reports HasAttributes.
						if (GlobalVars.GlobalDictionaryItems.TryGetValue(d.ItemKeyId, out item))
						{
							if (item.AttributeInfo.HasAttributes)
							{
								// Attributes are fetched by the line's Guid, not by the item key.
								// AttributesInfo is created only when at least one attribute comes
								// back, so lines without attributes keep AttributesInfo unset.
								Attributes = new SalesDocumentProvider().GetDetailAttributes(d.Guid);
								if (Attributes != null && Attributes.Count > 0)
								{
									d.AttributesInfo = new ItemDocAttributeInfo();
									d.AttributesInfo.Attributes = new SalesDocumentProvider().GetDetailAttributes(d.Guid);
								}
							}
						}

						ItemBatch loteElement = null;
						// Batch data comes from a preloaded global dictionary keyed by the line
						// Guid, so no query runs here; a line with no entry keeps its default
						// ItemBatch.
						if (GlobalVars.GlobalDictionaryItemBatchs.TryGetValue(d.Guid, out loteElement))
							d.ItemBatch = loteElement;

						List<ItemSerialNumber> seriesElement = null;
						// Serial numbers are found the same way, by line Guid, and the list from
						// the dictionary is assigned directly to ListItemSerialNumber.
						if (GlobalVars.GlobalDictionaryItemSerialNumbers.TryGetValue(d.Guid, out seriesElement))
							d.ListItemSerialNumber = seriesElement;

						l.Add(d);
					}
						
					return l;

				} return l;
			}
			catch (Exception ex)
			{
				// The exception is logged, and null replaces any lines already mapped.
				Log.Write(ex);
				return null;
			}
		}

        /// <summary>
        /// Passes false as the third argument of the three-argument overload, which does the actual
        /// work.
        /// </summary>
        public List<DocumentBodyBE> GetAllTableDocuments(string dataTable, int table)
        {
            return GetAllTableDocuments(dataTable, table, false);
        }
	}
}
