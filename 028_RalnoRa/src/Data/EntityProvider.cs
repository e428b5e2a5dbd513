/*
 * Maps rows of the Entities table to Entity objects and back over one DbUniversal connection whose
 * SQL is written for MySQL or SQLite. Get, GetByVat and GetAll select the same wide column list
 * and turn each row into an Entity through GetFromDataRow or GetFromDataReader, which also attach
 * the entity's type list from EntityTypesProvider by KeyId. Save routes to Insert or Update, which
 * write the base row, the extra customer columns, the EntitiesTypes rows and, on MySQL, scheduler
 * and extension data. Delete and key renaming run inside one transaction; other queries cover
 * balance ageing and key numbering.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using Newtonsoft.Json;

namespace RalnoRa.Data
{
    public partial class EntityProvider : IEntityProvider<Entity>
    {
        #region Constructors...
        /// <summary>
        /// Used when no connection is handed in. While Db.CurrentDatabase is still null it runs the
        /// startup sequence in this order: it loads the ini file, configures and connects Db and
        /// loads the XConfig. It then binds to Db.CurrentDatabase. Once that global exists, every
        /// provider built this way shares the same connection object and skips the startup calls.
        /// </summary>
        public EntityProvider()
        {
            if (Db.CurrentDatabase == null)
            {
                IniFile.Load(); Db.Configure(); Db.Connect(); GlobalVars.LoadXConfig();
            }
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Binds to the given context instead of the global one, so reads, writes and transactions
        /// here run on that connection. The class builds EntityTypesProvider,
        /// SchedulerResourceProvider and its other helpers on this same object, so their work joins
        /// any transaction open on it.
        /// </summary>
        public EntityProvider(DbUniversal context)
        {
            _currentDb = context;
        }
        #endregion Constructors...

        /// <summary>
        /// The connection that every query, parameter and transaction in this class goes through;
        /// only the constructors set it.
        /// </summary>
        DbUniversal _currentDb = null;

        #region Get methods...

        #region IEntityProvider<Entity> Members

        /// <summary>
        /// Loads one entity by its KeyId with the full column list and attaches its types. It
        /// returns null when no row has that KeyId, and it logs and then rethrows any database
        /// error.
        /// </summary>
        public Entity Get(string KeyId)
        {
            DataRow dr;

            var dbParameters = new DbParameter[1];

            // The types dictionary for all entities, keyed by KeyId, is fetched on every call, and
            // GetFromDataRow picks this entity's entry from it.
            var entityTypesProvider = new RalnoRa.Data.EntityTypesProvider(_currentDb);
            var dicEntityListTypes = entityTypesProvider.GetDicEntityListTypes();

            // ifnull turns a missing card expiration date into 1900-01-01, so the mapper always
            // receives a date for that column. The same column list is repeated in GetByVat,
            // GetAllWithDataTable and GetAllWithDataReader. A column added to one of them must
            // also be added to the others and to the mappers before every read path can see it.
            var sql = @"Select
                        Id, KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                        , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                        , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                        , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                        , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                        , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                        , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, DateOfSignature, WarningMessage, LimitDays, EntityGroupId, LimitCreditType, WarehouseId, ApplyEcoTaxOnSale, Insurance, WebPassword, RelatedEntityKeyId 
                        , CreationDate, EntityCommission, EntityGuid, QeroSubscriber, QeroSubscriptionDate, IdentificationNumberInd, AddressLine2, PortNumber, Neighborhood, Complement, Reference, DeliveryRegionId, MunicipalCode, ElectronicInvoice, DocumentType, FEAPBroker, IdentificationIssuerCountry, ForgetfulnessReason 
                        from Entities
                        Where
                        KeyId = @p_KeyId;";

            try
            {
                // KeyId goes in as a bound parameter, so its text is never spliced into the SQL.
                dbParameters[0] = _currentDb.CreateParameter("@p_KeyId", KeyId);

                dr = _currentDb.GetDataRow(sql, dbParameters);

                // A null row means no entity has this KeyId. That case returns null rather than
                // throwing, so callers must check the result.
                if (dr != null)
                    return GetFromDataRow(dr, dicEntityListTypes);

                return null;
            }
            catch (Exception ex)
            {
                // Failures are written to the log here, and the exception still reaches the
                // caller.
                Log.Write(ex);
                throw ex;
            }

        }

        /// <summary>
        /// Builds an in-memory placeholder customer with KeyId 1 and a fixed name, VAT number and
        /// address fields. The KeyId argument is ignored, nothing is read from the database, and
        /// every other property keeps its Entity default.
        /// </summary>
        public Entity GetFake(string KeyId)
        {
            Entity customer = new Entity();
            customer.KeyId = "1";
            customer.Name = "Consumidor Final";
            customer.Vat = "999999990";
            customer.Address = "Rua de Lá, 123";
            customer.City = "Paranhos";
            customer.State = "Porto";
            customer.Country = "Portugal";

            return customer;
        }

        /// <summary>
        /// Picks the reading strategy from the configured engine: the streaming reader on MySQL and
        /// the DataTable path elsewhere. The two paths differ on failure: the reader path logs and
        /// returns null, while the DataTable path logs and rethrows.
        /// </summary>
        public List<Entity> GetAll()
        {
            if (IniFile.DbType == (int)DataBaseType.MYSQL)
            {
                return GetAllWithDataReader();
            }
            else
            {
                return GetAllWithDataTable();
            }
        }

        /// <summary>
        /// Lets the caller choose the path directly. With false it uses the DataReader path
        /// whatever the engine, and so it returns null rather than throwing on a database error.
        /// </summary>
        public List<Entity> GetAll(bool useDataTable = false)
        {
            if (useDataTable)
            {
                return GetAllWithDataTable();
            }
            else
            {
                return GetAllWithDataReader();
            }
        }

        /// <summary>
        /// Several entities may share one VAT number, so a list is returned. It is empty when none
        /// match.
        /// </summary>
        /// <summary>
        /// The customer holding this card number (CustomerCardNumber), or null when no entity
        /// holds it.
        /// </summary>
        public Entity GetCustomerByCardNumber(int cardNumber)
        {
            // Finds the KeyId first and then calls Get, so the entity is mapped exactly like any
            // other single read. Because of LIMIT 1, when several entities carry the same card
            // number only the first row the database returns is used.
            DataRow dr = _currentDb.GetDataRow("SELECT KeyId FROM Entities WHERE CustomerCardNumber = @p_card LIMIT 1;",
                _currentDb.CreateParameter("@p_card", cardNumber));
            // Get runs its own full-row query plus the types dictionary load, so this lookup costs
            // more than one round trip.
            return dr == null ? null : Get(dr["KeyId"].ToString());
        }

        /// <summary>
        /// Returns every entity whose Vat equals the given text exactly, in the same order GetAll
        /// uses. The list is empty when none match, and database errors are logged and rethrown.
        /// </summary>
        public List<Entity> GetByVat(string vat)
        {
            Entity customer;
            var result = new List<Entity>();

            var entityTypesProvider = new RalnoRa.Data.EntityTypesProvider(_currentDb);
            var dicEntityListTypes = entityTypesProvider.GetDicEntityListTypes();

            var sql = @"Select 
                    Id, KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, DateOfSignature, WarningMessage, LimitDays, EntityGroupId, LimitCreditType, WarehouseId, ApplyEcoTaxOnSale, Insurance, WebPassword, RelatedEntityKeyId 
                    , CreationDate, EntityCommission, EntityGuid, QeroSubscriber, QeroSubscriptionDate, IdentificationNumberInd, AddressLine2, PortNumber, Neighborhood, Complement, Reference, DeliveryRegionId, MunicipalCode, ElectronicInvoice, DocumentType, FEAPBroker, IdentificationIssuerCountry, ForgetfulnessReason 
                    from Entities 
                    WHERE Vat = @p_entityVat";
            // Any exception while reading the sort setting, such as an unset configuration object,
            // drops to the catch, which orders by Id. The ORDER BY text is built completely before
            // the += runs, so a failure inside GetSQLOrderBy never leaves half a clause behind.
            try
            {
                // When the setting asks for numeric KeyId order, the ordering expression comes
                // from DbUtil.GetSQLOrderBy. Otherwise rows come back in Id order.
                if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                {
                    sql += " ORDER BY " + DbUtil.GetSQLOrderBy("KeyId") + "; ";
                }
                else
                {
                    sql += " order by Id;";
                }
            }
            catch { sql += " order by Id;"; }

            try
            {
                var dbParameters = new List<DbParameter>();
                dbParameters.Add(_currentDb.CreateParameter("@p_entityVat", vat));

                // The DataTable is disposed after the loop. Each row becomes a separate Entity,
                // mapped in query order.
                using (var dt = _currentDb.GetDataTable(sql, dbParameters.ToArray()))
                {
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        customer = GetFromDataRow(dt.Rows[row], dicEntityListTypes);
                        result.Add(customer);
                    }
                }
                // With no matching VAT the loop never runs and the empty list is returned.
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        #endregion
        /// <summary>
        /// Loads every row of Entities into a DataTable and maps each one through GetFromDataRow,
        /// in the configured order. An empty table gives an empty list, and errors are logged and
        /// rethrown.
        /// </summary>
        private List<Entity> GetAllWithDataTable()
        {
            Entity customer;
            var result = new List<Entity>();

            var entityTypesProvider = new RalnoRa.Data.EntityTypesProvider(_currentDb);
            var dicEntityListTypes = entityTypesProvider.GetDicEntityListTypes();

            // There is no WHERE clause, so all entities of every type are returned, inactive ones
            // included, since Inactive is only read and never filtered.
            var sql = @"Select 
                    Id, KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, DateOfSignature, WarningMessage, LimitDays, EntityGroupId, LimitCreditType, WarehouseId, ApplyEcoTaxOnSale, Insurance, WebPassword, RelatedEntityKeyId 
                    , CreationDate, EntityCommission, EntityGuid, QeroSubscriber, QeroSubscriptionDate, IdentificationNumberInd, AddressLine2, PortNumber, Neighborhood, Complement, Reference, DeliveryRegionId, MunicipalCode, ElectronicInvoice, DocumentType, FEAPBroker, IdentificationIssuerCountry, ForgetfulnessReason 
                    from Entities";
            // Same ordering rule as GetByVat: numeric KeyId order when configured, and Id order
            // otherwise or when the setting cannot be read.
            try
            {
                if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                {
                    sql += " ORDER BY " + DbUtil.GetSQLOrderBy("KeyId") + "; ";
                }
                else
                {
                    sql += " order by Id;";
                }
            }
            catch { sql += " order by Id;"; }


            try
            {
                // Rows are mapped through GetFromDataRow, which tolerates missing columns, unlike
                // the explicit reads on the reader path.
                using (var dt = _currentDb.GetDataTable(sql))
                {
                    for (int row = 0; row < dt.Rows.Count; row++)
                    {
                        customer = GetFromDataRow(dt.Rows[row], dicEntityListTypes);
                        result.Add(customer);
                    }
                }
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Streams every entity row through a DbDataReader, maps each row with GetFromDataReader
        /// and then reads the base columns again explicitly. On any error it logs and returns null
        /// instead of throwing, and the finally block closes the reader whatever happened.
        /// </summary>
        private List<Entity> GetAllWithDataReader()
        {
            // Declared outside the try so the finally block can still reach the reader if the loop
            // throws.
            DbDataReader dr = null;
            Entity customer;
            var result = new List<Entity>();

            // The type dictionary is fetched before the reader opens, so no second query has to
            // run on the connection while rows are being streamed.
            var entityTypesProvider = new RalnoRa.Data.EntityTypesProvider(_currentDb);
            var dicEntityListTypes = entityTypesProvider.GetDicEntityListTypes();

            var sql = @"Select 
                    Id, KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, DateOfSignature, WarningMessage, LimitDays, EntityGroupId, LimitCreditType, WarehouseId, ApplyEcoTaxOnSale, Insurance, WebPassword, RelatedEntityKeyId 
                    , CreationDate, EntityCommission, EntityGuid, QeroSubscriber, QeroSubscriptionDate, IdentificationNumberInd, AddressLine2, PortNumber, Neighborhood, Complement, Reference, DeliveryRegionId, MunicipalCode, ElectronicInvoice, DocumentType, FEAPBroker, IdentificationIssuerCountry, ForgetfulnessReason 
                    from Entities ";
            try
            {
                if (GlobalVars.GlobalXConfigBE.SortConfiguration.SortCustomerKeyIdAsNumber)
                {
                    sql += " ORDER BY " + DbUtil.GetSQLOrderBy("KeyId") + "; ";
                }
                else
                {
                    sql += " order by Id;";
                }
            }
            catch { sql += " order by Id;"; }

            try
            {
                // The using disposes the reader when the block ends, whether normally or by
                // exception. The finally below closes it only if it is still open.
                using (dr = _currentDb.GetDataReader(sql))
                {
                    // One Entity is built per row, in the order set by the ORDER BY built above.
                    while (dr.Read())
                    {
                        // The mapper sets every field it finds. The explicit reads that follow run
                        // afterwards, so for each column they cover, their value is the one kept.
                        customer = GetFromDataReader(dr, dicEntityListTypes);
                        // These reads use GetOrdinal, which throws IndexOutOfRangeException when a
                        // column is absent. Every column named below must therefore stay in the
                        // SELECT above, or the whole call returns null.
                        int iId = dr.GetOrdinal("Id");

                        if (!dr.IsDBNull(iId))
                            customer.Id = dr.GetInt32(iId);

                        int iKeyId = dr.GetOrdinal("KeyId");

                        if (!dr.IsDBNull(iKeyId))
                            customer.KeyId = dr.GetString(iKeyId);

                        int iName = dr.GetOrdinal("Name");

                        if (!dr.IsDBNull(iName))
                            customer.Name = dr.GetString(iName);

                        int iBusinessName = dr.GetOrdinal("BusinessName");

                        if (!dr.IsDBNull(iBusinessName))
                            customer.BusinessName = dr.GetString(iBusinessName);

                        int iAddress = dr.GetOrdinal("Address");

                        if (!dr.IsDBNull(iAddress))
                            customer.Address = dr.GetString(iAddress);

                        int iPostalCode = dr.GetOrdinal("PostalCode");

                        if (!dr.IsDBNull(iPostalCode))
                            customer.PostalCode = dr.GetString(iPostalCode);

                        int iCity = dr.GetOrdinal("City");

                        if (!dr.IsDBNull(iCity))
                            customer.City = dr.GetString(iCity);

                        int iState = dr.GetOrdinal("State");

                        if (!dr.IsDBNull(iState))
                            customer.State = dr.GetString(iState);

                        int iCountry = dr.GetOrdinal("Country");

                        if (!dr.IsDBNull(iCountry))
                            customer.Country = dr.GetString(iCountry);

                        int iVat = dr.GetOrdinal("Vat");

                        if (!dr.IsDBNull(iVat))
                            customer.Vat = dr.GetString(iVat);

                        int iBankName = dr.GetOrdinal("BankName");

                        if (!dr.IsDBNull(iBankName))
                            customer.BankName = dr.GetString(iBankName);

                        int iBankIdentifierCode = dr.GetOrdinal("BankIdentifierCode");

                        if (!dr.IsDBNull(iBankIdentifierCode))
                            customer.BankIdentifierCode = dr.GetString(iBankIdentifierCode);

                        int iBankIBAN = dr.GetOrdinal("BankIBAN");

                        if (!dr.IsDBNull(iBankIBAN))
                            customer.BankIBAN = dr.GetString(iBankIBAN);

                        int iBankCardNumber = dr.GetOrdinal("BankCardNumber");

                        if (!dr.IsDBNull(iBankCardNumber))
                            customer.BankCardNumber = dr.GetString(iBankCardNumber);

                        int iPhone1 = dr.GetOrdinal("Phone1");

                        if (!dr.IsDBNull(iPhone1))
                            customer.Phone1 = dr.GetString(iPhone1);

                        int iPhone2 = dr.GetOrdinal("Phone2");

                        if (!dr.IsDBNull(iPhone2))
                            customer.Phone2 = dr.GetString(iPhone2);

                        int iPhone3 = dr.GetOrdinal("Phone3");

                        if (!dr.IsDBNull(iPhone3))
                            customer.Phone3 = dr.GetString(iPhone3);

                        int iPhone4 = dr.GetOrdinal("Phone4");

                        if (!dr.IsDBNull(iPhone4))
                            customer.Phone4 = dr.GetString(iPhone4);

                        int iMobilePhone1 = dr.GetOrdinal("MobilePhone1");

                        if (!dr.IsDBNull(iMobilePhone1))
                            customer.MobilePhone1 = dr.GetString(iMobilePhone1);

                        int iMobilePhone2 = dr.GetOrdinal("MobilePhone2");

                        if (!dr.IsDBNull(iMobilePhone2))
                            customer.MobilePhone2 = dr.GetString(iMobilePhone2);

                        int iFax1 = dr.GetOrdinal("Fax1");

                        if (!dr.IsDBNull(iFax1))
                            customer.Fax1 = dr.GetString(iFax1);

                        int iFax2 = dr.GetOrdinal("Fax2");

                        if (!dr.IsDBNull(iFax2))
                            customer.Fax2 = dr.GetString(iFax2);

                        int iEmail1 = dr.GetOrdinal("Email1");

                        if (!dr.IsDBNull(iEmail1))
                            customer.Email1 = dr.GetString(iEmail1);

                        int iEmail2 = dr.GetOrdinal("Email2");

                        if (!dr.IsDBNull(iEmail2))
                            customer.Email2 = dr.GetString(iEmail2);

                        int iContactName = dr.GetOrdinal("ContactName");

                        if (!dr.IsDBNull(iContactName))
                            customer.ContactName = dr.GetString(iContactName);

                        int iContactPhone = dr.GetOrdinal("ContactPhone");

                        if (!dr.IsDBNull(iContactPhone))
                            customer.ContactPhone = dr.GetString(iContactPhone);

                        int iContactEmail = dr.GetOrdinal("ContactEmail");

                        if (!dr.IsDBNull(iContactEmail))
                            customer.ContactEmail = dr.GetString(iContactEmail);

                        int iObs = dr.GetOrdinal("Obs");

                        if (!dr.IsDBNull(iObs))
                            customer.Obs = dr.GetString(iObs);

                        // Typed getters such as GetInt32, GetDecimal and GetDateTime expect the
                        // provider to deliver that exact type for the column. A mismatch throws
                        // and, through the catch below, turns the whole result into null.
                        int iDefaultRetailPrice = dr.GetOrdinal("DefaultRetailPrice");

                        if (!dr.IsDBNull(iDefaultRetailPrice))
                            customer.DefaultRetailPrice = dr.GetInt32(iDefaultRetailPrice);

                        int iDefaultPaymentType = dr.GetOrdinal("DefaultPaymentType");

                        if (!dr.IsDBNull(iDefaultPaymentType))
                            customer.DefaultPaymentType = dr.GetInt32(iDefaultPaymentType);

                        int iLimitCredit = dr.GetOrdinal("LimitCredit");

                        if (!dr.IsDBNull(iLimitCredit))
                            customer.LimitCredit = dr.GetDecimal(iLimitCredit);

                        int iLastPurchase = dr.GetOrdinal("LastPurchase");

                        if (!dr.IsDBNull(iLastPurchase))
                            customer.LastPurchase = dr.GetDateTime(iLastPurchase);

                        int iBalance = dr.GetOrdinal("Balance");

                        if (!dr.IsDBNull(iBalance))
                            customer.Balance = dr.GetDecimal(iBalance);

                        int iDiscount = dr.GetOrdinal("Discount");

                        if (!dr.IsDBNull(iDiscount))
                            customer.Discount = dr.GetDecimal(iDiscount);

                        int iDateOfBirth = dr.GetOrdinal("DateOfBirth");

                        if (!dr.IsDBNull(iDateOfBirth))
                            customer.DateOfBirth = dr.GetDateTime(iDateOfBirth);

                        int iPassword = dr.GetOrdinal("Password");

                        if (!dr.IsDBNull(iPassword))
                            customer.Password = dr.GetString(iPassword);

                        int iLatitude = dr.GetOrdinal("Latitude");

                        if (!dr.IsDBNull(iLatitude))
                            customer.Latitude = dr.GetString(iLatitude);

                        int iLongitude = dr.GetOrdinal("Longitude");

                        if (!dr.IsDBNull(iLongitude))
                            customer.Longitude = dr.GetString(iLongitude);

                        int iAlertCredit = dr.GetOrdinal("AlertCredit");

                        if (!dr.IsDBNull(iAlertCredit))
                            customer.AlertCredit = dr.GetDecimal(iAlertCredit);

                        int iDeliveryTaxItemId = dr.GetOrdinal("DeliveryTaxItemId");

                        if (!dr.IsDBNull(iDeliveryTaxItemId))
                            customer.DeliveryTaxItemId = dr.GetInt32(iDeliveryTaxItemId);

                        int iHoldingTax = dr.GetOrdinal("HoldingTax");

                        if (!dr.IsDBNull(iHoldingTax))
                            customer.HoldingTax = dr.GetBoolean(iHoldingTax);

                        int iHoldingTaxAmount = dr.GetOrdinal("HoldingTaxAmount");

                        if (!dr.IsDBNull(iHoldingTaxAmount))
                            customer.HoldingTaxAmount = dr.GetDecimal(iHoldingTaxAmount);

                        int iHoldingTaxType = dr.GetOrdinal("HoldingTaxType");

                        if (!dr.IsDBNull(iHoldingTaxType))
                            customer.HoldingTaxType = dr.GetInt32(iHoldingTaxType);

                        int iPicturePath = dr.GetOrdinal("PicturePath");

                        if (!dr.IsDBNull(iPicturePath))
                            customer.PicturePath = dr.GetString(iPicturePath);

                        int iAlertMessage = dr.GetOrdinal("AlertMessage");

                        if (!dr.IsDBNull(iAlertMessage))
                            customer.AlertMessage = dr.GetBoolean(iAlertMessage);

                        int iForbiddenDocuments = dr.GetOrdinal("ForbiddenDocuments");

                        if (!dr.IsDBNull(iForbiddenDocuments))
                            customer.ForbiddenDocuments = dr.GetBoolean(iForbiddenDocuments);

                        int iDefaultPaymentMode = dr.GetOrdinal("DefaultPaymentMode");

                        if (!dr.IsDBNull(iDefaultPaymentMode))
                            customer.DefaultPaymentMode = dr.GetInt32(iDefaultPaymentMode);

                        int iSalesMan = dr.GetOrdinal("SalesMan");

                        if (!dr.IsDBNull(iSalesMan))
                            customer.SalesMan = dr.GetInt32(iSalesMan);

                        // Gender is stored as a number here: 0 maps to false and any other value
                        // to true, so 2 would also read as true.
                        int iGender = dr.GetOrdinal("Gender");

                        if (!dr.IsDBNull(iGender))
                        {
                            customer.Gender = dr.GetInt32(iGender) == 0 ? false : true;
                        }
                        int iCustomerCardNumber = dr.GetOrdinal("CustomerCardNumber");

                        if (!dr.IsDBNull(iCustomerCardNumber))
                            customer.CustomerCardNumber = dr.GetInt32(iCustomerCardNumber);

                        // This is never NULL in practice, since the SELECT replaces a missing date
                        // with 1900-01-01. That placeholder date is what an entity without a card
                        // expiration gets.
                        int iCustomerCardExpirationDate = dr.GetOrdinal("CustomerCardExpirationDate");

                        if (!dr.IsDBNull(iCustomerCardExpirationDate))
                            customer.CustomerCardExpirationDate = dr.GetDateTime(iCustomerCardExpirationDate);

                        int iCustomerCardDays = dr.GetOrdinal("CustomerCardDays");

                        if (!dr.IsDBNull(iCustomerCardDays))
                            customer.CustomerCardDays = dr.GetInt32(iCustomerCardDays);

                        int iCarrierDescription = dr.GetOrdinal("CarrierDescription");

                        if (!dr.IsDBNull(iCarrierDescription))
                            customer.CarrierDescription = dr.GetString(iCarrierDescription);

                        int iWebSite = dr.GetOrdinal("WebSite");

                        if (!dr.IsDBNull(iWebSite))
                            customer.WebSite = dr.GetString(iWebSite);

                        int iFaceBook = dr.GetOrdinal("FaceBook");

                        if (!dr.IsDBNull(iFaceBook))
                            customer.FaceBook = dr.GetString(iFaceBook);

                        int iLinkedIn = dr.GetOrdinal("LinkedIn");

                        if (!dr.IsDBNull(iLinkedIn))
                            customer.LinkedIn = dr.GetString(iLinkedIn);

                        int iSkype = dr.GetOrdinal("Skype");

                        if (!dr.IsDBNull(iSkype))
                            customer.Skype = dr.GetString(iSkype);

                        int iCashRegime = dr.GetOrdinal("CashRegime");

                        if (!dr.IsDBNull(iCashRegime))
                            customer.CashRegime = dr.GetInt32(iCashRegime);

                        int iCustomerCard = dr.GetOrdinal("CustomerCard");

                        if (!dr.IsDBNull(iCustomerCard))
                            customer.CustomerCard = dr.GetString(iCustomerCard);

                        // The entity with KeyId "0" always gets RegionId 0, whatever its row
                        // holds. For example, a row with KeyId 0 and RegionId 4 still reads as 0,
                        // while KeyId 12 with RegionId 4 reads as 4.
                        int iRegionId = dr.GetOrdinal("RegionId");

                        if (!dr.IsDBNull(iRegionId) && customer.KeyId != "0")
                            customer.RegionId = dr.GetInt32(iRegionId);
                        else
                            customer.RegionId = 0;

                        // PriceLine follows the same rule: it is forced to 0 for KeyId "0" and
                        // when the column is NULL.
                        int iPriceLine = dr.GetOrdinal("PriceLine");

                        if (!dr.IsDBNull(iPriceLine) && customer.KeyId != "0")
                            customer.PriceLine = dr.GetInt32(iPriceLine);
                        else
                            customer.PriceLine = 0;

                        int iIdentificationNumber = dr.GetOrdinalIfExists("IdentificationNumber");

                        if (!dr.IsDBNull(iIdentificationNumber))
                            customer.IdentificationNumber = dr.GetString(iIdentificationNumber);

                        int iSyncStamp = dr.GetOrdinal("SyncStamp");

                        if (!dr.IsDBNull(iSyncStamp))
                            customer.SyncStamp = dr.GetDateTime(iSyncStamp);

                        int iInactive = dr.GetOrdinal("Inactive");

                        if (!dr.IsDBNull(iInactive))
                            customer.Inactive = dr.GetBoolean(iInactive);

                        int iGrouping = dr.GetOrdinal("Grouping");

                        if (!dr.IsDBNull(iGrouping))
                            customer.Grouping = dr.GetString(iGrouping);

                        // Guid columns are stored as text. NULL or empty text leaves the property
                        // at its default. Text that is not a valid Guid throws FormatException,
                        // which the catch turns into a null result for the whole list.
                        int iPictureId = dr.GetOrdinal("PictureId");

                        if (!dr.IsDBNull(iPictureId) && !string.IsNullOrEmpty(dr.GetString(iPictureId)))
                            customer.PictureId = new Guid(dr.GetString(iPictureId));

                        int iThumbId = dr.GetOrdinal("ThumbId");

                        if (!dr.IsDBNull(iThumbId) && !string.IsNullOrEmpty(dr.GetString(iThumbId)))
                            customer.ThumbId = new Guid(dr.GetString(iThumbId));

                        int iSchedulerResource = dr.GetOrdinal("SchedulerResource");

                        if (!dr.IsDBNull(iSchedulerResource) && !string.IsNullOrEmpty(dr.GetString(iSchedulerResource)))
                            customer.SchedulerResource = new Guid(dr.GetString(iSchedulerResource));

                        int iDeliveryOccurrence = dr.GetOrdinal("DeliveryOccurrence");

                        if (!dr.IsDBNull(iDeliveryOccurrence))
                            customer.DeliveryOccurrence = dr.GetString(iDeliveryOccurrence);

                        int iBioGuid = dr.GetOrdinal("BioGuid");

                        if (!dr.IsDBNull(iBioGuid))
                            customer.BioGuid = dr.GetString(iBioGuid);

                        int iSalesZoneId = dr.GetOrdinal("SalesZoneId");

                        if (!dr.IsDBNull(iSalesZoneId))
                            customer.SalesZoneId = dr.GetInt32(iSalesZoneId);

                        int iEntityType = dr.GetOrdinal("EntityType");

                        if (!dr.IsDBNull(iEntityType))
                            customer.EntityType = dr.GetInt32(iEntityType);

                        int iBankAccount = dr.GetOrdinal("BankAccount");

                        if (!dr.IsDBNull(iBankAccount))
                            customer.BankAccount = dr.GetInt32(iBankAccount);

                        int iDateOfSignature = dr.GetOrdinal("DateOfSignature");

                        if (!dr.IsDBNull(iDateOfSignature))
                            customer.DateOfSignature = dr.GetDateTime(iDateOfSignature);

                        int iWarningMessage = dr.GetOrdinal("WarningMessage");

                        if (!dr.IsDBNull(iWarningMessage))
                            customer.WarningMessage = dr.GetString(iWarningMessage);

                        int iLimitDays = dr.GetOrdinal("LimitDays");

                        if (!dr.IsDBNull(iLimitDays))
                            customer.LimitDays = dr.GetInt32(iLimitDays);

                        int iEntityGroupId = dr.GetOrdinal("EntityGroupId");

                        if (!dr.IsDBNull(iEntityGroupId))
                            customer.EntityGroupId = dr.GetInt32(iEntityGroupId);

                        int iLimitCreditType = dr.GetOrdinal("LimitCreditType");

                        // The stored integer is cast straight to CreditLimitTypes. C# does not
                        // check that the value is a defined member, so any integer in the column
                        // is kept as it is.
                        if (!dr.IsDBNull(iLimitCreditType))
                            customer.LimitCreditType = (CreditLimitTypes)dr.GetInt32(iLimitCreditType);

                        int iWarehouseId = dr.GetOrdinal("WarehouseId");

                        if (!dr.IsDBNull(iWarehouseId))
                            customer.WarehouseId = dr.GetInt32(iWarehouseId);

                        int iApplyEcoTaxOnSale = dr.GetOrdinal("ApplyEcoTaxOnSale");

                        if (!dr.IsDBNull(iApplyEcoTaxOnSale))
                            customer.ApplyEcoTaxOnSale = dr.GetBoolean(iApplyEcoTaxOnSale);

                        int iInsurance = dr.GetOrdinal("Insurance");

                        if (!dr.IsDBNull(iInsurance))
                            customer.Insurance = dr.GetString(iInsurance);

                        int iWebPassword = dr.GetOrdinal("WebPassword");

                        if (!dr.IsDBNull(iWebPassword))
                            customer.WebPassword = dr.GetString(iWebPassword);

                        int iRelatedEntityKeyId = dr.GetOrdinal("RelatedEntityKeyId");

                        if (!dr.IsDBNull(iRelatedEntityKeyId))
                            customer.RelatedEntityKeyId = dr.GetString(iRelatedEntityKeyId);

                        int iCreationDate = dr.GetOrdinal("CreationDate");

                        if (!dr.IsDBNull(iCreationDate))
                            customer.CreationDate = dr.GetDateTime(iCreationDate);

                        // The column is named EntityCommission but fills the Commission property.
                        // Insert and Update write it back as EntityCommission.
                        int iEntityCommission = dr.GetOrdinal("EntityCommission");

                        if (!dr.IsDBNull(iEntityCommission))
                            customer.Commission = dr.GetDecimal(iEntityCommission);

                        int iEntityGuid = dr.GetOrdinal("EntityGuid");
                        if (!dr.IsDBNull(iEntityGuid) && !string.IsNullOrEmpty(dr.GetString(iEntityGuid)))
                            customer.Guid = new Guid(dr.GetString(iEntityGuid));

                        //Coerce multiple Entity Types
                        if (dicEntityListTypes.ContainsKey(customer.KeyId))
                        {
                            // Entities with no entry in the dictionary keep the Types value a new
                            // Entity starts with.
                            customer.Types = dicEntityListTypes[customer.KeyId];
                        }

                        result.Add(customer);
                    }
                }
                // Reached only after the reader is exhausted, so an empty table gives an empty
                // list, not null.
                return result;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Unlike the other read methods, a failure here is logged and answered with null,
                // so callers of GetAll on MySQL must handle a null list.
                return null;
            }
            finally
            {
                // Closing is best effort: any exception from IsClosed or Close is swallowed so it
                // cannot replace the method's result.
                try
                {
                    if (dr != null)
                    {
                        if (!dr.IsClosed)
                            dr.Close();
                    }
                }
                catch { }
            }
        }
        #region Delete methods...
        /// <summary>
        /// Deletes the entity without removing its scheduler appointments; the two-argument
        /// overload does the work.
        /// </summary>
        public bool Delete(Entity customer)
        {
            return this.Delete(customer, false);
        }
        /// <summary>
        /// Removes the entity row and the rows that hang off its KeyId in one transaction, then, on
        /// MySQL, its scheduler resource and extension data. It returns true on success. On failure
        /// the transaction is rolled back and the error is logged and rethrown, so false is never
        /// returned.
        /// </summary>
        public bool Delete(Entity customer, bool deleteAppointments)
        {
            var dbParameters = new DbParameter[1];

            // Several statements are sent as one batch, and all of them use the same @p_keyId
            // value. The entity's Id plays no part, so every row with this KeyId in these tables
            // is removed.
            string sql = "Delete from Entities Where KeyId = @p_keyId;";
            sql += "Delete from EntitiesTypes where EntityKeyId = @p_keyId;";
            sql += "Delete from CRM_History WHERE CustomerKeyId = @p_keyId;";
            sql += "Delete from CustomersContacts WHERE CustomerKeyId = @p_keyId;";

            // These extra tables are added when the ini file names MySQL as the engine. The
            // scheduler and extension cleanup below is chosen by the connection's own DbType
            // instead.
            if (IniFile.DbType==(int)DataBaseType.MYSQL)
            {
                sql+="Delete from businessaccountledger WHERE EntityKeyId = @p_keyId;";
                sql +="Delete from entityaddresses WHERE EntityKeyId = @p_keyId;";
                sql +="Delete from customercovenantagreements WHERE EntityKeyId = @p_keyId;";
                sql +="Delete from EntityContract WHERE EntityKeyId = @p_keyId;";
                sql +="Delete from rma WHERE supplierKey = @p_keyId;";
            }

            try
            {
                // Everything from here to CommitTransaction belongs to this transaction, including
                // the work done by the helper providers built on _currentDb.
                _currentDb.StartTransaction();

                // Only customer.KeyId is read from the entity for the SQL batch.
                dbParameters[0] = _currentDb.CreateParameter("@p_keyId", customer.KeyId);

                _currentDb.ExecuteCommand(sql, dbParameters);

                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                {
                    SchedulerResourceProvider schedulerResourceProvider = new SchedulerResourceProvider(_currentDb);
                    // The resource Guid and the deleteAppointments flag are passed on to the
                    // scheduler provider. That provider receives the same connection, so its work
                    // falls inside this transaction.
                    schedulerResourceProvider.DeleteSchedulerResource(customer.SchedulerResource, deleteAppointments);

                    ExtendableObjectDataProvider<Entity> eop = new ExtendableObjectDataProvider<Entity>(_currentDb);
                    // Extension data for the entity is removed last, still before the commit.
                    eop.Delete(customer);
                }                

                // Only after every statement and helper call above has succeeded are the deletions
                // made permanent.
                _currentDb.CommitTransaction();

                return true;
            }
            catch (Exception ex)
            {
                // Rolls back every statement above, so a failure in any of them leaves all the
                // tables as they were. The error is then logged and rethrown.
                _currentDb.RollbackTransaction();

                Log.Write(ex);
                throw ex;
            }
        }
        #endregion

        #region Other methods...
        /// <summary>
        /// Saves the entity without removing scheduler appointments.
        /// </summary>
        public bool Save(Entity customer, bool isNew)
        {
            return Save(customer, isNew, false);
        }
        /// <summary>
        /// Dispatches on isNew, which the caller supplies: true always inserts a new row, and false
        /// updates the row with customer.Id. The result is true on success. Errors are logged and
        /// rethrown, so false is never returned. Neither path opens a transaction of its own.
        /// </summary>
        public bool Save(Entity customer, bool isNew, bool deleteAppointments)
        {
            try
            {
                if (isNew)
                    this.Insert(customer);
                else
                    this.Update(customer,deleteAppointments);

                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes a new Entities row and reads back its generated Id. It then writes the extra
        /// customer columns, the type rows and, on MySQL, the scheduler resource and extension
        /// data. An entity without a Guid gets a fresh one first, so this path never stores an
        /// empty EntityGuid.
        /// </summary>
        private void Insert(Entity customer)
        {
            //Generate Instance Guid...
            if (customer.Guid == Guid.Empty)
                customer.Guid = Guid.NewGuid();

            // Parameters are matched to the SQL by name, so their order in the array does not have
            // to follow the column list. @p_country, for instance, sits at index 29, while Country
            // is the eighth column.
            var dbParameters = new DbParameter[86];

            // One timestamp is taken up front so that the SyncStamp column and the SyncStamp
            // property set at the end hold the same value.
            var now = DateTime.Now;

            // The Id generated by this connection's insert is read back as the new row's Id.
            String sql = @"Insert into Entities(
                    KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude, AlertCredit
                    , DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SyncStamp, SalesMan
                    , Gender, CustomerCardNumber, CustomerCardExpirationDate, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, DateOfSignature, WarningMessage, LimitDays, EntityGroupId, LimitCreditType, WarehouseId, ApplyEcoTaxOnSale, Insurance, WebPassword, RelatedEntityKeyId, CreationDate, EntityCommission 
                    , EntityGuid
                    )values( 
                    @p_keyId, @p_name, @p_businessName, @p_address, @p_postalCode, @p_city, @p_state, @p_country, @p_vat, @p_bankName, @p_bankIdentifierCode
                    , @p_bankIBAN, @p_bankCardNumber, @p_phone1, @p_phone2, @p_phone3, @p_phone4, @p_mobilePhone1, @p_mobilePhone2, @p_fax1, @p_fax2
                    , @p_email1, @p_email2, @p_contactName, @p_contactPhone, @p_contactEmail, @p_obs, @p_defaultRetailPrice
                    , @p_defaultPaymentType, @p_limitCredit, @p_lastPurchase, @p_balance, @p_discount, @p_dateOfBirth, @p_password, @p_latitude, @p_longitude, @p_alertCredit
                    , @p_deliveryTaxItemId, @p_holdingTax, @p_holdingTaxAmount, @p_holdingTaxType, @p_picturePath, @p_alertMessage, @p_forbiddenDocuments, @p_defaultPaymentMode
                    , @p_syncStamp, @p_salesMan
                    , @p_gender, @p_customerCardNumber, @p_customerCardExpirationDate, @p_customerCardDays, @p_carrierDescription, @p_webSite, @p_faceBook, @p_linkedIn, @p_skype, @p_cashRegime, @p_customerCard, @p_regionId, @p_priceLine, @p_identificationNumber, @p_inactive, @p_grouping, @p_pictureId, @p_thumbid, @p_schedulerResource
                    , @p_deliveryOccurrence, @p_bioGuid, @p_salesZoneId, @p_entityType, @p_bankAccount, @p_dateOfSignature, @p_warningMessage, @p_limitDays, @p_entityGroupId, @p_limitCreditType, @p_warehouseId, @p_applyEcoTaxOnSale, @p_insurance, @p_webPassword, @p_relatedEntityKeyId, @p_creationDate, @p_commission
                    , @p_entityGuid
                    ); SELECT " + (_currentDb.DbType == (int)DataBaseType.MYSQL ? "LAST_INSERT_ID()" : "last_insert_rowid()") + ";";

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_id", 0);
                dbParameters[1] = _currentDb.CreateParameter("@p_keyId", customer.KeyId);
                dbParameters[2] = _currentDb.CreateParameter("@p_name", customer.Name);
                dbParameters[3] = _currentDb.CreateParameter("@p_businessName", customer.BusinessName);
                dbParameters[4] = _currentDb.CreateParameter("@p_address", customer.Address);
                dbParameters[5] = _currentDb.CreateParameter("@p_postalCode", customer.PostalCode);
                dbParameters[6] = _currentDb.CreateParameter("@p_city", customer.City);
                dbParameters[7] = _currentDb.CreateParameter("@p_state", customer.State);
                dbParameters[8] = _currentDb.CreateParameter("@p_vat", customer.Vat);
                dbParameters[9] = _currentDb.CreateParameter("@p_bankName", customer.BankName);
                dbParameters[10] = _currentDb.CreateParameter("@p_bankIdentifierCode", customer.BankIdentifierCode);
                dbParameters[11] = _currentDb.CreateParameter("@p_bankIBAN", customer.BankIBAN);
                dbParameters[12] = _currentDb.CreateParameter("@p_bankCardNumber", customer.BankCardNumber);
                dbParameters[13] = _currentDb.CreateParameter("@p_phone1", customer.Phone1);
                dbParameters[14] = _currentDb.CreateParameter("@p_phone2", customer.Phone2);
                dbParameters[15] = _currentDb.CreateParameter("@p_phone3", customer.Phone3);
                dbParameters[16] = _currentDb.CreateParameter("@p_phone4", customer.Phone4);
                dbParameters[17] = _currentDb.CreateParameter("@p_mobilePhone1", customer.MobilePhone1);
                dbParameters[18] = _currentDb.CreateParameter("@p_mobilePhone2", customer.MobilePhone2);
                dbParameters[19] = _currentDb.CreateParameter("@p_fax1", customer.Fax1);
                dbParameters[20] = _currentDb.CreateParameter("@p_fax2", customer.Fax2);
                dbParameters[21] = _currentDb.CreateParameter("@p_email1", customer.Email1);
                dbParameters[22] = _currentDb.CreateParameter("@p_email2", customer.Email2);
                dbParameters[23] = _currentDb.CreateParameter("@p_contactName", customer.ContactName);
                dbParameters[24] = _currentDb.CreateParameter("@p_contactPhone", customer.ContactPhone);
                dbParameters[25] = _currentDb.CreateParameter("@p_contactEmail", customer.ContactEmail);
                dbParameters[26] = _currentDb.CreateParameter("@p_obs", customer.Obs);
                dbParameters[27] = _currentDb.CreateParameter("@p_defaultRetailPrice", customer.DefaultRetailPrice);
                dbParameters[28] = _currentDb.CreateParameter("@p_defaultPaymentType", customer.DefaultPaymentType);
                dbParameters[29] = _currentDb.CreateParameter("@p_country", customer.Country);
                dbParameters[30] = _currentDb.CreateParameter("@p_limitCredit", customer.LimitCredit);
                dbParameters[31] = _currentDb.CreateParameter("@p_lastPurchase", customer.LastPurchase);
                dbParameters[32] = _currentDb.CreateParameter("@p_balance", customer.Balance);
                dbParameters[33] = _currentDb.CreateParameter("@p_discount", customer.Discount);
                dbParameters[34] = _currentDb.CreateParameter("@p_dateOfBirth", customer.DateOfBirth);
                dbParameters[35] = _currentDb.CreateParameter("@p_password", customer.Password);
                dbParameters[36] = _currentDb.CreateParameter("@p_latitude", customer.Latitude);
                dbParameters[37] = _currentDb.CreateParameter("@p_longitude", customer.Longitude);
                dbParameters[38] = _currentDb.CreateParameter("@p_alertCredit", customer.AlertCredit);
                dbParameters[39] = _currentDb.CreateParameter("@p_deliveryTaxItemId", customer.DeliveryTaxItemId);
                dbParameters[40] = _currentDb.CreateParameter("@p_holdingTax", customer.HoldingTax);
                dbParameters[41] = _currentDb.CreateParameter("@p_holdingTaxAmount", customer.HoldingTaxAmount);
                dbParameters[42] = _currentDb.CreateParameter("@p_holdingTaxType", customer.HoldingTaxType);
                dbParameters[43] = _currentDb.CreateParameter("@p_picturePath", customer.PicturePath);
                dbParameters[44] = _currentDb.CreateParameter("@p_alertMessage", customer.AlertMessage);
                dbParameters[45] = _currentDb.CreateParameter("@p_forbiddenDocuments", customer.ForbiddenDocuments);
                dbParameters[46] = _currentDb.CreateParameter("@p_defaultPaymentMode", customer.DefaultPaymentMode);
                dbParameters[47] = _currentDb.CreateParameter("@p_syncStamp", now);
                dbParameters[48] = _currentDb.CreateParameter("@p_salesMan", customer.SalesMan);
                dbParameters[49] = _currentDb.CreateParameter("@p_gender", customer.Gender);
                dbParameters[50] = _currentDb.CreateParameter("@p_customerCardNumber", customer.CustomerCardNumber);
                dbParameters[51] = _currentDb.CreateParameter("@p_customerCardExpirationDate", customer.CustomerCardExpirationDate);
                dbParameters[52] = _currentDb.CreateParameter("@p_customerCardDays", customer.CustomerCardDays);
                dbParameters[53] = _currentDb.CreateParameter("@p_carrierDescription", customer.CarrierDescription);
                dbParameters[54] = _currentDb.CreateParameter("@p_webSite", customer.WebSite);
                dbParameters[55] = _currentDb.CreateParameter("@p_faceBook", customer.FaceBook);
                dbParameters[56] = _currentDb.CreateParameter("@p_linkedIn", customer.LinkedIn);
                dbParameters[57] = _currentDb.CreateParameter("@p_skype", customer.Skype);
                dbParameters[58] = _currentDb.CreateParameter("@p_cashRegime", customer.CashRegime);
                // CustomerCard, Insurance, WebPassword and RelatedEntityKeyId are written as empty
                // text when null, so these columns never receive NULL from this path.
                dbParameters[59] = _currentDb.CreateParameter("@p_customerCard", customer.CustomerCard ?? "");
                dbParameters[60] = _currentDb.CreateParameter("@p_regionId", customer.RegionId);
                dbParameters[61] = _currentDb.CreateParameter("@p_priceLine", customer.PriceLine);
                dbParameters[62] = _currentDb.CreateParameter("@p_identificationNumber", customer.IdentificationNumber);
                dbParameters[63] = _currentDb.CreateParameter("@p_inactive", customer.Inactive);
                dbParameters[64] = _currentDb.CreateParameter("@p_grouping", customer.Grouping);
                dbParameters[65] = _currentDb.CreateParameter("@p_pictureId", customer.PictureId);
                dbParameters[66] = _currentDb.CreateParameter("@p_thumbId", customer.ThumbId);
                dbParameters[67] = _currentDb.CreateParameter("@p_schedulerResource", customer.SchedulerResource);
                dbParameters[68] = _currentDb.CreateParameter("@p_deliveryOccurrence", customer.DeliveryOccurrence);
                dbParameters[69] = _currentDb.CreateParameter("@p_bioGuid", customer.BioGuid);
                dbParameters[70] = _currentDb.CreateParameter("@p_salesZoneId", customer.SalesZoneId);
                dbParameters[71] = _currentDb.CreateParameter("@p_entityType", customer.EntityType);
                dbParameters[72] = _currentDb.CreateParameter("@p_bankAccount", customer.BankAccount);
                dbParameters[73] = _currentDb.CreateParameter("@p_dateOfSignature", customer.DateOfSignature);
                dbParameters[74] = _currentDb.CreateParameter("@p_warningMessage", customer.WarningMessage);
                dbParameters[75] = _currentDb.CreateParameter("@p_limitDays", customer.LimitDays);
                dbParameters[76] = _currentDb.CreateParameter("@p_entityGroupId", customer.EntityGroupId);
                // The enum is stored as its integer value, which is what the readers cast back.
                dbParameters[77] = _currentDb.CreateParameter("@p_limitCreditType", (int)customer.LimitCreditType);
                dbParameters[78] = _currentDb.CreateParameter("@p_warehouseId", customer.WarehouseId);
                dbParameters[79] = _currentDb.CreateParameter("@p_applyEcoTaxOnSale", customer.ApplyEcoTaxOnSale);
                dbParameters[80] = _currentDb.CreateParameter("@p_insurance", customer.Insurance ?? "");
                dbParameters[81] = _currentDb.CreateParameter("@p_webPassword", customer.WebPassword ?? "");
                dbParameters[82] = _currentDb.CreateParameter("@p_relatedEntityKeyId", customer.RelatedEntityKeyId ?? "");
                dbParameters[83] = _currentDb.CreateParameter("@p_creationDate", customer.CreationDate);
                dbParameters[84] = _currentDb.CreateParameter("@p_commission", customer.Commission);
                dbParameters[85] = _currentDb.CreateParameter("@p_entityGuid", customer.Guid);

                DataRow dr;
                // One round trip runs the INSERT and the engine's last-insert-id select, so the
                // returned row holds the new Id in its first column.
                dr = _currentDb.GetDataRow(sql, dbParameters);
                // IsNew and Id are set as soon as the row exists, before the follow-up writes
                // below run.
                customer.IsNew = false;
                // The value goes through its text form: a returned 57 becomes "57" and then 57.
                customer.Id = Convert.ToInt32(dr[0].ToString());
                // SaveCustomerFields updates by KeyId, so it only finds the row because the insert
                // above has already run.
                SaveCustomerFields(customer);


                // An entity saved with no types gets a single type with key 0 and a translated
                // description. Only the key reaches the database in SaveEntitiesTypes.
                if (customer.Types == null || customer.Types.Count == 0)
                {
                    customer.Types = new Dictionary<int, EntityTypes>();
                    customer.Types.Add(0, new EntityTypes() { Id = 0, Description = Language.Translate(4235) });
                }

                // Replaces any type rows stored under this KeyId with one row per key in
                // customer.Types.
                this.SaveEntitiesTypes(customer.KeyId, customer.Types);

                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                {
                    // A scheduler resource is created only for entities flagged as such, using the
                    // entity's SchedulerResource Guid, name and thumbnail.
                    if (customer.IsSchedulerResource)
                    {
                        SchedulerResourceProvider schedulerResourceProvider = new SchedulerResourceProvider(_currentDb);
                        schedulerResourceProvider.InsertSchedulerResource(customer.SchedulerResource, customer.Name, customer.ThumbId, typeof(Entity));
                    }
                    ExtendableObjectDataProvider<Entity> eop = new ExtendableObjectDataProvider<Entity>(_currentDb);
                    // Stores the entity's extension data on the same connection.
                    eop.Save(customer,false);
                }
                // The property is updated only after every write has succeeded, so on failure it
                // keeps its previous value.
                customer.SyncStamp = now;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites the base row whose Id matches customer.Id, including its KeyId. The extra
        /// columns and type rows follow only when exactly one row changed. On MySQL the scheduler
        /// resource and extension data are saved in any case.
        /// </summary>
        private void Update(Entity customer, bool deleteAppointments = false)
        {
            // The 85 slots hold the same named parameters as Insert, with @p_id carrying the row
            // Id that the WHERE clause matches.
            var dbParameters = new DbParameter[85];
            var now = DateTime.Now;

            // Balance and EntityGuid are not in the SET list, so an update leaves the stored
            // balance and Guid as they are. UpdateEntityBalance is the method that writes Balance.
            String sql = @"Update Entities
                    Set
                        KeyId = @p_keyId, Name = @p_name, BusinessName = @p_businessName, Address = @p_address, PostalCode = @p_postalCode, City = @p_city, State = @p_state, Country = @p_country
                        , Vat = @p_vat, BankName = @p_bankName, BankIdentifierCode = @p_bankIdentifierCode, BankIBAN = @p_bankIBAN
                        , BankCardNumber = @p_bankCardNumber, Phone1 = @p_phone1, Phone2 = @p_phone2, Phone3 = @p_phone3, Phone4 = @p_phone4, MobilePhone1 = @p_mobilePhone1
                        , MobilePhone2 = @p_mobilePhone2, Fax1 = @p_fax1, Fax2 = @p_fax2, Email1 = @p_email1, Email2 = @p_email2
                        , ContactName = @p_contactName, ContactPhone = @p_contactPhone, ContactEmail = @p_contactEmail, Obs = @p_obs
                        , DefaultRetailPrice = @p_defaultRetailPrice, DefaultPaymentType = @p_defaultPaymentType, LimitCredit = @p_limitCredit
                        , LastPurchase = @p_lastPurchase, Discount = @p_discount, DateOfBirth = @p_dateOfBirth
                        , Password = @p_password, Latitude = @p_latitude, Longitude = @p_longitude, AlertCredit = @p_alertCredit
                        , DeliveryTaxItemId = @p_deliveryTaxItemId, HoldingTax = @p_holdingTax, HoldingTaxAmount = @p_holdingTaxAmount
                        , HoldingTaxType = @p_holdingTaxType, PicturePath = @p_picturePath, AlertMessage = @p_alertMessage, ForbiddenDocuments = @p_forbiddenDocuments
                        , DefaultPaymentMode = @p_defaultPaymentMode, SyncStamp = @p_syncStamp, SalesMan = @p_salesMan
                        , Gender = @p_gender, CustomerCardNumber = @p_customerCardNumber, CustomerCardExpirationDate = @p_customerCardExpirationDate, CustomerCardDays = @p_customerCardDays
                        , CarrierDescription = @p_carrierDescription, WebSite = @p_webSite, FaceBook = @p_faceBook, LinkedIn = @p_linkedIn, Skype = @p_skype, CashRegime = @p_cashRegime 
                        , CustomerCard = @p_customerCard, RegionId = @p_regionId, PriceLine = @p_priceLine, IdentificationNumber = @p_identificationNumber, Inactive = @p_inactive, Grouping = @p_grouping, PictureId = @p_pictureId, ThumbId = @p_thumbId, SchedulerResource = @p_schedulerResource 
                        , DeliveryOccurrence = @p_deliveryOccurrence, BioGuid = @p_bioGuid, SalesZoneId = @p_salesZoneId, EntityType = @p_entityType, BankAccount = @p_bankAccount, DateOfSignature = @p_dateOfSignature, WarningMessage = @p_warningMessage, LimitDays = @p_limitDays 
                        , EntityGroupId = @p_entityGroupId, LimitCreditType = @p_limitCreditType, WarehouseId = @p_warehouseId, ApplyEcoTaxOnSale = @p_applyEcoTaxOnSale, Insurance = @p_insurance, WebPassword = @p_webPassword, RelatedEntityKeyId = @p_relatedEntityKeyId 
                        , CreationDate = @p_creationDate, EntityCommission = @p_commission
                    Where
                        Id = @p_id;";

            try
            {
                // Matching is by Id, not KeyId, which is what lets this statement change an
                // entity's KeyId. An Id that matches no row changes nothing, and result is 0.
                dbParameters[0] = _currentDb.CreateParameter("@p_id", customer.Id);
                dbParameters[1] = _currentDb.CreateParameter("@p_keyId", customer.KeyId);
                dbParameters[2] = _currentDb.CreateParameter("@p_name", customer.Name);
                dbParameters[3] = _currentDb.CreateParameter("@p_businessName", customer.BusinessName);
                dbParameters[4] = _currentDb.CreateParameter("@p_address", customer.Address);
                dbParameters[5] = _currentDb.CreateParameter("@p_postalCode", customer.PostalCode);
                dbParameters[6] = _currentDb.CreateParameter("@p_city", customer.City);
                dbParameters[7] = _currentDb.CreateParameter("@p_state", customer.State);
                dbParameters[8] = _currentDb.CreateParameter("@p_vat", customer.Vat);
                dbParameters[9] = _currentDb.CreateParameter("@p_bankName", customer.BankName);
                dbParameters[10] = _currentDb.CreateParameter("@p_bankIdentifierCode", customer.BankIdentifierCode);
                dbParameters[11] = _currentDb.CreateParameter("@p_bankIBAN", customer.BankIBAN);
                dbParameters[12] = _currentDb.CreateParameter("@p_bankCardNumber", customer.BankCardNumber);
                dbParameters[13] = _currentDb.CreateParameter("@p_phone1", customer.Phone1);
                dbParameters[14] = _currentDb.CreateParameter("@p_phone2", customer.Phone2);
                dbParameters[15] = _currentDb.CreateParameter("@p_phone3", customer.Phone3);
                dbParameters[16] = _currentDb.CreateParameter("@p_phone4", customer.Phone4);
                dbParameters[17] = _currentDb.CreateParameter("@p_mobilePhone1", customer.MobilePhone1);
                dbParameters[18] = _currentDb.CreateParameter("@p_mobilePhone2", customer.MobilePhone2);
                dbParameters[19] = _currentDb.CreateParameter("@p_fax1", customer.Fax1);
                dbParameters[20] = _currentDb.CreateParameter("@p_fax2", customer.Fax2);
                dbParameters[21] = _currentDb.CreateParameter("@p_email1", customer.Email1);
                dbParameters[22] = _currentDb.CreateParameter("@p_email2", customer.Email2);
                dbParameters[23] = _currentDb.CreateParameter("@p_contactName", customer.ContactName);
                dbParameters[24] = _currentDb.CreateParameter("@p_contactPhone", customer.ContactPhone);
                dbParameters[25] = _currentDb.CreateParameter("@p_contactEmail", customer.ContactEmail);
                dbParameters[26] = _currentDb.CreateParameter("@p_obs", customer.Obs);
                dbParameters[27] = _currentDb.CreateParameter("@p_defaultRetailPrice", customer.DefaultRetailPrice);
                dbParameters[28] = _currentDb.CreateParameter("@p_defaultPaymentType", customer.DefaultPaymentType);
                dbParameters[29] = _currentDb.CreateParameter("@p_country", customer.Country);
                dbParameters[30] = _currentDb.CreateParameter("@p_limitCredit", customer.LimitCredit);
                dbParameters[31] = _currentDb.CreateParameter("@p_lastPurchase", customer.LastPurchase);
                dbParameters[32] = _currentDb.CreateParameter("@p_balance", customer.Balance);
                dbParameters[33] = _currentDb.CreateParameter("@p_discount", customer.Discount);
                dbParameters[34] = _currentDb.CreateParameter("@p_dateOfBirth", customer.DateOfBirth);
                dbParameters[35] = _currentDb.CreateParameter("@p_password", customer.Password);
                dbParameters[36] = _currentDb.CreateParameter("@p_latitude", customer.Latitude);
                dbParameters[37] = _currentDb.CreateParameter("@p_longitude", customer.Longitude);
                dbParameters[38] = _currentDb.CreateParameter("@p_alertCredit", customer.AlertCredit);
                dbParameters[39] = _currentDb.CreateParameter("@p_deliveryTaxItemId", customer.DeliveryTaxItemId);
                dbParameters[40] = _currentDb.CreateParameter("@p_holdingTax", customer.HoldingTax);
                dbParameters[41] = _currentDb.CreateParameter("@p_holdingTaxAmount", customer.HoldingTaxAmount);
                dbParameters[42] = _currentDb.CreateParameter("@p_holdingTaxType", customer.HoldingTaxType);
                dbParameters[43] = _currentDb.CreateParameter("@p_picturePath", customer.PicturePath);
                dbParameters[44] = _currentDb.CreateParameter("@p_alertMessage", customer.AlertMessage);
                dbParameters[45] = _currentDb.CreateParameter("@p_forbiddenDocuments", customer.ForbiddenDocuments);
                dbParameters[46] = _currentDb.CreateParameter("@p_defaultPaymentMode", customer.DefaultPaymentMode);
                dbParameters[47] = _currentDb.CreateParameter("@p_syncStamp", now);
                dbParameters[48] = _currentDb.CreateParameter("@p_salesMan", customer.SalesMan);
                dbParameters[49] = _currentDb.CreateParameter("@p_gender", customer.Gender);
                dbParameters[50] = _currentDb.CreateParameter("@p_customerCardNumber", customer.CustomerCardNumber);
                dbParameters[51] = _currentDb.CreateParameter("@p_customerCardExpirationDate", customer.CustomerCardExpirationDate);
                dbParameters[52] = _currentDb.CreateParameter("@p_customerCardDays", customer.CustomerCardDays);
                dbParameters[53] = _currentDb.CreateParameter("@p_carrierDescription", customer.CarrierDescription);
                dbParameters[54] = _currentDb.CreateParameter("@p_webSite", customer.WebSite);
                dbParameters[55] = _currentDb.CreateParameter("@p_faceBook", customer.FaceBook);
                dbParameters[56] = _currentDb.CreateParameter("@p_linkedIn", customer.LinkedIn);
                dbParameters[57] = _currentDb.CreateParameter("@p_skype", customer.Skype);
                dbParameters[58] = _currentDb.CreateParameter("@p_cashRegime", customer.CashRegime);
                dbParameters[59] = _currentDb.CreateParameter("@p_customerCard", customer.CustomerCard ?? "");
                dbParameters[60] = _currentDb.CreateParameter("@p_regionId", customer.RegionId);
                dbParameters[61] = _currentDb.CreateParameter("@p_priceLine", customer.PriceLine);
                dbParameters[62] = _currentDb.CreateParameter("@p_identificationNumber", customer.IdentificationNumber);
                dbParameters[63] = _currentDb.CreateParameter("@p_inactive", customer.Inactive);
                dbParameters[64] = _currentDb.CreateParameter("@p_grouping", customer.Grouping);
                dbParameters[65] = _currentDb.CreateParameter("@p_pictureId", customer.PictureId);
                dbParameters[66] = _currentDb.CreateParameter("@p_thumbId", customer.ThumbId);
                dbParameters[67] = _currentDb.CreateParameter("@p_schedulerResource", customer.SchedulerResource);
                dbParameters[68] = _currentDb.CreateParameter("@p_deliveryOccurrence", customer.DeliveryOccurrence);
                dbParameters[69] = _currentDb.CreateParameter("@p_bioGuid", customer.BioGuid);
                dbParameters[70] = _currentDb.CreateParameter("@p_salesZoneId", customer.SalesZoneId);
                dbParameters[71] = _currentDb.CreateParameter("@p_entityType", customer.EntityType);
                dbParameters[72] = _currentDb.CreateParameter("@p_bankAccount", customer.BankAccount);
                dbParameters[73] = _currentDb.CreateParameter("@p_dateOfSignature", customer.DateOfSignature);
                dbParameters[74] = _currentDb.CreateParameter("@p_warningMessage", customer.WarningMessage);
                dbParameters[75] = _currentDb.CreateParameter("@p_limitDays", customer.LimitDays);
                dbParameters[76] = _currentDb.CreateParameter("@p_entityGroupId", customer.EntityGroupId);
                dbParameters[77] = _currentDb.CreateParameter("@p_limitCreditType", (int)customer.LimitCreditType);
                dbParameters[78] = _currentDb.CreateParameter("@p_warehouseId", customer.WarehouseId);
                dbParameters[79] = _currentDb.CreateParameter("@p_applyEcoTaxOnSale",  customer.ApplyEcoTaxOnSale);
                // Null Insurance, WebPassword and RelatedEntityKeyId are written as empty text,
                // the same rule Insert follows with ??.
                dbParameters[80] = _currentDb.CreateParameter("@p_insurance", customer.Insurance != null ? customer.Insurance : "");
                dbParameters[81] = _currentDb.CreateParameter("@p_webPassword", customer.WebPassword != null ? customer.WebPassword : "");
                dbParameters[82] = _currentDb.CreateParameter("@p_relatedEntityKeyId", customer.RelatedEntityKeyId != null ? customer.RelatedEntityKeyId : "");
                dbParameters[83] = _currentDb.CreateParameter("@p_creationDate", customer.CreationDate);
                dbParameters[84] = _currentDb.CreateParameter("@p_commission", customer.Commission);


                // ExecuteCommand's return value is used as the affected row count.
                int result = _currentDb.ExecuteCommand(sql, dbParameters);
                // The follow-up writes run only when exactly one row was updated. With 0 rows, the
                // extra columns and type rows are left untouched.
                if (result == 1)
                    SaveCustomerFields(customer);

                if (result == 1)
                {
                    this.SaveEntitiesTypes(customer.KeyId, customer.Types);
                }

                // This runs whatever result was, so on MySQL the scheduler resource and extension
                // data are saved even when no base row matched.
                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                {
                    SchedulerResourceProvider schedulerResourceProvider = new SchedulerResourceProvider(_currentDb);
                    // The IsSchedulerResource flag goes along with the Guid, name, thumbnail and
                    // deleteAppointments, leaving the scheduler provider to act on the flag.
                    schedulerResourceProvider.UpdateSchedulerResource(customer.IsSchedulerResource, customer.SchedulerResource, customer.Name, customer.ThumbId, typeof(Entity), deleteAppointments);

                    ExtendableObjectDataProvider<Entity> eop = new ExtendableObjectDataProvider<Entity>(_currentDb);
                    eop.Save(customer,false);
                }
                // Set only after every write above has succeeded.
                customer.SyncStamp = now;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Replaces an entity's type rows: all rows for the KeyId are deleted, then one row is
        /// inserted per dictionary key. It opens no transaction itself, so atomicity comes from the
        /// caller's transaction, if there is one. An empty dictionary leaves the entity with no
        /// type rows. Insert always passes a non-empty dictionary, while Update passes
        /// customer.Types as it is.
        /// </summary>
        private void SaveEntitiesTypes(string entityKeyId, Dictionary<int, EntityTypes> dicTypes)
        {
            //Delete all...
            DeleteEntitiesTypes(entityKeyId);

            // Only the key is stored, as EntityTypeId; the EntityTypes value and its description
            // are not written.
            foreach (KeyValuePair<int, EntityTypes> tType in dicTypes)
            {
                var dbParameters = new DbParameter[2];

                String sql = @"Insert into entitiestypes (EntityKeyId, EntityTypeId) values(@p_entityKeyId, @p_entityTypeId);";
                try
                {
                    dbParameters[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);
                    dbParameters[1] = _currentDb.CreateParameter("@p_entityTypeId", tType.Key);

                    _currentDb.ExecuteCommand(sql, dbParameters);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Deletes every type row for the KeyId and returns how many were removed, as reported by
        /// ExecuteCommand.
        /// </summary>
        private int DeleteEntitiesTypes(string entityKeyId)
        {
            var dbParameters = new DbParameter[1];

            String sql = @"Delete from entitiestypes Where EntityKeyId = @p_entityKeyId;";
            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_entityKeyId", entityKeyId);

                return _currentDb.ExecuteCommand(sql, dbParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
                
        /// <summary>
        /// Writes the customer fields the POS keeps besides the base row: the delivery address
        /// details, the municipal code, the electronic invoice and document type choices, the
        /// public entity broker, the identification country, the Qero subscription and the reason
        /// given to be forgotten.
        /// </summary>
        private void SaveCustomerFields(Entity customer)
        {
            // A QeroSubscriptionDate of DateTime.MinValue, the default of an unset DateTime, is
            // written as NULL. Null strings are written as empty text, while the integer and
            // boolean fields go in as they are.
            var parameters = new DbParameter[]
            {
                _currentDb.CreateParameter("@p_keyId", customer.KeyId),
                _currentDb.CreateParameter("@p_qeroSubscriber", customer.QeroSubscriber),
                _currentDb.CreateParameter("@p_qeroSubscriptionDate", customer.QeroSubscriptionDate == DateTime.MinValue ? (object)DBNull.Value : customer.QeroSubscriptionDate),
                _currentDb.CreateParameter("@p_identificationNumberInd", customer.IdentificationNumberInd),
                _currentDb.CreateParameter("@p_addressLine2", customer.AddressLine2 ?? string.Empty),
                _currentDb.CreateParameter("@p_portNumber", customer.PortNumber ?? string.Empty),
                _currentDb.CreateParameter("@p_neighborhood", customer.Neighborhood ?? string.Empty),
                _currentDb.CreateParameter("@p_complement", customer.Complement ?? string.Empty),
                _currentDb.CreateParameter("@p_reference", customer.Reference ?? string.Empty),
                _currentDb.CreateParameter("@p_deliveryRegionId", customer.DeliveryRegionId),
                _currentDb.CreateParameter("@p_municipalCode", customer.MunicipalCode),
                _currentDb.CreateParameter("@p_electronicInvoice", customer.ElectronicInvoice),
                _currentDb.CreateParameter("@p_documentType", customer.DocumentType),
                _currentDb.CreateParameter("@p_feapBroker", customer.FEAPBroker),
                _currentDb.CreateParameter("@p_identificationIssuerCountry", customer.IdentificationIssuerCountry ?? string.Empty),
                _currentDb.CreateParameter("@p_forgetfulnessReason", customer.ForgetfulnessReason ?? string.Empty)
            };
            // The row is found by KeyId rather than Id. This must therefore run after the row
            // exists and, on update, after the base UPDATE has written any new KeyId.
            _currentDb.ExecuteCommand(@"Update Entities Set QeroSubscriber = @p_qeroSubscriber, QeroSubscriptionDate = @p_qeroSubscriptionDate,
                        IdentificationNumberInd = @p_identificationNumberInd, AddressLine2 = @p_addressLine2, PortNumber = @p_portNumber,
                        Neighborhood = @p_neighborhood, Complement = @p_complement, Reference = @p_reference, DeliveryRegionId = @p_deliveryRegionId,
                        MunicipalCode = @p_municipalCode, ElectronicInvoice = @p_electronicInvoice, DocumentType = @p_documentType,
                        FEAPBroker = @p_feapBroker, IdentificationIssuerCountry = @p_identificationIssuerCountry, ForgetfulnessReason = @p_forgetfulnessReason
                        Where KeyId = @p_keyId;", parameters);
        }

        /// <summary>
        /// Copies the extra customer columns from a DataRow. IsNullOrNotExists skips both NULL
        /// values and columns the row lacks, so a query that selects none of them leaves these
        /// properties at their defaults.
        /// </summary>
        private static void FillCustomerFields(Entity entity, DataRow dr)
        {
            if (!dr.IsNullOrNotExists("QeroSubscriber"))
                entity.QeroSubscriber = Convert.ToBoolean(dr["QeroSubscriber"]);
            // Numbers, dates and booleans go through Convert, so a value of the wrong shape throws
            // rather than being skipped.
            if (!dr.IsNullOrNotExists("QeroSubscriptionDate"))
                entity.QeroSubscriptionDate = Convert.ToDateTime(dr["QeroSubscriptionDate"]);
            if (!dr.IsNullOrNotExists("IdentificationNumberInd"))
                entity.IdentificationNumberInd = Convert.ToInt32(dr["IdentificationNumberInd"]);
            if (!dr.IsNullOrNotExists("AddressLine2"))
                entity.AddressLine2 = dr["AddressLine2"].ToString();
            if (!dr.IsNullOrNotExists("PortNumber"))
                entity.PortNumber = dr["PortNumber"].ToString();
            if (!dr.IsNullOrNotExists("Neighborhood"))
                entity.Neighborhood = dr["Neighborhood"].ToString();
            if (!dr.IsNullOrNotExists("Complement"))
                entity.Complement = dr["Complement"].ToString();
            if (!dr.IsNullOrNotExists("Reference"))
                entity.Reference = dr["Reference"].ToString();
            if (!dr.IsNullOrNotExists("DeliveryRegionId"))
                entity.DeliveryRegionId = Convert.ToInt32(dr["DeliveryRegionId"]);
            if (!dr.IsNullOrNotExists("MunicipalCode"))
                entity.MunicipalCode = Convert.ToInt32(dr["MunicipalCode"]);
            if (!dr.IsNullOrNotExists("ElectronicInvoice"))
                entity.ElectronicInvoice = Convert.ToBoolean(dr["ElectronicInvoice"]);
            if (!dr.IsNullOrNotExists("DocumentType"))
                entity.DocumentType = Convert.ToInt32(dr["DocumentType"]);
            if (!dr.IsNullOrNotExists("FEAPBroker"))
                entity.FEAPBroker = Convert.ToInt32(dr["FEAPBroker"]);
            if (!dr.IsNullOrNotExists("IdentificationIssuerCountry"))
                entity.IdentificationIssuerCountry = dr["IdentificationIssuerCountry"].ToString();
            if (!dr.IsNullOrNotExists("ForgetfulnessReason"))
                entity.ForgetfulnessReason = dr["ForgetfulnessReason"].ToString();
        }

        /// <summary>
        /// The reader variant passes each property's current value as the fallback to
        /// GetValueOrFallback, so whatever a new Entity starts with stays when the helper falls
        /// back.
        /// </summary>
        private static void FillCustomerFields(Entity entity, DbDataReader dr)
        {
            entity.QeroSubscriber = dr.GetValueOrFallback("QeroSubscriber", entity.QeroSubscriber);
            entity.QeroSubscriptionDate = dr.GetValueOrFallback("QeroSubscriptionDate", entity.QeroSubscriptionDate);
            entity.IdentificationNumberInd = dr.GetValueOrFallback("IdentificationNumberInd", entity.IdentificationNumberInd);
            entity.AddressLine2 = dr.GetValueOrFallback("AddressLine2", entity.AddressLine2);
            entity.PortNumber = dr.GetValueOrFallback("PortNumber", entity.PortNumber);
            entity.Neighborhood = dr.GetValueOrFallback("Neighborhood", entity.Neighborhood);
            entity.Complement = dr.GetValueOrFallback("Complement", entity.Complement);
            entity.Reference = dr.GetValueOrFallback("Reference", entity.Reference);
            entity.DeliveryRegionId = dr.GetValueOrFallback("DeliveryRegionId", entity.DeliveryRegionId);
            entity.MunicipalCode = dr.GetValueOrFallback("MunicipalCode", entity.MunicipalCode);
            entity.ElectronicInvoice = dr.GetValueOrFallback("ElectronicInvoice", entity.ElectronicInvoice);
            entity.DocumentType = dr.GetValueOrFallback("DocumentType", entity.DocumentType);
            entity.FEAPBroker = dr.GetValueOrFallback("FEAPBroker", entity.FEAPBroker);
            entity.IdentificationIssuerCountry = dr.GetValueOrFallback("IdentificationIssuerCountry", entity.IdentificationIssuerCountry);
            entity.ForgetfulnessReason = dr.GetValueOrFallback("ForgetfulnessReason", entity.ForgetfulnessReason);
        }

        /// <summary>
        /// Builds one Entity from a DataRow. The extra customer columns come first, then each base
        /// column that is present and not NULL, then the type list looked up by KeyId. Text,
        /// integer, decimal and date columns go through their string form before conversion.
        /// </summary>
        private Entity GetFromDataRow(DataRow dr, Dictionary<string, Dictionary<int, EntityTypes>> dicEntityListTypes)
        {
            var entity = new Entity();
            // Runs first. None of the base columns read below overlap with these, so the order
            // does not change any value.
            FillCustomerFields(entity, dr);

            // Id is checked with IsNull rather than IsNullOrNotExists, so the row must contain an
            // Id column or DataRow throws ArgumentException.
            if (!dr.IsNull("Id"))
                entity.Id = Convert.ToInt32(dr["Id"].ToString());

            if (!dr.IsNullOrNotExists("KeyId"))
                entity.KeyId = dr["KeyId"].ToString();

            if (!dr.IsNullOrNotExists("Name"))
                entity.Name = dr["Name"].ToString();

            if (!dr.IsNullOrNotExists( "BusinessName"))
                entity.BusinessName = dr["BusinessName"].ToString();

            if (!dr.IsNullOrNotExists("Address"))
                entity.Address = dr["Address"].ToString();

            if (!dr.IsNullOrNotExists("PostalCode"))
                entity.PostalCode = dr["PostalCode"].ToString();

            if (!dr.IsNullOrNotExists("City"))
                entity.City = dr["City"].ToString();

            if (!dr.IsNullOrNotExists("State"))
                entity.State = dr["State"].ToString();

            if (!dr.IsNullOrNotExists( "Country"))
                entity.Country = dr["Country"].ToString();

            if (!dr.IsNullOrNotExists("Vat"))
                entity.Vat = dr["Vat"].ToString();

            if (!dr.IsNullOrNotExists( "BankName"))
                entity.BankName = dr["BankName"].ToString();

            if (!dr.IsNullOrNotExists( "BankIdentifierCode"))
                entity.BankIdentifierCode = dr["BankIdentifierCode"].ToString();

            if (!dr.IsNullOrNotExists( "BankIBAN"))
                entity.BankIBAN = dr["BankIBAN"].ToString();

            if (!dr.IsNullOrNotExists("BankCardNumber"))
                entity.BankCardNumber = dr["BankCardNumber"].ToString();

            if (!dr.IsNullOrNotExists( "Phone1"))
                entity.Phone1 = dr["Phone1"].ToString();

            if (!dr.IsNullOrNotExists( "Phone2"))
                entity.Phone2 = dr["Phone2"].ToString();

            if (!dr.IsNullOrNotExists( "Phone3"))
                entity.Phone3 = dr["Phone3"].ToString();

            if (!dr.IsNullOrNotExists( "Phone4"))
                entity.Phone4 = dr["Phone4"].ToString();

            if (!dr.IsNullOrNotExists("MobilePhone1"))
                entity.MobilePhone1 = dr["MobilePhone1"].ToString();

            if (!dr.IsNullOrNotExists( "MobilePhone2"))
                entity.MobilePhone2 = dr["MobilePhone2"].ToString();

            if (!dr.IsNullOrNotExists( "Fax1"))
                entity.Fax1 = dr["Fax1"].ToString();

            if (!dr.IsNullOrNotExists("Fax2"))
                entity.Fax2 = dr["Fax2"].ToString();

            if (!dr.IsNullOrNotExists("Email1"))
                entity.Email1 = dr["Email1"].ToString();

            if (!dr.IsNullOrNotExists("Email2"))
                entity.Email2 = dr["Email2"].ToString();

            if (!dr.IsNullOrNotExists( "ContactName"))
                entity.ContactName = dr["ContactName"].ToString();

            if (!dr.IsNullOrNotExists( "ContactPhone"))
                entity.ContactPhone = dr["ContactPhone"].ToString();

            if (!dr.IsNullOrNotExists("ContactEmail"))
                entity.ContactEmail = dr["ContactEmail"].ToString();

            if (!dr.IsNullOrNotExists("Obs"))
                entity.Obs = dr["Obs"].ToString();

            // Integers are read through ToString and Convert.ToInt32, which works whatever numeric
            // type the provider returned, such as a long 3 or the text "3".
            if (!dr.IsNullOrNotExists( "DefaultRetailPrice"))
                entity.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());

            if (!dr.IsNullOrNotExists("DefaultPaymentType"))
                entity.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());

            // Decimals go through ToString and the StringToDecimal extension, so the provider's
            // text form of the number is what gets parsed.
            if (!dr.IsNullOrNotExists( "LimitCredit"))
                entity.LimitCredit = dr["LimitCredit"].ToString().StringToDecimal();

            // A date value is turned into text and parsed back with Convert.ToDateTime, and both
            // steps use the current culture.
            if (!dr.IsNullOrNotExists( "LastPurchase"))
                entity.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());

            if (!dr.IsNullOrNotExists("Balance"))
                entity.Balance = dr["Balance"].ToString().StringToDecimal();

            if (!dr.IsNullOrNotExists( "Discount"))
                entity.Discount = dr["Discount"].ToString().StringToDecimal();

            if (!dr.IsNullOrNotExists("DateOfBirth"))
                entity.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());

            if (!dr.IsNullOrNotExists( "Password"))
                entity.Password = dr["Password"].ToString();

            if (!dr.IsNullOrNotExists( "Latitude"))
                entity.Latitude = dr["Latitude"].ToString();

            if (!dr.IsNullOrNotExists( "Longitude"))
                entity.Longitude = dr["Longitude"].ToString();

            if (!dr.IsNullOrNotExists( "AlertCredit"))
                entity.AlertCredit = dr["AlertCredit"].ToString().StringToDecimal();

            if (!dr.IsNullOrNotExists( "DeliveryTaxItemId"))
                entity.DeliveryTaxItemId = Convert.ToInt32(dr["DeliveryTaxItemId"].ToString());

            // Boolean columns go through DbUtil.GetBoolean with the connection's DbType, which
            // leaves the engine-specific reading to that helper.
            if (!dr.IsNullOrNotExists( "HoldingTax"))
                entity.HoldingTax = DbUtil.GetBoolean(_currentDb.DbType, dr["HoldingTax"]);

            if (!dr.IsNullOrNotExists("HoldingTaxAmount"))
                entity.HoldingTaxAmount = dr["HoldingTaxAmount"].ToString().StringToDecimal();

            if (!dr.IsNullOrNotExists("HoldingTaxType"))
                entity.HoldingTaxType = Convert.ToInt32(dr["HoldingTaxType"].ToString());

            if (!dr.IsNullOrNotExists("PicturePath"))
                entity.PicturePath = dr["PicturePath"].ToString();

            if (!dr.IsNullOrNotExists("AlertMessage"))
                entity.AlertMessage = DbUtil.GetBoolean(_currentDb.DbType, dr["AlertMessage"]);

            if (!dr.IsNullOrNotExists("ForbiddenDocuments"))
                entity.ForbiddenDocuments = DbUtil.GetBoolean(_currentDb.DbType, dr["ForbiddenDocuments"]);

            if (!dr.IsNullOrNotExists("DefaultPaymentMode"))
                entity.DefaultPaymentMode = Convert.ToInt32(dr["DefaultPaymentMode"].ToString());

            if (!dr.IsNullOrNotExists("SalesMan"))
                entity.SalesMan = Convert.ToInt32(dr["SalesMan"].ToString());

            // Gender is read per engine. On MySQL the text must be a form Convert.ToBoolean
            // accepts, such as True or False. Elsewhere "0" is false and any other text, such as
            // "1", is true.
            if (!dr.IsNullOrNotExists("Gender"))
            {
                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                    entity.Gender = Convert.ToBoolean(dr["Gender"].ToString());
                else
                    entity.Gender = (dr["Gender"].ToString() == "0") ? false : true;
            }

            if (!dr.IsNullOrNotExists("CustomerCardNumber"))
                entity.CustomerCardNumber = Convert.ToInt32(dr["CustomerCardNumber"].ToString());

            if (!dr.IsNullOrNotExists("CustomerCardExpirationDate"))
                entity.CustomerCardExpirationDate = Convert.ToDateTime(dr["CustomerCardExpirationDate"].ToString());

            if (!dr.IsNullOrNotExists("CustomerCardDays"))
                entity.CustomerCardDays = Convert.ToInt32(dr["CustomerCardDays"].ToString());

            if (!dr.IsNullOrNotExists("CarrierDescription"))
                entity.CarrierDescription = dr["CarrierDescription"].ToString();

            if (!dr.IsNullOrNotExists("WebSite"))
                entity.WebSite = dr["WebSite"].ToString();

            if (!dr.IsNullOrNotExists("FaceBook"))
                entity.FaceBook = dr["FaceBook"].ToString();

            if (!dr.IsNullOrNotExists("LinkedIn"))
                entity.LinkedIn = dr["LinkedIn"].ToString();

            if (!dr.IsNullOrNotExists("Skype"))
                entity.Skype = dr["Skype"].ToString();

            if (!dr.IsNullOrNotExists("CashRegime"))
                entity.CashRegime = Convert.ToInt32(dr["CashRegime"].ToString());

            if (!dr.IsNullOrNotExists("CustomerCard"))
                entity.CustomerCard = dr["CustomerCard"].ToString();

            // KeyId "0" always gets RegionId 0. KeyId is read above, so this check sees the value
            // from this row.
            if (!dr.IsNullOrNotExists("RegionId") && entity.KeyId != "0")
                entity.RegionId = Convert.ToInt32(dr["RegionId"].ToString());
            else
                entity.RegionId = 0;

            // PriceLine uses the same KeyId "0" rule as RegionId.
            if (!dr.IsNullOrNotExists("PriceLine") && entity.KeyId != "0")
                entity.PriceLine = Convert.ToInt32(dr["PriceLine"].ToString());
            else
                entity.PriceLine = 0;

            if (!dr.IsNullOrNotExists("IdentificationNumber"))
                entity.IdentificationNumber = dr["IdentificationNumber"].ToString();

            if (!dr.IsNullOrNotExists("SyncStamp"))
                entity.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

            if (!dr.IsNullOrNotExists("Inactive"))
                entity.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);

            if (!dr.IsNullOrNotExists("Grouping"))
                entity.Grouping = dr["Grouping"].ToString();

            // Empty text leaves PictureId at its default. Text that is not a valid Guid makes new
            // Guid throw FormatException, which ends the whole read.
            if (!dr.IsNullOrNotExists("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                entity.PictureId = new Guid(dr["PictureId"].ToString());

            if (!dr.IsNullOrNotExists("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                entity.ThumbId = new Guid(dr["ThumbId"].ToString());

            if (!dr.IsNullOrNotExists("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString()))
                entity.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());

            if (!dr.IsNullOrNotExists("DeliveryOccurrence"))
                entity.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString();

            if (!dr.IsNullOrNotExists("BioGuid"))
                entity.BioGuid = dr["BioGuid"].ToString();

            if (!dr.IsNullOrNotExists("SalesZoneId"))
                entity.SalesZoneId = Convert.ToInt32(dr["SalesZoneId"].ToString());

            if (!dr.IsNullOrNotExists("EntityType"))
                entity.EntityType = Convert.ToInt32(dr["EntityType"].ToString());

            if (!dr.IsNullOrNotExists("BankAccount"))
                entity.BankAccount = Convert.ToInt32(dr["BankAccount"].ToString());

            if (!dr.IsNullOrNotExists("DateOfSignature"))
                entity.DateOfSignature = Convert.ToDateTime(dr["DateOfSignature"].ToString());

            if (!dr.IsNullOrNotExists("WarningMessage"))
                entity.WarningMessage = dr["WarningMessage"].ToString();

            if (!dr.IsNullOrNotExists("LimitDays"))
                entity.LimitDays = Convert.ToInt32(dr["LimitDays"].ToString());

            if (!dr.IsNullOrNotExists("EntityGroupId"))
                entity.EntityGroupId = Convert.ToInt32(dr["EntityGroupId"].ToString());

            // The integer is cast to CreditLimitTypes without checking that it names a defined
            // member.
            if (!dr.IsNullOrNotExists("LimitCreditType"))
                entity.LimitCreditType = (CreditLimitTypes)Convert.ToInt32(dr["LimitCreditType"].ToString());

            if (!dr.IsNullOrNotExists("WarehouseId"))
                entity.WarehouseId = Convert.ToInt32(dr["WarehouseId"].ToString());

            // Read per engine in the same way as Gender.
            if (!dr.IsNullOrNotExists("ApplyEcoTaxOnSale"))
            {
                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                    entity.ApplyEcoTaxOnSale = Convert.ToBoolean(dr["ApplyEcoTaxOnSale"].ToString());
                else
                    entity.ApplyEcoTaxOnSale = (dr["ApplyEcoTaxOnSale"].ToString() == "0") ? false : true;
            }

            if (!dr.IsNullOrNotExists("Insurance"))
                entity.Insurance = dr["Insurance"].ToString();

            if (!dr.IsNullOrNotExists("WebPassword"))
                entity.WebPassword = dr["WebPassword"].ToString();

            if (!dr.IsNullOrNotExists("RelatedEntityKeyId"))
                entity.RelatedEntityKeyId = dr["RelatedEntityKeyId"].ToString();

            if (!dr.IsNullOrNotExists("CreationDate"))
                entity.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());

            // EntityCommission feeds the Commission property.
            if (!dr.IsNullOrNotExists("EntityCommission"))
                entity.Commission = dr["EntityCommission"].ToString().StringToDecimal();

            if (!dr.IsNullOrNotExists("EntityGuid") && !string.IsNullOrEmpty(dr["EntityGuid"].ToString()))
                entity.Guid = new Guid(dr["EntityGuid"].ToString());

            //Coerce multiple Entity Types
            if (dicEntityListTypes.ContainsKey(entity.KeyId))
            {
                // An entity whose KeyId has no entry keeps the Types value a new Entity starts
                // with.
                entity.Types = dicEntityListTypes[entity.KeyId];
            }

            return entity;
        }

        /// <summary>
        /// DataReader counterpart of GetFromDataRow. Each base column is looked up with
        /// GetOrdinalIfExists and read with the typed getter for its kind, so missing columns are
        /// skipped instead of throwing.
        /// </summary>
        private Entity GetFromDataReader(DbDataReader dr, Dictionary<string, Dictionary<int, EntityTypes>> dicEntityListTypes)
        {
            var entity = new Entity();
            FillCustomerFields(entity, dr);

            // A negative ordinal marks a column the reader does not have. Both that and NULL leave
            // the property at its default.
            int iId = dr.GetOrdinalIfExists("Id");
            if (iId >= 0 && !dr.IsDBNull(iId))
                entity.Id = dr.GetInt32(iId);

            int iKeyId = dr.GetOrdinalIfExists("KeyId");
            if (iKeyId >= 0 && !dr.IsDBNull(iKeyId))
                entity.KeyId = dr.GetString(iKeyId);

            int iName = dr.GetOrdinalIfExists("Name");
            if (iName >= 0 && !dr.IsDBNull(iName))
                entity.Name = dr.GetString(iName);

            int iBusinessName = dr.GetOrdinalIfExists("BusinessName");
            if (iBusinessName >= 0 && !dr.IsDBNull(iBusinessName))
                entity.BusinessName = dr.GetString(iBusinessName);

            int iAddress = dr.GetOrdinalIfExists("Address");
            if (iAddress >= 0 && !dr.IsDBNull(iAddress))
                entity.Address = dr.GetString(iAddress);

            int iPostalCode = dr.GetOrdinalIfExists("PostalCode");
            if (iPostalCode >= 0 && !dr.IsDBNull(iPostalCode))
                entity.PostalCode = dr.GetString(iPostalCode);

            int iCity = dr.GetOrdinalIfExists("City");
            if (iCity >= 0 && !dr.IsDBNull(iCity))
                entity.City = dr.GetString(iCity);

            int iState = dr.GetOrdinalIfExists("State");
            if (iState >= 0 && !dr.IsDBNull(iState))
                entity.State = dr.GetString(iState);

            int iCountry = dr.GetOrdinalIfExists("Country");
            if (iCountry >= 0 && !dr.IsDBNull(iCountry))
                entity.Country = dr.GetString(iCountry);

            int iVat = dr.GetOrdinalIfExists("Vat");
            if (iVat >= 0 && !dr.IsDBNull(iVat))
                entity.Vat = dr.GetString(iVat);

            int iBankName = dr.GetOrdinalIfExists("BankName");
            if (iBankName >= 0 && !dr.IsDBNull(iBankName))
                entity.BankName = dr.GetString(iBankName);

            int iBankIdentifierCode = dr.GetOrdinalIfExists("BankIdentifierCode");
            if (iBankIdentifierCode >= 0 && !dr.IsDBNull(iBankIdentifierCode))
                entity.BankIdentifierCode = dr.GetString(iBankIdentifierCode);

            int iBankIBAN = dr.GetOrdinalIfExists("BankIBAN");
            if (iBankIBAN >= 0 && !dr.IsDBNull(iBankIBAN))
                entity.BankIBAN = dr.GetString(iBankIBAN);

            int iBankCardNumber = dr.GetOrdinalIfExists("BankCardNumber");
            if (iBankCardNumber >= 0 && !dr.IsDBNull(iBankCardNumber))
                entity.BankCardNumber = dr.GetString(iBankCardNumber);

            int iPhone1 = dr.GetOrdinalIfExists("Phone1");
            if (iPhone1 >= 0 && !dr.IsDBNull(iPhone1))
                entity.Phone1 = dr.GetString(iPhone1);

            int iPhone2 = dr.GetOrdinalIfExists("Phone2");
            if (iPhone2 >= 0 && !dr.IsDBNull(iPhone2))
                entity.Phone2 = dr.GetString(iPhone2);

            int iPhone3 = dr.GetOrdinalIfExists("Phone3");
            if (iPhone3 >= 0 && !dr.IsDBNull(iPhone3))
                entity.Phone3 = dr.GetString(iPhone3);

            int iPhone4 = dr.GetOrdinalIfExists("Phone4");
            if (iPhone4 >= 0 && !dr.IsDBNull(iPhone4))
                entity.Phone4 = dr.GetString(iPhone4);

            int iMobilePhone1 = dr.GetOrdinalIfExists("MobilePhone1");
            if (iMobilePhone1 >= 0 && !dr.IsDBNull(iMobilePhone1))
                entity.MobilePhone1 = dr.GetString(iMobilePhone1);

            int iMobilePhone2 = dr.GetOrdinalIfExists("MobilePhone2");
            if (iMobilePhone2 >= 0 && !dr.IsDBNull(iMobilePhone2))
                entity.MobilePhone2 = dr.GetString(iMobilePhone2);

            int iFax1 = dr.GetOrdinalIfExists("Fax1");
            if (iFax1 >= 0 && !dr.IsDBNull(iFax1))
                entity.Fax1 = dr.GetString(iFax1);

            int iFax2 = dr.GetOrdinalIfExists("Fax2");
            if (iFax2 >= 0 && !dr.IsDBNull(iFax2))
                entity.Fax2 = dr.GetString(iFax2);

            int iEmail1 = dr.GetOrdinalIfExists("Email1");
            if (iEmail1 >= 0 && !dr.IsDBNull(iEmail1))
                entity.Email1 = dr.GetString(iEmail1);

            int iEmail2 = dr.GetOrdinalIfExists("Email2");
            if (iEmail2 >= 0 && !dr.IsDBNull(iEmail2))
                entity.Email2 = dr.GetString(iEmail2);

            int iContactName = dr.GetOrdinalIfExists("ContactName");
            if (iContactName >= 0 && !dr.IsDBNull(iContactName))
                entity.ContactName = dr.GetString(iContactName);

            int iContactPhone = dr.GetOrdinalIfExists("ContactPhone");
            if (iContactPhone >= 0 && !dr.IsDBNull(iContactPhone))
                entity.ContactPhone = dr.GetString(iContactPhone);

            int iContactEmail = dr.GetOrdinalIfExists("ContactEmail");
            if (iContactEmail >= 0 && !dr.IsDBNull(iContactEmail))
                entity.ContactEmail = dr.GetString(iContactEmail);

            int iObs = dr.GetOrdinalIfExists("Obs");
            if (iObs >= 0 && !dr.IsDBNull(iObs))
                entity.Obs = dr.GetString(iObs);

            // Unlike the string conversions in GetFromDataRow, typed getters need the provider's
            // type to match, so a stored value of another type throws here.
            int iDefaultRetailPrice = dr.GetOrdinalIfExists("DefaultRetailPrice");
            if (iDefaultRetailPrice >= 0 && !dr.IsDBNull(iDefaultRetailPrice))
                entity.DefaultRetailPrice = dr.GetInt32(iDefaultRetailPrice);

            int iDefaultPaymentType = dr.GetOrdinalIfExists("DefaultPaymentType");
            if (iDefaultPaymentType >= 0 && !dr.IsDBNull(iDefaultPaymentType))
                entity.DefaultPaymentType = dr.GetInt32(iDefaultPaymentType);

            int iLimitCredit = dr.GetOrdinalIfExists("LimitCredit");
            if (iLimitCredit >= 0 && !dr.IsDBNull(iLimitCredit))
                entity.LimitCredit = dr.GetDecimal(iLimitCredit);

            int iLastPurchase = dr.GetOrdinalIfExists("LastPurchase");
            if (iLastPurchase >= 0 && !dr.IsDBNull(iLastPurchase))
                entity.LastPurchase = dr.GetDateTime(iLastPurchase);

            int iBalance = dr.GetOrdinalIfExists("Balance");
            if (iBalance >= 0 && !dr.IsDBNull(iBalance))
                entity.Balance = dr.GetDecimal(iBalance);

            int iDiscount = dr.GetOrdinalIfExists("Discount");
            if (iDiscount >= 0 && !dr.IsDBNull(iDiscount))
                entity.Discount = dr.GetDecimal(iDiscount);

            int iDateOfBirth = dr.GetOrdinalIfExists("DateOfBirth");
            if (iDateOfBirth >= 0 && !dr.IsDBNull(iDateOfBirth))
                entity.DateOfBirth = dr.GetDateTime(iDateOfBirth);

            int iPassword = dr.GetOrdinalIfExists("Password");
            if (iPassword >= 0 && !dr.IsDBNull(iPassword))
                entity.Password = dr.GetString(iPassword);

            int iLatitude = dr.GetOrdinalIfExists("Latitude");
            if (iLatitude >= 0 && !dr.IsDBNull(iLatitude))
                entity.Latitude = dr.GetString(iLatitude);

            int iLongitude = dr.GetOrdinalIfExists("Longitude");
            if (iLongitude >= 0 && !dr.IsDBNull(iLongitude))
                entity.Longitude = dr.GetString(iLongitude);

            int iAlertCredit = dr.GetOrdinalIfExists("AlertCredit");
            if (iAlertCredit >= 0 && !dr.IsDBNull(iAlertCredit))
                entity.AlertCredit = dr.GetDecimal(iAlertCredit);

            int iDeliveryTaxItemId = dr.GetOrdinalIfExists("DeliveryTaxItemId");
            if (iDeliveryTaxItemId >= 0 && !dr.IsDBNull(iDeliveryTaxItemId))
                entity.DeliveryTaxItemId = dr.GetInt32(iDeliveryTaxItemId);

            int iHoldingTax = dr.GetOrdinalIfExists("HoldingTax");
            if (iHoldingTax >= 0 && !dr.IsDBNull(iHoldingTax))
                entity.HoldingTax = dr.GetBoolean(iHoldingTax);

            int iHoldingTaxAmount = dr.GetOrdinalIfExists("HoldingTaxAmount");
            if (iHoldingTaxAmount >= 0 && !dr.IsDBNull(iHoldingTaxAmount))
                entity.HoldingTaxAmount = dr.GetDecimal(iHoldingTaxAmount);

            int iHoldingTaxType = dr.GetOrdinalIfExists("HoldingTaxType");
            if (iHoldingTaxType >= 0 && !dr.IsDBNull(iHoldingTaxType))
                entity.HoldingTaxType = dr.GetInt32(iHoldingTaxType);

            int iPicturePath = dr.GetOrdinalIfExists("PicturePath");
            if (iPicturePath >= 0 && !dr.IsDBNull(iPicturePath))
                entity.PicturePath = dr.GetString(iPicturePath);

            int iAlertMessage = dr.GetOrdinalIfExists("AlertMessage");
            if (iAlertMessage >= 0 && !dr.IsDBNull(iAlertMessage))
                entity.AlertMessage = dr.GetBoolean(iAlertMessage);

            int iForbiddenDocuments = dr.GetOrdinalIfExists("ForbiddenDocuments");
            if (iForbiddenDocuments >= 0 && !dr.IsDBNull(iForbiddenDocuments))
                entity.ForbiddenDocuments = dr.GetBoolean(iForbiddenDocuments);

            int iDefaultPaymentMode = dr.GetOrdinalIfExists("DefaultPaymentMode");
            if (iDefaultPaymentMode >= 0 && !dr.IsDBNull(iDefaultPaymentMode))
                entity.DefaultPaymentMode = dr.GetInt32(iDefaultPaymentMode);

            int iSalesMan = dr.GetOrdinalIfExists("SalesMan");
            if (iSalesMan >= 0 && !dr.IsDBNull(iSalesMan))
                entity.SalesMan = dr.GetInt32(iSalesMan);

            // 0 is false and any other integer is true, the same rule as in GetAllWithDataReader.
            int iGender = dr.GetOrdinalIfExists("Gender");
            if (iGender >= 0 && !dr.IsDBNull(iGender))
            {
                entity.Gender = dr.GetInt32(iGender) == 0 ? false : true;
            }

            int iCustomerCardNumber = dr.GetOrdinalIfExists("CustomerCardNumber");
            if (iCustomerCardNumber >= 0 && !dr.IsDBNull(iCustomerCardNumber))
                entity.CustomerCardNumber = dr.GetInt32(iCustomerCardNumber);

            int iCustomerCardExpirationDate = dr.GetOrdinalIfExists("CustomerCardExpirationDate");
            if (iCustomerCardExpirationDate >= 0 && !dr.IsDBNull(iCustomerCardExpirationDate))
                entity.CustomerCardExpirationDate = dr.GetDateTime(iCustomerCardExpirationDate);

            int iCustomerCardDays = dr.GetOrdinalIfExists("CustomerCardDays");
            if (iCustomerCardDays >= 0 && !dr.IsDBNull(iCustomerCardDays))
                entity.CustomerCardDays = dr.GetInt32(iCustomerCardDays);

            int iCarrierDescription = dr.GetOrdinalIfExists("CarrierDescription");
            if (iCarrierDescription >= 0 && !dr.IsDBNull(iCarrierDescription))
                entity.CarrierDescription = dr.GetString(iCarrierDescription);

            int iWebSite = dr.GetOrdinalIfExists("WebSite");
            if (iWebSite >= 0 && !dr.IsDBNull(iWebSite))
                entity.WebSite = dr.GetString(iWebSite);

            int iFaceBook = dr.GetOrdinalIfExists("FaceBook");
            if (iFaceBook >= 0 && !dr.IsDBNull(iFaceBook))
                entity.FaceBook = dr.GetString(iFaceBook);

            int iLinkedIn = dr.GetOrdinalIfExists("LinkedIn");
            if (iLinkedIn >= 0 && !dr.IsDBNull(iLinkedIn))
                entity.LinkedIn = dr.GetString(iLinkedIn);

            int iSkype = dr.GetOrdinalIfExists("Skype");
            if (iSkype >= 0 && !dr.IsDBNull(iSkype))
                entity.Skype = dr.GetString(iSkype);

            int iCashRegime = dr.GetOrdinalIfExists("CashRegime");
            if (iCashRegime >= 0 && !dr.IsDBNull(iCashRegime))
                entity.CashRegime = dr.GetInt32(iCashRegime);

            int iCustomerCard = dr.GetOrdinalIfExists("CustomerCard");
            if (iCustomerCard >= 0 && !dr.IsDBNull(iCustomerCard))
                entity.CustomerCard = dr.GetString(iCustomerCard);

            // KeyId "0" forces RegionId and, below, PriceLine to 0, as in the DataRow mapper.
            int iRegionId = dr.GetOrdinalIfExists("RegionId");
            if (iRegionId >= 0 && !dr.IsDBNull(iRegionId) && entity.KeyId != "0")
                entity.RegionId = dr.GetInt32(iRegionId);
            else
                entity.RegionId = 0;

            int iPriceLine = dr.GetOrdinalIfExists("PriceLine");
            if (iPriceLine >= 0 && !dr.IsDBNull(iPriceLine) && entity.KeyId != "0")
                entity.PriceLine = dr.GetInt32(iPriceLine);
            else
                entity.PriceLine = 0;

            int iIdentificationNumber = dr.GetOrdinalIfExists("IdentificationNumber");
            if (iIdentificationNumber >= 0 && !dr.IsDBNull(iIdentificationNumber))
                entity.IdentificationNumber = dr.GetString(iIdentificationNumber);

            int iSyncStamp = dr.GetOrdinalIfExists("SyncStamp");
            if (iSyncStamp >= 0 && !dr.IsDBNull(iSyncStamp))
                entity.SyncStamp = dr.GetDateTime(iSyncStamp);

            int iInactive = dr.GetOrdinalIfExists("Inactive");
            if (iInactive >= 0 && !dr.IsDBNull(iInactive))
                entity.Inactive = dr.GetBoolean(iInactive);

            int iGrouping = dr.GetOrdinalIfExists("Grouping");
            if (iGrouping >= 0 && !dr.IsDBNull(iGrouping))
                entity.Grouping = dr.GetString(iGrouping);

            // Empty text leaves the Guid property unset, and malformed text throws
            // FormatException.
            int iPictureId = dr.GetOrdinalIfExists("PictureId");
            if (iPictureId >= 0 && !dr.IsDBNull(iPictureId) && !string.IsNullOrEmpty(dr.GetString(iPictureId)))
                entity.PictureId = new Guid(dr.GetString(iPictureId));

            int iThumbId = dr.GetOrdinalIfExists("ThumbId");
            if (iThumbId >= 0 && !dr.IsDBNull(iThumbId) && !string.IsNullOrEmpty(dr.GetString(iThumbId)))
                entity.ThumbId = new Guid(dr.GetString(iThumbId));

            int iSchedulerResource = dr.GetOrdinalIfExists("SchedulerResource");
            if (iSchedulerResource >= 0 && !dr.IsDBNull(iSchedulerResource) && !string.IsNullOrEmpty(dr.GetString(iSchedulerResource)))
                entity.SchedulerResource = new Guid(dr.GetString(iSchedulerResource));

            int iDeliveryOccurrence = dr.GetOrdinalIfExists("DeliveryOccurrence");
            if (iDeliveryOccurrence >= 0 && !dr.IsDBNull(iDeliveryOccurrence))
                entity.DeliveryOccurrence = dr.GetString(iDeliveryOccurrence);

            int iBioGuid = dr.GetOrdinalIfExists("BioGuid");
            if (iBioGuid >= 0 && !dr.IsDBNull(iBioGuid))
                entity.BioGuid = dr.GetString(iBioGuid);

            int iSalesZoneId = dr.GetOrdinalIfExists("SalesZoneId");
            if (iSalesZoneId >= 0 && !dr.IsDBNull(iSalesZoneId))
                entity.SalesZoneId = dr.GetInt32(iSalesZoneId);

            int iEntityType = dr.GetOrdinalIfExists("EntityType");
            if (iEntityType >= 0 && !dr.IsDBNull(iEntityType))
                entity.EntityType = dr.GetInt32(iEntityType);

            int iBankAccount = dr.GetOrdinalIfExists("BankAccount");
            if (!dr.IsDBNull(iBankAccount))
                entity.BankAccount = dr.GetInt32(iBankAccount);

            int iDateOfSignature = dr.GetOrdinalIfExists("DateOfSignature");
            if (iDateOfSignature >= 0 && !dr.IsDBNull(iDateOfSignature))
                entity.DateOfSignature = dr.GetDateTime(iDateOfSignature);

            int iWarningMessage = dr.GetOrdinalIfExists("WarningMessage");
            if (iWarningMessage >= 0 && !dr.IsDBNull(iWarningMessage))
                entity.WarningMessage = dr.GetString(iWarningMessage);

            int iLimitDays = dr.GetOrdinalIfExists("LimitDays");
            if (iLimitDays >= 0 && !dr.IsDBNull(iLimitDays))
                entity.LimitDays = dr.GetInt32(iLimitDays);

            int iEntityGroupId = dr.GetOrdinalIfExists("EntityGroupId");
            if (iEntityGroupId >= 0 && !dr.IsDBNull(iEntityGroupId))
                entity.EntityGroupId = dr.GetInt32(iEntityGroupId);

            int iLimitCreditType = dr.GetOrdinalIfExists("LimitCreditType");
            if (iLimitCreditType >= 0 && !dr.IsDBNull(iLimitCreditType))
                entity.LimitCreditType = (CreditLimitTypes)dr.GetInt32(iLimitCreditType);

            int iWarehouseId = dr.GetOrdinalIfExists("WarehouseId");
            if (iWarehouseId >= 0 && !dr.IsDBNull(iWarehouseId))
                entity.WarehouseId = dr.GetInt32(iWarehouseId);

            int iApplyEcoTaxOnSale = dr.GetOrdinalIfExists("ApplyEcoTaxOnSale");
            if (iApplyEcoTaxOnSale >= 0 && !dr.IsDBNull(iApplyEcoTaxOnSale))
                entity.ApplyEcoTaxOnSale = dr.GetBoolean(iApplyEcoTaxOnSale);

            int iInsurance = dr.GetOrdinalIfExists("Insurance");
            if (iInsurance >= 0 && !dr.IsDBNull(iInsurance))
                entity.Insurance = dr.GetString(iInsurance);

            int iWebPassword = dr.GetOrdinalIfExists("WebPassword");
            if (iWebPassword >= 0 && !dr.IsDBNull(iWebPassword))
                entity.WebPassword = dr.GetString(iWebPassword);
            
            int iRelatedEntityKeyId = dr.GetOrdinalIfExists("RelatedEntityKeyId");
            if (iRelatedEntityKeyId >= 0 && !dr.IsDBNull(iRelatedEntityKeyId))
                entity.RelatedEntityKeyId = dr.GetString(iRelatedEntityKeyId);

            int iCreationDate = dr.GetOrdinalIfExists("CreationDate");
            if (iCreationDate >= 0 && !dr.IsDBNull(iCreationDate))
                entity.CreationDate = dr.GetDateTime(iCreationDate);

            int iEntityCommission = dr.GetOrdinalIfExists("EntityCommission");
            if (iEntityCommission >= 0 && !dr.IsDBNull(iEntityCommission))
                entity.Commission = dr.GetDecimal(iEntityCommission);

            int iEntityGuid = dr.GetOrdinalIfExists("EntityGuid");
            if (iEntityGuid >= 0 && !dr.IsDBNull(iEntityGuid) && !string.IsNullOrEmpty(dr.GetString(iEntityGuid)))
                entity.Guid = new Guid(dr.GetString(iEntityGuid));

            //Coerce multiple Entity Types
            if (dicEntityListTypes.ContainsKey(entity.KeyId))
            {
                entity.Types = dicEntityListTypes[entity.KeyId];
            }

            // If the reader had none of these columns, the entity still comes back, with every
            // property at its default.
            return entity;
        }
        #endregion

        /// <summary>
        /// Returns true only when a row with this KeyId exists and its KeyId is not empty. Any
        /// error is answered with false, so false means either absent or not checked.
        /// </summary>
        public bool CheckIfExists(string customerKeyId)
        {
            try
            {
                var dbParameters = new DbParameter[1];

                dbParameters[0] = _currentDb.CreateParameter("@p_keyid", customerKeyId);

                String sql = @"select KeyId FROM Entities where keyid = @p_keyid;";

                DataRow dr;

                dr = _currentDb.GetDataRow(sql, dbParameters);

                if (dr != null)
                {
                    if (!dr.IsNull("KeyId") && !String.IsNullOrEmpty(dr["KeyId"].ToString()))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Fill(Entity customer)
        {
        }

        /// <summary>
        /// Counts the rows that reference the KeyId in each document table in turn and returns true
        /// at the first non-zero count; MySQL adds the service order and intervention tables. Any
        /// error answers true, the same as finding documents.
        /// </summary>
        public bool HasDocumentsAssociatedCustomer(string keyId)
        {
            try
            {
                var queryDocs = new List<string>();

                var dbParameters = new DbParameter[1];
                dbParameters[0] = _currentDb.CreateParameter("@p_keyId", keyId);

                // Every query uses the same single-parameter array, which is passed to each
                // command in turn.
                queryDocs.Add("Select count(*) from DocumentsHeaders where EntityKeyId =@p_keyId;");
                queryDocs.Add("Select count(*) from docheadersmanual where EntityKeyId =@p_keyId;");
                queryDocs.Add("Select count(*) from docheadersCanceled where EntityKeyId =@p_keyId;");
                queryDocs.Add("Select count(*) from DocumentsHeaders where EntityKeyId =@p_keyId;");
                queryDocs.Add("Select count(*) from ReceiptsHeaders where EntityKeyId =@p_keyId;");

                // The extra tables depend on the engine named in the ini file.
                if (IniFile.DbType == (int)DataBaseType.MYSQL)
                {
                    queryDocs.Add("Select count(*) from ServiceOrder where EntityKeyId =@p_keyId;");
                    queryDocs.Add("Select count(*) from Intervention where EntityKeyId =@p_keyId;");
                }

                // The loop stops at the first table with a match, so later queries run only while
                // every earlier count is 0.
                for (int i = 0; i < queryDocs.Count; i++)
                {
                    // Convert.ToInt32 accepts the scalar whatever integer type count(*) comes back
                    // as, such as a long.
                    int docN = Convert.ToInt32(this._currentDb.ExecuteScalarCommand(queryDocs[i], dbParameters));

                    if (docN != 0)
                        return true;
                    Console.Write("");
                }

                return false;
            }
            catch
            {
                return true;
            }

        }

        /// <summary>
        /// Proposes the next KeyId: the largest numeric key plus one, or, when a customers prefix
        /// is set, the prefix followed by one more than the largest number found after that prefix.
        /// When the query yields nothing usable it falls back to the prefix followed by 1. Errors
        /// are logged and rethrown.
        /// </summary>
        public string GetNextFreeCustomerId()
        {
            try
            {
                DataRow dr = null;
                var dbParameters = new List<DbParameter>();

                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                {
                    // Without a prefix, keys 1, 7 and 12 give a MAX of 12, so the answer is "13".
                    // An empty table makes MAX NULL, and ifnull answers 1.
                    var sql = "Select cast(ifnull( Max(cast(KeyId as signed)) + 1,1) as char(25)) from Entities";

                    if (IniFile.CustomersPrefix.Trim() != "")
                    {
                        // With prefix C, keys C1 and C9 strip to 1 and 9, MAX is 9, and the result
                        // is "C10". When no key starts with the prefix, MAX is NULL, so the concat
                        // is NULL and the fallback below answers C1.
                        sql = @"
						select 
							concat(@p_prefix,max(ifnull(cast(replace(KeyId,@p_prefix,'') as signed),0)) + 1) as KeyId
							FROM Entities where KeyId like concat(@p_prefix,'%');
					";
                        // The trimmed prefix is passed as a parameter and used both in the LIKE
                        // filter and to strip itself from each key.
                        dbParameters.Add(_currentDb.CreateParameter("@p_prefix", IniFile.CustomersPrefix.Trim()));
                    }

                    dr = _currentDb.GetDataRow(sql, dbParameters.ToArray());
                }
                else
                {
                    if (IniFile.CustomersPrefix.Trim() != "")
                    {
                        dbParameters.Add(_currentDb.CreateParameter("@p_prefix", IniFile.CustomersPrefix.Trim()));
                        // This is the SQLite form of the same rule, using || for concatenation. A
                        // NULL MAX makes the whole expression NULL, and the fallback applies.
                        dr = _currentDb.GetDataRow("select @p_prefix || cast(max(ifnull(cast(replace(KeyId,@p_prefix,'') as INTEGER),0)) + 1 as varchar) FROM Entities where KeyId like @p_prefix || '%';", dbParameters.ToArray());
                    }
                    else
                    {
                        // Without a prefix on SQLite, the result is the MAX of the integer keys
                        // plus one, or 1 for an empty table.
                        dr = _currentDb.GetDataRow("Select cast(ifnull( Max(cast(KeyId as int)) + 1,1) as varchar) from Entities");
                    }
                }

                // A NULL first column, as in the prefix case with no matching keys, is treated
                // like no row.
                if (dr != null)
                {
                    if (!dr.IsNull(0))
                        return dr[0].ToString();
                }

                // The fallback uses the prefix as configured, so with no prefix the answer is "1".
                return IniFile.CustomersPrefix + "1";
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Moves every reference from the old customer KeyId to the new one, first across the
        /// document, accounting, CRM, address, contract, type, archive and RMA tables, then in the
        /// extra-field tables configured for Entity, all in one transaction. The Entities row
        /// itself is not touched here, so its KeyId has to be changed separately. Returns true on
        /// success. On failure everything is rolled back, and the error is logged and rethrown.
        /// </summary>
        public bool UpdateCustomersKeyId(string newCustomerKeyId, string oldCustomerKeyId)
        {
            try
            {
                var dbParameters = new DbParameter[2];
                // Started before the parameters are built, so everything in the try, including the
                // extra-table updates, belongs to this transaction.
                _currentDb.StartTransaction();

                dbParameters[0] = _currentDb.CreateParameter("@p_newCustomerKeyId", newCustomerKeyId);
                dbParameters[1] = _currentDb.CreateParameter("@p_oldCustomerKeyId", oldCustomerKeyId);

                // All statements go in one batch with the same two parameters. The digital archive
                // entry is renamed only when its type is RalnoRa.Entities.Entity, and its Caption
                // changes only when it equalled the old key, so a custom caption survives.
                String sql = @"UPDATE DocumentsHeaders SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE Documentsheadersextradata SET InvoiceEntity = @p_newCustomerKeyId where InvoiceEntity = @p_oldCustomerKeyId;
                                  UPDATE customerdirectdebit SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE DocHeadersCanceled SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE DocHeadersManual SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE DocumentsHeadersSub SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
							      UPDATE DocumentsBodys SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
								  UPDATE DocBodysCanceled SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
								  UPDATE DocBodysManual SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE DocumentsBodysSub SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
								  UPDATE ReceiptsHeaders SET EntityKeyId = @p_newCustomerKeyId where EntityKeyId = @p_oldCustomerKeyId;
							      UPDATE CheckingAccountCustomers SET CustomerKeyId = @p_newCustomerKeyId where CustomerKeyId = @p_oldCustomerKeyId;
								  UPDATE CRM_History SET CustomerKeyId = @p_newCustomerKeyId WHERE CustomerKeyId = @p_oldCustomerKeyId;
								  UPDATE CustomersContacts SET CustomerKeyId = @p_newCustomerKeyId WHERE CustomerKeyId = @p_oldCustomerKeyId;
                                  UPDATE businessaccountledger SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE entityaddresses SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE EntitiesTypes SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE customercovenantagreements SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE serviceorder SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE Intervention SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE EntityContract SET EntityKeyId = @p_newCustomerKeyId WHERE EntityKeyId = @p_oldCustomerKeyId;
                                  UPDATE digitalarchivedirectory SET Name=@p_newCustomerKeyId, Caption=if(Caption=@p_oldCustomerKeyId,@p_newCustomerKeyId,Caption) WHERE Name=@p_oldCustomerKeyId AND type='RalnoRa.Entities.Entity';
                                  UPDATE rma SET supplierKey = @p_newCustomerKeyId WHERE supplierKey = @p_oldCustomerKeyId;";

                _currentDb.ExecuteCommand(sql, dbParameters);



                //Update extra tables and fields
                ExtraTablesAndFieldsSettingsProvider provider = new ExtraTablesAndFieldsSettingsProvider(_currentDb);
                // Loads the extra-table settings registered under the Entity type name.
                var exts = provider.GetAll(typeof(Entity).Name, 2);

                foreach(ExtraTablesAndFieldsSettings ext in exts)
                {
                    // Each setting's Data is JSON describing an extra fields table, and that
                    // table's full name is what the update targets.
                    ExtraFieldsTable table = JsonConvert.DeserializeObject<ExtraFieldsTable>(ext.Data);
                    string extTableName = table.GetFullTableName();

                    //Get KeyId propertyName...
                    var keyIdAttrs = typeof(Entity).GetCustomAttributes(typeof(UniqueKeyId), true).Cast<UniqueKeyId>().Select(x => x);
                    // The UniqueKeyId attribute on Entity lists the properties that make up its
                    // key. Only the first attribute found is used.
                    if(keyIdAttrs != null && keyIdAttrs.Count() > 0)
                    {
                        foreach(string prop in keyIdAttrs.ElementAt(0).KeyProperties)
                        {
                            // The extra table's column for a key property is named after the type
                            // and the property, so KeyId maps to a column called Entity_KeyId.
                            string toTable = typeof(Entity).Name + "_" + prop;

                            // Table and column names cannot be bound as parameters, so they are
                            // formatted into the text. The key values still go in as parameters.
                            string sqlUpdate = "UPDATE {0} SET {1} = @p_newCustomerKeyId WHERE {1} = @p_oldCustomerKeyId;";

                            if (!String.IsNullOrEmpty(extTableName) && !String.IsNullOrEmpty(toTable))
                            {
                                _currentDb.ExecuteCommand(String.Format(sqlUpdate, extTableName, toTable), dbParameters);
                            }
                        }
                    }
                }

                // Commits the batch and the extra-table updates together.
                _currentDb.CommitTransaction();
                


                return true;
            }
            catch (Exception ex)
            {
                // Undoes every update above, so no table is left pointing at the new key while
                // others still hold the old one.
                _currentDb.RollbackTransaction();

                Log.Write(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Delegates to CheckingAccountCustomerProvider on the same connection; no query runs in
        /// this class.
        /// </summary>
        public decimal GetCustomerBalance(string customerKeyId)
        {
            var checkingAccounProvider = new CheckingAccountCustomerProvider(_currentDb);
            return checkingAccounProvider.GetCustomerBalance(customerKeyId);
        }

        /// <summary>
        /// Returns customers whose KeyId falls between the two bounds, either from the in-memory
        /// GlobalVars list or, with buffer false, from the database. The two paths compare keys
        /// differently, and the database path does not check IsCustomer.
        /// </summary>
        public List<Entity> GetCustomersBetween(string firstKeyId, string lastKeyId, bool buffer = true)
        {
            var sList = new List<Entity>();

            // The buffered path reads GlobalVars.GlobalListEntity as it stands, so it sees only
            // what was loaded there, and it never touches the database.
            if (buffer)
            {
                for (int i = 0; i < GlobalVars.GlobalListEntity.Count; i++)
                {
                    Entity c = GlobalVars.GlobalListEntity[i];

                    // Keys are compared as strings, not numbers. With bounds 1 and 5, key 10 is
                    // included because "10" sorts after "1" and before "5", while key 6 is left
                    // out.
                    if (c.IsCustomer && c.KeyId.CompareTo(firstKeyId) >= 0 && c.KeyId.CompareTo(lastKeyId) <= 0)
                    {
                        sList.Add(c);
                    }
                }

                return sList;
            }
            else
            {
                Entity customer;
                var dbParameters = new List<DbParameter>();

                // This column list is shorter than the one in Get. Phone3, Phone4 and later
                // columns such as BankAccount, WarehouseId and the extra customer fields are not
                // selected, so those properties keep their defaults here, and no type list is
                // attached.
                var sqlGetCustomers = @"Select 
                    Id, KeyId, Name, BusinessName, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp
                    , Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, Insurance, WebPassword, RelatedEntityKeyId, CreationDate, EntityCommission, EntityGuid 
                    FROM Entities ";

                // The range applies only when both bounds are given; if either is empty, every
                // entity is returned. Keys are compared as unsigned numbers here, so bounds 1 and
                // 5 include 2 but not 10, unlike the buffered path.
                if (!string.IsNullOrEmpty(firstKeyId) && !string.IsNullOrEmpty(lastKeyId))
                {
                    sqlGetCustomers += " WHERE " +
                        "      CAST(KeyId AS UNSIGNED) >= CAST(@p_firstKeyId AS UNSIGNED) " +
                        "     AND " +
                        "     CAST(KeyId AS UNSIGNED) <= CAST(@p_lastKeyId AS UNSIGNED) ";
                    dbParameters.Add(_currentDb.CreateParameter("@p_firstKeyId", firstKeyId));
                    dbParameters.Add(_currentDb.CreateParameter("@p_lastKeyId", lastKeyId));
                }

                sqlGetCustomers += "    ORDER BY Id;";

                try
                {
                    DataTable dtC = _currentDb.GetDataTable(sqlGetCustomers, dbParameters.ToArray());

                    // A null table gives a null result rather than an empty list, while an empty
                    // table gives an empty list.
                    if (dtC != null)
                    {
                        for (int row = 0; row < dtC.Rows.Count; row++)
                        {
                            #region Carrega todos os campos

                            var dr = dtC.Rows[row];
                            customer = new Entity();

                            // Id is converted without a NULL check, unlike every other column in
                            // this loop.
                            customer.Id = Convert.ToInt32(dr["Id"].ToString());

                            if (!dr.IsNull("KeyId"))
                                customer.KeyId = dr["KeyId"].ToString();

                            if (!dr.IsNull("Name"))
                                customer.Name = dr["Name"].ToString();

                            if (!dr.IsNull("BusinessName"))
                                customer.BusinessName = dr["BusinessName"].ToString();

                            if (!dr.IsNull("Address"))
                                customer.Address = dr["Address"].ToString();

                            if (!dr.IsNull("PostalCode"))
                                customer.PostalCode = dr["PostalCode"].ToString();

                            if (!dr.IsNull("City"))
                                customer.City = dr["City"].ToString();

                            if (!dr.IsNull("State"))
                                customer.State = dr["State"].ToString();

                            if (!dr.IsNull("Country"))
                                customer.Country = dr["Country"].ToString();

                            if (!dr.IsNull("Vat"))
                                customer.Vat = dr["Vat"].ToString();

                            if (!dr.IsNull("BankName"))
                                customer.BankName = dr["BankName"].ToString();

                            if (!dr.IsNull("BankIdentifierCode"))
                                customer.BankIdentifierCode = dr["BankIdentifierCode"].ToString();

                            if (!dr.IsNull("BankIBAN"))
                                customer.BankIBAN = dr["BankIBAN"].ToString();

                            if (!dr.IsNull("BankCardNumber"))
                                customer.BankCardNumber = dr["BankCardNumber"].ToString();

                            if (!dr.IsNull("Phone1"))
                                customer.Phone1 = dr["Phone1"].ToString();

                            if (!dr.IsNull("Phone2"))
                                customer.Phone2 = dr["Phone2"].ToString();

                            if (!dr.IsNull("MobilePhone1"))
                                customer.MobilePhone1 = dr["MobilePhone1"].ToString();

                            if (!dr.IsNull("MobilePhone2"))
                                customer.MobilePhone2 = dr["MobilePhone2"].ToString();

                            if (!dr.IsNull("Fax1"))
                                customer.Fax1 = dr["Fax1"].ToString();

                            if (!dr.IsNull("Fax2"))
                                customer.Fax2 = dr["Fax2"].ToString();

                            if (!dr.IsNull("Email1"))
                                customer.Email1 = dr["Email1"].ToString();

                            if (!dr.IsNull("Email2"))
                                customer.Email2 = dr["Email2"].ToString();

                            if (!dr.IsNull("ContactName"))
                                customer.ContactName = dr["ContactName"].ToString();

                            if (!dr.IsNull("ContactPhone"))
                                customer.ContactPhone = dr["ContactPhone"].ToString();

                            if (!dr.IsNull("ContactEmail"))
                                customer.ContactEmail = dr["ContactEmail"].ToString();

                            if (!dr.IsNull("Obs"))
                                customer.Obs = dr["Obs"].ToString();

                            if (!dr.IsNull("DefaultRetailPrice"))
                                customer.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());

                            if (!dr.IsNull("DefaultPaymentType"))
                                customer.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());

                            if (!dr.IsNull("LimitCredit"))
                                customer.LimitCredit = dr["LimitCredit"].ToString().StringToDecimal();

                            if (!dr.IsNull("LastPurchase"))
                                customer.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());

                            if (!dr.IsNull("Balance"))
                                customer.Balance = dr["Balance"].ToString().StringToDecimal();

                            if (!dr.IsNull("Discount"))
                                customer.Discount = dr["Discount"].ToString().StringToDecimal();

                            if (!dr.IsNull("DateOfBirth"))
                                customer.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());

                            if (!dr.IsNull("Password"))
                                customer.Password = dr["Password"].ToString();

                            if (!dr.IsNull("Latitude"))
                                customer.Latitude = dr["Latitude"].ToString();

                            if (!dr.IsNull("Longitude"))
                                customer.Longitude = dr["Longitude"].ToString();

                            if (!dr.IsNull("AlertCredit"))
                                customer.AlertCredit = dr["AlertCredit"].ToString().StringToDecimal();

                            if (!dr.IsNull("DeliveryTaxItemId"))
                                customer.DeliveryTaxItemId = Convert.ToInt32(dr["DeliveryTaxItemId"].ToString());

                            if (!dr.IsNull("HoldingTax"))
                                customer.HoldingTax = DbUtil.GetBoolean(_currentDb.DbType, dr["HoldingTax"]);

                            if (!dr.IsNull("HoldingTaxAmount"))
                                customer.HoldingTaxAmount = dr["HoldingTaxAmount"].ToString().StringToDecimal();

                            if (!dr.IsNull("HoldingTaxType"))
                                customer.HoldingTaxType = Convert.ToInt32(dr["HoldingTaxType"].ToString());

                            if (!dr.IsNull("PicturePath"))
                                customer.PicturePath = dr["PicturePath"].ToString();

                            if (!dr.IsNull("AlertMessage"))
                                customer.AlertMessage = DbUtil.GetBoolean(_currentDb.DbType, dr["AlertMessage"]);

                            if (!dr.IsNull("ForbiddenDocuments"))
                                customer.ForbiddenDocuments = DbUtil.GetBoolean(_currentDb.DbType, dr["ForbiddenDocuments"]);

                            if (!dr.IsNull("DefaultPaymentMode"))
                                customer.DefaultPaymentMode = Convert.ToInt32(dr["DefaultPaymentMode"].ToString());

                            if (!dr.IsNull("SalesMan"))
                                customer.SalesMan = Convert.ToInt32(dr["SalesMan"].ToString());

                            // Gender is read per engine, as in GetFromDataRow.
                            if (!dr.IsNull("Gender"))
                            {
                                if (_currentDb.DbType == (int)DataBaseType.MYSQL)
                                    customer.Gender = Convert.ToBoolean(dr["Gender"].ToString());
                                else
                                    customer.Gender = (dr["Gender"].ToString() == "0") ? false : true;

                            }

                            if (!dr.IsNull("CustomerCardNumber"))
                                customer.CustomerCardNumber = Convert.ToInt32(dr["CustomerCardNumber"].ToString());

                            if (!dr.IsNull("CustomerCardExpirationDate"))
                                customer.CustomerCardExpirationDate = Convert.ToDateTime(dr["CustomerCardExpirationDate"].ToString());

                            if (!dr.IsNull("CustomerCardDays"))
                                customer.CustomerCardDays = Convert.ToInt32(dr["CustomerCardDays"].ToString());

                            if (!dr.IsNull("CarrierDescription"))
                                customer.CarrierDescription = dr["CarrierDescription"].ToString();

                            if (!dr.IsNull("WebSite"))
                                customer.WebSite = dr["WebSite"].ToString();

                            if (!dr.IsNull("FaceBook"))
                                customer.FaceBook = dr["FaceBook"].ToString();

                            if (!dr.IsNull("LinkedIn"))
                                customer.LinkedIn = dr["LinkedIn"].ToString();

                            if (!dr.IsNull("Skype"))
                                customer.Skype = dr["Skype"].ToString();

                            if (!dr.IsNull("CashRegime"))
                                customer.CashRegime = Convert.ToInt32(dr["CashRegime"].ToString());

                            if (!dr.IsNull("CustomerCard"))
                                customer.CustomerCard = dr["CustomerCard"].ToString();

                            // Unlike the other mappers, this path takes RegionId and PriceLine as
                            // stored even for KeyId "0".
                            if (!dr.IsNull("RegionId"))
                                customer.RegionId = Convert.ToInt32(dr["RegionId"].ToString());

                            if (!dr.IsNull("PriceLine"))
                                customer.PriceLine = Convert.ToInt32(dr["PriceLine"].ToString());

                            if (!dr.IsNull("IdentificationNumber"))
                                customer.IdentificationNumber = dr["IdentificationNumber"].ToString();

                            if (!dr.IsNull("SyncStamp"))
                                customer.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

                            if (!dr.IsNull("Inactive"))
                                customer.Inactive = DbUtil.GetBoolean(_currentDb.DbType, dr["Inactive"]);

                            if (!dr.IsNull("Grouping"))
                                customer.Grouping = dr["Grouping"].ToString();

                            if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
                                customer.PictureId = new Guid(dr["PictureId"].ToString());

                            if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
                                customer.ThumbId = new Guid(dr["ThumbId"].ToString());

                            if (!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString()))
                                customer.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());
                            
                            if (!dr.IsNull("DeliveryOccurrence"))
                                customer.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString();

                            if (!dr.IsNull("BioGuid"))
                                customer.BioGuid = dr["BioGuid"].ToString();

                            if (!dr.IsNull("SalesZoneId"))
                                customer.SalesZoneId = Convert.ToInt32(dr["SalesZoneId"].ToString());

                            if (!dr.IsNull("EntityType"))
                                customer.EntityType = Convert.ToInt32(dr["EntityType"].ToString());

                            if (!dr.IsNull("Insurance"))
                                customer.Insurance = dr["Insurance"].ToString();

                            if (!dr.IsNull("WebPassword"))
                                customer.WebPassword = dr["WebPassword"].ToString();

                            if (!dr.IsNull("RelatedEntityKeyId"))
                                customer.RelatedEntityKeyId = dr["RelatedEntityKeyId"].ToString();

                            if (!dr.IsNull("CreationDate"))
                                customer.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
                            
                            if (!dr.IsNull("EntityCommission"))
                                customer.Commission = dr["EntityCommission"].ToString().StringToDecimal();

                            // Here whitespace-only text also counts as no Guid, while the other
                            // mappers skip only empty text.
                            if (!dr.IsNull("EntityGuid") && !string.IsNullOrWhiteSpace(dr["EntityGuid"].ToString()))
                                customer.Guid = new Guid(dr["EntityGuid"].ToString());

                            #endregion

                            sList.Add(customer);
                        }
                        return sList;
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    // Rethrown without logging, unlike the other methods in this class.
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Ages one entity's current-account entries against today's date. The result is an
        /// unexpired amount, four overdue buckets and the signed total, computed with MySQL or
        /// SQLite date arithmetic. Returns null when the query gives no row, and logs and rethrows
        /// errors.
        /// </summary>
        public EntityBalance GetEntityBalance(string keyId)
        {
            // Starts as an empty balance for the key and is replaced below when the query returns
            // a row.
            var result = new EntityBalance(keyId);

	        var dbParameters = new DbParameter[2];

            // Days overdue is today minus ExpirationDate. Below 0 goes to Period0, 0 to 30 to
            // Period1, over 30 up to 60 to Period2, over 60 up to 90 to Period3, and above 90 to
            // Period4. C entries add and D entries subtract. Buckets use the due value of the
            // matching document header, or 0 when none matches, while Total sums the full
            // current-account amounts. So a D entry 45 days overdue with 100 due puts -100 in
            // Period2.
            String sql =
                @"SELECT 
                                            round((Period1 + Period2 + Period3 + Period4),
                                                    2) as Expired,
                                            Period0 as Unexpired,
                                            Period1,
                                            Period2,
                                            Period3,
                                            Period4,
                                            Total
                                        FROM
                                            (SELECT 
                                                EntityKeyId,
                                                    EntityDescription,
                                                    cust.Vat AS EntityVat,
                                                    cust.SalesMan AS EntitySalesMan,
                                                    SUM(CASE
                                                        WHEN
                                                            Type = 'C'
                                                                AND DATEDIFF(@p_date, ExpirationDate) < 0
                                                        THEN
                                                            round(View1.Total, 2)
                                                        WHEN
                                                            Type = 'D'
                                                                AND DATEDIFF(@p_date, ExpirationDate) < 0
                                                        THEN
                                                            round(View1.Total * (- 1), 2)
                                                        ELSE 0.000000
                                                    END) AS Period0,
                                                    SUM(CASE
                                                        WHEN
                                                            Type = 'C'
                                                                AND DATEDIFF(@p_date, ExpirationDate) >= 0
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 30
                                                        THEN
                                                            round(View1.Total, 2)
                                                        WHEN
                                                            Type = 'D'
                                                                AND DATEDIFF(@p_date, ExpirationDate) >= 0
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 30
                                                        THEN
                                                            round(View1.Total * (- 1), 2)
                                                        ELSE 0.000000
                                                    END) AS Period1,
                                                    SUM(CASE
                                                        WHEN
                                                            Type = 'C'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 30
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 60
                                                        THEN
                                                            round(View1.Total, 2)
                                                        WHEN
                                                            Type = 'D'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 30
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 60
                                                        THEN
                                                            round(View1.Total * (- 1), 2)
                                                        ELSE 0.000000
                                                    END) AS Period2,
                                                    SUM(CASE
                                                        WHEN
                                                            Type = 'C'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 60
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 90
                                                        THEN
                                                            round(View1.Total, 2)
                                                        WHEN
                                                            Type = 'D'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 60
                                                                AND DATEDIFF(@p_date, ExpirationDate) <= 90
                                                        THEN
                                                            round(View1.Total * (- 1), 2)
                                                        ELSE 0.000000
                                                    END) AS Period3,
                                                    SUM(CASE
                                                        WHEN
                                                            Type = 'C'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 90
                                                        THEN
                                                            round(View1.Total, 2)
                                                        WHEN
                                                            Type = 'D'
                                                                AND DATEDIFF(@p_date, ExpirationDate) > 90
                                                        THEN
                                                            round(View1.Total * (- 1), 2)
                                                        ELSE 0.00
                                                    END) AS Period4,
                                                    SUM(CASE
                                                        WHEN Type = 'C' THEN round((View1.caTotal), 2)
                                                        WHEN Type = 'D' THEN round((View1.caTotal * (- 1)), 2)
                                                        ELSE 0.00
                                                    END) AS Total
                                            FROM
                                                (SELECT 
                                                CustomerKeyId as EntityKeyId,
                                                    CustomerName as EntityDescription,
                                                    case
                                                        when dh.id is not null then dh.duevalue
                                                        else 0.000000
                                                    end as Total,
                                                    ca.Total as caTotal,
                                                    ca.DocumentTypeId,
                                                    RegisterDate,
                                                    ExpirationDate,
                                                    Type
                                            FROM
                                                checkingaccountcustomers as ca
                                            LEFT JOIN xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid
                                            LEFT JOIN documentsheaders as dh ON ca.docnumber = dh.number
                                                AND ca.documenttypeid = dh.documenttypeid
                                                AND ca.serieid = dh.serieid
                                                AND ca.Description = xdt.Description) AS View1
                                            LEFT JOIN Entities as cust ON cust.KeyId = View1.EntityKeyId
                                            WHERE
                                                (EntityKeyId = @p_KeyId)) as View1; ";

            // The SQLite text is the same query, with JULIANDAY differences in place of DATEDIFF.
            // A fractional difference such as 30.5 falls into Period2 because it is above 30.
            if (IniFile.DbType == (int)DataBaseType.SQLITE)
            {
                sql =
                @"
					SELECT 
						round((Period1 + Period2 + Period3 + Period4),
								2) as Expired,
						Period0 as Unexpired,
						Period1,
						Period2,
						Period3,
						Period4,
						Total
					FROM
						(SELECT 
							EntityKeyId,
								EntityDescription,
								cust.Vat AS EntityVat,
								cust.SalesMan AS EntitySalesMan,
								SUM(CASE
									WHEN
										Type = 'C'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) < 0
									THEN
                                        round(View1.Total, 2)										
									WHEN
										Type = 'D'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) < 0
									THEN
										round((View1.Total * (- 1)), 2)
									ELSE 0.000000
								END) AS Period0,
								SUM(CASE
									WHEN
										Type = 'C'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) >= 0
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 30
									THEN										
                                        round(View1.Total, 2)
									WHEN
										Type = 'D'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) >= 0
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 30
									THEN
										round((View1.Total * (- 1)), 2)
									ELSE 0.000000
								END) AS Period1,
								SUM(CASE
									WHEN
										Type = 'C'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 30
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 60
									THEN
                                        round(View1.Total, 2)										
									WHEN
										Type = 'D'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 30
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 60
									THEN
										round((View1.Total * (- 1)), 2)
									ELSE 0.000000
								END) AS Period2,
								SUM(CASE
									WHEN
										Type = 'C'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 60
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 90
									THEN
                                        round(View1.Total, 2)										
									WHEN
										Type = 'D'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 60
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) <= 90
									THEN
										round((View1.Total * (- 1)), 2)
									ELSE 0.000000
								END) AS Period3,
								SUM(CASE
									WHEN
										Type = 'C'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 90
									THEN
										round(View1.Total, 2)
									WHEN
										Type = 'D'
											AND (JULIANDAY(@p_date) - JULIANDAY(ExpirationDate)) > 90
									THEN
                                        round((View1.Total * (- 1)), 2)										
									ELSE 0.00
								END) AS Period4,
								SUM(CASE
									WHEN Type = 'C' THEN round((View1.caTotal), 2)
									WHEN Type = 'D' THEN round((View1.caTotal * (- 1)), 2)
									ELSE 0.00
								END) AS Total
						FROM
							(SELECT 
							CustomerKeyId as EntityKeyId,
								CustomerName as EntityDescription,
								case
									when dh.id is not null then dh.duevalue
									else 0.000000
								end as Total,
								ca.Total as caTotal,
								ca.DocumentTypeId,
								RegisterDate,
								ExpirationDate,
								Type
						FROM
							checkingaccountcustomers as ca
						LEFT JOIN xconfigdocumentstypes as xdt ON xdt.id = ca.documenttypeid
						LEFT JOIN documentsheaders as dh ON ca.docnumber = dh.number
							AND ca.documenttypeid = dh.documenttypeid
							AND ca.serieid = dh.serieid
							AND ca.Description = xdt.Description) AS View1
						LEFT JOIN Entities as cust ON cust.KeyId = View1.EntityKeyId
						WHERE
							(EntityKeyId = @p_KeyId)) as View1; 
					";
            }

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_KeyId", keyId);
	            // Today's date at midnight is the reference day for every bucket, so an entry
	            // expiring today has a difference of 0 and lands in Period1.
	            dbParameters[1] = _currentDb.CreateParameter("@p_date", DateTime.Now.Date);

                DataRow dr;
                // The query aggregates without GROUP BY, so it yields one row even when the entity
                // has no entries. The SUMs are then NULL, and the IsNull checks leave those fields
                // at their EntityBalance defaults.
                dr = _currentDb.GetDataRow(sql, dbParameters);

                if (dr != null)
                {
                    result = new EntityBalance(keyId);

                    // Total, the signed sum of the whole current-account amounts, becomes Balance.
                    if (!dr.IsNull("Total"))
                        result.Balance = Convert.ToDecimal(dr["Total"].ToString());

                    if (!dr.IsNull("Unexpired"))
                        result.Unexpired = Convert.ToDecimal(dr["Unexpired"].ToString());

                    if (!dr.IsNull("Period1"))
                        result.Period1 = Convert.ToDecimal(dr["Period1"].ToString());

                    if (!dr.IsNull("Period2"))
                        result.Period2 = Convert.ToDecimal(dr["Period2"].ToString());

                    if (!dr.IsNull("Period3"))
                        result.Period3 = Convert.ToDecimal(dr["Period3"].ToString());

                    if (!dr.IsNull("Period4"))
                        result.Period4 = Convert.ToDecimal(dr["Period4"].ToString());
                    
                    return result;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Lists the entity's open documents, meaning those with a non-zero due value and a
        /// CheckingAccountFlow other than 0, together with signed document and due values. There is
        /// no try/catch here, so errors reach the caller unlogged.
        /// </summary>
        public List<PendingDocumentInfo> GetPendingDocuments(string keyId)
        {
            var results = new List<PendingDocumentInfo>();

            // CheckingAccountFlow 1 keeps the amounts positive and 2 negates them; any other
            // non-zero flow yields 0. So a document of 50 with 20 still due and flow 2 gives a
            // DocumentValue of -50 and a DueValue of -20.
            string sql = @"SELECT 
                            DocumentTypeId, 
                            SerieId, 
                            Number, 
                            DATE(CloseDate) as DocumentDate, 
                            DATE(DueDate) as DocumentDueDate, 
                            ROUND(
                                CASE 
                                    WHEN CheckingAccountFlow = 1 THEN Round(Total, 2) 
                                    WHEN CheckingAccountFlow = 2 THEN (Round(Total, 2) * - 1) 
                                    ELSE 0.000000 
                                END, 
                            2) as DocumentValue, 
                            ROUND(
                                CASE 
                                    WHEN CheckingAccountFlow = 1 THEN Round(DueValue, 2) 
                                    WHEN CheckingAccountFlow = 2 THEN (Round(DueValue, 2) * - 1) 
                                    ELSE 0.000000 
                                END,
                            2) as DueValue
                        FROM 
                            DocumentsHeaders 
                        WHERE EntityKeyId=@p_keyid AND ABS(DueValue) <> 0 AND CheckingAccountFlow <> 0;";

            var dbParameters = new DbParameter[1];
            // This runs on the database this provider was built with.
            dbParameters[0] = _currentDb.CreateParameter("@p_keyId", keyId);

            DataTable dt = _currentDb.GetDataTable(sql, dbParameters);
            // A null table or a table with no rows gives an empty list.
            if (dt != null && dt.Rows.Count > 0)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    PendingDocumentInfo result = new PendingDocumentInfo();
                    var row = dt.Rows[i];

                    // Columns are read by position, so the SELECT order above must stay as it is:
                    // type, series and number, then the two dates and the two values.
                    result.DocId = new DocumentIdentifier(
                        row.Field<Int32>(0),
                        row.Field<Int32>(1),
                        row.Field<Int32>(2)
                        );

                    // DATE() values are read as DateTime and the rounded amounts as decimal. The
                    // provider must hand back those types, or Field throws InvalidCastException.
                    result.CreateDate = row.Field<DateTime>(3);
                    result.DueDate = row.Field<DateTime>(4);
                    result.DocumentValue = row.Field<decimal>(5);
                    result.DueValue = row.Field<decimal>(6);

                    results.Add(result);
                }
            }

            return results;
        }

        /// <summary>
        /// Writes the entity's in-memory Balance to its row. Because Update leaves Balance out,
        /// this is the path that changes it.
        /// </summary>
        public void UpdateEntityBalance(Entity entity)
        {
            UpdateEntityBalance(entity.KeyId, entity.Balance);
        }

        /// <summary>
        /// Sets the balance column for every row with this KeyId. A KeyId that matches nothing
        /// changes nothing and raises no error.
        /// </summary>
        public void UpdateEntityBalance(string entityKeyId, decimal totalBalance)
        {
            var dbParameters = new DbParameter[2];

            dbParameters[0] = _currentDb.CreateParameter("@p_keyid", entityKeyId);
            dbParameters[1] = _currentDb.CreateParameter("@p_totalBalance", totalBalance);

            try
            {
                _currentDb.ExecuteCommand("update entities set balance = @p_totalBalance where keyid = @p_keyid;", dbParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes the entity's LastPurchase to its row.
        /// </summary>
        public void UpdateEntityLastPurchase(Entity entity)
        {
            UpdateEntityLastPurchase(entity.KeyId, entity.LastPurchase);
        }

        /// <summary>
        /// Sets LastPurchase only for rows with this KeyId. The other columns, SyncStamp included,
        /// are not changed.
        /// </summary>
        public void UpdateEntityLastPurchase(string entityKeyId, DateTime lastPurchase)
        {
            var dbParameters = new DbParameter[2];

            dbParameters[0] = _currentDb.CreateParameter("@p_keyid", entityKeyId);
            dbParameters[1] = _currentDb.CreateParameter("@p_lastPurchase", lastPurchase);

            try
            {
                _currentDb.ExecuteCommand("update entities set LastPurchase = @p_lastPurchase where keyid = @p_keyid;", dbParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Re-points every entity whose RelatedEntityKeyId equals the old key to the new key. It
        /// returns true once the statement has run, whatever the number of rows changed.
        /// </summary>
        public bool UpdateRelatedEntityKeyId(string newKeyId, string oldKeyId)
        {
            var dbParameters = new DbParameter[2];

            string sql = @"UPDATE entities
                           SET RelatedEntityKeyId = @p_newKeyId
                           WHERE RelatedEntityKeyId = @p_oldKeyId;";
            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_newKeyId", newKeyId);
                dbParameters[1] = _currentDb.CreateParameter("@p_oldKeyId", oldKeyId);

                _currentDb.ExecuteCommand(sql, dbParameters);

                return true;                
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Writes only Latitude and Longitude, matching the row by Id, for any object that exposes
        /// the IEntityGeoLocalize members. SyncStamp is left as it was.
        /// </summary>
        public void UpdateGeoCoordinates(IEntityGeoLocalize customer)
        {
            var dbParameters = new DbParameter[3];

            DateTime now = DateTime.Now;

            String sql = @"Update Entities
                    Set
                        Latitude = @p_latitude, Longitude = @p_longitude
                    Where
                        Id = @p_id ;";

            try
            {
                dbParameters[0] = _currentDb.CreateParameter("@p_id", customer.Id);
                dbParameters[1] = _currentDb.CreateParameter("@p_latitude", customer.Latitude);
                dbParameters[2] = _currentDb.CreateParameter("@p_longitude", customer.Longitude);

                int result = _currentDb.ExecuteCommand(sql, dbParameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion
    }
}
