using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{
		/// <summary>
		/// Maps one header row to a DocumentHeaderBE. Every column read here must exist in the
		/// row's table, because DataRow.IsNull throws for an unknown column name. A NULL column
		/// leaves the property at its default, except HasTaxIncludedPrices, NumberCopies and
		/// TaxRegionId, which are set explicitly.
		/// </summary>
		internal DocumentHeaderBE GetHeaderFromDataRow(DataRow dr)
		{
            DocumentHeaderBE returnValue = new DocumentHeaderBE();
            if (!dr.IsNull("Id"))
            {
                // Values go through ToString before conversion, so the same code accepts whatever
                // CLR type each provider returns for the column. Text that is not a valid integer
                // throws FormatException.
                returnValue.Id = Convert.ToInt32(dr["Id"].ToString());
            }
            if (!dr.IsNull("Terminal"))
            {
                returnValue.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
            }
            if (!dr.IsNull("Session"))
            {
                returnValue.Session = Convert.ToInt32(dr["Session"].ToString());
            }
            if (!dr.IsNull("Shift"))
            {
                returnValue.Shift = Convert.ToInt32(dr["Shift"].ToString());
            }
            if (!dr.IsNull("SaleZoneAreaObjectId"))
            {
                returnValue.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
            }
            if (!dr.IsNull("SerieId"))
            {
                returnValue.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
            }
            if (!dr.IsNull("Number"))
            {
                returnValue.Number = Convert.ToInt32(dr["Number"].ToString());
            }
            if (!dr.IsNull("OsDate"))
            {
                // Dates are parsed from their string form using the current culture, so the
                // provider's date text must round-trip under that culture.
                returnValue.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
            }
            if (!dr.IsNull("CreationDate"))
            {
                returnValue.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
            }
            if (!dr.IsNull("CreationUserId"))
            {
                returnValue.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
            }
            if (!dr.IsNull("CloseUserId"))
            {
                returnValue.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
            }
            if (!dr.IsNull("CloseDate"))
            {
                returnValue.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
            }
            if (!dr.IsNull("EntityKeyId"))
            {
                returnValue.EntityKeyId = dr["EntityKeyId"].ToString();
            }
            if (!dr.IsNull("EntityDescription"))
            {
                returnValue.EntityDescription = dr["EntityDescription"].ToString();
            }
            if (!dr.IsNull("EntityAddress"))
            {
                returnValue.EntityAddress = dr["EntityAddress"].ToString();
            }
            if (!dr.IsNull("EntityPostalCode"))
            {
                returnValue.EntityPostalCode = dr["EntityPostalCode"].ToString();
            }
            if (!dr.IsNull("EntityCity"))
            {
                returnValue.EntityCity = dr["EntityCity"].ToString();
            }
            if (!dr.IsNull("EntityState"))
            {
                returnValue.EntityState = dr["EntityState"].ToString();
            }
            if (!dr.IsNull("EntityVat"))
            {
                returnValue.EntityVat = dr["EntityVat"].ToString();
            }
            if (!dr.IsNull("CurrencyId"))
            {
                returnValue.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
            }
            if (!dr.IsNull("CurrencyRate"))
            {
                // Decimal columns are parsed by StringUtils.StringToDecimal rather than Convert,
                // so how decimal separators are handled depends on that helper.
                returnValue.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
            }
            if (!dr.IsNull("Discount"))
            {
                returnValue.Discount = dr["Discount"].ToString();
            }
            if (!dr.IsNull("DiscountValue"))
            {
                returnValue.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
            }
            if (!dr.IsNull("RoundValue"))
            {
                returnValue.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());
            }
            if (!dr.IsNull("TotalIncome"))
            {
                returnValue.TotalIncome = StringUtils.StringToDecimal(dr["TotalIncome"].ToString());
            }
            if (!dr.IsNull("TotalTaxes"))
            {
                returnValue.TotalTaxes = StringUtils.StringToDecimal(dr["TotalTaxes"].ToString());
            }
            if (!dr.IsNull("TotalDiscounts"))
            {
                returnValue.TotalDiscounts = StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString());
            }
            if (!dr.IsNull("Total"))
            {
                returnValue.Total = StringUtils.StringToDecimal(dr["Total"].ToString());
            }
            if (!dr.IsNull("PaymentType"))
            {
                returnValue.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
            }
            if (!dr.IsNull("DocumentCopy"))
            {
                // Boolean columns are stored differently per database type, so DbUtil.GetBoolean
                // interprets the raw value using the current database's DbType instead of a direct
                // cast.
                returnValue.DocumentCopy = DbUtil.GetBoolean(_currentDb.DbType, dr["DocumentCopy"]);
            }
            if (!dr.IsNull("Deleted"))
            {
                returnValue.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]);
            }
            if (!dr.IsNull("TotalCustomers"))
            {
                returnValue.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
            }
            if (!dr.IsNull("SignatureHashPT"))
            {
                returnValue.SignatureHashPT = dr["SignatureHashPT"].ToString();
            }
            if (!dr.IsNull("SignatureVersionPT"))
            {
                returnValue.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
            }
            if (!dr.IsNull("SignatureStampPT"))
            {
                returnValue.SignatureStampPT = dr["SignatureStampPT"].ToString();
            }
            if (!dr.IsNull("NumDocCX"))
            {
                returnValue.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
            }
            if (!dr.IsNull("SubTotalReference"))
            {
                returnValue.SubTotalReference = dr["SubTotalReference"].ToString();
            }
            if (!dr.IsNull("DocReference"))
            {
                returnValue.DocReference = dr["DocReference"].ToString();
            }
            if (!dr.IsNull("DocumentTypeId"))
            {
                returnValue.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
            }
            if (!dr.IsNull("Obs"))
            {
                returnValue.Obs = dr["Obs"].ToString();
            }
            if (!dr.IsNull("IdShop"))
            {
                returnValue.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
            }
            if (!dr.IsNull("DueDate"))
            {
                returnValue.DueDate = Convert.ToDateTime(dr["DueDate"].ToString());
            }
            if (!dr.IsNull("NumberPersons"))
            {
                returnValue.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
            }
            if (!dr.IsNull("HoldingTaxValue"))
            {
                returnValue.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
            }
            if (!dr.IsNull("TotalHoldingTaxes"))
            {
                returnValue.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
            }
            if (!dr.IsNull("DueValue"))
            {
                returnValue.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
            }
            if (!dr.IsNull("ATDocCodeId"))
            {
                returnValue.ATDocCodeId = dr["ATDocCodeId"].ToString();
            }
            if (!dr.IsNull("StatusReason"))
            {
                returnValue.StatusReason = dr["StatusReason"].ToString();
            }
            if (!dr.IsNull("EmissionReason"))
            {
                returnValue.EmissionReason = dr["EmissionReason"].ToString();
            }
            // NumberCopies is parsed leniently. A NULL or unparsable value gives 0 instead of
            // throwing, because TryParse sets number to 0 on failure.
            int number = 0;
            if (!dr.IsNull("NumberCopies"))
                int.TryParse(dr["NumberCopies"].ToString(), out number);
            returnValue.NumberCopies = number;
            if (!dr.IsNull("PaymentDivisionDiscount"))
            {
                returnValue.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());
            }
            if (!dr.IsNull("TotalServiceTax"))
            {
                returnValue.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());
            }
            if (!dr.IsNull("Guid"))
            {
                // An empty Guid string is skipped, because the Guid constructor throws on empty
                // input. In that case the property keeps its default.
                if (!String.IsNullOrEmpty(dr["Guid"].ToString()))
                {
                    returnValue.Guid = new System.Guid(dr["Guid"].ToString());
                }
            }
            if (!dr.IsNull("HasTaxIncludedPrices"))
            {
                returnValue.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, dr["HasTaxIncludedPrices"]);
            }
            else
            {
                // A NULL HasTaxIncludedPrices is read as false.
                returnValue.HasTaxIncludedPrices = false;
            }
            if (!dr.IsNull("DiscountPercent1"))
            {
                returnValue.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());
            }
            if (!dr.IsNull("DiscountPercent2"))
            {
                returnValue.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());
            }
            if (!dr.IsNull("DiscountPercent3"))
            {
                returnValue.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());
            }
            if (!dr.IsNull("LineDiscountAmount"))
            {
                returnValue.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());
            }
            if (!dr.IsNull("PaidAmount"))
            {
                returnValue.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());
            }
            if (!dr.IsNull("AdvancementAmount"))
            {
                returnValue.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());
            }
            if (!dr.IsNull("TotalNetAmount"))
            {
                returnValue.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
            }
            if (!dr.IsNull("TotalTaxAmount"))
            {
                returnValue.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
            }
            if (!dr.IsNull("EntityAddressId"))
            {
                returnValue.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
            }
            if (!dr.IsNull("EntityCountry"))
            {
                returnValue.EntityCountry = dr["EntityCountry"].ToString();
            }
            if (!dr.IsNull("ExtraDocReference"))
            {
                returnValue.ExtraDocReference = dr["ExtraDocReference"].ToString();
            }
            if (!dr.IsNull("CashierFlow"))
            {
                returnValue.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());
            }
            if (!dr.IsNull("DocumentKeyId"))
            {
                returnValue.DocumentKeyId = dr["DocumentKeyId"].ToString();
            }
            if (!dr.IsNull("InvoiceType"))
            {
                returnValue.InvoiceType = dr["InvoiceType"].ToString();
            }
            if (!dr.IsNull("TaxRegionId"))
            {
                returnValue.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
            }
            else
            {
                // A NULL TaxRegionId falls back to region 1, so every header returned carries a
                // region.
                returnValue.TaxRegionId = 1;
            }
            if (!dr.IsNull("CheckingAccountFlow"))
            {
                returnValue.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());
            }
            return returnValue;
		}


		#region INVENTORY COUNT

		/// <summary>
		/// Devolve todos os cabeçalhos de documentos em que o stockflowid do documento é igual a 4, ou seja são contagem de inventarios.
		/// </summary>
		/// <returns></returns>
		public List<DocumentHeaderBE> GetInventoryCountHeaders()
		{
			// The left join on DocumentsReferences combined with "DR.OriginDocumentGuid is null"
			// keeps only headers whose guid is not the origin of any reference. In other words,
			// these are counts with no follow-up document yet. The join on xconfigdocumentstypes
			// with StockFlow = 4 limits results to stock-count types. Results are ordered newest
			// OsDate first.
			string strSql = "select " +
    "DH.* " +
"from " +
    "DocumentsHeaders as DH " +
        "left join " +
    "DocumentsReferences as DR ON DH.guid = DR.OriginDocumentGuid " +
        "left join " +
    "xconfigdocumentstypes ON DH.DocumentTypeId = xconfigdocumentstypes.id " +
"where " +
    "DR.OriginDocumentGuid is null and xconfigdocumentstypes.StockFlow = 4 Order By dh.OsDate Desc;";

            List<DocumentHeaderBE> returnValue = new List<DocumentHeaderBE>();
			try
			{
				// A null table is treated as no rows, giving an empty list rather than null.
				DataTable dtHeaders = _currentDb.GetDataTable(strSql);
			    if (dtHeaders != null)
			    {
			        for (int i = 0; i < dtHeaders.Rows.Count; i++)
			        {
			            DocumentHeaderBE oDocumentHeaderBE = GetHeaderFromDataRow(dtHeaders.Rows[i]);


			            returnValue.Add(oDocumentHeaderBE);
			        }
			    }
			}
			catch (Exception e)
			{
				Log.Write(e);
				// The error is logged and then rethrown. "throw e" resets the stack trace to this
				// method.
				throw e;
			}
			return returnValue;
		}


		/// <summary>
		///     Devolve todas as contagens de inventário que estão abertas(não têm documento derivado)
		/// </summary>
		/// <returns></returns>
		public List<T> GetOpenInventoryCounts<T>() where T : ItemTransactionDocument, new()
		{
			// Returns null if any error occurs, whether fetching headers or building any single
			// document. An empty list only means there are no open counts.
			List<T> returnValue = new List<T>();
			try
			{
				List<DocumentHeaderBE> lstUnconvertedInventories = GetInventoryCountHeaders();
				foreach (DocumentHeaderBE oDocumentHeaderBE in lstUnconvertedInventories)
				{
					T oDocument = new T();
					try
					{
						//Obter o documento em si
						oDocument = BuildFromOldEntities<T>(oDocumentHeaderBE, null, false, false);
					}
					catch (Exception ex)
					{
						Log.Write(ex);
						// One document that fails to build discards the whole result, so callers
						// never receive a partial list.
						return null;
					}
					returnValue.Add(oDocument);
				}
				return returnValue;
			}
			catch (Exception e)
			{
				Log.Write(e);
				return null;
			}
		}
		#endregion


		/// <summary>
		/// Obtém a header do documento que ainda não tenham sido convertidos devolvendo os cabeçalhos num array
		/// </summary>
		/// <returns></returns>
		public List<DocumentHeaderBE> GetUnconvertedHeaders(DocumentSelectionCriteria criteria)
		{
			try
			{
				// Returns null on any error, while an empty list means no matches.
				return GetUnconvertedDocumentHeaders(GetConditions(criteria));
			}
			catch (Exception e)
			{
				Log.Write(e);
				return null;
			}
		}


		/// <summary>
		/// Obtém as linhas e cabeçalho do documento que ainda não tenham sido convertidos devolvendo um documento
		/// para cada documento existente.
		/// </summary>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public List<T> GetUnconvertedDocuments<T>(DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
		{
            
            // Unlike the other readers, this method has no try/catch, so exceptions reach the
            // caller. Each document is built from its header alone, with no lines.
            List<DocumentHeaderBE> lstDocsHeader = GetUnconvertedDocumentHeaders(GetConditions(criteria));
			List<T> lstSalesDocuments = new List<T>();
			for (int i = 0; i < lstDocsHeader.Count; i++)
			{
				T oDoc = BuildFromOldEntities<T>(lstDocsHeader[i], null, false, false);
				lstSalesDocuments.Add(oDoc);
			}
			return lstSalesDocuments;
		}


		/// <summary>
		/// Obtém as linhas e cabeçalho do documento que ainda não tenham sido convertidos devolvendo um documento
		/// para cada documento existente.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="header"></param>
		/// <param name="criteria"></param>
		/// <returns></returns>
		public T GetUnconvertedDocumentTMP<T>(T document, DocumentHeaderBE header, DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
		{
			
			try
			{
				// When the header has a nonzero Id, the criteria are narrowed to that header's
				// type, series and exact number, so that only its own lines are fetched. This
				// mutates the caller's criteria object. With Id 0, the criteria are used as given.
				if (header.Id != 0)
				{
					criteria.TypeId = header.DocumentTypeId;
					criteria.SeriesId = header.SerieId;
					criteria.InitialNumber = header.Number;
					criteria.FinalNumber = header.Number;
				}
				List<DocumentBodyBE> lines = GetUnconvertedLines(GetConditions(criteria));
                // The incoming document argument is replaced here, so its prior contents are not
                // kept.
                document = BuildFromOldEntities<T>(header, lines, true, false);
				//Obter as referências do documento
				List<DocumentsRelationsBE> documentRelations = new DocumentsRelationsProvider(_currentDb).GetAllForDocument(header.Number, header.SerieId, header.DocumentTypeId);
				// Only the first relation is used as the origin reference. When there are no
				// relations, OriginReference is left as built.
				if (documentRelations.Count > 0)
				{
					document.OriginReference.Type = documentRelations[0].RelatedDocumentTypeId;
					document.OriginReference.Series = documentRelations[0].RelatedSerieId;
					document.OriginReference.Number = documentRelations[0].RelatedNumber;
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				// Returns null on any failure, including a null header or null criteria.
				return null;
			}
			return document;
		}

		/// <summary>
		/// Same steps as GetUnconvertedDocumentTMP, except the document is created here instead of
		/// being passed in. It returns null on any error.
		/// </summary>
		public T GetUnconvertedDocument<T>(DocumentHeaderBE header, DocumentSelectionCriteria criteria) where T : ItemTransactionDocument, new()
		{

			T document = new T();
			try
			{
				// A nonzero Id pins the criteria to this one document (its type, series and exact
				// number range) and overwrites the caller's criteria values.
				if (header.Id != 0)
				{
					criteria.TypeId = header.DocumentTypeId;
					criteria.SeriesId = header.SerieId;
					criteria.InitialNumber = header.Number;
					criteria.FinalNumber = header.Number;
				}
				List<DocumentBodyBE> lines = GetUnconvertedLines(GetConditions(criteria));
				document = BuildFromOldEntities<T>(header, lines, true, false);
				//Obter as referências do documento
				List<DocumentsRelationsBE> documentRelations = new DocumentsRelationsProvider(_currentDb).GetAllForDocument(header.Number, header.SerieId, header.DocumentTypeId);
				// When several relations exist, only the first is taken as the origin.
				if (documentRelations.Count > 0)
				{
					document.OriginReference.Type = documentRelations[0].RelatedDocumentTypeId;
					document.OriginReference.Series = documentRelations[0].RelatedSerieId;
					document.OriginReference.Number = documentRelations[0].RelatedNumber;
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
				return null;
			}
			return document;
		}
        
	}
}
