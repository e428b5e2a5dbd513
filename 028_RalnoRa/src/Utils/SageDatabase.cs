using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;
using RalnoRa;
using RalnoRa.Entities;
using Newtonsoft.Json;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.License;

namespace RalnoRa.Utils
{
	/// <summary>
	/// Holds no open connection between calls: all shared state is the connection string, the
	/// config, the cached lists, the defaults, priceConfig and the tender map, all set in the
	/// constructor.
	/// </summary>
	public class SageDatabase
	{
		#region Class variables
		/// <summary>
		/// Every database method assigns a new connection here inside a using block, so after a
		/// call returns the field refers to an already disposed connection; no method reads a
		/// connection left by another.
		/// </summary>
		OdbcConnection mConnection;
		/// <summary>
		/// Built once in the constructor by replacing placeholders in a driver-specific template;
		/// every method opens its own connection with this string.
		/// </summary>
		string mConnectionString;
		string mDriver;
		/// <summary>
		/// Supplies DbType, server and credentials, database name, LastSync, the general supplier
		/// id and the XDToSageSeries, XDToSageDocumentTypes and XDToSageTaxes dictionaries used by
		/// the write methods.
		/// </summary>
		RalnoRa.Entities.SageConfigBE mConfig;
		/// <summary>
		/// Loaded once in the constructor and never refreshed; FindCurrency searches it by id for
		/// every document, tax and tender row.
		/// </summary>
		List<DocumentCurrencyBE> mCurrencyList;
		/// <summary>
		/// Loaded once in the constructor; AddCustomerLedgerAccount scans it to find the document
		/// configuration that decides the sign of a ledger entry.
		/// </summary>
		List<XConfigDocumentsTypesBE> mDocTypeList;

		/// <summary>
		/// Filled once by GetDefaults during construction. When that read fails, every int field is
		/// 0 and TillId is null, and the insert methods then write those zeros into their salesman,
		/// zone, payment, tender, carrier and warehouse columns.
		/// </summary>
		public SageDefaults SageDefaultValues {
			get;
			set;
		}

		[StructLayout (LayoutKind.Sequential, Size = 1)]
		public struct SageDefaults
		{
			public int SalesMan {
				get;
				set;
			}

			public int Price {
				get;
				set;
			}

			public int Zone {
				get;
				set;
			}

			public int Warehouse {
				get;
				set;
			}

			public int Payment {
				get;
				set;
			}

			/// <summary>
			/// Not a workstation setting: GetDefaults fills it from the first Tender row ordered by
			/// TenderType and then TENDERID.
			/// </summary>
			public int Tender {
				get;
				set;
			}

			/// <summary>
			/// Filled from the DefaultShipment column. AddSaleTransaction also uses it in a
			/// subquery to copy the carrier's NAME into CARRIERDESCRIPTION.
			/// </summary>
			public int Carrier {
				get;
				set;
			}

			public int LoadPlace {
				get;
				set;
			}

			public int UnloadPlace {
				get;
				set;
			}

			/// <summary>
			/// Kept as text and written between quotes into SALETRANSACTION.TILLID; it is null when
			/// GetDefaults fails.
			/// </summary>
			public string TillId {
				get;
				set;
			}
		}
		#endregion

		/// <summary>
		/// The order of steps matters. priceConfig must exist before GetDefaults, whose query uses
		/// WorkstationId, and the connection string must be complete before GetDefaults opens a
		/// connection. Provider failures propagate out of the constructor, while a failed defaults
		/// read only yields zeroed defaults.
		/// </summary>
		public SageDatabase(RalnoRa.Entities.SageConfigBE config)
		{
			if (!File.Exists ("SageConfig.json")) {
				priceConfig = new PriceConfiguration ();
				priceConfig.Price1 = 1;
				priceConfig.Price2 = 2;
				priceConfig.Price3 = 3;
				priceConfig.Price4 = 4;
				priceConfig.Price5 = 0;
				priceConfig.WorkstationId = 1;
			}
			else {
				// The relative path resolves against the process's current directory, not the
				// executable's folder. Json.NET fills the struct's properties by name, and any key
				// missing from the file leaves that property at 0.
				string configuration = File.ReadAllText("SageConfig.json");
				priceConfig = JsonConvert.DeserializeObject<PriceConfiguration>(configuration);
			}

			// Both lists are read here once, so currencies or document types added later are not
			// seen until a new instance is created.
			mDocTypeList = new DocumentTypeProvider ().GetAll ();
			mCurrencyList = new CurrencyProvider ().GetAll ();

			mConfig = config;
			// DbType 0 selects the SQL Server Native Client driver with server, user and password
			// from the config. The database name is filled in after both branches.
			if (config.DbType == 0) {
				mDriver = "SQL Server Native Client 10.0";
				mConnectionString = "Driver={<<DRIVER>>};Server=<<SERVER>>;Database=<<DATABASENAME>>;Uid=<<USERNAME>>;Pwd=<<PASSWORD>>;";
				mConnectionString = mConnectionString.Replace("<<DRIVER>>", mDriver);
				mConnectionString = mConnectionString.Replace("<<SERVER>>", config.DbServer);
				mConnectionString = mConnectionString.Replace("<<USERNAME>>",       config.DbUser);
				mConnectionString = mConnectionString.Replace("<<PASSWORD>>",       config.DbPassword);
			}

			// DbType 1 selects an Access driver. A 64-bit process uses the driver name that lists
			// both .mdb and .accdb, and a 32-bit process uses the .mdb-only name. The config's
			// DbName becomes the Dbq file path.
			if (config.DbType == 1) {
				mDriver = "Microsoft Access Driver (*.mdb)";
				if(Environment.Is64BitProcess)
				{
					mDriver = "Microsoft Access Driver (*.mdb, *.accdb)";
				}
				mConnectionString = "Driver={<<DRIVER>>};Dbq=<<DATABASENAME>>; Locale Identifier = 2070;";
				mConnectionString = mConnectionString.Replace("<<DRIVER>>", mDriver);
			}	

			// Only DbType 0 and 1 assign a template, and this shared replacement relies on one of
			// them having run.
			mConnectionString = mConnectionString.Replace("<<DATABASENAME>>", config.DbName);
			// Runs the first query of the instance; from here on, every insert uses the returned
			// values.
			SageDefaultValues = GetDefaults ();

			// Maps a document's PaymentMechanism code to the TENDERTYPE number used by
			// AddTenderLineItem. Several codes share type 2, and any code not listed resolves to 0
			// through TryGetValue.
			tenderDictionary = new Dictionary<string, int>();
			tenderDictionary.Add("NU", 0);
			tenderDictionary.Add("CC", 2);
			tenderDictionary.Add("CD", 2);
			tenderDictionary.Add("MB", 2);
			tenderDictionary.Add("CH", 4);
		}

		/// <summary>
		/// Runs one query and copies its first row into a SageDefaults. Any failure is logged and
		/// replaced with an all-default struct. Examples are no matching row, an index out of
		/// range, or a NULL column that becomes "" and then fails Convert.ToInt32.
		/// </summary>
		private SageDefaults GetDefaults ()
		{
			SageDefaults result = new SageDefaults();
			DataSet ds = new DataSet ();
			// Joins the two workstation tables on WorkstationID, restricted to the 'FAC' document
			// and priceConfig.WorkstationId. The scalar subquery adds the first tender as column
			// 6. With more than one matching row, only the first is used.
			string query = "select DefaultSalesman,DefaultPayment,DefaultZone,DefaultPrice,DefaultWarehouse,DefaultShipment,(select TOP 1 (TENDERID) from Tender ORDER BY TenderType,TENDERID),DefaultShipmentLoad,DefaultShipmentUnload, DefaultTillID from ConfWorkstationDocDefaults, ConfWorkstationDiverse where TransDocumentID = 'FAC' and ConfWorkstationDocDefaults.WorkstationID = " + priceConfig.WorkstationId + " and ConfWorkstationDocDefaults.WorkstationID = ConfWorkstationDiverse.WorkstationID";
			try
			{
				using (mConnection = new OdbcConnection (mConnectionString))
				{
					mConnection.Open ();
					OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
					data.Fill (ds);
				}	
				// Column positions follow the SELECT list: 0 salesman, 1 payment, 2 zone, 3 price,
				// 4 warehouse, 5 shipment (carrier), 6 the tender subquery, 7 load place, 8 unload
				// place, 9 till.
				result.SalesMan = Convert.ToInt32 (ds.Tables [0].Rows [0] [0].ToString ());
				result.Payment = Convert.ToInt32 (ds.Tables [0].Rows [0] [1].ToString ());
				result.Zone = Convert.ToInt32 (ds.Tables [0].Rows [0] [2].ToString ());
				result.Price = Convert.ToInt32 (ds.Tables [0].Rows [0] [3].ToString ());
				result.Warehouse = Convert.ToInt32 (ds.Tables [0].Rows [0] [4].ToString ());
				// Indices 5 and 6 are read crosswise on purpose: column 6 is the tender subquery
				// and column 5 is DefaultShipment, which feeds Carrier.
				result.Tender = Convert.ToInt32 (ds.Tables [0].Rows [0] [6].ToString ());
				result.Carrier = Convert.ToInt32 (ds.Tables [0].Rows [0] [5].ToString ());
				result.LoadPlace = Convert.ToInt32 (ds.Tables [0].Rows [0] [7].ToString ());
				result.UnloadPlace = Convert.ToInt32 (ds.Tables [0].Rows [0] [8].ToString ());
				// TillId is taken as text with no conversion, so a NULL column gives "" rather
				// than an exception.
				result.TillId = ds.Tables [0].Rows [0] [9].ToString ();
			}
			catch (Exception ex)
			{
				Log.Write (ex);
				result = new SageDefaults ();
			}
			return result;
		}	

		/// <summary>
		/// Inserts one top-level FAMILY row, with PARENTID 0 and LEVEL 0, whose description also
		/// fills PARENTDESCRIPTION and FULLPATH. It returns false for a null group or any database
		/// error, and true once the insert runs, whatever the affected-row count.
		/// </summary>
		public bool AddItemGroup(ItemGroupBE itemGroup)
		{
			if (itemGroup != null)
			{
				// Apostrophes in the description become ´ so they cannot close the SQL literal.
				// HRALT is the fraction of the current day elapsed, |midnight − now| in OLE
				// Automation days: at 06:00 it is 0.25, at 18:00 0.75. DTALT is today's date as
				// yyyy-MM-dd. Every insert in this class stamps rows this way.
				string query = "INSERT INTO FAMILY (FAMILYID,DESCRIPTION,PARENTID,LEVEL,PARENTDESCRIPTION,FULLPATH,DTALT,HRALT) VALUES(" + itemGroup.Id + ",'" + itemGroup.Description.Replace("'", "´") + "',0,0,'" + itemGroup.Description.Replace("'", "´") + "','" + itemGroup.Description.Replace("'", "´") + "','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()) + ")";
				try
				{
					using(mConnection = new OdbcConnection(mConnectionString))
					{				
						mConnection.Open ();
						OdbcCommand  command = new OdbcCommand();
						command.CommandText = query;
						command.Connection = mConnection;
						int result = command.ExecuteNonQuery();					
					}		
					return true;
				}
				catch (Exception ex)
				{
					return false;
				}
			}
			return false;
		}
			
		#region EstimateWS Interface	
		/// <summary>
		/// Método para inserir um artigo na base de dados do Sage.
		/// </summary>
		public bool AddItem (ItemBE item)
		{
			// TryGetValue always writes its out argument. When item.Tax1 has no mapping, taxConfig
			// becomes 0, so the initial 1 never survives a miss; the same holds for every serie,
			// type and tax lookup below.
			int taxConfig = 1;
			bool hasFamily = true;
			// An item needs an existing FAMILY row. A missing group is fetched from
			// ItemGroupProvider and inserted first. If the provider returns null or the insert
			// fails, hasFamily is false and the method returns false without writing the item.
			if (!ItemGroupExists (item.GroupId.ToString ())) {
				ItemGroupProvider groupProvider = new ItemGroupProvider ();
				hasFamily = AddItemGroup (groupProvider.Get (item.GroupId));;
			}

			if (hasFamily) {
				mConfig.XDToSageTaxes.TryGetValue (item.Tax1, out taxConfig);
				/* TAXABLEGROUPID > VAT RATE 
				 READQUANTITYFROMSCALE > ITEM IS SERVICE OR NOT
				 FAMILYID -> ITEM GROUP ID
				*/
				string barcode = !string.IsNullOrEmpty (item.Barcode) ? item.Barcode.Replace ("'", "''") : "";
				// Built outside the try, so a null KeyId, ShortName1 or Description throws to the
				// caller instead of returning false. The item is written with unit 'UNI', currency
				// 'EUR' at factor 1, the config's general supplier, TAXABLEGROUPID from the tax
				// mapping and FAMILYID equal to GroupId.
				string query = "INSERT INTO ITEM (ITEMID,ITEMTYPE,SUPPLIERID,BARCODE,UNITOFSALEID,ALTERNATIVEUNITOFSTOCK,UNITCONVERSION,WEIGHTUNITOFMEASURE,TAXABLEGROUPID,ITEMTAX,ITEMTAX2,ITEMTAX3,FAMILYID,READQUANTITYFROMSCALE,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID,STOCKMANAGEMENT) VALUES('" + item.KeyId.Replace ("'", "´") + "',0," + mConfig.SageGeneralSupplier + ",'" + barcode + "','UNI','UNI',1,'UNI'," + taxConfig + ",0,0,0," + item.GroupId + "," + (item.ItemType == 1 ? 1 : 0) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ",1)";
				/* SHORT DESCRIPTION -> ITEM.SHORTNAME 
			DESCRIPTION -> ITEM.DESCRIPTION */
				string queryItemNames = "INSERT INTO ITEMNAMES (ITEMID,SHORTDESCRIPTION,DESCRIPTION,LANGUAGEID,DTALT,HRALT) VALUES('" + item.KeyId.Replace ("'", "´") + "','" + item.ShortName1.Replace ("'", "´") + "','" + item.Description.Replace ("'", "´") + "','PTG','" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";;
				/*Each query corresponds to a different price*/
				/*ITEMID ITEM KEYID HERE*/ 
				/* PRICELINEID PRICE NUMBER HERE */
				/* TAXINCLUDEDPRICE PRICE HERE */
				string queryItemSellingPrices = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace ("'", "´") + "',0,0,0,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ");";
				string queryItemSellingPrices1 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace ("'", "´") + "'," + priceConfig.Price1 + "," + item.RetailPrice1 + ",0,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ");";
				string queryItemSellingPrices2 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace ("'", "´") + "'," + priceConfig.Price2 + "," + item.RetailPrice2 + ",0,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ");";
				string queryItemSellingPrices3 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace ("'", "´") + "'," + priceConfig.Price3 + "," + item.RetailPrice3 + ",0,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ");";
				string queryItemSellingPrices4 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace ("'", "´") + "'," + priceConfig.Price4 + "," + item.RetailPrice4 + ",0,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "','EUR',1,1," + priceConfig.WorkstationId + ");";
				// INSERT … SELECT creates one STOCK row for this item in every warehouse listed in
				// WAREHOUSE, so the item has a stock record wherever UpdateItemStock later
				// subtracts quantities.
				string queryItemStock = "INSERT INTO STOCK (WAREHOUSEID,ITEMID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DTALT,HRALT)" +
					"SELECT WAREHOUSEID, '" + item.KeyId.Replace ("'", "´") + "','EUR',1,1,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + " FROM WAREHOUSE";

				// The four commands run in order on one connection: item, names, prices, stock.
				// Each takes effect on its own, so an exception in a later one returns false with
				// the earlier rows already written.
				try
				{
					using (mConnection = new OdbcConnection (mConnectionString)) {
						mConnection.Open ();

						OdbcCommand command = new OdbcCommand ();
						command.CommandText = query;
						command.Connection = mConnection;
						int result = command.ExecuteNonQuery ();

						OdbcCommand commandItemNames = new OdbcCommand ();
						commandItemNames.CommandText = queryItemNames;
						commandItemNames.Connection = mConnection;
						int resultItemNames = commandItemNames.ExecuteNonQuery ();

						OdbcCommand commandItemSellingPrices = new OdbcCommand ();
						// The five price statements each end in ';' and are sent as one command
						// text in a single ExecuteNonQuery call.
						commandItemSellingPrices.CommandText = queryItemSellingPrices + queryItemSellingPrices1 + queryItemSellingPrices2 + queryItemSellingPrices3 + queryItemSellingPrices4;
						commandItemSellingPrices.Connection = mConnection;
						int resultItemSellingPrices = commandItemSellingPrices.ExecuteNonQuery ();

						OdbcCommand itemStockCommand = new OdbcCommand ();
						itemStockCommand.CommandText = queryItemStock;
						itemStockCommand.Connection = mConnection;
						int itemStockResult = itemStockCommand.ExecuteNonQuery ();

					}
							return true;
						}
						catch (Exception ex)
						{					
							return false;
						}
					}
					return false;
				}

				/// <summary>
				/// Writes a PARTY and its main address through AddParty, then a CUSTOMER row whose
				/// CUSTOMERID and PARTYID both equal customer.KeyId. Carrier, zone, salesman,
				/// payment and tender come from SageDefaultValues and the price line from the
				/// customer.
				/// </summary>
				public bool AddCustomer (Entity customer)
				{			
					// Null or empty text fields become "" so the bound parameters below never
					// carry null.
					string customerName = !string.IsNullOrEmpty (customer.Name) ? customer.Name : "";
					string customerVat = !string.IsNullOrEmpty (customer.Vat) ? customer.Vat : "";
					string contactPhone = !string.IsNullOrEmpty (customer.ContactPhone) ? customer.ContactPhone : "";
					string mobilePhone = !string.IsNullOrEmpty (customer.MobilePhone1) ? customer.MobilePhone1 : "";
					string fax = !string.IsNullOrEmpty (customer.Fax1) ? customer.Fax1 : "";
					// Six '?' markers take the name, VAT twice, phone, mobile and fax. KeyId and
					// PriceLine are concatenated directly as numbers.
					string query = "INSERT INTO CUSTOMER (ACTIVEPARTY,LIMITTYPE,LIMITPURCHASEEXCHANGE,LIMITPURCHASEFACTOR,LIMITPURCHASECURRENCYID,CARRIERID,CUSTOMERID,PARTYID,ORGANIZATIONNAME,FEDERALTAXID,KEYFEDERALTAXID,TELEPHONE1,MOBILETELEPHONE1,FAX,PRICELINEID,DTALT,HRALT,ZONEID,SALESMANID,PAYMENTID,TENDERID, ENTITYFISCALSTATUSID) VALUES(1,1,1,1,'EUR'," + SageDefaultValues.Carrier + "," + customer.KeyId + "," + customer.KeyId + ",?,?,?,?,?,?," + customer.PriceLine + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + "," + SageDefaultValues.Zone + "," + SageDefaultValues.SalesMan + "," + SageDefaultValues.Payment + "," + SageDefaultValues.Tender + ",1)";
					try
					{
						// AddParty's bool result is not checked: if it returns false, the CUSTOMER
						// insert still runs and its outcome alone decides the return value.
						AddParty(customer);
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							// ODBC binds '?' markers by position, not by the names given here.
							// These six calls must stay in the same order as the columns
							// ORGANIZATIONNAME, FEDERALTAXID, KEYFEDERALTAXID, TELEPHONE1,
							// MOBILETELEPHONE1 and FAX.
							command.Parameters.AddWithValue ("@organizationName", customerName);
							command.Parameters.AddWithValue ("@federalTaxId", customerVat);
							// The VAT also fills KEYFEDERALTAXID, the column CustomerExists
							// searches.
							command.Parameters.AddWithValue ("@keyFederalTaxId", customerVat);
							command.Parameters.AddWithValue ("@telephone1", contactPhone);
							command.Parameters.AddWithValue ("@mobileTelephone1", mobilePhone);
							command.Parameters.AddWithValue ("@fax", fax);
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{
						return false;
					}
				}

				/// <summary>
				/// Inserts the PARTY row and then its address with ADDRESSID 0, the address
				/// GetAllCustomers joins on. It returns false on any database error, possibly after
				/// the PARTY row was already written.
				/// </summary>
				public bool AddParty (Entity customer)
				{			
					string queryParty = "INSERT INTO PARTY (PARTYID,PARTYTYPECODE,WORKSTATIONID,SESSIONID,DTALT,HRALT) VALUES(" + customer.KeyId + ",0," + priceConfig.WorkstationId + ",1,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";
					// Postal code and state are joined with one space. For PostalCode "4000-001"
					// and State "Porto" the column gets "4000-001 Porto"; with both empty it gets
					// a single space.
					string postalCode = (!string.IsNullOrEmpty (customer.PostalCode) ? customer.PostalCode : "") + " " + (!string.IsNullOrEmpty (customer.State) ? customer.State.Replace ("'", "´") : "");
					// Address goes to ADDRESSLINE1 and City to ADDRESSLINE2. The combined postal
					// code is the only bound parameter.
					string queryPartyAddress = "INSERT INTO PARTYADDRESS(PARTYID,ADDRESSID,ADDRESSLINE1,ADDRESSLINE2,POSTALCODE,DTALT,HRALT) VALUES(" + customer.KeyId + ",0,'" + (!string.IsNullOrEmpty (customer.Address) ? customer.Address.Replace ("'", "´") : "") + "','" + (!string.IsNullOrEmpty (customer.City) ? customer.City.Replace ("'", "´") : "") + "',?, '" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";


					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = queryParty;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();
							OdbcCommand commandParty = new OdbcCommand ();
							commandParty.CommandText = queryPartyAddress;
							commandParty.Connection = mConnection;
							commandParty.Parameters.AddWithValue ("@postalCode", postalCode);
							int resultParty = commandParty.ExecuteNonQuery ();
						}
						return true;
					}
					catch (Exception ex)
					{
						return false;
					}
				}

				/// <summary>
				/// Writes the SALETRANSACTION header row of a sale document. lineCount becomes
				/// LINEITEMSCOUNT, and the serie, type and number written here are the keys the
				/// tax, line, tender, ledger and stock rows repeat.
				/// </summary>
				public bool AddSaleTransaction (DocumentHeaderBE documentHeader, int lineCount)
				{
					// FindCurrency returns null for an unknown CurrencyId. The query below then
					// throws while reading KeyId, outside the try, so the exception reaches the
					// caller.
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentHeader.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";
					// Serie and type are translated from local ids. An unmapped id yields null,
					// which the concatenation writes as an empty string.
					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					// These values escape an apostrophe by doubling it, which SQL reads as one
					// literal quote, unlike the ´ substitution used for items and families.
					string entityKeyId = !string.IsNullOrEmpty (documentHeader.EntityKeyId) ? documentHeader.EntityKeyId.Replace ("'", "''") : "";
					string entityState = !string.IsNullOrEmpty (documentHeader.EntityState) ? documentHeader.EntityState.Replace ("'", "''") : "";
					string entityAddress = !string.IsNullOrEmpty (documentHeader.EntityAddress) ? documentHeader.EntityAddress.Replace ("'", "''") : "";
					string entityDescription = !string.IsNullOrEmpty (documentHeader.EntityDescription) ? documentHeader.EntityDescription.Replace ("'", "''") : "";
					string entityPostalCode = !string.IsNullOrEmpty (documentHeader.EntityPostalCode) ? documentHeader.EntityPostalCode.Replace ("'", "''") : "";
					string entityVat = !string.IsNullOrEmpty (documentHeader.EntityVat) ? documentHeader.EntityVat.Replace ("'", "''") : "";
					// Total fills TOTALGROSSAMOUNT, TOTALAMOUNT, TOTALTRANSACTIONAMOUNT and
					// TOTALPAYEDAMOUNT. TotalDiscounts, TotalIncome and TotalTaxes fill the
					// discount, net and tax columns. Every delivery, payment and load date is the
					// creation date, and SOFTWARECERTIFICATENUMBER is one of two constants chosen
					// by SolroMex.XDProgram.
					string query = "INSERT INTO SALETRANSACTION (CREATEDATE,SYSTEMENTRYDATE,SYSTEMENTRYUSER,CREATETIME,DEFAULTWAREHOUSE,PARTYTYPECODE,PARTYID,PARTYNAME,PARTYADDRESS1,PARTYADDRESS2,PARTYPOSTALCODE,PARTYADDRESSID,PARTYFEDERALTAXID,SALESMANID,PAYMENTID,TENDERID,ZONEID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,CARRIERID,CARRIERDESCRIPTION,TRANSACTIONTAXINCLUDED,LINEITEMSCOUNT,TOTALGROSSAMOUNT,TOTALPAYMENTDISCOUNTAMOUNT,TOTALNETAMOUNT,TOTALTAXAMOUNT,TOTALAMOUNT,TOTALTRANSACTIONAMOUNT,TOTALPAYEDAMOUNT,SIGNATURE,SIGNATURECONTROL,SOFTWARECERTIFICATENUMBER,TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,DEFERREDPAYMENTDATE, ACTUALDELIVERYDATE,LOADPLACEID,LOADPLACEDATETIME,UNLOADPLACEID, UNLOADPLACEDATETIME,TILLID,DTALT,HRALT) VALUES('" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString ("yyyy-MM-dd") + "',NEWID()," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + "," + SageDefaultValues.Warehouse + ",0,'" + entityKeyId + "','" + entityDescription + "','" + entityAddress + "','','" + entityPostalCode + " " + entityState + "',0,'" + entityVat + "'," + SageDefaultValues.SalesMan + "," + SageDefaultValues.Payment + "," + SageDefaultValues.Tender + "," + SageDefaultValues.Zone + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1," + SageDefaultValues.Carrier + ",(SELECT NAME FROM CARRIER WHERE CARRIERID =" + SageDefaultValues.Carrier + "),1," + lineCount + "," + documentHeader.Total + "," + documentHeader.TotalDiscounts + "," + documentHeader.TotalIncome + "," + documentHeader.TotalTaxes + "," + documentHeader.Total + "," + documentHeader.Total + "," + documentHeader.Total + ",'" + documentHeader.SignatureHashPT + "',1," + (SolroMex.XDProgram == XDProg.XDESTIMATE_WEB || SolroMex.XDProgram == XDProg.XDPOS_WEB ? 1522 : 1523) + ",'" + documentSerie + "','" + documentType + "'," + documentHeader.Number + ",'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "'," + SageDefaultValues.LoadPlace + ",'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "'," + SageDefaultValues.UnloadPlace + ",'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + SageDefaultValues.TillId + "','" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";

					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Writes one TAXTRANSACTION summary row for one tax rate of a document. It returns
				/// false before any write when the rate has no TAXTABLE entry for the default zone.
				/// </summary>
				public bool AddTaxTransaction (DocumentHeaderBE documentHeader, TaxValueBE taxDetails)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentHeader.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";
					String[] taxConfig = new String[4];
					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					// The result is either four strings (sequence id, group id, country, region)
					// or an empty array, so the Length check below is the only failure signal.
					taxConfig = GetTaxInfoForZone (SageDefaultValues.Zone, taxDetails.TaxValue);
					if (taxConfig.Length < 4) {
						return false;
					}
					// Here TAXSEQUENCEID comes from the table lookup (taxConfig[0]). TotalIncome
					// and TotalTaxes are written twice, as the net and tax totals and as their
					// chargeable counterparts.
					string query = "INSERT INTO TAXTRANSACTION(TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,ZONETYPE,CREATEDATE,TAXGROUPID,TAXSEQUENCEID,TAXRATE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,COUNTRYID,TAXREGIONID,TOTALNETCHARGEABLEAMOUNT,TOTALTAXCHARGEABLEAMOUNT,WORKSTATIONID,DTALT,HRALT) VALUES('" + documentSerie + "','" + documentType + "'," + documentHeader.Number + ",0,'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + taxConfig [1] + "'," + taxConfig [0] + "," + taxDetails.TaxValue + "," + taxDetails.TotalIncome + "," + taxDetails.TotalTaxes + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1,'" + taxConfig [2] + "','" + taxConfig [3] + "'," + taxDetails.TotalIncome + "," + taxDetails.TotalTaxes + "," + priceConfig.WorkstationId + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Writes one SALETRANSACTIONDETAILS line. index becomes LINEITEMID, so callers
				/// must pass distinct indexes for the lines of one document.
				/// </summary>
				public bool AddSaleTransactionDetail (DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentBody.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";
					int taxConfig = 1;
					// The serie and currency come from the body line, but the document type comes
					// from the header.
					mConfig.XDToSageSeries.TryGetValue (documentBody.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					mConfig.XDToSageTaxes.TryGetValue (documentBody.TaxId, out taxConfig);
					string entityKeyId = !string.IsNullOrEmpty (documentBody.EntityKeyId) ? documentBody.EntityKeyId.Replace ("'", "''") : "";
					string itemKeyId = !string.IsNullOrEmpty (documentBody.ItemKeyId) ? documentBody.ItemKeyId.Replace ("'", "''") : "";
					string itemDescription = !string.IsNullOrEmpty (documentBody.ItemDescription) ? documentBody.ItemDescription.Replace ("'", "''") : "";
					// Quantity conversions are fixed at 1. TotalIncome is the net figure and Total
					// the tax-included one, and each is copied into several columns, including the
					// price columns. DETAILGUID is generated by the database through NEWID().
					string query = "INSERT INTO SALETRANSACTIONDETAILS (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,ACTUALDELIVERYDATE,TRANSACTIONCONVERTED,LINEITEMID,LINEITEMSUBID,ITEMID,ITEMTYPE,DESCRIPTION,TAXABLEGROUPID,QUANTITY,PACKQUANTITY,UNITS,STOCKUNITS,UNITCONVERSION,UNITPRICE,TAXINCLUDEDPRICE,ORIGINALUNITPRICE,ORIGINALTAXINCLUDEDPRICE,DISCOUNTPERCENT,DISCOUNTVALUE,WAREHOUSEID,PARTYTYPECODE,PARTYID,SALESMANID,TOTALGROSSAMOUNT,TOTALNETAMOUNT,TOTALNETBASETAXAMOUNT,TOTALNETPRINTAMOUT,TOTALTAXAMOUNT,TOTALAMOUNT,TOTALTAXINCLUDEDAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DETAILGUID,REQUIREDDELIVERYDATETIME,DTALT,HRALT) VALUES('" + documentSerie + "','" + documentType + "'," + documentBody.Number + ",'" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "',0," + index + ",0,'" + itemKeyId + "',0,'" + itemDescription + "'," + taxConfig + "," + documentBody.Quantity + ",1,1,1,1," + documentBody.TotalIncome + "," + documentBody.Total + "," + documentBody.TotalIncome + "," + documentBody.Total + "," + documentBody.Discount + "," + documentBody.DiscountValue + "," + SageDefaultValues.Warehouse + ",0,'" + entityKeyId + "'," + SageDefaultValues.SalesMan + "," + documentBody.Total + "," + documentBody.TotalIncome + "," + documentBody.TotalIncome + "," + documentBody.Total + "," + documentBody.TotalTaxes + "," + documentBody.TotalIncome + "," + documentBody.Total + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1,NEWID(),'" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";

					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Writes the TAXTRANSACTIONDETAIL row for one document line, matched to its sale
				/// line by the same index.
				/// </summary>
				public bool AddTaxTransactionDetail (DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentBody.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";
					int taxConfig = 1;
					String[] taxConfiguration = new string[4];

					mConfig.XDToSageSeries.TryGetValue (documentBody.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					mConfig.XDToSageTaxes.TryGetValue (documentBody.TaxId, out taxConfig);

					// The line's own TaxValue selects the TAXTABLE row for the default zone, and
					// an empty result stops the method before any write.
					taxConfiguration = GetTaxInfoForZone (SageDefaultValues.Zone, documentBody.TaxValue);
					if (taxConfiguration.Length < 4) {
						return false;
					}

					string itemKeyId = !string.IsNullOrEmpty (documentBody.ItemKeyId) ? documentBody.ItemKeyId.Replace ("'", "''") : "";
					// Unlike the summary row, TAXSEQUENCEID here is the XDToSageTaxes mapping
					// (taxConfig), not taxConfiguration[0]. Only group, country and region come
					// from the lookup.
					string query = "INSERT INTO TAXTRANSACTIONDETAIL (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,LINEITEMID,LINEITEMSUBID,ITEMID,ZONETYPE,TAXGROUPID,TAXSEQUENCEID,TAXRATE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,COUNTRYID,TAXREGIONID,DTALT,HRALT) VALUES('" + documentSerie + "','" + documentType + "'," + documentBody.Number + ",'" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "'," + index + ",0,'" + itemKeyId + "',0,'" + taxConfiguration [1] + "'," + taxConfig + "," + documentBody.TaxValue + "," + documentBody.TotalIncome + "," + documentBody.TotalTaxes + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1,'" + taxConfiguration [2] + "','" + taxConfiguration [3] + "','" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Writes one TENDERLINEITEM payment row. The tender type is derived from the
				/// payment mechanism code, and the tender id is the first TENDER row of that type.
				/// </summary>
				public bool AddTenderLineItem (DocumentHeaderBE documentHeader, InvoicePaymentDetailsBE documentDetails)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentHeader.CurrencyId);
					// a inicializacao da variavel documentSerie e da documentType nao e necessaria
					String documentSerie = "0";
					String documentType = "FS";
					int tenderType = 0;
					decimal paymentAmount = 0;
					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					string entityKeyId = !string.IsNullOrEmpty (documentHeader.EntityKeyId) ? documentHeader.EntityKeyId.Replace ("'", "''") : "";
					string entityDescription = !string.IsNullOrEmpty (documentHeader.EntityDescription) ? documentHeader.EntityDescription.Replace ("'", "''") : "";
					// An unknown PaymentMechanism leaves tenderType at 0.
					tenderDictionary.TryGetValue (documentDetails.PaymentMechanism, out tenderType);
					paymentAmount = documentDetails.Total;
					// A change line is forced to tender type 0 and stored as a positive amount: a
					// Total of -5.00 becomes AMOUNT 5.00.
					if (documentDetails.IsChange) {
						tenderType = 0;
						paymentAmount = Math.Abs (documentDetails.Total);
					}
					// Runs its own query, with a separate connection. It yields 0 when no tender
					// of that type exists or the lookup fails.
					int tenderId = GetTenderIdForType (tenderType);
					string query = "INSERT INTO TENDERLINEITEM (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,SYSTEMENTRYDATE,SALESMANID,PARTYTYPECODE,PARTYID,PARTYNAME,AMOUNT,TENDERTYPE,TRANSORDER,TENDERID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DTALT,HRALT) VALUES('" + documentSerie + "','" + documentType + "'," + documentHeader.Number + ",'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString ("yyyy-MM-dd") + "'," + SageDefaultValues.SalesMan + ",0,'" + entityKeyId + "','" + entityDescription + "'," + paymentAmount + "," + tenderType + ",1," + tenderId + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1,'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Writes one CUSTOMERLEDGERACCOUNT entry for the whole document. Its sign and
				/// debit or credit split depend on the document type's CheckingAccountFlow.
				/// </summary>
				public bool AddCustomerLedgerAccount (DocumentHeaderBE documentHeader)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentHeader.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";

					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					string entityKeyId = !string.IsNullOrEmpty (documentHeader.EntityKeyId) ? documentHeader.EntityKeyId.Replace ("'", "''") : "";
					XConfigDocumentsTypesBE documentConfiguration = new XConfigDocumentsTypesBE ();
					decimal transactionTotal = 0;
					int flowType = 0;
					// The loop does not stop at a match, so with duplicate ids the last one wins.
					// With no match, the newly constructed configuration is used.
					foreach (XConfigDocumentsTypesBE doc in mDocTypeList) {
						if (doc.Id == documentHeader.DocumentTypeId) {
							documentConfiguration = doc;
						}
					}
					// A flow of 2 negates the total and stores sign 1. Any other flow keeps the
					// total and stores sign 2. For Total 100: flow 2 gives -100 and any other flow
					// gives 100.
					if (documentConfiguration.CheckingAccountFlow == 2) {
						transactionTotal = documentHeader.Total * -1;
						flowType = 1;
					} else {
						transactionTotal = documentHeader.Total;
						flowType = 2;
					}
					// Returns 0 when the document type has no linked operation, and that 0 is then
					// written as OPERATIONID.
					int operationId = GetOperationId (documentType);
					// A positive total goes to DEBITTOTALAMOUNT and a negative one, as its
					// absolute value, to CREDITTOTALAMOUNT. For -100 that is debit 0 and credit
					// 100, and a zero total gives 0 in both. TOTALPENDINGAMOUNT starts equal to
					// the total.
					string query = "INSERT INTO CUSTOMERLEDGERACCOUNT (LEDGERGUID,CREATEDATE,DEFERREDPAYMENTDATE,SYSTEMENTRYDATE,TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,TOTALAMOUNT,TOTALPENDINGAMOUNT,OPERATIONID,TOTALACCOUNTSIGN,PARTYTYPECODE,PARTYID,SALESMANID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DEBITTOTALAMOUNT,CREDITTOTALAMOUNT,PARTYACCOUNTTYPEID,DTALT,HRALT) VALUES(NEWID(),'" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentHeader.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString ("yyyy-MM-dd") + "','" + documentSerie + "','" + documentType + "'," + documentHeader.Number + "," + transactionTotal + "," + transactionTotal + "," + operationId + "," + flowType + ",0,'" + entityKeyId + "'," + SageDefaultValues.SalesMan + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1," + (transactionTotal > 0 ? transactionTotal : 0) + "," + (transactionTotal < 0 ? Math.Abs (transactionTotal) : 0) + ",'CC','" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";


					try
					{
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcCommand command = new OdbcCommand ();
							command.CommandText = query;
							command.Connection = mConnection;
							int result = command.ExecuteNonQuery ();					
						}		
						return true;
					}
					catch (Exception ex)
					{						
						return false;
					}
				}

				/// <summary>
				/// Subtracts quantity from one item's stock in the default warehouse, but only when
				/// the workstation's configuration for this document type updates stock.
				/// </summary>
				public bool UpdateItemStock (DocumentHeaderBE documentHeader, string itemKeyId, decimal quantity)
				{
					string documentType = "FS";
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					string[] stockConfig = GetStockConfiguration (documentType);
					// An empty array means the configuration lookup failed, which counts as
					// failure.
					if (stockConfig.Length < 2) {
						return false;
					}
					// The comparison is case-sensitive text, so only a value that prints as "True"
					// enables the update. Anything else skips it and still reports success.
					if (stockConfig [0].Equals ("True")) {
						// Both counts drop by quantity: with 10 on hand and quantity 3 they become
						// 7, and a negative quantity raises them. When no STOCK row matches,
						// nothing changes and the method still returns true.
						string query = "UPDATE STOCK SET AVAILABLEQTY = (AVAILABLEQTY - " + quantity + "), PHYSICALQTY = (PHYSICALQTY - " + quantity + ")  WHERE ITEMID = ? AND WAREHOUSEID = " + SageDefaultValues.Warehouse;

						try
						{
							using (mConnection = new OdbcConnection (mConnectionString)) {
								mConnection.Open ();
								OdbcCommand command = new OdbcCommand ();
								command.CommandText = query;
								command.Connection = mConnection;
								command.Parameters.AddWithValue ("@itemId", (object)itemKeyId ?? "");
								int result = command.ExecuteNonQuery ();					
							}		
							return true;
						}
						catch (Exception ex)
						{						
							return false;
						}
					} else {
						return true;
					}
				}

				/// <summary>
				/// Writes one STOCKHISTORY row per document line under the same stock-update
				/// setting as UpdateItemStock. It returns true without writing when stock updates
				/// are off for the document type.
				/// </summary>
				public bool AddStockHistory (DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
				{
					DocumentCurrencyBE currencyBE = FindCurrency (mCurrencyList, documentBody.CurrencyId);
					String documentSerie = "0";
					String documentType = "FS";
					int taxConfig = 1;
					mConfig.XDToSageSeries.TryGetValue (documentBody.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					mConfig.XDToSageTaxes.TryGetValue (documentBody.TaxId, out taxConfig);
					string [] stockConfig = GetStockConfiguration (documentType);
					if (stockConfig.Length < 2) {
						return false;
					}
					int operationId = 0;
					// The operation id is looked up only when a history row will be written.
					if (stockConfig [0].Equals ("True")) {
						operationId = GetOperationId (documentType);
						string itemKeyId = !string.IsNullOrEmpty (documentBody.ItemKeyId) ? documentBody.ItemKeyId.Replace ("'", "''") : "";
						string entityKeyId = !string.IsNullOrEmpty (documentBody.EntityKeyId) ? documentBody.EntityKeyId.Replace ("'", "''") : "";
						// UNITPRICE is the line's net total divided by its quantity: TotalIncome
						// 30 and Quantity 3 give 10. The division happens while the string is
						// built, outside the try.
						string query = "INSERT INTO STOCKHISTORY (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE, ACTUALDELIVERYDATE,LINEITEMID,LINEITEMSUBID,ITEMID,QUANTITY,STOCKUNITS,UNITCONVERSION,UNITPRICE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,PARTYTYPECODE,PARTYID,OPERATIONID,WAREHOUSEID,DTALT,HRALT) VALUES('" + documentSerie + "','" + documentType + "'," + documentBody.Number + ",'" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "','" + documentBody.CreationDate.Date.ToString ("yyyy-MM-dd") + "'," + index + ",0,'" + itemKeyId + "'," + documentBody.Quantity + ",1,1," + documentBody.TotalIncome / documentBody.Quantity + "," + documentBody.TotalIncome + "," + documentBody.TotalTaxes + ",'" + currencyBE.KeyId + "'," + currencyBE.EuroConvertionRate + ",1,0,'" + entityKeyId + "'," + operationId + "," + SageDefaultValues.Warehouse + ",'" + DateTime.Now.Date.ToString ("yyyy-MM-dd") + "'," + Math.Abs ((DateTime.Now.Date.ToOADate () - DateTime.Now.ToOADate ())) + ")";
						try
						{
							using (mConnection = new OdbcConnection (mConnectionString)) {
								mConnection.Open ();
								OdbcCommand command = new OdbcCommand ();
								command.CommandText = query;
								command.Connection = mConnection;
								int result = command.ExecuteNonQuery ();					
							}		
							return true;
						}
						catch (Exception ex)
						{						
							return false;
						}
					} else {
						return true;
					}
				}

				#endregion

				#region Getters	

				/// <summary>
				/// Returns (PaymentId, PaymentDays) pairs for payment terms whose PaymentDateType
				/// is 0 or 3. Any error is swallowed: the list then holds only the rows converted
				/// before the failure, or nothing.
				/// </summary>
				internal List<Tuple<int, int>> GetPayments ()
				{					
					List<Tuple<int, int>> ret = new List<Tuple<int, int>> ();
					string query = "Select PaymentId, PaymentDays from Payment where PaymentDateType=0 or PaymentDateType = 3";

					try {
						DataTable ds = new DataTable ();							
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}	

						for (int i = 0; i < ds.Rows.Count; i++) {	
							Tuple<int, int> val = new Tuple<int, int> (Convert.ToInt32 (ds.Rows [i] [0]), Convert.ToInt32 (ds.Rows [i] [1]));
							ret.Add (val);
						}

					} catch {
					}
					return ret;
				}

				/// <summary>
				/// Returns customers changed on or after LastSync, joined with their main address
				/// (ADDRESSID 0, the one AddParty writes). A failure is logged and yields a DataSet
				/// with no tables.
				/// </summary>
				public DataSet GetAllCustomers ()
				{
					DataSet ds = new DataSet ();
					string query = string.Empty;
					// Date literals differ by engine: SQL Server compares against
					// CAST('yyyy-MM-dd' as date), while Access needs the #yyyy-MM-dd# form.
					if (mConfig.DbType == 0) {
						query = "SELECT * FROM CUSTOMER LEFT JOIN PartyAddress ON Customer.PartyID = PartyAddress.PartyID WHERE CUSTOMER.DTALT >= CAST('" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "' as date) and PartyAddress.addressid = 0";
					} else {
						query = "SELECT * FROM CUSTOMER LEFT JOIN PartyAddress ON Customer.PartyID = PartyAddress.PartyID WHERE CUSTOMER.DTALT >= #" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "# and PartyAddress.addressid = 0";
					}
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}	
						return ds;
					}
					catch (Exception ex)
					{
						Log.Write (ex);
						return new DataSet ();
					}
				}

				public bool GetPricesForItemID (string itemId, out decimal[] itemPrices, out decimal[] itemNetPrices)
				{
					decimal [] prices, netPrices;
					DataSet ds = new DataSet ();
					string query = "";
					if (mConfig.DbType == 0) {
						// Both branches round to six decimals, so the text parsed below has the
						// same shape on either engine.
						query = "SELECT CAST(TaxIncludedPrice AS DECIMAL(12,6)), CAST(UnitPrice AS DECIMAL(12,6))  FROM ITEMSELLINGPRICES WHERE ITEMID LIKE ? AND SIZEID = 0 ORDER BY PRICELINEID";
					} else {
						query = "SELECT Round(CDBL(TaxIncludedPrice),6), Round(CDBL(UnitPrice),6)  FROM ITEMSELLINGPRICES WHERE ITEMID LIKE ? AND SIZEID = 0 ORDER BY PRICELINEID";
					}
					try {
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							// The id is matched with LIKE, so a % or _ inside itemId acts as a
							// wildcard and can pull in prices of other items.
							data.SelectCommand.Parameters.AddWithValue ("@itemId", (object)itemId ?? "");
							data.Fill (ds);
						}	
						// Array length equals the row count: 0 for an unknown item, which still
						// returns true.
						int rowCount = ds.Tables [0].Rows.Count;					
						prices = new decimal[rowCount];
						netPrices = new decimal[rowCount];

						for(int i = 0; i < rowCount; i++)
						{
							decimal tempPrice = 0;
							StringUtils.TryGetDecimal(ds.Tables[0].Rows[i][0].ToString(), out tempPrice);
							prices[i] = tempPrice;
							decimal tempNetPrice = 0;
							StringUtils.TryGetDecimal(ds.Tables[0].Rows[i][1].ToString(), out tempNetPrice);
							netPrices[i] = tempNetPrice;
						}	
						itemPrices = prices;
						itemNetPrices = netPrices;
						return true;
					}
					catch (Exception ex) {	
						// On failure both arrays have five zero entries and the method returns
						// false, so callers must check the result before trusting the values.
						itemPrices = new decimal[5];
						itemNetPrices = new decimal[5];
						Log.Write (ex);
						return false;
					}
				}

				/// <summary>
				/// Returns the names of document series whose SERIESTYPE is 2. After an error it
				/// logs and returns whatever series were already collected.
				/// </summary>
				public List<string> GetExternalSeries()
				{
					List<string> validSeries = new List<string>();
					DataSet ds = new DataSet ();
					string query = "SELECT SERIES FROM DOCUMENTSSERIES WHERE SERIESTYPE = 2";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						int rowCount = ds.Tables [0].Rows.Count;
						for(int i = 0; i < rowCount; i++)
						{
							string serie = "";
							serie = ds.Tables[0].Rows[i][0].ToString();
							validSeries.Add(serie);
						}

						return validSeries;
					}
					catch (Exception ex)
					{
						Log.Write (ex);
						return validSeries;
					}
				}

				/// <summary>
				/// Finds the tax sequence, tax group, country and region for a rate in the zone's
				/// country and region. Only the first matching row is used.
				/// </summary>
				public string[] GetTaxInfoForZone (int zoneId, decimal taxRate)
				{
					string[] info = new String[4];
					DataSet ds = new DataSet ();
					// The rate is concatenated into the SQL text, so it must print in the form the
					// database parses as a number.
					string query = "SELECT TAXSEQUENCEID, TaxGroupID, ZONE.CountryID, ZONE.TaxRegionID FROM TAXTABLE,ZONE WHERE TAXTABLE.CountryID = ZONE.CountryID AND TAXTABLE.TaxRegionID = ZONE.TaxRegionID AND TaxTable.TaxRate = " + taxRate + " AND ZoneID = " + zoneId;
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						// A query with no matching row throws here, and the catch turns that into
						// the empty array callers test with Length < 4.
						info [0] = ds.Tables [0].Rows [0] [0].ToString ();
						info [1] = ds.Tables [0].Rows [0] [1].ToString ();
						info [2] = ds.Tables [0].Rows [0] [2].ToString ();
						info [3] = ds.Tables [0].Rows [0] [3].ToString ();
						return info;
					}
					catch (Exception ex)
					{	
						return new string [0];
					}
				}

				/// <summary>
				/// Returns the TENDERID of one tender with the given type, or 0 when none exists,
				/// the value is not numeric, or the query fails.
				/// </summary>
				public int GetTenderIdForType (int tenderType)
				{
					int result = 0;
					DataSet ds = new DataSet ();
					// TOP 1 without ORDER BY leaves the choice among several tenders of the same
					// type to the database.
					string query = "SELECT TOP 1 TENDERID FROM TENDER WHERE TENDERTYPE = " + tenderType;
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}			
						int.TryParse (ds.Tables [0].Rows [0] [0].ToString (), out result);
						return result;
					}
					catch (Exception ex)
					{	
						return 0;
					}
				}

				/// <summary>
				/// Returns every taxable group with its description. It has no catch, so connection
				/// and query errors reach the caller.
				/// </summary>
				public DataSet GetTaxableGroups ()
				{
					string query = "SELECT TaxableGroupId, Description FROM TaxableGroup";
					DataSet ds = new DataSet ();
					using (mConnection = new OdbcConnection (mConnectionString))
					{
						mConnection.Open ();
						OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
						data.Fill (ds);
					}
					return ds;
				}

				/// <summary>
				/// Returns the operation linked to a document type through the Documents table, or
				/// 0 when there is no link or the value cannot be converted.
				/// </summary>
				public int GetOperationId(string documentType)
				{
					int result = 0;
					DataSet ds = new DataSet ();
					string query = "select Operation.OperationID from Operation INNER JOIN Documents on Operation.OperationID = Documents.OperationID where documents.TransDocumentID = ?";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.SelectCommand.Parameters.AddWithValue ("@documentType", (object)documentType ?? "");
							data.Fill (ds);
						}			
						result = Convert.ToInt32( ds.Tables [0].Rows [0] [0].ToString ());
						return result;
					}
					catch (Exception ex)
					{	
						return 0;
					}
				}

				/// <summary>
				/// Returns the UpdateStock and UpdateLedgerAccount settings of a document type for
				/// this workstation as text, or an empty array on any failure, including no
				/// matching row.
				/// </summary>
				public string[] GetStockConfiguration (string documentType)
				{
					string[] stockConfiguration = new string[2];
					DataSet ds = new DataSet ();
					// The document type is bound as a parameter, and the workstation comes from
					// priceConfig.
					string query = "  select UpdateStock, UpdateLedgerAccount from ConfWorkstationDocument where TransDocumentID = ? and WorkstationId = " + priceConfig.WorkstationId + " ";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.SelectCommand.Parameters.AddWithValue ("@documentType", (object)documentType ?? "");
							data.Fill (ds);
						}			
						stockConfiguration[0] = ds.Tables [0].Rows [0] [0].ToString ();
						stockConfiguration[1] = ds.Tables [0].Rows [0] [1].ToString ();
						return stockConfiguration;
					}
					catch (Exception ex)
					{	
						return new String[0];
					}
				}

				/// <summary>
				/// Settings read from SageConfig.json: the four PRICELINEID values AddItem writes
				/// and the WorkstationId used in queries and inserts.
				/// </summary>
				[StructLayout (LayoutKind.Sequential, Size = 1)]
				private struct PriceConfiguration {
					public int Price1 {
						get;
						set;
					}

					public int Price2 {
						get;
						set;
					}

					public int Price3 {
						get;
						set;
					}

					public int Price4 {
						get;
						set;
					}

					public int Price5 {
						get;
						set;
					}

					public int WorkstationId {
						get;
						set;
					}
				}

				/// <summary>
				/// Filled at the end of the constructor and only read afterwards, by
				/// AddTenderLineItem.
				/// </summary>
				private Dictionary<string, int> tenderDictionary;
				/// <summary>
				/// Set first in the constructor, from SageConfig.json or the fallback values,
				/// before any query uses WorkstationId.
				/// </summary>
				private PriceConfiguration priceConfig;

				/// <summary>
				/// Reads the last number stored for the document's translated serie and type. It
				/// returns 0 when no counter row exists, the value is not numeric, or the query
				/// fails.
				/// </summary>
				public int GetCurrentDocNumber (DocumentHeaderBE documentHeader)
				{
					string documentType = "FS";
					String documentSerie = "0";
					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					int result = 0;

					DataSet ds = new DataSet ();
					string query = "SELECT TRANSDOCNUMBER FROM DOCUMENTSSERIESNUMBER WHERE SERIES = '" + documentSerie + "' AND TRANSDOCID = '" + documentType + "'";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}			
						int.TryParse (ds.Tables [0].Rows [0] [0].ToString (), out result);
						return result;
					}
					catch (Exception ex)
					{	
						return 0;
					}
				}

				/// <summary>
				/// Raises the stored counter to the document's number when the counter is lower,
				/// and never lowers it.
				/// </summary>
				public bool UpdateDocumentCounter (DocumentHeaderBE documentHeader)
				{	
					string documentType = "FS";
					String documentSerie = "0";
					mConfig.XDToSageSeries.TryGetValue (documentHeader.SerieId, out documentSerie);
					mConfig.XDToSageDocumentTypes.TryGetValue (documentHeader.DocumentKeyId, out documentType);
					// With a stored 41, document 42 sets the counter to 42, while document 40 or
					// 41 changes nothing and returns true. A failed read counts as 0, so any
					// positive number triggers the UPDATE, which changes nothing when no counter
					// row exists.
					if (GetCurrentDocNumber (documentHeader) < documentHeader.Number) {
						string query = "UPDATE DOCUMENTSSERIESNUMBER SET TRANSDOCNUMBER = " + documentHeader.Number + " WHERE SERIES = '" + documentSerie + "' AND TRANSDOCID = '" + documentType + "'";

						try
						{
							using (mConnection = new OdbcConnection (mConnectionString)) {
								mConnection.Open ();
								OdbcCommand command = new OdbcCommand ();
								command.CommandText = query;
								command.Connection = mConnection;
								int result = command.ExecuteNonQuery ();					
							}		
							return true;
						}
						catch (Exception ex)
						{						
							return false;
						}
					} else {
						return true;
					}
				}

				#endregion

				#region Checkers

				/// <summary>
				/// Returns items joined with their names where either table changed on or after
				/// LastSync. Errors are logged and rethrown, not swallowed.
				/// </summary>
				public DataSet GetAllItems ()
				{
					DataSet ds = new DataSet ();
					string query;
					if (mConfig.DbType == 0) {
						// A change to only the name row still brings the item back, because the
						// two DTALT tests are OR'ed.
						query = "SELECT * FROM ITEM,ITEMNAMES WHERE ITEM.ITEMID = ITEMNAMES.ITEMID AND (ITEM.DTALT >= CAST('" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "' as date) OR ITEMNAMES.DTALT >= CAST('" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "' as date))";
					} else {
						query = "SELECT * FROM ITEM,ITEMNAMES WHERE ITEM.ITEMID = ITEMNAMES.ITEMID AND (ITEM.DTALT >= #" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "# OR ITEMNAMES.DTALT >= #" + mConfig.LastSync.ToString ("yyyy-MM-dd") + "#)";
					}
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}	

						return ds;
					}
					catch (Exception ex)
					{
						Log.Write (ex);
						throw ex;
					}
				}

				/// <summary>
				/// Returns every PosIdentity row with its description, quantity, barcode type and
				/// both sale prices, logging and rethrowing any error.
				/// </summary>
				public DataSet GetAllBarcodes ()
				{
					DataSet ds = new DataSet ();
					string query;
					query = "SELECT ItemId, Positemid, description, quantity, BarcodeType, salePrice, TaxIncludedSalePrice from PosIdentity";
					try {
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}	

						return ds;
					} catch (Exception ex) {
						Log.Write (ex);
						throw ex;
					}
				}

				/// <summary>
				/// Returns the id and description of every FAMILY row, rethrowing errors without
				/// logging them.
				/// </summary>
				public DataSet GetAllFamilies ()
				{
					DataSet ds = new DataSet ();
					string query = "SELECT FAMILYID,DESCRIPTION FROM FAMILY";
					try
					{
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					}
					catch (Exception ex)
					{				 
						throw ex;
					}
				}

				/// <summary>
				/// True when at least one customer has this VAT in KeyFederalTaxId. A null VAT is
				/// searched as "", and database errors propagate.
				/// </summary>
				public bool CustomerExists (string vat)
				{
					DataSet ds = new DataSet ();
					string query = "SELECT CustomerID FROM Customer WHERE KeyFederalTaxId = ?";
					using (mConnection = new OdbcConnection (mConnectionString))
					{
						mConnection.Open ();
						OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
						data.SelectCommand.Parameters.AddWithValue ("@vat", (object)vat ?? "");
						data.Fill (ds);

						DataRowCollection Rw = ds.Tables [0].Rows;
						return Rw.Count > 0;	
					}
				}

				/// <summary>
				/// True when an ITEM row has exactly this id. A null id is searched as "".
				/// </summary>
				public bool ItemExists (string keyId)
				{
					DataSet ds = new DataSet ();
					string query = "SELECT ItemId FROM Item WHERE ItemId = ?";
					using (mConnection = new OdbcConnection (mConnectionString))
					{
						mConnection.Open ();
						OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
						data.SelectCommand.Parameters.AddWithValue ("@keyId", (object)keyId ?? "");
						data.Fill (ds);

						DataRowCollection Rw = ds.Tables [0].Rows;
						return Rw.Count > 0;		
					}
				}

				/// <summary>
				/// True when a FAMILY row has this id. AddItem passes the numeric group id as text
				/// and relies on the database to compare it with FamilyID.
				/// </summary>
				public bool ItemGroupExists (string keyId)
				{
					DataSet ds = new DataSet ();
					string query = "SELECT FamilyID FROM Family WHERE FamilyID = ?";
					using (mConnection = new OdbcConnection (mConnectionString))
					{
						mConnection.Open ();
						OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
						data.SelectCommand.Parameters.AddWithValue ("@keyId", (object)keyId ?? "");
						data.Fill (ds);

						DataRowCollection Rw = ds.Tables [0].Rows;
						return Rw.Count > 0;	
					}
				}

				/// <summary>
				/// Linear search that returns the first currency with the id, or null. None of the
				/// callers check for null before reading KeyId.
				/// </summary>
				private DocumentCurrencyBE FindCurrency (List<DocumentCurrencyBE> currencyList, int currencyId)
				{
					foreach (DocumentCurrencyBE currency in currencyList) {
						if (currency.Id == currencyId) {
							return currency;
						}
					}
					return null;
				}

				#endregion

				#region Sync
				/// <summary>
				/// Returns every SalesMan row; errors propagate.
				/// </summary>
				public DataSet GetAllUsers ()
				{
					try
					{
						DataSet ds = new DataSet ();
						string query = "SELECT * FROM SalesMan";
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}

				/// <summary>
				/// Returns only the additional addresses (ADDRESSID above 0); the main address
				/// comes with GetAllCustomers.
				/// </summary>
				public DataSet GetAllAddress ()
				{
					try
					{
						DataSet ds = new DataSet ();
						string query = "SELECT * FROM PartyAddress WHERE PartyAddress.addressid > 0";
						using (mConnection = new OdbcConnection (mConnectionString))
						{
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}				
						return ds;
					}
					catch (Exception ex)
					{
						throw ex;
					}
				}

				/// <summary>
				/// Full read of CUSTOMERCONTRACT with no LastSync filter; errors propagate.
				/// </summary>
				public DataSet GetAllCustomerContract ()
				{
					DataSet ds = new DataSet ();
					string query = "SELECT * FROM CUSTOMERCONTRACT";
					try {
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					} catch (Exception ex) {
						throw ex;
					}
				}

				/// <summary>
				/// Full read of CUSTOMERCONTRACTITEM; errors propagate.
				/// </summary>
				public DataSet GetAllCustomerContractItem ()
				{
					DataSet ds = new DataSet ();
					string query = "SELECT * FROM CUSTOMERCONTRACTITEM";
					try {
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					} catch (Exception ex) {
						throw ex;
					}
				}

				/// <summary>
				/// Returns each contract joined with the document definition named in its
				/// DOCUMENTTOCREATE column. Contracts whose document is missing drop out through
				/// the inner join.
				/// </summary>
				public DataSet GetAllSageContractsDocumentsTypes ()
				{
					DataSet ds = new DataSet ();
					string query = "SELECT *" +
					                    "  FROM DOCUMENTS" +
					                    " INNER JOIN CUSTOMERCONTRACT" +
					                    "    ON DOCUMENTS.TRANSDOCUMENTID = CUSTOMERCONTRACT.DOCUMENTTOCREATE";
					try {
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					} catch (Exception ex) {
						Console.WriteLine (ex);
						throw ex;
					}
				}

				/// <summary>
				/// Returns contracts joined with the series named in SERIALTOCREATE, excluding
				/// empty series and contracts whose SERIALTOCREATE is '###'.
				/// </summary>
				public DataSet GetAllSageContractsDocumentsSeries ()
				{
					DataSet ds = new DataSet ();
					string query = "SELECT *" +
					                    "  FROM DOCUMENTSSERIES" +
					                    " INNER JOIN CUSTOMERCONTRACT" +
					                    "    ON DOCUMENTSSERIES.SERIES = CUSTOMERCONTRACT.SERIALTOCREATE" +
					                    " WHERE SERIES <> ''" +
					                    "   AND SERIALTOCREATE <> '###'";
					try {
						using (mConnection = new OdbcConnection (mConnectionString)) {
							mConnection.Open ();
							OdbcDataAdapter data = new OdbcDataAdapter (query, mConnection);
							data.Fill (ds);
						}
						return ds;
					} catch (Exception ex) {
						Console.WriteLine (ex);
						throw ex;
					}
				}
				#endregion
	}
}
