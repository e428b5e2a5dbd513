using System;
using System.Collections.Generic;
using RalnoRa;
using System.Data;
using RalnoRa.Entities;
using Mono.Data.Sqlite;
using RalnoRa.Utils;


namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region *** MULTIAPP CONFIG METHODS *** 
        /// <summary>
        /// Removes the PaymentBankDetails row whose Guid equals the detail's Guid and returns the
        /// value ExecuteCommand gives back. Any other field of the passed detail is ignored.
        /// </summary>
        public int PaymentBankDetailDelete(PaymentBankDetail bankDetail)
        {
            var parameters = new SqliteParameter[1];
            var strSql = @"
                    delete from PaymentBankDetails
                    where  
                        Guid = @p_guid;";

            int result;

            try
            {
                // The Guid is bound as a parameter rather than spliced into the SQL text, so its
                // value cannot alter the statement.
                parameters[0] = new SqliteParameter("@p_guid", System.Data.DbType.String);
                parameters[0].Value = bankDetail.Guid;

                result = ExecuteCommand(strSql, parameters);
            }
            catch (Exception ex)
            {
                // A failure is written to the log before being rethrown, so the caller still sees
                // the exception.
                Log.Write(ex);
                throw ex;
            }

            return result;
        }

        /// <summary>
        /// Loads one payment bank detail by Guid and maps its columns onto a new PaymentBankDetail.
        /// It returns null when GetDataRow finds no row.
        /// </summary>
        public PaymentBankDetail PaymentBankDetailSelect(Guid guid)
        {
            var parameters = new SqliteParameter[1];
            var strSql = "Select Guid, Number, SerieId, DocumentTypeId, PaymenttypeId, PaymentMechanism, DeferredDate, AccountNumber, CheckSequenceNumber, Amount,  Observation, ImageGuid, BankKeyId, BankDescription, BusinessAccountId From PaymentBankDetails Where Guid = @p_guid;";
            DataRow dr;
            PaymentBankDetail bankDetail;

            try
            {
                // The Guid is bound in its default hyphenated string form, so a row is found only
                // if its Guid column stores text in a matching form.
                parameters[0] = new SqliteParameter("@p_guid", guid.ToString());

                dr = GetDataRow(strSql, parameters);

                bankDetail = null;

                // Each column is copied only when it is not DBNull. A NULL column leaves that
                // property at whatever the new PaymentBankDetail starts with.
                if (dr != null)
                {
                    bankDetail = new PaymentBankDetail();
                    if (!dr.IsNull("Guid")) { bankDetail.Guid = new Guid(dr["Guid"].ToString()); }
                    // Integer columns pass through ToString and Convert.ToInt32. Text such as "12"
                    // maps to 12, while non-integer text throws a FormatException, which is logged
                    // and rethrown below.
                    if (!dr.IsNull("Number")) { bankDetail.Number = Convert.ToInt32(dr["Number"].ToString()); }
                    if (!dr.IsNull("SerieId")) { bankDetail.SerieId = Convert.ToInt32(dr["SerieId"].ToString()); }
                    if (!dr.IsNull("DocumentTypeId")) { bankDetail.DocumentTypeId = Convert.ToInt32(dr["DocumentTypeId"].ToString()); }
                    if (!dr.IsNull("PaymenttypeId")) { bankDetail.PaymenTypeId = Convert.ToInt32(dr["PaymenttypeId"].ToString()); }
                    if (!dr.IsNull("PaymentMechanism")) { bankDetail.PaymentMechanism = dr["PaymentMechanism"].ToString(); }
                    // DeferredDate is parsed from its string form, so the result depends on the
                    // stored text being a format Convert.ToDateTime accepts under the current
                    // culture.
                    if (!dr.IsNull("DeferredDate")) { bankDetail.DeferredDate = Convert.ToDateTime(dr["DeferredDate"].ToString()); }
                    if (!dr.IsNull("AccountNumber")) { bankDetail.AccountNumber = dr["AccountNumber"].ToString(); }
                    if (!dr.IsNull("CheckSequenceNumber")) { bankDetail.CheckSequenceNumber = dr["CheckSequenceNumber"].ToString(); }
                    // Amount goes through the shared decimal parser, like the tax rate below, so a
                    // stored fraction such as 12.50 keeps its cents.
                    if (!dr.IsNull("Amount")) { bankDetail.Amount = StringUtils.StringToDecimal(dr["Amount"].ToString()); }
                    if (!dr.IsNull("Observation")) { bankDetail.Observation = dr["Observation"].ToString(); }
                    // ImageGuid must hold text that the Guid constructor accepts, or constructing
                    // the detail fails with an exception.
                    if (!dr.IsNull("ImageGuid")) { bankDetail.ImageGuid = new Guid(dr["ImageGuid"].ToString()); }
                    if (!dr.IsNull("BankKeyId")) { bankDetail.BankKeyId = dr["BankKeyId"].ToString(); }
                    if (!dr.IsNull("BankDescription")) { bankDetail.BankDescription = dr["BankDescription"].ToString(); }
                    if (!dr.IsNull("BusinessAccountId")) { bankDetail.BusinessAccountId = Convert.ToInt32(dr["BusinessAccountId"].ToString()); }
                }

                return bankDetail;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Builds a list of regions, each paired with its country's description. There is no
        /// try/catch here, so a conversion error propagates without being logged.
        /// </summary>
        public List<XConfigRegionBE> GetXConfigRegionList()
        {
            List<XConfigRegionBE> returnList = new List<XConfigRegionBE>();

            // A left join keeps regions that have no matching country. For those rows
            // CountryDescriptionHolder is DBNull, whose ToString gives an empty string.
            DataTable dt = this.GetDataTable("select XConfigRegions.Id as Id,XConfigRegions.KeyId as KeyId,XConfigRegions.CountryId as CountryId,XConfigRegions.Description as Description, XConfigCountries.Description as CountryDescriptionHolder from XConfigRegions left join XConfigCountries on XConfigRegions.CountryId = XConfigCountries.Id order by Id;");
            XConfigRegionBE entity = null;

            if (dt != null)
            {
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entity = new XConfigRegionBE();
                    // Id and CountryId are converted without a null check, so a NULL in either
                    // column makes Convert.ToInt32 throw on the empty string.
                    entity.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    entity.KeyId = dt.Rows[i]["KeyId"].ToString();
                    entity.Description = dt.Rows[i]["Description"].ToString();
                    entity.CountryId = Convert.ToInt32(dt.Rows[i]["CountryId"].ToString());
                    entity.CountryDescriptionHolder = dt.Rows[i]["CountryDescriptionHolder"].ToString();

                    returnList.Add(entity);
                }
            }

            return returnList;
        }

        /// <summary>
        /// Maps the rows returned by XConfigTaxesSelectAll into tax entities. Unlike
        /// GetXConfigRegionList, it returns null rather than an empty list when no table comes
        /// back.
        /// </summary>
        public List<XConfigTaxesBE> GetAllXConfigTaxesBE()
        {
            List<XConfigTaxesBE> returnList = new List<XConfigTaxesBE>();

            DataTable dt = new DataTable();

            dt = this.XConfigTaxesSelectAll();
            if (dt != null)
            {
                XConfigTaxesBE entity;
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    entity = new XConfigTaxesBE();
                    entity.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
                    entity.Description = dt.Rows[i]["Description"].ToString();
                    // Tax goes through the shared decimal parser, so a stored rate with a
                    // fractional part keeps its fraction.
                    entity.Tax = StringUtils.StringToDecimal(dt.Rows[i]["Tax"].ToString());
                    entity.DocumentDescription = dt.Rows[i]["DocumentDescription"].ToString();
                    entity.TaxCode = dt.Rows[i]["TaxCode"].ToString();
                    entity.TaxType = dt.Rows[i]["TaxType"].ToString();

                    returnList.Add(entity);
                }

                return returnList;
            }
            return null;
        }

        /// <summary>
        /// Stores a config as one row keyed by Id plus SecondaryId, with the object's own
        /// serialized text in Data.
        /// </summary>
        public int ConfigInsert(IConfig config)
        {
            var parameters = new SqliteParameter[3];
            var strSql = @"Insert into Config(
    Id, SecondaryId, Data)
values(
    @p_id, @p_secondaryId, @p_data);";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.String);
                parameters[0].Value = config.Id;

                parameters[1] = new SqliteParameter("@p_secondaryId", System.Data.DbType.String);
                parameters[1].Value = config.SecondaryId;

                parameters[2] = new SqliteParameter("@p_data", System.Data.DbType.String);
                // Serialize is called at insert time, so the row captures the config's state as it
                // is at this moment.
                parameters[2].Value = config.Serialize();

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
        /// Overwrites only the Data column of the row matching both keys. No row is created when
        /// none matches, so ConfigExists can tell whether ConfigInsert or ConfigUpdate applies.
        /// </summary>
        public int ConfigUpdate(IConfig config)
        {
            var parameters = new SqliteParameter[3];
            var strSql = @"Update Config
    Set 
        Data = @p_data
    Where 
        Id = @p_id
        AND SecondaryId = @p_secondaryId;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.String);
                parameters[0].Value = config.Id;

                parameters[1] = new SqliteParameter("@p_secondaryId", System.Data.DbType.String);
                parameters[1].Value = config.SecondaryId;

                parameters[2] = new SqliteParameter("@p_data", System.Data.DbType.String);
                parameters[2].Value = config.Serialize();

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
        /// Deletes by the same two-part key used by insert and update; the config's data plays no
        /// part in the match.
        /// </summary>
        public int ConfigDelete(IConfig config)
        {
            var parameters = new SqliteParameter[2];
            var strSql = @"Delete from Config
    Where
    Id = @p_id
    AND SecondaryId = @p_secondaryId;";

            int result;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.String);
                parameters[0].Value = config.Id;
                parameters[1] = new SqliteParameter("@p_secondaryId", System.Data.DbType.String);
                parameters[1].Value = config.SecondaryId;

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
        /// Fills the passed config in place from its stored Data. It returns true when a row with
        /// both keys exists and false otherwise, leaving the config untouched in that case.
        /// </summary>
        public bool ConfigSelect(IConfig config)
        {
            string data = "";
            DataRow dr;
            var parameters = new SqliteParameter[2];
            string strSql = @"Select 
        Data
    From Config
    Where 
        Id = @p_id
    AND
    SecondaryId = @p_secondaryId;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.String);
                parameters[0].Value = config.Id;
                parameters[1] = new SqliteParameter("@p_secondaryId", System.Data.DbType.String);
                parameters[1].Value = config.SecondaryId;

                dr = GetDataRow(strSql, parameters);

                if (dr != null)
                {
                    // When the row exists but Data is NULL, data stays "" and Deserialize still
                    // runs on that empty string.
                    if (!dr.IsNull("Data")) { data = dr["Data"].ToString(); }

                    config.Deserialize(data);

                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks for a row with both keys without reading or deserializing Data.
        /// </summary>
        public bool ConfigExists(IConfig config)
        {
            var parameters = new SqliteParameter[2];
            string strSql = "Select 1 FROM Config WHERE Id = @p_id AND SecondaryId = @p_secondaryId;";
            bool returnValue = false;
            DataRow dr;

            try
            {
                parameters[0] = new SqliteParameter("@p_id", System.Data.DbType.String);
                parameters[0].Value = config.Id;
                parameters[1] = new SqliteParameter("@p_secondaryId", System.Data.DbType.String);
                parameters[1].Value = config.SecondaryId;

                dr = GetDataRow(strSql, parameters);

                if (dr != null)
                {
                    // The query selects the constant 1, so column 0 is non-null whenever a row is
                    // returned. A missing row leaves returnValue false.
                    if (!dr.IsNull(0)) { returnValue = true; }
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Loads every stored config of type T, whatever its SecondaryId. The Id used in the query
        /// comes from a freshly constructed T, so it is the Id that T's constructor sets.
        /// </summary>
        public List<T> GetAll<T>() where T : IConfig, new()
        {
            string data = "";
            DataRow dr;
            DataTable dt;
            var parameters = new SqliteParameter[1];
            string strSql = @"SELECT Data 
  FROM Config
 WHERE Id = @p_id;";
            T config;

            try
            {
                // This first instance is only used to read Id for the filter. Each row then gets
                // its own new T, so list entries never share an object.
                config = new T();

                parameters[0] = new SqliteParameter("@p_id", (object)config.Id);
                parameters[0].Value = config.Id;

                dt = GetDataTable(strSql, parameters);

                if (dt != null)
                {
                    List<T> list = new List<T>();
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];

                        // Rows whose Data is NULL are skipped entirely rather than deserialized
                        // from an empty string as ConfigSelect does. Such rows are therefore
                        // absent from the result.
                        if ((dr != null) && (!dr.IsNull("Data")))
                        {
                            config = new T();
                            data = dr["Data"].ToString();
                            config.Deserialize(data);
                            list.Add(config);
                        }
                    }
                    // A table with no rows yields an empty list. Null is returned only when
                    // GetDataTable itself returns null.
                    return list;
                }
                else {
                    return null;
                }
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
