/*
 * Saves the kitchen printer setup, up to twenty numbered slots, to the database in one
 * transaction. OnButtonSaveClicked first runs VerifyPrintersConfiguration and returns if it fails.
 * Otherwise it clears the rows of all twenty slots and rebuilds them from the form: for each slot
 * whose terminal field is filled it writes a description into XConfig, a printer row into
 * XConfigPrinters and a document link into XConfigDocumentsPrinters. Each SQL statement is built
 * by replacing placeholder tokens in a template, and quoted text goes through EscapeSqlText first.
 * A commit reinitializes the print system and calls the delete handler; any exception rolls back,
 * logs and shows an error.
 */
namespace XRest {
	using System;
	using Gdk;
	using Gtk;
	using RalnoRa.Data;
	using RalnoRa.Utils;

	public partial class KitchenPrintersUI : Gtk.Window
	{
		/// <summary>
		/// Button handler that turns the twenty slot rows of the form into database rows. Slot n is
		/// read from the widgets ending in n: txtTermN (terminal), txtDescrN (description),
		/// comboboxN (driver), cmbPortN (port) and txtLayoutN (layout). A slot is saved only when
		/// its terminal text, after trimming, is not empty. Every statement runs on one cloned
		/// database object inside one transaction, so the form's contents replace the stored slots
		/// as a whole or not at all.
		/// </summary>
		protected void OnButtonSaveClicked (XDctrButtonWT sender)
		{
			// Validation runs before any database work, so a rejected form leaves the stored
			// configuration untouched and no transaction is opened.
			if (!VerifyPrintersConfiguration ())
			{
				return;
			}

			// Every command below goes through this clone, and so does the commit or rollback, so
			// the transaction it opens covers all the deletes and inserts of this save.
			var dbTemp = Db.CurrentDatabase.Clone ();
			try
			{
				// The transaction begins before the first delete, so a failure in any later
				// statement can roll back the cleared rows as well.
				dbTemp.StartTransaction ();
				// All twenty slot rows are removed first, keyed on Id 1 to 20 alone, so slots left
				// blank on the form stay absent after the save. The inserts below reuse the same
				// Ids, which is why the clearing must come before them.
				dbTemp.ExecuteCommand ("delete from XConfigPrinters where Id >=1 and Id <= 20;");
				// All twenty description columns of the current configuration row are reset to
				// NULL. Later per-slot updates set only the filled slots, so a slot cleared on the
				// form ends with a NULL description rather than its old text.
				dbTemp.ExecuteCommand ("update XConfig set " +
					"Printer1 = NULL, Printer2 = NULL, Printer3 = NULL, Printer4 = NULL, Printer5 = NULL," +
					"Printer6 = NULL, Printer7 = NULL, Printer8 = NULL, Printer9 = NULL, Printer10 = NULL," +
					"Printer11 = NULL, Printer12 = NULL, Printer13 = NULL, Printer14 = NULL, Printer15 = NULL," +
					"Printer16 = NULL, Printer17 = NULL, Printer18 = NULL, Printer19 = NULL, Printer20 = NULL " +
					"Where Id = " + IniFile.ConfigID + ";");
				// Document links for printers 1 to 20 are cleared too, so the one 'ENVIA' link
				// written per filled slot below replaces, and does not pile onto, the links from
				// earlier saves.
				dbTemp.ExecuteCommand ("delete from XConfigDocumentsPrinters where PrinterId >=1 and PrinterID <= 20;");
				// One buffer is reused for every template: each block overwrites it with a fresh
				// template before replacing tokens, so no text carries over from one slot to the
				// next.
				string querySql = "";
				// Slot 1. The trimmed terminal text decides whether the slot exists; a field
				// holding only spaces counts as empty and the slot is skipped.
				if (txtTerm1.Text.Trim () != "")
				{
					// The description is trimmed and escaped because it goes inside single quotes.
					// For example, a description of  Bar's  is stored through the literal
					// 'Bar''s'.
					dbTemp.ExecuteCommand ("Update XConfig set Printer1 = '" + EscapeSqlText (txtDescr1.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					// The template fixes Id to the slot number (1 here), Redirected to NULL,
					// UsePrinter to 1 and InvertPrinting to 0. Text values sit inside quotes in
					// the template, while ConfigId, Terminal and DriverId are written bare, as
					// numeric literals.
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal,DriverId) values " +
						"    (1,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					// String.Replace swaps every occurrence, and each token appears once in the
					// template, so each call fills exactly one value.
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					// The driver text comes from PrinterFixedBO for the selected combobox index.
					// Gtk's ComboBox.Active is the zero-based index of the selected entry and is
					// -1 when nothing is selected. Neither <<DRIVER>> nor <<DRIVERID>> contains
					// the other, so replacing them in either order gives the same result.
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox1.Active));
					// On MySQL, backslashes in the port are doubled before the quotes are doubled,
					// because MySQL's default mode reads a backslash in a string literal as an
					// escape. A port typed as \\HOST\P1 is sent as \\\\HOST\\P1 and stored as
					// \\HOST\P1; other database types get only the quote doubling.
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort1.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort1.Entry.Text.Trim ()));
					// The layout text fills ReportConfiguration here and is used again as the
					// Report of the document link below, so both tables hold the same layout for
					// the slot.
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout1.Text.Trim ()));
					// The terminal is placed unquoted, so the trimmed text must read as a number
					// to the database; any other text makes the statement fail and the catch block
					// rolls back the whole save.
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm1.Text.Trim ());
					// DriverId stores the raw combobox index, the same index that chose the driver
					// text above, so the two columns describe the same selection.
					querySql = querySql.Replace ("<<DRIVERID>>", combobox1.Active.ToString ());
					// The printer row goes in before its document link, and both follow the
					// description update, all inside the one transaction.
					dbTemp.ExecuteCommand (querySql);
					// Each filled slot gets one link row with the fixed function name 'ENVIA', its
					// own printer number as PrinterId and its terminal as TerminalId.
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 1, <<TERMINAL>>, '<<REPORT>>'); ";
					// The link takes the same trimmed terminal text as the printer row, so the two
					// rows for a slot always agree on the terminal.
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm1.Text.Trim ());
					// The report is escaped the same way as ReportConfiguration because it is also
					// quoted; no backslash doubling is applied to it on any database type.
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout1.Text.Trim ()));
					// After this statement slot 1 is complete: one XConfig column, one
					// XConfigPrinters row with Id 1 and one XConfigDocumentsPrinters row with
					// PrinterId 1.
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 2 follows the same steps as slot 1 with widgets ending in 2, Printer2, Id 2
				// and PrinterId 2. It is checked on its own, so a blank slot 1 does not stop slot
				// 2 from being saved.
				if (txtTerm2.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer2 = '" + EscapeSqlText (txtDescr2.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (2,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					// From slot 2 onward DriverId is filled before Driver; as neither token
					// contains the other, the statement comes out the same as in slot 1.
					querySql = querySql.Replace ("<<DRIVERID>>", combobox2.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox2.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort2.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort2.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout2.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm2.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 2, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm2.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout2.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 3: Printer3, Id 3 and PrinterId 3, read from the widgets ending in 3. A
				// slot with terminal 5 produces Terminal 5 in the printer row and TerminalId 5 in
				// the link row.
				if (txtTerm3.Text.Trim () != "")
				{
					// Each slot's description update targets only its own column of the current
					// configuration row; the other columns keep the NULL set at the start or the
					// value from an earlier slot.
					dbTemp.ExecuteCommand ("Update XConfig set Printer3 = '" + EscapeSqlText (txtDescr3.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (3,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox3.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox3.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort3.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort3.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout3.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm3.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 3, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm3.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout3.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 4: Printer4, Id 4 and PrinterId 4, read from the widgets ending in 4. Slots
				// may be filled in any pattern, for example 1, 4 and 9 only, and just those rows
				// are written.
				if (txtTerm4.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer4 = '" + EscapeSqlText (txtDescr4.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (4,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox4.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox4.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort4.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort4.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout4.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm4.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 4, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm4.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout4.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 5: Printer5, Id 5 and PrinterId 5, read from the widgets ending in 5.
				if (txtTerm5.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer5 = '" + EscapeSqlText (txtDescr5.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (5,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox5.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox5.Active));
					// The port branch depends only on IniFile.DbType and is checked again for each
					// slot, so all slots use the same escaping within one save.
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort5.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort5.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout5.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm5.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 5, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm5.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout5.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 6: Printer6, Id 6 and PrinterId 6, read from the widgets ending in 6.
				if (txtTerm6.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer6 = '" + EscapeSqlText (txtDescr6.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (6,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox6.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox6.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort6.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort6.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout6.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm6.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 6, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm6.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout6.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 7: Printer7, Id 7 and PrinterId 7, read from the widgets ending in 7.
				if (txtTerm7.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer7 = '" + EscapeSqlText (txtDescr7.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (7,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox7.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox7.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort7.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort7.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout7.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm7.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 7, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm7.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout7.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 8: Printer8, Id 8 and PrinterId 8, read from the widgets ending in 8.
				if (txtTerm8.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer8 = '" + EscapeSqlText (txtDescr8.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (8,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox8.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox8.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort8.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort8.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout8.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm8.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 8, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm8.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout8.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 9: Printer9, Id 9 and PrinterId 9, read from the widgets ending in 9.
				if (txtTerm9.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer9 = '" + EscapeSqlText (txtDescr9.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (9,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox9.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox9.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort9.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort9.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout9.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm9.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 9, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm9.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout9.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 10: Printer10, Id 10 and PrinterId 10, read from the widgets ending in 10.
				// The field names are written out in full, so txtTerm1 and txtTerm10 never clash.
				if (txtTerm10.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer10 = '" + EscapeSqlText (txtDescr10.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (10,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox10.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox10.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort10.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort10.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout10.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm10.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 10, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm10.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout10.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 11: Printer11, Id 11 and PrinterId 11, read from the widgets ending in 11.
				if (txtTerm11.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer11 = '" + EscapeSqlText (txtDescr11.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (11,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox11.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox11.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort11.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort11.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout11.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm11.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 11, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm11.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout11.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 12: Printer12, Id 12 and PrinterId 12, read from the widgets ending in 12.
				if (txtTerm12.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer12 = '" + EscapeSqlText (txtDescr12.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (12,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox12.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox12.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort12.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort12.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout12.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm12.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 12, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm12.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout12.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 13: Printer13, Id 13 and PrinterId 13, read from the widgets ending in 13.
				if (txtTerm13.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer13 = '" + EscapeSqlText (txtDescr13.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (13,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox13.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox13.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort13.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort13.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout13.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm13.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 13, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm13.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout13.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 14: Printer14, Id 14 and PrinterId 14, read from the widgets ending in 14.
				if (txtTerm14.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer14 = '" + EscapeSqlText (txtDescr14.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (14,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox14.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox14.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort14.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort14.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout14.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm14.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 14, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm14.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout14.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 15: Printer15, Id 15 and PrinterId 15, read from the widgets ending in 15.
				if (txtTerm15.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer15 = '" + EscapeSqlText (txtDescr15.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (15,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox15.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox15.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort15.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort15.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout15.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm15.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 15, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm15.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout15.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 16: Printer16, Id 16 and PrinterId 16, read from the widgets ending in 16.
				if (txtTerm16.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer16 = '" + EscapeSqlText (txtDescr16.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (16,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox16.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox16.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort16.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort16.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout16.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm16.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 16, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm16.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout16.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 17: Printer17, Id 17 and PrinterId 17, read from the widgets ending in 17.
				if (txtTerm17.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer17 = '" + EscapeSqlText (txtDescr17.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (17,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox17.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox17.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort17.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort17.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout17.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm17.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 17, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm17.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout17.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 18: Printer18, Id 18 and PrinterId 18, read from the widgets ending in 18.
				if (txtTerm18.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer18 = '" + EscapeSqlText (txtDescr18.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (18,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox18.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox18.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort18.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort18.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout18.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm18.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 18, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm18.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout18.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 19: Printer19, Id 19 and PrinterId 19, read from the widgets ending in 19.
				if (txtTerm19.Text.Trim () != "")
				{
					dbTemp.ExecuteCommand ("Update XConfig set Printer19 = '" + EscapeSqlText (txtDescr19.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (19,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox19.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox19.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort19.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort19.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout19.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm19.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 19, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm19.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout19.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// Slot 20, the last one: Printer20, Id 20 and PrinterId 20. Its Id is the top of
				// the range cleared at the start, so every Id inserted here falls inside the
				// deleted range 1 to 20.
				if (txtTerm20.Text.Trim () != "")
				{
					// A new slot must follow the same pattern in all three tables and needs its Id
					// inside the ranges of both delete statements; otherwise its old rows are not
					// cleared before the insert.
					dbTemp.ExecuteCommand ("Update XConfig set Printer20 = '" + EscapeSqlText (txtDescr20.Text.Trim ()) + "' where Id = " + IniFile.ConfigID + ";");
					querySql = "insert into XConfigPrinters " +
						"    (Id,ConfigId, Driver, Port, ReportConfiguration,Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) values " +
						"    (20,<<CONFIGID>>, '<<DRIVER>>', '<<PORT>>', '<<REPORTCONFIGURATION>>', NULL, 1,0,<<TERMINAL>>,<<DRIVERID>>); ";
					querySql = querySql.Replace ("<<CONFIGID>>", IniFile.ConfigID.ToString ());
					querySql = querySql.Replace ("<<DRIVERID>>", combobox20.Active.ToString ());
					querySql = querySql.Replace ("<<DRIVER>>", RalnoRa.Business.PrinterFixedBO.GetInstance ().GetPrinterDriverString (combobox20.Active));
					if (IniFile.DbType == DbTypes.MYSQL)
						querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort20.Entry.Text.Trim ().Replace (@"\", @"\\")));
					else querySql = querySql.Replace ("<<PORT>>", EscapeSqlText (cmbPort20.Entry.Text.Trim ()));
					querySql = querySql.Replace ("<<REPORTCONFIGURATION>>", EscapeSqlText (txtLayout20.Text.Trim ()));
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm20.Text.Trim ());
					dbTemp.ExecuteCommand (querySql);
					querySql = "insert into XConfigDocumentsPrinters " +
						"    (FunctionName, PrinterId, TerminalId, Report) values " +
						"     ('ENVIA', 20, <<TERMINAL>>, '<<REPORT>>'); ";
					querySql = querySql.Replace ("<<TERMINAL>>", txtTerm20.Text.Trim ());
					querySql = querySql.Replace ("<<REPORT>>", EscapeSqlText (txtLayout20.Text.Trim ()));
					dbTemp.ExecuteCommand (querySql);
				}
				// The commit comes only after every filled slot has been written; if none were
				// filled, it commits just the deletes and the NULL reset, which leaves no kitchen
				// printers stored.
				dbTemp.CommitTransaction ();
				// The print system is rebuilt from the saved rows only after the commit, so it
				// reads the new configuration and not the one being replaced.
				MainWindow.InitializePrintSystem (null);
				// The window's delete handler is called with a null event argument only on the
				// success path; after a failure this call is skipped.
				OnDeleteEvent (this, null);
			}
			catch (System.Exception ex)
			{
				// Any exception in the try block, from a rejected statement for example, undoes
				// the deletes and every slot already written, so the tables keep the state they
				// had before the button was pressed.
				dbTemp.RollbackTransaction ();
				// The exception is logged before the dialog is shown, so the details are recorded
				// even though the dialog text stays generic.
				RalnoRa.Utils.Log.Write (ex);
				// The dialog uses the application name as its title and a fixed message that gives
				// neither the slot nor the statement that failed; the form keeps its values.
				MessageDG.ShowError (RalnoRa.Utils.Constant.ApplicationName, "Não foi possível gravar as configurações!");
			}
		}

		/// <summary>
		/// Prepares text for a single-quoted SQL literal by doubling each single quote, so Bar's
		/// becomes Bar''s and is read back as Bar's. It handles nothing else; MySQL backslash
		/// doubling is done separately for ports only.
		/// </summary>
		private static string EscapeSqlText (string value)
		{
			// A null value is returned unchanged rather than throwing; any other string, including
			// an empty one, goes through Replace.
			return value == null ? value : value.Replace ("'", "''");
		}

	}
}
