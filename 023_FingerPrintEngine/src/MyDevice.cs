/*
 * Holds a device's integer id, serial number and class as plain get/set properties with no checks;
 * unset strings stay null and id stays 0.
 */
namespace FingerPrintEngine
{
    public class MyDevice
    {
        int _id;
        string _serial_number;
        string _class;

        public int id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string SerialNumber
        {
            get { return _serial_number; }
            set { _serial_number = value; }
        }

        public string Class
        {
            get { return _class; }
            set { _class = value; }
        }
    }
} 
