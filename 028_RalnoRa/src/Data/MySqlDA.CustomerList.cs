/*
 * Reads customer rows from the MySQL Entities table into Entity objects and works out the next
 * free customer KeyId. CustomerSelect and CustomerSelectAll use the same column list and the same
 * mapping rules. A NULL column is skipped, so the Entity keeps its own default. Numeric and date
 * columns are converted from their string form, and booleans go through DbUtil.GetBoolean. Both
 * readers load the whole entity-type dictionary from EntityTypesProvider and attach the entry
 * whose key equals the row's KeyId. GetNextFreeCustomerId computes the highest numeric KeyId plus
 * one, within a configured prefix when there is one. Every method logs a failure through Log.Write
 * and throws it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using System.Data;
using System.Data.SqlClient;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using sys = System.Security.Cryptography;
using System.Security.Cryptography;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Selects one Entity by KeyId
        /// </summary>
        /// <param name="customerKeyId">CustomerKeyId</param>
        /// <returns>Entity</returns>
        public Entity CustomerSelect(string customerKeyId)
        {
            Entity n_Info;
            DataRow l_DataRow;

            // One slot is enough because the query below binds only @p_KeyId.
            IDbDataParameter[]      l_parm = new IDbDataParameter[1];
            // The full KeyId-to-types dictionary is fetched before the query runs. That happens on
            // every call, even when no row matches and the result is discarded.
            EntityTypesProvider     l_EntitypeProv = new EntityTypesProvider();
            Dictionary<string, Dictionary<int, EntityTypes>> l_DicEntityTypes = l_EntitypeProv.GetDicEntityListTypes();
            // KeyId is not selected because the caller's argument is reused as the key. The ifnull
            // turns a NULL expiration date into 1900-01-01, so that column always arrives
            // non-null.
            string                  l_SQL = @"Select         Id, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                                                    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                                                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                                                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath 
                                                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                                                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber
                                                    , SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                                                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid 
                                                    from Entities
                                            Where 
                                                    KeyId = @p_KeyId;";
            try
            {
                // The parameter name must match @p_KeyId in the SQL text exactly, or the query has
                // no value to compare against. The key is passed as a bound value rather than
                // concatenated into the SQL.
                l_parm[0] = new MySqlParameter("@p_KeyId", customerKeyId);

                // GetDataRow runs the query with the bound parameter and yields a single row, or
                // null when nothing matches.
                l_DataRow = GetDataRow(l_SQL, l_parm);
                // No matching row makes the method return null rather than an empty Entity, so
                // callers must check for null.
                if (l_DataRow != null)
                {
                    n_Info = new Entity();
                    // KeyId comes from the argument, not the row. The RegionId and PriceLine
                    // checks further down compare against this value.
                    n_Info.KeyId = customerKeyId;
                    // Each column is guarded with IsNull before it is read. A NULL leaves the
                    // property at whatever the Entity constructor set, instead of failing in a
                    // conversion.
                    if (!l_DataRow.IsNull("Id"))
                        n_Info.Id = Convert.ToInt32(l_DataRow["Id"].ToString());
                    if (!l_DataRow.IsNull("Name"))
                        n_Info.Name = l_DataRow["Name"].ToString();
                    if (!l_DataRow.IsNull("Address"))
                        n_Info.Address = l_DataRow["Address"].ToString();
                    if (!l_DataRow.IsNull("PostalCode"))
                        n_Info.PostalCode = l_DataRow["PostalCode"].ToString();
                    if (!l_DataRow.IsNull("City"))
                        n_Info.City = l_DataRow["City"].ToString();
                    if (!l_DataRow.IsNull("State"))
                        n_Info.State = l_DataRow["State"].ToString();
                    if (!l_DataRow.IsNull("Country"))
                        n_Info.Country = l_DataRow["Country"].ToString();
                    if (!l_DataRow.IsNull("Vat"))
                        n_Info.Vat = l_DataRow["Vat"].ToString();
                    if (!l_DataRow.IsNull("BankName"))
                        n_Info.BankName = l_DataRow["BankName"].ToString();
                    if (!l_DataRow.IsNull("BankIdentifierCode"))
                        n_Info.BankIdentifierCode = l_DataRow["BankIdentifierCode"].ToString();
                    if (!l_DataRow.IsNull("BankIBAN"))
                        n_Info.BankIBAN = l_DataRow["BankIBAN"].ToString();
                    if (!l_DataRow.IsNull("BankCardNumber"))
                        n_Info.BankCardNumber = l_DataRow["BankCardNumber"].ToString();
                    if (!l_DataRow.IsNull("Phone1"))
                        n_Info.Phone1 = l_DataRow["Phone1"].ToString();
                    if (!l_DataRow.IsNull("Phone2"))
                        n_Info.Phone2 = l_DataRow["Phone2"].ToString();
                    if (!l_DataRow.IsNull("Phone3"))
                        n_Info.Phone3 = l_DataRow["Phone3"].ToString();
                    if (!l_DataRow.IsNull("Phone4"))
                        n_Info.Phone4 = l_DataRow["Phone4"].ToString();
                    if (!l_DataRow.IsNull("MobilePhone1"))
                        n_Info.MobilePhone1 = l_DataRow["MobilePhone1"].ToString();
                    if (!l_DataRow.IsNull("MobilePhone2"))
                        n_Info.MobilePhone2 = l_DataRow["MobilePhone2"].ToString();
                    if (!l_DataRow.IsNull("Fax1"))
                        n_Info.Fax1 = l_DataRow["Fax1"].ToString();
                    if (!l_DataRow.IsNull("Fax2"))
                        n_Info.Fax2 = l_DataRow["Fax2"].ToString();
                    if (!l_DataRow.IsNull("Email1"))
                        n_Info.Email1 = l_DataRow["Email1"].ToString();
                    if (!l_DataRow.IsNull("Email2"))
                        n_Info.Email2 = l_DataRow["Email2"].ToString();
                    if (!l_DataRow.IsNull("ContactName"))
                        n_Info.ContactName = l_DataRow["ContactName"].ToString();
                    if (!l_DataRow.IsNull("ContactPhone"))
                        n_Info.ContactPhone = l_DataRow["ContactPhone"].ToString();
                    if (!l_DataRow.IsNull("ContactEmail"))
                        n_Info.ContactEmail = l_DataRow["ContactEmail"].ToString();
                    if (!l_DataRow.IsNull("Obs"))
                        n_Info.Obs = l_DataRow["Obs"].ToString();
                    // Integer columns are turned to text and parsed with Convert.ToInt32. Text
                    // that is not a whole number in Int32 range throws a FormatException or
                    // OverflowException, which the catch below logs and rethrows.
                    if (!l_DataRow.IsNull("DefaultRetailPrice"))
                        n_Info.DefaultRetailPrice = Convert.ToInt32(l_DataRow["DefaultRetailPrice"].ToString());
                    if (!l_DataRow.IsNull("DefaultPaymentType"))
                        n_Info.DefaultPaymentType = Convert.ToInt32(l_DataRow["DefaultPaymentType"].ToString());
                    // Decimal amounts such as credit limit, balance and discount go through
                    // StringUtils.StringToDecimal on the text form of the column.
                    if (!l_DataRow.IsNull("LimitCredit"))
                        n_Info.LimitCredit = StringUtils.StringToDecimal(l_DataRow["LimitCredit"].ToString());
                    // Dates are parsed back from their string form with Convert.ToDateTime, so the
                    // text produced by ToString must be readable as a date.
                    if (!l_DataRow.IsNull("LastPurchase"))
                        n_Info.LastPurchase = Convert.ToDateTime(l_DataRow["LastPurchase"].ToString());
                    if (!l_DataRow.IsNull("Balance"))
                        n_Info.Balance = StringUtils.StringToDecimal(l_DataRow["Balance"].ToString());
                    if (!l_DataRow.IsNull("Discount"))
                        n_Info.Discount = StringUtils.StringToDecimal(l_DataRow["Discount"].ToString());
                    if (!l_DataRow.IsNull("DateOfBirth"))
                        n_Info.DateOfBirth = Convert.ToDateTime(l_DataRow["DateOfBirth"].ToString());
                    if (!l_DataRow.IsNull("Password"))
                        n_Info.Password = l_DataRow["Password"].ToString();
                    if (!l_DataRow.IsNull("Latitude"))
                        n_Info.Latitude = l_DataRow["Latitude"].ToString();
                    if (!l_DataRow.IsNull("Longitude"))
                        n_Info.Longitude = l_DataRow["Longitude"].ToString();
                    if (!l_DataRow.IsNull("AlertCredit"))
                        n_Info.AlertCredit = StringUtils.StringToDecimal(l_DataRow["AlertCredit"].ToString());
                    if (!l_DataRow.IsNull("DeliveryTaxItemId"))
                        n_Info.DeliveryTaxItemId = Convert.ToInt32(l_DataRow["DeliveryTaxItemId"].ToString());
                    // Boolean flags pass the raw column value to DbUtil.GetBoolean, not its string
                    // form as the other conversions do.
                    if (!l_DataRow.IsNull("HoldingTax"))
                        n_Info.HoldingTax = DbUtil.GetBoolean(l_DataRow["HoldingTax"]);
                    if (!l_DataRow.IsNull("HoldingTaxAmount"))
                        n_Info.HoldingTaxAmount = StringUtils.StringToDecimal(l_DataRow["HoldingTaxAmount"].ToString());
                    if (!l_DataRow.IsNull("HoldingTaxType"))
                        n_Info.HoldingTaxType = Convert.ToInt32(l_DataRow["HoldingTaxType"].ToString());
                    if (!l_DataRow.IsNull("PicturePath"))
                        n_Info.PicturePath = l_DataRow["PicturePath"].ToString();
                    if (!l_DataRow.IsNull("AlertMessage"))
                        n_Info.AlertMessage = DbUtil.GetBoolean(l_DataRow["AlertMessage"]);
                    if (!l_DataRow.IsNull("ForbiddenDocuments"))
                        n_Info.ForbiddenDocuments = DbUtil.GetBoolean(l_DataRow["ForbiddenDocuments"]);
                    if (!l_DataRow.IsNull("DefaultPaymentMode"))
                        n_Info.DefaultPaymentMode = Convert.ToInt32(l_DataRow["DefaultPaymentMode"].ToString());
                    if (!l_DataRow.IsNull("SalesMan"))
                        n_Info.SalesMan = Convert.ToInt32(l_DataRow["SalesMan"].ToString());
                    if (!l_DataRow.IsNull("Gender"))
                        n_Info.Gender = DbUtil.GetBoolean(l_DataRow["Gender"]);
                    if (!l_DataRow.IsNull("CustomerCardNumber"))
                        n_Info.CustomerCardNumber = Convert.ToInt32(l_DataRow["CustomerCardNumber"].ToString());
                    // Because of the ifnull in the query, this guard never skips. An unset
                    // expiration date arrives here as 1900-01-01.
                    if (!l_DataRow.IsNull("CustomerCardExpirationDate"))
                        n_Info.CustomerCardExpirationDate = Convert.ToDateTime(l_DataRow["CustomerCardExpirationDate"].ToString());
                    if (!l_DataRow.IsNull("CustomerCardDays"))
                        n_Info.CustomerCardDays = Convert.ToInt32(l_DataRow["CustomerCardDays"].ToString());
                    if (!l_DataRow.IsNull("CarrierDescription"))
                        n_Info.CarrierDescription = l_DataRow["CarrierDescription"].ToString();
                    if (!l_DataRow.IsNull("WebSite"))
                        n_Info.WebSite = l_DataRow["WebSite"].ToString();
                    if (!l_DataRow.IsNull("FaceBook"))
                        n_Info.FaceBook = l_DataRow["FaceBook"].ToString();
                    if (!l_DataRow.IsNull("LinkedIn"))
                        n_Info.LinkedIn = l_DataRow["LinkedIn"].ToString();
                    if (!l_DataRow.IsNull("Skype"))
                        n_Info.Skype = l_DataRow["Skype"].ToString();
                    if (!l_DataRow.IsNull("CashRegime"))
                        n_Info.CashRegime = Convert.ToInt32(l_DataRow["CashRegime"].ToString());
                    if (!l_DataRow.IsNull("CustomerCard"))
                        n_Info.CustomerCard = l_DataRow["CustomerCard"].ToString();
                    // RegionId is forced to 0 when the column is NULL or when the key is "0". For
                    // example, KeyId "0" with RegionId 5 stored still yields 0, while KeyId "42"
                    // with 5 yields 5.
                    if (!l_DataRow.IsNull("RegionId") && n_Info.KeyId != "0")
                        n_Info.RegionId = Convert.ToInt32(l_DataRow["RegionId"].ToString());
                    else
                        n_Info.RegionId = 0;
                    // PriceLine follows the same rule as RegionId: KeyId "0" or a NULL column both
                    // give 0.
                    if (!l_DataRow.IsNull("PriceLine") && n_Info.KeyId != "0")
                        n_Info.PriceLine = Convert.ToInt32(l_DataRow["PriceLine"].ToString());
                    else
                        n_Info.PriceLine = 0;
                    if (!l_DataRow.IsNull("IdentificationNumber"))
                        n_Info.IdentificationNumber = l_DataRow["IdentificationNumber"].ToString();
                    if (!l_DataRow.IsNull("SyncStamp"))
                        n_Info.SyncStamp = Convert.ToDateTime(l_DataRow["SyncStamp"].ToString());
                    if (!l_DataRow.IsNull("Inactive"))
                        n_Info.Inactive = DbUtil.GetBoolean(l_DataRow["Inactive"]);
                    if (!l_DataRow.IsNull("Grouping"))
                        n_Info.Grouping = l_DataRow["Grouping"].ToString();
                    // Guid columns are skipped both when NULL and when empty text, since new Guid
                    // on an empty string would throw. Any other text that is not a valid GUID
                    // still throws a FormatException.
                    if (!l_DataRow.IsNull("PictureId") && !string.IsNullOrEmpty(l_DataRow["PictureId"].ToString()))
                        n_Info.PictureId = new Guid(l_DataRow["PictureId"].ToString());
                    if (!l_DataRow.IsNull("ThumbId") && !string.IsNullOrEmpty(l_DataRow["ThumbId"].ToString()))
                        n_Info.ThumbId = new Guid(l_DataRow["ThumbId"].ToString());
                    if (!l_DataRow.IsNull("SchedulerResource") && !string.IsNullOrEmpty(l_DataRow["SchedulerResource"].ToString()))
                        n_Info.SchedulerResource = new Guid(l_DataRow["SchedulerResource"].ToString());
                    if (!l_DataRow.IsNull("DeliveryOccurrence"))
                        n_Info.DeliveryOccurrence = l_DataRow["DeliveryOccurrence"].ToString();
                    if (!l_DataRow.IsNull("BioGuid"))
                        n_Info.BioGuid = l_DataRow["BioGuid"].ToString();
                    if (!l_DataRow.IsNull("SalesZoneId"))
                        n_Info.SalesZoneId = Convert.ToInt32(l_DataRow["SalesZoneId"].ToString());
                    if (!l_DataRow.IsNull("EntityType"))
                        n_Info.EntityType = Convert.ToInt32(l_DataRow["EntityType"].ToString());
                    if (!l_DataRow.IsNull("BankAccount"))
                        n_Info.BankAccount = Convert.ToInt32(l_DataRow["BankAccount"].ToString());
                    if (!l_DataRow.IsNull("Insurance"))
                        n_Info.Insurance = l_DataRow["Insurance"].ToString();
                    // EntityGuid has only the NULL guard. An empty string reaches Guid.Parse and
                    // throws, unlike the three Guid columns above.
                    if (!l_DataRow.IsNull("EntityGuid"))
                        n_Info.Guid = Guid.Parse(l_DataRow["EntityGuid"].ToString());

                    // Types are attached only when the dictionary loaded at the start has an entry
                    // for this key. Otherwise the property keeps its default.
                    if (l_DicEntityTypes.ContainsKey(customerKeyId))
                        n_Info.Types = l_DicEntityTypes[customerKeyId];

                    // The fully mapped entity is returned. Properties whose columns were NULL
                    // carry the Entity defaults.
                    return n_Info;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // The exception is written to the log and then thrown again, so callers still see
                // the failure and no partial Entity is returned.
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Function to select all Entity records.
        /// </summary>
        /// <returns>List of Entity objects</returns>
        public List<Entity> CustomerSelectAll()
        {
            Entity n_Info;
            // The list starts empty, so a query with zero rows returns an empty list rather than
            // null.
            List<Entity> n_List = new List<Entity>();
            DataTable l_DataTable;
            EntityTypesProvider l_EntitypeProv = new EntityTypesProvider();
            // The type dictionary is loaded once and then reused for every row in the loop.
            Dictionary<string, Dictionary<int, EntityTypes>> l_DicEntityTypes = l_EntitypeProv.GetDicEntityListTypes();
            // Same column list as CustomerSelect plus KeyId, which here must come from each row.
            // The same ifnull default for the card expiration date applies.
            string l_SQL = @"Select 
                            Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                            , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                            , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                            , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                            , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                            , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber
                            , SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                            , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid 
                            from Entities";

            // The configuration chooses the row order. When KeyId sorting is enabled, the ORDER BY
            // expression comes from DbUtil.GetSQLOrderBy; otherwise rows are ordered by Id.
            if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                l_SQL += " ORDER BY " + DbUtil.GetSQLOrderBy("KeyId") + "; ";
            else
                l_SQL += " order by Id;";

            try
            {
                // GetDataTable runs the query with no parameters, since nothing in this SQL is
                // bound.
                l_DataTable = GetDataTable(l_SQL);
                // A null table gives a null result, while a table with no rows gives the empty
                // list.
                if (l_DataTable != null)
                {
                    // Rows are mapped in the order the query returned them, so the list keeps the
                    // ORDER BY chosen above.
                    for (int l_Iterator = 0; l_Iterator < l_DataTable.Rows.Count; l_Iterator++)
                    {
                        DataRow l_DataRow = l_DataTable.Rows[l_Iterator];
                        n_Info = new Entity();
                        // Unlike every other column, Id is converted without an IsNull guard.
                        n_Info.Id = Convert.ToInt32(l_DataRow["Id"].ToString());
                        // KeyId is read from the row here. The later RegionId, PriceLine and type
                        // lookups use this value instead of a caller argument.
                        if (!l_DataRow.IsNull("KeyId"))
                            n_Info.KeyId = l_DataRow["KeyId"].ToString();
                        if (!l_DataRow.IsNull("Name"))
                            n_Info.Name = l_DataRow["Name"].ToString();
                        if (!l_DataRow.IsNull("Address"))
                            n_Info.Address = l_DataRow["Address"].ToString();
                        if (!l_DataRow.IsNull("PostalCode"))
                            n_Info.PostalCode = l_DataRow["PostalCode"].ToString();
                        if (!l_DataRow.IsNull("City"))
                            n_Info.City = l_DataRow["City"].ToString();
                        if (!l_DataRow.IsNull("State"))
                            n_Info.State = l_DataRow["State"].ToString();
                        if (!l_DataRow.IsNull("Country"))
                            n_Info.Country = l_DataRow["Country"].ToString();
                        if (!l_DataRow.IsNull("Vat"))
                            n_Info.Vat = l_DataRow["Vat"].ToString();
                        if (!l_DataRow.IsNull("BankName"))
                            n_Info.BankName = l_DataRow["BankName"].ToString();
                        if (!l_DataRow.IsNull("BankIdentifierCode"))
                            n_Info.BankIdentifierCode = l_DataRow["BankIdentifierCode"].ToString();
                        if (!l_DataRow.IsNull("BankIBAN"))
                            n_Info.BankIBAN = l_DataRow["BankIBAN"].ToString();
                        if (!l_DataRow.IsNull("BankCardNumber"))
                            n_Info.BankCardNumber = l_DataRow["BankCardNumber"].ToString();
                        if (!l_DataRow.IsNull("Phone1"))
                            n_Info.Phone1 = l_DataRow["Phone1"].ToString();
                        if (!l_DataRow.IsNull("Phone2"))
                            n_Info.Phone2 = l_DataRow["Phone2"].ToString();
                        if (!l_DataRow.IsNull("Phone3"))
                            n_Info.Phone3 = l_DataRow["Phone3"].ToString();
                        if (!l_DataRow.IsNull("Phone4"))
                            n_Info.Phone4 = l_DataRow["Phone4"].ToString();
                        if (!l_DataRow.IsNull("MobilePhone1"))
                            n_Info.MobilePhone1 = l_DataRow["MobilePhone1"].ToString();
                        if (!l_DataRow.IsNull("MobilePhone2"))
                            n_Info.MobilePhone2 = l_DataRow["MobilePhone2"].ToString();
                        if (!l_DataRow.IsNull("Fax1"))
                            n_Info.Fax1 = l_DataRow["Fax1"].ToString();
                        if (!l_DataRow.IsNull("Fax2"))
                            n_Info.Fax2 = l_DataRow["Fax2"].ToString();
                        if (!l_DataRow.IsNull("Email1"))
                            n_Info.Email1 = l_DataRow["Email1"].ToString();
                        if (!l_DataRow.IsNull("Email2"))
                            n_Info.Email2 = l_DataRow["Email2"].ToString();
                        if (!l_DataRow.IsNull("ContactName"))
                            n_Info.ContactName = l_DataRow["ContactName"].ToString();
                        if (!l_DataRow.IsNull("ContactPhone"))
                            n_Info.ContactPhone = l_DataRow["ContactPhone"].ToString();
                        if (!l_DataRow.IsNull("ContactEmail"))
                            n_Info.ContactEmail = l_DataRow["ContactEmail"].ToString();
                        if (!l_DataRow.IsNull("Obs"))
                            n_Info.Obs = l_DataRow["Obs"].ToString();
                        if (!l_DataRow.IsNull("DefaultRetailPrice"))
                            n_Info.DefaultRetailPrice = Convert.ToInt32(l_DataRow["DefaultRetailPrice"].ToString());
                        if (!l_DataRow.IsNull("DefaultPaymentType"))
                            n_Info.DefaultPaymentType = Convert.ToInt32(l_DataRow["DefaultPaymentType"].ToString());
                        if (!l_DataRow.IsNull("LimitCredit"))
                            n_Info.LimitCredit = StringUtils.StringToDecimal(l_DataRow["LimitCredit"].ToString());
                        if (!l_DataRow.IsNull("LastPurchase"))
                            n_Info.LastPurchase = Convert.ToDateTime(l_DataRow["LastPurchase"].ToString());
                        if (!l_DataRow.IsNull("Balance"))
                            n_Info.Balance = StringUtils.StringToDecimal(l_DataRow["Balance"].ToString());
                        if (!l_DataRow.IsNull("Discount"))
                            n_Info.Discount = StringUtils.StringToDecimal(l_DataRow["Discount"].ToString());
                        if (!l_DataRow.IsNull("DateOfBirth"))
                            n_Info.DateOfBirth = Convert.ToDateTime(l_DataRow["DateOfBirth"].ToString());
                        if (!l_DataRow.IsNull("Password"))
                            n_Info.Password = l_DataRow["Password"].ToString();
                        if (!l_DataRow.IsNull("Latitude"))
                            n_Info.Latitude = l_DataRow["Latitude"].ToString();
                        if (!l_DataRow.IsNull("Longitude"))
                            n_Info.Longitude = l_DataRow["Longitude"].ToString();
                        if (!l_DataRow.IsNull("AlertCredit"))
                            n_Info.AlertCredit = StringUtils.StringToDecimal(l_DataRow["AlertCredit"].ToString());
                        if (!l_DataRow.IsNull("DeliveryTaxItemId"))
                            n_Info.DeliveryTaxItemId = Convert.ToInt32(l_DataRow["DeliveryTaxItemId"].ToString());
                        if (!l_DataRow.IsNull("HoldingTax"))
                            n_Info.HoldingTax = DbUtil.GetBoolean(l_DataRow["HoldingTax"]);
                        if (!l_DataRow.IsNull("HoldingTaxAmount"))
                            n_Info.HoldingTaxAmount = StringUtils.StringToDecimal(l_DataRow["HoldingTaxAmount"].ToString());
                        if (!l_DataRow.IsNull("HoldingTaxType"))
                            n_Info.HoldingTaxType = Convert.ToInt32(l_DataRow["HoldingTaxType"].ToString());
                        if (!l_DataRow.IsNull("PicturePath"))
                            n_Info.PicturePath = l_DataRow["PicturePath"].ToString();
                        if (!l_DataRow.IsNull("AlertMessage"))
                            n_Info.AlertMessage = DbUtil.GetBoolean(l_DataRow["AlertMessage"]);
                        if (!l_DataRow.IsNull("ForbiddenDocuments"))
                            n_Info.ForbiddenDocuments = DbUtil.GetBoolean(l_DataRow["ForbiddenDocuments"]);
                        if (!l_DataRow.IsNull("DefaultPaymentMode"))
                            n_Info.DefaultPaymentMode = Convert.ToInt32(l_DataRow["DefaultPaymentMode"].ToString());
                        if (!l_DataRow.IsNull("SalesMan"))
                            n_Info.SalesMan = Convert.ToInt32(l_DataRow["SalesMan"].ToString());
                        if (!l_DataRow.IsNull("Gender"))
                            n_Info.Gender = DbUtil.GetBoolean(l_DataRow["Gender"]);
                        if (!l_DataRow.IsNull("CustomerCardNumber"))
                            n_Info.CustomerCardNumber = Convert.ToInt32(l_DataRow["CustomerCardNumber"].ToString());
                        if (!l_DataRow.IsNull("CustomerCardExpirationDate"))
                            n_Info.CustomerCardExpirationDate = Convert.ToDateTime(l_DataRow["CustomerCardExpirationDate"].ToString());
                        if (!l_DataRow.IsNull("CustomerCardDays"))
                            n_Info.CustomerCardDays = Convert.ToInt32(l_DataRow["CustomerCardDays"].ToString());
                        if (!l_DataRow.IsNull("CarrierDescription"))
                            n_Info.CarrierDescription = l_DataRow["CarrierDescription"].ToString();
                        if (!l_DataRow.IsNull("WebSite"))
                            n_Info.WebSite = l_DataRow["WebSite"].ToString();
                        if (!l_DataRow.IsNull("FaceBook"))
                            n_Info.FaceBook = l_DataRow["FaceBook"].ToString();
                        if (!l_DataRow.IsNull("LinkedIn"))
                            n_Info.LinkedIn = l_DataRow["LinkedIn"].ToString();
                        if (!l_DataRow.IsNull("Skype"))
                            n_Info.Skype = l_DataRow["Skype"].ToString();
                        if (!l_DataRow.IsNull("CashRegime"))
                            n_Info.CashRegime = Convert.ToInt32(l_DataRow["CashRegime"].ToString());
                        if (!l_DataRow.IsNull("CustomerCard"))
                            n_Info.CustomerCard = l_DataRow["CustomerCard"].ToString();
                        // The "0" rule from CustomerSelect is applied with the KeyId read from
                        // this row.
                        if (!l_DataRow.IsNull("RegionId") && n_Info.KeyId != "0")
                            n_Info.RegionId = Convert.ToInt32(l_DataRow["RegionId"].ToString());
                        else
                            n_Info.RegionId = 0;
                        if (!l_DataRow.IsNull("PriceLine") && n_Info.KeyId != "0")
                            n_Info.PriceLine = Convert.ToInt32(l_DataRow["PriceLine"].ToString());
                        else
                            n_Info.PriceLine = 0;
                        if (!l_DataRow.IsNull("IdentificationNumber"))
                            n_Info.IdentificationNumber = l_DataRow["IdentificationNumber"].ToString();
                        if (!l_DataRow.IsNull("SyncStamp"))
                            n_Info.SyncStamp = Convert.ToDateTime(l_DataRow["SyncStamp"].ToString());
                        if (!l_DataRow.IsNull("Inactive"))
                            n_Info.Inactive = DbUtil.GetBoolean(l_DataRow["Inactive"]);
                        if (!l_DataRow.IsNull("Grouping"))
                            n_Info.Grouping = l_DataRow["Grouping"].ToString();
                        if (!l_DataRow.IsNull("PictureId") && !string.IsNullOrEmpty(l_DataRow["PictureId"].ToString()))
                            n_Info.PictureId = new Guid(l_DataRow["PictureId"].ToString());
                        if (!l_DataRow.IsNull("ThumbId") && !string.IsNullOrEmpty(l_DataRow["ThumbId"].ToString()))
                            n_Info.ThumbId = new Guid(l_DataRow["ThumbId"].ToString());
                        if (!l_DataRow.IsNull("SchedulerResource") && !string.IsNullOrEmpty(l_DataRow["SchedulerResource"].ToString()))
                            n_Info.SchedulerResource = new Guid(l_DataRow["SchedulerResource"].ToString());
                        if (!l_DataRow.IsNull("DeliveryOccurrence"))
                            n_Info.DeliveryOccurrence = l_DataRow["DeliveryOccurrence"].ToString();
                        if (!l_DataRow.IsNull("BioGuid"))
                            n_Info.BioGuid = l_DataRow["BioGuid"].ToString();
                        if (!l_DataRow.IsNull("SalesZoneId"))
                            n_Info.SalesZoneId = Convert.ToInt32(l_DataRow["SalesZoneId"].ToString());
                        if (!l_DataRow.IsNull("EntityType"))
                            n_Info.EntityType = Convert.ToInt32(l_DataRow["EntityType"].ToString());
                        if (!l_DataRow.IsNull("BankAccount"))
                            n_Info.BankAccount = Convert.ToInt32(l_DataRow["BankAccount"].ToString());
                        if (!l_DataRow.IsNull("Insurance"))
                            n_Info.Insurance = l_DataRow["Insurance"].ToString();
                        if (!l_DataRow.IsNull("EntityGuid"))
                            n_Info.Guid = Guid.Parse(l_DataRow["EntityGuid"].ToString());

                        // The lookup uses the KeyId of the current row, so each entity receives
                        // only its own types from the shared dictionary.
                        if (l_DicEntityTypes.ContainsKey(n_Info.KeyId))
                            n_Info.Types = l_DicEntityTypes[n_Info.KeyId];

                        // Each entity is added after all its columns and types are set. A
                        // conversion failure on any row ends the whole call with no list returned.
                        n_List.Add(n_Info);
                    }
                    return n_List;
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                // Any failure in building the query result or mapping a row is logged and
                // rethrown, so callers never receive a partially filled list.
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Function to get next available KeyId
        /// </summary>
        /// <returns>Next available KeyId</returns>
        public string GetNextFreeCustomerId()
        {
            try
            {
                // Without a prefix, the result is the highest KeyId cast to a number, plus one,
                // returned as text. For example, keys "3", "7" and "12" give "13". An empty table
                // makes Max NULL, and ifnull turns that into "1". MySQL casts text without a
                // leading number to 0.
                string SelectQuery = @"Select cast(ifnull( Max(cast(KeyId as signed)) + 1,1) as char(25)) from Entities";
                IDbDataParameter[] l_parm = null;
                // A prefix that is empty or only whitespace counts as no prefix, so the plain
                // numeric query is kept.
                if (IniFile.CustomersPrefix.Trim() != "")
                {
                    // Only keys starting with the prefix are considered. The prefix is removed
                    // with replace, the rest is cast to a number, and the maximum plus one gets
                    // the prefix back. For example, prefix "C" with keys "C7" and "C12" gives
                    // "C13". When no key matches, max is NULL and concat yields NULL.
                    SelectQuery = @"
						select 
							concat(@p_Prefix,max(ifnull(cast(replace(KeyId,@p_Prefix,'') as signed),0)) + 1) as KeyId
							FROM Entities where KeyId like concat(@p_Prefix,'%');
					";
                    // The trimmed prefix is bound once and used both for the stripping and for the
                    // like pattern in the query.
                    l_parm = new IDbDataParameter[] { new MySqlParameter("@p_Prefix", IniFile.CustomersPrefix.Trim()) };
                }
                // The overload without parameters is used for the plain query, because that SQL
                // contains no placeholders.
                DataRow dr = l_parm == null ? this.GetDataRow(SelectQuery) : this.GetDataRow(SelectQuery, l_parm);
                // A missing row or a NULL value, such as a prefix that no key matches yet, falls
                // back to the prefix followed by "1". That fallback uses the prefix as stored, not
                // trimmed. With no prefix, the ifnull in the plain query already makes the value
                // non-null.
                if (dr != null && !dr.IsNull(0))
                    return dr[0].ToString();
                else
                    return IniFile.CustomersPrefix + "1";
            }
            catch (Exception e)
            {
                // Database or configuration errors are logged and rethrown. No default key is
                // returned when the query itself fails.
                Log.Write(e);
                throw e;
            }
        }
    }
}
