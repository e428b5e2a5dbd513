namespace RalnoRa.Entities {
    #region Using directives.
    using System;
    using System.Web;
    using System.Xml.Serialization;

    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    #endregion

    /// <summary>
    /// Holds the text to print for one printer order, linked to it through PrinterOrderId.
    /// </summary>
    public class PrinterQueueBE {

        #region Private fields.

        private int _initialHashCode;
        private Int32 _id;
        private Int32 _printerOrderId;
        private string _printText;
        #endregion

        #region Class constructors.
        public PrinterQueueBE() {
            // Baseline hash code for HasChanges, taken when the object is created.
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
        /// PrinterOrder Identifier
        /// </summary>
        public Int32 PrinterOrderId {
            get { return _printerOrderId; }
            set { _printerOrderId = value; }
        }

        public string PrintText {
            get { return _printText; }
            set { _printText = value; }
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public PrinterQueueBE Clone() {
            return (PrinterQueueBE) this.MemberwiseClone();
        }

        /// <summary>
        /// Method to check for any object change after it has been initialize.
        /// </summary>
        public bool HasChanges() {
            // True only when the field-based hash now differs from the one captured in the
            // constructor.
            if (_initialHashCode != ComputeStateHash())
                return true;

            return false;
        }

        private int ComputeStateHash() {
            unchecked {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _printerOrderId;
                hash = hash * 31 + (_printText == null ? 0 : _printText.GetHashCode());
                return hash;
            }
        }
        #endregion
    }
}
