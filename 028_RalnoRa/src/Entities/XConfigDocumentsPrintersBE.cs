/*
 * Stores one printing assignment: function name and parameter, printer and terminal ids, report,
 * driver name and id, port and sync time, plus two holder values for display. Change tracking is
 * content-based. ComputeContentHash folds ten fields into one integer, the constructor records it
 * after setting defaults, and HasChanges recomputes it and compares. Clone is a shallow copy that
 * also copies the snapshot.
 */
using System;

namespace RalnoRa.Entities
{
    public class XConfigDocumentsPrintersBE
    {
        private int _initialHashCode;
        private int _id;
        private string _functionName;
        private int _printerId;
        private int _terminalId;
        private string _report;
        private string _printerDriver;
        private int _printerDriverId;
        private string _printerPort;
        private DateTime _syncStamp;
        private string _functionParameter;

        /// <summary>
        /// Both holder fields are left out of ComputeContentHash, so setting NumberCopiesHolder or
        /// PrinterDriverDescriptionHolder never makes HasChanges return true.
        /// </summary>
        private int _numberCopiesHolder;
        private string _printerDriverDescriptionHolder;

        /// <summary>
        /// SyncStamp and FunctionParameter are given defaults first, so FunctionParameter starts
        /// as an empty string rather than null. The hash snapshot is then taken.
        /// </summary>
        public XConfigDocumentsPrintersBE()
        {
            _syncStamp = DateTime.Now;
            _functionParameter = "";
            _initialHashCode = ComputeContentHash();
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string FunctionName
        {
            get { return _functionName; }
            set { _functionName = value; }
        }

        public int PrinterId
        {
            get { return _printerId; }
            set { _printerId = value; }
        }

        public int TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }

        public string Report
        {
            get { return _report; }
            set { _report = value; }
        }

        public string PrinterDriver
        {
            get { return _printerDriver; }
            set { _printerDriver = value; }
        }

        public int PrinterDriverId
        {
            get { return _printerDriverId; }
            set { _printerDriverId = value; }
        }

        public string PrinterPort
        {
            get { return _printerPort; }
            set { _printerPort = value; }
        }

        /// <summary>
        /// SyncStamp is part of the content hash, so assigning it a different value after
        /// construction counts as a change.
        /// </summary>
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public string FunctionParameter
        {
            get { return _functionParameter; }
            set { _functionParameter = value; }
        }

        public int NumberCopiesHolder
        {
            get { return _numberCopiesHolder; }
            set { _numberCopiesHolder = value; }
        }

        public string PrinterDriverDescriptionHolder
        {
            get { return _printerDriverDescriptionHolder; }
            set { _printerDriverDescriptionHolder = value; }
        }

        #region Functions
        /// <summary>
        /// Also copies _initialHashCode, so HasChanges on the clone compares against the original's
        /// constructor snapshot, not against the state at cloning.
        /// </summary>
        public XConfigDocumentsPrintersBE Clone()
        {
            return (XConfigDocumentsPrintersBE)MemberwiseClone();
        }

        /// <summary>
        /// Returns true only when the content hash now differs from the constructor snapshot.
        /// </summary>
        public bool HasChanges()
        {
            // Recomputes over the current field values. Two different contents can share a hash
            // value, and in that case a change is not reported.
            if (_initialHashCode != ComputeContentHash()) return true;
            return false;

        }

        /// <summary>
        /// Polynomial hash with seed 17 and multiplier 31 over ten fields in a fixed order, in
        /// which null strings contribute 0. Changing the terms changes the results, so snapshot and
        /// recomputation must always use this same method.
        /// </summary>
        private int ComputeContentHash()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing, even when
            // the project enables checked arithmetic.
            unchecked
            {
                int hash = 17;
                // For example, Id 5 gives 17*31+5 = 532 after this step, and the next step starts
                // from 532*31 = 16492 before adding the FunctionName term.
                hash = hash * 31 + _id;
                hash = hash * 31 + (_functionName == null ? 0 : _functionName.GetHashCode());
                hash = hash * 31 + _printerId;
                hash = hash * 31 + _terminalId;
                hash = hash * 31 + (_report == null ? 0 : _report.GetHashCode());
                hash = hash * 31 + (_printerDriver == null ? 0 : _printerDriver.GetHashCode());
                hash = hash * 31 + _printerDriverId;
                hash = hash * 31 + (_printerPort == null ? 0 : _printerPort.GetHashCode());
                hash = hash * 31 + _syncStamp.GetHashCode();
                hash = hash * 31 + (_functionParameter == null ? 0 : _functionParameter.GetHashCode());
                return hash;
            }
        }
        #endregion
    }
}
