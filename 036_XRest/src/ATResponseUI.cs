/*
 * Shows the transport documents of a date range in a tickable grid and lets the user act on them:
 * filter by whether an AT code is set, export, send through a web service, read an AT response
 * file (xml or zip), assign a code by hand, print a code report and change load/unload data.
 * movementOfGoodsList keeps the full result of the last load, and the grid shows that list or a
 * filtered view of it, so most actions work on the rows currently shown. The constructor must call
 * MyBuild before loading, because the load reads the calendars and fills the grid that MyBuild
 * creates. Both sub-dialogs are stored in the single win field. HandleDeleteEvent closes whichever
 * was opened last and reloads the grid.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using Ionic.Zip;
using System.Xml.Serialization;
using System.Data;

using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Data.Document;
using RalnoRa.Data.Providers;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest {
	/// <summary>
	/// Gestão dos Documentos de Transporte para o SAFT
	/// </summary>
	public class ATResponseUI : Gtk.Dialog {
		/// <summary>
		/// Path picked in the file chooser. When a zip is confirmed it is replaced by the path of
		/// the extracted xml, and HandleOkBtClicked reads the file from here.
		/// </summary>
		private string _specificPath;
		/// <summary>
		/// Created by ATResponseWindow. It only displays the chosen path, because HandleOkBtClicked
		/// reads _specificPath and not this entry's text.
		/// </summary>
		private Gtk.Entry _EntryFileName;
		/// <summary>
		/// Result log of the response-file sub-dialog. It stays null until ATResponseWindow has
		/// run, which is why HandleFileSearchClicked checks it.
		/// </summary>
		private Gtk.TextView _textView;
		/// <summary>
		/// Used as the owner of the error messages shown by HandleOkBtClicked.
		/// </summary>
		private Gtk.Window parentWindow;
		/// <summary>
		/// The two calendars bound every load (constructor, refresh, web-service body query) and
		/// are passed on to the SAFT export.
		/// </summary>
		private XDctrDateCalendarWT initialCalendar;
		private XDctrDateCalendarWT finalCalendar;
		private XDctrButtonWT refreshBt;
		/// <summary>
		/// The two filter boxes are kept mutually exclusive by their Toggled handlers. With neither
		/// ticked the grid shows the full list.
		/// </summary>
		private Gtk.CheckButton cbFilterWithAtDocCode;
		private Gtk.CheckButton cbFilterWithoutAtDocCode;
		private XDctrButtonWT saftExportBt;
		private XDctrButtonWT webServiceBt;
		private XDctrButtonWT responseATBt;
		private XDctrButtonWT manualATDocCodeBt;
		private XDctrButtonWT printAtCodesBt;
		private XDctrButtonWT changeLoadUnloadData;
		private XDctrButtonWT closeBt;
		/// <summary>
		/// Progress text shown while the web-service send runs.
		/// </summary>
		private Gtk.Label _lbStatus;
		/// <summary>
		/// Ticks or unticks every shown row. Its label also shows how many rows are ticked.
		/// </summary>
		private Gtk.CheckButton _chSelectAll;

		/// <summary>
		/// Full, unfiltered result of the last load. Filters build their views from it, and manual
		/// assignment checks for duplicate codes against it.
		/// </summary>
		private List<DocumentHeaderBE> movementOfGoodsList;
		public XDctrListView<DocumentHeaderBE> InvoiceGridList;

		/// <summary>
		/// Holds whichever sub-dialog (manual code or response file) was opened last.
		/// </summary>
		private Gtk.Dialog win;

		public ATResponseUI(Gtk.Window parent) {
			this.Decorated			= false;
			this.parentWindow		= parent;
			this.TransientFor		= parent;
			this.WindowPosition		= Gtk.WindowPosition.CenterAlways;
			this.Modal				= true;

			// Must come first, because the load below reads initialCalendar, finalCalendar and
			// InvoiceGridList.
			this.MyBuild();

			// When this check fails the constructor returns before loading and before ShowAll, so
			// the dialog is not shown from here.
			if (!FunctionValidation.ValidateFunctionActiveProtection()) {
				MessageDG.ShowInfo(this, Constant.ApplicationName, SolroMex.GetActiveProtectionRestrictionMessage());
				return;
			}

			try {
				var docProvider			= new SaftDocumentProvider();
				// With the defaults set in MyBuild this loads the current month, from day 1 to its
				// last day.
				this.movementOfGoodsList= docProvider.GetMovementOfGoods(this.initialCalendar.Value, this.finalCalendar.Value, Constant.SoftwareCertificateNumber);
				if (this.movementOfGoodsList != null) {
					this.InvoiceGridList.ModifyList(this.movementOfGoodsList);
				}
			}
			catch (System.Exception ex) {
				// A failed load is only logged, and the dialog still opens with an empty grid.
				Log.Write(ex);
			}

			this.ShowAll();
		}

		private void MyBuild() {
			// The ini value is compared in upper case, so any casing of fullscreen matches.
			if (IniFile.ScreenMode.ToUpper() == "FULLSCREEN") {
				this.Fullscreen();
			}

			this.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

			Gtk.Fixed backgroundFixed = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(backgroundFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

			Gtk.VBox vBoxMain   = new Gtk.VBox();
			Gtk.VBox vBoxButtons= new Gtk.VBox();

			Gtk.HBox hBoxMain = new Gtk.HBox();
			hBoxMain.BorderWidth = (uint)ViewUtils.scaleHeight(10);
			hBoxMain.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
			hBoxMain.PackStart(vBoxMain   , true, true, 10);
			hBoxMain.PackStart(vBoxButtons, true, true, 10);
			backgroundFixed.Put(hBoxMain, 0, 0);

			this.VBox.Add(backgroundFixed);
			
			//Inicio dos setleccionadores de datas e filtros
			this.initialCalendar = new XDctrDateCalendarWT();
			DateTime date = DateTime.Now;
			// Keeps year and month and resets the day, so the start is the first day of the
			// current month at midnight.
			date = new DateTime(date.Year, date.Month, 1);
			this.initialCalendar.Value = date;

			this.finalCalendar = new XDctrDateCalendarWT();
			DateTime date2 = DateTime.Now;
			// DaysInMonth picks the last day, e.g. 29 for February in a leap year and 30 for a
			// 30-day month. The time is midnight.
			date2 = new DateTime(date2.Year, date2.Month, DateTime.DaysInMonth(date2.Year, date2.Month));
			this.finalCalendar.Value = date2;

			this.refreshBt = new XDctrButtonWT(ButtonType.Refresh);
			this.refreshBt.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(this.OnRefreshBtClickedHandler);

			Gtk.VBox vBoxCheckButtonsFilters = new Gtk.VBox();

			cbFilterWithoutAtDocCode = new Gtk.CheckButton("Documentos sem código atribuído");
			cbFilterWithoutAtDocCode.Active = false;
			this.cbFilterWithoutAtDocCode.Toggled += HandleWithoutAtDocCodeToggled;

			cbFilterWithAtDocCode = new Gtk.CheckButton("Documentos com código atribuído");
			cbFilterWithAtDocCode.Active = false;
			this.cbFilterWithAtDocCode.Toggled += HandleWithAtDocCodeToggled;

			vBoxCheckButtonsFilters.PackStart(cbFilterWithoutAtDocCode, false, false, 2);
			vBoxCheckButtonsFilters.PackStart(cbFilterWithAtDocCode, false, false, 2);

			Gtk.Label titleLbl = new Gtk.Label("Comunicação de Documentos de Transporte");
			SkinUtilsUI.Font.SetLabelFont(titleLbl, false, SkinUtilsUI.Font.FontSize.H1);
			vBoxMain.PackStart(titleLbl, true, true, 10);

			Gtk.HBox hBoxFilters = new Gtk.HBox();
			hBoxFilters.PackStart(this.initialCalendar, false, false, 10);
			hBoxFilters.PackStart(this.finalCalendar, false, false, 10);
			hBoxFilters.PackStart(this.refreshBt, false, false, 10);
			hBoxFilters.PackStart(vBoxCheckButtonsFilters, false, false, 10);
			vBoxMain.PackStart(hBoxFilters, true, true, 10);

			_chSelectAll = new Gtk.CheckButton();
			_chSelectAll.CanFocus = false;
			_chSelectAll.HasFocus = false;
			// Sets Signed on every row currently in the grid, which may be a filtered view, and
			// hands the list back to ModifyList so the tick column redraws. Unticking clears the
			// flags and the label.
			_chSelectAll.Toggled += delegate {

				List<DocumentHeaderBE> list = null;

				if (_chSelectAll.Active) {
					if (InvoiceGridList.ObjectList != null) {
						// The Select lambda sets the flag as a side effect. ToList forces it to
						// run for every row.
						list = InvoiceGridList.ObjectList.Select(o => { o.Signed = true; return o; }).ToList();
						_chSelectAll.Label = list.Count + " documentos selecciondados";
					}
				}
				else {
					if (InvoiceGridList.ObjectList != null) {
						list = InvoiceGridList.ObjectList.Select(o => { o.Signed = false; return o; }).ToList();
						_chSelectAll.Label = string.Empty;
					}
				}

				if (list != null) {
					this.InvoiceGridList.ModifyList(list);
				}
			};

			Gtk.HBox hBoxSelectAll = new Gtk.HBox();
			hBoxSelectAll.PackStart(_chSelectAll, false, false, 10);

			vBoxMain.PackStart(hBoxSelectAll, true, true, 2);

			// Empty placeholder so the grid can be built before the constructor loads real data.
			this.movementOfGoodsList = new List<DocumentHeaderBE>();
			// Each spec reads as header text, property name and alignment. The first column has a
			// blank header and shows the Signed tick.
			this.InvoiceGridList = new XDctrListView<DocumentHeaderBE>(
				this.movementOfGoodsList,
				new string[] {
					" ,Signed,left",
					"Documento,DocumentIdentifier,left",
					"Estado,InvoiceStatus,left",
					"Entidade,EntityDescription,left",
					"Carga,LoadPlaceDate,left",
					"Descarga,UnloadPlaceDate,left",
					"Código AT,ATDocCodeId,left"
				}
			);
			// One flag per column, in the order above. Only the tick column can be edited.
			this.InvoiceGridList.EditableColumns                = new bool[] { true, false, false, false, false, false, false };
			this.InvoiceGridList.Sortable                       = true;
			this.InvoiceGridList.FontSize						= ViewUtils.scaleHeight(12);
			this.InvoiceGridList.ShowLineColor					= true;
			this.InvoiceGridList.GrideLines						= Gtk.TreeViewGridLines.None;
			this.InvoiceGridList.SetScrollBarPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Automatic);
			this.InvoiceGridList.SetSizeRequest(ViewUtils.scale(680), ViewUtils.scaleHeight(600));
			this.InvoiceGridList.RowActivated					+= this.HandleRowActivated;
			this.InvoiceGridList.ObjectChange					+= this.HandlerInvoiceGridObjectChanged;

			// Keys are 0-based column indexes, so 4 and 5 are the Carga and Descarga columns,
			// shown with date and time.
			Dictionary<int, string> formats                     = new Dictionary<int, string>();
			formats.Add(4, "{0:yyyy-MM-dd HH:mm:ss}");
			formats.Add(5, "{0:yyyy-MM-dd HH:mm:ss}");
			this.InvoiceGridList.SetColumnsFormat(formats);

			vBoxMain.PackStart(this.InvoiceGridList, true, true, 10);

			Gtk.Label buttonsLbl = new Gtk.Label("Acções");
			SkinUtilsUI.Font.SetLabelFont(buttonsLbl, false, SkinUtilsUI.Font.FontSize.H1);
			vBoxButtons.PackStart(buttonsLbl, false, false, 10);
			Gtk.EventBox eventBox = new Gtk.EventBox();
			eventBox.VisibleWindow = false;
			eventBox.HeightRequest = ViewUtils.scaleHeight(80);
			vBoxButtons.PackStart(eventBox, false, false, 10);
			
			this.saftExportBt               = new XDctrButtonWT();
			this.saftExportBt.SetSizeRequest(150, 45);
			this.saftExportBt.Text			= "Comunicação SAFT(PT)";
			this.saftExportBt.Clicked		+= this.OnSaftBtClickedHandler;
			vBoxButtons.PackStart(this.saftExportBt, false, false, 10);

            // The web-service button is created only when the program line is not PRO_LIC.
            // Otherwise webServiceBt stays null.
            if (SolroMex.XDProgramLine != RalnoRa.License.XDProgLine.PRO_LIC)
            {
                this.webServiceBt = new XDctrButtonWT();
                this.webServiceBt.SetSizeRequest(150, 45);
                this.webServiceBt.Text = "Comunicação por WebService";
                this.webServiceBt.Clicked += this.OnWebServiceBtClicked;
                vBoxButtons.PackStart(this.webServiceBt, false, false, 10);
            }

			this.responseATBt               = new XDctrButtonWT();
			this.responseATBt.SetSizeRequest(150, 45);
			this.responseATBt.Text			= "Ficheiro de resposta AT";
			this.responseATBt.Clicked		+= this.OnResponseAtBtClickedHandler;
			vBoxButtons.PackStart(this.responseATBt, false, false, 10);

			this.manualATDocCodeBt          = new XDctrButtonWT();
			this.manualATDocCodeBt.SetSizeRequest(150, 45);
			this.manualATDocCodeBt.Text		= "Atribuição Manual";
			this.manualATDocCodeBt.Clicked	+= this.OnManualATDocCodeBtClickedHandler;
			vBoxButtons.PackStart(this.manualATDocCodeBt, false, false, 10);

			this.printAtCodesBt          = new XDctrButtonWT();
			this.printAtCodesBt.SetSizeRequest(150, 45);
			this.printAtCodesBt.Text		= "Imprimir Códigos AT";
			this.printAtCodesBt.Clicked	+= this.OnPrintCodesBtClickedHandler;
			vBoxButtons.PackStart(this.printAtCodesBt, false, false, 10);

			this.changeLoadUnloadData                   = new XDctrButtonWT();
			this.changeLoadUnloadData.SetSizeRequest(150, 45);
			this.changeLoadUnloadData.Text				= "Alterar Carga/Descarga";
			this.changeLoadUnloadData.Clicked			+= this.OnChangeLoadUnloadDataBtClickedHandler;
			vBoxButtons.PackStart(this.changeLoadUnloadData, false, false, 10);

			_lbStatus = new Gtk.Label();
			_lbStatus.SetSizeRequest(150, 45);
			vBoxButtons.PackStart(_lbStatus, false, false, 10);
			this.closeBt = new XDctrButtonWT(ButtonType.Close);
			// Closing destroys the whole dialog.
			this.closeBt.Clicked += delegate { this.Destroy(); };
			vBoxButtons.PackEnd(this.closeBt, false, false, 10);
		}

		/// <summary>
		/// Turning this filter on first unticks the other box. If that box was on, its handler runs
		/// and shows the full list, and this handler then replaces it with the filtered list.
		/// </summary>
		protected void HandleWithoutAtDocCodeToggled(object sender, EventArgs e) {
			try {
				if(cbFilterWithoutAtDocCode.Active) {
					cbFilterWithAtDocCode.Active = false;

					// Keeps headers whose ATDocCodeId is null or empty. Every kept header is
					// unticked, so no tick survives on a row the filter changed.
					var list = this.movementOfGoodsList.Where(header => string.IsNullOrEmpty(header.ATDocCodeId)).Select(header => { header.Signed = false; return header; }).ToList();
					if(list != null) {
						this.InvoiceGridList.ModifyList(list);
					}
					else {
						this.InvoiceGridList.ModifyList(new List<DocumentHeaderBE>());
					}
				}
				else {
					// Turning the filter off shows the whole loaded list, with all ticks cleared.
					this.InvoiceGridList.ModifyList(this.movementOfGoodsList.Select(header => { header.Signed = false; return header; }).ToList());
				}

				// If select-all was on, setting it off fires its handler, which unticks the shown
				// rows again. The label is cleared either way.
				_chSelectAll.Active = false;
				_chSelectAll.Label = string.Empty;
			}
			catch (System.Exception ex) {
				Log.Write(ex.ToString());
			}
		}

		/// <summary>
		/// Runs after a cell edit. It counts ticked rows in the shown list, e.g. 3 ticked gives "3
		/// documentos selecciondados" and 0 gives an empty label.
		/// </summary>
		protected void HandlerInvoiceGridObjectChanged(int line, string propName, DocumentHeaderBE obj) {
			try {
				int countSigned = 0;
				if (InvoiceGridList.ObjectList != null) {
					countSigned = InvoiceGridList.ObjectList.Count(header => { return header.Signed; });
				}

				this._chSelectAll.Label = (countSigned > 0) ? countSigned.ToString() + " documentos selecciondados" : string.Empty;
			}
			catch (System.Exception ex) {
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Mirror of HandleWithoutAtDocCodeToggled: it keeps only headers that already have an AT
		/// code and unticks the other filter box.
		/// </summary>
		protected void HandleWithAtDocCodeToggled(object sender, EventArgs e) {
			try {
				if(cbFilterWithAtDocCode.Active) {
					cbFilterWithoutAtDocCode.Active = false;

					var list = this.movementOfGoodsList.Where(header => !string.IsNullOrEmpty(header.ATDocCodeId)).Select(header => { header.Signed = false; return header; }).ToList();
					if(list != null) {
						this.InvoiceGridList.ModifyList(list);
					}
					else {
						this.InvoiceGridList.ModifyList(new List<DocumentHeaderBE>());
					}
				}
				else {
					this.InvoiceGridList.ModifyList(this.movementOfGoodsList.Select(header => { header.Signed = false; return header; }).ToList());
				}

				_chSelectAll.Active = false;
				_chSelectAll.Label = string.Empty;
			}
			catch (System.Exception ex) {
				Log.Write(ex.ToString());
			}
		}

		/// <summary>
		/// The document is taken from SelectedRow, not from the line argument. Its relations are
		/// rebuilt before the print question so the printout can show them.
		/// </summary>
		protected void HandleRowActivated(int line, Gtk.TreeViewColumn column) {

			DocumentHeaderBE seletedDocHeader	= InvoiceGridList.ObjectList[this.InvoiceGridList.SelectedRow];

			var docRefProvider = new DocumentReferenceProvider();

			// References are looked up by the document's Guid. When there are none, the else
			// branch falls back to a lookup by number, series and type.
			var docRefList = docRefProvider.GetAllForDocument(seletedDocHeader.Guid);

			if (docRefList != null && docRefList.Count > 0) {

				seletedDocHeader.RelationDocumentsList	= new List<DocumentsRelationsBE>();

				foreach (var item in docRefList) {
					DocumentsRelationsBE relation = new DocumentsRelationsBE();

					relation.RelatedDocumentTypeId		= item.OriginDocIdentifier.TypeEntity.Id;
					relation.RelatedSerieId				= item.OriginDocIdentifier.Series;
					relation.RelatedNumber				= item.OriginDocIdentifier.Number;
					relation.RelatedKeyId				= item.OriginDocIdentifier.TypeEntity.KeyId;
					relation.RelatedCreationDate		= item.OriginDocIdentifier.CreationDate;

					relation.DocumentTypeId				= item.DestinationDocIdentifier.TypeEntity.Id;
					relation.SerieId					= item.DestinationDocIdentifier.Series;
					relation.Number						= item.DestinationDocIdentifier.Number;

					// Two references with the same origin type, series and number add only one
					// relation, the first one met.
					if (!seletedDocHeader.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId &&
						x.RelatedSerieId == relation.RelatedSerieId &&
						x.RelatedNumber == relation.RelatedNumber)) {
						
						seletedDocHeader.RelationDocumentsList.Add(relation);
					}
				}
			}
			else {
				seletedDocHeader.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(seletedDocHeader.Number, seletedDocHeader.SerieId, seletedDocHeader.DocumentTypeId);
			}

			if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, "Deseja imprimir o documento?") == MessageDG.MessageResponse.Yes) {

				SalesDocumentProvider provider					= new SalesDocumentProvider();
				// Single throws unless exactly one configured type has this id.
				XConfigDocumentsTypesBE currentDocumentTypeObject	= GlobalVars.GlobalListXConfigDocumentsTypes.Single(d => d.Id == seletedDocHeader.DocumentTypeId);
				XConfigDocumentsSeriesBE xConfigDocumentsSeriesBE	= new DocumentSeriesProvider().Get(seletedDocHeader.SerieId);


				// Type 1 prints through the newest visible report named "FCONTA," plus the type
				// KeyId for this terminal. Any other value prints through XCPrintSystem.
				if (currentDocumentTypeObject.PrintSystemType == 1) {
					try {
						SyvoVansUtil.Print(
							new ReportProvider().GetAll(IniFile.Terminal).LastOrDefault(r => r.Name.Equals("FCONTA," + currentDocumentTypeObject.KeyId) && r.Visible),
							seletedDocHeader,
							provider.GetAllDocumentBodyOf(seletedDocHeader.DocumentTypeId, seletedDocHeader.SerieId, seletedDocHeader.Number, (seletedDocHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys")),
							currentDocumentTypeObject,
							xConfigDocumentsSeriesBE,
							eInvoicingReprint: true);
					}
					catch (Exception ex) {
						Log.Write(ex);
					}
				}
				else {
					List<DocumentBodyBE> documentBodyList = provider.GetAllDocumentBodyOf(seletedDocHeader.DocumentTypeId, seletedDocHeader.SerieId, seletedDocHeader.Number, (seletedDocHeader.Deleted ? "DocBodysCanceled" : "DocumentsBodys"));
					try {
						// Deleted documents are printed from the canceled header and body tables,
						// with translated text 5040 and the flag set to true.
						if (seletedDocHeader.Deleted) {
							XCPrintSystem.PrintFunctionFCONTA(
								IniFile.Terminal,
								seletedDocHeader,
								documentBodyList,
								decimal.Zero,
								decimal.Zero,
								"DocBodysCanceled",
								Language.Translate(5040),
								true,
								"DocHeadersCanceled",
								xConfigDocumentsSeriesBE,
								currentDocumentTypeObject,
								SaleZoneAreaObjectBO.GetInstance().DbSelect(seletedDocHeader.SaleZoneAreaObjectId),
								MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber),
								GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == seletedDocHeader.EntityKeyId));
						}
						else {
							XCPrintSystem.PrintFunctionFCONTA(
								IniFile.Terminal,
								seletedDocHeader,
								documentBodyList,
								decimal.Zero,
								decimal.Zero,
								"DocumentsBodys",
								"",
								false,
								"DocumentsHeaders",
								xConfigDocumentsSeriesBE,
								currentDocumentTypeObject,
								SaleZoneAreaObjectBO.GetInstance().DbSelect(seletedDocHeader.SaleZoneAreaObjectId),
								MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber),
								GlobalVars.GlobalListEntity.FirstOrDefault(x => x.KeyId == seletedDocHeader.EntityKeyId));
						}
					}
					catch (Exception ex) {
						// Unlike the type 1 branch, which only logs, a failure here is shown to
						// the user.
						MessageDG.ShowError(this, string.Empty, ex.Message.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Reloads the grid for the current calendar range and is also called with a null sender by
		/// other handlers. The filter boxes are left as they are, so the full list is shown until
		/// one is toggled.
		/// </summary>
		protected void OnRefreshBtClickedHandler(XDctrButtonWT sender) {
			try {
				var docProvider			= new SaftDocumentProvider();
				this.movementOfGoodsList= docProvider.GetMovementOfGoods(this.initialCalendar.Value, this.finalCalendar.Value, Constant.SoftwareCertificateNumber);
				if (this.movementOfGoodsList == null) {
					// A null result becomes an empty list, so the filters and the duplicate check
					// can always enumerate it.
					this.movementOfGoodsList = new List<DocumentHeaderBE>();
				}

				this.InvoiceGridList.ModifyList(this.movementOfGoodsList);
			}
			catch (System.Exception ex) {
				Log.Write(ex);
			}
		}

		protected void OnSaftBtClickedHandler(XDctrButtonWT sender) {
			try {
				// Only ticked rows of the grid as shown are passed on, so rows hidden by a filter
				// are never included.
				var filterdList = InvoiceGridList.ObjectList.Where(d => d.Signed).ToList();

				new SaftUI(this, false, true, filterdList, this.initialCalendar.Value, this.finalCalendar.Value, false);
			}
			catch (System.Exception ex) {
				Log.Write(ex);				
			}
		}
				
		protected void OnResponseAtBtClickedHandler(XDctrButtonWT button) {
			this.ATResponseWindow(this);
		}

		protected void OnChangeLoadUnloadDataBtClickedHandler(XDctrButtonWT button) {

			try {
				// -1 means no row is selected.
				if (this.InvoiceGridList.SelectedRow == -1) {
					return;
				}

				DocumentHeaderBE seletedDocHeader = this.InvoiceGridList.ObjectList[this.InvoiceGridList.SelectedRow];

				// Documents that already have an AT code cannot have their load/unload data
				// changed here.
				if (!string.IsNullOrEmpty(seletedDocHeader.ATDocCodeId)) {
					return;
				}
				
				LoadUnloadPlaceChangeUI win = new LoadUnloadPlaceChangeUI(this, seletedDocHeader);
				
				// The grid is reloaded only when the change dialog ends with Accept.
				if (win.Run() == (int)Gtk.ResponseType.Accept) {
					this.OnRefreshBtClickedHandler(null);
				}
			}
			catch (System.Exception ex) {

				Log.Write(ex);
			}
		}

		/// <summary>
		/// Sends each ticked document to the web service one at a time and stores the returned AT
		/// code. Each code is written before the next send, and the grid is reloaded at the end.
		/// </summary>
		protected void OnWebServiceBtClicked(XDctrButtonWT button) {

			try {
				if (MessageDG.ShowQuestionYesNo(this, "", "Os documentos selecciondados serão comunicados à AT. Deseja continuar? ") != MessageDG.MessageResponse.Yes) {
					return;
				}

				_lbStatus.Text = "A Obter Cód. AT...";
				// Pumps pending GTK events so the status text is drawn before the blocking calls
				// below.
				while (Gtk.Application.EventsPending())
					Gtk.Application.RunIteration();

				var listErrors = new List<List<string>>();
				List<string> returnData = new List<string>();

				var header = this.InvoiceGridList.ObjectList.Where(d => d.Signed).ToList();

				var docProvider = new SaftDocumentProvider();
				// Loads the body lines of the whole range once. The join keeps only lines whose
				// number, series and type match a ticked header, and Distinct drops repeats.
				var movementOfGoodsBodyList = docProvider.GetMovementOfGoodsBodys(this.initialCalendar.Value, this.finalCalendar.Value, Constant.SoftwareCertificateNumber);

				movementOfGoodsBodyList = movementOfGoodsBodyList.Join(header, c => new { c.Number, c.SerieId, c.DocumentTypeId }, invoice => new { invoice.Number, invoice.SerieId, invoice.DocumentTypeId }, (c, invoice) => c).Distinct().ToList();

				foreach (var item in header)
				{

					var documentBodyList = movementOfGoodsBodyList.Where(l => l.Number == item.Number && l.DocumentTypeId == item.DocumentTypeId && l.SerieId == item.SerieId).ToList();
                    item.RelationDocumentsList = new RalnoRa.Data.DocumentsRelationsProvider().GetAllForDocument(item.Number, item.SerieId,item.DocumentTypeId);
                    // The returned list is read by position: 0 status, 1 return code, 2 message, 3
                    // document number, 4 AT code.
                    returnData = new TransportationWebService(item, documentBodyList).ValidaEnvio();

					if (returnData[0] == "OK")
					{
                        // The document number has the form type, space, series, slash, number. For
                        // example "XX 3/120" gives the tokens XX, 3 and 120.
                        string[] tokens    = returnData[3].Split(new[] { ' ', '/' });
                        string documentType = tokens[0];
                        string serie = tokens[1];
                        string number = tokens[2];

                        // First throws when no configured type has this KeyId. The outer catch
                        // then stops the loop, clears the status and skips the reload.
                        int docTypeId = GlobalVars.GlobalListXConfigDocumentsTypes.First(d => d.KeyId == documentType).Id;

						// The update uses the series and number parsed from the reply, not the
						// fields of item.
						if(!DocumentHeaderBO.GetInstance().UpdateATDocCodeID(Convert.ToInt32(number), Convert.ToInt32(serie), docTypeId, returnData[4]))
						{
							Log.Write("Erro a tentar gravar o código da AT: " + item.DocumentKeyId + " " + item.SerieId + "/" + item.Number);
						}
					}
					else if (returnData[0] == "FAIL")
					{
						listErrors.Add(returnData);
						Log.Write("Status: " + returnData[0]);
						Log.Write("Return Code: " + returnData[1]);
						Log.Write("Message: " + returnData[2]);
						Log.Write("XD Doc Number: " + returnData[3]);
						Log.Write("AT Doc Code: " + returnData[4]);
						MessageDG.ShowError(this, "", returnData[2]);
					}
					else if(returnData[0].StartsWith("TIMEOUT")) {
						MessageDG.ShowError(this, "ATDocCodeID", returnData[0] + "\nTente novamente.");
					}
				}

				_lbStatus.Text = string.Empty;
				while (Gtk.Application.EventsPending())
					Gtk.Application.RunIteration();

				// Reloads so the new codes and the filters work from fresh data.
				this.OnRefreshBtClickedHandler(null);
			}
			catch (Exception ex)
			{
				// On an exception the status text is cleared and the grid is not reloaded.
				_lbStatus.Text = string.Empty;
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Opens a small dialog to type an AT code for the selected row. Replacing an existing code
		/// needs a Yes first.
		/// </summary>
		protected void OnManualATDocCodeBtClickedHandler(XDctrButtonWT button) {

			if (this.InvoiceGridList.SelectedRow == -1) {
				return;
			}

			DocumentHeaderBE seletedDocHeader	= this.InvoiceGridList.ObjectList[this.InvoiceGridList.SelectedRow];

			if (!string.IsNullOrEmpty(seletedDocHeader.ATDocCodeId)) {
				if (MessageDG.ShowQuestionYesNo(this, "", "Este documento já possui código atribuído. Deseja alterar o código?") == MessageDG.MessageResponse.No) {
					return;
				}
			}

			this.win = new Gtk.Dialog();
			win.Decorated        = false;
			win.WindowPosition   = Gtk.WindowPosition.CenterAlways;
			win.Modal            = true;
			win.TransientFor     = this;
			win.TypeHint         = Gdk.WindowTypeHint.Dialog;

			Gtk.HBox hBoxWin     = new Gtk.HBox();
			Gtk.VBox vBoxWin     = new Gtk.VBox();
			vBoxWin.BorderWidth = 10;
			Gtk.Fixed fixedWin = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWin, 510, 200);
			vBoxWin.SetSizeRequest(510, 200);

			this.SetSizeRequest(510, 200);

			//Titulo
			
			Gtk.Label titleLbl = new Gtk.Label("Atribuição Manual");
			titleLbl.WidthRequest = 500;
			SkinUtilsUI.Font.SetLabelFont(titleLbl, false, SkinUtilsUI.Font.FontSize.H2);
			hBoxWin.PackStart(titleLbl, true, true, 5);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			hBoxWin               = new Gtk.HBox();
			Gtk.Entry _entryATdocCode = new Gtk.Entry("");

			_entryATdocCode.HeightRequest = 45;
			hBoxWin.PackStart(_entryATdocCode, true, true, 10);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			hBoxWin         = new Gtk.HBox();

			XDctrButtonWT btCancel   = new XDctrButtonWT(ButtonType.Cancel);
			btCancel.HeightRequest = 45;
			btCancel.WidthRequest  = 120;
			btCancel.Clicked    += this.HandleCancelBtClicked;
			hBoxWin.PackStart(btCancel, false, false, 10);

			XDctrButtonWT btOk   = new XDctrButtonWT(ButtonType.OK);
			btOk.HeightRequest = 45;
			btOk.WidthRequest  = 120;
			// The length check applies only when the document had no code before. For example
			// "123456" (6 characters) is rejected and "1234567" is accepted, while a replacement
			// is not length-checked.
			btOk.Clicked += delegate (XDctrButtonWT btn) {

				if (string.IsNullOrEmpty(seletedDocHeader.ATDocCodeId) && _entryATdocCode.Text.Trim().Length <= 6) {
					MessageDG.ShowError(this, "ATDocCodeID", "O Código AT não parece ser válido.");
					return;
				}

				int foundList = 0;
				if (this.movementOfGoodsList != null) {
					// The trimmed entry is compared with every loaded document, including the
					// selected one, so entering the code it already holds counts as a duplicate.
					foundList = this.movementOfGoodsList.Count(m => m.ATDocCodeId == _entryATdocCode.Text.Trim());
				}

				if (foundList > 0) {
					MessageDG.ShowError(this, "ATDocCodeID", "O Código AT já está atribuído a outro documento.");
					return;
				}

				var result = DocumentHeaderBO.GetInstance().UpdateATDocCodeID(
					seletedDocHeader.Number,
					seletedDocHeader.SerieId,
					seletedDocHeader.DocumentTypeId,
					_entryATdocCode.Text.Trim());

				if (!result) {
					MessageDG.ShowError(this, "ATDocCodeID", "Ocorreu um erro ao tentar actualizar o ATDocCodeID.");
					return;
				}
				else {
					MessageDG.ShowInfo(this, "ATDocCodeID", "Documento: " + seletedDocHeader.DocumentKeyId + " " + seletedDocHeader.SerieId + "/" + seletedDocHeader.Number.ToString() +
						" Código AT atribuído: " + _entryATdocCode.Text.Trim());
					// On success this closes the sub-dialog and reloads the grid.
					this.HandleDeleteEvent(null, null);
				}
			};
			hBoxWin.PackEnd(btOk, false, false, 10);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			fixedWin.Put(vBoxWin, 0, 0);
			win.VBox.PackStart(fixedWin, true, true, 0);
			win.ShowAll();

			// Closing the sub-dialog from the window manager also goes through HandleDeleteEvent,
			// which reloads and destroys it.
			win.DeleteEvent += HandleDeleteEvent;
		}

		/// <summary>
		/// Builds the response-file sub-dialog: a path field with a browse button, a text view for
		/// results, and Cancel and OK. The dialog is stored in win.
		/// </summary>
		public void ATResponseWindow(Gtk.Window parent)
		{
			this.win = new Gtk.Dialog();
			win.Decorated        = false;
			win.WindowPosition   = Gtk.WindowPosition.CenterAlways;
			win.Modal            = true;
			win.TransientFor     = parent;
			win.TypeHint         = Gdk.WindowTypeHint.Dialog;

			Gtk.HBox hBoxWin     = new Gtk.HBox();
			Gtk.VBox vBoxWin     = new Gtk.VBox();
			vBoxWin.BorderWidth = 10;
			Gtk.Fixed fixedWin = new Gtk.Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWin, 510, 300);
			vBoxWin.SetSizeRequest(510, 300);

			this.SetSizeRequest(510, 300);

			//Titulo
			Gtk.Label titleLbl = new Gtk.Label("Ficheiro de resposta AT");
			titleLbl.WidthRequest = 500;
			SkinUtilsUI.Font.SetLabelFont(titleLbl, false, SkinUtilsUI.Font.FontSize.H2);
			hBoxWin.PackStart(titleLbl, true, true, 5);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			hBoxWin               = new Gtk.HBox();
			_EntryFileName = new Gtk.Entry("");

			_EntryFileName.HeightRequest = 45;
			hBoxWin.PackStart(_EntryFileName, true, true, 10);

			// This Refresh-styled button opens the file chooser.
			XDctrButtonWT btSearch         = new XDctrButtonWT(ButtonType.Refresh);
			btSearch.HeightRequest = 45;
			btSearch.WidthRequest  = 45;
			btSearch.Clicked += this.HandleFileSearchClicked;
			hBoxWin.PackStart(btSearch, false, false, 10);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			hBoxWin               = new Gtk.HBox();
			_textView = new Gtk.TextView();
			_textView.SetSizeRequest(470, 100);
			hBoxWin.PackStart(_textView, false, false, 10);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			hBoxWin         = new Gtk.HBox();
			XDctrButtonWT btCancel   = new XDctrButtonWT(ButtonType.Cancel);
			btCancel.HeightRequest = 45;
			btCancel.WidthRequest  = 120;
			btCancel.Clicked      += this.HandleCancelBtClicked;
			hBoxWin.PackStart(btCancel, false, false, 10);
			XDctrButtonWT btOk   = new XDctrButtonWT(ButtonType.OK);
			btOk.HeightRequest = 45;
			btOk.WidthRequest  = 120;
			btOk.Clicked      += this.HandleOkBtClicked;
			hBoxWin.PackEnd(btOk, false, false, 10);
			vBoxWin.PackStart(hBoxWin, true, true, 10);

			fixedWin.Put(vBoxWin, 0, 0);
			win.VBox.PackStart(fixedWin, true, true, 0);
			win.ShowAll();

			win.DeleteEvent += this.HandleDeleteEvent;
		}
		
		/// <summary>
		/// Shared close path for both sub-dialogs: reload the main grid, then destroy the dialog
		/// held in win.
		/// </summary>
		protected void HandleDeleteEvent(object o, Gtk.DeleteEventArgs args) {
			this.OnRefreshBtClickedHandler(null);
			win.Destroy();
		}

		/// <summary>
		/// The chooser shows xml and zip files. Accepting stores the path, shows it in the entry
		/// and clears the results of a previous file.
		/// </summary>
		protected void HandleFileSearchClicked(XDctrButtonWT button) {
			Gtk.FileChooserDialog fChooser = new Gtk.FileChooserDialog(
				"Choose the Output Folder",
				this,
				Gtk.FileChooserAction.Open,
				"Cancel", Gtk.ResponseType.Cancel,
				"Open", Gtk.ResponseType.Accept);

			Gtk.FileFilter fileFilter = new Gtk.FileFilter();
			fileFilter.Name = "zip/xml";
			fileFilter.AddPattern("*.xml");
			fileFilter.AddPattern("*.zip");
			fChooser.AddFilter(fileFilter);

			if (fChooser.Run() == (int)Gtk.ResponseType.Accept) {
				_specificPath = fChooser.Filename;
				_EntryFileName.Text = _specificPath;
				fChooser.Destroy();
				if (_textView != null) {
					_textView.Buffer.Clear();
				}
			}
			else {
				fChooser.Destroy();
			}
		}
		
		protected void HandleCancelBtClicked(XDctrButtonWT button) {
			this.HandleDeleteEvent(null, null);
		}

		/// <summary>
		/// Validates the chosen path, unpacks a zip if needed, reads the xml as a FileProcResult
		/// and applies it through ValidateResponse.
		/// </summary>
		protected void HandleOkBtClicked(XDctrButtonWT button) {

			try {

				if (string.IsNullOrEmpty(_specificPath)) {
					MessageDG.ShowError(this.parentWindow, "Error", "Especifique Caminho do ficheiro");
					return;
				}

				if (!File.Exists(_specificPath)) {
					MessageDG.ShowError(this.parentWindow, "Error", "Caminho de ficheiro Inválido");
					return;
				}

				FileInfo fileInfo = new FileInfo(_specificPath);
				// The extension match is case-sensitive, so a file ending in ".ZIP" is read
				// directly as xml.
				if (fileInfo.Extension == ".zip") {

					string tempPath = System.IO.Path.GetTempPath();
					string filePath = string.Empty;
					// ExtractFile can return true with an empty path when the zip holds no xml.
					// _specificPath then becomes empty, the StreamReader below throws, and the
					// exception is logged.
					if (this.ExtractFile(_specificPath, tempPath, out filePath)) {
						// From now on _specificPath points at the extracted xml, so pressing OK
						// again reads that file directly.
						_specificPath = filePath;
					}
				}

				using (StreamReader sr = new StreamReader(this._specificPath, Encoding.GetEncoding("ISO-8859-1"))) {
					// The second argument is the default xml namespace expected on the response
					// elements.
					XmlSerializer xmlSerializer = new XmlSerializer(typeof(FileProcResult), "https://servicos.portaldasfinancas.gov.pt/sgdtpf/fileProcessingResult/");
					FileProcResult result = (FileProcResult)xmlSerializer.Deserialize(sr);

					this.ValidateResponse(result);
				}
			}
			catch (System.Exception ex) {
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Writes each returned AT code into whichever header table holds the document, then lists
		/// the returned errors in the text view.
		/// </summary>
		private void ValidateResponse(FileProcResult atResponse) {

			try {
				foreach (var item in atResponse.DocumentInfo) {

					// DocumentNumber has the same "type series/number" form as in the web-service
					// reply. Fewer than three tokens throws, and the catch below ends the whole
					// pass.
					string[] tokens		= item.DocumentNumber.Split(new[] { ' ', '/' });
                    string documentType = tokens[0];
                    string serie		= tokens[1];
                    string number		= tokens[2];

					int serieValue, numberValue;
					// Entries whose series or number are not integers are skipped. Parsing and
					// reformatting also normalise them, e.g. "007" becomes "7".
					if (!int.TryParse(serie, out serieValue) || !int.TryParse(number, out numberValue)) {
						continue;
					}
					serie				= serieValue.ToString();
					number				= numberValue.ToString();
					// Backslashes and single quotes are doubled and the code is wrapped in quotes
					// before it is placed in the SQL text, e.g. O'X becomes 'O''X'. A null code
					// becomes ''.
					string atDocCode	= "'" + (item.ATDocCodeID ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''") + "'";

					// First throws for an unknown type KeyId. The outer catch then stops all
					// remaining items and the error listing.
					int docType			= GlobalVars.GlobalListXConfigDocumentsTypes.First(d => d.KeyId == documentType).Id;
					// Tags each matching row with the table it came from: p for documentsheaders,
					// a for docheaderscanceled, m for docheadersmanual.
					string sql			= @"SELECT 
								    source.sourcebilling as sourcebilling
								FROM
								    (SELECT 
								        'p' AS sourcebilling
								    FROM
								        documentsheaders
								    WHERE
								        number = " + number + " AND serieid = " + serie + @"
								            AND documenttypeid = " + docType.ToString() + @" UNION ALL SELECT 
								        'a' AS sourcebilling
								    FROM
								        docheaderscanceled
								    WHERE
								        number = " + number + " AND serieid = " + serie + @"
								            AND documenttypeid = " + docType.ToString() + @" UNION ALL SELECT 
								        'm' AS sourcebilling
								    FROM
								        docheadersmanual
								    WHERE
								        number = " + number + " AND serieid = " + serie + @"
								            AND documenttypeid = " + docType.ToString() + ") AS source";
					
					var data			= Db.CurrentDatabase.GetDataRow(sql);

					if (data != null && !data.IsNull("sourcebilling")) {
						// The tag picks which table receives the update.
						switch (data["sourcebilling"].ToString()) {
							case "p":
								Db.CurrentDatabase.ExecuteCommand("update documentsheaders set ATDocCodeID = " + atDocCode + " WHERE number = " + number + " AND serieid = " + serie + " AND documenttypeid = " + docType.ToString() + ";");
								break;
							case "a":
								Db.CurrentDatabase.ExecuteCommand("update docheaderscanceled set ATDocCodeID = " + atDocCode + " WHERE number = " + number + " AND serieid = " + serie + " AND documenttypeid = " + docType.ToString() + ";");
							break;
							case "m":
								Db.CurrentDatabase.ExecuteCommand("update docheadersmanual set ATDocCodeID = " + atDocCode + " WHERE number = " + number + " AND serieid = " + serie + " AND documenttypeid = " + docType.ToString() + ";");
								break;
						}

						var textBuffer = this._textView.Buffer;
						// Only documents found in one of the three tables are reported as
						// assigned.
						textBuffer.Text += "Documento: " + item.DocumentNumber + " Código Atribuído: " + item.ATDocCodeID + "\n";
					}
				}

				foreach (var atError in atResponse.Error) {
					var textBuffer = this._textView.Buffer;
					textBuffer.Text += "Linha: " + atError.LineNumber + " Erro: " + atError.ErrorMessage + "\n";
				}
			}
			catch (System.Exception ex) {
				Log.Write(ex);
			}
		}

		/// <summary>
		/// Prints a report of the ticked rows that have an AT code. It returns without printing
		/// when there are none.
		/// </summary>
		protected void OnPrintCodesBtClickedHandler(XDctrButtonWT button) {

			List<DocumentHeadersStruct> result = this.InvoiceGridList.ObjectList.Where(x => x.Signed && !string.IsNullOrEmpty(x.ATDocCodeId))
																				.Select(x => new DocumentHeadersStruct(x.DocumentKeyId + " " + x.SerieId + "/" + x.Number, x.CreationDate, x.ATDocCodeId, x.EntityDescription))
																				.ToList();
			if (result.Count == 0)
				return;

			Dictionary<string, string> reportVars = new Dictionary<string, string>();
			// Today's date is passed to the report as the variable DATETIMENOW, formatted
			// yyyy-MM-dd.
			reportVars.Add("DATETIMENOW", DateTime.Now.ToString("yyyy-MM-dd"));

			if (result.Count > 0) {

				ReportPrintUI.DinamicReport r = default(ReportPrintUI.DinamicReport);
				r.A4Rep        = ReportInfoBO.GetReportA4Entity(ReportType.AtDocCodes);
				r.DataTable    = result.ToDataTable();
				// Both data tables of the report get the same rows.
				r.DataTable2   = r.DataTable;
				r.ReportVars   = reportVars;
				r.DokName      = "AtDocCodes";
				r.ActionDate   = "";
				ReportPrintUI win = new ReportPrintUI(this, r, true, true, true);
				win.IsInThread = false;
				win.ShowAll();
			}
		}

		/// <summary>
		/// Unpacks every entry of the zip into destinationDirectory and reports, through
		/// destinationFilePath, the last file whose extension contains "xml". It returns true
		/// whenever the zip and the directory exist and no exception occurs, even if no xml was
		/// found.
		/// </summary>
		public bool ExtractFile(string pathZipFile, string destinationDirectory, out string destinationFilePath)
		{
			destinationFilePath = string.Empty;
			try {
				if (File.Exists(pathZipFile) && Directory.Exists(destinationDirectory))
				{
					using (ZipInputStream s = new ZipInputStream(File.OpenRead(pathZipFile)))
					{
						ZipEntry theEntry;
						while ((theEntry = s.GetNextEntry()) != null)
						{
							if (theEntry.IsDirectory)
							{
								// The directory path is built by plain concatenation, so it relies
								// on destinationDirectory ending with a separator, as GetTempPath
								// does.
								string directoryName = destinationDirectory + theEntry.FileName;
								// Entries that resolve outside the destination, e.g. through "..",
								// are skipped.
								if (!IsInsideDirectory(destinationDirectory, directoryName))
								{
									continue;
								}
								if (!Directory.Exists(directoryName))
								{
									Directory.CreateDirectory(directoryName);
								}
							}
							else if (theEntry.FileName != "")
							{
								string filePath = System.IO.Path.Combine(destinationDirectory, theEntry.FileName);

								if (!IsInsideDirectory(destinationDirectory, filePath))
								{
									continue;
								}

								// The test matches any extension containing "xml", in any case.
								if (StringUtils.Contains(System.IO.Path.GetExtension(filePath), "xml", StringComparison.CurrentCultureIgnoreCase))
								{
									destinationFilePath = filePath;
								}

								// File.Create overwrites a file of the same name left by an
								// earlier extraction.
								using (FileStream streamWriter = File.Create(filePath))
								{
									int size = 2048;
									byte[] data = new byte[2048];
									while (true)
									{
										// Copies in 2048-byte chunks until Read returns 0, which
										// marks the end of this entry.
										size = s.Read(data, 0, data.Length);
										if (size > 0)
										{
											streamWriter.Write(data, 0, size);
										}
										else
										{
											break;
										}
									}
									streamWriter.Close();
								}
							}
						}
						s.Close();
						return true;
					}
				}
				return false;
			}
			catch (System.Exception ex) {
				Log.Write(ex);
				return false;
			}
		}

		/// <summary>
		/// Both paths are made absolute and compared ignoring case. The trailing separator stops
		/// "/tmp/a" from matching "/tmp/ab", and the second test accepts the base directory itself.
		/// For example, with base "/tmp" the entry "../etc/x" resolves to "/etc/x" and is rejected.
		/// </summary>
		private static bool IsInsideDirectory(string baseDirectory, string path)
		{
			string basePath = System.IO.Path.GetFullPath(baseDirectory);
			if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
			{
				basePath += System.IO.Path.DirectorySeparatorChar;
			}
			string fullPath = System.IO.Path.GetFullPath(path);
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase)
				|| (fullPath + System.IO.Path.DirectorySeparatorChar).Equals(basePath, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Row shape for the AT code report. The print handler fills EntityKeyId with the entity
		/// description.
		/// </summary>
		private struct DocumentHeadersStruct {
			private string _document;
			private string _creationDate;
			private string _atDocCodeID;
			private string _entityKeyId;

			public string Document {
				get {
					return this._document;
				}
				set {
					this._document = value;
				}
			}
			public string CreationDate {
				get {
					return this._creationDate;
				}
				set {
					this._creationDate = value;
				}
			}
			public string ATDocCodeID {
				get {
					return this._atDocCodeID;
				}
				set {
					this._atDocCodeID = value;
				}
			}

			public string EntityKeyId {
				get {
					return this._entityKeyId;
				}
				set {
					this._entityKeyId = value;
				}
			}
			
			public DocumentHeadersStruct(string document, DateTime creationDate, string atDocCode, string entityKeyId) {
				this._document		= document;
				// The date is stored as text in the fixed format yyyy-MM-dd HH:mm:ss.
				this._creationDate	= creationDate.ToString("yyyy-MM-dd HH:mm:ss");
				this._atDocCodeID	= atDocCode;
				this._entityKeyId	= entityKeyId;
			}
		}
	}
}
