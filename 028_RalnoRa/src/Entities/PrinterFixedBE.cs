/*
 * Binds a printer to a terminal: the driver by both name and id, the port, a printer map and how
 * many copies to print. It is plain data with no change tracking, defaults or checks, so nothing
 * keeps Driver and DriverId consistent.
 */
namespace RalnoRa.Entities
{
    public class PrinterFixedBE
    {
        #region Fields

        private int _id;
        private int _terminalId;
        private string _driver;
        private int _driverId;
        private string _port;
        private string _printerMap;
        /// <summary>
        /// Starts at 0 when not set; nothing here enforces at least one copy.
        /// </summary>
        private int _numberCopies;

        #endregion

        #region Constructors

        public PrinterFixedBE()
        {
        }

        #endregion

        #region Public Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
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

        public string PrinterMap
        {
            get { return _printerMap; }
            set { _printerMap = value; }
        }

        public int NumberCopies
        {
            get { return _numberCopies; }
            set { _numberCopies = value; }
        }
        #endregion

    }
}
