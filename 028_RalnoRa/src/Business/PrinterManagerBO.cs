/*
 * Loads and serves printer setup for the POS. Fixed driver and type tables are built once in the
 * constructor. The printer slots for IniFile.ConfigID are reloaded from the database on each
 * GetArrayList call. Per-terminal printer entities and active print orders are assembled from Db
 * query rows. The list getters return ArrayLists and read the arrays filled earlier, so the
 * constructor's loads must run before the driver and type getters. The remaining methods pass
 * straight through to Db.
 */
using System;
using System.Collections;
using System.Data;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data;
using RalnoRa.PosDevices;

namespace RalnoRa.Business
{
	public class PrinterManagerBO
	{
		/// <summary>
		/// Fixed number of printer slots; LoadPrinters queries ids 1 through 20.
		/// </summary>
		private const int MAXPRINTERS = 20;
		
		private PrinterManagerBE[] _printer;
		private PrinterDriverBE[] _drivers;
		private PrinterTypeBE[] _types;
		private OSPrinter _osPrinter;
		
		public PrinterManagerBO()
		{
			LoadPrinterDrivers();
			LoadPrinterTypes();
		}
		
		/// <summary>
		/// Replaces _printer with a fresh 20-slot array. Index i holds the record for printer id
		/// i+1, so index 0 is id 1 and index 19 is id 20, all read under IniFile.ConfigID.
		/// </summary>
		public void LoadPrinters()
		{
			_printer = new PrinterManagerBE[MAXPRINTERS];
			
			for (int i=0; i < MAXPRINTERS; i++)
			{
				_printer[i] = Db.PrinterManagerSelect(i+1, IniFile.ConfigID);
			}
		}
		
		/// <summary>
		/// Reloads from the database on every call rather than reusing a previous load, so the list
		/// reflects current rows; each of the 20 slots is added as Db returned it.
		/// </summary>
		public ArrayList GetArrayList()
		{
			if (_printer != null)
				_printer = null;
			
			LoadPrinters();
			
			ArrayList localPrinters = new ArrayList();
			
			for (int i=0; i < MAXPRINTERS; i++)
			{
				localPrinters.Add(_printer[i]);
			}

			return localPrinters;
		}
		
		/// <summary>
		/// Type 1 lists the printers installed on the operating system; any other type lists the
		/// fixed driver table from the constructor.
		/// </summary>
		public ArrayList GetPrinterDriversArrayList(int printerType)
		{
			ArrayList localDrivers = new ArrayList();
			
			if (printerType == 1)
			{
				// The OSPrinter is created lazily on first use and kept for later calls.
				if (_osPrinter == null)
					_osPrinter = new OSPrinter(null, string.Empty);
				
				string[] printers = _osPrinter.GetInstalledPrinters();
				
				PrinterDriverBE[] drivers = new PrinterDriverBE[printers.Length];
				
				for (int i=0; i < printers.Length;i++)
				{
					drivers[i] = new PrinterDriverBE();
					// Ids are positional, starting at 1, so they follow the order
					// GetInstalledPrinters returns; with three installed printers they are 1, 2,
					// 3.
					drivers[i].Id = i+1;
					drivers[i].Description = printers[i];
				}
				
				for (int i=0; i < printers.Length;i++)
				{
					localDrivers.Add(drivers[i]);
				}
			}
			else
			{
				for (int i=0; i < _drivers.Length; i++)
				{
					localDrivers.Add(_drivers[i]);
				}
			}
			
			return localDrivers;
		}
		
		public  ArrayList GetPrinterTypesArrayList()
		{
			ArrayList localTypes = new ArrayList();
			// Bound of 2 matches the two entries LoadPrinterTypes creates.
			for (int i=0; i < 2; i++)
			{
				localTypes.Add(_types[i]);
			}
			
			return localTypes;
		}
		
		#region database commands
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
		#endregion
		
		#region printer order
		/// <summary>
		/// Builds one entity per row. Any exception is logged and the rows converted so far are
		/// returned, so a failure yields a partial or empty list rather than an error.
		/// </summary>
		public List<PrinterManagerBE> GetTerminalPrinters(int terminalId, int configId)
		{
			List<PrinterManagerBE> tempList = new List<PrinterManagerBE>();
			
			try
			{
				PrinterManagerBE printer;
				
				DataTable dt = Db.PrinterManagerSelectTerminalPrinters(terminalId, configId);
				
				for (int i=0; i < dt.Rows.Count; i++)
				{
					printer = new PrinterManagerBE();
					printer.ConfigId = configId;
					printer.Id = Convert.ToInt32(dt.Rows[i]["Id"].ToString());
					// The name comes from a separate query per row, not from the row itself.
					printer.Description = GetPrinterName(Convert.ToInt32(dt.Rows[i]["Id"].ToString()), configId);
					printer.Driver = dt.Rows[i]["Driver"].ToString();
					// Only the text "1" counts as true; any other value gives false.
					printer.InvertPrinting = ((dt.Rows[i]["InvertPrinting"].ToString() == "1") ? true:false);
					printer.Port = dt.Rows[i]["Port"].ToString();
					
					// A database null Redirected becomes 0, and a null ReportConfiguration below
					// becomes an empty string.
					if (dt.Rows[i]["Redirected"].GetType() != typeof(DBNull))
					{
						printer.Redirected = Convert.ToInt32(dt.Rows[i]["Redirected"].ToString());
					}
					else
					{
						printer.Redirected = 0;
					}
					
					if (dt.Rows[i]["ReportConfiguration"].GetType() != typeof(DBNull))
					{
						printer.ReportConfiguration = dt.Rows[i]["ReportConfiguration"].ToString();
					}
					else
					{
						printer.ReportConfiguration = "";
					}
					
					printer.Terminal = terminalId;
					
					// Every printer returned for a terminal is marked as in use.
					printer.UsePrinter = true;
					
					printer.DriverId = Convert.ToInt32(dt.Rows[i]["DriverId"].ToString());
					
					
					tempList.Add(printer);
					
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
			
			return tempList;
		}
		
		public string GetPrinterName(int printerId, int configId)
		{
			return Db.PrinterManagerSelectPrinterName(printerId, configId);
		}
		
		/// <summary>
		/// Fetches the ids of active orders for the printer, then loads each full order through
		/// PrinterOrderBO. As above, errors are logged and the partial list is returned.
		/// </summary>
		public List<PrinterOrderBE> GetActivePrinterOrders(int printerId)
		{
			List<PrinterOrderBE> tempList = new List<PrinterOrderBE>();
			
			PrinterOrderBE printerOrder = new PrinterOrderBE();
			
			PrinterOrderBO boPrinterOrder = new PrinterOrderBO();
			
			try
			{
				DataTable dt = Db.PrinterManagerGetActivePrinterOrders(printerId);
				
				for (int i=0; i < dt.Rows.Count; i++)
				{
					printerOrder = new PrinterOrderBE();
					printerOrder.Id = Convert.ToInt32(dt.Rows[i][0].ToString());
					
					// The entity built above only carries the id into this call; it is replaced by
					// the loaded order.
					printerOrder = boPrinterOrder.DbSelect(printerOrder.Id);
					
					tempList.Add(printerOrder);
				}
			}
			catch (Exception e)
			{
				Log.Write(e);
			}
			
			return tempList;
		}
		
		#endregion
		
		#region printer queue
		public string GetPrintQueueText(int orderId)
		{
			return Db.PrinterManagerGetQueueText(orderId);
		}
		#endregion
		
		#region private methods
		/// <summary>
		/// Single hard-coded driver with id 1, used for every printer type other than 1.
		/// </summary>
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
			// Type descriptions come from the localization table, so they follow the current
			// language.
			_types[0].Description = Language.Translate(500);
			
			_types[1] = new PrinterTypeBE();
			_types[1].Id = 2;
			_types[1].Description = Language.Translate(501);
		}
		
		public bool CheckIfPrinterExists(PrinterFixedBE printer, int configId, out int printerId)
		{
			return Db.CheckIfPrinterExists(printer, configId, out printerId);
		}
		#endregion
	}
}
