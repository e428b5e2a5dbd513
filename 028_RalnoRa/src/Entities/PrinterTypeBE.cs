/*
 * Holds a printer type as an integer identifier and a description, exposed through plain get/set
 * properties with no checks.
 */
namespace RalnoRa.Entities {
    #region Using directives.
    using System;
    using System.Xml.Serialization;

    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    #endregion

    public class PrinterTypeBE {

        #region Private fields.

        private Int32 _id;
        private string _description;
        #endregion

        #region Class constructors.
        /// <summary>
        /// Sets nothing, so Id reads 0 and Description reads null until they are assigned.
        /// </summary>
        public PrinterTypeBE() { }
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
        /// Printer type description.
        /// </summary>
        public string Description {
            get { return _description; }
            set { _description = value; }
        }
        #endregion
    }
}
