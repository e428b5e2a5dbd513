/*
 * Reads document data from the database held in _currentDb, which both constructors set and every
 * query here goes through. GetNegativeLines runs a parameterized query for document body lines
 * with a negative Total in a date window and returns their number, series and document type.
 * GetAllDocumentHeaderBetween builds one UNION ALL query over three header tables and narrows it
 * to one certification number. It then maps each reader row, field by field, into a
 * DocumentHeaderBE. Both methods catch and log every exception. After a failure the negative-lines
 * method returns whatever it had collected, while the header method returns null, so its callers
 * can tell a failed read from an empty range.
 */
using System; 
using System.Collections.Generic; 
using System.Data; 
using System.Text; 
using System.Security.Cryptography; 
using System.Data.Common; 
using RalnoRa.Entities; 
using RalnoRa.Utils;
using System.Globalization;
using RalnoRa.Data.Document;

namespace RalnoRa.Data.Document
{
	public partial class SaftDocumentProvider
	{
		/// <summary>
		/// The database against which queries will be performed by the provider
		/// </summary>

		static Dictionary<string, int> documentsWithoutClientInformation = null;
		/// <summary>
		/// Constructs a DocumentProvider that will perform its queries against the current
		/// database (Db.CurrentDatabase).
		/// </summary>
		public SaftDocumentProvider ()
		{
			// Reads Db.CurrentDatabase once, at construction, and keeps that reference for every
			// later query made through this instance.
			_currentDb = Db.CurrentDatabase;
		}
	
		/// <summary>
		/// Constructs a DocumentProvider that performs its queries against the specified DbUniversal.
		/// </summary>
		/// <param name="context">
		/// A <see cref="DbUniversal"/> that specifies the database against which the provider will
		/// perform its queries.
		/// </param>
		public SaftDocumentProvider (DbUniversal context)
		{
			// The context is stored as given. If it is null, a query method fails inside its try
			// block, logs the exception and returns its empty list or null.
			_currentDb = context;
		}
		
	    /// <summary>
	    /// Returns one entry per document body line whose Total is below zero and whose close date
	    /// lies in the range. The end bound applies date() to closedate, so every time on the end
	    /// day is kept; a line closed in the evening of the end day passes. The start bound
	    /// compares the raw closedate with the start day's text, so anything from that day's
	    /// midnight on passes.
	    /// </summary>
	    public List<CommonStructures.NegativeLinesStruct> GetNegativeLines(DateTime startDate, DateTime endDate)
        {
	        // Created before the try so the method always returns a list. On failure the list
	        // holds the rows converted before the exception; otherwise it holds every matching
	        // row.
	        List<CommonStructures.NegativeLinesStruct> lstNegativeLines = new List<CommonStructures.NegativeLinesStruct>();
	        try 
	        {
		        // Two slots, one for each named placeholder in the query below.
		        DbParameter [] parameters = new DbParameter[2];
		        // Only Number, SerieId and DocumentTypeId are read back. There is no ORDER BY, so
		        // rows come in whatever order the database returns them.
		        string query = @"SELECT Number, 
				              SerieId, 
				              DocumentTypeId 
				        FROM documentsbodys 
				        WHERE Total < 0 
				           AND    closedate >= @p_startDate 
				           AND    date(closedate) <= @p_endDate;";
		        // Only the date part of each DateTime reaches the query, as yyyy-MM-dd text. Any
		        // time of day the caller sets on startDate or endDate is dropped.
		        parameters[0] = _currentDb.CreateParameter("@p_startDate", startDate.ToString("yyyy-MM-dd"));
		        parameters[1] = _currentDb.CreateParameter("@p_endDate", endDate.ToString("yyyy-MM-dd"));
        		
		        // A null table and a table with no rows both lead straight to the empty list.
		        DataTable  tbl = _currentDb.GetDataTable(query, parameters);
		        if(tbl != null && tbl.Rows.Count > 0)
		        {
			        foreach(DataRow row in tbl.Rows)
			        {
				        // A fresh struct per row, so a NULL column keeps its default value instead
				        // of carrying the previous row's value.
				        CommonStructures.NegativeLinesStruct negativeLines = new CommonStructures.NegativeLinesStruct();
				        // Values pass through ToString and Convert.ToInt32, so a column stored as
				        // text or as any integer type is accepted. Text that is not a whole
				        // integer throws FormatException, which ends the loop and leaves only the
				        // earlier rows in the list.
				        if (!row.IsNull ("DocumentTypeId"))
					        negativeLines.DocumentTypeId = Convert.ToInt32(row ["DocumentTypeId"].ToString ());
				        if (!row.IsNull ("SerieId"))
                            negativeLines.SerieId = Convert.ToInt32(row ["SerieId"].ToString());
				        if (!row.IsNull ("Number"))
					        negativeLines.Number = Convert.ToInt32(row ["Number"].ToString ());
                        lstNegativeLines.Add(negativeLines);
			        }
		        }
	        }
	        catch (Exception exc)
	        {
		        // A failure from the query or from a conversion is only logged. An empty or short
		        // result can therefore mean either no matching lines or an interrupted read.
		        Log.Write(exc); 
	        }
	        return lstNegativeLines;
        }
	
		/// <summary>
		/// Returns the list of DocumentHeaderBE from DocumentsHeaders between the dates specified
		/// </summary>
		public List<DocumentHeaderBE> GetAllDocumentHeaderBetween (DateTime StartDate, DateTime EndDate, string certificationNumber)
		{
			// Declared outside the try so the catch block can close the reader if the exception
			// came while it was open.
			DbDataReader drDocViewEntity = null;
			// Holds the row currently being mapped. The catch block uses it to log which document
			// was being read when the failure happened.
			DocumentHeaderBE DocViewEntity = null;
			try 
			{
				// Three SELECTs with the same column list are joined by UNION ALL, so the order
				// and count of columns must stay identical in all three whenever a column is added
				// or removed. The first reads DocumentsHeaders and the third DocHeadersManual,
				// both with Anulado and Deleted set to 0. The second reads DocHeadersCanceled with
				// both set to 1. Each branch keeps rows whose creation day is inside the range,
				// whose series is not SourceBilling.Z, whose series has the requested
				// certification number and whose InvoiceType is FT, VD, NC, ND, FS or FR.
				string query = " Select   *" +
					" from  " +
					" (SELECT   " + 
					"		0 as Anulado,  " +
					"			DB.Id,  " +
					"			Terminal,  " +
					"			Session,  " +
					"			Shift,  " +
					"			SaleZoneAreaObjectId,  " +
					"			SerieId,  " +
					"			" + DbUtil.CastToInt(_currentDb.DbType, "Number", 0) + " + 0 as Number,  " +
					"			TotalCustomers,  " +
					"			OsDate,  " +
					"			CreationDate,  " +
					"			CreationUserId,  " +
					"			CloseUserId,  " +
					"			CloseDate,  " +
					"			EntityKeyId,  " +
					"			EntityDescription,  " +
					"			EntityAddress,  " +
					"			EntityPostalCode,  " +
					"			EntityCity,  " +
					"			EntityState,  " +
					"			EntityVat,  " +
                    "           EntityAddressId,  " +
                    "           EntityCountry,  " +
					"			CurrencyId,  " +
					"			CurrencyRate,  " +
					"			Discount,  " +
					"			round((DiscountValue + 0.000000), 6) as DiscountValue,  " +
					"			round((RoundValue + 0.000000), 6) as RoundValue,  " +
					"			round((TotalIncome + 0.000000), 6) as TotalIncome,  " +
					"			round((TotalTaxes + 0.000000), 6) as TotalTaxes,  " +
					"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,  " +
					"			round((Total + 0.000000), 6) as Total,  " +
					"			PaymentType,  " +
					"			DocumentCopy,  " +
					"			0 as Deleted,  " +
					"			SignatureHashPT,  " +
					"			SignatureVersionPT,  " +
					"			SignatureStampPT,  " +
					"			NumDocCX,  " +
					"			SubTotalReference,  " +
					"			DocReference,  " +
					"			DocumentTypeId,  " +
					"			InvoiceType,  " +
					"			DueDate,  " +
					"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,  " +
					"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,  " +
					"			LoadPlaceDescription,  " +
					"			UnLoadPlaceDescription,  " +
					"			CarrierDescription,  " +
					"			DocumentKeyId as keyId,  " +
					"			NumberPersons,  " +
					"			HoldingTaxValue,  " +
					"			TotalHoldingTaxes,  " +
					"			DueValue,  " +
					"			ifnull(ATDocCodeId, '') as ATDocCodeId,  " +
					"			ifnull(StatusReason, '') as StatusReason,  " +
					"			ifnull(EmissionReason, '') as EmissionReason,  " +
					"			xconfigdocumentsseries.EACCode as EACCode,  " +
					"			ifnull(NumberCopies,0) as NumberCopies,  " +
					"			xconfigdocumentsseries.CashRegime as CashRegime,  " +
                    "           xconfigdocumentsseries.SourceBilling as SourceBilling, " +
	                "           LineDiscountAmount, " +
                    "           PaidAmount, " +
                    "           AdvancementAmount, " +
                    "           TotalNetAmount, " +
                    "           TotalTaxAmount, " +
                    "           PaymentModeId, " +
                    "           HasTaxIncludedPrices " +
					"	FROM " +
					" 	DocumentsHeaders as DB " +
					" 	left join xconfigdocumentsseries on DB.SerieId = xconfigdocumentsseries.Id " +
					" 	WHERE " +
					"		(date(DB.CreationDate) >= " + "'" + StartDate.ToString("yyyy-MM-dd") + "')" +
					"		and (date(DB.CreationDate) <= " + "'" + EndDate.ToString("yyyy-MM-dd") + "')" +
                    "           and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + " " +
                    "           <<CERTIFICATIONNUMBER>> " +
					"			and (invoiceType = 'FT' or invoicetype = 'VD' " +
					"			or invoicetype = 'NC' " +
					"			or invoicetype = 'ND' " +
					"			or invoicetype = 'FS' " +
					"			or invoicetype = 'FR') " +
					"UNION ALL " + 
					"SELECT   " + 
					"		1 as Anulado,  " +
					"			DB2.Id,  " +
					"			Terminal,  " +
					"			Session,  " +
					"			Shift,  " +
					"			SaleZoneAreaObjectId,  " +
					"			SerieId,  " +
					"			" + DbUtil.CastToInt(_currentDb.DbType, "Number", 0) + " + 0 as Number,  " +
					"			TotalCustomers,  " +
					"			OsDate,  " +
					"			CreationDate,  " +
					"			CreationUserId,  " +
					"			CloseUserId,  " +
					"			CloseDate,  " +
					"			EntityKeyId,  " +
					"			EntityDescription,  " +
					"			EntityAddress,  " +
					"			EntityPostalCode,  " +
					"			EntityCity,  " +
					"			EntityState,  " +
					"			EntityVat,  " +
                    "           EntityAddressId,  " +
                    "           EntityCountry,  " +
					"			CurrencyId,  " +
					"			CurrencyRate,  " +
					"			Discount,  " +
					"			round((DiscountValue + 0.000000), 6) as DiscountValue,  " +
					"			round((RoundValue + 0.000000), 6) as RoundValue,  " +
					"			round((TotalIncome + 0.000000), 6) as TotalIncome,  " +
					"			round((TotalTaxes + 0.000000), 6) as TotalTaxes,  " +
					"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,  " +
					"			round((Total + 0.000000), 6) as Total,  " +
					"			PaymentType,  " +
					"			DocumentCopy,  " +
					"			1 as Deleted,  " +
					"			SignatureHashPT,  " +
					"			SignatureVersionPT,  " +
					"			SignatureStampPT,  " +
					"			NumDocCX,  " +
					"			SubTotalReference,  " +
					"			DocReference,  " +
					"			DocumentTypeId,  " +
					"			InvoiceType,  " +
					"			DueDate,  " +
					"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,  " +
					"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,  " +
					"			LoadPlaceDescription,  " +
					"			UnLoadPlaceDescription,  " +
					"			CarrierDescription,  " +
					"			DocumentKeyId as keyId,  " +
					"			NumberPersons,  " +
					"			HoldingTaxValue,  " +
					"			TotalHoldingTaxes,  " +
					"			DueValue,  " +
					"			ifnull(ATDocCodeId, '') as ATDocCodeId,  " +
					"			ifnull(StatusReason, '') as StatusReason,  " +
					"			ifnull(EmissionReason, '') as EmissionReason,  " +
					"			xconfigdocumentsseries.EACCode as EACCode,  " +
					"			ifnull(NumberCopies,0) as NumberCopies,  " +
					"			xconfigdocumentsseries.CashRegime as CashRegime,  " +
                    "           xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                    "           LineDiscountAmount, " +
                    "           PaidAmount, " +
                    "           AdvancementAmount, " +
                    "           TotalNetAmount, " +
                    "           TotalTaxAmount, " +
                    "           PaymentModeId, " +
                    "           HasTaxIncludedPrices " +
					"	from " +
					" 	DocHeadersCanceled as DB2 " +
					" 	left join xconfigdocumentsseries on DB2.SerieId = xconfigdocumentsseries.Id " +
					" 	WHERE " +
					"		(date(DB2.CreationDate) >= " + "'" + StartDate.ToString("yyyy-MM-dd") + "')" +
					"			and (date(DB2.CreationDate) <= " + "'" + EndDate.ToString("yyyy-MM-dd") + "')" +
                    "           and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + " " +
                    "           <<CERTIFICATIONNUMBER>> " +
					"			and (invoiceType = 'FT' or invoicetype = 'VD' " +
					"			or invoicetype = 'NC' " +
					"			or invoicetype = 'ND' " +
					"			or invoicetype = 'FS' " +
					"			or invoicetype = 'FR') " +
					"UNION ALL " + 
					"	SELECT   " + 
					"		0 as Anulado,  " +
					"			DB3.Id,  " +
					"			Terminal,  " +
					"			Session,  " +
					"			Shift,  " +
					"			SaleZoneAreaObjectId,  " +
					"			SerieId,  " +
					"			" + DbUtil.CastToInt(_currentDb.DbType, "Number", 0) + " + 0 as Number,  " +
					"			TotalCustomers,  " +
					"			OsDate,  " +
					"			CreationDate,  " +
					"			CreationUserId,  " +
					"			CloseUserId,  " +
					"			CloseDate,  " +
					"			EntityKeyId,  " +
					"			EntityDescription,  " +
					"			EntityAddress,  " +
					"			EntityPostalCode,  " +
					"			EntityCity,  " +
					"			EntityState,  " +
					"			EntityVat,  " +
                    "           EntityAddressId,  " +
                    "           EntityCountry,  " +
					"			CurrencyId,  " +
					"			CurrencyRate,  " +
					"			Discount,  " +
					"			round((DiscountValue + 0.000000), 6) as DiscountValue,  " +
					"			round((RoundValue + 0.000000), 6) as RoundValue,  " +
					"			round((TotalIncome + 0.000000), 6) as TotalIncome,  " +
					"			round((TotalTaxes + 0.000000), 6) as TotalTaxes,  " +
					"			round((TotalDiscounts + 0.000000), 6) as TotalDiscounts,  " +
					"			round((Total + 0.000000), 6) as Total,  " +
					"			PaymentType,  " +
					"			DocumentCopy,  " +
					"			0 as Deleted,  " +
					"			SignatureHashPT,  " +
					"			SignatureVersionPT,  " +
					"			SignatureStampPT,  " +
					"			NumDocCX,  " +
					"			SubTotalReference,  " +
					"			DocReference,  " +
					"			DocumentTypeId,  " +
					"			InvoiceType,  " +
					"			DueDate,  " +
					"			ifnull(LoadPlaceDate, Creationdate) as LoadPlaceDate,  " +
					"			ifnull(UnLoadPlaceDate, Creationdate) as UnLoadPlaceDate,  " +
					"			LoadPlaceDescription,  " +
					"			UnLoadPlaceDescription,  " +
					"			CarrierDescription,  " +
					"			DocumentKeyId as keyId,  " +
					"			NumberPersons,  " +
					"			HoldingTaxValue,  " +
					"			TotalHoldingTaxes,  " +
					"			DueValue,  " +
					"			ifnull(ATDocCodeId, '') as ATDocCodeId,  " +
					"			ifnull(StatusReason, '') as StatusReason,  " +
					"			ifnull(EmissionReason, '') as EmissionReason,  " +
					"			xconfigdocumentsseries.EACCode as EACCode,  " +
					"			ifnull(NumberCopies,0) as NumberCopies,  " +
					"			xconfigdocumentsseries.CashRegime as CashRegime,  " +
                    "           xconfigdocumentsseries.SourceBilling as SourceBilling, " +
                    "           LineDiscountAmount, " +
                    "           PaidAmount, " +
                    "           AdvancementAmount, " +
                    "           TotalNetAmount, " +
                    "           TotalTaxAmount, " +
                    "           PaymentModeId, " +
                    "           HasTaxIncludedPrices " +
					"	from " +
					" 	DocHeadersManual as DB3 " +
					" 	left join xconfigdocumentsseries on DB3.SerieId = xconfigdocumentsseries.Id " +
					" 	WHERE " +
					"		(date(DB3.CreationDate) >= " + "'" + StartDate.ToString("yyyy-MM-dd") + "')" +
					"			and (date(DB3.CreationDate) <= " + "'" + EndDate.ToString("yyyy-MM-dd") + "')" +
                    "           and xconfigdocumentsseries.sourcebilling <> " + (int)SourceBilling.Z + " " +
                    "           <<CERTIFICATIONNUMBER>> " +
					"			and (invoiceType = 'FT' or invoicetype = 'VD' " +
					"			or invoicetype = 'NC' " +
					"			or invoicetype = 'ND' " +
					"			or invoicetype = 'FS' " +
					"			or invoicetype = 'FR')) as querySaft " + 
					" ORDER BY DocumentTypeId " +
					", Cast(SerieId as char) " + 
					", " + DbUtil.CastToInt(_currentDb.DbType, "Number", 0) + "; ";
					
				// NumberStyles.Integer accepts an optional sign and surrounding whitespace, so "
				// 0123 " parses to 123. Writing the long back with the invariant culture means
				// only digits and a sign reach the SQL text. Null, empty or non-numeric input
				// throws here, inside the try, so the method logs the exception and returns null.
				long certNumber = long.Parse(certificationNumber, NumberStyles.Integer, CultureInfo.InvariantCulture);
				// One Replace call fills all three markers, one per branch. The inserted text
				// starts with "and" because each marker sits between other and-joined conditions.
				// For an input of 42, each branch gains the condition
				// xconfigdocumentsseries.CertificationNumber = 42.
				query = query.Replace("<<CERTIFICATIONNUMBER>>", " and xconfigdocumentsseries.CertificationNumber = " + certNumber.ToString(CultureInfo.InvariantCulture));
					
				// Rows arrive sorted by DocumentTypeId, then by SerieId cast to text, then by
				// Number as an integer, and are appended in that order. The text sort puts series
				// 10 before series 2, while the numeric sort puts document 9 before document 10
				// within a series.
				List<DocumentHeaderBE> result = new List<DocumentHeaderBE>();
				// The using block disposes the reader whenever one of the returns below leaves it.
				using (drDocViewEntity = _currentDb.GetDataReader (query))
				{
					// A null reader from GetDataReader is treated as no data and yields the empty
					// list, not null.
					if (drDocViewEntity != null) 
					{
						// A reader without rows also gives the empty list; only an exception
						// produces null.
						if(drDocViewEntity.HasRows)
						{
							// Builds one DocumentHeaderBE per row, in the order the query sorted
							// the rows.
							while (drDocViewEntity.Read ()) 
							{
								// A new entity per row, so fields whose column is NULL keep the
								// entity's default values.
								DocViewEntity = new DocumentHeaderBE ();
								// Each column's ordinal is looked up by name on every row and
								// checked for NULL before the typed getter runs. GetInt32,
								// GetDecimal and the other typed getters rely on the provider
								// returning a compatible type. A getter that throws ends the whole
								// read, and the method returns null rather than a partial list.
								int ordId = drDocViewEntity.GetOrdinal ("Id");
								if (!drDocViewEntity.IsDBNull (ordId))
									DocViewEntity.Id = drDocViewEntity.GetInt32 (ordId);
								int ordTerminal = drDocViewEntity.GetOrdinal ("Terminal");
								if (!drDocViewEntity.IsDBNull (ordTerminal))
									DocViewEntity.Terminal = drDocViewEntity.GetInt32 (ordTerminal);
								int ordSession = drDocViewEntity.GetOrdinal ("Session");
								if (!drDocViewEntity.IsDBNull (ordSession))
									DocViewEntity.Session = drDocViewEntity.GetInt32 (ordSession);
								int ordShift = drDocViewEntity.GetOrdinal ("Shift");
								if (!drDocViewEntity.IsDBNull (ordShift))
									DocViewEntity.Shift = drDocViewEntity.GetInt32 (ordShift);
								int ordSaleZoneAreaObjectId = drDocViewEntity.GetOrdinal ("SaleZoneAreaObjectId");
								if (!drDocViewEntity.IsDBNull (ordSaleZoneAreaObjectId))
									DocViewEntity.SaleZoneAreaObjectId = drDocViewEntity.GetInt32 (ordSaleZoneAreaObjectId);
								int ordSerieId = drDocViewEntity.GetOrdinal ("SerieId");
								if (!drDocViewEntity.IsDBNull (ordSerieId))
									DocViewEntity.SerieId = drDocViewEntity.GetInt32 (ordSerieId);
								// The query selects Number through the DbUtil.CastToInt expression
								// plus 0, the same expression it uses for the final sort.
								int ordNumber = drDocViewEntity.GetOrdinal ("Number");
								if (!drDocViewEntity.IsDBNull (ordNumber))
									DocViewEntity.Number = drDocViewEntity.GetInt32 (ordNumber);
								int ordOsDate = drDocViewEntity.GetOrdinal ("OsDate");
								if (!drDocViewEntity.IsDBNull (ordOsDate))
									DocViewEntity.OsDate = drDocViewEntity.GetDateTime (ordOsDate);
								int ordCreationDate = drDocViewEntity.GetOrdinal ("CreationDate");
								if (!drDocViewEntity.IsDBNull (ordCreationDate))
									DocViewEntity.CreationDate = drDocViewEntity.GetDateTime (ordCreationDate);
								int ordCreationUserId = drDocViewEntity.GetOrdinal ("CreationUserId");
								if (!drDocViewEntity.IsDBNull (ordCreationUserId))
									DocViewEntity.CreationUserId = drDocViewEntity.GetInt32 (ordCreationUserId);
								int ordCloseUserId = drDocViewEntity.GetOrdinal ("CloseUserId");
								if (!drDocViewEntity.IsDBNull (ordCloseUserId))
									DocViewEntity.CloseUserId = drDocViewEntity.GetInt32 (ordCloseUserId);
								int ordCloseDate = drDocViewEntity.GetOrdinal ("CloseDate");
								if (!drDocViewEntity.IsDBNull (ordCloseDate))
									DocViewEntity.CloseDate = drDocViewEntity.GetDateTime (ordCloseDate);
								// The customer fields are copied exactly as stored on the header;
								// this code does not look up any customer record.
								int ordEntityKeyId = drDocViewEntity.GetOrdinal ("EntityKeyId");
								if (!drDocViewEntity.IsDBNull (ordEntityKeyId))
									DocViewEntity.EntityKeyId = drDocViewEntity.GetString (ordEntityKeyId);
								int ordEntityDescription = drDocViewEntity.GetOrdinal ("EntityDescription");
								if (!drDocViewEntity.IsDBNull (ordEntityDescription))
									DocViewEntity.EntityDescription = drDocViewEntity.GetString (ordEntityDescription);
								int ordEntityAddress = drDocViewEntity.GetOrdinal ("EntityAddress");
								if (!drDocViewEntity.IsDBNull (ordEntityAddress))
									DocViewEntity.EntityAddress = drDocViewEntity.GetString (ordEntityAddress);
								int ordEntityPostalCode = drDocViewEntity.GetOrdinal ("EntityPostalCode");
								if (!drDocViewEntity.IsDBNull (ordEntityPostalCode))
									DocViewEntity.EntityPostalCode = drDocViewEntity.GetString (ordEntityPostalCode);
								int ordEntityCity = drDocViewEntity.GetOrdinal ("EntityCity");
								if (!drDocViewEntity.IsDBNull (ordEntityCity))
									DocViewEntity.EntityCity = drDocViewEntity.GetString (ordEntityCity);
								int ordEntityState = drDocViewEntity.GetOrdinal ("EntityState");
								if (!drDocViewEntity.IsDBNull (ordEntityState))
									DocViewEntity.EntityState = drDocViewEntity.GetString (ordEntityState);
								int ordEntityVat = drDocViewEntity.GetOrdinal ("EntityVat");
								if (!drDocViewEntity.IsDBNull (ordEntityVat))
									DocViewEntity.EntityVat = drDocViewEntity.GetString (ordEntityVat);
                                int ordEntityAddressId = drDocViewEntity.GetOrdinal("EntityAddressId");
                                if (!drDocViewEntity.IsDBNull(ordEntityAddressId))
                                    DocViewEntity.EntityAddressId = drDocViewEntity.GetInt32(ordEntityAddressId);
                                int ordEntityCountry = drDocViewEntity.GetOrdinal("EntityCountry");
                                if (!drDocViewEntity.IsDBNull(ordEntityCountry))
                                    DocViewEntity.EntityCountry = drDocViewEntity.GetString(ordEntityCountry);
								int ordCurrencyId = drDocViewEntity.GetOrdinal ("CurrencyId");
								if (!drDocViewEntity.IsDBNull (ordCurrencyId))
									DocViewEntity.CurrencyId = drDocViewEntity.GetInt32 (ordCurrencyId);
								// CurrencyRate and the money columns are read as decimal, which
								// keeps exact values for later arithmetic.
								int ordCurrencyRate = drDocViewEntity.GetOrdinal ("CurrencyRate");
								if (!drDocViewEntity.IsDBNull (ordCurrencyRate))
									DocViewEntity.CurrencyRate = drDocViewEntity.GetDecimal (ordCurrencyRate);
								int ordDiscount = drDocViewEntity.GetOrdinal ("Discount");
								if (!drDocViewEntity.IsDBNull (ordDiscount))
									DocViewEntity.Discount = drDocViewEntity.GetString (ordDiscount);
								// The query returns DiscountValue, RoundValue, TotalIncome,
								// TotalTaxes, TotalDiscounts and Total rounded to six decimal
								// places. A stored 12.3456789, for example, arrives here as
								// 12.345679.
								int ordDiscountValue = drDocViewEntity.GetOrdinal ("DiscountValue");
								if (!drDocViewEntity.IsDBNull (ordDiscountValue))
									DocViewEntity.DiscountValue = drDocViewEntity.GetDecimal (ordDiscountValue);
								int ordRoundValue = drDocViewEntity.GetOrdinal ("RoundValue");
								if (!drDocViewEntity.IsDBNull (ordRoundValue))
									DocViewEntity.RoundValue = drDocViewEntity.GetDecimal (ordRoundValue);
								int ordTotalIncome = drDocViewEntity.GetOrdinal ("TotalIncome");
								if (!drDocViewEntity.IsDBNull (ordTotalIncome))
									DocViewEntity.TotalIncome = drDocViewEntity.GetDecimal (ordTotalIncome);
								int ordTotalTaxes = drDocViewEntity.GetOrdinal ("TotalTaxes");
								if (!drDocViewEntity.IsDBNull (ordTotalTaxes))
									DocViewEntity.TotalTaxes = drDocViewEntity.GetDecimal (ordTotalTaxes);
								int ordTotalDiscounts = drDocViewEntity.GetOrdinal ("TotalDiscounts");
								if (!drDocViewEntity.IsDBNull (ordTotalDiscounts))
									DocViewEntity.TotalDiscounts = drDocViewEntity.GetDecimal (ordTotalDiscounts);
								int ordTotal = drDocViewEntity.GetOrdinal ("Total");
								if (!drDocViewEntity.IsDBNull (ordTotal))
									DocViewEntity.Total = drDocViewEntity.GetDecimal (ordTotal);
								int ordPaymentType = drDocViewEntity.GetOrdinal ("PaymentType");
								if (!drDocViewEntity.IsDBNull (ordPaymentType))
									DocViewEntity.PaymentType = drDocViewEntity.GetInt32 (ordPaymentType);
								int ordDocumentCopy = drDocViewEntity.GetOrdinal ("DocumentCopy");
								if (!drDocViewEntity.IsDBNull (ordDocumentCopy))
									DocViewEntity.DocumentCopy = drDocViewEntity.GetBoolean (ordDocumentCopy);
								// Deleted is not a stored column. The query sets it to 1 for rows
								// from DocHeadersCanceled and to 0 for the other two tables, so it
								// marks which source table the document came from.
								int ordDeleted = drDocViewEntity.GetOrdinal ("Deleted");
								if (!drDocViewEntity.IsDBNull (ordDeleted))
									DocViewEntity.Deleted = drDocViewEntity.GetBoolean (ordDeleted);
								int ordTotalCustomers = drDocViewEntity.GetOrdinal ("TotalCustomers");
								if (!drDocViewEntity.IsDBNull (ordTotalCustomers))
									DocViewEntity.TotalCustomers = drDocViewEntity.GetInt32 (ordTotalCustomers);
								int ordSignatureHashPT = drDocViewEntity.GetOrdinal ("SignatureHashPT");
								// The signature hash, version and stamp are copied as stored;
								// nothing here checks or recomputes them.
								if (!drDocViewEntity.IsDBNull (ordSignatureHashPT))
									DocViewEntity.SignatureHashPT = drDocViewEntity.GetString (ordSignatureHashPT);
								int ordSignatureVersionPT = drDocViewEntity.GetOrdinal ("SignatureVersionPT");
								if (!drDocViewEntity.IsDBNull (ordSignatureVersionPT))
									DocViewEntity.SignatureVersionPT = drDocViewEntity.GetInt32 (ordSignatureVersionPT);
								int ordSignatureStampPT = drDocViewEntity.GetOrdinal ("SignatureStampPT");
								if (!drDocViewEntity.IsDBNull (ordSignatureStampPT))
									DocViewEntity.SignatureStampPT = drDocViewEntity.GetString (ordSignatureStampPT);
								int ordNumDocCX = drDocViewEntity.GetOrdinal ("NumDocCX");
								if (!drDocViewEntity.IsDBNull (ordNumDocCX))
									DocViewEntity.NumDocCX = drDocViewEntity.GetInt32 (ordNumDocCX);
								int ordSubTotalReference = drDocViewEntity.GetOrdinal ("SubTotalReference");
								if (!drDocViewEntity.IsDBNull (ordSubTotalReference))
									DocViewEntity.SubTotalReference = drDocViewEntity.GetString (ordSubTotalReference);
								int ordDocReference = drDocViewEntity.GetOrdinal ("DocReference");
								if (!drDocViewEntity.IsDBNull (ordDocReference))
									DocViewEntity.DocReference = drDocViewEntity.GetString (ordDocReference);
								int ordDocumentTypeId = drDocViewEntity.GetOrdinal ("DocumentTypeId");
								if (!drDocViewEntity.IsDBNull (ordDocumentTypeId))
									DocViewEntity.DocumentTypeId = drDocViewEntity.GetInt32 (ordDocumentTypeId);
								int ordDueDate = drDocViewEntity.GetOrdinal ("DueDate");
								if (!drDocViewEntity.IsDBNull (ordDueDate))
									DocViewEntity.DueDate = drDocViewEntity.GetDateTime (ordDueDate);
								// The query substitutes CreationDate when LoadPlaceDate is NULL,
								// and does the same for UnLoadPlaceDate. This NULL check therefore
								// fails only when both dates are missing.
								int ordLoadPlaceDate = drDocViewEntity.GetOrdinal ("LoadPlaceDate");
								if (!drDocViewEntity.IsDBNull (ordLoadPlaceDate))
									DocViewEntity.LoadPlaceDate = drDocViewEntity.GetDateTime (ordLoadPlaceDate);
								int ordLoadPlaceDescription = drDocViewEntity.GetOrdinal ("LoadPlaceDescription");
								if (!drDocViewEntity.IsDBNull (ordLoadPlaceDescription))
									DocViewEntity.LoadPlaceDescription = drDocViewEntity.GetString (ordLoadPlaceDescription);
								int ordUnloadPlaceDate = drDocViewEntity.GetOrdinal ("UnloadPlaceDate");
								if (!drDocViewEntity.IsDBNull (ordUnloadPlaceDate))
									DocViewEntity.UnloadPlaceDate = drDocViewEntity.GetDateTime (ordUnloadPlaceDate);
								int ordUnloadPlaceDescription = drDocViewEntity.GetOrdinal ("UnloadPlaceDescription");
								if (!drDocViewEntity.IsDBNull (ordUnloadPlaceDescription))
									DocViewEntity.UnloadPlaceDescription = drDocViewEntity.GetString (ordUnloadPlaceDescription);
								int ordCarrierDescription = drDocViewEntity.GetOrdinal ("CarrierDescription");
								if (!drDocViewEntity.IsDBNull (ordCarrierDescription))
									DocViewEntity.CarrierDescription = drDocViewEntity.GetString (ordCarrierDescription);
								// InvoiceType holds one of the values the query matched: FT, VD,
								// NC, ND, FS or FR.
								int ordInvoiceType = drDocViewEntity.GetOrdinal ("InvoiceType");
								if (!drDocViewEntity.IsDBNull (ordInvoiceType))
									DocViewEntity.InvoiceType = drDocViewEntity.GetString (ordInvoiceType);
								int ordNumberPersons = drDocViewEntity.GetOrdinal ("NumberPersons");
								if (!drDocViewEntity.IsDBNull (ordNumberPersons))
									DocViewEntity.NumberPersons = drDocViewEntity.GetInt32 (ordNumberPersons);
								int ordHoldingTaxValue = drDocViewEntity.GetOrdinal ("HoldingTaxValue");
								if (!drDocViewEntity.IsDBNull (ordHoldingTaxValue))
									DocViewEntity.HoldingTaxValue = drDocViewEntity.GetDecimal (ordHoldingTaxValue);
								int ordTotalHoldingTaxes = drDocViewEntity.GetOrdinal ("TotalHoldingTaxes");
								if (!drDocViewEntity.IsDBNull (ordTotalHoldingTaxes))
									DocViewEntity.TotalHoldingTaxes = drDocViewEntity.GetDecimal (ordTotalHoldingTaxes);
								int ordDueValue = drDocViewEntity.GetOrdinal ("DueValue");
								if (!drDocViewEntity.IsDBNull (ordDueValue))
									DocViewEntity.DueValue = drDocViewEntity.GetDecimal (ordDueValue);
								// The query wraps ATDocCodeId, StatusReason and EmissionReason in
								// ifnull(..., ''). A missing value therefore reaches the entity as
								// an empty string instead of leaving the property unset.
								int ordATDocCodeId = drDocViewEntity.GetOrdinal ("ATDocCodeId");
								if (!drDocViewEntity.IsDBNull (ordATDocCodeId))
									DocViewEntity.ATDocCodeId = drDocViewEntity.GetString (ordATDocCodeId);
								int ordStatusReason = drDocViewEntity.GetOrdinal ("StatusReason");
								if (!drDocViewEntity.IsDBNull (ordStatusReason))
									DocViewEntity.StatusReason = drDocViewEntity.GetString (ordStatusReason);
								int ordEmissionReason = drDocViewEntity.GetOrdinal ("EmissionReason");
								if (!drDocViewEntity.IsDBNull (ordEmissionReason))
									DocViewEntity.EmissionReason = drDocViewEntity.GetString (ordEmissionReason);
								// EACCode, CashRegime and SourceBilling come from the series row
								// joined on SerieId. Every branch's WHERE clause tests series
								// columns, so a header without a matching series row gets NULL in
								// those tests and never reaches this point, despite the left join.
								int ordEACCode = drDocViewEntity.GetOrdinal ("EACCode");
								if (!drDocViewEntity.IsDBNull (ordEACCode))
									DocViewEntity.EACCode = drDocViewEntity.GetString (ordEACCode);
								// The query turns a NULL NumberCopies into 0.
								int ordNumberCopies = drDocViewEntity.GetOrdinal ("NumberCopies");
								if (!drDocViewEntity.IsDBNull (ordNumberCopies))
									DocViewEntity.NumberCopies = drDocViewEntity.GetInt32 (ordNumberCopies);
								int ordCashRegime = drDocViewEntity.GetOrdinal ("CashRegime");
								if (!drDocViewEntity.IsDBNull (ordCashRegime))
									DocViewEntity.CashRegime = drDocViewEntity.GetInt32 (ordCashRegime);
                                // Maps the series' numeric source to a one-letter code.
                                // SourceBilling.M and SourceBilling.D both give M, SourceBilling.I
                                // gives I, and any other value gives P. SourceBilling.Z cannot
                                // appear because the query excludes it.
                                int ordSourceBilling = drDocViewEntity.GetOrdinal("SourceBilling");
                                if (!drDocViewEntity.IsDBNull(ordSourceBilling))
                                {
                                    int sourceBilling = drDocViewEntity.GetInt32(ordSourceBilling);
                                    if (sourceBilling == (int)SourceBilling.M
                                        || sourceBilling == (int)SourceBilling.D)
                                        DocViewEntity.SourceBilling = "M";
                                    else if (sourceBilling == (int)SourceBilling.I)
                                        DocViewEntity.SourceBilling = "I";
                                    else
                                        DocViewEntity.SourceBilling = "P";
                                }
                                else
                                    DocViewEntity.SourceBilling = DocViewEntity.SourceBilling = "P";
	                            
                                // These summary amounts are read as stored, without the six-place
                                // rounding the query applies to the earlier totals.
                                int ordLineDiscountAmount = drDocViewEntity.GetOrdinal("LineDiscountAmount");
                                if (!drDocViewEntity.IsDBNull(ordLineDiscountAmount))
                                    DocViewEntity.LineDiscountAmount = drDocViewEntity.GetDecimal(ordLineDiscountAmount);
                                int ordPaidAmount = drDocViewEntity.GetOrdinal("PaidAmount");
                                if (!drDocViewEntity.IsDBNull(ordPaidAmount))
                                    DocViewEntity.PaidAmount = drDocViewEntity.GetDecimal(ordPaidAmount);
                                int ordAdvancementAmount = drDocViewEntity.GetOrdinal("AdvancementAmount");
                                if (!drDocViewEntity.IsDBNull(ordAdvancementAmount))
                                    DocViewEntity.AdvancementAmount = drDocViewEntity.GetDecimal(ordAdvancementAmount);
                                int ordTotalNetAmount = drDocViewEntity.GetOrdinal("TotalNetAmount");
                                if (!drDocViewEntity.IsDBNull(ordTotalNetAmount))
                                    DocViewEntity.TotalNetAmount = drDocViewEntity.GetDecimal(ordTotalNetAmount);
                                int ordTotalTaxAmount = drDocViewEntity.GetOrdinal("TotalTaxAmount");
                                if (!drDocViewEntity.IsDBNull(ordTotalTaxAmount))
                                    DocViewEntity.TotalTaxAmount = drDocViewEntity.GetDecimal(ordTotalTaxAmount);
                                int ordPaymentModeId = drDocViewEntity.GetOrdinal("PaymentModeId");
                                if (!drDocViewEntity.IsDBNull(ordPaymentModeId))
                                    DocViewEntity.PaymentModeId = drDocViewEntity.GetInt32(ordPaymentModeId);
                                int ordHasTaxIncludedPrices = drDocViewEntity.GetOrdinal("HasTaxIncludedPrices");
                                if (!drDocViewEntity.IsDBNull(ordHasTaxIncludedPrices))
                                    DocViewEntity.HasTaxIncludedPrices = drDocViewEntity.GetBoolean(ordHasTaxIncludedPrices);

                                // The entity is added only after every field is set, so a failure
                                // partway through a row never adds a partly filled document.
                                result.Add(DocViewEntity);
							}
							
							// Closes the reader as soon as all rows are consumed, before the using
							// block disposes it on return.
							if (!drDocViewEntity.IsClosed) 
							{
								drDocViewEntity.Close ();
								drDocViewEntity.Dispose ();
							}
							return result;
							
						}//if rows
						// Reached when the reader is open but returned no rows.
						return result;
					}
					// Reached when GetDataReader returned null.
					return result;
				}
			}
			catch (Exception exc)
			{
				// The reader is closed only if it was opened and is still open. An exception
				// before GetDataReader, such as an unparsable certification number, leaves
				// drDocViewEntity null.
				if (drDocViewEntity != null && !drDocViewEntity.IsClosed) 
				{
					drDocViewEntity.Close();
					drDocViewEntity.Dispose();
				}
				Log.Write(exc); 
				// DocViewEntity refers to the most recent row being mapped, so this logs its type,
				// series and number as far as they had been filled. Fields not yet reached show
				// their defaults. If the failure came before the first row, nothing extra is
				// logged.
				if(DocViewEntity != null)
					Log.Write("LastDocument:" + DocViewEntity.DocumentTypeId + " " + DocViewEntity.SerieId + "/" + DocViewEntity.Number);
				// Null, unlike the empty list on the success paths, tells the caller that the read
				// failed.
				return null;
			}	
		}
    }
}
