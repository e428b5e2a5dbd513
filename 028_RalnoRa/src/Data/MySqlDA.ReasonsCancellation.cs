/*
 * Keeps the list of cancellation reasons, each ReasonsCancellationBE mapping to a
 * ReasonsCancellation row with Id and Description. Create, update and delete also pass the object
 * to ExtendableObjectDataProvider, so its extended data is saved or removed alongside the row.
 * Every write logs and rethrows on failure, and so does the single-row select, while the
 * select-all logs and returns null.
 */
using System;
using System.Data;
using MySql.Data.MySqlClient;
using System.Collections.Generic;

using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class MySqlDA
    {
        public int ReasonsCancellationInsert(ReasonsCancellationBE reasonsCancellation)
        {
            MySqlParameter[] dbPars = new MySqlParameter[1];

            // The new Id is taken as LAST_INSERT_ID() in the same batch, which is scoped to this
            // connection.
            const String queryInsert = @"Insert into ReasonsCancellation(
							Description)values(
							@p_description);select LAST_INSERT_ID();";

            try
            {
                ExtendableObjectDataProvider<ReasonsCancellationBE> eodp = new ExtendableObjectDataProvider<ReasonsCancellationBE>();
                // The extended-object save runs after the SQL insert, once the object has its
                // database Id.
                dbPars[0] = new MySqlParameter("@p_description", reasonsCancellation.Description);
                // The batch yields one row whose first column is the new Id. A null row means no
                // Id came back, and the method returns -1 without saving any extended data.
                DataRow drTemp = GetDataRow(queryInsert, dbPars);
                if (drTemp != null)
                {
                    // The Id is set on the caller's object before eodp.Save and stays set there
                    // after the call.
                    reasonsCancellation.Id = Convert.ToInt32(drTemp[0].ToString());
                    eodp.Save(reasonsCancellation, false); 
                    return reasonsCancellation.Id;
                }
                else return -1;
             
            }
            catch(Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        public int ReasonsCancellationUpdate(ReasonsCancellationBE reasonsCancellation)
        {
            MySqlParameter[] dbPars = new MySqlParameter[2];
            const String queryUpdate = @"Update ReasonsCancellation
									Set 
										Description = @p_description
									Where 
										Id = @p_id;";

            try
            {
                dbPars[0] = new MySqlParameter("@p_id", reasonsCancellation.Id);
                dbPars[1] = new MySqlParameter("@p_description", reasonsCancellation.Description);
                ExtendableObjectDataProvider<ReasonsCancellationBE> eodp = new ExtendableObjectDataProvider<ReasonsCancellationBE>();
                // Extended data is saved before the SQL update runs, so it is written even when no
                // row has this Id or the update then fails.
                eodp.Save(reasonsCancellation, false); 
                return ExecuteCommand(queryUpdate, dbPars);
            }
            catch(Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        public int ReasonsCancellationDelete(ReasonsCancellationBE reasonsCancellation)
        {
            MySqlParameter[] dbPars = new MySqlParameter[2];

            const String queryDelete = @"Delete from ReasonsCancellation
							Where
								Id = @p_id;";

            try
            {
                dbPars[0] = new MySqlParameter("@p_id", reasonsCancellation.Id);
                dbPars[1] = new MySqlParameter("@p_description", reasonsCancellation.Description);
                ExtendableObjectDataProvider<ReasonsCancellationBE> eodp = new ExtendableObjectDataProvider<ReasonsCancellationBE>();
                // The extended data is deleted first, so if the row delete then fails, the
                // extended data is already gone.
                eodp.Delete(reasonsCancellation);
                return ExecuteCommand(queryDelete, dbPars);
            }
            catch(Exception e)
            {
                Log.Write(e);
                throw e;
            }
        }

        /// <summary>
        /// Only Description is read from the row; the returned object's Id is the argument itself.
        /// Returns null when no row has that Id.
        /// </summary>
        public ReasonsCancellationBE ReasonsCancellationSelect(int reasonsCancellationId)
        {
	        MySqlParameter[] dbPars = new MySqlParameter[1];

			const String querySelect = @"Select 
						Description
					From 
						ReasonsCancellation
					Where
						Id = @p_id;";
			
			try{
                dbPars[0] = new MySqlParameter("@p_id", reasonsCancellationId);
                DataRow drTemp = GetDataRow(querySelect, dbPars);

                if (drTemp != null)
                {
                    ReasonsCancellationBE opTemp = new ReasonsCancellationBE();
                    opTemp.Id = reasonsCancellationId;

                    if (!drTemp.IsNull("Description")) opTemp.Description = drTemp["Description"].ToString();

                    return opTemp;
                }
                else return null;
            }
            catch(Exception e)
            {
                Log.Write(e);
                throw e;
            }
		}

        /// <summary>
        /// Returns every reason as a list, empty when the query yields no rows or a null DataTable.
        /// </summary>
        public List<ReasonsCancellationBE> ReasonsCancellationSelectAll()
        {
            List<ReasonsCancellationBE> reasonListTemp = new List<ReasonsCancellationBE>();

            const String querySelect = @"Select 
										Id, 
										Description
									From 
										ReasonsCancellation;";

            try
            {
                // The query goes through Db.CurrentDatabase rather than this instance's own
                // GetDataTable.
                DataTable opTemp = Db.CurrentDatabase.GetDataTable(querySelect);

                if (opTemp != null)
                {
                    for (int i = 0; i < opTemp.Rows.Count; i++)
                    {
                        DataRow drTemp = opTemp.Rows[i];

                        ReasonsCancellationBE opTemp2 = new ReasonsCancellationBE();
                        // Both columns are null-checked, so a NULL leaves that property at its
                        // default.
                        if (!drTemp.IsNull("Id")) opTemp2.Id = Convert.ToInt32(drTemp["Id"].ToString());
                        if (!drTemp.IsNull("Description")) opTemp2.Description = drTemp["Description"].ToString();
                       
                        reasonListTemp.Add(opTemp2);
                    }
                    return reasonListTemp;
                }
                else return reasonListTemp;
            }
            catch(Exception e)
            {
                // On error the method logs and returns null, so callers must handle both an empty
                // list and null.
                Log.Write(e);
                return null;
            }
        }
    }
}
