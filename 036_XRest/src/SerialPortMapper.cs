/*
 * Turns characters from a serial barcode scanner into BarcodeReadCompleted events, one per scanned
 * code. Initialize first tears everything down through Destroy, which stops the timer, closes the
 * port, aborts the listener thread and unsubscribes every handler, so handlers have to be attached
 * after Initialize. It then picks a reader by IniFile.ScannerType: types 2 and 3 and the default
 * each start a background thread that polls the port, while type 4 polls from a timer. All readers
 * share the one static port and close flag, and events are raised on the listener or timer thread
 * rather than on the caller's thread.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Timers;
using RalnoRa.Utils;

namespace XRest
{
    public static class SerialPortMapper
    {
        /// <summary>
        /// Handlers get one finished code as a string, with line breaks removed; Destroy, and
        /// therefore Initialize, removes every subscriber.
        /// </summary>
        public static event KeyboardMapperEventHandler BarcodeReadCompleted;

        /// <summary>
        /// A reader reuses this port only while it is open; when it is null or closed, a new
        /// instance is built from the IniFile scanner settings.
        /// </summary>
        private static SerialPort _scannerSerialPort = null;

        /// <summary>
        /// Used only by the type 4 reader; it is created on first use and afterwards only started
        /// and stopped.
        /// </summary>
        private static System.Timers.Timer timerToRead;

        public static SerialPort ScannenrSerialPort
        {
            get { return _scannerSerialPort; }
        }

        private static Thread _serialListener;
        public static Thread SerialListener
        {
            get { return _serialListener; }
            set { _serialListener = value; }
        }

        /// <summary>
        /// Stop request polled by the thread readers between reads; type 3 clears it as it stops,
        /// and type 2 clears it when the request comes during a read.
        /// </summary>
        private static bool _closePort = false;

        /// <summary>
        /// Setting this to true is how a caller asks the thread readers to end; the type 4 timer
        /// never checks it.
        /// </summary>
        public static bool IsPortClosed
        {
            get { return _closePort; }
            set { _closePort = value; }
        }

        public static void Initialize()
        {

            Destroy();
            // Cleared after Destroy so that a new loop does not exit on its first check.
            _closePort = false;

            // A blank port name starts no reader, leaving everything torn down.
            if (!string.IsNullOrWhiteSpace(IniFile.TerminalConfiguration.ScannerPort) && !_closePort)
                switch (IniFile.ScannerType)
                {
                    case 2:
                        SerialScannerToKeyboard_TYPE2(IniFile.TerminalConfiguration.ScannerPort);
                        break;
                    case 3:
                        SerialScannerToKeyboard_TYPE3(IniFile.TerminalConfiguration.ScannerPort);
                        break;
                    case 4:
                        SerialScannerToKeyboard_TYPE4(IniFile.TerminalConfiguration.ScannerPort);
                        break;
                    // Any other value, including 0 and 1, uses the line-based reader.
                    default:
                        SerialToKeyboard(IniFile.TerminalConfiguration.ScannerPort);
                        break;
                }
        }

        public static void RemoveAllEvents()
        {
            if (BarcodeReadCompleted != null)
            {
                // GetInvocationList returns a copy, so handlers can be removed while looping over
                // it; afterwards the event is null.
                foreach (Delegate d in BarcodeReadCompleted.GetInvocationList())
                {
                    BarcodeReadCompleted -= (d as KeyboardMapperEventHandler);
                }
            }
        }

        public static void Destroy()
        {
            // Timer and port failures are ignored so that the thread abort and handler removal
            // below still run.
            try
            {
                if (timerToRead != null)
                    timerToRead.Stop();
                if (_scannerSerialPort != null)
                    _scannerSerialPort.Close();
            }
            catch (System.Exception)
            {

            }
            try
            {
                if (_serialListener != null)
                    _serialListener.Abort();
            }
            catch (System.Exception)
            {
            }
            RemoveAllEvents();
        }

        /// <summary>
        /// Line-based reader: every ScannerReadTimeOut milliseconds it takes whatever text is
        /// waiting and appends it to a buffer. Once a chunk holds CR or LF, it strips every CR and
        /// LF from the whole buffer and raises the event. Example: chunks "12345" then "67\r\n89"
        /// give one event with "123456789", because text after the line break is kept in this code
        /// rather than held for the next one.
        /// </summary>
        public static void SerialToKeyboard(string portName)
        {
            try
            {
                // An open port is reused as it is; otherwise settings come from IniFile, with
                // parity and stop bits cast from their integer codes to the enums.
                if (_scannerSerialPort == null || (_scannerSerialPort != null && !_scannerSerialPort.IsOpen))
                {
                    _scannerSerialPort = new SerialPort();
                    _scannerSerialPort.PortName = portName;
                    _scannerSerialPort.BaudRate = IniFile.ScannerBaudRate;
                    _scannerSerialPort.Parity = (Parity)IniFile.ScannerParity;
                    _scannerSerialPort.DataBits = IniFile.ScannerDataBits;
                    _scannerSerialPort.StopBits = (StopBits)IniFile.ScannerStopBits;

                }

                _closePort = false;

                // Captured by the thread lambda, so it holds a partial code across loop passes.
                string tempString = "";

                _serialListener = new Thread(() =>
                {
                    try
                    {
                        if (!_scannerSerialPort.IsOpen)
                        {
                            // The port is opened on the listener thread, so an open failure is
                            // only logged by the catch below and is not shown by the outer catch.
                            _scannerSerialPort.Open();
                        }

                        while (true)
                        {
                            // Checked once per pass, so a stop can take up to one sleep interval
                            // to be noticed.
                            if (_closePort)
                            {
                                break;
                            }
                            Thread.Sleep(IniFile.ScannerReadTimeOut);
                            string serialStr = _scannerSerialPort.ReadExisting();
                            if (!string.IsNullOrEmpty(serialStr))
                            {
                                tempString += serialStr;
                                if (serialStr.Contains("\n") || serialStr.Contains("\r"))
                                {
                                    tempString = tempString.Replace("\r", "").Replace("\n", "");

                                    // A buffer made only of line breaks becomes empty and is
                                    // dropped without an event.
                                    if (BarcodeReadCompleted != null && tempString != string.Empty)
                                    {
                                        BarcodeReadCompleted(tempString);
                                    }
                                    tempString = string.Empty;
                                }
                            }
                        }
                        // Reached only when the flag ends the loop; an exception skips it and
                        // leaves the port as it was.
                        _scannerSerialPort.Close();
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex.ToString());
                    }
                });
                _serialListener.Start();
            }
            catch (System.Exception ex)
            {
                MessageDG.ShowError("Serial scanner - " + portName, ex.Message);
            }
        }

        /// <summary>
        /// Terminator-based reader: it reads one byte at a time until the decimal character code of
        /// the last byte ends with IniFile.ScannerTerminator, a code such as "13". Example: with
        /// "13" and the bytes '1', '2', CR, the third byte makes tempTerminatorString "13" and the
        /// read stops. CR and LF are then removed and "12" is raised, unless a MessageDG message is
        /// showing.
        /// </summary>
        public static void SerialScannerToKeyboard_TYPE2(string portName)
        {
            try
            {
                if (_scannerSerialPort == null || (_scannerSerialPort != null && !_scannerSerialPort.IsOpen))
                {
                    _scannerSerialPort = new SerialPort();
                    _scannerSerialPort.PortName = portName;
                    _scannerSerialPort.BaudRate = IniFile.ScannerBaudRate;
                    _scannerSerialPort.Parity = (Parity)IniFile.ScannerParity;
                    _scannerSerialPort.DataBits = IniFile.ScannerDataBits;
                    _scannerSerialPort.StopBits = (StopBits)IniFile.ScannerStopBits;
                }

                _closePort = false;

                string tempString = "";
                // Hold the characters of the current read and the decimal code of its last
                // character; they live outside the thread so they persist between reads.
                char[] tempTerminator = null;
                string tempTerminatorString = "";

                _serialListener = new Thread(() =>
                {
                    try
                    {
                        if (!_scannerSerialPort.IsOpen)
                        {
                            _scannerSerialPort.Open();
                        }

                        string tempReadExisting = "";

                        while (true)
                        {
                            if (_closePort)
                            {
                                break;
                            }
                            Thread.Sleep(IniFile.ScannerReadTimeOut);

                            byte portRead = 0;
                            // Each pass starts a fresh read, while tempString carries the text on
                            // into the event.
                            tempReadExisting = string.Empty;

                            // The configured terminator is cleaned of newline characters on every
                            // pass, and the cleaned value is written back to IniFile, so other
                            // users of that setting see the change.
                            IniFile.ScannerTerminator = IniFile.ScannerTerminator.Replace(System.IO.StreamWriter.Null.NewLine, "");
                            IniFile.ScannerTerminator = IniFile.ScannerTerminator.Replace("\n", "");
                            IniFile.ScannerTerminator = IniFile.ScannerTerminator.Replace("\r", "");

                            char[] characters = IniFile.ScannerTerminator.ToCharArray();

                            // Console dump of the terminator's character codes; it has no effect
                            // on reading.
                            Console.WriteLine("TERMINATOR---------------------------------");

                            int i, asciiValue;
                            for (i = 0; i < characters.Length; i++)
                            {
                                asciiValue = characters[i];
                                Console.WriteLine(asciiValue.ToString());
                            }
                            Console.WriteLine("END---------------------------------");

                            // Busy-polls BytesToRead without sleeping until the terminator arrives
                            // or a stop is requested.
                            while (!_closePort)
                            {
                                if (_scannerSerialPort.BytesToRead > 0)
                                {
                                    portRead = (byte)_scannerSerialPort.ReadByte();
                                    tempReadExisting += ((char)portRead).ToString();
                                    tempTerminator = tempReadExisting.ToCharArray();

                                    if (tempTerminator != null)
                                    {
                                        tempTerminatorString = "";
                                        // Only the last character's code survives this loop, since
                                        // each pass overwrites the string.
                                        for (i = 0; i < tempTerminator.Length; i++)
                                        {
                                            asciiValue = tempTerminator[i];
                                            tempTerminatorString = asciiValue.ToString();
                                        }

                                        Console.WriteLine(string.Concat("TempTerminatorString = ", tempTerminatorString, ";"));
                                        Console.WriteLine(string.Concat("CurrentBuild = ", tempReadExisting.ToString(), ";"));
                                    }
                                    if (tempTerminatorString.EndsWith(IniFile.ScannerTerminator) || _closePort)
                                        break;
                                }
                            }
                            // A stop during a read discards the partial code, clears the flag and
                            // ends the thread; the finally block still closes the port.
                            if (_closePort)
                            {
                                _closePort = false;
                                return;
                            }
                            // A read made only of whitespace, such as a bare CR, produces no
                            // event.
                            if (!string.IsNullOrWhiteSpace(tempReadExisting))
                            {
                                tempString += tempReadExisting.Replace("\n", "");
                                tempString = tempString.Replace("\r", "");

                                // Removes every trailing copy of the terminating character, e.g.
                                // "AB##" with terminator "35" becomes "AB"; a CR or LF terminator
                                // is already gone by this point.
                                if (tempTerminator != null)
                                    tempString = tempString.TrimEnd(tempTerminator[tempTerminator.Length - 1]);

                                if (BarcodeReadCompleted != null)
                                {
                                    // Scans that arrive while a MessageDG message is visible are
                                    // dropped, not queued.
                                    if (!MessageDG.IsAnyVisibleMessage)
                                    {
                                        Console.WriteLine("BarcodeReadCompleted:" + tempString);
                                        BarcodeReadCompleted(tempString);
                                    }
                                    else
                                    {
                                        Console.WriteLine("MessageIsVisible! Discarding serial port scan values.");
                                    }
                                }
                                tempString = "";
                                tempReadExisting = "";
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message.ToString());
                        Log.Write(ex);
                    }
                    finally
                    {
                        // Runs on every exit from the thread, including the stop path above and
                        // exceptions.
                        try
                        {
                            if (_scannerSerialPort.IsOpen)
                                _scannerSerialPort.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                });
                _serialListener.Start();
            }
            catch (System.Exception ex)
            {
                MessageDG.ShowError("Serial scanner - " + portName, ex.Message);
            }
        }

        /// <summary>
        /// Line-based reader with a fixed 300 ms poll: it drains all waiting bytes into content
        /// and, once the text is not blank and holds CR or LF, keeps only the first line. Example:
        /// "\r\nABC\r\nDEF" loses its leading break, is cut at the first LF to "ABC\r" and then at
        /// the CR to "ABC"; "DEF" is discarded.
        /// </summary>
        public static void SerialScannerToKeyboard_TYPE3(string portName)
        {
            try
            {
                if (_scannerSerialPort == null || (_scannerSerialPort != null && !_scannerSerialPort.IsOpen))
                {
                    _scannerSerialPort = new SerialPort();
                    _scannerSerialPort.PortName = portName;
                    _scannerSerialPort.BaudRate = IniFile.ScannerBaudRate;
                    _scannerSerialPort.Parity = (Parity)IniFile.ScannerParity;
                    _scannerSerialPort.DataBits = IniFile.ScannerDataBits;
                    _scannerSerialPort.StopBits = (StopBits)IniFile.ScannerStopBits;
                }

                _closePort = false;

                _serialListener = new Thread(() =>
                {
                    try
                    {
                        Console.WriteLine("Opening Port...");
                        //Open the serial port
                        if (!_scannerSerialPort.IsOpen)
                        {
                            _scannerSerialPort.Open();
                        }

                        string content = "";

                        while (true)
                        {
                            Thread.Sleep(300);

                            // The flag is cleared as the loop ends, so IsPortClosed reads false
                            // once this thread has stopped.
                            if (_closePort)
                            {
                                Console.WriteLine("Port is closed...");
                                _closePort = false;
                                break;
                            }

                            byte portRead = 0;

                            //Read the content of serial port
                            if (_scannerSerialPort.BytesToRead > 0)
                            {
                                Console.WriteLine("Reading...");
                                // Each byte is cast straight to a char, so no text encoding is
                                // applied.
                                while (_scannerSerialPort.BytesToRead > 0)
                                {
                                    portRead = (byte)_scannerSerialPort.ReadByte();
                                    content += ((char)portRead).ToString();
                                }

                                Console.WriteLine("Current content:{0}", content);

                            }

                            //Substring the content when contains "\n" or "\r"
                            if (content.Trim() != string.Empty && (content.Contains('\n') || content.Contains('\r')))
                            {
                                try
                                {
                                    content = content.TrimStart('\r', '\n');
                                    if (content.IndexOf('\n') >= 0)
                                        content = content.Substring(0, content.IndexOf('\n'));
                                    if (content.IndexOf('\r') >= 0)
                                        content = content.Substring(0, content.IndexOf('\r'));

                                }
                                catch (Exception)
                                {
                                    Console.WriteLine("Error Substring: " + content);
                                    content = "";
                                    continue;
                                }

                                // With no subscribers, content is not cleared, so the cut line
                                // waits and the next line is appended to it; e.g. "ABC" followed
                                // by "XYZ\r" raises "ABCXYZ".
                                if (BarcodeReadCompleted != null)
                                {
                                    //Raise the event with the content
                                    BarcodeReadCompleted(content);
                                    content = "";
                                }
                            }
                        }
                        //Close the port
                        Console.WriteLine("Closing port...");
                        // Only the stop path closes the port here; an exception leaves it for
                        // Destroy.
                        _scannerSerialPort.Close();

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Serial Error!" + ex.Message.ToString());
                        Log.Write(ex.ToString());
                    }
                });
                _serialListener.Start();
            }
            catch (System.Exception ex)
            {
                MessageDG.ShowError("Serial scanner - " + portName, ex.Message);
            }
        }

        /// <summary>
        /// Buffer of the type 4 reader, kept between timer ticks.
        /// </summary>
        public static string Scontent = "";
        /// <summary>
        /// Timer-based reader: unlike the others, it opens the port on the caller's thread and
        /// reports failures only to the console and log, not in a message. The timer is built once
        /// with ScannerReadTimeOut as its interval, so a later change to that setting does not
        /// reach an existing timer.
        /// </summary>
        public static void SerialScannerToKeyboard_TYPE4(string portName)
        {
            try
            {
                if (_scannerSerialPort == null || (_scannerSerialPort != null && !_scannerSerialPort.IsOpen))
                {
                    _scannerSerialPort = new SerialPort();
                    _scannerSerialPort.PortName = portName;
                    _scannerSerialPort.BaudRate = IniFile.ScannerBaudRate;
                    _scannerSerialPort.Parity = (Parity)IniFile.ScannerParity;
                    _scannerSerialPort.DataBits = IniFile.ScannerDataBits;
                    _scannerSerialPort.StopBits = (StopBits)IniFile.ScannerStopBits;
                }
                Console.WriteLine("SCANNER4: Port Open");
                //Open the serial port
                if (!_scannerSerialPort.IsOpen)
                {
                    _scannerSerialPort.Open();
                }

                if (timerToRead == null)
                {
                    timerToRead = new System.Timers.Timer();
                    timerToRead.Interval = IniFile.ScannerReadTimeOut;
                    timerToRead.Elapsed += TimerToRead_Elapsed;
                }
                timerToRead.Start();

            }
            catch (Exception ex)
            {
                Console.WriteLine("SCANNER4:" + ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// On each tick it drains waiting bytes into Scontent. When the buffer holds the character
        /// whose code is ScannerTerminator parsed as an integer (for example "13" for CR), it keeps
        /// the text before the first occurrence and raises the event. Example: "AB\rCD" becomes
        /// "AB" and "CD" is dropped.
        /// </summary>
        private static void TimerToRead_Elapsed(object sender, ElapsedEventArgs e)
        {
            byte portRead = 0;

            //Read the content of serial port
            if (_scannerSerialPort.BytesToRead > 0)
            {
                Console.WriteLine("Reading...");
                while (_scannerSerialPort.BytesToRead > 0)
                {
                    portRead = (byte)_scannerSerialPort.ReadByte();
                    Scontent += ((char)portRead).ToString();
                }

                Console.WriteLine("Current content:{0}", Scontent);

                // Tested only on a tick that read new bytes, so a terminator already left in the
                // buffer waits for the next incoming byte.
                if (Scontent.Trim() != string.Empty && Scontent.Contains((char)Convert.ToInt32(IniFile.ScannerTerminator)))
                {
                    try
                    {
                        Scontent = Scontent.Substring(0, Scontent.IndexOf((char)Convert.ToInt32(IniFile.ScannerTerminator)));
                    }
                    catch (Exception)
                    {
                        Console.WriteLine("Error Substring: " + Scontent);
                        Scontent = "";
                    }

                    // Without subscribers, the cut text stays in Scontent and later bytes are
                    // appended to it.
                    if (BarcodeReadCompleted != null)
                    {
                        //Raise the event with the content
                        BarcodeReadCompleted(Scontent);
                        Scontent = "";
                    }
                }
            }
        }
    }
}
