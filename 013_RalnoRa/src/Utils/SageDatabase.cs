/*
 * Writes sales data into an external database over ODBC and reads its master data back: items,
 * families, customers, parties, sale headers and lines, taxes, tenders, ledger entries, stock and
 * document counters. The constructor must run first: it loads price-line and workstation settings
 * from SageConfig.json, caches document types and currencies, builds the connection string from
 * SageConfigBE, and then reads SageDefaultValues, which the sales, customer and stock writes
 * embed. Every database call opens and disposes its own connection through mConnection, builds one
 * SQL string, sometimes with positional ? placeholders, and runs it. Write methods catch errors
 * around execution and return false; readers variously log and return empty results, rethrow, or
 * let exceptions through. Posting one sale takes several calls that the caller sequences, tied
 * together only by the mapped series, document type and number, plus the line index passed in.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.License;

#endregion

namespace RalnoRa.Utils
{
    /// <summary>
    /// State is loaded in the constructor and then only read by the methods, apart from the
    /// mConnection field, which each call reassigns.
    /// </summary>
    public class SageDatabase
    {
        /// <summary>
        /// Price1..Price4 choose the PRICELINEID under which AddItem writes an item's
        /// RetailPrice1..4. WorkstationId selects the workstation rows that GetDefaults and
        /// GetStockConfiguration read, and it is stamped into several inserts.
        /// </summary>
        private struct PriceConfiguration
        {
            public int Price1 { get; set; }
            public int Price2 { get; set; }
            public int Price3 { get; set; }
            public int Price4 { get; set; }
            public int Price5 { get; set; }
            public int WorkstationId { get; set; }
        }

        /// <summary>
        /// Per-workstation default ids read once by GetDefaults and embedded into customer, sale,
        /// tender, ledger and stock rows; a failed read leaves every id 0 and TillId null.
        /// </summary>
        public struct SageDefaults
        {
            public int SalesMan { get; set; }
            public int Price { get; set; }
            public int Zone { get; set; }
            public int Warehouse { get; set; }
            public int Payment { get; set; }
            public int Tender { get; set; }
            public int Carrier { get; set; }
            public int LoadPlace { get; set; }
            public int UnloadPlace { get; set; }
            public string TillId { get; set; }
        }

        /// <summary>
        /// Reassigned by each method's using block, so it only refers to the latest call's
        /// connection, which is disposed when that block ends; nothing keeps a connection open
        /// between calls.
        /// </summary>
        private OdbcConnection mConnection;
        /// <summary>
        /// Built once in the constructor from a driver template; every query connects with it.
        /// </summary>
        private string mConnectionString;
        private string mDriver;
        /// <summary>
        /// Supplies DbType (0 or 1 also chooses the SQL date dialect in the sync readers), the
        /// connection details, LastSync and the XDToSage maps that translate local series, document
        /// types and tax ids into target values.
        /// </summary>
        private SageConfigBE mConfig;
        /// <summary>
        /// Filled by GetDefaults at the end of construction; callers may replace it through the
        /// setter, and later inserts use whatever value is assigned.
        /// </summary>
        public SageDatabase.SageDefaults SageDefaultValues { get; set; }
        private PriceConfiguration priceConfig;

        /// <summary>
        /// Read once in the constructor; FindCurrency searches it by Id, so currencies added later
        /// are not seen by this instance.
        /// </summary>
        private List<DocumentCurrencyBE> mCurrencyList;
        /// <summary>
        /// Read once in the constructor; AddCustomerLedgerAccount takes the document type's
        /// CheckingAccountFlow from here.
        /// </summary>
        private List<XConfigDocumentsTypesBE> mDocTypeList;

        /// <summary>
        /// Maps a payment mechanism code to a tender type for AddTenderLineItem; a code missing
        /// from it yields 0 through TryGetValue.
        /// </summary>
        private Dictionary<string, int> tenderDictionary;

        /// <summary>
        /// Construction order matters: priceConfig must be set before GetDefaults because that
        /// query filters on WorkstationId, and the connection string must be complete before
        /// GetDefaults opens a connection.
        /// </summary>
        public SageDatabase(SageConfigBE config)
        {
            
            //Check if there is a price configuration file
            if (!File.Exists("SageConfig.json"))
            {
                this.priceConfig.Price1 = 1;
                this.priceConfig.Price2 = 2;
                this.priceConfig.Price3 = 3;
                this.priceConfig.Price4 = 4;
                this.priceConfig.Price5 = 0;
                this.priceConfig.WorkstationId = 1;
            }
            else
            {
                // The path is relative, so it resolves against the process's current directory
                // rather than the executable's folder.
                string priceFile = File.ReadAllText("SageConfig.json");
                this.priceConfig = JsonConvert.DeserializeObject<PriceConfiguration>(priceFile);
            }

            // Both lists are read once here through their providers; these calls sit outside any
            // try, so a provider exception aborts construction.
            this.mDocTypeList = new DocumentTypeProvider().GetAll();
            this.mCurrencyList = new CurrencyProvider().GetAll();

            mConfig = config;

            // DbType 0 builds a SQL Server ODBC string with user and password; DbType 1 builds a
            // file-based Access string without them. Any other value leaves mConnectionString
            // null, and the shared Replace after these branches then throws
            // NullReferenceException.
            if (config.DbType == 0)
            {
                mDriver = "SQL Server";
                // Tokens are filled by plain string replacement; <<DATABASENAME>> is left for
                // later because both templates share it.
                mConnectionString = "Driver={<<DRIVER>>};Server=<<SERVER>>;Database=<<DATABASENAME>>;Uid=<<USERNAME>>;Pwd=<<PASSWORD>>;";
                mConnectionString = mConnectionString.Replace("<<DRIVER>>", mDriver);
                mConnectionString = mConnectionString.Replace("<<SERVER>>", config.DbServer);
                mConnectionString = mConnectionString.Replace("<<USERNAME>>", config.DbUser);
                mConnectionString = mConnectionString.Replace("<<PASSWORD>>", config.DbPassword);
            }
            if (config.DbType == 1)
            {
                mDriver = "Microsoft Access Driver (*.mdb)";
                // A 64-bit process selects the driver name that also lists *.accdb; otherwise the
                // *.mdb-only name set above stays.
                if (Environment.Is64BitProcess) mDriver = "Microsoft Access Driver (*.mdb, *.accdb)";
                mConnectionString = "Driver={<<DRIVER>>};Dbq=<<DATABASENAME>>; Locale Identifier = 2070;";
                mConnectionString = mConnectionString.Replace("<<DRIVER>>", mDriver);
            }

            // For DbType 1, DbName fills the Dbq entry; for DbType 0 it fills Database.
            mConnectionString = mConnectionString.Replace("<<DATABASENAME>>", config.DbName);


            //Get Sage Defaults
            this.SageDefaultValues = GetDefaults();

            //Initialize Tender dictionary
            this.tenderDictionary = new Dictionary<string, int>();
            // Several codes share tender type 2, so GetTenderIdForType resolves them to the same
            // tender id.
            this.tenderDictionary.Add("NU", 0); //Numerario
            this.tenderDictionary.Add("CC", 2); //Cartão de Crédito
            this.tenderDictionary.Add("CD", 2); //Cartão de Débito
            this.tenderDictionary.Add("MB", 2); //Multibanco
            this.tenderDictionary.Add("CH", 4);  //Cheque
        }

        /// <summary>
        /// Reads one row of workstation defaults for the 'FAC' document and the configured
        /// WorkstationId. On any failure, including no matching row (Rows[0] then throws), it logs
        /// and returns a SageDefaults with every id 0 and TillId null, which later inserts then
        /// embed.
        /// </summary>
        private SageDefaults GetDefaults()
        {
            SageDefaults result = new SageDefaults();

            DataSet ds = new DataSet();

            // The inner subquery adds, as the seventh column, the tender with the lowest
            // TenderType and, within that type, the lowest TENDERID. The two configuration tables
            // are joined on WorkstationID.
            string sqlQuery = "select DefaultSalesman,DefaultPayment,DefaultZone,DefaultPrice,DefaultWarehouse,DefaultShipment,(select TOP 1 (TENDERID) from Tender ORDER BY TenderType,TENDERID),DefaultShipmentLoad,DefaultShipmentUnload, DefaultTillID from ConfWorkstationDocDefaults, ConfWorkstationDiverse where TransDocumentID = 'FAC' and ConfWorkstationDocDefaults.WorkstationID = "+priceConfig.WorkstationId.ToString()+" and ConfWorkstationDocDefaults.WorkstationID = ConfWorkstationDiverse.WorkstationID";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    // Fill creates Tables[0] from the result set; the indexing below assumes it
                    // holds at least one row.
                    da.Fill(ds);

                    //Assign values to SageDefaults struct
                    result.SalesMan = Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString());
                    // A NULL in any numeric column prints as an empty string through ToString, and
                    // Convert.ToInt32 then throws, sending the whole read to the catch.
                    result.Payment = Convert.ToInt32(ds.Tables[0].Rows[0][1].ToString());
                    result.Zone = Convert.ToInt32(ds.Tables[0].Rows[0][2].ToString());
                    result.Price = Convert.ToInt32(ds.Tables[0].Rows[0][3].ToString());
                    result.Warehouse = Convert.ToInt32(ds.Tables[0].Rows[0][4].ToString());
                    // Column order differs from field order: index 5 is DefaultShipment, the
                    // carrier, and index 6 is the tender subquery, so Tender reads 6 and Carrier
                    // reads 5.
                    result.Tender = Convert.ToInt32(ds.Tables[0].Rows[0][6].ToString());
                    result.Carrier = Convert.ToInt32(ds.Tables[0].Rows[0][5].ToString());
                    result.LoadPlace = Convert.ToInt32(ds.Tables[0].Rows[0][7].ToString());
                    result.UnloadPlace = Convert.ToInt32(ds.Tables[0].Rows[0][8].ToString());
                    // TillId stays text and is later embedded as a quoted literal; a NULL becomes
                    // an empty string.
                    result.TillId = ds.Tables[0].Rows[0][9].ToString();

                }
                return result;
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Returning a default struct instead of rethrowing lets construction finish even
                // when the database cannot be reached.
                return new SageDefaults();
            }
        }

        /// <summary>
        /// Inserts a top-level family whose id is itemGroup.Id, with the description also filling
        /// PARENTDESCRIPTION and FULLPATH. Returns false for a null group or any database error,
        /// true otherwise.
        /// </summary>
        public bool AddItemGroup(ItemGroupBE itemGroup)
        {
            if (itemGroup != null)
            {
                // Apostrophes become an acute accent rather than being doubled, so the stored text
                // differs from the source wherever it had one. DTALT is today's date and HRALT is
                // the elapsed fraction of the day, e.g. about 0.6 at 14:24, printed with a period
                // by the en-US culture.
                string sqlQuery = "INSERT INTO FAMILY (FAMILYID,DESCRIPTION,PARENTID,LEVEL,PARENTDESCRIPTION,FULLPATH,DTALT,HRALT) VALUES(" + itemGroup.Id.ToString() + ",'" + itemGroup.Description.Replace("'", "´") + "',0,0,'" + itemGroup.Description.Replace("'", "´") + "','" + itemGroup.Description.Replace("'", "´") + "','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

                try
                {
                    using (mConnection = new OdbcConnection(mConnectionString))
                    {
                        mConnection.Open();

                        OdbcCommand cmd = new OdbcCommand();
                        cmd.CommandText = sqlQuery;
                        cmd.Connection = mConnection;
                        // The affected-row count is not checked; any statement that runs without
                        // an exception counts as success.
                        int result = cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates the item's family first when it is missing, then writes the item, its name row
        /// under LANGUAGEID 'PTG', five selling-price rows and one stock row per warehouse, all on
        /// one connection. Returns false when the family cannot be created or any insert fails.
        /// </summary>
        public bool AddItem(ItemBE item)
        {
            // Only a placeholder: TryGetValue below overwrites it, with 0 when Tax1 has no
            // mapping.
            int taxId = 1;
            bool success = true;
            // ItemGroupExists has no try block, so a database error here propagates out of AddItem
            // instead of returning false.
            if (!ItemGroupExists(item.GroupId.ToString()))
            {
                var itemGroupProvider = new ItemGroupProvider();
                // If the provider returns null for the group id, AddItemGroup returns false and
                // the item is not written.
                success = AddItemGroup(itemGroupProvider.Get(item.GroupId));
            }

            if (success)
            {
                mConfig.XDToSageTaxes.TryGetValue(item.Tax1, out taxId);

                // ITEMTYPE 0 and unit 'UNI' are fixed; READQUANTITYFROMSCALE is 1 only for weight
                // items; BARCODE is the single ? placeholder, bound by the parameter added below.
                string insertItemGroupGenerics = "INSERT INTO ITEM (ITEMID,ITEMTYPE,SUPPLIERID,BARCODE,UNITOFSALEID,ALTERNATIVEUNITOFSTOCK,UNITCONVERSION,WEIGHTUNITOFMEASURE,TAXABLEGROUPID,ITEMTAX,ITEMTAX2,ITEMTAX3,FAMILYID,READQUANTITYFROMSCALE,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID,STOCKMANAGEMENT) VALUES('" + item.KeyId.Replace("'", "´") + "',0," + mConfig.SageGeneralSupplier.ToString() + ",?,'UNI','UNI',1,'UNI'," + taxId.ToString() + ",0,0,0," + item.GroupId.ToString() + "," + (item.ItemType == (int)ItemType.Weight ? 1 : 0).ToString() + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ",1)";

                string insertItemNames = "INSERT INTO ITEMNAMES (ITEMID,SHORTDESCRIPTION,DESCRIPTION,LANGUAGEID,DTALT,HRALT) VALUES('" + item.KeyId.Replace("'", "´") + "','" + item.ShortName1.Replace("'", "´") + "','" + item.Description.Replace("'", "´") + "','PTG','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

                string insertItemGroupSellingPrice = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace("'", "´") + "',0,0,0,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ");";

                // Prices use the en-US culture, so 1.5 is written as 1.5 whatever the machine's
                // culture, and the comma stays a pure value separator.
                string itemSellingPriceQuery1 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace("'", "´") + "'," + this.priceConfig.Price1.ToString() + "," + item.RetailPrice1.ToString(CultureInfo.GetCultureInfo("en-US")) + ",0,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ");";
                string itemSellingPriceQuery2 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace("'", "´") + "'," + this.priceConfig.Price2.ToString() + "," + item.RetailPrice2.ToString(CultureInfo.GetCultureInfo("en-US")) + ",0,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ");";
                string itemSellingPriceQuery3 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace("'", "´") + "'," + this.priceConfig.Price3.ToString() + "," + item.RetailPrice3.ToString(CultureInfo.GetCultureInfo("en-US")) + ",0,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ");";
                string itemSellingPriceQuery4 = "INSERT INTO ITEMSELLINGPRICES (ITEMID,PRICELINEID,TAXINCLUDEDPRICE,SIZEID,DTALT,HRALT,CREATEDATE,CURRENCYID,CURRENCYFACTOR,CURRENCYEXCHANGE,WORKSTATIONID) VALUES('" + item.KeyId.Replace("'", "´") + "'," + this.priceConfig.Price4.ToString() + "," + item.RetailPrice4.ToString(CultureInfo.GetCultureInfo("en-US")) + ",0,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "','EUR',1,1," + this.priceConfig.WorkstationId.ToString() + ");";

                // INSERT ... SELECT creates one STOCK row for each row in WAREHOUSE, so the item
                // gets stock entries in all warehouses at once; with no warehouses none is
                // created.
                string itemStockQuery = "INSERT INTO STOCK (WAREHOUSEID,ITEMID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DTALT,HRALT)SELECT WAREHOUSEID, '" + item.KeyId.Replace("'", "´") + "','EUR',1,1,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + " FROM WAREHOUSE";

                try
                {
                    // The commands run one after another without a transaction, so an exception
                    // after the first insert leaves the earlier rows in place while the method
                    // returns false.
                    using (mConnection = new OdbcConnection(mConnectionString))
                    {
                        mConnection.Open();

                        // Insert ItemGroup Generics
                        OdbcCommand cmd = new OdbcCommand();
                        cmd.CommandText = insertItemGroupGenerics;
                        cmd.Connection = mConnection;
                        // ODBC binds ? placeholders by position, not by the parameter name, so
                        // this one parameter fills the BARCODE slot; a null barcode is stored as
                        // an empty string.
                        cmd.Parameters.AddWithValue("@barcode", item.Barcode ?? "");
                        int result = cmd.ExecuteNonQuery();

                        // Insert ItemGroup Names
                        cmd = new OdbcCommand();
                        cmd.CommandText = insertItemNames;
                        cmd.Connection = mConnection;
                        result = cmd.ExecuteNonQuery();

                        // Insert ItemGroup SellingPrice 
                        cmd = new OdbcCommand();
                        // The five price inserts go out as one command text, separated by the
                        // semicolon each string ends with.
                        cmd.CommandText = insertItemGroupSellingPrice + itemSellingPriceQuery1 + itemSellingPriceQuery2 + itemSellingPriceQuery3 + itemSellingPriceQuery4;
                        cmd.Connection = mConnection;
                        result = cmd.ExecuteNonQuery();

                        // Insert Item Stock
                        cmd = new OdbcCommand();
                        cmd.CommandText = itemStockQuery;
                        cmd.Connection = mConnection;
                        result = cmd.ExecuteNonQuery();

                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the PARTY and PARTYADDRESS rows through AddParty, then the CUSTOMER row keyed by
        /// KeyId. Carrier, zone, salesman, payment and tender come from SageDefaultValues and the
        /// price line from customer.PriceLine; the text fields are bound parameters.
        /// </summary>
        public bool AddCustomer(Entity customer)
        {
            string sqlQuery = "INSERT INTO CUSTOMER (ACTIVEPARTY,LIMITTYPE,LIMITPURCHASEEXCHANGE,LIMITPURCHASEFACTOR,LIMITPURCHASECURRENCYID,CARRIERID,CUSTOMERID,PARTYID,ORGANIZATIONNAME,FEDERALTAXID,KEYFEDERALTAXID,TELEPHONE1,MOBILETELEPHONE1,FAX,PRICELINEID,DTALT,HRALT,ZONEID,SALESMANID,PAYMENTID,TENDERID, ENTITYFISCALSTATUSID) VALUES(1,1,1,1,'EUR'," + SageDefaultValues.Carrier.ToString() + ",?,?,?,?,?,?,?,?," + customer.PriceLine.ToString() + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + "," + SageDefaultValues.Zone.ToString() + "," + SageDefaultValues.SalesMan.ToString() + "," + SageDefaultValues.Payment.ToString() + "," + SageDefaultValues.Tender.ToString() + ",1)";

            try
            {
                // AddParty runs on its own connection first, so the party rows exist before the
                // customer row that uses the same KeyId as PARTYID.
                this.AddParty(customer);

                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    // The eight AddWithValue calls must stay in the order of the eight ?
                    // placeholders (CUSTOMERID, PARTYID, ORGANIZATIONNAME, FEDERALTAXID,
                    // KEYFEDERALTAXID, TELEPHONE1, MOBILETELEPHONE1, FAX) because ODBC binds by
                    // position. KeyId fills both ids and Vat both tax-id columns; null is sent as
                    // an empty string.
                    cmd.Parameters.AddWithValue("@customerId", customer.KeyId ?? "");
                    cmd.Parameters.AddWithValue("@partyId", customer.KeyId ?? "");
                    cmd.Parameters.AddWithValue("@organizationName", customer.Name ?? "");
                    cmd.Parameters.AddWithValue("@federalTaxId", customer.Vat ?? "");
                    cmd.Parameters.AddWithValue("@keyFederalTaxId", customer.Vat ?? "");
                    cmd.Parameters.AddWithValue("@telephone", customer.ContactPhone ?? "");
                    cmd.Parameters.AddWithValue("@mobileTelephone", customer.MobilePhone1 ?? "");
                    cmd.Parameters.AddWithValue("@fax", customer.Fax1 ?? "");
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Creates the party row and its address row with ADDRESSID 0, the address id
        /// GetAllCustomers joins on. Address and City are embedded as literals with apostrophes
        /// turned into acute accents; the party id and postal code are bound parameters. Returns
        /// false on any database error.
        /// </summary>
        public bool AddParty(Entity customer)
        {
            // PARTYTYPECODE 0 and SESSIONID 1 are fixed; WORKSTATIONID comes from priceConfig.
            string sqlQuery = "INSERT INTO PARTY (PARTYID,PARTYTYPECODE,WORKSTATIONID,SESSIONID,DTALT,HRALT) VALUES(?,0," + priceConfig.WorkstationId.ToString() + ",1,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) +")";
            
            // City is stored as ADDRESSLINE2; an empty or null Address or City becomes an empty
            // literal.
            string partyAddressQuery = "INSERT INTO PARTYADDRESS(PARTYID,ADDRESSID,ADDRESSLINE1,ADDRESSLINE2,POSTALCODE,DTALT,HRALT) VALUES(?,0,'" + (string.IsNullOrEmpty(customer.Address) ? "" : customer.Address.Replace("'", "´")) + "','" + (string.IsNullOrEmpty(customer.City) ? "" : customer.City.Replace("'", "´")) + "',?, '" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    cmd.Parameters.AddWithValue("@partyId", customer.KeyId ?? "");
                    int result = cmd.ExecuteNonQuery();

                    OdbcCommand cmdPartyAddress = new OdbcCommand();
                    cmdPartyAddress.CommandText = partyAddressQuery;
                    cmdPartyAddress.Connection = mConnection;
                    // Each command has its own parameter list, so the party id is bound again for
                    // this insert's first ?.
                    cmdPartyAddress.Parameters.AddWithValue("@partyId", customer.KeyId ?? "");
                    // Postal code and state are joined with a space, e.g. PostalCode "1000" and
                    // State "North" give "1000 North"; both missing give a single space.
                    cmdPartyAddress.Parameters.AddWithValue("@postalCode", (string.IsNullOrEmpty(customer.PostalCode) ? "" : customer.PostalCode) + " " + (string.IsNullOrEmpty(customer.State) ? "" : customer.State.Replace("'", "´")));
                    int resultPartyAddress = cmdPartyAddress.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the header row of a sale document. Series and document type come from the mConfig
        /// maps; party fields, totals and signature come from the header; warehouse, salesman,
        /// payment, tender, zone, carrier, load and unload places and till come from
        /// SageDefaultValues. Returns false when a mapping is missing or the insert fails.
        /// </summary>
        public bool AddSaleTransaction(DocumentHeaderBE documentHeader, int lineCount)
        {
            // The currency id must be in mCurrencyList: otherwise FindCurrency returns null, and
            // reading currency.KeyId while building the query throws before the try block.
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentHeader.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";

            // TryGetValue replaces the "0" and "FS" starting values with null when a key is
            // absent, so those literals do not survive a lookup miss.
            mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

            // Because of that reset, this check catches an unmapped series or document type and
            // writes nothing.
            if (string.IsNullOrEmpty(sageSerialNumber) || string.IsNullOrEmpty(sageDocumentType))
                return false;

            // Here apostrophes are doubled, the SQL escape, so the stored text keeps them, unlike
            // the acute-accent replacement used for items and parties.
            string customerId = string.IsNullOrEmpty(documentHeader.EntityKeyId) ? "" : documentHeader.EntityKeyId.Replace("'", "''");
            string customerState = string.IsNullOrEmpty(documentHeader.EntityState) ? "" : documentHeader.EntityState.Replace("'", "''");
            string customerAddress = string.IsNullOrEmpty(documentHeader.EntityAddress) ? "" : documentHeader.EntityAddress.Replace("'", "''");
            string customerDescription = string.IsNullOrEmpty(documentHeader.EntityDescription) ? "" : documentHeader.EntityDescription.Replace("'", "''");

            // NEWID() values come from the database; CREATETIME and HRALT take the day fraction.
            // TOTALGROSSAMOUNT, TOTALAMOUNT, TOTALTRANSACTIONAMOUNT and TOTALPAYEDAMOUNT all take
            // Total, TOTALNETAMOUNT takes TotalIncome, and CARRIERDESCRIPTION is read from CARRIER
            // by subquery. SOFTWARECERTIFICATENUMBER is 1522 for PEOPLEENTERPRISE or PEOPLEPREMIUM
            // and 1523 otherwise.
            string sqlQuery = "INSERT INTO SALETRANSACTION (CREATEDATE,SYSTEMENTRYDATE,SYSTEMENTRYUSER,CREATETIME,DEFAULTWAREHOUSE,PARTYTYPECODE,PARTYID,PARTYNAME,PARTYADDRESS1,PARTYADDRESS2,PARTYPOSTALCODE,PARTYADDRESSID,PARTYFEDERALTAXID,SALESMANID,PAYMENTID,TENDERID,ZONEID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,CARRIERID,CARRIERDESCRIPTION,TRANSACTIONTAXINCLUDED,LINEITEMSCOUNT,TOTALGROSSAMOUNT,TOTALPAYMENTDISCOUNTAMOUNT,TOTALNETAMOUNT,TOTALTAXAMOUNT,TOTALAMOUNT,TOTALTRANSACTIONAMOUNT,TOTALPAYEDAMOUNT,SIGNATURE,SIGNATURECONTROL,SOFTWARECERTIFICATENUMBER,TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,DEFERREDPAYMENTDATE, ACTUALDELIVERYDATE,LOADPLACEID,LOADPLACEDATETIME,UNLOADPLACEID, UNLOADPLACEDATETIME,TILLID,DTALT,HRALT) VALUES('" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString("yyyy-MM-dd") + "',NEWID()," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + "," + SageDefaultValues.Warehouse.ToString() + ",0,'" + customerId + "','" + customerDescription + "','" + customerAddress + "','','" + (documentHeader.EntityPostalCode ?? "").Replace("'", "''") + " " + customerState + "',0,'" + (documentHeader.EntityVat ?? "").Replace("'", "''") + "'," + SageDefaultValues.SalesMan.ToString() + "," + SageDefaultValues.Payment.ToString() + "," + SageDefaultValues.Tender.ToString() + "," + SageDefaultValues.Zone.ToString() + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1," + SageDefaultValues.Carrier.ToString() + ",(SELECT NAME FROM CARRIER WHERE CARRIERID =" + SageDefaultValues.Carrier.ToString() + "),1," + lineCount.ToString() + "," + documentHeader.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.TotalDiscounts.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentHeader.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + (documentHeader.SignatureHashPT ?? "").Replace("'", "''") + "',1," +  (SolroMex.XDProgram == XDProg.PEOPLEENTERPRISE || SolroMex.XDProgram == XDProg.PEOPLEPREMIUM ? 1522 : 1523) + ",'" + sageSerialNumber + "','" + sageDocumentType + "'," + documentHeader.Number.ToString() + ",'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "'," + SageDefaultValues.LoadPlace.ToString() + ",'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "'," + SageDefaultValues.UnloadPlace.ToString() + ",'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + SageDefaultValues.TillId + "','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one tax summary row for a document and tax rate, resolving the rate through
        /// GetTaxInfoForZone for the default zone. Returns false when no tax entry matches that
        /// zone and rate, or when the insert fails.
        /// </summary>
        public bool AddTaxTransaction(DocumentHeaderBE documentHeader, TaxValueBE taxDetails)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentHeader.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";

            // A missing mapping leaves null here, which concatenates as an empty literal ''.
            mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

            // An empty array means the lookup failed or found no row; a four-element array holds
            // sequence id, group id, country id and region id, in that order.
            string[] taxInfo = GetTaxInfoForZone(SageDefaultValues.Zone, taxDetails.TaxValue);
            if (taxInfo.Length < 4)
            {
                return false;
            }

            // taxInfo[1] goes to TAXGROUPID, taxInfo[0] to TAXSEQUENCEID, and taxInfo[2] and
            // taxInfo[3] to COUNTRYID and TAXREGIONID. TotalIncome and TotalTaxes fill both the
            // total columns and the chargeable columns.
            string sqlQuery = "INSERT INTO TAXTRANSACTION(TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,ZONETYPE,CREATEDATE,TAXGROUPID,TAXSEQUENCEID,TAXRATE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,COUNTRYID,TAXREGIONID,TOTALNETCHARGEABLEAMOUNT,TOTALTAXCHARGEABLEAMOUNT,WORKSTATIONID,DTALT,HRALT) VALUES('" + sageSerialNumber + "','" + sageDocumentType + "'," + documentHeader.Number.ToString() + ",0,'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + taxInfo[1] + "'," + taxInfo[0] + "," + taxDetails.TaxValue.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + taxDetails.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + taxDetails.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,'" + taxInfo[2] + "','" + taxInfo[3] + "'," + taxDetails.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + taxDetails.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + priceConfig.WorkstationId.ToString() + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one sale line. index becomes LINEITEMID, the same column AddTaxTransactionDetail
        /// and AddStockHistory fill from their own index argument, so callers pass the same value
        /// for a line across those calls. Series and tax group come from the body, document type
        /// from the header.
        /// </summary>
        public bool AddSaleTransactionDetail(DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentBody.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";
            int sageTaxableGroup = 1;

            mConfig.XDToSageSeries.TryGetValue(documentBody.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);
            // An unmapped TaxId leaves sageTaxableGroup 0, since TryGetValue resets the starting
            // 1.
            mConfig.XDToSageTaxes.TryGetValue(documentBody.TaxId, out sageTaxableGroup);

            string customerId = string.IsNullOrEmpty(documentBody.EntityKeyId) ? "" : documentBody.EntityKeyId.Replace("'", "''");
            string itemKeyId = string.IsNullOrEmpty(documentBody.ItemKeyId) ? "" : documentBody.ItemKeyId.Replace("'", "''");
            string itemDescription = string.IsNullOrEmpty(documentBody.ItemDescription) ? "" : documentBody.ItemDescription.Replace("'","''");

            // Quantity and amounts use en-US formatting. PACKQUANTITY, UNITS, STOCKUNITS and
            // UNITCONVERSION are fixed at 1, DETAILGUID is a NEWID() from the database, and
            // REQUIREDDELIVERYDATETIME is the line's creation date.
            string sqlQuery = "INSERT INTO SALETRANSACTIONDETAILS (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,ACTUALDELIVERYDATE,TRANSACTIONCONVERTED,LINEITEMID,LINEITEMSUBID,ITEMID,ITEMTYPE,DESCRIPTION,TAXABLEGROUPID,QUANTITY,PACKQUANTITY,UNITS,STOCKUNITS,UNITCONVERSION,UNITPRICE,TAXINCLUDEDPRICE,ORIGINALUNITPRICE,ORIGINALTAXINCLUDEDPRICE,DISCOUNTPERCENT,DISCOUNTVALUE,WAREHOUSEID,PARTYTYPECODE,PARTYID,SALESMANID,TOTALGROSSAMOUNT,TOTALNETAMOUNT,TOTALNETBASETAXAMOUNT,TOTALNETPRINTAMOUT,TOTALTAXAMOUNT,TOTALAMOUNT,TOTALTAXINCLUDEDAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DETAILGUID,REQUIREDDELIVERYDATETIME,DTALT,HRALT) VALUES('" + sageSerialNumber + "','" + sageDocumentType + "'," + documentBody.Number.ToString() + ",'" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "',0," + index.ToString() +",0,'" + itemKeyId + "',0,'" + itemDescription + "'," + sageTaxableGroup.ToString() + "," + documentBody.Quantity.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,1,1,1," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.Discount.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.DiscountValue.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + SageDefaultValues.Warehouse.ToString() + ",0,'" + customerId + "'," + SageDefaultValues.SalesMan.ToString() + "," + documentBody.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," +  documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.Total.ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,NEWID(),'" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the tax row for one sale line, using the line's TaxValue to find the tax entry in
        /// the default zone. Returns false when none matches or the insert fails.
        /// </summary>
        public bool AddTaxTransactionDetail(DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentBody.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";
            int sageTaxableGroup = 1;

            mConfig.XDToSageSeries.TryGetValue(documentBody.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);
            mConfig.XDToSageTaxes.TryGetValue(documentBody.TaxId, out sageTaxableGroup);
            // The lookup uses the line's own rate, so lines at different rates resolve to
            // different tax entries.
            string[] taxInfo = GetTaxInfoForZone(SageDefaultValues.Zone, documentBody.TaxValue);
            if (taxInfo.Length < 4)
            {
                return false;
            }
            string itemKeyId = string.IsNullOrEmpty(documentBody.ItemKeyId) ? "" : documentBody.ItemKeyId.Replace("'", "''");

            // TAXGROUPID takes taxInfo[1] and TAXSEQUENCEID takes the mapped taxable group;
            // TAXRATE is the line's TaxValue printed with a period.
            string sqlQuery = "INSERT INTO TAXTRANSACTIONDETAIL (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,LINEITEMID,LINEITEMSUBID,ITEMID,ZONETYPE,TAXGROUPID,TAXSEQUENCEID,TAXRATE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,COUNTRYID,TAXREGIONID,DTALT,HRALT) VALUES('" + sageSerialNumber + "','" + sageDocumentType + "'," + documentBody.Number.ToString() + ",'" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "'," + index.ToString() + ",0,'" + itemKeyId + "',0,'" + taxInfo[1] + "'," + sageTaxableGroup.ToString() + "," + documentBody.TaxValue.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,'" + taxInfo[2] + "','" + taxInfo[3] + "','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one tender row for a payment. The payment mechanism code is mapped to a tender
        /// type through tenderDictionary, and the tender id is one TENDER of that type. Change
        /// lines are forced to type 0 with a positive amount.
        /// </summary>
        public bool AddTenderLineItem(DocumentHeaderBE documentHeader, InvoicePaymentDetailsBE documentDetails)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentHeader.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";

            int sageTenderType = 0;

            decimal total = 0;

            mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

            string customerId = string.IsNullOrEmpty(documentHeader.EntityKeyId) ? "" : documentHeader.EntityKeyId.Replace("'", "''");
            string customerName = string.IsNullOrEmpty(documentHeader.EntityDescription) ? "" : documentHeader.EntityDescription.Replace("'", "''");

            // An unknown mechanism code leaves sageTenderType 0.
            tenderDictionary.TryGetValue(documentDetails.PaymentMechanism, out sageTenderType);

            total = documentDetails.Total;

            // E.g. a change line of -5 becomes amount 5 with tender type 0, whatever its mechanism
            // code; non-change amounts keep their sign.
            if (documentDetails.IsChange)
            {
                sageTenderType = 0;
                total = Math.Abs(documentDetails.Total);
            }

            // Returns 0 when no tender has that type or the lookup fails, and 0 is then written as
            // TENDERID.
            int sageTenderId = GetTenderIdForType(sageTenderType);

            // TRANSORDER is fixed at 1 in this insert, and SYSTEMENTRYDATE takes the header's
            // OsDate.
            string sqlQuery = "INSERT INTO TENDERLINEITEM (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE,SYSTEMENTRYDATE,SALESMANID,PARTYTYPECODE,PARTYID,PARTYNAME,AMOUNT,TENDERTYPE,TRANSORDER,TENDERID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DTALT,HRALT) VALUES('" + sageSerialNumber + "','" + sageDocumentType + "'," + documentHeader.Number.ToString() + ",'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString("yyyy-MM-dd") + "'," + SageDefaultValues.SalesMan.ToString() + ",0,'" + customerId + "','" + customerName + "'," + total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + sageTenderType.ToString() + ",1," + sageTenderId.ToString() + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Writes one customer ledger entry for a document. The document type's CheckingAccountFlow
        /// decides the sign of the amount and TOTALACCOUNTSIGN, and the amount is split into debit
        /// or credit; OPERATIONID comes from GetOperationId.
        /// </summary>
        public bool AddCustomerLedgerAccount(DocumentHeaderBE documentHeader)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentHeader.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";

            mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

            string customerId = string.IsNullOrEmpty(documentHeader.EntityKeyId) ? "" : documentHeader.EntityKeyId.Replace("'", "''");

            
            // If no cached type matches DocumentTypeId, this freshly constructed instance is kept,
            // and its CheckingAccountFlow decides the branch below.
            XConfigDocumentsTypesBE currentDocType = new XConfigDocumentsTypesBE();

            // The loop does not stop at the first match, so with duplicate ids the last one wins.
            foreach (var docType in mDocTypeList)
            {
                if (docType.Id == documentHeader.DocumentTypeId)
                {
                    currentDocType = docType;
                }
            }

            decimal total = 0;
            int numberSign = 0;
            // Flow 2 negates the total and uses sign 1; any other value keeps it and uses sign 2.
            // E.g. Total 100 with flow 2 writes -100 with debit 0 and credit 100; otherwise it
            // writes 100 with debit 100 and credit 0.
            if (currentDocType.CheckingAccountFlow == 2)
            {
                total = documentHeader.Total * -1;
                numberSign = 1;
            }
            else
            {
                total = documentHeader.Total;
                numberSign = 2;
            }

            // 0 when the document type has no linked operation or the lookup fails.
            int sageOperationId = GetOperationId(sageDocumentType);


            // LEDGERGUID is a NEWID(); TOTALAMOUNT and TOTALPENDINGAMOUNT both take the signed
            // total; PARTYACCOUNTTYPEID is fixed at 'CC'; DEFERREDPAYMENTDATE equals the creation
            // date.
            string sqlQuery = "INSERT INTO CUSTOMERLEDGERACCOUNT (LEDGERGUID,CREATEDATE,DEFERREDPAYMENTDATE,SYSTEMENTRYDATE,TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,TOTALAMOUNT,TOTALPENDINGAMOUNT,OPERATIONID,TOTALACCOUNTSIGN,PARTYTYPECODE,PARTYID,SALESMANID,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,DEBITTOTALAMOUNT,CREDITTOTALAMOUNT,PARTYACCOUNTTYPEID,DTALT,HRALT) VALUES(NEWID(),'" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentHeader.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentHeader.OsDate.Date.ToString("yyyy-MM-dd") + "','" + sageSerialNumber + "','" + sageDocumentType + "'," + documentHeader.Number.ToString() + "," + total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + total.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + sageOperationId.ToString() + "," + numberSign.ToString() + ",0,'" + customerId + "'," + SageDefaultValues.SalesMan.ToString() + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1," + (total > (Decimal)0 ? total : (Decimal)0).ToString(CultureInfo.GetCultureInfo("en-US")) + "," + (total < (Decimal)0 ? Math.Abs(total) : (Decimal)0).ToString(CultureInfo.GetCultureInfo("en-US")) + ",'CC','" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcCommand cmd = new OdbcCommand();
                    cmd.CommandText = sqlQuery;
                    cmd.Connection = mConnection;
                    int result = cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Subtracts a sold quantity from the item's available and physical stock in the default
        /// warehouse, only when the workstation's configuration for the mapped document type says
        /// stock is updated. Returns true without writing when it is not.
        /// </summary>
        public bool UpdateItemStock(DocumentHeaderBE documentHeader, string itemKeyId, decimal quantity)
        {
            string sageDocumentType = "FS";

            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

            // Fewer than two elements means the configuration lookup failed or found no row.
            string[] stockConfiguration = GetStockConfiguration(sageDocumentType);
            if (stockConfiguration.Length < 2)
            {
                return false;
            }

            // Only the exact text "True" enables the update; any other text, such as "False" or
            // "1", skips it.
            if (stockConfiguration[0].Equals("True"))
            {

                // A quantity of 2.5 subtracts 2.5 from both columns, and a negative quantity adds
                // to them. The item id is the only bound parameter.
                string sqlQuery = "UPDATE STOCK SET AVAILABLEQTY = (AVAILABLEQTY - " + quantity.ToString(CultureInfo.GetCultureInfo("en-US")) + "), PHYSICALQTY = (PHYSICALQTY - " + quantity.ToString(CultureInfo.GetCultureInfo("en-US")) + ")  WHERE ITEMID = ? AND WAREHOUSEID = " + SageDefaultValues.Warehouse.ToString();

                try
                {
                    using (mConnection = new OdbcConnection(mConnectionString))
                    {
                        mConnection.Open();
                        OdbcCommand cmd = new OdbcCommand();
                        cmd.CommandText = sqlQuery;
                        cmd.Connection = mConnection;
                        cmd.Parameters.AddWithValue("@itemId", itemKeyId ?? "");
                        int result = cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            // Reached when this document type does not update stock; the caller sees success.
            return true;
        }

        /// <summary>
        /// Writes one stock movement row for a sale line under the same stock-update condition as
        /// UpdateItemStock, with OPERATIONID from the document type and the line's index as
        /// LINEITEMID.
        /// </summary>
        public bool AddStockHistory(DocumentHeaderBE documentHeader, DocumentBodyBE documentBody, int index)
        {
            DocumentCurrencyBE currency = FindCurrency(mCurrencyList, documentBody.CurrencyId);

            string sageSerialNumber = "0";
            string sageDocumentType = "FS";
            int sageTaxableGroup = 1;

            mConfig.XDToSageSeries.TryGetValue(documentBody.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);
            mConfig.XDToSageTaxes.TryGetValue(documentBody.TaxId, out sageTaxableGroup);

            // Same contract as in UpdateItemStock: a short array returns false, "True" writes, and
            // anything else returns true without writing.
            string[] stockConfiguration = GetStockConfiguration(sageDocumentType);
            if (stockConfiguration.Length < 2)
            {
                return false;
            }

            if (stockConfiguration[0].Equals("True"))
            {

                int sageOperationId = GetOperationId(sageDocumentType);
                string itemKeyId = string.IsNullOrEmpty(documentBody.ItemKeyId) ? "" : documentBody.ItemKeyId.Replace("'", "''");

                // UNITPRICE is TotalIncome divided by Quantity, e.g. 10 over 4 gives 2.5. A zero
                // Quantity throws DivideByZeroException while the string is built, which is
                // outside the try.
                string sqlQuery = "INSERT INTO STOCKHISTORY (TRANSSERIAL,TRANSDOCUMENT,TRANSDOCNUMBER,CREATEDATE, ACTUALDELIVERYDATE,LINEITEMID,LINEITEMSUBID,ITEMID,QUANTITY,STOCKUNITS,UNITCONVERSION,UNITPRICE,TOTALNETAMOUNT,TOTALTAXAMOUNT,CURRENCYID,CURRENCYEXCHANGE,CURRENCYFACTOR,PARTYTYPECODE,PARTYID,OPERATIONID,WAREHOUSEID,DTALT,HRALT) VALUES('" + sageSerialNumber + "','" + sageDocumentType + "'," + documentBody.Number.ToString() + ",'" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "','" + documentBody.CreationDate.Date.ToString("yyyy-MM-dd") + "'," + index.ToString() + ",0,'" + itemKeyId + "'," + documentBody.Quantity.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,1," + (documentBody.TotalIncome / documentBody.Quantity).ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalIncome.ToString(CultureInfo.GetCultureInfo("en-US")) + "," + documentBody.TotalTaxes.ToString(CultureInfo.GetCultureInfo("en-US")) + ",'" + currency.KeyId + "'," + currency.EuroConvertionRate.ToString(CultureInfo.GetCultureInfo("en-US")) + ",1,0,'" + (string.IsNullOrEmpty(documentBody.EntityKeyId) ? "" : documentBody.EntityKeyId.Replace("'", "''")) + "'," + sageOperationId.ToString() + "," + SageDefaultValues.Warehouse.ToString() + ",'" + DateTime.Now.Date.ToString("yyyy-MM-dd") + "'," + Math.Abs(DateTime.Now.Date.ToOADate() - DateTime.Now.ToOADate()).ToString(CultureInfo.GetCultureInfo("en-US")) + ")";

                try
                {
                    using (mConnection = new OdbcConnection(mConnectionString))
                    {
                        mConnection.Open();
                        OdbcCommand cmd = new OdbcCommand();
                        cmd.CommandText = sqlQuery;
                        cmd.Connection = mConnection;
                        int result = cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns (PaymentId, PaymentDays) pairs for payment terms whose PaymentDateType is 0 or
        /// 3. Errors are swallowed: a failed query gives an empty list, and a failed conversion
        /// partway keeps the pairs already added.
        /// </summary>
        internal List<Tuple<int, int>> GetPayments()
        {
            var listPayments = new List<Tuple<int, int>>();
            string sqlQuery = "Select PaymentId, PaymentDays from Payment where PaymentDateType=0 or PaymentDateType = 3";

            try
            {

                DataTable dt = new DataTable();
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(dt);
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Convert.ToInt32 throws on a NULL cell, which ends the loop through the empty
                    // catch.
                    var tuple = new Tuple<int, int>(Convert.ToInt32(dt.Rows[i][0]), Convert.ToInt32(dt.Rows[i][1]));
                    listPayments.Add(tuple);
                }
            }
            catch
            {
            }

            return listPayments;
        }

        #region GetQueries

        /// <summary>
        /// Returns customers changed on or after mConfig.LastSync, joined with their ADDRESSID 0
        /// address, the row AddParty writes. Errors are logged and a DataSet with no tables is
        /// returned, so callers cannot assume Tables[0] exists.
        /// </summary>
        public DataSet GetAllCustomers()
        {
            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery = string.Empty;

            // DbType 0 compares with CAST('yyyy-MM-dd' as date); other types use a #yyyy-MM-dd#
            // literal. Only the date part of LastSync is used, so every change made on that day is
            // returned again.
            if (mConfig.DbType == 0)
                sqlQuery = "SELECT * FROM CUSTOMER LEFT JOIN PartyAddress ON Customer.PartyID = PartyAddress.PartyID WHERE CUSTOMER.DTALT >= CAST('" + mConfig.LastSync.ToString("yyyy-MM-dd") + "' as date) and PartyAddress.addressid = 0";
            else
                sqlQuery = "SELECT * FROM CUSTOMER LEFT JOIN PartyAddress ON Customer.PartyID = PartyAddress.PartyID WHERE CUSTOMER.DTALT >= #" + mConfig.LastSync.ToString("yyyy-MM-dd") + "# and PartyAddress.addressid = 0";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new DataSet();
            }
        }

        /// <summary>
        /// Returns the tax-included and net prices of an item, one entry per SIZEID 0 row ordered
        /// by PRICELINEID, so index 0 holds the lowest price line present. On failure both outputs
        /// are five zeros and the method returns false.
        /// </summary>
        public bool GetPricesForItemID(string itemId, out decimal[] itemPrices, out decimal[] itemNetPrices)
        {
            decimal[] returnArr;
            decimal[] returnArrNet;
            DataSet dsResult = new DataSet();

            string sqlQuery;

            // Both dialects return the two prices rounded to six decimals; the first casts to
            // DECIMAL(12,6), the second rounds a double.
            if (mConfig.DbType == 0)
                sqlQuery = "SELECT CAST(TaxIncludedPrice AS DECIMAL(12,6)), CAST(UnitPrice AS DECIMAL(12,6))  FROM ITEMSELLINGPRICES WHERE ITEMID LIKE ? AND SIZEID = 0 ORDER BY PRICELINEID";
            else
                sqlQuery = "SELECT Round(CDBL(TaxIncludedPrice),6), Round(CDBL(UnitPrice),6)  FROM ITEMSELLINGPRICES WHERE ITEMID LIKE ? AND SIZEID = 0 ORDER BY PRICELINEID";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    // The id is the pattern for LIKE, so % or _ in it act as wildcards; otherwise
                    // it matches equal text.
                    da.SelectCommand.Parameters.AddWithValue("@itemId", itemId ?? "");
                    da.Fill(dsResult);
                }
                // Array length follows the row count, so an item with no price rows yields empty
                // arrays and true.
                int count = dsResult.Tables[0].Rows.Count;
                returnArr = new decimal[count];
                returnArrNet = new decimal[count];
                for (int i = 0; i < count; i++)
                {
                    decimal tempPrice;
                    tempPrice = 0;
                    // Each cell is turned into text and parsed by StringUtils.TryGetDecimal into
                    // the matching array slot.
                    StringUtils.TryGetDecimal(dsResult.Tables[0].Rows[i][0].ToString(), out tempPrice);
                    returnArr[i] = tempPrice;
                    decimal tempNetPrice;
                    tempNetPrice = 0;
                    StringUtils.TryGetDecimal(dsResult.Tables[0].Rows[i][1].ToString(), out tempNetPrice);
                    returnArrNet[i] = tempNetPrice;
                }
                itemPrices = returnArr;
                itemNetPrices = returnArrNet;
                return true;
            }
            catch(Exception ex)
            {
                itemPrices = new decimal[5];
                itemNetPrices = new decimal[5];

                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// Returns the SERIES text of every DOCUMENTSSERIES row with SERIESTYPE 2, in the order the
        /// database returns them; errors are logged and give an empty list.
        /// </summary>
        public List<string> GetExternalSeries()
        {
            var returnSeries = new List<string>();
            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery = "SELECT SERIES FROM DOCUMENTSSERIES WHERE SERIESTYPE = 2";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }

                int rowCount = ds.Tables[0].Rows.Count;

                for (int i = 0; i < rowCount; i++)
                {
                    string aux = "";
                    aux = ds.Tables[0].Rows[i][0].ToString();
                    returnSeries.Add(aux);
                }
                return returnSeries;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return returnSeries;
            }
        }

        /// <summary>
        /// Finds the tax entry for a zone and rate by joining TAXTABLE to ZONE on country and
        /// region. Returns sequence id, group id, country id and region id from the first row, or
        /// an empty array on error or when no row matches, since Rows[0] then throws inside the
        /// try.
        /// </summary>
        public string[] GetTaxInfoForZone(int zoneId, decimal taxRate)
        {
            string[] taxInfo = new string[4];
            DataSet ds = new DataSet();

            // The rate is compared for equality as an en-US number, e.g. 6.5m prints as 6.5, so
            // the stored TaxRate must equal it exactly.
            string sqlQuery = "SELECT TAXSEQUENCEID, TaxGroupID, ZONE.CountryID, ZONE.TaxRegionID FROM TAXTABLE,ZONE WHERE TAXTABLE.CountryID = ZONE.CountryID AND TAXTABLE.TaxRegionID = ZONE.TaxRegionID AND TaxTable.TaxRate = " + taxRate.ToString(CultureInfo.GetCultureInfo("en-US")) + " AND ZoneID = " + zoneId.ToString();

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }

                taxInfo[0] = ds.Tables[0].Rows[0][0].ToString();
                taxInfo[1] = ds.Tables[0].Rows[0][1].ToString();
                taxInfo[2] = ds.Tables[0].Rows[0][2].ToString();
                taxInfo[3] = ds.Tables[0].Rows[0][3].ToString();
                return taxInfo;
            }
            catch (Exception)
            {
                return new string[0];
            }
        }

        /// <summary>
        /// Returns the id of one tender of the given type, or 0 when none exists, the id is not an
        /// integer, or the query fails.
        /// </summary>
        public int GetTenderIdForType(int tenderType)
        {
            int tenderId = 0;

            // Create an empty data set
            DataSet ds = new DataSet();

            // Without ORDER BY, which tender comes back when several share a type is left to the
            // database, unlike the ordered subquery in GetDefaults.
            string sqlQuery = "SELECT TOP 1 TENDERID FROM TENDER WHERE TENDERTYPE = " + tenderType.ToString();

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }

                // A parse failure leaves tenderId 0; an empty result throws at Rows[0] and the
                // catch returns 0.
                var aux = int.TryParse(ds.Tables[0].Rows[0][0].ToString(), out tenderId);


                return tenderId;

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns every taxable group with its id and description. There is no try block, so
        /// connection or query errors reach the caller.
        /// </summary>
        public DataSet GetTaxableGroups()
        {

            string sqlQuery = "SELECT TaxableGroupId, Description FROM TaxableGroup";

            DataSet ds = new DataSet();
            
            using (mConnection = new OdbcConnection(mConnectionString))
            {
                mConnection.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                da.Fill(ds);
            }

            return ds;
           
        }

        /// <summary>
        /// Returns the OperationID linked to a document type through DOCUMENTS, or 0 when there is
        /// no row or the query fails; with several rows the first one returned is used.
        /// </summary>
        public int GetOperationId(string documentType)
        {
            int operationID = 0;

            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery = "select Operation.OperationID from Operation INNER JOIN Documents on Operation.OperationID = Documents.OperationID where documents.TransDocumentID = ?";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.SelectCommand.Parameters.AddWithValue("@documentType", documentType ?? "");
                    da.Fill(ds);
                }

                // Convert.ToInt32 throws on a NULL or non-numeric id, which also ends in the catch
                // returning 0.
                operationID = Convert.ToInt32(ds.Tables[0].Rows[0][0].ToString());

                return operationID;

            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the workstation's UpdateStock and UpdateLedgerAccount values for a document type
        /// as text, or an empty array when no row matches or the query fails. UpdateItemStock and
        /// AddStockHistory read element 0.
        /// </summary>
        public string[] GetStockConfiguration(string documentType)
        {
            string[] returnInfo = new string[2];

            // Create an empty data set
            DataSet ds = new DataSet();

            // The document type is bound as a parameter; the workstation id is embedded from
            // priceConfig.
            string sqlQuery = "  select UpdateStock, UpdateLedgerAccount from ConfWorkstationDocument where TransDocumentID = ? and WorkstationId = " + priceConfig.WorkstationId.ToString() + " ";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.SelectCommand.Parameters.AddWithValue("@documentType", documentType ?? "");
                    da.Fill(ds);
                }

                // The values are kept as their ToString text; callers compare element 0 against
                // "True".
                returnInfo[0] = ds.Tables[0].Rows[0][0].ToString();
                returnInfo[1] = ds.Tables[0].Rows[0][1].ToString();

                return returnInfo;

            }
            catch (Exception)
            {
                return new string[0];
            }



        }

        /// <summary>
        /// Reads the current counter of the mapped series and document type, returning 0 when no
        /// row exists, the value is not an integer, or the query fails.
        /// </summary>
        public int GetCurrentDocNumber(DocumentHeaderBE documentHeader)
        {
            string sageDocumentType = "FS";
            string sageSerialNumber = "0";

            mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
            mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);


            int docNumber = 0;

            // Create an empty data set
            DataSet ds = new DataSet();

            // Series and type are embedded as quoted literals; an unmapped one becomes ''.
            string sqlQuery = "SELECT TRANSDOCNUMBER FROM DOCUMENTSSERIESNUMBER WHERE SERIES = '" + sageSerialNumber + "' AND TRANSDOCID = '" + sageDocumentType + "'";
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }

                var aux = int.TryParse(ds.Tables[0].Rows[0][0].ToString(), out docNumber);


                return docNumber;
            }
            catch
            {
                return 0;
            }

        }

        /// <summary>
        /// Raises the series counter to the document's number but never lowers it. E.g. stored 41
        /// with document 42 writes 42; stored 45 with document 42 writes nothing and returns true.
        /// A failed read counts as 0, so any positive number is then written.
        /// </summary>
        public bool UpdateDocumentCounter(DocumentHeaderBE documentHeader)
        {
            var docNumber = this.GetCurrentDocNumber(documentHeader);

            if (docNumber < documentHeader.Number)
            {
                string sageDocumentType = "FS";
                string sageSerialNumber = "0";

                mConfig.XDToSageSeries.TryGetValue(documentHeader.SerieId, out sageSerialNumber);
                mConfig.XDToSageDocumentTypes.TryGetValue(documentHeader.DocumentKeyId, out sageDocumentType);

                // Execute Query
                string sqlQuery = "UPDATE DOCUMENTSSERIESNUMBER SET TRANSDOCNUMBER = " + documentHeader.Number.ToString() + " WHERE SERIES = '" + sageSerialNumber + "' AND TRANSDOCID = '" + sageDocumentType + "'";
                try
                {
                    using (mConnection = new OdbcConnection(mConnectionString))
                    {
                        mConnection.Open();
                        OdbcCommand cmd = new OdbcCommand();
                        cmd.CommandText = sqlQuery;
                        cmd.Connection = mConnection;
                        int result = cmd.ExecuteNonQuery();
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }


        /// <summary>
        /// Returns items joined with their name rows where either table changed on or after
        /// LastSync, using the same date-dialect switch as GetAllCustomers. Errors are logged and
        /// rethrown.
        /// </summary>
        public DataSet GetAllItems()
        {
            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery;

            if (mConfig.DbType == 0)
                sqlQuery = "SELECT * FROM ITEM,ITEMNAMES WHERE ITEM.ITEMID = ITEMNAMES.ITEMID AND (ITEM.DTALT >= CAST('" + mConfig.LastSync.ToString("yyyy-MM-dd") + "' as date) OR ITEMNAMES.DTALT >= CAST('" + mConfig.LastSync.ToString("yyyy-MM-dd") + "' as date))";
            else
                sqlQuery = "SELECT * FROM ITEM,ITEMNAMES WHERE ITEM.ITEMID = ITEMNAMES.ITEMID AND (ITEM.DTALT >= #" + mConfig.LastSync.ToString("yyyy-MM-dd") + "# OR ITEMNAMES.DTALT >= #" + mConfig.LastSync.ToString("yyyy-MM-dd") + "#)";

             // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns every PosIdentity row with item id, POS item id, description, quantity, barcode
        /// type and both sale prices; errors are logged and rethrown.
        /// </summary>
        public DataSet GetAllBarcodes()
        {
            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery = "SELECT ItemId, Positemid, description, quantity, BarcodeType, salePrice, TaxIncludedSalePrice from PosIdentity";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Returns every family id and description; errors are rethrown without logging.
        /// </summary>
        public DataSet GetAllFamilies()
        {
            // Create an empty data set
            DataSet ds = new DataSet();

            string sqlQuery = "SELECT FAMILYID,DESCRIPTION FROM FAMILY";

            // Execute Query
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// True when at least one customer has KeyFederalTaxId equal to vat, the column AddCustomer
        /// fills from Vat. A null vat is searched as an empty string, and errors propagate since
        /// there is no try.
        /// </summary>
        public bool CustomerExists(string vat)
        {

            DataSet ds = new DataSet();

            string sqlQuery = "SELECT CustomerID FROM Customer WHERE KeyFederalTaxId = ?";

            using (mConnection = new OdbcConnection(mConnectionString))
            {
                mConnection.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                da.SelectCommand.Parameters.AddWithValue("@vat", vat ?? "");
                da.Fill(ds);
            }
            DataRowCollection dr = ds.Tables[0].Rows;

            if (dr.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// True when an ITEM row has exactly this id; null searches for an empty id. With no try
        /// block, errors reach the caller.
        /// </summary>
        public bool ItemExists(string keyId)
        {

            DataSet ds = new DataSet();

            string sqlQuery = "SELECT ItemId FROM Item WHERE ItemId = ?";

            using (mConnection = new OdbcConnection(mConnectionString))
            {
                mConnection.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                da.SelectCommand.Parameters.AddWithValue("@keyId", keyId ?? "");
                da.Fill(ds);
            }
            DataRowCollection dr = ds.Tables[0].Rows;

            if (dr.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// True when a FAMILY row has this id; AddItem passes the group id as text. Errors
        /// propagate, and so they also propagate out of AddItem.
        /// </summary>
        public bool ItemGroupExists(string keyId)
        {

            DataSet ds = new DataSet();

            string sqlQuery = "SELECT FamilyID FROM Family WHERE FamilyID = ?";

            using (mConnection = new OdbcConnection(mConnectionString))
            {
                mConnection.Open();
                OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                da.SelectCommand.Parameters.AddWithValue("@keyId", keyId ?? "");
                da.Fill(ds);
            }
            DataRowCollection dr = ds.Tables[0].Rows;

            if (dr.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }

        }

        /// <summary>
        /// Linear search by Id that returns the first match or null; the callers read KeyId and
        /// EuroConvertionRate from the result without a null check.
        /// </summary>
        private DocumentCurrencyBE FindCurrency(List<DocumentCurrencyBE> currencyList, int currencyId)
        {

            foreach (var item in currencyList)
            {
                if (item.Id == currencyId)
                {
                    return item;
                }
            }
            return null;

        }

        /// <summary>
        /// Returns every salesman row; errors are rethrown.
        /// </summary>
        public DataSet GetAllUsers()
        {
            try
            {
                DataSet ds = new DataSet();

                string sqlQuery = "SELECT * FROM SalesMan";

                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every party address except ADDRESSID 0, the complement of the address rows
        /// GetAllCustomers joins.
        /// </summary>
        public DataSet GetAllAddress()
        {
            try
            {
                DataSet ds = new DataSet();

                string sqlQuery = "SELECT * FROM PartyAddress WHERE PartyAddress.addressid > 0"; 

                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns every customer contract row; errors are rethrown.
        /// </summary>
        public DataSet GetAllCustomerContract()
        {
            DataSet ds = new DataSet();
            string sqlQuery = "SELECT * FROM CUSTOMERCONTRACT";
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Returns every customer contract item row; errors are rethrown.
        /// </summary>
        public DataSet GetAllCustomerContractItem()
        {
            DataSet ds = new DataSet();
            string sqlQuery = "SELECT * FROM CUSTOMERCONTRACTITEM";
            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns each document row joined with the contracts whose DOCUMENTTOCREATE names it, so
        /// a document appears once per contract. Errors are written to the console and rethrown.
        /// </summary>
        public DataSet GetAllSageContractsDocumentsTypes()
        {
            DataSet ds = new DataSet();
            string sqlQuery = "SELECT *  FROM DOCUMENTS INNER JOIN CUSTOMERCONTRACT ON DOCUMENTS.TRANSDOCUMENTID = CUSTOMERCONTRACT.DOCUMENTTOCREATE";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns each series joined with the contracts whose SERIALTOCREATE names it, skipping
        /// empty series and contracts whose SERIALTOCREATE is '###'. Errors are written to the
        /// console and rethrown.
        /// </summary>
        public DataSet GetAllSageContractsDocumentsSeries()
        {
            DataSet ds = new DataSet();
            string sqlQuery = "SELECT * FROM DOCUMENTSSERIES  INNER JOIN CUSTOMERCONTRACT ON DOCUMENTSSERIES.SERIES = CUSTOMERCONTRACT.SERIALTOCREATE WHERE SERIES <> '' AND SERIALTOCREATE <> '###'";

            try
            {
                using (mConnection = new OdbcConnection(mConnectionString))
                {
                    mConnection.Open();
                    OdbcDataAdapter da = new OdbcDataAdapter(sqlQuery, mConnection);
                    da.Fill(ds);
                }
                return ds;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                throw ex;
            }
        }


        #endregion
    }
}
