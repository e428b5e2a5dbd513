using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads and writes table Reports: the reports and document templates each terminal offers (name, template file,
    /// parameters, shown or not).
    /// </summary>
    public class ReportProvider
    {
        private const string Columns = "Id, Name, ReportURI, Parameters, Visible, TerminalId";
        private readonly DbUniversal _currentDb;

        public ReportProvider() : this(Db.CurrentDatabase)
        {
        }

        public ReportProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>The reports of a terminal, in the order they were added.</summary>
        public List<ReportBE> GetAll(int terminalId)
        {
            return Read("SELECT " + Columns + " FROM Reports WHERE TerminalId = @p_terminalId ORDER BY Id;", _currentDb.CreateParameter("@p_terminalId", terminalId));
        }

        /// <summary>The reports of every terminal, in the order they were added.</summary>
        public List<ReportBE> GetAll()
        {
            return Read("SELECT " + Columns + " FROM Reports ORDER BY Id;");
        }

        /// <summary>The report with this Id, or null.</summary>
        public ReportBE Get(int id)
        {
            List<ReportBE> reports = Read("SELECT " + Columns + " FROM Reports WHERE Id = @p_id;", _currentDb.CreateParameter("@p_id", id));
            return reports.Count > 0 ? reports[0] : null;
        }

        /// <summary>Every report by "Name,TerminalId" (the last of a name on a terminal wins).</summary>
        public Dictionary<string, ReportBE> GetDicAllReports()
        {
            var reports = new Dictionary<string, ReportBE>();
            foreach (ReportBE report in Read("SELECT " + Columns + " FROM Reports ORDER BY Id;"))
                reports[report.Name + "," + report.TerminalId] = report;
            return reports;
        }

        /// <summary>Adds the report and gives it its new Id.</summary>
        public bool Insert(ReportBE report)
        {
            bool inserted = _currentDb.ExecuteCommand("INSERT INTO Reports (Name, ReportURI, Parameters, Visible, TerminalId) VALUES (@p_name, @p_reportURI, @p_parameters, @p_visible, @p_terminalId);",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_name", report.Name),
                    _currentDb.CreateParameter("@p_reportURI", report.ReportURI),
                    _currentDb.CreateParameter("@p_parameters", report.Parameters),
                    _currentDb.CreateParameter("@p_visible", report.Visible),
                    _currentDb.CreateParameter("@p_terminalId", report.TerminalId)
                }) == 1;
            if (inserted)
                report.Id = Convert.ToInt32(_currentDb.ExecuteScalarCommand("SELECT MAX(Id) FROM Reports;"));
            return inserted;
        }

        /// <summary>Stores the report's name, template, parameters, visibility and terminal under its Id.</summary>
        public bool Update(ReportBE report)
        {
            return _currentDb.ExecuteCommand("UPDATE Reports SET Name = @p_name, ReportURI = @p_reportURI, Parameters = @p_parameters, Visible = @p_visible, TerminalId = @p_terminalId WHERE Id = @p_id;",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_name", report.Name),
                    _currentDb.CreateParameter("@p_reportURI", report.ReportURI),
                    _currentDb.CreateParameter("@p_parameters", report.Parameters),
                    _currentDb.CreateParameter("@p_visible", report.Visible),
                    _currentDb.CreateParameter("@p_terminalId", report.TerminalId),
                    _currentDb.CreateParameter("@p_id", report.Id)
                }) == 1;
        }

        public bool Delete(ReportBE report)
        {
            return _currentDb.ExecuteCommand("DELETE FROM Reports WHERE Id = @p_id;", new IDbDataParameter[] { _currentDb.CreateParameter("@p_id", report.Id) }) == 1;
        }

        private List<ReportBE> Read(string sql, params IDbDataParameter[] parameters)
        {
            var reports = new List<ReportBE>();
            DataTable data = _currentDb.GetDataTable(sql, parameters);
            foreach (DataRow row in (data ?? new DataTable()).Rows)
            {
                reports.Add(new ReportBE
                {
                    Id = Convert.ToInt32(row["Id"]),
                    Name = row["Name"] as string,
                    ReportURI = row["ReportURI"] as string,
                    Parameters = row["Parameters"] as string ?? string.Empty,
                    Visible = !row.IsNull("Visible") && Convert.ToBoolean(row["Visible"]),
                    TerminalId = row.IsNull("TerminalId") ? 0 : Convert.ToInt32(row["TerminalId"])
                });
            }
            return reports;
        }
    }
}
