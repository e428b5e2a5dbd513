/*
 * Maps two SQLite tables into entity lists and writes sale records back to one of them. The two
 * select methods build a query from a fixed column list plus a caller-supplied filter and read it
 * into a DataTable. They copy each non-null column into a new entity and return null when no table
 * comes back. The upsert method first looks up a sale by its access key, then either inserts a
 * full row or updates only the cancellation fields, passing the values as parameters through
 * ExecuteCommand. Every method logs a failure and then rethrows it.
 */
using System;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region FiscalTaxesBrazil

        /// <summary>
        /// strWhere is placed unchanged between the FROM clause and ORDER BY, so it must be a
        /// complete WHERE clause including its keyword, or nothing at all. Rows come back sorted by
        /// Code.
        /// </summary>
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

                // A null table yields null rather than an empty list, so callers must handle both
                // results.
                if (dtTaxes != null)
                {
                    List<FiscalTaxesBrazilBE> lstEntity = new List<FiscalTaxesBrazilBE>();

                    for (int i = 0; i < dtTaxes.Rows.Count; i++)
                    {
                        DataRow row = dtTaxes.Rows[i];

                        if (row != null)
                        {
                            FiscalTaxesBrazilBE entity = new FiscalTaxesBrazilBE();

                            // A NULL column is skipped and leaves the entity's default value. Id
                            // and Code are parsed from their text form, so a non-numeric value
                            // throws FormatException, which the catch below logs and rethrows.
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
                // The exception is written to the log before it is rethrown, so it is recorded
                // whatever the caller then does with it.
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion

        #region SalesSat

        /// <summary>
        /// Upsert keyed on AccessKey. A new key inserts all seven columns, and a known key updates
        /// only Canceled and CancellationData. SaleDate, Total, HeaderGuid and CpfCnpj of an
        /// existing row are never changed here. The return value is whatever ExecuteCommand
        /// returns.
        /// </summary>
        public int InsertOrUpdateSalesSat(SalesSatBE entity)
        {
            string strSql;
            Mono.Data.Sqlite.SqliteParameter[] parameters;
            int result;

            try
            {

                //Verifica se tem no banco
                string strSql2 = "SELECT " +
                                     "Id " +
                                 "FROM SalesSat " +
                                 "WHERE AccessKey = '" + (entity.AccessKey ?? "").Replace("'", "''") + "';";

                // The lookup key is inlined with each single quote doubled, so a key O'X is
                // queried as 'O''X'. A null key is looked up as an empty string. Only whether a
                // row comes back matters, not its Id.
                DataRow drSalesSat = Db.CurrentDatabase.GetDataRow(strSql2);

                if (drSalesSat == null)
                {
                    // The array length must equal the number of parameters filled below, and each
                    // name must match a placeholder in the statement. Id is not supplied by the
                    // insert.
                    parameters = new Mono.Data.Sqlite.SqliteParameter[7];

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


                    parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_AccessKey", DbType.String);
                    parameters[0].Value = entity.AccessKey;

                    parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_SaleDate", DbType.DateTime);
                    parameters[1].Value = entity.SaleDate;

                    parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_Canceled", DbType.Boolean);
                    parameters[2].Value = entity.Canceled;

                    parameters[3] = new Mono.Data.Sqlite.SqliteParameter("@p_CancellationData", DbType.String);
                    parameters[3].Value = entity.CancellationData;

                    parameters[4] = new Mono.Data.Sqlite.SqliteParameter("@p_Total", DbType.Decimal);
                    parameters[4].Value = entity.Total;

                    parameters[5] = new Mono.Data.Sqlite.SqliteParameter("@p_HeaderGuid", DbType.String);
                    parameters[5].Value = entity.HeaderGuid;

                    parameters[6] = new Mono.Data.Sqlite.SqliteParameter("@p_CpfCnpj", DbType.String);
                    parameters[6].Value = entity.CpfCnpj;

                }
                else
                {
                    // The update matches on the same AccessKey the lookup found, so every row
                    // carrying that key receives the new cancellation values.
                    parameters = new Mono.Data.Sqlite.SqliteParameter[3];

                    strSql = "Update SalesSat set " +
                        "   Canceled = @p_Canceled, " +
                        "   CancellationData = @p_CancellationData " +

                        "where AccessKey = @p_AccessKey; ";


                    parameters[0] = new Mono.Data.Sqlite.SqliteParameter("@p_Canceled", DbType.Boolean);
                    parameters[0].Value = entity.Canceled;

                    parameters[1] = new Mono.Data.Sqlite.SqliteParameter("@p_CancellationData", DbType.String);
                    parameters[1].Value = entity.CancellationData;

                    parameters[2] = new Mono.Data.Sqlite.SqliteParameter("@p_AccessKey", DbType.String);
                    parameters[2].Value = entity.AccessKey;

                }
                // Both branches assign strSql and parameters, so this single call runs whichever
                // statement was chosen.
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
        /// The same filter rule applies as in the tax select: strWhere must be a full WHERE clause
        /// or empty. Rows come back sorted by Id.
        /// </summary>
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
                            // SaleDate and Total are parsed from their text form, so
                            // Convert.ToDateTime and Convert.ToDecimal read them with the current
                            // culture.
                            if (!row.IsNull("SaleDate")) entity.SaleDate = Convert.ToDateTime(row["SaleDate"].ToString());
                            // Convert.ToBoolean on text accepts only "True" or "False" in any
                            // case. Canceled must therefore read as one of those words after
                            // ToString, or a FormatException reaches the catch below.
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
                // As in the tax select, a missing table gives null instead of an empty list.
                return null;
            }
            catch (Exception ex)
            {
                // The failure is logged first and then rethrown to the caller, matching the other
                // two methods.
                Log.Write(ex);
                throw ex;
            }
        }
        #endregion
    }
}
