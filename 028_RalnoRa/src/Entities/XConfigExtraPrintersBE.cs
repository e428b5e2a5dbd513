/*
 * Holds one extra-printer configuration row and tracks whether it was edited. The constructor
 * stores a hash of all eight fields, HasChanges recomputes that hash and compares the two, and
 * Clone copies every field, including the stored hash. DriverHolder and FunctionNameHolder turn
 * the numeric strings held in Driver and FunctionName into display text.
 */
using System;
using System.Drawing.Design;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class XConfigExtraPrintersBE
    {
        /// <summary>
        /// _initialHashCode is the baseline for HasChanges. Nothing in this class resets it after
        /// construction.
        /// </summary>
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection
        private int _configId;
        private int _terminalId;
        private string _driver;
        private string _port;
        private string _functionName;        
        private string _report;
        private int _printerId;

        #endregion

        /// <summary>
        /// Captures the hash code at construction so HasChanges can compare against it later. The
        /// hash is computed from the field values.
        /// </summary>
        public XConfigExtraPrintersBE()
        {
            // This runs before any property is set, so the baseline is the all-default state of
            // zeros and nulls. Any later assignment that changes the hash counts as a change,
            // including assignments made right after construction.
            _initialHashCode = ComputeStateHash();
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int ConfigId
        {
            get { return _configId; }
            set { _configId = value; }
        }

        public int TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        public string Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string FunctionName
        {
            get { return _functionName; }
            set { _functionName = value; }
        }

        

        public string Report
        {
            get { return _report; }
            set { _report = value; }
        }

        public int PrinterId
        {
            get { return _printerId; }
            set { _printerId = value; }
        }

        public string DriverHolder
        {
            get
            {
                 // Convert.ToInt32 turns a null _driver into 0, so null selects the first driver
                 // entry. A non-numeric string throws FormatException, and a negative number
                 // returns an empty string.
                 if (Convert.ToInt32(_driver)>=0)
                     return GlobalVars.KitchenPrintersDriversList[Convert.ToInt32(_driver)];
                 return "";
            }
        }

        public string FunctionNameHolder
        {
            get
            {
                // FunctionName is parsed as an integer. 0 gives "SCONTA", and so does a null
                // string, because Convert.ToInt32 turns it into 0. 1 gives "FCONTA", any other
                // number gives "OUTRAS", and non-numeric text throws FormatException.
                switch (Convert.ToInt32(_functionName))
                {
                    case 0:
                        return "SCONTA";
                    case 1:
                        return "FCONTA";
                    default:
                         return "OUTRAS";
                }
            }
        }
        

        #endregion

        public XConfigExtraPrintersBE Clone()
        {
            return (XConfigExtraPrintersBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash()
        {
            // unchecked lets the multiply-add wrap on overflow instead of throwing. Each field is
            // mixed in as hash * 31 + value, and a null string adds 0.
            unchecked
            {
                int hash = 17;
                // Field order sets each field's weight. _id is multiplied by 31 seven more times,
                // so raising it by 1 shifts the result by 31^7 (wrapped), while raising _printerId
                // by 1 shifts it by exactly 1.
                hash = hash * 31 + _id;
                hash = hash * 31 + _configId;
                hash = hash * 31 + _terminalId;
                hash = hash * 31 + (_driver == null ? 0 : _driver.GetHashCode());
                hash = hash * 31 + (_port == null ? 0 : _port.GetHashCode());
                hash = hash * 31 + (_functionName == null ? 0 : _functionName.GetHashCode());
                hash = hash * 31 + (_report == null ? 0 : _report.GetHashCode());
                hash = hash * 31 + _printerId;
                return hash;
            }
        }

    }
}
