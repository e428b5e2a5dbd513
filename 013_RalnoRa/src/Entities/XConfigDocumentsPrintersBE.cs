/*
 * Holds one printer assignment for a function and terminal, with report, driver, port and copy
 * settings, and tracks whether it has been edited. The constructor sets defaults and then stores a
 * baseline from ComputeStateHash. HasChanges recomputes that hash over the stored fields and
 * compares it to the baseline. MobileDeviceData and SaveDocuments are outside the hash, so edits
 * to them are never reported as changes.
 */
using Newtonsoft.Json;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.Utils;
using System;
using System.ComponentModel;

namespace RalnoRa.Entities

{
    /// <summary>
    /// Entity for configDocumentsPrinters
    /// </summary>
    public class XConfigDocumentsPrintersBE
    {
        /// <summary>
        /// Baseline hash set in the constructor; Clone copies it, so a clone is compared against
        /// the state its source had when the source was constructed.
        /// </summary>
        int _initialHashCode;

        int _id;
        string _functionName;
        int _printerId;
        int _terminalId;
        string _report;
        string _printerDriver;
        int _printerDriverId;
        string _printerPort;
        DateTime _syncStamp;
        string _functionParameter;
        int _numberCopiesHolder;
        string _printerDriverDescriptionHolder;

        /// <summary>
        /// Left out of Newtonsoft JSON serialization.
        /// </summary>
        [JsonIgnore]
        public MobileDevicePrintJobDeviceData MobileDeviceData { get; set; }


        /// <summary>
        /// Constructor class
        /// </summary>
        public XConfigDocumentsPrintersBE()
        {
            // Defaults to the local time of construction, which becomes part of the baseline hash.
            _syncStamp = DateTime.Now;
            _functionParameter = "";
            MobileDeviceData = null;
            // Must run after all the defaults above are assigned; computing it earlier would make
            // those defaults count as a change.
            _initialHashCode = ComputeStateHash();
        }


        /// <summary>
        /// Id
        /// </summary>
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// FunctionName
        /// </summary>        
        public string FunctionName
        {
            get { return _functionName; }
            set { _functionName = value; }
        }


        /// <summary>
        /// PrinterId
        /// </summary>
        public int PrinterId
        {
            get { return _printerId; }
            set { _printerId = value; }
        }


        /// <summary>
        /// TerminalId
        /// </summary>        
        public int TerminalId
        {
            get { return _terminalId; }
            set { _terminalId = value; }
        }


        /// <summary>
        /// Report
        /// </summary>        
        public string Report
        {
            get { return _report; }
            set { _report = value; }
        }


        /// <summary>
        /// The name of the printer
        /// </summary>        
        public string PrinterDriver
        {
            get { return _printerDriver; }
            set { _printerDriver = value; }
        }


        /// <summary>
        /// Printer driver
        /// </summary>        
        public int PrinterDriverId
        {
            get { return _printerDriverId; }
            set { _printerDriverId = value; }
        }


        /// <summary>
        /// Printer port
        /// </summary>        
        public string PrinterPort
        {
            get { return _printerPort; }
            set { _printerPort = value; }
        }


        /// <summary>
        /// Sync stamp
        /// </summary>        
        public System.DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }


        /// <summary>
        /// Function parameter
        /// </summary>        
        public string FunctionParameter
        {
            get { return _functionParameter; }
            set { _functionParameter = value; }
        }


        /// <summary>
        /// The printed documents are also saved as images (the export printer of the function).
        /// </summary>
        public bool SaveDocuments { get; set; }


        /// <summary>
        /// HOLDER - NumberCopies for printers
        /// </summary>        
        public int NumberCopiesHolder
        {
            get { return _numberCopiesHolder; }
            set { _numberCopiesHolder = value; }
        }


        /// <summary>
        /// PrinterDriver Description - HOLDER
        /// </summary>        
        public string PrinterDriverDescriptionHolder
        {
            get { return _printerDriverDescriptionHolder; }
            set { _printerDriverDescriptionHolder = value; }
        }


        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public XConfigDocumentsPrintersBE Clone()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares the same MobileDeviceData
            // instance.
            return (XConfigDocumentsPrintersBE)this.MemberwiseClone();
        }


        /// <summary>
        /// Return true if there are changes from the entity
        /// </summary>
        /// <returns></returns>
        public bool HasChanges()
        {
            // Identical hashes read as unchanged, so a collision between two different states
            // hides an edit.
            if (_initialHashCode != ComputeStateHash())
                return true;
            else
                return false;
        }


        private int ComputeStateHash()
        {
            // unchecked lets the multiply-and-add wrap on overflow instead of throwing where
            // checked arithmetic is turned on.
            unchecked
            {
                // Starts at 17 and folds in each field as hash * 31 + value; for example, _id 2
                // gives 17 * 31 + 2 = 529 before the next field is added.
                int hash = 17;
                hash = hash * 31 + _id;
                // Null strings add 0, so a null and a string whose hash code is 0 cannot be told
                // apart. String hash codes can differ between process runs on some .NET runtimes,
                // so this value only means something within one object's lifetime, which is how
                // HasChanges uses it.
                hash = hash * 31 + (_functionName == null ? 0 : _functionName.GetHashCode());
                hash = hash * 31 + _printerId;
                hash = hash * 31 + _terminalId;
                hash = hash * 31 + (_report == null ? 0 : _report.GetHashCode());
                hash = hash * 31 + (_printerDriver == null ? 0 : _printerDriver.GetHashCode());
                hash = hash * 31 + _printerDriverId;
                hash = hash * 31 + (_printerPort == null ? 0 : _printerPort.GetHashCode());
                hash = hash * 31 + _syncStamp.GetHashCode();
                hash = hash * 31 + (_functionParameter == null ? 0 : _functionParameter.GetHashCode());
                hash = hash * 31 + _numberCopiesHolder;
                hash = hash * 31 + (_printerDriverDescriptionHolder == null ? 0 : _printerDriverDescriptionHolder.GetHashCode());
                return hash;
            }
        }


    }

}
