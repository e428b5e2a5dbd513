/*
 * Writes customer records back to a SQLite database as part of the SqliteDA data-access class.
 * CustomerUpdate overwrites every listed column of one Entities row, found by Id, with values from
 * an Entity object. Only when that command reports exactly one affected row does it replace the
 * customer's entitiestypes rows: SaveEntitiesTypes first clears them through DeleteEntitiesTypes,
 * then inserts one row per key of the Types dictionary. CustomerDelete removes the Entities row
 * and its entitiestypes rows in a single command text. Every method sends its SQL through
 * ExecuteCommand with named Sqlite parameters, and logs any exception through
 * RalnoRa.Utils.Log.Write before rethrowing it.
 */
using Mono.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        /// <summary>
        /// Returns the integer ExecuteCommand gives for the UPDATE, so a caller can compare it with
        /// 1 to learn whether the Id matched. The Entities row is matched on customer.Id, but the
        /// linked entitiestypes rows are keyed on customer.KeyId, so both properties must be set
        /// and must belong to the same entity.
        /// </summary>
        public int CustomerUpdate(Entity customer)
        {
            // There are 73 slots: one for each of the 72 SET placeholders plus one for @p_id.
            // Adding a column means adding a SET entry, enlarging this array and filling the new
            // slot with a matching name.
            SqliteParameter[] dataParameters = new SqliteParameter[73];
            string sqlText;

            
            // The statement writes every listed column at once, so any property left at its
            // default on customer overwrites the stored value; nothing here skips unchanged
            // fields. Only the row whose Id equals @p_id is touched, and if no row has that Id
            // nothing is written.
            sqlText = "Update Entities " +
                "   Set         KeyId = @p_keyId, Name = @p_name, Address = @p_address, PostalCode = @p_postalCode, City = @p_city, State = @p_state, Country = @p_country" +
                "         , Vat = @p_vat, BankName = @p_bankName, BankIdentifierCode = @p_bankIdentifierCode, BankIBAN = @p_bankIBAN" +
                "        , BankCardNumber = @p_bankCardNumber, Phone1 = @p_phone1, Phone2 = @p_phone2, Phone3 = @p_phone3, Phone4 = @p_phone4, MobilePhone1 = @p_mobilePhone1" +
                "        , MobilePhone2 = @p_mobilePhone2, Fax1 = @p_fax1, Fax2 = @p_fax2, Email1 = @p_email1, Email2 = @p_email2" +
                "        , ContactName = @p_contactName, ContactPhone = @p_contactPhone, ContactEmail = @p_contactEmail, Obs = @p_obs" +
                "        , DefaultRetailPrice = @p_defaultRetailPrice, DefaultPaymentType = @p_defaultPaymentType, LimitCredit = @p_limitCredit" +
                "        , LastPurchase = @p_lastPurchase, Balance = @p_balance, Discount = @p_discount, DateOfBirth = @p_dateOfBirth" +
                "        , Password = @p_password, Latitude = @p_latitude, Longitude = @p_longitude, AlertCredit = @p_alertCredit" +
                "        , DeliveryTaxItemId = @p_deliveryTaxItemId, HoldingTax = @p_holdingTax, HoldingTaxAmount = @p_holdingTaxAmount" +
                "        , HoldingTaxType = @p_holdingTaxType, PicturePath = @p_picturePath, AlertMessage = @p_alertMessage, ForbiddenDocuments = @p_forbiddenDocuments" +
                "        , DefaultPaymentMode = @p_defaultPaymentMode, SyncStamp = @p_syncStamp, SalesMan = @p_salesMan" +
                "        , Gender = @p_gender, CustomerCardNumber = @p_customerCardNumber, CustomerCardExpirationDate = @p_customerCardExpirationDate, CustomerCardDays = @p_customerCardDays" +
                "        , CarrierDescription = @p_carrierDescription, WebSite = @p_webSite, FaceBook = @p_faceBook, LinkedIn = @p_linkedIn, Skype = @p_skype, CashRegime = @p_cashRegime " +
                "        , CustomerCard = @p_customerCard, RegionId = @p_regionId, PriceLine = @p_priceLine, IdentificationNumber = @p_identificationNumber, Inactive = @p_inactive, Grouping = @p_grouping, PictureId = @p_pictureId, ThumbId = @p_thumbId, SchedulerResource = @p_schedulerResource " +
                "        , DeliveryOccurrence = @p_deliveryOccurrence, BioGuid = @p_bioGuid, SalesZoneId = @p_salesZoneId, EntityType = @p_entityType, BankAccount = @p_bankAccount " +
                "        , Insurance = @p_insurance " +
                "    Where" +
                "        Id = @p_id;";

            try
            {
                // Slot order in this array does not follow the SET clause: Country is slot 6 and
                // State slot 7 while the SQL lists State first, and Phone3 sits at 27 far from
                // Phone1 and Phone2. Each value reaches its placeholder by name, so the names must
                // match the SQL text.
                dataParameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                dataParameters[0].Value = customer.Id;
                dataParameters[1] = new SqliteParameter("@p_keyId", DbType.String);
                dataParameters[1].Value = customer.KeyId;
                // Size is assigned to only some parameters, including a few Decimal ones such as
                // LimitCredit and Balance; from PicturePath onward only Phone4 gets one.
                dataParameters[1].Size = 25;

                dataParameters[2] = new SqliteParameter("@p_name", DbType.String);
                dataParameters[2].Value = customer.Name;
                dataParameters[2].Size = 40;
                dataParameters[3] = new SqliteParameter("@p_address", DbType.String);
                dataParameters[3].Value = customer.Address;
                dataParameters[3].Size = 200;
                dataParameters[4] = new SqliteParameter("@p_postalCode", DbType.String);
                dataParameters[4].Value = customer.PostalCode;
                dataParameters[4].Size = 20;
                dataParameters[5] = new SqliteParameter("@p_city", DbType.String);
                dataParameters[5].Value = customer.City;
                dataParameters[5].Size = 20;
                dataParameters[6] = new SqliteParameter("@p_country", DbType.String);
                dataParameters[6].Value = customer.Country;
                dataParameters[6].Size = 2;
                dataParameters[7] = new SqliteParameter("@p_state", DbType.String);
                dataParameters[7].Value = customer.State;
                dataParameters[7].Size = 20;
                dataParameters[8] = new SqliteParameter("@p_vat", DbType.String);
                dataParameters[8].Value = customer.Vat;
                dataParameters[8].Size = 30;
                dataParameters[9] = new SqliteParameter("@p_bankName", DbType.String);
                dataParameters[9].Value = customer.BankName;
                dataParameters[9].Size = 40;
                dataParameters[10] = new SqliteParameter("@p_bankIdentifierCode", DbType.String);
                dataParameters[10].Value = customer.BankIdentifierCode;
                dataParameters[10].Size = 50;
                dataParameters[11] = new SqliteParameter("@p_bankIBAN", DbType.String);
                dataParameters[11].Value = customer.BankIBAN;
                dataParameters[11].Size = 50;
                dataParameters[12] = new SqliteParameter("@p_bankCardNumber", DbType.String);
                dataParameters[12].Value = customer.BankCardNumber;
                dataParameters[12].Size = 50;

                dataParameters[13] = new SqliteParameter("@p_phone1", DbType.String);
                dataParameters[13].Value = customer.Phone1;
                dataParameters[13].Size = 20;
                dataParameters[14] = new SqliteParameter("@p_phone2", DbType.String);
                dataParameters[14].Value = customer.Phone2;
                dataParameters[14].Size = 20;
                dataParameters[15] = new SqliteParameter("@p_mobilePhone1", DbType.String);
                dataParameters[15].Value = customer.MobilePhone1;
                dataParameters[15].Size = 20;
                dataParameters[16] = new SqliteParameter("@p_mobilePhone2", DbType.String);
                dataParameters[16].Value = customer.MobilePhone2;
                dataParameters[16].Size = 20;
                dataParameters[17] = new SqliteParameter("@p_fax1", DbType.String);
                dataParameters[17].Value = customer.Fax1;
                dataParameters[17].Size = 20;
                dataParameters[18] = new SqliteParameter("@p_fax2", DbType.String);
                dataParameters[18].Value = customer.Fax2;
                dataParameters[18].Size = 20;
                dataParameters[19] = new SqliteParameter("@p_email1", DbType.String);
                dataParameters[19].Value = customer.Email1;
                dataParameters[19].Size = 20;
                dataParameters[20] = new SqliteParameter("@p_email2", DbType.String);
                dataParameters[20].Value = customer.Email2;
                dataParameters[20].Size = 20;
                dataParameters[21] = new SqliteParameter("@p_contactName", DbType.String);
                dataParameters[21].Value = customer.ContactName;
                dataParameters[21].Size = 40;
                dataParameters[22] = new SqliteParameter("@p_contactPhone", DbType.String);
                dataParameters[22].Value = customer.ContactPhone;
                dataParameters[22].Size = 20;
                dataParameters[23] = new SqliteParameter("@p_contactEmail", DbType.String);
                dataParameters[23].Value = customer.ContactEmail;
                dataParameters[23].Size = 150;
                dataParameters[24] = new SqliteParameter("@p_obs", DbType.String);
                dataParameters[24].Value = customer.Obs;
                // Obs gets the largest declared size, 4000, against 2 to 200 for the other sized
                // text fields.
                dataParameters[24].Size = 4000;
                dataParameters[25] = new SqliteParameter("@p_defaultRetailPrice", DbType.Int32);
                dataParameters[25].Value = customer.DefaultRetailPrice;
                dataParameters[26] = new SqliteParameter("@p_defaultPaymentType", DbType.Int32);
                dataParameters[26].Value = customer.DefaultPaymentType;
                dataParameters[27] = new SqliteParameter("@p_phone3", DbType.String);
                dataParameters[27].Value = customer.Phone3;
                dataParameters[27].Size = 20;
                dataParameters[28] = new SqliteParameter("@p_limitCredit", DbType.Decimal);
                dataParameters[28].Value = customer.LimitCredit;
                dataParameters[28].Size = 20;
                // LastPurchase and DateOfBirth are bound as DbType.Date, while
                // CustomerCardExpirationDate and SyncStamp use DbType.DateTime.
                dataParameters[29] = new SqliteParameter("@p_lastPurchase", DbType.Date);
                dataParameters[29].Value = customer.LastPurchase;
                dataParameters[30] = new SqliteParameter("@p_balance", DbType.Decimal);
                dataParameters[30].Value = customer.Balance;
                dataParameters[30].Size = 20;
                dataParameters[31] = new SqliteParameter("@p_discount", DbType.Decimal);
                dataParameters[31].Value = customer.Discount;
                dataParameters[31].Size = 20;
                dataParameters[32] = new SqliteParameter("@p_dateOfBirth", DbType.Date);
                dataParameters[32].Value = customer.DateOfBirth;
                dataParameters[33] = new SqliteParameter("@p_password", DbType.String);
                dataParameters[33].Value = customer.Password;
                dataParameters[33].Size = 50;
                dataParameters[34] = new SqliteParameter("@p_latitude", DbType.String);
                dataParameters[34].Value = customer.Latitude;
                dataParameters[34].Size = 20;
                dataParameters[35] = new SqliteParameter("@p_longitude");
                dataParameters[35].Value = customer.Longitude;
                dataParameters[35].Size = 20;
                dataParameters[36] = new SqliteParameter("@p_alertCredit", DbType.Decimal);
                dataParameters[36].Value = customer.AlertCredit;
                dataParameters[36].Size = 20;
                dataParameters[37] = new SqliteParameter("@p_deliveryTaxItemId", DbType.Int32);
                dataParameters[37].Value = customer.DeliveryTaxItemId;
                // HoldingTax, AlertMessage, ForbiddenDocuments, Gender and Inactive are all bound
                // as DbType.Boolean.
                dataParameters[38] = new SqliteParameter("@p_holdingTax", DbType.Boolean);
                dataParameters[38].Value = customer.HoldingTax;
                dataParameters[39] = new SqliteParameter("@p_holdingTaxAmount", DbType.Decimal);
                dataParameters[39].Value = customer.HoldingTaxAmount;
                dataParameters[40] = new SqliteParameter("@p_holdingTaxType", DbType.Int32);
                dataParameters[40].Value = customer.HoldingTaxType;
                dataParameters[41] = new SqliteParameter("@p_picturePath", DbType.String);
                dataParameters[41].Value = customer.PicturePath;
                dataParameters[42] = new SqliteParameter("@p_alertMessage", DbType.Boolean);
                dataParameters[42].Value = customer.AlertMessage;
                dataParameters[43] = new SqliteParameter("@p_forbiddenDocuments", DbType.Boolean);
                dataParameters[43].Value = customer.ForbiddenDocuments;
                dataParameters[44] = new SqliteParameter("p_defaultPaymentMode", DbType.Int32);
                dataParameters[44].Value = customer.DefaultPaymentMode;
                dataParameters[45] = new SqliteParameter("p_syncStamp", DbType.DateTime);
                // SyncStamp is not read from customer; it takes the local clock at each call, so
                // every successful update changes this column even when no other field differs.
                dataParameters[45].Value = DateTime.Now;
                dataParameters[46] = new SqliteParameter("@p_salesMan", DbType.Int32);
                dataParameters[46].Value = customer.SalesMan;
                dataParameters[47] = new SqliteParameter("@p_gender", DbType.Boolean);
                dataParameters[47].Value = customer.Gender;
                dataParameters[48] = new SqliteParameter("@p_customerCardNumber", DbType.Int32);
                dataParameters[48].Value = customer.CustomerCardNumber;
                dataParameters[49] = new SqliteParameter("@p_customerCardExpirationDate", DbType.DateTime);
                dataParameters[49].Value = customer.CustomerCardExpirationDate;
                dataParameters[50] = new SqliteParameter("@p_customerCardDays", DbType.Int32);
                dataParameters[50].Value = customer.CustomerCardDays;
                dataParameters[51] = new SqliteParameter("@p_carrierDescription", DbType.String);
                dataParameters[51].Value = customer.CarrierDescription;
                dataParameters[52] = new SqliteParameter("@p_webSite", DbType.String);
                dataParameters[52].Value = customer.WebSite;
                dataParameters[53] = new SqliteParameter("@p_faceBook", DbType.String);
                dataParameters[53].Value = customer.FaceBook;
                dataParameters[54] = new SqliteParameter("@p_linkedIn", DbType.String);
                dataParameters[54].Value = customer.LinkedIn;
                dataParameters[55] = new SqliteParameter("@p_skype", DbType.String);
                dataParameters[55].Value = customer.Skype;
                dataParameters[56] = new SqliteParameter("@p_cashRegime", DbType.Int32);
                dataParameters[56].Value = customer.CashRegime;
                dataParameters[57] = new SqliteParameter("@p_customerCard", DbType.String);
                dataParameters[57].Value = customer.CustomerCard;
                dataParameters[58] = new SqliteParameter("@p_regionId", DbType.Int32);
                dataParameters[58].Value = customer.RegionId;
                dataParameters[59] = new SqliteParameter("@p_priceLine", DbType.Int32);
                dataParameters[59].Value = customer.PriceLine;
                dataParameters[60] = new SqliteParameter("@p_identificationNumber", DbType.String);
                dataParameters[60].Value = customer.IdentificationNumber;
                dataParameters[61] = new SqliteParameter("@p_deliveryOccurrence", DbType.String);
                dataParameters[61].Value = customer.DeliveryOccurrence;
                dataParameters[62] = new SqliteParameter("@p_bioGuid", DbType.String);
                dataParameters[62].Value = customer.BioGuid;
                dataParameters[63] = new SqliteParameter("@p_inactive", DbType.Boolean);
                dataParameters[63].Value = customer.Inactive;
                dataParameters[64] = new SqliteParameter("@p_grouping", DbType.String);
                dataParameters[64].Value = customer.Grouping;
                dataParameters[65] = new SqliteParameter("@p_pictureId", DbType.String);
                dataParameters[65].Value = customer.PictureId;
                dataParameters[66] = new SqliteParameter("@p_thumbId", DbType.String);
                dataParameters[66].Value = customer.ThumbId;
                dataParameters[67] = new SqliteParameter("@p_schedulerResource", DbType.String);
                dataParameters[67].Value = customer.SchedulerResource;
                dataParameters[68] = new SqliteParameter("@p_phone4", DbType.String);
                dataParameters[68].Value = customer.Phone4;
                dataParameters[68].Size = 20;
                dataParameters[69] = new SqliteParameter("@p_salesZoneId", DbType.Int32);
                dataParameters[69].Value = customer.SalesZoneId;
                dataParameters[70] = new SqliteParameter("@p_entityType", DbType.Int32);
                dataParameters[70].Value = customer.EntityType;
                dataParameters[71] = new SqliteParameter("@p_bankAccount", DbType.Int32);
                dataParameters[71].Value = customer.BankAccount;
                dataParameters[72] = new SqliteParameter("@p_insurance", DbType.String);
                // Insurance is the only property given a fallback: a null or empty value is
                // replaced by an empty string, so the column receives text rather than a null
                // value.
                dataParameters[72].Value = !String.IsNullOrEmpty(customer.Insurance) ? customer.Insurance : "";


                // ExecuteCommand receives the text and all 73 parameters; its integer result
                // decides whether the type links are rewritten and is then returned unchanged.
                int ret = ExecuteCommand(sqlText, dataParameters);
                // A result of 0, meaning no row had this Id, leaves entitiestypes untouched; only
                // a result of exactly 1 rewrites the links.
                if (ret == 1)
                {
                    // The links are keyed by customer.KeyId as passed in, the same value just
                    // written to the KeyId column, and the keys of customer.Types become the
                    // linked type ids.
                    SaveEntitiesTypes(customer.KeyId, customer.Types);
                }
                return ret;

            }
            catch (Exception ex)
            {
                // An exception thrown inside SaveEntitiesTypes is logged there and then again
                // here, because this catch encloses that call; either way the caller still
                // receives it.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Replaces the whole set of entitiestypes rows for one key. Only the dictionary keys are
        /// stored; the EntityTypes values are never read. With an empty dictionary the delete still
        /// runs and nothing is inserted, so the entity ends with no type rows.
        /// </summary>
        private void SaveEntitiesTypes(string entityKeyId, Dictionary<int, EntityTypes> dicTypes)
        {
            // The delete has to come first; without it the new rows would be added alongside the
            // old ones instead of replacing them.
            DeleteEntitiesTypes(entityKeyId);

            // One INSERT runs per entry, each as its own ExecuteCommand call; for example keys 1
            // and 3 under entity key C01 produce the two rows (C01, 1) and (C01, 3).
            foreach (KeyValuePair<int, EntityTypes> item in dicTypes)
            {
                // A fresh two-slot array and the same INSERT text are built on each pass.
                SqliteParameter[] dataParameters = new SqliteParameter[2];
                string sqlText = "Insert into entitiestypes (EntityKeyId, EntityTypeId) values(@p_entityKeyId, @p_entityTypeId);";

                // The try sits inside the loop, but its catch rethrows, so the first failing
                // insert ends the loop; the earlier delete and any rows already inserted are not
                // undone here.
                try
                {
                    dataParameters[0] = new SqliteParameter("@p_entityKeyId", DbType.String);
                    dataParameters[0].Value = entityKeyId ;
                    dataParameters[1] = new SqliteParameter("@p_entityTypeId", DbType.Int32);
                    // item.Key is the type id written to EntityTypeId; item.Value is not used.
                    dataParameters[1].Value = item.Key;
                    
                    // The result of each insert is not checked.
                    ExecuteCommand(sqlText, dataParameters);
                }
                catch (Exception ex)
                {
                    RalnoRa.Utils.Log.Write(ex);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Removes every entitiestypes row whose EntityKeyId equals the given key and returns
        /// ExecuteCommand's result; if no rows match, nothing is removed. SaveEntitiesTypes calls
        /// it but ignores the returned number.
        /// </summary>
        private int DeleteEntitiesTypes(string entityKeyId)
        {
            SqliteParameter[] dataParameters = new SqliteParameter[1];
            string sqlText = "Delete from entitiestypes Where EntityKeyId = @p_entityKeyId;";

            try
            {
                dataParameters[0] = new SqliteParameter("@p_entityKeyId", DbType.String);
                dataParameters[0].Value = entityKeyId ;

                return ExecuteCommand(sqlText, dataParameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Deletes by two different keys: the Entities row by customer.Id and the entitiestypes
        /// rows by customer.KeyId, so both must refer to the same entity for its links to be
        /// removed with it.
        /// </summary>
        public int CustomerDelete(Entity customer)
        {
            SqliteParameter[] dataParameters = new SqliteParameter[2];
            string sqlText;

            // Both DELETE statements travel in one command text separated by a semicolon and share
            // one parameter array; the returned number is whatever ExecuteCommand reports for that
            // combined text.
            sqlText = "Delete from Entities " +
                "    Where" +
                "        Id = @p_id;" +
                "Delete from EntitiesTypes where EntityKeyId = @p_keyId;";


            try
            {
                dataParameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                dataParameters[0].Value = customer.Id;
                dataParameters[1] = new SqliteParameter("@p_keyId", DbType.String);
                dataParameters[1].Value = customer.KeyId;

                return ExecuteCommand(sqlText, dataParameters);

            }
            catch (Exception ex)
            {
                // As in the other methods, the exception is written to the log and then rethrown
                // to the caller.
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }

        }
    }
}
