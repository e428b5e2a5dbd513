using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// The printers of a configuration (XConfigPrinters) and the jobs waiting for them.
    /// </summary>
    public class PrinterManagerProvider
    {
        DbUniversal _currentDb;

        public PrinterManagerProvider() : this(Db.CurrentDatabase)
        {
        }

        public PrinterManagerProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>The printer of the configuration, or null.</summary>
        public PrinterManagerBE Get(int printerId, int configId)
        {
            return _currentDb.PrinterManagerSelect(printerId, configId);
        }

        /// <summary>
        /// The printers one terminal uses. Each row runs a separate query for its name. Any error is
        /// logged, and the printers read up to that point are returned.
        /// </summary>
        public List<PrinterManagerBE> GetAll(int terminalId, int configId)
        {
            List<PrinterManagerBE> printerList = new List<PrinterManagerBE>();

            try
            {
                PrinterManagerBE printer;

                DataTable printers = _currentDb.PrinterManagerSelectTerminalPrinters(terminalId, configId);

                for (int i = 0; i < printers.Rows.Count; i++)
                {
                    printer = new PrinterManagerBE();
                    printer.ConfigId = configId;
                    printer.Id = Convert.ToInt32(printers.Rows[i]["Id"].ToString());
                    printer.Description = _currentDb.PrinterManagerSelectPrinterName(Convert.ToInt32(printers.Rows[i]["Id"].ToString()), configId);
                    printer.Driver = printers.Rows[i]["Driver"].ToString();
                    // Only the text "1" means inverted. Any other value, including DBNull, gives
                    // false.
                    printer.InvertPrinting = (printers.Rows[i]["InvertPrinting"].ToString() == "1" ? true : false);
                    printer.Port = printers.Rows[i]["Port"].ToString();

                    // A DBNull Redirected becomes 0 and a DBNull ReportConfiguration becomes an
                    // empty string, so these fields are never left unset.
                    if (printers.Rows[i]["Redirected"].GetType() != typeof(System.DBNull))
                        printer.Redirected = Convert.ToInt32(printers.Rows[i]["Redirected"].ToString()); 
                    else
                        printer.Redirected = 0; 

                    if (printers.Rows[i]["ReportConfiguration"].GetType() != typeof(System.DBNull))
                        printer.ReportConfiguration = printers.Rows[i]["ReportConfiguration"].ToString();
                    else
                        printer.ReportConfiguration = "";

                    printer.Terminal = terminalId;
                    // Every entry returned by this method is marked in use.
                    printer.UsePrinter = true;
                    printer.DriverId = Convert.ToInt32(printers.Rows[i]["DriverId"].ToString());

                    printerList.Add(printer);                    
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return printerList;
        }

        /// <summary>The jobs still to print on any of the printers, printer by printer, oldest first.</summary>
        public List<PrinterOrderBE> GetActivePrinterOrdersFromPrintersList(List<PrinterManagerBE> listPrinters)
        {
            return _currentDb.PrinterManagerGetActivePrinterOrdersFromPrintersList(listPrinters);
        }

        /// <summary>The text queued for the job.</summary>
        public string GetQueueText(int orderId)
        {
            return _currentDb.PrinterManagerGetQueueText(orderId);
        }
    }
}
