/*
 * Inserts one customer entity into the Entities table of the SQLite store and then records its
 * type links. CustomerInsert gives the entity a new Guid when it has none, builds a parameterized
 * insert whose named placeholders are filled from the entity's properties, and passes the
 * statement and parameters to ExecuteCommand. After the insert it makes sure the entity carries at
 * least one type entry. When ExecuteCommand returns 1, it hands the entity's KeyId and types to
 * SaveEntitiesTypes. A failure in either call is logged and then thrown again to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;



namespace RalnoRa.Data
{
    public partial class SqliteDA
    {

        /// <summary>
        /// Returns whatever ExecuteCommand returns for the insert. The entity is changed in place
        /// (Guid and Types), so the caller's object shows what was written. A null customer fails
        /// with a NullReferenceException at the Guid check, which sits outside the try block, so
        /// that failure is not logged.
        /// </summary>
        public int CustomerInsert(Entity customer)
        {
            #region set blobId for new entity
            // Guid.Empty marks an entity that was never given an identity. The new value is
            // written back onto the caller's object before the insert runs, so it stays set even
            // if the insert then fails, and it is the value stored in the EntityGuid column.
            if (customer.Guid == Guid.Empty)
                customer.Guid = Guid.NewGuid();
            #endregion

            #region
            // Columns and placeholders pair up by position in these two lists, for example KeyId
            // with @p_keyId and State with @p_state. A new column therefore needs its placeholder
            // at the same place in the values list and a parameter of that name in dbParams below.
            string SQL = "insert into Entities("
                  + "    KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode"
                  + "    , BankIBAN, BankCardNumber"
                  + "    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail"
                  + "    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, Latitude, Longitude, AlertCredit"
                  + "    , DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath, AlertMessage, ForbiddenDocuments, DefaultPaymentMode"
                  + "    , SyncStamp, SalesMan"
                  + "    , Gender, CustomerCardNumber, CustomerCardExpirationDate, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, Inactive, Grouping, PictureId, ThumbId, SchedulerResource"
                  + "     , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid "
                  + ")values( "
                  + "    @p_keyId, @p_name, @p_address, @p_postalCode, @p_city, @p_state, @p_country, @p_vat, @p_bankName, @p_bankIdentifierCode"
                  + "    , @p_bankIBAN, @p_bankCardNumber, @p_phone1, @p_phone2, @p_phone3, @p_phone4, @p_mobilePhone1, @p_mobilePhone2, @p_fax1, @p_fax2"
                  + "    , @p_email1, @p_email2, @p_contactName, @p_contactPhone, @p_contactEmail, @p_obs, @p_defaultRetailPrice"
                  + "    , @p_defaultPaymentType, @p_limitCredit, @p_lastPurchase, @p_balance, @p_discount, @p_dateOfBirth, @p_password, @p_latitude, @p_longitude, @p_alertCredit"
                  + "    , @p_deliveryTaxItemId, @p_holdingTax, @p_holdingTaxAmount, @p_holdingTaxType, @p_picturePath, @p_alertMessage, @p_forbiddenDocuments, @p_defaultPaymentMode"
                  + "    , @p_syncStamp, @p_salesMan"
                  + "    , @p_gender, @p_customerCardNumber, @p_customerCardExpirationDate, @p_customerCardDays, @p_carrierDescription, @p_webSite, @p_faceBook, @p_linkedIn, @p_skype, @p_cashRegime, @p_customerCard, @p_regionId, @p_priceLine, @p_identificationNumber, @p_inactive, @p_grouping, @p_pictureId, @p_thumbid, @p_schedulerResource"
                  + "    , @p_deliveryOccurrence, @p_bioGuid, @p_salesZoneId, @p_entityType, @p_bankAccount, @p_insurance, @p_entityGuid "
                  + ");"
                  ;
            #endregion
            #region parameters
            // The array length has to match the slots filled below, 0 through 73, because a slot
            // never assigned would stay null. The slots do not follow the column order: @p_country
            // is at index 6 before @p_state at 7, and @p_phone3 is at 27 while @p_phone4 is at 68.
            // The statement refers to each value by its placeholder name, not by its index here.
            SqliteParameter[] dbParams = new SqliteParameter[74];
            dbParams[0] = new SqliteParameter("@p_id", DbType.Int32);
            dbParams[1] = new SqliteParameter("@p_keyId", DbType.String);
            dbParams[1].Value = customer.KeyId;
            // Size sets the declared length on the parameter. Across this method it ranges from 2
            // for Country to 4000 for Obs, and many string parameters further down set no Size at
            // all.
            dbParams[1].Size = 25;
            dbParams[2] = new SqliteParameter("@p_name", DbType.String);
            dbParams[2].Value = customer.Name;
            dbParams[2].Size = 40;
            dbParams[3] = new SqliteParameter("@p_address", DbType.String);
            dbParams[3].Value = customer.Address;
            dbParams[3].Size = 200;
            dbParams[4] = new SqliteParameter("@p_postalCode", DbType.String);
            dbParams[4].Value = customer.PostalCode;
            dbParams[4].Size = 20;
            dbParams[5] = new SqliteParameter("@p_city", DbType.String);
            dbParams[5].Value = customer.City;
            dbParams[5].Size = 20;
            dbParams[6] = new SqliteParameter("@p_country", DbType.String);
            dbParams[6].Value = customer.Country;
            dbParams[6].Size = 2;
            dbParams[7] = new SqliteParameter("@p_state", DbType.String);
            dbParams[7].Value = customer.State;
            dbParams[7].Size = 20;
            dbParams[8] = new SqliteParameter("@p_vat", DbType.String);
            dbParams[8].Value = customer.Vat;
            dbParams[8].Size = 30;
            dbParams[9] = new SqliteParameter("@p_bankName", DbType.String);
            dbParams[9].Value = customer.BankName;
            dbParams[9].Size = 40;
            dbParams[10] = new SqliteParameter("@p_bankIdentifierCode", DbType.String);
            dbParams[10].Value = customer.BankIdentifierCode;
            dbParams[10].Size = 50;
            dbParams[11] = new SqliteParameter("@p_bankIBAN", DbType.String);
            dbParams[11].Value = customer.BankIBAN;
            dbParams[11].Size = 50;
            dbParams[12] = new SqliteParameter("@p_bankCardNumber", DbType.String);
            dbParams[12].Value = customer.BankCardNumber;
            dbParams[12].Size = 50;
            dbParams[13] = new SqliteParameter("@p_phone1", DbType.String);
            dbParams[13].Value = customer.Phone1;
            dbParams[13].Size = 20;
            dbParams[14] = new SqliteParameter("@p_phone2", DbType.String);
            dbParams[14].Value = customer.Phone2;
            dbParams[14].Size = 20;
            dbParams[15] = new SqliteParameter("@p_mobilePhone1", DbType.String);
            dbParams[15].Value = customer.MobilePhone1;
            dbParams[15].Size = 20;
            dbParams[16] = new SqliteParameter("@p_mobilePhone2", DbType.String);
            dbParams[16].Value = customer.MobilePhone2;
            dbParams[16].Size = 20;
            dbParams[17] = new SqliteParameter("@p_fax1", DbType.String);
            dbParams[17].Value = customer.Fax1;
            dbParams[17].Size = 20;
            dbParams[18] = new SqliteParameter("@p_fax2", DbType.String);
            dbParams[18].Value = customer.Fax2;
            dbParams[18].Size = 20;
            dbParams[19] = new SqliteParameter("@p_email1", DbType.String);
            dbParams[19].Value = customer.Email1;
            dbParams[19].Size = 20;
            dbParams[20] = new SqliteParameter("@p_email2", DbType.String);
            dbParams[20].Value = customer.Email2;
            dbParams[20].Size = 20;
            dbParams[21] = new SqliteParameter("@p_contactName", DbType.String);
            dbParams[21].Value = customer.ContactName;
            dbParams[21].Size = 40;
            dbParams[22] = new SqliteParameter("@p_contactPhone", DbType.String);
            dbParams[22].Value = customer.ContactPhone;
            dbParams[22].Size = 20;
            dbParams[23] = new SqliteParameter("@p_contactEmail", DbType.String);
            dbParams[23].Value = customer.ContactEmail;
            dbParams[23].Size = 150;
            dbParams[24] = new SqliteParameter("@p_obs", DbType.String);
            dbParams[24].Value = customer.Obs;
            dbParams[24].Size = 4000;
            dbParams[25] = new SqliteParameter("@p_defaultRetailPrice", DbType.Int32);
            dbParams[25].Value = customer.DefaultRetailPrice;

            dbParams[26] = new SqliteParameter("@p_defaultPaymentType", DbType.Int32);
            dbParams[26].Value = customer.DefaultPaymentType;

            dbParams[27] = new SqliteParameter("@p_phone3", DbType.String);
            dbParams[27].Value = customer.Phone3;
            dbParams[27].Size = 20;
            dbParams[28] = new SqliteParameter("@p_limitCredit", DbType.Decimal);
            dbParams[28].Value = customer.LimitCredit;
            dbParams[28].Size = 20;
            dbParams[29] = new SqliteParameter("@p_lastPurchase", DbType.Date);
            dbParams[29].Value = customer.LastPurchase;
            dbParams[30] = new SqliteParameter("@p_balance", DbType.Decimal);
            dbParams[30].Value = customer.Balance;
            dbParams[30].Size = 20;
            dbParams[31] = new SqliteParameter("@p_discount", DbType.Decimal);
            dbParams[31].Value = customer.Discount;
            dbParams[31].Size = 20;
            dbParams[32] = new SqliteParameter("@p_dateOfBirth", DbType.Date);
            dbParams[32].Value = customer.DateOfBirth;
            dbParams[33] = new SqliteParameter("@p_password", DbType.String);
            dbParams[33].Value = customer.Password;
            dbParams[33].Size = 50;
            dbParams[34] = new SqliteParameter("@p_latitude", DbType.String);
            dbParams[34].Value = customer.Latitude;
            dbParams[34].Size = 20;
            dbParams[35] = new SqliteParameter("@p_longitude");
            dbParams[35].Value = customer.Longitude;
            dbParams[35].Size = 20;
            dbParams[36] = new SqliteParameter("@p_alertCredit", DbType.Decimal);
            dbParams[36].Value = customer.AlertCredit;
            dbParams[36].Size = 20;
            dbParams[37] = new SqliteParameter("@p_deliveryTaxItemId", DbType.Int32);
            dbParams[37].Value = customer.DeliveryTaxItemId;
            dbParams[38] = new SqliteParameter("@p_holdingTax", DbType.Boolean);
            dbParams[38].Value = customer.HoldingTax;
            dbParams[39] = new SqliteParameter("@p_holdingTaxAmount", DbType.Decimal);
            dbParams[39].Value = customer.HoldingTaxAmount;
            dbParams[40] = new SqliteParameter("@p_holdingTaxType", DbType.Int32);
            dbParams[40].Value = customer.HoldingTaxType;
            dbParams[41] = new SqliteParameter("@p_picturePath", DbType.String);
            dbParams[41].Value = customer.PicturePath;
            dbParams[42] = new SqliteParameter("@p_alertMessage", DbType.Boolean);
            dbParams[42].Value = customer.AlertMessage;

            dbParams[43] = new SqliteParameter("@p_forbiddenDocuments", DbType.Boolean);
            dbParams[43].Value = customer.ForbiddenDocuments;

            dbParams[44] = new SqliteParameter("p_defaultPaymentMode", DbType.Int32);
            dbParams[44].Value = customer.DefaultPaymentMode;
            dbParams[45] = new SqliteParameter("p_syncStamp", DbType.DateTime);
            // SyncStamp is not read from the entity. It takes the local clock at insert time
            // (DateTime.Now, not UTC), so every new row carries the moment it was written,
            // whatever the entity held.
            dbParams[45].Value = DateTime.Now;

            dbParams[46] = new SqliteParameter("@p_salesMan", DbType.Int32);
            dbParams[46].Value = customer.SalesMan;
            dbParams[47] = new SqliteParameter("@p_gender", DbType.Boolean);
            dbParams[47].Value = customer.Gender;
            dbParams[48] = new SqliteParameter("@p_customerCardNumber", DbType.Int32);
            dbParams[48].Value = customer.CustomerCardNumber;
            dbParams[49] = new SqliteParameter("@p_customerCardExpirationDate", DbType.DateTime);
            dbParams[49].Value = customer.CustomerCardExpirationDate;
            dbParams[50] = new SqliteParameter("@p_customerCardDays", DbType.Int32);
            dbParams[50].Value = customer.CustomerCardDays;
            dbParams[51] = new SqliteParameter("@p_carrierDescription", DbType.String);
            dbParams[51].Value = customer.CarrierDescription;
            dbParams[52] = new SqliteParameter("@p_webSite", DbType.String);
            dbParams[52].Value = customer.WebSite;
            dbParams[53] = new SqliteParameter("@p_faceBook", DbType.String);
            dbParams[53].Value = customer.FaceBook;
            dbParams[54] = new SqliteParameter("@p_linkedIn", DbType.String);
            dbParams[54].Value = customer.LinkedIn;
            dbParams[55] = new SqliteParameter("@p_skype", DbType.String);
            dbParams[55].Value = customer.Skype;
            dbParams[56] = new SqliteParameter("@p_cashRegime", DbType.Int32);
            dbParams[56].Value = customer.CashRegime;
            dbParams[57] = new SqliteParameter("@p_customerCard", DbType.String);
            dbParams[57].Value = customer.CustomerCard;
            dbParams[58] = new SqliteParameter("@p_regionId", DbType.Int32);
            dbParams[58].Value = customer.RegionId;
            dbParams[59] = new SqliteParameter("@p_priceLine", DbType.Int32);
            dbParams[59].Value = customer.PriceLine;
            dbParams[60] = new SqliteParameter("@p_identificationNumber", DbType.String);
            dbParams[60].Value = customer.IdentificationNumber;

            dbParams[61] = new SqliteParameter("@p_deliveryOccurrence", DbType.String);
            dbParams[61].Value = customer.DeliveryOccurrence;
            dbParams[62] = new SqliteParameter("@p_bioGuid", DbType.String);
            dbParams[62].Value = customer.BioGuid;
            dbParams[63] = new SqliteParameter("@p_inactive", DbType.Boolean);
            dbParams[63].Value = customer.Inactive;
            dbParams[64] = new SqliteParameter("@p_grouping", DbType.String);
            dbParams[64].Value = customer.Grouping;
            dbParams[65] = new SqliteParameter("@p_pictureId", DbType.String);
            dbParams[65].Value = customer.PictureId;
            dbParams[66] = new SqliteParameter("@p_thumbId", DbType.String);
            dbParams[66].Value = customer.ThumbId;
            dbParams[67] = new SqliteParameter("@p_schedulerResource", DbType.String);
            dbParams[67].Value = customer.SchedulerResource;

            dbParams[68] = new SqliteParameter("@p_phone4", DbType.String);
            dbParams[68].Value = customer.Phone4;
            dbParams[68].Size = 20;

            dbParams[69] = new SqliteParameter("@p_salesZoneId", DbType.Int32);
            dbParams[69].Value = customer.SalesZoneId;

            dbParams[70] = new SqliteParameter("@p_entityType", DbType.Int32);
            dbParams[70].Value = customer.EntityType;

            dbParams[71] = new SqliteParameter("@p_bankAccount", DbType.Int32);
            dbParams[71].Value = customer.BankAccount;

            dbParams[72] = new SqliteParameter("@p_insurance", DbType.String);
            // A null or empty Insurance is stored as an empty string, so this column receives ""
            // rather than a missing value. Any other text passes through unchanged.
            dbParams[72].Value = !String.IsNullOrEmpty(customer.Insurance) ? customer.Insurance : "";

            dbParams[73] = new SqliteParameter("@p_entityGuid", DbType.String);
            // Guid.ToString() with no format gives the default hyphenated form of 36 characters in
            // groups of 8-4-4-4-12 hex digits. This is the same Guid checked or generated at the
            // top of the method.
            dbParams[73].Value = customer.Guid.ToString();
            #endregion
            try
            {
                // The value ExecuteCommand returns is kept in result. It decides below whether the
                // types are saved, and it is what the method returns to its caller.
                int result = ExecuteCommand(SQL, dbParams);

                // The default type entry is added whether or not the insert reported a row, so
                // after this point Types is never null or empty. A caller that passed an empty
                // dictionary gets a new dictionary object, not its own one filled in.
                if (customer.Types == null || customer.Types.Count == 0)
                {
                    customer.Types = new Dictionary<int, EntityTypes>();
                    // The single default entry uses key 0 and Id 0. Its Description is the
                    // translated text with number 4235, looked up through Language at the moment
                    // of the insert.
                    customer.Types.Add(0, new EntityTypes { Id = 0, Description = Language.Translate(4235) });
                }
                // Only a result of exactly 1 saves the types. Any other value, for example 0,
                // returns without calling SaveEntitiesTypes. The types are linked through KeyId,
                // not through the Guid generated above.
                if (result == 1)
                    SaveEntitiesTypes(customer.KeyId, customer.Types);

                return result;
            }
            catch (Exception ex)
            {
                // An exception from ExecuteCommand or SaveEntitiesTypes is written to the log and
                // then thrown again, so the caller still sees the failure. This method opens no
                // transaction around the two calls, so a throw from SaveEntitiesTypes comes after
                // ExecuteCommand has already run.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
    }
}
