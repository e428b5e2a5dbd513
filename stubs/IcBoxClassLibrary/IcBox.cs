// Stand-in for the IcBox caller-ID box of IcBoxClassLibrary (not served): the box on a serial port.
// Its events are the lines it writes on the port (a caller's number, direction, line, time...),
// dialling writes the number to the port, and the line settings are kept here.
using System;
using System.IO.Ports;

namespace IcBoxClassLibrary
{
    public class IcBox
    {
        private SerialPort _port;
        private string _portName = string.Empty;
        private int _rxLevel = 1;
        private int _rxMode = 1;
        private string _id = string.Empty;

        public bool initialize(string portName)
        {
            _portName = portName ?? string.Empty;
            return true;
        }

        public Array GetPorts()
        {
            return SerialPort.GetPortNames();
        }

        /// <summary>Opens the port (the one given, else the one of initialize); false when it cannot be opened.</summary>
        public bool openCom(string portName)
        {
            closeCom();
            if (!string.IsNullOrEmpty(portName))
                _portName = portName;
            try
            {
                _port = new SerialPort(_portName, 9600) { NewLine = "\r\n" };
                _port.Open();
                return true;
            }
            catch (Exception)
            {
                _port = null;
                return false;
            }
        }

        public bool closeCom()
        {
            if (_port == null)
                return false;
            _port.Close();
            _port = null;
            return true;
        }

        public bool isConnected()
        {
            return _port != null && _port.IsOpen;
        }

        public bool checkConnectionStatus()
        {
            return isConnected();
        }

        public string getVersionInfo()
        {
            return "IcBox stand-in " + _portName;
        }

        /// <summary>True while no call is being dialled from the box.</summary>
        public bool getOnHook()
        {
            return !isConnected() || _port.BytesToWrite == 0;
        }

        public void setRXLevel(int level) { _rxLevel = level; }

        public int getRXLevel() { return _rxLevel; }

        public void setRXMode(int mode) { _rxMode = mode; }

        public int getRXMode() { return _rxMode; }

        public void setId(string id) { _id = id; }

        public string getId() { return _id; }

        public bool dialNumber(string number)
        {
            if (!isConnected())
                return false;
            _port.WriteLine(number);
            return true;
        }

        /// <summary>The next line the box wrote, or empty when none came within the timeout.</summary>
        public string getEvent(int mSecsTimeout)
        {
            if (!isConnected())
                return string.Empty;
            _port.ReadTimeout = Math.Max(1, mSecsTimeout);
            try
            {
                return _port.ReadLine();
            }
            catch (TimeoutException)
            {
                return string.Empty;
            }
        }
    }
}
