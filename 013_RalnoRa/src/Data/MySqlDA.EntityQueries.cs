using MySqlConnector;
using Newtonsoft.Json.Linq;
using Npgsql;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Xml.Serialization;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        /// <summary>
        /// Stores one statement line together with the license holder's details and the totals.
        /// </summary>
        public int CacExtractInsert(CheckingAccountCustomersBE checkingAccountCustomer)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[24];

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
                parms[0] = new MySqlParameter("@p_Id", null) { DbType = System.Data.DbType.Int32 };
                parms[0].Value = checkingAccountCustomer.Id;

                parms[1] = new MySqlParameter("@p_customerKeyId", null) { DbType = System.Data.DbType.String };
                parms[1].Value = checkingAccountCustomer.CustomerKeyId;

                parms[2] = new MySqlParameter("@p_customerName", null) { DbType = System.Data.DbType.String };
                parms[2].Value = checkingAccountCustomer.CustomerName;

                parms[3] = new MySqlParameter("@p_registerDate", null) { DbType = System.Data.DbType.DateTime };
                parms[3].Value = checkingAccountCustomer.RegisterDate;

                parms[4] = new MySqlParameter("@p_expirationDate", null) { DbType = System.Data.DbType.DateTime };
                parms[4].Value = checkingAccountCustomer.ExpirationDate;

                parms[5] = new MySqlParameter("@p_docNumber", null) { DbType = System.Data.DbType.Int32 };
                parms[5].Value = checkingAccountCustomer.DocNumber;

                parms[6] = new MySqlParameter("@p_description", null) { DbType = System.Data.DbType.String };
                parms[6].Value = checkingAccountCustomer.Description;

                parms[7] = new MySqlParameter("@p_balanceCredit", null) { DbType = System.Data.DbType.String };
                // Amounts are stored as their string forms, not as numbers, so ordering or summing
                // them in SQL works on text.
                parms[7].Value = checkingAccountCustomer.BalanceCreditString;

                parms[8] = new MySqlParameter("@p_balanceDebt", null) { DbType = System.Data.DbType.String };
                parms[8].Value = checkingAccountCustomer.BalanceDebtString;

                parms[9] = new MySqlParameter("@p_movementCredit", null) { DbType = System.Data.DbType.String };
                parms[9].Value = checkingAccountCustomer.MovementCreditString;

                parms[10] = new MySqlParameter("@p_movementDebt", null) { DbType = System.Data.DbType.String };
                parms[10].Value = checkingAccountCustomer.MovementDebtString;

                parms[11] = new MySqlParameter("@p_type", null) { DbType = System.Data.DbType.String };
                parms[11].Value = checkingAccountCustomer.Type;

                parms[12] = new MySqlParameter("@p_currencyId", null) { DbType = System.Data.DbType.Int32 };
                parms[12].Value = checkingAccountCustomer.CurrencyId;

                parms[13] = new MySqlParameter("@p_totalMovementCredit", null) { DbType = System.Data.DbType.String };
                parms[13].Value = checkingAccountCustomer.TotalMovementCreditString;

                parms[14] = new MySqlParameter("@p_totalMovementDebt", null) { DbType = System.Data.DbType.String };
                parms[14].Value = checkingAccountCustomer.TotalMovementDebtString;

                parms[15] = new MySqlParameter("@p_totalBalanceCredit", null) { DbType = System.Data.DbType.String };
                parms[15].Value = checkingAccountCustomer.TotalBalanceCreditString;

                parms[16] = new MySqlParameter("@p_totalBalanceDebt", null) { DbType = System.Data.DbType.String };
                parms[16].Value = checkingAccountCustomer.TotalBalanceDebtString;

                parms[17] = new MySqlParameter("@p_licenseCompanyName", null) { DbType = System.Data.DbType.String };
                parms[17].Value = checkingAccountCustomer.LicenseCompanyName;

                parms[18] = new MySqlParameter("@p_licenseAdress", null) { DbType = System.Data.DbType.String };
                parms[18].Value = checkingAccountCustomer.LicenseAdress;

                parms[19] = new MySqlParameter("@p_licensePostalCode", null) { DbType = System.Data.DbType.String };
                parms[19].Value = checkingAccountCustomer.LicensePostalCode;

                parms[20] = new MySqlParameter("@p_licenseCity", null) { DbType = System.Data.DbType.String };
                parms[20].Value = checkingAccountCustomer.LicenseCity;

                parms[21] = new MySqlParameter("@p_licenseCountry", null) { DbType = System.Data.DbType.String };
                parms[21].Value = checkingAccountCustomer.LicenseCountry;

                parms[22] = new MySqlParameter("@p_licenseVat", null) { DbType = System.Data.DbType.String };
                parms[22].Value = checkingAccountCustomer.LicenseVat;

                // The series Id is added last in the array; the names, not the positions, bind
                // each value to its placeholder.
                parms[23] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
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
		/// Removes the card row by Id only.
		/// </summary>
		public int CloakRoomDelete( CloakRoomBE cloakroom )
		{
			MySqlParameter[] parms = new MySqlParameter[1];
            string sql = @"Delete from CloakRoom 
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
				parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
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
		/// The caller supplies the Id and the sync stamp, unlike the movement methods, which stamp
		/// the current time.
		/// </summary>
		public int CloakRoomInsert( CloakRoomBE cloakroom )
		{
			MySqlParameter[] parms = new MySqlParameter[4];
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
                parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                parms[0].Value = cloakroom.Id;
                parms[1] = new MySqlParameter("@p_cardNumber", null) { DbType = System.Data.DbType.Int32 };
                parms[1].Value = cloakroom.CardNumber;
                parms[2] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
                parms[2].Value = cloakroom.EmployeeId;
                parms[3] = new MySqlParameter("@p_syncStamp", null) { DbType = System.Data.DbType.DateTime };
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
		/// Returns null when no card has this Id.
		/// </summary>
		public CloakRoomBE CloakRoomSelect(int cloakroomId)
		{
			MySqlParameter[] parms = new MySqlParameter[1];
			string sql = @"Select 
			Id, CardNumber, 
			 EmployeeId, SyncStamp
			From CloakRoom
			Where
			Id = @p_id;";
			
			DataRow mRow;
			try
			{
				parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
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
                        // Any SyncStamp text that DateTime.TryParse cannot read becomes
                        // DateTime.MinValue instead of throwing.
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
        /// A card number above zero narrows the list to that card; each entry also carries the
        /// matching user's name, or an empty string.
        /// </summary>
        public List<CloakRoomBE> CloakRoomSelectAll(int cardNumber)
        {
            // The left join keeps cards whose EmployeeId matches no user, and ifnull turns their
            // missing name into an empty string.
            string baseSql = "select CloakRoom.Id, CloakRoom.CardNumber,CloakRoom.EmployeeId, CloakRoom.SyncStamp, ifnull(Users.Name,'') as UserName from CloakRoom left join Users on CloakRoom.EmployeeId = Users.Id <<WHERE>> order by CloakRoom.Id ";
           

            List<CloakRoomBE> list = new List<CloakRoomBE>();
            CloakRoomBE de;
            DateTime auxDate = DateTime.MinValue;

            if (cardNumber > 0)
            {
                // The card number is an int written into the SQL text, and only values above zero
                // add the filter; zero or a negative number lists all cards.
                baseSql = baseSql.Replace("<<WHERE>>", "where CardNumber = " + cardNumber.ToString());
            }
            else
            {
                // With no card filter the placeholder is removed, so every CloakRoom row is
                // returned in Id order.
                baseSql = baseSql.Replace("<<WHERE>>", "");;
            }

            try
            {
                DataTable dt = this.GetDataTable(baseSql);

                if (dt != null)
                {
                    
                    for (var i=0;i< dt.Rows.Count;i++)
                    {
                        de = new CloakRoomBE();
                        // Id, CardNumber and EmployeeId are read without a null check, so a NULL
                        // in any of them raises an error and the whole call returns null.
                        de.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                        de.CardNumber = Convert.ToInt32(dt.Rows[i]["CardNumber"].ToString());
                        de.EmployeeId = Convert.ToInt32(dt.Rows[i]["EmployeeId"].ToString());

                        // A SyncStamp that does not parse is replaced by the current time here,
                        // while CloakRoomSelect uses DateTime.MinValue for the same case, so the
                        // two reads can disagree for one row.
                        if (DateTime.TryParse(dt.Rows[i]["SyncStamp"].ToString(), out auxDate))
                        {
                            de.SyncStamp = auxDate;
                        }
                        else
                        {
                            de.SyncStamp = DateTime.Now;
                        }
                        de.EmployeeDescriptionHolder = dt.Rows[i]["UserName"].ToString();
                        list.Add(de);
                    }
                }

                return list;
               
            }
            catch (Exception ex)
            {
               Log.Write(ex);
                // Unlike the other methods here, a failure is logged and reported as a null list
                // rather than rethrown, so callers must tell null (error) apart from an empty list
                // (no rows).
                return null;
            }
        }

		public int CloakRoomUpdate( CloakRoomBE cloakroom )
		{
            MySqlParameter[] parms = new MySqlParameter[4];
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
                parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                parms[0].Value = cloakroom.Id;
                parms[1] = new MySqlParameter("@p_cardNumber", null) { DbType = System.Data.DbType.Int32 };
                parms[1].Value = cloakroom.CardNumber;
                parms[2] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
                parms[2].Value = cloakroom.EmployeeId;
                parms[3] = new MySqlParameter("@p_syncStamp", null) { DbType = System.Data.DbType.DateTime };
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

        public int DeliveryConfigInsert(DeliveryConfigBE entity)
        {
            MySqlParameter[] Parameters = new MySqlParameter[15];

            string SQL =
            "Insert into DeliveryConfig(" +
            "   City ," +
            "FractionatedName, " +
            "PromotionText, " +
            "AlertTime, " +
            "PriceRules, " +
            "IsShowPrice, " +
            "IsBlockBlackList, " +
            "IsShowDeliveryMan, " +
            "BanCep1, " +
            "BanCep2, " +
            "BanCep3, " +
            "BanCep4, " +
            "IsFindByCep, " +
            "IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode " +
            ")" +
            "values(" +
            "   @p_City ," +
            "@p_FractionatedName, " +
            "@p_PromotionText, " +
            "@p_AlertTime, " +
            "@p_PriceRules, " +
            "@p_IsShowPrice, " +
            "@p_IsBlockBlackList, " +
            "@p_IsShowDeliveryMan, " +
            "@p_BanCep1, " +
            "@p_BanCep2, " +
            "@p_BanCep3, " +
            "@p_BanCep4, " +
            "@p_IsFindByCep, " +
            "@p_IsShowSubitemsMenu, " +
            "@p_IsDefaultPizzaMode " +
            ");";
            int result;
            try
            {
                Parameters[0] = new MySqlParameter("@p_City", entity.City);
                Parameters[1] = new MySqlParameter("@p_FractionatedName", entity.FractionatedName);
                Parameters[2] = new MySqlParameter("@p_PromotionText", entity.PromotionText);
                Parameters[3] = new MySqlParameter("@p_AlertTime", entity.AlertTime);
                Parameters[4] = new MySqlParameter("@p_PriceRules", entity.PriceRules);
                Parameters[5] = new MySqlParameter("@p_IsShowPrice", entity.IsShowPrice);
                Parameters[6] = new MySqlParameter("@p_IsBlockBlackList", entity.IsBlockBlackList);
                Parameters[7] = new MySqlParameter("@p_IsShowDeliveryMan", entity.IsShowDeliveryMan);
                Parameters[8] = new MySqlParameter("@p_BanCep1", entity.BanCep1);
                Parameters[9] = new MySqlParameter("@p_BanCep2", entity.BanCep2);
                Parameters[10] = new MySqlParameter("@p_BanCep3", entity.BanCep3);
                Parameters[11] = new MySqlParameter("@p_BanCep4", entity.BanCep4);
                Parameters[12] = new MySqlParameter("@p_IsFindByCep", entity.IsFindByCep);
                Parameters[13] = new MySqlParameter("@p_IsShowSubitemsMenu", entity.IsShowSubitemsMenu);
                Parameters[14] = new MySqlParameter("@p_IsDefaultPizzaMode", entity.IsDefaultPizzaMode);
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        public DeliveryConfigBE DeliveryConfigSelect(int Id)
        {
            DeliveryConfigBE DeliveryConfig;
            DataRow dataRow;
            MySqlParameter[] Parameters = new MySqlParameter[1];
            string SQL =
            "SELECT " +
            "  Id, " +
            "City, " +
            "FractionatedName, " +
            "PromotionText, " +
            "AlertTime, " +
            "PriceRules, " +
            "IsShowPrice, " +
            "IsBlockBlackList, " +
            "IsShowDeliveryMan, " +
            "BanCep1, " +
            "BanCep2, " +
            "BanCep3, " +
            "BanCep4, " +
            "IsFindByCep, " +
            "IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode " +
            " FROM DeliveryConfig" +
            " WHERE Id = @p_Id;";

            try
            {
                Parameters[0] = new MySqlParameter("@p_Id", (int)Id);

                dataRow = GetDataRow(SQL, Parameters);

                if (dataRow != null)
                {
                    DeliveryConfig = new DeliveryConfigBE();

                    if (!dataRow.IsNull("Id"))
                    {
                        DeliveryConfig.Id = Convert.ToInt32(dataRow["Id"].ToString());
                    }

                    if (!dataRow.IsNull("City"))
                    {
                        DeliveryConfig.City = dataRow["City"].ToString();
                    }

                    if (!dataRow.IsNull("FractionatedName"))
                    {
                        DeliveryConfig.FractionatedName = dataRow["FractionatedName"].ToString();
                    }

                    if (!dataRow.IsNull("PromotionText"))
                    {
                        DeliveryConfig.PromotionText = dataRow["PromotionText"].ToString();
                    }

                    if (!dataRow.IsNull("AlertTime"))
                    {
                        DeliveryConfig.AlertTime = Convert.ToInt32(dataRow["AlertTime"].ToString());
                    }

                    if (!dataRow.IsNull("PriceRules"))
                    {
                        DeliveryConfig.PriceRules = Convert.ToInt32(dataRow["PriceRules"].ToString());
                    }

                    if (!dataRow.IsNull("IsShowPrice"))
                    {
                        int IsShowPrice = Convert.ToInt32(dataRow["IsShowPrice"].ToString());

                        if (IsShowPrice == 1)
                        {
                            DeliveryConfig.IsShowPrice = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowPrice = false;
                        }
                    }

                    if (!dataRow.IsNull("IsBlockBlackList"))
                    {
                        int IsBlockBlackList = Convert.ToInt32(dataRow["IsBlockBlackList"].ToString());

                        if (IsBlockBlackList == 1)
                        {
                            DeliveryConfig.IsBlockBlackList = true;
                        }
                        else
                        {
                            DeliveryConfig.IsBlockBlackList = false;
                        }
                    }

                    if (!dataRow.IsNull("IsShowDeliveryMan"))
                    {
                        int IsShowDeliveryMan = Convert.ToInt32(dataRow["IsShowDeliveryMan"].ToString());

                        if (IsShowDeliveryMan == 1)
                        {
                            DeliveryConfig.IsShowDeliveryMan = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowDeliveryMan = false;
                        }
                    }

                    if (!dataRow.IsNull("BanCep1"))
                    {
                        DeliveryConfig.BanCep1 = dataRow["BanCep1"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep2"))
                    {
                        DeliveryConfig.BanCep2 = dataRow["BanCep2"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep3"))
                    {
                        DeliveryConfig.BanCep3 = dataRow["BanCep3"].ToString();
                    }

                    if (!dataRow.IsNull("BanCep4"))
                    {
                        DeliveryConfig.BanCep4 = dataRow["BanCep4"].ToString();
                    }

                    if (!dataRow.IsNull("IsFindByCep"))
                    {
                        int IsFindByCep = Convert.ToInt32(dataRow["IsFindByCep"].ToString());

                        if (IsFindByCep == 1)
                        {
                            DeliveryConfig.IsFindByCep = true;
                        }
                        else
                        {
                            DeliveryConfig.IsFindByCep = false;
                        }
                    }

                    if (!dataRow.IsNull("IsShowSubitemsMenu"))
                    {
                        int IsShowSubitemsMenu = Convert.ToInt32(dataRow["IsShowSubitemsMenu"].ToString());

                        if (IsShowSubitemsMenu == 1)
                        {

                            DeliveryConfig.IsShowSubitemsMenu = true;
                        }
                        else
                        {
                            DeliveryConfig.IsShowSubitemsMenu = false;
                        }
                    }

                    if (!dataRow.IsNull("IsDefaultPizzaMode"))
                    {
                        int IsDefaultPizzaMode = Convert.ToInt32(dataRow["IsDefaultPizzaMode"].ToString());

                        if (IsDefaultPizzaMode == 1)
                        {
                            DeliveryConfig.IsDefaultPizzaMode = true;
                        }
                        else
                        {
                            DeliveryConfig.IsDefaultPizzaMode = false;
                        }
                    }

                    return DeliveryConfig;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        public int DeliveryConfigUpdate(DeliveryConfigBE entity)
        {
            MySqlParameter[] Parameters = new MySqlParameter[16];

            string SQL = "Update DeliveryConfig set" +
            "  City = @p_City, " +
            "FractionatedName = @p_FractionatedName, " +
            "PromotionText = @p_PromotionText, " +
            "AlertTime = @p_AlertTime, " +
            " PriceRules = @p_PriceRules, " +
            "IsShowPrice = @p_IsShowPrice, " +
            "IsBlockBlackList = @p_IsBlockBlackList, " +
            " IsShowDeliveryMan = @p_IsShowDeliveryMan, " +
            "BanCep1 = @p_BanCep1, " +
            "BanCep2 = @p_BanCep2, " +
            "BanCep3 = @p_BanCep3, " +
            " BanCep4 = @p_BanCep4, " +
            "IsFindByCep = @p_IsFindByCep, " +
            "IsShowSubitemsMenu = @p_IsShowSubitemsMenu, " +
            "IsDefaultPizzaMode = @p_IsDefaultPizzaMode " +
            "Where " +
            "Id = @p_Id ;";

            int result;
            try
            {
                Parameters[0] = new MySqlParameter("@p_Id", entity.Id);
                Parameters[1] = new MySqlParameter("@p_City", entity.City);
                Parameters[2] = new MySqlParameter("@p_FractionatedName", entity.FractionatedName);
                Parameters[3] = new MySqlParameter("@p_PromotionText", entity.PromotionText);
                Parameters[4] = new MySqlParameter("@p_AlertTime", entity.AlertTime);
                Parameters[5] = new MySqlParameter("@p_PriceRules", entity.PriceRules);
                Parameters[6] = new MySqlParameter("@p_IsShowPrice", entity.IsShowPrice);
                Parameters[7] = new MySqlParameter("@p_IsBlockBlackList", entity.IsBlockBlackList);
                Parameters[8] = new MySqlParameter("@p_IsShowDeliveryMan", entity.IsShowDeliveryMan);
                Parameters[9] = new MySqlParameter("@p_BanCep1", entity.BanCep1);
                Parameters[10] = new MySqlParameter("@p_BanCep2", entity.BanCep2);
                Parameters[11] = new MySqlParameter("@p_BanCep3", entity.BanCep3);
                Parameters[12] = new MySqlParameter("@p_BanCep4", entity.BanCep4);
                Parameters[13] = new MySqlParameter("@p_IsFindByCep", entity.IsFindByCep);
                Parameters[14] = new MySqlParameter("@p_IsShowSubitemsMenu", entity.IsShowSubitemsMenu);
                Parameters[15] = new MySqlParameter("@p_IsDefaultPizzaMode", entity.IsDefaultPizzaMode);
                result = (int)ExecuteCommand(SQL, Parameters);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Removes the delivery chosen by the entity's Id. All its other fields play no part.
        /// </summary>
        public int DeliveryDelete(DeliveryBE delivery)
        {
            MySqlParameter[] sqliteParams = new MySqlParameter[1];

            string strSQL = @"Delete from Delivery
                           Where
                                  Id = @p_id;";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = delivery.Id;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Adds one delivery order. Id is not in the column list, so the new row's Id comes from
        /// the table itself and not from the entity.
        /// </summary>
        public int DeliveryInsert(DeliveryBE delivery)
        {
            // Thirteen parameters are built for the twelve columns named in the statement. They
            // are matched by name, so their position does not matter.
            MySqlParameter[] sqliteParams = new MySqlParameter[13];

            string strSQL = @"Insert into Delivery(
                                        TerminalId, 
                                        CustomerId, 
                                        EmployeeId, 
                                        DeliveryEmployeeId, 
                                        DocumentNumber, 
                                        Total, 
                                        CreationDate, 
                                        CloseDate
                                      , DeliveryTaxItemId, 
                                        Status, 
                                        DocumentTypeId, 
                                        SerieId
)
values(
                                        @p_terminalId, 
                                        @p_customerId, 
                                        @p_employeeId, 
                                        @p_deliveryEmployeeId, 
                                        @p_documentNumber, 
                                        @p_total, 
                                        @p_creationDate, 
                                        @p_closeDate
                                      , @p_deliveryTaxItemId, 
                                        @p_status, 
                                        @p_documentTypeId, 
                                        @p_serieId
);";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = delivery.Id;
                sqliteParams[1] = new MySqlParameter("@p_terminalId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[1].Value = delivery.TerminalId;
                // CustomerId is bound as a String, while every other id in this row is bound as an
                // Int32. The select reads it back as text too.
                sqliteParams[2] = new MySqlParameter("@p_customerId", null) { DbType = System.Data.DbType.String };
                sqliteParams[2].Value = delivery.CustomerId;
                sqliteParams[3] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[3].Value = delivery.EmployeeId;
                sqliteParams[4] = new MySqlParameter("@p_deliveryEmployeeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[4].Value = delivery.DeliveryEmployeeId;
                sqliteParams[5] = new MySqlParameter("@p_documentNumber", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[5].Value = delivery.DocumentNumber;
                sqliteParams[6] = new MySqlParameter("@p_total", null) { DbType = System.Data.DbType.Decimal };
                sqliteParams[6].Value = delivery.Total;
                // CreationDate and CloseDate are bound as DateTime. DeliverySelect parses their
                // stored text back with Convert.ToDateTime.
                sqliteParams[7] = new MySqlParameter("@p_creationDate", null) { DbType = System.Data.DbType.DateTime };
                sqliteParams[7].Value = delivery.CreationDate;
                sqliteParams[8] = new MySqlParameter("@p_closeDate", null) { DbType = System.Data.DbType.DateTime };
                sqliteParams[8].Value = delivery.CloseDate;
                sqliteParams[9] = new MySqlParameter("@p_deliveryTaxItemId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[9].Value = delivery.DeliveryTaxItemId;
                // Status is kept as a plain Int32, both here and when read back.
                sqliteParams[10] = new MySqlParameter("@p_status", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[10].Value = delivery.Status;
                sqliteParams[11] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[11].Value = delivery.DocumentTypeId;
                sqliteParams[12] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[12].Value = delivery.SerieId;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns null when no delivery has this Id. A null column leaves the matching property at
        /// its default.
        /// </summary>
        public DeliveryBE DeliverySelect(int deliveryId)
        {
            // This instance is replaced once a row is found and is not returned on the path where
            // no row exists.
            DeliveryBE delivery = new DeliveryBE();
            MySqlParameter[] sqliteParams = new MySqlParameter[1];

            string strSQL = @"Select
                                        Id, 
                                        TerminalId, 
                                        CustomerId, 
                                        EmployeeId, 
                                        DeliveryEmployeeId, 
                                        DocumentNumber, 
                                        Total, 
                                        CreationDate, 
                                        CloseDate
                                      , DeliveryTaxItemId, 
                                        Status, 
                                        DocumentTypeId, 
                                        SerieId
                           From
                                    Delivery
                           Where
                                    Id = @p_id;";

            DataRow objDataRow;
            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = deliveryId;

                objDataRow = GetDataRow(strSQL, sqliteParams);
                if (objDataRow != null)
                {
                    delivery = new DeliveryBE();

                    #region mapping

                    if (!objDataRow.IsNull("Id"))
                    {
                        delivery.Id = Convert.ToInt32(objDataRow["Id"].ToString());
                    }
                    if (!objDataRow.IsNull("TerminalId"))
                    {
                        delivery.TerminalId = Convert.ToInt32(objDataRow["TerminalId"].ToString());
                    }
                    if (!objDataRow.IsNull("CustomerId"))
                    {
                        delivery.CustomerId = objDataRow["CustomerId"].ToString();
                    }
                    if (!objDataRow.IsNull("EmployeeId"))
                    {
                        delivery.EmployeeId = Convert.ToInt32(objDataRow["EmployeeId"].ToString());
                    }
                    if (!objDataRow.IsNull("DeliveryEmployeeId"))
                    {
                        delivery.DeliveryEmployeeId = Convert.ToInt32(objDataRow["DeliveryEmployeeId"].ToString());
                    }
                    if (!objDataRow.IsNull("DocumentNumber"))
                    {
                        delivery.DocumentNumber = Convert.ToInt32(objDataRow["DocumentNumber"].ToString());
                    }
                    if (!objDataRow.IsNull("Total"))
                    {
                        delivery.Total = StringUtils.StringToDecimal(objDataRow["Total"].ToString());
                    }
                    if (!objDataRow.IsNull("CreationDate"))
                    {
                        // Convert.ToDateTime parses the column's text with the current culture. A
                        // date stored in a form that culture cannot read throws, and the error is
                        // logged and thrown again.
                        delivery.CreationDate = Convert.ToDateTime(objDataRow["CreationDate"].ToString());
                    }
                    if (!objDataRow.IsNull("CloseDate"))
                    {
                        delivery.CloseDate = Convert.ToDateTime(objDataRow["CloseDate"].ToString());
                    }
                    if (!objDataRow.IsNull("DeliveryTaxItemId"))
                    {
                        delivery.DeliveryTaxItemId = Convert.ToInt32(objDataRow["DeliveryTaxItemId"].ToString());
                    }
                    if (!objDataRow.IsNull("Status"))
                    {
                        // Status text must be a valid Int32. Anything else throws a
                        // FormatException rather than defaulting.
                        delivery.Status = Convert.ToInt32(objDataRow["Status"].ToString());
                    }
                    if (!objDataRow.IsNull("DocumentTypeId"))
                    {
                        delivery.DocumentTypeId = Convert.ToInt32(objDataRow["DocumentTypeId"].ToString());
                    }
                    if (!objDataRow.IsNull("SerieId"))
                    {
                        delivery.SerieId = Convert.ToInt32(objDataRow["SerieId"].ToString());
                    }
                    #endregion mapping
                    return delivery;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public List<DeliveryStatusBE> DeliveryStatusSelectAll(string strWhere, string strOrder)
        {
            List<DeliveryStatusBE> ItemList;
            DeliveryStatusBE item;
            DataRow dataRow;
            DataTable dataTable;
            string SQL =
            "SELECT   Id, TerminalId, DocNumber, DocSerie, DocType, DocOrderNumber, CustomerId, CustomerAddressId, IsDelivery,   DeliveryTaxId, EmployeeId, DeliveryEmployeeId, DeliveryStatus, CustomerPhone, CustomerName, CustomerAddress,   CustomerObs, PaymentTypeId, PaymentTypeValue, CustomerVat, PaymentObs, EmployeeName, DeliveryEmployeeName,   DeliveryTaxValue , SubtotalValue, DiscountValue, TotalValue, ExchangeValue, OrderDate, DeliveryDate, CloseDate,   ProductionTime, DeliveryTime, DiferenceValue, AnnulmentValue, BoardNumber, IsDeliveryTax, IsCustomerVat, IsDiscountValue " +
            "FROM DeliveryStatus " + strWhere + " " + strOrder + ";";
            try
            {
                dataTable = Db.CurrentDatabase.GetDataTable(SQL);

                if (dataTable != null)
                {
                    ItemList = new List<DeliveryStatusBE>();

                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        dataRow = dataTable.Rows[i];

                        if (dataRow != null)
                        {
                            item = new DeliveryStatusBE();

                            if (!dataRow.IsNull("Id"))
                            {
                                item.Id = Convert.ToInt32(dataRow["Id"].ToString());
                            }

                            if (!dataRow.IsNull("TerminalId"))
                            {
                                item.TerminalId = Convert.ToInt32(dataRow["TerminalId"].ToString());
                            }

                            if (!dataRow.IsNull("BoardNumber"))
                            {
                                item.BoardNumber = Convert.ToInt32(dataRow["BoardNumber"].ToString());
                            }

                            if (!dataRow.IsNull("DocNumber"))
                            {
                                item.DocNumber = Convert.ToInt32(dataRow["DocNumber"].ToString());
                            }

                            if (!dataRow.IsNull("DocSerie"))
                            {
                                item.DocSerie = Convert.ToInt32(dataRow["DocSerie"].ToString());
                            }

                            if (!dataRow.IsNull("DocType"))
                            {
                                item.DocType = Convert.ToInt32(dataRow["DocType"].ToString());
                            }

                            if (!dataRow.IsNull("DocOrderNumber"))
                            {
                                item.DocOrderNumber = Convert.ToInt32(dataRow["DocOrderNumber"].ToString());
                            }

                            if (!dataRow.IsNull("CustomerId"))
                            {
                                item.CustomerId = Convert.ToInt32(dataRow["CustomerId"].ToString());
                            }

                            if (!dataRow.IsNull("CustomerAddressId"))
                            {
                                item.CustomerAddressId = Convert.ToInt32(dataRow["CustomerAddressId"].ToString());
                            }

                            if (!dataRow.IsNull("IsDelivery"))
                            {
                                item.IsDelivery = Convert.ToInt32(dataRow["IsDelivery"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryTaxId"))
                            {
                                item.DeliveryTaxId = Convert.ToInt32(dataRow["DeliveryTaxId"].ToString());
                            }

                            if (!dataRow.IsNull("EmployeeId"))
                            {
                                item.EmployeeId = Convert.ToInt32(dataRow["EmployeeId"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryEmployeeId"))
                            {
                                item.DeliveryEmployeeId = Convert.ToInt32(dataRow["DeliveryEmployeeId"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryStatus"))
                            {
                                item.DeliveryStatus = Convert.ToInt32(dataRow["DeliveryStatus"].ToString());
                            }

                            if (!dataRow.IsNull("IsDeliveryTax"))
                            {
                                item.IsDeliveryTax = Convert.ToInt32(dataRow["IsDeliveryTax"].ToString());
                            }

                            if (!dataRow.IsNull("IsCustomerVat"))
                            {
                                item.IsCustomerVat = Convert.ToInt32(dataRow["IsCustomerVat"].ToString());
                            }

                            if (!dataRow.IsNull("IsDiscountValue"))
                            {
                                item.IsDiscountValue = Convert.ToInt32(dataRow["IsDiscountValue"].ToString()) != 0;
                            }

                            if (!dataRow.IsNull("CustomerPhone"))
                            {
                                item.CustomerPhone = dataRow["CustomerPhone"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerName"))
                            {
                                item.CustomerName = dataRow["CustomerName"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerAddress"))
                            {
                                item.CustomerAddress = dataRow["CustomerAddress"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerObs"))
                            {
                                item.CustomerObs = dataRow["CustomerObs"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentTypeId"))
                            {
                                item.PaymentTypeId = dataRow["PaymentTypeId"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentTypeValue"))
                            {
                                item.PaymentTypeValue = dataRow["PaymentTypeValue"].ToString();
                            }

                            if (!dataRow.IsNull("CustomerVat"))
                            {
                                item.CustomerVat = dataRow["CustomerVat"].ToString();
                            }

                            if (!dataRow.IsNull("PaymentObs"))
                            {
                                item.PaymentObs = dataRow["PaymentObs"].ToString();
                            }

                            if (!dataRow.IsNull("EmployeeName"))
                            {
                                item.EmployeeName = dataRow["EmployeeName"].ToString();
                            }

                            if (!dataRow.IsNull("DeliveryEmployeeName"))
                            {
                                item.DeliveryEmployeeName = dataRow["DeliveryEmployeeName"].ToString();
                            }

                            if (!dataRow.IsNull("DeliveryTaxValue"))
                            {
                                item.DeliveryTaxValue = Utils.StringUtils.StringToDecimal(dataRow["DeliveryTaxValue"].ToString());
                            }

                            if (!dataRow.IsNull("SubtotalValue"))
                            {
                                item.SubtotalValue = Utils.StringUtils.StringToDecimal(dataRow["SubtotalValue"].ToString());
                            }

                            if (!dataRow.IsNull("DiscountValue"))
                            {
                                item.DiscountValue = Utils.StringUtils.StringToDecimal(dataRow["DiscountValue"].ToString());
                            }

                            if (!dataRow.IsNull("TotalValue"))
                            {
                                item.TotalValue = Utils.StringUtils.StringToDecimal(dataRow["TotalValue"].ToString());
                                item.TotalValueText = "R$ " + item.TotalValue.ToString("0.00").Replace(".", ",");
                            }

                            if (!dataRow.IsNull("ExchangeValue"))
                            {
                                item.ExchangeValue = Utils.StringUtils.StringToDecimal(dataRow["ExchangeValue"].ToString());
                            }

                            if (!dataRow.IsNull("AnnulmentValue"))
                            {
                                item.AnnulmentValue = Utils.StringUtils.StringToDecimal(dataRow["AnnulmentValue"].ToString());
                            }

                            if (!dataRow.IsNull("DiferenceValue"))
                            {
                                item.DiferenceValue = Utils.StringUtils.StringToDecimal(dataRow["DiferenceValue"].ToString());
                            }

                            if (!dataRow.IsNull("OrderDate"))
                            {
                                item.OrderDate = Convert.ToDateTime(dataRow["OrderDate"].ToString());
                                item.OrderDateText = item.OrderDate.ToString("HH:mm");
                            }

                            if (!dataRow.IsNull("DeliveryDate"))
                            {
                                item.DeliveryDate = Convert.ToDateTime(dataRow["DeliveryDate"].ToString());
                                item.DeliveryDateText = item.DeliveryDate.ToString("HH:mm");
                            }

                            if (!dataRow.IsNull("CloseDate"))
                            {
                                item.CloseDate = Convert.ToDateTime(dataRow["CloseDate"].ToString());
                            }

                            if (!dataRow.IsNull("ProductionTime"))
                            {
                                item.ProductionTime = Convert.ToInt32(dataRow["ProductionTime"].ToString());
                            }

                            if (!dataRow.IsNull("DeliveryTime"))
                            {
                                item.DeliveryTime = Convert.ToInt32(dataRow["DeliveryTime"].ToString());
                            }

                            if (dataTable.Columns.Contains("HeaderGuid") && !dataRow.IsNull("HeaderGuid"))
                            {
                                item.HeaderGuid = new Guid(dataRow["HeaderGuid"].ToString());
                            }

                            ItemList.Add(item);
                        }
                    }

                    return ItemList;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Rewrites every column of the delivery whose Id equals the entity's Id. Id itself is not
        /// in the Set list, so it never changes.
        /// </summary>
        public int DeliveryUpdate(DeliveryBE delivery)
        {
            MySqlParameter[] sqliteParams = new MySqlParameter[13];

            string strSQL = @"Update Delivery
                           Set
                                    TerminalId = @p_terminalId,
                                    CustomerId = @p_customerId,
                                    EmployeeId = @p_employeeId,
                                    DeliveryEmployeeId = @p_deliveryEmployeeId
                                  , DocumentNumber = @p_documentNumber,
                                    Total = @p_total,
                                    CreationDate = @p_creationDate,
                                    CloseDate = @p_closeDate
                                  , DeliveryTaxItemId = @p_deliveryTaxItemId,
                                    Status = @p_status,
                                    DocumentTypeId = @p_documentTypeId,
                                    SerieId = @p_serieId
                           Where
                                    Id = @p_id;";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = delivery.Id;
                sqliteParams[1] = new MySqlParameter("@p_terminalId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[1].Value = delivery.TerminalId;
                sqliteParams[2] = new MySqlParameter("@p_customerId", null) { DbType = System.Data.DbType.String };
                sqliteParams[2].Value = delivery.CustomerId;
                sqliteParams[3] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[3].Value = delivery.EmployeeId;
                sqliteParams[4] = new MySqlParameter("@p_deliveryEmployeeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[4].Value = delivery.DeliveryEmployeeId;
                sqliteParams[5] = new MySqlParameter("@p_documentNumber", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[5].Value = delivery.DocumentNumber;
                sqliteParams[6] = new MySqlParameter("@p_total", null) { DbType = System.Data.DbType.Decimal };
                sqliteParams[6].Value = delivery.Total;
                sqliteParams[7] = new MySqlParameter("@p_creationDate", null) { DbType = System.Data.DbType.DateTime };
                sqliteParams[7].Value = delivery.CreationDate;
                sqliteParams[8] = new MySqlParameter("@p_closeDate", null) { DbType = System.Data.DbType.DateTime };
                sqliteParams[8].Value = delivery.CloseDate;
                sqliteParams[9] = new MySqlParameter("@p_deliveryTaxItemId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[9].Value = delivery.DeliveryTaxItemId;
                sqliteParams[10] = new MySqlParameter("@p_status", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[10].Value = delivery.Status;
                sqliteParams[11] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[11].Value = delivery.DocumentTypeId;
                sqliteParams[12] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[12].Value = delivery.SerieId;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns true when the type, series and number is already stored, and also when the
        /// lookup fails, so a caller treats any uncertainty as "already exists" and does not save a
        /// second copy. Only false means the number was looked up and not found.
        /// </summary>
        public bool DocumentAlreadyExistsInDatabase(int documentTypeId, int serieId, int number, string tableName)
        {           
            string headers = "DocumentsHeaders";
            string bodys = "DocumentsBodys";

            // Names are compared in upper case, so any casing of the table name picks the same
            // pair. Any name not listed falls back to DocumentsHeaders and DocumentsBodys.
            if (tableName.ToUpper() == "DOCHEADERSMANUAL") { headers = "DocHeadersManual"; bodys = "DocBodysManual"; } 
            if (tableName.ToUpper() == "DOCHEADERSCANCELED") { headers = "DocHeadersCanceled"; bodys = "DocBodysCanceled"; }
            if (tableName.ToUpper() == "DOCUMENTSHEADERSSUB") { headers = "DocumentsHeadersSub"; bodys = "DocumentsBodysSub"; }
            // Receipts are never treated as duplicates, so this returns false before any query
            // runs.
            if (tableName.ToUpper() == "RECEIPTSHEADERS") { return false; }

            DataTable data; 
            MySqlParameter[] parameters = new MySqlParameter[3];
            // The FROM clause joins headers and bodies with a comma, a cross join, and the WHERE
            // matches the number in either table. If one of the two tables has no rows at all, the
            // join yields no rows and the method returns false even when the other table holds the
            // number. With data in both, a match in either one is enough.
            String sql = " select  distinct 1  from " + headers + ", " + bodys + "   where  (  <<TABLEHEADERS>>.Number = @p_number and  <<TABLEHEADERS>>.DocumentTypeid = @p_documentTypeId and  <<TABLEHEADERS>>.SerieId = @p_serieId  )  or  (  <<TABLEBODYS>>.Number = @p_number and  <<TABLEBODYS>>.DocumentTypeid = @p_documentTypeId and  <<TABLEBODYS>>.SerieId = @p_serieId  ); ";

            // The placeholders are swapped for table names taken only from the fixed pairs chosen
            // above, never from tableName itself. The pair must stay matched, since a header table
            // checked against the wrong body table answers for a different set of documents.
            sql = sql.Replace("<<TABLEHEADERS>>", headers);
            sql = sql.Replace("<<TABLEBODYS>>", bodys);

            // The type, series and number go in as parameters rather than being joined into the
            // SQL text; only the table names are concatenated.
            parameters[0] = new MySqlParameter("@p_documentTypeId", documentTypeId);
            parameters[1] = new MySqlParameter("@p_serieId", serieId);            
            parameters[2] = new MySqlParameter("@p_number", number);
            
            try
            {
                data = this.GetDataTable(sql, parameters); 

                if (data != null)
                {
                    // "distinct 1" gives at most one row, so any row at all means a match was
                    // found.
                    if (data.Rows.Count > 0)
                    {
                        //documento não é novo... ja foi guardado na base de dados
                        return true;
                    }
                    else
                    {
                        //documento é novo... é devolvido false pois não foi encontrado
                        return false; 
                    }
                }
                else
                    return true; //aconteceu algo inesperado

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Errors report true on purpose, matching the null-table branch: a failed check
                // must never let a duplicate document through as new.
                return true;
            }
        }

		/// <summary>
		/// Removes the row with documentBody.Id from dataTable outright, rather than setting its
		/// Deleted flag. Only Id is read from documentBody.
		/// </summary>
		public int DocumentBodyDelete(DocumentBodyBE documentBody, string dataTable)
		{
			string commandText =
			@"Delete from " + dataTable + @"
				Where
					Id = @p_id;";

			MySqlParameter[] dbParams = new MySqlParameter[1];

			int result;

			try
			{
				// Same table name rule as the update: a null, empty, or otherwise non-matching
				// name throws before anything is executed.
				if (!System.Text.RegularExpressions.Regex.IsMatch(dataTable ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
					throw new ArgumentException("Invalid table name.", "dataTable");

				dbParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				dbParams[0].Value = documentBody.Id;

                result = ExecuteCommand(commandText, dbParams);
			}
			catch(Exception exc)
			{
				Log.Write(exc);
				throw exc;
			}

			return result;
		}

        /// <summary>
        /// Inserts one document line into the table named by dataTable and writes the resulting Id
        /// back into documentBody.Id. Any exception is logged and then rethrown to the caller.
        /// </summary>
        public int DocumentBodyInsert(DocumentBodyBE documentBody, string dataTable)
        {
            // This array holds indices 0 through 73. A new column needs a larger size here and a
            // new slot below; assigning index 74 into this array throws IndexOutOfRangeException.
            MySqlParameter[] dbParameters = new MySqlParameter[74];
			// dataTable appears twice in this text, once for the insert and once for the max(Id)
			// query, so both statements address the same table. The column list and the values
			// list must stay in the same order, because SQL pairs them by position.
			string strInsert = "Insert into "+dataTable+
                "(     Session, Shift, SaleZoneAreaObjectId, SerieId, Number, SessionDate, CreationUserId, CreationDate, CloseUserId, CloseDate" +
                "    , SortNumber, SortLevel, EntityKeyId, ItemKeyId, ItemGroupId, ItemDescription, ItemType, Quantity, RetailPrice" +
                "    , TaxId, TaxValue, Discount, DiscountValue, TotalIncome, TotalTaxes, TotalDiscounts, Total, PaymentType" +
                "    , Deleted, DeletedDate, OrderNumber, Terminal, NumDocCX, Bar, DocumentTypeId, IdShop, ReasonsCancellation " +
                "    , Observation, IsOffer, SortKey" +
                "    , HoldingTaxValue, TotalHoldingTaxes, CurrencyId, CurrencyRate, PaymentDivisionDiscount " +
                "    , ServiceTaxValue, ServiceTaxUserId" +
                "    , DocumentGuid, Guid, ParentGuid, NetPrice, OriginWarehouse, DestinationWarehouse, DiscountPercent1, DiscountPercent2, DiscountPercent3, TotalNetAmount, TotalTaxAmount, TotalAmount, TaxPointDate, HeaderDiscountAmount "+
                "    , Commission " +
                "    , StockFlow, StockBehavior, LastCostPrice, AverageCostPrice, TaxAmount, SecondTaxAmount, SecondTaxId, SecondTaxValue, Measure1, Measure2, Measure3 " +
                ")" +
                "values(" +
                "    @p_session, @p_shift, @p_saleZoneAreaObjectId, @p_serieId, @p_number, @p_sessionDate, @p_creationUserId, @p_creationDate" +
                "    , @p_closeUserId, @p_closeDate, @p_sortNumber, @p_sortLevel, @p_entityKeyId, @p_itemKeyId, @p_itemGroupId, @p_itemDescription" +
                "    , @p_itemType, @p_quantity, @p_retailPrice, @p_taxId, @p_taxValue, @p_discount, @p_discountValue, @p_totalIncome" +
                "    , @p_totalTaxes, @p_totalDiscounts, @p_total, @p_paymentType, @p_deleted, @p_deletedDate, @p_orderNumber, @p_terminal" +
                "    , @p_numDocCX, @p_bar, @p_documentTypeId, @p_idShop, @p_reasonsCancellation, @p_observation, @p_isOffer, @p_sortKey" +
                "    , @p_holdingTaxValue, @p_totalHoldingTaxes, @p_currencyId, @p_currencyRate, @p_paymentDivisionDiscount " +
                "    , @p_serviceTaxValue, @p_serviceTaxUserId" +
                "    , @p_documentGuid, @p_guid, @p_parentGuid, @p_netPrice, @p_originWarehouse, @p_destinationWarehouse, @p_discountPercent1, @p_discountPercent2, @p_discountPercent3 " +
                "    , @p_totalNetAmount, @p_totalTaxAmount, @p_totalAmount, @p_taxPointDate, @p_headerDiscountAmount"+
                "    , @p_commission " +
                "    , @p_stockFlow, @p_stockBehavior, @p_lastCostPrice, @p_averageCostPrice,@p_taxAmount, @p_secondTaxAmount, @p_secondTaxId, @p_secondTaxValue, @p_measure1, @p_measure2, @p_measure3 " +
                ");"+
                "select ifnull(max(Id),0) as Id from "+dataTable+" ;";

            try
            {
                dbParameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[0].Value = documentBody.Id;
                // Parameters are bound by name, so their array position need not follow the column
                // list. @p_creationDate is the eighth column but sits at index 29, and
                // @p_closeDate sits at index 30.
                dbParameters[1] = new MySqlParameter("@p_session", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[1].Value = documentBody.Session;
                dbParameters[2] = new MySqlParameter("@p_shift", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[2].Value = documentBody.Shift;
                dbParameters[3] = new MySqlParameter("@p_saleZoneAreaObjectId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[3].Value = documentBody.SaleZoneAreaObjectId;
                dbParameters[4] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[4].Value = documentBody.SerieId;
                dbParameters[5] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[5].Value = documentBody.Number;
                dbParameters[6] = new MySqlParameter("@p_sessionDate", null) { DbType = System.Data.DbType.DateTime };
                dbParameters[6].Value = documentBody.SessionDate;
                dbParameters[7] = new MySqlParameter("@p_creationUserId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[7].Value = documentBody.CreationUserId;
                dbParameters[8] = new MySqlParameter("@p_closeUserId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[8].Value = documentBody.CloseUserId;
                dbParameters[9] = new MySqlParameter("@p_sortNumber", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[9].Value = documentBody.SortNumber;
                dbParameters[10] = new MySqlParameter("@p_sortLevel", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[10].Value = documentBody.SortLevel;
                dbParameters[11] = new MySqlParameter("@p_entityKeyId", null) { DbType = System.Data.DbType.String };
                dbParameters[11].Value = documentBody.EntityKeyId;
                dbParameters[11].Size = 25;
                dbParameters[12] = new MySqlParameter("@p_itemKeyId", null) { DbType = System.Data.DbType.String };
                dbParameters[12].Value = documentBody.ItemKeyId;
                dbParameters[12].Size = 25;
                dbParameters[13] = new MySqlParameter("@p_itemGroupId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[13].Value = documentBody.ItemGroupId;
                dbParameters[14] = new MySqlParameter("@p_itemDescription", null) { DbType = System.Data.DbType.String };
                dbParameters[14].Value = documentBody.ItemDescription;
                dbParameters[14].Size = 40;
                dbParameters[15] = new MySqlParameter("@p_itemType", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[15].Value = documentBody.ItemType;
                dbParameters[16] = new MySqlParameter("@p_quantity", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[16].Value = documentBody.Quantity;
                dbParameters[16].Size = 12;
                dbParameters[17] = new MySqlParameter("@p_retailPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[17].Value = documentBody.RetailPrice;
                dbParameters[17].Size = 12;
                dbParameters[18] = new MySqlParameter("@p_taxId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[18].Value = documentBody.TaxId;
                dbParameters[19] = new MySqlParameter("@p_taxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[19].Value = documentBody.TaxValue;
                dbParameters[19].Size = 12;
                dbParameters[20] = new MySqlParameter("@p_discount", null) { DbType = System.Data.DbType.String };
                dbParameters[20].Value = documentBody.Discount;
                dbParameters[20].Size = 20;
                dbParameters[21] = new MySqlParameter("@p_discountValue", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[21].Value = documentBody.DiscountValue;
                dbParameters[21].Size = 12;
                dbParameters[22] = new MySqlParameter("@p_totalIncome", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[22].Value = documentBody.TotalIncome;
                dbParameters[22].Size = 12;
                dbParameters[23] = new MySqlParameter("@p_totalTaxes", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[23].Value = documentBody.TotalTaxes;
                dbParameters[23].Size = 12;
                dbParameters[24] = new MySqlParameter("@p_totalDiscounts", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[24].Value = documentBody.TotalDiscounts;
                dbParameters[24].Size = 12;
                dbParameters[25] = new MySqlParameter("@p_total", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[25].Value = documentBody.Total;
                dbParameters[25].Size = 12;
                dbParameters[26] = new MySqlParameter("@p_paymentType", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[26].Value = documentBody.PaymentType;
                dbParameters[27] = new MySqlParameter("@p_deleted", null) { DbType = System.Data.DbType.Boolean };
                dbParameters[27].Value = documentBody.Deleted;
                dbParameters[28] = new MySqlParameter("@p_orderNumber", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[28].Value = documentBody.OrderNumber;
                dbParameters[29] = new MySqlParameter("@p_creationDate", null) { DbType = System.Data.DbType.DateTime };
                dbParameters[29].Value = documentBody.CreationDate;
                // The entity property is ClosedDate, while the column and the parameter use Close.
                // Renaming either side must keep this pairing.
                dbParameters[30] = new MySqlParameter("@p_closeDate", null) { DbType = System.Data.DbType.DateTime };
                dbParameters[30].Value = documentBody.ClosedDate;
                dbParameters[31] = new MySqlParameter("@p_deletedDate", null) { DbType = System.Data.DbType.DateTime };
                dbParameters[31].Value = documentBody.DeletedDate;
                dbParameters[32] = new MySqlParameter("@p_terminal", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[32].Value = documentBody.Terminal;
                dbParameters[33] = new MySqlParameter("@p_numDocCX", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[33].Value = documentBody.NumDocCX;
                dbParameters[34] = new MySqlParameter("@p_bar", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[34].Value = documentBody.Bar;
                dbParameters[35] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[35].Value = documentBody.DocumentTypeId;
                dbParameters[36] = new MySqlParameter("@p_idShop", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[36].Value = documentBody.IdShop;
                dbParameters[37] = new MySqlParameter("@p_reasonsCancellation", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[37].Value = documentBody.ReasonsCancellation;
                dbParameters[38] = new MySqlParameter("@p_observation", null) { DbType = System.Data.DbType.String };
                dbParameters[38].Value = documentBody.Observation;
                dbParameters[39] = new MySqlParameter("@p_isOffer", null) { DbType = System.Data.DbType.Int32 };
                // IsOffer is cast to int so the bound value matches DbType.Int32 and the column
                // stores a number.
                dbParameters[39].Value = (int)documentBody.IsOffer;
                dbParameters[40] = new MySqlParameter("@p_sortKey", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[40].Value = documentBody.SortKey;
                dbParameters[41] = new MySqlParameter("@p_holdingTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[41].Value = documentBody.HoldingTaxValue;
                dbParameters[42] = new MySqlParameter("@p_totalHoldingTaxes", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[42].Value = documentBody.TotalHoldingTaxes;
                dbParameters[43] = new MySqlParameter("@p_currencyId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[43].Value = documentBody.CurrencyId;
                dbParameters[44] = new MySqlParameter("@p_currencyRate", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[44].Value = documentBody.CurrencyRate;
                dbParameters[45] = new MySqlParameter("@p_paymentDivisionDiscount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[45].Value = documentBody.PaymentDivisionDiscount;
                dbParameters[46] = new MySqlParameter("@p_serviceTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[46].Value = documentBody.ServiceTaxValue;
                dbParameters[47] = new MySqlParameter("@p_serviceTaxUserId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[47].Value = documentBody.ServiceTaxUserId;
                dbParameters[48] = new MySqlParameter("@p_documentGuid", null) { DbType = System.Data.DbType.String };
                dbParameters[48].Value = documentBody.DocumentGuid;
                dbParameters[49] = new MySqlParameter("@p_guid", null) { DbType = System.Data.DbType.String };
                dbParameters[49].Value = documentBody.Guid;
                dbParameters[50] = new MySqlParameter("@p_parentGuid", null) { DbType = System.Data.DbType.String };
                dbParameters[50].Value = documentBody.ParentGuid;
                dbParameters[51] = new MySqlParameter("@p_netPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[51].Value = documentBody.NetPrice;
                dbParameters[52] = new MySqlParameter("@p_originWarehouse", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[52].Value = documentBody.OriginWarehouse;
                dbParameters[53] = new MySqlParameter("@p_destinationWarehouse", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[53].Value = documentBody.DestinationWarehouse;
                dbParameters[54] = new MySqlParameter("@p_discountPercent1", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[54].Value = documentBody.DiscountPercent1;
                dbParameters[55] = new MySqlParameter("@p_discountPercent2", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[55].Value = documentBody.DiscountPercent2;
                dbParameters[56] = new MySqlParameter("@p_discountPercent3", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[56].Value = documentBody.DiscountPercent3;
                dbParameters[57] = new MySqlParameter("@p_totalNetAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[57].Value = documentBody.TotalNetAmount;
                dbParameters[58] = new MySqlParameter("@p_totalTaxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[58].Value = documentBody.TotalTaxAmount;
                dbParameters[59] = new MySqlParameter("@p_totalAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[59].Value = documentBody.TotalAmount;
                dbParameters[60] = new MySqlParameter("@p_taxPointDate", null) { DbType = System.Data.DbType.DateTime };
                dbParameters[60].Value = documentBody.TaxPointDate;
                dbParameters[61] = new MySqlParameter("@p_headerDiscountAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[61].Value = documentBody.HeaderDiscountAmount;
                dbParameters[62] = new MySqlParameter("@p_commission", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[62].Value = documentBody.Commission;
                dbParameters[63] = new MySqlParameter("@p_stockFlow", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[63].Value = documentBody.StockFlow;
                dbParameters[64] = new MySqlParameter("@p_stockBehavior", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[64].Value = documentBody.StockBehavior;
                dbParameters[65] = new MySqlParameter("@p_lastCostPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[65].Value = documentBody.LastCostPrice;
                dbParameters[66] = new MySqlParameter("@p_averageCostPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[66].Value = documentBody.AverageCostPrice;
                dbParameters[67] = new MySqlParameter("@p_taxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[67].Value = documentBody.TaxAmount;
                dbParameters[67].Size = 12;
                dbParameters[68] = new MySqlParameter("@p_secondTaxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[68].Value = documentBody.SecondTaxAmount;
                dbParameters[68].Size = 12;
                dbParameters[69] = new MySqlParameter("@p_secondTaxId", null) { DbType = System.Data.DbType.Int32 };
                dbParameters[69].Value = documentBody.SecondTaxId;
                dbParameters[70] = new MySqlParameter("@p_secondTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[70].Value = documentBody.SecondTaxValue;
                dbParameters[70].Size = 12;
                dbParameters[71] = new MySqlParameter("@p_measure1", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[71].Value = documentBody.Measure1;
                dbParameters[71].Size = 12;
                dbParameters[72] = new MySqlParameter("@p_measure2", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[72].Value = documentBody.Measure2;
                dbParameters[72].Size = 12;
                dbParameters[73] = new MySqlParameter("@p_measure3", null) { DbType = System.Data.DbType.Decimal };
                dbParameters[73].Value = documentBody.Measure3;
                dbParameters[73].Size = 12;

                // The insert and the select run in one round trip, insert first, so max(Id)
                // already includes the new row. Example: with Ids 1 to 41 in the table and the new
                // row given 42, the returned row holds 42. ifnull gives 0 only when no row has an
                // Id.
                DataRow scopeRow = GetDataRow(strInsert, dbParameters);
                // The first column is read through its string form and converted to Int32. A value
                // above Int32.MaxValue throws OverflowException here, which the catch logs and
                // rethrows.
                documentBody.Id = Convert.ToInt32(scopeRow[0].ToString());
                // The method always returns 0, whatever Id the row received. Callers get the new
                // Id from documentBody.Id.
                return 0;
            }
            catch (Exception ex)
            {
                // The failure is logged here so it is recorded before the caller sees it,
                // including an overflow from the Id conversion.
                Log.Write(ex);
                // Using throw; rather than throw ex keeps the original stack trace for whoever
                // catches it next.
                throw;
            }
        }

		/// <summary>
		/// Overwrites every column in the Set list of the row whose Id matches, in the table named
		/// by dataTable. Every column is written from documentBody, so a partly filled entity
		/// replaces stored values with whatever it holds. If no row has that Id, the statement
		/// changes nothing and raises no error of its own.
		/// </summary>
		public int DocumentBodyUpdate(DocumentBodyBE documentBody, string dataTable)
		{
			// The table name has to be joined into the text because SQL parameters can only carry
			// values, not identifiers. The string is only executed after the check below has
			// passed.
			string commandText =
			@"Update " + dataTable + @"
				Set
					Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId
				  , SerieId = @p_serieId, Number = @p_number, SessionDate = @p_sessionDate, CreationUserId = @p_creationUserId, CreationDate = @p_creationDate
				  , CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, SortNumber = @p_sortNumber, SortLevel = @p_sortLevel
				  , EntityKeyId = @p_entityKeyId
				  , ItemKeyId = @p_itemKeyId, ItemGroupId = @p_itemGroupId, ItemDescription = @p_itemDescription, ItemType = @p_itemType
				  , Quantity = @p_quantity, RetailPrice = @p_retailPrice, TaxId = @p_taxId, TaxValue = @p_taxValue, Discount = @p_discount
				  , DiscountValue = @p_discountValue, TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts
				  , Total = @p_total, PaymentType = @p_paymentType, Deleted = @p_deleted, DeletedDate = @p_deletedDate, OrderNumber = @p_orderNumber
				  , Terminal = @p_terminal 
                  , NumDocCX = @p_numDocCX, Bar = @p_bar 
                  , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop 		
                  , ReasonsCancellation = @p_reasonsCancellation, Observation = @p_observation
                  , IsOffer = @p_isOffer, SortKey = @p_sortKey 
                  , HoldingTaxValue = @p_holdingTaxValue, TotalHoldingTaxes = @p_totalHoldingTaxes
                  , CurrencyId = @p_currencyId, CurrencyRate = @p_currencyRate
                  , PaymentDivisionDiscount = @p_paymentDivisionDiscount, ServiceTaxValue = @p_serviceTaxValue, ServiceTaxUserId = @p_serviceTaxUserId
                  , DocumentGuid = @p_documentGuid, Guid = @p_guid, ParentGuid = @p_parentGuid, NetPrice = @p_netPrice
                  , OriginWarehouse = @p_originWarehouse
                  , DestinationWarehouse = @p_destinationWarehouse, DiscountPercent1 = @p_discountPercent1, DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3 
                  , TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount, TotalAmount = @p_totalAmount, TaxPointDate = @p_taxPointDate
                  , HeaderDiscountAmount = @p_headerDiscountAmount 
                  , Commission = @p_commission 
                  , StockFlow = @p_stockFlow, StockBehavior = @p_stockBehavior, LastCostPrice = @p_lastCostPrice, AverageCostPrice = @p_averageCostPrice 
                  , TaxAmount = @p_taxAmount
                  , SecondTaxAmount = @p_secondTaxAmount, SecondTaxId = @p_secondTaxId, SecondTaxValue = @p_secondTaxValue 
                  , Measure1 = @p_measure1, Measure2 = @p_measure2, Measure3 = @p_measure3
				Where
					Id = @p_id;";

			// The length must equal the number of slots filled below, indexes 0 to 73. Adding a
			// column means growing this array and filling the new slot.
			MySqlParameter[] dbParams = new MySqlParameter[74];

			int result;

			try
			{
				// Only letters, digits, underscore and dot are allowed, so a qualified name such
				// as "main.Lines_2" passes and "Body Lines" fails on the space. A null dataTable
				// becomes an empty string, which fails the "+" quantifier. Both failures throw an
				// ArgumentException, which is logged and rethrown like any other error.
				if (!System.Text.RegularExpressions.Regex.IsMatch(dataTable ?? string.Empty, @"^[A-Za-z0-9_\.]+$"))
					throw new ArgumentException("Invalid table name.", "dataTable");

				// @p_id is used only in the Where clause to pick the row. The Id itself is never
				// rewritten.
				dbParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				dbParams[0].Value = documentBody.Id;

				dbParams[1] = new MySqlParameter("@p_session", null) { DbType = System.Data.DbType.Int32 };
				dbParams[1].Value = documentBody.Session;

				dbParams[2] = new MySqlParameter("@p_shift", null) { DbType = System.Data.DbType.Int32 };
				dbParams[2].Value = documentBody.Shift;

				dbParams[3] = new MySqlParameter("@p_saleZoneAreaObjectId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[3].Value = documentBody.SaleZoneAreaObjectId;
				
				dbParams[4] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[4].Value = documentBody.SerieId;

				dbParams[5] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
				dbParams[5].Value = documentBody.Number;

				dbParams[6] = new MySqlParameter("@p_sessionDate", null) { DbType = System.Data.DbType.DateTime };
				dbParams[6].Value = documentBody.SessionDate;

				dbParams[7] = new MySqlParameter("@p_creationUserId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[7].Value = documentBody.CreationUserId;

				dbParams[8] = new MySqlParameter("@p_closeUserId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[8].Value = documentBody.CloseUserId;

				dbParams[9] = new MySqlParameter("@p_sortNumber", null) { DbType = System.Data.DbType.Int32 };
				dbParams[9].Value = documentBody.SortNumber;

				dbParams[10] = new MySqlParameter("@p_sortLevel", null) { DbType = System.Data.DbType.Int32 };
				dbParams[10].Value = documentBody.SortLevel;

				dbParams[11] = new MySqlParameter("@p_entityKeyId", null) { DbType = System.Data.DbType.String };
				dbParams[11].Value = documentBody.EntityKeyId;
				dbParams[11].Size = 25;

				dbParams[12] = new MySqlParameter("@p_itemKeyId", null) { DbType = System.Data.DbType.String };
				dbParams[12].Value = documentBody.ItemKeyId;
				dbParams[12].Size = 25;

				dbParams[13] = new MySqlParameter("@p_itemGroupId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[13].Value = documentBody.ItemGroupId;

				dbParams[14] = new MySqlParameter("@p_itemDescription", null) { DbType = System.Data.DbType.String };
				dbParams[14].Value = documentBody.ItemDescription;
				dbParams[14].Size = 40;

				dbParams[15] = new MySqlParameter("@p_itemType", null) { DbType = System.Data.DbType.Int32 };
				dbParams[15].Value = documentBody.ItemType;

				dbParams[16] = new MySqlParameter("@p_quantity", null) { DbType = System.Data.DbType.Decimal };
				dbParams[16].Value = documentBody.Quantity;
				dbParams[16].Size = 12;

				dbParams[17] = new MySqlParameter("@p_retailPrice", null) { DbType = System.Data.DbType.Decimal };
				dbParams[17].Value = documentBody.RetailPrice;
				dbParams[17].Size = 12;

				dbParams[18] = new MySqlParameter("@p_taxId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[18].Value = documentBody.TaxId;

				dbParams[19] = new MySqlParameter("@p_taxValue", null) { DbType = System.Data.DbType.Decimal };
				dbParams[19].Value = documentBody.TaxValue;
				dbParams[19].Size = 12;

				// Discount is bound as text, while DiscountValue and the three DiscountPercent
				// fields are bound as decimals.
				dbParams[20] = new MySqlParameter("@p_discount", null) { DbType = System.Data.DbType.String };
				dbParams[20].Value = documentBody.Discount;
				dbParams[20].Size = 20;

				dbParams[21] = new MySqlParameter("@p_discountValue", null) { DbType = System.Data.DbType.Decimal };
				dbParams[21].Value = documentBody.DiscountValue;
				dbParams[21].Size = 12;

				dbParams[22] = new MySqlParameter("@p_totalIncome", null) { DbType = System.Data.DbType.Decimal };
				dbParams[22].Value = documentBody.TotalIncome;
				dbParams[22].Size = 12;

				dbParams[23] = new MySqlParameter("@p_totalTaxes", null) { DbType = System.Data.DbType.Decimal };
				dbParams[23].Value = documentBody.TotalTaxes;
				dbParams[23].Size = 12;

				dbParams[24] = new MySqlParameter("@p_totalDiscounts", null) { DbType = System.Data.DbType.Decimal };
				dbParams[24].Value = documentBody.TotalDiscounts;
				dbParams[24].Size = 12;

				dbParams[25] = new MySqlParameter("@p_total", null) { DbType = System.Data.DbType.Decimal };
				dbParams[25].Value = documentBody.Total;
				dbParams[25].Size = 12;

				dbParams[26] = new MySqlParameter("@p_paymentType", null) { DbType = System.Data.DbType.Int32 };
				dbParams[26].Value = documentBody.PaymentType;

				// Deleted is the row's flag for being marked deleted, and DeletedDate goes with
				// it. This update keeps the row and only writes the flag, unlike
				// DocumentBodyDelete, which removes it.
				dbParams[27] = new MySqlParameter("@p_deleted", null) { DbType = System.Data.DbType.Boolean };
				dbParams[27].Value = documentBody.Deleted;

				dbParams[28] = new MySqlParameter("@p_orderNumber", null) { DbType = System.Data.DbType.Int32 };
				dbParams[28].Value = documentBody.OrderNumber;

				// The slot order does not follow the Set list; creationDate sits here but comes
				// right after creationUserId in the SQL. This is harmless because the parameters
				// are bound by name, not position. New parameters can go in any free slot as long
				// as the names match the SQL.
				dbParams[29] = new MySqlParameter("@p_creationDate", null) { DbType = System.Data.DbType.DateTime };
				dbParams[29].Value = documentBody.CreationDate;

				dbParams[30] = new MySqlParameter("@p_closeDate", null) { DbType = System.Data.DbType.DateTime };
				// The entity property is ClosedDate but the column and parameter are CloseDate.
				// Renaming either side has to keep this pairing.
				dbParams[30].Value = documentBody.ClosedDate;

				dbParams[31] = new MySqlParameter("@p_deletedDate", null) { DbType = System.Data.DbType.DateTime };
				dbParams[31].Value = documentBody.DeletedDate;

				dbParams[32] = new MySqlParameter("@p_terminal", null) { DbType = System.Data.DbType.Int32 };
				dbParams[32].Value = documentBody.Terminal;

				dbParams[33] = new MySqlParameter("@p_numDocCX", null) { DbType = System.Data.DbType.Int32 };
				dbParams[33].Value = documentBody.NumDocCX;

				dbParams[34] = new MySqlParameter("@p_bar", null) { DbType = System.Data.DbType.Int32 };
				dbParams[34].Value = documentBody.Bar;

				dbParams[35] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
				dbParams[35].Value = documentBody.DocumentTypeId;

				dbParams[36] = new MySqlParameter("@p_idShop", null) { DbType = System.Data.DbType.Int32 };
				dbParams[36].Value = documentBody.IdShop;

                dbParams[37] = new MySqlParameter("@p_reasonsCancellation", null) { DbType = System.Data.DbType.Int32 };
                dbParams[37].Value = documentBody.ReasonsCancellation;

                dbParams[38] = new MySqlParameter("@p_observation", null) { DbType = System.Data.DbType.String };
                dbParams[38].Value = documentBody.Observation;

                dbParams[39] = new MySqlParameter("@p_isOffer", null) { DbType = System.Data.DbType.Int32 };
                // The explicit cast stores IsOffer as an integer, so the column holds a number.
                // Changing the values behind IsOffer changes the meaning of rows already saved.
                dbParams[39].Value = (int)documentBody.IsOffer;

                dbParams[40] = new MySqlParameter("@p_sortKey", null) { DbType = System.Data.DbType.Int32 };
                dbParams[40].Value = documentBody.SortKey;

                dbParams[41] = new MySqlParameter("@p_holdingTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParams[41].Value = documentBody.HoldingTaxValue;

                dbParams[42] = new MySqlParameter("@p_totalHoldingTaxes", null) { DbType = System.Data.DbType.Decimal };
                dbParams[42].Value = documentBody.TotalHoldingTaxes;

                dbParams[43] = new MySqlParameter("@p_currencyId", null) { DbType = System.Data.DbType.Int32 };
                dbParams[43].Value = documentBody.CurrencyId;

                dbParams[44] = new MySqlParameter("@p_currencyRate", null) { DbType = System.Data.DbType.Decimal };
                dbParams[44].Value = documentBody.CurrencyRate;

                dbParams[45] = new MySqlParameter("@p_paymentDivisionDiscount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[45].Value = documentBody.PaymentDivisionDiscount;

                dbParams[46] = new MySqlParameter("@p_serviceTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParams[46].Value = documentBody.ServiceTaxValue;

                dbParams[47] = new MySqlParameter("@p_serviceTaxUserId", null) { DbType = System.Data.DbType.Int32 };
                dbParams[47].Value = documentBody.ServiceTaxUserId;

                dbParams[48] = new MySqlParameter("@p_documentGuid", null) { DbType = System.Data.DbType.String };
                dbParams[48].Value = documentBody.DocumentGuid;

                dbParams[49] = new MySqlParameter("@p_guid", null) { DbType = System.Data.DbType.String };
                dbParams[49].Value = documentBody.Guid;

                dbParams[50] = new MySqlParameter("@p_parentGuid", null) { DbType = System.Data.DbType.String };
                dbParams[50].Value = documentBody.ParentGuid;

                dbParams[51] = new MySqlParameter("@p_netPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParams[51].Value = documentBody.NetPrice;

                dbParams[52] = new MySqlParameter("@p_originWarehouse", null) { DbType = System.Data.DbType.Int32 };
                dbParams[52].Value = documentBody.OriginWarehouse;

                dbParams[53] = new MySqlParameter("@p_destinationWarehouse", null) { DbType = System.Data.DbType.Int32 };
                dbParams[53].Value = documentBody.DestinationWarehouse;

                dbParams[54] = new MySqlParameter("@p_discountPercent1", null) { DbType = System.Data.DbType.Decimal };
                dbParams[54].Value = documentBody.DiscountPercent1;

                dbParams[55] = new MySqlParameter("@p_discountPercent2", null) { DbType = System.Data.DbType.Decimal };
                dbParams[55].Value = documentBody.DiscountPercent2;

                dbParams[56] = new MySqlParameter("@p_discountPercent3", null) { DbType = System.Data.DbType.Decimal };
                dbParams[56].Value = documentBody.DiscountPercent3;

                dbParams[57] = new MySqlParameter("@p_totalNetAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[57].Value = documentBody.TotalNetAmount;

                dbParams[58] = new MySqlParameter("@p_totalTaxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[58].Value = documentBody.TotalTaxAmount;

                dbParams[59] = new MySqlParameter("@p_totalAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[59].Value = documentBody.TotalAmount;

                dbParams[60] = new MySqlParameter("@p_taxPointDate", null) { DbType = System.Data.DbType.DateTime };
                dbParams[60].Value = documentBody.TaxPointDate;

                dbParams[61] = new MySqlParameter("@p_headerDiscountAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[61].Value = documentBody.HeaderDiscountAmount;

                dbParams[62] = new MySqlParameter("@p_commission", null) { DbType = System.Data.DbType.Int32 };
                dbParams[62].Value = documentBody.Commission;

                dbParams[63] = new MySqlParameter("@p_stockFlow", null) { DbType = System.Data.DbType.Int32 };
                dbParams[63].Value = documentBody.StockFlow;

                dbParams[64] = new MySqlParameter("@p_stockBehavior", null) { DbType = System.Data.DbType.Int32 };
                dbParams[64].Value = documentBody.StockBehavior;

                dbParams[65] = new MySqlParameter("@p_lastCostPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParams[65].Value = documentBody.LastCostPrice;

                dbParams[66] = new MySqlParameter("@p_averageCostPrice", null) { DbType = System.Data.DbType.Decimal };
                dbParams[66].Value = documentBody.AverageCostPrice;

                dbParams[67] = new MySqlParameter("@p_taxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[67].Value = documentBody.TaxAmount;
                dbParams[67].Size = 12;

                dbParams[68] = new MySqlParameter("@p_secondTaxAmount", null) { DbType = System.Data.DbType.Decimal };
                dbParams[68].Value = documentBody.SecondTaxAmount;
                dbParams[68].Size = 12;

                dbParams[69] = new MySqlParameter("@p_secondTaxId", null) { DbType = System.Data.DbType.Int32 };
                dbParams[69].Value = documentBody.SecondTaxId;

                dbParams[70] = new MySqlParameter("@p_secondTaxValue", null) { DbType = System.Data.DbType.Decimal };
                dbParams[70].Value = documentBody.SecondTaxValue;
                dbParams[70].Size = 12;

                dbParams[71] = new MySqlParameter("@p_measure1", null) { DbType = System.Data.DbType.Decimal };
                dbParams[71].Value = documentBody.Measure1;
                dbParams[71].Size = 12;

                dbParams[72] = new MySqlParameter("@p_measure2", null) { DbType = System.Data.DbType.Decimal };
                dbParams[72].Value = documentBody.Measure2;
                dbParams[72].Size = 12;

                dbParams[73] = new MySqlParameter("@p_measure3", null) { DbType = System.Data.DbType.Decimal };
                dbParams[73].Value = documentBody.Measure3;
                dbParams[73].Size = 12;

                // The method returns whatever ExecuteCommand reports for this statement.
                result = ExecuteCommand(commandText, dbParams);
			}
			catch(Exception exc)
			{
				// Every failure is logged here, including the table name check, before it reaches
				// the caller.
				Log.Write(exc);
				// The exception is passed on, so callers still have to handle errors themselves;
				// nothing is swallowed here.
				throw exc;
			}

			return result;
		}

        /// <summary>
        /// Deletes one header by its Id and, before that, its related detail records through
        /// DeleteInvoiceDetailsHeadersList.
        /// </summary>
        public int DocumentHeaderDelete(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            MySqlParameter[] pars;
            string cmdText;
            try
            {
                pars = new MySqlParameter[1];
                pars[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                pars[0].Value = documentHeader.Id;

                // Unlike the updates, this deletes by Id alone. The entity's Id must therefore be
                // the stored row id, not zero or unset.
                cmdText = "Delete from " + dataTable + @"    Where        Id = @p_id;";

                // The dependent records go first. If that call throws, the header is kept, and the
                // exception reaches the caller after logging. If the header delete then fails, the
                // dependent records are already gone, since both calls run without a shared
                // transaction here.
                DeleteInvoiceDetailsHeadersList(documentHeader);
                result = ExecuteCommand(cmdText, pars);

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown.
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Loads one header by its row id from the given table. The column list and its aliases are
        /// what DocumentHeaderBuild reads, so they must stay in step with that builder. They must
        /// also stay in step with the lookup by Guid below.
        /// </summary>
        public DocumentHeaderBE DocumentHeaderSelect(int documentHeaderId, string dataTable)
        {
            DataRow documentDataRow;
            MySqlParameter[] pars;
            DocumentHeaderBE documentHeader;
            string cmdText;
            try
            {
                pars = new MySqlParameter[1];
                pars[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                pars[0].Value = documentHeaderId;

                // ifnull supplies defaults for columns that may hold NULL in older rows.
                // NumberCopies, PaymentModeId and EntityAddressId then read as 0 and TaxRegionId
                // as 1. The aliases keep the original column names so the builder can find them.
                cmdText = "Select       Id, Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference     , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons, HoldingTaxValue, TotalHoldingTaxes, DueValue      , ATDocCodeId, StatusReason, EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax     , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry     , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId, 1) as TaxRegionId, CheckingAccountFlow, PublicRelationsid, Points, ClientVat, CheckSum     From " + dataTable + @"    Where        Id = @p_id;";

                // The row passed on comes from GetDataRow. What happens when no header has this id
                // depends on GetDataRow and DocumentHeaderBuild.
                documentDataRow = GetDataRow(cmdText, pars);
                documentHeader = DocumentHeaderBuild(documentDataRow);

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown to the caller.
                Log.Write(ex);
                throw ex;
            }
            return documentHeader;
        }

        /// <summary>
        /// Loads one header by its document GUID instead of the row id. The selected columns and
        /// the ifnull defaults are the same as in the id lookup, so both overloads build equal
        /// entities for the same row.
        /// </summary>
        public DocumentHeaderBE DocumentHeaderSelect(Guid documentGuid, string dataTable)
        {
            DataRow documentDataRow;
            MySqlParameter[] pars;
            DocumentHeaderBE documentHeader;
            string cmdText;
            try
            {
                pars = new MySqlParameter[1];
                // The Guid value is bound as a string parameter. A row matches only if its Guid
                // column holds the same text form that this conversion produces.
                pars[0] = new MySqlParameter("@p_guid", null) { DbType = System.Data.DbType.String };
                pars[0].Value = documentGuid;

                // Any change to this column list must be repeated in the id lookup above, and the
                // other way round. Only one row is handed to the builder, so the Guid is expected
                // to be unique within dataTable.
                cmdText = "Select       Id, Terminal, Session, Shift, SaleZoneAreaObjectId, SerieId, Number, TotalCustomers, OsDate, CreationDate, CreationUserId    , CloseUserId, CloseDate, EntityKeyId, EntityDescription, EntityAddress, EntityPostalCode, EntityCity    , EntityState, EntityVat, CurrencyId, CurrencyRate, Discount, DiscountValue, RoundValue, TotalIncome, TotalTaxes    , TotalDiscounts, Total, PaymentType, DocumentCopy, Deleted, SignatureHashPT, SignatureVersionPT, SignatureStampPT, NumDocCX, SubTotalReference, DocReference     , DocumentTypeId,IdShop, DueDate, LoadPlaceDate, UnloadPlaceDate, LoadPlaceDescription, UnloadPlaceDescription, CarrierDescription, Obs, NumberPersons, HoldingTaxValue, TotalHoldingTaxes, DueValue      , ATDocCodeId, StatusReason, EmissionReason, ifnull(NumberCopies,0) as NumberCopies, ifnull(PaymentModeId,0) as PaymentModeId, PaymentDivisionDiscount, TotalServiceTax     , Guid, HasTaxIncludedPrices, DiscountPercent1, DiscountPercent2, DiscountPercent3, LineDiscountAmount, PaidAmount, AdvancementAmount, TotalNetamount, TotalTaxAmount, ifnull(EntityAddressId,0) as EntityAddressId, EntityCountry     , ExtraDocReference, CashierFlow, InvoiceType, DocumentKeyId, ifnull(TaxRegionId,1) as TaxRegionId, CheckingAccountFlow, PublicRelationsId, Points, ClientVat, CheckSum     From " + dataTable + @"    Where        Guid = @p_guid;";

                documentDataRow = GetDataRow(cmdText, pars);
                documentHeader = DocumentHeaderBuild(documentDataRow);

            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown.
                Log.Write(ex);
                throw ex;
            }
            return documentHeader;
        }

        /// <summary>
        /// Writes every header column of one document in the given table. The row is found by
        /// DocumentTypeId, SerieId and Number, not by Id, so these three must already identify the
        /// stored document. The same three values are also written back in the SET list, so this
        /// method cannot move a document to another series or number.
        /// </summary>
        public int DocumentHeaderUpdate(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            MySqlParameter[] pars;
            string cmdText;
            try
            {
                // The array length must equal the highest index used below plus one. Adding a
                // column means growing this size and taking the next free index, or the command
                // gets a null slot.
                pars = new MySqlParameter[80];
                // This parameter is bound but the statement below does not refer to it. The Id
                // column is neither matched nor overwritten.
                pars[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                pars[0].Value = documentHeader.Id;
                pars[1] = new MySqlParameter("@p_terminal", null) { DbType = System.Data.DbType.Int32 };
                pars[1].Value = documentHeader.Terminal;
                pars[2] = new MySqlParameter("@p_session", null) { DbType = System.Data.DbType.Int32 };
                pars[2].Value = documentHeader.Session;
                pars[3] = new MySqlParameter("@p_shift", null) { DbType = System.Data.DbType.Int32 };
                pars[3].Value = documentHeader.Shift;
                pars[4] = new MySqlParameter("@p_saleZoneAreaObjectId", null) { DbType = System.Data.DbType.Int32 };
                pars[4].Value = documentHeader.SaleZoneAreaObjectId;
                pars[5] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
                pars[5].Value = documentHeader.SerieId;
                pars[6] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
                pars[6].Value = documentHeader.Number;
                pars[7] = new MySqlParameter("@p_osDate", null) { DbType = System.Data.DbType.DateTime };
                pars[7].Value = documentHeader.OsDate;
                pars[8] = new MySqlParameter("@p_creationDate", null) { DbType = System.Data.DbType.DateTime };
                pars[8].Value = documentHeader.CreationDate;
                pars[9] = new MySqlParameter("@p_creationUserId", null) { DbType = System.Data.DbType.Int32 };
                pars[9].Value = documentHeader.CreationUserId;
                pars[10] = new MySqlParameter("@p_closeUserId", null) { DbType = System.Data.DbType.Int32 };
                pars[10].Value = documentHeader.CloseUserId;
                pars[11] = new MySqlParameter("@p_closeDate", null) { DbType = System.Data.DbType.DateTime };
                pars[11].Value = documentHeader.CloseDate;
                // The string sizes set from here on are meant to follow the column widths of the
                // header table. Keep them in step if the schema changes.
                pars[12] = new MySqlParameter("@p_entityKeyId", null) { DbType = System.Data.DbType.String };
                pars[12].Value = documentHeader.EntityKeyId;
                pars[12].Size = 25;
                pars[13] = new MySqlParameter("@p_entityDescription", null) { DbType = System.Data.DbType.String };
                pars[13].Value = documentHeader.EntityDescription;
                pars[13].Size = 40;
                pars[14] = new MySqlParameter("@p_entityAddress", null) { DbType = System.Data.DbType.String };
                pars[14].Value = documentHeader.EntityAddress;
                pars[14].Size = 200;
                pars[15] = new MySqlParameter("@p_entityPostalCode", null) { DbType = System.Data.DbType.String };
                pars[15].Value = documentHeader.EntityPostalCode;
                pars[15].Size = 20;
                pars[16] = new MySqlParameter("@p_entityCity", null) { DbType = System.Data.DbType.String };
                pars[16].Value = documentHeader.EntityCity;
                pars[16].Size = 20;
                pars[17] = new MySqlParameter("@p_entityState", null) { DbType = System.Data.DbType.String };
                pars[17].Value = documentHeader.EntityState;
                pars[17].Size = 20;
                pars[18] = new MySqlParameter("@p_entityVat", null) { DbType = System.Data.DbType.String };
                pars[18].Value = documentHeader.EntityVat;
                pars[18].Size = 30;
                pars[19] = new MySqlParameter("@p_currencyId", null) { DbType = System.Data.DbType.Int32 };
                pars[19].Value = documentHeader.CurrencyId;
                pars[20] = new MySqlParameter("@p_currencyRate", null) { DbType = System.Data.DbType.Decimal };
                pars[20].Value = documentHeader.CurrencyRate;
                pars[20].Size = 12;
                pars[21] = new MySqlParameter("@p_discount", null) { DbType = System.Data.DbType.String };
                pars[21].Value = documentHeader.Discount;
                pars[21].Size = 20;
                pars[22] = new MySqlParameter("@p_discountValue", null) { DbType = System.Data.DbType.Decimal };
                pars[22].Value = documentHeader.DiscountValue;
                pars[22].Size = 3;
                pars[23] = new MySqlParameter("@p_roundValue", null) { DbType = System.Data.DbType.Decimal };
                pars[23].Value = documentHeader.RoundValue;
                pars[23].Size = 12;
                pars[24] = new MySqlParameter("@p_totalIncome", null) { DbType = System.Data.DbType.Decimal };
                pars[24].Value = documentHeader.TotalIncome;
                pars[24].Size = 12;
                pars[25] = new MySqlParameter("@p_totalTaxes", null) { DbType = System.Data.DbType.Decimal };
                pars[25].Value = documentHeader.TotalTaxes;
                pars[25].Size = 12;
                pars[26] = new MySqlParameter("@p_totalDiscounts", null) { DbType = System.Data.DbType.Decimal };
                pars[26].Value = documentHeader.TotalDiscounts;
                pars[26].Size = 12;
                pars[27] = new MySqlParameter("@p_total", null) { DbType = System.Data.DbType.Decimal };
                pars[27].Value = documentHeader.Total;
                pars[27].Size = 12;
                pars[28] = new MySqlParameter("@p_paymentType", null) { DbType = System.Data.DbType.Int32 };
                pars[28].Value = documentHeader.PaymentType;
                pars[29] = new MySqlParameter("@p_documentCopy", null) { DbType = System.Data.DbType.Boolean };
                pars[29].Value = documentHeader.DocumentCopy;
                pars[30] = new MySqlParameter("@p_deleted", null) { DbType = System.Data.DbType.Boolean };
                pars[30].Value = documentHeader.Deleted;
                pars[31] = new MySqlParameter("@p_totalCustomers", null) { DbType = System.Data.DbType.Int32 };
                pars[31].Value = documentHeader.TotalCustomers;
                pars[32] = new MySqlParameter("@p_signatureHashPT", null) { DbType = System.Data.DbType.String };
                pars[32].Value = documentHeader.SignatureHashPT;
                pars[33] = new MySqlParameter("@p_signatureVersionPT", null) { DbType = System.Data.DbType.Int32 };
                pars[33].Value = documentHeader.SignatureVersionPT;
                pars[34] = new MySqlParameter("@p_numDocCX", null) { DbType = System.Data.DbType.Int32 };
                pars[34].Value = documentHeader.NumDocCX;
                pars[35] = new MySqlParameter("@p_signatureStampPT", null) { DbType = System.Data.DbType.String };
                pars[35].Value = documentHeader.SignatureStampPT;
                pars[36] = new MySqlParameter("@p_subTotalReference", null) { DbType = System.Data.DbType.String };
                pars[36].Value = documentHeader.SubTotalReference;
                pars[37] = new MySqlParameter("@p_docReference", null) { DbType = System.Data.DbType.String };
                pars[37].Value = documentHeader.DocReference;
                pars[38] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
                pars[38].Value = documentHeader.DocumentTypeId;
                pars[39] = new MySqlParameter("@p_idShop", null) { DbType = System.Data.DbType.Int32 };
                pars[39].Value = documentHeader.IdShop;
                // DueDate and the load and unload dates are bound as DbType.Date rather than
                // DateTime, unlike the creation and close dates above.
                pars[40] = new MySqlParameter("@p_dueDate", null) { DbType = System.Data.DbType.Date };
                pars[40].Value = documentHeader.DueDate;
                pars[41] = new MySqlParameter("@p_loadPlaceDate", null) { DbType = System.Data.DbType.Date };
                pars[41].Value = documentHeader.LoadPlaceDate;
                pars[42] = new MySqlParameter("@p_unloadPlaceDate", null) { DbType = System.Data.DbType.Date };
                pars[42].Value = documentHeader.UnloadPlaceDate;
                pars[43] = new MySqlParameter("@p_loadPlaceDescription", null) { DbType = System.Data.DbType.String };
                pars[43].Value = documentHeader.LoadPlaceDescription;
                pars[44] = new MySqlParameter("@p_unloadPlaceDescription", null) { DbType = System.Data.DbType.String };
                pars[44].Value = documentHeader.UnloadPlaceDescription;
                pars[45] = new MySqlParameter("@p_carrierDescription", null) { DbType = System.Data.DbType.String };
                pars[45].Value = documentHeader.CarrierDescription;
                pars[46] = new MySqlParameter("@p_obs", null) { DbType = System.Data.DbType.String };
                pars[46].Value = documentHeader.Obs;
                pars[47] = new MySqlParameter("@p_numberPersons", null) { DbType = System.Data.DbType.Int32 };
                pars[47].Value = documentHeader.NumberPersons;
                pars[48] = new MySqlParameter("@p_holdingTaxValue", null) { DbType = System.Data.DbType.Decimal };
                pars[48].Value = documentHeader.HoldingTaxValue;
                pars[49] = new MySqlParameter("@p_totalHoldingTaxes", null) { DbType = System.Data.DbType.Decimal };
                pars[49].Value = documentHeader.TotalHoldingTaxes;
                pars[50] = new MySqlParameter("@p_dueValue", null) { DbType = System.Data.DbType.Decimal };
                pars[50].Value = documentHeader.DueValue;
                pars[51] = new MySqlParameter("@p_atDocCodeId", null) { DbType = System.Data.DbType.String, Size = 255 };
                pars[51].Value = documentHeader.ATDocCodeId;
                pars[52] = new MySqlParameter("@p_statusReason", null) { DbType = System.Data.DbType.String, Size = 255 };
                pars[52].Value = documentHeader.StatusReason;
                pars[53] = new MySqlParameter("@p_emissionReason", null) { DbType = System.Data.DbType.String, Size = 255 };
                pars[53].Value = documentHeader.EmissionReason;
                pars[54] = new MySqlParameter("@p_numberCopies", null) { DbType = System.Data.DbType.Int32 };
                pars[54].Value = documentHeader.NumberCopies;
                pars[55] = new MySqlParameter("@p_paymentModeId", null) { DbType = System.Data.DbType.Int32 };
                pars[55].Value = documentHeader.PaymentModeId;
                pars[56] = new MySqlParameter("@p_paymentDivisionDiscount", null) { DbType = System.Data.DbType.Decimal };
                pars[56].Value = documentHeader.PaymentDivisionDiscount;
                pars[57] = new MySqlParameter("@p_totalServiceTax", null) { DbType = System.Data.DbType.Decimal };
                pars[57].Value = documentHeader.TotalServiceTax;
                // The Guid is bound as text. The lookup by Guid further down compares against this
                // same stored text, so both sides must use one string form.
                pars[58] = new MySqlParameter("@p_guid", null) { DbType = System.Data.DbType.String };
                pars[58].Value = documentHeader.Guid;
                pars[59] = new MySqlParameter("@p_hasTaxIncludedPrices", null) { DbType = System.Data.DbType.Boolean };
                pars[59].Value = documentHeader.HasTaxIncludedPrices;
                pars[60] = new MySqlParameter("@p_discountPercent1", null) { DbType = System.Data.DbType.Decimal };
                pars[60].Value = documentHeader.DiscountPercent1;
                pars[61] = new MySqlParameter("@p_discountPercent2", null) { DbType = System.Data.DbType.Decimal };
                pars[61].Value = documentHeader.DiscountPercent2;
                pars[62] = new MySqlParameter("@p_discountPercent3", null) { DbType = System.Data.DbType.Decimal };
                pars[62].Value = documentHeader.DiscountPercent3;
                pars[63] = new MySqlParameter("@p_lineDiscountAmount", null) { DbType = System.Data.DbType.Decimal };
                pars[63].Value = documentHeader.LineDiscountAmount;
                pars[64] = new MySqlParameter("@p_paidAmount", null) { DbType = System.Data.DbType.Decimal };
                pars[64].Value = documentHeader.PaidAmount;
                pars[65] = new MySqlParameter("@p_advancementAmount", null) { DbType = System.Data.DbType.Decimal };
                pars[65].Value = documentHeader.AdvancementAmount;
                pars[66] = new MySqlParameter("@p_totalNetAmount", null) { DbType = System.Data.DbType.Decimal };
                pars[66].Value = documentHeader.TotalNetAmount;
                pars[67] = new MySqlParameter("@p_totalTaxAmount", null) { DbType = System.Data.DbType.Decimal };
                pars[67].Value = documentHeader.TotalTaxAmount;
                pars[68] = new MySqlParameter("@p_entityAddressId", null) { DbType = System.Data.DbType.Int32 };
                pars[68].Value  = documentHeader.EntityAddressId;
                pars[69] = new MySqlParameter("@p_entityCountry", null) { DbType = System.Data.DbType.String };
                pars[69].Value  = documentHeader.EntityCountry;
                pars[70] = new MySqlParameter("@p_extraDocReference", null) { DbType = System.Data.DbType.String };
                pars[70].Value  = documentHeader.ExtraDocReference;
                pars[71] = new MySqlParameter("@p_cashierFlow", null) { DbType = System.Data.DbType.Int32 };
                pars[71].Value  = documentHeader.CashierFlow;
                pars[72] = new MySqlParameter("@p_invoiceType", null) { DbType = System.Data.DbType.String };
                pars[72].Value  = documentHeader.InvoiceType;
                pars[73] = new MySqlParameter("@p_documentKeyId", null) { DbType = System.Data.DbType.String };
                pars[73].Value  = documentHeader.DocumentKeyId;
                pars[74] = new MySqlParameter("@p_taxRegionId", null) { DbType = System.Data.DbType.Int32 };
                pars[74].Value  = documentHeader.TaxRegionId;
                pars[75] = new MySqlParameter("@p_checkingAccountFlow", null) { DbType = System.Data.DbType.Int32 };
                pars[75].Value  = documentHeader.CheckingAccountFlow;
                pars[76] = new MySqlParameter("@p_publicRelationsId", null) { DbType = System.Data.DbType.Int32 };
                pars[76].Value  = documentHeader.PublicRelationsId;
                pars[77] = new MySqlParameter("@p_points", null) { DbType = System.Data.DbType.Decimal };
                pars[77].Value  = documentHeader.Points;
                pars[78] = new MySqlParameter("@p_clientVat", null) { DbType = System.Data.DbType.String };
                pars[78].Value  = documentHeader.ClientVat;
                pars[79] = new MySqlParameter("@p_checkSum", null) { DbType = System.Data.DbType.String };
                pars[79].Value  = documentHeader.CheckSum;

                // The table name is joined into the SQL text rather than bound, since SQLite
                // cannot take an identifier as a parameter. dataTable must therefore be a plain
                // table name that has every column listed here. The result is whatever
                // ExecuteCommand returns for this statement. When the three key values match no
                // row, nothing is written.
                cmdText = "Update " + dataTable + @"    Set         Terminal = @p_terminal, Session = @p_session, Shift = @p_shift, SaleZoneAreaObjectId = @p_saleZoneAreaObjectId        , SerieId = @p_serieId, Number = @p_number, TotalCustomers = @p_totalCustomers, OsDate = @p_osDate, CreationDate = @p_creationDate        , CreationUserId = @p_creationUserId, CloseUserId = @p_closeUserId, CloseDate = @p_closeDate, EntityKeyId = @p_entityKeyId        , EntityDescription = @p_entityDescription, EntityAddress = @p_entityAddress, EntityPostalCode = @p_entityPostalCode        , EntityCity = @p_entityCity, EntityState = @p_entityState, EntityVat = @p_entityVat, CurrencyId = @p_currencyId        , CurrencyRate = @p_currencyRate, Discount = @p_discount, DiscountValue = @p_discountValue, RoundValue = @p_roundValue        , TotalIncome = @p_totalIncome, TotalTaxes = @p_totalTaxes, TotalDiscounts = @p_totalDiscounts, Total = @p_total        , PaymentType = @p_paymentType, DocumentCopy = @p_documentCopy, Deleted = @p_deleted, SignatureHashPT = @p_signatureHashPT         , SignatureVersionPT = @p_signatureVersionPT, SignatureStampPT = @p_signatureStampPT, NumDocCX = @p_numDocCX, SubTotalReference = @p_subTotalReference, DocReference = @p_docReference         , DocumentTypeId = @p_documentTypeId, IdShop = @p_idShop, DueDate = @p_dueDate         , LoadPlaceDate = @p_loadPlaceDate, UnloadPlaceDate = @p_unloadPlaceDate, LoadPlaceDescription = @p_loadPlaceDescription, UnloadPlaceDescription = @p_unloadPlaceDescription, CarrierDescription = @p_carrierDescription, Obs = @p_obs, NumberPersons = @p_numberPersons         , HoldingTaxValue = @p_holdingTaxValue , TotalHoldingTaxes = @p_totalHoldingTaxes, DueValue = @p_dueValue, ATDocCodeId = @p_atDocCodeId, StatusReason = @p_statusReason, EmissionReason = @p_emissionReason         , NumberCopies = @p_numberCopies, PaymentModeId = @p_paymentModeId, PaymentDivisionDiscount = @p_paymentDivisionDiscount, TotalServiceTax = @p_totalServiceTax          , Guid = @p_guid, HasTaxIncludedPrices = @p_hasTaxIncludedPrices, DiscountPercent1 = @p_discountPercent1, DiscountPercent2 = @p_discountPercent2, DiscountPercent3 = @p_discountPercent3, LineDiscountAmount = @p_lineDiscountAmount, PaidAmount = @p_paidAmount, AdvancementAmount = @p_advancementAmount, TotalNetAmount = @p_totalNetAmount, TotalTaxAmount = @p_totalTaxAmount         , EntityAddressId = @p_entityAddressId, EntityCountry = @p_entityCountry         , ExtraDocReference = @p_extraDocReference, CashierFlow = @p_cashierFlow, InvoiceType = @p_invoiceType, DocumentKeyId = @p_documentKeyId, TaxRegionId = @p_taxRegionId         , CheckingAccountFlow = @p_checkingAccountFlow, PublicRelationsId = @p_publicRelationsId, Points = @p_points, ClientVat = @p_clientVat, CheckSum = @p_checkSum     Where         DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number ;";

                result = ExecuteCommand(cmdText, pars);
            }
            catch (Exception ex)
            {
                // The error is logged here and then thrown again, so callers still see the failure
                // and must handle it themselves.
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Changes only the NumberCopies column, for example after a reprint. It uses the same
        /// DocumentTypeId, SerieId and Number key as the full update, so the Id on the entity is
        /// ignored. The other header fields are left untouched even if they differ on the entity.
        /// </summary>
        public int DocumentHeaderUpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
        {
            int result;
            MySqlParameter[] pars;
            string cmdText;
            try
            {
                // These four slots match the four names used in the statement. Order in the array
                // does not matter because the names are bound, not the positions.
                pars = new MySqlParameter[4];

                pars[0] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
                pars[0].Value = documentHeader.SerieId;
                pars[1] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
                pars[1].Value = documentHeader.Number;
                pars[2] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
                pars[2].Value = documentHeader.DocumentTypeId;
                pars[3] = new MySqlParameter("@p_numberCopies", null) { DbType = System.Data.DbType.Int32 };
                pars[3].Value = documentHeader.NumberCopies;

                // Every row in dataTable with this type, series and number gets the new count.
                cmdText = "Update " + dataTable + @"    Set         NumberCopies = @p_numberCopies     Where         DocumentTypeId = @p_documentTypeId and SerieId = @p_serieId and Number = @p_number ;";

                result = ExecuteCommand(cmdText, pars);
            }
            catch (Exception ex)
            {
                // The error is logged and then rethrown, as in the full update.
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

		/// <summary>
		/// Deletes a document relation
		/// </summary>
		public int DocumentsRelationsDelete(DocumentsRelationsBE documentsRelation)
		{
	        MySqlParameter[] parameters = new MySqlParameter[1];
			string commandText = 
				@"Delete from DocumentsRelations	Where		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parameters[0].Value = documentsRelation.Id;
				
				// Execute Command
                return ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}
		}

		/// <summary>
		/// Inserts a new relation
		/// </summary>
		public int DocumentsRelationsInsert(DocumentsRelationsBE documentsRelation)
		{
			int result;
			MySqlParameter[] parameters = new MySqlParameter[7];
			string commandText = 
				@"
				Insert into DocumentsRelations(	
					DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber)
				values(	
					@p_documentTypeId, @p_serieId, @p_number, @p_relatedDocumentTypeId, @p_relatedSerieId, @p_relatedNumber	);";
						
			try
			{
				// Fill parameters
				parameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parameters[0].Value = documentsRelation.Id;
				parameters[1] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
				parameters[1].Value = documentsRelation.DocumentTypeId;
				parameters[2] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
				parameters[2].Value = documentsRelation.SerieId;
				parameters[3] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
				parameters[3].Value = documentsRelation.Number;
				parameters[4] = new MySqlParameter("@p_relatedDocumentTypeId", null) { DbType = System.Data.DbType.Int32 };
				parameters[4].Value = documentsRelation.RelatedDocumentTypeId;
				parameters[5] = new MySqlParameter("@p_relatedSerieId", null) { DbType = System.Data.DbType.Int32 };
				parameters[5].Value = documentsRelation.RelatedSerieId;
				parameters[6] = new MySqlParameter("@p_relatedNumber", null) { DbType = System.Data.DbType.Int32 };
				parameters[6].Value = documentsRelation.RelatedNumber;
				
				// Execute Command
				result = ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// DocumentsRelationss the select.
		/// </summary>
		/// <returns>The select.</returns>
		/// <param name="documentsRelationId">Documents relation identifier.</param>
		public DocumentsRelationsBE DocumentsRelationsSelect(int documentsRelationId)
		{
		    DocumentsRelationsBE entity;
			DataRow returnRow;
			MySqlParameter[] parameters = new MySqlParameter[1];
			string commandText = 
				@"Select 		DocumentTypeId, SerieId, Number, RelatedDocumentTypeId, RelatedSerieId, RelatedNumber	From DocumentsRelations	Where		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parameters[0].Value = documentsRelationId;
				
				// Get data row
				returnRow = GetDataRow(commandText, parameters);
				
				if (returnRow != null)
				{
					// Define Entity
					entity = new DocumentsRelationsBE();
					
					// Id is not part of the select list, so it is copied from the argument.
					entity.Id = documentsRelationId;
					
					if (!returnRow.IsNull("DocumentTypeId"))
					{
						entity.DocumentTypeId = Convert.ToInt32(returnRow["DocumentTypeId"].ToString());
					}
					if (!returnRow.IsNull("SerieId"))
					{
						entity.SerieId = Convert.ToInt32(returnRow["SerieId"].ToString());
					}
					if (!returnRow.IsNull("Number"))
					{
						entity.Number = Convert.ToInt32(returnRow["Number"].ToString());
					}
					if (!returnRow.IsNull("RelatedDocumentTypeId"))
					{
						entity.RelatedDocumentTypeId = Convert.ToInt32(returnRow["RelatedDocumentTypeId"].ToString());
					}
					if (!returnRow.IsNull("RelatedSerieId"))
					{
						entity.RelatedSerieId = Convert.ToInt32(returnRow["RelatedSerieId"].ToString());
					}
					if (!returnRow.IsNull("RelatedNumber"))
					{
						entity.RelatedNumber = Convert.ToInt32(returnRow["RelatedNumber"].ToString());
					}
					
					return entity;
				}
				else
				{
					return null;
				}
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;				
			}
		}

		/// <summary>
		/// Updates a relation
		/// </summary>
		public int DocumentsRelationsUpdate(DocumentsRelationsBE documentsRelation)
		{
			int result;
			MySqlParameter[] parameters = new MySqlParameter[7];
			string commandText = 
				@"Update DocumentsRelations	Set 		DocumentTypeId = @p_documentTypeId, SerieId = @p_serieId, Number = @p_number, RelatedDocumentTypeId = @p_relatedDocumentTypeId		, RelatedSerieId = @p_relatedSerieId, RelatedNumber = @p_relatedNumber	Where 		Id = @p_id;";
						
			try
			{
				// Fill parameters
				parameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parameters[0].Value = documentsRelation.Id;
				parameters[1] = new MySqlParameter("@p_documentTypeId", null) { DbType = System.Data.DbType.Int32 };
				parameters[1].Value = documentsRelation.DocumentTypeId;
				parameters[2] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.Int32 };
				parameters[2].Value = documentsRelation.SerieId;
				parameters[3] = new MySqlParameter("@p_number", null) { DbType = System.Data.DbType.Int32 };
				parameters[3].Value = documentsRelation.Number;
				parameters[4] = new MySqlParameter("@p_relatedDocumentTypeId", null) { DbType = System.Data.DbType.Int32 };
				parameters[4].Value = documentsRelation.RelatedDocumentTypeId;
				parameters[5] = new MySqlParameter("@p_relatedSerieId", null) { DbType = System.Data.DbType.Int32 };
				parameters[5].Value = documentsRelation.RelatedSerieId;
				parameters[6] = new MySqlParameter("@p_relatedNumber", null) { DbType = System.Data.DbType.Int32 };
				parameters[6].Value = documentsRelation.RelatedNumber;
				
				// Execute Command
				result = ExecuteCommand(commandText, parameters);		
			}
			catch (Exception ex)
			{
				Utils.Log.Write(ex);
				throw ex;
			}
			return result;
		}

		public int EmployeeCheckingDelete( EmployeeCheckingBE employeeCheckin )
		{
			MySqlParameter[] parms = new MySqlParameter[5];
			string sql = @"Delete from EmployeeChecking 
			Where
			Id = @p_id;";
			
			int ret;
			try
			{
				parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new MySqlParameter("@p_date", null) { DbType = System.Data.DbType.DateTime };
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new MySqlParameter("@p_hours", null) { DbType = System.Data.DbType.DateTime };
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new MySqlParameter("@p_movimentType", null) { DbType = System.Data.DbType.Int32 };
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
		/// Adds one clock-in or clock-out movement and returns the count that ExecuteCommand
		/// reports.
		/// </summary>
		public int EmployeeCheckingInsert( EmployeeCheckingBE employeeCheckin )
		{
			MySqlParameter[] parms = new MySqlParameter[6];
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
				// The statement names no Id column, so this value is not written; @p_id has no
				// placeholder in the insert.
				parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new MySqlParameter("@p_date", null) { DbType = System.Data.DbType.DateTime };
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new MySqlParameter("@p_hours", null) { DbType = System.Data.DbType.DateTime };
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new MySqlParameter("@p_movimentType", null) { DbType = System.Data.DbType.Int32 };
				// The movement type is stored as the integer value of the enum;
				// EmployeeCheckingSelect casts it back the same way, so enum values must keep
				// their numbers.
				parms[4].Value = Convert.ToInt32(employeeCheckin.MovementType);
				parms[5] = new MySqlParameter("@p_syncStamp", null) { DbType = System.Data.DbType.DateTime };
				// The sync stamp always records the local time of this call, not any value carried
				// by the entity.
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

		/// <summary>
		/// Returns null when no row has this Id; columns that are NULL keep the entity's default
		/// values.
		/// </summary>
		public EmployeeCheckingBE EmployeeCheckingSelect(int employeeCheckinId)
		{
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
				DataRow mRow = this.GetDataRow( sql );
				if (mRow != null)
				{
					EmployeeCheckingBE employeeCheckin = new EmployeeCheckingBE();
					if (!mRow.IsNull( "Id"))
					{
						employeeCheckin.Id = Convert.ToInt32( mRow["Id"].ToString());
					}
					if (!mRow.IsNull( "Date"))
					{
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
		/// Rewrites every column of the movement whose Id matches, and refreshes its sync stamp to
		/// the current time.
		/// </summary>
		public int EmployeeCheckingUpdate( EmployeeCheckingBE employeeCheckin )
		{
			MySqlParameter[] parms = new MySqlParameter[6];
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
				parms[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				parms[0].Value = employeeCheckin.Id;
				parms[1] = new MySqlParameter("@p_date", null) { DbType = System.Data.DbType.DateTime };
				parms[1].Value = employeeCheckin.Date;
				parms[2] = new MySqlParameter("@p_hours", null) { DbType = System.Data.DbType.DateTime };
				parms[2].Value = employeeCheckin.Hours;
				parms[3] = new MySqlParameter("@p_employeeId", null) { DbType = System.Data.DbType.Int32 };
				parms[3].Value = employeeCheckin.EmployeeId;
				parms[4] = new MySqlParameter("@p_movimentType", null) { DbType = System.Data.DbType.Int32 };
				parms[4].Value = Convert.ToInt32(employeeCheckin.MovementType);
				parms[5] = new MySqlParameter("@p_syncStamp", null) { DbType = System.Data.DbType.DateTime };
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

        /// <summary>
        /// Reads one contact by Id. SyncStamp is not selected and so is never filled on the
        /// returned entity.
        /// </summary>
        public EntityContactsBE EntityContactsSelect(int entityContactId)
        {
            EntityContactsBE entityContactsBE;
            DataRow row;
            
        	
            MySqlParameter[] parameters = new MySqlParameter[1];
			

			// The column list names every field the mapping below reads by name. A column dropped
			// from here makes row.IsNull throw for that name, so the list and the if-blocks must
			// change together.
			string cmd = "Select   " +
			             "  		Id, CustomerKeyId, Name, Sex, BirthDate, Address, Phone1, Phone2, MobilePhone1, MobilePhone2, MobilePhone3  " +
			             "  		, Email1, Email2, Email3, Obs, Title, PostalCode, State, Position, FaceBook, LinkedIn, Skype, PicturePath   " +
			             "  	From CustomersContacts  " +
			             "  	Where      " +
			             "  		Id = @p_id;";

            try
            {
				
                parameters[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                parameters[0].Value = entityContactId;
                     


                row = GetDataRow(cmd, parameters);
                // No matching row yields null rather than an empty entity, so callers must check
                // for null.
                if (row != null)
                {
                    entityContactsBE = new EntityContactsBE();
                		    // Each column is copied only when it is not DBNull. A null column
                		    // leaves that property at whatever the new EntityContactsBE holds by
                		    // default, so null and default values cannot be told apart afterwards.
                		    if (!row.IsNull("Id"))
                    {
                        // Id is converted through its string form. A value outside the Int32 range
                        // makes Convert.ToInt32 throw.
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
                        // The stored value goes through ToString before Convert.ToBoolean. That
                        // parse accepts only "True" or "False", ignoring case, so any other stored
                        // text throws here and is logged and rethrown below.
                        entityContactsBE.Sex = Convert.ToBoolean(row["Sex"].ToString());
                    }
                    if (!row.IsNull("BirthDate"))
                    {
                        // The date is turned into text and parsed back with Convert.ToDateTime
                        // under the current culture. A text form that does not parse under that
                        // culture throws.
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


                    return entityContactsBE;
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

        public List<FiscalTaxesBrazilBE> FiscalTaxesBrazilSelect(string strWhere)
        {
            string strSql = "SELECT " +
                                    "  Id, " +
                                    "  Code, " +
                                    "  Type, " +
                                    "  ShortDescription, " +
                                    "  InOrOut, " +
                                    "  FullDescription " +
                            "FROM FiscalTaxesBrazil " +
                            strWhere + " ORDER BY Code;";

            try
            {
                DataTable dtTaxes = Db.CurrentDatabase.GetDataTable(strSql);

                if (dtTaxes != null)
                {
                    List<FiscalTaxesBrazilBE> lstEntity = new List<FiscalTaxesBrazilBE>();

                    for (int i = 0; i < dtTaxes.Rows.Count; i++)
                    {
                        DataRow row = dtTaxes.Rows[i];

                        if (row != null)
                        {
                            FiscalTaxesBrazilBE entity = new FiscalTaxesBrazilBE();

                            if (!row.IsNull("Id")) entity.Id = Convert.ToInt32(row["Id"].ToString());
                            if (!row.IsNull("Code")) entity.Code = Convert.ToInt32(row["Code"].ToString());
                            if (!row.IsNull("Type")) entity.Type = row["Type"].ToString();
                            if (!row.IsNull("ShortDescription")) entity.ShortDescription = row["ShortDescription"].ToString();
                            if (!row.IsNull("InOrOut")) entity.InOrOut = row["InOrOut"].ToString();
                            if (!row.IsNull("FullDescription")) entity.FullDescription = row["FullDescription"].ToString();

                            lstEntity.Add(entity);
                        }
                    }
                    return lstEntity;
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
        /// Removes the row for this Function. The statement matches on Function alone.
        /// </summary>
        public int FunctionPasswordsDelete(FunctionPasswordsBE functionPassword)
        {
            MySqlParameter[] sqliteParams = new MySqlParameter[2];

            string strSQL = @"Delete from XConfigFunctionPasswords
                           Where
                                  Function = @p_function;";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_function", null) { DbType = System.Data.DbType.String };
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new MySqlParameter("@p_password", null) { DbType = System.Data.DbType.String };
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Adds the password for one till function. Function is the value that the update, delete
        /// and select methods all use to find the row.
        /// </summary>
        public int FunctionPasswordsInsert(FunctionPasswordsBE functionPassword)
        {
            string strSQL = @"Insert into XConfigFunctionPasswords(
                                        Function, 
                                        Password
)
values(
                                        @p_function, 
                                        @p_password
);";
            MySqlParameter[] sqliteParams;

            int result;

            try
            {
                sqliteParams = new MySqlParameter[2];
                sqliteParams[0] = new MySqlParameter("@p_function", null) { DbType = System.Data.DbType.String };
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new MySqlParameter("@p_password", null) { DbType = System.Data.DbType.String };
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Looks up a function's password by exact Function text. Returns null when no row matches,
        /// and a null column leaves that property unset.
        /// </summary>
        public FunctionPasswordsBE FunctionPasswordsSelect(string function)
        {
            FunctionPasswordsBE functionPassword;
            MySqlParameter[] sqliteParams = new MySqlParameter[1];

            string strSQL = @" Select
                                    Function,
                                    Password
                           From
                                    XConfigFunctionPasswords
                           Where
                                    Function = @p_function;";

            DataRow objDataRow;
            try
            {
                sqliteParams[0] = new MySqlParameter("@p_function", null) { DbType = System.Data.DbType.String };
                sqliteParams[0].Value = function;
                sqliteParams[0].Size = 255;

                // The overload of GetDataRow called here takes parameters, unlike the offer
                // select, which builds its SQL with the Id in the text.
                objDataRow = GetDataRow(strSQL, sqliteParams);
                if (objDataRow != null)
                {
                    functionPassword = new FunctionPasswordsBE();

                    #region mapping

                    if (!objDataRow.IsNull("Function"))
                    {
                        functionPassword.Function = objDataRow["Function"].ToString();
                    }
                    if (!objDataRow.IsNull("Password"))
                    {
                        functionPassword.Password = objDataRow["Password"].ToString();
                    }
                    #endregion mapping
                    return functionPassword;
                }
                return null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        public int FunctionPasswordsUpdate(FunctionPasswordsBE functionPassword)
        {
            // The row is found by Function, and only Password changes, so a function's name cannot
            // be renamed through this method.
            string strSQL = @"Update XConfigFunctionPasswords
                           Set
                                    Password = @p_password
                           Where
                                    Function = @p_function;";
            MySqlParameter[] sqliteParams;
            int result;

            try
            {
                sqliteParams = new MySqlParameter[2];
                sqliteParams[0] = new MySqlParameter("@p_function", null) { DbType = System.Data.DbType.String };
                sqliteParams[0].Value = functionPassword.Function;
                sqliteParams[0].Size = 255;
                sqliteParams[1] = new MySqlParameter("@p_password", null) { DbType = System.Data.DbType.String };
                sqliteParams[1].Value = functionPassword.Password;
                sqliteParams[1].Size = 512;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns every header created on the session date, newest number first. A boardNumber of
        /// 0 means no table filter; any other value keeps only rows whose SaleZoneAreaObjectId
        /// equals it. Returns null on any exception.
        /// </summary>
        public List<DocumentHeaderBE> GetAllDayDocumentHeader(string tableName, int boardNumber)
        {
            try
            {
                // The session date comes from the config loaded by IniFile.ConfigID at call time,
                // not from a config passed in as GetDayDocumentHeader's is.
                XConfigProvider xconfigService = new XConfigProvider();
                DataTable data;
                // The rows are filtered on date(CreationDate) compared as text with yyyy-MM-dd, so
                // CreationDate must be stored in a form SQLite's date() understands, or no rows
                // match.
                if (boardNumber == 0)
                    data = Db.CurrentDatabase.GetDataTable("SELECT * FROM " + tableName + " WHERE (date(CreationDate) = '" + xconfigService.Get(IniFile.ConfigID).SessionDate.ToString("yyyy-MM-dd") + "') ORDER BY date(CreationDate) DESC, Number DESC;");
                else
                    data = Db.CurrentDatabase.GetDataTable("SELECT * FROM " + tableName + " WHERE (date(CreationDate) = '" + xconfigService.Get(IniFile.ConfigID).SessionDate.ToString("yyyy-MM-dd") + "') and SaleZoneAreaObjectId = " + boardNumber + " ORDER BY date(CreationDate) DESC, Number DESC;");

                List<DocumentHeaderBE> myList = new List<DocumentHeaderBE>();

                // data.Rows is read before data is checked for null, so a null table throws here
                // and ends up as null through the catch block, not as an empty list.
                for (int i = 0; i < data.Rows.Count; i++)
                {
                    if (data != null)
                    {
                        //preenche objecto para return
                        DataRow rowFromData = data.Rows[i];
                        DocumentHeaderBE documentHeaderBE = new DocumentHeaderBE();

                        // Unlike the cashier-flow query, a null Id is skipped here and leaves Id
                        // at its default.
                        if (!(rowFromData.IsNull("Id")))
                            documentHeaderBE.Id = System.Convert.ToInt32(rowFromData["Id"].ToString());

                        if (!(rowFromData.IsNull("Terminal")))
                            documentHeaderBE.Terminal = Convert.ToInt32(rowFromData["Terminal"].ToString());

                        if (!(rowFromData.IsNull("Session")))
                            documentHeaderBE.Session = Convert.ToInt32(rowFromData["Session"].ToString());

                        if (!(rowFromData.IsNull("Shift")))
                            documentHeaderBE.Shift = Convert.ToInt32(rowFromData["Shift"].ToString());

                        if (!(rowFromData.IsNull("SaleZoneAreaObjectId")))
                            documentHeaderBE.SaleZoneAreaObjectId = Convert.ToInt32(rowFromData["SaleZoneAreaObjectId"].ToString());

                        if (!(rowFromData.IsNull("SerieId")))
                            documentHeaderBE.SerieId = Convert.ToInt32(rowFromData["SerieId"].ToString());

                        if (!(rowFromData.IsNull("Number")))
                            documentHeaderBE.Number = Convert.ToInt32(rowFromData["Number"].ToString());

                        if (!(rowFromData.IsNull("OsDate")))
                            documentHeaderBE.OsDate = Convert.ToDateTime(rowFromData["OsDate"].ToString());

                        if (!(rowFromData.IsNull("CreationDate")))
                            documentHeaderBE.CreationDate = Convert.ToDateTime(rowFromData["CreationDate"].ToString());

                        if (!(rowFromData.IsNull("CreationUserId")))
                            documentHeaderBE.CreationUserId = Convert.ToInt32(rowFromData["CreationUserId"].ToString());

                        if (!(rowFromData.IsNull("CloseUserId")))
                            documentHeaderBE.CloseUserId = Convert.ToInt32(rowFromData["CloseUserId"].ToString());

                        if (!(rowFromData.IsNull("CloseDate")))
                            documentHeaderBE.CloseDate = Convert.ToDateTime(rowFromData["CloseDate"].ToString());

                        if (!(rowFromData.IsNull("EntityKeyId")))
                            documentHeaderBE.EntityKeyId = rowFromData["EntityKeyId"].ToString();

                        if (!(rowFromData.IsNull("EntityDescription")))
                            documentHeaderBE.EntityDescription = rowFromData["EntityDescription"].ToString();

                        if (!(rowFromData.IsNull("EntityAddress")))
                            documentHeaderBE.EntityAddress = rowFromData["EntityAddress"].ToString();

                        if (!(rowFromData.IsNull("EntityPostalCode")))
                            documentHeaderBE.EntityPostalCode = rowFromData["EntityPostalCode"].ToString();

                        if (!(rowFromData.IsNull("EntityCity")))
                            documentHeaderBE.EntityCity = rowFromData["EntityCity"].ToString();

                        if (!(rowFromData.IsNull("EntityState")))
                            documentHeaderBE.EntityState = rowFromData["EntityState"].ToString();

                        if (!(rowFromData.IsNull("EntityVat")))
                            documentHeaderBE.EntityVat = rowFromData["EntityVat"].ToString();

                        if (!(rowFromData.IsNull("CurrencyId")))
                            documentHeaderBE.CurrencyId = Convert.ToInt32(rowFromData["CurrencyId"].ToString());

                        if (!(rowFromData.IsNull("CurrencyRate")))
                            documentHeaderBE.CurrencyRate = StringUtils.StringToDecimal(rowFromData["CurrencyRate"].ToString());

                        if (!(rowFromData.IsNull("Discount")))
                            documentHeaderBE.Discount = rowFromData["Discount"].ToString();

                        if (!(rowFromData.IsNull("DiscountValue")))
                            documentHeaderBE.DiscountValue = StringUtils.StringToDecimal(rowFromData["DiscountValue"].ToString());

                        if (!(rowFromData.IsNull("RoundValue")))
                            documentHeaderBE.RoundValue = StringUtils.StringToDecimal(rowFromData["RoundValue"].ToString());

                        if (!(rowFromData.IsNull("TotalIncome")))
                            documentHeaderBE.TotalIncome = StringUtils.StringToDecimal(rowFromData["TotalIncome"].ToString());

                        if (!(rowFromData.IsNull("TotalTaxes")))
                            documentHeaderBE.TotalTaxes = StringUtils.StringToDecimal(rowFromData["TotalTaxes"].ToString());

                        if (!(rowFromData.IsNull("TotalDiscounts")))
                            documentHeaderBE.TotalDiscounts = StringUtils.StringToDecimal(rowFromData["TotalDiscounts"].ToString());

                        if (!(rowFromData.IsNull("Total")))
                            documentHeaderBE.Total = StringUtils.StringToDecimal(rowFromData["Total"].ToString());

                        if (!(rowFromData.IsNull("PaymentType")))
                            documentHeaderBE.PaymentType = Convert.ToInt32(rowFromData["PaymentType"].ToString());

                        if (!(rowFromData.IsNull("DocumentCopy")))
                            documentHeaderBE.DocumentCopy = Convert.ToBoolean(rowFromData["DocumentCopy"].ToString());

                        if (!(rowFromData.IsNull("Deleted")))
                            documentHeaderBE.Deleted = Convert.ToBoolean(rowFromData["Deleted"].ToString());

                        if (!(rowFromData.IsNull("TotalCustomers")))
                            documentHeaderBE.TotalCustomers = Convert.ToInt32(rowFromData["TotalCustomers"].ToString());

                        if (!(rowFromData.IsNull("SignatureHashPT")))
                            documentHeaderBE.SignatureHashPT = rowFromData["SignatureHashPT"].ToString();

                        if (!(rowFromData.IsNull("SignatureVersionPT")))
                            documentHeaderBE.SignatureVersionPT = Convert.ToInt32(rowFromData["SignatureVersionPT"].ToString());

                        if (!(rowFromData.IsNull("SignatureStampPT")))
                            documentHeaderBE.SignatureStampPT = rowFromData["SignatureStampPT"].ToString();

                        if (!(rowFromData.IsNull("NumDocCX")))
                            documentHeaderBE.NumDocCX = Convert.ToInt32(rowFromData["NumDocCX"].ToString());

                        if (!(rowFromData.IsNull("SubTotalReference")))
                            documentHeaderBE.SubTotalReference = rowFromData["SubTotalReference"].ToString();

                        if (!(rowFromData.IsNull("DocReference")))
                            documentHeaderBE.DocReference = rowFromData["DocReference"].ToString();

                        if (!(rowFromData.IsNull("DocumentTypeId")))
                            documentHeaderBE.DocumentTypeId = Convert.ToInt32(rowFromData["DocumentTypeId"].ToString());

                        if (!(rowFromData.IsNull("Obs")))
                            documentHeaderBE.Obs = rowFromData["Obs"].ToString();

                        if (!(rowFromData.IsNull("IdShop")))
                            documentHeaderBE.IdShop = Convert.ToInt32(rowFromData["IdShop"].ToString());

                        if (!(rowFromData.IsNull("DueDate")))
                            documentHeaderBE.DueDate = Convert.ToDateTime(rowFromData["DueDate"].ToString());

                        if (!(rowFromData.IsNull("NumberPersons")))
                            documentHeaderBE.NumberPersons = Convert.ToInt32(rowFromData["NumberPersons"].ToString());

                        if (!(rowFromData.IsNull("HoldingTaxValue")))
                            documentHeaderBE.HoldingTaxValue = StringUtils.StringToDecimal(rowFromData["HoldingTaxValue"].ToString());

                        if (!(rowFromData.IsNull("TotalHoldingTaxes")))
                            documentHeaderBE.TotalHoldingTaxes = StringUtils.StringToDecimal(rowFromData["TotalHoldingTaxes"].ToString());

                        if (!(rowFromData.IsNull("DueValue")))
                            documentHeaderBE.DueValue = StringUtils.StringToDecimal(rowFromData["DueValue"].ToString());

                        if (!(rowFromData.IsNull("ATDocCodeId")))
                            documentHeaderBE.ATDocCodeId = rowFromData["ATDocCodeId"].ToString();

                        if (!(rowFromData.IsNull("StatusReason")))
                            documentHeaderBE.StatusReason = rowFromData["StatusReason"].ToString();

                        if (!(rowFromData.IsNull("EmissionReason")))
                            documentHeaderBE.EmissionReason = rowFromData["EmissionReason"].ToString();

                        int numberCopies = 0;
                        if (!(rowFromData.IsNull("NumberCopies"))) int.TryParse(rowFromData["NumberCopies"].ToString(), out numberCopies);
                        documentHeaderBE.NumberCopies = numberCopies;

                        // The same lenient read as above: a missing or bad PaymentModeId becomes
                        // 0.
                        int paymentModeId = 0;
                        int.TryParse(rowFromData["PaymentModeId"].ToString(), out paymentModeId);
                        documentHeaderBE.PaymentModeId = paymentModeId;

                        if (!(rowFromData.IsNull("PaymentDivisionDiscount")))
                            documentHeaderBE.PaymentDivisionDiscount = StringUtils.StringToDecimal(rowFromData["PaymentDivisionDiscount"].ToString());

                        if (!(rowFromData.IsNull("TotalServiceTax")))
                            documentHeaderBE.TotalServiceTax = StringUtils.StringToDecimal(rowFromData["TotalServiceTax"].ToString());

                        if (!(rowFromData.IsNull("Guid")) && !String.IsNullOrEmpty(rowFromData["Guid"].ToString()))
                            documentHeaderBE.Guid = new Guid(rowFromData["Guid"].ToString());

                        if (!(rowFromData.IsNull("HasTaxIncludedPrices")))
                            documentHeaderBE.HasTaxIncludedPrices = Convert.ToBoolean(rowFromData["HasTaxIncludedPrices"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent1")))
                            documentHeaderBE.DiscountPercent1 = StringUtils.StringToDecimal(rowFromData["DiscountPercent1"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent2")))
                            documentHeaderBE.DiscountPercent2 = StringUtils.StringToDecimal(rowFromData["DiscountPercent2"].ToString());

                        if (!(rowFromData.IsNull("DiscountPercent3")))
                            documentHeaderBE.DiscountPercent3 = StringUtils.StringToDecimal(rowFromData["DiscountPercent3"].ToString());

                        if (!(rowFromData.IsNull("LineDiscountAmount")))
                            documentHeaderBE.LineDiscountAmount = StringUtils.StringToDecimal(rowFromData["LineDiscountAmount"].ToString());

                        if (!(rowFromData.IsNull("PaidAmount")))
                            documentHeaderBE.PaidAmount = StringUtils.StringToDecimal(rowFromData["PaidAmount"].ToString());

                        if (!(rowFromData.IsNull("AdvancementAmount")))
                            documentHeaderBE.AdvancementAmount = StringUtils.StringToDecimal(rowFromData["AdvancementAmount"].ToString());

                        if (!(rowFromData.IsNull("TotalNetAmount")))
                            documentHeaderBE.TotalNetAmount = StringUtils.StringToDecimal(rowFromData["TotalNetAmount"].ToString());

                        if (!(rowFromData.IsNull("TotalTaxAmount")))
                            documentHeaderBE.TotalTaxAmount = StringUtils.StringToDecimal(rowFromData["TotalTaxAmount"].ToString());

                        if (!(rowFromData.IsNull("EntityAddressId")))
                            documentHeaderBE.EntityAddressId = Convert.ToInt32(rowFromData["EntityAddressId"].ToString());

                        if (!(rowFromData.IsNull("EntityCountry")))
                            documentHeaderBE.EntityCountry = rowFromData["EntityCountry"].ToString();

                        if (!(rowFromData.IsNull("ExtraDocReference")))
                            documentHeaderBE.ExtraDocReference = rowFromData["ExtraDocReference"].ToString();

                        if (!(rowFromData.IsNull("CashierFlow")))
                            documentHeaderBE.CashierFlow = Convert.ToInt32(rowFromData["CashierFlow"].ToString());

                        if (!(rowFromData.IsNull("DocumentKeyId")))
                            documentHeaderBE.DocumentKeyId = rowFromData["DocumentKeyId"].ToString();

                        if (!(rowFromData.IsNull("InvoiceType")))
                            documentHeaderBE.InvoiceType = rowFromData["InvoiceType"].ToString();

                        // A null TaxRegionId defaults to 1, the same as in GetDayDocumentHeader;
                        // keep the two methods in step.
                        if (!(rowFromData.IsNull("TaxRegionId")))
                            documentHeaderBE.TaxRegionId = Convert.ToInt32(rowFromData["TaxRegionId"].ToString());
                        else
                            documentHeaderBE.TaxRegionId = 1;

                        if (!(rowFromData.IsNull("CheckingAccountFlow")))
                            documentHeaderBE.CheckingAccountFlow = Convert.ToInt32(rowFromData["CheckingAccountFlow"].ToString());

                        if (!(rowFromData.IsNull("PublicRelationsId")))
                            documentHeaderBE.PublicRelationsId = Convert.ToInt32(rowFromData["PublicRelationsId"].ToString());

                        if (!(rowFromData.IsNull("Points")))
                            documentHeaderBE.Points = StringUtils.StringToDecimal(rowFromData["Points"].ToString());

                        if (!(rowFromData.IsNull("ClientVat")))
                            documentHeaderBE.ClientVat = rowFromData["ClientVat"].ToString();

                        if (!(rowFromData.IsNull("CheckSum")))
                            documentHeaderBE.CheckSum = rowFromData["CheckSum"].ToString();

                        myList.Add(documentHeaderBE);

                    }
                }

                return myList;
            }
            catch (Exception ex)
            {
                // An exception anywhere, including a bad value in one row, returns null rather
                // than the rows already read.
                Log.Write(ex);
                return null;
            }
        }

		/// <summary>
		/// Lists one customer's movements in Id order. Any failure is logged and null is returned,
		/// so callers cannot tell an error from a missing table. No matching rows give an empty
		/// list.
		/// </summary>
		public List<CheckingAccountCustomersBE> GetAllFromCusmore(string customerKeyId)
        {
            string sql = "SELECT Id, " +
                                "       CustomerKeyId, " +
                                "       CustomerName, " +
                                "       RegisterDate, " +
                                "       ExpirationDate, " +
                                "       SerieId, " +
                                "       DocNumber, " +
                                "       InternalNumber, " +
                                "       Description, " +
                                "       Total + 0.000000 as Total, " +
                                "       Type, " +
                                "       CurrencyId, " +
                                "       DocumentTypeId, " +
                                "      CurrencyRate" +
                                "  FROM CheckingAccountCustomers " +
                                " WHERE CustomerKeyId = '" + (customerKeyId ?? string.Empty).Replace("'", "''") + "' " +
                                " ORDER BY Id;";

            DataTable dt;
            CheckingAccountCustomersBE entidade = new CheckingAccountCustomersBE();
            List<CheckingAccountCustomersBE> lista = new List<CheckingAccountCustomersBE>();

            try
            {
              
                dt = Db.CurrentDatabase.GetDataTable(sql);

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        DataRow registo = dt.Rows[i];

                        entidade = new CheckingAccountCustomersBE();
                        entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("Id")) entidade.Id = Convert.ToInt32(registo["Id"].ToString());
                        if (!registo.IsNull("CustomerKeyId")) entidade.CustomerKeyId = registo["CustomerKeyId"].ToString();
                        if (!registo.IsNull("CustomerName")) entidade.CustomerName = registo["CustomerName"].ToString();
                        if (!registo.IsNull("RegisterDate")) entidade.RegisterDate = Convert.ToDateTime(registo["RegisterDate"].ToString());
                        if (!registo.IsNull("ExpirationDate")) entidade.ExpirationDate = Convert.ToDateTime(registo["ExpirationDate"].ToString());
                        if (!registo.IsNull("SerieId")) entidade.SerieId = Convert.ToInt32(registo["SerieId"].ToString());
                        if (!registo.IsNull("DocNumber")) entidade.DocNumber = Convert.ToInt32(registo["DocNumber"].ToString());
                        if (!registo.IsNull("InternalNumber")) entidade.InternalNumber = Convert.ToInt32(registo["InternalNumber"].ToString());
                        if (!registo.IsNull("Description")) entidade.Description = registo["Description"].ToString();
                        // Total is rounded to 2 decimals with halves away from zero, e.g. 12.345
                        // becomes 12.35 and -12.345 becomes -12.35.
                        // CheckingAccountCustomerSelectAll does not round.
                        if (!registo.IsNull("Total")) entidade.Total = Math.Round(RalnoRa.Utils.StringUtils.StringToDecimal(registo["Total"].ToString()), 2, MidpointRounding.AwayFromZero);
                        if (!registo.IsNull("Type")) entidade.Type = registo["Type"].ToString();
                        if (!registo.IsNull("CurrencyId")) entidade.CurrencyId = Convert.ToInt32(registo["CurrencyId"].ToString());
                        if (!registo.IsNull("DocumentTypeId")) entidade.DocumentTypeId = Convert.ToInt32(registo["DocumentTypeId"].ToString());
                        if (!registo.IsNull("CurrencyRate")) entidade.CurrencyRate = StringUtils.StringToDecimal(registo["CurrencyRate"].ToString());

                        lista.Add(entidade);
                    }

                    return lista;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

		/// <summary>
		/// Maps every row of Items to an ItemBE, in id order. Any failure on any row is logged, and
		/// the whole call returns null instead of a partial list. Callers must therefore handle
		/// null, not only an empty list.
		/// </summary>
		public List<ItemBE> GetAllItems() {
			try {
				string sqlItems = "select * from Items order by id;";

				DataTable items = Db.CurrentDatabase.GetDataTable(sqlItems);
				List<ItemBE> res = new List<ItemBE>();

				for (int i = 0; i < items.Rows.Count; i++) {
					DataRow dr = items.Rows[i];

					ItemBE item = new ItemBE();

					// Id is read without a null check, so a row with a null Id makes Convert
					// throw. That aborts the whole load.
					item.Id = (Convert.ToInt32(items.Rows[i]["Id"].ToString()));

					if (!dr.IsNull("KeyId")) {
						item.KeyId = (dr["KeyId"].ToString());
					}
					if (!dr.IsNull("GroupId")) {
						item.GroupId = (Convert.ToInt32(dr["GroupId"].ToString()));
					}
					if (!dr.IsNull("Description")) {
						item.Description = (dr["Description"].ToString());
					}
					if (!dr.IsNull("ShortName1")) {
						item.ShortName1 = (dr["ShortName1"].ToString());
					}
					if (!dr.IsNull("ShortName2")) {
						item.ShortName2 = (dr["ShortName2"].ToString());
					}
					if (!dr.IsNull("ShortName3")) {
						item.ShortName3 = (dr["ShortName3"].ToString());
					}
					if (!dr.IsNull("ShortName4")) {
						item.ShortName4 = (dr["ShortName4"].ToString());
					}
					if (!dr.IsNull("ShortName5")) {
						item.ShortName5 = (dr["ShortName5"].ToString());
					}
					if (!dr.IsNull("Barcode")) {
						item.Barcode = (dr["Barcode"].ToString());
					}
					if (!dr.IsNull("RetailPrice1")) {
						// Decimal columns go through their string form and
						// StringUtils.StringToDecimal. That keeps parsing consistent whether the
						// provider hands back a number or text.
						item.RetailPrice1 = (StringUtils.StringToDecimal(dr["RetailPrice1"].ToString()));
					}
					if (!dr.IsNull("RetailPrice2")) {
						item.RetailPrice2 = (StringUtils.StringToDecimal(dr["RetailPrice2"].ToString()));
					}
					if (!dr.IsNull("RetailPrice3")) {
						item.RetailPrice3 = (StringUtils.StringToDecimal(dr["RetailPrice3"].ToString()));
					}
					if (!dr.IsNull("RetailPrice4")) {
						item.RetailPrice4 = (StringUtils.StringToDecimal(dr["RetailPrice4"].ToString()));
					}
					if (!dr.IsNull("RetailPrice5")) {
						item.RetailPrice5 = (StringUtils.StringToDecimal(dr["RetailPrice5"].ToString()));
					}
					if (!dr.IsNull("AverageCostPrice")) {
						item.AverageCostPrice = (StringUtils.StringToDecimal(dr["AverageCostPrice"].ToString()));
					}
					if (!dr.IsNull("PurchasePrice")) {
						item.PurchasePrice = (StringUtils.StringToDecimal(dr["PurchasePrice"].ToString()));
					}
					if (!dr.IsNull("Tax1")) {
						item.Tax1 = (Convert.ToInt32(dr["Tax1"].ToString()));
					}
					if (!dr.IsNull("Tax2")) {
						item.Tax2 = (Convert.ToInt32(dr["Tax2"].ToString()));
					}
					if (!dr.IsNull("Tax3")) {
						item.Tax3 = (Convert.ToInt32(dr["Tax3"].ToString()));
					}
					if (!dr.IsNull("Tax4")) {
						item.Tax4 = (Convert.ToInt32(dr["Tax4"].ToString()));
					}
					if (!dr.IsNull("Tax5")) {
						item.Tax5 = (Convert.ToInt32(dr["Tax5"].ToString()));
					}
					if (!dr.IsNull("ItemType")) {
						item.ItemType = (Convert.ToInt32(dr["ItemType"].ToString()));
					}
					if (!dr.IsNull("UnitOfSale")) {
						item.UnitOfSale = (Convert.ToInt32(dr["UnitOfSale"].ToString()));
					}
					if (!dr.IsNull("CurrentStock")) {
						item.CurrentStock = (StringUtils.StringToDecimal(dr["CurrentStock"].ToString()));
					}
					if (!dr.IsNull("WarningStock")) {
						item.WarningStock = (StringUtils.StringToDecimal(dr["WarningStock"].ToString()));
					}
					if (!dr.IsNull("ReplacementItem")) {
						item.ReplacementItem = (dr["ReplacementItem"].ToString());
					}
					if (!dr.IsNull("ProductionWarehouse")) {
						item.ProductionWarehouse = (Convert.ToInt32(dr["ProductionWarehouse"].ToString()));
					}
					if (!dr.IsNull("SaleComission")) {
						item.SaleComission = (StringUtils.StringToDecimal(dr["SaleComission"].ToString()));
					}
					if (!dr.IsNull("MaxDiscount")) {
						item.MaxDiscount = (StringUtils.StringToDecimal(dr["MaxDiscount"].ToString()));
					}
					if (!dr.IsNull("OrdersPrintingOrder")) {
						item.OrdersPrintingOrder = (Convert.ToInt32(dr["OrdersPrintingOrder"].ToString()));
					}
					if (!dr.IsNull("DocumentsPrintingOrder")) {
						item.DocumentsPrintingOrder = (Convert.ToInt32(dr["DocumentsPrintingOrder"].ToString()));
					}
					if (!dr.IsNull("Printer1")) {
						// Convert.ToBoolean on the string form accepts only "True" or "False", in
						// any case. A stored 1 or 0 would throw here and make the whole method
						// return null.
						item.Printer1 = (Convert.ToBoolean(dr["Printer1"].ToString()));
					}
					if (!dr.IsNull("Printer2")) {
						item.Printer2 = (Convert.ToBoolean(dr["Printer2"].ToString()));
					}
					if (!dr.IsNull("Printer3")) {
						item.Printer3 = (Convert.ToBoolean(dr["Printer3"].ToString()));
					}
					if (!dr.IsNull("Printer4")) {
						item.Printer4 = (Convert.ToBoolean(dr["Printer4"].ToString()));
					}
					if (!dr.IsNull("Printer5")) {
						item.Printer5 = (Convert.ToBoolean(dr["Printer5"].ToString()));
					}
					if (!dr.IsNull("Printer6")) {
						item.Printer6 = (Convert.ToBoolean(dr["Printer6"].ToString()));
					}
					if (!dr.IsNull("Printer7")) {
						item.Printer7 = (Convert.ToBoolean(dr["Printer7"].ToString()));
					}
					if (!dr.IsNull("Printer8")) {
						item.Printer8 = (Convert.ToBoolean(dr["Printer8"].ToString()));
					}
					if (!dr.IsNull("Printer9")) {
						item.Printer9 = (Convert.ToBoolean(dr["Printer9"].ToString()));
					}
					if (!dr.IsNull("Printer10")) {
						item.Printer10 = (Convert.ToBoolean(dr["Printer10"].ToString()));
					}
					if (!dr.IsNull("Printer11")) {
						item.Printer11 = (Convert.ToBoolean(dr["Printer11"].ToString()));
					}
					if (!dr.IsNull("Printer12")) {
						item.Printer12 = (Convert.ToBoolean(dr["Printer12"].ToString()));
					}
					if (!dr.IsNull("Printer13")) {
						item.Printer13 = (Convert.ToBoolean(dr["Printer13"].ToString()));
					}
					if (!dr.IsNull("Printer14")) {
						item.Printer14 = (Convert.ToBoolean(dr["Printer14"].ToString()));
					}
					if (!dr.IsNull("Printer15")) {
						item.Printer15 = (Convert.ToBoolean(dr["Printer15"].ToString()));
					}
					if (!dr.IsNull("Printer16")) {
						item.Printer16 = (Convert.ToBoolean(dr["Printer16"].ToString()));
					}
					if (!dr.IsNull("Printer17")) {
						item.Printer17 = (Convert.ToBoolean(dr["Printer17"].ToString()));
					}
					if (!dr.IsNull("Printer18")) {
						item.Printer18 = (Convert.ToBoolean(dr["Printer18"].ToString()));
					}
					if (!dr.IsNull("Printer19")) {
						item.Printer19 = (Convert.ToBoolean(dr["Printer19"].ToString()));
					}
					if (!dr.IsNull("Printer20")) {
						item.Printer20 = (Convert.ToBoolean(dr["Printer20"].ToString()));
					}
					if (!dr.IsNull("Remote1")) {
						item.Remote1 = (Convert.ToInt32(dr["Remote1"].ToString()));
					}
					if (!dr.IsNull("Remote2")) {
						item.Remote2 = (Convert.ToInt32(dr["Remote2"].ToString()));
					}
					if (!dr.IsNull("Remote3")) {
						item.Remote3 = (Convert.ToInt32(dr["Remote3"].ToString()));
					}
					if (!dr.IsNull("Remote4")) {
						item.Remote4 = (Convert.ToInt32(dr["Remote4"].ToString()));
					}
					if (!dr.IsNull("Remote5")) {
						item.Remote5 = (Convert.ToInt32(dr["Remote5"].ToString()));
					}
					if (!dr.IsNull("StockControl")) {
						item.StockControl = (Convert.ToBoolean(dr["StockControl"].ToString()));
					}
					if (!dr.IsNull("ReplacementReports")) {
						item.ReplacementReportsIncluded = (Convert.ToBoolean(dr["ReplacementReports"].ToString()));
					}
					if (!dr.IsNull("Calories")) {
						item.Calories = (StringUtils.StringToDecimal(dr["Calories"].ToString()));
					}
					if (!dr.IsNull("Proteins")) {
						item.Proteins = (StringUtils.StringToDecimal(dr["Proteins"].ToString()));
					}
					if (!dr.IsNull("Fats")) {
						item.Fats = (StringUtils.StringToDecimal(dr["Fats"].ToString()));
					}
					if (!dr.IsNull("CarbonHydrates")) {
						item.CarbonHydrates = (StringUtils.StringToDecimal(dr["CarbonHydrates"].ToString()));
					}
					if (!dr.IsNull("Image")) {
						item.Image = (dr["Image"].ToString());
					}
					if (!dr.IsNull("Video")) {
						item.Video = (dr["Video"].ToString());
					}
					if (!dr.IsNull("ExtraDescription")) {
						item.ExtraDescription = (dr["ExtraDescription"].ToString());
					}
					if (!dr.IsNull("RequiresQuantity")) {
						item.RequiresQuantity = (Convert.ToBoolean(dr["RequiresQuantity"].ToString()));
					}
					if (!dr.IsNull("QuantityFromBalance")) {
						item.QuantityFromBalance = (Convert.ToBoolean(dr["QuantityFromBalance"].ToString()));
					}
					// A null BarcodeType is stored as 0 explicitly rather than left at the
					// property's default.
					if (!dr.IsNull("BarcodeType")) {
						item.BarcodeType = (Convert.ToInt32(dr["BarcodeType"].ToString()));
					}
					else {
						item.BarcodeType = 0;
					}
					// The flags from here on accept both "1" and "TRUE" in any case, so they read
					// integer and text storage alike. Null falls back to a per-column default:
					// false here, AskingPrice, NotMinConsumption and ShowComplements.
					// GroupOnOrders, LocalPrinting and GroupOnKitchen default to true.
					if (!dr.IsNull("ServiceTxAuto")) {
						if (dr["ServiceTxAuto"].ToString() == "1" || dr["ServiceTxAuto"].ToString().ToUpper() == "TRUE") {
							item.ServiceTxAuto = true;
						}
						else {
							item.ServiceTxAuto = false;
						}
					}
					else {
						item.ServiceTxAuto = false;
					}
					if (!dr.IsNull("GroupOnOrders")) {
						if (dr["GroupOnOrders"].ToString() == "1" || dr["GroupOnOrders"].ToString().ToUpper() == "TRUE") {
							item.GroupOnOrders = true;
						}
						else {
							item.GroupOnOrders = false;
						}
					}
					else {
						item.GroupOnOrders = true;
					}
					if (!dr.IsNull("LocalPrinting")) {
						if (dr["LocalPrinting"].ToString() == "1" || dr["LocalPrinting"].ToString().ToUpper() == "TRUE") {
							item.LocalPrinting = true;
						}
						else {
							item.LocalPrinting = false;
						}
					}
					else {
						item.LocalPrinting = true;
					}
					if (!dr.IsNull("GroupOnKitchen")) {
						if (dr["GroupOnKitchen"].ToString() == "1" || dr["GroupOnKitchen"].ToString().ToUpper() == "TRUE") {
							item.GroupOnKitchen = true;
						}
						else {
							item.GroupOnKitchen = false;
						}
					}
					else {
						item.GroupOnKitchen = true;
					}
					if (!dr.IsNull("AskingPrice")) {
						if (dr["AskingPrice"].ToString() == "1" || dr["AskingPrice"].ToString().ToUpper() == "TRUE") {
							item.AskingPrice = true;
						}
						else {
							item.AskingPrice = false;
						}
					}
					else {
						item.AskingPrice = false;
					}
					if (!dr.IsNull("NotMinConsumption")) {
						if (dr["NotMinConsumption"].ToString() == "1" || dr["NotMinConsumption"].ToString().ToUpper() == "TRUE") {
							item.NotMinConsumption = true;
						}
						else {
							item.NotMinConsumption = false;
						}
					}
					else {
						item.NotMinConsumption = false;
					}
					if (!dr.IsNull("PreparationTime")) {
						item.PreparationTime = (StringUtils.StringToDecimal(dr["PreparationTime"].ToString()));
					}
					if (!dr.IsNull("KerbWeight")) {
						item.KerbWeight = (StringUtils.StringToDecimal(dr["KerbWeight"].ToString()));
					}
					if (!dr.IsNull("ShowComplements")) {
						if (dr["ShowComplements"].ToString() == "1" || dr["ShowComplements"].ToString().ToUpper() == "TRUE") {
							item.ShowComplements = true;
						}
						else {
							item.ShowComplements = false;
						}
					}
					else {
						item.ShowComplements = false;
					}
					if (!dr.IsNull("Capacity")) {
						item.Capacity = (StringUtils.StringToDecimal(dr["Capacity"].ToString()));
					}
					if (!dr.IsNull("CapacityUnit")) {
						item.CapacityUnit = (Convert.ToInt32(dr["CapacityUnit"].ToString()));
					}
					// FollowItem has no null branch, so a null leaves whatever value ItemBE starts
					// with.
					if (!dr.IsNull("FollowItem")) {
						if (dr["FollowItem"].ToString() == "1" || dr["FollowItem"].ToString().ToUpper() == "TRUE") {
							item.FollowItem = true;
						}
						else {
							item.FollowItem = false;
						}
					}
					if (!dr.IsNull("SyncStamp")) {
						item.SyncStamp = Convert.ToDateTime(dr["SyncStamp"].ToString());
					}
					if (!dr.IsNull("NetPrice1")) {
						item.NetPrice1 = StringUtils.StringToDecimal(dr["NetPrice1"].ToString());
					}
					if (!dr.IsNull("NetPrice2")) {
						item.NetPrice2 = StringUtils.StringToDecimal(dr["NetPrice2"].ToString());
					}
					if (!dr.IsNull("NetPrice3")) {
						item.NetPrice3 = StringUtils.StringToDecimal(dr["NetPrice3"].ToString());
					}
					if (!dr.IsNull("NetPrice4")) {
						item.NetPrice4 = StringUtils.StringToDecimal(dr["NetPrice4"].ToString());
					}
					if (!dr.IsNull("NetPrice5")) {
						item.NetPrice5 = StringUtils.StringToDecimal(dr["NetPrice5"].ToString());
					}
					if (!dr.IsNull("PurchaseNetPrice")) {
						item.PurchaseNetPrice = StringUtils.StringToDecimal(dr["PurchaseNetPrice"].ToString());
					}
					// An empty string is skipped as well as null, because new Guid("") throws. Any
					// other text that is not a valid GUID still throws and fails the whole load.
					if (!dr.IsNull("PictureId") && !string.IsNullOrEmpty(dr["PictureId"].ToString())) {
						item.PictureId = new Guid(dr["PictureId"].ToString());
					}
					if (!dr.IsNull("ThumbId") && !string.IsNullOrEmpty(dr["ThumbId"].ToString())) {
						item.ThumbId = new Guid(dr["ThumbId"].ToString());
					}
					if (!dr.IsNull("Discontinued")) {
						item.Discontinued = (Convert.ToBoolean(dr["Discontinued"].ToString()));
					}
					if (!dr.IsNull("Commission")) {
						item.Commission = (StringUtils.StringToDecimal(dr["Commission"].ToString()));
					}
					if (!dr.IsNull("SchedulerResource") && !string.IsNullOrEmpty(dr["SchedulerResource"].ToString())) {
						item.SchedulerResource = new Guid(dr["SchedulerResource"].ToString());
					}
					if (!dr.IsNull("NcmCode")) {
						item.NcmCode = (Convert.ToInt32(dr["NcmCode"].ToString()));
					}
					if (!dr.IsNull("NcmRegion")) {
						item.NcmRegion = (Convert.ToInt32(dr["NcmRegion"].ToString()));
					}
					if (!dr.IsNull("MaxQuantityFractionated")) {
						item.MaxQuantityFractionated = (Convert.ToInt32(dr["MaxQuantityFractionated"].ToString()));
					}
					if (!dr.IsNull("StockType")) {
						item.StockType = (Convert.ToInt32(dr["StockType"].ToString()));
					}
					if (!dr.IsNull("MinimumStockWarning")) {
						item.MinimumStockWarning = (Convert.ToInt32(dr["MinimumStockWarning"].ToString()));
					}
					if (!dr.IsNull("NegativeStockPermission")) {
						item.NegativeStockPermission = (Convert.ToInt32(dr["NegativeStockPermission"].ToString()));
					}
					if (!dr.IsNull("WarningMessage")) {
						item.WarningMessage = (dr["WarningMessage"].ToString());
					}
					if (!dr.IsNull("CreationDate")) {
						item.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
					}
					if (!dr.IsNull("MarginRef1")) {
						item.MarginRef1 = StringUtils.StringToDecimal(dr["MarginRef1"].ToString());
					}
					if (!dr.IsNull("MarginRef2")) {
						item.MarginRef2 = StringUtils.StringToDecimal(dr["MarginRef2"].ToString());
					}
					if (!dr.IsNull("MarginRef3")) {
						item.MarginRef3 = StringUtils.StringToDecimal(dr["MarginRef3"].ToString());
					}
					if (!dr.IsNull("MarginRef4")) {
						item.MarginRef4 = StringUtils.StringToDecimal(dr["MarginRef4"].ToString());
					}
					if (!dr.IsNull("MarginRef5")) {
						item.MarginRef5 = StringUtils.StringToDecimal(dr["MarginRef5"].ToString());
					}
					if (!dr.IsNull("IcmsCode")) {
						item.IcmsCode = Convert.ToInt32(dr["IcmsCode"].ToString());
					}
					if (!dr.IsNull("IcmsTax")) {
						item.IcmsTax = StringUtils.StringToDecimal(dr["IcmsTax"].ToString());
					}
					if (!dr.IsNull("PisInCode")) {
						item.PisInCode = Convert.ToInt32(dr["PisInCode"].ToString());
					}
					if (!dr.IsNull("PisInTax")) {
						item.PisInTax = StringUtils.StringToDecimal(dr["PisInTax"].ToString());
					}
					if (!dr.IsNull("PisOutCode")) {
						item.PisOutCode = Convert.ToInt32(dr["PisOutCode"].ToString());
					}
					if (!dr.IsNull("PisOutTax")) {
						item.PisOutTax = StringUtils.StringToDecimal(dr["PisOutTax"].ToString());
					}
					if (!dr.IsNull("CofinsInCode")) {
						item.CofinsInCode = Convert.ToInt32(dr["CofinsInCode"].ToString());
					}
					if (!dr.IsNull("CofinsInTax")) {
						item.CofinsInTax = StringUtils.StringToDecimal(dr["CofinsInTax"].ToString());
					}
					if (!dr.IsNull("CofinsOutCode")) {
						item.CofinsOutCode = Convert.ToInt32(dr["CofinsOutCode"].ToString());
					}
					if (!dr.IsNull("CofinsOutTax")) {
						item.CofinsOutTax = StringUtils.StringToDecimal(dr["CofinsOutTax"].ToString());
					}
					if (!dr.IsNull("IpiCode")) {
						item.IpiCode = Convert.ToInt32(dr["IpiCode"].ToString());
					}
					if (!dr.IsNull("IpiTax")) {
						item.IpiTax = StringUtils.StringToDecimal(dr["IpiTax"].ToString());
					}
					if (!dr.IsNull("Cfop")) {
						item.Cfop = Convert.ToInt32(dr["Cfop"].ToString());
					}


					// These visibility columns are read with no null check. Convert.ToInt32 of a
					// null's empty string throws, so every row needs a value in each of them.
					item.VisibleOnFamiX = Convert.ToInt32(dr["VisibleOnFamiX"].ToString());
					item.VisibleOnAutoPLU = Convert.ToInt32(dr["VisibleOnAutoPLU"].ToString());
					item.VisibleOnDelivery = Convert.ToInt32(dr["VisibleOnDelivery"].ToString());
					// This one is read through DbUtil.GetBoolean rather than as an int like its
					// siblings.
					item.VisibleOnFamiN = DbUtil.GetBoolean(dr["VisibleOnFamiN"]);
					if (!dr.IsNull("VisibleOnMobile")) {
						item.VisibleOnMobile = Convert.ToInt32(dr["VisibleOnMobile"].ToString());
					}


					res.Add(item);
				}
				return res;
			}
			catch (Exception ex) {
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Looks up one row of ItemsBarcodes whose barcode matches the given one. It returns an
		/// ItemBE holding only the key, barcode, type, description and the pack quantity and price,
		/// or null when nothing matches.
		/// </summary>
		public ItemBE GetAlternativeBarcodes(string barcode) {
			// A blank or whitespace-only barcode returns null before any query runs. A null
			// barcode throws here.
			if (barcode.Trim() == "") {
				return null;
			}
			// The second condition compares the first characters after padding with spaces, so a
			// row can match on a shared prefix and not only on equality. LIKE also treats % and _
			// in the barcode as wildcards. GetDataRow is expected to return a single row even when
			// several match.
			string xSql =
						"select " +
						"    ItemsBarcodes.ItemKeyId, " +
						"    ItemsBarcodes.Barcode, " +
						"    ItemsBarcodes.BarcodeType, " +
						"    ItemsBarcodes.Description, " +
						"    ItemsBarcodes.Quantity, " +
						"    ItemsBarcodes.RetailPrice " +
						"    from ItemsBarcodes " +
						"    Where " +
						"		(ItemsBarcodes.Barcode like '<<BARCODE>>') or " +
						"        (substr((ItemsBarcodes.Barcode + '       '),0,7) like " +
						"             substr(('<<BARCODE>>' + '       '),0,7)); ";

			// Single quotes are doubled so the barcode stays inside its SQL string literal. No
			// other characters are escaped.
			xSql = xSql.Replace("<<BARCODE>>", barcode.Replace("'", "''"));

			DataRow dr = Db.CurrentDatabase.GetDataRow(xSql);

			if (dr != null) {
				ItemBE item = new ItemBE();

				item.KeyId = (dr["ItemKeyId"].ToString());
				item.Barcode = dr["Barcode"].ToString();
				// BarcodeType and Quantity are read without null checks, unlike in GetAllItems.
				item.BarcodeType = Convert.ToInt32(dr["BarcodeType"].ToString());
				item.Description = dr["Description"].ToString();
				item.PackQuantityHolder = StringUtils.StringToDecimal(dr["Quantity"].ToString());
				item.PackPriceHolder = StringUtils.StringToDecimal(dr["RetailPrice"].ToString());

				return item;
			}
			else {
				return null;
			}
		}

		///<summary>
		///Obtém os dados necessários às estatísticas com informação exclusiva de entregas,
		///por entregador e por entrega, no intervalo de datas indicado.
        ///</summary>
		public System.Data.DataSet GetDataSetReportInfo(RalnoRa.Utils.ReportType reptype, DateTime InicialDate, DateTime FinalDate, System.Data.IDbDataParameter[] parameters)
        {
			string SQLCommand = "";

			string ExtraSQLCommand = "";

			// The end instant is used as given; a final time of 00:00:00 excludes the whole last
			// day except midnight.
			DateTime OFDate = FinalDate;

			// Dates are formatted as yyyy-MM-dd and times as HH:mm:ss so that SQLite DATE() and
			// TIME() can parse them.
			string OIDateDate = InicialDate.ToString("yyyy-MM-dd");
			string OFDateDate = OFDate.ToString("yyyy-MM-dd");

			string OIDateTime = InicialDate.ToString("HH:mm:ss");
			string OFDateTime = OFDate.ToString("HH:mm:ss");

			switch (reptype)
			{
				#region REPORTTYPES
				case RalnoRa.Utils.ReportType.DeliveryByDeliveryMan:

						// The date and the time of day are compared separately, so a row counts
						// only if its date is in range and its time of day is also within the two
						// times; a range from 22:00 one day to 02:00 the next matches nothing.
						SQLCommand = @" SELECT 	
										DL.DeliveryEmployeeId AS DeliveryEmployeeId, 
										US.Name as DeliveryEmployeeName, 
										SUM(bodys.Total) AS Total, 
										SUM(bodys.TotalDiscounts) AS Descount, 
										SUM(CASE WHEN bodys.ItemGroupId = @p_GroupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax, 
										SUM(bodys.ServiceTaxValue) AS ServiceTax 
										FROM Delivery as DL 
										 LEFT JOIN DocumentsBodys as bodys
												ON bodys.Number = DL.DocumentNumber 
										 		AND bodys.SerieId = DL.SerieId 
										 		AND bodys.DocumentTypeId = DL.DocumentTypeId
										 LEFT JOIN Users as US
												ON DL.DeliveryEmployeeId = US.Id
										WHERE DATE( DL.CreationDate ) >= DATE(@p_InitialDate) AND TIME( DL.CreationDate ) >= TIME(@p_InitialTime) 
       									AND 
       									DATE( DL.CreationDate ) <= DATE(@p_FinalDate) AND TIME( DL.CreationDate ) <= TIME(@p_FinalTime) 
										GROUP BY DL.DeliveryEmployeeId; ";

						// Second result table, one row per delivery, keyed by MotoBoyId so it can
						// be related to the per-employee rows of the first table.
						SQLCommand += @"
						SELECT 
						del.DeliveryEmployeeId AS MotoBoyId,
						del.Id AS DeliveryId,
						SUM(bodys.Total) AS Total,
						SUM(bodys.TotalDiscounts) AS Descount,
						SUM(CASE WHEN bodys.ItemGroupId = @p_GroupTaxId THEN bodys.Total ELSE 0 END) AS DeliveryTax,
						SUM(bodys.ServiceTaxValue) AS ServiceTax
						FROM     documentsbodys AS bodys
							LEFT JOIN Delivery AS del
								 ON bodys.Number = del.DocumentNumber 
								AND bodys.SerieId = del.SerieId 
								AND bodys.DocumentTypeId = del.DocumentTypeId
						WHERE del.Id IS NOT NULL
       						AND 
       						DATE( del.CreationDate ) >= DATE(@p_InitialDate) AND TIME( del.CreationDate ) >= TIME(@p_InitialTime) 
       						AND 
       						DATE( del.CreationDate ) <= DATE(@p_FinalDate) AND TIME( del.CreationDate ) <= TIME(@p_FinalTime) 
						GROUP BY del.Id; ";

				break;
				#endregion

				// Only the delivery report has a query here; any other report type throws.
				default:
					throw new Exception("ReportInfo: Query Mising in MySQL \nType: " + reptype);
			}

			var queryParameters = new List<System.Data.IDbDataParameter>();
			if (parameters != null)
			{
				queryParameters.AddRange(parameters);
			}
			// The caller's parameters come first and must supply @p_GroupTaxId, which both queries
			// use to single out the delivery fee group.
			queryParameters.Add(new MySqlParameter("@p_InitialDate", OIDateDate));
			queryParameters.Add(new MySqlParameter("@p_InitialTime", OIDateTime));
			queryParameters.Add(new MySqlParameter("@p_FinalDate", OFDateDate));
			queryParameters.Add(new MySqlParameter("@p_FinalTime", OFDateTime));

			try
			{
				//Execute Extra Query
				if (!string.IsNullOrEmpty(ExtraSQLCommand.Trim()))
				{
					if (parameters != null)
					{
						ExecuteCommand(ExtraSQLCommand, parameters);
					}
					else
					{
						ExecuteCommand(ExtraSQLCommand);
					}
				}
				return GetDataSet(SQLCommand, queryParameters.ToArray());
			}
			catch (Exception ex)
			{
				Log.Write(ex);
				// Rethrowing with "throw ex" resets the stack trace to this method.
				throw ex;
			}
        }

		/// <summary>
		/// Gets all document relations beetween two dates filtering by document creation date
		/// </summary>
		public List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate) {
			var ret = new List<DocumentsRelationsBE>();
			// DHAM unions the normal, manual and cancelled header tables, so a relation can be
			// dated from whichever of them holds its document. The join uses the relation's own
			// Number, SerieId and DocumentTypeId, so RelatedCreationDate is the creation date of
			// that document despite its alias. A relation without a matching header has a null
			// creationdate and is removed by the WHERE clause.
			var commandText = @"
									SELECT
									    DocumentsRelations.Id as Id,
									    DocumentsRelations.DocumentTypeId as DocumentTypeId,
									    DocumentsRelations.SerieId as SerieId,
									    DocumentsRelations.Number as Number,
									    RelatedDocumentTypeId,
									    RelatedSerieId,
									    RelatedNumber,
									    KeyId as RelatedKeyId,
									    DHAM.CreationDate as RelatedCreationDate
									FROM
									    DocumentsRelations
									        left join
									    XconfigDocumentsTypes ON XconfigDocumentsTypes.Id = DocumentsRelations.RelatedDocumentTypeId
									        left join
									    (select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocumentsHeaders union all select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocHeadersManual union all select
									        Number, SerieId, DocumentTypeId, Creationdate
									    from
									        DocHeadersCanceled) as DHAM ON DHAM.Number = DocumentsRelations.Number
									        and DHAM.SerieId = DocumentsRelations.SerieId
									        and DHAM.DocumentTypeId = DocumentsRelations.DocumentTypeId
									WHERE
									    date(creationdate) >= date('<<INITIALDATE>>')
										and date(creationdate) <= date('<<FINALDATE>>');
								";

			// Both bounds are written as yyyy-MM-dd and compared through date(), so the time of
			// day is ignored and both ends are inclusive. A finalDate late in a day covers that
			// whole day, and it covers no more than that day.
			commandText = commandText.Replace("<<INITIALDATE>>", initialDate.ToString("yyyy-MM-dd"));
			commandText = commandText.Replace("<<FINALDATE>>", finalDate.ToString("yyyy-MM-dd"));

			try
			{
				var dt = GetDataTable(commandText);

				        
				for (int i = 0; i < dt.Rows.Count; i++) {
					var dr = dt.Rows[i];
					var dre = new DocumentsRelationsBE();
					// Id is read without a null check because each row comes from a
					// DocumentsRelations row selected by its Id column.
					dre.Id = Convert.ToInt32(dr["Id"].ToString());
					if (!dr.IsNull("DocumentTypeId")) {
						dre.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString());
					}
					if (!dr.IsNull("SerieId")) {
						dre.SerieId = Convert.ToInt32(dr["SerieId"].ToString());
					}
					if (!dr.IsNull("Number")) {
						dre.Number = Convert.ToInt32(dr["Number"].ToString());
					}
					if (!dr.IsNull("RelatedDocumentTypeId")) {
						dre.RelatedDocumentTypeId = Convert.ToInt32(dr["RelatedDocumentTypeId"].ToString());
					}
					if (!dr.IsNull("RelatedSerieId")) {
						dre.RelatedSerieId = Convert.ToInt32(dr["RelatedSerieId"].ToString());
					}
					if (!dr.IsNull("RelatedNumber")) {
						dre.RelatedNumber = Convert.ToInt32(dr["RelatedNumber"].ToString());
					}
					if (!dr.IsNull("RelatedKeyId")) {
						dre.RelatedKeyId = dr["RelatedKeyId"].ToString();
					}
					if (!dr.IsNull("RelatedCreationDate")) {
						// The value is converted to text and parsed back, so it has to be in a
						// form Convert.ToDateTime accepts under the current culture.
						dre.RelatedCreationDate = Convert.ToDateTime(dr["RelatedCreationDate"].ToString());
					}
					ret.Add(dre);
				}
				
				return ret;
			}
			catch (Exception ex) {
				Log.Write(ex);
                throw ex;
			}
		}

		/// <summary>
		/// Builds a checklist with one row per item. Quantity is the net stock movement up to the
		/// end of endDate. Count starts at 0 for the user to fill in. It returns null on error.
		/// </summary>
		public DataTable GetInventoryCheckList(DateTime endDate, int WarehouseId) {

			try {
				string sql = @"
					select
						groupid,
						productcategory,
						itemkeyid,
						description,
						barcode,
						unitofmeasure,
						purchasenetprice,
						sum(quantity) as quantity,
						0 as Count,
						discontinued,
						datetime('" + endDate.ToString("yyyy-MM-dd") + @" 23:59:59') as CheckDate
						from (
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									case when od.StockFlow = 2 then
										-1 * od.Quantity
									else
										od.Quantity
									end as Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from itemstockorders od
									left join items on
										od.itemkeyid = items.keyid
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
										od.TaxPointDate <= datetime('" + endDate.ToString("yyyy-MM-dd") + @" 23:59:59') ";

				// A non-zero WarehouseId narrows the movements to the warehouse passed in.
				if (WarehouseId != 0) {
					sql += " and warehouseid = " + WarehouseId.ToString();
				}

				// Stock items are limited to these ItemType values. Keys 9000 to 9099 are kept out
				// of both halves, and that band also holds the generic keys suggested above.
				sql += @" and items.ItemType in (0,1,2,11) and
										not (cast(items.KeyId as INTEGER) >= 9000 and cast(items.keyid as INTEGER) <= 9099)
							union all
								select
									items.GroupId as GroupId,
									items.StockType as ProductCategory,
									items.KeyId as ItemKeyId,
									items.Description as Description,
									items.Barcode as Barcode,
									units.ShortName as UnitOfMeasure,
									items.PurchaseNetPrice as PurchaseNetPrice,
									0 Quantity,
									ifnull(items.discontinued,0) as Discontinued
									from items 
									left join xconfigitemsunits units on
										items.unitofsale = units.id
									where
										items.ItemType in (0,1,2,11) and
										items.StockControl = 1 and
										not (cast(items.KeyId as INTEGER) >= 9000 and cast(items.keyid as INTEGER) <= 9099)
							)tabx	
						group by
							itemkeyid
						order by
							groupid,
							ifnull(cast(ItemKeyId AS signed), 9999999999),itemKeyId;";

				DataTable res = Db.CurrentDatabase.GetDataTable(sql);

				return res;
			}
			catch (Exception ex) {
				Log.Write(ex);
				return null;
			}
		}

		/// <summary>
		/// Suggests the next numeric KeyId for a generic item. It returns one more than the highest
		/// integer KeyId at or above 9050. Example: with keys 9050 and 9057 present it returns
		/// "9058". It returns "" on no row or on error.
		/// </summary>
		public string GetNewSugestedKeyIdGenericItem() {
			DataRow dr;
			string xSql =
				"select " +
				"    max(ifnull(cast(KeyId as integer),0)) + 1 as newKeyId " +
				"    from Items " +
				"    where " +
				"        ifnull(cast(KeyId as integer),0) >= 9050;";

			try {
				dr = Db.CurrentDatabase.GetDataRow(xSql);

				if (dr != null) {
					return dr[0].ToString();
				}
				else {
					return "";
				}
			}
			catch (Exception ex) {
				Log.Write(ex);
				return "";
			}
		}

        public int InsertOrUpdateSalesSat(SalesSatBE entity)
        {
            string strSql;
            MySqlParameter[] parameters;
            int result;

            try
            {

                //Verifica se tem no banco
                string strSql2 = "SELECT " +
                                     "Id " +
                                 "FROM SalesSat " +
                                 "WHERE AccessKey = '" + (entity.AccessKey ?? "").Replace("'", "''") + "';";

                DataRow drSalesSat = Db.CurrentDatabase.GetDataRow(strSql2);

                if (drSalesSat == null)
                {
                    parameters = new MySqlParameter[7];

                    strSql = "Insert into SalesSat(" +
                        "    AccessKey, " +
                        "    SaleDate, " +
                        "    Canceled, " +
                        "    CancellationData, " +
                        "    Total, " +
                        "    HeaderGuid, " +
                        "    CpfCnpj)" +
                        "values( " +
                        "    @p_AccessKey, " +
                        "    @p_SaleDate, " +
                        "    @p_Canceled, " +
                        "    @p_CancellationData, " +
                        "    @p_Total, " +
                        "    @p_HeaderGuid, " +
                        "    @p_CpfCnpj " +
                        ");";


                    parameters[0] = new MySqlParameter("@p_AccessKey", null) { DbType = System.Data.DbType.String };
                    parameters[0].Value = entity.AccessKey;

                    parameters[1] = new MySqlParameter("@p_SaleDate", null) { DbType = System.Data.DbType.DateTime };
                    parameters[1].Value = entity.SaleDate;

                    parameters[2] = new MySqlParameter("@p_Canceled", null) { DbType = System.Data.DbType.Boolean };
                    parameters[2].Value = entity.Canceled;

                    parameters[3] = new MySqlParameter("@p_CancellationData", null) { DbType = System.Data.DbType.String };
                    parameters[3].Value = entity.CancellationData;

                    parameters[4] = new MySqlParameter("@p_Total", null) { DbType = System.Data.DbType.Decimal };
                    parameters[4].Value = entity.Total;

                    parameters[5] = new MySqlParameter("@p_HeaderGuid", null) { DbType = System.Data.DbType.String };
                    parameters[5].Value = entity.HeaderGuid;

                    parameters[6] = new MySqlParameter("@p_CpfCnpj", null) { DbType = System.Data.DbType.String };
                    parameters[6].Value = entity.CpfCnpj;

                }
                else
                {
                    parameters = new MySqlParameter[3];

                    strSql = "Update SalesSat set " +
                        "   Canceled = @p_Canceled, " +
                        "   CancellationData = @p_CancellationData " +

                        "where AccessKey = @p_AccessKey; ";


                    parameters[0] = new MySqlParameter("@p_Canceled", null) { DbType = System.Data.DbType.Boolean };
                    parameters[0].Value = entity.Canceled;

                    parameters[1] = new MySqlParameter("@p_CancellationData", null) { DbType = System.Data.DbType.String };
                    parameters[1].Value = entity.CancellationData;

                    parameters[2] = new MySqlParameter("@p_AccessKey", null) { DbType = System.Data.DbType.String };
                    parameters[2].Value = entity.AccessKey;

                }
                result = ExecuteCommand(strSql, parameters);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

		/// <summary>
		/// Records that the item includes a component with the given quantity and description; the
		/// stamp comes from the entity, not the clock, unlike the extra-field writes.
		/// </summary>
		public int ItemCompositionInsert(ItemCompositionBE itemComposition)
		{
			MySqlParameter[] parameters = new MySqlParameter[5];
			string cmd = "Insert into ItemsComposition("
				+ "   ItemKeyId, "
				+ "	CompositionKeyId, "
				+ "	Description, "
				+ "	Quantity, "
				+ "	SyncStamp)"
				+ "values("
				+ "   @p_itemKeyId, "
				+ "	@p_compositionKeyId, "
				+ "	@p_description, "
				+ "	@p_quantity, "
				+ "	@p_syncStamp);";

			int retValue;
			try
			{				
				parameters[0] = new MySqlParameter("@p_itemKeyId", null) { DbType = System.Data.DbType.String };
				parameters[0].Value = itemComposition.ItemKeyId;
				// Keys are sized 25 here against 255 in ItemsExtraFields.
				parameters[0].Size = 25;
				parameters[1] = new MySqlParameter("@p_compositionKeyId", null) { DbType = System.Data.DbType.String };
				parameters[1].Value = itemComposition.CompositionKeyId;
				parameters[1].Size = 25;
				parameters[2] = new MySqlParameter("@p_description", null) { DbType = System.Data.DbType.String };
				parameters[2].Value = itemComposition.Description;
				parameters[2].Size = 255;
				// Quantity goes as decimal so fractional amounts of a component keep their digits.
				parameters[3] = new MySqlParameter("@p_quantity", null) { DbType = System.Data.DbType.Decimal };
				parameters[3].Value = itemComposition.Quantity;
				parameters[4] = new MySqlParameter("@p_syncStamp", null) { DbType = System.Data.DbType.DateTime };
				parameters[4].Value = itemComposition.SyncStamp;
				retValue = this.ExecuteCommand(cmd, parameters);
			}
			catch(Exception error)
			{
				Log.Write(error);
				throw error;
			} 
			return retValue;			
		}

        public List<SalesSatBE> SelectListSalesSat(string strWhere)
        {
            string strSql = "SELECT " +
                                    "  Id, " +
                                    "  AccessKey, " +
                                    "  SaleDate, " +
                                    "  Canceled, " +
                                    "  CancellationData, " +
                                    "  Total, " +
                                    "  HeaderGuid, " +
                                    "  CpfCnpj " +
                            "FROM SalesSat " +
                            strWhere + " ORDER BY Id;";

            try
            {
                DataTable dtSales = Db.CurrentDatabase.GetDataTable(strSql);

                if (dtSales != null)
                {
                    List<SalesSatBE> lstEntity = new List<SalesSatBE>();

                    for (int i = 0; i < dtSales.Rows.Count; i++)
                    {
                        DataRow row = dtSales.Rows[i];

                        if (row != null)
                        {
                            SalesSatBE entity = new SalesSatBE();

                            if (!row.IsNull("Id")) entity.Id = Convert.ToInt32(row["Id"].ToString());
                            if (!row.IsNull("AccessKey")) entity.AccessKey = row["AccessKey"].ToString();
                            if (!row.IsNull("SaleDate")) entity.SaleDate = Convert.ToDateTime(row["SaleDate"].ToString());
                            if (!row.IsNull("Canceled")) entity.Canceled = Convert.ToBoolean(row["Canceled"].ToString());
                            if (!row.IsNull("CancellationData")) entity.CancellationData = row["CancellationData"].ToString();
                            if (!row.IsNull("Total")) entity.Total = Convert.ToDecimal(row["Total"].ToString());
                            if (!row.IsNull("HeaderGuid")) entity.HeaderGuid = row["HeaderGuid"].ToString();
                            if (!row.IsNull("CpfCnpj")) entity.CpfCnpj = row["CpfCnpj"].ToString();

                            lstEntity.Add(entity);
                        }
                    }
                    return lstEntity;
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
		/// Sets the document's holding tax rate on its ItemType 5 lines only, and derives
		/// TotalHoldingTaxes as a percentage of TotalIncome. Example: a rate of 15 on a TotalIncome
		/// of 200 gives 30.
		/// </summary>
		public void UpdateHoldingTaxes(DocumentHeaderBE document, string tableName)
		{
			string query = @"update <<TABLENAME>> 
 set 
	HoldingTaxValue = @p_taxValue, 
	TotalHoldingTaxes =  TotalIncome * (((@p_taxValue) + 0.000000) / 100.000000)
 where 
	Number = @p_number and 
	SerieId = @p_serieId and 
	DocumentTypeId = @p_documentTypeId and 
	ItemType = 5; ";
			
			query = query.Replace("<<TABLENAME>>", tableName);
			MySqlParameter[] paramters = new MySqlParameter[4];
			paramters[0] = new MySqlParameter("@p_taxValue", document.HoldingTaxValue);
			paramters[1] = new MySqlParameter("@p_number", document.Number);
			paramters[2] = new MySqlParameter("@p_serieId", document.SerieId);
			paramters[3] = new MySqlParameter("@p_documentTypeId", document.DocumentTypeId);
			
			try
			{
				// Logged exceptions are rethrown to the caller.
				ExecuteCommand(query, paramters);
			}catch(Exception ex)
			{
				Log.Write(ex);
				throw ex;
			}
		}

        /// <summary>
        /// Deletes a country only when no region refers to it; otherwise throws "Country in use.".
        /// </summary>
        public int XConfigCountryDelete(XConfigCountryBE country)
        {
            MySqlParameter[] parmsCheck = new MySqlParameter[1];

            parmsCheck[0] = new MySqlParameter("@p_Id", country.Id);
            // Regions point to countries through CountryId, and a country still used by any region
            // must not be deleted; the check runs before the delete and outside the try, so this
            // exception is not logged.
            DataTable dt = this.GetDataTable("select 1 from XConfigRegions where CountryId = @p_Id",parmsCheck);
            // A null table is treated as "not in use", so the delete goes ahead.
            if (dt != null && dt.Rows.Count>0)
                throw new Exception("Country in use.");

            int ret;
            MySqlParameter[] parms = new MySqlParameter[1];

            string sql = @"delete from xconfigcountries
          Where Id = @p_Id;";

            try
            {
                parms[0] = new MySqlParameter("@p_Id", country.Id);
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
        /// The country Id is given by the caller and inserted explicitly.
        /// </summary>
        public int XConfigCountryInsert(XConfigCountryBE country)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[4];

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
                parms[0] = new MySqlParameter("@p_Id", country.Id);
                parms[1] = new MySqlParameter("@p_KeyId", country.KeyId);
                parms[2] = new MySqlParameter("@p_ShortDescription", country.ShortDescription);
                parms[3] = new MySqlParameter("@p_Description", country.Description);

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
        /// Returns null when no country has this Id; NULL text columns become empty strings.
        /// </summary>
        public XConfigCountryBE XConfigCountrySelect(int id)
        {
            MySqlParameter[] parms = new MySqlParameter[1];
            DataRow mRow;
            XConfigCountryBE country;
            string sql = @"select 
KeyId, ShortDescription, Description
          from xconfigcountries
          Where Id = @p_Id          ";

            try
            {
                parms[0] = new MySqlParameter("@p_Id", id);
                mRow = this.GetDataRow(sql, parms);
                if (mRow != null)
                {
                    country = new XConfigCountryBE();
                    // The Id is not selected from the row; it is copied from the argument that
                    // found the row.
                    country.Id = id;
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

        public int XConfigCountryUpdate(XConfigCountryBE country)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[4];

            string sql = @"update xconfigcountries
          set
KeyId = @p_KeyId, ShortDescription = @p_ShortDescription, Description = @p_Description
          Where Id = @p_Id;";

            try
            {
                parms[0] = new MySqlParameter("@p_Id", country.Id);
                parms[1] = new MySqlParameter("@p_KeyId", country.KeyId);
                parms[2] = new MySqlParameter("@p_ShortDescription", country.ShortDescription);
                parms[3] = new MySqlParameter("@p_Description", country.Description);

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

		public XConfigExtraPrintersBE XConfigExtraPrintersSelect(int xConfigExtraPrinterId)
		{ 
			var sqLiteParamet = new MySqlParameter[1];
			var xConfigExtraPrinter = new XConfigExtraPrintersBE();
			
			var sqlStringCommand = "Select " +
                    "ConfigId, TerminalId, Driver, Port, FunctionName,ifnull(Report,'') as Report " +
                    "From XConfigExtraPrinters " +
				"Where " + 
					"Id = @p_id;";
            
			try 
			{ 
				sqLiteParamet[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
				sqLiteParamet[0].Value = xConfigExtraPrinterId; 
				 
				var datarow = GetDataRow(sqlStringCommand, sqLiteParamet);
				if (datarow != null)
				{
					xConfigExtraPrinter = new XConfigExtraPrintersBE();

					// The query does not select Id, so the Id is copied from the argument.
					xConfigExtraPrinter.Id = xConfigExtraPrinterId;
					if (!datarow.IsNull("ConfigId")) 
					{
						xConfigExtraPrinter.ConfigId = Convert.ToInt32(datarow["ConfigId"].ToString());
					}
					if (!datarow.IsNull("TerminalId")) 
					{
						xConfigExtraPrinter.TerminalId = Convert.ToInt32(datarow["TerminalId"].ToString());
					}
					if (!datarow.IsNull("Driver")) 
					{
						xConfigExtraPrinter.Driver = datarow["Driver"].ToString();
					}
					if (!datarow.IsNull("Port")) 
					{
						xConfigExtraPrinter.Port = datarow["Port"].ToString();
					}
					if (!datarow.IsNull("FunctionName")) 
					{
						xConfigExtraPrinter.FunctionName = datarow["FunctionName"].ToString();
					}
					if (!datarow.IsNull("Report")) 
					{
						xConfigExtraPrinter.Report = datarow["Report"].ToString();
					}
					
					return xConfigExtraPrinter;
				}
				else
				{
					// A missing Id gives null.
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
        /// Removes the offer row chosen by Id alone. The other fields of the entity passed in play
        /// no part.
        /// </summary>
        public int XConfigOfferSystemDelete(XConfigOfferSystemBE xConfigOfferSystem)
        {
            string strSQL;

            int result;
            try
            {
                strSQL = "DELETE FROM XConfigOfferSystem WHERE Id = " + xConfigOfferSystem.Id + ";";

                result = this.ExecuteCommand(strSQL);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Writes one offer rule with an explicit Id taken from the entity. All seventeen columns
        /// are bound by parameter name, so their order in the array does not have to match the
        /// column list.
        /// </summary>
        public int XConfigOfferSystemInsert(XConfigOfferSystemBE xConfigOfferSystem)
        {
            // There are seventeen slots, one per column. Each slot below must be filled, because
            // an unfilled entry would be null in the array handed to ExecuteCommand.
            MySqlParameter[] sqliteParams = new MySqlParameter[17];

            string strSQL = @"Insert into XConfigOfferSystem(
                                        Id, 
                                        Description, 
                                        Type, 
                                        Number, 
                                        GroupId, 
                                        ItemKeyId, 
                                        SerieId, 
                                        MinCard, 
                                        MaxCard, 
                                        Value, 
                                        ExcludedBars, 
                                        ExcludedGroups, 
                                        ExcludedItems, 
                                        MaxQuantity, 
                                        Plafond, 
                                        Active, 
                                        ExcessPlafond 
)
values(
                                        @p_id, 
                                        @p_description, 
                                        @p_type, 
                                        @p_numebr, 
                                        @p_groupId, 
                                        @p_itemKeyId, 
                                        @p_serieId, 
                                        @p_minCard, 
                                        @p_mAxCard, 
                                        @p_value, 
                                        @p_excludedBars, 
                                        @p_excludedGroups, 
                                        @p_excludedItems, 
                                        @p_maxQuantity, 
                                        @p_plafond, 
                                        @p_active, 
                                        @p_excessPlafond 
);";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = xConfigOfferSystem.Id;
                sqliteParams[1] = new MySqlParameter("@p_description", null) { DbType = System.Data.DbType.String };
                sqliteParams[1].Value = xConfigOfferSystem.Description;
                // String parameters carry a Size, while the Int32 and Boolean ones carry none.
                // Description and Type use 255, and the id and exclusion lists use 512.
                sqliteParams[1].Size = 255;
                sqliteParams[2] = new MySqlParameter("@p_type", null) { DbType = System.Data.DbType.String };
                // Type is bound as a String. XConfigOfferSystemSelect parses this text back into
                // OfferType by name, so the stored text must match an enum member for it to come
                // back unchanged.
                sqliteParams[2].Value = xConfigOfferSystem.Type;
                sqliteParams[2].Size = 255;
                sqliteParams[3] = new MySqlParameter("@p_numebr", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[3].Value = xConfigOfferSystem.Number;
                sqliteParams[4] = new MySqlParameter("@p_groupId", null) { DbType = System.Data.DbType.String };
                sqliteParams[4].Value = xConfigOfferSystem.GroupId;
                sqliteParams[4].Size = 512;
                sqliteParams[5] = new MySqlParameter("@p_itemKeyId", null) { DbType = System.Data.DbType.String };
                sqliteParams[5].Value = xConfigOfferSystem.ItemKeyId;
                sqliteParams[5].Size = 512;
                sqliteParams[6] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.String };
                sqliteParams[6].Value = xConfigOfferSystem.SerieId;
                sqliteParams[6].Size = 512;
                sqliteParams[7] = new MySqlParameter("@p_minCard", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[7].Value = xConfigOfferSystem.MinCard;
                sqliteParams[8] = new MySqlParameter("@p_mAxCard", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[8].Value = xConfigOfferSystem.MaxCard;
                sqliteParams[9] = new MySqlParameter("@p_value", null) { DbType = System.Data.DbType.Decimal };
                // The Value column holds the entity's MaxItemValue. XConfigOfferSystemSelect reads
                // Value back into MaxItemValue, so renaming either side breaks the round trip.
                sqliteParams[9].Value = xConfigOfferSystem.MaxItemValue;
                sqliteParams[9].Size = 16;
                sqliteParams[10] = new MySqlParameter("@p_excludedBars", null) { DbType = System.Data.DbType.String };
                sqliteParams[10].Value = xConfigOfferSystem.ExcludedBars;
                sqliteParams[10].Size = 512;
                sqliteParams[11] = new MySqlParameter("@p_excludedGroups", null) { DbType = System.Data.DbType.String };
                sqliteParams[11].Value = xConfigOfferSystem.ExcludedGroups;
                sqliteParams[11].Size = 512;
                sqliteParams[12] = new MySqlParameter("@p_excludedItems", null) { DbType = System.Data.DbType.String };
                sqliteParams[12].Value = xConfigOfferSystem.ExcludedItems;
                sqliteParams[12].Size = 512;
                sqliteParams[13] = new MySqlParameter("@p_maxQuantity", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[13].Value = xConfigOfferSystem.MaxQuantity;
                sqliteParams[14] = new MySqlParameter("@p_plafond", null) { DbType = System.Data.DbType.Decimal };
                sqliteParams[14].Value = xConfigOfferSystem.Plafond;
                // Active and ExcessPlafond are bound as Boolean. On the read side only the text
                // "1" counts as true, so the stored form of true must read back as "1".
                sqliteParams[15] = new MySqlParameter("@p_active", null) { DbType = System.Data.DbType.Boolean };
                sqliteParams[15].Value = xConfigOfferSystem.Active;
                sqliteParams[16] = new MySqlParameter("@p_excessPlafond", null) { DbType = System.Data.DbType.Boolean };
                sqliteParams[16].Value = xConfigOfferSystem.ExcessPlafond;

                // Exceptions are logged here and then thrown again, so callers still see every
                // failure. The same pattern repeats in every method of this class.
                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Returns null when no row has this Id. When a row is found, a new entity is filled from
        /// it, and a null column leaves that property at its default.
        /// </summary>
        public XConfigOfferSystemBE XConfigOfferSystemSelect(int Id)
        {
            // This instance is never returned. A fresh one is made once a row is found, and null
            // is returned otherwise.
            XConfigOfferSystemBE item = new XConfigOfferSystemBE();

            string strSQL = @"SELECT
    Id,
    Description,
    Type,
    Number,
    GroupId,
    ItemKeyId,
    SerieId,
    MinCard,
    MaxCard,
    Value,
    ExcludedBars,
    ExcludedGroups,
    ExcludedItems,
    MaxQuantity,
    Plafond,
   Active,
    ExcessPlafond
FROM
    XConfigOfferSystem
WHERE
    Id = " + Id + ";";


            DataRow objDataRow;
            try
            {
                objDataRow = GetDataRow(strSQL);
                if (objDataRow != null)
                {
                    item = new XConfigOfferSystemBE();

                    #region mapping

                    if (!objDataRow.IsNull("Id"))
                    {
                        // Integer columns are read as text and then converted. Text that is not a
                        // valid Int32 throws a FormatException, which is logged and thrown again
                        // below.
                        item.Id = Convert.ToInt32(objDataRow["Id"].ToString());
                    }
                    if (!objDataRow.IsNull("Number"))
                    {
                        item.Number = Convert.ToInt32(objDataRow["Number"].ToString());
                    }
                    if (!objDataRow.IsNull("SerieId"))
                    {
                        item.SerieId = objDataRow["SerieId"].ToString();
                    }
                    if (!objDataRow.IsNull("GroupId"))
                    {
                        item.GroupId = objDataRow["GroupId"].ToString();
                    }
                    if (!objDataRow.IsNull("MinCard"))
                    {
                        item.MinCard = Convert.ToInt32(objDataRow["MinCard"].ToString());
                    }
                    if (!objDataRow.IsNull("MaxCard"))
                    {
                        item.MaxCard = Convert.ToInt32(objDataRow["MaxCard"].ToString());
                    }
                    if (!objDataRow.IsNull("Value"))
                    {
                        // Decimal columns go through StringUtils.StringToDecimal instead of
                        // Convert, so how they are parsed depends on that helper.
                        item.MaxItemValue = StringUtils.StringToDecimal(objDataRow["Value"].ToString());
                    }
                    if (!objDataRow.IsNull("ItemKeyId"))
                    {
                        item.ItemKeyId = objDataRow["ItemKeyId"].ToString();
                    }
                    if (!objDataRow.IsNull("Description"))
                    {
                        item.Description = objDataRow["Description"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedBars"))
                    {
                        item.ExcludedBars = objDataRow["ExcludedBars"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedGroups"))
                    {
                        item.ExcludedGroups = objDataRow["ExcludedGroups"].ToString();
                    }
                    if (!objDataRow.IsNull("ExcludedItems"))
                    {
                        item.ExcludedItems = objDataRow["ExcludedItems"].ToString();
                    }
                    if (!objDataRow.IsNull("MaxQuantity"))
                    {
                        item.MaxQuantity = Convert.ToInt32(objDataRow["MaxQuantity"].ToString());
                    }
                    if (!objDataRow.IsNull("Plafond"))
                    {
                        item.Plafond = StringUtils.StringToDecimal(objDataRow["Plafond"].ToString());
                    }
                    // A null Type column leaves Type at the entity's default value. OfferType.Null
                    // is set only when text is present but fails to parse.
                    if (!objDataRow.IsNull("Type"))
                    {
                        OfferType type;
                        // Enum.TryParse accepts a member name or a number as text. Any other text
                        // falls through to OfferType.Null instead of throwing.
                        if (Enum.TryParse(objDataRow["Type"].ToString(), out type))
                        {
                            item.Type = type;
                        }
                        else
                        {
                            item.Type = OfferType.Null;
                        }
                    }
                    if (!objDataRow.IsNull("Active"))
                    {
                        // Active is true only when the text is exactly "1". Any other text is
                        // false, including "True", and so is a null column.
                        item.Active = objDataRow["Active"].ToString() == "1";
                    }
                    else
                    {
                        item.Active = false;
                    }
                    if (!objDataRow.IsNull("ExcessPlafond"))
                    {
                        // ExcessPlafond follows the same rule as Active: only "1" is true, and
                        // null or any other text is false.
                        item.ExcessPlafond = objDataRow["ExcessPlafond"].ToString() == "1";
                    }
                    else
                    {
                        item.ExcessPlafond = false;
                    }
                    #endregion mapping
                    return item;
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
        /// Rewrites every column of the row whose Id equals the entity's Id. Because Id is also in
        /// the Set list, the row keeps that same Id.
        /// </summary>
        public int XConfigOfferSystemUpdate(XConfigOfferSystemBE xConfigOfferSystem)
        {
            MySqlParameter[] sqliteParams = new MySqlParameter[17];

            // The Where clause takes the Id from the entity as an int, so it is always a number.
            // The Set part uses the same parameters as the insert.
            string strSQL = @"Update XConfigOfferSystem
                           Set
                                    Id = @p_id,
                                    Description = @p_description,
                                    Type = @p_type,
                                    Number = @p_numebr,
                                    GroupId = @p_groupId,
                                    ItemKeyId = @p_itemKeyId,
                                    SerieId = @p_serieId,
                                    MinCard = @p_minCard,
                                    MaxCard = @p_mAxCard,
                                    Value = @p_value,
                                    ExcludedBars = @p_excludedBars,
                                    ExcludedGroups = @p_excludedGroups,
                                    ExcludedItems = @p_excludedItems,
                                    MaxQuantity = @p_maxQuantity,
                                    Plafond = @p_plafond,
                                    Active = @p_active,
                                    ExcessPlafond = @p_excessPlafond
                           Where
                                 Id = " + xConfigOfferSystem.Id + ";";

            int result;

            try
            {
                sqliteParams[0] = new MySqlParameter("@p_id", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[0].Value = xConfigOfferSystem.Id;
                sqliteParams[1] = new MySqlParameter("@p_description", null) { DbType = System.Data.DbType.String };
                sqliteParams[1].Value = xConfigOfferSystem.Description;
                sqliteParams[1].Size = 255;
                sqliteParams[2] = new MySqlParameter("@p_type", null) { DbType = System.Data.DbType.String };
                sqliteParams[2].Value = xConfigOfferSystem.Type;
                sqliteParams[2].Size = 255;
                sqliteParams[3] = new MySqlParameter("@p_numebr", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[3].Value = xConfigOfferSystem.Number;
                sqliteParams[4] = new MySqlParameter("@p_groupId", null) { DbType = System.Data.DbType.String };
                sqliteParams[4].Value = xConfigOfferSystem.GroupId;
                sqliteParams[4].Size = 512;
                sqliteParams[5] = new MySqlParameter("@p_itemKeyId", null) { DbType = System.Data.DbType.String };
                sqliteParams[5].Value = xConfigOfferSystem.ItemKeyId;
                sqliteParams[5].Size = 512;
                sqliteParams[6] = new MySqlParameter("@p_serieId", null) { DbType = System.Data.DbType.String };
                sqliteParams[6].Value = xConfigOfferSystem.SerieId;
                sqliteParams[6].Size = 512;
                sqliteParams[7] = new MySqlParameter("@p_minCard", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[7].Value = xConfigOfferSystem.MinCard;
                sqliteParams[8] = new MySqlParameter("@p_mAxCard", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[8].Value = xConfigOfferSystem.MaxCard;
                sqliteParams[9] = new MySqlParameter("@p_value", null) { DbType = System.Data.DbType.Decimal };
                sqliteParams[9].Value = xConfigOfferSystem.MaxItemValue;
                sqliteParams[9].Size = 16;
                sqliteParams[10] = new MySqlParameter("@p_excludedBars", null) { DbType = System.Data.DbType.String };
                sqliteParams[10].Value = xConfigOfferSystem.ExcludedBars;
                sqliteParams[10].Size = 512;
                sqliteParams[11] = new MySqlParameter("@p_excludedGroups", null) { DbType = System.Data.DbType.String };
                sqliteParams[11].Value = xConfigOfferSystem.ExcludedGroups;
                sqliteParams[11].Size = 512;
                sqliteParams[12] = new MySqlParameter("@p_excludedItems", null) { DbType = System.Data.DbType.String };
                sqliteParams[12].Value = xConfigOfferSystem.ExcludedItems;
                sqliteParams[12].Size = 512;
                sqliteParams[13] = new MySqlParameter("@p_maxQuantity", null) { DbType = System.Data.DbType.Int32 };
                sqliteParams[13].Value = xConfigOfferSystem.MaxQuantity;
                sqliteParams[14] = new MySqlParameter("@p_plafond", null) { DbType = System.Data.DbType.Decimal };
                sqliteParams[14].Value = xConfigOfferSystem.Plafond;
                sqliteParams[15] = new MySqlParameter("@p_active", null) { DbType = System.Data.DbType.Boolean };
                sqliteParams[15].Value = xConfigOfferSystem.Active;
                sqliteParams[16] = new MySqlParameter("@p_excessPlafond", null) { DbType = System.Data.DbType.Boolean };
                sqliteParams[16].Value = xConfigOfferSystem.ExcessPlafond;

                result = this.ExecuteCommand(strSQL, sqliteParams);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
            return result;
        }

        /// <summary>
        /// Refuses to delete a region that any tax group still points to through RegionId. The
        /// check runs first, so a region in use is never deleted and the caller gets the "Region in
        /// Use." exception instead of a row count.
        /// </summary>
        public int XConfigRegionDelete(XConfigRegionBE region)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            parameters[0] = new MySqlParameter("@p_id", region.Id);

            DataTable table;
            try
            {
                // Only whether a row exists matters, so the query selects the constant 1 rather
                // than any columns.
                table = GetDataTable("select 1 from XConfigTaxesGroups where RegionId = @p_id;", parameters);
                // A null table or an empty one both count as not in use, so the delete goes ahead.
                if (table != null && table.Rows.Count > 0)
                {
                    throw new Exception("Region in Use.");
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            // The delete builds its own parameter array rather than reusing the one passed to the
            // check query.
            MySqlParameter[] innerParams = new MySqlParameter[1];
            string innerCommandText =
                "delete from xconfigregions\r\n" +
                "                    Where Id = @p_id;";
            int result;
            try
            {
                innerParams[0] = new MySqlParameter("@p_id", region.Id);

                // Returns the number of rows removed, which is 0 when no region has this Id.
                result = ExecuteCommand(innerCommandText, innerParams);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            return result;
        }

        /// <summary>
        /// Adds a region linked to a country through CountryId; the Id column is not written, so
        /// its value comes from the database.
        /// </summary>
        public int XConfigRegionInsert(XConfigRegionBE region)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[4];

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
                // This parameter has no placeholder in the insert.
                parms[0] = new MySqlParameter("@p_id", region.Id);
                parms[1] = new MySqlParameter("@p_KeyId", region.KeyId);
                parms[2] = new MySqlParameter("@p_CountryId", region.CountryId);
                parms[3] = new MySqlParameter("@p_Description", region.Description);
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
        /// Returns null when no region has this Id. A NULL Description comes back as an empty
        /// string, never as null.
        /// </summary>
        public XConfigRegionBE XConfigRegionSelect(int id)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            string commandText =
                "select \r\n" +
                "                    KeyId, CountryId, Description\r\n" + 
                "                              from xconfigregions\r\n" +
                "                              Where Id = @p_id;";

            try
            {
                parameters[0] = new MySqlParameter("@p_id", id);

                DataRow row = GetDataRow(commandText, parameters);
                if (row != null)
                {
                    XConfigRegionBE region = new XConfigRegionBE();

                    region.Id = id;
                    region.KeyId = row["KeyId"].ToString();
                    // CountryId is read through its text form. A NULL column gives an empty
                    // string, and the conversion then throws.
                    region.CountryId = Convert.ToInt32(row["CountryId"].ToString());

                    if (!row.IsNull("Description"))
                    {
                        region.Description = row["Description"].ToString();
                    }
                    else
                    {
                        region.Description = "";
                    }
                    return region;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Looks a region up by its key together with its country, so the same KeyId can exist
        /// under different countries. Returns null when there is no match. If several rows match,
        /// GetDataRow decides which one is used.
        /// </summary>
        public XConfigRegionBE XConfigRegionSelect(string keyId, int countryId)
        {
            MySqlParameter[] parameters = new MySqlParameter[2];
            string commandText =
                "select \r\n" +
                "                    Id, Description\r\n" +
                "                              from xconfigregions\r\n" +
                "                              Where KeyId = @p_keyId and CountryId = @p_countryId;";

            try
            {
                parameters[0] = new MySqlParameter("@p_keyId", keyId);
                parameters[1] = new MySqlParameter("@p_countryId", countryId);

                DataRow row = GetDataRow(commandText, parameters);
                if (row != null)
                {
                    XConfigRegionBE region = new XConfigRegionBE();

                    // A NULL Id leaves region.Id at its default value.
                    if (!row.IsNull("Id"))
                    {
                        region.Id = Convert.ToInt32(row["Id"].ToString());
                    }
                    // KeyId and CountryId are copied from the arguments rather than read back,
                    // because they are what the row was matched on.
                    region.KeyId = keyId;
                    region.CountryId = countryId;

                    if (!row.IsNull("Description"))
                    {
                        region.Description = row["Description"].ToString();
                    }
                    else
                    {
                        region.Description = "";
                    }
                    return region;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Only Description is written, and the row is matched by Id. KeyId and CountryId stay as
        /// they are in the table whatever the passed region holds. Returns the number of rows
        /// changed, 0 when the Id is not found.
        /// </summary>
        public int XConfigRegionUpdate(XConfigRegionBE region)
        {
            MySqlParameter[] parameters = new MySqlParameter[4];
            string commandText =
                "update xconfigregions\r\n" +
                "                    set\r\n" +
                "                    Description = @p_Description\r\n" +
                "                      Where Id = @p_id;";
            int result;
            try
            {
                parameters[0] = new MySqlParameter("@p_id", region.Id);
                parameters[1] = new MySqlParameter("@p_keyId", region.KeyId);
                parameters[2] = new MySqlParameter("@p_countryId", region.CountryId);
                parameters[3] = new MySqlParameter("@p_description", region.Description);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception exc)
            {
                // Every method logs the exception and then rethrows it, so callers still see the
                // failure after it has been logged.
                Log.Write(exc);
                throw exc;
            }

            return result;            
        }

        /// <summary>
        /// Deletes by KeyId only. The other fields of the passed object are ignored. Returns 0 when
        /// the key does not exist.
        /// </summary>
        public int XConfigTaxExemptionDelete(XConfigTaxExemptionBE taxExemption)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            string commandText =
                "delete from xconfigtaxesexemptions\r\n" +
                "          Where KeyId = @p_keyId;";

            int result;
            try
            {
                parameters[0] = new MySqlParameter("@p_keyId", taxExemption.KeyId);
                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            return result;
        }

        /// <summary>
        /// Returns the row count reported by ExecuteCommand for the insert. Whether a KeyId that
        /// already exists fails depends on the table's constraints.
        /// </summary>
        public int XConfigTaxExemptionInsert(XConfigTaxExemptionBE taxExemption)
        {
            MySqlParameter[] parameters = new MySqlParameter[3];
            string commandText =
                "insert into xconfigtaxesexemptions\r\n" +
                "                              (\r\n" +
                "                    KeyId, Description, DocumentDescription\r\n" +
                "                              )\r\n" +
                "                              values\r\n" +
                "                              (\r\n" +
                "                    @p_KeyId, @p_Description, @p_DocumentDescription\r\n" +
                "                              )";

            int result;
            try
            {
                parameters[0] = new MySqlParameter("@p_KeyId", taxExemption.KeyId);
                parameters[1] = new MySqlParameter("@p_Description", taxExemption.Description);
                parameters[2] = new MySqlParameter("@p_DocumentDescription", taxExemption.DocumentDescription);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
            return result;
        }

        /// <summary>
        /// Returns null when the key is unknown. Missing Description or DocumentDescription values
        /// come back as empty strings, so callers that print the invoice wording never get null.
        /// </summary>
        public XConfigTaxExemptionBE XConfigTaxExemptionSelect(string keyId)
        {
            MySqlParameter[] parameters = new MySqlParameter[1];
            string commandText =
                "select \r\n" +
                "                    Description, DocumentDescription\r\n" +
                "                              from xconfigtaxesexemptions\r\n" +
                "                              Where KeyId = @p_keyId;";

            try
            {
                parameters[0] = new MySqlParameter("@p_keyId", keyId);

                DataRow row = GetDataRow(commandText, parameters);
                if (row != null)
                {
                    XConfigTaxExemptionBE taxExemption = new XConfigTaxExemptionBE();
                    taxExemption.KeyId = keyId;

                    if (!row.IsNull("Description"))
                    {
                        taxExemption.Description = row["Description"].ToString();
                    }
                    else
                    {
                        taxExemption.Description = "";
                    }

                    if (!row.IsNull("DocumentDescription"))
                    {
                        taxExemption.DocumentDescription = row["DocumentDescription"].ToString();
                    }
                    else
                    {
                        taxExemption.DocumentDescription = "";
                    }

                    return taxExemption;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Tax exemptions are keyed by KeyId, so the key itself cannot be changed here. Both
        /// description texts are overwritten together.
        /// </summary>
        public int XConfigTaxExemptionUpdate(XConfigTaxExemptionBE taxExemption)
        {
            MySqlParameter[] parameters = new MySqlParameter[3];
            string commandText =
                "update xconfigtaxesexemptions\r\n" +
                "                    set\r\n" +
                "                    Description = @p_Description, DocumentDescription = @p_DocumentDescription\r\n" +
                "                    Where KeyId = @p_KeyId;";
           
            int result;
            try
            {
                parameters[0] = new MySqlParameter("@p_KeyId", taxExemption.KeyId);
                parameters[1] = new MySqlParameter("@p_Description", taxExemption.Description);
                parameters[2] = new MySqlParameter("@p_DocumentDescription", taxExemption.DocumentDescription);

                result = ExecuteCommand(commandText, parameters);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }
            return result;
        }

        /// <summary>
        /// Adds a tax type with its key and description; the Id column is left for the database to
        /// fill.
        /// </summary>
        public int XConfigTaxTypeInsert(XConfigTaxTypeBE taxType)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[2];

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
                parms[0] = new MySqlParameter("@p_KeyId", null) { DbType = System.Data.DbType.String };
                parms[0].Value = taxType.KeyId;

                parms[1] = new MySqlParameter("@p_Description", null) { DbType = System.Data.DbType.String };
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
        /// Finds a tax type by comparing the given key to the Id column; null when nothing matches.
        /// </summary>
        public XConfigTaxTypeBE XConfigTaxTypeSelect(string keyId)
        {
            MySqlParameter[] parms = new MySqlParameter[1];
            DataRow mRow;
            XConfigTaxTypeBE taxType;
            string sql = @"select 
                    KeyId, Description
                              from xconfigtaxestypes
                              Where Id = @p_keyId          ";

            try
            {
                parms[0] = new MySqlParameter("@p_keyId", keyId);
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
        /// The statement filters on KeyId (the table's key), which must be bound for the update
        /// to match a row.
        /// </summary>
        public int XConfigTaxTypeUpdate(XConfigTaxTypeBE taxType)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[3];

            string sql = @"update xconfigtaxestypes
          set
KeyId = @p_KeyId, Description = @p_Description
          Where KeyId = @p_Id;";

            try
            {
                parms[0] = new MySqlParameter("@p_KeyId", null) { DbType = System.Data.DbType.String };
                parms[0].Value = taxType.KeyId;

                parms[1] = new MySqlParameter("@p_Description", null) { DbType = System.Data.DbType.String };
                parms[1].Value = taxType.Description;

                parms[2] = new MySqlParameter("@p_Id", taxType.KeyId);

                ret = this.ExecuteCommand(sql, parms);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            return ret;
        }

        public int XConfigTaxTypeDelete(XConfigTaxTypeBE taxType)
        {
            int ret;
            MySqlParameter[] parms = new MySqlParameter[1];

            string sql = @"delete from xconfigtaxestypes Where KeyId = @p_KeyId;";

            try
            {
                parms[0] = new MySqlParameter("@p_KeyId", taxType.KeyId);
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
