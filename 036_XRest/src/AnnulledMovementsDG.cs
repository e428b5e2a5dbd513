/*
 * Shows a modal, full-screen grid of deleted sales document lines, with buttons to print, export,
 * configure columns or close. The constructor builds the fixed layout and a spinner image, then
 * starts a worker thread that runs ViewTabel. ViewTabel queries the rows, normalises their signs,
 * builds the grid through LoadGridSettings and swaps the spinner for the grid on the GTK thread.
 * Column layouts live in static lists that every instance shares. IConfig lets ConfigProvider load
 * and save those lists as JSON, keyed by window type and terminal.
 */
using System;
using Gdk;
using Gtk;
using System.Threading;
using System.Collections.Generic;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using System.Data;
using RalnoRa.Entities;
using Newtonsoft.Json;
using System.Linq;

namespace XRest
{
    public class AnnulledMovementsDG : Gtk.Window, IConfig
    {
        #region Partial Declaration

        /// <summary>
        /// Absolute-position container sized to the whole window; every control, the spinner and
        /// later the grid are placed on it.
        /// </summary>
        private Gtk.Fixed _MainFixed;
        private XDctrButtonWT ExitButton;
        private XDctrButtonWT PrintButton;
        private XDctrButtonWT ExportButton;
        private Gtk.Image _SpinImage;
        #endregion

        private readonly SalesDocumentProvider _salesDocumentProvider;
        /// <summary>
        /// Stays null until the worker thread has built it, so each button handler that needs it
        /// returns early until then.
        /// </summary>
        private XDctrGridView _grid;

        /// <summary>
        /// Background thread that loads the data, so the window can show the spinner while the
        /// query runs.
        /// </summary>
        private Thread thViewResult;
        /// <summary>
        /// Static grid styling built once, on the first call to LoadGridSettings, and reused by
        /// every later instance.
        /// </summary>
        private static XDctrGridView.settings _gridSettings = null;
        /// <summary>
        /// Active on-screen column layout, shared by all instances; starts as clones of the
        /// defaults and may then be replaced by saved or user-edited settings.
        /// </summary>
        private static List<XDctrGridViewColumn.Settings> _gridViewColumns = null;
        private static List<XDctrGridViewColumn.Settings> _gridPrintColumns = null;
        /// <summary>
        /// Reference layouts handed to the column configuration dialog; they are built once and
        /// never replaced here, so users can return to them.
        /// </summary>
        private static List<XDctrGridViewColumn.Settings> _gridDefaultViewColumns = null;
        private static List<XDctrGridViewColumn.Settings> _gridDefaultPrintColumns = null;

        private int windowHeight = ViewUtils.scaleHeight(768);
        private int windowWidth = ViewUtils.scale(1024);

        private RalnoRa.Utils.ReportType reportType = RalnoRa.Utils.ReportType.ANNOPRINT;

        /// <summary>
        /// Range bounds used only when the window is not limited to the session day; if the
        /// constructor gets null they keep default(DateTime).
        /// </summary>
        private DateTime _startDate;
        private DateTime _endDate;

        private ConfigProvider _configProvider;

        /// <summary>
        /// ViewDay picks the current session date over the startDate/endDate range; the dates
        /// matter only when ViewDay is false.
        /// </summary>
        public AnnulledMovementsDG(Gtk.Window parent, bool ViewDay, DateTime? startDate = null, DateTime? endDate = null) :
           base(Gtk.WindowType.Toplevel)
        {
            _salesDocumentProvider = new SalesDocumentProvider();

            if (startDate != null)
            {
                _startDate = startDate.Value;
            }
            if (endDate != null)
            {
                _endDate = endDate.Value;
            }


            #region gtk-c#
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Utility;
            this.WidthRequest = windowWidth;
            this.HeightRequest = windowHeight;
            this.WindowPosition = WindowPosition.CenterAlways;
            #endregion
            this.Decorated = false;
            this.Modal = true;
            this.Title = Language.Translate(10343);

            this._MainFixed = new Gtk.Fixed();
            this._MainFixed.WidthRequest = ViewUtils.scale(1024);
            this._MainFixed.HeightRequest = ViewUtils.scaleHeight(768);
            this.Add(this._MainFixed);
            SkinUtilsUI.Background.SetFixedBackgroundColor(this._MainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            _configProvider = new ConfigProvider();

            #region config

            XDctrButtonWT cnfgButton = new XDctrButtonWT(ButtonType.Config, Language.Translate(42436));
            cnfgButton.WidthRequest = ViewUtils.scale(180);
            cnfgButton.HeightRequest = ViewUtils.scaleHeight(45);
            cnfgButton.Clicked += HandleGridColumnsConfigButtonClicked;
            this._MainFixed.Put(cnfgButton, ViewUtils.scale(10), ViewUtils.scaleHeight(708));
            #endregion

            #region Exit
            ExitButton = new XDctrButtonWT(ButtonType.Close);
            ExitButton.WidthRequest = ViewUtils.scale(120);
            ExitButton.HeightRequest = ViewUtils.scaleHeight(45);
            ExitButton.Clicked += HandleExitButtonClicked;
            this._MainFixed.Put(ExitButton, ViewUtils.scale(894), ViewUtils.scaleHeight(708));
            #endregion

            #region Print
            PrintButton = new XDctrButtonWT(ButtonType.Print);
            PrintButton.WidthRequest = ViewUtils.scale(120);
            PrintButton.HeightRequest = ViewUtils.scaleHeight(45);
            PrintButton.Clicked += HandlePrintButtonClicked;
            this._MainFixed.Put(PrintButton, ViewUtils.scale(764), ViewUtils.scaleHeight(708));
            #endregion

            #region  Export
            ExportButton = new XDctrButtonWT(ButtonType.Export);
            ExportButton.WidthRequest = ViewUtils.scale(120);
            ExportButton.HeightRequest = ViewUtils.scaleHeight(45);
            ExportButton.Text = Language.Translate(30313);
            ExportButton.Clicked += HandleExportButtonClicked;
            this._MainFixed.Put(ExportButton, ViewUtils.scale(634), ViewUtils.scaleHeight(708));
            #endregion

            #region SpinImage
            // Full-window animated spinner placed at the origin, so it covers the area the grid
            // will use until loading ends.
            this._SpinImage = new Gtk.Image();
            this._SpinImage.HeightRequest = ViewUtils.scaleHeight(768);
            this._SpinImage.WidthRequest = ViewUtils.scale(1024);
            this._MainFixed.Put(this._SpinImage, 0, 0);
            this._SpinImage.PixbufAnimation = new Gdk.PixbufAnimation(Constant.PathImageControls + "spinner.gif");
            #endregion

            #region Load transactions
            try
            {
                // Loading runs on its own thread; ViewTabel marshals its UI changes back through
                // Application.Invoke.
                thViewResult = new Thread(
                   new ParameterizedThreadStart((object data) =>
                   {
                       ViewTabel(ViewDay);
                   })
                );
                thViewResult.Start();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            #endregion

            ShowAll();
        }
        #region viewClassificationTabel

        /// <summary>
        /// Fetches deleted document lines and turns them into the grid. ViewDayOnly filters sales
        /// documents created on the session date, with the same start and end date. Otherwise it
        /// uses the constructor's range and asks the provider for every document body. Any failure
        /// is logged and the window is destroyed on the GTK thread.
        /// </summary>
        private void ViewTabel(bool ViewDayOnly)
        {
            try
            {
                List<DocumentBodyBE> LSTData = new List<DocumentBodyBE>();

                DocumentSelectionCriteria documentSelectionCriteria = new DocumentSelectionCriteria();
                documentSelectionCriteria.DateFilterCriteria = DateFilterCriteria.DateCreated;
                if (ViewDayOnly)
                {
                    documentSelectionCriteria.DocumentType = EDocumentType.Sales;
                    documentSelectionCriteria.InitialDate = Function.GetSessionDateTime();
                    documentSelectionCriteria.FinalDate = Function.GetSessionDateTime();

                    // The same session date is used for both bounds, so GetAllDayDocumentBody
                    // receives a single-day range.
                    LSTData = _salesDocumentProvider.GetAllDayDocumentBody("DocumentsBodysDeleted", documentSelectionCriteria);

                }
                else
                {
                    documentSelectionCriteria.InitialDate = _startDate;
                    documentSelectionCriteria.FinalDate = _endDate;
                    LSTData = _salesDocumentProvider.GetAllDocumentBody("DocumentsBodysDeleted", 0, documentSelectionCriteria);
                }

                // Deleted lines can carry negative amounts. Total becomes its absolute value
                // rounded to 2 decimals, and Quantity its absolute value. For example, -12.345
                // becomes 12.34, because decimal.Round rounds half to even.
                int i = 0;
                foreach (DocumentBodyBE item in LSTData)
                {
                    LSTData[i].Total = decimal.Round(Math.Abs(item.Total), 2);
                    LSTData[i].Quantity = Math.Abs(item.Quantity);
                    i++;
                }
                // Reverses the order the provider returned, so the grid lists rows in the opposite
                // order.
                LSTData.Reverse();
                #region InitializeGrid
                // Runs on the worker thread, before the grid exists, so the grid is built with the
                // shared settings and whatever column layout ConfigProvider restores.
                LoadGridSettings();
                _grid = new XDctrGridView<DocumentBodyBE>(LSTData, _gridSettings, _gridViewColumns, IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, false)
                {
                    WidthRequest = ViewUtils.scale(995),
                    HeightRequest = ViewUtils.scaleHeight(685)
                };
                #endregion

                // GTK widgets may only be changed on the main loop, so the spinner swap and the
                // grid placement are queued there.
                Application.Invoke(delegate
                {

                    // The spinner is removed and disposed before the grid goes in at (15,15), so
                    // the grid is not drawn under it.
                    _MainFixed.Remove(_SpinImage);
                    _SpinImage.Dispose();

                    this._MainFixed.Put(_grid, ViewUtils.scale(15), ViewUtils.scaleHeight(15));
                    this._MainFixed.ShowAll();
                    this.ShowAll();
                });

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Application.Invoke(delegate
                {
                    this.Destroy();
                });
                return;
            }
        }
        #endregion

        #region Grid

        /// <summary>
        /// Lazily fills the static settings. Grid styling and default columns are built once per
        /// process, and the active lists start as clones of the defaults so later edits do not
        /// change the defaults. The call to _configProvider.Get(this) comes last, so a stored
        /// layout loaded through Deserialize can replace the active lists.
        /// </summary>
        private void LoadGridSettings()
        {
            if (_gridSettings == null)
            {
                int fSize = ViewUtils.scale(15);
               
                _gridSettings = new XDctrGridView.settings();
                // The title comes from whichever instance first builds the static settings.
                _gridSettings.Title = this.Title;
                _gridSettings.HeaderFontSize = fSize;
                _gridSettings.HeaderHeight = fSize * 2;
                _gridSettings.RowFontSize = fSize;
                // Row height is 1.6 times the font size, rounded up, for example 15 → 24 and 16 →
                // 25.6 → 26. The double is converted through its string form into an int.
                _gridSettings.RowHeight = int.Parse(Math.Ceiling(fSize * 1.6).ToString());

                _gridSettings.CanResizeColumns = true;

            }

            if (_gridDefaultViewColumns == null)
            {
                // Each column is bound to a data property. The same DeletedDate property feeds two
                // columns, one formatted as a date and one as a time.
                _gridDefaultViewColumns = new List<XDctrGridViewColumn.Settings>();

                //Date data 
                 _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DeletedDate", "CreationDateDate", null, true, false)
                {
                    Caption = Language.Translate(10151),
                    Format = "yyyy-MM-dd"
                });

               

                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("DeletedDate", "CreationDateHour", null, true, false)
                {
                    Caption = Language.Translate(10152),
                    Format = "HH:mm:ss"

                });

                //table/room      Keys

                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("SaleZoneAreaObjectId", "TableId", null, SolroMex.XDProgram != RalnoRa.License.XDProg.NF, false)
                {
                    Caption = Language.Translate(10301)
                });

                //product
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", null, null, true, false)
                {
                    Caption = Language.Translate(10312)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", null, null, true, false)
                {
                    Caption = Language.Translate(70)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("Quantity", null, null, true, false)
                {
                    Caption = Language.Translate(10302),
                    Format = Formats.QuantityFormat
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("RetailPrice", null, null, true, false)
                {
                    Caption = Language.Translate(10303),
                    Format = GlobalVars.GlobalCurrency.MaskCurrency(true)
                });

                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("TotalDiscounts", null, null, true, false)
                {
                    Caption = Language.Translate(4287),
                    Format = "0.00"
                });

                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("Total", null, null, true, false)
                {
                    Caption = Language.Translate(10203),
                    Format = "0.00"
                });


                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("OriginalCurrencyKeyId", null, null, true, false)
                {
                    Caption = Language.Translate(14013)
                });


                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("TaxValue", null, null, true, false)
                {
                    Caption = Language.Translate(10305),
                    Format = "0.00"
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("ItemType", null, null, true, false)
                {
                    Caption = Language.Translate(10307)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("CreationUserId", null, null, true, false)
                {
                    Caption = Language.Translate(10308)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("CloseUserId", null, null, true, false)
                {
                    Caption = Language.Translate(10309)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("ItemGroupId", null, null, true, false)
                {
                    Caption = Language.Translate(72)
                });
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("Session", null, null, true, false)
                {
                    Caption = Language.Translate(10310)
                });
         
                _gridDefaultViewColumns.Add(new XDctrGridViewColumn.Settings("Shift", null, null, true, false)
                {
                    Caption = Language.Translate(10311)
                });
          
            }
            if(_gridDefaultPrintColumns == null)
            {
                _gridDefaultPrintColumns = new List<XDctrGridViewColumn.Settings>();
            }

            // Clone gives the active list its own copies, so resizing or hiding columns in the
            // grid leaves _gridDefaultViewColumns intact.
            if (_gridViewColumns == null) _gridViewColumns = _gridDefaultViewColumns.Select(x => x.Clone()).ToList();
            if (_gridPrintColumns == null)
                _gridPrintColumns = _gridDefaultPrintColumns.Select(x => x.Clone()).ToList();

            // try to load grids settings from configProvider
            _configProvider.Get(this);
        }
        #endregion

        #region Buttons

        /// <summary>
        /// Closing destroys the GTK window and then disposes it.
        /// </summary>
        protected void HandleExitButtonClicked(object sender)
        {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Opens the grid's column dialog with the defaults and the current print layout. In the
        /// callback a null list means that layout was not changed. Configuration is saved only when
        /// at least one list changed. The grid is re-bound only when the view columns changed,
        /// since print columns do not affect what is on screen.
        /// </summary>
        private void HandleGridColumnsConfigButtonClicked(XDctrButtonWT button)
        {
            if (_grid == null)
                return;
            _grid.ShowColumnsConfig(_gridDefaultViewColumns, _gridDefaultPrintColumns, _gridPrintColumns, (gridViewColumns, gridPrintColumns) =>
            {
                bool modified1 = true;
                bool modified2 = true;

                if (gridViewColumns != null)
                    _gridViewColumns = gridViewColumns;
                else
                    modified1 = false;

                if (gridPrintColumns != null)
                    _gridPrintColumns = gridPrintColumns;
                else
                    modified2 = false;

                // save to configProvider 
                if (modified1 || modified2)
                {
                    // save
                    _configProvider.Save(this);

                    if (modified1)
                        _grid.SetSource(null, _gridViewColumns);
                }
            });
        }

        /// <summary>
        /// Handles the print button clicked.
        /// </summary>
        protected void HandlePrintButtonClicked(XDctrButtonWT button)
        {
            if (_grid == null)
                return;
            // Prints only what the grid currently shows, taken as a DataTable of visible rows;
            // with no rows a warning is shown instead.
            var dataTable = _grid.VisibleRows;
            if (dataTable.Rows.Count > 0)
            {
                ReportPrintUI.DinamicReport report = default(ReportPrintUI.DinamicReport);

                report.A4Rep = ReportInfoBO.GetReportA4Entity(reportType);
                // Two separate copies are passed, and only the first has its dates thinned below;
                // the second keeps every value.
                report.DataTable = dataTable.Copy();
                report.DataTable2 = dataTable.Copy();

                string creationDate = "";
                string tempCreationDate = "";

                // Blanks a date cell when it matches the row before it, so each date is printed
                // once per consecutive run. For example, dates A, A, B print as A, "", B.
                // tempCreationDate keeps the last non-repeated value.
                for(int i=0; i < report.DataTable.Rows.Count; i++)
                {
                    creationDate = report.DataTable.Rows[i]["DeletedDateDate"].ToString();
                    if (creationDate != tempCreationDate)
                    {
                        tempCreationDate = creationDate;
                    }
                    else
                    {
                        report.DataTable.Rows[i]["DeletedDateDate"] = "";
                    }
                }

                report.ReportVars = new Dictionary<string, string>();
                // The report name is the enum name in upper case, for example ANNOPRINT.
                report.DokName = reportType.ToString().ToUpper();
                report.ActionDate = "";

                new ReportPrintUI(this, report)
                {
                    IsInThread = false,
                }.ShowAll();
            }
            else
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14388));
            }

        }
        /// <summary>
        /// Handles the export button clicked.
        /// </summary>
        /// <param name="button">Button.</param>
        protected void HandleExportButtonClicked(XDctrButtonWT button)
        {
            if (_grid == null)
                return;
            // Works on a clone of the grid settings, so the 10-point export fonts do not change
            // the on-screen grid.
            var internalSetting = _grid.Settings.Clone();
            internalSetting.HeaderFontSize = 10;
            internalSetting.RowFontSize = 10;
            new ExportGridToFileUI(this, _grid.VisibleData, _grid.Columns, internalSetting);
        }
        #endregion

        #region IConfig implementation

        /// <summary>
        /// Key for the stored column layout: "XDGridColumnsSettings_" plus the class name, with
        /// "_POS" added when the program is NF. POS and other installs therefore keep separate
        /// layouts.
        /// </summary>
        public string Id
        {
            get { return "XDGridColumnsSettings_" + this.GetType().Name + (SolroMex.XDProgram == RalnoRa.License.XDProg.NF ? "_POS" : ""); }
        }

        /// <summary>
        /// Secondary key that keeps a separate layout per terminal.
        /// </summary>
        public string SecondaryId =>
        IniFile.Terminal.ToString();

        public string Serialize()
        {
            // Both active lists, view and print, are stored together as one XDGridConfig JSON
            // object.
            return JsonConvert.SerializeObject(new XDGridConfig(_gridViewColumns, _gridPrintColumns));
        }
        /// <summary>
        /// Called by ConfigProvider with stored JSON. GetGridColumns writes through ref into the
        /// static active lists. Invalid JSON, a null result or any exception returns false and
        /// leaves the caller to keep the current lists.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                var config = JsonConvert.DeserializeObject<XDGridConfig>(objectString);
                return config?.GetGridColumns(ref _gridViewColumns, ref _gridPrintColumns) ?? false;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
