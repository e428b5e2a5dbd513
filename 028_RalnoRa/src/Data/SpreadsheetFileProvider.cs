/*
 * Reads spreadsheet-file records stored as rows of the Config table, through a DbUniversal chosen
 * at construction: either the shared Db.CurrentDatabase or a context passed in. ExistFileName
 * reports whether a description is already taken. GetSpreadsheetFileListSummary builds
 * SpreadsheetFile summaries and narrows the query by permission type for non-admin users. Both
 * methods bind values as parameters, write any exception to Log.Write and then throw it again.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace RalnoRa.Data
{
    public class SpreadsheetFileProvider
    {

        /// <summary>
        /// Database every query runs against; a constructor sets it once and nothing here reassigns
        /// it.
        /// </summary>
        DbUniversal _currentDb;

        public SpreadsheetFileProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public SpreadsheetFileProvider(DbUniversal context)
        {
            _currentDb = context;
        }


        /// <summary>
        /// Returns true when some Config row already has this Description. When actualGuid is
        /// given, the row whose SecondaryId equals it is excluded, so a record being renamed does
        /// not clash with itself. A null fileName is matched as an empty string.
        /// </summary>
        public bool ExistFileName(string fileName, string actualGuid)
        {
            string sql;
            DataRow dr = null;
            DbParameter[] dbps;

            sql = @"SELECT 
                               Id
                           FROM
                               Config
                           WHERE
                               Description = @p_description ";
            if (!string.IsNullOrEmpty(actualGuid))
                sql = sql + " AND SecondaryId <> @p_guid ";

            try
            {
                // The array size follows the same test as the SQL, so the @p_guid parameter exists
                // exactly when the query text names it.
                dbps = new DbParameter[string.IsNullOrEmpty(actualGuid) ? 1 : 2];
                dbps[0] = _currentDb.CreateParameter("@p_description", fileName ?? string.Empty);
                if (dbps.Length > 1)
                    dbps[1] = _currentDb.CreateParameter("@p_guid", actualGuid);

                // The answer depends only on whether any row came back; the Id value itself is not
                // read.
                dr = _currentDb.GetDataRow(sql, dbps);
                if (dr != null)
                    return true;
                else
                    return false;


            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Returns SpreadsheetFile summaries, or null when the query yields no table. A non-admin
        /// caller with a user sees only files whose PermissionType is 0, or 1 and owned by that
        /// user's Id, or 2 and shared with that user's GroupId through assetsgrouppermissions.
        /// Admins, and calls with a null user, get every matching row.
        /// </summary>
        public List<SpreadsheetFile> GetSpreadsheetFileListSummary(UserBE userToFilter)
        {
            string sql;
            DataRow dr;

            DataTable dt;
            SpreadsheetFile er;

            DbParameter[] dbps;


            if (!SystemSettings.CurrentUser.IsAdmin && (userToFilter != null))
            {
                // DISTINCT collapses the repeated rows the LEFT JOIN yields when one file has
                // several group permission rows.
                sql = "SELECT  \tdistinct SecondaryId, \tDescription, \tUserId, \tPermissionType  FROM Config AS cfg  LEFT JOIN assetsgrouppermissions AS agp         ON agp.Guid = cfg.SecondaryId  WHERE cfg.Id = @p_id \t\tAND \t\t( \t\t\tPermissionType = 0 \t\t\tOR \t\t\t(PermissionType = 1 AND UserId = @p_userId) \t\t\tOR \t\t\t(PermissionType = 2 AND agp.GroupId = @p_groupId) \t\t)";
                dbps = new DbParameter[3];
            }
            else
            {
                sql = "SELECT * FROM ( SELECT    SecondaryId, \tDescription, \tUserId, \tPermissionType   FROM Config  WHERE Id = @p_id ) as FilterView ";
                dbps = new DbParameter[1];
            }



            try
            {
                er = new SpreadsheetFile();
                // The value a new SpreadsheetFile reports as IConfig.Id is the Config Id filter,
                // so rows are matched by that Id and told apart by SecondaryId.
                dbps[0] = _currentDb.CreateParameter("@p_id", ((IConfig)er).Id);
                if (dbps.Length > 1)
                {
                    dbps[1] = _currentDb.CreateParameter("@p_userId", userToFilter.Id);
                    dbps[2] = _currentDb.CreateParameter("@p_groupId", userToFilter.GroupId);
                }

                dt = _currentDb.GetDataTable(sql, dbps);
                if (dt != null)
                {
                    List<SpreadsheetFile> e = new List<SpreadsheetFile>();

                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        dr = dt.Rows[i];
                        // Rows with a null in any of the four columns are skipped rather than
                        // partly filled.
                        if ((dr != null) &&
                            !dr.IsNull("SecondaryId") &&
                            !dr.IsNull("Description") &&
                            !dr.IsNull("UserId") &&
                            !dr.IsNull("PermissionType")
                            )
                        {

                            er = new SpreadsheetFile();
                            // SecondaryId must hold Guid text; anything else throws, and that
                            // exception is logged and rethrown.
                            er.Id = new Guid(dr["SecondaryId"].ToString());
                            er.Description = dr["Description"].ToString();
                            er.PermissionType = (PermissionTypes)Convert.ToInt32(dr["PermissionType"].ToString());
                            er.UserId = Convert.ToInt32(dr["UserId"].ToString());

                            e.Add(er);
                        }
                    }
                    return e;
                }
                else
                    return null;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }    
}
