/*
 * Reads caller-ID events from an IcBox device and hands them to the rest of the POS. IcBoxWrapper
 * guards calls into the IcBox library, mostly by refusing device work while disconnected and by
 * checking argument ranges. IcBoxManager holds one shared wrapper, created lazily by GetPorts,
 * Init or CheckConnection. StartListeningBox and Close use it without a null check. The listener
 * thread polls the device, and DecodeEvent turns each text record into an IcBoxEvent, saves it,
 * calls the listeners registered for its kind and updates LastEvent and HasIdentifiedCall.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IcBoxClassLibrary;
using RalnoRa.Data;
using RalnoRa.Entities;


namespace RalnoRa.PosDevices
{
    /// <summary>
    /// One decoded call record, filled field by field by DecodeEvent.
    /// </summary>
    public class IcBoxEvent
    {
        private string number;

        public string Number
        {
            get { return number; }
            set { number = value; }
        }

        private IcBoxConnectionType connectionType; // Enter or Exit Call

        /// <summary>
        /// DecodeEvent sets EnterCall when the character after the number is E and ExitCall
        /// otherwise, which can only be S because the number stops at E or S.
        /// </summary>
        public IcBoxConnectionType ConnectionType
        {
            get { return connectionType; ; }
            set { connectionType = value; }
        }

        /// <summary>
        /// Three characters, taken right after the E/S marker.
        /// </summary>
        private string lineID;

        public string LineID
        {
            get { return lineID; }
            set { lineID = value; }
        }

        /// <summary>
        /// Built from the record's hour, minute, day, month and year fields. The current time is
        /// used when they do not form a valid date.
        /// </summary>
        private DateTime date;

        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }


        private IcBoxConnectionInfo connectionInfo;
        public IcBoxConnectionInfo ConnectionInfo
        {
            get { return connectionInfo; }
            set { connectionInfo = value; }
        }

        private TimeSpan duration;
        /// <summary>
        /// Exit Calls only
        /// </summary>
        public TimeSpan Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        /// <summary>
        /// Seconds from the record's last two-character field, or TimeSpan.MinValue when that field
        /// is absent or not a number.
        /// </summary>
        private TimeSpan answerTime;

        public TimeSpan AnswerTime
        {
            get { return answerTime; }
            set { answerTime = value; }
        }
    }
    /// <summary>
    /// Thin layer over one IcBox instance. It remembers the chosen port between Initialize and
    /// Connnect, and most device calls return false, null or an empty string while disconnected.
    /// </summary>
    public class IcBoxWrapper
    {
       

        private IcBox icBox;

        string _selectedPort;

        public IcBoxWrapper()
        {
            icBox = new IcBox();
        }

        /// <summary>
        /// A null port is stored as an empty string, which is passed to the library's initialize
        /// and becomes the port Connnect falls back to.
        /// </summary>
        public bool Initialize(string selectedPort = null) {
            if(selectedPort != null)
            {
                _selectedPort = selectedPort;
            } else
            {
                _selectedPort = string.Empty;

            }
            return icBox.initialize(_selectedPort);
        }

        public Array ListPorts() {
            if (icBox.isConnected())
            {
                return (icBox.GetPorts());
            }
            return null;
        }

        /// <summary>
        /// A null argument reuses the port saved by an earlier Initialize or Connnect.
        /// IcBoxManager.Init relies on this when Config.SelectedPort is null, so it connects with
        /// the empty string that Initialize stored.
        /// </summary>
        public bool Connnect(string selectedPort = null) {
            if (selectedPort != null)
            {

                _selectedPort = selectedPort;
            }
           
            
            return (icBox.openCom(_selectedPort));
        }

        public bool Disconnect() {
            return icBox.closeCom();
        }

        public string Version()
        {
            return icBox.getVersionInfo();
        }

        public bool CheckConnectionStatus()
        {
            return icBox.checkConnectionStatus();
        }

        public bool IsConnected()
        {
            return icBox.isConnected();
        }


        /// <summary>
        /// Reports false while disconnected, without asking the device.
        /// </summary>
        public bool OnHook() {
            return (icBox.isConnected()&& icBox.getOnHook());
        }

        public int RXLevel {
            set {
                // Only values 1 to 8 are forwarded; anything else is dropped with no error.
                if(0 < value && value < 9)
                {
                    icBox.setRXLevel(value);
                }
            }
            get {
                return icBox.getRXLevel();
            }
        }

        public int RxMode {
            set {
                // Uses the same 1 to 8 range as RXLevel, and other values are ignored.
                if (0 < value && value < 9)
                {
                    icBox.setRXMode(value);
                }
            }
            get {
                return icBox.getRXMode();
            }
        }

        public string IcBoxId { 
            set {
                // The value is trimmed and applied only when it has at most three characters and
                // the device is connected; otherwise the set does nothing. A null value throws at
                // Trim.
                string value2 = value.Trim();
                if(value2.Length <= 3 )
                {
                    if (icBox.isConnected())
                    {

                        icBox.setId(value2);
                    }
                }
            }
            get {
                return icBox.getId();
            }
        }

        public bool InitDial(string number) {
            string number2 = number.Trim();
            // Trimmed numbers of 2 to 21 characters are dialled when connected. Shorter or longer
            // numbers, or a disconnected device, give false.
            if(1 < number2.Length && number2.Length < 22)
            {
                if (icBox.isConnected())
                {
                   return  icBox.dialNumber(number2);
                }
            }
            return false;
        }

        /// <summary>
        /// While disconnected this returns an empty string without calling the library, which the
        /// listener loop treats as no event.
        /// </summary>
        public string GetEventPool(int mSecsTimeout)
        {
            string returnValue = string.Empty;
            if(icBox.isConnected())
            {
                returnValue =  icBox.getEvent(mSecsTimeout);
            }
            return returnValue; 
        }
    }

    /// <summary>
    /// Process-wide state for the single IcBox connection: the wrapper, the listener thread, the
    /// lazily loaded configuration, the registered listeners and the last decoded event. These
    /// fields are read and written both by callers and by the listener thread.
    /// </summary>
    public static class IcBoxManager
    {

        #region Local Vars

        /// <summary>
        /// Gets or sets the m secs timeout.
        /// </summary>
        /// <value>The m secs timeout.</value>
     

        public static int MSecsTimeout
        {
            // The listener reads this on every poll, so a change takes effect on the next
            // GetEventPool call. It starts at 2000.
            get { return _mSecsTimeout; }
            set { _mSecsTimeout = value; }
        }
        /// <summary>
        /// Set by StartListeningBox and tested by the listener loop. Close stops the loop by
        /// aborting the thread, not by clearing this flag.
        /// </summary>
        static bool _running;
        static IcBoxWrapper icBox;


        static RalnoRa.Entities.IcBoxConfig _config = null;

        public static RalnoRa.Entities.IcBoxConfig Config
        {
            get {
                // Loaded once on the first read: TerminalId comes from the INI file and
                // ConfigProvider fills the rest. Assigning null through the setter makes the next
                // read load it again.
                if (_config == null)
                {
                    _config = new RalnoRa.Entities.IcBoxConfig()
                    {
                        TerminalId = RalnoRa.Utils.IniFile.Terminal
                    };

                    ConfigProvider configProvider = new ConfigProvider();

                    configProvider.Get((IConfig)_config);
                }
                return _config;
            }
            set { _config = value; }
        }
        
       
        
        static System.Threading.Thread listener;

        static int _mSecsTimeout = 2000;

        /// <summary>
        /// DecodeEvent stores each decoded event through this before any listener is told.
        /// </summary>
        static IcBoxEventProvider _provider = new IcBoxEventProvider();

        #endregion

        #region Static Functions
        /// <summary>
        /// Returns false when the wrapper is not connected, and throws if icBox was never created.
        /// Each successful call starts a new background thread and overwrites listener, so Close
        /// can abort only the most recent one.
        /// </summary>
        public static bool StartListeningBox()
        {
            if (!icBox.IsConnected())
                return false;

            _running = true;

            listener = new System.Threading.Thread(() =>
            {
                System.Threading.Thread.CurrentThread.IsBackground = true;

                Console.Write("Started IcBox Listenner");

                while (_running)
                {
                    
                    // An empty string means the poll brought nothing. Any other text is decoded on
                    // this thread, so listener callbacks run here too. The 100 ms sleep follows
                    // every poll, including while disconnected, when GetEventPool returns at once.
                    _lastIcBoxEvent = icBox.GetEventPool(MSecsTimeout);
                    if (_lastIcBoxEvent.Length > 0)
                    {
                        DecodeEvent(_lastIcBoxEvent);
                    }
                    
                        System.Threading.Thread.Sleep(100);
                    

                   
                }
            }
            );
            listener.Start();

            return true;
        }

        /// <summary>
        /// Parses one record and returns false when any step throws, logging the raw text and the
        /// error to bina.log; a successful decode writes the parsed summary there. The layout after
        /// skipping InitialNumberIndexReader - 1 characters and all whitespace is: the number up to
        /// E or S, that letter, a three-character line ID, hour, minute, day and month (two each),
        /// year (four), one connection letter, duration minutes and seconds (two each), then answer
        /// seconds (two).
        /// </summary>
        private static bool DecodeEvent(string icBoxEvent)
        {
            string logString = "\n\n" + icBoxEvent + "\n";

            const int AnsweredCall = 0;
            const int ClosedCall = 1;
            const int DialBufferCall = 2;
            const int IdentifiedCall = 3;

            try
            {
                IcBoxEvent icBoxEvents = new IcBoxEvent();

                // InitialNumberIndexReader is 1-based, so a value of 1 keeps the text from its
                // first character. A value past the end makes Substring throw and fails the whole
                // decode.
                int index = Config.InitialNumberIndexReader - 1;

                // To remove diacritical chars
                string evt = string.Empty;
                // Keeps only characters with codes below 128. Whitespace is removed next, so the
                // fixed-width fields below are counted over what is left.
                foreach (char c in icBoxEvent)
                {
                    if (c < 128)
                        evt += c;
                }

                evt = System.Text.RegularExpressions.Regex.Replace(evt, @"\s+", "");
                evt = evt.Substring(index);

                // Example with InitialNumberIndexReader 1 and text starting 1234567E: Number is
                // 1234567, and index becomes 7 and points at the E. Indexes are relative to evt
                // after the skip, not to the raw record.
                icBoxEvents.Number = new string(evt.TakeWhile(x => (x != 'E') && (x != 'S')).ToArray());
                index = icBoxEvents.Number.Length;
                icBoxEvents.Number = System.Text.RegularExpressions.Regex.Replace(icBoxEvents.Number, @"\s+", "");
                logString += "\nNúmero: " + icBoxEvents.Number;


                icBoxEvents.ConnectionType = (evt.Substring(index, 1) == "E") ? IcBoxConnectionType.EnterCall : IcBoxConnectionType.ExitCall;
                logString += "\nTipo de Conexão: " + icBoxEvents.ConnectionType.ToString();


                index++;
                icBoxEvents.LineID = evt.Substring(index, 3);
                logString += "\nId Linha: " + icBoxEvents.LineID;


                index += 3;

                // Non-digit text here makes Convert.ToInt32 throw, which ends the decode with
                // false. Digits that form no real date fall back to DateTime.Now instead.
                int hours = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;
                int minutes = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;
                int days = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;
                int months = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;
                int years = System.Convert.ToInt32(evt.Substring(index, 4));

                index += 4;

                try
                {
                    icBoxEvents.Date = new DateTime(years, months, days, hours, minutes, 0);
                }

                catch
                {
                    icBoxEvents.Date = DateTime.Now;
                }

                logString += "\nData: " + icBoxEvents.Date.ToString();

                string connectionInformation = evt.Substring(index, 1);
                index++;

                // P marks a private number; it clears Number but still counts as identified. Any
                // letter not listed leaves ConnectionInfo at its default value.
                switch (connectionInformation)
                {
                    case "P": // Private Number
                        icBoxEvents.Number = "";
                        icBoxEvents.ConnectionInfo = IcBoxConnectionInfo.IdentifiedCall;
                        break;
                    case "I": // Call Identification
                        icBoxEvents.ConnectionInfo = IcBoxConnectionInfo.IdentifiedCall;
                        break;
                    case "A": // Answered Call
                        icBoxEvents.ConnectionInfo = IcBoxConnectionInfo.AnsweredCall;
                        break;
                    case "D": // Renounce Call
                        icBoxEvents.ConnectionInfo = IcBoxConnectionInfo.ClosedCall;
                        break;
                    case "B": // Dialled Number
                        icBoxEvents.ConnectionInfo = IcBoxConnectionInfo.DialBufferCall;
                        break;
                }

                logString += "\nConexão: " + icBoxEvents.ConnectionInfo.ToString();


                int minD = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;
                int secD = System.Convert.ToInt32(evt.Substring(index, 2));
                index += 2;

                try
                {
                    icBoxEvents.Duration = new System.TimeSpan(0, minD, secD);
                }

                catch
                {
                    icBoxEvents.Duration = TimeSpan.MinValue;
                }
                if (icBoxEvents.Duration != TimeSpan.MinValue)
                    logString += "\nDuração: " + icBoxEvents.Duration.ToString();

                int secW;

                // Unlike the fields above, a missing or non-numeric answer-seconds field does not
                // fail the decode; AnswerTime becomes TimeSpan.MinValue.
                try
                {
                    secW = System.Convert.ToInt32(evt.Substring(index, 2));
                    icBoxEvents.AnswerTime = new TimeSpan(0, 0, secW);
                }
                catch
                {
                    icBoxEvents.AnswerTime = TimeSpan.MinValue;
                }

                // The event is saved before listeners run. If Save throws, no listener is called
                // and the decode returns false. A listener that throws stops the rest and leaves
                // LastEvent unchanged.
                _provider.Save(icBoxEvents, true);
                

               
                // Only the group whose kind equals ConnectionInfo is called. The local constants
                // give the same indexes 0 to 3 that RegisterListener fills.
                if (_listeners != null)
                {
                    if (icBoxEvents.ConnectionInfo == IcBoxConnectionInfo.AnsweredCall)
                    {
                        foreach (IIcBoxListener callback in _listeners[AnsweredCall].Values){
                            callback.OnAnsweredCall(icBoxEvents);
                        }

                    } else if (icBoxEvents.ConnectionInfo == IcBoxConnectionInfo.ClosedCall)
                    {
                        foreach (IIcBoxListener callback in _listeners[ClosedCall].Values)
                        {
                            callback.OnClosedCall(icBoxEvents);
                        }

                    } else if (icBoxEvents.ConnectionInfo == IcBoxConnectionInfo.DialBufferCall)
                    {
                        foreach (IIcBoxListener callback in _listeners[DialBufferCall].Values)
                        {
                            callback.OnDialBufferCall(icBoxEvents);
                        }

                    } else if (icBoxEvents.ConnectionInfo == IcBoxConnectionInfo.IdentifiedCall)
                    {
                        foreach (IIcBoxListener callback in _listeners[IdentifiedCall].Values)
                        {
                            callback.OnIdentifiedCall(icBoxEvents);
                        }

                    }
                }

                LastEvent = icBoxEvents;

                // Set true by an identified or private call and false by any other decoded event.
                // A failed decode leaves both this and LastEvent as they were.
                HasIdentifiedCall = (icBoxEvents.ConnectionInfo == IcBoxConnectionInfo.IdentifiedCall);

                Utils.Log.Write(logString, RalnoRa.Utils.Constant.PathLog + "bina.log");
            } catch(Exception ex){


                logString += "\n\n\nERROR - " + ex.Message ;
                
                Utils.Log.Write(logString, RalnoRa.Utils.Constant.PathLog + "bina.log");
                return false;

               
            }

            return true;
        }

        /// <summary>
        /// Runs DecodeEvent on the given text on the calling thread, with the same saving, listener
        /// calls and state changes as a polled event. Its result is dropped.
        /// </summary>
        public static void TesteDecodeEvent(string v)
        {
            DecodeEvent(v);
        }

        /// <summary>
        /// Creates the wrapper if needed but lists ports only while it is connected, so this
        /// returns null before a connection. Each element of the library's Array is converted with
        /// ToString.
        /// </summary>
        public static string[] GetPorts()
        {
            try
            {
                if (icBox == null)
                    icBox = new IcBoxWrapper();

                var x = icBox.ListPorts();

                if (x == null)
                    return null;

                string[] ports = new string[x.Length];

                for (int i = 0; i < x.Length; ++i)
                    ports[i] = x.GetValue(i).ToString();

                return ports;


            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);

                return null;
            }
        }
        /// <summary>
        /// Initialize always runs with no port, which stores an empty one, and then Connnect uses
        /// Config.SelectedPort or that empty string. With running true the listener thread is
        /// started as well. Any exception, including a Config load failure, is logged and gives
        /// false.
        /// </summary>
        public static bool Init(bool running = false)
        {
            try
            {
                if (icBox == null)
                    icBox = new IcBoxWrapper();

                icBox.Initialize();

                if (!icBox.Connnect(Config.SelectedPort)) return false;

                if (running)
                    if (!(StartListeningBox()))
                        return false;

            }
            catch (Exception e)
            {
                Utils.Log.Write(e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// With init true, this reconnects through Init, without a listener, only when the
        /// library's status check succeeds but the wrapper reports disconnected. It returns the
        /// connection state after that attempt. With init false it only reports the state.
        /// </summary>
        public static bool CheckConnection(bool init = true)
        {
            try
            {
                if (icBox == null)
                    icBox = new IcBoxWrapper();

                if (init && icBox.CheckConnectionStatus())
                {
                    if (!icBox.IsConnected())
                    {
                       Init();
                    }
                }

                return icBox.IsConnected();
            }
            catch (Exception e)
            {
                Utils.Log.Write(e);
                return false;
            }
        }

        /// <summary>
        /// Disconnects first, then aborts the listener thread if it is alive. Called before the
        /// wrapper exists, it throws on icBox, logs and returns false without touching the thread.
        /// </summary>
        public static bool Close()
        {
            try
            {
                if (icBox.IsConnected())
                    icBox.Disconnect();

                if (listener != null)
                    if (listener.IsAlive)
                        listener.Abort();
            }
            catch (Exception e)
            {
                Utils.Log.Write(e);
                return false;
            }

            return true;
        }



        /// <summary>
        /// Four groups indexed 0 to 3, for answered, closed, dial-buffer and identified calls. Each
        /// group keeps at most one listener per Type, and the array is created on the first
        /// registration.
        /// </summary>
        static Dictionary<Type, IIcBoxListener>[] _listeners;

        /// <summary>
        /// A listener joins every group whose bit is set in its Flags, so one object can serve
        /// several kinds. Registering again with the same Type replaces the earlier listener in the
        /// groups the new flags select, while the other groups keep the old one. A null listener is
        /// ignored.
        /// </summary>
        public static void RegisterListener(IIcBoxListener listener, Type type)
        {
            if (listener == null) return;

            if (_listeners == null)
            {
                _listeners = new Dictionary<Type, IIcBoxListener>[4];
                for (int i = 0; i < 4; i++)
                    _listeners[i] = new Dictionary<Type, IIcBoxListener>();
            }

            IcBoxConnectionInfo connectionInfo = listener.Flags;
            if ((connectionInfo & IcBoxConnectionInfo.AnsweredCall) == IcBoxConnectionInfo.AnsweredCall)
            {
                if (_listeners[0].ContainsKey(type))
                {
                    _listeners[0][type] = listener;
                }
                else {
                    _listeners[0].Add(type, listener);
                }
            }

            if ((connectionInfo & IcBoxConnectionInfo.ClosedCall) == IcBoxConnectionInfo.ClosedCall)
            {
                if (_listeners[1].ContainsKey(type))
                {
                    _listeners[1][type] = listener;
                }
                else
                {
                    _listeners[1].Add(type, listener);
                }
            }

            if ((connectionInfo & IcBoxConnectionInfo.DialBufferCall) == IcBoxConnectionInfo.DialBufferCall)
            {
                if (_listeners[2].ContainsKey(type))
                {
                    _listeners[2][type] = listener;
                }
                else
                {
                    _listeners[2].Add(type, listener);
                }
            }

            if ((connectionInfo & IcBoxConnectionInfo.IdentifiedCall) == IcBoxConnectionInfo.IdentifiedCall)
            {
                if (_listeners[3].ContainsKey(type))
                {
                    _listeners[3][type] = listener;
                }
                else {
                    _listeners[3].Add(type, listener);
                }
            }
        }

        /// <summary>
        /// Removes the Type from all four groups. It does nothing before the first registration or
        /// for a null Type.
        /// </summary>
        public static void UnRegisterListener(Type type)
        {
            if (_listeners == null || type == null) return;

            if (_listeners[0].ContainsKey(type))
                _listeners[0].Remove(type);

            if (_listeners[1].ContainsKey(type))
                _listeners[1].Remove(type);

            if (_listeners[2].ContainsKey(type))
                _listeners[2].Remove(type);

            if (_listeners[3].ContainsKey(type))
                _listeners[3].Remove(type);
        }


        static string _lastIcBoxEvent;

        /// <summary>
        /// Group indexes that match the literals RegisterListener uses. DecodeEvent declares local
        /// copies with the same values.
        /// </summary>
        const int AnsweredCall = 0;
        const int ClosedCall = 1;
        const int DialBufferCall = 2;
        const int IdentifiedCall = 3;

        private static bool _hasIdentifiedCall;

        public static bool HasIdentifiedCall
        {
            get { return _hasIdentifiedCall; }
            set { _hasIdentifiedCall = value; }
        }

        private static IcBoxEvent _lastEvent;

        /// <summary>
        /// The last event decoded without error, written by the listener thread or by
        /// TesteDecodeEvent. It is null until one is decoded.
        /// </summary>
        public static IcBoxEvent LastEvent
        {
            get { return _lastEvent; }
            set { _lastEvent = value; }
        }

        #endregion



    }
}
