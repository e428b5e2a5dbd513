/*
 * Shows a modal GTK window that lists customer documents with an outstanding due value, for a
 * range of customer key ids and a date window. It shows a due total and can write each customer's
 * due-warning report to PDF, optionally emailing it. Every input change runs GeneralSumatory,
 * which computes two totals and loads the row query into myDSTable. ViewResulInTable then turns
 * those rows into structs through FillList, which also sets TotalValue, and rebuilds the grid
 * before the handler copies TotalValue into the label. Printing goes from HandlePrintButtonClicked
 * through ProcessLiquidationWarning into the static PrintLiquidationWarning, which renders from a
 * temporary copy of the report template.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Data;
using RalnoRa.Entities;
using Application = Gtk.Application;
using Color = Gdk.Color;
using Utils = RalnoRa.Utils.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.Exceptions;

namespace XRest
{
    public class LiquidationWarningDG : Gtk.Window
    {
        /// <summary>
        /// The template is copied to this name inside ReportPath before every render, and the
        /// renderer's ReportURI points at the copy. Each print overwrites it.
        /// </summary>
        private const string ReportTmpName = "TOPRINT_TMP_REPORT_2.xdr";
        /// <summary>
        /// Template file name, looked up under Constant.PathReportA4(reportName). Both the print
        /// handler and PrintLiquidationWarning refuse to continue when it does not exist there.
        /// </summary>
        private const string reportName = "XD_DUE_WARNING.xdr";

        /// <summary>
        /// Static, so it is computed once when the class is first used. It is the folder that
        /// receives the temporary template copy.
        /// </summary>
        private static readonly string ReportPath = Constant.PathReportA4(string.Empty);

        /// <summary>
        /// Text of the DueTotal column taken from the last row FillList processed. When the query
        /// returns no rows the loop does not run, so it keeps its previous value.
        /// </summary>
        private string TotalValue;
        /// <summary>
        /// Row query text, assigned only in the MySQL and SQLite branches of GeneralSumatory. For
        /// any other database type it keeps whatever it held before.
        /// </summary>
        private string SQLQuery;
        /// <summary>
        /// Starting customer, set by the chooser or by looking up the typed key id. The
        /// single-customer print uses it, and nothing on the end-customer side updates it.
        /// </summary>
        private Entity currentCustomerIni;
        /// <summary>
        /// Progress dialog created by ShowSpin. It is destroyed after a range export, or in the
        /// print handler's error path.
        /// </summary>
        private Dialog dialog;
        /// <summary>
        /// Message shown by ShowSpin, so it must be assigned before ShowSpin is called.
        /// </summary>
        private string functionStatus = "";
        /// <summary>
        /// Result of the last successful row query. ViewResulInTable consumes it on every refresh.
        /// </summary>
        private DataTable myDSTable = new DataTable();

        #region controls

        /// <summary>
        /// When active, every generated PDF is also sent to the customer's contact email on a
        /// background thread.
        /// </summary>
        private readonly CheckButton chkEmail;
        /// <summary>
        /// Active by default. When active, documents due on or after the final date stay in the
        /// grid. Its value is also passed as notOverDueDocuments to the report query.
        /// </summary>
        private readonly CheckButton chkIncNLiquid;
        /// <summary>
        /// When active, rows are ordered by ascending due date; otherwise the database order is
        /// used.
        /// </summary>
        private readonly CheckButton chkSortMode;
        private readonly Fixed _MainFixed;
        
        private readonly Label lbTotalValue;

        private readonly XDctrButtonWT ExitButton;
        private readonly XDctrButtonWT PrintButton;
        private readonly XDctrButtonWT ValidateButton;
        
        private readonly XDctrDateCalendarWT _DCBInitialDate;
        private readonly XDctrDateCalendarWT _DCBFinalDate;
        
        /// <summary>
        /// Lower bound of the inclusive customer key id range. It must parse as an integer for
        /// GeneralSumatory to run.
        /// </summary>
        private readonly EntryXD customerEntryIni;
        /// <summary>
        /// Upper bound of the same range. When it equals the lower bound, printing takes the
        /// single-customer path.
        /// </summary>
        private readonly EntryXD customerEntryFin;
        
        /// <summary>
        /// True when the last successful row query returned no rows, and then printing is refused.
        /// A failed query leaves it unchanged.
        /// </summary>
        private bool NoData;

        /// <summary>
        /// Replaced by a new grid on every refresh instead of being updated in place.
        /// </summary>
        private DataGridList<LiquidationWarningStruct> Table1;

        #endregion controls

        /// <summary>
        /// Builds a fixed 1024x768 layout scaled by ViewUtils, then runs one refresh with customer
        /// range 0..0 and both dates set to now. Passing hidden keeps the window invisible for
        /// programmatic printing.
        /// </summary>
        public LiquidationWarningDG(Gtk.Window parent, bool hidden = false) : base(Gtk.WindowType.Toplevel)
        {
            #region Fixed Screen

            WidthRequest = ViewUtils.scale(1024);
            HeightRequest = ViewUtils.scaleHeight(768);

            // The INI screen mode is trimmed and compared case-insensitively, so " fullscreen "
            // also switches to full screen.
            if (IniFile.ScreenMode.Trim().Equals("FULLSCREEN", StringComparison.OrdinalIgnoreCase))
                Fullscreen();

            WindowPosition = WindowPosition.CenterAlways;
            Resizable = false;
            AllowGrow = false;
            Decorated = false;
            Modal = true;
            TransientFor = parent;
            TypeHint = WindowTypeHint.Dialog;

            Title = Language.Translate(20404);

            _MainFixed = new Fixed
            {
                WidthRequest = ViewUtils.scale(1024),
                HeightRequest = ViewUtils.scaleHeight(768)
            };

            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            var lb_Title = new Label();
            lb_Title.ModifyFont(FontDescription.FromString("Arial " + ViewUtils.scaleHeight(20)));
            lb_Title.ModifyFg(StateType.Normal, new Color(0, 0, 0)); //black
            lb_Title.Text = Title;
            SkinUtilsUI.Font.SetLabelFont(lb_Title);
            SkinUtilsUI.Font.SetLabelFontColor(lb_Title);
            _MainFixed.Put(lb_Title, ViewUtils.scale(30), ViewUtils.scaleHeight(20));

            ExitButton = new XDctrButtonWT(ButtonType.Exit);
            ExitButton.Clicked += HandleExitButtonClicked;
            ExitButton.HeightRequest = ViewUtils.scaleHeight(42);
            _MainFixed.Put(ExitButton, ViewUtils.scale(904), ViewUtils.scaleHeight(713));
            
            PrintButton = new XDctrButtonWT
            {
                Text = Language.Translate(14393),
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42)
            };
            
            PrintButton.Clicked += HandlePrintButtonClicked;
            _MainFixed.Put(PrintButton, ViewUtils.scale(800), ViewUtils.scaleHeight(713));

            ////ini
            var custButtonEntryIni = new XDctrButtonWT(ButtonType.Customer);
            custButtonEntryIni.Clicked += HandleCustomerClickedIni;
            _MainFixed.Put(custButtonEntryIni, ViewUtils.scale(250), ViewUtils.scaleHeight(670));

            // Each label and field pair is placed by absolute coordinates in the Fixed container.
            // Moving one control means adjusting its scaled x and y by hand.
            var custButtonLabelIni = new Label(Language.Translate(14396) + " :")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 0
            };
            
            SkinUtilsUI.Font.SetLabelFont(custButtonLabelIni);
            SkinUtilsUI.Font.SetLabelFontColor(custButtonLabelIni);
            _MainFixed.Put(custButtonLabelIni, ViewUtils.scale(30), ViewUtils.scaleHeight(670));

            // Starts at "0" so the first refresh parses a valid range. The text is set in the
            // initializer, before the Changed handler is attached, so construction triggers no
            // extra refresh.
            customerEntryIni = new EntryXD
            {
                Text = "0",
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Format = EntryXD.FormatType.Integer
            };
            
            // Changed fires on each keystroke, so every edit reruns both total queries and the row
            // query and rebuilds the grid.
            customerEntryIni.Changed += HandleChangedIni;
            _MainFixed.Put(customerEntryIni, ViewUtils.scale(140), ViewUtils.scaleHeight(670));

            ////fin
            var custButtonEntryFin = new XDctrButtonWT(ButtonType.Customer);
            custButtonEntryFin.Clicked += HandleCustomerClickedFin;
            _MainFixed.Put(custButtonEntryFin, ViewUtils.scale(250), ViewUtils.scaleHeight(713));

            var custButtonLabelFin = new Label(Language.Translate(14397) + " :")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(custButtonLabelFin);
            SkinUtilsUI.Font.SetLabelFontColor(custButtonLabelFin);
            _MainFixed.Put(custButtonLabelFin, ViewUtils.scale(30), ViewUtils.scaleHeight(713));

            customerEntryFin = new EntryXD
            {
                Text = "0",
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Format = EntryXD.FormatType.Integer
            };
            
            // Unlike the start field, this handler does not look up an entity; it only refreshes.
            customerEntryFin.Changed += HandleChangedFin;
            _MainFixed.Put(customerEntryFin, ViewUtils.scale(140), ViewUtils.scaleHeight(713));

            var labelDataInicial = new Label(Language.Translate(10369) + ": ")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(labelDataInicial);
            SkinUtilsUI.Font.SetLabelFontColor(labelDataInicial);
            _MainFixed.Put(labelDataInicial, ViewUtils.scale(310), ViewUtils.scaleHeight(670));

            // Both pickers start at now. With equal dates the due window from initial to final
            // date is empty, and everything due from today on counts as not yet due.
            _DCBInitialDate = new XDctrDateCalendarWT
            {
                Value = DateTime.Now,
                FontSize = ViewUtils.scaleHeight(10),
                WidthRequest = ViewUtils.scale(140),
                HeightRequest = ViewUtils.scaleHeight(42),
                CalendarSize = XDctrDateCalendarWT.CalendarSizes.Big
            };
            
            _MainFixed.Put(_DCBInitialDate, ViewUtils.scale(400), ViewUtils.scaleHeight(670));
            
            var labelDataFinal = new Label(Language.Translate(10370) + " :")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 0
            };
            
            SkinUtilsUI.Font.SetLabelFont(labelDataFinal);
            SkinUtilsUI.Font.SetLabelFontColor(labelDataFinal);
            _MainFixed.Put(labelDataFinal, ViewUtils.scale(310), ViewUtils.scaleHeight(713));

            _DCBFinalDate = new XDctrDateCalendarWT
            {
                Value = DateTime.Now,
                FontSize = ViewUtils.scaleHeight(10),
                WidthRequest = ViewUtils.scale(140),
                HeightRequest = ViewUtils.scaleHeight(42),
                CalendarSize = XDctrDateCalendarWT.CalendarSizes.Big
            };
            _MainFixed.Put(_DCBFinalDate, ViewUtils.scale(400), ViewUtils.scaleHeight(713));
            
            chkEmail = new CheckButton(Language.Translate(30410))
            {
                HeightRequest = ViewUtils.scaleHeight(42),
                Active = false
            };
            _MainFixed.Put(chkEmail, ViewUtils.scale(660), ViewUtils.scaleHeight(713));

            // Defaults to including documents that are not yet due at the final date.
            chkIncNLiquid = new CheckButton(Language.Translate(20405))
            {
                HeightRequest = ViewUtils.scaleHeight(42),
                Active = true
            };
            _MainFixed.Put(chkIncNLiquid, ViewUtils.scale(550), ViewUtils.scaleHeight(660));
            
            chkSortMode = new CheckButton(Language.Translate(20406))
            {
                HeightRequest = ViewUtils.scaleHeight(42),
                Active = false
            };
            _MainFixed.Put(chkSortMode, ViewUtils.scale(550), ViewUtils.scaleHeight(680));
            
            ValidateButton = new XDctrButtonWT
            {
                Text = Language.Translate(31157),
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42)
            };
            // The date pickers have no change handler, so new dates reach the grid only through
            // this button or through a customer field edit.
            ValidateButton.Clicked += HandleDateClicked;
            _MainFixed.Put(ValidateButton, ViewUtils.scale(550), ViewUtils.scaleHeight(713));

            var labelSaldoTotal = new Label(Language.Translate(20015) + " :")
            {
                WidthRequest = ViewUtils.scale(100),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(labelSaldoTotal);
            SkinUtilsUI.Font.SetLabelFontColor(labelSaldoTotal);
            _MainFixed.Put(labelSaldoTotal, ViewUtils.scale(800), ViewUtils.scaleHeight(670));

            lbTotalValue = new Label
            {
                WidthRequest = ViewUtils.scale(75),
                HeightRequest = ViewUtils.scaleHeight(42),
                Xalign = 1
            };
            SkinUtilsUI.Font.SetLabelFont(lbTotalValue);
            SkinUtilsUI.Font.SetLabelFontColor(lbTotalValue);
            _MainFixed.Put(lbTotalValue, ViewUtils.scale(910), ViewUtils.scaleHeight(670));

            Add(_MainFixed);

            #endregion Fixed Screen

            // Any exception is logged and the window may then never be shown. GeneralSumatory and
            // ViewResulInTable already catch and log their own errors.
            try
            {
                GeneralSumatory();
                ViewResulInTable();

                lbTotalValue.Text = TotalValue;

                if (hidden) HideAll();
                else ShowAll();
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }
        
        /// <summary>
        /// Programmatic entry: builds a hidden window, sets both bounds to the same key and sets
        /// the dates. It then clicks validate to refresh, print to run the single-customer path,
        /// and exit to destroy the window. Setting the start text fires HandleChangedIni, which
        /// loads currentCustomerIni for the print.
        /// </summary>
        public LiquidationWarningDG (Gtk.Window parent, string customerKeyId, DateTime startDate, DateTime endDate) : this (parent, true)
        {
            customerEntryIni.Text = customerKeyId;
            customerEntryFin.Text = customerKeyId;
            _DCBInitialDate.Value = startDate;
            _DCBFinalDate.Value = endDate;
            ValidateButton.Click ();
            PrintButton.Click ();
            ExitButton.Click ();
        }

        private void HandleChangedIni(object sender, EventArgs e)
        {
            // An empty text skips the refresh. Non-numeric text still gets here, but
            // GeneralSumatory then returns early and the grid is rebuilt from the previous rows.
            if (string.IsNullOrEmpty(customerEntryIni.Text))
                return;

            try
            {
                var db = new EntityProvider();
                // If the lookup throws, the starting customer is cleared rather than keeping a
                // stale one.
                currentCustomerIni = db.Get(customerEntryIni.Text);
            }
            catch
            {
                currentCustomerIni = null;
            }

            GeneralSumatory();
            ViewResulInTable();

            lbTotalValue.Text = TotalValue;

            ShowAll();
        }

        private void HandleChangedFin(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(customerEntryFin.Text))
                return;

            GeneralSumatory();
            ViewResulInTable();

            lbTotalValue.Text = TotalValue;

            ShowAll();
        }
        
        private void HandleDateClicked(XDctrButtonWT button)
        {
            GeneralSumatory();
            ViewResulInTable();

            lbTotalValue.Text = TotalValue;

            ShowAll();
        }
        
        /// <summary>
        /// Opens the customer chooser modally. On a selection it stores the entity before setting
        /// the text. Setting the text also fires HandleChangedIni, which looks the customer up
        /// again and refreshes a second time.
        /// </summary>
        private void HandleCustomerClickedIni (XDctrButtonWT sender)
        {
            var flags = Gtk.DialogFlags.DestroyWithParent;

            var fchTSusers = new CustomerChooserUI (Constant.ApplicationName, this, true, flags);
            fchTSusers.Run ();

            if (fchTSusers.Entity != null && customerEntryIni != null) {
                currentCustomerIni = fchTSusers.Entity;
                customerEntryIni.Text = fchTSusers.Entity.KeyId;
                GeneralSumatory ();
                ViewResulInTable ();

                lbTotalValue.Text = TotalValue;

                ShowAll ();
            }
        }
        
        /// <summary>
        /// Same chooser as the start side, but only the text is set. currentCustomerIni is left as
        /// it was.
        /// </summary>
        private void HandleCustomerClickedFin (XDctrButtonWT sender)
        {
            var flags = Gtk.DialogFlags.DestroyWithParent;

            var fchTSusers = new CustomerChooserUI (Constant.ApplicationName, this, true, flags);
            fchTSusers.Run ();

            if (fchTSusers.Entity != null && customerEntryFin != null) {
                customerEntryFin.Text = fchTSusers.Entity.KeyId;
                GeneralSumatory ();
                ViewResulInTable ();

                lbTotalValue.Text = TotalValue;

                ShowAll ();
            }
        }

        /// <summary>
        /// Returns the key ids of Entities rows whose key is in the inclusive range, in database
        /// order. Unlike the totals, it does not filter on EntityType. With 5 and 8 it returns
        /// whichever of 5, 6, 7 and 8 exist. When initial is greater than final, or on any error
        /// (logged), it returns an empty list.
        /// </summary>
        private List<int> GetAllClients(int initial, int final)
        {
            try
            {
                string query = $"SELECT KeyId FROM Entities WHERE KeyId >= {initial} and KeyId <= {final}";

                DataTable dT = Db.CurrentDatabase.GetDataTable(query);

                if (dT.Rows.Count == 0)
                    return new List<int>();

                List<int> allClients = new List<int>();

                for (int i = 0; i < dT.Rows.Count; i++)
                {
                    // The value goes through ToString before Convert.ToInt32, so any numeric
                    // column type the provider returns is accepted.
                    int keyId = Convert.ToInt32(dT.Rows[i]["KeyId"].ToString());
                    allClients.Add(keyId);
                }

                return allClients;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return new List<int>();
            }
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling quotes, so O'Neil becomes
        /// O''Neil. MySQL also gets backslashes doubled because it treats a backslash inside a
        /// string as an escape. Null gives an empty string.
        /// </summary>
        private static string SqlText(string value)
        {
            if (value == null)
                return string.Empty;

            value = value.Replace("'", "''");
            return IniFile.DbType == DbTypes.MYSQL ? value.Replace("\\", "\\\\") : value;
        }
        
        /// <summary>
        /// Refreshes myDSTable and NoData from the current dates, range and check boxes. It first
        /// sums the due and not-yet-due totals, then embeds them as constant columns in the row
        /// query. If either bound fails to parse it returns without touching any state. Errors are
        /// logged and leave the previous rows in place.
        /// </summary>
        private void GeneralSumatory()
        {
            try
            {
                // The dates are formatted as yyyy-MM-dd so they compare with SQL date() values.
                // The time of day is dropped.
                string myDate1 = _DCBInitialDate.Value.ToString("yyyy-MM-dd");
                string myDate2 = _DCBFinalDate.Value.ToString("yyyy-MM-dd");

                int keyIdIni;
                int keyIdFin;
                if (!int.TryParse(customerEntryIni.Text, out keyIdIni) || !int.TryParse(customerEntryFin.Text, out keyIdFin))
                    return;

                // Sums each document's due value signed by its document type: flow 1 adds, flow 2
                // subtracts, and any other flow adds zero. Each value is rounded to two decimals
                // before summing. Documents come from both header tables through UNION ALL,
                // restricted to entity type 0, due values above 0.01 and the key range.
                string sDueTotal = "select  sum(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2)) " +
                    "FROM Entities, XConfigDocumentsTypes, (select DueValue,EntityKeyId,DueDate,DocumentTypeId from DocumentsHeaders UNION ALL select DueValue,EntityKeyId,DueDate,DocumentTypeId from DocHeadersManual) as Documents " +
                    "WHERE Documents.EntityKeyId = Entities.KeyId and Entities.EntityType = 0 " +
                    "and Documents.DocumentTypeId = XConfigDocumentsTypes.Id and DueValue > 0.01 " +
                    $"and date(DueDate) >= date('{myDate1}') and Documents.EntityKeyId >= {keyIdIni} and Documents.EntityKeyId <= {keyIdFin}";

                // The window is due date on or after the initial date and strictly before the
                // final date. A document due exactly on the final date falls into the not-yet-due
                // total instead.
                sDueTotal += $" and date(DueDate) < date('{myDate2}')";

                decimal DueTotal = 0.00m;
                var dr = Db.CurrentDatabase.GetDataRow(sDueTotal);
                // The boolean from TryGetDecimal is ignored; whatever it writes to DueTotal is
                // used.
                StringUtils.TryGetDecimal(dr[0].ToString(), out DueTotal);
                // Rounding is away from zero at the midpoint, so 2.345 becomes 2.35 rather than
                // the banker's 2.34.
                DueTotal = Math.Round(DueTotal, 2, MidpointRounding.AwayFromZero);

                // Same sum as the due total, but only for documents due on or after the final
                // date, with no lower bound from the initial date.
                string sNotDueTotal = "select  sum(ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2)) " +
                    "FROM Entities, XConfigDocumentsTypes, (select DueValue,EntityKeyId,DueDate,DocumentTypeId from DocumentsHeaders UNION ALL select DueValue,EntityKeyId,DueDate,DocumentTypeId from DocHeadersManual) as Documents " +
                    "WHERE Documents.EntityKeyId = Entities.KeyId and Entities.EntityType = 0 " +
                    "and Documents.DocumentTypeId = XConfigDocumentsTypes.Id and DueValue > 0.01 " +
                    $"and date(DueDate) >= date('{myDate2}') and Documents.EntityKeyId >= {keyIdIni} and Documents.EntityKeyId <= {keyIdFin}";

                decimal NotDueTotal;
                var dr_ = Db.CurrentDatabase.GetDataRow(sNotDueTotal);
                StringUtils.TryGetDecimal(dr_[0].ToString(), out NotDueTotal);
                NotDueTotal = Math.Round(NotDueTotal, 2, MidpointRounding.AwayFromZero);

                // The two dialect branches differ only in string concatenation and in how the day
                // difference is computed. Any change to the selected columns or filters has to be
                // made in both.
                if (IniFile.DbType == DbTypes.MYSQL) // MySql
                {
                    // Builds one row per document. DocId joins the type key, series and number.
                    // Delay is the due date minus the final date in days, so a document due ten
                    // days before the final date shows -10. Value and DueValue are signed the same
                    // way as the totals. License columns come from SolroMex through SqlText. The
                    // totals repeat as text on every row, and Total is their sum: 120.50 and 30.00
                    // give 150.50.
                    SQLQuery = "SELECT CONCAT(XConfigDocumentsTypes.KeyId, ' ', SerieId,'/', Number) as DocId,date(CloseDate) as Date,date(DueDate) as DueDate," +
                               $"(select DATEDIFF(DueDate, date('{myDate2}'))) as Delay," +
                               "ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN Total WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (Total * - 1) ELSE 0.000000 END,2) as Value," +
                               "ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2) as DueValue," +
                               $"'{SqlText(SolroMex.ClientComercialName)}' as LicenseName,'{SqlText(SolroMex.ClientAddress)}' as LicenseAddress,'{SqlText(SolroMex.ClientPostalCode)}' as LicensePostalCode,'{SqlText(SolroMex.ClientCity)}' as LicenseCity,'{SqlText(SolroMex.ClientCountry)}' as LicenseCountry,'{SqlText(SolroMex.ClientVat)}' as LicenseVat," +
                               "Name as CustomerName,Address as CustomerAddress,PostalCode as CustomerPostalCode,City as CustomerCity,Country as CustomerCountry,Entities.KeyId as CustomerKeyId," +
                               $"'{DueTotal.ToString("0.00")}' as DueTotal,'{NotDueTotal.ToString("0.00")}' as NotDueTotal,'{(DueTotal + NotDueTotal).ToString("0.00")}' as Total " +
                               "FROM Entities, (select Number,SerieId,DueValue,Total,EntityKeyId,DueDate,CloseDate,DocumentTypeId from DocumentsHeaders UNION ALL select Number,SerieId,DueValue,Total,EntityKeyId,DueDate,CloseDate,DocumentTypeId from DocHeadersManual) as Documents, XConfigDocumentsTypes " +
                               "WHERE Documents.EntityKeyId = Entities.KeyId and Entities.EntityType = 0 " +
                               $"and Documents.DocumentTypeId = XConfigDocumentsTypes.Id and DueValue > 0.01 and date(DueDate) >= date('{myDate1}') and Documents.EntityKeyId >= {keyIdIni} and Documents.EntityKeyId <= {keyIdFin}";

                    // When unchecked, the grid keeps only documents due before the final date,
                    // matching the due total. NotDueTotal is still embedded either way.
                    if (!chkIncNLiquid.Active)
                        SQLQuery += $" and date(DueDate) < date('{myDate2}')";

                    if (chkSortMode.Active)
                        SQLQuery += " ORDER BY DueDate ASC";
                }
                else if (IniFile.DbType == DbTypes.SQLITE) // Sqlite
                {
                    // SQLite has no DATEDIFF, so the day difference is the julianday difference
                    // cast to integer. Fractional parts are truncated.
                    SQLQuery = "SELECT (XConfigDocumentsTypes.KeyId || ' ' || SerieId  || '/' || Number) as DocId ,date(CloseDate) as Date,date(DueDate) as DueDate," +
                               $"(select cast((julianday(DueDate) - julianday('{myDate2}')) as integer)) as Delay," +
                               "ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN Total WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (Total * - 1) ELSE 0.000000 END,2) as Value," +
                               "ROUND(CASE WHEN XConfigDocumentsTypes.CheckingAccountFlow = 1 THEN DueValue WHEN XConfigDocumentsTypes.CheckingAccountFlow = 2 THEN (DueValue * - 1) ELSE 0.000000 END,2) as DueValue," +
                               $"'{SqlText(SolroMex.ClientComercialName)}' as LicenseName,'{SqlText(SolroMex.ClientAddress)}' as LicenseAddress,'{SqlText(SolroMex.ClientPostalCode)}' as LicensePostalCode,'{SqlText(SolroMex.ClientCity)}' as LicenseCity,'{SqlText(SolroMex.ClientCountry)}' as LicenseCountry,'{SqlText(SolroMex.ClientVat)}' as LicenseVat," +
                               "Name as CustomerName,Address as CustomerAddress,PostalCode as CustomerPostalCode,City as CustomerCity,Country as CustomerCountry," +
                               "Entities.KeyId as CustomerKeyId," +
                               $"'{DueTotal.ToString("0.00")}' as DueTotal,'{NotDueTotal.ToString("0.00")}' as NotDueTotal,'{(DueTotal + NotDueTotal).ToString("0.00")}' as Total " +
                               "FROM Entities, (select Number,SerieId,DueValue,Total,EntityKeyId,DueDate,CloseDate,DocumentTypeId from DocumentsHeaders UNION ALL select Number,SerieId,DueValue,Total,EntityKeyId,DueDate,CloseDate,DocumentTypeId from DocHeadersManual) as Documents, XConfigDocumentsTypes " +
                               "WHERE Documents.EntityKeyId = Entities.KeyId and Entities.EntityType = 0 " +
                               $"and Documents.DocumentTypeId = XConfigDocumentsTypes.Id and DueValue > 0.01 and date(DueDate) >= date('{myDate1}') and Documents.EntityKeyId >= {keyIdIni} and Documents.EntityKeyId <= {keyIdFin}";

                    if (!chkIncNLiquid.Active)
                        SQLQuery += $" and date(DueDate) < date('{myDate2}')";

                    if (chkSortMode.Active)
                        SQLQuery += " ORDER BY DueDate ASC";
                }
                
                // If the database type matched neither branch, this runs whatever SQLQuery held
                // before.
                myDSTable = Db.CurrentDatabase.GetDataTable(SQLQuery);

                // Reached only after a successful query, so a failure above leaves NoData at its
                // old value.
                NoData = myDSTable.Rows.Count == 0;
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Converts myDSTable to structs and reads the column layout from the report XML, falling
        /// back to a built-in list. It removes the old grid, creates a new one with that data and
        /// layout and places it at the top of the window. Errors are logged and the old grid may
        /// stay removed.
        /// </summary>
        private void ViewResulInTable()
        {
            try
            {
                List<LiquidationWarningStruct> vData = FillList(myDSTable);

                // With the enum name shown this yields REPORT_X_DUE_WARNING.xml, read from
                // Constant.PathXml.
                string ModelPath = "REPORT_" + ReportType.X_DUE_WARNING.ToString().ToUpper() + ".xml";

                string[] tableColumnsOrder = ReportInfoBO.GetColumnsOrder(Constant.PathXml + ModelPath);

                // Each fallback entry is "header,property,alignment"; the middle part must match a
                // LiquidationWarningStruct property name. The XML layout is used whenever it
                // returns at least one column.
                if (tableColumnsOrder.Length == 0)
                {
                    tableColumnsOrder = new[]
                    {
                        $"{Language.Translate(32086)},CustomerName,left", // customer
                        $"{Language.Translate(33696)},DocId,left", // document number
                        $"{Language.Translate(32263)},Date,left", // emission date
                        $"{Language.Translate(20076)},DueDate,right", // due date
                        $"{Language.Translate(35160)},Delay,right", // days of delay
                        $"{Language.Translate(34383) },Value,right", // value
                        $"{Language.Translate(42426)},DueValue,right" // due value
                    };
                }

                ((Container) _MainFixed).Remove(Table1);
                // Because a new grid is created each time, any sorting or column reordering the
                // user did is lost on refresh.
                Table1 = new DataGridList<LiquidationWarningStruct>(vData, tableColumnsOrder)
                {
                    HeightRequest = ViewUtils.scaleHeight(600),
                    WidthRequest = ViewUtils.scale(955),
                };

                Table1.SetDataGridLines(TreeViewGridLines.Both);
                Table1.SetTextMargin(ViewUtils.scaleHeight(50));
                Table1.SetTextFont("Arial " + ViewUtils.scaleHeight(18));
                Table1.SetSortableAndReordenable(true, true);
                Table1.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

                _MainFixed.Put(Table1, ViewUtils.scale(30), ViewUtils.scaleHeight(50));
            }
            catch (Exception exc)
            {
                Log.Write(exc);
            }
        }
        
        /// <summary>
        /// Maps each row to a struct, formatting both dates as yyyy-MM-dd and rounding the money
        /// values to two decimals away from zero. Delay is parsed through its string form. Any
        /// conversion error, such as a NULL in a converted column, is logged and the whole result
        /// becomes an empty list.
        /// </summary>
        private List<LiquidationWarningStruct> FillList(DataTable dt)
        {
            try
            {
                LiquidationWarningStruct vd;
                List<LiquidationWarningStruct> myData = new List<LiquidationWarningStruct>();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    vd = new LiquidationWarningStruct();
                    vd.DocId = dt.Rows[i]["DocId"].ToString();
                    vd.Date = Convert.ToDateTime(dt.Rows[i]["Date"]).ToString("yyyy-MM-dd");
                    vd.DueDate = Convert.ToDateTime(dt.Rows[i]["DueDate"]).ToString("yyyy-MM-dd");
                    vd.Delay = Convert.ToInt32(dt.Rows[i]["Delay"].ToString());
                    vd.Value = Math.Round((decimal)StringUtils.StringToDecimal(dt.Rows[i]["Value"]),2, MidpointRounding.AwayFromZero);
                    vd.DueValue = Math.Round((decimal)StringUtils.StringToDecimal(dt.Rows[i]["DueValue"]),2, MidpointRounding.AwayFromZero);
                    vd.CustomerName = dt.Rows[i]["CustomerName"].ToString();
                    myData.Add(vd);

                    // Every row carries the same DueTotal, so overwriting it on each pass leaves
                    // that shared value. The label shows only the due total, not the combined
                    // Total.
                    TotalValue = Math.Round((decimal)StringUtils.StringToDecimal(dt.Rows[i]["DueTotal"]),2, MidpointRounding.AwayFromZero).ToString();
                }

                return myData;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                return new List<LiquidationWarningStruct>();
            }
        }

        /// <summary>
        /// The grid binds columns by these property names, so renaming one requires changing the
        /// fallback column list and the report XML as well.
        /// </summary>
        private struct LiquidationWarningStruct
        {
            public string DocId { get; set; }
            public string Date { get; set; }
            public string DueDate { get; set; }
            public int Delay { get; set; }
            public decimal Value { get; set; }
            public decimal DueValue { get; set; }
            public string CustomerName { get; set; }
        }

        /// <summary>
        /// Does nothing without an email address. Otherwise it prepares the mailing engine with the
        /// document description and customer name placeholders, then hands off to a background
        /// thread. The PDF may still be being written when this returns, which is why the worker
        /// waits for the file.
        /// </summary>
        private static void SendRecipeViaEmail(string filename, string customerName, string customerEmail)
        {
            if (string.IsNullOrEmpty(customerEmail))
                return;

            var engine = new HtmlMailingEngine();
            engine.AddMessageParameter("[DOCUMENT_DESCRIPTION]", "Aviso de Vencimento");
            engine.AddMessageParameter("[CUSTOMER_NAME]", customerName);

            var thread = new Thread(SendRecipeViaEmailWorker);
            // The worker reads the array by position, so the order filename, email, engine must
            // stay as it is.
            thread.Start(new object[] { filename, customerEmail, engine });
        }

        /// <summary>
        /// Runs on its own thread. It returns quietly if any argument is missing or has the wrong
        /// type. It polls Utils.IsFileReady every 500 ms and gives up once the counter reaches 20,
        /// roughly ten seconds. After that it builds the message, attaches the file and sends it.
        /// </summary>
        private static void SendRecipeViaEmailWorker(object obj)
        {
            try
            {
                var arr = obj as object[];

                if (arr == null)
                    return;

                var filename = arr[0] as string;

                if (filename == null)
                    return;

                var customerEmail = arr[1] as string;

                if (customerEmail == null)
                    return;

                var engine = arr[2] as HtmlMailingEngine;

                if (engine == null)
                    return;

                var i = 0;
                while (!Utils.IsFileReady(filename) && i < 20)
                {
                    Thread.Sleep(500);
                    i++;
                }

                if (i == 20)
                    return;
                
                // Subject and body come from the engine's current configuration and are decorated
                // with the global user variables. The attachment uses the full path because the
                // filename is relative to the working directory.
                var msg = new MessageEntity(engine.GetCurrentConfigUsage(null), RecipientType.Email);
                msg.AddRecipient(customerEmail, RecipientType.Email);

                msg.Layout.Subject = engine.DecorateMessage(msg.Layout.Subject, GlobalVars.GlobalDicUserVars);
                msg.Layout.Content = engine.DecorateMessage(msg.Layout.Content, GlobalVars.GlobalDicUserVars);
                msg.AddFileAttachment(System.IO.Path.GetFullPath(filename));

                engine.Send(msg);
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                // Failures are only logged and written to the console; nothing reports back to the
                // window.
                Console.WriteLine(exc.Message);
            }
        }

        /// <summary>
        /// Fetches the customer's documents, then copies the template to the temporary file. It
        /// picks or accepts an output path and builds a DinamicReport. Hidden mode saves the PDF
        /// directly; otherwise it opens a print dialog. Every failure surfaces as a
        /// ReportException, and ContinueProcessing is set only for the no-documents case so a range
        /// export can skip that customer.
        /// </summary>
        public static void PrintLiquidationWarning(Entity customer, DateTime inicialDate, DateTime finalDate, 
            bool notOverDueDocuments, bool isInThread, bool openFile, string pdfFilePath, bool hiddenProcess)
        {
            try
            {
                // get rows
                DataTable dT = Db.CurrentDatabase.
                    GetCustomerOverDueDocuments(customer.KeyId, inicialDate.ToString("yyyy-MM-dd"), finalDate.ToString("yyyy-MM-dd"), notOverDueDocuments);

                // A null table and an empty table are treated differently: null is a hard error,
                // while no rows lets batch callers move on.
                if (dT == null)
                    throw new ReportException(Language.Translate(42427) + " " + customer.KeyId); // Customer KeyId

                if (dT.Rows.Count <= 0)
                    throw new ReportException(Language.Translate(42428, customer.KeyId)) { ContinueProcessing = true }; // customer KeyId / no OverDueDocuments

                string reportPath = Constant.PathReportA4(reportName) + reportName;

                if (!File.Exists(reportPath))
                    throw new ReportException(Language.Translate(42429, reportName)); // report name was not found

                string pRepMod1;
                // The reader detects the encoding from a byte order mark, and the text is written
                // back through a StreamWriter.
                using(var d = new StreamReader(reportPath, true))
                {
                    pRepMod1 = d.ReadToEnd();
                }
                #region SAVE TEMP FILE

                if (File.Exists(ReportPath + ReportTmpName))
                    File.Delete(ReportPath + ReportTmpName);

                using(var f = new StreamWriter(ReportPath + ReportTmpName, false))
                {
                    f.Write(pRepMod1);
                }
                #endregion SAVE TEMP FILE

                // "Reports" is relative to the current working directory, so the output location
                // depends on where the application was started.
                if (!Directory.Exists("Reports"))
                {
                    Directory.CreateDirectory("Reports");
                    File.SetAttributes("Reports", FileAttributes.Directory);
                }

                string reportFilePath = pdfFilePath;

                // create pdf filename if not given
                if (string.IsNullOrEmpty(reportFilePath))
                {
                    // When no path is given, hidden mode reuses one fixed name per customer, so
                    // later runs replace earlier files. Visible mode appends the current year,
                    // month, day, hour, minute, second and millisecond as plain numbers.
                    reportFilePath = hiddenProcess
                        ? "Reports" + System.IO.Path.DirectorySeparatorChar + "AVencimento-Cliente-N-" + customer.KeyId + ".pdf"
                        : "Reports" + System.IO.Path.DirectorySeparatorChar + "AVencimento-Cliente-N-" + customer.KeyId +
                          "-" +
                          DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour +
                          DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond + ".pdf";
                }

                // Deleting first means the renderer always writes a fresh file, and IsFileReady in
                // the email worker cannot see an old one.
                if (File.Exists(reportFilePath)) // remove old pdf if exists
                    File.Delete(reportFilePath);

                var repEstracto = new ReportPrintUI.DinamicReport
                {
                    DokName = "DUEWARN",
                    DataTable = dT,
                    GenericObj = customer,
                    ReportVars = new Dictionary<string, string>(),

                    A4Rep = new ReportBE
                    {
                        Id = 0,
                        Name = reportFilePath,
                        Parameters = "SQL",
                        ReportURI = ReportPath + ReportTmpName,
                        TerminalId = IniFile.Terminal,
                        Visible = true
                    }
                };

                // Application.Invoke queues the work on the GTK main loop, which is required when
                // this is called from another thread. In that case the method returns before
                // anything is rendered.
                if (isInThread)
                {
                    Application.Invoke((a, b) =>
                    {
                        if (hiddenProcess)
                        {
                            ReportPrintUI.SavePDFAs(reportFilePath, repEstracto, openFile, true, true);
                            return;
                        }

                        // Both branches open the print dialog without a parent window. Only the
                        // fourth constructor argument follows isInThread.
                        ReportPrintUI repPrintDialog = new ReportPrintUI(null, repEstracto, true, true, true);
                        repPrintDialog.ShowAll();
                    });
                }
                else
                {
                    if (hiddenProcess)
                    {
                         ReportPrintUI.SavePDFAs(reportFilePath, repEstracto, openFile, true, false);
                         return;
                    }

                    ReportPrintUI repPrintDialog = new ReportPrintUI(null, repEstracto, true, false, true);
                    repPrintDialog.ShowAll();   
                }
            }
            catch (ReportException e)
            {
                // The ReportException is re-wrapped but keeps ContinueProcessing, so the range
                // loop can still tell skippable failures apart.
                throw new ReportException(e.Message, e) { ContinueProcessing = e.ContinueProcessing };
            }
            catch (Exception e)
            {
                Log.Write(e);
                // Any other error is logged and becomes a generic ReportException that does not
                // set ContinueProcessing.
                throw new ReportException(Language.Translate(42431), e); // fatal error on print pdf
            }
        }

        /// <summary>
        /// Refuses when the grid has no data or the template is missing, and makes sure the Reports
        /// folder exists. Unparsable bounds become 0. Different bounds export every customer in the
        /// range silently. Equal bounds print only currentCustomerIni, regardless of the parsed
        /// key.
        /// </summary>
        protected void HandlePrintButtonClicked(XDctrButtonWT sender)
        {
            if (NoData)
            {
                MessageDG.ShowExclamation(this, Language.Translate(30334), Language.Translate(12236));
                return;
            }

            if (!File.Exists(Constant.PathReportA4(reportName) + reportName))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42429, reportName));
                return;
            }

            if (!Directory.Exists("Reports"))
            {
                Directory.CreateDirectory("Reports");
                File.SetAttributes("Reports", FileAttributes.Directory);
            }

            int keyIdIni;
            int keyIdFin;

            int.TryParse(customerEntryIni.Text, out keyIdIni);
            int.TryParse(customerEntryFin.Text, out keyIdFin);

            try
            {
                // For example, 10 and 10 take the single path, while 10 and 15 loop over the
                // existing ids 10 to 15.
                if (keyIdIni != keyIdFin)
                {
                    // multiple entities export
                    functionStatus = Language.Translate(42432);

                    // ShowSpin pumps pending events so the progress dialog is drawn before this
                    // loop blocks the UI thread.
                    ShowSpin();
                    
                    EntityProvider eP = new EntityProvider();

                    List<int> allClients = GetAllClients(keyIdIni, keyIdFin);

                    foreach (int client in allClients)
                    {
                        try
                        {
                            // Each customer is fetched by key and printed in batch mode: hidden,
                            // saved straight to PDF, and not opened.
                            ProcessLiquidationWarning(eP.Get(client.ToString()), true);
                        }
                        catch (ReportException exc)
                        {
                            // Customers without documents are logged and skipped. Any other report
                            // error stops the whole batch and goes to the outer handler.
                            if (exc.ContinueProcessing)
                                Log.Write(exc);
                            else
                                throw;
                        }
                    }
                    
                    dialog?.Destroy();
                    
                    MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(46079));
                    // Opens the Reports folder with the operating system's default handler once
                    // every customer is done.
                    Process.Start(System.IO.Path.GetFullPath("Reports"));
                }
                else
                {
                    // single entity export
                    ProcessLiquidationWarning(currentCustomerIni);
                }
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                dialog?.Destroy();
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42431));
            }
        }

        /// <summary>
        /// A null customer is ignored, which covers a start key that never matched an entity. The
        /// path is always timestamped and passed in, so PrintLiquidationWarning never builds its
        /// own. Single mode opens the print dialog; batch mode saves hidden and does not open the
        /// file. The email worker uses the same path.
        /// </summary>
        private void ProcessLiquidationWarning(Entity customer, bool multipleEntities = false)
        {
            if (customer == null)
                return;

            string sPathModFile = "Reports" + System.IO.Path.DirectorySeparatorChar +
            "AVencimento-Cliente-N-" + customer.KeyId + "-" +
            DateTime.Now.Year + DateTime.Now.Month + DateTime.Now.Day + DateTime.Now.Hour + DateTime.Now.Minute + DateTime.Now.Second + DateTime.Now.Millisecond + ".pdf";

            PrintLiquidationWarning(customer, _DCBInitialDate.Value, _DCBFinalDate.Value, chkIncNLiquid.Active,
                false, !multipleEntities, sPathModFile, multipleEntities);

            if (chkEmail.Active)
            {
                SendRecipeViaEmail(sPathModFile, customer.Name, customer.ContactEmail);
            }
        }
        
        /// <summary>
        /// Destroys the window first, then disposes the managed wrapper.
        /// </summary>
        protected void HandleExitButtonClicked(XDctrButtonWT sender)
        {
            Destroy();
            Dispose();
        }
    
        /// <summary>
        /// Builds an undecorated modal dialog over this window showing functionStatus, then flushes
        /// pending events so it appears right away. It does not close itself; callers destroy it
        /// through the dialog field.
        /// </summary>
        public void ShowSpin()
        {
            dialog = new Dialog
            {
                Decorated = false,
                Modal = true,
                Opacity = 50,
                WindowPosition = WindowPosition.CenterAlways,
                TransientFor = this
            };
            dialog.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            var fix = new Fixed();
            dialog.VBox.Add(fix);

            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(300), ViewUtils.scaleHeight(150));

            var lbMessage = new Label
            {
                WidthRequest = ViewUtils.scale(260),
                HeightRequest = ViewUtils.scaleHeight(30),
                Text = functionStatus,
                Xalign = 0.5f
            };
            SkinUtilsUI.Font.SetLabelFont(lbMessage);
            SkinUtilsUI.Font.SetLabelFontColor(lbMessage);
            fix.Put(lbMessage, ViewUtils.scale(20), ViewUtils.scaleHeight(60));

            dialog.ShowAll();

            // Without this loop the dialog would not be painted until the caller's long work
            // returned control to the main loop.
            while (Application.EventsPending())
                Application.RunIteration();
        }

        /// <summary>
        /// Public holder grouping a report definition with its type, data table, title, action
        /// date, date range and query text.
        /// </summary>
        public struct PrintReports
        {
            public ReportBE   A4Rep                 { get; set; }
            public ReportType ReportType            { get; set; }
            public DataTable  PrintDataTable        { get; set; }
            public string     ReportTitle           { get; set; }
            public string     ReportActionDate      { get; set; }
            public string     StartDate             { get; set; }
            public string     EndDate               { get; set; }
            public string     SqlQuery              { get; set; }
        }
    }
}
