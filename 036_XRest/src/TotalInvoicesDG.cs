/*
 * A modal Gtk dialog that lists the sale documents closed within a date range and lets the user
 * reprint one, export or print the list, or change its columns. The constructor first loads the
 * column settings and then builds the grid from one SQL query. That query reads both the current
 * and the cancelled header tables and adds a payment summary for each document. The column lists
 * are static, so every instance in the process shares them. They start from built-in defaults and
 * can be replaced by a saved layout, which is stored through the IConfig members (Id, SecondaryId,
 * Serialize, Deserialize) and written again after each column-config change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static XRest.ExportGridToFileUI;
using static XRest.ReportPrintUI;
using static XRest.XDctrGridView;
using static XRest.XDctrGridViewColumn;
using Settings = XRest.XDctrGridViewColumn.Settings;

namespace XRest
{
	/// <summary>
	/// Implements IConfig so that ConfigProvider can load and save this dialog's column layout
	/// under the key given by Id and SecondaryId.
	/// </summary>
	public class TotalInvoicesDG:Window, IConfig
	{
		//components
		private Fixed _MainFixed;
		private VBox _vBoxMain;		
		private XDctrGridView _grid;
		/// <summary>
		/// Holds the document loaded by the last confirmed double-click; it is only assigned inside
		/// HandleRowDoubleClick and is used to reprint that document.
		/// </summary>
		private DocumentHeaderBE _Doc;
		/// <summary>
		/// The range is compared by calendar day only, in both the query and the print header.
		/// </summary>
		private DateTime startDate,endDate;
		
		/// <summary>
		/// Static fields are shared by every instance of this dialog in the process, so a layout
		/// set up by one instance is still in place when the dialog is opened again.
		/// </summary>
		static XDctrGridView.settings _gridSettings;
        static List<Settings> _gridViewColumns;
        static List<Settings> _gridPrintColumns;
        /// <summary>
        /// The defaults are kept apart from the live lists so the column-config dialog has a
        /// baseline; the print defaults are derived from the view defaults.
        /// </summary>
        static List<Settings> _gridDefaultViewColumns;
        static List<Settings> _gridDefaultPrintColumns;
        /// <summary>
        /// Created in the constructor before LoadGridSettings runs, because LoadGridSettings calls
        /// Get on it.
        /// </summary>
        ConfigProvider _configProvider;
		
       
		/// <summary>
		/// constants
		/// </summary>
		///
		int windowHeight = ViewUtils.scaleHeight(768);
		int windowWidth = ViewUtils.scale(1024);
		/// <summary>
		/// Selects the A4 report layout for printing, and its upper-cased name becomes the printed
		/// document name.
		/// </summary>
		RalnoRa.Utils.ReportType reportType = RalnoRa.Utils.ReportType.TOTALINVOICES;

		public TotalInvoicesDG(Window parent,DateTime StartDate, DateTime EndDate) : base(WindowType.Toplevel)
		{

            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WidthRequest = windowWidth;
            HeightRequest = windowHeight;
            
            WindowPosition = WindowPosition.CenterAlways;
            Decorated = false;		
			Title = Language.Translate( 10341);

			// The screen mode is trimmed and upper-cased before comparing, so a value such as "
			// fullscreen " also switches to full screen.
			if (IniFile.ScreenMode.ToUpper().Trim() == "FULLSCREEN")
            {
                this.Fullscreen();
            }
            // Must be assigned before LoadGridSettings at the grid build step, which would
            // otherwise call Get on a null provider.
            _configProvider = new ConfigProvider();
			startDate=StartDate;
			endDate=EndDate;


			/*BUILD UI*/
			_MainFixed = new Fixed();
            _MainFixed.WidthRequest = windowWidth;
            _MainFixed.HeightRequest = windowHeight;
			_vBoxMain = new VBox();
			_vBoxMain.BorderWidth = (uint)ViewUtils.scale(10);
            _vBoxMain.WidthRequest = windowWidth;
            _vBoxMain.HeightRequest = windowHeight;
            // LoadGridSettings must run before the grid is created, because the grid takes
            // _gridSettings and _gridViewColumns; GetData runs the query at once and hands null to
            // the grid if the query fails.
            LoadGridSettings();
            _grid = new XDctrGridView(GetData(), _gridSettings, _gridViewColumns, IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false);
			_grid.RowDoubleClicked += HandleRowDoubleClick;

			//put widget
			HBox _gridHBox = new HBox();
			_gridHBox.PackStart(_grid, true, true, 5);
			_vBoxMain.PackStart(_gridHBox, true, true, 5);

			HBox _hboxButtons = new HBox();


			SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, windowWidth, windowHeight);



            XDctrButtonWT _gridColumnsConfigBtn = new XDctrButtonWT(ButtonType.GridColumnsConfig,Language.Translate(42436));
            _gridColumnsConfigBtn.WidthRequest = ViewUtils.scale(180);
            _gridColumnsConfigBtn.HeightRequest = ViewUtils.scaleHeight(45);
            _gridColumnsConfigBtn.Clicked += HandleGridColumnsConfigButtonClicked;
            // The config button is packed from the left, while the PackEnd calls below stack from
            // the right, so Exit ends up rightmost with Print and then Export to its left.
            _hboxButtons.PackStart(_gridColumnsConfigBtn, false, false, 5);			
			
			
			XDctrButtonWT _btnCancel = new XDctrButtonWT(ButtonType.Exit);
            _btnCancel.WidthRequest = ViewUtils.scale(120);
            _btnCancel.HeightRequest = ViewUtils.scaleHeight(45);
			_btnCancel.Clicked += HandleExitButtonClicked;
			_hboxButtons.PackEnd(_btnCancel, false, false, 5);
				
			XDctrButtonWT _btnPrint = new XDctrButtonWT(ButtonType.Print);
            _btnPrint.WidthRequest = ViewUtils.scale(120);
            _btnPrint.HeightRequest = ViewUtils.scaleHeight(45);
			_btnPrint.Clicked += HandlePrintButtonClicked;
			_hboxButtons.PackEnd(_btnPrint, false, false, 5);

            XDctrButtonWT _btnExport = new XDctrButtonWT(ButtonType.Export);
            _btnExport.WidthRequest = ViewUtils.scale(120);
            _btnExport.HeightRequest = ViewUtils.scaleHeight(45);
            _btnExport.Text = Language.Translate(30313);
            _btnExport.Clicked += HandleExportButtonClicked;
            _hboxButtons.PackEnd(_btnExport, false, false, 5);			

			_vBoxMain.PackStart(_hboxButtons, false, false, 5);

			Add(_MainFixed);
            // The VBox sits at the origin of the Fixed, and the Fixed carries the background
            // colour, so both are sized to the full window.
            _MainFixed.Put(_vBoxMain, 0, 0);
			ShowAll();
		}
		
		private void LoadGridSettings()
        {
            // Each block below fills only a field that is still null, so only the first instance
            // builds the settings and later instances reuse them along with any user changes.
            if (_gridSettings == null)
            {
                int baseSize = ViewUtils.scale(15);
                _gridSettings = new XDctrGridView.settings();
                // Copies the window Title, so this method must run after the constructor sets
                // Title; because the settings are built only once, the title is fixed by the first
                // instance.
                _gridSettings.Title = this.Title;
                _gridSettings.HeaderFontSize = baseSize;
                _gridSettings.HeaderHeight = baseSize * 2;
                _gridSettings.RowFontSize = baseSize;
                // Row height is baseSize times 1.6, rounded up: a baseSize of 15 gives 24.0 and so
                // 24, while 16 gives 25.6 and so 26.
                _gridSettings.RowHeight = int.Parse(System.Math.Ceiling(baseSize * 1.6).ToString());
                _gridSettings.CanResizeColumns = true;              
            }

            if (_gridDefaultViewColumns == null)
            {
                _gridDefaultViewColumns = new List<Settings>();
                // Each column name must match a column alias returned by
                // MyGetAllDayDocumentHeader, for example DocumentIdentifier, Terminal, CloseUser
                // and CurrencyKeyId.
                _gridDefaultViewColumns.Add(new Settings("DocumentIdentifier") { Caption = Language.Translate( 10412) });//DocumentIdentifier
                // The second argument is false only when SolroMex.XDProgram is XDPOS.
                _gridDefaultViewColumns.Add(new Settings("SaleZoneAreaObjectId", !(SolroMex.XDProgram == XDProg.XDPOS)) { Caption = Language.Translate( 10301) });//Mesa
				_gridDefaultViewColumns.Add(new Settings("Terminal") { Caption = Language.Translate( 1007) }); //Terminal
                _gridDefaultViewColumns.Add(new Settings("CloseUser") { Caption = Language.Translate( 10309) });//Codigo de usuario actual
                _gridDefaultViewColumns.Add(new Settings("Total", typeof(Decimal)) { Caption = Language.Translate( 10202), Format = "0.00" }); //Total
                _gridDefaultViewColumns.Add(new Settings("Paidamount") { Caption = Language.Translate( 10203), Format = "0.00" }); //Entregado
                _gridDefaultViewColumns.Add(new Settings("CurrencyKeyId") { Caption = Language.Translate( 14013) });//"Moneda"
                _gridDefaultViewColumns.Add(new Settings("Payment") { Caption = Language.Translate( 14024) });//"Forma de pago"
                // This column and the next both read CloseDate under different second names, so
                // the same source value can appear twice, once formatted as a date and once as a
                // time.
                _gridDefaultViewColumns.Add(new Settings("CloseDate", "CloseDateString", typeof(DateTime)) { Caption = Language.Translate( 10151), Format = "yyyy-MM-dd" });//"Fecha del documento"
                _gridDefaultViewColumns.Add(new Settings("CloseDate", "CloseDateHoursString", typeof(DateTime)) { Caption = Language.Translate( 10152), Format = "HH:mm:ss" });//"Hora cierre"
                _gridDefaultViewColumns.Add(new Settings("OsDate", typeof(DateTime)) { Caption = Language.Translate( 20132), Format = "yyyy-MM-dd HH:mm:ss" });//"Fecha hora OS"
                _gridDefaultViewColumns.Add(new Settings("EntityKeyId") { Caption = Language.Translate( 10314) });//"Nº. Cliente"
                _gridDefaultViewColumns.Add(new Settings("EntityDescription") { Caption = Language.Translate( 10417) });//cliente
                _gridDefaultViewColumns.Add(new Settings("EntityVat") { Caption = Language.Translate( 20002) });//NIF cliente
                // The query returns Deleted as translated yes/no text rather than a boolean, so
                // BoolActionTranslate turns it back into true or false.
                _gridDefaultViewColumns.Add(new Settings("Deleted", typeof(Boolean)) { Caption = Language.Translate( 404), BoolAction = BoolActionTranslate });
                _gridDefaultViewColumns.Add(new Settings("Shift") { Caption = Language.Translate( 10311) });//turno
                _gridDefaultViewColumns.Add(new Settings("NumberPersons") { Caption = Language.Translate( 10313) });//Num. comens

            }

            if (_gridDefaultPrintColumns == null)
            {
                _gridDefaultPrintColumns = new List<Settings>();
                // Print defaults are clones of the view defaults, visible only at indexes 0, 1 and
                // 4 (DocumentIdentifier, SaleZoneAreaObjectId, Total) and only where the view
                // default is visible; Terminal at index 2, for example, starts hidden for print.
                for (int i = 0; i < _gridDefaultViewColumns.Count; i++)
                {
                    _gridDefaultPrintColumns.Add(_gridDefaultViewColumns[i].Clone());
                    _gridDefaultPrintColumns[i].Visible = (_gridDefaultViewColumns[i].Visible && (i == 0 || i == 1 || i == 4));
                }
            }

            if (_gridViewColumns == null)
            {
                // Clones are used so that editing the live lists never changes the defaults that
                // the config dialog offers.
                _gridViewColumns = _gridDefaultViewColumns.Select(x => x.Clone()).ToList();
            }

            if (_gridPrintColumns == null)
            {
                _gridPrintColumns = _gridDefaultPrintColumns.Select(x => x.Clone()).ToList();
            }

            // Runs on every construction, after the defaults are in place; the provider receives
            // this object, whose IConfig members below give the storage key and apply a stored
            // layout to the static lists.
            _configProvider.Get(this);
        }
		
		private System.Data.DataTable GetData() {
            return MyGetAllDayDocumentHeader(startDate, endDate);
        }
		
		/// <summary>
		/// Reprints the double-clicked document: it reads the hidden DocumentTypeId, SerieId and
		/// Number columns from the query row, asks for confirmation, loads the full document, and
		/// then prints it through one of two print paths.
		/// </summary>
		void HandleRowDoubleClick(object sender, EventArgs e)	{	
            DataRow _rowSelected = _grid.SelectedItem;
            int _curSerieID = Convert.ToInt32(_rowSelected["SerieId"].ToString());
            int _curDocType = Convert.ToInt32(_rowSelected["DocumentTypeId"].ToString());
            int _curDocNum = Convert.ToInt32(_rowSelected["Number"].ToString());
			// A row whose series is found with SourceBilling Z is ignored silently, with no
			// message; a series missing from the global list does not block the reprint.
			XConfigDocumentsSeriesBE _serie = GlobalVars.GlobalListXConfigDocumentsSeries.FirstOrDefault(s => s.Id == _curSerieID);
			if (_serie != null && _serie.SourceBilling == (int)SourceBilling.Z)
			{
				return;
			}
			
            // Nothing is loaded or printed unless the user answers Yes.
            if (MessageDG.ShowQuestionYesNo(this,Constant.ApplicationName, Language.Translate(10416)) == MessageDG.MessageResponse.Yes)
            {
                try
                {
                    DocumentHeaderProvider _dhp = new DocumentHeaderProvider();
                    // SEGVIA_FLAG is set to true for the load and print, and is reset to false on
                    // both the success path and the error path below.
                    MainWindow.SEGVIA_FLAG = true;

                    // The header is looked up in three tables in turn (current, cancelled,
                    // manual), and the first hit wins; the matching body and header table names
                    // are kept for the print calls. A cancelled document, for example, misses here
                    // and is found next, so its body table becomes DocBodysCanceled.
                    _Doc = _dhp.Get(_curDocNum, _curSerieID, _curDocType, "DocumentsHeaders");
                    string sorUsedDocumentsBodys = "DocumentsBodys";
                    string sorUsedDocumentsHeaders = "DocumentsHeaders";
                    if (_Doc == null)/*no es factura de venta*/
                    {
                        _Doc = _dhp.Get(_curDocNum, _curSerieID, _curDocType, "DocHeadersCanceled");
                        sorUsedDocumentsBodys = "DocBodysCanceled";
                        sorUsedDocumentsHeaders = "DocHeadersCanceled";
                    }
					if (_Doc == null)/*no es factura de venta*/
                    {
                        _Doc = _dhp.Get(_curDocNum, _curSerieID, _curDocType, "DocHeadersManual");
                        sorUsedDocumentsBodys = "DocBodysManual";
                        sorUsedDocumentsHeaders = "DocHeadersManual";
                    }                   
                    // If no table has the document, this exception is caught below, which logs it,
                    // shows a read error and leaves the dialog open.
                    if (_Doc == null)
                        throw new Exception(Language.Translate(33960));

                    _Doc.PaymentTypeEntity = new PaymentTypeProvider().Get(_Doc.PaymentType);

                    XConfigDocumentsTypesBE currentDocumentTypeObject = new DocumentTypeProvider().Get(_Doc.DocumentTypeId);
                    if (currentDocumentTypeObject == null)
                    {
                        throw new Exception(Language.Translate(5014));
                    }

                    _Doc.DocumentTypeDescriptionHolder = currentDocumentTypeObject.Description;
                    _Doc.DocumentKeyId = currentDocumentTypeObject.KeyId;
                    _Doc.InvoiceType = currentDocumentTypeObject.InvoiceType;
                    var curDocSerie = new DocumentSeriesProvider().Get(_Doc.SerieId);
                    //Antiguos Documentos Relacionados
                    List<DocumentReferenceBE> docRefList = new DocumentReferenceProvider().GetAllForDocument(_Doc.Guid, new List<DocumentRelationType>() { DocumentRelationType.Generate, DocumentRelationType.Consume });
                    // Relations come from document references of type Generate or Consume; only if
                    // there are none does the code fall back to DocumentsRelationsProvider.
                    if (docRefList != null && docRefList.Count > 0)
                    {
                        _Doc.RelationDocumentsList = new List<DocumentsRelationsBE>();
                        foreach (DocumentReferenceBE docRef in docRefList)
                        {
                            DocumentsRelationsBE relation = new DocumentsRelationsBE();
                            relation.RelatedDocumentTypeId = docRef.OriginDocIdentifier.TypeEntity.Id;
                            relation.RelatedSerieId = docRef.OriginDocIdentifier.Series;
                            relation.RelatedNumber = docRef.OriginDocIdentifier.Number;
                            relation.RelatedKeyId = docRef.OriginDocIdentifier.TypeEntity.KeyId;
                            relation.RelatedCreationDate = docRef.OriginDocIdentifier.CreationDate;
                            relation.DocumentTypeId = docRef.DestinationDocIdentifier.TypeEntity.Id;
                            relation.SerieId = docRef.DestinationDocIdentifier.Series;
                            relation.Number = docRef.DestinationDocIdentifier.Number;

                            // References that share one origin type, series and number add only
                            // one relation; for example, two references from the same origin
                            // document keep only the first.
                            if (!_Doc.RelationDocumentsList.Exists(x => x.RelatedDocumentTypeId == relation.RelatedDocumentTypeId
                                                                        && x.RelatedSerieId == relation.RelatedSerieId
                                                                        && x.RelatedNumber == relation.RelatedNumber))
                                _Doc.RelationDocumentsList.Add(relation);
                        }
                    }
                    else
                    {
                        _Doc.RelationDocumentsList = new DocumentsRelationsProvider().GetAllForDocument(_Doc.Number, _Doc.SerieId, _Doc.DocumentTypeId);
                    }

                    _Doc.InvoicePaymentDetailsList =
                        DocumentHeaderBO.GetInstance()
                            .SelectInvoicePaymentDetailsHeaderList(_Doc.Number, _Doc.SerieId, _Doc.DocumentTypeId);

                    // When PrintSystemType is 1, the code prints through the last visible terminal
                    // report named "FCONTA," plus the type KeyId, so a KeyId of X looks for
                    // "FCONTA,X". Errors here are only logged, and the dialog still closes
                    // afterwards.
                    if(currentDocumentTypeObject.PrintSystemType == 1)
                    {
                        /*print library method*/
                        try
                        {
                            SyvoVansUtil.Print(new ReportProvider()
                                       .GetAll(IniFile.Terminal)
                                       .LastOrDefault(r => r.Name.Equals("FCONTA," + currentDocumentTypeObject.KeyId) && r.Visible),
                                   _Doc,
                                   new SalesDocumentProvider().GetAllDocumentBodyOf( _Doc.DocumentTypeId,_Doc.SerieId, _Doc.Number, sorUsedDocumentsBodys), currentDocumentTypeObject, curDocSerie);
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }
                    else
                    {
                        // The other path prints a copy, titled with the deleted (cancelled) text
                        // when the document is marked Deleted.
                        UserBE _userTable = new UserProvider().Get(GlobalVars.GlobalEmployeeNumber);
                        string printTitle = Language.Translate(10551/* CÓPIA */);
                        if (_Doc.Deleted)
                            printTitle = Language.Translate(5040);/*ANULADO*/

                        SaleZoneAreaObjectBE mesa = SaleZoneAreaObjectBO.GetInstance().DbSelect(_Doc.SaleZoneAreaObjectId);
                        // The amount passed is Total plus Change, with Change passed separately;
                        // for example, Total 10.00 with Change 2.00 passes 12.00 and 2.00. The
                        // customer is looked up by EntityKeyId in the global list.
                        XCPrintSystem.PrintFunctionFCONTA(IniFile.Terminal, _Doc, null, _Doc.Total + _Doc.Change, _Doc.Change, sorUsedDocumentsBodys, printTitle, _Doc.Deleted, sorUsedDocumentsHeaders, curDocSerie, currentDocumentTypeObject, mesa, _userTable, GlobalVars.GlobalListEntity.Find(x => x.KeyId == _Doc.EntityKeyId));
                        // Documents whose InvoiceType is "VCH" also print their voucher after the
                        // main print.
                        if (_Doc.InvoiceType.Equals("VCH"))
                        {
                            Voucher voucherBE = new VoucherProvider().Get(_Doc.DocumentTypeId, _Doc.SerieId, _Doc.Number);
                            XCPrintSystem.PrintVoucher(voucherBE, mesa, _userTable);
                        }
                    }
                        
                    MainWindow.SEGVIA_FLAG = false;
                    // The dialog closes only after a successful reprint; on an exception it stays
                    // open.
                    this.Destroy();
                    this.Dispose();
                }
                catch (Exception ex)
                {
                    MainWindow.SEGVIA_FLAG = false;
                    MessageDG.ShowError(this,Constant.ApplicationName, Language.Translate(2011/*Erro ao ler a venda!*/));
                    Log.Write(ex);
                }
            }
        }
		
		/// <summary>
		/// Builds one query that unions the current and cancelled header tables, keeping only
		/// documents whose type has DocumentType 0 and whose CloseDate day falls in the range. It
		/// then joins user, terminal, currency and series names plus a per-document payment
		/// summary, and it returns null if anything fails.
		/// </summary>
		private DataTable MyGetAllDayDocumentHeader(DateTime StartDate, DateTime EndDate)
        {
            try
            {
                // Only the day part is kept and each side is wrapped in DATE(), so both ends are
                // inclusive and every time on the end day matches.
                string _startDay = StartDate.ToString("yyyy-MM-dd");
                string _endDay = EndDate.ToString("yyyy-MM-dd");
                // Each part of the query is written for both supported databases: CONCAT and
                // GROUP_CONCAT with SEPARATOR for MySQL, and || with GROUP_CONCAT(x, ' ')
                // otherwise. DocumentIdentifier is KeyId, a space, the series, a slash and the
                // number, so KeyId A, series 3 and number 17 give "A 3/17". Payment sums each
                // payment type per document, rounded to 2 places, and shows it as "(amount and
                // symbol) description", with the symbol after the amount when SymbolPosition is 1.
                // The parts for one document are then joined by spaces. A NumberPersons of 0 is
                // shown as 1, the series filter is applied only when the terminal criteria is set,
                // and the newest OsDate comes first.
                string _sql = "SELECT  \r\n" +
                                    "\t" + ((IniFile.DbType == DbTypes.MYSQL) ? " CONCAT(documents.DocumentKeyId, ' ', documents.SerieId, '/', documents.Number)" : "documents.DocumentKeyId || ' ' || documents.SerieId || '/' || documents.Number") + " AS DocumentIdentifier, \r\n" +
        @"                                documents.SaleZoneAreaObjectId,
                                    	XconfigTerminals.Description AS Terminal,
                                    	Users.Name AS CloseUser,
                                    	Documents.Total,
                                    	Documents.Paidamount,
                                    	XConfigCurrency.KeyId AS CurrencyKeyId,
                                    	ivt.Payment AS Payment,
                                    	Documents.CloseDate,
                                    	Documents.OsDate,
                                    	Documents.EntityKeyId,
                                    	Documents.EntityDescription,
                                    	Documents.EntityVat,
                                    	CASE WHEN Documents.Deleted = 1 THEN '" + Language.Translate(22/*Sim*/).Replace("'", "''") + @"' ELSE '" + Language.Translate(23/*Nao*/).Replace("'", "''") + @"' END AS Deleted,
                                    	Documents.Shift,                                    
                                    	CASE WHEN Documents.NumberPersons = 0 THEN 1 ELSE Documents.NumberPersons END AS NumberPersons,
                                    	Documents.DocumentTypeId,
                                    	Documents.SerieId,
                                    	Documents.Number
                                    FROM
                                    	(SELECT 
                                    		DocumentKeyId, SerieId, Number, SaleZoneAreaObjectId, Total, Paidamount, CloseDate, OsDate, EntityKeyId, EntityDescription, EntityVat, Deleted, Shift, NumberPersons, DocumentTypeId, CloseUserId, Terminal, CurrencyId
                                    	FROM
                                    		DocumentsHeaders
                                        LEFT JOIN XConfigDocumentsTypes ON DocumentsHeaders.DocumentTypeId = XConfigDocumentsTypes.Id
                                        WHERE DocumentType = 0 AND DATE(CloseDate) >= DATE('" + _startDay + "') AND DATE(CloseDate) <= DATE('" + _endDay + @"')
                                    	UNION ALL
                                    	SELECT 
                                    		DocumentKeyId, SerieId, Number, SaleZoneAreaObjectId, Total, Paidamount, CloseDate, OsDate, EntityKeyId, EntityDescription, EntityVat, Deleted, Shift, NumberPersons, DocumentTypeId, CloseUserId, Terminal, CurrencyId
                                    	FROM
                                    		DocHeadersCanceled
                                        LEFT JOIN XConfigDocumentsTypes ON DocHeadersCanceled.DocumentTypeId = XConfigDocumentsTypes.Id
                                        WHERE DocumentType = 0 AND DATE(CloseDate) >= DATE('" + _startDay + "') AND DATE(CloseDate) <= DATE('" + _endDay + @"')
                                        ) AS documents                                        
                                    LEFT JOIN Users ON Users.Id = documents.closeUserId
                                    LEFT JOIN XconfigTerminals ON XconfigTerminals.id = documents.Terminal
                                    LEFT JOIN XConfigCurrency ON XConfigCurrency.Id = documents.CurrencyId
                                    LEFT JOIN XconfigDocumentsSeries ON XconfigDocumentsSeries.Id = documents.SerieId
                                    LEFT JOIN
                                    	(SELECT 
                                    		DocumentTypeId, SerieId, InvoiceNumber, Total, PaymentMechanism, 
                                    		" + ((IniFile.DbType == DbTypes.MYSQL) ? "GROUP_CONCAT(Payment SEPARATOR ' ')" : "GROUP_CONCAT(Payment, ' ')") + @" AS Payment 
                                    	FROM
                                    		(SELECT 
                                    			InvoicePaymentDetails.DocumentTypeId,
                                    			InvoicePaymentDetails.SerieId,
                                    			InvoicePaymentDetails.InvoiceNumber,
                                    			InvoicePaymentDetails.Total,
                                    			InvoicePaymentDetails.PaymentMechanism, " +
                                                ((IniFile.DbType == DbTypes.MYSQL) ? @"CASE
                                                                WHEN xconfigcurrency.SymbolPosition = 1 THEN CONCAT('(', ROUND(SUM(invoicepaymentdetails.total), 2), xconfigcurrency.Symbol, ') ', xconfigpaymenttypes.description)
                                                                ELSE CONCAT('(', xconfigcurrency.Symbol, ROUND(SUM(invoicepaymentdetails.total), 2), ') ', xconfigpaymenttypes.description)
                                                            END AS Payment " : @"CASE
                                                        WHEN xconfigcurrency.SymbolPosition = 1 THEN '(' || ROUND(SUM(invoicepaymentdetails.total), 2) || xconfigcurrency.Symbol || ') ' || xconfigpaymenttypes.description
                                                        ELSE '(' || xconfigcurrency.Symbol || ROUND(SUM(invoicepaymentdetails.total), 2) || ') ' || xconfigpaymenttypes.description
                                                    END AS Payment ") + @"FROM
                                    			InvoicePaymentDetails
                                    		LEFT JOIN XConfigPaymentTypes ON XConfigPaymentTypes.id = InvoicePaymentDetails.PaymentTypeId
                                    		LEFT JOIN XConfigCurrency ON XConfigCurrency.id = InvoicePaymentDetails.CurrencyId
                                    		LEFT JOIN DocumentsHeaders as docsH
                                    		ON invoicepaymentdetails.documenttypeid = docsH.DocumentTypeId AND invoicepaymentdetails.Serieid = docsH.Serieid AND invoicepaymentdetails.InvoiceNumber = docsH.Number
                                    		LEFT JOIN XConfigDocumentsTypes AS DocTypesH ON docsH.DocumentTypeId = DocTypesH.Id
                                    		LEFT JOIN DocHeadersCanceled as docsHC
                                    		ON invoicepaymentdetails.documenttypeid = docsHC.DocumentTypeId AND invoicepaymentdetails.Serieid = docsHC.Serieid AND invoicepaymentdetails.InvoiceNumber = docsHC.Number
                                    		LEFT JOIN XConfigDocumentsTypes AS DocTypesHC ON docsHC.DocumentTypeId = DocTypesHC.Id            
                                    		WHERE 
                                    			(docsH.Guid is not null AND DocTypesH.DocumentType = 0 AND DATE(docsH.CloseDate) >= DATE('" + _startDay + "') AND DATE( docsH.CloseDate ) <= DATE('" + _endDay + @"'))
                                    			OR
                                    			(docsHC.Guid is not null AND DocTypesHC.DocumentType = 0 AND DATE(docsHC.CloseDate) >= DATE('" + StartDate.ToString("yyyy-MM-dd") + "') AND DATE( docsHC.CloseDate ) <= DATE('" + EndDate.ToString("yyyy-MM-dd") + @"'))            
                                    		GROUP BY InvoicePaymentDetails.DocumentTypeId , InvoicePaymentDetails.SerieId , InvoicePaymentDetails.InvoiceNumber , InvoicePaymentDetails.PaymentTypeId
                                    	) AS p
                                    	GROUP BY p.DocumentTypeId , p.SerieId , p.InvoiceNumber
                                    ) AS ivt 
                                    ON ivt.DocumentTypeId = documents.DocumentTypeId AND ivt.SerieId = documents.SerieId AND ivt.InvoiceNumber = documents.Number
                                    " + (!string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? @"WHERE XconfigDocumentsSeries.CertificationNumber = '" + IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria.Replace("'", "''") + "'" : string.Empty) + @"
                                    ORDER BY Documents.OsDate DESC;";

                // The result includes DocumentTypeId, SerieId and Number even though no default
                // column shows them, because HandleRowDoubleClick reads them from the selected
                // row.
                return Db.CurrentDatabase.GetDataTable(_sql);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Returning null lets the constructor still build the dialog, with the grid
                // receiving a null source.
                return null;
            }
        }
		/// <summary>
		/// The callback receives a new view list and a new print list, either of which may be null,
		/// meaning no change to that list. The layout is saved if either list changed, and the grid
		/// columns are reset only when the view list changed.
		/// </summary>
		private void HandleGridColumnsConfigButtonClicked(XDctrButtonWT button)
        {
            _grid.ShowColumnsConfig(_gridDefaultViewColumns, _gridDefaultPrintColumns, _gridPrintColumns,
                new Action<List<Settings>, List<Settings>>((gridViewColumns, gridPrintColumns) =>
                {
                    bool viewSaveNeeded = true;
                    bool printSaveNeeded = true;

                    if (gridViewColumns != null)
                    {
                        _gridViewColumns = gridViewColumns;
                    }
                    else
                    {
                        viewSaveNeeded = false;
                    }
                    if (gridPrintColumns != null)
                    {
                        _gridPrintColumns = gridPrintColumns;
                    }
                    else
                    {
                        printSaveNeeded = false;
                    }

                    if (viewSaveNeeded || printSaveNeeded)
                    {
                        _configProvider.Save(this);
                        if (viewSaveNeeded)
                        {
                            _grid.SetSource(null, _gridViewColumns);
                        }
                    }
                }));
        }
		private void HandleExitButtonClicked(XDctrButtonWT button)
		{
			// Closing discards nothing from the static column lists, so the next instance reuses
			// them.
			this.Destroy();
			this.Dispose();
		}
		
		/// <summary>
		/// Prints the rows the grid currently shows, which may be a subset of the query result;
		/// with no visible rows it shows a message instead.
		/// </summary>
		private void HandlePrintButtonClicked(XDctrButtonWT button)
		{
			DataTable _rows = _grid.VisibleRows;
            if (_rows != null && _rows.Rows.Count > 0)
            {
                ReportPrintUI.DinamicReport reportData = new ReportPrintUI.DinamicReport();
                reportData.A4Rep = ReportInfoBO.GetReportA4Entity(reportType);
                // The report gets two separate copies of the visible rows, so it never works on
                // the grid's own table; ActionDate shows the range as start/end in yyyy-MM-dd.
                reportData.DataTable = _rows.Copy();
                reportData.DataTable2 = _rows.Copy();
                reportData.ReportVars = new Dictionary<string, string>();
                reportData.DokName = reportType.ToString().ToUpper();
                reportData.ActionDate = startDate.ToString("yyyy-MM-dd")+"/"+endDate.ToString("yyyy-MM-dd");
                new ReportPrintUI(this, reportData, true, true, true) { IsInThread = false }.ShowAll();				
            }
            else
            {
                MessageDG.ShowExclamation(this,Constant.ApplicationName, Language.Translate(14388/*Sin datos / No hay datos visibles para imprimir.*/));
            }
		}
		
		private void HandleExportButtonClicked(XDctrButtonWT button)
        {
			// Export uses the visible print columns, not the view columns: the grid's visible rows,
			// formatted as those columns show them, under the grid's settings (the file's title).
			new ExportGridToFileUI(this, _grid.GetVisibleRowsDataFormattedFromColumns(_gridPrintColumns.Where(x => x.Visible == true).ToList()), null, _grid.Settings);
        }

        #region IConfig

        public string Id
        {
            get
            {
                // The key is "XDGridColumnsSettings_" plus the runtime class name, with "_POS"
                // added under XDPOS, so the POS build and the other build keep separate layouts.
                return "XDGridColumnsSettings_" + this.GetType().Name +
                    ((SolroMex.XDProgram == XDProg.XDPOS) ? "_POS" : "");
            }

        }
        public string SecondaryId
        {
            get
            {
                // The terminal number is the secondary key, so each terminal stores its own
                // layout.
                return IniFile.Terminal.ToString();
            }

        }

        public string Serialize()
        {
            // Stores both the current view list and the current print list in one JSON object.
            return Newtonsoft.Json.JsonConvert.SerializeObject(new XDGridConfig(_gridViewColumns, _gridPrintColumns));
        }
        public bool Deserialize(string objectString)
        {
            try
            {
                // An object string that parses to null makes the next line throw, which the catch
                // turns into false, just like malformed JSON.
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<XDGridConfig>(objectString);

                // GetGridColumns receives both static lists by reference, so it can replace them,
                // and its result is returned as the success flag.
                return json.GetGridColumns(ref _gridViewColumns, ref _gridPrintColumns);
            }
            catch
            {
                return false;
            }
        }

        #endregion

        /// <summary>
        /// transform ifcolumn
        /// </summary>
        private static bool BoolActionTranslate(object value, object row)
        {
            // A null cell counts as not deleted.
            if (value == null)
                return false;
            
            // True when the text contains the translated yes word that the query writes for
            // deleted documents, and false for the no text.
            return value.ToString().IndexOf(Language.Translate(22)) > -1;
        }
    }
}
