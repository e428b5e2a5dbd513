/*
 * Loads and stores report definitions kept in the Reports table. Single-row insert, update, delete
 * and select are handed straight to the static Db helpers. The list and dictionary readers run
 * their own queries through Db.CurrentDatabase and map each DataRow into a ReportBE by hand.
 * Callers reach the class through GetInstance, which hands back one shared object, though the
 * public constructor also allows separate ones. The readers return an empty collection when no
 * table comes back and null when anything throws, so callers must tell these two outcomes apart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ReportBO
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call and kept for the rest of the
        /// process.
        /// </summary>
        private static ReportBO _instance;

        public ReportBO()
        { }


        /// <summary>
        /// Creates the shared instance only when none exists yet, so every later call returns that
        /// same object.
        /// </summary>
        public static ReportBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ReportBO();
            }
            return _instance;
        }


        /// <summary>
        /// Passes the report to Db.ReportInsert and returns its integer result unchanged; update,
        /// delete and select below forward to Db in the same way.
        /// </summary>
        public int DbInsert(ReportBE report)
        {
            return Db.ReportInsert(report);
        }

        public int DbUpdate(ReportBE report)
        {
            return Db.ReportUpdate(report);
        }

        public int DbDelete(ReportBE report)
        {
            return Db.ReportDelete(report);
        }

        public ReportBE DbSelect(int reportId)
        {
            return Db.ReportSelect(reportId);
        }


        /// <summary>
        /// Returns the reports for one terminal, ordered by Id, with the terminal number written
        /// into the SQL text. TerminalId is not read back from the rows, so each ReportBE keeps
        /// whatever TerminalId it starts with. A null DataTable yields an empty list, while any
        /// exception is logged and null is returned instead.
        /// </summary>
        public List<ReportBE> GetAllReports(int terminalId)
        {

            try
            {
                DataTable dtRead = Db.CurrentDatabase.GetDataTable("select * from Reports where TerminalId=" + terminalId + " order by id;");
                List<ReportBE> report = new List<ReportBE>();
                if (dtRead != null)
                {
                    for (int i = 0; i < dtRead.Rows.Count; i++)
                    {
                        DataRow row = dtRead.Rows[i];
                        ReportBE aux = new ReportBE();
                        // Id is converted without a null check, so a row with a null Id throws and
                        // the whole call ends in the catch with null.
                        aux.Id = Convert.ToInt32(row["Id"]);
                        // Nullable columns are copied only when present; otherwise the ReportBE
                        // keeps its own value for that property.
                        if (!row.IsNull("Name"))
                        {
                            aux.Name = Convert.ToString(row["Name"].ToString());
                        }
                        if (!row.IsNull("ReportURI"))
                        {
                            aux.ReportURI = Convert.ToString(row["ReportURI"].ToString());
                        }
                        if (!row.IsNull("Visible"))
                        {
                            aux.Visible = DbUtil.GetBoolean(row["Visible"]);
                        }
                        if (!row.IsNull("Parameters"))
                        {
                            aux.Parameters = Convert.ToString(row["Parameters"].ToString());
                        }
                        report.Add(aux);
                    }
                    return report;
                }
                return report;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }


        /// <summary>
        /// Uses the same mapping as the overload above, but over every terminal, and this one also
        /// fills TerminalId from the row.
        /// </summary>
        public List<ReportBE> GetAllReports()
        {

            try
            {
                DataTable dtRead = Db.CurrentDatabase.GetDataTable("select * from Reports order by id;");
                List<ReportBE> report = new List<ReportBE>();
                if (dtRead != null)
                {
                    for (int i = 0; i < dtRead.Rows.Count; i++)
                    {
                        DataRow row = dtRead.Rows[i];
                        ReportBE aux = new ReportBE();
                        aux.Id = Convert.ToInt32(row["Id"]);
                        if (!row.IsNull("Name"))
                        {
                            aux.Name = Convert.ToString(row["Name"].ToString());
                        }
                        if (!row.IsNull("ReportURI"))
                        {
                            aux.ReportURI = Convert.ToString(row["ReportURI"].ToString());
                        }
                        if (!row.IsNull("Visible"))
                        {
                            aux.Visible = DbUtil.GetBoolean(row["Visible"]);
                        }
                        if (!row.IsNull("Parameters"))
                        {
                            aux.Parameters = Convert.ToString(row["Parameters"].ToString());
                        }
                        if (!row.IsNull("TerminalId"))
                        {
                            aux.TerminalId = Convert.ToInt32(row["TerminalId"].ToString());
                        }
                        report.Add(aux);
                    }
                    return report;
                }
                return report;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }

        /// <summary>
        /// Builds a lookup of all reports keyed by Name, a comma and TerminalId; for example, a
        /// report named Sales on terminal 3 gets the key "Sales,3". A null Name gives a key that
        /// starts with the comma. Dictionary.Add throws on a repeated key, so two rows with the
        /// same name and terminal send the call into the catch, which logs the error and returns
        /// null.
        /// </summary>
        public Dictionary<string, ReportBE> GetDicAllReports()
        {

            try
            {
                DataTable dtRead = Db.CurrentDatabase.GetDataTable("select * from Reports order by id;");
                Dictionary<string, ReportBE> dicReport = new Dictionary<string, ReportBE>();
            
                if (dtRead != null)
                {
                    for (int i = 0; i < dtRead.Rows.Count; i++)
                    {
                        DataRow row = dtRead.Rows[i];
                        ReportBE aux = new ReportBE();
                        aux.Id = Convert.ToInt32(row["Id"]);
                        if (!row.IsNull("Name"))
                        {
                            aux.Name = Convert.ToString(row["Name"].ToString());
                        }
                        if (!row.IsNull("ReportURI"))
                        {
                            aux.ReportURI = Convert.ToString(row["ReportURI"].ToString());
                        }
                        if (!row.IsNull("Visible"))
                        {
                            aux.Visible = DbUtil.GetBoolean(row["Visible"]);
                        }
                        if (!row.IsNull("Parameters"))
                        {
                            aux.Parameters = Convert.ToString(row["Parameters"].ToString());
                        }
                        if (!row.IsNull("TerminalId"))
                        {
                            aux.TerminalId = Convert.ToInt32(row["TerminalId"].ToString());
                        }
                        dicReport.Add(aux.Name + "," + aux.TerminalId, aux );
                    }
                    return dicReport;
                }
                return dicReport;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }

        }



    }
}
