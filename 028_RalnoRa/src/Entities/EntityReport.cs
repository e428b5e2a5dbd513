using System;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class EntityReport
    {
        #region Fields
        /// <summary>
        /// ReportType identifies static reports, while ReportGuid identifies dynamic ones; which of
        /// the two is used depends on the caller.
        /// </summary>
        private Type _reportType;
        private Utils.GCReportType _gcReportType;
        private Utils.ReportCreationMode _creationMode;
        /// <summary>
        /// Starts empty rather than null, so a static report serializes its guid as an empty
        /// string.
        /// </summary>
        private String _reportGuid = String.Empty; 
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the EntityReport class
        /// </summary>
        public EntityReport()
        {
            
        } 
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the report type
        /// </summary>
        public Type ReportType
        {
            get { return _reportType; }
            set { _reportType = value; }
        }
        /// <summary>
        /// Gets or sets the report guid (used only for dynamic reports)
        /// </summary>
        public String ReportGuid
        {
            get { return _reportGuid; }
            set { _reportGuid = value; }
        }
        /// <summary>
        /// Gets or sets the GC Report Type
        /// </summary>
        public Utils.GCReportType GCReportType
        {
            get { return _gcReportType; }
            set { _gcReportType = value; }
        }
        /// <summary>
        /// Gets or sets the Report Creation Mode
        /// </summary>
        public Utils.ReportCreationMode CreationMode
        {
            get { return _creationMode; }
            set { _creationMode = value; }
        } 
        #endregion
    }
}
