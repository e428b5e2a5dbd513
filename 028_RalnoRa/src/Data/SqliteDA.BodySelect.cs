/*
 * Reads a single document body row from a SQLite table whose name the caller supplies and maps it
 * onto a DocumentBodyBE. The caller picks the row either by numeric Id or, when a filter entity is
 * given, by matching five item and sale fields against that filter. The SQL is built from a fixed
 * column list plus a <<WHERE>> placeholder, which is replaced by the chosen condition before
 * GetDataRow runs it. Each non-null column is then copied onto the entity, with a few fixed
 * defaults for missing values. Any exception is logged and then thrown again to the caller.
 */
namespace RalnoRa.Data
{
	using System;
	using System.Data;
	using Mono.Data.Sqlite;
	using RalnoRa.Entities;
	using RalnoRa.Utils;
	/// <summary>
	/// This class is the DataAcces for the SQLite DBMS.
	/// </summary>
	public partial class SqliteDA
	{
		/// <summary>
		/// This method is used to execute a select on DocumentBody table in RalnoRa DataBase.
		/// </summary>
		/// <param name="documentBodyId">The document body id.</param>
		/// <returns>Data .</returns>
		public DocumentBodyBE DocumentBodySelect(int documentBodyId, string dataTable, DocumentBodyBE bodyFilter)
		{
			DocumentBodyBE tEntity;
            DataRow tDataRow;
            SqliteParameter[] parms;
			// The array length has to match the number of slots filled below: five for the filter
			// condition, one for the Id condition. With any other length, GetDataRow would receive
			// null entries or the query would be missing parameters.
			if (bodyFilter != null)
				parms = new SqliteParameter[5];
			else
				parms = new SqliteParameter[1];	
		
			// The column list is fixed, so every name read from the row below is guaranteed to
			// exist. The ifnull wrappers give SortKey, HoldingTaxValue, TotalHoldingTaxes and
			// Commission a value of 0 and CurrencyId a value of 1 inside SQL, so those columns
			// never come back as DBNull.
			var sql = "Select         Id, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId," +
				"CreationDate, CloseUserId, CloseDate    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, HeaderDiscountAmount, Total, PaymentType    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation, Observation, IsOffer, ifnull(SortKey,0) as SortKey     , ifnull(HoldingTaxValue,0) as HoldingTaxValue, ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes, ifnull(CurrencyId, 1) as CurrencyId, CurrencyRate    , PaymentDivisionDiscount, ServiceTaxValue, ServiceTaxUserId     , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate     , ifnull(Commission,0) as Commission     , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3";
			
			// The table name is wrapped in double quotes, and any embedded quote is doubled. For
			// example, My"Table becomes From "My""Table". A null dataTable is treated as empty.
			// The <<WHERE>> marker is left in place so that exactly one of the two branches below
			// can fill it.
			sql = sql + "     From \"" + (dataTable ?? string.Empty).Replace("\"", "\"\"") + "\"        <<WHERE>> ;";
			try
			{				
				if (bodyFilter == null)
				{
					// In Id mode, only @p_id is bound, and the bodyFilter fields are ignored.
					sql = sql.Replace("<<WHERE>>", "    Where Id = @p_id");

					parms[0] = new SqliteParameter("@p_id", DbType.Int32);
					parms[0].Value = documentBodyId;
				}
				else
				{
					// In filter mode, documentBodyId is ignored. A row matches only when all five
					// columns equal the filter's values, so a filter field that differs from the
					// stored text or number finds no row.
					var sWhere = " where ItemKeyId = @p_itemKeyId and ItemDescription = @p_itemDescription and RetailPrice = @p_retailPrice and Discount = @p_discount and SaleZoneAreaObjectId = @p_saleZoneAreaObjectId";

					parms[0] = new SqliteParameter("@p_itemKeyId", DbType.String);
					parms[0].Value = bodyFilter.ItemKeyId;

					parms[1] = new SqliteParameter("@p_itemDescription", DbType.String);
					parms[1].Value = bodyFilter.ItemDescription;

					// The price is bound as a decimal. The SQL equality comparison therefore
					// relies on SQLite's numeric comparison against the stored RetailPrice.
					parms[2] = new SqliteParameter("@p_retailPrice", DbType.Decimal);
					parms[2].Value = bodyFilter.RetailPrice;

					// Discount is bound as a string because the entity keeps it as text, as the
					// mapping further down shows.
					parms[3] = new SqliteParameter("@p_discount", DbType.String);
					parms[3].Value = bodyFilter.Discount;

					parms[4] = new SqliteParameter("@p_saleZoneAreaObjectId", DbType.Int32);
					parms[4].Value = bodyFilter.SaleZoneAreaObjectId;

					sql = sql.Replace("<<WHERE>>", sWhere);

				}

				// GetDataRow receives the completed SQL and the parameter array. Only its result
				// is used here: a DataRow, or null when nothing was returned.
				tDataRow = this.GetDataRow(sql, parms);

				// When no row is found, the method returns null rather than an empty entity, so
				// callers must check for null.
				if (tDataRow != null)
				{
					// Every column follows the same pattern. The value is skipped when it is
					// DBNull, which leaves the entity's default in place. Otherwise it is turned
					// into text and parsed, so Convert.ToInt32 fails on text that is not a whole
					// number, such as "2.5".
					tEntity = new DocumentBodyBE();
					if (!tDataRow.IsNull("Id"))
						tEntity.Id = Convert.ToInt32(tDataRow["Id"].ToString());

					if (!tDataRow.IsNull("Session"))
						tEntity.Session = Convert.ToInt32(tDataRow["Session"].ToString());
					
					if (!tDataRow.IsNull("Shift"))
						tEntity.Shift = Convert.ToInt32(tDataRow["Shift"].ToString());

                    if (!tDataRow.IsNull("SaleZoneAreaObjectId"))
                        tEntity.SaleZoneAreaObjectId = Convert.ToInt32(tDataRow["SaleZoneAreaObjectId"].ToString());
					
					if (!tDataRow.IsNull("SerieId"))
						tEntity.SerieId = Convert.ToInt32(tDataRow["SerieId"].ToString());
					
					if (!tDataRow.IsNull("Number"))
						tEntity.Number = Convert.ToInt32(tDataRow["Number"].ToString());
					
					if (!tDataRow.IsNull("SessionDate"))
						tEntity.SessionDate = Convert.ToDateTime(tDataRow["SessionDate"].ToString());
					
					if (!tDataRow.IsNull("CreationUserId"))
						tEntity.CreationUserId = Convert.ToInt32(tDataRow["CreationUserId"].ToString());
					
					if (!tDataRow.IsNull("CloseUserId"))
						tEntity.CloseUserId = Convert.ToInt32(tDataRow["CloseUserId"].ToString());
					
					if (!tDataRow.IsNull("SortNumber"))
						tEntity.SortNumber = Convert.ToInt32(tDataRow["SortNumber"].ToString());
					
					if (!tDataRow.IsNull("SortLevel"))
						tEntity.SortLevel = Convert.ToInt32(tDataRow["SortLevel"].ToString());
					
					if (!tDataRow.IsNull("EntityKeyId"))
						tEntity.EntityKeyId = tDataRow["EntityKeyId"].ToString();
					
					if (!tDataRow.IsNull("ItemKeyId"))
						tEntity.ItemKeyId = tDataRow["ItemKeyId"].ToString();
					
					if (!tDataRow.IsNull("ItemGroupId"))
						tEntity.ItemGroupId = Convert.ToInt32(tDataRow["ItemGroupId"].ToString());
					
					if (!tDataRow.IsNull("ItemDescription"))
						tEntity.ItemDescription = tDataRow["ItemDescription"].ToString();
					
					if (!tDataRow.IsNull("ItemType"))
						tEntity.ItemType = Convert.ToInt32(tDataRow["ItemType"].ToString());
					
					// Decimal columns are parsed from their string form through
					// StringUtils.StringToDecimal instead of Convert, so their text format is
					// whatever that helper accepts.
					if (!tDataRow.IsNull("Quantity"))
						tEntity.Quantity = StringUtils.StringToDecimal(tDataRow["Quantity"].ToString());
					
					if (!tDataRow.IsNull("RetailPrice"))
						tEntity.RetailPrice = StringUtils.StringToDecimal(tDataRow["RetailPrice"].ToString());
					
					if (!tDataRow.IsNull("TaxId"))
						tEntity.TaxId = Convert.ToInt32(tDataRow["TaxId"].ToString());
					
					if (!tDataRow.IsNull("TaxValue"))
						tEntity.TaxValue = StringUtils.StringToDecimal(tDataRow["TaxValue"].ToString());
					
					if (!tDataRow.IsNull("Discount"))
						tEntity.Discount = tDataRow["Discount"].ToString();
					
					if (!tDataRow.IsNull("DiscountValue"))
						tEntity.DiscountValue = StringUtils.StringToDecimal(tDataRow["DiscountValue"].ToString());
					
					if (!tDataRow.IsNull("TotalIncome"))
						tEntity.TotalIncome = StringUtils.StringToDecimal(tDataRow["TotalIncome"].ToString());
					
					if (!tDataRow.IsNull("TotalTaxes"))
						tEntity.TotalTaxes = StringUtils.StringToDecimal(tDataRow["TotalTaxes"].ToString());
					
					if (!tDataRow.IsNull("TotalDiscounts"))
						tEntity.TotalDiscounts = StringUtils.StringToDecimal(tDataRow["TotalDiscounts"].ToString());
					
					if (!tDataRow.IsNull("Total"))
						tEntity.Total = StringUtils.StringToDecimal(tDataRow["Total"].ToString());
					
					if (!tDataRow.IsNull("PaymentType"))
						tEntity.PaymentType = Convert.ToInt32(tDataRow["PaymentType"].ToString());
					
					// Convert.ToBoolean on a string accepts only the words True or False, ignoring
					// case. The stored value must therefore read that way once ToString is
					// applied.
					if (!tDataRow.IsNull("Deleted"))
						tEntity.Deleted = Convert.ToBoolean(tDataRow["Deleted"].ToString());
				
					if (!tDataRow.IsNull("OrderNumber"))
						tEntity.OrderNumber = Convert.ToInt32(tDataRow["OrderNumber"].ToString());

					// The date columns are parsed from text with Convert.ToDateTime, so the stored
					// text has to be a date string that the current culture can read.
					if (!tDataRow.IsNull("CreationDate"))
						tEntity.CreationDate = Convert.ToDateTime(tDataRow["CreationDate"].ToString());

					if (!tDataRow.IsNull("CloseDate"))
						tEntity.ClosedDate = Convert.ToDateTime(tDataRow["CloseDate"].ToString());

					if (!tDataRow.IsNull("DeletedDate"))
						tEntity.DeletedDate = Convert.ToDateTime(tDataRow["DeletedDate"].ToString());
					
					if (!tDataRow.IsNull("Terminal"))
						tEntity.Terminal = Convert.ToInt32(tDataRow["Terminal"].ToString());
					
					if (!tDataRow.IsNull("NumDocCX"))
						tEntity.NumDocCX = Convert.ToInt32(tDataRow["NumDocCX"].ToString());
					
					if (!tDataRow.IsNull("Bar"))
						tEntity.Bar = Convert.ToInt32(tDataRow["Bar"].ToString());
					
					if (!tDataRow.IsNull("DocumentTypeId"))
						tEntity.DocumentTypeId = Convert.ToInt32(tDataRow["DocumentTypeId"].ToString());
					
					// This is one of only two columns here that receives an explicit fallback: a
					// missing shop id becomes 1, not 0.
					if (!tDataRow.IsNull("IdShop"))
						tEntity.IdShop = Convert.ToInt32(tDataRow["IdShop"].ToString());
                    else
                        tEntity.IdShop = 1;
					
					if (!tDataRow.IsNull("ReasonsCancellation"))
						tEntity.ReasonsCancellation = Convert.ToInt32(tDataRow["ReasonsCancellation"].ToString());
					
					if (!tDataRow.IsNull("Observation"))
						tEntity.Observation = tDataRow["Observation"].ToString();
					
					// The stored value is compared as text. For example, "2" maps to Automatic,
					// "1" maps to Manual, and any other non-null text such as "0" maps to None. A
					// DBNull value leaves IsOffer at the entity's default.
					if (!tDataRow.IsNull("IsOffer"))
					{
						var offerMethod = tDataRow["IsOffer"].ToString();
						if (offerMethod == "2")
							tEntity.IsOffer = OfferMethod.Automatic;
						else if (offerMethod == "1")
							tEntity.IsOffer = OfferMethod.Manual;  
						else
							tEntity.IsOffer = OfferMethod.None;  
					}
					
					// Because of ifnull in the SELECT, this branch always runs, and a stored NULL
					// arrives here as 0.
					if (!tDataRow.IsNull("SortKey"))
						tEntity.SortKey = Convert.ToInt32(tDataRow["SortKey"].ToString());
					
					if (!tDataRow.IsNull("HoldingTaxValue"))
						tEntity.HoldingTaxValue = StringUtils.StringToDecimal(tDataRow["HoldingTaxValue"].ToString());
					
					if (!tDataRow.IsNull("TotalHoldingTaxes"))
						tEntity.TotalHoldingTaxes = StringUtils.StringToDecimal(tDataRow["TotalHoldingTaxes"].ToString());

					// The SELECT's ifnull(CurrencyId, 1) means a stored NULL is read back as
					// currency 1, not left unset.
					if (!tDataRow.IsNull("currencyId"))
						tEntity.CurrencyId = Convert.ToInt32(tDataRow["CurrencyId"].ToString());
					
					if (!tDataRow.IsNull("CurrencyRate"))
						tEntity.CurrencyRate = StringUtils.StringToDecimal(tDataRow["CurrencyRate"].ToString());

					if (!tDataRow.IsNull("PaymentDivisionDiscount"))
						tEntity.PaymentDivisionDiscount = StringUtils.StringToDecimal(tDataRow["PaymentDivisionDiscount"].ToString());
					
					if (!tDataRow.IsNull("ServiceTaxValue"))
						tEntity.ServiceTaxValue = StringUtils.StringToDecimal(tDataRow["ServiceTaxValue"].ToString());
					
					if (!tDataRow.IsNull("ServiceTaxUserId"))
						tEntity.ServiceTaxUserId = Convert.ToInt32(tDataRow["ServiceTaxUserId"].ToString());

					// The GUID columns need two checks: not DBNull and not empty text. The
					// System.Guid constructor would throw on an empty string, and it still throws
					// on any other text that is not in a GUID format.
					if (!tDataRow.IsNull("DocumentGuid") && !string.IsNullOrEmpty(tDataRow["DocumentGuid"].ToString()))
                        tEntity.DocumentGuid = new System.Guid(tDataRow["DocumentGuid"].ToString());
					
					if (!tDataRow.IsNull("Guid") && !string.IsNullOrEmpty(tDataRow["Guid"].ToString()))
                        tEntity.Guid = new System.Guid(tDataRow["Guid"].ToString());
					
					if (!tDataRow.IsNull("ParentGuid") && !string.IsNullOrEmpty(tDataRow["ParentGuid"].ToString()))
                        tEntity.ParentGuid = new System.Guid(tDataRow["ParentGuid"].ToString());
					
					if (!tDataRow.IsNull("NetPrice"))
						tEntity.NetPrice = StringUtils.StringToDecimal(tDataRow["NetPrice"].ToString());
					
					if (!tDataRow.IsNull("OriginWarehouse"))
						tEntity.OriginWarehouse = Convert.ToInt32(tDataRow["OriginWarehouse"].ToString());
					
					if (!tDataRow.IsNull("DestinationWarehouse"))
						tEntity.DestinationWarehouse = Convert.ToInt32(tDataRow["DestinationWarehouse"].ToString());
					
					if (!tDataRow.IsNull("DiscountPercent1"))
						tEntity.DiscountPercent1 = StringUtils.StringToDecimal(tDataRow["DiscountPercent1"].ToString());
					
					if (!tDataRow.IsNull("DiscountPercent2"))
						tEntity.DiscountPercent2 = StringUtils.StringToDecimal(tDataRow["DiscountPercent2"].ToString());
					
					if (!tDataRow.IsNull("DiscountPercent3"))
						tEntity.DiscountPercent3 = StringUtils.StringToDecimal(tDataRow["DiscountPercent3"].ToString());
					
					if (!tDataRow.IsNull("TotalNetAmount"))
						tEntity.TotalNetAmount = StringUtils.StringToDecimal(tDataRow["TotalNetAmount"].ToString());
					
					if (!tDataRow.IsNull("TotalTaxAmount"))
						tEntity.TotalTaxAmount = StringUtils.StringToDecimal(tDataRow["TotalTaxAmount"].ToString());
					
					if (!tDataRow.IsNull("TotalAmount"))
						tEntity.TotalAmount = StringUtils.StringToDecimal(tDataRow["TotalAmount"].ToString());
					
					// A missing tax point date is replaced with 1 January 1900 instead of
					// DateTime.MinValue. Callers can test for that date to see that no tax point
					// date was stored.
					if (!tDataRow.IsNull("TaxPointDate"))
						tEntity.TaxPointDate = Convert.ToDateTime(tDataRow["TaxPointDate"].ToString());
					else
						tEntity.TaxPointDate = new DateTime(1900, 1, 1);

					// HeaderDiscountAmount is mapped here even though it sits earlier in the
					// SELECT list. The mapping order does not matter, because columns are read by
					// name.
					if (!tDataRow.IsNull("HeaderDiscountAmount"))
						tEntity.HeaderDiscountAmount = StringUtils.StringToDecimal(tDataRow["HeaderDiscountAmount"].ToString());

					if (!tDataRow.IsNull("Commission"))
						tEntity.Commission = StringUtils.StringToDecimal(tDataRow["Commission"].ToString());

					if (!tDataRow.IsNull("StockFlow"))
						tEntity.StockFlow = Convert.ToInt32(tDataRow["StockFlow"].ToString());
					
					if (!tDataRow.IsNull("StockBehavior"))
						tEntity.StockBehavior = Convert.ToInt32(tDataRow["StockBehavior"].ToString());
					
					if (!tDataRow.IsNull("LastCostPrice"))
						tEntity.LastCostPrice = StringUtils.StringToDecimal(tDataRow["LastCostPrice"].ToString());
					
					if (!tDataRow.IsNull("AverageCostPrice"))
						tEntity.AverageCostPrice = StringUtils.StringToDecimal(tDataRow["AverageCostPrice"].ToString());
					
					if (!tDataRow.IsNull("TaxAmount"))
						tEntity.TaxAmount = StringUtils.StringToDecimal(tDataRow["TaxAmount"].ToString());
					
					if (!tDataRow.IsNull("SecondTaxAmount"))
						tEntity.SecondTaxAmount = StringUtils.StringToDecimal(tDataRow["SecondTaxAmount"].ToString());
					
					if (!tDataRow.IsNull("SecondTaxId"))
						tEntity.SecondTaxId = Convert.ToInt32(tDataRow["SecondTaxId"].ToString());
					
					if (!tDataRow.IsNull("SecondTaxValue"))
						tEntity.SecondTaxValue = StringUtils.StringToDecimal(tDataRow["SecondTaxValue"].ToString());
														
					if (!tDataRow.IsNull("Measure1"))
						tEntity.Measure1 = StringUtils.StringToDecimal(tDataRow["Measure1"].ToString());
					
					if (!tDataRow.IsNull("Measure2"))
						tEntity.Measure2 = StringUtils.StringToDecimal(tDataRow["Measure2"].ToString());
					
					if (!tDataRow.IsNull("Measure3"))
						tEntity.Measure3 = StringUtils.StringToDecimal(tDataRow["Measure3"].ToString());
				
					// At this point the entity holds every non-null column from the one row
					// GetDataRow returned.
					return tEntity;
				}
				else
					return null;
			}
			catch (Exception ex)
			{
				// The exception is logged first and then thrown again, so callers still have to
				// handle database and parsing failures themselves.
				Log.Write(ex);
				throw (ex);
			}
		}
	}
}
