/*
 * Holds the export dialog's remembered defaults, which ConfigHelper loads and saves under one
 * name; until they are set, the flags are false and the path is null.
 */
using System;

namespace RalnoRa.GC.Views
{
    public class BankRemittanceExportSettings
    {
        private bool _groupByDate;

        /// <summary>
        /// Copied to and from the view model's GroupByDueDate.
        /// </summary>
        public bool GroupByDate
        {
            get { return _groupByDate; }
            set { _groupByDate = value; }
        }
        private bool _excludeChars;

        public bool ExcludeChars
        {
            get { return _excludeChars; }
            set { _excludeChars = value; }
        }
        private string _path;

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }
      
    }
}
