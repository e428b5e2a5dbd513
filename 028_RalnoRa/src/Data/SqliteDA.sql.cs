/*
 * Reads and writes rows of several SQLite tables: employee check-ins, cloakroom cards, customer
 * account extract lines, and the tax type, country and region configuration tables. Each write
 * method builds an SQL statement and an array of SqliteParameter values from an entity, then
 * passes both to ExecuteCommand and returns the int it gives back. Each single-row read asks
 * GetDataRow for a row and copies its columns into a new entity, checking for DBNull first.
 * CloakRoomSelectAll asks GetDataTable for a list instead. Every method except CloakRoomSelectAll
 * logs a failure through Log.Write and rethrows it; CloakRoomSelectAll logs it and returns null.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		/// <summary>
		/// Inserts one EmployeeChecking row and returns the int from ExecuteCommand. The column
		/// list leaves out Id, so this statement never writes employeeCheckin.Id.
		/// </summary>
		public int EmployeeCheckingInsert( EmployeeCheckingBE employeeCheckin )
		{
			SqliteParameter[] parms = new SqliteParameter[6];
			string sql = @"Insert into EmployeeChecking(
			Date, 
			Hours, 
			EmployeeId, 
			MovementType, 
			SyncStamp 
			)values(
			@p_date, 
			@p_hours, 
			@p_employeeId, 
			@p_movimentType, 
			@p_syncStamp 
			);";
			
			int ret;
			try
			{
				parms[0] = new SqliteParameter("@p_id", DbType.Int32);
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new SqliteParameter("@p_date", DbType.DateTime);
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new SqliteParameter("@p_hours", DbType.DateTime);
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new SqliteParameter("@p_employeeId", DbType.Int32);
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new SqliteParameter("@p_movimentType", DbType.Int32);
				// MovementType is stored as the numeric value of the enum. EmployeeCheckingSelect
				// casts that number back to EmployeMovementType.
				parms[4].Value = Convert.ToInt32(employeeCheckin.MovementType);
				parms[5] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
				// SyncStamp is the local clock at the moment of the call, not a value taken from
				// the entity. Each insert or update through these methods restamps the row.
				parms[5].Value = DateTime.Now;
				ret = this.ExecuteCommand ( sql, parms);
			}
			catch ( Exception ex )
			{
				// The failure is logged and then thrown again, so callers still see it. ret is
				// only returned when ExecuteCommand completes.
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Rewrites Date, Hours, EmployeeId, MovementType and SyncStamp of the row whose Id equals
		/// employeeCheckin.Id. If no row has that Id, the statement matches nothing.
		/// </summary>
		public int EmployeeCheckingUpdate( EmployeeCheckingBE employeeCheckin )
		{
			SqliteParameter[] parms = new SqliteParameter[6];
			string sql = @"Update EmployeeChecking 
			Set
			Date = @p_date, 
			Hours = @p_hours, 
			EmployeeId = @p_employeeId, 
			MovementType = @p_movimentType, 
			SyncStamp = @p_syncStamp 
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
				parms[0] = new SqliteParameter("@p_id", DbType.Int32);
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new SqliteParameter("@p_date", DbType.DateTime);
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new SqliteParameter("@p_hours", DbType.DateTime);
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new SqliteParameter("@p_employeeId", DbType.Int32);
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new SqliteParameter("@p_movimentType", DbType.Int32);
				parms[4].Value = Convert.ToInt32(employeeCheckin.MovementType);
				parms[5] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
				// The stamp is taken again here, so an update always moves SyncStamp to the
				// current time, even if no other value changed.
				parms[5].Value = DateTime.Now;
				ret = this.ExecuteCommand ( sql, parms);
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		public int EmployeeCheckingDelete( EmployeeCheckingBE employeeCheckin )
		{
			SqliteParameter[] parms = new SqliteParameter[5];
			string sql = @"Delete from EmployeeChecking 
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
				parms[0] = new SqliteParameter("@p_id", DbType.Int32);
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new SqliteParameter("@p_date", DbType.DateTime);
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new SqliteParameter("@p_hours", DbType.DateTime);
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new SqliteParameter("@p_employeeId", DbType.Int32);
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new SqliteParameter("@p_movimentType", DbType.Int32);
				parms[4].Value = Convert.ToInt32(employeeCheckin.MovementType);
				ret = this.ExecuteCommand ( sql, parms);
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Returns the check-in with the given Id, or null when no row matches.
		/// </summary>
		public EmployeeCheckingBE EmployeeCheckingSelect(int employeeCheckinId)
		{
			// The id is written into the SQL text rather than bound. Because it is an int, the
			// text is only a number: an id of 15 gives "Id = 15;".
			string sql = @"Select 
			Id, 
			Date, 
			Hours, 
			EmployeeId, 
			MovementType 
			From EmployeeChecking
			Where
			Id = " + employeeCheckinId.ToString()+';';
			
			try
			{
				// A null row means no row matched, and the method returns null instead of an empty
				// entity.
				DataRow mRow = this.GetDataRow( sql );
				if (mRow != null)
				{
					EmployeeCheckingBE employeeCheckin = new EmployeeCheckingBE();
					// Each column is tested for DBNull before it is converted. A null column
					// leaves that property at the value a new EmployeeCheckingBE starts with.
					if (!mRow.IsNull( "Id"))
					{
						employeeCheckin.Id = Convert.ToInt32( mRow["Id"].ToString());
					}
					if (!mRow.IsNull( "Date"))
					{
						// Dates are converted from the column's text by Convert.ToDateTime. Text
						// that is not a date throws, and the exception is logged and rethrown
						// below.
						employeeCheckin.Date = Convert.ToDateTime( mRow["Date"].ToString());
					}
					if (!mRow.IsNull( "Hours"))
					{
						employeeCheckin.Hours = Convert.ToDateTime( mRow["Hours"].ToString());
					}
					if (!mRow.IsNull( "EmployeeId"))
					{
						employeeCheckin.EmployeeId = Convert.ToInt32( mRow["EmployeeId"].ToString());
					}
					if (!mRow.IsNull( "MovementType"))
					{
						// The stored number is cast back to the enum. The cast accepts any int,
						// including one with no named member.
						employeeCheckin.MovementType = (EmployeMovementType) Convert.ToInt32( mRow["MovementType"].ToString());
					}
					return employeeCheckin;
				}
				return null;
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts a CloakRoom row with an explicit Id taken from the entity, together with the
		/// card number, employee and stamp.
		/// </summary>
		public int CloakRoomInsert( CloakRoomBE cloakroom )
		{
			SqliteParameter[] parms = new SqliteParameter[4];
            string sql = @"Insert into CloakRoom(
            Id, 
            CardNumber, 
            EmployeeId,
            SyncStamp)values(
			@p_id, 
			@p_cardNumber,
            @p_employeeId,
            @p_syncStamp
            );";
			
			int ret;
			try
			{
                parms[0] = new SqliteParameter("@p_id", DbType.Int32);
                parms[0].Value = cloakroom.Id;
                parms[1] = new SqliteParameter("@p_cardNumber", DbType.Int32);
                parms[1].Value = cloakroom.CardNumber;
                parms[2] = new SqliteParameter("@p_employeeId", DbType.Int32);
                parms[2].Value = cloakroom.EmployeeId;
                parms[3] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                // The caller decides SyncStamp here. Unlike the EmployeeChecking writes, this
                // method does not restamp with the current time.
                parms[3].Value = cloakroom.SyncStamp;

                ret = this.ExecuteCommand(sql, parms);
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Replaces CardNumber, EmployeeId and SyncStamp of the row whose Id equals cloakroom.Id.
		/// Id itself is only used to find the row.
		/// </summary>
		public int CloakRoomUpdate( CloakRoomBE cloakroom )
		{
            SqliteParameter[] parms = new SqliteParameter[4];
            string sql = @"Update CloakRoom 
			Set
			CardNumber = @p_cardNumber, 
            EmployeeId = @p_employeeId,
            SyncStamp = @p_syncStamp
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
                parms[0] = new SqliteParameter("@p_id", DbType.Int32);
                parms[0].Value = cloakroom.Id;
                parms[1] = new SqliteParameter("@p_cardNumber", DbType.Int32);
                parms[1].Value = cloakroom.CardNumber;
                parms[2] = new SqliteParameter("@p_employeeId", DbType.Int32);
                parms[2].Value = cloakroom.EmployeeId;
                parms[3] = new SqliteParameter("@p_syncStamp", DbType.DateTime);
                parms[3].Value = cloakroom.SyncStamp;

                ret = this.ExecuteCommand(sql, parms);
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Deletes the CloakRoom row whose Id equals cloakroom.Id. It needs no other field of the
		/// entity.
		/// </summary>
		public int CloakRoomDelete( CloakRoomBE cloakroom )
		{
			SqliteParameter[] parms = new SqliteParameter[1];
            string sql = @"Delete from CloakRoom 
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
				parms[0] = new SqliteParameter("@p_id", DbType.Int32);
				parms[0].Value = cloakroom.Id;
				ret = this.ExecuteCommand ( sql, parms);
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
			
			return ret;
		}
		
		/// <summary>
		/// Returns the CloakRoom row with the given Id, or null when none matches. The Id is bound
		/// as a parameter, not concatenated.
		/// </summary>
		public CloakRoomBE CloakRoomSelect(int cloakroomId)
		{
			SqliteParameter[] parms = new SqliteParameter[1];
			string sql = @"Select 
			Id, CardNumber, 
			 EmployeeId, SyncStamp
			From CloakRoom
			Where
			Id = @p_id;";
			
			DataRow mRow;
			try
			{
				parms[0] = new SqliteParameter("@p_id", DbType.Int32);
				parms[0].Value = cloakroomId;
				mRow = this.GetDataRow( sql , parms );
				if (mRow != null)
				{
                    CloakRoomBE cloakroom = new CloakRoomBE();
					if (!mRow.IsNull( "Id"))
					{
						cloakroom.Id = Convert.ToInt32( mRow["Id"].ToString());
					}
					if (!mRow.IsNull( "CardNumber"))
					{
						cloakroom.CardNumber = Convert.ToInt32( mRow["CardNumber"].ToString());
					}
					if (!mRow.IsNull( "EmployeeId"))
					{
						cloakroom.EmployeeId = Convert.ToInt32( mRow["EmployeeId"].ToString());
					}
					if (!mRow.IsNull( "SyncStamp"))
					{
                        // If the stored SyncStamp text does not parse as a date, the property is
                        // set to DateTime.MinValue. For example, the text "abc" gives MinValue.
                        DateTime stampDate = DateTime.MinValue;
                        if (!DateTime.TryParse(mRow["SyncStamp"].ToString(), out stampDate))
                            stampDate = DateTime.MinValue;

                        cloakroom.SyncStamp = stampDate;
					}
					return cloakroom;
				}
				return null;
			}
			catch ( Exception ex )
			{
				Log.Write(ex);
				throw ex;
			}
		}

        /// <summary>
        /// Lists cloakroom rows ordered by Id, each with the user's name attached. A positive
        /// cardNumber limits the list to that card; zero or a negative value lists every row.
        /// </summary>
        public List<CloakRoomBE> CloakRoomSelectAll(int cardNumber)
        {
            // The left join keeps cloakroom rows that have no matching user, and ifnull turns
            // their missing name into an empty string. The <<WHERE>> marker is replaced below
            // before the query runs.
            string baseSql = "select CloakRoom.Id, CloakRoom.CardNumber,CloakRoom.EmployeeId, CloakRoom.SyncStamp, ifnull(Users.Name,'') as UserName from CloakRoom left join Users on CloakRoom.EmployeeId = Users.Id <<WHERE>> order by CloakRoom.Id ";
           

            List<CloakRoomBE> list = new List<CloakRoomBE>();
            CloakRoomBE de;
            DateTime auxDate = DateTime.MinValue;

            // With cardNumber 42 the marker becomes "where CardNumber = 42". With 0 it is removed,
            // so the query has no filter.
            if (cardNumber > 0)
            {
                baseSql = baseSql.Replace("<<WHERE>>", "where CardNumber = " + cardNumber.ToString());
            }
            else
            {
                baseSql = baseSql.Replace("<<WHERE>>", "");;
            }

            try
            {
                // When the query returns no rows, the loop does not run and the method returns an
                // empty list.
                DataTable dt = this.GetDataTable(baseSql);

                if (dt != null)
                {
                    
                    for (var i=0;i< dt.Rows.Count;i++)
                    {
                        de = new CloakRoomBE();
                        // These columns are not checked for DBNull. A null value becomes an empty
                        // string, Convert.ToInt32 rejects it, and the whole call ends in the catch
                        // and returns null.
                        de.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                        de.CardNumber = Convert.ToInt32(dt.Rows[i]["CardNumber"].ToString());
                        de.EmployeeId = Convert.ToInt32(dt.Rows[i]["EmployeeId"].ToString());

                        // An unparsable SyncStamp falls back to DateTime.Now here, whereas
                        // CloakRoomSelect falls back to DateTime.MinValue for the same text.
                        if (DateTime.TryParse(dt.Rows[i]["SyncStamp"].ToString(), out auxDate))
                        {
                            de.SyncStamp = auxDate;
                        }
                        else
                        {
                            de.SyncStamp = DateTime.Now;
                        }
                        // Holds the joined user name, or an empty string when no user matched
                        // EmployeeId.
                        de.EmployeeDescriptionHolder = dt.Rows[i]["UserName"].ToString();
                        list.Add(de);
                    }
                }

                return list;
               
            }
            catch (Exception ex)
            {
               // This method does not rethrow like the others. Callers must handle null on failure
               // as well as an empty list when nothing matched.
               Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Inserts one cacextract line with 24 columns: customer, document, credit and debit
        /// amounts, totals and the licensee's company details.
        /// </summary>
        public int CacExtractInsert(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[24];

            #region SQL

            string sql = @"insert into cacextract
                          (
                            Id, CustomerKeyId, CustomerName,RegisterDate,ExpirationDate,SerieId,DocNumber,Description,BalanceCredit,BalanceDebt,MovementCredit,MovementDebt,Type,CurrencyId,TotalMovementCredit,TotalMovementDebt,TotalBalanceCredit,TotalBalanceDebt,LicenseCompanyName,LicenseAdress,LicensePostalCode,LicenseCity,LicenseCountry,LicenseVat
                          )
                          values
                          (
                            @p_id, 
                            @p_customerKeyId, 
                            @p_customerName, 
                            @p_registerDate, 
                            @p_expirationDate, 
                            @p_serieId,
                            @p_docNumber, 
                            @p_description, 
                            @p_balanceCredit, 
                            @p_balanceDebt, 
                            @p_movementCredit, 
                            @p_movementDebt, 
                            @p_type, 
                            @p_currencyId, 
                            @p_totalMovementCredit, 
                            @p_totalMovementDebt, 
                            @p_totalBalanceCredit, 
                            @p_totalBalanceDebt, 
                            @p_licenseCompanyName, 
                            @p_licenseAdress, 
                            @p_licensePostalCode, 
                            @p_licenseCity, 
                            @p_licenseCountry, 
                            @p_licenseVat
                          )";

            #endregion
            
            try
            {
                parms[0] = new SqliteParameter("@p_Id", DbType.Int32);
                parms[0].Value = checkingAccountCustomer.Id;

                parms[1] = new SqliteParameter("@p_customerKeyId", DbType.String);
                parms[1].Value = checkingAccountCustomer.CustomerKeyId;

                parms[2] = new SqliteParameter("@p_customerName", DbType.String);
                parms[2].Value = checkingAccountCustomer.CustomerName;

                parms[3] = new SqliteParameter("@p_registerDate", DbType.DateTime);
                parms[3].Value = checkingAccountCustomer.RegisterDate;

                parms[4] = new SqliteParameter("@p_expirationDate", DbType.DateTime);
                parms[4].Value = checkingAccountCustomer.ExpirationDate;

                parms[5] = new SqliteParameter("@p_docNumber", DbType.Int32);
                parms[5].Value = checkingAccountCustomer.DocNumber;

                parms[6] = new SqliteParameter("@p_description", DbType.String);
                parms[6].Value = checkingAccountCustomer.Description;

                // The credit, debit, movement and total amounts are written as text from the
                // entity's *String properties. The stored format is therefore whatever those
                // properties produce.
                parms[7] = new SqliteParameter("@p_balanceCredit", DbType.String);
                parms[7].Value = checkingAccountCustomer.BalanceCreditString;

                parms[8] = new SqliteParameter("@p_balanceDebt", DbType.String);
                parms[8].Value = checkingAccountCustomer.BalanceDebtString;

                parms[9] = new SqliteParameter("@p_movementCredit", DbType.String);
                parms[9].Value = checkingAccountCustomer.MovementCreditString;

                parms[10] = new SqliteParameter("@p_movementDebt", DbType.String);
                parms[10].Value = checkingAccountCustomer.MovementDebtString;

                parms[11] = new SqliteParameter("@p_type", DbType.String);
                parms[11].Value = checkingAccountCustomer.Type;

                parms[12] = new SqliteParameter("@p_currencyId", DbType.Int32);
                parms[12].Value = checkingAccountCustomer.CurrencyId;

                parms[13] = new SqliteParameter("@p_totalMovementCredit", DbType.String);
                parms[13].Value = checkingAccountCustomer.TotalMovementCreditString;

                parms[14] = new SqliteParameter("@p_totalMovementDebt", DbType.String);
                parms[14].Value = checkingAccountCustomer.TotalMovementDebtString;

                parms[15] = new SqliteParameter("@p_totalBalanceCredit", DbType.String);
                parms[15].Value = checkingAccountCustomer.TotalBalanceCreditString;

                parms[16] = new SqliteParameter("@p_totalBalanceDebt", DbType.String);
                parms[16].Value = checkingAccountCustomer.TotalBalanceDebtString;

                parms[17] = new SqliteParameter("@p_licenseCompanyName", DbType.String);
                parms[17].Value = checkingAccountCustomer.LicenseCompanyName;

                parms[18] = new SqliteParameter("@p_licenseAdress", DbType.String);
                parms[18].Value = checkingAccountCustomer.LicenseAdress;

                parms[19] = new SqliteParameter("@p_licensePostalCode", DbType.String);
                parms[19].Value = checkingAccountCustomer.LicensePostalCode;

                parms[20] = new SqliteParameter("@p_licenseCity", DbType.String);
                parms[20].Value = checkingAccountCustomer.LicenseCity;

                parms[21] = new SqliteParameter("@p_licenseCountry", DbType.String);
                parms[21].Value = checkingAccountCustomer.LicenseCountry;

                parms[22] = new SqliteParameter("@p_licenseVat", DbType.String);
                parms[22].Value = checkingAccountCustomer.LicenseVat;

                // serieId is the sixth column but the last parameter in the array. Parameters are
                // matched to placeholders by name, so their order in the array does not have to
                // follow the column list.
                parms[23] = new SqliteParameter("@p_serieId", DbType.Int32);
                parms[23].Value = checkingAccountCustomer.SerieId;
                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Inserts a tax type with its KeyId and Description.
        /// </summary>
        public int XConfigTaxTypeInsert(XConfigTaxTypeBE taxType)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[2];

            string sql = @"insert into xconfigtaxestypes
                  (
                    KeyId, Description
                              )
                              values
                              (
                    @p_KeyId, @p_Description
                              )";

            try
            {
                parms[0] = new SqliteParameter("@p_KeyId", DbType.String);
                parms[0].Value = taxType.KeyId;

                parms[1] = new SqliteParameter("@p_Description", DbType.String);
                parms[1].Value = taxType.Description;

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// The statement filters on KeyId (the table's key), which must be bound for the update
        /// to match a row.
        /// </summary>
        public int XConfigTaxTypeUpdate(XConfigTaxTypeBE taxType)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[3];

            string sql = @"update xconfigtaxestypes
          set
KeyId = @p_KeyId, Description = @p_Description
          Where KeyId = @p_Id;";

            try
            {
                parms[0] = new SqliteParameter("@p_KeyId", DbType.String);
                parms[0].Value = taxType.KeyId;

                parms[1] = new SqliteParameter("@p_Description", DbType.String);
                parms[1].Value = taxType.Description;

                // @p_Id receives the same KeyId value as @p_KeyId. The row is found by its current
                // KeyId and written back with that same KeyId, so this method cannot change a
                // row's key.
                parms[2] = new SqliteParameter("@p_Id", taxType.KeyId);

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Deletes from xconfigtaxestypes where the Id column equals taxType.KeyId, which is bound
        /// by name and value with no explicit DbType.
        /// </summary>
        public int XConfigTaxTypeDelete(XConfigTaxTypeBE taxType)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[1];

            string sql = @"delete from xconfigtaxestypes
                    Where Id = @p_keyId;";

            try
            {
                parms[0] = new SqliteParameter("@p_keyId", taxType.KeyId);
                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Looks up a tax type by comparing the Id column with keyId. A null KeyId or Description
        /// becomes an empty string rather than null, and the method returns null when no row
        /// matches.
        /// </summary>
        public XConfigTaxTypeBE XConfigTaxTypeSelect(string keyId)
        {
            SqliteParameter[] parms = new SqliteParameter[1];
            DataRow mRow;
            XConfigTaxTypeBE taxType;
            string sql = @"select 
                    KeyId, Description
                              from xconfigtaxestypes
                              Where Id = @p_keyId          ";

            try
            {
                parms[0] = new SqliteParameter("@p_keyId", keyId);
                mRow = this.GetDataRow(sql, parms);
                if (mRow != null)
                {
                    taxType = new XConfigTaxTypeBE();
                    if (!mRow.IsNull("KeyId"))
                    {
                        taxType.KeyId = mRow["KeyId"].ToString();
                    }
                    else
                        taxType.KeyId = "";

                    if (!mRow.IsNull("Description"))
                    {
                        taxType.Description = mRow["Description"].ToString();
                    }
                    else
                        taxType.Description = "";
                    return taxType;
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
        /// Inserts a country with an explicit Id, its KeyId, a short description and a description.
        /// Each parameter is bound by name and value only.
        /// </summary>
        public int XConfigCountryInsert(XConfigCountryBE country)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[4];

            string sql = @"insert into xconfigcountries
                              (
                    Id,KeyId, ShortDescription, Description
                              )
                              values
                              (
                    @p_Id, @p_KeyId, @p_ShortDescription, @p_Description
                              )";

            try
            {
                parms[0] = new SqliteParameter("@p_Id", country.Id);
                parms[1] = new SqliteParameter("@p_KeyId", country.KeyId);
                parms[2] = new SqliteParameter("@p_ShortDescription", country.ShortDescription);
                parms[3] = new SqliteParameter("@p_Description", country.Description);

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Replaces KeyId, ShortDescription and Description of the country whose Id equals
        /// country.Id.
        /// </summary>
        public int XConfigCountryUpdate(XConfigCountryBE country)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[4];

            string sql = @"update xconfigcountries
          set
KeyId = @p_KeyId, ShortDescription = @p_ShortDescription, Description = @p_Description
          Where Id = @p_Id;";

            try
            {
                parms[0] = new SqliteParameter("@p_Id", country.Id);
                parms[1] = new SqliteParameter("@p_KeyId", country.KeyId);
                parms[2] = new SqliteParameter("@p_ShortDescription", country.ShortDescription);
                parms[3] = new SqliteParameter("@p_Description", country.Description);

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Deletes a country only if no region refers to it. Otherwise it throws "Country in use."
        /// and deletes nothing.
        /// </summary>
        public int XConfigCountryDelete(XConfigCountryBE country)
        {
            SqliteParameter[] parmsCheck = new SqliteParameter[1];

            parmsCheck[0] = new SqliteParameter("@p_Id", country.Id);
            // Looks for any XConfigRegions row whose CountryId is this country's Id. One matching
            // row is enough to block the delete.
            DataTable dt = this.GetDataTable("select 1 from XConfigRegions where CountryId = @p_Id",parmsCheck);
            // This check sits outside the try block, so neither its exception nor a failure of the
            // check query is logged by this method. A null table is treated as "not in use".
            if (dt != null && dt.Rows.Count>0)
                throw new Exception("Country in use.");

            int ret;
            SqliteParameter[] parms = new SqliteParameter[1];

            string sql = @"delete from xconfigcountries
          Where Id = @p_Id;";

            try
            {
                parms[0] = new SqliteParameter("@p_Id", country.Id);
                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        /// <summary>
        /// Returns the country with the given Id, or null when none matches. Id is not a selected
        /// column, so the entity's Id is copied from the argument.
        /// </summary>
        public XConfigCountryBE XConfigCountrySelect(int id)
        {
            SqliteParameter[] parms = new SqliteParameter[1];
            DataRow mRow;
            XConfigCountryBE country;
            string sql = @"select 
KeyId, ShortDescription, Description
          from xconfigcountries
          Where Id = @p_Id          ";

            try
            {
                parms[0] = new SqliteParameter("@p_Id", id);
                mRow = this.GetDataRow(sql, parms);
                if (mRow != null)
                {
                    country = new XConfigCountryBE();
                    country.Id = id;
                    // Null text columns become empty strings, so callers never receive null for
                    // KeyId, ShortDescription or Description.
                    if (!mRow.IsNull("KeyId"))
                    {
                        country.KeyId = mRow["KeyId"].ToString();
                    }
                    else
                        country.KeyId = "";
                    if (!mRow.IsNull("ShortDescription"))
                    {
                        country.ShortDescription = mRow["ShortDescription"].ToString();
                    }
                    else
                        country.ShortDescription = "";
                    if (!mRow.IsNull("Description"))
                    {
                        country.Description = mRow["Description"].ToString();
                    }
                    else
                        country.Description = "";
                    return country;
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
        /// Inserts a region under a country. Id is not in the column list, so this statement never
        /// writes region.Id.
        /// </summary>
        public int XConfigRegionInsert(XConfigRegionBE region)
        {
            int ret;
            SqliteParameter[] parms = new SqliteParameter[4];

            string sql = @"insert into xconfigregions
                              (
                    KeyId, CountryId, Description
                              )
                              values
                              (
                    @p_KeyId, @p_CountryId, @p_Description
                              )";

            try
            {
                parms[0] = new SqliteParameter("@p_id", region.Id);
                parms[1] = new SqliteParameter("@p_KeyId", region.KeyId);
                // CountryId ties the region to a country row. While such a region exists,
                // XConfigCountryDelete refuses to delete that country.
                parms[2] = new SqliteParameter("@p_CountryId", region.CountryId);
                parms[3] = new SqliteParameter("@p_Description", region.Description);
                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

    }
}
