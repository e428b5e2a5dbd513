/*
 * Reads sales-document headers from MySQL and turns each result row into a DocumentHeaderBE.
 * GetAllHeaders builds one UNION ALL query over the DocumentsHeaders and DocHeadersManual tables,
 * both joined to their document type and series, and applies the caller's condition to each half.
 * It then copies the row into the entity column by column, skipping NULLs. On any exception it
 * logs and returns null. GetInventoryCountHeaders selects only DocumentsHeaders rows whose
 * document type has the count stock flow and that no DocumentsReferences row names as its origin;
 * it maps each row through GetFromDataRow, and it logs and rethrows on failure.
 */
using RalnoRa.Entities;
using MySql.Data.MySqlClient;
using System.Data;
using System.Collections.Generic;
using System;
using RalnoRa.Utils;
using System.Linq;

namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// The whereCondition text is concatenated unchanged into both halves of the union, after
		/// the joins. It must therefore be empty or a clause that is valid SQL at that spot in both
		/// halves, for example a WHERE whose column names resolve in both header tables. A name
		/// qualified with only one table name fails in the other half.
		/// </summary>
		internal System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE> GetAllHeaders(string whereCondition)
		{
			// Any failure, whether in SQL execution or in converting a column value, is caught
			// below, logged and turned into a null return. A null result therefore means failure,
			// while an empty list means the query ran and matched nothing.
			try
			{
				// This is the column list for the DocumentsHeaders half. UNION ALL pairs columns
				// by position, and the outer SELECT * exposes this half's aliases, so this list
				// and the one below must keep the same count and order. Several ifnull defaults
				// are applied here rather than in C#: the load and unload dates fall back to
				// Creationdate, the holding-tax, due-value, copy-count, payment-mode and
				// address-id columns fall back to 0, the text codes fall back to '', and
				// TaxRegionId falls back to 1.
				string text = "   DocumentsHeaders.Id as Id,    DocumentsHeaders.Terminal as Terminal,    DocumentsHeaders.Session as Session,    DocumentsHeaders.Shift as Shift, \tDocumentsHeaders.SaleZoneAreaObjectId as SaleZoneAreaObjectId, \tDocumentsHeaders.SerieId as SerieId, \tDocumentsHeaders.Number as Number,    DocumentsHeaders.TotalCustomers as TotalCustomers, \tDocumentsHeaders.OsDate as OsDate, \tDocumentsHeaders.CreationDate as CreationDate,    DocumentsHeaders.CreationUserId as CreationUserId, \tDocumentsHeaders.CloseUserId as CloseUserId, \tDocumentsHeaders.CloseDate as CloseDate, \tDocumentsHeaders.EntityKeyId as EntityKeyId, \tDocumentsHeaders.EntityDescription as EntityDescription, \tDocumentsHeaders.EntityAddress as EntityAddress, \tDocumentsHeaders.EntityPostalCode as EntityPostalCode,    DocumentsHeaders.EntityCity as EntityCity, \tDocumentsHeaders.EntityState as EntityState, \tDocumentsHeaders.EntityVat as EntityVat, \tDocumentsHeaders.CurrencyId as CurrencyId, \tDocumentsHeaders.CurrencyRate as CurrencyRate,    DocumentsHeaders.Discount as Discount, \tDocumentsHeaders.DiscountValue as DiscountValue, \tDocumentsHeaders.RoundValue as RoundValue,    DocumentsHeaders.TotalIncome as TotalIncome, \tDocumentsHeaders.TotalTaxes as TotalTaxes, \tDocumentsHeaders.TotalDiscounts as TotalDiscounts,    DocumentsHeaders.Total as Total, \tDocumentsHeaders.PaymentType as PaymentType, \tDocumentsHeaders.DocumentCopy as DocumentCopy, \tDocumentsHeaders.Deleted as Deleted,    DocumentsHeaders.SignatureHashPT as SignatureHashPT,    DocumentsHeaders.SignatureVersionPT as SignatureVersionPT, \tDocumentsHeaders.SignatureStampPT as SignatureStampPT, \tDocumentsHeaders.NumDocCX as NumDocCX, \tDocumentsHeaders.SubTotalReference as SubTotalReference, \tDocumentsHeaders.DocReference as DocReference, \tDocumentsHeaders.ExtraDocReference as ExtraDocReference, \tDocumentsHeaders.DocumentTypeId as DocumentTypeId, \tDocumentsHeaders.IdShop as IdShop,    DocumentsHeaders.DueDate as DueDate, \tifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, \tifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, \tLoadPlaceDescription, \tUnLoadPlaceDescription, \tCarrierDescription, \tXConfigDocumentsTypes.Description as DocumentDescription,    DocumentsHeaders.InvoiceType as InvoiceTypeHolder,\tXConfigDocumentsTypes.KeyId as DocumentShortDescription,    XConfigDocumentsSeries.Description as SerieDescription,    DocumentsHeaders.NumberPersons,    ifnull(DocumentsHeaders.HoldingTaxValue,0) as HoldingTaxValue,    ifnull(DocumentsHeaders.TotalHoldingTaxes,0) as TotalHoldingTaxes,    ifnull(DocumentsHeaders.DueValue,0) as DueValue,    ifnull(DocumentsHeaders.ATDocCodeId,'') as ATDocCodeId,    ifnull(DocumentsHeaders.StatusReason,'') as StatusReason,   ifnull(DocumentsHeaders.EmissionReason,'') as EmissionReason,   DocumentsHeaders.DocumentKeyId as DocumentTypeShortDescriptionHolder,    XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,    ifnull(DocumentsHeaders.NumberCopies,0) as NumberCopies,    ifnull(DocumentsHeaders.PaymentModeId, 0) as PaymentModeId,    DocumentsHeaders.PaymentDivisionDiscount as PaymentDivisionDiscount,    DocumentsHeaders.TotalServiceTax as TotalServiceTax,    DocumentsHeaders.Guid as Guid,    DocumentsHeaders.HasTaxIncludedPrices as HasTaxIncludedPrices,    DocumentsHeaders.DiscountPercent1 as DiscountPercent1,    DocumentsHeaders.DiscountPercent2 as DiscountPercent2,    DocumentsHeaders.DiscountPercent3 as DiscountPercent3,    DocumentsHeaders.LineDiscountAmount as LineDiscountAmount,    DocumentsHeaders.PaidAmount as PaidAmount,    DocumentsHeaders.AdvancementAmount as AdvancementAmount,    DocumentsHeaders.TotalNetamount as TotalNetamount,    DocumentsHeaders.TotalTaxAmount as TotalTaxAmount,    DocumentsHeaders.EntityCountry as EntityCountry,    DocumentsHeaders.CashierFlow as CashierFlow,    ifnull(DocumentsHeaders.EntityAddressId,0) as EntityAddressId,    ifnull(DocumentsHeaders.TaxRegionId,1) as TaxRegionId,    DocumentsHeaders.CheckingAccountFlow as CheckingAccountFlow,    DocumentsHeaders.PublicRelationsId as PublicRelationsId,    DocumentsHeaders.Points as Points,    DocumentsHeaders.ClientVat as ClientVat,    DocumentsHeaders.CheckSum as CheckSum ";
				// This is the matching column list for the DocHeadersManual half. Any column added
				// to or reordered in the list above must be changed here in the same position, or
				// the union will fail or put values under the wrong alias.
				string str = "   DocHeadersManual.Id as Id,    DocHeadersManual.Terminal as Terminal,    DocHeadersManual.Session as Session,    DocHeadersManual.Shift as Shift, \tDocHeadersManual.SaleZoneAreaObjectId as SaleZoneAreaObjectId, \tDocHeadersManual.SerieId as SerieId, \tDocHeadersManual.Number as Number,    DocHeadersManual.TotalCustomers as TotalCustomers, \tDocHeadersManual.OsDate as OsDate, \tDocHeadersManual.CreationDate as CreationDate,    DocHeadersManual.CreationUserId as CreationUserId, \tDocHeadersManual.CloseUserId as CloseUserId, \tDocHeadersManual.CloseDate as CloseDate, \tDocHeadersManual.EntityKeyId as EntityKeyId, \tDocHeadersManual.EntityDescription as EntityDescription, \tDocHeadersManual.EntityAddress as EntityAddress, \tDocHeadersManual.EntityPostalCode as EntityPostalCode,    DocHeadersManual.EntityCity as EntityCity, \tDocHeadersManual.EntityState as EntityState, \tDocHeadersManual.EntityVat as EntityVat, \tDocHeadersManual.CurrencyId as CurrencyId, \tDocHeadersManual.CurrencyRate as CurrencyRate,    DocHeadersManual.Discount as Discount, \tDocHeadersManual.DiscountValue as DiscountValue, \tDocHeadersManual.RoundValue as RoundValue,    DocHeadersManual.TotalIncome as TotalIncome, \tDocHeadersManual.TotalTaxes as TotalTaxes, \tDocHeadersManual.TotalDiscounts as TotalDiscounts,    DocHeadersManual.Total as Total, \tDocHeadersManual.PaymentType as PaymentType, \tDocHeadersManual.DocumentCopy as DocumentCopy, \tDocHeadersManual.Deleted as Deleted,    DocHeadersManual.SignatureHashPT as SignatureHashPT,    DocHeadersManual.SignatureVersionPT as SignatureVersionPT, \tDocHeadersManual.SignatureStampPT as SignatureStampPT, \tDocHeadersManual.NumDocCX as NumDocCX, \tDocHeadersManual.SubTotalReference as SubTotalReference, \tDocHeadersManual.DocReference as DocReference, \tDocHeadersManual.ExtraDocReference as ExtraDocReference, \tDocHeadersManual.DocumentTypeId as DocumentTypeId, \tDocHeadersManual.IdShop as IdShop,    DocHeadersManual.DueDate as DueDate, \tifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, \tifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, \tLoadPlaceDescription, \tUnLoadPlaceDescription, \tCarrierDescription, \tXConfigDocumentsTypes.Description as DocumentDescription,    DocHeadersManual.InvoiceType as InvoiceTypeHolder,\tXConfigDocumentsTypes.KeyId as DocumentShortDescription,    XConfigDocumentsSeries.Description as SerieDescription,    DocHeadersManual.NumberPersons,    ifnull(DocHeadersManual.HoldingTaxValue,0) as HoldingTaxValue,    ifnull(DocHeadersManual.TotalHoldingTaxes,0) as TotalHoldingTaxes,    ifnull(DocHeadersManual.DueValue,0) as DueValue,    ifnull(DocHeadersManual.ATDocCodeId,'') as ATDocCodeId,    ifnull(DocHeadersManual.StatusReason,'') as StatusReason,   ifnull(EmissionReason,'') as EmissionReason,   DocHeadersManual.DocumentKeyId as DocumentTypeShortDescriptionHolder,    XConfigDocumentsTypes.Description as DocumentTypeDescriptionHolder,    ifnull(DocHeadersManual.NumberCopies,0) as NumberCopies,    ifnull(DocHeadersManual.PaymentModeId, 0) as PaymentModeId,    DocHeadersManual.PaymentDivisionDiscount as PaymentDivisionDiscount,    DocHeadersManual.TotalServiceTax as TotalServiceTax,   DocHeadersManual.Guid as Guid,    DocHeadersManual.HasTaxIncludedPrices as HasTaxIncludedPrices,    DocHeadersManual.DiscountPercent1 as DiscountPercent1,    DocHeadersManual.DiscountPercent2 as DiscountPercent2,    DocHeadersManual.DiscountPercent3 as DiscountPercent3,    DocHeadersManual.LineDiscountAmount as LineDiscountAmount,    DocHeadersManual.PaidAmount as PaidAmount,    DocHeadersManual.AdvancementAmount as AdvancementAmount,    DocHeadersManual.TotalNetamount as TotalNetamount,    DocHeadersManual.TotalTaxAmount as TotalTaxAmount,    DocHeadersManual.EntityCountry as EntityCountry,    DocHeadersManual.CashierFlow as CashierFlow,    ifnull(DocHeadersManual.EntityAddressId,0) as EntityAddressId,    ifnull(DocHeadersManual.TaxRegionId,1) as TaxRegionId,    DocHeadersManual.CheckingAccountFlow as CheckingAccountFlow,    DocHeadersManual.PublicRelationsId as PublicRelationsId,    DocHeadersManual.Points as Points,    DocHeadersManual.ClientVat as ClientVat,    DocHeadersManual.CheckSum as CheckSum ";
				// The template keeps two placeholders that are swapped for the column lists below.
				// The ORDER BY applies to the merged set, so rows from both tables interleave. For
				// example, rows with (SerieId 1, Id 5), (1, 9) and (2, 3) come back as 1/9, 1/5,
				// 2/3.
				string sql = " SELECT * FROM   (  SELECT   \t\t<<HEADERFIELDS>>   \t\tFROM DocumentsHeaders   \tleft join XConfigDocumentsTypes on  \t\tDocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id  \tleft join XConfigDocumentsSeries on  \t\tDocumentsHeaders.SerieId = XConfigDocumentsSeries.Id  \t\t" + whereCondition + "  \tUNION all   \tSELECT   \t\t<<HEADERMANUALFIELDS>>   \t\tFROM DocHeadersManual  \tleft join XConfigDocumentsTypes on  \t\tDocHeadersManual.DocumentTypeId = XConfigDocumentsTypes.Id  \tleft join XConfigDocumentsSeries on  \t\tDocHeadersManual.SerieId = XConfigDocumentsSeries.Id  \t\t" + whereCondition + "  ) as DocHeaders  ORDER BY SerieId, Id DESC ";
				// The two placeholder tokens are distinct, so the order of these two replacements
				// does not affect the result.
				sql = sql.Replace("<<HEADERFIELDS>>", text);
				sql = sql.Replace("<<HEADERMANUALFIELDS>>", str);
				// This query goes through Db.CurrentDatabase, whereas GetInventoryCountHeaders
				// uses this instance's own GetDataTable.
				System.Data.DataTable dataTable = RalnoRa.Data.Db.CurrentDatabase.GetDataTable(sql);
				System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE> list = new System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE>();
				// A null table skips the loop and falls through to return the empty list.
				if (dataTable != null)
				{
					// Each row produces a new entity. Properties whose column is NULL are left at
					// whatever default DocumentHeaderBE gives them.
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						RalnoRa.Entities.DocumentHeaderBE documentHeaderBE = new RalnoRa.Entities.DocumentHeaderBE();
						System.Data.DataRow dataRow = dataTable.Rows[i];
						// Id is the only column converted without a NULL check. A NULL Id throws,
						// and the catch then makes the whole call return null.
						documentHeaderBE.Id = System.Convert.ToInt32(dataRow["Id"]);
						if (!dataRow.IsNull("Terminal"))
						{
							// Integer columns are turned into text first and then parsed by
							// Convert.ToInt32. Text that is not a whole number, such as "3.0",
							// throws and fails the entire call.
							documentHeaderBE.Terminal = System.Convert.ToInt32(dataRow["Terminal"].ToString());
						}
						if (!dataRow.IsNull("Session"))
						{
							documentHeaderBE.Session = System.Convert.ToInt32(dataRow["Session"].ToString());
						}
						if (!dataRow.IsNull("Shift"))
						{
							documentHeaderBE.Shift = System.Convert.ToInt32(dataRow["Shift"].ToString());
						}
						if (!dataRow.IsNull("SaleZoneAreaObjectId"))
						{
							documentHeaderBE.SaleZoneAreaObjectId = System.Convert.ToInt32(dataRow["SaleZoneAreaObjectId"].ToString());
						}
						if (!dataRow.IsNull("SerieId"))
						{
							documentHeaderBE.SerieId = System.Convert.ToInt32(dataRow["SerieId"].ToString());
						}
						if (!dataRow.IsNull("Number"))
						{
							documentHeaderBE.Number = System.Convert.ToInt32(dataRow["Number"].ToString());
						}
						if (!dataRow.IsNull("OsDate"))
						{
							// Date columns are rendered to a string and parsed back using the
							// current culture's date format.
							documentHeaderBE.OsDate = System.Convert.ToDateTime(dataRow["OsDate"].ToString());
						}
						if (!dataRow.IsNull("CreationDate"))
						{
							documentHeaderBE.CreationDate = System.Convert.ToDateTime(dataRow["CreationDate"].ToString());
						}
						if (!dataRow.IsNull("CreationUserId"))
						{
							documentHeaderBE.CreationUserId = System.Convert.ToInt32(dataRow["CreationUserId"].ToString());
						}
						if (!dataRow.IsNull("CloseUserId"))
						{
							documentHeaderBE.CloseUserId = System.Convert.ToInt32(dataRow["CloseUserId"].ToString());
						}
						if (!dataRow.IsNull("CloseDate"))
						{
							documentHeaderBE.CloseDate = System.Convert.ToDateTime(dataRow["CloseDate"].ToString());
						}
						if (!dataRow.IsNull("EntityKeyId"))
						{
							// Text columns are copied as their string form. Columns wrapped in
							// ifnull(...,'') in the SQL arrive as empty strings rather than NULL.
							documentHeaderBE.EntityKeyId = dataRow["EntityKeyId"].ToString();
						}
						if (!dataRow.IsNull("EntityDescription"))
						{
							documentHeaderBE.EntityDescription = dataRow["EntityDescription"].ToString();
						}
						if (!dataRow.IsNull("EntityAddress"))
						{
							documentHeaderBE.EntityAddress = dataRow["EntityAddress"].ToString();
						}
						if (!dataRow.IsNull("EntityPostalCode"))
						{
							documentHeaderBE.EntityPostalCode = dataRow["EntityPostalCode"].ToString();
						}
						if (!dataRow.IsNull("EntityCity"))
						{
							documentHeaderBE.EntityCity = dataRow["EntityCity"].ToString();
						}
						if (!dataRow.IsNull("EntityState"))
						{
							documentHeaderBE.EntityState = dataRow["EntityState"].ToString();
						}
						if (!dataRow.IsNull("EntityVat"))
						{
							documentHeaderBE.EntityVat = dataRow["EntityVat"].ToString();
						}
						if (!dataRow.IsNull("CurrencyId"))
						{
							documentHeaderBE.CurrencyId = System.Convert.ToInt32(dataRow["CurrencyId"].ToString());
						}
						if (!dataRow.IsNull("CurrencyRate"))
						{
							// Decimal columns also go through their string form, here parsed by
							// StringUtils.StringToDecimal.
							documentHeaderBE.CurrencyRate = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["CurrencyRate"].ToString());
						}
						if (!dataRow.IsNull("Discount"))
						{
							documentHeaderBE.Discount = dataRow["Discount"].ToString();
						}
						if (!dataRow.IsNull("DiscountValue"))
						{
							documentHeaderBE.DiscountValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
						}
						if (!dataRow.IsNull("RoundValue"))
						{
							documentHeaderBE.RoundValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["RoundValue"].ToString());
						}
						if (!dataRow.IsNull("TotalIncome"))
						{
							// Math.Abs drops the sign of the stored totals, so a stored -12.50 is
							// returned as 12.50. The same applies to taxes, discounts and Total
							// below.
							documentHeaderBE.TotalIncome = System.Math.Abs(RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalIncome"].ToString()));
						}
						if (!dataRow.IsNull("TotalTaxes"))
						{
							documentHeaderBE.TotalTaxes = System.Math.Abs(RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxes"].ToString()));
						}
						if (!dataRow.IsNull("TotalDiscounts"))
						{
							documentHeaderBE.TotalDiscounts = System.Math.Abs(RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalDiscounts"].ToString()));
						}
						if (!dataRow.IsNull("Total"))
						{
							// Total is the only amount also rounded to two places. decimal.Round
							// with no mode rounds half to even, so a stored -10.445 becomes 10.44
							// and 10.455 becomes 10.46.
							documentHeaderBE.Total = decimal.Round(System.Math.Abs(RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Total"].ToString())), 2);
						}
						if (!dataRow.IsNull("PaymentType"))
						{
							documentHeaderBE.PaymentType = System.Convert.ToInt32(dataRow["PaymentType"].ToString());
						}
						if (!dataRow.IsNull("DocumentCopy"))
						{
							// Flag columns are handed to DbUtil.GetBoolean as raw objects rather
							// than as text.
							documentHeaderBE.DocumentCopy = RalnoRa.Data.DbUtil.GetBoolean(dataRow["DocumentCopy"]);
						}
						if (!dataRow.IsNull("Deleted"))
						{
							documentHeaderBE.Deleted = RalnoRa.Data.DbUtil.GetBoolean(dataRow["Deleted"]);
						}
						if (!dataRow.IsNull("TotalCustomers"))
						{
							documentHeaderBE.TotalCustomers = System.Convert.ToInt32(dataRow["TotalCustomers"].ToString());
						}
						if (!dataRow.IsNull("SignatureHashPT"))
						{
							documentHeaderBE.SignatureHashPT = dataRow["SignatureHashPT"].ToString();
						}
						if (!dataRow.IsNull("SignatureVersionPT"))
						{
							documentHeaderBE.SignatureVersionPT = System.Convert.ToInt32(dataRow["SignatureVersionPT"].ToString());
						}
						if (!dataRow.IsNull("SignatureStampPT"))
						{
							documentHeaderBE.SignatureStampPT = dataRow["SignatureStampPT"].ToString();
						}
						if (!dataRow.IsNull("NumDocCX"))
						{
							documentHeaderBE.NumDocCX = System.Convert.ToInt32(dataRow["NumDocCX"].ToString());
						}
						if (!dataRow.IsNull("SubTotalReference"))
						{
							documentHeaderBE.SubTotalReference = dataRow["SubTotalReference"].ToString();
						}
						if (!dataRow.IsNull("DocReference"))
						{
							documentHeaderBE.DocReference = dataRow["DocReference"].ToString();
						}
						if (!dataRow.IsNull("DocumentTypeId"))
						{
							documentHeaderBE.DocumentTypeId = System.Convert.ToInt32(dataRow["DocumentTypeId"].ToString());
						}
						if (!dataRow.IsNull("DocumentDescription"))
						{
							// DocumentTypeDescriptionHolder is set here from the type description
							// and again further down from a column with the same source, so the
							// later assignment decides the value.
							documentHeaderBE.DocumentTypeDescriptionHolder = dataRow["DocumentDescription"].ToString();
						}
						if (!dataRow.IsNull("DocumentShortDescription"))
						{
							// This value from the type's KeyId is overwritten below whenever the
							// header's own DocumentKeyId column is not NULL. The type's key
							// therefore survives only when the header column is NULL.
							documentHeaderBE.DocumentKeyId = dataRow["DocumentShortDescription"].ToString();
						}
						if (!dataRow.IsNull("IdShop"))
						{
							documentHeaderBE.IdShop = System.Convert.ToInt32(dataRow["IdShop"].ToString());
						}
						if (!dataRow.IsNull("DueDate"))
						{
							// Unlike the other dates, DueDate is converted straight from the
							// column object without passing through a string.
							documentHeaderBE.DueDate = System.Convert.ToDateTime(dataRow["DueDate"]);
						}
						// Because the SQL falls back to Creationdate, this column is NULL only
						// when CreationDate is also NULL.
						if (!dataRow.IsNull("LoadPlaceDate"))
						{
							documentHeaderBE.LoadPlaceDate = System.Convert.ToDateTime(dataRow["LoadPlaceDate"].ToString());
						}
						// The name here differs in case from the UnLoadPlaceDate alias. DataTable
						// column lookup falls back to a case-insensitive match, so the column is
						// still found. The same holds for UnloadPlaceDescription and
						// TotalNetAmount below.
						if (!dataRow.IsNull("UnloadPlaceDate"))
						{
							documentHeaderBE.UnloadPlaceDate = System.Convert.ToDateTime(dataRow["UnloadPlaceDate"].ToString());
						}
						if (!dataRow.IsNull("LoadPlaceDescription"))
						{
							documentHeaderBE.LoadPlaceDescription = dataRow["LoadPlaceDescription"].ToString();
						}
						if (!dataRow.IsNull("UnloadPlaceDescription"))
						{
							documentHeaderBE.UnloadPlaceDescription = dataRow["UnloadPlaceDescription"].ToString();
						}
						if (!dataRow.IsNull("CarrierDescription"))
						{
							documentHeaderBE.CarrierDescription = dataRow["CarrierDescription"].ToString();
						}
						if (!dataRow.IsNull("NumberPersons"))
						{
							documentHeaderBE.NumberPersons = System.Convert.ToInt32(dataRow["NumberPersons"].ToString());
						}
						if (!dataRow.IsNull("HoldingTaxValue"))
						{
							documentHeaderBE.HoldingTaxValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["HoldingTaxValue"].ToString());
						}
						if (!dataRow.IsNull("TotalHoldingTaxes"))
						{
							documentHeaderBE.TotalHoldingTaxes = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalHoldingTaxes"].ToString());
						}
						if (!dataRow.IsNull("DueValue"))
						{
							documentHeaderBE.DueValue = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DueValue"].ToString());
						}
						if (!dataRow.IsNull("ATDocCodeId"))
						{
							documentHeaderBE.ATDocCodeId = dataRow["ATDocCodeId"].ToString();
						}
						if (!dataRow.IsNull("StatusReason"))
						{
							documentHeaderBE.StatusReason = dataRow["StatusReason"].ToString();
						}
						if (!dataRow.IsNull("EmissionReason"))
						{
							documentHeaderBE.EmissionReason = dataRow["EmissionReason"].ToString();
						}
						if (!dataRow.IsNull("DocumentTypeShortDescriptionHolder"))
						{
							// This overwrites the DocumentKeyId set earlier from
							// XConfigDocumentsTypes.KeyId, so the header row's own key takes
							// precedence.
							documentHeaderBE.DocumentKeyId = dataRow["DocumentTypeShortDescriptionHolder"].ToString();
						}
						if (!dataRow.IsNull("InvoiceTypeHolder"))
						{
							documentHeaderBE.InvoiceType = dataRow["InvoiceTypeHolder"].ToString();
						}
						if (!dataRow.IsNull("DocumentTypeDescriptionHolder"))
						{
							documentHeaderBE.DocumentTypeDescriptionHolder = dataRow["DocumentTypeDescriptionHolder"].ToString();
						}
						// int.TryParse leaves 0 when the text is not a valid integer, so a
						// malformed copy count becomes 0 instead of failing the row.
						int numberCopies = 0;
						if (!dataRow.IsNull("NumberCopies"))
						{
							int.TryParse(dataRow["NumberCopies"].ToString(), out numberCopies);
						}
						documentHeaderBE.NumberCopies = numberCopies;
						int paymentModeId;
						// There is no IsNull check here. A DBNull renders as an empty string,
						// which TryParse turns into 0, and the SQL already replaces NULL with 0.
						int.TryParse(dataRow["PaymentModeId"].ToString(), out paymentModeId);
						documentHeaderBE.PaymentModeId = paymentModeId;
						if (!dataRow.IsNull("PaymentDivisionDiscount"))
						{
							documentHeaderBE.PaymentDivisionDiscount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["PaymentDivisionDiscount"].ToString());
						}
						if (!dataRow.IsNull("TotalServiceTax"))
						{
							documentHeaderBE.TotalServiceTax = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalServiceTax"].ToString());
						}
						// NULL and empty Guid values are both skipped. Non-empty text that is not
						// a valid GUID makes the constructor throw, which fails the whole call.
						if (!dataRow.IsNull("Guid") && !string.IsNullOrEmpty(dataRow["Guid"].ToString()))
						{
							documentHeaderBE.Guid = new System.Guid(dataRow["Guid"].ToString());
						}
						if (!dataRow.IsNull("HasTaxIncludedPrices"))
						{
							documentHeaderBE.HasTaxIncludedPrices = RalnoRa.Data.DbUtil.GetBoolean(dataRow["HasTaxIncludedPrices"]);
						}
						if (!dataRow.IsNull("DiscountPercent1"))
						{
							documentHeaderBE.DiscountPercent1 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent1"].ToString());
						}
						if (!dataRow.IsNull("DiscountPercent2"))
						{
							documentHeaderBE.DiscountPercent2 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent2"].ToString());
						}
						if (!dataRow.IsNull("DiscountPercent3"))
						{
							documentHeaderBE.DiscountPercent3 = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["DiscountPercent3"].ToString());
						}
						if (!dataRow.IsNull("LineDiscountAmount"))
						{
							documentHeaderBE.LineDiscountAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["LineDiscountAmount"].ToString());
						}
						if (!dataRow.IsNull("PaidAmount"))
						{
							documentHeaderBE.PaidAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["PaidAmount"].ToString());
						}
						if (!dataRow.IsNull("AdvancementAmount"))
						{
							documentHeaderBE.AdvancementAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["AdvancementAmount"].ToString());
						}
						if (!dataRow.IsNull("TotalNetAmount"))
						{
							documentHeaderBE.TotalNetAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalNetAmount"].ToString());
						}
						if (!dataRow.IsNull("TotalTaxAmount"))
						{
							documentHeaderBE.TotalTaxAmount = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["TotalTaxAmount"].ToString());
						}
						if (!dataRow.IsNull("EntityAddressId"))
						{
							documentHeaderBE.EntityAddressId = System.Convert.ToInt32(dataRow["EntityAddressId"].ToString());
						}
						if (!dataRow.IsNull("EntityCountry"))
						{
							documentHeaderBE.EntityCountry = dataRow["EntityCountry"].ToString();
						}
						if (!dataRow.IsNull("ExtraDocReference"))
						{
							documentHeaderBE.ExtraDocReference = dataRow["ExtraDocReference"].ToString();
						}
						if (!dataRow.IsNull("CashierFlow"))
						{
							documentHeaderBE.CashierFlow = System.Convert.ToInt32(dataRow["CashierFlow"].ToString());
						}
						// The else branch repeats the SQL ifnull default of 1, so TaxRegionId is 1
						// whenever the column is NULL.
						if (!dataRow.IsNull("TaxRegionId"))
						{
							documentHeaderBE.TaxRegionId = System.Convert.ToInt32(dataRow["TaxRegionId"].ToString());
						}
						else
						{
							documentHeaderBE.TaxRegionId = 1;
						}
						if (!dataRow.IsNull("CheckingAccountFlow"))
						{
							documentHeaderBE.CheckingAccountFlow = System.Convert.ToInt32(dataRow["CheckingAccountFlow"].ToString());
						}
						if (!dataRow.IsNull("PublicRelationsId"))
						{
							documentHeaderBE.PublicRelationsId = System.Convert.ToInt32(dataRow["PublicRelationsId"].ToString());
						}
						if (!dataRow.IsNull("Points"))
						{
							documentHeaderBE.Points = RalnoRa.Utils.StringUtils.StringToDecimal(dataRow["Points"].ToString());
						}
						if (!dataRow.IsNull("ClientVat"))
						{
							documentHeaderBE.ClientVat = dataRow["ClientVat"].ToString();
						}
						if (!dataRow.IsNull("CheckSum"))
						{
							documentHeaderBE.CheckSum = dataRow["CheckSum"].ToString();
						}
						// Rows are appended in query order, so the list keeps the SerieId
						// ascending, Id descending sort.
						list.Add(documentHeaderBE);
					}
					return list;
				}
				return list;
			}
			catch (System.Exception ex)
			{
				RalnoRa.Utils.Log.Write(ex);
				return null;
			}
		}
		/// <summary>
		/// Returns DocumentsHeaders rows whose document type's StockFlow equals the count value and
		/// whose Guid appears as no OriginDocumentGuid in DocumentsReferences. The left join with
		/// the IS NULL test keeps only unreferenced headers. For example, a count document that is
		/// the origin of one reference is dropped, while one that is the origin of none is kept.
		/// DocHeadersManual is not read here.
		/// </summary>
		public System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE> GetInventoryCountHeaders()
		{
			string str = "select \r\n                                DH . *\r\n                            from\r\n                                DocumentsHeaders as DH\r\n                                    left join\r\n                                DocumentsReferences as DR ON DH.guid = DR.OriginDocumentGuid\r\n                                    left join\r\n                                xconfigdocumentstypes ON DH.DocumentTypeId = xconfigdocumentstypes.id\r\n                            where\r\n                                DR.OriginDocumentGuid is null\r\n                                    and xconfigdocumentstypes.StockFlow = ";
			// The enum's numeric value is written into the SQL text, so renumbering StockFlow
			// changes which document types this query matches.
			int num = (int)StockFlow.count;
			string sql = str + num.ToString() + ";";
			System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE> list = new System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE>();
			System.Collections.Generic.List<RalnoRa.Entities.DocumentHeaderBE> result;
			try
			{
				// This uses the instance's own GetDataTable rather than Db.CurrentDatabase. A null
				// table yields an empty list.
				System.Data.DataTable dataTable = this.GetDataTable(sql);
				if (dataTable != null)
				{
					for (int i = 0; i < dataTable.Rows.Count; i++)
					{
						// GetFromDataRow receives the plain DH.* columns, without the ifnull
						// defaults or joined type and series descriptions that GetAllHeaders adds.
						RalnoRa.Entities.DocumentHeaderBE fromDataRow = GetFromDataRow(dataTable.Rows[i]);
						list.Add(fromDataRow);
					}
				}
				result = list;
			}
			catch (System.Exception ex)
			{
				// The exception is logged and then thrown again. Unlike GetAllHeaders, callers
				// therefore get an exception rather than a null result.
				RalnoRa.Utils.Log.Write(ex);
				throw ex;
			}
			return result;
		}
	}
}
