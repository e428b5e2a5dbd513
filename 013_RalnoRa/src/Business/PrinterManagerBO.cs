/*
 * Business layer for printer setup. The constructor builds fixed in-memory tables of printer
 * drivers and printer types, LoadPrinters reads twenty configured printer slots, and the list
 * methods turn these into ArrayLists. Drivers for printer type 1 come from the printers installed
 * in the operating system instead of the fixed table. Other methods forward printer records,
 * names, queue text and existence checks to the data layer, and active orders are rebuilt one by
 * one through PrinterOrderBO.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.PosDevices;
using System.Data;

namespace RalnoRa.Business
{
    //this class has business logic methods
    public class PrinterManagerBO
    {
        private PrinterManagerBE[] _printer;
        private PrinterDriverBE[] _drivers;
        private PrinterTypeBE[] _types;

        /// <summary>
        /// Used only to list installed printers when drivers are requested for printer type 1, the
        /// id of the first entry built by LoadPrinterTypes.
        /// </summary>
        private OSPrinter _osPrinter = new OSPrinter(null, string.Empty);

        public PrinterManagerBO()
        {
            // Both tables must be filled here, because the driver and type list methods index them
            // without checking for null.
            LoadPrinterDrivers();            
            LoadPrinterTypes();
        }

        public void LoadPrinters()
        {
            // Slots are numbered 1 to 20 in the database and 0 to 19 in the array. Each slot is
            // read with IniFile.ConfigID, whatever configId other methods receive.
            _printer = new PrinterManagerBE[20];
            for (int i = 0; i < 20; i++)
            {
                _printer[i] = Db.PrinterManagerSelect(i + 1, IniFile.ConfigID);
            }
        }
        public ArrayList GetArrayList()
        {
            if (_printer != null)
                _printer = null;

            // Each call rereads all twenty slots, so the list reflects the database at the time of
            // the call.
            LoadPrinters();

            ArrayList arrayList = new ArrayList();

            for (int i = 0; i < 20; i++)
                arrayList.Add(_printer[i]);

            return arrayList;
        }

        public ArrayList GetPrinterDriversArrayList(int printerType)
        {
            ArrayList arrayList = new ArrayList();

            if (printerType == 1)
            {
                string[] printers = _osPrinter.GetInstalledPrinters();

                PrinterDriverBE[] drivers = new PrinterDriverBE[printers.Length];

                for (int i = 0; i < printers.Length; i++)
                {
                    drivers[i] = new PrinterDriverBE();
                    // Ids are positional. With three installed printers they become 1, 2 and 3, in
                    // the order GetInstalledPrinters returns them, so the ids shift if the
                    // installed set changes.
                    drivers[i].Id = i + 1;
                    drivers[i].Description = printers[i];
                }

                for (int i = 0; i < printers.Length; i++)
                    arrayList.Add(drivers[i]);
            }
            else
            {
                for (int i = 0; i < _drivers.Length; i++)
                    arrayList.Add(_drivers[i]);
            }

            return arrayList;
        }

        public ArrayList GetPrinterTypesArrayList()
        {
            ArrayList arrayList = new ArrayList();

            // Returns exactly the two types built by LoadPrinterTypes, with ids 1 and 2.
            for (int i = 0; i < 2; i++)
                arrayList.Add(_types[i]);

            return arrayList;
        }

        public int DbInsertOrUpdate(PrinterManagerBE printer)
        {
            return Db.PrinterManagerInsertOrUpdate(printer);
        }

        public int DbDelete(PrinterManagerBE printer)
        {
            return Db.PrinterManagerDelete(printer);
        }

        public PrinterManagerBE DbSelect(int printerId, int configId)
        {
            return Db.PrinterManagerSelect(printerId, configId);
        }

        /// <summary>
        /// The printers of one terminal in the current database (see PrinterManagerProvider.GetAll).
        /// </summary>
        public List<PrinterManagerBE> GetTerminalPrinters(int terminalId, int configId)
        {
            return new RalnoRa.Data.Providers.PrinterManagerProvider().GetAll(terminalId, configId);
        }

        public string GetPrinterName(int printerId, int configId)
        {
            return Db.PrinterManagerSelectPrinterName(printerId, configId);
        }

        public List<PrinterOrderBE> GetActivePrinterOrders(int printerId)
        {
            List<PrinterOrderBE> activePrinterOrders = new List<PrinterOrderBE>();
            PrinterOrderBE printerOrderBE = new PrinterOrderBE();
            PrinterOrderBO printerOrderBO = new PrinterOrderBO();

            try
            {
                DataTable printers = Db.PrinterManagerGetActivePrinterOrders(printerId);

                for (int i = 0; i < printers.Rows.Count; i++)
                {
                    printerOrderBE = new PrinterOrderBE();
                    // Only the first column, the order id, is used; each order is then reloaded in
                    // full through PrinterOrderBO.DbSelect.
                    printerOrderBE.Id = Convert.ToInt32(printers.Rows[i][0].ToString());
                    printerOrderBE = printerOrderBO.DbSelect(printerOrderBE.Id);
                    activePrinterOrders.Add(printerOrderBE);                    
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the orders gathered before the failure are still
                // returned, so the list may be partial or empty.
                Log.Write(ex);
            }

            return activePrinterOrders;
        }

        public string GetPrintQueueText(int orderId)
        {
            return Db.PrinterManagerGetQueueText(orderId);
        }

        private void LoadPrinterDrivers()
        {
            _drivers = new PrinterDriverBE[1];
            _drivers[0] = new PrinterDriverBE();
            _drivers[0].Id = 1;
            _drivers[0].Description = "EPSON TM";
        }

        private void LoadPrinterTypes()
        {
            _types = new PrinterTypeBE[2];
            _types[0] = new PrinterTypeBE();
            _types[0].Id = 1;
            // Descriptions come from the localization lookup at construction time, not when the
            // list is requested.
            _types[0].Description = Utils.Localization.Language.Translate(500);
            _types[1] = new PrinterTypeBE();
            _types[1].Id = 2;
            _types[1].Description = Utils.Localization.Language.Translate(501);
        }

        public bool CheckIfPrinterExists(PrinterFixedBE printer, int configId, out int printerId)
        {
            return Db.CheckIfPrinterExists(printer, configId, out printerId);
        }
    }
}
