/*
 * Carries everything needed to show, export and print one report. That covers its query, name,
 * graph path, column lists, date range, frames, report variables and an A4 report definition. It
 * also keeps separate DataTables for display, export, regular printing and A4 printing. Every
 * property just stores and returns a reference, with no computation or checks.
 */
namespace RalnoRa.Entities
{
    #region Using directives
    using System;
    using System.Collections.Generic;
    using System.Data;
    #endregion
    /// <summary>
    /// Class of Report information of columns and datatable
    /// </summary>
    public class ReportInfoBE
    {
        #region Private fields
        private string _reportQuery;
        private string _name;
        private string _graphPath;
        private string[] _columns;
        private DateTime _endDate;
        private DateTime _startDate;
        private List<ReportFrame> _documents;
        private DataTable _reportDataTable;
        private DataTable _exportDataTable;
        private DataTable _printDataTable;
        private string[] _pdfColumnConfiguration;
        private Dictionary<string, string> _reportVars;
        private ReportBE _reportA4;
        private DataTable _printDataTableA4;
        #endregion

        #region Constructors

        /// <summary>
        /// Assigns nothing, so every reference property reads null until a caller sets it.
        /// </summary>
        public ReportInfoBE()
        {
        }
        #endregion

        #region Properties

        public List<ReportFrame> Documents
        {
            get { return _documents; }
            set { _documents = value; }
        }

        /// <summary>
        /// Returns the stored table itself, so callers that modify it change the table held here.
        /// </summary>
        public DataTable DataTable
        {
            get { return _reportDataTable; }
            set { _reportDataTable = value; }
        }
        
        public DataTable ExportdataTable
        {
            get { return _exportDataTable; }
            set { _exportDataTable = value; }
        }
        
        public DataTable PrintDataTable
        {
            get { return _printDataTable; }
            set { _printDataTable = value; }
        }
        
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string GraphPath
        {
            get { return _graphPath; }
            set { _graphPath = value; }
        }

        public string[] Columns
        {
            get { return _columns; }
            set { _columns = value; }
        }

        /// <summary>
        /// StartDate and EndDate read DateTime.MinValue until they are assigned.
        /// </summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set { _startDate = value; }
        }

        public DateTime EndDate
        {
            get { return _endDate; }
            set { _endDate = value; }
        }

        /// <summary>
        /// Stored separately from Columns; setting one does not fill in the other.
        /// </summary>
        public string[] PDFColumnConfiguration
        {
            get { return _pdfColumnConfiguration; }
            set { _pdfColumnConfiguration = value; }
        }

        /// <summary>
        /// Starts null, so callers must assign a dictionary before adding entries through this
        /// property.
        /// </summary>
        public Dictionary<string, string> ReportVars
        {
            get { return _reportVars; }
            set { _reportVars = value; }
        }

        public string ReportQuery {
            get { return _reportQuery; }
            set { _reportQuery = value; }
        }

        public ReportBE ReportA4
        {
            get { return _reportA4; }
            set { _reportA4 = value; }
        }

        /// <summary>
        /// Kept apart from PrintDataTable, so the A4 output and the regular print output can hold
        /// different tables.
        /// </summary>
        public DataTable PrintDataTableA4
        {
            get { return _printDataTableA4; }
            set { _printDataTableA4 = value; }
        }
        #endregion
    }
}
