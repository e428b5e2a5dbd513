/*
 * Sends each customer, printer, print queue and order, language, document-printer, happy hour,
 * email configuration, reservation and series discount operation to one of two database backends,
 * chosen by _dbType. When _dbType is MYSQL the call goes to _mySql, and when it is SQLITE it goes
 * to _sqlite. Every method has the same shape: a switch forwards the arguments unchanged and
 * returns that backend's result, and any other _dbType value throws an Exception reading
 * "DbUniversal not Initialized". So _dbType must hold one of the two supported values before any
 * method here is called. No method keeps state of its own or calls another method in this file, so
 * the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	public partial class DbUniversal
	{
		#region Customer Functions

		/// <summary>
		/// Returns the customer Entity for customerKeyId from the backend that _dbType selects.
		/// What comes back for an unknown or empty key is decided entirely inside that backend,
		/// since the key is passed on unchecked.
		/// </summary>
		public Entity CustomerSelect(string customerKeyId)
		{
			// The try covers the whole switch, so the not-initialized exception thrown by the
			// default branch is caught below too and rethrown like any backend error.
			try
			{
				// Exactly one backend is called per invocation, so data written through one store
				// is never mirrored to the other by these methods.
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.CustomerSelect(customerKeyId);
					case DbTypes.SQLITE:
						return _sqlite.CustomerSelect(customerKeyId);
			        // Reached for every _dbType value except MYSQL and SQLITE. The throw is inside
			        // the try, so it leaves through the catch below.
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				// Rethrows the caught exception object itself, so callers can still catch the
				// backend's own exception types and the not-initialized Exception by type.
				throw exception;
			}
		}

		/// <summary>
		/// Returns every customer as a list of Entity. Each branch returns the list object that its
		/// backend builds.
		/// </summary>
		public List<Entity> CustomerSelectAll()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.CustomerSelectAll();
					case DbTypes.SQLITE:
						// The SQLite backend's CustomerSelectAll takes two arguments that the
						// MySQL one does not. Both are passed as null here, and their effect on
						// the result is decided inside that backend.
						return _sqlite.CustomerSelectAll(null, null);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Asks the active backend for a customer id not yet in use. The id is a string, so its
		/// format and how the next value is chosen come from the backend's query.
		/// </summary>
		public string GetNextFreeCustomerId()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.GetNextFreeCustomerId();
					case DbTypes.SQLITE:
						return _sqlite.GetNextFreeCustomerId();
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Passes a customer key, two dates as strings and a flag to the backend. The date text is
		/// not parsed here, so the format the query accepts is set by the backend. The DataTable's
		/// columns are whatever that query returns.
		/// </summary>
		public DataTable GetCustomerOverDueDocuments(string customerKeyId, string inicialDate, string finalDate,
		                                             bool notOverDueDocuments)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						// The four arguments keep the same order for both backends. Reordering
						// them in either branch would send the dates or the flag to the wrong
						// parameter.
						return _mySql.GetCustomerOverDueDocuments(customerKeyId, inicialDate, finalDate, notOverDueDocuments);
					case DbTypes.SQLITE:
						return _sqlite.GetCustomerOverDueDocuments(customerKeyId, inicialDate, finalDate, notOverDueDocuments);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Balance for one customer with no date argument. The overload below takes a DateTime as
		/// well.
		/// </summary>
		public decimal GetCustomerBalance(string customerKeyId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						// The decimal comes straight from the backend, so its rounding and sign
						// are the backend's.
						return _mySql.GetCustomerBalance(customerKeyId);
					case DbTypes.SQLITE:
						return _sqlite.GetCustomerBalance(customerKeyId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// C# picks this overload when a DateTime is passed as the second argument. How balanceDate
		/// limits the balance is decided by the backend.
		/// </summary>
		public decimal GetCustomerBalance(string customerKeyId, DateTime balanceDate)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.GetCustomerBalance(customerKeyId, balanceDate);
					case DbTypes.SQLITE:
						return _sqlite.GetCustomerBalance(customerKeyId, balanceDate);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion Customer Functions

		#region PrinterManager Functions

		/// <summary>
		/// Hands one PrinterManagerBE to the backend. That backend decides whether a row is
		/// inserted or updated and what the returned int means.
		/// </summary>
		public int PrinterManagerInsertOrUpdate(PrinterManagerBE printer)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerInsertOrUpdate(printer);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerInsertOrUpdate(printer);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the printer described by the PrinterManagerBE and returns the backend's int
		/// result unchanged.
		/// </summary>
		public int PrinterManagerDelete(PrinterManagerBE printer)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerDelete(printer);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerDelete(printer);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Reads one printer by the pair printerId and configId. Both ids are forwarded in that
		/// order to either backend.
		/// </summary>
		public PrinterManagerBE PrinterManagerSelect(int printerId, int configId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerSelect(printerId, configId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerSelect(printerId, configId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Returns the printers for one terminal under one config as a DataTable built by the
		/// backend.
		/// </summary>
		public DataTable PrinterManagerSelectTerminalPrinters(int terminalId, int configId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerSelectTerminalPrinters(terminalId, configId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerSelectTerminalPrinters(terminalId, configId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Takes the same printerId and configId pair as PrinterManagerSelect but returns only a
		/// name string from the backend.
		/// </summary>
		public string PrinterManagerSelectPrinterName(int printerId, int configId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerSelectPrinterName(printerId, configId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerSelectPrinterName(printerId, configId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Returns a DataTable of orders for one printer id. Which orders count as active is set in
		/// the backend's query.
		/// </summary>
		public DataTable PrinterManagerGetActivePrinterOrders(int printerId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerGetActivePrinterOrders(printerId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerGetActivePrinterOrders(printerId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// The whole printer list goes to one backend call and no per-printer loop runs here. How
		/// an empty or null list is handled is up to that backend.
		/// </summary>
		public List<PrinterOrderBE> PrinterManagerGetActivePrinterOrdersFromPrintersList(List<PrinterManagerBE> listPrinters)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerGetActivePrinterOrdersFromPrintersList(listPrinters);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerGetActivePrinterOrdersFromPrintersList(listPrinters);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Returns the text the backend holds for one order id as a string.
		/// </summary>
		public string PrinterManagerGetQueueText(int orderId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterManagerGetQueueText(orderId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterManagerGetQueueText(orderId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
		
		/// <summary>
		/// Returns a bool and also fills printerId through the out parameter. On the default branch
		/// the throw means the method never returns normally, so C# does not need printerId
		/// assigned there.
		/// </summary>
		public bool CheckIfPrinterExists(PrinterFixedBE printer, int configId, out int printerId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						// The out argument passes this method's own out parameter through, so the
						// chosen backend writes printerId directly.
						return _mySql.CheckIfPrinterExists(printer, configId, out printerId);
					case DbTypes.SQLITE:
						return _sqlite.CheckIfPrinterExists(printer, configId, out printerId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion
		
		#region LanguageConfig Functions

		/// <summary>
		/// Inserts or updates a LanguageBE for one config id. The int returned is the backend's.
		/// </summary>
		public int XConfigLanguageInsertOrUpdate(int configId, LanguageBE lang)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigLanguageInsertOrUpdate(configId, lang);
					case DbTypes.SQLITE:
						return _sqlite.XConfigLanguageInsertOrUpdate(configId, lang);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes a language entry for a config id. Both arguments are forwarded in the order
		/// configId, lang.
		/// </summary>
		public int XConfigLanguageDelete(int configId, LanguageBE lang)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigLanguageDelete(configId, lang);
					case DbTypes.SQLITE:
						return _sqlite.XConfigLanguageDelete(configId, lang);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// The first parameter is named printerId and is passed first, with configId second.
		/// Swapping them here would hand the backend its ids in the wrong positions.
		/// </summary>
		public LanguageBE XConfigLanguageSelect(int printerId, int configId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigLanguageSelect(printerId, configId);
					case DbTypes.SQLITE:
						return _sqlite.XConfigLanguageSelect(printerId, configId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion

		#region PrinterQueue Functions
		
		/// <summary>
		/// Inserts one PrinterQueueBE and returns the backend's int result. Whether that int is a
		/// new id or a row count is set by the backend.
		/// </summary>
		public int PrinterQueueInsert(PrinterQueueBE printerQueue)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterQueueInsert(printerQueue);
					case DbTypes.SQLITE:
						return _sqlite.PrinterQueueInsert(printerQueue);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates the queue entry described by printerQueue. The object is passed as is.
		/// </summary>
		public int PrinterQueueUpdate(PrinterQueueBE printerQueue)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterQueueUpdate(printerQueue);
					case DbTypes.SQLITE:
						return _sqlite.PrinterQueueUpdate(printerQueue);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the queue entry described by printerQueue. The backend decides which field
		/// identifies the row.
		/// </summary>
		public int PrinterQueueDelete(PrinterQueueBE printerQueue)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterQueueDelete(printerQueue);
					case DbTypes.SQLITE:
						return _sqlite.PrinterQueueDelete(printerQueue);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Reads one queue entry by its int id. Whether a missing id gives null or an exception
		/// depends on the backend.
		/// </summary>
		public PrinterQueueBE PrinterQueueSelect(int printerQueueId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterQueueSelect(printerQueueId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterQueueSelect(printerQueueId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion
		
		#region PrinterOrder Functions
		
		/// <summary>
		/// Inserts one PrinterOrderBE. The int result comes from the backend unchanged.
		/// </summary>
		public int PrinterOrderInsert(PrinterOrderBE printerOrder)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterOrderInsert(printerOrder);
					case DbTypes.SQLITE:
						return _sqlite.PrinterOrderInsert(printerOrder);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates the order described by printerOrder.
		/// </summary>
		public int PrinterOrderUpdate(PrinterOrderBE printerOrder)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterOrderUpdate(printerOrder);
					case DbTypes.SQLITE:
						return _sqlite.PrinterOrderUpdate(printerOrder);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the order described by printerOrder and returns the backend's int.
		/// </summary>
		public int PrinterOrderDelete(PrinterOrderBE printerOrder)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterOrderDelete(printerOrder);
					case DbTypes.SQLITE:
						return _sqlite.PrinterOrderDelete(printerOrder);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Reads one PrinterOrderBE by id from the active backend.
		/// </summary>
		public PrinterOrderBE PrinterOrderSelect(int printerOrderId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterOrderSelect(printerOrderId);
					case DbTypes.SQLITE:
						return _sqlite.PrinterOrderSelect(printerOrderId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Unlike the other order methods, this returns a PrinterOrderBE rather than an int.
		/// Callers should use the returned object, because whether it is the same instance as order
		/// is decided by the backend.
		/// </summary>
		public PrinterOrderBE PrinterOrderNewId(PrinterOrderBE order)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.PrinterOrderNewId(order);
					case DbTypes.SQLITE:
						return _sqlite.PrinterOrderNewId(order);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion
		
		#region XConfig XCONFIG_DOCUMENTS_PRINTERS Functions
		
		/// <summary>
		/// Inserts a document-printer configuration row from an XConfigDocumentsPrintersBE. The int
		/// is the backend's.
		/// </summary>
		public int XConfigDocumentsPrintersInsert(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersInsert(xConfigDocumentsPrinter);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersInsert(xConfigDocumentsPrinter);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates the document-printer row described by the object passed in.
		/// </summary>
		public int XConfigDocumentsPrintersUpdate(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersUpdate(xConfigDocumentsPrinter);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersUpdate(xConfigDocumentsPrinter);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the document-printer row described by the object passed in.
		/// </summary>
		public int XConfigDocumentsPrintersDelete(XConfigDocumentsPrintersBE xConfigDocumentsPrinter)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersDelete(xConfigDocumentsPrinter);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersDelete(xConfigDocumentsPrinter);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Reads one document-printer configuration by its int id.
		/// </summary>
		public XConfigDocumentsPrintersBE XConfigDocumentsPrintersSelect(int xConfigDocumentsPrinterId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersSelect(xConfigDocumentsPrinterId);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersSelect(xConfigDocumentsPrinterId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Filters document-printer rows by function name, function parameter and terminal id, in
		/// that argument order. The backend returns them as a DataTable.
		/// </summary>
		public DataTable XConfigDocumentsPrintersGetDocumentsPrinters(string functionName, string functionParameter, int terminalId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersGetDocumentsPrinters(functionName, functionParameter, terminalId);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersGetDocumentsPrinters(functionName, functionParameter, terminalId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Returns the configuration rows for one function name as a DataTable from the backend.
		/// </summary>
		public DataTable XConfigDocumentsPrintersGetFunctionConfig(string functionName)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.XConfigDocumentsPrintersGetFunctionConfig(functionName);
					case DbTypes.SQLITE:
						return _sqlite.XConfigDocumentsPrintersGetFunctionConfig(functionName);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion
		
		#region HappyHour Functions
		
		/// <summary>
		/// Inserts a HappyHourBE and returns the backend's int.
		/// </summary>
		public int HappyHourInsert(HappyHourBE happyHour)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.HappyHourInsert(happyHour);
					case DbTypes.SQLITE:
						return _sqlite.HappyHourInsert(happyHour);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates the happy hour described by happyHour.
		/// </summary>
		public int HappyHourUpdate(HappyHourBE happyHour)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.HappyHourUpdate(happyHour);
					case DbTypes.SQLITE:
						return _sqlite.HappyHourUpdate(happyHour);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the happy hour described by happyHour.
		/// </summary>
		public int HappyHourDelete(HappyHourBE happyHour)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.HappyHourDelete(happyHour);
					case DbTypes.SQLITE:
						return _sqlite.HappyHourDelete(happyHour);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Reads one HappyHourBE by id from the active backend.
		/// </summary>
		public HappyHourBE HappyHourSelect(int happyHourId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.HappyHourSelect(happyHourId);
					case DbTypes.SQLITE:
						return _sqlite.HappyHourSelect(happyHourId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		#endregion
		#region EmailConfiguration Functions

		/// <summary>
		/// The parameter is named reservation but is an EmailConfigurationBE, and it is passed on
		/// unchanged. The same naming holds for the update and delete below.
		/// </summary>
		public int EmailConfigurationInsert(EmailConfigurationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationInsert(reservation);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationInsert(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates an email configuration. The int comes from the backend.
		/// </summary>
		public int EmailConfigurationUpdate(EmailConfigurationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationUpdate(reservation);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationUpdate(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes an email configuration. The int comes from the backend.
		/// </summary>
		public int EmailConfigurationDelete(EmailConfigurationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationDelete(reservation);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationDelete(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Selects one email configuration by user, terminal and function ids together, forwarded
		/// in that order to both backends.
		/// </summary>
		public EmailConfigurationBE EmailConfigurationSelect(int UserId, int TerminalId, int FunctionId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationSelect(UserId,TerminalId,FunctionId);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationSelect(UserId,TerminalId,FunctionId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Returns every email configuration as a list built by the backend.
		/// </summary>
		public List<EmailConfigurationBE> EmailConfigurationSelectAll()
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationSelectAll();
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationSelectAll();
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
		/// <summary>
		/// Returns the email configurations for one terminal id.
		/// </summary>
		public List<EmailConfigurationBE> EmailConfigurationSelectAllOfTerminal(int terminal)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationSelectAllOfTerminal(terminal);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationSelectAllOfTerminal(terminal);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
		/// <summary>
		/// Returns the email configurations for one user id.
		/// </summary>
		public List<EmailConfigurationBE> EmailConfigurationSelectAllOfUser(int userId)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.EmailConfigurationSelectAllOfUser(userId);
					case DbTypes.SQLITE:
						return _sqlite.EmailConfigurationSelectAllOfUser(userId);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}
		#endregion

	    #region Reservations Functions

	    /// <summary>
	    /// Inserts a ReservationBE and returns the backend's int result.
	    /// </summary>
	    public int ReservationInsert(ReservationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.ReservationInsert(reservation);
					case DbTypes.SQLITE:
						return _sqlite.ReservationInsert(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Updates the reservation described by the object passed in.
		/// </summary>
		public int ReservationUpdate(ReservationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.ReservationUpdate(reservation);
					case DbTypes.SQLITE:
						return _sqlite.ReservationUpdate(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// Deletes the reservation described by the object passed in.
		/// </summary>
		public int ReservationDelete(ReservationBE reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.ReservationDelete(reservation);
					case DbTypes.SQLITE:
						return _sqlite.ReservationDelete(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

		/// <summary>
		/// The int parameter is named reservation and is forwarded as is to the backend's
		/// ReservationSelect.
		/// </summary>
		public ReservationBE ReservationSelect(int reservation)
		{
			try
			{
				switch (_dbType)
				{
					case DbTypes.MYSQL:
						return _mySql.ReservationSelect(reservation);
					case DbTypes.SQLITE:
						return _sqlite.ReservationSelect(reservation);
			        default:
				        throw new Exception("DbUniversal not Initialized");
				}
			}
			catch (Exception exception)
			{
				throw exception;
			}
		}

        #endregion
        #region SeriesDiscount Functions

        /// <summary>
        /// Inserts a SeriesDiscountBE. This follows the same switch-and-forward shape as the rest
        /// of the file.
        /// </summary>
        public int SeriesDiscountInsert(SeriesDiscountBE seriesDiscount)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SeriesDiscountInsert(seriesDiscount);
                    case DbTypes.SQLITE:
                        return _sqlite.SeriesDiscountInsert(seriesDiscount);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Updates the series discount described by seriesDiscount.
        /// </summary>
        public int SeriesDiscountUpdate(SeriesDiscountBE seriesDiscount)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SeriesDiscountUpdate(seriesDiscount);
                    case DbTypes.SQLITE:
                        return _sqlite.SeriesDiscountUpdate(seriesDiscount);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Deletes the series discount described by seriesDiscount.
        /// </summary>
        public int SeriesDiscountDelete(SeriesDiscountBE seriesDiscount)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SeriesDiscountDelete(seriesDiscount);
                    case DbTypes.SQLITE:
                        return _sqlite.SeriesDiscountDelete(seriesDiscount);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        /// <summary>
        /// Reads one SeriesDiscountBE by id. As everywhere in this file, a _dbType other than MYSQL
        /// or SQLITE ends in the not-initialized exception.
        /// </summary>
        public SeriesDiscountBE SeriesDiscountSelect(int seriesDiscountId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SeriesDiscountSelect(seriesDiscountId);
                    case DbTypes.SQLITE:
                        return _sqlite.SeriesDiscountSelect(seriesDiscountId);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception exception)
            {
                throw exception;
            }
        }

        #endregion
    }
}
