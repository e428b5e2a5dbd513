/*
 * Holds a printer's configuration for a terminal, with driver, port, report configuration,
 * redirection and copy count, and tracks edits by hashing every field. The constructor stamps
 * SyncStamp and then calls MarkForChanges, which stores the baseline; HasChanges recomputes the
 * hash and compares it with that baseline. A caller that loads values after construction can call
 * MarkForChanges again to make the loaded state the new baseline.
 */
using System;

namespace RalnoRa.Entities
{
    public class PrinterManagerBE
    {
        #region Fields

        private int _initialHashCode;

        private int _id;
        private string _description;
        private int _configId;
        private int _driverId;
        private string _driver;
        private string _port;
        private string _reportConfiguration;
        private int _redirected;
        private bool _usePrinter;
        private bool _invertPrinting;
        private int _terminal;
        private int _numberCopies;
        private DateTime _syncStamp;

        #endregion

        #region Constructors

        public PrinterManagerBE()
        {
            // Set before MarkForChanges so the stamp is part of the baseline; reversing the two
            // lines would make every new object report changes.
            _syncStamp = DateTime.Now;

            MarkForChanges();
        }

        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        public int ConfigId
        {
            get { return _configId; }
            set { _configId = value; }
        }

        public int DriverId
        {
            get { return _driverId; }
            set { _driverId = value; }
        }

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string ReportConfiguration
        {
            get { return _reportConfiguration; }
            set { _reportConfiguration = value; }
        }

        public int Redirected
        {
            get { return _redirected; }
            set { _redirected = value; }
        }

        public bool UsePrinter
        {
            get { return _usePrinter; }
            set { _usePrinter = value; }
        }

        public bool InvertPrinting
        {
            get { return _invertPrinting; }
            set { _invertPrinting = value; }
        }

        public int Terminal
        {
            get { return _terminal; }
            set { _terminal = value; }
        }

        public int NumberCopies
        {
            get { return _numberCopies; }
            set { _numberCopies = value; }
        }

        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Shallow copy including the baseline; all fields are values or immutable strings, so the
        /// copy is independent.
        /// </summary>
        public PrinterManagerBE Clone()
        {
            return (PrinterManagerBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Replaces the baseline with the current state's hash, so HasChanges is false after this
        /// call until a field changes.
        /// </summary>
        public void MarkForChanges()
        {
            _initialHashCode = ComputeStateHash();
        }

        /// <summary>
        /// Folds all thirteen tracked fields with 17 and 31 under unchecked: ints add directly,
        /// bools add 1 or 0, and null strings add 0. SyncStamp is included, so restamping alone
        /// counts as a change.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + _configId;
                hash = hash * 31 + _driverId;
                hash = hash * 31 + (_driver == null ? 0 : _driver.GetHashCode());
                hash = hash * 31 + (_port == null ? 0 : _port.GetHashCode());
                hash = hash * 31 + (_reportConfiguration == null ? 0 : _reportConfiguration.GetHashCode());
                hash = hash * 31 + _redirected;
                hash = hash * 31 + _usePrinter.GetHashCode();
                hash = hash * 31 + _invertPrinting.GetHashCode();
                hash = hash * 31 + _terminal;
                hash = hash * 31 + _numberCopies;
                // A DateTime's hash comes from its ticks, so a stamp that differs by only a
                // fraction of a second still changes the hash.
                hash = hash * 31 + _syncStamp.GetHashCode();
                return hash;
            }
        }

        #endregion
    }
}
