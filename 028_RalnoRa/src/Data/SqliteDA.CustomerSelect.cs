/*
 * Loads one customer row from the Entities table in SQLite and turns it into an Entity, looking it
 * up either by numeric Id or by string KeyId. Both overloads follow the same path. They get the
 * entity-type dictionary from EntityTypesProvider, run a parameterized select through GetDataRow,
 * and return null when no row comes back. Otherwise they copy each non-null column into the
 * Entity, converting text to int, decimal, DateTime, bool or Guid as each property needs. The
 * Types lookup runs last because it is keyed by KeyId. Any exception is written to Log and thrown
 * again to the caller.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using Mono.Data.Sqlite;
using RalnoRa.Utils;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// Returns the Entity whose Id column equals customerId, or null when GetDataRow yields no
		/// row. Conversion failures on any column surface as exceptions rather than a partially
		/// filled result.
		/// </summary>
		public Entity CustomerSelect(int customerId)
		{
			Entity customer;
		    DataRow dr;

			SqliteParameter[] spams = new SqliteParameter [1];

			// The type dictionary is loaded before the query runs, so it is built even when no
			// customer is found. Its outer key is a KeyId string and its value maps ints to
			// EntityTypes for that customer.
			EntityTypesProvider entityListTypes = new EntityTypesProvider();
			Dictionary<string, Dictionary<int, EntityTypes>> dicList = entityListTypes.GetDicEntityListTypes();

			// KeyId is selected instead of Id because Id comes from the argument. SyncStamp is not
			// selected here, unlike in the KeyId overload, so it keeps the Entity default on this
			// path. ifnull swaps a NULL card expiration for the text 1900-01-01.
			string query = "Select " +
							"	KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber " +
							"	, Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail " +
							"	, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password " +
							"	, Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath, AlertMessage, ForbiddenDocuments " +
							"	, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate " +
							"	, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, Inactive, Grouping, PictureId, ThumbId, SchedulerResource " +
							"	, DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid " +
							"  from Entities" +
							"  Where" +
							"    Id = @p_id;";
			try
			{
				// The parameter name must match @p_id in the query text, or the Where clause gets
				// no value.
				spams[0] = new SqliteParameter ("@p_id", DbType.Int32);
				spams[0].Value = customerId;

				dr = GetDataRow(query, spams);
				// A null row means no match. The caller gets null, not an exception, and the catch
				// block is not reached.
				if(dr!=null)
				{
                    customer = new Entity();

					// Id is taken from the argument rather than read back from the row, since the
					// row was matched on it.
					customer.Id = customerId;

					// Every property below is assigned only when its column is non-NULL, so a NULL
					// leaves whatever default Entity gives that property.
					if(!dr.IsNull("KeyId"))
						customer.KeyId = dr["KeyId"].ToString();

					if(!dr.IsNull("Name"))
						customer.Name = dr["Name"].ToString();

					if(!dr.IsNull("Address"))
						customer.Address = dr["Address"].ToString();

					if(!dr.IsNull("PostalCode"))
						customer.PostalCode = dr["PostalCode"].ToString();

					if(!dr.IsNull("City"))
						customer.City = dr["City"].ToString();

					if(!dr.IsNull("State"))
						customer.State = dr["State"].ToString();

					if(!dr.IsNull("Country"))
						customer.Country = dr["Country"].ToString();

					if(!dr.IsNull("Vat"))
						customer.Vat = dr["Vat"].ToString();

					if(!dr.IsNull("BankName"))
						customer.BankName = dr["BankName"].ToString();

					if(!dr.IsNull("BankIdentifierCode"))
						customer.BankIdentifierCode = dr["BankIdentifierCode"].ToString();

					if(!dr.IsNull("BankIBAN"))
						customer.BankIBAN = dr["BankIBAN"].ToString();

					if(!dr.IsNull("BankCardNumber"))
						customer.BankCardNumber = dr["BankCardNumber"].ToString();

					if(!dr.IsNull("Phone1"))
						customer.Phone1 = dr["Phone1"].ToString();

					if(!dr.IsNull("Phone2"))
						customer.Phone2 = dr["Phone2"].ToString();

					if(!dr.IsNull("Phone3"))
						customer.Phone3 = dr["Phone3"].ToString();

					if(!dr.IsNull("Phone4"))
						customer.Phone4 = dr["Phone4"].ToString();

					if(!dr.IsNull("MobilePhone1"))
						customer.MobilePhone1 = dr["MobilePhone1"].ToString();

					if(!dr.IsNull("MobilePhone2"))
						customer.MobilePhone2 = dr["MobilePhone2"].ToString();

					if(!dr.IsNull("Fax1"))
						customer.Fax1 = dr["Fax1"].ToString();

					if(!dr.IsNull("Fax2"))
						customer.Fax2 = dr["Fax2"].ToString();

					if(!dr.IsNull("Email1"))
						customer.Email1 = dr["Email1"].ToString();

					if(!dr.IsNull("Email2"))
						customer.Email2 = dr["Email2"].ToString();

					if(!dr.IsNull("ContactName"))
						customer.ContactName = dr["ContactName"].ToString();

					if(!dr.IsNull("ContactPhone"))
						customer.ContactPhone = dr["ContactPhone"].ToString();

					if(!dr.IsNull("ContactEmail"))
						customer.ContactEmail = dr["ContactEmail"].ToString();

					if(!dr.IsNull("Obs"))
						customer.Obs = dr["Obs"].ToString();

					// Convert.ToInt32 parses the column's text: "12" becomes 12, while "2.5"
					// raises FormatException and a value beyond the int range raises
					// OverflowException. Either exception ends in the catch block.
					if(!dr.IsNull("DefaultRetailPrice"))
						customer.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());

					if(!dr.IsNull("DefaultPaymentType"))
						customer.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());

					if(!dr.IsNull("LimitCredit"))
						customer.LimitCredit = StringUtils.StringToDecimal(dr["LimitCredit"].ToString());

					// Convert.ToDateTime parses the text using the current culture, so the stored
					// date format has to be one that culture accepts.
					if(!dr.IsNull("LastPurchase"))
						customer.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());

					if(!dr.IsNull("Balance"))
						customer.Balance = StringUtils.StringToDecimal(dr["Balance"].ToString());

					if(!dr.IsNull("Discount"))
						customer.Discount = StringUtils.StringToDecimal(dr["Discount"].ToString());

					if(!dr.IsNull("DateOfBirth"))
						customer.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());

					if(!dr.IsNull("Password"))
						customer.Password = dr["Password"].ToString();

					if(!dr.IsNull("Latitude"))
						customer.Latitude = dr["Latitude"].ToString();

					if(!dr.IsNull("Longitude"))
						customer.Longitude = dr["Longitude"].ToString();

					if(!dr.IsNull("AlertCredit"))
						customer.AlertCredit = StringUtils.StringToDecimal(dr["AlertCredit"].ToString());

					if(!dr.IsNull("DeliveryTaxItemId"))
						customer.DeliveryTaxItemId = Convert.ToInt32(dr["DeliveryTaxItemId"].ToString());

					// Convert.ToBoolean on a string accepts only "True" or "False", ignoring case
					// and surrounding spaces. A stored text such as "1" raises FormatException.
					if(!dr.IsNull("HoldingTax"))
						customer.HoldingTax = Convert.ToBoolean(dr["HoldingTax"].ToString());

					if(!dr.IsNull("HoldingTaxAmount"))
						customer.HoldingTaxAmount = StringUtils.StringToDecimal(dr["HoldingTaxAmount"].ToString());

					if(!dr.IsNull("HoldingTaxType"))
						customer.HoldingTaxType = Convert.ToInt32(dr["HoldingTaxType"].ToString());

					if(!dr.IsNull("PicturePath"))
						customer.PicturePath = dr["PicturePath"].ToString();

					if(!dr.IsNull("AlertMessage"))
						customer.AlertMessage = Convert.ToBoolean(dr["AlertMessage"].ToString());

					if(!dr.IsNull("ForbiddenDocuments"))
						customer.ForbiddenDocuments = Convert.ToBoolean(dr["ForbiddenDocuments"].ToString());

					if(!dr.IsNull("DefaultPaymentMode"))
						customer.DefaultPaymentMode = Convert.ToInt32(dr["DefaultPaymentMode"].ToString());

					if(!dr.IsNull("SalesMan"))
						customer.SalesMan = Convert.ToInt32(dr["SalesMan"].ToString());

					// Only the exact text "0" gives false. Any other non-NULL value, such as "1",
					// "2" or "F", gives true.
					if(!dr.IsNull("Gender"))
						customer.Gender = (dr["Gender"].ToString() == "0" ? false : true);

					if(!dr.IsNull("CustomerCardNumber"))
						customer.CustomerCardNumber = Convert.ToInt32(dr["CustomerCardNumber"].ToString());

					// Because of ifnull in the query this column is never NULL here. A missing
					// expiration arrives as 1900-01-01 and is stored as that date.
					if(!dr.IsNull("CustomerCardExpirationDate"))
						customer.CustomerCardExpirationDate = Convert.ToDateTime(dr["CustomerCardExpirationDate"].ToString());

					if(!dr.IsNull("CustomerCardDays"))
						customer.CustomerCardDays = Convert.ToInt32(dr["CustomerCardDays"].ToString());

					if(!dr.IsNull("CarrierDescription"))
						customer.CarrierDescription = dr["CarrierDescription"].ToString();

					if(!dr.IsNull("WebSite"))
						customer.WebSite = dr["WebSite"].ToString();

					if(!dr.IsNull("FaceBook"))
						customer.FaceBook = dr["FaceBook"].ToString();

					if(!dr.IsNull("LinkedIn"))
						customer.LinkedIn = dr["LinkedIn"].ToString();

					if(!dr.IsNull("Skype"))
						customer.Skype = dr["Skype"].ToString();

					if(!dr.IsNull("CashRegime"))
						customer.CashRegime = Convert.ToInt32(dr["CashRegime"].ToString());

					if(!dr.IsNull("CustomerCard"))
						customer.CustomerCard = dr["CustomerCard"].ToString();

					// This relies on KeyId having been copied from the row earlier, so the order
					// matters. For a row whose KeyId is "0", RegionId becomes 0 even when the
					// column holds a value. A NULL column also gives 0.
					if(!dr.IsNull("RegionId") && customer.KeyId != "0")
						customer.RegionId = Convert.ToInt32(dr["RegionId"].ToString());
					else
						customer.RegionId = 0;

					// The same rule as RegionId: KeyId "0" or a NULL column gives PriceLine 0.
					if(!dr.IsNull("PriceLine") && customer.KeyId != "0")
						customer.PriceLine = Convert.ToInt32(dr["PriceLine"].ToString());
					else
						customer.PriceLine = 0;
				
					if (!dr.IsNull("IdentificationNumber"))
                        customer.IdentificationNumber = dr["IdentificationNumber"].ToString();

					if(!dr.IsNull("Inactive"))
						customer.Inactive = Convert.ToBoolean(dr["Inactive"].ToString());
				
					if(!dr.IsNull("Grouping"))
						customer.Grouping = dr["Grouping"].ToString();

					// An empty string is skipped as well as NULL, so the Guid property keeps its
					// default. Non-empty text that is not a valid Guid makes the constructor throw
					// FormatException.
					if(!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
						customer.PictureId = new Guid(dr["PictureId"].ToString());

					if(!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
						customer.ThumbId = new Guid(dr["ThumbId"].ToString());

					if(!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString()))
						customer.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());

					if(!dr.IsNull("DeliveryOccurrence"))
						customer.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString();

					if(!dr.IsNull("BioGuid"))
						customer.BioGuid = dr["BioGuid"].ToString();

					if(!dr.IsNull("SalesZoneId"))
						customer.SalesZoneId = Convert.ToInt32(dr["SalesZoneId"].ToString());

					if(!dr.IsNull("EntityType"))
						customer.EntityType = Convert.ToInt32(dr["EntityType"].ToString());

					if(!dr.IsNull("BankAccount"))
						customer.BankAccount = Convert.ToInt32(dr["BankAccount"].ToString());

					if (!dr.IsNull("Insurance"))
						customer.Insurance = dr["Insurance"].ToString();

					// This check uses IsNullOrEmpty, so whitespace-only text reaches the Guid
					// constructor and throws. The KeyId overload uses IsNullOrWhiteSpace and skips
					// such text instead.
					if (!dr.IsNull ("EntityGuid") && !string.IsNullOrEmpty (dr ["EntityGuid"].ToString ()))
						customer.Guid = new Guid (dr ["EntityGuid"].ToString ());

					// Types is set only when the dictionary has an entry for this KeyId. Otherwise
					// it keeps the Entity default.
					if (dicList.ContainsKey (customer.KeyId))
						customer.Types = dicList [customer.KeyId];

					return customer;
				}
				else
				{
					return null;
				}
			}
			catch(Exception ex)
			{
				// The exception is logged first and then thrown again, so callers still see the
				// failure.
				Log.Write(ex);
				throw ex;
			}
		}
    /// <summary>
    /// Returns the Entity whose KeyId column equals customerKeyId, or null when no row matches.
    /// Mapping and error handling mirror the Id overload.
    /// </summary>
    public Entity CustomerSelect(string customerKeyId)
		{
        Entity customer;
        DataRow dr;

			SqliteParameter[] spams = new SqliteParameter [1];

			EntityTypesProvider entityListTypes = new EntityTypesProvider();
			Dictionary<string, Dictionary<int, EntityTypes>> dicList = entityListTypes.GetDicEntityListTypes();

			// Id and SyncStamp are selected here. KeyId is omitted because it comes from the
			// argument.
			string query = "Select " +
							"	Id, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber " +
							"	, Phone1, Phone2, Phone3, Phone4, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail " +
							"	, Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password " +
							"	, Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath " +
							"	, AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate " +
							"	, CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp, Inactive, Grouping, PictureId, ThumbId, SchedulerResource " +
							"	, DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, BankAccount, Insurance, EntityGuid " +
							" from Entities" +
							" Where" +
							"	KeyId = @p_KeyId;";

			try
			{
				// The value is bound as text through @p_KeyId, so the key is compared as a string
				// in SQL.
				spams[0] = new SqliteParameter ("@p_KeyId", DbType.String);
				spams[0].Value = customerKeyId;

				dr = GetDataRow(query, spams);
				if(dr!=null)
				{
                    customer = new Entity();

					// KeyId is taken from the argument, so the RegionId and PriceLine checks and
					// the Types lookup all use the caller's value.
					customer.KeyId = customerKeyId;

					// Id is parsed from its text form. A value outside the int range raises
					// OverflowException.
					if(!dr.IsNull("Id"))
						customer.Id = Convert.ToInt32(dr["Id"].ToString());

					if(!dr.IsNull("Name"))
						customer.Name = dr["Name"].ToString();

					if(!dr.IsNull("Address"))
						customer.Address = dr["Address"].ToString();

					if(!dr.IsNull("PostalCode"))
						customer.PostalCode = dr["PostalCode"].ToString();

					if(!dr.IsNull("City"))
						customer.City = dr["City"].ToString();

					if(!dr.IsNull("State"))
						customer.State = dr["State"].ToString();

					if(!dr.IsNull("Country"))
						customer.Country = dr["Country"].ToString();

					if(!dr.IsNull("Vat"))
						customer.Vat = dr["Vat"].ToString();

					if(!dr.IsNull("BankName"))
						customer.BankName = dr["BankName"].ToString();

					if(!dr.IsNull("BankIdentifierCode"))
						customer.BankIdentifierCode = dr["BankIdentifierCode"].ToString();

					if(!dr.IsNull("BankIBAN"))
						customer.BankIBAN = dr["BankIBAN"].ToString();

					if(!dr.IsNull("BankCardNumber"))
						customer.BankCardNumber = dr["BankCardNumber"].ToString();

					if(!dr.IsNull("Phone1"))
						customer.Phone1 = dr["Phone1"].ToString();

					if(!dr.IsNull("Phone2"))
						customer.Phone2 = dr["Phone2"].ToString();

					if(!dr.IsNull("Phone3"))
						customer.Phone3 = dr["Phone3"].ToString();

					if(!dr.IsNull("Phone4"))
						customer.Phone4 = dr["Phone4"].ToString();

					if(!dr.IsNull("MobilePhone1"))
						customer.MobilePhone1 = dr["MobilePhone1"].ToString();

					if(!dr.IsNull("MobilePhone2"))
						customer.MobilePhone2 = dr["MobilePhone2"].ToString();

					if(!dr.IsNull("Fax1"))
						customer.Fax1 = dr["Fax1"].ToString();

					if(!dr.IsNull("Fax2"))
						customer.Fax2 = dr["Fax2"].ToString();

					if(!dr.IsNull("Email1"))
						customer.Email1 = dr["Email1"].ToString();

					if(!dr.IsNull("Email2"))
						customer.Email2 = dr["Email2"].ToString();

					if(!dr.IsNull("ContactName"))
						customer.ContactName = dr["ContactName"].ToString();

					if(!dr.IsNull("ContactPhone"))
						customer.ContactPhone = dr["ContactPhone"].ToString();

					if(!dr.IsNull("ContactEmail"))
						customer.ContactEmail = dr["ContactEmail"].ToString();

					if(!dr.IsNull("Obs"))
						customer.Obs = dr["Obs"].ToString();

					if(!dr.IsNull("DefaultRetailPrice"))
						customer.DefaultRetailPrice = Convert.ToInt32(dr["DefaultRetailPrice"].ToString());

					if(!dr.IsNull("DefaultPaymentType"))
						customer.DefaultPaymentType = Convert.ToInt32(dr["DefaultPaymentType"].ToString());

					if(!dr.IsNull("LimitCredit"))
						customer.LimitCredit = StringUtils.StringToDecimal(dr["LimitCredit"].ToString());

					if(!dr.IsNull("LastPurchase"))
						customer.LastPurchase = Convert.ToDateTime(dr["LastPurchase"].ToString());

					if(!dr.IsNull("Balance"))
						customer.Balance = StringUtils.StringToDecimal(dr["Balance"].ToString());

					if(!dr.IsNull("Discount"))
						customer.Discount = StringUtils.StringToDecimal(dr["Discount"].ToString());

					if(!dr.IsNull("DateOfBirth"))
						customer.DateOfBirth = Convert.ToDateTime(dr["DateOfBirth"].ToString());

					if(!dr.IsNull("Password"))
						customer.Password = dr["Password"].ToString();

					if(!dr.IsNull("Latitude"))
						customer.Latitude = dr["Latitude"].ToString();

					if(!dr.IsNull("Longitude"))
						customer.Longitude = dr["Longitude"].ToString();

					if(!dr.IsNull("AlertCredit"))
						customer.AlertCredit = StringUtils.StringToDecimal(dr["AlertCredit"].ToString());

					if(!dr.IsNull("DeliveryTaxItemId"))
						customer.DeliveryTaxItemId = Convert.ToInt32(dr["DeliveryTaxItemId"].ToString());

					if(!dr.IsNull("HoldingTax"))
						customer.HoldingTax = Convert.ToBoolean(dr["HoldingTax"].ToString());

					if(!dr.IsNull("HoldingTaxAmount"))
						customer.HoldingTaxAmount = StringUtils.StringToDecimal(dr["HoldingTaxAmount"].ToString());

					if(!dr.IsNull("HoldingTaxType"))
						customer.HoldingTaxType = Convert.ToInt32(dr["HoldingTaxType"].ToString());

					if(!dr.IsNull("PicturePath"))
						customer.PicturePath = dr["PicturePath"].ToString();

					if(!dr.IsNull("AlertMessage"))
						customer.AlertMessage = Convert.ToBoolean(dr["AlertMessage"].ToString());

					if(!dr.IsNull("ForbiddenDocuments"))
						customer.ForbiddenDocuments = Convert.ToBoolean(dr["ForbiddenDocuments"].ToString());

					if(!dr.IsNull("DefaultPaymentMode"))
						customer.DefaultPaymentMode = Convert.ToInt32(dr["DefaultPaymentMode"].ToString());

					if(!dr.IsNull("SalesMan"))
						customer.SalesMan = Convert.ToInt32(dr["SalesMan"].ToString());

					if(!dr.IsNull("Gender"))
						customer.Gender = (dr["Gender"].ToString() == "0" ? false : true);

					if(!dr.IsNull("CustomerCardNumber"))
						customer.CustomerCardNumber = Convert.ToInt32(dr["CustomerCardNumber"].ToString());

					if(!dr.IsNull("CustomerCardExpirationDate"))
						customer.CustomerCardExpirationDate = Convert.ToDateTime(dr["CustomerCardExpirationDate"].ToString());

					if(!dr.IsNull("CustomerCardDays"))
						customer.CustomerCardDays = Convert.ToInt32(dr["CustomerCardDays"].ToString());

					if(!dr.IsNull("CarrierDescription"))
						customer.CarrierDescription = dr["CarrierDescription"].ToString();

					if(!dr.IsNull("WebSite"))
						customer.WebSite = dr["WebSite"].ToString();

					if(!dr.IsNull("FaceBook"))
						customer.FaceBook = dr["FaceBook"].ToString();

					if(!dr.IsNull("LinkedIn"))
						customer.LinkedIn = dr["LinkedIn"].ToString();

					if(!dr.IsNull("Skype"))
						customer.Skype = dr["Skype"].ToString();

					if(!dr.IsNull("CashRegime"))
						customer.CashRegime = Convert.ToInt32(dr["CashRegime"].ToString());

					if(!dr.IsNull("CustomerCard"))
						customer.CustomerCard = dr["CustomerCard"].ToString();

					// For the argument "0", RegionId is forced to 0 whatever the column holds.
					if(!dr.IsNull("RegionId") && customer.KeyId != "0")
						customer.RegionId = Convert.ToInt32(dr["RegionId"].ToString());
					else
						customer.RegionId = 0;

					if(!dr.IsNull("PriceLine") && customer.KeyId != "0")
						customer.PriceLine = Convert.ToInt32(dr["PriceLine"].ToString());
					else
						customer.PriceLine = 0;
				
					if(!dr.IsNull("IdentificationNumber"))
						customer.IdentificationNumber = dr["IdentificationNumber"].ToString();

					// This overload alone fills SyncStamp. It is parsed with the current culture
					// like the other dates.
					if(!dr.IsNull("SyncStamp"))
						customer.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());

					if(!dr.IsNull("Inactive"))
						customer.Inactive = Convert.ToBoolean(dr["Inactive"].ToString());
				
					if(!dr.IsNull("Grouping"))
						customer.Grouping = dr["Grouping"].ToString();

					if(!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString()))
						customer.PictureId = new Guid(dr["PictureId"].ToString());

					if(!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString()))
						customer.ThumbId = new Guid(dr["ThumbId"].ToString());

					if(!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString()))
						customer.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());

					if(!dr.IsNull("DeliveryOccurrence"))
						customer.DeliveryOccurrence = dr["DeliveryOccurrence"].ToString();

					if(!dr.IsNull("BioGuid"))
						customer.BioGuid = dr["BioGuid"].ToString();

					if(!dr.IsNull("SalesZoneId"))
						customer.SalesZoneId = Convert.ToInt32(dr["SalesZoneId"].ToString());

					if(!dr.IsNull("EntityType"))
						customer.EntityType = Convert.ToInt32(dr["EntityType"].ToString());

					if(!dr.IsNull("BankAccount"))
						customer.BankAccount = Convert.ToInt32(dr["BankAccount"].ToString());

					if (!dr.IsNull("Insurance"))
						customer.Insurance = dr["Insurance"].ToString();

					// Whitespace-only text is treated like empty here and leaves Guid at its
					// default.
					if (!dr.IsNull ("EntityGuid") && !string.IsNullOrWhiteSpace (dr ["EntityGuid"].ToString ()))
						customer.Guid = new Guid (dr ["EntityGuid"].ToString ());
				
					// The lookup uses the argument directly, which equals the KeyId stored on the
					// customer.
					if (dicList.ContainsKey (customerKeyId))
						customer.Types = dicList [customerKeyId];

					return customer;
				}
				else
				{
					return null;
				}
			}
			catch(Exception ex)
			{
				// The same log-and-throw-again handling as the Id overload.
				Log.Write(ex);
				throw ex;
			}
		}
	}
}
