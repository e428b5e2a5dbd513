/*
 * Reads and writes rows of two SQLite tables, CustomersContacts and CheckingAccountCustomers, for
 * the partial SqliteDA class, using the class's ExecuteCommand and GetDataRow helpers to reach the
 * database. Each method puts its SQL text in a string with named @p_ placeholders, fills a
 * SqliteParameter array whose names must match those placeholders, and hands both to a helper.
 * Write methods pass back the int that ExecuteCommand returns. Select methods turn the single
 * DataRow they get back into a business entity, or return null when there is no row. Any exception
 * is logged through Log.Write and then thrown again, so callers still see it.
 */
using System;
using System.Linq;
using System.Data;
using Mono.Data.Sqlite ;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class SqliteDA 
    {
        /// <summary>
        /// Rewrites every stored column of one CustomersContacts row, found by its Id, from the
        /// values on the given entity. Fields the caller left unset are written as they stand and
        /// overwrite what was there. The return value is whatever ExecuteCommand reports for the
        /// statement.
        /// </summary>
        public int EntityContactsUpdate(EntityContactsBE entityContact)
        {
            // The array length equals the number of placeholders in the SQL, and slots 0 to 23 are
            // all filled below. Adding a column means growing this number, adding a slot and
            // adding the placeholder to the SET list, all three together.
            SqliteParameter[] parameters = new SqliteParameter[24];
            int result;

			

			// Parameters are matched by name, not position, so the order of the SET list does not
			// have to follow the order of the array slots. The WHERE clause limits the update to
			// the row whose Id equals @p_id.
			string cmd = "Update CustomersContacts  " +
			             "  Set       " +
			             "  		CustomerKeyId = @p_customerKeyId, Name = @p_name, Sex = @p_sex, BirthDate = @p_birthDate, Address = @p_address      " +
			             "  		, Phone1 = @p_phone1, Phone2 = @p_phone2, MobilePhone1 = @p_mobilePhone1, MobilePhone2 = @p_mobilePhone2      " +
			             "  		, MobilePhone3 = @p_mobilePhone3, Email1 = @p_email1, Email2 = @p_email2, Email3 = @p_email3      " +
			             "  		, Obs = @p_obs, Title = @p_title, PostalCode = @p_postalCode, State = @p_state, Position = @p_position, FaceBook = @p_faceBook, LinkedIn = @p_linkedIn, Skype = @p_skype      " +
			             "  		, SyncStamp = @p_syncStamp, PicturePath = @p_picturePath   " +
			             "   Where       " +
			             "  		Id = @p_id;";

            try
            {
				
                // Id is only used in the WHERE clause and is never itself changed. An Id that
                // matches no row makes the statement touch nothing, and no error is raised here.
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = entityContact.Id;
                     
                parameters[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                // The entity's EntityKeyId property is stored in the CustomerKeyId column. The
                // select below maps it back the same way, so the two methods must stay in step if
                // either one is renamed.
                parameters[1].Value = entityContact.EntityKeyId;
                parameters[1].Size = 25;
                     
                parameters[2] = new SqliteParameter("@p_name", DbType.String);
                parameters[2].Value = entityContact.Name;
                parameters[2].Size = 50;
                     
                // Sex is sent as a boolean. EntityContactsSelect reads it back by parsing its text
                // form, so a stored value must read as True or False to load again.
                parameters[3] = new SqliteParameter("@p_sex", DbType.Boolean);
                parameters[3].Value = entityContact.Sex;
                     
                // BirthDate is sent with DbType.Date, and the select reads it back through
                // Convert.ToDateTime on its text form.
                parameters[4] = new SqliteParameter("@p_birthDate", DbType.Date);
                parameters[4].Value = entityContact.BirthDate;
                     
                parameters[5] = new SqliteParameter("@p_address", DbType.String);
                parameters[5].Value = entityContact.Address;
                parameters[5].Size = 255;
                     
                parameters[6] = new SqliteParameter("@p_phone1", DbType.String);
                parameters[6].Value = entityContact.Phone1;
                parameters[6].Size = 20;
                     
                parameters[7] = new SqliteParameter("@p_phone2", DbType.String);
                parameters[7].Value = entityContact.Phone2;
                parameters[7].Size = 20;
                     
                parameters[8] = new SqliteParameter("@p_mobilePhone1", DbType.String);
                parameters[8].Value = entityContact.MobilePhone1;
                parameters[8].Size = 20;
                     
                parameters[9] = new SqliteParameter("@p_mobilePhone2", DbType.String);
                parameters[9].Value = entityContact.MobilePhone2;
                parameters[9].Size = 20;
                     
                parameters[10] = new SqliteParameter("@p_mobilePhone3", DbType.String);
                parameters[10].Value = entityContact.MobilePhone3;
                parameters[10].Size = 20;
                     
                parameters[11] = new SqliteParameter("@p_email1", DbType.String);
                parameters[11].Value = entityContact.Email1;
                parameters[11].Size = 50;
                     
                parameters[12] = new SqliteParameter("@p_email2", DbType.String);
                parameters[12].Value = entityContact.Email2;
                parameters[12].Size = 50;
                     
                parameters[13] = new SqliteParameter("@p_email3", DbType.String);
                parameters[13].Value = entityContact.Email3;
                parameters[13].Size = 50;
                     
                parameters[14] = new SqliteParameter("@p_obs", DbType.String);
                parameters[14].Value = entityContact.Obs;
                parameters[14].Size = 4000;
                     
                parameters[15] = new SqliteParameter("@p_title", DbType.String);
                parameters[15].Value = entityContact.Title;
                parameters[15].Size = 255;
                     
                parameters[16] = new SqliteParameter("@p_postalCode", DbType.String);
                parameters[16].Value = entityContact.PostalCode;
                parameters[16].Size = 255;
                     
                parameters[17] = new SqliteParameter("@p_state", DbType.String);
                parameters[17].Value = entityContact.State;
                parameters[17].Size = 255;
                     
                parameters[18] = new SqliteParameter("@p_position", DbType.String);
                parameters[18].Value = entityContact.Position;
                parameters[18].Size = 255;
                     
                // SyncStamp always takes the local clock at the moment of the call, not any value
                // carried by the entity. Two updates of the same row a second apart leave the
                // later time in the column.
                parameters[19] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parameters[19].Value = DateTime.Now;
                     
                // Unlike the earlier string parameters, the social-network and picture-path
                // parameters get no Size set.
                parameters[20] = new SqliteParameter("@p_faceBook", DbType.String);
                parameters[20].Value = entityContact.FaceBook;
                    
                parameters[21] = new SqliteParameter("@p_linkedIn", DbType.String);
                parameters[21].Value = entityContact.LinkedIn;

                parameters[22] = new SqliteParameter("@p_skype", DbType.String);
                parameters[22].Value = entityContact.Skype;

                parameters[23] = new SqliteParameter("@p_picturePath", DbType.String);
                parameters[23].Value = entityContact.PicturePath;

                // The try block covers only building the parameters and running this call. If any
                // step throws, result is never assigned, and the catch handles it.
                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                // The exception is logged here and then thrown on to the caller. A caller that
                // also logs will record the same failure twice.
                Log.Write(ex);
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Deletes the CustomersContacts row whose Id matches the entity's Id. Only the Id is read
        /// from the entity, so an object that carries just an Id is enough. The return value is
        /// passed back unchanged from ExecuteCommand.
        /// </summary>
        public int EntityContactsDelete(EntityContactsBE entityContact)
        {
            
        	
            SqliteParameter[] parameters = new SqliteParameter[1];
            int result;
				

			// Because Id is matched with equality, an Id that is not in the table deletes nothing,
			// and the call still completes without an exception.
			string cmd = "Delete from CustomersContacts  " +
			             "  Where      " +
			             "  		Id = @p_id;";

            try
            {
				
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = entityContact.Id;
                     

                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Loads one CustomersContacts row by Id into a new EntityContactsBE, or returns null when
        /// GetDataRow finds no row. The null is returned from inside the try block. A failed query
        /// therefore surfaces as an exception, never as a null result.
        /// </summary>
        public EntityContactsBE EntityContactsSelect(int entityContactId)
        {
            EntityContactsBE entityContactsBE;
            DataRow row;
            
        	
            SqliteParameter[] parameters = new SqliteParameter[1];
			

			// The column list leaves out SyncStamp, so the entity that comes back carries no sync
			// time from the database.
			string cmd = "Select   " +
			             "  		Id, CustomerKeyId, Name, Sex, BirthDate, Address, Phone1, Phone2, MobilePhone1, MobilePhone2, MobilePhone3  " +
			             "  		, Email1, Email2, Email3, Obs, Title, PostalCode, State, Position, FaceBook, LinkedIn, Skype, PicturePath   " +
			             "  	From CustomersContacts  " +
			             "  	Where      " +
			             "  		Id = @p_id;";

            try
            {
				
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = entityContactId;
                     


                // GetDataRow returns one DataRow, or null. A null row is taken to mean that no
                // contact has this Id.
                row = GetDataRow(cmd, parameters);
                if (row != null)
                {
                    // Each column below is copied only when it is not NULL. For a NULL column the
                    // property keeps whatever default EntityContactsBE gives it, rather than being
                    // set to null explicitly.
                    entityContactsBE = new EntityContactsBE();
                		    if (!row.IsNull("Id"))
                    {
                        // The value is first turned into text and then parsed. A stored 42 becomes
                        // "42" and then the int 42, and text that is not a whole number throws
                        // FormatException.
                        entityContactsBE.Id = Convert.ToInt32(row["Id"].ToString());
                    }
                    if (!row.IsNull("CustomerKeyId"))
                    {
                        entityContactsBE.EntityKeyId = row["CustomerKeyId"].ToString();
                    }
                    if (!row.IsNull("Name"))
                    {
                        entityContactsBE.Name = row["Name"].ToString();
                    }
                    if (!row.IsNull("Sex"))
                    {
                        // Convert.ToBoolean on a string accepts only True or False, in any letter
                        // case. Stored text such as 1 or 0 throws FormatException, which is logged
                        // and rethrown below.
                        entityContactsBE.Sex = Convert.ToBoolean(row["Sex"].ToString());
                    }
                    if (!row.IsNull("BirthDate"))
                    {
                        // The date goes through its text form. Convert.ToDateTime parses that text
                        // with the current culture, so the stored format must be one that culture
                        // can read.
                        entityContactsBE.BirthDate = Convert.ToDateTime(row["BirthDate"].ToString());
                    }
                    if (!row.IsNull("Address"))
                    {
                        entityContactsBE.Address = row["Address"].ToString();
                    }
                    if (!row.IsNull("Phone1"))
                    {
                        entityContactsBE.Phone1 = row["Phone1"].ToString();
                    }
                    if (!row.IsNull("Phone2"))
                    {
                        entityContactsBE.Phone2 = row["Phone2"].ToString();
                    }
                    if (!row.IsNull("MobilePhone1"))
                    {
                        entityContactsBE.MobilePhone1 = row["MobilePhone1"].ToString();
                    }
                    if (!row.IsNull("MobilePhone2"))
                    {
                        entityContactsBE.MobilePhone2 = row["MobilePhone2"].ToString();
                    }
                    if (!row.IsNull("MobilePhone3"))
                    {
                        entityContactsBE.MobilePhone3 = row["MobilePhone3"].ToString();
                    }
                    if (!row.IsNull("Email1"))
                    {
                        entityContactsBE.Email1 = row["Email1"].ToString();
                    }
                    if (!row.IsNull("Email2"))
                    {
                        entityContactsBE.Email2 = row["Email2"].ToString();
                    }
                    if (!row.IsNull("Email3"))
                    {
                        entityContactsBE.Email3 = row["Email3"].ToString();
                    }
                    if (!row.IsNull("Obs"))
                    {
                        entityContactsBE.Obs = row["Obs"].ToString();
                    }
                    if (!row.IsNull("Title"))
                    {
                        entityContactsBE.Title = row["Title"].ToString();
                    }
                    if (!row.IsNull("PostalCode"))
                    {
                        entityContactsBE.PostalCode = row["PostalCode"].ToString();
                    }
                    if (!row.IsNull("State"))
                    {
                        entityContactsBE.State = row["State"].ToString();
                    }
                    if (!row.IsNull("Position"))
                    {
                        entityContactsBE.Position = row["Position"].ToString();
                    }
                    if (!row.IsNull("FaceBook"))
                    {
                        entityContactsBE.FaceBook = row["FaceBook"].ToString();
                    }
                    if (!row.IsNull("LinkedIn"))
                    {
                        entityContactsBE.LinkedIn = row["LinkedIn"].ToString();
                    }
                    if (!row.IsNull("Skype"))
                    {
                        entityContactsBE.Skype = row["Skype"].ToString();
                    }
                    if (!row.IsNull("PicturePath"))
                    {
                        entityContactsBE.PicturePath = row["PicturePath"].ToString();
                    }


                    // The return sits inside the try block, so the method gives back a result only
                    // after every column has been converted without error.
                    return entityContactsBE;
                }
                else
                {
                    // No matching row gives null, so callers must test for null before using the
                    // result.
                    return null;
                }

                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


        

        /// <summary>
        /// Adds one row to CheckingAccountCustomers built from the given entity and passes back
        /// ExecuteCommand's int. The column list has no Id, so the database supplies the Id of the
        /// new row. As with the other writes, SyncStamp is set to the current local time.
        /// </summary>
        public int CheckingAccountCustomersInsert(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            SqliteParameter[] parameters = new SqliteParameter[15];
            int result;

			

			// The VALUES list has 14 placeholders, matching the 14 listed columns one for one by
			// position. The parameter array has 15 slots, one more than the placeholders.
			string cmd = "Insert into CheckingAccountCustomers(   " +
			             "  		CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description   " +
			             "  		, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate, SyncStamp   " +
			             "   	)values(   " +
			             "  		@p_customerKeyId, @p_customerName, @p_registerDate, @p_expirationDate, @p_serieId, @p_docNumber, @p_internalNumber   " +
			             "  		, @p_description, @p_total, @p_type, @p_currencyId, @p_documentTypeId, @p_currencyRate, @p_syncStamp   " +
			             "  		);";

            try
            {
				
                // The statement text contains no @p_id placeholder, so this value is never
                // referred to by the insert.
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = checkingAccountCustomer.Id;
                     
                parameters[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parameters[1].Value = checkingAccountCustomer.CustomerKeyId;
                parameters[1].Size = 25;
                     
                parameters[2] = new SqliteParameter("@p_customerName", DbType.String);
                parameters[2].Value = checkingAccountCustomer.CustomerName;
                parameters[2].Size = 40;
                     
                parameters[3] = new SqliteParameter("@p_registerDate", DbType.Date);
                parameters[3].Value = checkingAccountCustomer.RegisterDate;
                     
                parameters[4] = new SqliteParameter("@p_expirationDate", DbType.Date);
                parameters[4].Value = checkingAccountCustomer.ExpirationDate;
                     
                parameters[5] = new SqliteParameter("@p_serieId", DbType.Int32);
                parameters[5].Value = checkingAccountCustomer.SerieId;
                     
                parameters[6] = new SqliteParameter("@p_docNumber", DbType.Int32);
                parameters[6].Value = checkingAccountCustomer.DocNumber;
                     
                parameters[7] = new SqliteParameter("@p_internalNumber", DbType.Int32);
                parameters[7].Value = checkingAccountCustomer.InternalNumber;
                     
                parameters[8] = new SqliteParameter("@p_description", DbType.String);
                parameters[8].Value = checkingAccountCustomer.Description;
                parameters[8].Size = 255;
                     
                // Total and CurrencyRate are sent as decimals. The select methods read them back
                // through StringUtils.StringToDecimal on their text form.
                parameters[9] = new SqliteParameter("@p_total", DbType.Decimal);
                parameters[9].Value = checkingAccountCustomer.Total;
                parameters[9].Size = 12;
                     
                parameters[10] = new SqliteParameter("@p_type", DbType.String);
                parameters[10].Value = checkingAccountCustomer.Type;
                parameters[10].Size = 20;
                     
                parameters[11] = new SqliteParameter("@p_currencyId", DbType.Int32);
                parameters[11].Value = checkingAccountCustomer.CurrencyId;
                     
                // DocumentTypeId is declared here as Int64. The document-based delete declares the
                // same column as Int32, and the selects read it back with Convert.ToInt32.
                parameters[12] = new SqliteParameter("@p_documentTypeId", DbType.Int64);
                parameters[12].Value = checkingAccountCustomer.DocumentTypeId;
                     
                parameters[13] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                parameters[13].Value = checkingAccountCustomer.CurrencyRate;
                     
                parameters[14] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                // Every insert stamps the row with the local time at which it was written.
                parameters[14].Value = DateTime.Now;
                     

                // Whatever ExecuteCommand returns for the insert is passed straight back. This
                // method does not read back the Id of the new row.
                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Overwrites all stored columns of the CheckingAccountCustomers row whose Id matches the
        /// entity's Id, and sets SyncStamp to the current local time. The parameter setup mirrors
        /// CheckingAccountCustomersInsert slot for slot. A change to one column's type or size
        /// therefore has to be made in both methods.
        /// </summary>
        public int CheckingAccountCustomersUpdate(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            SqliteParameter[] parameters = new SqliteParameter[15];
            int result;

			

			// Here @p_id is used in the WHERE clause, so slot 0 carries the key of the row to
			// change. An Id that matches nothing leaves the table as it was.
			string cmd = "Update CheckingAccountCustomers  " +
			             "  Set       " +
			             "  		CustomerKeyId = @p_customerKeyId, CustomerName = @p_customerName, RegisterDate = @p_registerDate, ExpirationDate = @p_expirationDate      " +
			             "  		, SerieId = @p_serieId, DocNumber = @p_docNumber, InternalNumber = @p_internalNumber, Description = @p_description      " +
			             "  		, Total = @p_total, Type = @p_type, CurrencyId = @p_currencyId, DocumentTypeId = @p_documentTypeId, CurrencyRate = @p_currencyRate      " +
			             "  		, SyncStamp = @p_syncStamp   " +
			             "   Where       " +
			             "  		Id = @p_id;";

            try
            {
				
                // Id selects the row to change and is not itself one of the SET targets.
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = checkingAccountCustomer.Id;
                     
                parameters[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parameters[1].Value = checkingAccountCustomer.CustomerKeyId;
                parameters[1].Size = 25;
                     
                parameters[2] = new SqliteParameter("@p_customerName", DbType.String);
                parameters[2].Value = checkingAccountCustomer.CustomerName;
                parameters[2].Size = 40;
                     
                parameters[3] = new SqliteParameter("@p_registerDate", DbType.Date);
                parameters[3].Value = checkingAccountCustomer.RegisterDate;
                     
                parameters[4] = new SqliteParameter("@p_expirationDate", DbType.Date);
                parameters[4].Value = checkingAccountCustomer.ExpirationDate;
                     
                parameters[5] = new SqliteParameter("@p_serieId", DbType.Int32);
                parameters[5].Value = checkingAccountCustomer.SerieId;
                     
                parameters[6] = new SqliteParameter("@p_docNumber", DbType.Int32);
                parameters[6].Value = checkingAccountCustomer.DocNumber;
                     
                parameters[7] = new SqliteParameter("@p_internalNumber", DbType.Int32);
                parameters[7].Value = checkingAccountCustomer.InternalNumber;
                     
                parameters[8] = new SqliteParameter("@p_description", DbType.String);
                parameters[8].Value = checkingAccountCustomer.Description;
                parameters[8].Size = 255;
                     
                parameters[9] = new SqliteParameter("@p_total", DbType.Decimal);
                parameters[9].Value = checkingAccountCustomer.Total;
                parameters[9].Size = 12;
                     
                parameters[10] = new SqliteParameter("@p_type", DbType.String);
                parameters[10].Value = checkingAccountCustomer.Type;
                parameters[10].Size = 20;
                     
                parameters[11] = new SqliteParameter("@p_currencyId", DbType.Int32);
                parameters[11].Value = checkingAccountCustomer.CurrencyId;
                     
                parameters[12] = new SqliteParameter("@p_documentTypeId", DbType.Int64);
                parameters[12].Value = checkingAccountCustomer.DocumentTypeId;
                     
                parameters[13] = new SqliteParameter("@p_currencyRate", DbType.Decimal);
                parameters[13].Value = checkingAccountCustomer.CurrencyRate;
                     
                parameters[14] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parameters[14].Value = DateTime.Now;
                     

                // The int from ExecuteCommand is returned as it stands. Any meaning such as rows
                // affected comes from that helper.
                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }


        /// <summary>
        /// Deletes one CheckingAccountCustomers row by the entity's Id. Only the Id is read from
        /// the entity.
        /// </summary>
        public int CheckingAccountCustomersDelete(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            
        	
            SqliteParameter[] parameters = new SqliteParameter[1];
            int result;
				

			string cmd = "Delete from CheckingAccountCustomers  " +
			             "  Where      " +
			             "  		Id = @p_id;";

            try
            {
				
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = checkingAccountCustomer.Id;
                     

                // If no row has this Id, the DELETE removes nothing, and the method still returns
                // normally.
                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Deletes by document identity rather than by Id. Every row matching all three values at
        /// once is removed, not only the first. For example, number 15, serieId 2 and
        /// documentTypeId 3 clear every row that has DocNumber 15, SerieId 2 and DocumentTypeId 3.
        /// Rows that share only some of these values stay.
        /// </summary>
        public int CheckingAccountCustomersDelete(int number, int serieId, int documentTypeId)
        {
            
            SqliteParameter[] parameters = new SqliteParameter[3];
            int result;
				

			// All three conditions are joined with AND, so any one of them failing to match leaves
			// a row in place.
			string cmd = "Delete from CheckingAccountCustomers  " +
			             "  Where      " +
			             "   DocNumber = @p_docNumber and SerieId = @p_serieId and DocumentTypeId = @p_documentTypeId ;";

            try
            {
				
                parameters[0] = new SqliteParameter("@p_docNumber", DbType.Int32);
                parameters[0].Value = number;

                parameters[1] = new SqliteParameter("@p_serieId", DbType.Int32);
                parameters[1].Value = serieId;

                // The document type is bound as Int32 here.
                parameters[2] = new SqliteParameter("@p_documentTypeId", DbType.Int32);
                parameters[2].Value = documentTypeId;


                // The int returned by ExecuteCommand is passed back unchanged to the caller.
                result = ExecuteCommand(cmd, parameters);
                
                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Loads one CheckingAccountCustomers row by Id, or returns null when GetDataRow yields no
        /// row. Columns that are NULL are skipped, so the matching properties keep the defaults of
        /// a new CheckingAccountCustomersBE. A column that cannot be converted throws, and the
        /// exception is logged and rethrown.
        /// </summary>
        public CheckingAccountCustomersBE CheckingAccountCustomersSelect(int checkingAccountCustomerId)
        {
            CheckingAccountCustomersBE checkingAccountCustomersBE;
            DataRow row;
            
        	
            SqliteParameter[] parameters = new SqliteParameter[1];
			

			// SyncStamp is not in the column list, so it is never copied into the entity.
			string cmd = "Select   " +
			             "  		Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description   " +
			             "  		, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate   " +
			             "  	From CheckingAccountCustomers  " +
			             "  	Where      " +
			             "  		Id = @p_id;";

            try
            {
				
                parameters[0] = new SqliteParameter("@p_id", DbType.Int32);
                parameters[0].Value = checkingAccountCustomerId;
                     


                // A null row means no record has this Id, and the method returns null for it.
                row = GetDataRow(cmd, parameters);
                if (row != null)
                {
                    checkingAccountCustomersBE = new CheckingAccountCustomersBE();
                		    if (!row.IsNull("Id"))
                    {
                        checkingAccountCustomersBE.Id = Convert.ToInt32(row["Id"].ToString());
                    }
                    if (!row.IsNull("CustomerKeyId"))
                    {
                        checkingAccountCustomersBE.CustomerKeyId = row["CustomerKeyId"].ToString();
                    }
                    if (!row.IsNull("CustomerName"))
                    {
                        checkingAccountCustomersBE.CustomerName = row["CustomerName"].ToString();
                    }
                    if (!row.IsNull("RegisterDate"))
                    {
                        checkingAccountCustomersBE.RegisterDate = Convert.ToDateTime(row["RegisterDate"].ToString());
                    }
                    if (!row.IsNull("ExpirationDate"))
                    {
                        checkingAccountCustomersBE.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
                    }
                    if (!row.IsNull("SerieId"))
                    {
                        checkingAccountCustomersBE.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    }
                    if (!row.IsNull("DocNumber"))
                    {
                        checkingAccountCustomersBE.DocNumber = Convert.ToInt32(row["DocNumber"].ToString());
                    }
                    if (!row.IsNull("InternalNumber"))
                    {
                        checkingAccountCustomersBE.InternalNumber = Convert.ToInt32(row["InternalNumber"].ToString());
                    }
                    if (!row.IsNull("Description"))
                    {
                        checkingAccountCustomersBE.Description = row["Description"].ToString();
                    }
                    if (!row.IsNull("Total"))
                    {
                        // Decimal columns are converted through StringUtils.StringToDecimal on the
                        // text of the stored value, rather than through Convert.ToDecimal.
                        checkingAccountCustomersBE.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                    }
                    if (!row.IsNull("Type"))
                    {
                        checkingAccountCustomersBE.Type = row["Type"].ToString();
                    }
                    if (!row.IsNull("CurrencyId"))
                    {
                        checkingAccountCustomersBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                    }
                    if (!row.IsNull("DocumentTypeId"))
                    {
                        // The column is bound as Int64 on insert and update, but is read back here
                        // with Convert.ToInt32. A stored value above Int32.MaxValue throws
                        // OverflowException.
                        checkingAccountCustomersBE.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                    }
                    if (!row.IsNull("CurrencyRate"))
                    {
                        checkingAccountCustomersBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                    }
                    // The return stays inside the try block, so any conversion failure above
                    // reaches the catch instead of producing a partly filled entity.
                    return checkingAccountCustomersBE;
                }
                else
                {
                        return null;
                }

                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }





        /// <summary>
        /// Same mapping as the Id-based overload, but the row is found by CustomerKeyId. Only the
        /// single row that GetDataRow returns is mapped, even when several rows share the key. No
        /// match gives null.
        /// </summary>
        public CheckingAccountCustomersBE CheckingAccountCustomersSelect(string CustomerKeyId)
        {
            CheckingAccountCustomersBE checkingAccountCustomersBE;
            DataRow row;
            
        	
            SqliteParameter[] parameters = new SqliteParameter[1];
			

			// The WHERE clause uses plain equality on CustomerKeyId, so the text must match the
			// stored key exactly as SQLite compares it.
			string cmd = "Select   " +
			             "  		Id, CustomerKeyId, CustomerName, RegisterDate, ExpirationDate, SerieId, DocNumber, InternalNumber, Description   " +
			             "  		, Total, Type, CurrencyId, DocumentTypeId, CurrencyRate   " +
			             "  	From CheckingAccountCustomers  " +
			             "  	Where      " +
			             "  		CustomerKeyId = @p_customerKeyId;";

            try
            {
				
                // The key is sent as a string with no Size set. A null key binds to
                // @p_customerKeyId, and because SQL equality with NULL is never true, no row
                // matches it.
                parameters[0] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parameters[0].Value = CustomerKeyId;
                     


                // A null row from GetDataRow is read as "no record for this key", and the method
                // returns null.
                row = GetDataRow(cmd, parameters);
                if (row != null)
                {
                    checkingAccountCustomersBE = new CheckingAccountCustomersBE();
                		    if (!row.IsNull("Id"))
                    {
                        checkingAccountCustomersBE.Id = Convert.ToInt32(row["Id"].ToString());
                    }
                    if (!row.IsNull("CustomerKeyId"))
                    {
                        checkingAccountCustomersBE.CustomerKeyId = row["CustomerKeyId"].ToString();
                    }
                    if (!row.IsNull("CustomerName"))
                    {
                        checkingAccountCustomersBE.CustomerName = row["CustomerName"].ToString();
                    }
                    if (!row.IsNull("RegisterDate"))
                    {
                        checkingAccountCustomersBE.RegisterDate = Convert.ToDateTime(row["RegisterDate"].ToString());
                    }
                    if (!row.IsNull("ExpirationDate"))
                    {
                        checkingAccountCustomersBE.ExpirationDate = Convert.ToDateTime(row["ExpirationDate"].ToString());
                    }
                    if (!row.IsNull("SerieId"))
                    {
                        checkingAccountCustomersBE.SerieId = Convert.ToInt32(row["SerieId"].ToString());
                    }
                    if (!row.IsNull("DocNumber"))
                    {
                        checkingAccountCustomersBE.DocNumber = Convert.ToInt32(row["DocNumber"].ToString());
                    }
                    if (!row.IsNull("InternalNumber"))
                    {
                        checkingAccountCustomersBE.InternalNumber = Convert.ToInt32(row["InternalNumber"].ToString());
                    }
                    if (!row.IsNull("Description"))
                    {
                        checkingAccountCustomersBE.Description = row["Description"].ToString();
                    }
                    if (!row.IsNull("Total"))
                    {
                        checkingAccountCustomersBE.Total = StringUtils.StringToDecimal(row["Total"].ToString());
                    }
                    if (!row.IsNull("Type"))
                    {
                        checkingAccountCustomersBE.Type = row["Type"].ToString();
                    }
                    if (!row.IsNull("CurrencyId"))
                    {
                        checkingAccountCustomersBE.CurrencyId = Convert.ToInt32(row["CurrencyId"].ToString());
                    }
                    if (!row.IsNull("DocumentTypeId"))
                    {
                        checkingAccountCustomersBE.DocumentTypeId = Convert.ToInt32(row["DocumentTypeId"].ToString());
                    }
                    if (!row.IsNull("CurrencyRate"))
                    {
                        checkingAccountCustomersBE.CurrencyRate = StringUtils.StringToDecimal(row["CurrencyRate"].ToString());
                    }
                    // The entity carries the Id of the row that was found, so callers can pass it
                    // on to the Id-based update or delete.
                    return checkingAccountCustomersBE;
                }
                else
                {
                        // No row for this key gives null rather than an exception, so callers must
                        // check the result before using it.
                        return null;
                }

                        
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }


    }
}
