/*
 * Reads and writes customer data in SQLite: it turns rows of Entities into Entity objects, works
 * out the next free customer key, builds a report of a customer's due documents, sums a customer's
 * checking-account balance and inserts contact rows. Text values such as key bounds, dates, the
 * customer prefix and license fields are concatenated into SQL after passing through
 * EscapeSqlText. The balance and contact insert instead bind SqliteParameter values. The
 * due-documents report must run its two total queries before the detail query, because those
 * totals are written into the detail SQL as literal columns. Most methods log failures through
 * Log.Write and rethrow them, while the due-documents report logs them and returns null.
 */
namespace RalnoRa.Data {
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;

	using Mono.Data.Sqlite;

	using RalnoRa.Utils;
	using RalnoRa.Entities;

    public partial class SqliteDA {

		/// <summary>
		/// Doubles each single quote so the text can sit between single quotes in a concatenated
		/// SQL literal, e.g. O'Hara becomes O''Hara. Null stays null, and C# concatenation turns
		/// null into an empty string, so a null argument yields an empty literal ''.
		/// </summary>
		private static string EscapeSqlText(string value) {
			return value == null ? null : value.Replace ("'", "''");
		}

		#region SELECT 
		/// <summary>
		/// Builds one Entity per row of Entities. The rows come in Id order and can be limited to a
		/// KeyId range. The result is an empty list when no rows match, and null when GetDataTable
		/// returns null.
		/// </summary>
		public List<Entity> CustomerSelectAll(string firstKeyId = null, string lastKeyId = null) {

			Entity entity;
			List<Entity> entityCollection = new List<Entity> ();

			DataTable dataTable;
			// The type map is loaded once before the loop and indexed by customer KeyId, so each
			// entity is matched to it without a further query.
			EntityTypesProvider providerEntity = new EntityTypesProvider ();
			Dictionary<string, Dictionary<int, EntityTypes>> dicEntityListTypes;
			dicEntityListTypes = providerEntity.GetDicEntityListTypes ();

			string sql = @"Select 
					Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
    				, Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
    				, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
    				, Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
    				, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
    				, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber
					, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
    				, DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid 
					from Entities";

			// The range filter applies only when both bounds are non-empty; a single bound on its
			// own is ignored and every customer is returned. UNSIGNED gives the CAST numeric
			// affinity in SQLite, so keys compare as numbers. With bounds 5 and 20, key 10 is
			// included, although as text '10' sorts before '5'.
			if (!string.IsNullOrEmpty (firstKeyId) 
					&& !string.IsNullOrEmpty(lastKeyId)) {
				sql += 
					" WHERE " +
					"  CAST(KeyId AS UNSIGNED) >= CAST('" + EscapeSqlText (firstKeyId) + "' AS UNSIGNED)" +
					"  AND " +
					"  CAST(KeyId AS UNSIGNED) <= CAST('" + EscapeSqlText (lastKeyId) + "' AS UNSIGNED) ";
			}
			
			// The ordering is appended after the optional WHERE so that it always ends the
			// statement, and it fixes the list order to ascending Id.
			sql += "    ORDER BY Id;";

			try {
				dataTable = this.GetDataTable (sql);

				if (dataTable != null) {

					for (int i = 0; i < dataTable.Rows.Count; i++) {

						DataRow dr = dataTable.Rows[i];
		                
						entity = new Entity ();
						// Id is read without a null check, so every row must hold a numeric Id. An
						// empty value makes Convert.ToInt32 throw, and the catch below logs the
						// error and rethrows it.
						entity.Id = Convert.ToInt32 (dr["Id"].ToString ());
		                
						// Each remaining column is copied only when it is not DBNull, so a null
						// column leaves the Entity property at whatever value a new Entity starts
						// with.
						if (!dr.IsNull ("KeyId"))
							entity.KeyId = dr["KeyId"].ToString ();

						if (!dr.IsNull ("Name"))
							entity.Name = dr["Name"].ToString ();

						if (!dr.IsNull ("Address"))
							entity.Address = dr["Address"].ToString ();

						if (!dr.IsNull ("PostalCode"))
							entity.PostalCode = dr["PostalCode"].ToString ();

						if (!dr.IsNull ("City"))
							entity.City = dr["City"].ToString ();

						if (!dr.IsNull ("State"))
							entity.State = dr["State"].ToString ();

						if (!dr.IsNull ("Country"))
							entity.Country = dr["Country"].ToString ();

						if (!dr.IsNull ("Vat"))
							entity.Vat = dr["Vat"].ToString ();

						if (!dr.IsNull ("BankName"))
							entity.BankName = dr["BankName"].ToString ();

						if (!dr.IsNull ("BankIdentifierCode"))
							entity.BankIdentifierCode = dr["BankIdentifierCode"].ToString ();

						if (!dr.IsNull ("BankIBAN"))
							entity.BankIBAN = dr["BankIBAN"].ToString ();

						if (!dr.IsNull ("BankCardNumber"))
							entity.BankCardNumber = dr["BankCardNumber"].ToString ();

						if (!dr.IsNull ("Phone1"))
							entity.Phone1 = dr["Phone1"].ToString ();

						if (!dr.IsNull ("Phone2"))
							entity.Phone2 = dr["Phone2"].ToString ();

						if (!dr.IsNull ("Phone3"))
							entity.Phone3 = dr["Phone3"].ToString ();

						if (!dr.IsNull ("Phone4"))
							entity.Phone4 = dr["Phone4"].ToString ();

						if (!dr.IsNull ("MobilePhone1"))
							entity.MobilePhone1 = dr["MobilePhone1"].ToString ();

						if (!dr.IsNull ("MobilePhone2"))
							entity.MobilePhone2 = dr["MobilePhone2"].ToString ();

						if (!dr.IsNull ("Fax1"))
							entity.Fax1 = dr["Fax1"].ToString ();

						if (!dr.IsNull ("Fax2"))
							entity.Fax2 = dr["Fax2"].ToString ();

						if (!dr.IsNull ("Email1"))
							entity.Email1 = dr["Email1"].ToString ();

						if (!dr.IsNull ("Email2"))
							entity.Email2 = dr["Email2"].ToString ();

						if (!dr.IsNull ("ContactName"))
							entity.ContactName = dr["ContactName"].ToString ();

						if (!dr.IsNull ("ContactPhone"))
							entity.ContactPhone = dr["ContactPhone"].ToString ();

						if (!dr.IsNull ("ContactEmail"))
							entity.ContactEmail = dr["ContactEmail"].ToString ();

						if (!dr.IsNull ("Obs"))
							entity.Obs = dr["Obs"].ToString ();

						// Integer columns go through ToString and Convert.ToInt32, so stored text
						// such as 3 converts while a value like 3.5 throws a FormatException.
						if (!dr.IsNull ("DefaultRetailPrice"))
							entity.DefaultRetailPrice = Convert.ToInt32 (dr["DefaultRetailPrice"].ToString ());

						if (!dr.IsNull ("DefaultPaymentType"))
							entity.DefaultPaymentType = Convert.ToInt32 (dr["DefaultPaymentType"].ToString ());

						if (!dr.IsNull ("LimitCredit"))
							entity.LimitCredit = StringUtils.StringToDecimal (dr["LimitCredit"].ToString ());

						// Dates are parsed from the column's string form by Convert.ToDateTime,
						// which uses the current culture's date format.
						if (!dr.IsNull ("LastPurchase"))
							entity.LastPurchase = Convert.ToDateTime (dr["LastPurchase"].ToString ());

						if (!dr.IsNull ("Balance"))
							entity.Balance = StringUtils.StringToDecimal (dr["Balance"].ToString ());

						if (!dr.IsNull ("Discount"))
							entity.Discount = StringUtils.StringToDecimal (dr["Discount"].ToString ());

						if (!dr.IsNull ("DateOfBirth"))
							entity.DateOfBirth = Convert.ToDateTime (dr["DateOfBirth"].ToString ());

						if (!dr.IsNull ("Password"))
							entity.Password = dr["Password"].ToString ();

						if (!dr.IsNull ("Latitude"))
							entity.Latitude = dr["Latitude"].ToString ();

						if (!dr.IsNull ("Longitude"))
							entity.Longitude = dr["Longitude"].ToString ();

						if (!dr.IsNull ("AlertCredit"))
							entity.AlertCredit = StringUtils.StringToDecimal (dr["AlertCredit"].ToString ());

						if (!dr.IsNull ("DeliveryTaxItemId"))
							entity.DeliveryTaxItemId = Convert.ToInt32 (dr["DeliveryTaxItemId"].ToString ());

						// Convert.ToBoolean on a string accepts only True or False, in any letter
						// case. Stored text such as 1 therefore throws instead of converting.
						if (!dr.IsNull ("HoldingTax"))
							entity.HoldingTax = Convert.ToBoolean (dr["HoldingTax"].ToString ());

						if (!dr.IsNull ("HoldingTaxAmount"))
							entity.HoldingTaxAmount = StringUtils.StringToDecimal (dr["HoldingTaxAmount"].ToString ());

						if (!dr.IsNull ("HoldingTaxType"))
							entity.HoldingTaxType = Convert.ToInt32 (dr["HoldingTaxType"].ToString ());

						if (!dr.IsNull ("PicturePath"))
							entity.PicturePath = dr["PicturePath"].ToString ();

						if (!dr.IsNull ("AlertMessage"))
							entity.AlertMessage = Convert.ToBoolean (dr["AlertMessage"].ToString ());

						if (!dr.IsNull ("ForbiddenDocuments"))
							entity.ForbiddenDocuments = Convert.ToBoolean (dr["ForbiddenDocuments"].ToString ());

						if (!dr.IsNull ("DefaultPaymentMode"))
							entity.DefaultPaymentMode = Convert.ToInt32 (dr["DefaultPaymentMode"].ToString ());

						if (!dr.IsNull ("SalesMan"))
							entity.SalesMan = Convert.ToInt32 (dr["SalesMan"].ToString ());

						// Only the exact text 0 gives false. Any other non-null value, such as 1,
						// 2 or F, gives true.
						if (!dr.IsNull ("Gender"))
							entity.Gender = (dr["Gender"].ToString () == "0" ? false : true);

						if (!dr.IsNull ("CustomerCardNumber"))
							entity.CustomerCardNumber = Convert.ToInt32 (dr["CustomerCardNumber"].ToString ());

						// The SELECT wraps this column in ifnull, so the database never returns
						// null here. A missing expiration date arrives as the ifnull value and is
						// parsed like a real one.
						if (!dr.IsNull ("CustomerCardExpirationDate"))
							entity.CustomerCardExpirationDate = Convert.ToDateTime (dr["CustomerCardExpirationDate"].ToString ());

						if (!dr.IsNull ("CustomerCardDays"))
							entity.CustomerCardDays = Convert.ToInt32 (dr["CustomerCardDays"].ToString ());

						if (!dr.IsNull ("CarrierDescription"))
							entity.CarrierDescription = dr["CarrierDescription"].ToString ();

						if (!dr.IsNull ("WebSite"))
							entity.WebSite = dr["WebSite"].ToString ();

						if (!dr.IsNull ("FaceBook"))
							entity.FaceBook = dr["FaceBook"].ToString ();

						if (!dr.IsNull ("LinkedIn"))
							entity.LinkedIn = dr["LinkedIn"].ToString ();

						if (!dr.IsNull ("Skype"))
							entity.Skype = dr["Skype"].ToString ();

						if (!dr.IsNull ("CashRegime"))
							entity.CashRegime = Convert.ToInt32 (dr["CashRegime"].ToString ());

						if (!dr.IsNull ("CustomerCard"))
							entity.CustomerCard = dr["CustomerCard"].ToString ();

						// RegionId and PriceLine are forced to 0 both when the column is null and
						// when the customer's KeyId is the text 0. For example, KeyId 0 with
						// RegionId 3 stored still yields RegionId 0.
						if (!dr.IsNull ("RegionId") && entity.KeyId != "0")
							entity.RegionId = Convert.ToInt32 (dr["RegionId"].ToString ());
						else
							entity.RegionId = 0;

						if (!dr.IsNull ("PriceLine") && entity.KeyId != "0")
							entity.PriceLine = Convert.ToInt32 (dr["PriceLine"].ToString ());
						else
							entity.PriceLine = 0;

						if (!dr.IsNull ("IdentificationNumber"))
							entity.IdentificationNumber = dr["IdentificationNumber"].ToString ();

						if (!dr.IsNull("SyncStamp"))
							entity.SyncStamp = Convert.ToDateTime (dr["SyncStamp"].ToString ());
		                
						if(!dr.IsNull("Inactive"))
							entity.Inactive = Convert.ToBoolean (dr["Inactive"].ToString ());

						if(!dr.IsNull("Grouping"))
							entity.Grouping = dr["Grouping"].ToString ();

						// Guid columns need non-null and non-empty text, because new Guid throws
						// on an empty string. Any other text must be in a Guid format the
						// constructor accepts.
						if (!dr.IsNull("PictureId")
							&& !string.IsNullOrEmpty (dr["PictureId"].ToString ()))
							entity.PictureId = new Guid (dr["PictureId"].ToString ());

						if (!dr.IsNull("ThumbId")
							&& !string.IsNullOrEmpty (dr["ThumbId"].ToString ()))
							entity.ThumbId = new Guid (dr["ThumbId"].ToString ());

						if (!dr.IsNull("SchedulerResource")
							&& !string.IsNullOrEmpty (dr["SchedulerResource"].ToString ()))
							entity.SchedulerResource = new Guid (dr["SchedulerResource"].ToString ());

						if (!dr.IsNull ("DeliveryOccurrence"))
							entity.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString ();

						if (!dr.IsNull ("BioGuid"))
							entity.BioGuid = dr["BioGuid"].ToString ();

						if (!dr.IsNull ("SalesZoneId"))
							entity.SalesZoneId = Convert.ToInt32 (dr["SalesZoneId"].ToString ());

						if (!dr.IsNull ("EntityType"))
							entity.EntityType = Convert.ToInt32 (dr["EntityType"].ToString ());

						if (!dr.IsNull ("BankAccount"))
							entity.BankAccount = Convert.ToInt32 (dr["BankAccount"].ToString ());

						if (!dr.IsNull ("Insurance"))
							entity.Insurance = dr["Insurance"].ToString ();

						// EntityGuid is also skipped when it is only whitespace, and it is stored
						// in Entity.Guid rather than in a property named after the column.
						if (!dr.IsNull ("EntityGuid")
							&& !string.IsNullOrWhiteSpace(dr["EntityGuid"].ToString ()))
							entity.Guid = new Guid (dr["EntityGuid"].ToString ());
		                

						// Types are attached only when the map exists and holds this KeyId;
						// customers without an entry keep the Entity's own Types value.
						if (dicEntityListTypes != null && dicEntityListTypes.ContainsKey(entity.KeyId)) {
							entity.Types = dicEntityListTypes[entity.KeyId];
						}

						entityCollection.Add (entity);
					}

					return entityCollection;
				} else {
					// A null table yields null rather than an empty list, so callers must tell no
					// data apart from no customers.
					return null;
				}
			} catch (Exception exception) {
				Log.Write (exception);
				throw exception;
			}
		}
		#endregion

		#region Misc 
		/// <summary>
		/// Returns the next customer key as text, keeping IniFile.CustomersPrefix when it is
		/// non-blank. With prefix C and keys C7 and C12, the query strips the C, takes the maximum
		/// 12, adds 1 and returns C13.
		/// </summary>
		public string GetNextFreeCustomerId(){

			try {
				DataRow dr = null;

				if(IniFile.CustomersPrefix.Trim () != "") {
					// replace removes every occurrence of the prefix in KeyId, not only a leading
					// one. When no key starts with the prefix, max is NULL, NULL + 1 stays NULL
					// and so does the concatenation. The row value is then null and the fallback
					// below returns the prefix followed by 1.
					dr = GetDataRow ("select '" + EscapeSqlText (IniFile.CustomersPrefix.Trim ()) + "' || cast(max(ifnull(cast(replace(KeyId,'" + EscapeSqlText (IniFile.CustomersPrefix.Trim ()) + "','') as INTEGER),0)) + 1 as varchar) FROM Entities " +
									"where KeyId like '" + EscapeSqlText (IniFile.CustomersPrefix.Trim ()) + "%';");
				} else {
					// Without a prefix, keys are cast to int and the highest is incremented. The
					// ifnull gives 1 when Entities has no rows.
					dr = GetDataRow ("Select cast(ifnull( Max(cast(KeyId as int)) + 1,1) as varchar) from Entities");
				}

				// Both a missing row and a null first column fall back to the prefix plus 1, which
				// for an empty prefix is just 1.
				if (dr != null
						&& !dr.IsNull (0))
					return dr[0].ToString ();
				else
					return IniFile.CustomersPrefix + "1";

			} catch(Exception e) {
				Log.Write (e);
				throw e;
			}
		}
		#endregion

		#region Customers Module

		/// <param name="inicialDate">Inicial date. Intervale inicial.</param>
		/// <param name="finalDate">Final date. Intervale final.</param>
		/// <param name="notOverDueDocuments">If set to <c>true</c> not over due document.<c>false</c> over due document.</param>
		public DataTable GetCustomerOverDueDocuments(string customerKeyId, string inicialDate, string finalDate, bool notOverDueDocuments) {

			// Computes two signed totals for one customer and then returns detail rows with those
			// totals repeated on each row. The first total covers documents due in [inicialDate,
			// finalDate) and the second covers documents due on or after finalDate. Both draw on
			// DocumentsHeaders and DocHeadersManual, combined with UNION ALL. Any exception is
			// logged and null is returned instead of being rethrown.
			try {
				// CheckingAccountFlow 1 counts DueValue as positive, 2 as negative and any other
				// flow as 0, and each row is rounded before summing. For example, a flow-1
				// document with 100 due and a flow-2 document with 30 due sum to 70. Documents
				// with 0.01 or less still due are excluded.
				string sqlTotalDueDocuments = @" SELECT SUM(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue " +
													" WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2)) " +
													" FROM " +
													" Entities, " +
													" XConfigDocumentsTypes, " +
													" (SELECT DueValue, " +
													"		EntityKeyId, " +
													"		DueDate, " +
													"		DocumentTypeId " +
													"	FROM DocumentsHeaders " +
													"	UNION ALL " +
													"  SELECT " +
													"		DueValue, " +
													"     	EntityKeyId, " +
													"		DueDate, " +
													"		DocumentTypeId " +
													"	FROM DocHeadersManual " +
													"	) as Documents " +
													" WHERE " +
													" Documents.EntityKeyId = Entities.KeyId " +
													" 	 AND  Documents.DocumentTypeId = XConfigDocumentsTypes.Id " +
													"	 AND DueValue > 0.01 " +
													" 	 AND DATE(DueDate) >= DATE('" + EscapeSqlText (inicialDate) + "') " +
													"	 AND DATE(DueDate) < DATE('" + EscapeSqlText (finalDate) +"')" +
													"	 AND Documents.EntityKeyId = '" + EscapeSqlText (customerKeyId) + "'";

				DataRow drTotalDueDocuments = GetDataRow (sqlTotalDueDocuments);
				decimal dueTotal = 0;
				
				// An aggregate query returns one row even when no document matches, with a DBNull
				// value whose ToString is an empty string.
				if(drTotalDueDocuments != null
					&& drTotalDueDocuments.ItemArray != null
					&& drTotalDueDocuments.ItemArray.Length > 0) {
					StringUtils.TryGetDecimal (drTotalDueDocuments[0].ToString (), out dueTotal);
					// Rounds half away from zero to two places, so 2.345 becomes 2.35, where the
					// default banker's rounding would give 2.34.
					dueTotal = Math.Round (dueTotal, 2, MidpointRounding.AwayFromZero);
				}
						
				// The not-yet-due total has no upper bound on DueDate. It starts exactly where the
				// first total stops, so a document due on finalDate counts here and not above.
				string sqlTotalNotDueDocuments = @"SELECT SUM(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue " +
					" WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2)) " +
					" FROM " +
					" Entities, " +
					" XConfigDocumentsTypes, " +
						" (SELECT DueValue, " +
						"  EntityKeyId, " +
						"  DueDate, " +
						"  DocumentTypeId " +
						"  FROM DocumentsHeaders " +
						"	UNION ALL " +
						"  	SELECT DueValue, " +
						"  	EntityKeyId, " +
						"  	DueDate, " +
						"  	DocumentTypeId " +
						"  	FROM DocHeadersManual " +
						" ) as Documents " +
					" WHERE " +
					"	Documents.EntityKeyId = Entities.KeyId " +
					"	AND Documents.DocumentTypeId = XConfigDocumentsTypes.Id " +
					"	AND DueValue > 0.01 " +
					"	AND DATE(DueDate) >= DATE('" + EscapeSqlText (finalDate) + "') " +
					"	AND Documents.EntityKeyId = '" + EscapeSqlText (customerKeyId) + "'";

				decimal notDueTotal = 0 ;
				drTotalDueDocuments = null;
				drTotalDueDocuments = GetDataRow (sqlTotalNotDueDocuments);
				if(drTotalDueDocuments != null
					&& drTotalDueDocuments.ItemArray != null
					&& drTotalDueDocuments.ItemArray.Length > 0) {
					StringUtils.TryGetDecimal (drTotalDueDocuments[0].ToString (), out notDueTotal);
					notDueTotal = Math.Round (notDueTotal, 2, MidpointRounding.AwayFromZero);
				}

				// Delay is the whole number of days from finalDate to DueDate: a document due ten
				// days after finalDate gives 10, and one due three days before gives -3. The
				// totals are formatted with 0.00 in the current culture, quoted into the SQL, and
				// come back as text columns.
				string sql = 
					" SELECT (XConfigDocumentsTypes.KeyId || ' ' || SerieId  || '/' || Number) as DocId, " +
					"       DATE(CloseDate) as Date, " +
					"       DATE(DueDate) as DueDate, " +
					"       (select cast((julianday(DueDate) - julianday('"+EscapeSqlText (finalDate)+"')) as integer)) as Delay, " +
					"       ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN Total " +
					"			WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (Total * - 1) ELSE 0.000000 END,2) as Value, " +
					"       ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue " +
					"			WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2) as DueValue, " +
					"		'" + EscapeSqlText (SolroMex.ClientComercialName) +"' as LicenseName, " +
					"		'" + EscapeSqlText (SolroMex.ClientAddress)+"' as LicenseAddress, " +
					"		'" + EscapeSqlText (SolroMex.ClientPostalCode)+"' as LicensePostalCode, " +
					"		'" + EscapeSqlText (SolroMex.ClientCity)+"' as LicenseCity, " +
					"		'" + EscapeSqlText (SolroMex.ClientCountry)+"' as LicenseCountry, " +
					"		'" + EscapeSqlText (SolroMex.ClientVat)+"' as LicenseVat, " +
					"       Name as CustomerName, " +
					"       Address as CustomerAddress, " +
					"		PostalCode as CustomerPostalCode, " +
					"		City as CustomerCity, " +
					"		Country as CustomerCountry, " +
					"       Entities.KeyId as CustomerKeyId, " +
					"		'" + dueTotal.ToString ("0.00")+"' as DueTotal, " +
					"       '" + notDueTotal.ToString ("0.00")+"' as NotDueTotal, " +
					"       '" + (dueTotal + notDueTotal).ToString ("0.00") +"' as Total " +
					" FROM " +
					" Entities, " +
					" (SELECT Number, " +
						"		SerieId, " +
						"		DueValue, " +
						"		Total, " +
						"		EntityKeyId, " +
						"		DueDate, " +
						"		CloseDate, " +
						"		DocumentTypeId " +
						" FROM DocumentsHeaders " +
						"UNION ALL " +
						"SELECT Number, " +
						"		SerieId, " +
						"		DueValue, " +
						"		Total, " +
						"     	EntityKeyId, " +
						"		DueDate, " +
						"		CloseDate, " +
						"		DocumentTypeId " +
						" FROM DocHeadersManual " +
						") as Documents, " +
					" XConfigDocumentsTypes " +
					" WHERE " +
					" Documents.EntityKeyId = Entities.KeyId " +
					" AND Documents.DocumentTypeId = XConfigDocumentsTypes.Id " +
					" AND DueValue > 0.01 " +
					" AND DATE(DueDate) >= date('"+EscapeSqlText (inicialDate)+"') ";

				// When notOverDueDocuments is false, the rows are limited to documents due before
				// finalDate. When it is true, documents due on or after finalDate are listed as
				// well.
				if(!notOverDueDocuments) {
					sql += " AND date(DueDate) < date('"+EscapeSqlText (finalDate)+"')";
				}
					
				sql += " AND Documents.EntityKeyId = '" +
					EscapeSqlText (customerKeyId) + "'";
		
				DataTable dt = GetDataTable (sql);

				return dt;
			} catch (Exception e) {
				Log.Write (e);
				return null;
			}
		}

		/// <summary>
		/// Uses DateTime.MaxValue as the cut-off so that every movement of the customer is
		/// included.
		/// </summary>
		public decimal GetCustomerBalance(string customerKeyId){
			return GetCustomerBalance (customerKeyId, DateTime.MaxValue);
		}

		public decimal GetCustomerBalance(string customerKeyId, DateTime balanceDate) {
			try {
				// Rows of type D count as negative, C as positive and any other type as 0, so C
				// 150 and D 40 give 110. Adding 0.000000 makes SQLite do the sums in floating
				// point even for integer totals. Only rows whose RegisterDate falls on or before
				// balanceDate's day count.
				string sql =
					"select" +
					"				round(sum(Total + 0.000000) + 0.000000,2 ) as Total" +
					"				from" +
					"				(" +
					"					select" +
					"						case when Type = 'D' then " +
					"							round(-1 * (Total + 0.000000),2)" +
					"						else case when Type = 'C' then " +
					"							round((Total + 0.000000),2)" +
					"							else " +
					"							round(0,2)" +
					"							end" +
					"						end as Total" +
					"						from CheckingAccountCustomers" +
					"						where" +
					"							customerKeyId = @p_customerKeyId and" +
					"							date(RegisterDate) <= date(@p_balanceDate)" +
					"				) tabx;";

				SqliteParameter[] parameters = new SqliteParameter[2];
				parameters[0] = new SqliteParameter("@p_customerKeyId", DbType.String);
				parameters[0].Value = customerKeyId;

				parameters[1] = new SqliteParameter("@p_balanceDate", DbType.DateTime);
				parameters[1].Value = balanceDate;

				object obj = Db.CurrentDatabase.ExecuteScalarCommand(sql, parameters);

				// Both DBNull and null map to 0, so a customer without matching movements has a
				// balance of 0 rather than an error.
				if (obj is DBNull) {
					return 0;
				} else {
					if(obj == null)
						return 0;

					return StringUtils.StringToDecimal (obj);
				}
			} catch (Exception e) {
				Log.Write (e);
				throw e;
			}
		}
		#endregion


		#region Contacts
		/// <summary>
		/// Inserts one contact row and returns its id. SyncStamp is always the
		/// time of the insert, not a value taken from the contact. Errors are logged and thrown
		/// again.
		/// </summary>
		public int EntityContactsInsert(EntityContactsBE entityContact) {
			SqliteParameter[] parameters = new SqliteParameter[25];
			int res;

			string sql =
				"Insert into CustomersContacts(" +
				"    CustomerKeyId, Name, Sex, BirthDate, Address, Phone1, Phone2, MobilePhone1, MobilePhone2, MobilePhone3" +
				"    , Email1, Email2, Email3, Obs, Title, PostalCode, State, Position, SyncStamp, FaceBook, LinkedIn, Skype, PicturePath, EntityType" +
				")values(" +
				"    @p_customerKeyId, @p_name, @p_sex, @p_birthDate, @p_address, @p_phone1, @p_phone2, @p_mobilePhone1, @p_mobilePhone2" +
				"    , @p_mobilePhone3, @p_email1, @p_email2, @p_email3, @p_obs, @p_title, @p_postalCode, @p_state, @p_position, @p_syncStamp, @p_faceBook, @p_linkedIn, @p_skype, @p_picturePath, @p_entityType" +
				" );";

			try {
				parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
				parameters[0].Value = entityContact.Id;

				parameters[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
				parameters[1].Value = entityContact.EntityKeyId;
				parameters[1].Size = 25;

				parameters[2] = new SqliteParameter("@p_name", DbType.String);
				parameters[2].Value = entityContact.Name;
				parameters[2].Size = 50;

				parameters[3] = new SqliteParameter("@p_sex", DbType.Boolean);
				parameters[3].Value = entityContact.Sex;

				parameters[4] = new SqliteParameter("@p_birthDate", DbType.Date);
				parameters[4].Value = entityContact.BirthDate;

				parameters[5] = new SqliteParameter("@p_address", DbType.String);
				parameters[5].Value = entityContact.Address;
				parameters[5].Size = 255;

				parameters[6] = new SqliteParameter("@p_phone1", DbType.String);
				parameters[6].Value = entityContact.Phone1;
				parameters[6].Size = 20;

				parameters[7] = new SqliteParameter("@p_phone2", DbType.String);
				parameters[7].Value = entityContact.Phone2;
				parameters[7].Size = 20;

				parameters[8] = new SqliteParameter("@p_mobilePhone1", DbType.String);
				parameters[8].Value = entityContact.MobilePhone1;
				parameters[8].Size = 20;

				parameters[9] = new SqliteParameter("@p_mobilePhone2", DbType.String);
				parameters[9].Value = entityContact.MobilePhone2;
				parameters[9].Size = 20;

				parameters[10] = new SqliteParameter("@p_mobilePhone3", DbType.String);
				parameters[10].Value = entityContact.MobilePhone3;
				parameters[10].Size = 20;

				parameters[11] = new SqliteParameter("@p_email1", DbType.String);
				parameters[11].Value = entityContact.Email1;
				parameters[11].Size = 50;

				parameters[12] = new SqliteParameter("@p_email2", DbType.String);
				parameters[12].Value = entityContact.Email2;
				parameters[12].Size = 50;

				parameters[13] = new SqliteParameter("@p_email3", DbType.String);
				parameters[13].Value = entityContact.Email3;
				parameters[13].Size = 50;

				parameters[14] = new SqliteParameter("@p_obs", DbType.String);
				parameters[14].Value = entityContact.Obs;
				parameters[14].Size = 4000;

				parameters[15] = new SqliteParameter("@p_title", DbType.String);
				parameters[15].Value = entityContact.Title;
				parameters[15].Size = 255;

				parameters[16] = new SqliteParameter("@p_postalCode", DbType.String);
				parameters[16].Value = entityContact.PostalCode;
				parameters[16].Size = 255;

				parameters[17] = new SqliteParameter("@p_state", DbType.String);
				parameters[17].Value = entityContact.State;
				parameters[17].Size = 255;

				parameters[18] = new SqliteParameter("@p_position", DbType.String);
				parameters[18].Value = entityContact.Position;
				parameters[18].Size = 255;

				parameters[19] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
				parameters[19].Value = DateTime.Now;

				parameters[20] = new SqliteParameter("@p_faceBook", DbType.String);
				parameters[20].Value = entityContact.FaceBook;

				parameters[21] = new SqliteParameter("@p_linkedIn", DbType.String);
				parameters[21].Value = entityContact.LinkedIn;

				parameters[22] = new SqliteParameter("@p_skype", DbType.String);
				parameters[22].Value = entityContact.Skype;

				parameters[23] = new SqliteParameter("@p_picturePath", DbType.String);
				parameters[23].Value = entityContact.PicturePath;

				// This constructor takes the value directly, so the parameter type is inferred
				// from the boxed int. The enum is stored as its numeric value.
				parameters[24] = new SqliteParameter("@p_entityType", (int)entityContact.EntityType);

				ExecuteCommand (sql, parameters);
				// The id returned is the largest Id in CustomersContacts after the insert, read by
				// a second query rather than taken from the insert statement.
				res = Convert.ToInt32(ExecuteScalarCommand("Select Max(Id) From CustomersContacts;"));
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}

			return res;
		}
		#endregion
    }
}
