/*
 * Drives a window of twenty printer rows, each made of a description entry, a driver combo, a
 * terminal entry, a port combo with an entry and a layout entry, all tied together by the number
 * in their names. InitializeControls fills every driver combo from
 * GlobalVars.KitchenPrintersDriversList. ClearAll writes defaults into all twenty rows, and
 * LoadPrinter1 to LoadPrinter10 each read one printer record from the database into the matching
 * row. Loading picks a driver by stored index, so the combos must be filled first. Each driver
 * combo's change handler empties its terminal on index 0 and then calls FillDriversOnCombos with
 * that combo and its port combo.
 */
using System;
using Gtk;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
	public partial class KitchenPrintersUI : Gtk.Window
	{
		/// <summary>
		/// Handles a change of row 1's driver selection. GTK also emits the changed signal when
		/// code assigns a different Active, as InitializeControls, ClearAll and LoadPrinter1 do, so
		/// those calls can reach this handler too. The nineteen handlers that follow repeat the
		/// pattern for their own row.
		/// </summary>
		protected void OnCombobox1Changed (object sender, EventArgs e)
		{
			// Index 0 is the first entry of GlobalVars.KitchenPrintersDriversList. Selecting it
			// empties the terminal entry, so the row stops showing the terminal id entered for the
			// previous driver.
			if (combobox1.Active == 0)
			{
				txtTerm1.Text = "";
			}
			// Runs for every selection, index 0 included, and only after the terminal clear above.
			// FillDriversOnCombos therefore always sees the row's terminal in its updated state.
			FillDriversOnCombos(combobox1, cmbPort1);
		}

		/// <summary>
		/// The combo, terminal entry and port combo must carry the same number. Pairing combobox2
		/// with another row's port combo would make a change in row 2 update a different row.
		/// </summary>
		protected void OnCombobox2Changed (object sender, EventArgs e)
		{
			if (combobox2.Active == 0)
			{
				txtTerm2.Text = "";
			}
			FillDriversOnCombos(combobox2, cmbPort2);
		}

		protected void OnCombobox3Changed (object sender, EventArgs e)
		{
			if (combobox3.Active == 0)
			{
				txtTerm3.Text = "";
			}
			FillDriversOnCombos(combobox3, cmbPort3);
		}

		protected void OnCombobox4Changed (object sender, EventArgs e)
		{
			if (combobox4.Active == 0)
			{
				txtTerm4.Text = "";
			}
			FillDriversOnCombos(combobox4, cmbPort4);
		}
		/// <summary>
		/// Row 5 onward follow the same rule. When copying a handler, every number in it must be
		/// changed together.
		/// </summary>
		protected void OnCombobox5Changed (object sender, EventArgs e)
		{
			if (combobox5.Active == 0)
			{
				txtTerm5.Text = "";
			}
			FillDriversOnCombos(combobox5, cmbPort5);
		}
		protected void OnCombobox6Changed (object sender, EventArgs e)
		{
			if (combobox6.Active == 0)
			{
				txtTerm6.Text = "";
			}
			FillDriversOnCombos(combobox6, cmbPort6);
		}
		protected void OnCombobox7Changed (object sender, EventArgs e)
		{
			if (combobox7.Active == 0)
			{
				txtTerm7.Text = "";
			}
			FillDriversOnCombos(combobox7, cmbPort7);
		}
		protected void OnCombobox8Changed (object sender, EventArgs e)
		{
			if (combobox8.Active == 0)
			{
				txtTerm8.Text = "";
			}
			FillDriversOnCombos(combobox8, cmbPort8);
		}
		protected void OnCombobox9Changed (object sender, EventArgs e)
		{
			if (combobox9.Active == 0)
			{
				txtTerm9.Text = "";
			}
			FillDriversOnCombos(combobox9, cmbPort9);
		}
		protected void OnCombobox10Changed (object sender, EventArgs e)
		{
			if (combobox10.Active == 0)
			{
				txtTerm10.Text = "";
			}
			FillDriversOnCombos(combobox10, cmbPort10);
		}
		protected void OnCombobox11Changed (object sender, EventArgs e)
		{
			if (combobox11.Active == 0)
			{
				txtTerm11.Text = "";
			}
			FillDriversOnCombos(combobox11, cmbPort11);
		}
		protected void OnCombobox12Changed (object sender, EventArgs e)
		{
			if (combobox12.Active == 0)
			{
				txtTerm12.Text = "";
			}
			FillDriversOnCombos(combobox12, cmbPort12);
		}
		protected void OnCombobox13Changed (object sender, EventArgs e)
		{
			if (combobox13.Active == 0)
			{
				txtTerm13.Text = "";
			}
			FillDriversOnCombos(combobox13, cmbPort13);
		}
		protected void OnCombobox14Changed (object sender, EventArgs e)
		{
			if (combobox14.Active == 0)
			{
				txtTerm14.Text = "";
			}
			FillDriversOnCombos(combobox14, cmbPort14);
		}
		protected void OnCombobox15Changed (object sender, EventArgs e)
		{
			if (combobox15.Active == 0)
			{
				txtTerm15.Text = "";
			}
			FillDriversOnCombos(combobox15, cmbPort15);
		}
		protected void OnCombobox16Changed (object sender, EventArgs e)
		{
			if (combobox16.Active == 0)
			{
				txtTerm16.Text = "";
			}
			FillDriversOnCombos(combobox16, cmbPort16);
		}
		protected void OnCombobox17Changed (object sender, EventArgs e)
		{
			if (combobox17.Active == 0)
			{
				txtTerm17.Text = "";
			}
			FillDriversOnCombos(combobox17, cmbPort17);
		}
		protected void OnCombobox18Changed (object sender, EventArgs e)
		{
			if (combobox18.Active == 0)
			{
				txtTerm18.Text = "";
			}
			FillDriversOnCombos(combobox18, cmbPort18);
		}
		protected void OnCombobox19Changed (object sender, EventArgs e)
		{
			if (combobox19.Active == 0)
			{
				txtTerm19.Text = "";
			}
			FillDriversOnCombos(combobox19, cmbPort19);
		}
		/// <summary>
		/// Row 20 closes the 1-to-20 numbering that InitializeControls and ClearAll also walk
		/// through.
		/// </summary>
		protected void OnCombobox20Changed (object sender, EventArgs e)
		{
			if (combobox20.Active == 0)
			{
				txtTerm20.Text = "";
			}
			FillDriversOnCombos(combobox20, cmbPort20);
		}

		/// <summary>
		/// Closing the window destroys it together with its widgets, so the values typed into the
		/// rows go with it and the window cannot be shown again.
		/// </summary>
		protected void OnDeleteEvent(object o, DeleteEventArgs args)
		{
			Destroy();
		}
		/// <summary>
		/// Must run once before any LoadPrinter call, because it is the place here that adds items
		/// to the driver combos and the loaders select an item by index. AppendText adds without
		/// clearing, so a second call would list each driver twice, and a stored DriverId would
		/// still point into the first copy.
		/// </summary>
		public void InitializeControls()
		{

			// Every combo receives the list in the same order, so an index means the same driver
			// in every row. For example, with a three-entry list, DriverId 2 picks the third entry
			// in any row.
			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox1.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			// Selecting index 0 right after filling gives every row the first driver as its
			// starting value, the same value ClearAll restores.
			combobox1.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox2.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox2.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox3.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox3.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox4.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox4.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox5.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox5.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox6.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox6.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox7.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox7.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox8.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox8.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox9.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox9.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox10.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox10.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox11.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox11.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox12.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox12.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox13.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox13.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox14.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox14.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox15.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox15.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox16.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox16.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox17.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox17.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox18.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox18.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox19.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			combobox19.Active = 0;

			for (int idx = 0; idx < GlobalVars.KitchenPrintersDriversList.Length; idx++){
				combobox20.AppendText(GlobalVars.KitchenPrintersDriversList[idx]);}
			// The twenty blocks differ only in the widget number. Row 20 is filled last.
			combobox20.Active = 0;
		}
		/// <summary>
		/// Resets all twenty rows to defaults without touching the database. A LoadPrinter call
		/// afterwards overwrites a row only when its query returns a record, so slots with no
		/// record keep these defaults.
		/// </summary>
		public void ClearAll()
		{
			// The default description is the text Language.Translate returns for 4025 followed by
			// the row number, so a translation T gives "T1" for row 1 and "T20" for row 20. The
			// loaders build the same text as their SQL fallback, so an unnamed printer looks the
			// same either way.
			txtDescr1.Text = Language.Translate(4025) + "1";
			txtDescr2.Text = Language.Translate(4025) + "2";
			txtDescr3.Text = Language.Translate(4025) + "3";
			txtDescr4.Text = Language.Translate(4025) + "4";
			txtDescr5.Text = Language.Translate(4025) + "5";
			txtDescr6.Text = Language.Translate(4025) + "6";
			txtDescr7.Text = Language.Translate(4025) + "7";
			txtDescr8.Text = Language.Translate(4025) + "8";
			txtDescr9.Text = Language.Translate(4025) + "9";
			txtDescr10.Text = Language.Translate(4025) + "10";
			txtDescr11.Text = Language.Translate(4025) + "11";
			txtDescr12.Text = Language.Translate(4025) + "12";
			txtDescr13.Text = Language.Translate(4025) + "13";
			txtDescr14.Text = Language.Translate(4025) + "14";
			txtDescr15.Text = Language.Translate(4025) + "15";
			txtDescr16.Text = Language.Translate(4025) + "16";
			txtDescr17.Text = Language.Translate(4025) + "17";
			txtDescr18.Text = Language.Translate(4025) + "18";
			txtDescr19.Text = Language.Translate(4025) + "19";
			txtDescr20.Text = Language.Translate(4025) + "20";

			// Assigning Active = 0 to a combo already at 0 raises no changed signal, so the
			// handlers cannot be relied on to clear terminals here. That is why the terminal
			// entries are emptied explicitly below.
			combobox1.Active = 0;
			combobox2.Active = 0;
			combobox3.Active = 0;
			combobox4.Active = 0;
			combobox5.Active = 0;
			combobox6.Active = 0;
			combobox7.Active = 0;
			combobox8.Active = 0;
			combobox9.Active = 0;
			combobox10.Active = 0;
			combobox11.Active = 0;
			combobox12.Active = 0;
			combobox13.Active = 0;
			combobox14.Active = 0;
			combobox15.Active = 0;
			combobox16.Active = 0;
			combobox17.Active = 0;
			combobox18.Active = 0;
			combobox19.Active = 0;
			combobox20.Active = 0;
            			
			// Done after the driver resets, so whatever those resets trigger, every terminal entry
			// ends this method empty.
			txtTerm1.Text = "";
			txtTerm2.Text = "";
			txtTerm3.Text = "";
			txtTerm4.Text = "";
			txtTerm5.Text = "";
			txtTerm6.Text = "";
			txtTerm7.Text = "";
			txtTerm8.Text = "";
			txtTerm9.Text = "";
			txtTerm10.Text = "";
			txtTerm11.Text = "";
			txtTerm12.Text = "";
			txtTerm13.Text = "";
			txtTerm14.Text = "";
			txtTerm15.Text = "";
			txtTerm16.Text = "";
			txtTerm17.Text = "";
			txtTerm18.Text = "";
			txtTerm19.Text = "";
			txtTerm20.Text = "";
            			
			// Every port gets the same default text. It is written after the driver resets, so it
			// is the last value these entries receive in this method.
			cmbPort1.Entry.Text = "XCOM1";
			cmbPort2.Entry.Text = "XCOM1";
			cmbPort3.Entry.Text = "XCOM1";
			cmbPort4.Entry.Text = "XCOM1";
			cmbPort5.Entry.Text = "XCOM1";
			cmbPort6.Entry.Text = "XCOM1";
			cmbPort7.Entry.Text = "XCOM1";
			cmbPort8.Entry.Text = "XCOM1";
			cmbPort9.Entry.Text = "XCOM1";
			cmbPort10.Entry.Text = "XCOM1";
			cmbPort11.Entry.Text = "XCOM1";
			cmbPort12.Entry.Text = "XCOM1";
			cmbPort13.Entry.Text = "XCOM1";
			cmbPort14.Entry.Text = "XCOM1";
			cmbPort15.Entry.Text = "XCOM1";
			cmbPort16.Entry.Text = "XCOM1";
			cmbPort17.Entry.Text = "XCOM1";
			cmbPort18.Entry.Text = "XCOM1";
			cmbPort19.Entry.Text = "XCOM1";
			cmbPort20.Entry.Text = "XCOM1";
            							
			// Layout defaults to Constant.DOKProductionOrder as given, without the
			// Constant.PathDocLayout removal the loaders apply to stored values.
			txtLayout1.Text = Constant.DOKProductionOrder;
			txtLayout2.Text = Constant.DOKProductionOrder;
			txtLayout3.Text = Constant.DOKProductionOrder;
			txtLayout4.Text = Constant.DOKProductionOrder;
			txtLayout5.Text = Constant.DOKProductionOrder;
			txtLayout6.Text = Constant.DOKProductionOrder;
			txtLayout7.Text = Constant.DOKProductionOrder;
			txtLayout8.Text = Constant.DOKProductionOrder;
			txtLayout9.Text = Constant.DOKProductionOrder;
			txtLayout10.Text = Constant.DOKProductionOrder;
			txtLayout11.Text = Constant.DOKProductionOrder;
			txtLayout12.Text = Constant.DOKProductionOrder;
			txtLayout13.Text = Constant.DOKProductionOrder;
			txtLayout14.Text = Constant.DOKProductionOrder;
			txtLayout15.Text = Constant.DOKProductionOrder;
			txtLayout16.Text = Constant.DOKProductionOrder;
			txtLayout17.Text = Constant.DOKProductionOrder;
			txtLayout18.Text = Constant.DOKProductionOrder;
			txtLayout19.Text = Constant.DOKProductionOrder;
			txtLayout20.Text = Constant.DOKProductionOrder;
		}
		/// <summary>
		/// Reads printer slot 1 into row 1. XConfigPrinters is filtered to Id 1, and XConfig is
		/// left-joined on its own Id 1, so the description always comes from that single XConfig
		/// row's Printer1 column.
		/// </summary>
		public void LoadPrinter1()
		{
            try
            {
				DataRow row1;
                string sql;
				// The statement is built by concatenation, and the only text spliced in is the
				// translated fallback. Doubling its single quotes keeps it a valid SQL string
				// literal: a translation A'B becomes 'A''B1'.
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer1,'"+Language.Translate(4025).Replace("'", "''") + "1') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 1; ";

				// When GetDataRow returns null, the code skips every assignment and row 1 keeps
				// what it held before, for example ClearAll's defaults.
				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					// ifnull covers two cases: Printer1 is null, or no XConfig row with Id 1
					// exists and the left join yields null. Either way the description becomes the
					// translated default plus "1".
					txtDescr1.Text = row1["Description"].ToString();
					// The terminal is written before the driver. Assigning combobox1.Active next
					// can raise the changed signal, and OnCombobox1Changed empties txtTerm1 when
					// the new index is 0.
					txtTerm1.Text = row1["TerminalId"].ToString();
					// ifnull turns a missing DriverId into 0, so ToString yields "0". Without it,
					// DBNull would give empty text, which Convert.ToInt32 rejects with a
					// FormatException. The number is used directly as a list position: DriverId 3
					// selects the fourth entry appended by InitializeControls.
					combobox1.Active = Convert.ToInt32(row1["DriverId"].ToString());
					// A null Port, like a null TerminalId, arrives as empty text through
					// DBNull.ToString rather than as an exception.
					cmbPort1.Entry.Text = row1["Port"].ToString();
					// Replace removes every occurrence of Constant.PathDocLayout, not only a
					// leading one. If it were "L/", a stored "L/order" would show as "order".
					txtLayout1.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				// Any failure, from the query or the conversion, is logged and swallowed. Widgets
				// assigned before the throw keep their new values: a bad DriverId leaves
				// description and terminal loaded but port and layout unchanged.
				Log.Write(ex);
            }


		}
		/// <summary>
		/// Slot 2 loader. The slot number appears in the XConfig column, the fallback suffix and
		/// the where clause. All three, plus the widget names, must change together when this
		/// method is copied for another slot.
		/// </summary>
		public void LoadPrinter2()
		{
            try
            {
				DataRow row1;
				string sql;
                sql = "Select "+
                "XConfigPrinters.Id as PrinterId, "+
                "ifnull(XConfig.Printer2,'" + Language.Translate(4025).Replace("'", "''") + "2') as Description, "+
                "XConfigPrinters.ConfigId as ConfigId, "+
                "XConfigPrinters.Driver as Driver, "+
                "ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
                "XConfigPrinters.Port as Port, "+
                "XConfigPrinters.ReportConfiguration as Layout, "+
                "XConfigPrinters.Terminal as TerminalId "+
                "from XConfigPrinters "+
                "left join XConfigDocumentsPrinters on "+
                "    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
                "    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
                "left join XConfig on "+
                "    XConfig.Id = 1 "+
                "where  "+
                "    XConfigPrinters.Id = 2; ";
				
				// A null result again leaves row 2 untouched, so calling ClearAll beforehand
				// decides what an unconfigured slot shows.
				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr2.Text = row1["Description"].ToString();
					txtTerm2.Text = row1["TerminalId"].ToString();
					// As in slot 1, txtTerm2 is filled first. A DriverId of 0 that moves the
					// selection can end with txtTerm2 emptied again by OnCombobox2Changed.
					combobox2.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort2.Entry.Text = row1["Port"].ToString();
					txtLayout2.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }

		}
		/// <summary>
		/// Slot 3 loader. Before InitializeControls has run, combobox3 has no items to select, so
		/// keep calls to it behind that method.
		/// </summary>
		public void LoadPrinter3()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer3,'" + Language.Translate(4025).Replace("'", "''") + "3') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 3; ";

				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr3.Text = row1["Description"].ToString();
					txtTerm3.Text = row1["TerminalId"].ToString();
					combobox3.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort3.Entry.Text = row1["Port"].ToString();
					// Only the layout goes through path removal. Description, terminal and port
					// are shown exactly as stored.
					txtLayout3.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }

		}
		/// <summary>
		/// Slot 4 loader. It does not call FillDriversOnCombos itself, so that call happens for the
		/// loaded driver only through the change signal that setting combobox4.Active may raise.
		/// </summary>
		public void LoadPrinter4()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer4,'" + Language.Translate(4025).Replace("'", "''") + "4') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 4; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr4.Text = row1["Description"].ToString();
					txtTerm4.Text = row1["TerminalId"].ToString();
					combobox4.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort4.Entry.Text = row1["Port"].ToString();
					txtLayout4.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				// Each loader has its own try, so a failure in slot 4 is logged and does not stop
				// a caller from going on to later slots.
				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 5 loader. With no XConfig.Printer5 value and a translation T, the description shows
		/// "T5", identical to ClearAll's default for txtDescr5.
		/// </summary>
		public void LoadPrinter5()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer5,'" + Language.Translate(4025).Replace("'", "''") + "5') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 5; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr5.Text = row1["Description"].ToString();
					txtTerm5.Text = row1["TerminalId"].ToString();
					combobox5.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort5.Entry.Text = row1["Port"].ToString();
					txtLayout5.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 6 loader. The driver combo is positioned by DriverId, so reordering
		/// GlobalVars.KitchenPrintersDriversList changes which driver name a stored slot shows.
		/// </summary>
		public void LoadPrinter6()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer6,'" + Language.Translate(4025).Replace("'", "''") + "6') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 6; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr6.Text = row1["Description"].ToString();
					txtTerm6.Text = row1["TerminalId"].ToString();
					combobox6.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort6.Entry.Text = row1["Port"].ToString();
					txtLayout6.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 7 loader. A layout stored outside Constant.PathDocLayout contains nothing to remove
		/// and is shown in full.
		/// </summary>
		public void LoadPrinter7()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer7,'" + Language.Translate(4025).Replace("'", "''") + "7') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 7; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr7.Text = row1["Description"].ToString();
					txtTerm7.Text = row1["TerminalId"].ToString();
					combobox7.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort7.Entry.Text = row1["Port"].ToString();
					txtLayout7.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 8 loader. Nothing checks that the returned PrinterId matches the row being filled,
		/// so the where-clause number and the row-8 widgets must stay in step by hand.
		/// </summary>
		public void LoadPrinter8()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer8,'" + Language.Translate(4025).Replace("'", "''") + "8') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 8; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr8.Text = row1["Description"].ToString();
					txtTerm8.Text = row1["TerminalId"].ToString();
					combobox8.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort8.Entry.Text = row1["Port"].ToString();
					txtLayout8.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 9 loader. It reads the same XConfig row with Id 1 as every other slot; only the
		/// PrinterN column taken from it differs.
		/// </summary>
		public void LoadPrinter9()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer9,'" + Language.Translate(4025).Replace("'", "''") + "9') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 9; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr9.Text = row1["Description"].ToString();
					txtTerm9.Text = row1["TerminalId"].ToString();
					combobox9.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort9.Entry.Text = row1["Port"].ToString();
					txtLayout9.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				Log.Write(ex);
            }
		}
		/// <summary>
		/// Slot 10 loader, the only two-digit slot here. Its fallback description ends in "10",
		/// matching the suffix ClearAll gives txtDescr10.
		/// </summary>
		public void LoadPrinter10()
		{
            try
            {
				DataRow row1;
                string sql;
				sql = "Select "+
				"XConfigPrinters.Id as PrinterId, "+
				"ifnull(XConfig.Printer10,'" + Language.Translate(4025).Replace("'", "''") + "10') as Description, "+
				"XConfigPrinters.ConfigId as ConfigId, "+
				"XConfigPrinters.Driver as Driver, "+
				"ifnull(XConfigPrinters.DriverId,0) as DriverId, "+
				"XConfigPrinters.Port as Port, "+
				"XConfigPrinters.ReportConfiguration as Layout, "+
				"XConfigPrinters.Terminal as TerminalId "+
				"from XConfigPrinters "+
				"left join XConfigDocumentsPrinters on "+
				"    XConfigPrinters.Id = XConfigDocumentsPrinters.Id and "+
				"    XConfigDocumentsPrinters.FunctionName = 'ENVIA' "+
				"left join XConfig on "+
				"    XConfig.Id = 1 "+
				"where  "+
				"    XConfigPrinters.Id = 10; ";


				row1 = RalnoRa.Data.Db.CurrentDatabase.GetDataRow(sql);
				if (row1 != null)
				{
					txtDescr10.Text = row1["Description"].ToString();
					txtTerm10.Text = row1["TerminalId"].ToString();
					combobox10.Active = Convert.ToInt32(row1["DriverId"].ToString());
					cmbPort10.Entry.Text = row1["Port"].ToString();
					txtLayout10.Text = row1["Layout"].ToString().Replace(Constant.PathDocLayout, "");
				}
            }
            catch(Exception ex)
            {

				// Logged and swallowed like the other slots, so the window stays open with
				// whatever row 10 held before the failure.
				Log.Write(ex);
            }
		}

	}
}
