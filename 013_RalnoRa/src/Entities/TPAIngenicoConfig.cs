/*
 * Holds serial-line settings and receipt-printing choices for a payment device as plain get/set
 * properties over private fields, with no checks. The constructor sets the defaults: configuration
 * off, 19200 baud, 8 data bits, parity 0, 1 stop bit, printing by the TPA option, and asking
 * before the merchant receipt is printed.
 */
using System.Data.SqlClient;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class TPAIngenicoConfig
    {
        bool _useTPAConfiguration;
        /// <summary>
        /// No default is set here, so Port stays null until assigned. PaymentTypeId and
        /// DokPrinterId also stay 0 until assigned.
        /// </summary>
        string _port;
        int _baud;
        int _dataBits;
        int _parity;
        int _stopBits;
        TPAPrintOption _printMode;
        TPAPrintMerchantReceiptOption _printMerchantReceiptOption;
        int _paymentTypeId;
        int _dokPrinterId;

        /// <summary>
        /// The setters do no range checks, so a fresh object reads back exactly these values until
        /// a caller changes them.
        /// </summary>
        public TPAIngenicoConfig()
        {
            _useTPAConfiguration = false;
            _baud = 19200;
            _dataBits = 8;
            _parity = 0;
            _stopBits = 1;
            _printMode = TPAPrintOption.TPA;
            _printMerchantReceiptOption = TPAPrintMerchantReceiptOption.AskToPrint;
        }

        public bool UseTPAConfiguration
        {
            get { return _useTPAConfiguration; }
            set { _useTPAConfiguration = value; }
        }
        

        public string Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public int Baud
        {
            get { return _baud; }
            set { _baud = value; }
        }

        public int DataBits
        {
            get { return _dataBits; }
            set { _dataBits = value; }
        }

        /// <summary>
        /// Kept as a raw int, and this class gives its values no meaning.
        /// </summary>
        public int Parity
        {
            get { return _parity; }
            set { _parity = value; }
        }
              
        public int StopBits
        {
            get { return _stopBits; }
            set { _stopBits = value; }
        }

        public TPAPrintOption PrintMode
        {
            get { return _printMode; }
            set { _printMode = value; }
        }

        public TPAPrintMerchantReceiptOption PrintMerchantReceiptOption
        {
            get { return _printMerchantReceiptOption; }
            set { _printMerchantReceiptOption = value; }
        }

        public int PaymentTypeId
        {
            get { return _paymentTypeId; }
            set { _paymentTypeId = value; }
        }

        public int DokPrinterId
        {
            get { return _dokPrinterId; }
            set { _dokPrinterId = value; }
        }
    }
}
