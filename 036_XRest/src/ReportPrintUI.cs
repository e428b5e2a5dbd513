/*
 * Shows a small modal chooser that turns report data into A4 printouts, coupon printouts or PDF
 * files. Each of four constructors takes a different payload struct, builds the same layout with
 * MyBuild, then wires the A4, coupon and PDF buttons to handlers for that payload. A4 and PDF
 * handlers read a template file, substitute <<NAME>> placeholders, write the result to a temporary
 * file under ReportPath and pass it to SyvoVansUtil. Coupon handlers pass the raw tables to
 * XCPrintSystem instead. The temporary file name is static, so every instance and SavePDFAs use
 * the same path, and a numbered name is chosen only when deleting the existing file raises
 * IOException.
 */
using Gtk;
using System;
using System.IO;
using System.Data;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Collections.Generic;
using RalnoRa.Entities;
using Cairo;
using Color = Gdk.Color;

namespace XRest
{
    /// <summary>
    /// Undecorated modal window with up to three action buttons and a close button. Callers pick a
    /// constructor by payload type. The flag properties affect only the DinamicReport handlers, so
    /// they must be set after construction and before the user clicks.
    /// </summary>
    public class ReportPrintUI : Window
    {
        /// <summary>
        /// Status text. It covers the same area as the buttons, so it shows once a handler hides
        /// them.
        /// </summary>
        private Label lbMainLabel;
        private Button A4PrintButton;
        private Button PDFButton;
        private Button CouponPrintButton;
        /// <summary>
        /// Working copy of the template text. Each handler overwrites it on click, so nothing
        /// carries over between clicks.
        /// </summary>
        private string ReportContent = "";
        /// <summary>
        /// Computed once when the type initializes. Paths are built by plain concatenation
        /// (ReportPath + name), so the value returned by PathReportA4 is used exactly as given.
        /// </summary>
        private static string ReportPath = Constant.PathReportA4("");
        /// <summary>
        /// Base file name of the substituted template. Non-dynamic handlers always write to this
        /// exact name.
        /// </summary>
        private static string ReportTmpName = "TOPRINT_TMP_REPORT.xdr";
        /// <summary>
        /// Static temp name used by the DinamicReport handlers and SavePDFAs. The DinamicReport
        /// constructor and SavePDFAs reset it, so a later window or SavePDFAs call changes the path
        /// an already open dynamic window writes to.
        /// </summary>
        private static string finalTmpReportName = string.Empty;
        private Window _ParentWindow;
        /// <summary>
        /// Only the payload field that matches the chosen constructor is assigned; the other
        /// payload fields keep their default struct values.
        /// </summary>
        private PrintGeneric _PrintGenericObj;
        private DinamicReport _dinamicReport;
        private PrintInvoiceResume _PrintInvObj;
        private PrintReports _PrintRepObj;
        /// <summary>
        /// These four flags are forwarded unchanged to SyvoVansUtil.PrintREPORT by the dynamic PDF
        /// and A4 handlers.
        /// </summary>
        private bool _openSpin = true;
        private bool _openFile = true;
        /// <summary>
        /// When non-empty, the dynamic PDF handler skips the file chooser and saves to this path.
        /// </summary>
        private string _forcedPdfFile = string.Empty;
        private bool _createFinishFlag = false;
        private bool _isInThread = false;

        /// <summary>
        /// Read only by the dynamic PDF and A4 handlers, which pass it as a PrintREPORT argument.
        /// </summary>
        public bool OpenSpindWindows
        {
            get { return _openSpin; }
            set { _openSpin = value; }
        }

        /// <summary>
        /// Honoured only by the dynamic PDF export. The dynamic A4 handler always passes false in
        /// this position.
        /// </summary>
        public bool OpenFile
        {
            get { return _openFile; }
            set { _openFile = value; }
        }

        /// <summary>
        /// Forwarded to PrintREPORT by the dynamic PDF and A4 handlers; it has no effect on other
        /// payloads.
        /// </summary>
        public bool CreateFinishFlagFile
        {
            get { return _createFinishFlag; }
            set { _createFinishFlag = value; }
        }

        /// <summary>
        /// Forwarded to PrintREPORT by the dynamic PDF and A4 handlers; it has no effect on other
        /// payloads.
        /// </summary>
        public bool IsInThread
        {
            get { return _isInThread; }
            set { _isInThread = value; }
        }

        /// <summary>
        /// Creates every widget the handlers touch. Constructors must call it before attaching
        /// Clicked handlers, because the button fields are null until it runs. All sizes and
        /// positions go through ViewUtils scaling, so the layout grows with the screen scale.
        /// </summary>
        private void MyBuild()
        {
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Decorated = false;
            // Modal plus TransientFor keeps the dialog above its parent and blocks input to other
            // windows while it is open.
            this.Modal = true;
            this.TransientFor = _ParentWindow;
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            // Closing from the window manager goes through the same path handlers use to close
            // themselves.
            this.DeleteEvent += new DeleteEventHandler(HandleDeleteEvent);

            Fixed mainFix = new Fixed();
            this.Add(mainFix);

            // Paints a 320 by 180 (scaled) background that defines the visible dialog area.
            SkinUtilsUI.Background.SetFixedBackgroundColor(mainFix, ViewUtils.scale(320), ViewUtils.scaleHeight(180));

            // The label sits at the origin and spans the button row, so status text is readable
            // only after the buttons are hidden.
            lbMainLabel = new Label();
            lbMainLabel.WidthRequest = ViewUtils.scale(220);
            lbMainLabel.HeightRequest = ViewUtils.scaleHeight(120);
            lbMainLabel.LabelProp = "";
            lbMainLabel.ModifyFg(StateType.Normal, new Color(0, 0, 0));
            lbMainLabel.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(22).ToString()));
            lbMainLabel.Xalign = 0.5f;
            lbMainLabel.Yalign = 0.5f;
            mainFix.Put(lbMainLabel, 0, 0);

            // The font is set on Children[0] because the Button wraps a Label, and the font
            // belongs to that child.
            PDFButton = new Button(new Label("PDF"));
            PDFButton.Children[0].ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18).ToString()));
            PDFButton.WidthRequest = ViewUtils.scale(80);
            PDFButton.HeightRequest = ViewUtils.scaleHeight(80);
            mainFix.Put(PDFButton, ViewUtils.scale(20), ViewUtils.scaleHeight(20));

            A4PrintButton = new Button(new Label("A4"));
            A4PrintButton.Children[0].ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18).ToString()));
            A4PrintButton.WidthRequest = ViewUtils.scale(80);
            A4PrintButton.HeightRequest = ViewUtils.scaleHeight(80);
            mainFix.Put(A4PrintButton, ViewUtils.scale(120), ViewUtils.scaleHeight(20));

            // Coupon button caption comes from the translation table, unlike the fixed PDF and A4
            // captions.
            CouponPrintButton = new Button(new Label(Language.Translate(392)));
            CouponPrintButton.Children[0].ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(18).ToString()));
            CouponPrintButton.WidthRequest = ViewUtils.scale(80);
            CouponPrintButton.HeightRequest = ViewUtils.scaleHeight(80);
            mainFix.Put(CouponPrintButton, ViewUtils.scale(220), ViewUtils.scaleHeight(20));

            // The close button sits below the row of action buttons and stays visible after they
            // are hidden, so the user can still dismiss the window if a handler fails.
            XDctrButtonWT closeButton = new XDctrButtonWT(ButtonType.Cancel);
            mainFix.Put(closeButton, ViewUtils.scale(180), ViewUtils.scaleHeight(120));
            // Destroy removes the GTK window; Dispose then releases the managed wrapper.
            closeButton.Clicked += delegate (XDctrButtonWT o)
            {
                this.Destroy();
                this.Dispose();
            };

            // Shows the window inside the constructor. Clicks are processed only by the event
            // loop, so the handlers wired after MyBuild returns are in place before any click
            // arrives.
            this.ShowAll();
        }

        /// <summary>
        /// Ignores both arguments, so handlers call it with nulls to close the dialog after
        /// finishing.
        /// </summary>
        protected void HandleDeleteEvent(object o, DeleteEventArgs args)
        {
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Constructor for PrintReports. It removes a leftover temp report first; if that deletion
        /// throws, the exception leaves the constructor and no window is built.
        /// </summary>
        public ReportPrintUI(Window ParentWind, PrintReports PrintRepObj) :
        base(WindowType.Toplevel)
        {
            if (System.IO.File.Exists(ReportPath + ReportTmpName))
            {
                System.IO.File.Delete(ReportPath + ReportTmpName);
            }

            _ParentWindow = ParentWind;
            _PrintRepObj = PrintRepObj;

            // Builds the widgets before the Clicked wiring below, which needs the button
            // instances.
            MyBuild();

            //Accounting
            A4PrintButton.Clicked += new EventHandler(OnA4PrintButtonClicked);

            //Coupon
            CouponPrintButton.Clicked += new EventHandler(OnCouponPrintButtonClicked);

        }

        /// <summary>
        /// Loads the A4 template, fills the two date placeholders, writes the result to ReportPath
        /// + ReportTmpName and prints it through SyvoVansUtil.Print. If the template file is
        /// absent, the user sees a message instead. The window closes on both outcomes.
        /// </summary>
        protected void OnA4PrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Hiding the buttons prevents a second click while printing and reveals the status
                // label underneath.
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                //Check if report file is available to print, else generate error
                if (System.IO.File.Exists(_PrintRepObj.A4Rep.ReportURI))
                {
                    // The true argument makes the reader detect the encoding from a byte order
                    // mark when the file has one.
                    System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_PrintRepObj.A4Rep.ReportURI, true);
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                    tempReportFile.Dispose();

                    //Replace Data
                    ReportContent = ReportContent.Replace("<<STARTDATE>>", _PrintRepObj.StartDate);
                    ReportContent = ReportContent.Replace("<<ENDDATE>>", _PrintRepObj.EndDate);

                    //Clear existig tmp report
                    if (System.IO.File.Exists(ReportPath + ReportTmpName))
                    {
                        System.IO.File.Delete(ReportPath + ReportTmpName);
                    }
                    // Append false truncates any existing file, so the temp report holds only this
                    // substitution.
                    System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + ReportTmpName, false);
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                    ReportFile.Dispose();

                    //Print
                    SyvoVansUtil.Print(new ReportBE()
                    {
                        Id = 0,
                        Name = "Contabilidade",
                        Parameters = "SQL",                        
                        ReportURI = ReportPath + ReportTmpName,
                        TerminalId = IniFile.Terminal,
                        Visible = true
                    }, null, null, null, null, true);

                }
                else
                {
                    // Tells the user which template file is absent, then falls through to close
                    // the window.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42429, _PrintRepObj.A4Rep.ReportURIFileName));
                }

                // Reached after both a print and an absent template. An exception jumps past this
                // line, so the window stays open with only the label and the close button.
                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Sends the report data straight to the coupon printer without using a template.
        /// ReportType is passed as its enum name string.
        /// </summary>
        protected void OnCouponPrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                XCPrintSystem.PrintFunctionREPORTS(IniFile.Terminal, _PrintRepObj.ReportType.ToString(),
                                                                     _PrintRepObj.PrintDataTable,
                                                                     _PrintRepObj.ReportTitle,
                                                                     _PrintRepObj.ReportActionDate);

                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Payload for invoice summaries. Totals, dtResume and the grouped tables are all read by
        /// the A4 and PDF handlers. Because this is a struct, the window keeps its own copy taken
        /// at construction.
        /// </summary>
        public struct PrintInvoiceResume
        {
            /// <summary>
            /// Only ReportURI and ReportURIFileName of this ReportBE are read: the template path
            /// and the name shown when that file is absent.
            /// </summary>
            public ReportBE A4Rep { get; set; }

            public DataTable dtInvoice { get; set; }

            public DataTable dtInvoiceDay { get; set; }

            public DataTable dtInvoiceFamily { get; set; }

            public DataTable dtInvoiceSerie { get; set; }

            public DataTable dtResume { get; set; }

            /// <summary>
            /// Must hold at least six entries, indices 0 to 5. A shorter array throws inside the A4
            /// and PDF handlers, and the exception is caught there.
            /// </summary>
            public string[] Totals { get; set; }

            public string StartDate { get; set; }

            /// <summary>
            /// Compared against "ByInvoice", "ByDay" and "ByFamily". Any other value, null
            /// included, selects dtInvoiceSerie.
            /// </summary>
            public string GroupBy { get; set; }

            public string EndDate { get; set; }

            public string TableName { get; set; }

            private Dictionary<string, string> _vars;
            /// <summary>
            /// Created on first read so the substitution loops never enumerate null. Keys are
            /// replaced verbatim, without adding &lt;&lt; and &gt;&gt;.
            /// </summary>
            public Dictionary<string, string> Vars
            {
                get
                {
                    if (_vars == null)
                    {
                        _vars = new Dictionary<string, string>();
                    }
                    return _vars;
                }
                set
                {
                    _vars = value;
                }
            }
        }

        /// <summary>
        /// Payload for the plain report path. The A4 handler reads the template and the two dates;
        /// the coupon handler reads the rest.
        /// </summary>
        public struct PrintReports
        {
            public ReportBE A4Rep { get; set; }

            public ReportType ReportType { get; set; }

            public DataTable PrintDataTable { get; set; }

            public string ReportTitle { get; set; }

            public string ReportActionDate { get; set; }

            public string StartDate { get; set; }

            public string EndDate { get; set; }
        }

        /// <summary>
        /// Constructor for invoice summaries. It is the only non-dynamic payload that wires the PDF
        /// button.
        /// </summary>
        public ReportPrintUI(Window ParentWind, PrintInvoiceResume PrintInvObj) :
        base(WindowType.Toplevel)
        {
            if (System.IO.File.Exists(ReportPath + ReportTmpName))
            {
                System.IO.File.Delete(ReportPath + ReportTmpName);
            }

            _ParentWindow = ParentWind;
            _PrintInvObj = PrintInvObj;

            MyBuild();

            //A4 Report
            A4PrintButton.Clicked += new EventHandler(OnInvoiceA4PrintButtonClicked);


            //Coupon
            CouponPrintButton.Clicked += new EventHandler(OnInvoiceCouponPrintButtonClicked);

            //PDFButton
            PDFButton.Clicked += new EventHandler(OnInvoiceResumaPDFButtonClicked);

        }

        /// <summary>
        /// Picks the table that matches GroupBy, asks the user for a target path, fills the
        /// template from Totals, Vars and dtResume, writes the temp report and has PrintREPORT
        /// render it to the chosen path.
        /// </summary>
        protected void OnInvoiceResumaPDFButtonClicked(object sender, EventArgs e)
        {
            try
            {
                // Default export name. Every GroupBy branch below replaces it.
                string v_ExportFileName = "Contabilidade";

                DataTable tmpDataTable = null;

                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();
                PDFButton.HideAll();


                lbMainLabel.LabelProp = "...";

                // Example: GroupBy "ByDay" selects dtInvoiceDay and the name from
                // Translate(10393). A value such as "BySerie" or null falls to the last branch.
                if (_PrintInvObj.GroupBy == "ByInvoice")
                {
                    tmpDataTable = _PrintInvObj.dtInvoice;
                    v_ExportFileName = StringUtils.GetClearString(Language.Translate(10392));
                }
                else if (_PrintInvObj.GroupBy == "ByDay")
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceDay;
                    v_ExportFileName = Language.Translate(10393);
                }
                else if (_PrintInvObj.GroupBy == "ByFamily")
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceFamily;
                    v_ExportFileName = Language.Translate(10394);
                }
                else
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceSerie;
                    v_ExportFileName = Language.Translate(400);
                }


                // Save-mode chooser; the suggested file name is set just below.
                FileChooserDialog v_fileChooserDialog1 = new FileChooserDialog(Language.Translate(31), this, FileChooserAction.Save, FileChooserAction.Save);

                v_fileChooserDialog1.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                v_fileChooserDialog1.CurrentName = (v_ExportFileName + ".pdf");
                v_fileChooserDialog1.AddButton(Language.Translate(31), ResponseType.Ok);
                v_fileChooserDialog1.AddButton(Language.Translate(21), ResponseType.Cancel);

                v_fileChooserDialog1.WindowPosition = WindowPosition.CenterAlways;

                // Run blocks until the user answers. Filename is read before Destroy because the
                // widget cannot be queried afterwards.
                ResponseType response = (ResponseType)v_fileChooserDialog1.Run();
                String fileName = v_fileChooserDialog1.Filename;

                v_fileChooserDialog1.Destroy();
                v_fileChooserDialog1.Dispose();

                // Any response other than Ok, closing the chooser included, also closes this
                // window without exporting.
                if ((int)response != (int)ResponseType.Ok)
                {
                    HandleDeleteEvent(null, null);
                    return;
                }

                //Verify upload extension and add the needed
                if (fileName != null && !fileName.ToLower().EndsWith(".pdf"))
                {
                    // The check is case-insensitive, so "report.PDF" stays as it is, while
                    // "report" becomes "report.pdf".
                    fileName += ".pdf";
                }

                //Verify if directory path exists
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
                {
                    MessageDG.ShowError(_ParentWindow, Constant.ApplicationName, Language.Translate(42435));
                    HandleDeleteEvent(null, null);
                }

                // Clears the previous click's text before the template is read again.
                ReportContent = "";

                lbMainLabel.LabelProp = Language.Translate(12016);

                //Check if report file is available to print, else generate error
                if (System.IO.File.Exists(_PrintInvObj.A4Rep.ReportURI))
                {
                    // The true argument makes the reader detect the encoding from a byte order
                    // mark.
                    System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_PrintInvObj.A4Rep.ReportURI, true);
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                    tempReportFile.Dispose();

                    //Replace Data
                    ReportContent = ReportContent.Replace("<<STARTDATE>>", _PrintInvObj.StartDate);
                    ReportContent = ReportContent.Replace("<<ENDDATE>>", _PrintInvObj.EndDate);
                    ReportContent = ReportContent.Replace("<<TABLENAME>>", _PrintInvObj.TableName);
                    // Totals indices do not follow placeholder order: [0] full, [1] net, [2]
                    // taxes, [3] holding taxes, [4] services, [5] products.
                    ReportContent = ReportContent.Replace("<<VARTOTALNET>>", _PrintInvObj.Totals[1]);
                    ReportContent = ReportContent.Replace("<<VARTOTALFULL>>", _PrintInvObj.Totals[0]);
                    ReportContent = ReportContent.Replace("<<VARTOTALTAXES>>", _PrintInvObj.Totals[2]);
                    ReportContent = ReportContent.Replace("<<VARTOTALHOLDINGTAXES>>", _PrintInvObj.Totals[3]);
                    ReportContent = ReportContent.Replace("<<TOTALSERVICES>>", _PrintInvObj.Totals[4]);
                    ReportContent = ReportContent.Replace("<<TOTALPRODUCTS>>", _PrintInvObj.Totals[5]);

                    // Runs after the fixed placeholders are replaced, so a Vars key equal to, for
                    // example, "<<STARTDATE>>" finds nothing left to replace.
                    foreach (KeyValuePair<string, string> var in _PrintInvObj.Vars)
                    {
                        ReportContent = ReportContent.Replace(var.Key, var.Value);
                    }

                    // Row i fills the placeholders with suffix i+1. Example: two resume rows fill
                    // <<TAX1>> through <<TOTAL1>> and <<TAX2>> through <<TOTAL2>>. Each
                    // placeholder ends in >>, so <<TAX1>> never matches inside <<TAXVALUE1>> or
                    // <<TAX10>>.
                    for (int i = 0; i < _PrintInvObj.dtResume.Rows.Count; i++)
                    {
                        // Convert.ToString turns a DBNull cell into an empty string.
                        ReportContent = ReportContent.Replace("<<TAX" + (1 + i).ToString() + ">>", Convert.ToString(_PrintInvObj.dtResume.Rows[i]["TaxValue"]));
                        ReportContent = ReportContent.Replace("<<TAXDESCRIPTION" + (1 + i).ToString() + ">>", Convert.ToString(_PrintInvObj.dtResume.Rows[i]["Description"]));
                        // StringToDecimal followed by N2 gives two decimals with the current
                        // culture's group separator, for example 1234.5 becomes 1,234.50 in a
                        // culture that uses commas.
                        ReportContent = ReportContent.Replace("<<NET" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["TotalIncome"]).ToString("N2"));
                        ReportContent = ReportContent.Replace("<<TAXVALUE" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["TotalTaxes"]).ToString("N2"));
                        ReportContent = ReportContent.Replace("<<TOTAL" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["Total"]).ToString("N2"));
                    }

                    //Cleanup unused fields
                    for (int j = 1; j <= 10; j++)
                    {
                        // Blanks placeholders 1 to 10 that had no resume row. With two rows,
                        // <<NET3>> through <<NET10>> become empty. Placeholders numbered above 10
                        // are left as written.
                        ReportContent = ReportContent.Replace("<<TAX" + (j).ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TAXDESCRIPTION" + (j).ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<NET" + (j).ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TAXVALUE" + (j).ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TOTAL" + (j).ToString() + ">>", "");
                    }

                    //Clear existig tmp report
                    if (System.IO.File.Exists(ReportPath + ReportTmpName))
                    {
                        // Removes the previous temp report before the new text is written to the
                        // same name.
                        System.IO.File.Delete(ReportPath + ReportTmpName);
                    }
                    System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + ReportTmpName, false);
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                    ReportFile.Dispose();
                    // The next call passes the user's chosen path as the ReportBE Name and the
                    // grouped table chosen above as its DataTable.
                    GC.Collect();

                    //Print
                    SyvoVansUtil.PrintREPORT(new ReportBE()
                    {
                        Id = 0,
                        Name = fileName,
                        Parameters = "SQL",
                        ReportURI = ReportPath + ReportTmpName,
                        TerminalId = IniFile.Terminal,
                        Visible = true,
                        DataTable = tmpDataTable
                    }, false, true);

                }
                else
                {
                    // Shown when the template file is absent; the window then closes on the next
                    // line.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42429, _PrintInvObj.A4Rep.ReportURIFileName));
                }


                // Closes after both an export and an absent template. The early returns above also
                // close the window.
                HandleDeleteEvent(null, null);


            }
            catch (Exception ex)
            {
                // The message reaches the user, but the window stays open with its buttons hidden.
                MessageDG.ShowError(Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Performs the same template substitution as the PDF export, but prints instead. It
        /// renders to the fixed name _tempdoc.pdf rather than to a path chosen by the user.
        /// </summary>
        protected void OnInvoiceA4PrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                DataTable tmpDataTable = null;

                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                // Uses the same GroupBy mapping as the PDF export; only tmpDataTable is carried
                // forward.
                if (_PrintInvObj.GroupBy == "ByInvoice")
                {
                    tmpDataTable = _PrintInvObj.dtInvoice;
                    StringUtils.GetClearString(Language.Translate(10392));
                }
                else if (_PrintInvObj.GroupBy == "ByDay")
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceDay;
                    Language.Translate(10393);
                }
                else if (_PrintInvObj.GroupBy == "ByFamily")
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceFamily;
                    Language.Translate(10394);
                }
                else
                {
                    tmpDataTable = _PrintInvObj.dtInvoiceSerie;
                    Language.Translate(400);
                }

                // The whole substitution and print run only when the template exists; otherwise
                // the user is told which file is absent.
                if (System.IO.File.Exists(_PrintInvObj.A4Rep.ReportURI))
                {
                    System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_PrintInvObj.A4Rep.ReportURI, true);
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                    tempReportFile.Dispose();

                    //Replace Data
                    ReportContent = ReportContent.Replace("<<STARTDATE>>", _PrintInvObj.StartDate);
                    ReportContent = ReportContent.Replace("<<ENDDATE>>", _PrintInvObj.EndDate);
                    ReportContent = ReportContent.Replace("<<TABLENAME>>", _PrintInvObj.TableName);
                    ReportContent = ReportContent.Replace("<<VARTOTALNET>>", _PrintInvObj.Totals[1]);
                    ReportContent = ReportContent.Replace("<<VARTOTALFULL>>", _PrintInvObj.Totals[0]);
                    ReportContent = ReportContent.Replace("<<VARTOTALTAXES>>", _PrintInvObj.Totals[2]);
                    ReportContent = ReportContent.Replace("<<VARTOTALHOLDINGTAXES>>", _PrintInvObj.Totals[3]);
                    ReportContent = ReportContent.Replace("<<TOTALSERVICES>>", _PrintInvObj.Totals[4]);
                    ReportContent = ReportContent.Replace("<<TOTALPRODUCTS>>", _PrintInvObj.Totals[5]);

                    // Vars keys are used verbatim, so each key must include its own delimiters.
                    foreach (KeyValuePair<string, string> var in _PrintInvObj.Vars)
                    {
                        ReportContent = ReportContent.Replace(var.Key, var.Value);
                    }

                    // Row i fills the suffix i+1 placeholders. Blank cells become empty text, and
                    // numbers are formatted with N2.
                    for (int i = 0; i < _PrintInvObj.dtResume.Rows.Count; i++)
                    {
                        ReportContent = ReportContent.Replace("<<TAX" + (1 + i).ToString() + ">>", Convert.ToString(_PrintInvObj.dtResume.Rows[i]["TaxValue"]));
                        ReportContent = ReportContent.Replace("<<TAXDESCRIPTION" + (1 + i).ToString() + ">>", Convert.ToString(_PrintInvObj.dtResume.Rows[i]["Description"]));
                        ReportContent = ReportContent.Replace("<<NET" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["TotalIncome"]).ToString("N2"));
                        ReportContent = ReportContent.Replace("<<TAXVALUE" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["TotalTaxes"]).ToString("N2"));
                        ReportContent = ReportContent.Replace("<<TOTAL" + (1 + i).ToString() + ">>", StringUtils.StringToDecimal(_PrintInvObj.dtResume.Rows[i]["Total"]).ToString("N2"));
                    }

                    //Cleanup unused fields
                    for (int i = 1; i <= 10; i++)
                    {
                        // Blanks unfilled placeholders numbered 1 to 10, as the PDF export does.
                        ReportContent = ReportContent.Replace("<<TAX" + i.ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TAXDESCRIPTION" + i.ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<NET" + i.ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TAXVALUE" + i.ToString() + ">>", "");
                        ReportContent = ReportContent.Replace("<<TOTAL" + i.ToString() + ">>", "");
                    }

                    //Clear existig tmp report
                    if (System.IO.File.Exists(ReportPath + ReportTmpName))
                    {
                        // Deletes the previous temp report before writing the new one.
                        System.IO.File.Delete(ReportPath + ReportTmpName);
                    }
                    System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + ReportTmpName, false);
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                    ReportFile.Dispose();
                    GC.Collect();

                    // _tempdoc.pdf is a relative path, resolved against the process working
                    // directory. It is deleted first so an earlier output is not left in place.
                    if (System.IO.File.Exists("_tempdoc.pdf"))
                    {
                        System.IO.File.Delete("_tempdoc.pdf");
                    }

                    //Print
                    SyvoVansUtil.PrintREPORT(new ReportBE()
                    {
                        Id = 0,
                        Name = "_tempdoc.pdf",
                        Parameters = "SQL",
                        ReportURI = ReportPath + ReportTmpName,
                        TerminalId = IniFile.Terminal,
                        Visible = true,
                        DataTable = tmpDataTable
                    }, true);

                }
                else
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42429, _PrintInvObj.A4Rep.ReportURIFileName));
                }

                // Closes after both a print and an absent template.
                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                // The error is reported and logged; the window stays open.
                MessageDG.ShowError(Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Sends every invoice table, the totals and the dates to the coupon printer, with no
        /// template involved.
        /// </summary>
        protected void OnInvoiceCouponPrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                XCPrintSystem.PrintFunctionCONTABILIDADE(IniFile.Terminal, _PrintInvObj.dtInvoice, _PrintInvObj.dtInvoiceDay, _PrintInvObj.dtInvoiceFamily, _PrintInvObj.dtInvoiceSerie, _PrintInvObj.dtResume, _PrintInvObj.Totals, _PrintInvObj.StartDate, _PrintInvObj.GroupBy, _PrintInvObj.EndDate);

                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

        }

        /*Print Generic Window*/
        public struct PrintGeneric
        {
            /// <summary>
            /// Template reference; only ReportURI and ReportURIFileName are read.
            /// </summary>
            public ReportBE A4Rep { get; set; }

            /// <summary>
            /// Fills &lt;&lt;KEYID1&gt;&gt;, &lt;&lt;KEYID2&gt;&gt; and so on in order. It must be
            /// non-null for the A4 handler.
            /// </summary>
            public string[] KeyId { get; set; }

            /// <summary>
            /// The coupon handler reads Number[0], Number[1] and Number[2], so at least three
            /// entries are required.
            /// </summary>
            public decimal[] Number { get; set; }

            public string StartDate { get; set; }

            public string EndDate { get; set; }

            public DataTable DataTable1 { get; set; }

            /// <summary>
            /// Cast with 'as' to Entity, so an object of another type reaches the printer as null.
            /// </summary>
            public object GenericObj { get; set; }
        }

        /// <summary>
        /// Constructor for generic payloads. It wires A4 and coupon only.
        /// </summary>
        public ReportPrintUI(Window ParentWind, PrintGeneric PrintGenericObj) :
        base(WindowType.Toplevel)
        {
            if (System.IO.File.Exists(ReportPath + ReportTmpName))
            {
                System.IO.File.Delete(ReportPath + ReportTmpName);
            }

            _ParentWindow = ParentWind;
            _PrintGenericObj = PrintGenericObj;

            MyBuild();

            //A4 Report
            A4PrintButton.Clicked += new EventHandler(OnGenericReportA4PrintButtonClicked);


            //Coupon
            CouponPrintButton.Clicked += new EventHandler(OnGenericReportCouponPrintButtonClicked);

        }

        /// <summary>
        /// Fills the dates and the KEYID placeholders, writes the temp report and prints it the
        /// same way as the plain report path.
        /// </summary>
        protected void OnGenericReportA4PrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                if (System.IO.File.Exists(_PrintGenericObj.A4Rep.ReportURI))
                {
                    System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_PrintGenericObj.A4Rep.ReportURI, true);
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                    tempReportFile.Dispose();

                    //Replace Data
                    ReportContent = ReportContent.Replace("<<STARTDATE>>", _PrintGenericObj.StartDate);
                    ReportContent = ReportContent.Replace("<<ENDDATE>>", _PrintGenericObj.EndDate);

                    // Example: KeyId {"7", "9"} sets <<KEYID1>> to 7 and <<KEYID2>> to 9. KEYID
                    // placeholders beyond the array length stay in the text.
                    for (int i = 0; i < _PrintGenericObj.KeyId.Length; i++)
                    {
                        ReportContent = ReportContent.Replace("<<KEYID" + (1 + i).ToString() + ">>", Convert.ToString(_PrintGenericObj.KeyId[i]));
                    }

                    //Clear existig tmp report
                    if (System.IO.File.Exists(ReportPath + ReportTmpName))
                    {
                        // Deletes the previous temp report before the new text is written.
                        System.IO.File.Delete(ReportPath + ReportTmpName);
                    }
                    System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + ReportTmpName, false);
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                    ReportFile.Dispose();

                    //Print
                    SyvoVansUtil.Print(new ReportBE()
                    {
                        Id = 0,
                        Name = "Contabilidade",
                        Parameters = "SQL",                        
                        ReportURI = ReportPath + ReportTmpName,
                        TerminalId = IniFile.Terminal,
                        Visible = true
                    }, null, null, null, null, true);

                }
                else
                {
                    // Shown when the template is absent; the window then closes.
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(42429, _PrintGenericObj.A4Rep.ReportURIFileName));
                }

                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Prints a statement coupon from DataTable1, passing Number[0..2] in order and a fixed
        /// view mode of 0.
        /// </summary>
        protected void OnGenericReportCouponPrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                XCPrintSystem.PrintFunctionEXTRATO(IniFile.Terminal, _PrintGenericObj.DataTable1, _PrintGenericObj.GenericObj as RalnoRa.Entities.Entity, _PrintGenericObj.Number[0], _PrintGenericObj.Number[1], _PrintGenericObj.Number[2], 0);

                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }


        /*Dinamic Report*/
        public struct DinamicReport
        {
            /// <summary>
            /// Template reference. The dynamic handlers read ReportURI and ReportURIFileName.
            /// </summary>
            public ReportBE A4Rep { get; set; }
            /// <summary>
            /// Keys are given without brackets; each key K replaces &lt;&lt;K&gt;&gt;. The extract
            /// coupon also reads TotalCredit, TotalDebit, Balance and ViewMode from here.
            /// </summary>
            public Dictionary<string, string> ReportVars { get; set; }
            /// <summary>
            /// Main data. The coupon totals are computed over it, and it is the fallback data
            /// source for the A4 and PDF outputs.
            /// </summary>
            public DataTable DataTable { get; set; }
            /// <summary>
            /// Must be non-null: the constructor calls Contains on it. It also selects the
            /// translated title and the rows excluded from the coupon totals.
            /// </summary>
            public string DokName { get; set; }
            public string ActionDate { get; set; }
            /// <summary>
            /// When set, this table takes precedence over DataTable as the data passed to
            /// PrintREPORT.
            /// </summary>
            public DataTable DataTable2 { get; set; }
            /// <summary>
            /// When non-null, the extract coupon prints the analytic extract with this value
            /// instead of the regular statement.
            /// </summary>
            public string DokFileName { get; set; }
            public object GenericObj { get; set; }
        }
        /// <summary>
        /// Constructor for dynamic reports. The three flags only disable buttons; the handlers are
        /// wired either way.
        /// </summary>
        public ReportPrintUI(Window ParentWind, DinamicReport dinamicReport, bool isA4Printable = true, bool isCouponPrintable = true, bool isPDFExportable = true) :
        base(WindowType.Toplevel)
        {
            // Starts from the base temp name on every construction, discarding a numbered name
            // chosen earlier.
            finalTmpReportName = ReportTmpName;
            try
            {
                if (System.IO.File.Exists(ReportPath + ReportTmpName))
                {
                    System.IO.File.Delete(ReportPath + ReportTmpName);
                }
            }
            catch (IOException)
            {
                // Counts files ending in _REPORT.xdr, which include the locked base file and
                // earlier numbered files.
                int tmpQntExistingTmpReports = System.IO.Directory.GetFiles(ReportPath, $"*{ReportTmpName.Replace("TOPRINT_TMP_REPORT", "_REPORT")}").Length;
                for (int i = 0; i < 20; i++)
                    Console.WriteLine();
                Console.WriteLine($"tmpQntExistingTmpReports = {tmpQntExistingTmpReports}");
                // Example: with the locked base file and one earlier numbered file, the count is 2
                // and the name becomes TOPRINT_TMP_(2)_REPORT.xdr.
                finalTmpReportName = ReportTmpName.Replace("_REPORT", $"_({tmpQntExistingTmpReports})_REPORT");
            }
            catch (Exception exx)
            {
                // Any other failure is logged, and the base name stays in use.
                Log.Write(exx);
            }

            _ParentWindow = ParentWind;
            _dinamicReport = dinamicReport;

            MyBuild();

            //Coupon
            if (_dinamicReport.DokName == "Extracto" || _dinamicReport.DokName.Contains("Extra"))
                CouponPrintButton.Clicked += new EventHandler(OnExtractCouponPrintButtonClicked);
            else
                CouponPrintButton.Clicked += new EventHandler(OnDinamicReportCouponPrintButtonClicked);

            //A4 Report
            A4PrintButton.Clicked += new EventHandler(OnDinamicReportA4PrintButtonClicked);



            PDFButton.Clicked += new EventHandler(OnDinamicPDFButtonClicked);

            // Disabled buttons stay visible but cannot be clicked.
            A4PrintButton.Sensitive = isA4Printable;
            CouponPrintButton.Sensitive = isCouponPrintable;
            PDFButton.Sensitive = isPDFExportable;

        }

        /// <summary>
        /// Validates the template, picks the output path (forced or from a chooser), substitutes
        /// ReportVars, writes the temp report under finalTmpReportName and has PrintREPORT render
        /// it to that path with the instance flags.
        /// </summary>
        protected void OnDinamicPDFButtonClicked(object sender, EventArgs e)
        {
            try
            {

                #region ValidateReportFile

                //Check if report file is available to print, else generate error
                if (!System.IO.File.Exists(_dinamicReport.A4Rep.ReportURI))
                {
                    string errorMessage = Language.Translate(42429, _dinamicReport.A4Rep.ReportURIFileName);
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, errorMessage);

                    HandleDeleteEvent(null, null);
                    return;
                }

                #endregion

                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();
                PDFButton.HideAll();

                lbMainLabel.LabelProp = "...";
                string fileName = _forcedPdfFile;

                // The chooser appears only when no forced path is set. A cancelled chooser closes
                // the window.
                if (string.IsNullOrEmpty(_forcedPdfFile))
                {
                    #region FileChooser

                    FileChooserDialog fileChooserDialog1 = new FileChooserDialog(Language.Translate(31),
                                                                                this, FileChooserAction.Save,
                                                                                FileChooserAction.Save);
                    fileChooserDialog1.SetCurrentFolderUri(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                    // The suggested name is the translated DokName with diacritics removed, plus
                    // .pdf.
                    fileChooserDialog1.CurrentName = (RalnoRa.Utils.Utils.RemoveDiacritics(Language.Translate(ReportInfoBO.GetTranslateId(_dinamicReport.DokName))) + ".pdf");
                    Console.WriteLine(Language.Translate(ReportInfoBO.GetTranslateId(_dinamicReport.DokName)));

                    // If that translation text starts with "ERR", in any letter case, the raw
                    // DokName is suggested instead.
                    if(Language.Translate(ReportInfoBO.GetTranslateId(_dinamicReport.DokName)).ToUpper().StartsWith("ERR"))
                        fileChooserDialog1.CurrentName = RalnoRa.Utils.Utils.RemoveDiacritics(_dinamicReport.DokName) + ".pdf";

                    fileChooserDialog1.AddButton(Language.Translate(31), ResponseType.Ok);
                    fileChooserDialog1.AddButton(Language.Translate(21), ResponseType.Cancel);
                    fileChooserDialog1.WindowPosition = WindowPosition.CenterAlways;

                    // Blocks until answered. Filename is read before the dialog is destroyed.
                    ResponseType response = (ResponseType)fileChooserDialog1.Run();
                    fileName = fileChooserDialog1.Filename;

                    fileChooserDialog1.Destroy();
                    fileChooserDialog1.Dispose();

                    if ((int)response != (int)ResponseType.Ok)
                    {
                        HandleDeleteEvent(null, null);
                        return;
                    }

                    #endregion
                }

                //Verify upload extension and add the needed
                if (fileName != null && !fileName.ToLower().EndsWith(".pdf"))
                {
                    // Adds .pdf when the name lacks it in any case: "summary" becomes
                    // "summary.pdf", and "summary.Pdf" is kept.
                    fileName += ".pdf";
                }

                //Verify if directory path exists
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(fileName)))
                {
                    MessageDG.ShowError(_ParentWindow, Constant.ApplicationName, Language.Translate(42435));
                    HandleDeleteEvent(null, null);
                }

                ReportContent = "";

                lbMainLabel.LabelProp = Language.Translate(12016);

                // The template's existence was checked at the top of this handler, so it is read
                // without a second check.
                System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_dinamicReport.A4Rep.ReportURI, true);
                ReportContent = tempReportFile.ReadToEnd();
                tempReportFile.Close();
                tempReportFile.Dispose();


                // Checked before substitution, so a ReportVars value that contains <<QUERY>> does
                // not count.
                bool reportContainsQuery = ReportContent.Contains("<<QUERY>>");

                //Replace Data
                foreach (KeyValuePair<string, string> field in _dinamicReport.ReportVars)
                {
                    // Example: the pair ("CLIENT", "Acme") replaces every <<CLIENT>> with Acme.
                    ReportContent = ReportContent.Replace("<<" + field.Key + ">>", field.Value);
                }

                //Write tmp report
                System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + finalTmpReportName, false);
                ReportFile.Write(ReportContent);
                ReportFile.Close();
                ReportFile.Dispose();
                GC.Collect();

                // DataTable2 is used when set; otherwise DataTable is used.
                ReportBE tmpReportBE = new ReportBE()
                {
                    Id = 0,
                    Name = fileName,
                    Parameters = "SQL",
                    ReportURI = ReportPath + finalTmpReportName,
                    TerminalId = IniFile.Terminal,
                    Visible = true,
                    DataTable = _dinamicReport.DataTable2 == null ? _dinamicReport.DataTable : _dinamicReport.DataTable2
                };
                // Makes sure a template without <<QUERY>> always receives DataTable when neither
                // table was chosen above.
                if (!reportContainsQuery && tmpReportBE.DataTable == null)
                    tmpReportBE.DataTable = _dinamicReport.DataTable;

                //Print
                SyvoVansUtil.PrintREPORT(tmpReportBE, false, _openFile, _openSpin, _createFinishFlag, _isInThread);
                HandleDeleteEvent(null, null);
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Substitutes ReportVars into the template and prints it under the fixed name
        /// _tempdoc.pdf. The data table is chosen from DataTable2 and the &lt;&lt;QUERY&gt;&gt;
        /// check.
        /// </summary>
        protected void OnDinamicReportA4PrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();
                PDFButton.HideAll();

                ReportContent = "";

                lbMainLabel.LabelProp = Language.Translate(42839);

                //Check if report file is available to print, else generate error
                if (System.IO.File.Exists(_dinamicReport.A4Rep.ReportURI))
                {
                    System.IO.StreamReader tempReportFile = new System.IO.StreamReader(_dinamicReport.A4Rep.ReportURI, true);
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                    tempReportFile.Dispose();

                    // Checked before substitution, so values inserted from ReportVars cannot
                    // change the result.
                    bool reportContainsQuery = ReportContent.Contains("<<QUERY>>");

                    //Replace Data
                    foreach (KeyValuePair<string, string> field in _dinamicReport.ReportVars)
                    {
                        // Each key is wrapped in << and >> before replacement.
                        ReportContent = ReportContent.Replace("<<" + field.Key + ">>", field.Value);
                    }

                    //Write tmp report
                    System.IO.StreamWriter ReportFile = new System.IO.StreamWriter(ReportPath + finalTmpReportName, false);
                    // Writes to the shared finalTmpReportName, overwriting any previous content.
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                    ReportFile.Dispose();
                    GC.Collect();

                    // Only DataTable2 is taken here. A template containing <<QUERY>> therefore
                    // gets a null table unless DataTable2 is set.
                    ReportBE tmpReportBE = new ReportBE()
                    {
                        Id = 0,
                        Name = "_tempdoc.pdf",
                        Parameters = "SQL",
                        ReportURI = ReportPath + finalTmpReportName,
                        TerminalId = IniFile.Terminal,
                        Visible = true,
                        DataTable = _dinamicReport.DataTable2
                    };
                    // Templates without <<QUERY>> fall back to DataTable when DataTable2 is null.
                    if (!reportContainsQuery && tmpReportBE.DataTable == null)
                        tmpReportBE.DataTable = _dinamicReport.DataTable;
                    //Print
                    SyvoVansUtil.PrintREPORT(tmpReportBE, true, false, _openSpin, _createFinishFlag, _isInThread);
                    HandleDeleteEvent(null, null);

                }
                else
                {
                    string errorMessage = Language.Translate(42429, _dinamicReport.A4Rep.ReportURIFileName);
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, errorMessage);

                    // An absent template is reported and the window closes.
                    HandleDeleteEvent(null, null);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds a one-row totals table with the same columns as DataTable, then prints the
        /// original rows, the totals row, the title and the variables on the coupon printer.
        /// </summary>
        protected void OnDinamicReportCouponPrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                PDFButton.HideAll();
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                // Slots left null take the column's default value when the row is added, which is
                // DBNull unless the column defines another.
                object[] newRow = new object[_dinamicReport.DataTable.Columns.Count];
                // The title is the translation of DokName, looked up by ReportInfoBO.
                string Title = Language.Translate(ReportInfoBO.GetTranslateId(_dinamicReport.DokName));

                decimal val;

                bool success;
                decimal tempVal;
                // Clone copies only the schema, so resultsDT starts empty with identical column
                // types.
                DataTable resultsDT = _dinamicReport.DataTable.Clone();

                for (int i = 0; i < resultsDT.Columns.Count; i++)
                {
                    // Only non-enum value types get a value. String, enum and other reference-type
                    // columns stay null in the totals row.
                    if (resultsDT.Columns[i].DataType.IsValueType && !resultsDT.Columns[i].DataType.IsEnum)
                    {
                        // Boolean, Guid, DateTime and TimeSpan columns are not summed; they get
                        // fixed neutral values.
                        if (typeof(bool).Equals(resultsDT.Columns[i].DataType))
                        {
                            newRow[i] = false;
                        }
                        else if (typeof(Guid).Equals(resultsDT.Columns[i].DataType))
                        {
                            newRow[i] = Guid.Empty;
                        }
                        else if (typeof(DateTime).Equals(resultsDT.Columns[i].DataType))
                        {
                            newRow[i] = default(DateTime);
                        }
                        else if(typeof(TimeSpan).Equals(resultsDT.Columns[i].DataType))
                        {
                            newRow[i] = default(TimeSpan);
                        }
                        else
                        {
                            // Any other value-type column is treated as numeric and summed across
                            // all rows.
                            success = true;
                            tempVal = 0;

                            for (int j = 0; j < _dinamicReport.DataTable.Rows.Count; j++)
                            {
                                

                                // DBNull cells are skipped and add nothing to the sum.
                                if (_dinamicReport.DataTable.Rows[j][i] != DBNull.Value)
                                {
                                    // For certain DokName values, marker rows are excluded from
                                    // every numeric column. The required column (ID, USERID, DATE,
                                    // Bar, ItemKeyId, DELIVERYID or REGISTERDATE) must exist, and
                                    // for the Int32 checks it must be convertible; otherwise the
                                    // exception reaches the catch. Example for TotalPerSone:
                                    // values 10 (ID 1), 4 and 6 total 10.
                                    if (_dinamicReport.DokName.Equals("TotalPerSone") && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["ID"]) == 1)
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("ServiceTaxReport") && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["USERID"]) == -1)
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("AnnulledMovementsByUser") && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["USERID"]) == -1)
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("DescountByUser") && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["USERID"]) == -1)
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("TotalCashierByPaymentType") && _dinamicReport.DataTable.Rows[j]["DATE"].ToString() != "-1")
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("PLUTotalByBar") && _dinamicReport.DataTable.Rows[j]["Bar"].ToString() == "-1" && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["ItemKeyId"]) == 0)
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("DeliveryByDeliveryMan") && string.IsNullOrEmpty(_dinamicReport.DataTable.Rows[j]["DELIVERYID"].ToString()))
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("CustomerDetailedBalance") && string.IsNullOrEmpty(_dinamicReport.DataTable.Rows[j]["REGISTERDATE"].ToString()))
                                        tempVal += 0;
                                    else if (_dinamicReport.DokName.Equals("DeliveryReport") && Convert.ToInt32(_dinamicReport.DataTable.Rows[j]["USERID"]) == -1)
                                        tempVal += 0;
                                    else if (StringUtils.TryGetDecimal(_dinamicReport.DataTable.Rows[j][i].ToString(), out val))
                                    {
                                        tempVal += val;
                                    }
                                    else
                                    {
                                        // A single unparseable cell leaves the entire column empty
                                        // in the totals row.
                                        success = false;
                                        break;
                                    }

                                        
                                }
                                
                            }

                            

                            if (success)
                            {
                                // Decimal columns take the sum directly. Other numeric types go
                                // through ObjectConverter, so an Int32 column summing to 7 gets
                                // the int value 7.
                                if (typeof(decimal).Equals(resultsDT.Columns[i].DataType))
                                {
                                    newRow[i] = tempVal;
                                }
                                else
                                {
                                    IComparable convertedVal;
                                    // If the conversion fails, the slot stays null and becomes the
                                    // column default.
                                    if (ObjectConverter.TryParse(tempVal, resultsDT.Columns[i].DataType, out convertedVal))
                                    {
                                        newRow[i] = convertedVal;
                                    }
                                }
                            }
                        }
                    }
                }

                // The row is added, and the next call receives both the original table and this
                // totals table.
                resultsDT.Rows.Add(newRow);

                //Print
                XCPrintSystem.PrintFunctionREPORTS(IniFile.Terminal, _dinamicReport.DokName,
                                                                     _dinamicReport.DataTable,
                                                                     resultsDT,
                                                                     Title,
                                                                     _dinamicReport.ActionDate,
                                                                     _dinamicReport.ReportVars,
                                                                     _dinamicReport.DokFileName);

                HandleDeleteEvent(null, null);

            }
            catch (Exception ex)
            {
                // Unlike most other handlers, this one both reports the error and closes the
                // window.
                MessageDG.ShowError(this, Language.Translate(30393), ex.Message);
                Log.Write(ex);

                Destroy();
                Dispose();
            }
        }

        /// <summary>
        /// Prints a statement coupon, or the analytic extract when DokFileName is set. Credit,
        /// debit, balance and view mode are read from ReportVars.
        /// </summary>
        protected void OnExtractCouponPrintButtonClicked(object sender, EventArgs e)
        {
            try
            {
                PDFButton.HideAll();
                A4PrintButton.HideAll();
                CouponPrintButton.HideAll();

                lbMainLabel.LabelProp = Language.Translate(42839);

                decimal vTotalCredit = 0;
                decimal vTotalDebit = 0;
                decimal vBalance = 0;
                int vViewMode = 0;

                // A key that is not present leaves its value at zero. A ViewMode that is not an
                // integer throws, and the exception is logged with the window left open.
                if (_dinamicReport.ReportVars.ContainsKey("TotalCredit"))
                    vTotalCredit = StringUtils.StringToDecimal(_dinamicReport.ReportVars["TotalCredit"]);
                if (_dinamicReport.ReportVars.ContainsKey("TotalDebit"))
                    vTotalDebit = StringUtils.StringToDecimal(_dinamicReport.ReportVars["TotalDebit"]);
                if (_dinamicReport.ReportVars.ContainsKey("Balance"))
                    vBalance = StringUtils.StringToDecimal(_dinamicReport.ReportVars["Balance"]);
                if (_dinamicReport.ReportVars.ContainsKey("ViewMode"))
                    vViewMode = Convert.ToInt32(_dinamicReport.ReportVars["ViewMode"]);

                // Here GenericObj is cast with 'as', so any type other than Entity is passed as
                // null.
                if (_dinamicReport.DokFileName != null)
                    XCPrintSystem.PrintFunction_ANALYTIC_EXTRACT(_dinamicReport.GenericObj as RalnoRa.Entities.Entity, _dinamicReport.DataTable, _dinamicReport.DokFileName);
                else
                    XCPrintSystem.PrintFunctionEXTRATO(IniFile.Terminal, _dinamicReport.DataTable, _dinamicReport.GenericObj as RalnoRa.Entities.Entity, vTotalCredit, vTotalDebit, vBalance, vViewMode);

                HandleDeleteEvent(null, null);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Exports a DinamicReport to PDF at the given path without opening a window. The process
        /// matches the dynamic PDF handler, but failures arrive as exceptions that are shown to the
        /// user and logged. It also resets the shared static temp name.
        /// </summary>
        public static void SavePDFAs(string path, DinamicReport dinamicReport, bool openFile, bool createFinishFileFlag = false, bool isInThread = true)
        {
            try
            {
                //Check if report file is available to print
                if (!System.IO.File.Exists(dinamicReport.A4Rep.ReportURI))
                    throw new Exception(Language.Translate(42429, dinamicReport.A4Rep.ReportURIFileName));

                //Verify if directory path exists
                if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(path)))
                    throw new Exception(Language.Translate(42435));

                string ReportContent = "";
                // The true argument makes the reader detect the encoding from a byte order mark;
                // the using block disposes the reader.
                using (StreamReader tempReportFile = new StreamReader(dinamicReport.A4Rep.ReportURI, true))
                {
                    ReportContent = tempReportFile.ReadToEnd();
                    tempReportFile.Close();
                }

                // Checked before substitution, so inserted values cannot add <<QUERY>>.
                bool reportContainsQuery = ReportContent.Contains("<<QUERY>>");

                //Replace Data
                foreach (KeyValuePair<string, string> field in dinamicReport.ReportVars)
                {
                    // Each key is wrapped in << and >>, as in the instance handlers.
                    ReportContent = ReportContent.Replace("<<" + field.Key + ">>", field.Value);
                }

                
                // Updates the static name that open dynamic windows also use for their temp file.
                finalTmpReportName = ReportTmpName;
                try
                {
                    if (System.IO.File.Exists(ReportPath + ReportTmpName))
                    {
                        System.IO.File.Delete(ReportPath + ReportTmpName);
                    }
                }
                catch (IOException)
                {
                    // Counts existing files ending in _REPORT.xdr, then derives a numbered name
                    // from that count.
                    int tmpQntExistingTmpReports = System.IO.Directory.GetFiles(ReportPath, $"*{ReportTmpName.Replace("TOPRINT_TMP_REPORT", "_REPORT")}").Length;
                    for (int i = 0; i < 20; i++)
                        Console.WriteLine();
                    Console.WriteLine($"tmpQntExistingTmpReports = {tmpQntExistingTmpReports}");
                    // Example: a count of 1 gives TOPRINT_TMP_(1)_REPORT.xdr.
                    finalTmpReportName = ReportTmpName.Replace("_REPORT", $"_({tmpQntExistingTmpReports})_REPORT");
                }

                //Clear existing tmp report
                if (System.IO.File.Exists(ReportPath + finalTmpReportName))
                {
                    // For a numbered name this removes a leftover file that has the same number.
                    System.IO.File.Delete(ReportPath + finalTmpReportName);
                }

                //Write tmp report
                using (StreamWriter ReportFile = new StreamWriter(ReportPath + finalTmpReportName, false))
                {
                    // The using block disposes the writer after this write.
                    ReportFile.Write(ReportContent);
                    ReportFile.Close();
                }
                GC.Collect();

                // The target path becomes the ReportBE Name. DataTable2 is used when set.
                ReportBE tmpReportBE = new ReportBE()
                {
                    Id = 0,
                    Name = path,
                    Parameters = "SQL",
                    ReportURI = ReportPath + finalTmpReportName,
                    TerminalId = IniFile.Terminal,
                    Visible = true,
                    DataTable = dinamicReport.DataTable2
                };
                // Templates without <<QUERY>> fall back to DataTable when DataTable2 is null.
                if (!reportContainsQuery && tmpReportBE.DataTable == null)
                    tmpReportBE.DataTable = dinamicReport.DataTable;
                //Print
                SyvoVansUtil.PrintREPORT(tmpReportBE, false, openFile, createFinishFileFlag, isInThread);


            }
            catch (Exception ex)
            {
                // The message is shown through a dialog even though this method has no window of
                // its own.
                MessageDG.ShowError(Constant.ApplicationName, ex.Message);
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Shows a blocking modal dialog with two exclusive radio choices and an OK button. The out
        /// value is true when the second choice is active.
        /// </summary>
        private void ReplaceOrderAgeBalance(out bool orderAgeBalance)
        {
            Dialog win = new Dialog();
            win.SetSizeRequest(300, 200);
            // A Dialog is a single-child container, so its default VBox is removed before the
            // Fixed is added below.
            win.Remove(win.VBox);
            win.WindowPosition = Gtk.WindowPosition.CenterAlways;
            win.Decorated = false;
            win.Modal = true;
            // Keeps the dialog above this report window.
            win.TransientFor = this;

            Fixed mainFix = new Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(mainFix, 300, 200);

            VBox box = new VBox();
            box.SetSizeRequest(300, 200);


            HBox lineBox = new HBox();
            RadioButton radioButton1 = new RadioButton(Language.Translate(42848) + " " + Language.Translate(4235));
            // Starts a new empty radio group so the first button does not join an existing one.
            radioButton1.Group = new GLib.SList(IntPtr.Zero);
            radioButton1.Active = true;
            RadioButton radioButton2 = new RadioButton(Language.Translate(42848) + Language.Translate(42848) + " " + Language.Translate(10202));
            // Joining the first button's group makes the two choices mutually exclusive; the first
            // is preselected.
            radioButton2.Group = radioButton1.Group;
            radioButton2.Active = false;

            //Register OK, and cancel buttons
            XDctrButtonWT okButton = new XDctrButtonWT(ButtonType.Ok);
            okButton.HeightRequest = 45;

            lineBox.PackStart(radioButton1, false, false, 10);

            box.PackStart(lineBox, true, true, 10);

            lineBox = new HBox();

            lineBox.PackStart(radioButton2, false, false, 10);
            box.PackStart(lineBox, true, true, 10);

            lineBox = new HBox();
            
            lineBox.PackEnd(okButton, false, false, 10);

            box.PackStart(lineBox, true, true, 10);

            mainFix.Put(box, 0, 0);
            win.Add(mainFix);

            //handle events
            okButton.Clicked += delegate (XDctrButtonWT o)
            {
                // Destroying the dialog ends the blocking Run call below.
                win.Destroy();
            };

            win.ShowAll();

            // Blocks here until the dialog is destroyed by OK or closed.
            win.Run();

            // Reads the choice after Run returns: false for the first option, true for the second.
            orderAgeBalance = radioButton2.Active;
        }
    }
}
