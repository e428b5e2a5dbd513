/*
 * Reads a weight from a scale, and writes item data for one scale family to a file. ReadWeight
 * picks serial line settings by scale type and hands a SerialPort, configured but not opened here,
 * to the matching driver class. It turns driver failures and too-short readings into one
 * translated exception; only UnstableWeightReadingException passes through as it is.
 * ExportFilizola walks GlobalVars.GlobalListItemBE and writes one fixed-width line per item.
 * GetInstance creates one shared object on its first call, and that object holds no state.
 */
using System;
using System.IO.Ports;
using System.Text;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.PosDevices.ScalesCheckout;
using static RalnoRa.PosDevices.ScalesLarge;

namespace RalnoRa.Business
{
    public class ScaleWeightBO
    {
        // Singleton
        private static ScaleWeightBO _instance;

        /// <summary>
        /// Creates the shared instance on the first call. The class declares no constructor, so new
        /// ScaleWeightBO() also works, and every instance behaves the same.
        /// </summary>
        public static ScaleWeightBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new ScaleWeightBO();
            }
            return _instance;
        }


        /// <summary>
        /// type is compared with Enums.Scale values cast to int. attempts is passed on to most
        /// drivers, and itemPrice is read by one case only. The method returns the driver's string,
        /// returns null for a type with no case, or throws.
        /// </summary>
        public string ReadWeight(string portName, int type, int attempts, decimal itemPrice = 0)
        {
            // Starts empty, so a path that never assigns it, such as MaximaDisplay without a
            // configuration or a display, yields an empty string. The length check below then
            // rejects that string.
            string strWeight = "";
            // Created for every type, including the ones that never use it. It is closed here only
            // when an exception leaves it open.
            SerialPort serialPort = new SerialPort();
            try
            {
                // The name is set before the switch, so the cases below only choose line settings.
                // A type of 30 keeps the port's default name.
                if (type != 30)
                    serialPort.PortName = portName;

                // Most cases share 9600 baud, no parity, 8 data bits, one stop bit and a 500 ms
                // read timeout. The comments below point out where a case departs from that. A new
                // scale needs its own case with its driver's settings, or it falls to the default
                // and returns null.
                switch (type)
                {
                    case (int)Enums.Scale.Asep30:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        // Each driver gets the configured port and the attempts count and returns
                        // its reading as a string. How attempts is used is up to the driver.
                        strWeight = new Asep30().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Ruby:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        // Ruby differs from the common settings only in using two stop bits.
                        serialPort.StopBits = StopBits.Two;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Ruby().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Prix31Light:
                        // Prix31Light is the only fixed case that runs at 4800 baud.
                        serialPort.BaudRate = 4800;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Prix3Light().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Prix31:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Prix3().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.DibaGr:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new DibaG().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.HoneyWell:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        // HoneyWell uses 7 data bits with no parity, unlike the 7-bit cases with
                        // even parity further down.
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new HoneyWell().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.MedinesPti:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new MedinesPti().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.RubyDelta:
                        // The ScalesLarge RubyDelta is built from the port name alone and gets no
                        // line settings or attempts from here, so serialPort goes unused on this
                        // path.
                        strWeight = new PosDevices.ScalesLarge.RubyDelta(portName).GetWeight();
                        break;

                    case (int)Enums.Scale.B0:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.Two;
                        serialPort.ReadTimeout = 500;

                        strWeight = new B0Checkout().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Aviator7000:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Aviator7000().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.PC100:
                        serialPort.BaudRate = 9600;
                        // PC100 uses even parity with 7 data bits.
                        serialPort.Parity = Parity.Even;
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new PC100().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.RubyDeltaVioloni:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        // The ScalesCheckout RubyDelta, unlike the ScalesLarge class of the same
                        // name above, is handed the configured port and attempts.
                        strWeight = new PosDevices.ScalesCheckout.RubyDelta().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.DibaG310:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new DibaG310().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.UWEAM15K:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new UWEAM15K().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.MedinesTypeZero:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new MedinesPtiType0().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.DataValueCO1:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new DataValueCO1().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.DS700:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new DS700E().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.Tissot:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.Even;
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        // Tissot, PDII and GramXFOC wait up to 5000 ms per read, ten times the
                        // usual timeout.
                        serialPort.ReadTimeout = 5000;

                        strWeight = new Tissot().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.PDII:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.Even;
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 5000;

                        strWeight = new PDII().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.GramXFOC:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 5000;

                        strWeight = new GramXFOC().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.RubyLCD:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new RubyLCD().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.RubyBA50:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new RubyBA50().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Generic:
                        // Generic takes every line setting from IniFile, including a write timeout
                        // that no other case sets. The parity and stop-bit numbers are cast to the
                        // enums as stored; an undefined value makes the SerialPort setter throw,
                        // which ends in the general failure exception below.
                        serialPort.BaudRate = IniFile.ScaleBaudrate;
                        serialPort.Parity = (Parity) IniFile.ScaleParity;
                        serialPort.DataBits = IniFile.ScaleDatabits;
                        serialPort.StopBits = (StopBits) IniFile.ScaleStopbits;
                        serialPort.ReadTimeout = IniFile.ScaleReadTimeout;
                        serialPort.WriteTimeout = IniFile.ScaleWriteTimeout;

                        strWeight = new GenericScale().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Ruby200s:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Ruby200S().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Filizola:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Filizola().GetWeight(serialPort, attempts);
                        break;

                    // Minerva and MinervaPortoBaudRate use the same driver and the same settings,
                    // except that this case reads with a 200 ms timeout and the next with 500 ms.
                    case (int)Enums.Scale.Minerva:   // Teste 200
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 200;

                        strWeight = new Minerva().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.MinervaPortoBaudRate: // Teste 500
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Minerva().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.KingshipKSP30:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new KingshipKSP30().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.CASErPLUS:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new CASErPLUS().GetWeight(serialPort, attempts);
                        break;

                    // MaximaDisplay reads through ScaleUtils.ReadDisplay instead of the serial
                    // port, and only when GlobalVars.HasScaleConfiguration is true. Otherwise
                    // strWeight stays empty.
                    case (int)Enums.Scale.MaximaDisplay:

                        if (GlobalVars.HasScaleConfiguration)
                        {
                            MaximaDisplay display = ScaleUtils.ReadDisplay();
                            // The weight is turned into text with ToString, so its text must reach
                            // seven characters to pass the check after the switch.
                            if (display != null)
                                strWeight = display.Weight.ToString();
                        }

                        break;

                    case (int)Enums.Scale.GramZFOC:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new GRAMZFOC().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.RubyRK100:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new RubyRK100().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.TISA:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new TISA().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.Continuous:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new Continuous().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.ToledoProtocol:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new ToledoProtocol().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.TISA2:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        strWeight = new TISA2().GetWeight(serialPort, attempts);
                        break;

                    case (int)Enums.Scale.ToledoProtocol2:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;


                        strWeight = new ToledoProtocol2().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.GD20:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.Even;
                        serialPort.DataBits = 8;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;

                        // GD20 uses even parity with 8 data bits and is read by DibalGSeries.
                        strWeight = new DibalGSeries().GetWeight(serialPort, attempts);
                        break;

                    case (int) Enums.Scale.BizerbaCS300:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.Odd;
                        serialPort.DataBits = 7;
                        serialPort.StopBits = StopBits.One;
                        serialPort.ReadTimeout = 500;
                        // BizerbaCS300 is the only case that sets an encoding (ASCII), and it
                        // pairs this with odd parity and 7 data bits.
                        serialPort.Encoding = Encoding.ASCII;
                        // This call passes a fixed three instead of attempts, together with
                        // itemPrice, whose default of 0 is sent when the caller gives none.
                        strWeight = new BizerbaCS300().GetWeight(serialPort, 3, itemPrice);
                        break;

                    case (int) Enums.Scale.B0CheckoutContinuousMode:
                        serialPort.BaudRate = 9600;
                        serialPort.Parity = Parity.None;
                        serialPort.DataBits = 8;
                        // Same line settings as B0, including two stop bits, but read by the
                        // continuous-mode driver.
                        serialPort.StopBits = StopBits.Two;
                        serialPort.ReadTimeout = 500;

                        strWeight = new B0CheckoutContinuousMode().GetWeight(serialPort, attempts);
                        break;

                    // An unknown type returns null at once, before the length check and without
                    // touching the port.
                    default:
                        return null;
                }
                // A null result passes through unchanged. Any non-null reading shorter than seven
                // characters counts as a failed read: 12.345 has six characters and is rejected,
                // while 0012.345 has eight and is accepted.
                if (strWeight != null && strWeight.Length  < 7) {
                    Console.WriteLine("Scale: " + strWeight);
                    // This exception is raised inside the try, so the general handler below
                    // catches it, and the caller receives the 10651 message instead of this one.
                    strWeight = null; throw new Exception(Language.Translate(10650));
                }
            }
            catch (Exceptions.UnstableWeightReadingException) { throw; }
            catch (Exception)
            {
                // The port is closed only on this error path. On success it is left in whatever
                // state the driver left it.
                if (serialPort != null && serialPort.IsOpen)
                    serialPort.Close();

                // Every other failure, a short reading included, surfaces as this one translated
                // exception, and the original exception is not attached to it.
                throw new Exception(Language.Translate(10651));
            }
            return strWeight;
        }

        /// <summary>
        /// On Windows, a name such as COM3 has COM removed and the rest parsed, giving 3. On other
        /// platforms, or for a name without an upper-case COM, it returns -1. A failed parse sets
        /// result to 0, so COMX gives 0 rather than -1.
        /// </summary>
        private int GetPortNumber(string portName)
        {
            int result = -1;
            if (Platform.IsWindows)
            {
                if (portName.Contains("COM"))
                {
                    string strPortNumber = portName.Replace("COM", "");
                    int.TryParse(strPortNumber, out result);
                }
            }
            return result;
        }

        /// <summary>
        /// Writes one fixed-width line per item to pathfilename, replacing any file already there.
        /// The file is written in a single call only after every line is built, and errors while
        /// deleting or writing are logged and rethrown.
        /// </summary>
        public void ExportFilizola(string pathfilename)
        {
            // Every line, the last one included, ends with CR LF.
            string terminator = "\r\n";

            StringBuilder fileSb = new StringBuilder();
            int codigoItem = 0;
            string strFinal = "";


            try
            {
                // An existing file is deleted first. A failure at this step is logged and rethrown
                // before any line is built.
                if (System.IO.File.Exists(pathfilename))
                    System.IO.File.Delete(pathfilename);
            }
            catch (Exception er)
            {
                Log.Write(er);
                throw er;
            }

            // Iterates over the global item list as it stands at call time.
            foreach (ItemBE item in GlobalVars.GlobalListItemBE)
            {

                // Items whose KeyId does not parse as an integer are left out of the file. For the
                // rest, the parsed value is written as a six-digit code at the start of the line.
                if (!int.TryParse(item.KeyId, out codigoItem))
                    continue;
                else
                {
                    // Itens PLU tem um range onde só pode haver itens PLU, evitar de imprimir itens desse range e de tipo UN
                    if (codigoItem >= 9000 && codigoItem <= 9099 && item.ItemType != (int)ItemType.Weight)
                        continue;
                }

                //CÓDIGO DO ITEM
                fileSb.Append(codigoItem.ToString("000000"));

                //PLU(P) OU UN (U)
                if (item.ItemType == (int)ItemType.Weight)
                    fileSb.Append("P");
                else
                    fileSb.Append("U");


                //NOME DO ITEM
                if (item.Description.Length > 22)
                    fileSb.Append(item.Description.Substring(0, 22));
                else
                    fileSb.Append(item.Description.PadRight(22, ' '));

                //PREÇO DO ITEM
                strFinal = item.RetailPrice1.ToString("00000.00");
                // The mask gives five integer digits and two decimals. Removing the separator, a
                // comma or a point depending on culture, leaves seven digits: 3.5 becomes 00003.50
                // and then 0000350. For codes up to 999999, a line is therefore six code digits, P
                // or U, 22 description characters and seven price digits.
                strFinal = strFinal.Replace(",", "");
                strFinal = strFinal.Replace(".", "");

                fileSb.Append(strFinal);
                fileSb.Append(terminator);

            }


            try
            {
                // Encoding.UTF8 makes WriteAllText write a byte order mark first, and description
                // characters outside ASCII take more than one byte each.
                System.IO.File.WriteAllText(pathfilename, fileSb.ToString(), Encoding.UTF8);
            }
            catch (Exception er)
            {
                Log.Write(er);
                throw er;
            }
        }

    }
}
