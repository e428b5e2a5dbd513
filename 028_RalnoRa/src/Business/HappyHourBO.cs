/*
 * Maps happy-hour periods between the database and HappyHourBE. Single rows go through the Db
 * layer, while GetAllHappyHours reads the whole HappyHour table ordered by id and fills each
 * object column by column. A NULL column leaves its property at the default, except WeekDays,
 * where NULL means every day of the week.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class HappyHourBO
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that.
        /// </summary>
        private static HappyHourBO _instance;


        public HappyHourBO()
        {
        }

        #region Singleton

        /// <summary>
        /// Returns an instance of this BO
        /// </summary>
        public static HappyHourBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new HappyHourBO();
            }
            return _instance;
        }

        #endregion

        #region Fucntions DB

        /// <summary>
        /// Inserts a Happy Hour Period in database
        /// </summary>
        /// <param name="happyHour"> Object with all information about happy hour</param>
        public int DbInsert( HappyHourBE happyHour )
        {
            return Db.HappyHourInsert(happyHour);
        }


        /// <summary>
        /// Update Happy Hour in database
        /// </summary>
        /// <param name="happyHour"> Object with all information about happy hour</param>
        public int DbUpdate( HappyHourBE happyHour )
        {
            return Db.HappyHourUpdate(happyHour);
        }
        
        
        /// <summary>
        /// Deletes Happy Hour in database
        /// </summary>
        /// <param name="happyHour"> Object with all information about happy hour</param>
        public int DbDelete( HappyHourBE happyHour )
        {
            return Db.HappyHourDelete(happyHour);
        }

        /// <summary>
        /// Selcts an Happy Hour in database
        /// </summary>
        /// <param name="happyHourId"> The Id of the Happy Hour to be selected</param>
        public HappyHourBE DbSelect( int happyHourId )
        {
            return Db.HappyHourSelect(happyHourId);
        }

        /// <summary>
        /// Gets all Happy Hours in Base
        /// </summary>
        /// <returns>A list of all happy hours</returns>
        public List<HappyHourBE> GetAllHappyHours()
        {
            try
            {
                // A null table gives an empty list; any exception while reading or converting is
                // logged and returns null, so callers see either an empty list or null when
                // nothing is loaded.
                DataTable dt = Db.CurrentDatabase.GetDataTable("select * from HappyHour order by id;");

                List<HappyHourBE> list = new List<HappyHourBE>();
                if (dt != null)
                {
                    for (Int32 i = 0; i < dt.Rows.Count; i++)
                    {
                        HappyHourBE happyHourBE = new HappyHourBE();
                        DataRow row = dt.Rows[i];
                        // Id is read without a NULL check; Convert.ToInt32 on DBNull throws
                        // InvalidCastException, which ends in the catch and a null result for the
                        // whole list.
                        happyHourBE.Id = Convert.ToInt32(row["Id"]);

                        if (!row.IsNull("StartDate"))
                        {
                            // Dates and hours go through their text form and Convert.ToDateTime,
                            // which parses with the current culture.
                            happyHourBE.StartDate = Convert.ToDateTime(row["StartDate"].ToString());
                        }
                        if (!row.IsNull("EndDate"))
                        {
                            happyHourBE.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                        }
                        if (!row.IsNull("StartHour"))
                        {
                            happyHourBE.StartHour = Convert.ToDateTime(row["StartHour"].ToString());
                        }
                        if (!row.IsNull("EndHour"))
                        {
                            happyHourBE.EndHour = Convert.ToDateTime(row["EndHour"].ToString());
                        }
                        if (!row.IsNull("StartTerminal"))
                        {
                            happyHourBE.StartTerminal = Convert.ToInt32(row["StartTerminal"].ToString());
                        }
                        if (!row.IsNull("EndTerminal"))
                        {
                            happyHourBE.EndTerminal = Convert.ToInt32(row["EndTerminal"].ToString());
                        }
                        if (!row.IsNull("Price"))
                        {
                            // Decimal.ToInt32 truncates the parsed decimal toward zero, so a
                            // stored price of 2.75 becomes 2; a value beyond the Int32 range
                            // throws OverflowException.
                            happyHourBE.Price = System.Decimal.ToInt32(StringUtils.StringToDecimal(row["Price"].ToString()));
                        }
                        if (!row.IsNull("Name"))
                        {
                            happyHourBE.Name = row["Name"].ToString();
                        }
                        if (!row.IsNull("UseOSDate"))
                        {
                            happyHourBE.UseOSDate = StringUtils.StringToBool(row["UseOSDate"].ToString());
                        }
                        if (!row.IsNull("Inactive"))
                        {
                            happyHourBE.Inactive = StringUtils.StringToBool(row["Inactive"].ToString());
                        }

                        if (!row.IsNull("WeekDays"))
                        {
                            // The stored integer is cast straight to the WeekDay flags, so a
                            // combination of several days keeps every bit set.
                            happyHourBE.WeekDays = (WeekDay)Convert.ToInt32(row["WeekDays"].ToString());
                        }
                        else
                        {
                            // NULL falls back to all seven days, so the period applies on every
                            // day of the week.
                            happyHourBE.WeekDays = WeekDay.Monday | WeekDay.Tuesday | WeekDay.Wednesday | WeekDay.Thursday | WeekDay.Friday | WeekDay.Saturday | WeekDay.Sunday;
                        }
                        list.Add(happyHourBE);


                    }
                    return list;
                }
                else
                {
                    return list;
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);

                return null;
            }
        }
        #endregion

    }

}
