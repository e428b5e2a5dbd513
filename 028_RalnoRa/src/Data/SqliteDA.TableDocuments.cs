/*
 * Loads every line row of the working table document held in the table whose name the caller
 * passes, and turns each row into a DocumentBodyBE. The SQL text is a template: placeholders for
 * the sale-zone filter, the complement filter and the sort order are replaced before the query
 * runs through Db.CurrentDatabase.GetDataTable. Each column is copied to the entity only when it
 * is not null, and each value is converted through its string form. Any failure is logged and the
 * method returns null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Utils;
using System.Security.Cryptography;

namespace RalnoRa.Data
{
	public partial class SqliteDA	{

		//--------------------------------------------------------------------------------------------
		// Métodos para Mesas em funcionamento
		//--------------------------------------------------------------------------------------------
		public List<Entities.DocumentBodyBE> GetAllTableDocuments(string dataTable, int table, bool withoutComplements)
		{
			// Everything below is inside one try block, so a bad value in any single row loses the
			// whole result. Callers get null on error, but an empty list when the query finds no
			// rows.
			try
			{
				// The name in dataTable is joined straight into the FROM clause. The LEFT JOINs
				// keep line rows that have no matching group, item or unit. PrintItemOrder keeps a
				// positive or null DocumentsPrintingOrder as it is and maps zero or negative
				// values to 999999999 (0 becomes 999999999, 3 stays 3). The ifnull calls make
				// SortKey default to 0, CurrencyId default to 1 and both unit columns default to
				// empty text. WHERE 1=1 lets each placeholder add an AND clause or nothing at all.
				string sql = @"SELECT tmpDocTable.Id,
tmpDocTable.Session,
tmpDocTable.Shift,
tmpDocTable.SaleZoneAreaObjectId,  		
tmpDocTable.DocumentTypeId,
tmpDocTable.SerieId,
tmpDocTable.Terminal,
tmpDocTable.NumDocCX,
tmpDocTable.Number,
tmpDocTable.OrderNumber,
tmpDocTable.SessionDate,
tmpDocTable.CreationUserId,
tmpDocTable.CreationDate,
tmpDocTable.CloseUserId,
tmpDocTable.CloseDate,
tmpDocTable.SortNumber,
tmpDocTable.SortLevel,
tmpDocTable.EntityKeyId,
tmpDocTable.ItemKeyId,
tmpDocTable.ItemGroupId,
tmpDocTable.ItemDescription,
tmpDocTable.ItemType,
tmpDocTable.Quantity,
tmpDocTable.RetailPrice,
tmpDocTable.TaxId,
tmpDocTable.TaxValue,
tmpDocTable.Discount,
tmpDocTable.DiscountValue,
tmpDocTable.TotalIncome,
tmpDocTable.TotalTaxes,
tmpDocTable.TotalDiscounts,
tmpDocTable.Total,
tmpDocTable.PaymentType,
tmpDocTable.Deleted,
tmpDocTable.DeletedDate,
tmpDocTable.Bar, 		
tmpDocTable.IdShop, 		
tmpDocTable.ReasonsCancellation, 		
tmpDocTable.Observation,
tmpDocTable.IsOffer, 		
case when IGroups.DocumentsPrintingOrder > 0 or  IGroups.DocumentsPrintingOrder is null 		
				then  IGroups.DocumentsPrintingOrder 		
				else 999999999 end AS PrintItemOrder,
ifnull(tmpDocTable.SortKey,0) as SortKey,
tmpDocTable.HoldingTaxValue,
tmpDocTable.TotalHoldingTaxes,
ifnull(tmpDocTable.CurrencyId, 1) as CurrencyId,
tmpDocTable.CurrencyRate,
ifnull(XConfigItemsUnits.Description,'') as ItemUnitDescription,
ifnull(XConfigItemsUnits.ShortName,'') as ItemUnit,   
tmpDocTable.PaymentDivisionDiscount as PaymentDivisionDiscount,
tmpDocTable.ServiceTaxValue as ServiceTaxValue,
tmpDocTable.ServiceTaxUserId as ServiceTaxUserId,
tmpDocTable.DocumentGuid as DocumentGuid,
tmpDocTable.Guid as Guid,
tmpDocTable.ParentGuid as ParentGuid,
tmpDocTable.NetPrice as NetPrice,
tmpDocTable.OriginWarehouse as OriginWarehouse,
tmpDocTable.DestinationWarehouse as DestinationWarehouse,
tmpDocTable.DiscountPercent1 as DiscountPercent1,
tmpDocTable.DiscountPercent2 as DiscountPercent2,
tmpDocTable.DiscountPercent3 as DiscountPercent3,
tmpDocTable.TotalNetAmount as TotalNetAmount,
tmpDocTable.TotalTaxAmount as TotalTaxAmount,
tmpDocTable.TotalAmount as TotalAmount,
tmpDocTable.TaxPointDate as TaxPointDate,
tmpDocTable.HeaderDiscountAmount as HeaderDiscountAmount,
tmpDocTable.Commission as Commission,
tmpDocTable.StockFlow as StockFlow,
tmpDocTable.StockBehavior as StockBehavior,
tmpDocTable.LastCostPrice as LastCostPrice,
tmpDocTable.AverageCostPrice as AverageCostPrice,
tmpDocTable.TaxAmount,
tmpDocTable.SecondTaxAmount,
tmpDocTable.SecondTaxId,
tmpDocTable.SecondTaxValue,
tmpDocTable.Measure1,
tmpDocTable.Measure2,
tmpDocTable.Measure3  
FROM " + dataTable + @" AS tmpDocTable 
LEFT JOIN ItemsGroups AS IGroups
ON tmpDocTable.ItemGroupId = IGroups.Id
LEFT JOIN Items on
tmpDocTable.ItemKeyId = Items.KeyId
LEFT JOIN XConfigItemsUnits on
Items.UnitOfSale = XConfigItemsUnits.Id
WHERE 1=1 <<SALEZONEAREAOBJECT>>
				<<COMPLEMENTS>> ORDER BY <<SORTMODE>>; ";
			
				// A positive table number limits the rows to that SaleZoneAreaObjectId. Zero or a
				// negative number removes the placeholder, so rows for every table in dataTable
				// are returned.
				if (table > 0)
				{
					sql = sql.Replace("<<SALEZONEAREAOBJECT>>", " AND SaleZoneAreaObjectId = " + table);
				}
				else
				{
					sql = sql.Replace("<<SALEZONEAREAOBJECT>>", "");

				}
				// When withoutComplements is true, rows whose ItemType is 3 are left out; when
				// false, every item type is kept.
				sql = sql.Replace("<<COMPLEMENTS>>", (withoutComplements == false) ? "" : "AND tmpDocTable.ItemType <> 3");
			
				// Both sort modes first order by the group's OrdersPrintingOrder, not by the
				// PrintItemOrder computed above. Rows with no group, or a null order, get 999999
				// and sort after the ordered groups. Mode 0 then sorts by item description; any
				// other mode sorts by the row Id.
				if(IniFile.TerminalConfiguration.DocumentSortMode == 0){
					sql = sql.Replace ("<<SORTMODE>>", "ifnull(IGroups.OrdersPrintingOrder,999999), tmpDocTable.ItemDescription");
				}
				else{
					sql = sql.Replace ("<<SORTMODE>>", "ifnull(IGroups.OrdersPrintingOrder,999999), tmpDocTable.Id ");
				}
				
				// The rows come back in the SQL ORDER BY sequence, and the loop below keeps that
				// order in the list.
				DataTable dt = Db.CurrentDatabase.GetDataTable(sql);
				List<Entities.DocumentBodyBE> lista = new List<RalnoRa.Entities.DocumentBodyBE>();
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					Entities.DocumentBodyBE doc = new RalnoRa.Entities.DocumentBodyBE();
					DataRow dr = dt.Rows[i];

					// Null columns are skipped, so the matching property keeps whatever value the
					// new DocumentBodyBE started with. Integer columns go through Convert.ToInt32
					// on their text and throw if that text is not a whole number.
					if (!dr.IsNull("Id")) { doc.Id = Convert.ToInt32(dr["Id"].ToString()); }
					if (!dr.IsNull("Session")) { doc.Session = Convert.ToInt32(dr["Session"].ToString()); }
					if (!dr.IsNull("Shift")) { doc.Shift = Convert.ToInt32(dr["Shift"].ToString()); }
					if (!dr.IsNull("SaleZoneAreaObjectId")) { doc.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString()); }
					if (!dr.IsNull("DocumentTypeId")) { doc.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString()); }
					if (!dr.IsNull("SerieId")) { doc.SerieId = Convert.ToInt32(dr["SerieId"].ToString()); }
					if (!dr.IsNull("Number")) { doc.Number = Convert.ToInt32(dr["Number"].ToString()); }
					if (!dr.IsNull("SessionDate")) { doc.SessionDate = Convert.ToDateTime(dr["SessionDate"].ToString()); }
					if (!dr.IsNull("CreationUserId")) { doc.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString()); }
					if (!dr.IsNull("CloseUserId")) { doc.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString()); }
					if (!dr.IsNull("SortNumber")) { doc.SortNumber = Convert.ToInt32(dr["SortNumber"].ToString()); }
					if (!dr.IsNull("SortLevel")) { doc.SortLevel = Convert.ToInt32(dr["SortLevel"].ToString()); }
					if (!dr.IsNull("EntityKeyId")) { doc.EntityKeyId = (dr["EntityKeyId"].ToString()); }
					if (!dr.IsNull("ItemKeyId")) { doc.ItemKeyId = (dr["ItemKeyId"].ToString()); }
					if (!dr.IsNull("ItemGroupId")) { doc.ItemGroupId = Convert.ToInt32(dr["ItemGroupId"].ToString()); }
					if (!dr.IsNull("ItemDescription")) { doc.ItemDescription = (dr["ItemDescription"].ToString()); }
					if (!dr.IsNull("ItemType")) { doc.ItemType = Convert.ToInt32(dr["ItemType"].ToString()); }
					// Decimal-valued columns such as quantities, prices and totals are parsed by
					// StringUtils.StringToDecimal rather than Convert.
					if (!dr.IsNull("Quantity")) { doc.Quantity = StringUtils.StringToDecimal(dr["Quantity"].ToString()); }
					if (!dr.IsNull("RetailPrice")) { doc.RetailPrice = StringUtils.StringToDecimal(dr["RetailPrice"].ToString()); }
					if (!dr.IsNull("TaxId")) { doc.TaxId = Convert.ToInt32(dr["TaxId"].ToString()); }
					if (!dr.IsNull("TaxValue")) { doc.TaxValue = StringUtils.StringToDecimal(dr["TaxValue"].ToString()); }
					if (!dr.IsNull("Discount")) { doc.Discount = (dr["Discount"].ToString()); }
					if (!dr.IsNull("DiscountValue")) { doc.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString()); }
					if (!dr.IsNull("TotalIncome")) { doc.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString()); }
					if (!dr.IsNull("TotalTaxes")) { doc.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString()); }
					if (!dr.IsNull("TotalDiscounts")) { doc.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString()); }
					if (!dr.IsNull("Total")) { doc.Total = StringUtils.StringToDecimal(dr["Total"].ToString()); }
					if (!dr.IsNull("PaymentType")) { doc.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString()); }
					// Convert.ToBoolean on a string accepts only "True" or "False", ignoring case.
					// Any other stored text, such as "1", throws FormatException, which sends the
					// method to the catch block.
					if (!dr.IsNull("Deleted")) { doc.Deleted = Convert.ToBoolean(dr["Deleted"].ToString()); }
					if (!dr.IsNull("OrderNumber")) { doc.OrderNumber = Convert.ToInt32(dr["OrderNumber"].ToString()); }
					if (!dr.IsNull("CreationDate")) { doc.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString()); }
					// The CloseDate column is stored on the ClosedDate property.
					if (!dr.IsNull("CloseDate")) { doc.ClosedDate = Convert.ToDateTime(dr["CloseDate"].ToString()); }
					if (!dr.IsNull("DeletedDate")) { doc.DeletedDate = Convert.ToDateTime(dr["DeletedDate"].ToString()); }
					if (!dr.IsNull("Terminal")) { doc.Terminal = Convert.ToInt32(dr["Terminal"].ToString()); }
					if (!dr.IsNull("NumDocCX")) { doc.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString()); }
					if (!dr.IsNull("Bar")) { doc.Bar = Convert.ToInt32(dr["Bar"].ToString()); }
					if (!dr.IsNull("IdShop")) { doc.IdShop = Convert.ToInt32(dr["IdShop"].ToString()); }
					if (!dr.IsNull("ReasonsCancellation")) { doc.ReasonsCancellation = Convert.ToInt32(dr["ReasonsCancellation"].ToString()); }
					if (!dr.IsNull("Observation")) { doc.Observation = (dr["Observation"].ToString()); }

					// IsOffer text "2" maps to Automatic, "1" maps to Manual, and any other
					// non-null value, such as "0", maps to None. A null IsOffer leaves the
					// property untouched.
					if (!dr.IsNull("IsOffer")) {
						string isOffer = dr["IsOffer"].ToString();
						if (isOffer == "2"){
							doc.IsOffer = OfferMethod.Automatic;
						}
						else if (isOffer == "1"){
							doc.IsOffer = OfferMethod.Manual;
						}
						else {
							doc.IsOffer = OfferMethod.None;
						}
					}
					// Because of ifnull in the query, SortKey is never null here and falls back to
					// 0.
					if (!dr.IsNull("SortKey")) { doc.SortKey = Convert.ToInt32(dr["SortKey"].ToString()); }
					if (!dr.IsNull("HoldingTaxValue")) { doc.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString()); }
					if (!dr.IsNull("TotalHoldingTaxes")) { doc.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString()); }
					// Because of ifnull in the query, CurrencyId is never null here and falls back
					// to 1. CurrencyRate has no such default and may be skipped.
					if (!dr.IsNull("CurrencyId")) { doc.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString()); }
					if (!dr.IsNull("CurrencyRate")) { doc.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString()); }
					// The unit columns are read into the Holder properties and, because of ifnull,
					// are at least empty strings.
					if (!dr.IsNull("ItemUnitDescription")) { doc.ItemUnitDescriptionHolder = (dr["ItemUnitDescription"].ToString()); }
					if (!dr.IsNull("ItemUnit")) { doc.ItemUnitHolder = (dr["ItemUnit"].ToString()); }
					if (!dr.IsNull("PaymentDivisionDiscount")) { doc.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString()); }
					if (!dr.IsNull("ServiceTaxValue")) { doc.ServiceTaxValue = StringUtils.StringToDecimal(dr["ServiceTaxValue"].ToString()); }
					if (!dr.IsNull("ServiceTaxUserId")) { doc.ServiceTaxUserId = Convert.ToInt32(dr["ServiceTaxUserId"].ToString()); }
					// For the three Guid columns, both null and empty text are skipped. Any other
					// text is passed to the System.Guid constructor, which throws FormatException
					// on malformed input and ends the whole read.
					if (!dr.IsNull("DocumentGuid") && !String.IsNullOrEmpty(dr["DocumentGuid"].ToString())) { doc.DocumentGuid = new System.Guid(dr["DocumentGuid"].ToString()); }
					if (!dr.IsNull("Guid") && !String.IsNullOrEmpty(dr["Guid"].ToString())) { doc.Guid = new System.Guid(dr["Guid"].ToString()); }
					if (!dr.IsNull("ParentGuid") && !String.IsNullOrEmpty(dr["ParentGuid"].ToString())) { doc.ParentGuid = new System.Guid(dr["ParentGuid"].ToString()); }
					if (!dr.IsNull("NetPrice")) { doc.NetPrice = StringUtils.StringToDecimal(dr["NetPrice"].ToString()); }
					if (!dr.IsNull("OriginWarehouse")) { doc.OriginWarehouse = Convert.ToInt32(dr["OriginWarehouse"].ToString()); }
					if (!dr.IsNull("DestinationWarehouse")) { doc.DestinationWarehouse = Convert.ToInt32(dr["DestinationWarehouse"].ToString()); }
					if (!dr.IsNull("DiscountPercent1")) { doc.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString()); }
					if (!dr.IsNull("DiscountPercent2")) { doc.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString()); }
					if (!dr.IsNull("DiscountPercent3")) { doc.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString()); }
					if (!dr.IsNull("TotalNetAmount")) { doc.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString()); }
					if (!dr.IsNull("TotalTaxAmount")) { doc.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString()); }
					if (!dr.IsNull("TotalAmount")) { doc.TotalAmount = StringUtils.StringToDecimal(dr["TotalAmount"].ToString()); }
					// TaxPointDate is the only date given an explicit fallback: a null value
					// becomes 1 January 1900, while other null dates keep the entity's initial
					// value.
					if (!dr.IsNull("TaxPointDate")){ doc.TaxPointDate =  Convert.ToDateTime(dr["TaxPointDate"].ToString());}
					else { doc.TaxPointDate = new DateTime(1900, 1, 1);}
					if (!dr.IsNull("HeaderDiscountAmount")) { doc.HeaderDiscountAmount = StringUtils.StringToDecimal(dr["HeaderDiscountAmount"].ToString()); }
					if (!dr.IsNull("Commission")) { doc.Commission = StringUtils.StringToDecimal(dr["Commission"].ToString()); }
					if (!dr.IsNull("StockFlow")) { doc.StockFlow = Convert.ToInt32(dr["StockFlow"].ToString()); }
					if (!dr.IsNull("StockBehavior")) { doc.StockBehavior = Convert.ToInt32(dr["StockBehavior"].ToString()); }
					if (!dr.IsNull("LastCostPrice")) { doc.LastCostPrice = StringUtils.StringToDecimal(dr["LastCostPrice"].ToString()); }
					if (!dr.IsNull("AverageCostPrice")) { doc.AverageCostPrice = StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString()); }
					if (!dr.IsNull("TaxAmount")) { doc.TaxAmount = StringUtils.StringToDecimal(dr["TaxAmount"].ToString()); }
					if (!dr.IsNull("SecondTaxAmount")) { doc.SecondTaxAmount = StringUtils.StringToDecimal(dr["SecondTaxAmount"].ToString()); }
					if (!dr.IsNull("SecondTaxId")) { doc.SecondTaxId = Convert.ToInt32(dr["SecondTaxId"].ToString()); }
					if (!dr.IsNull("SecondTaxValue")) { doc.SecondTaxValue = StringUtils.StringToDecimal(dr["SecondTaxValue"].ToString()); }
					if (!dr.IsNull("Measure1")) { doc.Measure1 = StringUtils.StringToDecimal(dr["Measure1"].ToString()); }
					if (!dr.IsNull("Measure2")) { doc.Measure2 = StringUtils.StringToDecimal(dr["Measure2"].ToString()); }
					if (!dr.IsNull("Measure3")) { doc.Measure3 = StringUtils.StringToDecimal(dr["Measure3"].ToString()); }
					
					

					// Each row is added in turn, so the list order matches the query's ORDER BY.
					lista.Add(doc);
				}
				// When the query finds no rows, this returns an empty list, not null.
				return lista;
			}
			catch (Exception ex)
			{
				// The exception is written to the log, and null is the only signal to the caller
				// that the read failed.
				Log.Write(ex);
				return null;
			}
		}
  }
}
