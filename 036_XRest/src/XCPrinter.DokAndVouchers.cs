/*
 * Prints document layouts, user checks and vouchers through one of three device objects
 * (_dcEpsonTm, _dcZebraTlp or _osPrinter), picked by the configured driver name, and builds text
 * for two receipt templates. Every print method first replaces _printerOrder with a fresh order,
 * then decides between printing directly and queueing. It hands the order and any template
 * variables to the chosen device and prints a layout file from Constant.PathDocLayout. Afterwards
 * the order is flagged and updated or deleted in the database, except when the queue is kept in
 * files. The receipt builders load a .dok template, replace <<...>> placeholders and return the
 * resulting string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace XRest
{
	public partial class XCPrinter : IDisposable
	{
		/// <summary>
		/// Holds one payment line for printing: the payment type id, its description and its net
		/// amount.
		/// </summary>
		private class PrintableMultipaymentDetails
		{
			public int PaymentTypeId { get; set; }

			public string PaymentDescription { get; set; }

			public decimal NetAmount { get; set; }
		}

		/// <summary>
		/// Prints the layout file dokName and makes three template variables available to it:
		/// SESSIONDATE, EMPLOYEEID and EMPLOYEENAME, all taken from the logged-in employee and the
		/// session. Setting forcePrintSpoolerTrue always queues the job, whatever the spooler
		/// setting in IniFile.
		/// </summary>
		public void PrintFunctionPRINTDOK(int currentTerminalId, string dokName, bool forcePrintSpoolerTrue = false)
		{
			// Must run first because every later step reads _printerOrder, and this call replaces
			// it with a new order.
			InitializeNewPrinterOrder();
			int currentEmployeeId = GlobalVars.GlobalEmployeeNumber;
			string currentEmployeeName = "";
			// When no employee in the global list has this id, EMPLOYEENAME stays an empty string
			// instead of failing.
			UserBE currentEmployee = GlobalVars.GlobalListEmployee.FirstOrDefault((UserBE o) => o.Id == currentEmployeeId);
			if (currentEmployee != null)
			{
				currentEmployeeName = currentEmployee.Name;
			}
			List<PrinterVars> listPrintingVarsCurrent = new List<PrinterVars>();
			// The session date is formatted with minute precision, for example "2024-03-05 14:07".
			listPrintingVarsCurrent.Add(new PrinterVars("SESSIONDATE", Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE).ToString("yyyy-MM-dd HH:mm")));
			listPrintingVarsCurrent.Add(new PrinterVars("EMPLOYEEID", currentEmployeeId.ToString()));
			listPrintingVarsCurrent.Add(new PrinterVars("EMPLOYEENAME", currentEmployeeName));
			bool printSpooler = IniFile.PrintSpooler;
			if (forcePrintSpoolerTrue)
			{
				printSpooler = true;
			}
			// The driver name is trimmed and upper-cased before matching, so " escpos " selects
			// the ESCPOS case. Any name that is not recognised falls through to the OS printer
			// device.
			switch (_printerDriver.Trim().ToUpper())
			{
			case "EPSONTM":
			case "ESCPOS":
				// Direct printing needs two things: the printer belongs to this terminal or has
				// terminal 0, and spooling is off. For example, with IniFile.Terminal 3 and
				// _printerTerminal 3 the job prints directly, but with _printerTerminal 5 it is
				// queued to the database.
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_dcEpsonTm.PrintToDb = false;
					_dcEpsonTm.PrintToPrinter = true;
				}
				else
				{
					_dcEpsonTm.PrintToDb = true;
					_dcEpsonTm.PrintToPrinter = false;
				}
				_dcEpsonTm.PrintingVars.AddRange(listPrintingVarsCurrent);
				// The order is attached before PrintFromFile so that the device is working with
				// the order that was just created.
				_dcEpsonTm.PrinterOrder = _printerOrder;
				_dcEpsonTm.PrintFromFile(Constant.PathDocLayout + dokName);
				// The flag is read back from the device after printing rather than taken from a
				// local value. A queued order is marked ToPrint and saved, while an order printed
				// directly is removed from the order store.
				if (!_dcEpsonTm.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			// Same routing and bookkeeping as the case above, applied to the _dcZebraTlp device.
			case "ZEBRATLP":
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_dcZebraTlp.PrintToDb = false;
					_dcZebraTlp.PrintToPrinter = true;
				}
				else
				{
					_dcZebraTlp.PrintToDb = true;
					_dcZebraTlp.PrintToPrinter = false;
				}
				_dcZebraTlp.PrintingVars.AddRange(listPrintingVarsCurrent);
				_dcZebraTlp.PrinterOrder = _printerOrder;
				_dcZebraTlp.PrintFromFile(Constant.PathDocLayout + dokName);
				if (!_dcZebraTlp.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			// Same flow again for the _osPrinter device.
			default:
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_osPrinter.PrintToDb = false;
					_osPrinter.PrintToPrinter = true;
				}
				else
				{
					_osPrinter.PrintToDb = true;
					_osPrinter.PrintToPrinter = false;
				}
				_osPrinter.PrintingVars.AddRange(listPrintingVarsCurrent);
				_osPrinter.PrinterOrder = _printerOrder;
				_osPrinter.PrintFromFile(Constant.PathDocLayout + dokName);
				if (!_osPrinter.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Prints the user-check layout, whose name is Constant.DOKUserCheck in lower case, without
		/// adding any template variables. The forcePrintSpoolerTrue parameter forces queueing in
		/// the same way as in PrintFunctionPRINTDOK.
		/// </summary>
		public void PrintFunctionUSERCHECK(int currentTerminalId, bool forcePrintSpoolerTrue = false)
		{
			InitializeNewPrinterOrder();
			bool printSpooler = IniFile.PrintSpooler;
			if (forcePrintSpoolerTrue)
			{
				printSpooler = true;
			}
			switch (_printerDriver.Trim().ToUpper())
			{
			case "EPSONTM":
			case "ESCPOS":
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_dcEpsonTm.PrintToDb = false;
					_dcEpsonTm.PrintToPrinter = true;
				}
				else
				{
					_dcEpsonTm.PrintToDb = true;
					_dcEpsonTm.PrintToPrinter = false;
				}
				_dcEpsonTm.PrinterOrder = _printerOrder;
				// Each branch writes ToPrint back to the queue record, or deletes it after a
				// direct print.
				_dcEpsonTm.PrintFromFile(Constant.PathDocLayout + Constant.DOKUserCheck.ToLower());
				if (!_dcEpsonTm.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			case "ZEBRATLP":
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_dcZebraTlp.PrintToDb = false;
					_dcZebraTlp.PrintToPrinter = true;
				}
				else
				{
					_dcZebraTlp.PrintToDb = true;
					_dcZebraTlp.PrintToPrinter = false;
				}
				_dcZebraTlp.PrinterOrder = _printerOrder;
				_dcZebraTlp.PrintFromFile(Constant.PathDocLayout + Constant.DOKUserCheck.ToLower());
				if (!_dcZebraTlp.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			default:
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !printSpooler)
				{
					_osPrinter.PrintToDb = false;
					_osPrinter.PrintToPrinter = true;
				}
				else
				{
					_osPrinter.PrintToDb = true;
					_osPrinter.PrintToPrinter = false;
				}
				_osPrinter.PrinterOrder = _printerOrder;
				_osPrinter.PrintFromFile(Constant.PathDocLayout + Constant.DOKUserCheck.ToLower());
				if (!_osPrinter.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Prints the layout named by report. Every public property of the voucher is exposed to
		/// the template as a variable with the same name as the property. Unlike the other two
		/// print methods, this one has no force-spooler parameter and reads IniFile.PrintSpooler
		/// directly.
		/// </summary>
		public void PrintFunctionVOUCHER(Voucher vch, string report)
		{
			InitializeNewPrinterOrder();
			// Properties are read once and the same array is reused by whichever driver branch
			// runs.
			PropertyInfo[] vchProperties = vch.GetType().GetProperties();
			switch (_printerDriver.Trim().ToUpper())
			{
			case "EPSONTM":
			case "ESCPOS":
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !IniFile.PrintSpooler)
				{
					_dcEpsonTm.PrintToDb = false;
					_dcEpsonTm.PrintToPrinter = true;
				}
				else
				{
					_dcEpsonTm.PrintToDb = true;
					_dcEpsonTm.PrintToPrinter = false;
				}
				foreach (PropertyInfo prop in vchProperties)
				{
					// Decimals keep at least two decimals and at most eight, using the current
					// culture. For example, 12.5 becomes "12.50" and 1.123456789 becomes
					// "1.12345679".
					if (prop.PropertyType.Equals(typeof(decimal)))
					{
						_dcEpsonTm.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):0.00######}"));
					}
					else if (prop.PropertyType.Equals(typeof(DateTime)))
					{
						// DateTime values are printed as date only, so 2024-03-05 14:07 becomes
						// "2024-03-05".
						_dcEpsonTm.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):yyyy-MM-dd}"));
					}
					else
					{
						// Every other property type, strings and numbers other than decimal
						// included, is printed with its own ToString.
						_dcEpsonTm.PrintingVars.Add(new PrinterVars(prop.Name, prop.GetValue(vch, null).ToString()));
					}
				}
				_dcEpsonTm.PrinterOrder = _printerOrder;
				// The layout file name is the report name in lower case, appended to the document
				// layout folder.
				_dcEpsonTm.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());
				if (!_dcEpsonTm.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			// Same property-to-variable mapping and queue handling as the branch above, for the
			// _dcZebraTlp device.
			case "ZEBRATLP":
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !IniFile.PrintSpooler)
				{
					_dcZebraTlp.PrintToDb = false;
					_dcZebraTlp.PrintToPrinter = true;
				}
				else
				{
					_dcZebraTlp.PrintToDb = true;
					_dcZebraTlp.PrintToPrinter = false;
				}
				foreach (PropertyInfo prop in vchProperties)
				{
					if (prop.PropertyType.Equals(typeof(decimal)))
					{
						_dcZebraTlp.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):0.00######}"));
					}
					else if (prop.PropertyType.Equals(typeof(DateTime)))
					{
						_dcZebraTlp.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):yyyy-MM-dd}"));
					}
					else
					{
						_dcZebraTlp.PrintingVars.Add(new PrinterVars(prop.Name, prop.GetValue(vch, null).ToString()));
					}
				}
				_dcZebraTlp.PrinterOrder = _printerOrder;
				_dcZebraTlp.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());
				if (!_dcZebraTlp.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			// Same mapping and queue handling again, for the _osPrinter device.
			default:
				if ((IniFile.Terminal == _printerTerminal || _printerTerminal == 0) && !IniFile.PrintSpooler)
				{
					_osPrinter.PrintToDb = false;
					_osPrinter.PrintToPrinter = true;
				}
				else
				{
					_osPrinter.PrintToDb = true;
					_osPrinter.PrintToPrinter = false;
				}
				foreach (PropertyInfo prop in vchProperties)
				{
					if (prop.PropertyType.Equals(typeof(decimal)))
					{
						_osPrinter.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):0.00######}"));
					}
					else if (prop.PropertyType.Equals(typeof(DateTime)))
					{
						_osPrinter.PrintingVars.Add(new PrinterVars(prop.Name, $"{prop.GetValue(vch, null):yyyy-MM-dd}"));
					}
					else
					{
						_osPrinter.PrintingVars.Add(new PrinterVars(prop.Name, prop.GetValue(vch, null).ToString()));
					}
				}
				_osPrinter.PrinterOrder = _printerOrder;
				_osPrinter.PrintFromFile(Constant.PathDocLayout + report.ToLower().ToLower());
				// In file-queue mode the order has no database row, so it is neither updated
				// nor deleted.
				if (!_osPrinter.PrintToPrinter)
				{
					_printerOrder.ToPrint = true;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Update(_printerOrder);
					}
				}
				else
				{
					_printerOrder.ToPrint = false;
					if (!GlobalVars.PrintQueueToFiles)
					{
						_printerOrderControl.Delete(_printerOrder);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Sets the document type on the current order only. A later call to
		/// InitializeNewPrinterOrder replaces the order, so this must run after it.
		/// </summary>
		private void SetPrinterOrderJobDocumentType(PrintJobDocumentType printJobDocumentType)
		{
			_printerOrder.PrintJobDocumentType = printJobDocumentType;
		}

		/// <summary>
		/// Starts an order with UserId 0 for the print methods above, which do not attach a user.
		/// </summary>
		private void InitializeNewPrinterOrder()
		{
			InitializeNewPrinterOrder(0);
		}

		/// <summary>
		/// Builds the order that every print call binds to its device. The order carries this
		/// printer's id and terminal and the given user id.
		/// </summary>
		private void InitializeNewPrinterOrder(int userId)
		{
			_printerOrder = new PrinterOrderBE();
			_printerOrder.PrinterId = _printerId;
			_printerOrder.TerminalId = _printerTerminal;
			_printerOrder.UserId = userId;
			// In file-queue mode the order gets a unique id produced here. Otherwise
			// PrinterOrderProvider stores it in _currentDb through InsertAndFillId, which is how
			// the later Update and Delete calls find its row.
			if (GlobalVars.PrintQueueToFiles)
			{
				_printerOrder.Id = StringUtils.GetUniqueId(false);
			}
			else
			{
				new PrinterOrderProvider(_currentDb).InsertAndFillId(_printerOrder);
			}
		}

		/// <summary>
		/// Returns the user's XPrinterN flag for kitchen printer number printerId. The answer is
		/// false when the user is not found or when printerId is outside 1 to 20.
		/// </summary>
		public bool IsKitchenPrinterExcluded(int printerId, int userId)
		{
			UserBE currentUser = null;
			bool result = false;
			try
			{
				// If the lookup throws, for example because two employees share the id and
				// SingleOrDefault fails, the empty catch leaves currentUser null and the method
				// returns false.
				currentUser = GlobalVars.GlobalListEmployee.SingleOrDefault((UserBE o) => o.Id == userId);
			}
			catch (Exception)
			{
			}
			if (currentUser != null)
			{
				// Each printer number from 1 to 20 maps to the matching XPrinterN property. For
				// example, printerId 7 reads XPrinter7.
				switch (printerId)
				{
				case 1:
					result = currentUser.XPrinter1;
					break;
				case 2:
					result = currentUser.XPrinter2;
					break;
				case 3:
					result = currentUser.XPrinter3;
					break;
				case 4:
					result = currentUser.XPrinter4;
					break;
				case 5:
					result = currentUser.XPrinter5;
					break;
				case 6:
					result = currentUser.XPrinter6;
					break;
				case 7:
					result = currentUser.XPrinter7;
					break;
				case 8:
					result = currentUser.XPrinter8;
					break;
				case 9:
					result = currentUser.XPrinter9;
					break;
				case 10:
					result = currentUser.XPrinter10;
					break;
				case 11:
					result = currentUser.XPrinter11;
					break;
				case 12:
					result = currentUser.XPrinter12;
					break;
				case 13:
					result = currentUser.XPrinter13;
					break;
				case 14:
					result = currentUser.XPrinter14;
					break;
				case 15:
					result = currentUser.XPrinter15;
					break;
				case 16:
					result = currentUser.XPrinter16;
					break;
				case 17:
					result = currentUser.XPrinter17;
					break;
				case 18:
					result = currentUser.XPrinter18;
					break;
				case 19:
					result = currentUser.XPrinter19;
					break;
				case 20:
					result = currentUser.XPrinter20;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the fixed label below, or an empty string. A document with no InvoiceType always
		/// gets an empty string.
		/// </summary>
		private string GetEntityHoldingTaxType(Entity customer, DocumentHeaderBE document)
		{
			string holdingTaxType = "";
			if (document.InvoiceType == null)
			{
				holdingTaxType = "";
			}
			else if ((customer.Vat == null || !customer.Vat.Contains("999999990")) && customer.HoldingTaxType != 2 && (document.InvoiceType.Equals("GT") || document.InvoiceType.Equals("GR") || document.InvoiceType.Equals("GA") || document.InvoiceType.Equals("GC") || document.InvoiceType.Equals("GD")))
			{
				// The label is chosen only when all three conditions hold. The InvoiceType must be
				// exactly GT, GR, GA, GC or GD; the customer's HoldingTaxType must not be 2; and
				// the Vat must be null or not contain "999999990". For example, Vat "123",
				// HoldingTaxType 1 and type "GT" give the label, while type "FT" gives "".
				holdingTaxType = "ADQUIRENTE/DESTINATÁRIO NÃO PASSIVO DE IVA";
			}
			return holdingTaxType;
		}

		/// <summary>
		/// Builds the checking-account receipt text from reciboCC.dok. Two conditions must both be
		/// met, otherwise the result is an empty string: the document's payment type is flagged
		/// SendToCheckingAccount, and GlobalVars.GlobalIsBrazil is set.
		/// </summary>
		private string GetCheckingAccountReceipt(DocumentHeaderBE docHeaderBE)
		{
			if (GlobalVars.GlobalListPaymentType.Find((PaymentTypeBE l) => l.SendToCheckingAccount && l.Id == docHeaderBE.PaymentType) == null)
			{
				return "";
			}
			if (!GlobalVars.GlobalIsBrazil)
			{
				return "";
			}
			// When the template file is absent, the method returns the fixed message at the end
			// instead of an empty string, so the receipt shows what is missing.
			if (File.Exists(Constant.PathDocLayout + "reciboCC.dok"))
			{
				using (StreamReader fileR = new StreamReader(Constant.PathDocLayout + "reciboCC.dok", Encoding.UTF8))
				{
					string fileLine = "";
					string result;
					// The file is read line by line. An empty line becomes two spaces plus a
					// newline, and every other line gets a newline added. For example, the lines
					// "A", "" and "B" produce "A\n  \n  B\n" without the leading spaces on B, that
					// is "A\n  \nB\n".
					while ((result = fileR.ReadLine()) != null)
					{
						if (string.IsNullOrEmpty(result))
						{
							fileLine += "  \n";
						}
						else
						{
							fileLine = fileLine + result + "\n";
						}
					}
					// The date is written day first, with seconds, for example "05/03/2024
					// 14:07:09".
					fileLine = fileLine.Replace("<<DATE>>", docHeaderBE.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));
					fileLine = fileLine.Replace("<<EMPLOYEE>>", GlobalVars.GlobalListEmployee.Find((UserBE e) => e.Id == docHeaderBE.CreationUserId).Name);
					fileLine = fileLine.Replace("<<CUSTOMER>>", docHeaderBE.EntityDescription);
					fileLine = fileLine.Replace("<<CUSTOMER_NUMBER>>", docHeaderBE.EntityKeyId);
					fileLine = fileLine.Replace("<<CONSUMPTION>>", docHeaderBE.Total.ToString("0.00"));
					// The customer is matched by EntityKeyId. If no entity matches, the
					// <<CURRENT_BALANCE>> placeholder is left in the text unchanged.
					Entity customerBE = GlobalVars.GlobalListEntity.Find((Entity l) => l.KeyId == docHeaderBE.EntityKeyId);
					if (customerBE != null)
					{
						fileLine = fileLine.Replace("<<CURRENT_BALANCE>>", customerBE.Balance.ToString("0.00"));
					}
					return fileLine;
				}
			}
			return "Esta faltando o arquivo 'reciboCC.dok' na pasta doclayout. Consulte o suporte tecnico.";
		}

		/// <summary>
		/// Builds the free-pass receipt from free_pass.dok with the same line handling as the
		/// checking-account receipt. It replaces &lt;&lt;DATE&gt;&gt;, &lt;&lt;CUSTOMER&gt;&gt; and
		/// &lt;&lt;TOTAL&gt;&gt;.
		/// </summary>
		public string GetFreePassReceipt(DocumentHeaderBE docHeaderBE)
		{
			// Both the PrintFreePass setting and MainWindow.PCONSUMO_FLAG must be set before
			// anything else happens. These checks come before the file check, so a missing
			// template is only reported when free passes would actually be printed.
			if (!GlobalVars.GlobalXConfigBE.PrintFreePass)
			{
				return "";
			}
			if (!MainWindow.PCONSUMO_FLAG)
			{
				return "";
			}
			if (!File.Exists(Constant.PathDocLayout + "free_pass.dok"))
			{
				return "Esta faltando o arquivo 'free_pass.dok' na pasta doclayout. Consulte o suporte tecnico.";
			}
			using (StreamReader fileR = new StreamReader(Constant.PathDocLayout + "free_pass.dok", Encoding.UTF8))
			{
				string fileLine = "";
				string result;
				while ((result = fileR.ReadLine()) != null)
				{
					if (string.IsNullOrEmpty(result))
					{
						fileLine += "  \n";
					}
					else
					{
						fileLine = fileLine + result + "\n";
					}
				}
				fileLine = fileLine.Replace("<<DATE>>", docHeaderBE.CreationDate.ToString("dd/MM/yyyy HH:mm:ss"));
				// The customer name comes from GlobalVars.GlobalCustomer, not from the document
				// header used for the date and total.
				fileLine = fileLine.Replace("<<CUSTOMER>>", GlobalVars.GlobalCustomer.Name);
				fileLine = fileLine.Replace("<<TOTAL>>", docHeaderBE.Total.ToString("0.00"));
				return fileLine;
			}
		}
	}
}
