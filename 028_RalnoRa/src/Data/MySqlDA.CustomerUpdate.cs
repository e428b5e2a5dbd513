/*
 * Reads and writes customer rows of the Entities table in MySQL, plus their type links in
 * entitiestypes. CustomerUpdate overwrites every column of the row matched by Id. When exactly one
 * row is affected, it replaces that customer's type links, and then it saves the extended data.
 * CustomerDelete clears the scheduler resource and the extended data before removing the row.
 * CustomerSelect loads one row into an Entity, converting each non-null column, and attaches type
 * links from a dictionary keyed by KeyId. Statements go through ExecuteCommand or GetDataRow with
 * named parameters, and errors are passed to Log.Write and rethrown.
 */
namespace RalnoRa.Data {
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Windows.Forms;
  using System.Linq;
  using RalnoRa.Utils;
  using RalnoRa.Entities;
  using RalnoRa.Data;
  using RalnoRa.Data.Providers;
  using MySql.Data.MySqlClient;
  using System.Security.Cryptography;
  using NCalc;
  using System.Drawing.Imaging;
      
  public partial class MySqlDA {

    /// <summary>
    /// Returns the affected row count from ExecuteCommand. The scheduler resource is updated first,
    /// then the Entities row. Type links are rewritten only when exactly one row changed. The
    /// extended data is saved whatever the count was, so a missing Id still reaches
    /// ExtendableObjectDataProvider.Save.
    /// </summary>
    public int CustomerUpdate(Entity customer) {
      // There is one slot per placeholder in the statement, indices 0 to 72. Adding a column means
      // raising this size, adding the placeholder and filling the new slot.
      MySqlParameter[] parameters = new MySqlParameter[73];
      
      // Every listed column is overwritten, so the caller must pass a fully loaded Entity. Any
      // property left at its default replaces the stored value.
      string sql = @"Update Entities 
   Set   
      KeyId = @p_keyId, Name = @p_name, Address = @p_address, PostalCode = @p_postalCode, City = @p_city, State = @p_state, Country = @p_country  
       , Vat = @p_vat, BankName = @p_bankName, BankIdentifierCode = @p_bankIdentifierCode, BankIBAN = @p_bankIBAN 
       , BankCardNumber = @p_bankCardNumber, Phone1 = @p_phone1, Phone2 = @p_phone2, Phone3 = @p_phone3, Phone4 = @p_phone4, MobilePhone1 = @p_mobilePhone1 
       , MobilePhone2 = @p_mobilePhone2, Fax1 = @p_fax1, Fax2 = @p_fax2, Email1 = @p_email1, Email2 = @p_email2 
       , ContactName = @p_contactName, ContactPhone = @p_contactPhone, ContactEmail = @p_contactEmail, Obs = @p_obs 
       , DefaultRetailPrice = @p_defaultRetailPrice, DefaultPaymentType = @p_defaultPaymentType, LimitCredit = @p_limitCredit 
       , LastPurchase = @p_lastPurchase, Balance = @p_balance, Discount = @p_discount, DateOfBirth = @p_dateOfBirth 
       , Password = @p_password, Latitude = @p_latitude, Longitude = @p_longitude, AlertCredit = @p_alertCredit 
       , DeliveryTaxItemId = @p_deliveryTaxItemId, HoldingTax = @p_holdingTax, HoldingTaxAmount = @p_holdingTaxAmount 
       , HoldingTaxType = @p_holdingTaxType, PicturePath = @p_picturePath, AlertMessage = @p_alertMessage, ForbiddenDocuments = @p_forbiddenDocuments 
       , DefaultPaymentMode = @p_defaultPaymentMode, SyncStamp = @p_syncStamp, SalesMan = @p_salesMan 
       , Gender = @p_gender, CustomerCardNumber = @p_customerCardNumber, CustomerCardExpirationDate = @p_customerCardExpirationDate, CustomerCardDays = @p_customerCardDays 
       , CarrierDescription = @p_carrierDescription, WebSite = @p_webSite, FaceBook = @p_faceBook, LinkedIn = @p_linkedIn, Skype = @p_skype, CashRegime = @p_cashRegime  
       , CustomerCard = @p_customerCard, RegionId = @p_regionId, PriceLine = @p_priceLine, IdentificationNumber = @p_identificationNumber, Inactive = @p_inactive, Grouping = @p_grouping, PictureId = @p_pictureId, ThumbId = @p_thumbId, SchedulerResource = @p_schedulerResource  
       , DeliveryOccurrence = @p_deliveryOccurrence, BioGuid = @p_bioGuid, SalesZoneId = @p_salesZoneId, EntityType = @p_entityType, BankAccount = @p_bankAccount, Insurance = @p_insurance 
    Where 
      Id = @p_id;";
      
      try {
        // Parameters bind by name, so slot order need not follow the SET order. For example,
        // @p_country sits in slot 26 although Country follows State in the statement.
        parameters[0] = new MySqlParameter("@p_id", customer.Id);
        parameters[1] = new MySqlParameter("@p_keyId", customer.KeyId);
        parameters[2] = new MySqlParameter("@p_name", customer.Name);
        parameters[3] = new MySqlParameter("@p_address", customer.Address);
        parameters[4] = new MySqlParameter("@p_postalCode", customer.PostalCode);
        parameters[5] = new MySqlParameter("@p_city", customer.City);
        parameters[6] = new MySqlParameter("@p_state", customer.State);
        parameters[7] = new MySqlParameter("@p_vat", customer.Vat);
        parameters[8] = new MySqlParameter("@p_bankName", customer.BankName);
        parameters[9] = new MySqlParameter("@p_bankIdentifierCode", customer.BankIdentifierCode);
        parameters[10] = new MySqlParameter("@p_bankIBAN", customer.BankIBAN);
        parameters[11] = new MySqlParameter("@p_bankCardNumber", customer.BankCardNumber);
        parameters[12] = new MySqlParameter("@p_phone1", customer.Phone1);
        parameters[13] = new MySqlParameter("@p_phone2", customer.Phone2);
        parameters[14] = new MySqlParameter("@p_mobilePhone1", customer.MobilePhone1);
        parameters[15] = new MySqlParameter("@p_mobilePhone2", customer.MobilePhone2);
        parameters[16] = new MySqlParameter("@p_fax1", customer.Fax1);
        parameters[17] = new MySqlParameter("@p_fax2", customer.Fax2);
        parameters[18] = new MySqlParameter("@p_email1", customer.Email1);
        parameters[19] = new MySqlParameter("@p_email2", customer.Email2);
        parameters[20] = new MySqlParameter("@p_contactName", customer.ContactName);
        parameters[21] = new MySqlParameter("@p_contactPhone", customer.ContactPhone);
        parameters[22] = new MySqlParameter("@p_contactEmail", customer.ContactEmail);
        parameters[23] = new MySqlParameter("@p_obs", customer.Obs);
        parameters[24] = new MySqlParameter("@p_defaultRetailPrice", customer.DefaultRetailPrice);
        parameters[25] = new MySqlParameter("@p_defaultPaymentType", customer.DefaultPaymentType);
        parameters[26] = new MySqlParameter("@p_country", customer.Country);
        parameters[27] = new MySqlParameter("@p_limitCredit", customer.LimitCredit);
        parameters[28] = new MySqlParameter("@p_lastPurchase", customer.LastPurchase);
        parameters[29] = new MySqlParameter("@p_balance", customer.Balance);
        parameters[30] = new MySqlParameter("@p_discount", customer.Discount);
        parameters[31] = new MySqlParameter("@p_dateOfBirth", customer.DateOfBirth);
        parameters[32] = new MySqlParameter("@p_password", customer.Password);
        parameters[33] = new MySqlParameter("@p_latitude", customer.Latitude);
        parameters[34] = new MySqlParameter("@p_longitude", customer.Longitude);
        parameters[35] = new MySqlParameter("@p_alertCredit", customer.AlertCredit);
        parameters[36] = new MySqlParameter("@p_deliveryTaxItemId", customer.DeliveryTaxItemId);
        parameters[37] = new MySqlParameter("@p_holdingTax", customer.HoldingTax);
        parameters[38] = new MySqlParameter("@p_holdingTaxAmount", customer.HoldingTaxAmount);
        parameters[39] = new MySqlParameter("@p_holdingTaxType", customer.HoldingTaxType);
        parameters[40] = new MySqlParameter("@p_picturePath", customer.PicturePath);
        parameters[41] = new MySqlParameter("@p_alertMessage", customer.AlertMessage);
        parameters[42] = new MySqlParameter("@p_forbiddenDocuments", customer.ForbiddenDocuments);
        parameters[43] = new MySqlParameter("@p_defaultPaymentMode", customer.DefaultPaymentMode);
        // SyncStamp is not taken from the entity. Each update stamps the row with the local clock
        // at the moment the parameters are built.
        parameters[44] = new MySqlParameter("@p_syncStamp", DateTime.Now);
        parameters[45] = new MySqlParameter("@p_salesMan", customer.SalesMan);
        parameters[46] = new MySqlParameter("@p_gender", customer.Gender);
        parameters[47] = new MySqlParameter("@p_customerCardNumber", customer.CustomerCardNumber);
        parameters[48] = new MySqlParameter("@p_customerCardExpirationDate", customer.CustomerCardExpirationDate);
        parameters[49] = new MySqlParameter("@p_customerCardDays", customer.CustomerCardDays);
        parameters[50] = new MySqlParameter("@p_carrierDescription", customer.CarrierDescription);
        parameters[51] = new MySqlParameter("@p_webSite", customer.WebSite);
        parameters[52] = new MySqlParameter("@p_faceBook", customer.FaceBook);
        parameters[53] = new MySqlParameter("@p_linkedIn", customer.LinkedIn);
        parameters[54] = new MySqlParameter("@p_skype", customer.Skype);
        parameters[55] = new MySqlParameter("@p_cashRegime", customer.CashRegime);
        parameters[56] = new MySqlParameter("@p_customerCard", customer.CustomerCard);
        parameters[57] = new MySqlParameter("@p_regionId", customer.RegionId);
        parameters[58] = new MySqlParameter("@p_priceLine", customer.PriceLine);
        parameters[59] = new MySqlParameter("@p_identificationNumber", customer.IdentificationNumber);
        parameters[60] = new MySqlParameter("@p_phone3", customer.Phone3);
        parameters[61] = new MySqlParameter("@p_phone4", customer.Phone4);
        parameters[62] = new MySqlParameter("@p_inactive", customer.Inactive);
        parameters[63] = new MySqlParameter("@p_grouping", customer.Grouping);
        parameters[64] = new MySqlParameter("@p_pictureId", customer.PictureId);
        parameters[65] = new MySqlParameter("@p_thumbId", customer.ThumbId);
        parameters[66] = new MySqlParameter("@p_schedulerResource", customer.SchedulerResource);
        parameters[67] = new MySqlParameter("@p_deliveryOccurrence", customer.DeliveryOccurrence);
        parameters[68] = new MySqlParameter("@p_bioGuid", customer.BioGuid);
        parameters[69] = new MySqlParameter("@p_salesZoneId", customer.SalesZoneId);
        parameters[70] = new MySqlParameter("@p_entityType", customer.EntityType);
        parameters[71] = new MySqlParameter("@p_bankAccount", customer.BankAccount);
        // A null Insurance is stored as an empty string rather than NULL. Null and "" both become
        // "", and any other text passes through unchanged.
        parameters[72] = new MySqlParameter("@p_insurance", (!string.IsNullOrEmpty(customer.Insurance) ? customer.Insurance : ""));

        // This call runs before the UPDATE statement, with the entity's scheduler flag, resource
        // Guid, name and thumbnail Guid.
        new SchedulerResourceProvider().UpdateSchedulerResource(customer.IsSchedulerResource, customer.SchedulerResource, customer.Name, customer.ThumbId, typeof(Entity), false);

        // The count tells whether the Id matched. It decides whether the type links are rewritten
        // and is also the method's return value.
        int affectedRows = ExecuteCommand(sql, parameters); 
                
        // With zero rows (no such Id) the stored type links are left as they are.
        if (affectedRows == 1) { 
          // Links are keyed by the KeyId just written, not by Id. Changing a customer's KeyId
          // therefore files the current Types under the new key, and rows under the old key stay.
          SaveEntitiesTypes(customer.KeyId, customer.Types);
        }
      
        // This runs even when affectedRows is 0, after the type links have been handled.
        new ExtendableObjectDataProvider<Entity>().Save(customer);

        return affectedRows;
      }
      catch (Exception ex) {
        Log.Write(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Replaces all type links of one KeyId: it deletes them, then inserts one row per dictionary
    /// key. Only the keys are stored and the EntityTypes values are ignored. An empty dictionary
    /// leaves the customer with no links. A null dictionary throws at the foreach, after the delete
    /// has already run.
    /// </summary>
    void SaveEntitiesTypes(string entityKeyId, Dictionary<int, EntityTypes> dicTypes) {

      // The delete must come first so that ids removed from the dictionary disappear and re-added
      // ones are not inserted twice.
      DeleteEntitiesTypes(entityKeyId);
      
      foreach (KeyValuePair<int, EntityTypes> kvp in dicTypes) {
        MySqlParameter[] psList = new MySqlParameter[2];
        // Each type id is sent as its own INSERT command. With three keys, for example, this makes
        // one delete and then three inserts.
        string sqlList = @"Insert into entitiestypes (EntityKeyId, EntityTypeId) values(@p_entityKeyId, @p_entityTypeId);";
        try {
          psList[0] = new MySqlParameter("@p_entityKeyId", entityKeyId);
          // kvp.Key is the type id written to EntityTypeId.
          psList[1] = new MySqlParameter("@p_entityTypeId", kvp.Key);
          ExecuteCommand(sqlList, psList);
        }
        catch (Exception ex) {
          Log.Write(ex);
          throw ex;
        }
      }
    }

    /// <summary>
    /// Removes every entitiestypes row for the given KeyId and returns how many were deleted, zero
    /// when there were none.
    /// </summary>
    int DeleteEntitiesTypes(string entityKeyId) {

      MySqlParameter[] parameters = new MySqlParameter[1];
      string sql = @"Delete from entitiestypes Where EntityKeyId = @p_entityKeyId;";
      try {
        
        parameters[0] = new MySqlParameter("@p_entityKeyId", entityKeyId);
        
        return ExecuteCommand(sql, parameters);
      }
      catch (Exception ex) {
        Log.Write(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Removes the scheduler resource, then the extended data, then the Entities row by Id. It
    /// returns the deleted row count, which is 0 when the Id does not exist. The first two steps
    /// still run in that case.
    /// </summary>
    public int CustomerDelete(Entity customer) {
      MySqlParameter[] parameters = new MySqlParameter[1];

      string sql = @"Delete from Entities   
   Where       
       Id = @p_id;";
      try {
        
        // This runs before the row delete, so the resource Guid is still read from the in-memory
        // customer.
        new SchedulerResourceProvider().DeleteSchedulerResource(customer.SchedulerResource, false);

        new ExtendableObjectDataProvider<Entity>().Delete(customer);

        parameters[0] = new MySqlParameter("@p_id", customer.Id);

        return ExecuteCommand(sql, parameters); 
      }
      catch (Exception ex) {
        Log.Write(ex);
        throw ex;
      }
    }

    /// <summary>
    /// Loads one customer by Id and returns null when no row comes back. Properties whose column is
    /// NULL keep the default given by new Entity(). Any conversion or parse failure is logged and
    /// rethrown, so no partly filled Entity is returned.
    /// </summary>
    public Entity CustomerSelect(int customerId) {
      Entity customer;
      DataRow dr;
      MySqlParameter[] parameters = new MySqlParameter[1];
      // Type links for all entities are loaded on every call, before the row query, and are then
      // looked up by this customer's KeyId.
      EntityTypesProvider etProvider = new EntityTypesProvider();
      // The outer key is an entity KeyId, and the inner map goes from type id to EntityTypes. This
      // is the same shape SaveEntitiesTypes consumes.
      Dictionary<string, Dictionary<int, EntityTypes>> dicEntitiesTypes = etProvider.GetDicEntityListTypes();

      // Id is not selected, because it comes from the argument. The ifnull on
      // CustomerCardExpirationDate turns a NULL into 1900-01-01, so its IsNull check below never
      // fires and the property receives that date instead of its default.
      string sql = @"Select 
       KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
    , Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth
    , Password, Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath, AlertMessage, ForbiddenDocuments
    , DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate, CustomerCardDays
    , CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid 
    from Entities   
   Where       
       Id = @p_id;";

      try {
        parameters[0] = new MySqlParameter("@p_id", customerId);

        // A null DataRow means no row matched the Id, and it is handled in the else branch.
        dr = GetDataRow(sql, parameters); 

        if(dr != null) {
          customer = new Entity();

          // Id is taken from the argument, since the query does not return it.
          customer.Id = customerId;
          // Each column follows the same pattern: skip it on DBNull, otherwise convert through its
          // string form. KeyId must be read before RegionId and PriceLine, because their checks
          // below depend on it.
          if (!dr.IsNull("KeyId")) {
            customer.KeyId = dr["KeyId"].ToString();
          }

          if (!dr.IsNull("Name")) {
            customer.Name = dr["Name"].ToString();
          }

          if (!dr.IsNull("Address")) {
            customer.Address = dr["Address"].ToString();
          }

          if (!dr.IsNull("PostalCode")) {
            customer.PostalCode = dr["PostalCode"].ToString();
          }

          if (!dr.IsNull("City")) {
            customer.City = dr["City"].ToString();
          }

          if (!dr.IsNull("State")) {
            customer.State = dr["State"].ToString();
          }

          if (!dr.IsNull("Country")) {
            customer.Country = dr["Country"].ToString();
          }

          if (!dr.IsNull("Vat")) {
            customer.Vat = dr["Vat"].ToString();
          }

          if (!dr.IsNull("BankName")) {
            customer.BankName = dr["BankName"].ToString();
          }

          if (!dr.IsNull("BankIdentifierCode")) {
            customer.BankIdentifierCode = dr["BankIdentifierCode"].ToString();
          }

          if (!dr.IsNull("BankIBAN")) {
            customer.BankIBAN = dr["BankIBAN"].ToString();
          }

          if (!dr.IsNull("BankCardNumber")) {
            customer.BankCardNumber = dr["BankCardNumber"].ToString();
          }

          if (!dr.IsNull("Phone1")) {
            customer.Phone1 = dr["Phone1"].ToString();
          }

          if (!dr.IsNull("Phone2")) {
            customer.Phone2 = dr["Phone2"].ToString();
          }

          if (!dr.IsNull("Phone3")) {
            customer.Phone3 = dr["Phone3"].ToString();
          }

          if (!dr.IsNull("Phone4")) {
            customer.Phone4 = dr["Phone4"].ToString();
          }

          if (!dr.IsNull("MobilePhone1")) {
            customer.MobilePhone1 = dr["MobilePhone1"].ToString();
          }

          if (!dr.IsNull("MobilePhone2")) {
            customer.MobilePhone2 = dr["MobilePhone2"].ToString();
          }

          if (!dr.IsNull("Fax1")) {
            customer.Fax1 = dr["Fax1"].ToString();
          }

          if (!dr.IsNull("Fax2")) {
            customer.Fax2 = dr["Fax2"].ToString();
          }

          if (!dr.IsNull("Email1")) {
            customer.Email1 = dr["Email1"].ToString();
          }

          if (!dr.IsNull("Email2")) {
            customer.Email2 = dr["Email2"].ToString();
          }

          if (!dr.IsNull("ContactName")) {
            customer.ContactName = dr["ContactName"].ToString();
          }

          if (!dr.IsNull("ContactPhone")) {
            customer.ContactPhone = dr["ContactPhone"].ToString();
          }

          if (!dr.IsNull("ContactEmail")) {
            customer.ContactEmail = dr["ContactEmail"].ToString();
          }

          if (!dr.IsNull("Obs")) {
            customer.Obs = dr["Obs"].ToString();
          }

          if (!dr.IsNull("DefaultRetailPrice")) {
            // Integer columns go through text and Convert.ToInt32(string). Text such as "3" gives
            // 3, while text such as "3.5" would throw a FormatException and end the load.
            customer.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());
          }

          if (!dr.IsNull("DefaultPaymentType")) {
            customer.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());
          }

          if (!dr.IsNull("LimitCredit")) {
            // Decimal columns are turned to text and converted by the StringToDecimal extension.
            customer.LimitCredit = dr["LimitCredit"].ToString().StringToDecimal();
          }

          if (!dr.IsNull("LastPurchase")) {
            // Dates are converted to text and parsed back with Convert.ToDateTime. Both steps use
            // the current culture, so the round trip depends on the same culture being in effect
            // for each.
            customer.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());
          }

          if (!dr.IsNull("Balance")) {
            customer.Balance = dr["Balance"].ToString().StringToDecimal();
          }

          if (!dr.IsNull("Discount")) {
            customer.Discount = dr["Discount"].ToString().StringToDecimal();
          }

          if (!dr.IsNull("DateOfBirth")) {
            customer.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());
          }

          if (!dr.IsNull("Password")) {
            customer.Password = dr["Password"].ToString();
          }

          if (!dr.IsNull("Latitude")) {
            customer.Latitude = dr["Latitude"].ToString();
          }

          if (!dr.IsNull("Longitude")) {
            customer.Longitude = dr["Longitude"].ToString();
          }
          
          if (!dr.IsNull("AlertCredit")) {
            customer.AlertCredit = dr["AlertCredit"].ToString().StringToDecimal();
          }

          if (!dr.IsNull("DeliveryTaxItemId")) {
            customer.DeliveryTaxItemId = Convert.ToInt32(dr["DeliveryTaxItemId"].ToString());
          }

          if (!dr.IsNull("HoldingTax")) {
            // Boolean columns are converted by the GetBoolean extension on the raw column value.
            customer.HoldingTax = dr["HoldingTax"].GetBoolean();
          }

          if (!dr.IsNull("HoldingTaxAmount")) {
            customer.HoldingTaxAmount = dr["HoldingTaxAmount"].ToString().StringToDecimal();
          }

          if (!dr.IsNull("HoldingTaxType")) {
            customer.HoldingTaxType = Convert.ToInt32(dr["HoldingTaxType"].ToString());
          }

          if (!dr.IsNull("PicturePath")) {
            customer.PicturePath = dr["PicturePath"].ToString();
          }

          if (!dr.IsNull("AlertMessage")) {
            customer.AlertMessage = dr["AlertMessage"].GetBoolean();
          }

          if (!dr.IsNull("ForbiddenDocuments")) {
            customer.ForbiddenDocuments = dr["ForbiddenDocuments"].GetBoolean();
          }

          if (!dr.IsNull("DefaultPaymentMode")) {
            customer.DefaultPaymentMode = Convert.ToInt32(dr["DefaultPaymentMode"].ToString());
          }
          
          if (!dr.IsNull("SalesMan")) {
            customer.SalesMan = Convert.ToInt32(dr["SalesMan"].ToString());
          }

          if (!dr.IsNull("Gender")) {
            customer.Gender = dr["Gender"].GetBoolean();
          }

          if (!dr.IsNull("CustomerCardNumber")) {
            customer.CustomerCardNumber = Convert.ToInt32(dr["CustomerCardNumber"].ToString());
          }

          // Because of the ifnull in the query, this test always passes, and a stored NULL arrives
          // as 1900-01-01.
          if (!dr.IsNull("CustomerCardExpirationDate")) {
            customer.CustomerCardExpirationDate = Convert.ToDateTime(dr["CustomerCardExpirationDate"].ToString());
          }

          if (!dr.IsNull("CustomerCardDays")) {
            customer.CustomerCardDays = Convert.ToInt32(dr["CustomerCardDays"].ToString());
          }

          if (!dr.IsNull("CarrierDescription")) {
            customer.CarrierDescription = dr["CarrierDescription"].ToString();
          }

          if (!dr.IsNull("WebSite")) {
            customer.WebSite = dr["WebSite"].ToString();
          }
          
          if (!dr.IsNull("FaceBook")) {
            customer.FaceBook = dr["FaceBook"].ToString();
          }
          
          if (!dr.IsNull("LinkedIn")) {
            customer.LinkedIn = dr["LinkedIn"].ToString();
          }
          
          if (!dr.IsNull("Skype")) {
            customer.Skype = dr["Skype"].ToString();
          }
          
          if (!dr.IsNull("CashRegime")) {
            customer.CashRegime = Convert.ToInt32(dr["CashRegime"].ToString());
          }
          
          if (!dr.IsNull("CustomerCard")) {
            customer.CustomerCard = dr["CustomerCard"].ToString();
          }
          
          // When KeyId is "0", RegionId is forced to 0 whatever is stored. For example, KeyId "0"
          // with RegionId 5 gives 0, and KeyId "12" with RegionId 5 gives 5.
          if (!dr.IsNull("RegionId") && customer.KeyId != "0") {
            customer.RegionId = Convert.ToInt32(dr["RegionId"].ToString());
          }
          else {
            customer.RegionId = 0;
          }

          // PriceLine follows the same rule: a NULL column or KeyId "0" yields 0.
          if (!dr.IsNull("PriceLine") && customer.KeyId != "0")
          {
            customer.PriceLine = Convert.ToInt32(dr["PriceLine"].ToString());
          }
          else
          {
            customer.PriceLine = 0;
          }

          if (!dr.IsNull("IdentificationNumber")) {
            customer.IdentificationNumber = dr["IdentificationNumber"].ToString();
          }

          if (!dr.IsNull("Inactive")) {
            customer.Inactive = dr["Inactive"].GetBoolean();
          }

          if (!dr.IsNull("Grouping")) {
            customer.Grouping = dr["Grouping"].ToString();
          }

          // Guid columns need non-empty text as well as a non-null value. Without the second
          // check, an empty string would make new Guid throw a FormatException.
          if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString())) {
            customer.PictureId = new Guid(dr["PictureId"].ToString());
          }

          if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString())) {
            customer.ThumbId = new Guid(dr["ThumbId"].ToString());
          }

          // The resource Guid read here is what CustomerUpdate and CustomerDelete later hand back
          // to SchedulerResourceProvider.
          if (!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString())) {
            customer.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());
          }

          if (!dr.IsNull("DeliveryOccurrence")) {
            customer.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString();
          }

          if (!dr.IsNull("BioGuid")) {
            customer.BioGuid = dr["BioGuid"].ToString();
          }

          if (!dr.IsNull("SalesZoneId")) {
            customer.SalesZoneId = Convert.ToInt32(dr["SalesZoneId"].ToString());
          }

          if (!dr.IsNull("EntityType")) {
            customer.EntityType = Convert.ToInt32(dr["EntityType"].ToString());
          }

          if (!dr.IsNull("BankAccount")) {
            customer.BankAccount = Convert.ToInt32(dr["BankAccount"].ToString());
          }

          if (!dr.IsNull("Insurance")) {
            customer.Insurance = dr["Insurance"].ToString();
          }

          if (!dr.IsNull("EntityGuid")) {
            // EntityGuid is read here but not written by CustomerUpdate. Text that is not a valid
            // Guid makes Guid.Parse throw, and that exception is logged and rethrown below.
            customer.Guid = Guid.Parse(dr["EntityGuid"].ToString());
          }

          // Types is set only when this KeyId has links; otherwise it keeps the default from new
          // Entity().
          if (dicEntitiesTypes.ContainsKey(customer.KeyId)) {
            customer.Types = dicEntitiesTypes[customer.KeyId];
          }

          return customer;
        } 
        else {
          // Callers tell a missing customer apart by this null, since no exception is raised for a
          // missing row.
          return null;
        }
      }
      catch (Exception ex) {
        // Database errors and every conversion failure above end up here and are passed on to the
        // caller.
        Log.Write(ex);
        throw ex;
      }
    }
  }
}
