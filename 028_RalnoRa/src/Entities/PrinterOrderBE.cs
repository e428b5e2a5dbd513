namespace RalnoRa.Entities {
    #region Using directives.
    using System;
    using System.Web;
    using System.Xml.Serialization;

    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    #endregion

    /// <summary>
    /// Print job for a printer from a terminal, with a copy count and a flag marking it as selected
    /// to print.
    /// </summary>
    public class PrinterOrderBE {

        #region Private fields.

        private int _initialHashCode;
        private Int32 _id;
        private Int32 _printerId;
        private Int32 _terminalId;
        private Int32 _copies;
        private Boolean _toPrint;
        private Int32 _userId;
        #endregion

        #region Class constructors.
        public PrinterOrderBE() {
            // Records the hash code at construction so HasChanges can compare against it later.
            _initialHashCode = ComputeStateHash();
        }
        #endregion

        #region Public properties.
        /// <summary>
        /// Identifier
        /// </summary>
        public Int32 Id {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Printer Identifier
        /// </summary>
        public Int32 PrinterId {
            get { return _printerId; }
            set { _printerId = value; }
        }

        /// <summary>
        /// Terminal Identifier
        /// </summary>
        public Int32 TerminalId {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        /// <summary>
        /// Number of copies
        /// </summary>
        public Int32 Copies {
            get { return _copies; }
            set { _copies = value; }
        }


        /// <summary>
        /// Selected to print
        /// </summary>
        public Boolean ToPrint {
            get { return _toPrint; }
            set { _toPrint = value; }
        }

        /// <summary>
        /// User identifier
        /// </summary>
        public Int32 UserId {
            get { return _userId; }
            set { _userId = value; }
        }

        /// <summary>
        /// Kind of document printed, as the mobile printers' job queue names it
        /// </summary>
        public DeviceAuth.PrintJobDocumentType PrintJobDocumentType { get; set; }

        #endregion

        #region Public methods.

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public PrinterOrderBE Clone() {
            // Shallow copy: every field is copied as is, including the hash code recorded at
            // construction.
            return (PrinterOrderBE) this.MemberwiseClone();
        }

        /// <summary>
        /// Method to check for any object change after it has been initialize.
        /// </summary>
        public bool HasChanges() {
            // Reports a change only when the current hash code differs from the one recorded in
            // the constructor.
            if (_initialHashCode != ComputeStateHash())
                return true;

            return false;
        }

        private int ComputeStateHash() {
            unchecked {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _printerId;
                hash = hash * 31 + _terminalId;
                hash = hash * 31 + _copies;
                hash = hash * 31 + (_toPrint ? 1 : 0);
                hash = hash * 31 + _userId;
                return hash;
            }
        }
        #endregion
    }
}
