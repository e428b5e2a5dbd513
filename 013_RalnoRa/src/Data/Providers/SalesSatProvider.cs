/*
 * Stores and reads rows of the SalesSat table, each linking an access key, sale date, cancel
 * state, total, header Guid and CpfCnpj, through the DbUniversal held in _currentDb. Save inserts
 * a new row or updates only the cancel fields of the row with the same access key, using the
 * parameters built by GetParameters. Lookups by header Guid, by access key or by a raw WHERE
 * clause all map rows through GetFromDataRow. The criteria overload of GetAll joins SalesSat rows
 * with both live and canceled document headers and maps each row into a DocumentHeaderBE, using
 * GetHeaderConditions for the filter text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    using SalesSatBE = RalnoRa.Entities.Brazil.SAT.SalesSatBE;
    /// <summary>
    ///     Summary description for SalesSatProvider.
    /// </summary>
    public class SalesSatProvider
	{
		/// <summary>
		/// Connection used by every query in the class; set once by a constructor and never
		/// replaced.
		/// </summary>
		private readonly DbUniversal _currentDb;

		/// <summary>
		/// Binds to whatever Db.CurrentDatabase returns at construction time; a later change of the
		/// current database does not affect this instance.
		/// </summary>
		public SalesSatProvider()
		{
			_currentDb = Db.CurrentDatabase;
		}

		/// <summary>
		/// Lets the caller choose the database, so the provider can work against a connection other
		/// than the current one.
		/// </summary>
		public SalesSatProvider(DbUniversal currentDb)
		{
			_currentDb = currentDb;
		}

		/// <summary>
		/// Método para obter o próximo Id.
		/// </summary>
		/// <returns>Número</returns>
        public string GetNextId()
		{
            // Formats the next number as a nine-digit string with a dot after each group of three
            // digits.
            int nextIdInt = GetNextIdNumber();
            string nextId = "";
            // Adds one padding character per missing digit, putting a dot after the 3rd and 6th
            // pad, so 42 (2 digits, 7 pads) gives "000.000.0" + "42" = "000.000.042". Dots come
            // only from padding: 1234567 gets two pads and gives "001234567", and a number of 9 or
            // more digits is returned as is.
            for (int i = 1; i <= 9 - nextIdInt.ToString().Length; i++)
            {
                if (i % 3 == 0)
                {
                    nextId += "0.";
                }
                else
                {
                    nextId += "0";
                }
            }
            return nextId + nextIdInt.ToString();
        }

        /// <summary>
        /// Método para obter o próximo Id.
        /// </summary>
        /// <returns>Número</returns>
        public int GetNextIdNumber()
        {
            DataRow dr;
            // ifnull turns the NULL that max() gives on an empty table into 0, so the first id is
            // 1; the value is only read, not reserved.
            dr = _currentDb.GetDataRow("select ifnull(max(id),0) from salessat;");
            // No row at all is treated like an empty table, giving 1.
            if (dr == null)
            {
                return 1;
            }
            else
            {
                // The aggregate comes back as text and is parsed; a non-integer value makes
                // Convert.ToInt32 throw.
                return Convert.ToInt32(dr[0].ToString()) + 1;
            }
        }

		/// <summary>
		/// Método para gravar informação sobre documento.
		/// </summary>	
		/// <returns>Número</returns>
		public int Save(SalesSatBE entity)
		{
			try
			{
				// One parameter set serves both statements below; the update uses only
				// @p_accessKey, @p_canceled and @p_cancellationData.
				var parametersToSave = GetParameters(entity);
				var accessKeyChecker = new IDbDataParameter[] { _currentDb.CreateParameter("@p_accessKey", entity.AccessKey) };
				// The access key decides between insert and update, so at most one row per key is
				// created by this method.
				var existChecker = _currentDb.GetDataRow("SELECT Id FROM SalesSat WHERE AccessKey = @p_accessKey;", accessKeyChecker);
				string queryStr;

				if (existChecker == null)
				{
					// The insert lists no Id column, so the id comes from the table itself, not
					// from GetNextIdNumber.
					queryStr = "Insert into SalesSat(" + 
					           "    AccessKey, SaleDate, Canceled, CancellationData, Total, HeaderGuid, CpfCnpj" +
							   ")" +
					           "values( " + 
							   "    @p_accessKey, @p_saleDate, @p_canceled, @p_cancellationData, @p_total, @p_headerGuid, @p_cpfCnpj " +
							   ");";
				}
				else
				{
					// For an existing key only the cancel flag and cancel data change; SaleDate,
					// Total, HeaderGuid and CpfCnpj of that row keep their stored values.
					queryStr = "Update SalesSat " +
                                   "set Canceled = @p_canceled, CancellationData = @p_cancellationData " +
                               "where AccessKey = @p_accessKey; ";
				}

				// Returns whatever ExecuteCommand reports for the statement.
				return _currentDb.ExecuteCommand(queryStr, parametersToSave);
			
			}
			catch (Exception ex)
			{
				// Logs and rethrows with "throw;", so callers still get the original exception and
				// stack trace.
				Log.Write(ex);
				throw;
			}
		}

		public SalesSatBE Get(Guid headerGuid)
		{
			// The Guid is sent in its default ToString form (lowercase, hyphenated), so it matches
			// only rows whose HeaderGuid text has that same form.
			var satParams = new IDbDataParameter[]
			{
				_currentDb.CreateParameter("@p_headerGuid", headerGuid.ToString())
			};

			DataRow dr = _currentDb.GetDataRow(@"
                select  
                    Id, AccessKey, SaleDate,
                    Canceled, CancellationData, Total, HeaderGuid, CpfCnpj
                    from salessat
                    where
                    HeaderGuid = @p_headerGuid;
            ", satParams);

			// No matching header gives null rather than an empty entity.
			if (dr == null) return null;

			// Only the eight columns selected above are read by GetFromDataRow, which is why both
			// lookups list them all.
			return GetFromDataRow(dr);
		}

		/// <summary>
		/// The CF-e record of a sales document (by its header Guid), or null.
		/// </summary>
		public SalesSatBE GetByDocumentHeaderGuid(Guid headerGuid)
		{
			// Same query as Get; both names return identical results.
			return Get(headerGuid);
		}

		/// <summary>
		/// The CF-e record with this access key, or null.
		/// </summary>
		public SalesSatBE GetByAccessKey(string accessKey)
		{
			// The key is sent as a parameter, so quotes in it need no escaping.
			var satParams = new IDbDataParameter[]
			{
				_currentDb.CreateParameter("@p_accessKey", accessKey)
			};

			DataRow dr = _currentDb.GetDataRow(@"
                select  
                    Id, AccessKey, SaleDate,
                    Canceled, CancellationData, Total, HeaderGuid, CpfCnpj
                    from salessat
                    where
                    AccessKey = @p_accessKey;
            ", satParams);

			// An unknown access key gives null.
			if (dr == null) return null;

			return GetFromDataRow(dr);
		}

		/// <summary>
        /// Método que efetua a pesquisa na base de dados pelos dados dos documentos do SAT.
        /// </summary>
        /// <param name="strWhere"> </param>
        /// <returns> Lista de documentos do SAT </returns>
		public List<SalesSatBE> GetAll(string strWhere)
		{
			// strWhere is placed verbatim between the table name and ORDER BY, so it must carry
			// its own WHERE keyword; an empty string selects every row.
			string sql = "SELECT  " +
						 " Id" +
						 ", AccessKey" +
						 ", SaleDate" +
						 ", Canceled" +
						 ", CancellationData" +
						 ", Total" +
						 ", HeaderGuid" +
						 ", CpfCnpj" +
						 " FROM SalesSat " + strWhere + " " +
						 " ORDER BY Id;";

			try
			{
				DataTable dt = _currentDb.GetDataTable(sql);

				// Returns null only when GetDataTable does; no matches give an empty list.
				if (dt == null) return null;

				List<SalesSatBE> salesSatList = new List<SalesSatBE>();

				for (int i = 0; i < dt.Rows.Count; i++)
				{
					DataRow dr = dt.Rows[i];

					// Rows that are null are skipped instead of producing empty entities.
					if (dr != null)
					{
						SalesSatBE salesSat = GetFromDataRow(dr);
						salesSatList.Add(salesSat);
					}
				}

				return salesSatList;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw;
			}

		}

		/// <summary>
		/// Verifica se a tabela SalesSat tem conteúdo
		/// </summary>
		/// <returns>bool</returns>
		public bool HasAnything()
		{
			// The empty filter counts the whole table.
			return Count("") > 0;
		}

		/// <summary>
		/// Conta os registos da tabela SalesSat
		/// </summary>
		/// <returns>int</returns>
		public int Count(string strWhere)
		{
			// count(Id) counts rows with a non-null Id; strWhere follows the same rule as in
			// GetAll and must include WHERE.
			string sql = "SELECT  " +
						 " count(Id) AS amount" +
						 " FROM SalesSat " + strWhere + ";";

			try
			{
				DataTable dt = _currentDb.GetDataTable(sql);

				// A null table is read as zero rows.
				if (dt == null) return 0;

				// An aggregate without GROUP BY always returns exactly one row, so Rows[0] exists
				// whenever the table is not null.
				return Convert.ToInt32(dt.Rows[0]["amount"].ToString());

			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw;
			}

		}

		/// <summary>
		/// Returns all the documents matching a series of criteria
		/// </summary>
		/// <param name="criteria"></param>
		/// <returns>List of matching documents</returns>
		public List<DocumentHeaderBE> GetAll(DocumentSelectionCriteria criteria, string entityKeyId = null)
		{
			// The select list is built from the live column names of both tables, so columns added
			// to either table are picked up without code changes here.
			var columns = _currentDb.GetTableColumns("documentsheaders");
			columns.AddRange(_currentDb.GetTableColumns("salessat"));

			string outputColumns = string.Empty;

			// Joins all names except ones exactly equal to "Id" with commas: [Id, Guid, Number]
			// gives "Guid,Number". The comparison is case-sensitive.
			for (int i = 0; i < columns.Count; i++)
			{
				if (columns[i] != "Id")
				{
					outputColumns += columns[i];;
					if (i < columns.Count - 1) outputColumns += ",";
				}
			}

			// Doubles single quotes so the key can be placed inside a quoted SQL literal: a'b
			// becomes a''b.
			string safeEntityKeyId = entityKeyId == null ? null : entityKeyId.Replace("'", "''");

			// The first select reads live headers and the second reads canceled headers, each
			// joined to SalesSat by Guid, so only headers that have a SalesSat row are returned.
			// When GetHeaderConditions yields null, the entity test is appended straight after the
			// ON clause and becomes part of the join condition; otherwise it extends the WHERE
			// clause. With a null, empty or "0" entityKeyId both branches get "AND 1!=1" and the
			// query returns no rows. Otherwise the entity filter accepts both that key and the key
			// "0".
			string sql = @"SELECT <<HEADERFIELDS>>
                          FROM documentsheaders
                               INNER JOIN
                               salessat ON documentsheaders.Guid = salessat.HeaderGuid " + GetHeaderConditions(criteria) + (
								!string.IsNullOrEmpty(entityKeyId) && entityKeyId != "0" ?
								@"
                            AND (entitykeyid = '" + safeEntityKeyId + @"' OR entitykeyid = '0')" 
								:" AND 1!=1"
				) +
			 @"
                        UNION ALL
                        SELECT <<HEADERFIELDS>>
                          FROM docHeadersCanceled
                               INNER JOIN
                               salessat ON docHeadersCanceled.Guid = salessat.HeaderGuid " + GetHeaderConditions(criteria) + (
								!string.IsNullOrEmpty(entityKeyId) && entityKeyId != "0" ?
								@"
                            AND (entitykeyid = '" + safeEntityKeyId + @"' OR entitykeyid = '0')"
								: " AND 1!=1"
								) +  
			 @"
                        ORDER BY OsDate ";

			// Every ",Total," entry in the column list is reduced to one comma, so a Total column
			// between two other columns is not selected; one at the very start or end of the list
			// stays.
			sql = sql.Replace("<<HEADERFIELDS>>", outputColumns)
				.Replace(",Total,", ",")
				;
			DataTable dt = _currentDb.GetDataTable(sql);
			// The rows from both selects are ordered by OsDate and mapped one-to-one to headers.
			return FillHeaderList(dt);
		}

		/// <summary>
        /// Fills the DocumentHeaderBE list with the DB query result table.
        /// </summary>
        /// <param name="dt"></param>
        /// <returns>"List of documents"</returns>
        private List<DocumentHeaderBE> FillHeaderList(DataTable dt)
        {
            // A null table gives an empty list, unlike GetAll(string), which returns null in that
            // case.
            List<DocumentHeaderBE> docs = new List<DocumentHeaderBE>();

            if (dt != null)
            {
                foreach (DataRow myRow in dt.Rows)
                {
                    docs.Add(FillHeaderRow(myRow));
                }
            }

            return docs;
        }

        /// <summary>
        /// Fills the DocumentHeaderBE list with a DataRow coming from a query
        /// </summary>
        /// <param name="dr">"The datarow with the values"</param>
        /// <returns>"List of documents"</returns>
        private DocumentHeaderBE FillHeaderRow(DataRow dr)
        {
            // A null row yields a header with default values rather than null.
            var doc = new DocumentHeaderBE();

            if (dr != null)
            {
                // DataRow.IsNull throws ArgumentException for a column the table lacks, so every
                // name read below must be a column of documentsheaders, docHeadersCanceled or
                // salessat that survives the select list built in GetAll.
                if (!dr.IsNull("Terminal"))
                {
                    // Integer columns are read through text, so a value such as "1.0" would make
                    // Convert.ToInt32 throw.
                    doc.Terminal = Convert.ToInt32(dr["Terminal"].ToString());
                }

                if (!dr.IsNull("Session"))
                {
                    doc.Session = Convert.ToInt32(dr["Session"].ToString());
                }

                if (!dr.IsNull("Shift"))
                {
                    doc.Shift = Convert.ToInt32(dr["Shift"].ToString());
                }
                if (!dr.IsNull("SaleZoneAreaObjectId"))
                {
                    doc.SaleZoneAreaObjectId = Convert.ToInt32(dr["SaleZoneAreaObjectId"].ToString());
                }

                if (!dr.IsNull("SerieId"))
                {
                    doc.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
                }

                if (!dr.IsNull("Number"))
                {
                    doc.Number = Convert.ToInt32(dr["Number"].ToString());
                }

                if (!dr.IsNull("OsDate"))
                {
                    // Dates are parsed from their text form with the current culture's rules.
                    doc.OsDate = Convert.ToDateTime(dr["OsDate"].ToString());
                }

                if (!dr.IsNull("CreationDate"))
                {
                    doc.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                }

                if (!dr.IsNull("CreationUserId"))
                {
                    doc.CreationUserId = Convert.ToInt32(dr["CreationUserId"].ToString());
                }

                if (!dr.IsNull("CloseUserId"))
                {
                    doc.CloseUserId = Convert.ToInt32(dr["CloseUserId"].ToString());
                }

                if (!dr.IsNull("CloseDate"))
                {
                    doc.CloseDate = Convert.ToDateTime(dr["CloseDate"].ToString());
                }

                if (!dr.IsNull("EntityKeyId"))
                {
                    doc.EntityKeyId = dr["EntityKeyId"].ToString();
                }

                if (!dr.IsNull("EntityDescription"))
                {
                    doc.EntityDescription = dr["EntityDescription"].ToString();
                }

                if (!dr.IsNull("EntityAddress"))
                {
                    doc.EntityAddress = dr["EntityAddress"].ToString();
                }

                if (!dr.IsNull("EntityPostalCode"))
                {
                    doc.EntityPostalCode = dr["EntityPostalCode"].ToString();
                }

                if (!dr.IsNull("EntityCity"))
                {
                    doc.EntityCity = dr["EntityCity"].ToString();
                }

                if (!dr.IsNull("EntityState"))
                {
                    doc.EntityState = dr["EntityState"].ToString();
                }

                if (!dr.IsNull("EntityVat"))
                {
                    doc.EntityVat = dr["EntityVat"].ToString();
                }

                if (!dr.IsNull("CurrencyId"))
                {
                    doc.CurrencyId = Convert.ToInt32(dr["CurrencyId"].ToString());
                }

                if (!dr.IsNull("CurrencyRate"))
                {
                    doc.CurrencyRate = StringUtils.StringToDecimal(dr["CurrencyRate"].ToString());
                }

                if (!dr.IsNull("Discount"))
                {
                    doc.Discount = dr["Discount"].ToString();
                }

                if (!dr.IsNull("DiscountValue"))
                {
                    doc.DiscountValue = StringUtils.StringToDecimal(dr["DiscountValue"].ToString());
                }

                if (!dr.IsNull("RoundValue"))
                {
                    doc.RoundValue = StringUtils.StringToDecimal(dr["RoundValue"].ToString());
                }

                if (!dr.IsNull("TotalIncome"))
                {
                    // TotalIncome, TotalTaxes and TotalDiscounts are stored as absolute values, so
                    // a negative amount in the row becomes positive here.
                    doc.TotalIncome = Math.Abs(StringUtils.StringToDecimal(dr["TotalIncome"].ToString()));
                }

                if (!dr.IsNull("TotalTaxes"))
                {
                    doc.TotalTaxes = Math.Abs(StringUtils.StringToDecimal(dr["TotalTaxes"].ToString()));
                }

                if (!dr.IsNull("TotalDiscounts"))
                {
                    doc.TotalDiscounts = Math.Abs(StringUtils.StringToDecimal(dr["TotalDiscounts"].ToString()));
                }

                if (!dr.IsNull("PaymentType"))
                {
                    doc.PaymentType = Convert.ToInt32(dr["PaymentType"].ToString());
                }

                if (!dr.IsNull("DocumentCopy"))
                {
                    doc.DocumentCopy = DbUtil.GetBoolean(dr["DocumentCopy"]);
                }

                if (!dr.IsNull("Deleted"))
                {
                    doc.Deleted = DbUtil.GetBoolean(dr["Deleted"]);
                }

                if (!dr.IsNull("TotalCustomers"))
                {
                    doc.TotalCustomers = Convert.ToInt32(dr["TotalCustomers"].ToString());
                }

                if (!dr.IsNull("SignatureHashPT"))
                {
                    doc.SignatureHashPT = dr["SignatureHashPT"].ToString();
                }

                if (!dr.IsNull("SignatureVersionPT"))
                {
                    doc.SignatureVersionPT = Convert.ToInt32(dr["SignatureVersionPT"].ToString());
                }

                if (!dr.IsNull("SignatureStampPT"))
                {
                    doc.SignatureStampPT = dr["SignatureStampPT"].ToString();
                }

                if (!dr.IsNull("NumDocCX"))
                {
                    doc.NumDocCX = Convert.ToInt32(dr["NumDocCX"].ToString());
                }

                if (!dr.IsNull("SubTotalReference"))
                {
                    doc.SubTotalReference = dr["SubTotalReference"].ToString();
                }

                if (!dr.IsNull("DocReference"))
                {
                    doc.DocReference = dr["DocReference"].ToString();
                }

                if (!dr.IsNull("DocumentTypeId"))
                {
                    doc.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
                }

                if (!dr.IsNull("DocumentKeyId"))
                {
                    doc.DocumentKeyId = dr["DocumentKeyId"].ToString();
                }

                if (!dr.IsNull("IdShop"))
                {
                    doc.IdShop = Convert.ToInt32(dr["IdShop"].ToString());
                }

                if (!dr.IsNull("DueDate"))
                {
                    // Unlike the other dates, DueDate is converted from the column value directly,
                    // without going through text.
                    doc.DueDate = Convert.ToDateTime(dr["DueDate"]);
                }

                if (!dr.IsNull("LoadPlaceDate"))
                {
                    doc.LoadPlaceDate = Convert.ToDateTime(dr["LoadPlaceDate"].ToString());
                }

                if (!dr.IsNull("UnloadPlaceDate"))
                {
                    doc.UnloadPlaceDate = Convert.ToDateTime(dr["UnloadPlaceDate"].ToString());
                }

                if (!dr.IsNull("LoadPlaceDescription"))
                {
                    doc.LoadPlaceDescription = dr["LoadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("UnloadPlaceDescription"))
                {
                    doc.UnloadPlaceDescription = dr["UnloadPlaceDescription"].ToString();
                }

                if (!dr.IsNull("CarrierDescription"))
                {
                    doc.CarrierDescription = dr["CarrierDescription"].ToString();
                }

                if (!dr.IsNull("NumberPersons"))
                {
                    doc.NumberPersons = Convert.ToInt32(dr["NumberPersons"].ToString());
                }

                if (!dr.IsNull("HoldingTaxValue"))
                {
                    doc.HoldingTaxValue = StringUtils.StringToDecimal(dr["HoldingTaxValue"].ToString());
                }

                if (!dr.IsNull("TotalHoldingTaxes"))
                {
                    doc.TotalHoldingTaxes = StringUtils.StringToDecimal(dr["TotalHoldingTaxes"].ToString());
                }

                if (!dr.IsNull("DueValue"))
                {
                    doc.DueValue = StringUtils.StringToDecimal(dr["DueValue"].ToString());
                }

                if (!dr.IsNull("ATDocCodeId"))
                {
                    doc.ATDocCodeId = dr["ATDocCodeId"].ToString();
                }

                if (!dr.IsNull("StatusReason"))
                {
                    doc.StatusReason = dr["StatusReason"].ToString();
                }

                if (!dr.IsNull("EmissionReason"))
                {
                    doc.EmissionReason = dr["EmissionReason"].ToString();
                }

                if (!dr.IsNull("InvoiceType"))
                {
                    doc.InvoiceType = dr["InvoiceType"].ToString();
                }

                // A null or unparsable NumberCopies leaves the default 0.
                int copies = 0;
                if (!dr.IsNull("NumberCopies"))
                {
                    int.TryParse(dr["NumberCopies"].ToString(), out copies);
                }
                doc.NumberCopies = copies;

                int paymentModeId;
                // No null check here: a DBNull value turns into an empty string, TryParse fails
                // and PaymentModeId becomes 0.
                int.TryParse(dr["PaymentModeId"].ToString(), out paymentModeId);
                doc.PaymentModeId = paymentModeId;

                if (!dr.IsNull("PaymentDivisionDiscount"))
                {
                    doc.PaymentDivisionDiscount = StringUtils.StringToDecimal(dr["PaymentDivisionDiscount"].ToString());
                }

                if (!dr.IsNull("TotalServiceTax"))
                {
                    doc.TotalServiceTax = StringUtils.StringToDecimal(dr["TotalServiceTax"].ToString());
                }

                if (!dr.IsNull("Guid"))
                {
                    // An empty Guid text is skipped; any other text that is not a valid Guid makes
                    // the Guid constructor throw FormatException.
                    if (!string.IsNullOrEmpty(dr["Guid"].ToString()))
                    {
                        doc.Guid = new Guid(dr["Guid"].ToString());
                    }
                }

                if (!dr.IsNull("HasTaxIncludedPrices"))
                {
                    doc.HasTaxIncludedPrices = DbUtil.GetBoolean(dr["HasTaxIncludedPrices"]);
                }

                if (!dr.IsNull("DiscountPercent1"))
                {
                    doc.DiscountPercent1 = StringUtils.StringToDecimal(dr["DiscountPercent1"].ToString());
                }

                if (!dr.IsNull("DiscountPercent2"))
                {
                    doc.DiscountPercent2 = StringUtils.StringToDecimal(dr["DiscountPercent2"].ToString());
                }

                if (!dr.IsNull("DiscountPercent3"))
                {
                    doc.DiscountPercent3 = StringUtils.StringToDecimal(dr["DiscountPercent3"].ToString());
                }

                if (!dr.IsNull("LineDiscountAmount"))
                {
                    doc.LineDiscountAmount = StringUtils.StringToDecimal(dr["LineDiscountAmount"].ToString());
                }

                if (!dr.IsNull("PaidAmount"))
                {
                    doc.PaidAmount = StringUtils.StringToDecimal(dr["PaidAmount"].ToString());
                }

                if (!dr.IsNull("AdvancementAmount"))
                {
                    doc.AdvancementAmount = StringUtils.StringToDecimal(dr["AdvancementAmount"].ToString());
                }

                if (!dr.IsNull("TotalNetAmount"))
                {
                    doc.TotalNetAmount = StringUtils.StringToDecimal(dr["TotalNetAmount"].ToString());
                }

                if (!dr.IsNull("TotalTaxAmount"))
                {
                    doc.TotalTaxAmount = StringUtils.StringToDecimal(dr["TotalTaxAmount"].ToString());
                }

                if (!dr.IsNull("EntityAddressId"))
                {
                    doc.EntityAddressId = Convert.ToInt32(dr["EntityAddressId"].ToString());
                }

                if (!dr.IsNull("EntityCountry"))
                {
                    doc.EntityCountry = dr["EntityCountry"].ToString();
                }

                if (!dr.IsNull("ExtraDocReference"))
                {
                    doc.ExtraDocReference = dr["ExtraDocReference"].ToString();
                }

                if (!dr.IsNull("CashierFlow"))
                {
                    doc.CashierFlow = Convert.ToInt32(dr["CashierFlow"].ToString());
                }

                // When the row has no tax region, region 1 is used.
                if (!dr.IsNull("TaxRegionId"))
                {
                    doc.TaxRegionId = Convert.ToInt32(dr["TaxRegionId"].ToString());
                }
                else
                {
                    doc.TaxRegionId = 1;
                }
                if (!dr.IsNull("CheckingAccountFlow"))
                {
                    doc.CheckingAccountFlow = Convert.ToInt32(dr["CheckingAccountFlow"].ToString());
                }

                if (!dr.IsNull("PublicRelationsId"))
                {
                    doc.PublicRelationsId = Convert.ToInt32(dr["PublicRelationsId"].ToString());
                }

                if (!dr.IsNull("Points"))
                {
                    doc.Points = StringUtils.StringToDecimal(dr["Points"].ToString());
                }

                if (!dr.IsNull("ClientVat"))
                {
                    doc.ClientVat = dr["ClientVat"].ToString();
                }

                if (!dr.IsNull("CheckSum"))
                {
                    doc.CheckSum = dr["CheckSum"].ToString();
                }

                // The SalesSat access key is copied onto the header, with an empty string instead
                // of null when absent.
                if (!dr.IsNull("AccessKey"))
                {
                    doc.SatAccessKeyHolder = dr["AccessKey"].ToString();
                }
                else
                {
                    doc.SatAccessKeyHolder = string.Empty;
                }

                // Every header returned here is marked Sent, whatever the row holds.
                doc.NFCeStatusHolder = NFCeStatus.Sent;

                // The QeroDiscountAmount column is stored in LoyaltyDiscountAmount.
                if (!dr.IsNull("QeroDiscountAmount"))
                {
                    doc.LoyaltyDiscountAmount = StringUtils.StringToDecimal(dr["QeroDiscountAmount"].ToString());
                }

            }

            return doc;
        }

        /// <summary>
        /// Builds the header query condition.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        private string GetHeaderConditions(DocumentSelectionCriteria criteria)
        {
            // Each criterion that is set adds one condition; the conditions are ANDed together at
            // the end.
            List<string> documentConditions = new List<string>();

            if (criteria.TypeId.HasValue)
            {
                // Numeric criteria are written straight into the SQL text, while text values go
                // through SqlLiteral for quoting.
                documentConditions.Add($"DocumentTypeId={criteria.TypeId}");
            }

            if (criteria.DocumentType.HasValue)
            {
                documentConditions.Add($"DocumentType = {(int)criteria.DocumentType.Value}");
            }

            if (criteria.SeriesId.HasValue)
            {
                documentConditions.Add($"SerieId={criteria.SeriesId}");
            }

            // An open range uses a single bound: InitialNumber 10 alone gives "Number >= 10", and
            // both bounds 10 and 20 give "Number BETWEEN 10 AND 20". The salesman and date blocks
            // below follow the same pattern.
            if (criteria.InitialNumber.HasValue)
            {
                if (criteria.FinalNumber.HasValue)
                {
                    documentConditions.Add($"Number BETWEEN {criteria.InitialNumber} AND {criteria.FinalNumber}");
                }
                else
                {
                    documentConditions.Add($"Number >= {criteria.InitialNumber}");
                }
            }
            else if (criteria.FinalNumber.HasValue)
            {
                documentConditions.Add($"Number <= {criteria.FinalNumber}");
            }

            // Entity keys are compared as quoted text, so the range follows string ordering rather
            // than numeric ordering.
            if (criteria.InitialEntity != null && criteria.FinalEntity != null)
            {
                documentConditions.Add($"EntityKeyId BETWEEN {SqlLiteral(criteria.InitialEntity)} AND {SqlLiteral(criteria.FinalEntity)}");
            }
            else if (criteria.InitialEntity != null)
            {
                documentConditions.Add($"EntityKeyId >= {SqlLiteral(criteria.InitialEntity)}");
            }
            else if (criteria.FinalEntity != null)
            {
                documentConditions.Add($"EntityKeyId <= {SqlLiteral(criteria.FinalEntity)}");
            }

            if (criteria.InitialSalesman.HasValue)
            {
                if (criteria.FinalSalesman.HasValue)
                {
                    documentConditions.Add($"CreationUserId BETWEEN {criteria.InitialSalesman} AND {criteria.FinalSalesman}");
                }
                else
                {
                    documentConditions.Add($"CreationUserId >= {criteria.InitialSalesman}");
                }
            }
            else if (criteria.FinalSalesman.HasValue)
            {
                documentConditions.Add($"CreationUserId <= {criteria.FinalSalesman}");
            }

            if (criteria.InitialDate.HasValue)
            {
                if (criteria.FinalDate.HasValue)
                {
                    DateTime initialDate = criteria.InitialDate.Value;
                    DateTime finalDate = criteria.FinalDate.Value;
                    // date() drops the time of CreationDate, so a document created at any hour of
                    // the final day still falls inside the range.
                    documentConditions.Add($"date(CreationDate) BETWEEN '{initialDate:yyyy-MM-dd}' AND '{finalDate:yyyy-MM-dd}'");
                }
                else
                {
                    DateTime initialDate = criteria.InitialDate.Value;
                    documentConditions.Add($"date(CreationDate) >= '{initialDate:yyyy-MM-dd}'");
                }
            }
            else if (criteria.FinalDate.HasValue)
            {
                DateTime finalDate = criteria.FinalDate.Value;
                documentConditions.Add($"date(CreationDate) <= '{finalDate:yyyy-MM-dd}'");
            }

            // A null or empty list adds no filter; otherwise each type is quoted and listed in an
            // IN clause.
            if (criteria.InvoiceTypes != null && criteria.InvoiceTypes.Count > 0)
            {
                string[] invoiceTypes = criteria.InvoiceTypes.ToArray();
                string[] quotedInvoiceTypes = Array.ConvertAll(invoiceTypes, t => SqlLiteral(t));
                documentConditions.Add($" InvoiceType IN ({string.Join(",", quotedInvoiceTypes)}) ");
            }

            // Returns null when no criterion is set; the caller's string concatenation then adds
            // nothing, so no WHERE clause is written.
            return documentConditions != null && documentConditions.Count > 0 ? " WHERE " + string.Join(" AND ", documentConditions.ToArray()) : null;
        }

        private static string SqlLiteral(object value)
        {
            // Wraps a value in single quotes and doubles any inner quote, so a'b becomes 'a''b'; a
            // null value becomes ''.
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

		/// <summary>
		/// Maps one SalesSat row to the entity, leaving properties at their defaults for NULL
		/// columns; every column named here must be in the row's table.
		/// </summary>
		private static SalesSatBE GetFromDataRow(DataRow dr)
		{
			var entity = new SalesSatBE();

			if (!dr.IsNull("Id")) { entity.Id = Convert.ToInt32(dr["Id"].ToString()); }
			if (!dr.IsNull("AccessKey")) { entity.AccessKey = dr["AccessKey"].ToString(); }
			if (!dr.IsNull("SaleDate")) { entity.SaleDate = Convert.ToDateTime(dr["SaleDate"].ToString()); }
			// Convert.ToBoolean on text accepts only "True" or "False" in any letter case, so a
			// stored "0" or "1" would throw FormatException.
			if (!dr.IsNull("Canceled")) { entity.Canceled = Convert.ToBoolean(dr["Canceled"].ToString()); }
			if (!dr.IsNull("CancellationData")) { entity.CancellationData = dr["CancellationData"].ToString(); }
			// Total is parsed from text with the current culture's decimal separator.
			if (!dr.IsNull("Total")) { entity.Total = Convert.ToDecimal(dr["Total"].ToString()); }
			// HeaderGuid stays a string in DocumentGuid; it is not parsed into a Guid.
			if (!dr.IsNull("HeaderGuid")) { entity.DocumentGuid = dr["HeaderGuid"].ToString(); }
			if (!dr.IsNull("CpfCnpj")) { entity.CpfCnpj = dr["CpfCnpj"].ToString(); }

			return entity;
		}

		private IDbDataParameter[] GetParameters(SalesSatBE entity)
		{
			// The names match the placeholders in both statements in Save; the update ignores the
			// extra four parameters it is given.
			var parameters = new IDbDataParameter[]
		{
				_currentDb.CreateParameter("@p_accessKey", entity.AccessKey),
				_currentDb.CreateParameter("@p_saleDate", entity.SaleDate),
				_currentDb.CreateParameter("@p_canceled", entity.Canceled),
				_currentDb.CreateParameter("@p_cancellationData", entity.CancellationData),
				_currentDb.CreateParameter("@p_total", entity.Total),
				_currentDb.CreateParameter("@p_headerGuid", entity.DocumentGuid),
				_currentDb.CreateParameter("@p_cpfCnpj", entity.CpfCnpj),
			};
			return parameters;
		}

	}
}
