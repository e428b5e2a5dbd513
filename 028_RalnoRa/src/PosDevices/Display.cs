/*
 * Drives a customer-facing display by queuing text and command strings and writing them out from
 * timer callbacks. Initialize reads the driver and port settings, queues any startup commands for
 * the configured driver, and starts two timers. One timer drains the queue every 500 ms, either to
 * a serial port opened only for that flush or, for the DisplayDrivers.EpsonFiscalITDisplay driver,
 * to one text file per string. The other timer queues idle text. SetMessage queues item, quantity
 * and total text formatted to the display width, but only after Initialize or Stop has set a
 * non-zero driver number. The queue, driver number, width and display state are static and shared
 * by all callers and both timer callbacks.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.Data;
using RalnoRa.Utils;

namespace RalnoRa.PosDevices
{
    public static class Display
    {
        private static SerialPort _serialPort;
        /// <summary>
        /// Holds only the port name once SetPortConfiguration has split the comma-separated
        /// settings off the configured DisplayPort value.
        /// </summary>
        private static string _port;
        /// <summary>
        /// A copy of the configured driver number, taken by SetPortConfiguration and by Stop.
        /// SetMessage and both timer callbacks switch on this copy rather than on the
        /// configuration, and it stays 0 until one of those methods runs.
        /// </summary>
        private static int _displayDriver;
        /// <summary>
        /// Queues idle text each time its interval passes. The flush handler stops and restarts it
        /// around every write, so its countdown starts over after each flush.
        /// </summary>
        private static System.Timers.Timer _messageTimer;
        private static System.Timers.Timer _displaytimer;
        /// <summary>
        /// Flush interval for _displaytimer, in milliseconds.
        /// </summary>
        private static int _interval = 500;
        /// <summary>
        /// The serial settings default to 9600 baud, 8 data bits, no parity and one stop bit.
        /// SetPortConfiguration overwrites them from the DisplayPort fields, and values from an
        /// earlier call remain when a later string has fewer fields.
        /// </summary>
        private static int tempBaud = 9600;
        private static int tempDataBits = 8;
        /// <summary>
        /// Scratch holder for the parsed parity and stop-bit numbers.
        /// </summary>
        private static int tempEnums = 0;
        private static System.IO.Ports.Parity tempParity = System.IO.Ports.Parity.None;
        private static System.IO.Ports.StopBits tempStopBits = System.IO.Ports.StopBits.One;
        /// <summary>
        /// Characters per line: Initialize sets 20 by default, 16 for driver 37 and 8 for driver
        /// 38. The value stays 0 until Initialize gets past its driver check.
        /// </summary>
        private static int _displayLenght = 0;
        private static string[] tempSplit;
        /// <summary>
        /// Every string sent to the display passes through this queue. SetMessage, ClearDisplay,
        /// Initialize and the idle handler enqueue, and only DisplayTimerHandler dequeues.
        /// </summary>
        private static Queue<string> messageQueue = new Queue<string>();
        /// <summary>
        /// SetMessage sets this state and the idle handler resets it to Message after queuing. It
        /// therefore chooses which configured text DisplayMessage returns on the next idle tick.
        /// </summary>
        private static Utils.DisplayState _displayState = Utils.DisplayState.Message;
        /// <summary>
        /// Returns FinalDisplayMessage only while the state is Total. After a SetMessage call with
        /// Total, and if nothing else changes the state first, the next idle tick shows the final
        /// text once; it then resets the state, so later ticks show InitialDisplayMessage.
        /// </summary>
        public static string DisplayMessage { 
            get {
                if (_displayState == Utils.DisplayState.Total)
                {
                    return IniFile.TerminalConfiguration.FinalDisplayMessage;
                }
                else
                {
                    return IniFile.TerminalConfiguration.InitialDisplayMessage;
                }
            } 
        }
      
        /// <summary>
        /// Can run more than once. The timers are created on the first call; later calls only
        /// refresh their intervals and restart any that are stopped. The startup commands and an
        /// empty string are queued again on every call.
        /// </summary>
        public static void Initialize()
        {
            // A driver number of 0 or less leaves everything as it was: no settings are read,
            // nothing is queued and no timer is created or touched.
            if (IniFile.TerminalConfiguration.DisplayDriver <= 0)
            {
                return;
            }

            // Must come first, because it sets _displayDriver and the port fields that the timers
            // and the check at the end depend on. On a first call _messageTimer is still null, so
            // its interval is not changed there.
            SetPortConfiguration();
         
            _displayLenght = 20;
            // The drivers listed here get a width override, startup commands queued ahead of any
            // text, or both. Driver 40 and unlisted numbers keep width 20 and queue nothing extra.
            switch (IniFile.TerminalConfiguration.DisplayDriver)
            {
                case 29:
                    messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaCLR()));
                    break;
                case 36:
                    messageQueue.Enqueue(GetDisplayEscHEX(GetDSPInitialize()));
                    messageQueue.Enqueue(GetDisplayEscHEX(GetDSPTopHomePosition()));
                    break;
                case 37:
                    _displayLenght = 16;
                    break;
                case 38:
                    _displayLenght = 8;
                    messageQueue.Enqueue(GetDisplayEscHEX("\x1B\x40"));
                    break;
                case 39:
                    messageQueue.Enqueue(GetDisplayEscHEX("\x1B\x3A"));
                    break;
                case 40:
                    break;
                case 41:
                    messageQueue.Enqueue(GetDisplayEscHEX(GetESCPOSInitialize()));
                    break;
                default:
                    break;
            }
            // The empty string keeps the queue non-empty, so the first flush tick opens and closes
            // the port even for drivers that queued no startup command.
            messageQueue.Enqueue("");
            if (_displaytimer== null)
            {
                // With the default AutoReset the timer keeps firing every _interval ms, and
                // DisplayTimerHandler does nothing on ticks that find the queue empty.
                _displaytimer = new System.Timers.Timer(_interval);
                _displaytimer.Elapsed += new System.Timers.ElapsedEventHandler(DisplayTimerHandler);
                _displaytimer.Enabled = true;
                _displaytimer.Start();
                
            }
            else
            {
                _displaytimer.Interval = _interval;
                if (!_displaytimer.Enabled)
                {
                    _displaytimer.Enabled = true;
                    _displaytimer.Start();
                }

            }

            if (_messageTimer == null)
            {
                // A configured timeout of 0 or less falls back to 500 ms only here, when the timer
                // is first created; later calls assign DisplayTimout as it is.
                _messageTimer = new System.Timers.Timer(IniFile.TerminalConfiguration.DisplayTimout > 0 ? IniFile.TerminalConfiguration.DisplayTimout : 500);
                _messageTimer.Elapsed += new System.Timers.ElapsedEventHandler(DisplayTimerMessageHandler);
                _messageTimer.Enabled = true;
                _messageTimer.Start();
            }
            else
            {
                _messageTimer.Interval = IniFile.TerminalConfiguration.DisplayTimout;
                if (!_messageTimer.Enabled)
                {
                    _messageTimer.Enabled = true;
                    _messageTimer.Start();
                }
            }
            // For drivers outside 1 to 38 and other than 41, the idle timer is stopped at this
            // point. DisplayTimerHandler starts it again after its next flush.
            if (_displayDriver < 1 || _displayDriver > 38)
            {
                if (_displayDriver != 41)
                {
                    _messageTimer.Stop();
                }  
            }
        }
        /// <summary>
        /// Stops both timers without clearing the queue, so strings still pending are written once
        /// Initialize starts the timers again. It also refreshes _displayDriver from the
        /// configuration.
        /// </summary>
        public static void Stop()
        {
            _displayDriver = IniFile.TerminalConfiguration.DisplayDriver;
            if (_displaytimer != null )
            {
                _displaytimer.Stop();
            }
            if (_messageTimer != null)
            {
                _messageTimer.Stop();
            }
        }
        private static void DisplayTimerHandler(object sender, System.Timers.ElapsedEventArgs args)
        {
            // Each flush tick writes the whole queue in one pass and does nothing when the queue
            // is empty.
            if (messageQueue.Count > 0)
            {
                SerialPort tempSerialPort = null;
                try
                {
                    // Both timers are stopped during the write so that no new ticks are raised
                    // while the output is in progress. Restarting them afterwards also restarts
                    // the idle countdown from the end of the write.
                    if (_messageTimer != null)
                    {
                        _messageTimer.Stop();
                    }
                    _displaytimer.Stop();

                    if (_displayDriver != (int)DisplayDrivers.EpsonFiscalITDisplay)
                    {
                        // A new SerialPort is built from the parsed settings, opened for each
                        // flush and closed afterwards, so the port is held only while the queue is
                        // written. The 200 ms write timeout makes a blocked write throw into the
                        // catch below.
                        using (tempSerialPort = new SerialPort(_port, tempBaud, tempParity, tempDataBits, tempStopBits))
                        {
                            tempSerialPort.Handshake = Handshake.None;
                            tempSerialPort.WriteTimeout = 200; 
                            if (!tempSerialPort.IsOpen)
                            {
                                tempSerialPort.Open();
                            }
                            // Strings are written in the order they were enqueued.
                            while (messageQueue.Count > 0)
                            {
                                string message = messageQueue.Dequeue();
                                tempSerialPort.Write(message);
                            }
                            if (tempSerialPort.IsOpen)
                            {
                                tempSerialPort.Close();
                            }
                            if (tempSerialPort != null)
                            {
                                tempSerialPort.Dispose();
                            }
                        }
                    }
                    else
                    {
                        // For this driver, each queued string becomes its own file in the
                        // directory named by the raw DisplayPort setting, instead of going to a
                        // serial port.
                        while (messageQueue.Count > 0)
                        {
                            string message = messageQueue.Dequeue();
                            CreateEpsonFiscalITDisplayFile(message, IniFile.TerminalConfiguration.DisplayPort);
                        }
                    }
                    _displaytimer.Start();
                    if (_messageTimer != null)
                    {
                        // Re-reading DisplayTimout here lets a changed setting take effect, and it
                        // restarts the idle countdown from the end of this flush.
                        _messageTimer.Interval = IniFile.TerminalConfiguration.DisplayTimout;
                        _messageTimer.Start();
                    }
                }
                catch (Exception ex)
                {
                    // The string whose write failed was already dequeued and is dropped; strings
                    // still in the queue are written on a later tick. Cleanup errors are swallowed
                    // so that the timers are restarted below.
                    try
                    {
                        Log.Write(ex);
                        if (tempSerialPort != null && tempSerialPort.IsOpen)
                        {
                            tempSerialPort.Close();
                        }
                        if (tempSerialPort != null)
                        {
                            tempSerialPort.Dispose();
                        }
                    }
                    catch { }
                    _displaytimer.Start();
                    if (_messageTimer != null)
                    {
                        _messageTimer.Start();
                    }
                }
            }
        }
        /// <summary>
        /// Queues one screen of text for the current driver; nothing is written here, because the
        /// flush timer sends it later. The quantity is prefixed to the price with an X, so quantity
        /// "2" and price "1.50" give "2X1.50", while an empty quantity leaves the price as it is.
        /// </summary>
        public static void SetMessage(string displayItem, string quantity, string retailPrice, string displayTotal, bool fromFconta = false, Utils.DisplayState displayState = Utils.DisplayState.Price)
        {
            _displayState = displayState;
            string itemTotal = retailPrice;
            if (!string.IsNullOrEmpty(quantity))
            {
                itemTotal = quantity + "X" + retailPrice;
            }
            // Most drivers share GetFormatedText. Driver 29 instead queues line-positioning
            // commands around a separately formatted first line and second line, and driver 41
            // queues a positioning command before the shared text.
            switch (_displayDriver)
            {
                case 1:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 2:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 3:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 4:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 5:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 6:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 7:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 8:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 9:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 10:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 11:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 12:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 13:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 14:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 15:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 16:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 17:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 18:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 19:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 20:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 21:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 22:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 23:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 24:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 25:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 26:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 27:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 28:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 29:
                    GetDisplayEscHEX(GetToshibaHomePosition());
                    messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaFirstLinePosition()));
                    messageQueue.Enqueue(GetFormatedFirstLineText(_displayLenght, displayItem, itemTotal));
                    messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaSecoundLinePosition()));
                    messageQueue.Enqueue(GetFormatedSecoundLineText(_displayLenght, displayTotal));
                    break;
                case 30:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 31:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 32:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 33:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 34:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 35:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 36:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 37:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 38:
                    if (displayState == Utils.DisplayState.Change)
                    {
                        string temp = GetDisplayEscHEX(GetCLRHEx());
                        temp = GetDisplayEscHEX(GetStateHexString(displayState));
                        temp = GetDisplayEscHEX(GetHexDecimal(retailPrice));
                    }
                    else if (displayState != Utils.DisplayState.Total)
                    {
                        string temp = GetDisplayEscHEX(GetCLRHEx());
                        temp = GetDisplayEscHEX(GetStateHexString(displayState));
                        temp = GetDisplayEscHEX(GetHexDecimal((StringUtils.StringToDecimal(quantity) * StringUtils.StringToDecimal(retailPrice)).ToString("0.00")));
                       
                    }
                    else
                    {
                        string temp = GetDisplayEscHEX(GetCLRHEx());
                        temp = GetDisplayEscHEX(GetStateHexString(displayState));
                        temp = GetDisplayEscHEX(GetHexDecimal(displayTotal));
                    }
                    
                    break;
                case 39:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 40:
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                case 41:
                    messageQueue.Enqueue(GetDisplayEscHEX(GetESCPOSTopHomePosition()));
                    messageQueue.Enqueue(GetFormatedText(_displayLenght, displayItem, itemTotal, displayTotal));
                    break;
                // Driver 0 and any number not listed queue nothing.
                default:
                    break;
            }
        }
        /// <summary>
        /// Queues displayWidth times two spaces, the same length as the two width-sized parts that
        /// GetFormatedText produces; a width of 20 gives 40 spaces. The display state is not
        /// changed.
        /// </summary>
        public static void ClearDisplay(int displayWidth)
        {
            string displayL1 = string.Empty;
            displayL1 = displayL1.PadRight(displayWidth * 2, ' ');
            messageQueue.Enqueue(displayL1);
        }
        /// <summary>
        /// Returns an item part exactly displayWidth long followed directly by a total part. With
        /// width 20, item "COFFEE" and itemTotal "2X1.50", the item is padded to 13 characters,
        /// then a space and the 6-character total follow, giving 20 characters.
        /// </summary>
        private static string GetFormatedText(int displayWidth, string displayItem, string itemTotal, string displayTotal)
        {
            try
            {
                string temp = displayItem.Trim();
                temp = StringUtils.GetClearString(temp, false); ;
                string displayTotalLine = "";
                // The total part is the translated label for key 14239 plus ": ", padded so that
                // the total ends at displayWidth. For example, total "3.00" pads the label to 16
                // characters and appends the total, giving 20. An empty total leaves this part
                // empty.
                if (!string.IsNullOrEmpty(displayTotal))
                {
                    displayTotalLine = Localization.Language.Translate(14239) + ": ";
                    displayTotalLine = displayTotalLine.PadRight(displayWidth - displayTotal.Length, ' ');
                    displayTotalLine += displayTotal;
                    // Callers here pass _displayLenght as the width, so a longer total part, for
                    // example one with a long label, is cut to displayWidth and loses the end of
                    // the total.
                    if (displayTotalLine.Length > _displayLenght)
                    {
                        displayTotalLine = displayTotalLine.Substring(0, displayWidth);
                    }
                }
                // The length test uses the untrimmed item, but the cut works on the cleaned text.
                // Item "CHOCOLATE CROISSANT" (19 characters) with "2X1.50" keeps 13 characters,
                // "CHOCOLATE CRO", and the space and total then make 20.
                if (displayItem.Length + itemTotal.Length >= displayWidth)
                {
                    temp = temp.Substring(0, displayWidth - (itemTotal.Length + 1));
                    temp = temp + " " + itemTotal;
                    temp = temp.PadRight(displayWidth, ' ');
                    return temp + displayTotalLine;
                }
                temp = temp.PadRight(displayWidth - itemTotal.Length - 1, ' ');
                temp = temp + " " + itemTotal;
                temp = temp.PadRight(displayWidth, ' ');
                return temp + displayTotalLine;
            }
            catch (Exception ex)
            {
                // Any exception is logged and only the total, padded to displayWidth, is returned.
                // This includes a cleaned item shorter than the computed cut length, or an
                // itemTotal too long for the width.
                Log.Write(ex.Message);
                return displayTotal.PadRight(displayWidth, ' ');
            }

        }
        /// <summary>
        /// Builds the same item line as GetFormatedText but without the total and without a catch,
        /// so a failing cut throws to the caller of SetMessage.
        /// </summary>
        private static string GetFormatedFirstLineText(int displayWidth, string displayItem, string itemTotal)
        {

            string temp = displayItem.Trim();
            temp = StringUtils.GetClearString(temp, false); ;


            if (displayItem.Length + itemTotal.Length >= displayWidth)
            {
                temp = temp.Substring(0, displayWidth - (itemTotal.Length + 1));
                temp = temp + " " + itemTotal;
                temp = temp.PadRight(displayWidth, ' ');
                return temp;
            }
            temp = temp.PadRight(displayWidth - itemTotal.Length - 1, ' ');
            temp = temp + " " + itemTotal;
            temp = temp.PadRight(displayWidth, ' ');
            return temp;

        }
        /// <summary>
        /// Unlike GetFormatedText, this does not cut the result, so a label longer than its padded
        /// width makes the line longer than displayWidth. An empty total returns an empty string.
        /// </summary>
        private static string GetFormatedSecoundLineText(int displayWidth, string displayTotal)
        {
            string displayTotalLine = "";
            if (!string.IsNullOrEmpty(displayTotal))
            {
                displayTotalLine = Localization.Language.Translate(14239) + ": ";
                displayTotalLine = displayTotalLine.PadRight(displayWidth - displayTotal.Length, ' ');
                displayTotalLine += displayTotal;

            }
            return displayTotalLine;
        }
        /// <summary>
        /// Runs on each idle-timer tick, queues idle text for the current driver and then resets
        /// the state to Message.
        /// </summary>
        private static void DisplayTimerMessageHandler(object sender, System.Timers.ElapsedEventArgs args)
        {
            
            try
            {
                // The DSP512 driver gets only the text "0.00"; every other driver gets centred
                // lines.
                if (_displayDriver != (int)DisplayDrivers.DSP512)
                {
                    string displayText = "";
                    // When DspLicenceMsg is set, the first line is the licensed commercial name
                    // cut to the display length; otherwise it is the application name. Either way
                    // it is uppercased and centred.
                    if (IniFile.TerminalConfiguration.DspLicenceMsg)
                    {
                        string tempValue = "";
                        if (SolroMex.ClientComercialName.Length > _displayLenght)
                        {
                            tempValue = SolroMex.ClientComercialName.Substring(0, _displayLenght);
                        }
                        else
                        {
                            tempValue = SolroMex.ClientComercialName;
                        }
                        // Centring pads on the left to half the width plus half the text length,
                        // then on the right to the full width. Width 20 and a 4-character name
                        // give 8 spaces, the name and 8 spaces; with a 5-character name, integer
                        // division puts the odd space on the right (7 and 8).
                        displayText = tempValue.ToUpper().PadLeft(_displayLenght / 2 + tempValue.Length / 2, ' ').PadRight(_displayLenght, ' ');
                    }
                    else
                    {
                        displayText = Constant.ApplicationName.ToUpper().PadLeft(_displayLenght / 2 + Constant.ApplicationName.Length / 2, ' ').PadRight(_displayLenght, ' ');
                    }
                    // The second line comes from DisplayMessage, so it reflects the state set by
                    // the last SetMessage call.
                    if (DisplayMessage.Length > _displayLenght)
                    {
                        displayText += DisplayMessage.Substring(0, _displayLenght).ToUpper().PadLeft(_displayLenght / 2 + DisplayMessage.Length, ' ').PadRight(_displayLenght, ' ');
                    }
                    else
                    {
                        displayText += DisplayMessage.ToUpper().PadLeft(_displayLenght / 2 + DisplayMessage.Length / 2, ' ').PadRight(_displayLenght, ' ');
                    }
                    // This driver gets positioned lines instead of displayText: the name or
                    // DisplayMessage on the first line, and the current time in yyyy-MM-dd HH:mm
                    // form (16 characters) centred on the second. With width 20 that leaves 2
                    // spaces on each side, and this text is not uppercased.
                    if (_displayDriver == (int)DisplayDrivers.ToshibaPoleEspecial)
                    {
                        if (IniFile.TerminalConfiguration.DspLicenceMsg)
                        {
                            string tempValue = "";
                            if (SolroMex.ClientComercialName.Length > _displayLenght)
                            {
                                tempValue = SolroMex.ClientComercialName.Substring(0, _displayLenght);
                            }
                            else
                            {
                                tempValue = SolroMex.ClientComercialName;
                            }
                            messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaFirstLinePosition()));
                            messageQueue.Enqueue(tempValue.PadLeft(_displayLenght / 2 + tempValue.Length / 2, ' ').PadRight(_displayLenght, ' '));
                            messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaSecoundLinePosition()));
                            messageQueue.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm").PadLeft(_displayLenght / 2 + DateTime.Now.ToString("yyyy-MM-dd HH:mm").Length / 2, ' ').PadRight(_displayLenght, ' '));
                        }
                        else
                        {
                            messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaFirstLinePosition()));
                            messageQueue.Enqueue(DisplayMessage.PadLeft(_displayLenght / 2 + DisplayMessage.Length / 2, ' ').PadRight(_displayLenght, ' '));
                            messageQueue.Enqueue(GetDisplayEscHEX(GetToshibaSecoundLinePosition()));
                            messageQueue.Enqueue(DateTime.Now.ToString("yyyy-MM-dd HH:mm").PadLeft(_displayLenght / 2 + DateTime.Now.ToString("yyyy-MM-dd HH:mm").Length / 2, ' ').PadRight(_displayLenght, ' '));
                        }

                    }
                    else
                    {
                        messageQueue.Enqueue(displayText);
                    }
                    // Resetting to Message makes later ticks use InitialDisplayMessage until
                    // SetMessage passes Total again.
                    _displayState = Utils.DisplayState.Message;
                }
                else
                {
                    messageQueue.Enqueue("0.00");
                    _displayState = Utils.DisplayState.Message;
                    
                }
               
            }
            catch (Exception ex)
            {
                // A failure is logged and nothing more is queued for that tick; the timer keeps
                // firing.
                Log.Write((ex));
            }
        }
        /// <summary>
        /// Writes one text file per call, holding a printerCommand line and then a displayText|1|
        /// line followed by the message. The file is named ScoDisplay plus
        /// StringUtils.GetUniqueId() with a .txt extension, and the directory is created when
        /// missing. A file of the same name is overwritten, and any failure is logged and
        /// swallowed, so that message never reaches the caller.
        /// </summary>
        public static void CreateEpsonFiscalITDisplayFile(string text, string directoryPath)
        {
            try
            {
                string fileContent = string.Empty;
                fileContent = "printerCommand\n";
                fileContent += "displayText|1|";
                fileContent += text;
                string fileName = "ScoDisplay"+ StringUtils.GetUniqueId() +".txt";
                if (!System.IO.Directory.Exists(directoryPath))
                {
                    System.IO.Directory.CreateDirectory(directoryPath);
                }
                System.IO.StreamWriter file = new System.IO.StreamWriter(directoryPath + System.IO.Path.DirectorySeparatorChar + fileName, false);
                file.Write(fileContent);
                file.Close();
                file.Dispose();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
        /// <summary>
        /// Round-trips the string through ASCII encoding. Characters outside 0 to 127 come back as
        /// '?', for example "CAFÉ" becomes "CAF?", while all others, including the control
        /// characters in the command strings, are unchanged.
        /// </summary>
        public static string GetDisplayEscHEX(string escape)
        {
            byte[] st1 = Encoding.ASCII.GetBytes(escape);
            return Encoding.UTF8.GetString(st1);
        }
        /// <summary>
        /// Reads DisplayPort as comma-separated fields in the order port name, baud, parity, data
        /// bits, stop bits. For example, "COM3,9600,2,8,1" gives port COM3, 9600 baud, Parity.Even,
        /// 8 data bits and StopBits.One, because 1 falls to the default case.
        /// </summary>
        private static void SetPortConfiguration()
        {
            try
            {
                // Only a timer that already exists is updated; on the first Initialize call it is
                // still null.
                if (_messageTimer != null && _messageTimer.Interval != IniFile.TerminalConfiguration.DisplayTimout)
                {
                    _messageTimer.Interval = IniFile.TerminalConfiguration.DisplayTimout;
                }
                _port = IniFile.TerminalConfiguration.DisplayPort;
                _displayDriver = IniFile.TerminalConfiguration.DisplayDriver;
                tempSplit = _port.Split(',');
                if (tempSplit.Length >= 1)
                {
                    _port = tempSplit[0].Trim(); ;
                }
                // The fields after the port name are optional, and each one is read only when the
                // split produced it.
                if (tempSplit.Length >= 2)
                {
                    if (Int32.TryParse(tempSplit[1].Trim(), out tempBaud))
                    {
                        tempBaud = Int32.Parse(tempSplit[1].Trim());
                    }
                    else
                    {
                        tempBaud = 8;
                    }
                }
                if (tempSplit.Length >= 3)
                {
                    if (Int32.TryParse(tempSplit[2].Trim(), out tempEnums))
                    {
                        tempEnums = Int32.Parse(tempSplit[2].Trim());
                        // Numbers are matched against the Parity enum values: 1 is Odd, 2 Even, 3
                        // Mark, 4 Space, and any other number gives None. A non-numeric field
                        // leaves the previous parity.
                        switch (tempEnums)
                        {
                            case (int)Parity.Odd:
                                tempParity = Parity.Odd;
                                break;
                            case (int)Parity.Even:
                                tempParity = Parity.Even;
                                break;
                            case (int)Parity.Mark:
                                tempParity = Parity.Mark;
                                break;
                            case (int)Parity.Space:
                                tempParity = Parity.Space;
                                break;
                            default:
                                tempParity = Parity.None;
                                break;
                        }
                    }
                }
                if (tempSplit.Length >= 4)
                {
                    if (Int32.TryParse(tempSplit[3].Trim(), out tempDataBits))
                    {
                        tempDataBits = Int32.Parse(tempSplit[3].Trim());
                    }
                }
                if (tempSplit.Length >= 5)
                {
                    if (Int32.TryParse(tempSplit[4].Trim(), out tempEnums))
                    {
                        tempEnums = Int32.Parse(tempSplit[4].Trim());
                        // Stop bits follow the StopBits enum values: 0 is None, 2 Two, 3
                        // OnePointFive, and anything else, including 1, gives One.
                        switch (tempEnums)
                        {
                            case (int)System.IO.Ports.StopBits.None:
                                tempStopBits = StopBits.None;
                                break;
                            case (int)System.IO.Ports.StopBits.Two:
                                tempStopBits = StopBits.Two;
                                break;
                            case (int)System.IO.Ports.StopBits.OnePointFive:
                                tempStopBits = StopBits.OnePointFive;
                                break;
                            default:
                                tempStopBits = StopBits.One;
                                break;

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure is logged, and the settings assigned before it stay in effect.
                Log.Write(ex);
            }
        }

        #region DriverFunctions
        /// <summary>
        /// Maps each display state to its own fixed command sequence; any unlisted state gets the
        /// same sequence as Message.
        /// </summary>
        private static string GetStateHexString(Utils.DisplayState state)
        {
            switch (state)
            {
                case Utils.DisplayState.Change:
                    return "\x1B\x73\x34";
                case Utils.DisplayState.Message:
                    return "\x1B\x73\x30";
                case Utils.DisplayState.Paid:
                    return "\x1B\x73\x33";
                case Utils.DisplayState.Price:
                    return "\x1B\x73\x31";
                case Utils.DisplayState.Total:
                    return "\x1B\x73\x32"; ;
                default:
                    return "\x1B\x73\x30";
            }
        }
        /// <summary>
        /// Builds a command from a fixed prefix, up to the first 8 characters of the value and a
        /// fixed final character. Digits 0 to 9 are kept, '.' and ',' both become '.', and
        /// everything else is dropped. The 8-character limit applies before dropping, so
        /// "-1234.567" is first cut to "-1234.56" and becomes "1234.56".
        /// </summary>
        private static string GetHexDecimal(string _value)
        {
            string escape = "\x1B\x51" + "\x41";
            int lenght = 0;
            if (_value.Length > 8)
            {
                lenght = 8;
            }
            else
            {
                lenght = _value.Length;
            }
            for (int i = 0; i < lenght; i++)
            {
                // char.IsNumber also accepts non-ASCII numeric characters; these match no case in
                // the switch and are dropped.
                if (char.IsNumber(_value[i]))
                {
                    switch (_value[i])
                    {
                        case '0':
                            escape += "0";
                            break;
                        case '1':
                            escape += "1";
                            break;
                        case '2':
                            escape += "2";
                            break;
                        case '3':
                            escape += "3";
                            break;
                        case '4':
                            escape += "4";
                            break;
                        case '5':
                            escape += "5";
                            break;
                        case '6':
                            escape += "6";
                            break;
                        case '7':
                            escape += "7";
                            break;
                        case '8':
                            escape += "8";
                            break;
                        case '9':
                            escape += "9";
                            break;
                    }
                }
                else if (_value[i] == '.' || _value[i] == ',')
                {
                    escape += ".";
                }
            }
            return escape + "\x0D";
        }
        private static string GetCLRHEx()
        {
            return "\x0C";
        }
        private static string GetInitializationHex()
        {
            return "\x1B\x40"; 
          
        }
        #endregion DriverFunctions

        #region DriverFunctions
        /// <summary>
        /// Fixed command strings that Initialize, SetMessage and the idle handler pass through
        /// GetDisplayEscHEX before queuing them for driver 29 and the ToshibaPoleEspecial driver.
        /// </summary>
        public static string GetToshibaCLR()
        {
            return "\x1B\x5B\x32\x4A"; 
          
        }
        public static string GetToshibaHomePosition()
        {
            return "\x1B\x5B\x01\x3B\x01\x48"; ;
        }
        public static string GetToshibaFirstLinePosition()
        {
            return "\x1B\x5B\x31\x3B\x31\x48";
        }
        public static string GetToshibaSecoundLinePosition()
        {
            return "\x1B\x5B\x32\x3B\x31\x48";
        }
        #endregion DriverFunctions

        #region DSPDriverFunctions
        /// <summary>
        /// Initialize queues GetDSPInitialize and GetDSPTopHomePosition from this group for driver
        /// 36.
        /// </summary>
        public static string GetDSPInitialize()
        {
            return "\x1B\x40";
        }
        public static string GetDSPCR()
        {
            return "\x0D";
        }
        public static string GetDSPCLR()
        {
            return "\x0C";
        }
        public static string GetDSPHomePositon()
        {
            return "\x0B";
        }
        public static string GetDSPCursorUp()
        {
            return "\x1F\x0A";
        }
        public static string GetDSPCursorDown()
        {
            return "\x0A";
        }
        public static string GetDSPTopHomePosition()
        {
            return "\x1B\x6C\x01\x01";
        }
        #endregion DriverFunctions

        #region ESCPOSDriverFunctions
        /// <summary>
        /// Initialize queues GetESCPOSInitialize for driver 41, and SetMessage queues
        /// GetESCPOSTopHomePosition ahead of each text for that driver.
        /// </summary>
        public static string GetESCPOSInitialize()
        {
            return "\x1B\x40";
        }
        public static string GetESCPOSCR()
        {
            return "\x0D";
        }
        public static string GetESCPOSCLR()
        {
            return "\x0C";
        }
        public static string GetESCPOSHomePositon()
        {
            return "\x0B";
        }
        public static string GetESCPOSCursorUp()
        {
            return "\x1F\x0A";
        }
        public static string GetESCPOSCursorDown()
        {
            return "\x0A";
        }
        public static string GetESCPOSTopHomePosition()
        {
            return "";
        }
        #endregion DriverFunctions
    }
}
