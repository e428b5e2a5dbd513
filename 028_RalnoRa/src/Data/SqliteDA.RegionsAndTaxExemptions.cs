/*
 * Reads and writes configuration rows for regions and tax exemptions in SQLite, and fills the tax
 * links table from the tax groups table. Each method builds parameterised SQL and sends it through
 * the shared helpers ExecuteCommand, GetDataTable or GetDataRow, which belong to the same partial
 * class. Nearly every method logs a failure with Log.Write and then rethrows it, so callers still
 * see every error; the link builder has no handler at all. Regions are found by numeric Id or by
 * the pair of KeyId and CountryId, while tax exemptions are found only by their string KeyId.
 * Region deletion first checks the tax groups table, so a region that tax groups still use is
 * never deleted by this code.
 */
using System;
using System.Data;
using Mono.Data.Sqlite;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SqliteDA
    {
        #region XConfigRegion

        /// <summary>
        /// Changes only the Description of the region whose Id matches and returns the count that
        /// ExecuteCommand reports; KeyId and CountryId stay as they are in the table.
        /// </summary>
        public int XConfigRegionUpdate(XConfigRegionBE region)
        {
            SqliteParameter[] parameters = new SqliteParameter[4];
            string commandText =
                "update xconfigregions\r\n" +
                "                    set\r\n" +
                "                    Description = @p_Description\r\n" +
                "                      Where Id = @p_id;";
            int result;
            try
            {
                parameters[0] = new SqliteParameter("@p_id", region.Id);
                parameters[1] = new SqliteParameter("@p_keyId", region.KeyId);
                parameters[2] = new SqliteParameter("@p_countryId", region.CountryId);
                parameters[3] = new SqliteParameter("@p_description", region.Description);

                // If no row has the given Id, the command changes nothing and no exception is
                // raised here.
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
        /// Runs in two separate steps: a usage check against XConfigTaxesGroups, and then the
        /// delete itself.
        /// </summary>
        public int XConfigRegionDelete(XConfigRegionBE region)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            parameters[0] = new SqliteParameter("@p_id", region.Id);

            DataTable table;
            try
            {
                // Any row in XConfigTaxesGroups whose RegionId equals this region's Id blocks the
                // delete.
                table = GetDataTable("select 1 from XConfigTaxesGroups where RegionId = @p_id;", parameters);
                if (table != null && table.Rows.Count > 0)
                {
                    // Thrown inside the try block, so the catch below logs this "Region in Use."
                    // error before passing it on to the caller.
                    throw new Exception("Region in Use.");
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw exc;
            }

            // The delete gets its own parameter array and is reached only when the check above
            // found no using row.
            SqliteParameter[] innerParams = new SqliteParameter[1];
            string innerCommandText =
                "delete from xconfigregions\r\n" +
                "                    Where Id = @p_id;";
            int result;
            try
            {
                innerParams[0] = new SqliteParameter("@p_id", region.Id);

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
        /// Returns null when no row has this Id; otherwise the caller gets a region whose Id is the
        /// argument that was passed in.
        /// </summary>
        public XConfigRegionBE XConfigRegionSelect(int id)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            string commandText =
                "select \r\n" +
                "                    KeyId, CountryId, Description\r\n" + 
                "                              from xconfigregions\r\n" +
                "                              Where Id = @p_id;";

            try
            {
                parameters[0] = new SqliteParameter("@p_id", id);

                DataRow row = GetDataRow(commandText, parameters);
                if (row != null)
                {
                    XConfigRegionBE region = new XConfigRegionBE();

                    region.Id = id;
                    region.KeyId = row["KeyId"].ToString();
                    // CountryId goes through ToString and then Convert.ToInt32, so a NULL column
                    // becomes an empty string, which raises a FormatException that is logged and
                    // rethrown.
                    region.CountryId = Convert.ToInt32(row["CountryId"].ToString());

                    // A NULL Description becomes an empty string, so callers never get null from
                    // this field.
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
        /// Looks a region up by the pair of KeyId and CountryId rather than by Id; both values are
        /// copied from the arguments into the result.
        /// </summary>
        public XConfigRegionBE XConfigRegionSelect(string keyId, int countryId)
        {
            SqliteParameter[] parameters = new SqliteParameter[2];
            string commandText =
                "select \r\n" +
                "                    Id, Description\r\n" +
                "                              from xconfigregions\r\n" +
                "                              Where KeyId = @p_keyId and CountryId = @p_countryId;";

            try
            {
                parameters[0] = new SqliteParameter("@p_keyId", keyId);
                parameters[1] = new SqliteParameter("@p_countryId", countryId);

                DataRow row = GetDataRow(commandText, parameters);
                if (row != null)
                {
                    XConfigRegionBE region = new XConfigRegionBE();

                    // When the Id column is NULL, region.Id is left at the value the new
                    // XConfigRegionBE starts with.
                    if (!row.IsNull("Id"))
                    {
                        region.Id = Convert.ToInt32(row["Id"].ToString());
                    }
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
        #endregion

        #region XConfigTaxExemption
        /// <summary>
        /// Adds a tax exemption under its string KeyId and returns the count that ExecuteCommand
        /// reports; no Id is read back.
        /// </summary>
        public int XConfigTaxExemptionInsert(XConfigTaxExemptionBE taxExemption)
        {
            SqliteParameter[] parameters = new SqliteParameter[3];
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
                parameters[0] = new SqliteParameter("@p_KeyId", taxExemption.KeyId);
                parameters[1] = new SqliteParameter("@p_Description", taxExemption.Description);
                parameters[2] = new SqliteParameter("@p_DocumentDescription", taxExemption.DocumentDescription);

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
        /// Uses KeyId only to find the row, so this method can change Description and
        /// DocumentDescription but never the KeyId itself.
        /// </summary>
        public int XConfigTaxExemptionUpdate(XConfigTaxExemptionBE taxExemption)
        {
            SqliteParameter[] parameters = new SqliteParameter[3];
            string commandText =
                "update xconfigtaxesexemptions\r\n" +
                "                    set\r\n" +
                "                    Description = @p_Description, DocumentDescription = @p_DocumentDescription\r\n" +
                "                    Where KeyId = @p_KeyId;";
           
            int result;
            try
            {
                parameters[0] = new SqliteParameter("@p_KeyId", taxExemption.KeyId);
                parameters[1] = new SqliteParameter("@p_Description", taxExemption.Description);
                parameters[2] = new SqliteParameter("@p_DocumentDescription", taxExemption.DocumentDescription);

                // A KeyId that matches no row changes nothing, and no exception is raised for that
                // case here.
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
        /// Deletes by KeyId alone; only the KeyId of the passed object is read.
        /// </summary>
        public int XConfigTaxExemptionDelete(XConfigTaxExemptionBE taxExemption)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            string commandText =
                "delete from xconfigtaxesexemptions\r\n" +
                "          Where KeyId = @p_keyId;";

            int result;
            try
            {
                parameters[0] = new SqliteParameter("@p_keyId", taxExemption.KeyId);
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
        /// Returns null when no row has this KeyId; the KeyId in the result is the argument itself,
        /// not a value read from the row.
        /// </summary>
        public XConfigTaxExemptionBE XConfigTaxExemptionSelect(string keyId)
        {
            SqliteParameter[] parameters = new SqliteParameter[1];
            string commandText =
                "select \r\n" +
                "                    Description, DocumentDescription\r\n" +
                "                              from xconfigtaxesexemptions\r\n" +
                "                              Where KeyId = @p_keyId;";

            try
            {
                parameters[0] = new SqliteParameter("@p_keyId", keyId);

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

                    // As with Description, a NULL DocumentDescription becomes an empty string.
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
        #endregion

        #region XConfigTaxGroup
        /// <summary>
        /// Adds to XConfigTaxesLinks each distinct pair of TaxCodeKeyId and TaxTypeKeyId from
        /// XConfigTaxesGroups that has no link row yet, so running it a second time adds no pair
        /// that is already linked.
        /// </summary>
        public void XConfigTaxGroupMakeLinks()
        {
            // The left join together with the "Id is null" test keeps only the group pairs with no
            // matching link. For example, if the groups hold (A,T1), (A,T1) and (B,T2) and the
            // links already hold (A,T1), only (B,T2) is inserted, and it is inserted once.
            string commandText = @"
                insert into XConfigTaxesLinks (TaxCodeKeyId, TaxTypeKeyId)    
                select distinct
                    XConfigTaxesGroups.TaxCodeKeyId,
                    XConfigTaxesGroups.TaxTypeKeyId
                    from XConfigTaxesGroups
                    left join XConfigTaxesLinks on
                        XConfigTaxesGroups.TaxCodeKeyId = XConfigTaxesLinks.TaxCodeKeyId and
                        XConfigTaxesGroups.TaxTypeKeyId = XConfigTaxesLinks.TaxTypeKeyId 
                    where
                        XConfigTaxesLinks.Id is null
                    order by
                        XConfigTaxesGroups.TaxId
                    ;";

            // The count of inserted rows is thrown away, and with no try/catch here an error
            // reaches the caller without being logged.
            ExecuteCommand(commandText);
        }


        #endregion
    }
}
