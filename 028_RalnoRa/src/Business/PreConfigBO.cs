/*
 * Keeps one PreConfigBE snapshot of a terminal's peripheral settings and of three fixed printer
 * slots: subtotal, total and closure. The Set methods copy values into the snapshot from a
 * TerminalBE or a PrinterFixedBE. Save writes the snapshot to preconfig.xml in Constant.PathXml,
 * and Load reads a snapshot back from any given file. ApplyPreconfig pushes the snapshot into the
 * database: it updates or creates the current terminal's record, then saves a printer record for
 * each slot that has a driver. Every method shares _preconfig, so Load or the Set methods must run
 * before Save or ApplyPreconfig for those to carry real values.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Xml.Serialization;
using System.IO;

namespace RalnoRa.Business
{
    public class PreConfigBO
    {
        /// <summary>
        /// The snapshot that every method reads or writes. It starts as an empty PreConfigBE and is
        /// replaced as a whole by the PreConfig setter or by Load.
        /// </summary>
        private PreConfigBE _preconfig;

        public PreConfigBO()
        {
            _preconfig = new PreConfigBE();
        }

        public PreConfigBE PreConfig { get { return _preconfig; } set { _preconfig = value; } }

        /// <summary>
        /// Copies the terminal's twelve peripheral fields into the snapshot, and ApplyPreconfig
        /// copies the same twelve back the other way, so a field added here needs its mirror there.
        /// Some names differ between the types: TerminalBE.DisplayTimout maps to DisplayTimeout and
        /// DspLicenceMsg maps to DisplayShowCompanyName.
        /// </summary>
        public void SetHardwareConfig(RalnoRa.Entities.TerminalBE terminal)
        {
            _preconfig.DrawerPort = terminal.DrawerPort;
            _preconfig.DrawerDriverId = terminal.DrawerDriver;
            _preconfig.VideoSurveillancePort = terminal.VideoPort;
            _preconfig.DisplayPort = terminal.DisplayPort;
            _preconfig.DisplayDriverId = terminal.DisplayDriver;
            _preconfig.DisplayWelcomeMessage = terminal.InitialDisplayMessage;
            _preconfig.DisplayComeBackMessage = terminal.FinalDisplayMessage;
            _preconfig.DisplayTimeout = terminal.DisplayTimout;
            _preconfig.DisplayShowCompanyName = terminal.DspLicenceMsg;
            _preconfig.TradeBalancePort = terminal.TradeBalancePort;
            _preconfig.TradeBalanceDriverId = terminal.TradeBalanceDriver;
            _preconfig.ScannerPort = terminal.ScannerPort;
        }

        /// <summary>
        /// Fills the subtotal slot, and SetTotalPrinter and SetClosurePrinter fill their own slots
        /// the same way. The stored TerminalId goes into the XML, but ApplyPreconfig does not read
        /// it; it files printers under the current terminal's Id instead.
        /// </summary>
        public void SetSubTotalPrinter(RalnoRa.Entities.PrinterFixedBE printer)
        {
            _preconfig.SubTotalTerminalId = printer.TerminalId;
            _preconfig.SubTotalDriverId = printer.DriverId;
            _preconfig.SubTotalPort = printer.Port;
            _preconfig.SubTotalDok = printer.PrinterMap;
            _preconfig.SubTotalCopies = printer.NumberCopies;            
        }

        public void SetTotalPrinter(RalnoRa.Entities.PrinterFixedBE printer)
        {
            _preconfig.TotalTerminalId = printer.TerminalId;
            _preconfig.TotalDriverId = printer.DriverId;
            _preconfig.TotalPort = printer.Port;
            _preconfig.TotalDok = printer.PrinterMap;
            _preconfig.TotalCopies = printer.NumberCopies;
        }

        public void SetClosurePrinter(RalnoRa.Entities.PrinterFixedBE printer)
        {
            _preconfig.ClosureTerminalId = printer.TerminalId;
            _preconfig.ClosureDriverId = printer.DriverId;
            _preconfig.ClosurePort = printer.Port;
            _preconfig.ClosureDok = printer.PrinterMap;
            _preconfig.ClosureCopies = printer.NumberCopies; 
        }

        /// <summary>
        /// Serializes the snapshot to preconfig.xml under Constant.PathXml. Any exception is logged
        /// and turned into a false return instead of being thrown.
        /// </summary>
        public bool Save()
        {
            try
            {
                if (System.IO.File.Exists(Path.Combine(Constant.PathXml, "preconfig.xml")))
                {
                    // The old file is deleted before serializing, so if serialization then fails,
                    // no preconfig.xml remains on disk.
                    System.IO.File.Delete(Path.Combine(Constant.PathXml, "preconfig.xml"));
                }
                Serialize.SerializeToXML<PreConfigBE>(Path.Combine(Constant.PathXml, "preconfig.xml"), _preconfig);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Replaces the snapshot from the XML file at the given path, which need not be the file
        /// Save writes. Returns false when the file is absent, when reading throws (the old
        /// snapshot stays, since the assignment never runs) or when deserialization yields null.
        /// </summary>
        public bool Load(string pathFileName)
        {
            try
            {
                if (System.IO.File.Exists(pathFileName))
                {
                    // The field is assigned before the null test, so a null result leaves
                    // _preconfig null as well as returning false.
                    _preconfig = Serialize.DeserializeFromXML<PreConfigBE>(pathFileName);
                    if (_preconfig != null)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);                
            }

            return false;            
        }

        /// <summary>
        /// Writes the snapshot to the database for the terminal number in IniFile.Terminal, first
        /// the terminal peripherals and then the three printer slots. On any exception it logs and
        /// returns false. Steps already saved stay saved, so a failure in a printer slot still
        /// leaves the terminal record updated.
        /// </summary>
        public bool ApplyPreconfig()
        {
            try
            {
                PrinterFixedBE printer = null;
                PrinterFixedBO printerFixedBO = new PrinterFixedBO();

                // Runs before anything is copied, so every null string property of the snapshot
                // becomes an empty string before it reaches the terminal and printer records.
                this.CheckNulls();
                RalnoRa.Data.TerminalProvider terminalProvider = new TerminalProvider();
                RalnoRa.Entities.TerminalBE terminalBe = terminalProvider.Get(IniFile.Terminal);
                // When there is no terminal row yet, one is inserted with the terminal number as
                // its Id and as its Description text (terminal 3 gets "3"). It is then read back,
                // so the rest of the method works on the stored record.
                if (terminalBe == null)
                {
                    terminalBe = new RalnoRa.Entities.TerminalBE();
                    terminalBe.Id = IniFile.Terminal;
                    terminalBe.Description = IniFile.Terminal.ToString();
                    terminalProvider.Save(terminalBe, true);
                    terminalBe = terminalProvider.Get(IniFile.Terminal);                    
                }

                terminalBe.DrawerPort = _preconfig.DrawerPort;
                terminalBe.DrawerDriver = _preconfig.DrawerDriverId;
                terminalBe.VideoPort = _preconfig.VideoSurveillancePort;
                terminalBe.DisplayPort = _preconfig.DisplayPort;
                terminalBe.DisplayDriver = _preconfig.DisplayDriverId;
                terminalBe.InitialDisplayMessage = _preconfig.DisplayWelcomeMessage;
                terminalBe.FinalDisplayMessage = _preconfig.DisplayComeBackMessage;
                terminalBe.DisplayTimout = _preconfig.DisplayTimeout;
                terminalBe.DspLicenceMsg = _preconfig.DisplayShowCompanyName;
                terminalBe.TradeBalancePort = _preconfig.TradeBalancePort;
                terminalBe.TradeBalanceDriver = _preconfig.TradeBalanceDriverId;
                terminalBe.ScannerPort = _preconfig.ScannerPort;
                // Saved as an update (isNew false), since by now the row exists, either from the
                // lookup or from the insert above.
                terminalProvider.Save(terminalBe, false);


                // A negative driver id skips this slot entirely, while zero or above builds a
                // record. The total and closure slots below repeat this pattern with their own
                // POSPrinterCodes value.
                if (_preconfig.SubTotalDriverId >= 0)
                {
                    printer = new RalnoRa.Entities.PrinterFixedBE();
                    // The record Id is derived from the terminal Id and the slot code through
                    // GetPrinterCode.
                    printer.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalBe.Id, (int)POSPrinterCodes.SubTotal);
                    printer.TerminalId = terminalBe.Id;
                    printer.Port = _preconfig.SubTotalPort;
                    printer.PrinterMap = _preconfig.SubTotalDok;
                    printer.DriverId = _preconfig.SubTotalDriverId;
                    printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(_preconfig.SubTotalDriverId);
                    printer.NumberCopies = _preconfig.SubTotalCopies;

                    // The record is saved only when GetPrinterDriverString returns a non-empty
                    // driver name. A non-negative driver id whose name comes back empty writes
                    // nothing for this slot.
                    if (printer.Driver != "")
                    {
                        printerFixedBO.SavePrintingInformation(printer, (int)POSPrinterCodes.SubTotal);
                    }
                }

                if (_preconfig.TotalDriverId >= 0)
                {
                    printer = new RalnoRa.Entities.PrinterFixedBE();
                    printer.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalBe.Id, (int)POSPrinterCodes.Total);
                    printer.TerminalId = terminalBe.Id;
                    printer.Port = _preconfig.TotalPort;
                    printer.PrinterMap = _preconfig.TotalDok;
                    printer.DriverId = _preconfig.TotalDriverId;
                    printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(_preconfig.TotalDriverId);
                    printer.NumberCopies = _preconfig.TotalCopies;

                    if (printer.Driver != "")
                    {
                        printerFixedBO.SavePrintingInformation(printer, (int)POSPrinterCodes.Total);
                    }
                }

                if (_preconfig.ClosureDriverId >= 0)
                {
                    printer = new RalnoRa.Entities.PrinterFixedBE();
                    printer.Id = PrinterFixedBO.GetInstance().GetPrinterCode(terminalBe.Id, (int)POSPrinterCodes.Closure);
                    printer.TerminalId = terminalBe.Id;
                    printer.Port = _preconfig.ClosurePort;
                    printer.PrinterMap = _preconfig.ClosureDok;
                    printer.DriverId = _preconfig.ClosureDriverId;
                    printer.Driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(_preconfig.ClosureDriverId);
                    printer.NumberCopies = _preconfig.ClosureCopies;

                    if (printer.Driver != "")
                    {
                        printerFixedBO.SavePrintingInformation(printer, (int)POSPrinterCodes.Closure);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses reflection over the snapshot's public properties to turn null strings into empty
        /// strings. Non-string properties, properties missing a getter or setter, and indexers are
        /// left alone, and strings that already hold a value are not touched.
        /// </summary>
        void CheckNulls()
        {
            Type type = _preconfig.GetType();
            System.Reflection.PropertyInfo[] pInfo = type.GetProperties();
            foreach(System.Reflection.PropertyInfo p in pInfo)
            {
                if ((p.PropertyType == typeof(string)) && p.CanRead && p.CanWrite && (p.GetIndexParameters().Length == 0) && (p.GetValue(_preconfig, null) == null))
                {
                    p.SetValue(_preconfig, "", null);
                }
            }
        }
    }
}
