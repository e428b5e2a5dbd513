using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Ports;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// The coupon printers of the terminals (table DokPrinters), and the drivers and ports a printer
    /// can be given.
    /// </summary>
    public class DokPrinterProvider
    {
        private const string Columns = "select Id, TerminalId, Description, DriverId, Port from DokPrinters";

        private readonly DbUniversal _currentDb;

        public DokPrinterProvider() : this(null)
        {
        }

        /// <summary>
        /// Without a context, the current database of the moment is used.
        /// </summary>
        public DokPrinterProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        private DbUniversal CurrentDb => _currentDb ?? Db.CurrentDatabase;

        /// <summary>
        /// The printer with this id, or null.
        /// </summary>
        public DokPrinter Get(int id)
        {
            return Read(" where Id = @p_id;", CurrentDb.CreateParameter("@p_id", id)).FirstOrDefault();
        }

        public List<DokPrinter> GetAllPrinters()
        {
            return Read(" order by TerminalId, Id;");
        }

        public List<DokPrinter> GetTerminalPrinters(int terminalId)
        {
            return Read(" where TerminalId = @p_terminalId order by Id;", CurrentDb.CreateParameter("@p_terminalId", terminalId));
        }

        /// <summary>
        /// A new printer (Id 0) gets the next free id; an existing one is updated.
        /// </summary>
        public void Save(DokPrinter printer)
        {
            if (printer.Id <= 0)
            {
                printer.Id = Convert.ToInt32(CurrentDb.ExecuteScalarCommand("select ifnull(max(Id), 0) + 1 from DokPrinters;"));
                CurrentDb.ExecuteCommand("insert into DokPrinters (Id, TerminalId, Description, DriverId, Port) values (@p_id, @p_terminalId, @p_description, @p_driverId, @p_port);", Parameters(printer));
            }
            else
            {
                CurrentDb.ExecuteCommand("update DokPrinters set TerminalId = @p_terminalId, Description = @p_description, DriverId = @p_driverId, Port = @p_port where Id = @p_id;", Parameters(printer));
            }
        }

        public void Delete(DokPrinter printer)
        {
            CurrentDb.ExecuteCommand("delete from DokPrinters where Id = @p_id;", CurrentDb.CreateParameter("@p_id", printer.Id));
        }

        /// <summary>
        /// The printer drivers by id (Constant.DriversId), named as the printer configuration names them.
        /// </summary>
        public Dictionary<int, string> GetPrinterDrivers()
        {
            return Enum.GetValues(typeof(Constant.DriversId)).Cast<int>().ToDictionary(id => id, id => ((Constant.DriversId)id).ToString());
        }

        /// <summary>
        /// The printers installed on this machine for the OS printer driver, else the serial ports.
        /// </summary>
        public List<string> GetPrinterPorts(int driverId)
        {
            if (driverId == (int)Constant.DriversId.OSPRINTER)
            {
                using (var osPrinter = new OSPrinter(null, string.Empty))
                {
                    return (osPrinter.GetInstalledPrinters() ?? new string[0]).ToList();
                }
            }
            return SerialPort.GetPortNames().ToList();
        }

        private IDbDataParameter[] Parameters(DokPrinter printer)
        {
            return new IDbDataParameter[]
            {
                CurrentDb.CreateParameter("@p_id", printer.Id),
                CurrentDb.CreateParameter("@p_terminalId", printer.TerminalId),
                CurrentDb.CreateParameter("@p_description", printer.Description ?? string.Empty),
                CurrentDb.CreateParameter("@p_driverId", printer.DriverId),
                CurrentDb.CreateParameter("@p_port", printer.Port ?? string.Empty)
            };
        }

        private List<DokPrinter> Read(string condition, params IDbDataParameter[] parameters)
        {
            var printers = new List<DokPrinter>();
            foreach (DataRow row in CurrentDb.GetDataTable(Columns + condition, parameters).Rows)
            {
                printers.Add(new DokPrinter
                {
                    Id = Convert.ToInt32(row["Id"]),
                    TerminalId = row.IsNull("TerminalId") ? 0 : Convert.ToInt32(row["TerminalId"]),
                    Description = row["Description"].ToString(),
                    DriverId = row.IsNull("DriverId") ? 0 : Convert.ToInt32(row["DriverId"]),
                    Port = row["Port"].ToString()
                });
            }
            return printers;
        }
    }
}
