/*
 * Reads sales document headers from two tables, DocumentsHeaders and DocHeadersManual, and merges
 * them with UNION ALL so callers see one set. GetAllHeaderIds turns selection criteria into a
 * WHERE clause and returns only the ids, sorted ascending. Each public GetAllHeaders overload
 * reduces its input to a WHERE string and passes it to the internal GetAllHeaders. That method
 * adds an optional LIMIT, runs the query through _currentDb and maps each row to a
 * DocumentHeaderBE. The same WHERE text goes into both halves of every union, so any column it
 * names must exist in both tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class SalesDocumentProvider
	{
		#region To Select

		#region Common Methods



		/// <summary>
		/// Obtem todos os dados dos documentos de venda
		/// </summary>
		/// <returns></returns>
		public List<int> GetAllHeaderIds(DocumentSelectionCriteria criteria)
		{
			// Holds the result; stays empty if the query returns no table.
			List<int> l = new List<int>();

			List<string> whereList = new List<string>();
			if (criteria.TypeId != null)
			{
				whereList.Add(string.Format("DocumentTypeId={0}", criteria.TypeId));
			}

			if (criteria.SeriesId != null)
			{
				whereList.Add(string.Format("SerieId={0}", criteria.SeriesId));
			}

			// Range filters use an inclusive BETWEEN when both bounds are given and an open-ended
			// comparison when only one is; for example InitialNumber 10 with FinalNumber null
			// yields "Number >= 10".
			if (criteria.InitialNumber != null && criteria.FinalNumber != null)
			{
				whereList.Add(string.Format("Number BETWEEN {0} AND {1}", criteria.InitialNumber, criteria.FinalNumber));
			}
			else if (criteria.InitialNumber != null)
			{
				whereList.Add(string.Format("Number >= {0}", criteria.InitialNumber));
			}
			else if (criteria.FinalNumber != null)
			{
				whereList.Add(string.Format("Number <= {0}", criteria.FinalNumber));
			}


			// Same bound logic as the number range, applied to CreationUserId.
			if (criteria.InitialSalesman != null && criteria.FinalSalesman != null)
			{
				whereList.Add(string.Format("CreationUserId BETWEEN {0} AND {1}", criteria.InitialSalesman, criteria.FinalSalesman));
			}
			else if (criteria.InitialSalesman != null)
			{
				whereList.Add(string.Format("CreationUserId >= {0}", criteria.InitialSalesman));
			}
			else if (criteria.FinalSalesman != null)
			{
				whereList.Add(string.Format("CreationUserId <= {0}", criteria.FinalSalesman));
			}

			// date(CreationDate) drops the time part and the bounds are formatted as yyyy-MM-dd,
			// so the comparison covers whole days: a document created late on FinalDate still
			// matches.
			if (criteria.InitialDate != null && criteria.FinalDate != null)
			{
				whereList.Add(string.Format("date(CreationDate) BETWEEN '{0}' AND '{1}'", criteria.InitialDate.Value.ToString("yyyy-MM-dd"), criteria.FinalDate.Value.ToString("yyyy-MM-dd")));
			}
			else if (criteria.InitialDate != null)
			{
				whereList.Add(string.Format("date(CreationDate) >= '{0}'", criteria.InitialDate.Value.ToString("yyyy-MM-dd")));
			}
			else if (criteria.FinalDate != null)
			{
				whereList.Add(string.Format("date(CreationDate) <= '{0}'", criteria.FinalDate.Value.ToString("yyyy-MM-dd")));
			}

			// With no conditions an empty string is used rather than a bare "WHERE", which would
			// be invalid SQL.
			string where = whereList.Count > 0 ? "WHERE " + string.Join(" AND ", whereList.ToArray()) : "";

			// The WHERE text is placed after the type and series joins in both branches, so
			// conditions may also name columns from those joined tables. UNION ALL keeps
			// duplicates, so an id present in both tables is returned twice. The outer query
			// projects Id only and sorts ascending.
			string SQL = $" SELECT Id FROM " + $"  (" + $"  SELECT DocumentsHeaders.Id AS Id FROM DocumentsHeaders " + $"  left join XConfigDocumentsTypes on " +
	$"  DocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id " + $"  left join XConfigDocumentsSeries on " + $"  DocumentsHeaders.SerieId = XConfigDocumentsSeries.Id " + $"  {where}" + $"  UNION ALL " + $"  SELECT DocHeadersManual.Id AS Id FROM DocHeadersManual" + $"  left join XConfigDocumentsTypes on " + $"  DocHeadersManual.DocumentTypeId = XConfigDocumentsTypes.Id " + $"  left join XConfigDocumentsSeries on " + $"  DocHeadersManual.SerieId = XConfigDocumentsSeries.Id " + $"  {where}" + $"  ) as DocHeaders" + $"  ORDER BY Id ";

			// A null table is tolerated below and gives an empty list.
			DataTable dt = _currentDb.GetDataTable(SQL);
			if (dt != null)
			{
				// Pre-sizes the list to the row count so the loop adds rows without regrowing it.
				l.Capacity = dt.Rows.Count;
				for (int i = 0; i < dt.Rows.Count; i++)
				{
					// Column 0 is Id; Convert.ToInt32 accepts whatever numeric type the provider
					// returns.
					l.Add(Convert.ToInt32(dt.Rows[i][0]));
				}
			}
			return l;
		}

		#endregion

		/// <summary>
		/// When filterDate is false the condition stays empty and all headers are returned. When it
		/// is true, both dates are inclusive and compared by day only. No row limit is applied.
		/// </summary>
		public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
		{
			string where = "";
			if (filterDate)
			{
				where = "WHERE date(CreationDate) BETWEEN '" + initialDate.ToString("yyyy-MM-dd") + "' AND '" + finalDate.ToString("yyyy-MM-dd") + "'";
			}
			return GetAllHeaders(where, null);
		}

		/// <summary>
		/// GetConditions builds the WHERE string from the criteria, and limitCriteria is passed
		/// through unchanged to apply paging.
		/// </summary>
		public List<DocumentHeaderBE> GetAllHeaders(DocumentSelectionCriteria criteria, bool LoadFullData = false, LimitSelectionCriteria limitCriteria = null)
		{


			return GetAllHeaders(GetConditions(criteria), limitCriteria);
		}

		/// <summary>
		/// whereCondition must be empty or a complete "WHERE ..." clause, because it is inserted
		/// verbatim into each union branch.
		/// </summary>
		internal List<DocumentHeaderBE> GetAllHeaders(string whereCondition, LimitSelectionCriteria limiCriteria = null)
		{
			try
			{
				// Both branches share this list, so UNION ALL lines the columns up by position.
				// The ifnull defaults replace NULLs: load and unload dates fall back to
				// CreationDate, amounts to 0, text to '' and TaxRegionId to 1. Any column added
				// here must exist in both tables.
				string HEADERFIELDS =
				"   Id,    Terminal,    Session,    Shift, \tSaleZoneAreaObjectId, \tSerieId, \tNumber,    TotalCustomers, \tOsDate, \tCreationDate,    CreationUserId, \tCloseUserId, \tCloseDate, \tEntityKeyId, \tEntityDescription, \tEntityAddress, \tEntityPostalCode,    EntityCity, \tEntityState, \tEntityVat, \tCurrencyId, \tCurrencyRate,    Discount, \tDiscountValue, \tRoundValue,    TotalIncome, \tTotalTaxes, \tTotalDiscounts,    Total, \tPaymentType, \tDocumentCopy, \tDeleted,    SignatureHashPT,    SignatureVersionPT, \tSignatureStampPT, \tNumDocCX, \tSubTotalReference, \tDocReference, \tExtraDocReference, \tDocumentTypeId, \tIdShop,    DueDate, \tifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate, \tifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate, \tLoadPlaceDescription, \tUnLoadPlaceDescription, \tCarrierDescription,    InvoiceType,   NumberPersons,    ifnull(HoldingTaxValue,0) as HoldingTaxValue,    ifnull(TotalHoldingTaxes,0) as TotalHoldingTaxes,    ifnull(DueValue,0) as DueValue,    ifnull(ATDocCodeId,'') as ATDocCodeId,    ifnull(StatusReason,'') as StatusReason,   ifnull(EmissionReason,'') as EmissionReason,   DocumentKeyId,    ifnull(NumberCopies,0) as NumberCopies,    ifnull(PaymentModeId, 0) as PaymentModeId,    PaymentDivisionDiscount,    TotalServiceTax,    Guid,    HasTaxIncludedPrices,    DiscountPercent1,    DiscountPercent2,    DiscountPercent3,    LineDiscountAmount,    PaidAmount,    AdvancementAmount,    TotalNetamount,    TotalTaxAmount,    EntityCountry,    CashierFlow,    ifnull(EntityAddressId,0) as EntityAddressId,    ifnull(TaxRegionId,1) as TaxRegionId,    obs,    CheckingAccountFlow ";

				// XConfigDocumentsTypes is joined after the union and supplies the Description
				// column read below. Rows are ordered by SerieId and then by Id descending. The
				// <<HEADERFIELDS>> and <<LIMIT>> placeholders are replaced next.
				string SQL = $" SELECT * FROM " +
				$"  (" +
					$"  SELECT <<HEADERFIELDS>> " +
					$"  FROM DocumentsHeaders " +
					$"  {whereCondition}" +
				$"  UNION all " +
				$"  SELECT <<HEADERFIELDS>> " +
					$"  FROM DocHeadersManual " +
					$"  {whereCondition}" +
				$"  ) as DocHeaders " +
				$"  left join XConfigDocumentsTypes on " +
				$"  DocHeaders.DocumentTypeId = XConfigDocumentsTypes.Id " +
				$"  ORDER BY DocHeaders.SerieId, DocHeaders.Id DESC <<LIMIT>>";

				SQL = SQL.Replace("<<HEADERFIELDS>>", HEADERFIELDS);

				// A LIMIT is added only when Take is positive, with Skip as the offset; for
				// example Skip 20 and Take 10 give " LIMIT 20, 10 ", which returns rows 21 to 30
				// of the sorted set. In every other case the placeholder is removed so no literal
				// text is left in the SQL.
				if (limiCriteria != null)
				{
					if (limiCriteria.Take > 0)
					{
						SQL = SQL.Replace("<<LIMIT>>", string.Format(" LIMIT {0}, {1} ", limiCriteria.Skip, limiCriteria.Take));
					}
					else
					{
						SQL = SQL.Replace("<<LIMIT>>", "");
					}
				}
				else
				{
					SQL = SQL.Replace("<<LIMIT>>", "");
				}


				// A null table skips mapping, and an empty list is returned.
				DataTable dt = _currentDb.GetDataTable(SQL);

				List<DocumentHeaderBE> lDHBE = new List<DocumentHeaderBE>();

				if (dt != null)
				{
					for (int i = 0; i < dt.Rows.Count; i++)
					{
						DocumentHeaderBE newHeaderLine = new DocumentHeaderBE();
						DataRow dr = dt.Rows[i];

						// Id is the only column read without a null check. Every other guarded
						// column that is NULL leaves its property at the entity's default.
						newHeaderLine.Id = Convert.ToInt32(dr["Id"]);
						// Integer columns are converted via ToString and Convert, so values stored
						// as text or as numbers parse the same way.
						if (!dr.IsNull("Terminal")) { newHeaderLine.Terminal = Convert.ToInt32(dr["Terminal"].ToString()); }
						if (!dr.IsNull("Session")) { newHeaderLine.Session = Convert.ToInt32(dr["Session"].ToString()); }
						if (!dr.IsNull("Shift")) { newHeaderLine.Shift = Convert.ToInt32(dr["Shift"].ToString()); }
						if (!dr.IsNull("SaleZoneAreaObjectId")) { newHeaderLine.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString()); }
						if (!dr.IsNull("SerieId")) { newHeaderLine.SerieId = Convert.ToInt32(dr["SerieId"].ToString()); }
						if (!dr.IsNull("Number")) { newHeaderLine.Number = Convert.ToInt32(dr["Number"].ToString()); }
						if (!dr.IsNull("OsDate")) { newHeaderLine.OsDate = Convert.ToDateTime(dr["OsDate"].ToString()); }
						if (!dr.IsNull("CreationDate")) { newHeaderLine.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString()); }
						if (!dr.IsNull("CreationUserId")) { newHeaderLine.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString()); }
						if (!dr.IsNull("CloseUserId")) { newHeaderLine.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString()); }
						if (!dr.IsNull("CloseDate")) { newHeaderLine.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString()); }
						if (!dr.IsNull("EntityKeyId")) { newHeaderLine.EntityKeyId = dr["EntityKeyId"].ToString(); }
						if (!dr.IsNull("EntityDescription")) { newHeaderLine.EntityDescription = dr["EntityDescription"].ToString(); }
						if (!dr.IsNull("EntityAddress")) { newHeaderLine.EntityAddress = dr["EntityAddress"].ToString(); }
						if (!dr.IsNull("EntityPostalCode")) { newHeaderLine.EntityPostalCode = dr["EntityPostalCode"].ToString(); }
						if (!dr.IsNull("EntityCity")) { newHeaderLine.EntityCity = dr["EntityCity"].ToString(); }
						if (!dr.IsNull("EntityState")) { newHeaderLine.EntityState = dr["EntityState"].ToString(); }
						if (!dr.IsNull("EntityVat")) { newHeaderLine.EntityVat = dr["EntityVat"].ToString(); }
						if (!dr.IsNull("CurrencyId")) { newHeaderLine.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString()); }
						// Decimal amounts are parsed from their text form through
						// StringUtils.StringToDecimal.
						if (!dr.IsNull("CurrencyRate")) { newHeaderLine.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString()); }
						if (!dr.IsNull("Discount")) { newHeaderLine.Discount = dr["Discount"].ToString(); }
						if (!dr.IsNull("DiscountValue")) { newHeaderLine.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString()); }
						if (!dr.IsNull("RoundValue")) { newHeaderLine.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString()); }
						// Math.Abs stores the three totals as magnitudes regardless of the stored
						// sign, e.g. -12.50 becomes 12.50.
						if (!dr.IsNull("TotalIncome")) { newHeaderLine.TotalIncome = Math.Abs(StringUtils.StringToDecimal(dr["TotalIncome"].ToString())); }
						if (!dr.IsNull("TotalTaxes")) { newHeaderLine.TotalTaxes = Math.Abs(StringUtils.StringToDecimal(dr["TotalTaxes"].ToString())); }
						if (!dr.IsNull("TotalDiscounts")) { newHeaderLine.TotalDiscounts = Math.Abs(StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString())); }
						// Total is also rounded to two decimals: a stored -10.456 becomes 10.46.
						if (!dr.IsNull("Total")) { newHeaderLine.Total = Math.Round(Math.Abs(StringUtils.StringToDecimal(dr["Total"].ToString())), 2); }
						if (!dr.IsNull("PaymentType")) { newHeaderLine.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString()); }
						// The database type is passed so DbUtil.GetBoolean can interpret the
						// stored flag value for that database.
						if (!dr.IsNull("DocumentCopy")) { newHeaderLine.DocumentCopy = DbUtil.GetBoolean(_currentDb.DbType, dr["DocumentCopy"]); }
						if (!dr.IsNull("Deleted")) { newHeaderLine.Deleted = DbUtil.GetBoolean(_currentDb.DbType, dr["Deleted"]); }
						if (!dr.IsNull("TotalCustomers")) { newHeaderLine.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString()); }
						if (!dr.IsNull("SignatureHashPT")) { newHeaderLine.SignatureHashPT = dr["SignatureHashPT"].ToString(); }
						if (!dr.IsNull("SignatureVersionPT")) { newHeaderLine.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString()); }
						if (!dr.IsNull("SignatureStampPT")) { newHeaderLine.SignatureStampPT = dr["SignatureStampPT"].ToString(); }
						if (!dr.IsNull("NumDocCX")) { newHeaderLine.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString()); }
						if (!dr.IsNull("SubTotalReference")) { newHeaderLine.SubTotalReference = dr["SubTotalReference"].ToString(); }
						if (!dr.IsNull("DocReference")) { newHeaderLine.DocReference = dr["DocReference"].ToString(); }
						if (!dr.IsNull("DocumentTypeId")) { newHeaderLine.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString()); }
						// Description comes from the left-joined XConfigDocumentsTypes and is NULL
						// when no type matches DocumentTypeId.
						if (!dr.IsNull("Description")) { newHeaderLine.DocumentTypeDescriptionHolder = dr["Description"].ToString(); }
						if (!dr.IsNull("IdShop")) { newHeaderLine.IdShop = Convert.ToInt32(dr["IdShop"].ToString()); }
						// DueDate is converted directly from the column value rather than through
						// its string form.
						if (!dr.IsNull("DueDate")) { newHeaderLine.DueDate = Convert.ToDateTime(dr["DueDate"]); }
						// Because of the ifnull in the SELECT, these dates are NULL only when
						// CreationDate is NULL as well.
						if (!dr.IsNull("LoadPlaceDate")) { newHeaderLine.LoadPlaceDate = Convert.ToDateTime(dr["LoadPlaceDate"].ToString()); }
						if (!dr.IsNull("UnloadPlaceDate")) { newHeaderLine.UnloadPlaceDate = Convert.ToDateTime(dr["UnloadPlaceDate"].ToString()); }
						if (!dr.IsNull("LoadPlaceDescription")) { newHeaderLine.LoadPlaceDescription = dr["LoadPlaceDescription"].ToString(); }
						if (!dr.IsNull("UnloadPlaceDescription")) { newHeaderLine.UnloadPlaceDescription = dr["UnloadPlaceDescription"].ToString(); }
						if (!dr.IsNull("CarrierDescription")) { newHeaderLine.CarrierDescription = dr["CarrierDescription"].ToString(); }
						if (!dr.IsNull("NumberPersons")) { newHeaderLine.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString()); }
						if (!dr.IsNull("HoldingTaxValue")) { newHeaderLine.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString()); }
						if (!dr.IsNull("TotalHoldingTaxes")) { newHeaderLine.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString()); }
						if (!dr.IsNull("DueValue")) { newHeaderLine.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString()); }
						if (!dr.IsNull("ATDocCodeId")) { newHeaderLine.ATDocCodeId = dr["ATDocCodeId"].ToString(); }
						if (!dr.IsNull("StatusReason")) { newHeaderLine.StatusReason = dr["StatusReason"].ToString(); }
						if (!dr.IsNull("EmissionReason")) { newHeaderLine.EmissionReason = dr["EmissionReason"].ToString(); }
						if (!dr.IsNull("DocumentKeyId")) { newHeaderLine.DocumentKeyId = dr["DocumentKeyId"].ToString(); }
						if (!dr.IsNull("InvoiceType")) { newHeaderLine.InvoiceType = dr["InvoiceType"].ToString(); }


						// int.TryParse sets the out value to 0 on failure, so non-numeric text
						// gives 0 copies instead of an exception.
						int NumberCopies = 0; if (!dr.IsNull("NumberCopies")) { int.TryParse(dr["NumberCopies"].ToString(), out NumberCopies); }
						newHeaderLine.NumberCopies = NumberCopies;

						// No null check is needed here: the SELECT maps NULL to 0, and a DBNull
						// would give an empty string that TryParse turns into 0.
						int PaymentModeId = 0; int.TryParse(dr["PaymentModeId"].ToString(), out PaymentModeId);
						newHeaderLine.PaymentModeId = PaymentModeId;
						if (!dr.IsNull("PaymentDivisionDiscount")) { newHeaderLine.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString()); }
						if (!dr.IsNull("TotalServiceTax")) { newHeaderLine.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString()); }
						// An empty string is skipped because new Guid("") throws. Non-empty text
						// that is not a GUID still throws, and the catch below turns that into a
						// null result for the whole call.
						if (!dr.IsNull("Guid") && !string.IsNullOrEmpty(dr["Guid"].ToString()))
						{
							newHeaderLine.Guid = new Guid(dr["Guid"].ToString());
						}
						// Sets an explicit false when the column is NULL.
						if (!dr.IsNull("HasTaxIncludedPrices")) { newHeaderLine.HasTaxIncludedPrices = DbUtil.GetBoolean(_currentDb.DbType, dr["HasTaxIncludedPrices"]); }
						else { newHeaderLine.HasTaxIncludedPrices = false; }

						// These three decimals have no ifnull in the SELECT, so NULL leaves the
						// property at its default.
						if (!dr.IsNull("DiscountPercent1")) { newHeaderLine.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString()); }
						if (!dr.IsNull("DiscountPercent2")) { newHeaderLine.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString()); }
						if (!dr.IsNull("DiscountPercent3")) { newHeaderLine.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString()); }
						if (!dr.IsNull("LineDiscountAmount")) { newHeaderLine.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString()); }
						if (!dr.IsNull("PaidAmount")) { newHeaderLine.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString()); }
						if (!dr.IsNull("AdvancementAmount")) { newHeaderLine.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString()); }
						if (!dr.IsNull("TotalNetAmount")) { newHeaderLine.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString()); }
						if (!dr.IsNull("TotalTaxAmount")) { newHeaderLine.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString()); }
						if (!dr.IsNull("EntityAddressId")) { newHeaderLine.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString()); }
						if (!dr.IsNull("EntityCountry")) { newHeaderLine.EntityCountry = dr["EntityCountry"].ToString(); }
						if (!dr.IsNull("ExtraDocReference")) { newHeaderLine.ExtraDocReference = dr["ExtraDocReference"].ToString(); }
						if (!dr.IsNull("CashierFlow")) { newHeaderLine.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString()); }
						// The fallback of 1 matches the ifnull default in the SELECT, so both
						// paths agree.
						if (!dr.IsNull("TaxRegionId")) { newHeaderLine.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString()); }
						else { newHeaderLine.TaxRegionId = 1; }
						if (!dr.IsNull("CheckingAccountFlow")) { newHeaderLine.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString()); }
						// The column is selected as lowercase "obs" and read by that name.
						if (!dr.IsNull("obs")) { newHeaderLine.Obs = dr["obs"].ToString(); }

						// Rows are added in the SQL order, so the list keeps the series grouping
						// and descending ids.
						lDHBE.Add(newHeaderLine);
					}
					return lDHBE;
				}
				return lDHBE;
			}
			catch (Exception ex)
			{
				// Any failure in building, querying or mapping is logged and returns null instead
				// of a partial list, so callers must check for null as well as for an empty list.
				Log.Write(ex);
				return null;
			}
		}

		#endregion
	}
}
