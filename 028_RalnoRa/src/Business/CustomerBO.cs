/*
 * Wraps customer data access in one business object. Insert, update, delete and lookups are passed
 * straight to Db. Card numbers, balances, key ranges, document checks and key renames use SQL
 * built in this class, and every string argument placed inside a quoted SQL literal goes through
 * EscapeSql first. LoadByCustomerCard and the buffered path of GetCustomersBetween read the
 * in-memory GlobalVars.GlobalListEntity instead of the database, so they see whatever that list
 * holds. On error, some methods return null, 0, true or false and others rethrow, so a caller must
 * know which default each failure produces.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class CustomerBO
    {
        /// <summary>
        /// Shared object handed out by GetInstance; it is created on the first call and then kept
        /// for the life of the process.
        /// </summary>
        private static CustomerBO _instance;

        /// <summary>
        /// Holds the entity given to the constructor or set through Customer; none of the Db
        /// methods below read it, since each takes its entity as a parameter.
        /// </summary>
        Entities.Entity _customer;

        public CustomerBO()
        {
        }

        public CustomerBO(Entity customer)
        {
            _customer = customer;
        }

        /// <summary>
        /// Lazily creates the shared object with the parameterless constructor, so its Customer
        /// starts null and any value set on it is seen by every later caller of GetInstance.
        /// </summary>
        public static CustomerBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new CustomerBO();
            }

            return _instance;
        }

        public Entity Customer
        {
            get { return _customer; }
            set { _customer = value; }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, for example
        /// it's becomes it''s; null passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// DbInsert, DbUpdate, DbDelete and both DbSelect overloads forward to Data.Db and return
        /// its result unchanged.
        /// </summary>
        public int DbInsert(Entity customer)
        {
            return Data.Db.CustomerInsert(customer);
        }

        public int DbUpdate(Entity customer)
        {
            return Data.Db.CustomerUpdate(customer);
        }

        public int DbDelete(Entity customer)
        {
            return Data.Db.CustomerDelete(customer);
        }

        public Entity DbSelect(int customerId)
        {
            return Data.Db.CustomerSelect(customerId);
        }

        public Entity DbSelect(string customerKeyId)
        {
            return Data.Db.CustomerSelect(customerKeyId);
        }

        /// <summary>
        /// Returns the same Db.CustomerSelectAll result as GetAllEntities; the two names are
        /// interchangeable.
        /// </summary>
        public List<Entity> GetAllCustomers()
        {
            return Db.CustomerSelectAll();
        }

       

        public List<Entity> GetAllEntities()
        {
            return Db.CustomerSelectAll();
        }

        /// <summary>
        /// Counts entities whose Name is not empty and whose KeyId is not '0'. The result is 0 when
        /// no table comes back.
        /// </summary>
        public int PaginatorQuantity()
        {
            var tab = Db.CurrentDatabase.GetDataTable("SELECT COUNT(Id) AS QNT FROM Entities where Name != '' and KeyId != '0' ");
            if (tab != null)
            {
                // COUNT produces a single row, so the last row is that row; the value goes through
                // its string form before conversion to int.
                return Convert.ToInt32(tab.Rows[tab.Rows.Count - 1]["QNT"].ToString());
            }
            return 0;
        }

        /// <summary>
        /// Finds the customer holding a card number in two steps: read KeyId by card number, then
        /// load the full entity with DbSelect(string).
        /// </summary>
        public Entity GetCustomerByCardNumber(int cardNumber)
        {
            // cardNumber is an int, so it is concatenated without quotes or escaping.
            var query = "select KeyId FROM Entities where CustomerCardNumber = " + cardNumber + ";";

            try
            {
                var dr = Db.CurrentDatabase.GetDataRow(query);
                var entity = this.DbSelect(dr["KeyId"].ToString());
                return entity;

            }
            catch(Exception ex)
            {
                // Any exception, whether from the query, from reading KeyId or from DbSelect,
                // turns into null, so "no such card" and "lookup failed" look the same to callers.
                return null;
            }



        }

        /// <summary>
        /// Gives cust a card number and saves it. Any existing holder of the number blocks the
        /// call, including cust itself, unlike VerifyAssociateCard.
        /// </summary>
        public void AssociateCard(Entity cust, int cardNumber)
        {
            var repeated = GetCustomerByCardNumber(cardNumber);
            if(repeated != null)
            {
                // The message text comes from the localization table entry 14141.
                throw new Exception(RalnoRa.Utils.Localization.Language.Translate(14141));
            }

            // The number is set on the entity before DbUpdate, so if the update fails the
            // in-memory entity already carries the new number.
            cust.CustomerCardNumber = cardNumber;
            DbUpdate(cust);
        }


        /// <summary>
        /// Returns true when the number is taken by a different customer. Example: card 500 held by
        /// key "12": checking for key "12" gives false, checking for key "30" gives true. A free
        /// number, or a failed lookup, gives false.
        /// </summary>
        public bool VerifyAssociateCard(Entity cust, int cardNumber)
        {
            var repeated = GetCustomerByCardNumber(cardNumber);
            if (repeated != null && repeated.KeyId != cust.KeyId)
            {
                return true;
            }
            return false;

        }


        /// <summary>
        /// Sums the customer's checking-account movements: type C rows add, type D rows subtract,
        /// and any other type counts as 0. Example: C 100.00 and D 30.50 give 69.50.
        /// </summary>
        public decimal GetCustomerBalance(string customerKeyId)
        {
            // Each Total is rounded to 2 decimals before summing. ifnull makes a customer with no
            // rows return 0 instead of NULL.
            var query =
                @"
				SELECT ifnull(sum( CASE
				    WHEN Type = 'C' THEN( (Round((Total + 0.000000),2) )) 
				    WHEN Type = 'D' THEN( ( -1 ) * ( Round((Total + 0.000000),2) )  )  
				    ELSE 0.000000 
				    END ),0)  AS Balance
				    FROM CheckingAccountCustomers
				    WHERE CustomerKeyId = '<<KEYID>>';";
            // The key replaces the placeholder after escaping, so a quote in the key cannot end
            // the string literal.
            query = query.Replace("<<KEYID>>", EscapeSql(customerKeyId));
            try
            {
                var dr = Db.CurrentDatabase.GetDataRow(query);
                // The sum is read back as text and parsed with StringUtils.StringToDecimal, not
                // cast directly.
                decimal balance = StringUtils.StringToDecimal(dr["Balance"].ToString());
                return balance;
            }
            catch (Exception ex)
            {
                // Failures are logged and reported as a zero balance, which a caller cannot tell
                // apart from a real zero.
                Log.Write(ex);
                return 0;
            }

        }

        /// <summary>
        /// Looks the card code up in GlobalVars.GlobalListEntity, not in the database, and returns
        /// the first match or null.
        /// </summary>
        public RalnoRa.Entities.Entity LoadByCustomerCard(string customerCard)
        {
            // Only the empty string returns early; a null argument reaches the search and is
            // compared like any other value.
            if (customerCard == "") { return null; }
            
            var customer = GlobalVars.GlobalListEntity.FirstOrDefault(o => o.CustomerCard == customerCard);
            return customer;
        }

        /// <summary>
        /// Only the date part of each DateTime is passed on, as yyyy-MM-dd text; the
        /// notOverDueDocuments flag is forwarded unchanged to Db.GetCustomerOverDueDocuments.
        /// </summary>
        public DataTable GetCustomerOverDueDocuments(string customerKeyId, DateTime inicialDate, DateTime finalDate, bool notOverDueDocuments)
        {
            var ini = inicialDate.ToString("yyyy-MM-dd");
            var fini = finalDate.ToString("yyyy-MM-dd");

            return Db.GetCustomerOverDueDocuments(customerKeyId, ini, fini, notOverDueDocuments);
        }

        /// <summary>
        /// Delegates to the current database; the meaning of "free" is decided there.
        /// </summary>
        public string GetNextFreeCustomerId()
        {
            return Db.CurrentDatabase.GetNextFreeCustomerId();
        }

        /// <summary>
        /// Returns entities whose numeric KeyId falls in the inclusive range firstKeyId..lastKeyId,
        /// from memory when buffer is true or from the Entities table otherwise.
        /// </summary>
        public List<Entity> GetCustomersBetween(string firstKeyId, string lastKeyId, bool buffer = true)
        {
            List<Entity> result = new List<Entity>();

            // Buffered path: scans GlobalVars.GlobalListEntity in list order and skips any entity
            // whose KeyId is not an integer. Example: range "10".."20" over keys 9, 15, A3 and 20
            // returns 15 and 20.
            if (buffer) //GlobalListEntity
            {
                int nInt;
                for (int i = 0; i < GlobalVars.GlobalListEntity.Count; i++)
                {
                    if (Int32.TryParse(GlobalVars.GlobalListEntity[i].KeyId, out nInt))
                    {
                        // The bounds are converted inside the loop, only after some key parses. A
                        // null bound converts to 0, and non-numeric bound text throws
                        // FormatException out of the method.
                        if (nInt >= Convert.ToInt32(firstKeyId) && nInt <= Convert.ToInt32(lastKeyId))
                        {
                            result.Add(GlobalVars.GlobalListEntity[i]);
                        }
                    }
                }
                return result;
            }
            else
            {
                Entity obj;
                DataTable dataTable;
                // Database path: selects the full column list of Entities.
                // CustomerCardExpirationDate is wrapped in ifnull, so it never reads back as NULL
                // and defaults to 1900-01-01.
                string query =
                @"Select         Id, KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber
                    , Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail
                    , Obs, DefaultRetailPrice, DefaultPaymentType, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password
                    , Latitude, Longitude, AlertCredit, DeliveryTaxItemId, HoldingTax, HoldingTaxAmount, HoldingTaxType, PicturePath
                    , AlertMessage, ForbiddenDocuments, DefaultPaymentMode, SalesMan, Gender, CustomerCardNumber, ifnull(CustomerCardExpirationDate, '1900-01-01') as CustomerCardExpirationDate
                    , CustomerCardDays, CarrierDescription, WebSite, FaceBook, LinkedIn, Skype, CashRegime, CustomerCard, RegionId, PriceLine, IdentificationNumber, SyncStamp 
                    , Inactive, Grouping, PictureId, ThumbId, SchedulerResource 
                    , DeliveryOccurrence, BioGuid, SalesZoneId, EntityType, Insurance,EntityGuid 
                    FROM Entities ";

                // The range filter is applied only when both bounds are non-empty; otherwise every
                // entity is returned.
                if (!string.IsNullOrEmpty(firstKeyId) && !string.IsNullOrEmpty(lastKeyId))
                {
                    // Both sides are cast to UNSIGNED so keys compare as numbers. As text, "9"
                    // would sort above "10"; as numbers, 9 is below 10.
                    query +=
                    @" WHERE 
                       CAST(KeyId AS UNSIGNED) >= CAST('" + EscapeSql(firstKeyId) + @"' AS UNSIGNED) 
                     AND 
                     CAST(KeyId AS UNSIGNED) <= CAST('" + EscapeSql(lastKeyId) + @"' AS UNSIGNED) ";
                }

                // Rows come back ordered by Id, not by KeyId.
                query +=
                @"    ORDER BY Id;";

                try
                {
                    dataTable = Db.CurrentDatabase.GetDataTable(query);
                    // A null table makes the method return null, while a table with no rows gives
                    // an empty list; callers must handle both.
                    if (dataTable != null)
                    {
                        for (int num = 0; num < dataTable.Rows.Count; num++)
                        {
                            DataRow r = dataTable.Rows[num];
                            obj = new Entity();

                            // Id is converted without a null check, so a null Id throws. Every
                            // column below is guarded and keeps the Entity default when NULL.
                            obj.Id = Convert.ToInt32(r["Id"].ToString());

                            if (!r.IsNull("KeyId"))
                            {
                                obj.KeyId = r["KeyId"].ToString();
                            }
                            if (!r.IsNull("Name"))
                            {
                                obj.Name = r["Name"].ToString();
                            }
                            if (!r.IsNull("Address"))
                            {
                                obj.Address = r["Address"].ToString();
                            }
                            if (!r.IsNull("PostalCode"))
                            {
                                obj.PostalCode = r["PostalCode"].ToString();
                            }
                            if (!r.IsNull("City"))
                            {
                                obj.City = r["City"].ToString();
                            }
                            if (!r.IsNull("State"))
                            {
                                obj.State = r["State"].ToString();
                            }
                            if (!r.IsNull("Country"))
                            {
                                obj.Country = r["Country"].ToString();
                            }
                            if (!r.IsNull("Vat"))
                            {
                                obj.Vat = r["Vat"].ToString();
                            }
                            if (!r.IsNull("BankName"))
                            {
                                obj.BankName = r["BankName"].ToString();
                            }
                            if (!r.IsNull("BankIdentifierCode"))
                            {
                                obj.BankIdentifierCode = r["BankIdentifierCode"].ToString();
                            }
                            if (!r.IsNull("BankIBAN"))
                            {
                                obj.BankIBAN = r["BankIBAN"].ToString();
                            }
                            if (!r.IsNull("BankCardNumber"))
                            {
                                obj.BankCardNumber = r["BankCardNumber"].ToString();
                            }
                            if (!r.IsNull("Phone1"))
                            {
                                obj.Phone1 = r["Phone1"].ToString();
                            }
                            if (!r.IsNull("Phone2"))
                            {
                                obj.Phone2 = r["Phone2"].ToString();
                            }
                            if (!r.IsNull("MobilePhone1"))
                            {
                                obj.MobilePhone1 = r["MobilePhone1"].ToString();
                            }
                            if (!r.IsNull("MobilePhone2"))
                            {
                                obj.MobilePhone2 = r["MobilePhone2"].ToString();
                            }
                            if (!r.IsNull("Fax1"))
                            {
                                obj.Fax1 = r["Fax1"].ToString();
                            }
                            if (!r.IsNull("Fax2"))
                            {
                                obj.Fax2 = r["Fax2"].ToString();
                            }
                            if (!r.IsNull("Email1"))
                            {
                                obj.Email1 = r["Email1"].ToString();
                            }
                            if (!r.IsNull("Email2"))
                            {
                                obj.Email2 = r["Email2"].ToString();
                            }
                            if (!r.IsNull("ContactName"))
                            {
                                obj.ContactName = r["ContactName"].ToString();
                            }
                            if (!r.IsNull("ContactPhone"))
                            {
                                obj.ContactPhone = r["ContactPhone"].ToString();
                            }
                            if (!r.IsNull("ContactEmail"))
                            {
                                obj.ContactEmail = r["ContactEmail"].ToString();
                            }
                            if (!r.IsNull("Obs"))
                            {
                                obj.Obs = r["Obs"].ToString();
                            }
                            // Integer columns are parsed from their text form with
                            // Convert.ToInt32, and money columns with StringUtils.StringToDecimal.
                            if (!r.IsNull("DefaultRetailPrice"))
                            {
                                obj.DefaultRetailPrice = Convert.ToInt32(r["DefaultRetailPrice"].ToString());
                            }
                            if (!r.IsNull("DefaultPaymentType"))
                            {
                                obj.DefaultPaymentType = Convert.ToInt32(r["DefaultPaymentType"].ToString());
                            }
                            if (!r.IsNull("LimitCredit"))
                            {
                                obj.LimitCredit = StringUtils.StringToDecimal(r["LimitCredit"].ToString());
                            }
                            if (!r.IsNull("LastPurchase"))
                            {
                                obj.LastPurchase = Convert.ToDateTime(r["LastPurchase"].ToString());
                            }
                            if (!r.IsNull("Balance"))
                            {
                                obj.Balance = StringUtils.StringToDecimal(r["Balance"].ToString());
                            }
                            if (!r.IsNull("Discount"))
                            {
                                obj.Discount = Convert.ToInt32(r["Discount"].ToString());
                            }
                            if (!r.IsNull("DateOfBirth"))
                            {
                                obj.DateOfBirth = Convert.ToDateTime(r["DateOfBirth"].ToString());
                            }
                            if (!r.IsNull("Password"))
                            {
                                obj.Password = r["Password"].ToString();
                            }
                            if (!r.IsNull("Latitude"))
                            {
                                obj.Latitude = r["Latitude"].ToString();
                            }
                            if (!r.IsNull("Longitude"))
                            {
                                obj.Longitude = r["Longitude"].ToString();
                            }
                            if (!r.IsNull("AlertCredit"))
                            {
                                obj.AlertCredit = StringUtils.StringToDecimal(r["AlertCredit"].ToString());
                            }
                            if (!r.IsNull("DeliveryTaxItemId"))
                            {
                                obj.DeliveryTaxItemId = Convert.ToInt32(r["DeliveryTaxItemId"].ToString());
                            }
                            if (!r.IsNull("HoldingTax"))
                            {
                                // HoldingTax, AlertMessage, ForbiddenDocuments and Inactive are
                                // read with DbUtil.GetBoolean. Gender instead uses
                                // Convert.ToBoolean on the text, which accepts only True or False
                                // spellings.
                                obj.HoldingTax = Data.DbUtil.GetBoolean(r["HoldingTax"]);
                            }
                            if (!r.IsNull("HoldingTaxAmount"))
                            {
                                obj.HoldingTaxAmount = StringUtils.StringToDecimal(r["HoldingTaxAmount"].ToString());
                            }
                            if (!r.IsNull("HoldingTaxType"))
                            {
                                obj.HoldingTaxType = Convert.ToInt32(r["HoldingTaxType"].ToString());
                            }
                            if (!r.IsNull("PicturePath"))
                            {
                                obj.PicturePath = r["PicturePath"].ToString();
                            }
                            if (!r.IsNull("AlertMessage"))
                            {
                                obj.AlertMessage = Data.DbUtil.GetBoolean(r["AlertMessage"]);
                            }
                            if (!r.IsNull("ForbiddenDocuments"))
                            {
                                obj.ForbiddenDocuments = Data.DbUtil.GetBoolean(r["ForbiddenDocuments"]);
                            }
                            if (!r.IsNull("DefaultPaymentMode"))
                            {
                                obj.DefaultPaymentMode = Convert.ToInt32(r["DefaultPaymentMode"].ToString());
                            }
                            if (!r.IsNull("SalesMan"))
                            {
                                obj.SalesMan = Convert.ToInt32(r["SalesMan"].ToString());
                            }
                            if (!r.IsNull("Gender"))
                            {
                                obj.Gender = Convert.ToBoolean(r["Gender"].ToString());
                            }
                            if (!r.IsNull("CustomerCardNumber"))
                            {
                                obj.CustomerCardNumber = Convert.ToInt32(r["CustomerCardNumber"].ToString());
                            }
                            if (!r.IsNull("CustomerCardExpirationDate"))
                            {
                                obj.CustomerCardExpirationDate = Convert.ToDateTime(r["CustomerCardExpirationDate"].ToString());
                            }
                            if (!r.IsNull("CustomerCardDays"))
                            {
                                obj.CustomerCardDays = Convert.ToInt32(r["CustomerCardDays"].ToString());
                            }
                            if (!r.IsNull("CarrierDescription"))
                            {
                                obj.CarrierDescription = r["CarrierDescription"].ToString();
                            }
                            if (!r.IsNull("WebSite"))
                            {
                                obj.WebSite = r["WebSite"].ToString();
                            }
                            if (!r.IsNull("FaceBook"))
                            {
                                obj.FaceBook = r["FaceBook"].ToString();
                            }
                            if (!r.IsNull("LinkedIn"))
                            {
                                obj.LinkedIn = r["LinkedIn"].ToString();
                            }
                            if (!r.IsNull("Skype"))
                            {
                                obj.Skype = r["Skype"].ToString();
                            }
                            if (!r.IsNull("CashRegime"))
                            {
                                obj.CashRegime = Convert.ToInt32(r["CashRegime"].ToString());
                            }
                            if (!r.IsNull("CustomerCard"))
                            {
                                obj.CustomerCard = r["CustomerCard"].ToString();
                            }
                            if (!r.IsNull("RegionId"))
                            {
                                obj.RegionId = Convert.ToInt32(r["RegionId"].ToString());
                            }
                            if (!r.IsNull("PriceLine"))
                            {
                                obj.PriceLine = Convert.ToInt32(r["PriceLine"].ToString());
                            }
                            if (!r.IsNull("IdentificationNumber"))
                            {
                                obj.IdentificationNumber = r["IdentificationNumber"].ToString();
                            }
                            if (!r.IsNull("SyncStamp"))
                            {
                                obj.SyncStamp = Convert.ToDateTime(r["SyncStamp"].ToString());
                            }
                            if (!r.IsNull("Inactive"))
                            {
                                obj.Inactive = Data.DbUtil.GetBoolean(r["Inactive"]);
                            }
                            if (!r.IsNull("Grouping"))
                            {
                                obj.Grouping = r["Grouping"].ToString();
                            }
                            // The Guid columns are parsed only when their text is non-empty, so an
                            // empty string leaves the default Guid rather than throwing.
                            if (!r.IsNull("PictureId") && !String.IsNullOrEmpty(r["PictureId"].ToString()))
                            {
                                obj.PictureId = new Guid(r["PictureId"].ToString());
                            }
                            if (!r.IsNull("ThumbId") && !String.IsNullOrEmpty(r["ThumbId"].ToString()))
                            {
                                obj.ThumbId = new Guid(r["ThumbId"].ToString());
                            }
                            if (!r.IsNull("SchedulerResource") && !String.IsNullOrEmpty(r["SchedulerResource"].ToString()))
                            {
                                obj.SchedulerResource = new Guid(r["SchedulerResource"].ToString());
                            }
                            if (!r.IsNull("DeliveryOccurrence"))
                            {
                                obj.DeliveryOccurrence = r["DeliveryOccurrence"].ToString();
                            }
                            if (!r.IsNull("BioGuid"))
                            {
                                obj.BioGuid = r["BioGuid"].ToString();
                            }
                            if (!r.IsNull("SalesZoneId"))
                            {
                                obj.SalesZoneId = Convert.ToInt32(r["SalesZoneId"].ToString());
                            }
                            if (!r.IsNull("EntityType"))
                            {
                                obj.EntityType = Convert.ToInt32(r["EntityType"].ToString());
                            }
                            if (!r.IsNull("Insurance"))
                            {
                                obj.Insurance = r["Insurance"].ToString();
                            }
                            // EntityGuid lands in the Guid property; any non-null text that is not
                            // a valid Guid makes Guid.Parse throw.
                            if (!r.IsNull("EntityGuid"))
                            {
                                obj.Guid = Guid.Parse(r["EntityGuid"].ToString());
                            }

                            result.Add(obj);
                        }
                        return result;
                    }
                    return null;

                }
                catch (Exception ex)
                {
                    // Exceptions from the query or from mapping any row leave the method, so a
                    // single bad row fails the whole call.
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Reports whether the key appears in any of the four document or receipt header tables.
        /// UNION ALL keeps every matching Id, and the outer Count adds them up.
        /// </summary>
        public bool HasDocumentsAssociatedCustomer(string keyId)
        {
            try
            {
                keyId = EscapeSql(keyId);
                // Each subquery selects only Id, so the union has one column and the count is the
                // total number of matches across all four tables.
                var query =
@"select Count(Id) from ( 
	select Id from DocumentsHeaders where EntityKeyId = '" + keyId + @"' 
	 union all 
	select        Id from docheaderscanceled where EntityKeyId = '" + keyId + @"' 
	 union all  
	select Id from docheadersmanual where EntityKeyId = '" + keyId + @"'
    union all 
    select Id from ReceiptsHeaders where EntityKeyId = '" + keyId + @"') as tab";

                var dr = Db.CurrentDatabase.GetDataRow(query);
                int quant = Convert.ToInt32(dr[0].ToString());
                // Any count above zero, even a single receipt, means true.
                if (quant != 0)
                {
                    return true;
                }
                return false;

            }
            catch
            {
                // On any error the answer is true, so a failed check is treated as "has
                // documents".
                return true;
            }
        }

        /// <summary>
        /// Same four-table count as HasDocumentsAssociatedCustomer, matched on EntityVat instead of
        /// EntityKeyId.
        /// </summary>
        public bool HasDocumentsAssociatedVat(string vat)
        {
            try
            {
                vat = EscapeSql(vat);
                var query =
@"select Count(Id) from ( 
	select Id from DocumentsHeaders where EntityVat = '" + vat + @"' 
	 union all 
	select        Id from docheaderscanceled where EntityVat = '" + vat + @"' 
	 union all  
	select Id from docheadersmanual where EntityVat = '" + vat + @"'
   union all 
    select Id from receiptsheaders where EntityVat = '" + vat + @"') as tab";

                var dr = Db.CurrentDatabase.GetDataRow(query);
                int quant = Convert.ToInt32(dr[0].ToString());
                if (quant != 0)
                {
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // Unlike the key-based check, an error here yields false, meaning "no documents".
                return false;
            }
        }




        /// <summary>
        /// Renames a customer key everywhere it is stored: first in a fixed set of tables through
        /// one batched command, then in any extra-field tables defined for Entity. It returns true
        /// or rethrows; it never returns false.
        /// </summary>
        public bool UpdateCustomersKeyId(string newCustomerKeyId, string oldCustomerKeyId)
        {
            try
            {
                // Each statement rewrites the key column of one table from the old value to the
                // new one. Most tables name the column EntityKeyId; CheckingAccountCustomers,
                // CRM_History and CustomersContacts use CustomerKeyId.
                var query =
@"UPDATE DocumentsHeaders SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
									UPDATE DocHeadersCanceled SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
									UPDATE DocHeadersManual SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
                                    UPDATE DocumentsHeadersSub SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';

									UPDATE DocumentsBodys SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
									UPDATE DocBodysCanceled SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
									UPDATE DocBodysManual SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';
                                    UPDATE DocumentsBodysSub SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';

									UPDATE ReceiptsHeaders SET 
									EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									where EntityKeyId = '<<OLDCUSTOMERKEYID>>';

									UPDATE CheckingAccountCustomers SET 
									CustomerKeyId = '<<NEWCUSTOMERKEYID>>'
									where CustomerKeyId = '<<OLDCUSTOMERKEYID>>';

									UPDATE CRM_History
									   SET CustomerKeyId = '<<NEWCUSTOMERKEYID>>'
									 WHERE CustomerKeyId = '<<OLDCUSTOMERKEYID>>';

									UPDATE CustomersContacts
									   SET CustomerKeyId = '<<NEWCUSTOMERKEYID>>'
									 WHERE CustomerKeyId = '<<OLDCUSTOMERKEYID>>';
                    
                                    UPDATE businessaccountledger
									   SET EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									 WHERE EntityKeyId = '<<OLDCUSTOMERKEYID>>';
                                            
                                    UPDATE entityaddresses
                                        SET EntityKeyId = '<<NEWCUSTOMERKEYID>>'
                                    WHERE EntityKeyId = '<<OLDCUSTOMERKEYID>>';

                                    UPDATE EntitiesTypes
										SET EntityKeyId = '<<NEWCUSTOMERKEYID>>'
									WHERE EntityKeyId = '<<OLDCUSTOMERKEYID>>';
                                    ";

                // Both keys are escaped once and then substituted into every statement of the
                // batch.
                query = query.Replace("<<NEWCUSTOMERKEYID>>", EscapeSql(newCustomerKeyId));
                query = query.Replace("<<OLDCUSTOMERKEYID>>", EscapeSql(oldCustomerKeyId));

                var dbCurrent = Db.CurrentDatabase;

                // The fixed-table batch runs before the extra-field updates, so an error in the
                // later loop leaves the batch already executed.
                dbCurrent.ExecuteCommand(query);

                //atualizar campos    
                var extraFieldsDp = new ExtraTablesAndFieldsSettingsProvider();
                // Loads the extra-table settings stored for the type name Entity, with the
                // category argument 2, and updates each table they describe.
                var datasEntity = extraFieldsDp.GetAll(typeof(Entities.Entity).Name, 2);
                foreach (var dataEntity in datasEntity)
                {
                    // Each setting's Data is JSON describing an extra-field table;
                    // GetFullTableName gives the table to update.
                    var extraFieldstable = Newtonsoft.Json.JsonConvert.DeserializeObject<ExtraFieldsTable>(dataEntity.Data);

                    var tableName = extraFieldstable.GetFullTableName();
                    // Reads the UniqueKeyId attribute on Entity. Only the first one found is used,
                    // and its KeyProperties list the columns that hold the key.
                    var uniqueKeyId = typeof(Entities.Entity).GetCustomAttributes(typeof(UniqueKeyId), true).Cast<UniqueKeyId>().Select(x => x);
                    if (uniqueKeyId != null && uniqueKeyId.Count() > 0)
                    {
                        foreach (var columnType in uniqueKeyId.ElementAt(0).KeyProperties)
                        {
                            // The column name is the type name, an underscore and the key
                            // property, for example Entity_ followed by that property.
                            var columnName = typeof(Entities.Entity).Name + "_" + columnType;

                            if (!String.IsNullOrEmpty(tableName) && !String.IsNullOrEmpty(columnName))
                            {
                                var queryUpd =
                                @"UPDATE <<TABLENAME>> 
                                    SET <<COLUMNAME>> = '<<NEWCUSTOMERKEYID>>' 
                                WHERE <<COLUMNAME>> = '<<OLDCUSTOMERKEYID>>';";

                                // Table and column names are inserted without quoting, so they
                                // must already be valid SQL identifiers; only the two key values
                                // are escaped.
                                queryUpd = queryUpd.Replace("<<TABLENAME>>", tableName);
                                queryUpd = queryUpd.Replace("<<COLUMNAME>>", columnName);
                                queryUpd = queryUpd.Replace("<<NEWCUSTOMERKEYID>>", EscapeSql(newCustomerKeyId));
                                queryUpd = queryUpd.Replace("<<OLDCUSTOMERKEYID>>", EscapeSql(oldCustomerKeyId));
                                Db.CurrentDatabase.ExecuteCommand(queryUpd);
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Checks for an Entities row whose keyid equals the given key, escaped and quoted.
        /// </summary>
        public bool CheckIfExists(string customerKeyId)
        {
            try
            {
                string query = string.Format("select KeyId FROM Entities where keyid = '{0}';", EscapeSql(customerKeyId));
                var dr = Db.CurrentDatabase.GetDataRow(query);

                // A row counts only if it exists and its KeyId is neither NULL nor empty text.
                if (dr != null && !dr.IsNull("KeyId") && !String.IsNullOrEmpty(dr["KeyId"].ToString()))
                {
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // Any error is reported as "does not exist".
                return false;
            }
        }
    }
}
