/*
 * Lets the user pick one date or a date range in a modal, undecorated dialog, then builds and
 * prints a shift close report for each day in that range on a background worker. The constructor
 * reads the configuration once and sets both date pickers to the day before the session date. The
 * final date stays locked and follows the initial date until the checkbox is ticked. OK works out
 * the day span, asks for confirmation when it is more than 31 days, shows a spinner, and runs
 * RFDIA once per day on the worker. RFDIA gathers totals and tables, may email a summary, and
 * hands printing and any messages back to the GTK main loop through Application.Invoke.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;

using Gdk;

using Gtk;

using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using static XRest.SkinUtilsUI;

using XRest.Util;

namespace XRest{
    public class RFdiaDG: Gtk.Window {		
		/// <summary>
		/// Start and end of the range that OK processes; finalDate can only be edited while
		/// _cbLinked is checked.
		/// </summary>
		private XDctrDateCalendarWT initialDate;
		private XDctrDateCalendarWT finalDate;

		private Fixed fix;
		private Gtk.Image anim;
		
		private XDctrButtonWT _btClose;
        private XDctrButtonWT _btOk;
		private Gtk.CheckButton _cbLinked;

		/// <summary>
		/// Configuration read once in the constructor; its SessionDate gives the default dates and
		/// the upper limit of the day loop in btOKClicked.
		/// </summary>
		private XConfigBE _xconf;

		/// <summary>
		/// Stays null until the first OK click, and a new worker is made on every OK click;
		/// BtClose_Clicked checks for null before using it.
		/// </summary>
		private BackgroundWorker _bgw;

		public RFdiaDG (Gtk.Window parent) : base (Gtk.WindowType.Toplevel){
			this.Modal = true;
			this.Parent = parent;
			this.TransientFor = parent;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;

			XConfigMemoryHelper configMemoryHelper = new XConfigMemoryHelper();
			// This snapshot is not reloaded later, while RFDIA reads the configuration again for
			// each day it processes.
			_xconf = configMemoryHelper.Get(IniFile.ConfigID);

			initialDate = new XDctrDateCalendarWT();
            // Defaults to the day before the session date, e.g. a session date of the 10th gives
            // the 9th.
            initialDate.Value = _xconf.SessionDate.AddDays(-1);
            initialDate.WidthRequest = ViewUtils.scale(150);
            initialDate.HeightRequest = ViewUtils.scaleHeight(45);
            initialDate.DateChanged += InitialDate_DateChanged;

            Gtk.Label lbInformacao =  new Gtk.Label(Language.Translate(10151));
            SkinUtilsUI.Font.SetLabelFont(lbInformacao, true, SkinUtilsUI.Font.FontSize.H2);

			_cbLinked = new Gtk.CheckButton(Language.Translate(38914));
			_cbLinked.WidthRequest = ViewUtils.scale(100);
			SkinUtilsUI.Font.SetLabelFont((_cbLinked.Children[0] as Gtk.Label), true, SkinUtilsUI.Font.FontSize.Paragraph1);
			// The lambda reads the finalDate field when it runs, and that field is set a few lines
			// below, before ShowAll lets the user toggle anything. Unticking copies the initial
			// date into the final date, so the range falls back to a single day.
			_cbLinked.Toggled += (sender, e) => {
				if (_cbLinked.Active) {
					finalDate.Sensitive = true;
				} else {
					finalDate.Sensitive = false;
					finalDate.Value = initialDate.Value;
				}
			};

			finalDate = new XDctrDateCalendarWT();
			finalDate.Value = _xconf.SessionDate.AddDays(-1);
			finalDate.WidthRequest = ViewUtils.scale(150);
			finalDate.HeightRequest = ViewUtils.scaleHeight(45);
			// Starts locked to match the unticked checkbox; InitialDate_DateChanged keeps it in
			// step until the box is ticked.
			finalDate.Sensitive = false;

            _btOk = new XDctrButtonWT(ButtonType.Ok);
            _btOk.HeightRequest = ViewUtils.scaleHeight(45);
            _btOk.Clicked += btOKClicked;
            _btClose = new XDctrButtonWT(ButtonType.Close);
            _btClose.HeightRequest = ViewUtils.scaleHeight(45);
            _btClose.Clicked += BtClose_Clicked;
			
			fix = new Fixed();
			// The same scaled 400x250 size is used for the Fixed background, the window and the
			// VBox, so changing one means changing all three.
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(400), ViewUtils.scaleHeight(250));
            this.Decorated = false;
            this.SetSizeRequest(ViewUtils.scale(400), ViewUtils.scaleHeight(250));
            this.WindowPosition = WindowPosition.CenterAlways;

            Gtk.VBox vBox = new Gtk.VBox();
            vBox.BorderWidth = 10;
            vBox.SetSizeRequest(ViewUtils.scale(400), ViewUtils.scaleHeight(250));

            vBox.PackStart(lbInformacao, false, true, 5);
            vBox.PackStart(initialDate, false, false, 5);
            vBox.PackStart(_cbLinked, false, true, 5);
			vBox.PackStart(finalDate, false, false, 5);

            Gtk.HBox hBox = new Gtk.HBox();
            hBox.PackEnd(_btOk, false, false, 5);
            hBox.PackEnd(_btClose, false, false, 5);
            vBox.PackEnd(hBox, false, true, 5);

            // The VBox sits inside a Fixed so that btOKClicked can later put the spinner at
            // absolute coordinates over the form.
            fix.Put (vBox, 0, 0);

            this.Add (fix);
			this.ShowAll ();
		}

		/// <summary>
		/// Fixes the dialog to a single given day and locks all three inputs, so only OK and Close
		/// remain usable.
		/// </summary>
		public RFdiaDG(Gtk.Window parent, DateTime dateTime): this(parent) {
			initialDate.Value = dateTime;
			finalDate.Value = dateTime;
			_cbLinked.Sensitive = false;
			initialDate.Sensitive = false;
			finalDate.Sensitive = false;
		}

		/// <summary>
		/// Ignores its date argument and reads initialDate.Value directly; it only copies while the
		/// checkbox is unticked, matching the toggle handler.
		/// </summary>
		void InitialDate_DateChanged (DateTime date)
        {
			if (!_cbLinked.Active) {
				finalDate.Value = initialDate.Value;
			}
        }
		
		/// <summary>
		/// CancelAsync only sets a request that the DoWork loop checks between days, so a day
		/// already inside RFDIA runs to the end even though the window is destroyed straight away.
		/// </summary>
		private void BtClose_Clicked(XDctrButtonWT button){
			if (_bgw != null && _bgw.IsBusy) {
				_bgw.CancelAsync();
				_bgw.Dispose();
			}
			this.Destroy();
        }

        /// <summary>
        /// nDays counts whole days between the date parts, e.g. from the 1st to the 5th gives 4. It
        /// is negative when the final date is before the initial one.
        /// </summary>
        protected void btOKClicked(object sender){
			DateTime selectedFinalDate = finalDate.Value.Date;
			int nDays = selectedFinalDate.Subtract(initialDate.Value.Date).Days;
			
			bool carry = true;
			// A span above 31 days, e.g. 40, asks the user first; answering No stops here and
			// nothing runs.
			if (nDays > 31)
			{
				if (MessageDG.ShowQuestionYesNo(this, "", string.Format(RalnoRa.Utils.Localization.Language.Translate(38913, nDays.ToString()))) == MessageDG.MessageResponse.No)
				{
					carry = false;
				}
			}

			if (carry) {
				anim = new Gtk.Image();
				anim.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(100));
				// Puts the spinner over the form at scaled (150, 95) inside the Fixed; DestroyAnim
				// removes it again.
				fix.Put(anim, ViewUtils.scale(150), ViewUtils.scaleHeight(95));
				anim.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");
				anim.Show();

				// Disabling OK stops a second worker from starting while this one runs; the
				// completion handler turns it back on.
				_btOk.Sensitive = false;

				_bgw = new BackgroundWorker();
				_bgw.WorkerSupportsCancellation = true;
				_bgw.DoWork += (obj, e) => {
					// Equal or reversed dates, where nDays is 0 or less, process only the initial
					// date once.
					if (initialDate.Value.Date >= finalDate.Value.Date)
					{
						RFDIA(initialDate.Value);
					}
					else
					{
						DateTime aux = initialDate.Value;
						// The bound is inclusive, so nDays + 1 days are processed, e.g. nDays 4
						// covers five days starting at the initial date.
						for (int i = 0; i <= nDays; i++)
						{
							// Cancellation is checked before each day, so cancelling never cuts a
							// day's report in half.
							if (_bgw.CancellationPending) {
								e.Cancel = true;
								break;
							}
							RFDIA(aux);
							aux = aux.AddDays(1);
							// Stops once the next day would be after the session date, e.g. with a
							// session date of the 10th a range from the 8th to the 12th processes
							// the 8th, 9th and 10th only.
							if (aux.Date > _xconf.SessionDate.Date) break;
						}
					}
				};
				_bgw.RunWorkerAsync();

				// Completion is handled on the worker's side, so the UI changes are queued onto
				// the GTK main loop with Application.Invoke.
				_bgw.RunWorkerCompleted += (a, b) =>
				{
					Application.Invoke((c, d) =>
					{
						_btOk.Sensitive = true;
						DestroyAnim();
					});
				};
			}
        }

		/// <summary>
		/// Takes the spinner out of the Fixed and destroys it, then ShowAll redraws what is left;
		/// the anim field still points at the destroyed widget afterwards.
		/// </summary>
		private void DestroyAnim() {
			if (anim != null) {
                fix.Remove(anim);
                anim.Destroy();
                fix.ShowAll();
            }
		}
		
		/// <summary>
		/// Builds the shift close report for one day. Every query uses the same date as both start
		/// and end, together with TipoFecho.Shift and the shift read from a fresh configuration.
		/// Because this runs on the worker thread, all printing and dialogs go through
		/// Application.Invoke.
		/// </summary>
		private void RFDIA(DateTime date){
			XConfigMemoryHelper xconfigMemoryHelper = new XConfigMemoryHelper();
            XConfigBE xconf = xconfigMemoryHelper.Get(IniFile.ConfigID);

			try
			{
				decimal totalSales;
				decimal TotalDebit;
				decimal TotalCredit;
				decimal totalServices;
				decimal totalWithoutServices;

				DataTable dtDSR = new System.Data.DataTable();
				DataTable dtResumePayment = new System.Data.DataTable();
				DataTable dtEmployee = new System.Data.DataTable();
				DataTable dtDailyInvoiceResume = new System.Data.DataTable();
				DataTable dtDailyTotalByGroup = new System.Data.DataTable();
				DataTable dtDailyTotalPLU = new System.Data.DataTable();
				DataTable dtDailyTotalPLUMenu = new System.Data.DataTable();
				DataTable dtDailyTotalByTerminals = new System.Data.DataTable();
				DataTable dtDailyTotalByZones = new System.Data.DataTable();
				DataTable dtDailyCanceledDocuments = new System.Data.DataTable();
				DataTable dtDailyCheckingAccountDebit = new System.Data.DataTable();
				DataTable dtDailyCheckingAccountCredit = new System.Data.DataTable();
				DataTable dtDailyTotalOffers = new System.Data.DataTable();
				DataTable dtDailyTotalDocumentsBySeries = new System.Data.DataTable();

				FDiaBO xfdiaBO = new FDiaBO();
				DayCloseManager dayCloseManager = new DayCloseManager();

                // Null columns in the returned row leave the defaults in place: zero documents and
                // empty number and hour strings.
                DataRow dr = xfdiaBO.GetFirstAndLastDocument(
                    date, date, TipoFecho.Shift, xconf.Shift);
                int totalDocuments = 0;
                if (!dr.IsNull("TotalDocuments")) {
                    int.TryParse(dr["TotalDocuments"].ToString(), out totalDocuments);
                }

                string firstStr = string.Empty;
                string lastStr = string.Empty;
                string firstHour = string.Empty;
                string lastHour = string.Empty;
                if (!dr.IsNull("FirstNumber")) firstStr = dr["FirstNumber"].ToString();
                if (!dr.IsNull("LastNumber")) lastStr = dr["LastNumber"].ToString();
                if (!dr.IsNull("FirstHour")) firstHour = dr["FirstHour"].ToString();
                if (!dr.IsNull("LastHour")) lastHour = dr["LastHour"].ToString();

                decimal total;
				decimal TotalConsumida = 0, totalRejected = 0, totalDifferences = 0;
				xfdiaBO.GetTotalSalesNoCC(
				    date, date,	TipoFecho.Shift, xconf.Shift, 
			        out total, out TotalConsumida, out totalDifferences, out totalRejected);
				// The cashier total is the sum of the four outputs, e.g. 100 + 5 + 1 + 2 gives
				// 108.
				decimal totalCachier = total + TotalConsumida + totalDifferences + totalRejected;

				totalWithoutServices = 0;
				totalSales = 0;
				int totalPersons = 0;
				totalServices = 0;
				decimal otherProvisions = 0, totalAdvances = 0;
				dayCloseManager.GetDailyTotals(
				    date, date, TipoFecho.Shift, xconf.Shift, 
			        out totalSales, out totalServices, out totalWithoutServices,
			        out otherProvisions, out totalAdvances
			    );

				decimal totalSalesCashierDocuments = dayCloseManager.TotalSalesCashierDocuments;

				xfdiaBO.GetDailyTotalPersons(date, date, TipoFecho.Shift, xconf.Shift, out totalPersons);

                // This list is passed whole to FDIA_PRINT, so the order of the Add calls decides
                // where each table sits; adding, removing or moving one entry shifts every entry
                // after it.
                List<DataTable> DataTableList = new List<DataTable>();


				// Pagamentos
				dtResumePayment = dayCloseManager.GetPaymentResume(
				    date, date, TipoFecho.Shift, xconf.Shift);
                DataTableList.Add(dtResumePayment);

				//Totais globais por terminal
				dtDailyTotalByTerminals = dayCloseManager.GetDailyTotalByTerminals(
				    date, date, TipoFecho.Shift, xconf.Shift);
                DataTableList.Add(dtDailyTotalByTerminals);

				//Total por funcionario
				dtEmployee = dayCloseManager.GetDailyEmployeeTotal(date, date, TipoFecho.Shift, xconf.Shift);
                DataTableList.Add(dtEmployee);

				//Resumo da taxa IVA
				dtDailyInvoiceResume = dayCloseManager.GetDailyInvoiceTaxResume(
				    date, date, TipoFecho.Shift, xconf.Shift);
                DataTableList.Add(dtDailyInvoiceResume);

				//Total por familias
				dtDailyTotalByGroup = dayCloseManager.GetDailyTotalByItemGroup(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyTotalByGroup);

				//Total por PLU
				dtDailyTotalPLU = dayCloseManager.GetDailyTotalPLU(
				    date, date, TipoFecho.Shift, xconf.Shift);

				// The view belongs to the original PLU table. The first filter keeps sort level 1
				// without ItemType 4, sorted by description; ToTable copies that result into a new
				// table.
				DataView dt_view;
				dt_view = dtDailyTotalPLU.DefaultView;
				dt_view.RowFilter = "ItemSortLevel = 1 and ItemType <> 4";
				dt_view.Sort = "Description, PLU";
				dtDailyTotalPLU = dt_view.ToTable();

				// Reassigning dtDailyTotalPLU above did not touch this view, so the second filter
				// still runs over the original rows and keeps the remaining sort levels for the
				// menu table.
				dt_view.RowFilter = "ItemSortLevel <> 1";
				dt_view.Sort = "ItemType desc, PLU";
				dtDailyTotalPLUMenu = dt_view.ToTable();

				// Only the filtered single-item PLU table is added here; the menu table is added
				// much further down.
				DataTableList.Add(dtDailyTotalPLU);

                
                
				//Total por zonas
				dtDailyTotalByZones = dayCloseManager.GetDailyTotalByZones(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyTotalByZones);

				//Documentos anulados
				dtDailyCanceledDocuments = dayCloseManager.GetDailyCanceledDocuments(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCanceledDocuments);

				TotalDebit = 0;
				dtDailyCheckingAccountDebit = dayCloseManager.GetDailyCheckingAccountDebit(
				    date, date, TipoFecho.Shift, xconf.Shift, out TotalDebit);
				DataTableList.Add(dtDailyCheckingAccountDebit);

				TotalCredit = 0;
				dtDailyCheckingAccountCredit = dayCloseManager.GetDailyCheckingAccountCredit(
				    date, date, TipoFecho.Shift, xconf.Shift, out TotalCredit);
				DataTableList.Add(dtDailyCheckingAccountCredit);

				//Total por ofertas
				dtDailyTotalOffers = dayCloseManager.GetDailyTotalOffers(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyTotalOffers);

				//Total de documentos por serie
				dtDailyTotalDocumentsBySeries = dayCloseManager.GetDailyTotalDocumentsBySeries(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyTotalDocumentsBySeries);

				//Lista de documentos
				dtDSR = dayCloseManager.GetDailyDocumentsSeries(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDSR);

				DataTable dtDailyCxMoneyMovements = dayCloseManager.GetDailyCxMoneyMovements(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCxMoneyMovements);

				DataTable dtDailyCxMovements = dayCloseManager.GetDailyCxMovements(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCxMovements);

				DataTable dtDailyCanceledProdcuts = dayCloseManager.GetDailyCanceledProduts(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCanceledProdcuts);

				DataTable dtDailyAveragePeople = dayCloseManager.GetDailyAveragePeople(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyAveragePeople);

				DataTable dtDiscount = dayCloseManager.GetDailyDiscountByUser(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDiscount);

				DataTable dtCxDif = dayCloseManager.GetDailyCxMovementsDiferences(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtCxDif);

                //table com as somas
				DataTableList.Add(FDiaBO.CreateSumsTable(
                        totalCachier, totalWithoutServices, totalSales, 
                        totalServices, totalAdvances, otherProvisions, 
                        totalSalesCashierDocuments));

				//sumario das tables
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtResumePayment));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalByTerminals));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtEmployee));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalByGroup));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalPLU));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCanceledDocuments));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCheckingAccountDebit));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCheckingAccountCredit));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalOffers));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalDocumentsBySeries));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCxMoneyMovements));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCxMovements));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCanceledProdcuts));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDiscount));
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtCxDif));

				// Utilizadores que gerar pedidos
				DataTable dtDailyCreationEmployeeTotals = dayCloseManager.GetDailyCreationEmployeeTotals(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCreationEmployeeTotals);
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCreationEmployeeTotals));

                //Sumario do Fundo / Fundo piscina
				DataTable dtDailyCxOutingMovements = dayCloseManager.GetDailyCxOutingMovements(
				    date, date, TipoFecho.Shift, xconf.Shift);
                DataTableList.Add(dtDailyCxOutingMovements);
                DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyCxOutingMovements));

				// Splits the filtered PLU rows into ItemType 5 and all others and adds a summary
				// for each. CopyToDataTable throws on an empty sequence, so Clone, which copies
				// only the columns, is used when no row matches.
				DataTableList.Add(
				    xfdiaBO.GetDataTableSumatory(
				        (from x in dtDailyTotalPLU.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) == 5
				         select x).Count() > 0 ?
				        (from x in dtDailyTotalPLU.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) == 5
				         select x).CopyToDataTable() : dtDailyTotalPLU.Clone()));

				DataTableList.Add(
				    xfdiaBO.GetDataTableSumatory(
				        (from x in dtDailyTotalPLU.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) != 5
				         select x).Count() > 0 ?
						(from x in dtDailyTotalPLU.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) != 5
				         select x).CopyToDataTable() : dtDailyTotalPLU.Clone()));

				// Totais agrupados
				DataTable dtResumePaymentGrouped = dayCloseManager.GetPaymentResumeGrouped(dtResumePayment);
				DataTableList.Add(dtResumePaymentGrouped);
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtResumePaymentGrouped));

				// Two empty tables fill the next two positions, so the menu PLU entries that
				// follow keep their place in the list.
				DataTableList.Add(new DataTable());
				DataTableList.Add(new DataTable());

				DataTableList.Add(dtDailyTotalPLUMenu);
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyTotalPLUMenu));

				// Same ItemType 5 split and empty-case Clone as above, this time over the menu PLU
				// table.
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(
				        (from x in dtDailyTotalPLUMenu.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) == 5
				         select x).Count() > 0 ? 
				        (from x in dtDailyTotalPLUMenu.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) == 5
				         select x).CopyToDataTable() : dtDailyTotalPLUMenu.Clone()));

				DataTableList.Add(xfdiaBO.GetDataTableSumatory(
				        (from x in dtDailyTotalPLUMenu.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) != 5
				         select x).Count() > 0 ?
				        (from x in dtDailyTotalPLUMenu.AsEnumerable()
				         where Convert.ToInt32(x["ItemType"]) != 5
				         select x).CopyToDataTable() : dtDailyTotalPLUMenu.Clone()));
					
				// Unlike the other queries, this one takes a single date rather than a start and
				// end pair.
				DataTable dtDradwerAccesses = dayCloseManager.GetDrawerAccesses(
				    date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDradwerAccesses);

				DataTable dtDailyCxMovementsGrouped = dayCloseManager.GetDailyCxMovementsGrouped(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtDailyCxMovementsGrouped);

				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtDailyInvoiceResume));

				//Tabela Totais agrupados pelo numero de movimento
				DataTable dtPaymentResumeDistinctFlow = dayCloseManager.GetPaymentResumeDistinctFlow(
				    date, date, TipoFecho.Shift, xconf.Shift);
				DataTableList.Add(dtPaymentResumeDistinctFlow);
				DataTableList.Add(xfdiaBO.GetDataTableSumatory(dtPaymentResumeDistinctFlow));

				// Email is tried only when CloseDaySendEmail is set. A false result from Send only
				// sets a flag, so the report is still printed.
				bool sendMailError = false;
				if (xconf.CloseDaySendEmail)
				{
					if (!ResumeEmailGenerator.Send(new ResumeEmailData
				    {
						TerminalData = dtResumePayment,
						TotalTerminalData = dtDailyTotalByTerminals,
						EmployeeData = dtEmployee,
						FamiliasData = dtDailyTotalByGroup,
						DiscountsData = dtDiscount,
						TaxasIvaData = dtDailyInvoiceResume,
						TotalSales = totalSales,
						TotalWithoutServices = totalWithoutServices,
						TotalServices = totalServices,
						CanceledDocsData = dtDailyCanceledDocuments,
						CanceledProductsData  = dtDailyCanceledProdcuts,
						AveragePeopleData = dtDailyAveragePeople,
						MoneyMovementsData = dtDailyCxMoneyMovements,
						MovementsData = dtDailyCxMovements,
						MovementsDiferencesData = dtCxDif,
						PLUData = dtDailyTotalPLU,
						PLUMenuData = dtDailyTotalPLUMenu,
						CheckingAccountDebitData = dtDailyCheckingAccountDebit,
						CheckingAccountCreditData = dtDailyCheckingAccountCredit,
						TypeClose = TipoFecho.Shift,
						Date = date,
						TotalCashierDocuments = totalSalesCashierDocuments
					}, xconf, null)) {
						sendMailError = true;
					}
				}
		
				// Printing is queued on the GTK main loop, and each processed day queues its own
				// print. The total value is shown as well only when CloseMessages is enabled for
				// the terminal.
				Application.Invoke((a, b) =>
				{
					ItemsSelectionWT.GetInstance().FDIA_PRINT(
                        TipoFecho.Shift, DataTableList, date, totalDocuments,
					    firstStr, lastStr, totalSales, firstHour, lastHour,
					    totalCachier, TotalDebit, TotalCredit, totalServices,
					    totalWithoutServices, xconf, totalPersons,
						0, 0, 0, 
						true, 0, 0);
				    if (IniFile.TerminalConfiguration.CloseMessages) {
					    ItemsSelectionWT.GetInstance().SetTotalValue(totalSales);
					}
				});

				// The mail error message is queued after the print, so it appears once the print
				// call has run.
				if (sendMailError) {
					Application.Invoke((a, b) =>
					{
						MessageDG.ShowExclamation(this, Language.Translate(12225),
						    Language.Translate(35902));
					});
				}
            }
			catch (Exception ex)
			{
				// Any failure while building this day is logged and shown on the main loop.
				// Because the exception is caught here, the DoWork loop goes on to the next day.
				Application.Invoke((a, b) =>
				{
					Log.Write(ex.Message);
					MessageDG.ShowExclamation(null, Constant.ApplicationName, ex.Message);
				});
			}
        }
    }
}
