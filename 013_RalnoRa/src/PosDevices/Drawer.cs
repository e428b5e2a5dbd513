/*
 * Sends a drawer-kick command to the cash drawer configured for the terminal. The constructor
 * records the employee and calls Open only when a drawer printer name is configured, logging any
 * failure instead of passing it on. Open picks a command string from the configured driver code,
 * then chooses a route from the printer name: the Windows default printer for network names, the
 * Windows spooler for plain printer names, a serial port through OpenDrawer, a Windows LPT/USB
 * helper, or a shell command on Windows, macOS or Unix. Both read the shared TerminalConfiguration
 * from IniFile.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using static RalnoRa.Utils.Localization;
using Localization_Ids = RalnoRa.Utils.Localization.LocalizationIds;

namespace RalnoRa.PosDevices {
    public class Drawer {
        /// <summary>
        /// Opens the drawer for a payment or a cashier operation of this user, when the terminal has a
        /// drawer (a drawer printer name set); a drawer that cannot be reached is logged and the
        /// operation goes on.
        /// </summary>
        public Drawer(int employeeId) {
            EmployeeId = employeeId;
            // The null-conditional chain treats a missing configuration or TerminalMisc section
            // like an empty name, so no drawer is opened and nothing is logged.
            if (string.IsNullOrEmpty(Utils.IniFile.TerminalConfiguration?.TerminalMisc?.DrawerPrinterName)) {
                return;
            }

            // Every exception from Open is written to the log here and the object is still
            // created, including the unsupported-driver and invalid-name exceptions that Open
            // throws itself.
            try {
                Open();
            }
            catch (Exception ex) {
                Utils.Log.Write(ex);
            }
        }

        /// <summary>
        /// The user the drawer was opened for.
        /// </summary>
        public int EmployeeId { get; }

        /// <summary>
        /// These are the characters that IsSafeCommandArgument looks for before a printer name is
        /// pasted into a cmd or sh command line. They are quotes, shell operators, redirection,
        /// parentheses and line breaks.
        /// </summary>
        private static readonly char[] UnsafeCommandChars = { '"', '\'', '`', '$', ';', '&', '|', '<', '>', '^', '%', '!', '(', ')', '\r', '\n' };

        /// <summary>
        /// Expects TerminalConfiguration and TerminalMisc to be loaded, because they are
        /// dereferenced directly here without the null checks the constructor uses.
        /// </summary>
        public static void Open() {
            int drawerDriver = Utils.IniFile.TerminalConfiguration.DrawerDriver;
            string printerName = Utils.IniFile.TerminalConfiguration.TerminalMisc.DrawerPrinterName;

            if (string.IsNullOrEmpty(printerName)) {
                throw new Exception(Language.Translate((int)Localization_Ids.lidPrintNameInvalid));
            }

            // Stays empty for any driver code the switch does not list. An empty command still
            // goes through the routing below, and then Open ends with the operation-not-supported
            // exception.
            string EscCode = string.Empty;

            // Maps the configured driver code to the byte sequence sent to that drawer, and
            // several codes share one sequence. PinPad is rejected at once with the
            // driver-not-supported exception.
            switch (drawerDriver) {
                case (int)DrawersDrivers.PinPad:
                    throw new Exception(Language.Translate((int)Localization_Ids.lidDrawerDriverNotSupported));
                case (int)DrawersDrivers.Star_1:
                    EscCode = ((char)0x1B) + "p11";
                    break;
                case (int)DrawersDrivers.Star_2:
                    EscCode = ((char)0x1B) + "C";
                    break;
                case (int)DrawersDrivers.Epson_1:
                    EscCode = 0.ToString();
                    break;
                case (int)DrawersDrivers.Epson_2:
                    EscCode = 0.ToString();
                    break;
                case (int)DrawersDrivers.Epson_3:
                    EscCode = 0.ToString();
                    break;
                case (int)DrawersDrivers.Epson_4:
                    EscCode = '\0'.ToString();
                    break;
                case (int)DrawersDrivers.Epson_5:
                    EscCode = '\0'.ToString();
                    break;
                case (int)DrawersDrivers.Epson_6:
                    EscCode = '\x7'.ToString();
                    break;
                case (int)DrawersDrivers.Pipe:
                    EscCode = ((char)0x1B) + "p\x1\x0a" + 'd';
                    break;
                case (int)DrawersDrivers.Pipe_O50:
                    EscCode = ((char)0x1B) + "p\0\x0a" + 'd';
                    break;
                case (int)DrawersDrivers.EGEsc:
                    EscCode = "'@OP'";
                    break;
                case (int)DrawersDrivers.Star_3:
                    EscCode = ((char)0x1B) + "P\0";
                    break;
                case (int)DrawersDrivers.MG43:
                    EscCode = '\x7'.ToString();
                    break;
                case (int)DrawersDrivers.Plat_1:
                    EscCode = ((char)0x1B) + "p\x1E";
                    break;
                case (int)DrawersDrivers.Ithaca_1:
                    EscCode = ((char)0x1B) + "p\0" + '\x0A' + 'd';
                    break;
                case (int)DrawersDrivers.Ithaca_2:
                    EscCode = ((char)0x1B) + "p11";
                    break;
                case (int)DrawersDrivers.Ithaca_3:
                    EscCode = "^" + "K";
                    break;
                case (int)DrawersDrivers.Ithaca_4:
                    EscCode = ((char)0x1B) + "p\0" + '\x0A' + 'd';
                    break;
                case (int)DrawersDrivers.Ithaca_5:
                    EscCode = ((char)0x1B) + "p\x1\x0a" + 'd';
                    break;
                case (int)DrawersDrivers.Star_5:
                    EscCode = ((char)0x1B) + "¥" + '\x5';
                    break;
                case (int)DrawersDrivers.Star_6:
                    EscCode = ((char)0x1B) + "P" + '\0';
                    break;
                case (int)DrawersDrivers.Star_7:
                    EscCode = 34.ToString();
                    break;
                // Programmable Drivers
                case (int)DrawersDrivers.PPipe_1: // ESC p m t1 t2
                    EscCode = ((char)0x1B) + "p" + '\x1' + 'd' + 'ú'; /* NOTE! respectivamente 100ms, 100ms 
                                                                        * e 250ms, assim o númeor magico 'ú' = 250. 
                                                                        * Ver "Impressoras Térmicas - Programação" 
                                                                        * pág 17 da Bematech */
                    break;
                case (int)DrawersDrivers.PPipe_2: // ESC - m t1 t2
                    EscCode = ((char)0x1B) + "p" + '\0' + 'd' + 'ú';
                    break;
                case (int)DrawersDrivers.PPipe_3: // ESC n m t1 t2
                    EscCode = ((char)0x1B) + "n" + '\0' + '\x19' + 'ú';
                    break;
                default:
                    break;
            }

            // Network route: the printer name contains the localized word for network, compared
            // case-insensitively. On Windows the command goes to the system default printer, whose
            // name a new PrinterSettings carries, not to printerName, and Open returns. On other
            // platforms nothing is sent here, and the final block sends nothing off Windows
            // either.
            if (!string.IsNullOrEmpty(EscCode) && Utils.StringUtils.Contains(printerName, Language.Translate((int)Localization_Ids.lidNetwork), StringComparison.InvariantCultureIgnoreCase)) /* rede */{
                // rede
                bool isWindows = (Environment.OSVersion.Platform == PlatformID.Win32NT) || (Environment.OSVersion.Platform == PlatformID.Win32S) || (Environment.OSVersion.Platform == PlatformID.Win32Windows) || (Environment.OSVersion.Platform == PlatformID.WinCE);
                if (isWindows) {
                    PrinterSettings x = new PrinterSettings();
                    Utils.RawPrinterHelper.SendStringToPrinter(x.PrinterName, EscCode);
                    return;
                }

            } else if (!string.IsNullOrEmpty(EscCode) && !printerName.StartsWith("NC ", true, System.Globalization.CultureInfo.InvariantCulture) &&
            // Network Printing
             !printerName.StartsWith("IP ", true, System.Globalization.CultureInfo.InvariantCulture) &&
            // FILES
             !printerName.StartsWith("COM", true, System.Globalization.CultureInfo.InvariantCulture) && !printerName.Contains("/dev/ttyS") &&
                // LPT
             !printerName.StartsWith("LPT", true, System.Globalization.CultureInfo.InvariantCulture) &&
                // USB
                !printerName.StartsWith("USB", true, System.Globalization.CultureInfo.InvariantCulture) &&
                !printerName.StartsWith("/dev/", true, System.Globalization.CultureInfo.InvariantCulture)) {
                // spooler
                bool isWindows = (Environment.OSVersion.Platform == PlatformID.Win32NT) || (Environment.OSVersion.Platform == PlatformID.Win32S) || (Environment.OSVersion.Platform == PlatformID.Win32Windows) || (Environment.OSVersion.Platform == PlatformID.WinCE);
                // Spooler route: the command is non-empty and the name starts with none of NC , IP
                // , COM, LPT, USB or /dev/ and does not contain /dev/ttyS. Off Windows nothing is
                // sent. On Windows the final block then sends the same command to the same name a
                // second time.
                if (isWindows) {
                    // Spooler
                    Utils.RawPrinterHelper.SendStringToPrinter(printerName, EscCode);
                }               
            } else if (!string.IsNullOrEmpty(printerName)) {
                if ((drawerDriver != (int)DrawersDrivers.PinPad)) {
                    // A serial name may carry settings after commas, which OpenDrawer parses. A
                    // name that contains /dev/ttyS anywhere also counts as serial.
                    if (printerName.Substring(0, 3) == "COM" || printerName.Contains("/dev/ttyS")) {// COM
                        OpenDrawer(EscCode, printerName);
                    } else if (printerName.Substring(0, 3) == "LPT" || printerName.Substring(0, 3) == "USB") {// PARALLEL
                        bool isWindows = (Environment.OSVersion.Platform == PlatformID.Win32NT) || (Environment.OSVersion.Platform == PlatformID.Win32S) || (Environment.OSVersion.Platform == PlatformID.Win32Windows) || (Environment.OSVersion.Platform == PlatformID.WinCE);
                        if (isWindows) {
                            try {
                                // Any failure of the LPT/USB helper is replaced by the localized
                                // file-access error naming the printer, so the original exception
                                // text is lost. Off Windows nothing is written for LPT and USB
                                // names.
                                Utils.RawPrinterHelper.OpenDrawerInLPT(printerName, EscCode);
                            } catch (Exception) {
                                throw new Exception(Language.Translate((int)Localization_Ids.lidFileAccessFault, new string[] { printerName }));
                            }
                        }
                    } else if (printerName.Length > 5) {
                        // Other /dev/ devices: the command is written to _tmp001 in the current
                        // working directory and sh copies it onto the device with cat. The process
                        // is started but not awaited, so a failure inside sh raises nothing here.
                        // Windows does nothing in this branch.
                        if (printerName.Substring(0, 5) == "/dev/") {
                            // User defined division: may represent an FS device
                            if ((Environment.OSVersion.Platform == PlatformID.MacOSX) || (Environment.OSVersion.Platform == PlatformID.Unix)) {
                                // Unix and mac, really only tested on mac
                                try {
                                    // A name containing any listed character raises
                                    // ArgumentException, which the catch below turns into the
                                    // file-access error.
                                    if (!IsSafeCommandArgument(printerName)) {
                                        throw new ArgumentException(printerName);
                                    }
                                    StreamWriter fsw = new StreamWriter("_tmp001");
                                    fsw.Write(EscCode);
                                    fsw.Close();
                                    Process.Start("sh", "-c \"cat _tmp001 > " + printerName + " \"");
                                    System.GC.Collect();
                                    System.GC.WaitForPendingFinalizers();
                                } catch (Exception) {
                                    throw new Exception(Language.Translate((int)Localization_Ids.lidFileAccessFault, new string[] { printerName }));
                                }
                            }
                        } else {
                            // Remaining names longer than five characters, including those
                            // starting with NC or IP, land here. Windows echoes the command into
                            // the name through cmd, while macOS and Unix pipe _tmp001 to lp with
                            // the name as the destination.
                            bool isWindows = (Environment.OSVersion.Platform == PlatformID.Win32NT) || (Environment.OSVersion.Platform == PlatformID.Win32S) || (Environment.OSVersion.Platform == PlatformID.Win32Windows) || (Environment.OSVersion.Platform == PlatformID.WinCE);
                            if (isWindows) {
                                // Unlike the Unix branches, a name that fails the character check
                                // on Windows is skipped silently, with no exception.
                                if (IsSafeCommandArgument(printerName)) {
                                    // echo|set /p= prints the command without a trailing line
                                    // break, and the redirect writes it to the name as a device or
                                    // file. The process is not awaited.
                                    ProcessStartInfo pi = new ProcessStartInfo("cmd", "\"/c echo|set /p=" + EscCode + " > " + printerName + "\" ");
                                    pi.RedirectStandardOutput = true;
                                    pi.UseShellExecute = false;
                                    pi.CreateNoWindow = true;
                                    Process p = new Process {
                                        StartInfo = pi
                                    };
                                    p.Start();
                                }
                            } else if ((Environment.OSVersion.Platform == PlatformID.MacOSX) || (Environment.OSVersion.Platform == PlatformID.Unix)) {
                                // Unix and mac
                                try {
                                    if (!IsSafeCommandArgument(printerName)) {
                                        throw new ArgumentException(printerName);
                                    }
                                    StreamWriter fsw = new StreamWriter("_tmp001");
                                    fsw.Write(EscCode);
                                    fsw.Close();
                                    // <<PORT>> is replaced by printerName, so the shell line
                                    // becomes cat '_tmp001' | lp -d followed by that name.
                                    string pa = "-c \"cat '_tmp001' | lp -d <<PORT>>\"";
                                    pa = pa.Replace("<<PORT>>", printerName);
                                    Process.Start("sh", pa);
                                    System.GC.Collect();
                                    System.GC.WaitForPendingFinalizers();
                                } catch (Exception) {
                                    throw new Exception(Language.Translate((int)Localization_Ids.lidFileAccessFault, new string[] { printerName }));
                                }
                            }
                        }
                    }
                }
            }

            // Each path that did not return or throw above ends here. On Windows the command is
            // sent once more to printerName through the spooler helper. An empty command ends in
            // the operation-not-supported exception, whichever route ran.
            if (!string.IsNullOrEmpty(EscCode)) {
                bool isWindows = (Environment.OSVersion.Platform == PlatformID.Win32NT) || (Environment.OSVersion.Platform == PlatformID.Win32S) || (Environment.OSVersion.Platform == PlatformID.Win32Windows) || (Environment.OSVersion.Platform == PlatformID.WinCE);
                if (isWindows) {
                    Utils.RawPrinterHelper.SendStringToPrinter(printerName, EscCode);
                }
            } else {
                throw new Exception(Language.Translate((int)Localization_Ids.lidOperationNotSupported));
            }
        }

        /// <summary>
        /// Opens the serial port described by comPort, writes the command once and releases the
        /// port. comPort is a comma list of port, baud rate, parity code, data bits and stop-bit
        /// code, and missing fields keep 9600 baud, no parity, 8 data bits and one stop bit.
        /// Example: COM3,19200,2,7,2 opens COM3 at 19200 baud with even parity, 7 data bits and two
        /// stop bits.
        /// </summary>
        private static void OpenDrawer(string escCode, string comPort) {
            SerialPort port;

            int baudRate = 9600;
            int dataBits = 8;
            int puc = 0;
            Parity parity = Parity.None;
            StopBits stopBits = StopBits.One;

            try {
                string[] args = comPort.Split(',');

                if (args.Length >= 1) {
                    comPort = args[0].Trim();
                }

                if (args.Length >= 2) {
                    if (int.TryParse(args[1].Trim(), out baudRate)) {
                        baudRate = int.Parse(args[1].Trim());
                    } else {
                        baudRate = 8;
                    }
                }

                // Parity codes are 1 odd, 2 even, 3 mark and 4 space; any other number means none.
                if ((args.Length >= 3) && int.TryParse(args[2].Trim(), out puc)) {
                    puc = int.Parse(args[2].Trim());
                    switch (puc) {
                        case 1:
                            parity = Parity.Odd;
                            break;
                        case 2:
                            parity = Parity.Even;
                            break;
                        case 3:
                            parity = Parity.Mark;
                            break;
                        case 4:
                            parity = Parity.Space;
                            break;
                        default:
                            parity = Parity.None;
                            break;
                    }
                }

                if ((args.Length >= 4) && int.TryParse(args[3].Trim(), out dataBits)) {
                    dataBits = int.Parse(args[3].Trim());
                }

                // Stop-bit codes are 0 none, 2 two and 3 one and a half; any other number means
                // one. puc is reused from the parity step.
                if ((args.Length >= 5) && int.TryParse(args[4].Trim(), out puc)) {
                    puc = int.Parse(args[4].Trim());
                    switch (puc) {
                        case 0:
                            stopBits = StopBits.None;
                            break;
                        case 2:
                            stopBits = StopBits.Two;
                            break;
                        case 3:
                            stopBits = StopBits.OnePointFive;
                            break;
                        default:
                            stopBits = StopBits.One;
                            break;
                    }
                }

                // Invalid settings can make the SerialPort constructor or Open throw exceptions
                // that are not IOException. Those leave this method, and the Drawer constructor
                // logs them.
                port = new SerialPort(comPort, baudRate, parity, dataBits, stopBits);
                try {
                    port.Handshake = Handshake.None;
                    // A write that cannot finish within 500 ms raises TimeoutException, which the
                    // IOException handler below does not catch.
                    port.WriteTimeout = 500;

                    if (!port.IsOpen) {
                        port.Open();
                    }
                    port.Write(escCode);

                    if (!port.IsOpen) {
                        port.Close();
                    }

                } catch (IOException ex) {
                    // Only I/O errors while opening or writing are logged here, and Dispose still
                    // runs afterwards.
                    Utils.Log.Write(ex);
                }
                try {
                    // Dispose releases the port, and any error from it is ignored.
                    port.Dispose();
                } catch (Exception) {
                }

            } catch (IOException x) {
                Utils.Log.Write("Error at Drawer:");
                Utils.Log.Write(x);
            }
        }

        /// <summary>
        /// Returns true only when value contains none of UnsafeCommandChars. An empty string
        /// passes, and a null value throws.
        /// </summary>
        private static bool IsSafeCommandArgument(string value) {
            return value.IndexOfAny(UnsafeCommandChars) < 0;
        }
    }
}
