/*
 * Reads a weight as text from a scale chosen by a numeric type, and writes the item list as a
 * fixed-width text file. ReadWeight maps each type from 1 to 37 to serial settings and a device
 * reader, hands the configured SerialPort and attempt count to that reader, then rejects any
 * non-null reading shorter than seven characters. Types 8 and 30 read without this SerialPort,
 * through ScalesLarge.RubyDelta and ScaleUtils.ReadDisplay. Errors other than
 * UnstableWeightReadingException reach the caller as a single translated Exception. ExportFilizola
 * reads GlobalVars.GlobalListItemBE and replaces the target file.
 */
using System;
using System.IO.Ports;
using System.Text;

using RalnoRa.Entities;
using RalnoRa.Exceptions;
using RalnoRa.Sales.UI;
using RalnoRa.Utils;
using RalnoRa.Utils.Localization;

using RalnoRa.PosDevices;
using RalnoRa.PosDevices.ScalesCheckout;

namespace RalnoRa.Business
{
    public class ScaleWeightBO
    {
        /// <summary>
        /// Shared instance handed out by GetInstance; the public constructor still lets callers
        /// create others.
        /// </summary>
        private static ScaleWeightBO _instance;

        public ScaleWeightBO() { }

        /// <summary>
        /// Creates the instance on the first call and returns that same one afterwards.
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
        /// Returns the weight text for the scale type, or null for an unknown type. attempts is
        /// only passed through to the serial readers, so types 8 and 30 ignore it. Failures surface
        /// as one translated Exception unless the reader throws UnstableWeightReadingException.
        /// </summary>
        public string ReadWeight(string portName, int type, int attempts)
        {
            // Type 30 leaves this empty when no scale configuration or display is available, and
            // the length check below turns that into an error.
            string weight = "";
            // Created for every type and configured here but not opened here; the reader classes
            // receive it.
            SerialPort port = new SerialPort();
            try
            {
                // Type 30 reads through ScaleUtils instead, so the port name is not applied.
                if (type != 30)
                {
                    port.PortName = portName;
                }

                switch (type)
                {
                    // Most types use 9600 baud, 8 data bits, no parity, one stop bit and a 500 ms
                    // timeout; the cases differ mainly in which reader they create.
                    case 1:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        // Each reader takes the configured port and the attempt count and returns
                        // the weight as text.
                        Asep30 asep30 = new Asep30();
                        weight = asep30.GetWeight(port, attempts);
                        break;
                    // Two stop bits, as in type 9.
                    case 2:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.Two;
                        port.ReadTimeout = 500;

                        Ruby ruby = new Ruby();
                        weight = ruby.GetWeight(port, attempts);
                        break;
                    // The only fixed type at 4800 baud.
                    case 3:
                        port.BaudRate = 4800;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Prix3Light prix3light = new Prix3Light();
                        weight = prix3light.GetWeight(port, attempts);

                        break;
                    case 4:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Prix3 prix3 = new Prix3();
                        weight = prix3.GetWeight(port, attempts);

                        break;
                    case 5:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        DibaG diba = new DibaG();
                        weight = diba.GetWeight(port, attempts);
                        break;
                    // Seven data bits without parity, as in type 10.
                    case 6:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        HoneyWell honeyWell = new HoneyWell();
                        weight = honeyWell.GetWeight(port, attempts);

                        break;
                    case 7:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        MedinesPti medinesPti = new MedinesPti();
                        weight = medinesPti.GetWeight(port, attempts);
                        break;
                    // Uses the native-DLL reader, which opens its port from the name itself and
                    // reads inside its constructor; the SerialPort and attempts are unused here.
                    case 8:
                        ScalesLarge.RubyDelta rubyDeltaLarge = new ScalesLarge.RubyDelta(portName);
                        weight = rubyDeltaLarge.GetWeight();
                        break;
                    case 9:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.Two;
                        port.ReadTimeout = 500;

                        B0Checkout b0 = new B0Checkout();
                        weight = b0.GetWeight(port, attempts);
                        break;
                    case 10:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Aviator7000 old = new Aviator7000();
                        weight = old.GetWeight(port, attempts);
                        break;
                    // Even parity with 7 data bits; types 18 and 19 use the same framing with a
                    // 5000 ms timeout.
                    case 11:
                        port.BaudRate = 9600;
                        port.Parity = Parity.Even;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        PC100 pc100 = new PC100();
                        weight = pc100.GetWeight(port, attempts);
                        break;
                    case 12:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        RubyDelta rubyDelta = new RubyDelta();
                        weight = rubyDelta.GetWeight(port, attempts);
                        break;
                    case 13:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        DibaG310 d310 = new DibaG310();
                        weight = d310.GetWeight(port, attempts);
                        break;
                    case 14:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        UWEAM15K uwe = new UWEAM15K();
                        weight = uwe.GetWeight(port, attempts);
                        break;
                    case 15:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        MedinesPtiType0 mpti = new MedinesPtiType0();
                        weight = mpti.GetWeight(port, attempts);
                        break;
                    case 16:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        DataValueCO1 dv = new DataValueCO1();
                        weight = dv.GetWeight(port, attempts);
                        break;
                    case 17:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        DS700E ds700 = new DS700E();
                        weight = ds700.GetWeight(port, attempts);
                        break;
                    // Longer 5000 ms read timeout, shared with types 19 and 20.
                    case 18:
                        port.BaudRate = 9600;
                        port.Parity = Parity.Even;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 5000;

                        Tissot t = new Tissot();
                        weight = t.GetWeight(port, attempts);
                        break;
                    case 19:
                        port.BaudRate = 9600;
                        port.Parity = Parity.Even;
                        port.DataBits = 7;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 5000;

                        PDII pd2 = new PDII();
                        weight = pd2.GetWeight(port, attempts);
                        break;
                    case 20:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 5000;

                        GramXFOC gramxfoc = new GramXFOC();
                        weight = gramxfoc.GetWeight(port, attempts);
                        break;
                    case 21:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        RubyLCD rbyLcd = new RubyLCD();
                        weight = rbyLcd.GetWeight(port, attempts);
                        break;
                    case 22:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        RubyBA50 rbyBa50 = new RubyBA50();
                        weight = rbyBa50.GetWeight(port, attempts);
                        // Every serial setting comes from IniFile, with the integer values cast
                        // straight to the Parity and StopBits enums. This is the only case that
                        // also sets a write timeout.
                        break;
                    case 23:
                        port.BaudRate = IniFile.ScaleBaudrate;
                        port.Parity = (Parity)IniFile.ScaleParity;
                        port.DataBits = IniFile.ScaleDatabits;
                        port.StopBits = (StopBits)IniFile.ScaleStopbits;
                        port.ReadTimeout = IniFile.ScaleReadTimeout;
                        port.WriteTimeout = IniFile.ScaleWriteTimeout;

                        GenericScale generic = new GenericScale();
                        weight = generic.GetWeight(port, attempts);
                        break;
                    case 24:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Ruby200S ruby200s = new Ruby200S();
                        weight = ruby200s.GetWeight(port, attempts);
                        break;
                    case 25:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Filizola filane = new Filizola();
                        weight = filane.GetWeight(port, attempts);
                        break;
                    // Same reader as type 27, differing only by a 200 ms read timeout instead of
                    // 500 ms.
                    case 26:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 200;

                        Minerva minvf = new Minerva();
                        weight = minvf.GetWeight(port, attempts);
                        break;
                    case 27:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Minerva minv = new Minerva();
                        weight = minv.GetWeight(port, attempts);
                        break;
                    case 28:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        KingshipKSP30 kingshipKSP30 = new KingshipKSP30();
                        weight = kingshipKSP30.GetWeight(port, attempts);
                        break;
                    case 29:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        CASErPLUS casErPLUS = new CASErPLUS();
                        weight = casErPLUS.GetWeight(port, attempts);
                        break;
                    // Takes the weight from ScaleUtils.ReadDisplay when a scale configuration
                    // exists, converting Weight to text with ToString.
                    case 30:
                        if (GlobalVars.HasScaleConfiguration)
                        {
                            MaximaDisplay display = ScaleUtils.ReadDisplay();

                            if (display != null)
                            {
                                weight = display.Weight.ToString();
                            }
                        }
                        break;
                    case 31:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        GRAMZFOC gramzfoc = new GRAMZFOC();
                        weight = gramzfoc.GetWeight(port, attempts);
                        break;
                    case 32:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        RubyRK100 rubyrk100 = new RubyRK100();
                        weight = rubyrk100.GetWeight(port, attempts);
                        break;
                    case 33:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        TISA tisa = new TISA();
                        weight = tisa.GetWeight(port, attempts);
                        break;
                    case 34:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        Continuous continuous = new Continuous();
                        weight = continuous.GetWeight(port, attempts);
                        break;
                    case 35:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        ToledoProtocol toledo = new ToledoProtocol();
                        weight = toledo.GetWeight(port, attempts);
                        break;
                    case 36:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        TISA2 tisa2 = new TISA2();
                        weight = tisa2.GetWeight(port, attempts);
                        break;
                    case 37:
                        port.BaudRate = 9600;
                        port.Parity = Parity.None;
                        port.DataBits = 8;
                        port.StopBits = StopBits.One;
                        port.ReadTimeout = 500;

                        ToledoProtocol2 toledo2 = new ToledoProtocol2();
                        weight = toledo2.GetWeight(port, attempts);
                        break;
                    // Unknown types return null before any check, so callers must treat null as no
                    // such scale.
                    default:
                        return null;
                }

                // A null from a reader skips the length check and is returned as null.
                if (weight != null)
                {
                    // Readings shorter than seven characters are rejected, e.g. "" or "1.5", while
                    // the large-scale format "012.345" is exactly seven and passes. This exception
                    // is caught by the general catch below, so callers see the second translated
                    // message, not this one.
                    if (weight.Length < 7)
                    {
                        Console.WriteLine("Scale: " + weight);
                        weight = null;
                        throw new Exception(Language.Translate(10650));
                    }
                }
            }
            catch (UnstableWeightReadingException)
            {
                // Passes through unchanged so callers can tell an unstable reading from other
                // failures; the port is left as it is.
                throw;
            }
            catch (Exception)
            {
                // Closes the port if a reader left it open before the failure.
                if (port != null && port.IsOpen)
                {
                    port.Close();
                }
                // Every other exception, from port setup or from the readers, becomes one
                // Exception with a translated message, and the original is not attached.
                throw new Exception(Language.Translate(10651));
            }

            return weight;
        }

        /// <summary>
        /// "COM5" gives 5 and non-numeric text after COM gives 0 from TryParse. Any name off
        /// Windows, or one without COM, gives -1.
        /// </summary>
        private int GetPortNumber(string portName)
        {
            int returnValue = -1;

            if (Platform.IsWindows)
            {
                if (portName.Contains("COM"))
                {
                    string result = portName.Replace("COM", "");
                    int.TryParse(result, out returnValue);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Writes one fixed-width line per item of GlobalVars.GlobalListItemBE whose key is an
        /// integer outside 9000 to 9099. Each line holds a six-digit key, P or U, a 22-character
        /// description and the retail price without its decimal separator, and ends with CRLF. For
        /// example, key 42, product "Apples", price 3.5 gives "000042PApples", then 16 spaces, then
        /// "0000350". Any existing file is deleted first.
        /// </summary>
        public void ExportFilizola(string pathfilename)
        {
            string separador = "\r\n";
            StringBuilder stringBuilder = new StringBuilder();
            int iKeyId = 0;
            string txtConverted = "";

            // The old file is removed before the text is built, so it is gone even if the later
            // write fails. Errors are logged and rethrown.
            try
            {
                if (System.IO.File.Exists(pathfilename))
                {
                    System.IO.File.Delete(pathfilename);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }

            foreach (ItemBE item in GlobalVars.GlobalListItemBE)
            {
                // Items whose KeyId is not an integer are left out.
                if (!int.TryParse(item.KeyId, out iKeyId))
                {
                    continue;
                }

                // Keys 9000 to 9099 inclusive are left out.
                if ((iKeyId >= 9000) && (iKeyId <= 9099))
                {
                    continue;
                }

                // Keys of up to six digits are zero-padded; longer keys print in full and widen
                // the line.
                stringBuilder.Append(iKeyId.ToString("000000"));

                // Any item type other than Product is written as U.
                if (item.ItemType == ItemType.Product)
                {
                    stringBuilder.Append("P");
                }
                else
                {
                    stringBuilder.Append("U");
                }

                // Longer descriptions are cut to 22 characters and shorter ones padded with
                // spaces, keeping the field at 22.
                if (item.Description.Length > 22)
                {
                    stringBuilder.Append(item.Description.Substring(0, 22));
                }
                else
                {
                    stringBuilder.Append(item.Description.PadRight(22, ' '));
                }

                // Five integer and two decimal digits, e.g. 3.5 becomes "00003.50" and then
                // "0000350". Both comma and dot are removed, so the result is the same whichever
                // decimal separator the current culture uses. Prices of 100000 or more add extra
                // digits.
                txtConverted = item.RetailPrice1.ToString("00000.00");
                txtConverted = txtConverted.Replace(",", "");
                txtConverted = txtConverted.Replace(".", "");

                stringBuilder.Append(txtConverted);

                stringBuilder.Append(separador);
            }

            try
            {
                // The whole text is written in one call as UTF-8, and a failure is logged and
                // rethrown.
                System.IO.File.WriteAllText(pathfilename, stringBuilder.ToString(), Encoding.UTF8);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }
    }
}
