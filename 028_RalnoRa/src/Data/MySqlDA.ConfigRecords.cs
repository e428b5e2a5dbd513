/*
 * Reads and writes MySQL rows for payment bank details, configuration records, regions, taxes and
 * customers, turning DataRow values into entity objects and entity properties into MySqlParameter
 * arrays. Most methods build a parameterized SQL string, pass it to the shared helpers GetDataRow,
 * GetDataTable or ExecuteCommand, and map the result. Config records are keyed by the pair Id and
 * SecondaryId, and their payload is the string from IConfig.Serialize, read back through
 * Deserialize. IConfigExtended adds description, owner and permission columns. Methods wrapped in
 * try blocks log the exception with Log.Write and rethrow it. CustomerInsert chains several
 * writes: the scheduler resource, the entity row, the entity types and the extended properties.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using MySql.Data.MySqlClient;
using System.Data.SqlTypes;
using NCalc;
using System.Runtime.InteropServices;

using System.Data.Common;
namespace RalnoRa.Data
{
	public partial class MySqlDA
	{
		/// <summary>
		/// Exposes the _password field with no checks, so the value is stored and returned
		/// unchanged.
		/// </summary>
		public string Password
		{
			get { return _password; }
			set { _password = value; }
		}

		/// <summary>
		/// Gets a payment bank detail extension.
		/// </summary>
		/// <returns>The paymentbank detail info by guid.</returns>
		/// <param name="guid">Guid.</param>
		public PaymentBankDetail PaymentBankDetailSelect (Guid guid)
		{
			MySqlParameter[] lstParameters = new MySqlParameter[1];
			string strCommand = "Select Guid, Number, SerieId, DocumentTypeId, PaymenttypeId, PaymentMechanism, DeferredDate, AccountNumber, CheckSequenceNumber, Amount,  Observation, ImageGuid, BankKeyId, BankDescription, BusinessAccountId From PaymentBankDetails Where Guid = @p_guid;";

			try {
				// The guid is sent as VarChar text in Guid.ToString() form (36 characters with
				// hyphens), so the Guid column is matched as a string.
				lstParameters [0] = new MySqlParameter ("@p_guid", MySqlDbType.VarChar) { Value = guid.ToString () };

				// A null row means no match, and the method then returns null instead of an empty
				// object.
				DataRow data = GetDataRow (strCommand, lstParameters);

				PaymentBankDetail paymentBankDetail = null;
				if (data != null) {
					paymentBankDetail = new PaymentBankDetail ();

					// Each column is copied only when it is not DBNull, so a NULL column leaves
					// that property at its default value.
					if (!data.IsNull ("Guid")) {
						// new Guid throws FormatException if the stored text is not a valid GUID;
						// the catch below logs it and rethrows.
						paymentBankDetail.Guid = new Guid (data ["Guid"].ToString ());
					}

					if (!data.IsNull ("Number")) {
						paymentBankDetail.Number = Convert.ToInt32 (data ["Number"].ToString ());
					}

					if (!data.IsNull ("SerieId")) {
						paymentBankDetail.SerieId = Convert.ToInt32 (data ["SerieId"].ToString ());
					}

					if (!data.IsNull ("DocumentTypeId")) {
						paymentBankDetail.DocumentTypeId = Convert.ToInt32 (data ["DocumentTypeId"].ToString ());
					}

					if (!data.IsNull ("PaymenttypeId")) {
						// The PaymenttypeId column feeds the PaymenTypeId property; both names are
						// used as they stand.
						paymentBankDetail.PaymenTypeId = Convert.ToInt32 (data ["PaymenttypeId"].ToString ());
					}

					if (!data.IsNull ("PaymentMechanism")) {
						paymentBankDetail.PaymentMechanism = data ["PaymentMechanism"].ToString ();
					}

					if (!data.IsNull ("DeferredDate")) {
						// The date goes through text and back, so both ToString and
						// Convert.ToDateTime use the current culture.
						paymentBankDetail.DeferredDate = Convert.ToDateTime (data ["DeferredDate"].ToString ());
					}

					if (!data.IsNull ("AccountNumber")) {
						paymentBankDetail.AccountNumber = data ["AccountNumber"].ToString ();
					}

					if (!data.IsNull ("CheckSequenceNumber")) {
						paymentBankDetail.CheckSequenceNumber = data ["CheckSequenceNumber"].ToString ();
					}

					if (!data.IsNull ("Amount")) {
						// Amount is read as text and converted with the StringToDecimal extension
						// instead of a direct cast.
						paymentBankDetail.Amount = data ["Amount"].ToString ().StringToDecimal ();
					}

					if (!data.IsNull ("Observation")) {
						paymentBankDetail.Observation = data ["Observation"].ToString ();
					}

					if (!data.IsNull ("ImageGuid")) {
						paymentBankDetail.ImageGuid = new Guid (data ["ImageGuid"].ToString ());
					}

					if (!data.IsNull ("BankKeyId")) {
						paymentBankDetail.BankKeyId = data ["BankKeyId"].ToString ();
					}

					if (!data.IsNull ("BankDescription")) {
						paymentBankDetail.BankDescription = data ["BankDescription"].ToString ();
					}

					if (!data.IsNull ("BusinessAccountId")) {
						paymentBankDetail.BusinessAccountId = Convert.ToInt32 (data ["BusinessAccountId"].ToString ());
					}
				}
				return paymentBankDetail;
			} catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts a new config record
		/// </summary>
		/// <param name="config">IConfig object</param>
		public int ConfigInsert (IConfig config)
		{
			MySqlParameter[] lstParameters = null;
			string command = "";
			try {
				// An IConfigExtended writes all six columns. A plain IConfig writes only Id,
				// SecondaryId and Data, so the other columns get whatever the table supplies by
				// default.
				if (config is IConfigExtended) {
					IConfigExtended cfgExtended = config as IConfigExtended;

					command = "Insert into Config("
							+ "    Id, SecondaryId, Description, Data, UserId, PermissionType"
							+ ")"
							+ "values("
							+ "    @p_id, @p_secondaryId, @p_description, @p_data, @p_userId, @p_permissionType "
							+ ");";

					lstParameters = new MySqlParameter[] {
						new MySqlParameter("@p_id", cfgExtended.Id),
						new MySqlParameter("@p_secondaryId", cfgExtended.SecondaryId),
						new MySqlParameter("@p_description", cfgExtended.Description),
						new MySqlParameter("@p_data", cfgExtended.Serialize ()),
						new MySqlParameter ("@p_userId", cfgExtended.UserId),
						new MySqlParameter("@p_permissionType", (int)cfgExtended.PermissionType)
					};
				} else {
					command = "Insert into Config("
							+ "    Id, SecondaryId, Data"
							+ ")"
							+ "values("
							+ "    @p_id, @p_secondaryId, @p_data"
							+ ");";

					lstParameters = new MySqlParameter[] {
						new MySqlParameter("@p_id", config.Id),
						new MySqlParameter("@p_secondaryId", config.SecondaryId),
						new MySqlParameter("@p_data", config.Serialize())
					};
				}

				// Returns whatever ExecuteCommand reports for the insert.
				return ExecuteCommand(command, lstParameters);
			} catch (Exception ex) {
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Updates a config record
		/// </summary>
		/// <param name="config">IConfig object</param>
		public int ConfigUpdate(IConfig config)
		{
			MySqlParameter[] lstParameters = null;
			string command = "";
			try
			{
                // Same split as ConfigInsert; the row is found by Id and SecondaryId, and neither
                // key is changed by the update.
                if (config is IConfigExtended)
                {
					IConfigExtended cfgExtended = config as IConfigExtended;

					command = "Update Config"
							+ "	Set "
							+ "		Data = @p_data, "
							+ "		Description = @p_description, "
							+ "		UserId = @p_userId, "
							+ "		PermissionType = @p_permissionType "
							+ "    Where "
							+ "        Id = @p_id "
							+ "        AND SecondaryId = @p_secondaryId;";

					lstParameters = new MySqlParameter[] {
						new MySqlParameter("@p_id", cfgExtended.Id),
						new MySqlParameter("@p_secondaryId", cfgExtended.SecondaryId),
						new MySqlParameter("@p_description", cfgExtended.Description),
						new MySqlParameter("@p_data", cfgExtended.Serialize ()),
						new MySqlParameter ("@p_userId", cfgExtended.UserId),
						new MySqlParameter("@p_permissionType", (int)cfgExtended.PermissionType)
					};
                }
                else
                {
					// A plain config updates only Data, leaving any Description, UserId and
					// PermissionType already in the row untouched.
					command = "Update Config"
							+ "    Set "
							+ "        Data = @p_data "
							+ "    Where "
							+ "        Id = @p_id "
							+ "        AND SecondaryId = @p_secondaryId;";

					lstParameters = new MySqlParameter[] {
						new MySqlParameter("@p_id", config.Id),
						new MySqlParameter("@p_secondaryId", config.SecondaryId),
						new MySqlParameter("@p_data", config.Serialize())
					};
                }
                return ExecuteCommand(command, lstParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Deletes a config record
		/// </summary>
		/// <param name="config">IConfig object</param>
		public int ConfigDelete(IConfig config)
		{
			MySqlParameter[] lstParameters = new MySqlParameter[2];
			// Deletes by the key pair alone, whatever the config's type or data.
			string command = "Delete from Config"
							+ "    Where"
							+ "    Id = @p_id"
							+ "    AND SecondaryId = @p_secondaryId;";

			try
			{
				lstParameters[0] = new MySqlParameter("@p_id", config.Id);
				lstParameters[1] = new MySqlParameter("@p_secondaryId", config.SecondaryId);

				return ExecuteCommand(command, lstParameters);
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Gets a config record
		/// </summary>
		/// <param name="config">IConfig object</param>
		/// <returns>True if the record was found, false otherwise</returns>
		public bool ConfigSelect(IConfig config)
		{
			// data starts empty, so a row whose Data is NULL still calls Deserialize with an empty
			// string.
			string data = "";

			string command = "Select "
							+ "	Data, "
							+ "	Description, "
							+ "	UserId, "
							+ "	PermissionType "
							+ "From "
							+ "	Config "
							+ "Where "
							+ "	Id = @p_id"
							+ "	AND "
							+ "	SecondaryId = @p_secondaryId;";

			try
			{
				MySqlParameter[] lstParameters = new MySqlParameter[2];
				lstParameters[0] = new MySqlParameter("@p_id", config.Id);
				lstParameters[1] = new MySqlParameter("@p_secondaryId", config.SecondaryId);

				// The select returns Description, UserId and PermissionType too, but only Data is
				// read below.
				DataRow row = GetDataRow(command, lstParameters);
				if (row != null)
				{
					if (!row.IsNull("Data"))
					{
						data = row["Data"].ToString();
					}

					// Any extended fields come only from what Deserialize restores out of the Data
					// text.
					config.Deserialize(data);
					return true;
				}

				// When no row matches, config is left exactly as the caller passed it.
				return false;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Checks if config record exists
		/// </summary>
		/// <param name="config">IConfig object</param>
		/// <returns>True if the record was found, false otherwise</returns>
		public bool ConfigExists(IConfig config)
		{
			MySqlParameter[] lstParameters = new MySqlParameter[2];
			// Selecting the constant 1 means a found row always has a non-null first column, so a
			// null row is the only 'absent' case.
			string command = "Select 1 FROM Config WHERE Id = @p_id AND SecondaryId = @p_secondaryId;";

			try
			{
				bool exists = false;
				lstParameters[0] = new MySqlParameter("@p_id", config.Id);
				lstParameters[1] = new MySqlParameter("@p_secondaryId", config.SecondaryId);

				DataRow row = GetDataRow(command, lstParameters);
				if (row != null && !row.IsNull(0))
				{
					exists = true;
				}

				return exists;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}
		/// <summary>
		/// Loads every config row of type T, using the Id that a new T carries, and, when a user is
		/// given, keeps only rows that user may see.
		/// </summary>
		public List<T> GetAll<T> (UserBE userToFilter) where T : IConfig, new()
		{
			string data = "";
			string query = "";

			// Visibility rules: PermissionType 0 is visible to all, 1 only when UserId matches,
			// and 2 when the SecondaryId, joined as a Guid to assetsgrouppermissions, belongs to
			// the user's group. For user Id 7 in group 3, a type-1 row with UserId 9 is excluded,
			// while a type-2 row whose SecondaryId has a permission row with GroupId 3 is
			// included. The LEFT JOIN keeps rows with no group entry so types 0 and 1 can still
			// match, and distinct collapses rows repeated by the join.
			if (userToFilter != null) {
				query = "SELECT " + 
						"	distinct SecondaryId, " + 
						"	Data, " + 
						"	Description, " + 
						"	UserId, " + 
						"	PermissionType " + 
						" FROM Config AS cfg " + 
						" LEFT JOIN assetsgrouppermissions AS agp " + 
						"        ON agp.Guid = cfg.SecondaryId " +
						" WHERE cfg.Id = @p_id " +
						"		AND " +
						"		( " +
						"			PermissionType = 0 " +
						"			OR " +
						"			(PermissionType = 1 AND UserId = @p_userId) " +
						"			OR " +
						"			(PermissionType = 2 AND agp.GroupId = @p_groupId) " +
						"		)";
			} else {
				// Without a user, every row with this Id is returned unfiltered.
				query = "SELECT * FROM ( " + 
						"SELECT " +
						"   SecondaryId, " +
						"	Data, " + 
						"	Description, " + 
						"	UserId, " + 
						"	PermissionType " + 
						"  FROM Config " +
						" WHERE Id = @p_id ) as FilterView ";
			}

			try
			{
				// This instance only supplies the Id for the query; T's parameterless constructor
				// must set Id for the lookup to find its rows.
				T t = new T();

				List<MySqlParameter> lstParameters = new List<MySqlParameter>();
				lstParameters.Add(new MySqlParameter("@p_id", t.Id));
				if (userToFilter != null)
				{
					lstParameters.Add(new MySqlParameter("@p_userId", userToFilter.Id));
					lstParameters.Add(new MySqlParameter("@p_groupId", userToFilter.GroupId));
				}

				DataTable dt = GetDataTable(query, lstParameters.ToArray());
                if (dt != null)
                {
                    List<T> lstT = new List<T>();
                    
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow row = dt.Rows[i];
                        // Rows with NULL Data are skipped, so the list can be shorter than the
                        // table.
                        if (row != null && !row.IsNull("Data"))
                        {

                            // A new T is created per row so each list entry is its own object
                            // rather than one instance overwritten.
                            t = new T();
                            data = row["Data"].ToString();
                            t.Deserialize(data);

                            lstT.Add(t);
                        }
                    }

                    return lstT;
                }

				// Returns null only when GetDataTable gives null; a query with no matching rows
				// returns an empty list.
				return null;
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

        /// <summary>
        /// Obtains the configured regions list.
        /// </summary>
        /// <returns>The regions list.</returns>
		public List<XConfigRegionBE> GetXConfigRegionList()
		{
			// The left join keeps regions with no matching country; their CountryDescriptionHolder
			// is DBNull, and its ToString gives an empty string.
			List<XConfigRegionBE> whList = new List<XConfigRegionBE>();
			DataTable dtWHList = GetDataTable("select XConfigRegions.Id as Id,XConfigRegions.KeyId as KeyId,XConfigRegions.CountryId as CountryId," +
				"XConfigRegions.Description as Description, XConfigCountries.Description as CountryDescriptionHolder" +
				" from XConfigRegions left join XConfigCountries on XConfigRegions.CountryId = XConfigCountries.Id order by Id;");
			XConfigRegionBE whRegion = null;

			if (dtWHList != null)
			{
				for (int row = 0; row < dtWHList.Rows.Count; row++)
				{
					whRegion = new XConfigRegionBE();
					// Id and CountryId are parsed from text, so a NULL value (an empty string)
					// throws FormatException. This method has no try block, so such errors reach
					// the caller without Log.Write.
					whRegion.Id = Convert.ToInt32(dtWHList.Rows[row]["Id"].ToString());
					whRegion.KeyId = dtWHList.Rows[row]["KeyId"].ToString();
					whRegion.Description = dtWHList.Rows[row]["Description"].ToString();
					whRegion.CountryId = Convert.ToInt32(dtWHList.Rows[row]["CountryId"].ToString());
					whRegion.CountryDescriptionHolder = dtWHList.Rows[row]["CountryDescriptionHolder"].ToString();
					whList.Add(whRegion);
				}
			}
			// Returns an empty list, not null, when GetDataTable gives null.
			return whList;
		}
		public List<XConfigTaxesBE> GetAllXConfigTaxesBE ()
		{
			List<XConfigTaxesBE> listXConfigTaxes = new List<XConfigTaxesBE> ();

			DataTable xconfigtaxesBE = new DataTable ();
			XConfigTaxesBE xconfigTax = null;

			// Rows come from XConfigTaxesSelectAll; each is mapped to one XConfigTaxesBE in table
			// order.
			xconfigtaxesBE = XConfigTaxesSelectAll ();

			if (xconfigtaxesBE != null) {
				for (int row = 0; row < xconfigtaxesBE.Rows.Count; row++) {
					xconfigTax = new XConfigTaxesBE ();

					xconfigTax.Id = Convert.ToInt32 (xconfigtaxesBE.Rows [row] ["Id"].ToString ());
					xconfigTax.Description = xconfigtaxesBE.Rows [row] ["Description"].ToString ();
					// Tax is parsed from text with StringToDecimal, so a fractional part is kept.
					xconfigTax.Tax = xconfigtaxesBE.Rows [row] ["Tax"].ToString ().StringToDecimal ();
					// Text columns use ToString, so a NULL becomes an empty string rather than
					// null.
					xconfigTax.DocumentDescription = xconfigtaxesBE.Rows [row] ["DocumentDescription"].ToString ();
					xconfigTax.TaxCode = xconfigtaxesBE.Rows [row] ["TaxCode"].ToString ();
					xconfigTax.TaxType = xconfigtaxesBE.Rows [row] ["TaxType"].ToString ();
					listXConfigTaxes.Add (xconfigTax);
				}
				return listXConfigTaxes;
			}

			// Unlike GetXConfigRegionList, this returns null when no table is available.
			return null;
		}

		/// <summary>
		/// Inserts customer record.
		/// </summary>
		/// <returns>The insert.</returns>
		/// <param name="customer">Customer.</param>
		public int CustomerInsert (Entity customer)
		{
			// An empty Guid is replaced with a new one so @p_entityGuid always has a value, and
			// the caller's object keeps that Guid.
			if (customer.Guid == Guid.Empty) {
				customer.Guid = Guid.NewGuid ();
			}

			// Slots are filled by index below, but MySQL matches them to the placeholders in
			// strCommand by name, so each name must appear in the command text.
			MySqlParameter [] lstParameters = new MySqlParameter [74];

			int result = 0;
			string strCommand = "Insert into Entities("
					+ "    KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber"
					+ "    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail"
					+ "    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude, AlertCredit"
					+ "    , DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SyncStamp, SalesMan"
					+ "    , Gender, CustomerCardNumber, CustomerCardExpirationDate, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, Inactive, Grouping, PictureId, ThumbId, SchedulerResource"
					+ "    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid"
					+ ")"
					+ "values("
					+ "     @p_keyId, @p_name, @p_address, @p_postalCode, @p_city, @p_state, @p_country, @p_vat, @p_bankName, @p_bankIdentifierCode"
					+ "    , @p_bankIBAN, @p_bankCardNumber, @p_phone1, @p_phone2, @p_phone3, @p_phone4, @p_mobilePhone1, @p_mobilePhone2, @p_fax1, @p_fax2"
					+ "    , @p_email1, @p_email2, @p_contactName, @p_contactPhone, @p_contactEmail, @p_obs, @p_defaultRetailPrice"
					+ "    , @p_defaultPaymentType, @p_limitCredit, @p_lastPurchase, @p_balance, @p_discount, @p_dateOfBirth, @p_password, @p_latitude, @p_longitude, @p_alertCredit"
					+ "    , @p_deliveryTaxItemId, @p_holdingTax, @p_holdingTaxAmount, @p_holdingTaxType, @p_picturePath, @p_alertMessage, @p_forbiddenDocuments, @p_defaultPaymentMode"
					+ "    , @p_syncStamp, @p_salesMan"
					+ "    , @p_gender, @p_customerCardNumber, @p_customerCardExpirationDate, @p_customerCardDays, @p_carrierDescription, @p_webSite, @p_faceBook, @p_linkedIn, @p_skype, @p_cashRegime, @p_customerCard, @p_regionId, @p_priceLine, @p_identificationNumber, @p_inactive, @p_grouping, @p_pictureId, @p_thumbid, @p_schedulerResource"
					+ "    , @p_deliveryOccurrence, @p_bioGuid, @p_salesZoneId, @p_entityType, @p_bankAccount, @p_insurance, @p_entityGuid"
					+ " ); SELECT LAST_INSERT_ID();";

			try {
				lstParameters [0] = new MySqlParameter ("@p_id", MySqlDbType.Decimal);
				lstParameters [1] = new MySqlParameter ("@p_keyId", customer.KeyId);
				lstParameters [2] = new MySqlParameter ("@p_name", customer.Name);
				lstParameters [3] = new MySqlParameter ("@p_address", customer.Address);
				lstParameters [4] = new MySqlParameter ("@p_postalCode", customer.PostalCode);
				lstParameters [5] = new MySqlParameter ("@p_city", customer.City);
				lstParameters [6] = new MySqlParameter ("@p_state", customer.State);
				lstParameters [7] = new MySqlParameter ("@p_vat", customer.Vat);
				lstParameters [8] = new MySqlParameter ("@p_bankName", customer.BankName);
				lstParameters [9] = new MySqlParameter ("@p_bankIdentifierCode", customer.BankIdentifierCode);

				lstParameters [10] = new MySqlParameter ("@p_bankIBAN", customer.BankIBAN);
				lstParameters [11] = new MySqlParameter ("@p_bankCardNumber", customer.BankCardNumber);
				lstParameters [12] = new MySqlParameter ("@p_phone1", customer.Phone1);
				lstParameters [13] = new MySqlParameter ("@p_phone2", customer.Phone2);
				lstParameters [14] = new MySqlParameter ("@p_phone3", customer.Phone3);
				lstParameters [15] = new MySqlParameter ("@p_phone4", customer.Phone4);
				lstParameters [16] = new MySqlParameter ("@p_mobilePhone1", customer.MobilePhone1);
				lstParameters [17] = new MySqlParameter ("@p_mobilePhone2", customer.MobilePhone2);
				lstParameters [18] = new MySqlParameter ("@p_fax1", customer.Fax1);
				lstParameters [19] = new MySqlParameter ("@p_fax2", customer.Fax2);

				lstParameters [20] = new MySqlParameter ("@p_email1", customer.Email1);
				lstParameters [21] = new MySqlParameter ("@p_email2", customer.Email2);
				lstParameters [22] = new MySqlParameter ("@p_contactName", customer.ContactName);
				lstParameters [23] = new MySqlParameter ("@p_contactPhone", customer.ContactPhone);
				lstParameters [24] = new MySqlParameter ("@p_contactEmail", customer.ContactEmail);
				lstParameters [25] = new MySqlParameter ("@p_obs", customer.Obs);
				lstParameters [26] = new MySqlParameter ("@p_defaultRetailPrice", customer.DefaultRetailPrice);
				lstParameters [27] = new MySqlParameter ("@p_defaultPaymentType", customer.DefaultPaymentType);
				lstParameters [28] = new MySqlParameter ("@p_country", customer.Country);
				lstParameters [29] = new MySqlParameter ("@p_limitCredit", customer.LimitCredit);

				lstParameters [30] = new MySqlParameter ("@p_lastPurchase", customer.LastPurchase);
				lstParameters [31] = new MySqlParameter ("@p_balance", customer.Balance);
				lstParameters [32] = new MySqlParameter ("@p_discount", customer.Discount);
				lstParameters [33] = new MySqlParameter ("@p_dateOfBirth", customer.DateOfBirth);
				lstParameters [34] = new MySqlParameter ("@p_password", customer.Password);
				lstParameters [35] = new MySqlParameter ("@p_latitude", customer.Latitude);
				lstParameters [36] = new MySqlParameter ("@p_longitude", customer.Longitude);
				lstParameters [37] = new MySqlParameter ("@p_alertCredit", customer.AlertCredit);
				lstParameters [38] = new MySqlParameter ("@p_deliveryTaxItemId", customer.DeliveryTaxItemId);
				lstParameters [39] = new MySqlParameter ("@p_holdingTax", customer.HoldingTax);

				lstParameters [40] = new MySqlParameter ("@p_holdingTaxAmount", customer.HoldingTaxAmount);
				lstParameters [41] = new MySqlParameter ("@p_holdingTaxType", customer.HoldingTaxType);
				lstParameters [42] = new MySqlParameter ("@p_picturePath", customer.PicturePath);
				lstParameters [43] = new MySqlParameter ("@p_alertMessage", customer.AlertMessage);
				lstParameters [44] = new MySqlParameter ("@p_forbiddenDocuments", customer.ForbiddenDocuments);
				lstParameters [45] = new MySqlParameter ("@p_defaultPaymentMode", customer.DefaultPaymentMode);
				// SyncStamp is always the local DateTime.Now at insert time, not a value taken
				// from the customer.
				lstParameters [46] = new MySqlParameter ("@p_syncStamp", DateTime.Now);
				lstParameters [47] = new MySqlParameter ("@p_salesMan", customer.SalesMan);
				lstParameters [48] = new MySqlParameter ("@p_gender", customer.Gender);
				lstParameters [49] = new MySqlParameter ("@p_customerCardNumber", customer.CustomerCardNumber);

				lstParameters [50] = new MySqlParameter ("@p_customerCardExpirationDate", customer.CustomerCardExpirationDate);
				lstParameters [51] = new MySqlParameter ("@p_customerCardDays", customer.CustomerCardDays);
				lstParameters [52] = new MySqlParameter ("@p_carrierDescription", customer.CarrierDescription);
				lstParameters [53] = new MySqlParameter ("@p_webSite", customer.WebSite);
				lstParameters [54] = new MySqlParameter ("@p_faceBook", customer.FaceBook);
				lstParameters [55] = new MySqlParameter ("@p_linkedIn", customer.LinkedIn);
				lstParameters [56] = new MySqlParameter ("@p_skype", customer.Skype);
				lstParameters [57] = new MySqlParameter ("@p_cashRegime", customer.CashRegime);
				lstParameters [58] = new MySqlParameter ("@p_customerCard", customer.CustomerCard);
				lstParameters [59] = new MySqlParameter ("@p_regionId", customer.RegionId);

				lstParameters [60] = new MySqlParameter ("@p_priceLine", customer.PriceLine);
				lstParameters [61] = new MySqlParameter ("@p_identificationNumber", customer.IdentificationNumber);
				lstParameters [62] = new MySqlParameter ("@p_inactive", customer.Inactive);
				lstParameters [63] = new MySqlParameter ("@p_grouping", customer.Grouping);
				lstParameters [64] = new MySqlParameter ("@p_pictureId", customer.PictureId);
				lstParameters [65] = new MySqlParameter ("@p_thumbId", customer.ThumbId);
				lstParameters [66] = new MySqlParameter ("@p_schedulerResource", customer.SchedulerResource);
				lstParameters [67] = new MySqlParameter ("@p_deliveryOccurrence", customer.DeliveryOccurrence);
				lstParameters [68] = new MySqlParameter ("@p_bioGuid", customer.BioGuid);
				lstParameters [69] = new MySqlParameter ("@p_salesZoneId", customer.SalesZoneId);

				lstParameters [70] = new MySqlParameter ("@p_entityType", customer.EntityType);
				lstParameters [71] = new MySqlParameter ("@p_bankAccount", customer.BankAccount);
				// A null or empty Insurance is sent as an empty string rather than NULL.
				lstParameters [72] = new MySqlParameter("@p_insurance", !string.IsNullOrEmpty(customer.Insurance)?customer.Insurance:"");
				// The entity Guid is stored as text in the same 36-character form used for
				// PaymentBankDetails.
				lstParameters[73] = new MySqlParameter("@p_entityGuid", customer.Guid.ToString());

				// The scheduler resource is inserted by a separate provider call before the entity
				// row is written.
				if (customer.IsSchedulerResource) {
					new SchedulerResourceProvider().InsertSchedulerResource(customer.SchedulerResource, customer.Name, customer.ThumbId, typeof(Entity));
				}

				// The insert and SELECT LAST_INSERT_ID() run as one batch on one connection, so the
				// returned row holds the Id generated for this customer.
				var data = GetDataRow (strCommand, lstParameters);
				// IsNew is cleared and Id is set from the first column of the LAST_INSERT_ID()
				// row, so the caller's object now refers to the saved record.
				customer.IsNew = false;

				customer.Id = Convert.ToInt32 (data [0].ToString ());

				// A customer with no types gets one type with Id 0 and the translated generic
				// description, so SaveEntitiesTypes always has at least one entry.
				if (customer.Types == null || customer.Types.Count == 0) {
					customer.Types = new System.Collections.Generic.Dictionary<int, EntityTypes> ();
					customer.Types.Add (0, new EntityTypes {
						Id = 0,
						Description = Language.Translate (4235) /*Generic*/
					});
				}
				// Types are saved against the customer's KeyId, not the newly generated numeric
				// Id.
				SaveEntitiesTypes (customer.KeyId, customer.Types);

				//Save the Extended properties
				new ExtendableObjectDataProvider<Entity>().Save(customer, false);

				// The method either returns 1 or throws; every failure goes through the catch,
				// which logs and rethrows.
				result = 1;
			}


			catch (Exception ex) {
				Log.Write (ex);
				throw ex;
			}

			return result;
		}
	}
}
