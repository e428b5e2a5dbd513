/*
 * Keeps happy-hour records in step with the database. DbInsert, DbUpdate and DbDelete pass a
 * HappyHourBE, and DbSelect an id, straight to matching Db calls and return their results
 * unchanged. GetAllHappyHours reads the whole HappyHour table and builds one entity per row.
 * GetInstance creates one shared object on its first call, though the public constructor still
 * lets callers make others, and no instance holds state.
 */
using System;
using System.Collections.Generic;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using RalnoRa.Data;


namespace RalnoRa.Business
{        
    public class HappyHourBO
    {
        // Singleton
        private static HappyHourBO _instance;

        public static HappyHourBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new HappyHourBO();
            }
            return _instance;
        }

        // Construtor
        public HappyHourBO()
        {
        }

        public int DbInsert(HappyHourBE happyHour)
        {
            return Db.HappyHourInsert(happyHour);
        }

        public int DbUpdate(HappyHourBE happyHour)
        {
            return Db.HappyHourUpdate(happyHour);
        }

        public int DbDelete(HappyHourBE happyHour)
        {
            return Db.HappyHourDelete(happyHour);
        }

        public HappyHourBE DbSelect(int happyHourId)
        {
            return Db.HappyHourSelect(happyHourId);
        }

        /// <summary>
        /// Returns the rows in id order. It returns an empty list when GetDataTable gives null.
        /// When any read or conversion throws, it logs the exception and returns null, so one
        /// malformed row loses the whole result, not just that row.
        /// </summary>
        public List<HappyHourBE> GetAllHappyHours()
        {
            try
            {
                DataTable dt = Db.CurrentDatabase.GetDataTable("select * from HappyHour order by id;");
                List<HappyHourBE> list = new List<HappyHourBE>();

                if (dt != null)
                {
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        HappyHourBE happyHour = new HappyHourBE();
                        DataRow row = dt.Rows[i];

                        // Id is the only column converted without a null check. Every other
                        // property keeps its default when its column is DB null.
                        happyHour.Id = Convert.ToInt32(row["Id"]);
                        // Date and hour columns are turned into text and parsed back with
                        // Convert.ToDateTime, so the parse follows the current culture.
                        if (!row.IsNull("StartDate"))
                            happyHour.StartDate = Convert.ToDateTime(row["StartDate"].ToString());
                        if (!row.IsNull("EndDate"))
                            happyHour.EndDate = Convert.ToDateTime(row["EndDate"].ToString());
                        if (!row.IsNull("StartHour"))
                            happyHour.StartHour = Convert.ToDateTime(row["StartHour"].ToString());
                        if (!row.IsNull("EndHour"))
                            happyHour.EndHour = Convert.ToDateTime(row["EndHour"].ToString());
                        if (!row.IsNull("StartTerminal"))
                            happyHour.StartTerminal = Convert.ToInt32(row["StartTerminal"].ToString());
                        if (!row.IsNull("EndTerminal"))
                            happyHour.EndTerminal = Convert.ToInt32(row["EndTerminal"].ToString());
                        // Price is parsed as a decimal and then cut to a whole number by
                        // decimal.ToInt32, which drops the fraction, so 12.75 is stored as 12.
                        if (!row.IsNull("Price"))
                            happyHour.Price = decimal.ToInt32(StringUtils.StringToDecimal(row["Price"].ToString()));
                        if (!row.IsNull("Name"))
                            happyHour.Name = row["Name"].ToString();
                        if (!row.IsNull("UseOSDate"))
                            happyHour.UseOSDate = StringUtils.StringToBool(row["UseOSDate"].ToString());
                        if (!row.IsNull("Inactive"))
                            happyHour.Inactive = StringUtils.StringToBool(row["Inactive"].ToString());
                        // The stored integer is cast to the WeekDay flags as it is. A null column
                        // enables every day from Monday to Sunday.
                        if (!row.IsNull("WeekDays"))
                            happyHour.WeekDays = (WeekDay) Convert.ToInt32(row["WeekDays"].ToString());
                        else
                            happyHour.WeekDays = WeekDay.Monday|WeekDay.Tuesday|WeekDay.Wednesday|WeekDay.Thursday|WeekDay.Friday|WeekDay.Saturday|WeekDay.Sunday;

                      

                        list.Add(happyHour);
                    }

                    return list;
                }
                else
                    return list;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

    }
}
