/*
 * Shows, in a modal window, what each selected customer bought over a date range: quantity and
 * discounted total per item. The constructor lays out the window, puts a spinner in the chart area
 * and starts a worker thread that runs Sumatory. A System.Timers.Timer polls the SumatoryEnd flag
 * that Sumatory sets, then either starts the table-building thread or shows a no-data message. The
 * graph and table toggle handlers rebuild their view on new background threads and pass widget
 * updates to the GTK thread through Gtk.Application.Invoke. Print and export both read
 * tmpDataTabel, the copy of the query result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Timers;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Constant = RalnoRa.Utils.Constant;
using GridLines = Gtk.TreeViewGridLines;
namespace XRest {

    public class CustomerSalesUI : Gtk.Window {

        private Gtk.Fixed _MainFixed;
        
        ButtonXD ButtonExit;
        ButtonXD ButtonPrint;
        ButtonXD ButtonExport;

        Gtk.Image ImageGraf;

        ButtonXD ButtonGraphic;
        ButtonXD ButtonTable;

        /// <summary>
        /// Latest query result. Sumatory replaces it, and the chart and table builders read it.
        /// </summary>
        DataTable myDSTable  = new DataTable();
        /// <summary>
        /// Copy of the query result that print and export work from. It is assigned only when the
        /// query returns at least one row.
        /// </summary>
        DataTable tmpDataTabel;

        private Thread thDoSumatory;
        private Thread thViewResult;
        /// <summary>
        /// Written by the worker thread and read by the timer callback, which resets it once it has
        /// handled the result.
        /// </summary>
        private bool SumatoryEnd = false;
        /// <summary>
        /// Polls every 10 ms. Elapsed runs on a thread-pool thread, not the GTK thread.
        /// </summary>
        private System.Timers.Timer TestingIfEnd = new System.Timers.Timer(10);

        private XCChart chart = new XCChart();

        private DateTime _InicialDate;
        private DateTime _FinalDate;
        StringBuilder _customerList;

        /// <summary>
        /// Records which view the toggle handlers last selected.
        /// </summary>
        private bool _ViewInGraf = true;
        /// <summary>
        /// Set by ViewResultInGraf when any total reaches 5000. Nothing here resets it, so later
        /// charts in the same window stay scaled.
        /// </summary>
        private bool _UpValues = false;
        /// <summary>
        /// True only when the query returned zero rows. It gates export, print and both view
        /// toggles.
        /// </summary>
        private bool NoData = false;

        /// <summary>
        /// One background image shared by the exit, print and export buttons, scaled to their 80x75
        /// size.
        /// </summary>
        private Pixbuf _functionButtonbackgroundPixbuf;
        
        /// <summary>
        /// One row of the table: a customer and item pair with summed quantity and total. Property
        /// names must match the second field of each header entry in ViewResulInTable.
        /// </summary>
        struct CustomerSalesStruct {
            public string KeyId { get; set; }
            public string Name { get; set; }
            public string ItemKeyId { get; set; }
            public string ItemDescription { get; set; }
            public decimal ItemQantity { get; set; }
            public decimal Total { get; set; }
        }

        List<CustomerSalesStruct> tmpList;
        DataGridList<CustomerSalesStruct> Tabel1;

        private string _reportTitle;
        /// <summary>
        /// parent becomes the owner of this modal window. customerList is pasted verbatim into the
        /// SQL IN clause, so it has to hold comma-separated key ids, for example "1,5,9".
        /// </summary>
        public CustomerSalesUI(Gtk.Window parent, DateTime InicialDate, DateTime FinalDate, StringBuilder customerList) : base(Gtk.WindowType.Toplevel) {

            #region Assign Variables

            this.WidthRequest  = ViewUtils.scale(1024);
            this.HeightRequest = ViewUtils.scaleHeight(768);
            
            // The config value is trimmed and upper-cased first, so " fullscreen " also switches
            // to full screen.
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN") {
                this.Fullscreen();
            }
            
            this.WindowPosition           = Gtk.WindowPosition.CenterAlways;
            this.Resizable                = false;
            this.AllowGrow                = false;
            this.Decorated                = false;
            this.Modal                    = true;
            this.TransientFor             = parent;
            this.TypeHint                 = WindowTypeHint.Utility;

            _reportTitle                  = Language.Translate(43914);
            this.Title                    = _reportTitle;
            _InicialDate                  = InicialDate;
            _FinalDate                    = FinalDate;
            _customerList                 = customerList;

            #endregion 

            #region Graphical elements

            _functionButtonbackgroundPixbuf     = new Pixbuf(Constant.PathStyleImageColor + "5.png", ViewUtils.scale(80), ViewUtils.scaleHeight(75), false);

            _MainFixed                          = new Gtk.Fixed();
            _MainFixed.WidthRequest             = ViewUtils.scale(1024);
            _MainFixed.HeightRequest            = ViewUtils.scaleHeight(768);
            
            SkinUtilsUI.Background.SetFixedBackgroundColor(_MainFixed, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            
            Gtk.Label LabelTitle                = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(LabelTitle);
            LabelTitle.ModifyFont(Pango.FontDescription.FromString("Arial 20"));
            LabelTitle.Text                     = _reportTitle;
            _MainFixed.Put(LabelTitle, ViewUtils.scale(50), ViewUtils.scaleHeight(7));
        
            // The graph and table buttons are toggles. Their click handlers keep exactly one of
            // them on.
            ButtonGraphic              = new ButtonXD();
            ButtonGraphic.IsToggleButton = true;
            ButtonGraphic.Clicked             += new ButtonXD.ClickedEventHandler(HandleGrafButtonClicked);

            ButtonTable                = new ButtonXD();
            ButtonTable.IsToggleButton = true;
            ButtonTable.Clicked         += new ButtonXD.ClickedEventHandler(HandleTabelButtonClicked);
            
            
            ButtonExit              = new ButtonXD();
            ButtonExit.WidthRequest = ViewUtils.scale(80);
            ButtonExit.HeightRequest = ViewUtils.scaleHeight(75);
            ButtonExit.ButtonBorder = 1;
            ButtonExit.Colors.Border = new Gdk.Color(17, 44, 64);
            ButtonExit.LabelPosition = ButtonXD.Position.Center;
            ButtonExit.BackgroundPixbuf = _functionButtonbackgroundPixbuf;
            ButtonExit.Image = new Pixbuf(Constant.PathStyleImageIcon + "exit.png", ViewUtils.scale(57), ViewUtils.scaleHeight(49), true);
            ButtonExit.Clicked += new ButtonXD.ClickedEventHandler(HandleExitButtonClicked);
            _MainFixed.Put(ButtonExit, ViewUtils.scale(904), ViewUtils.scaleHeight(678));

            ButtonPrint = new ButtonXD();
            ButtonPrint.WidthRequest = ViewUtils.scale(80);
            ButtonPrint.HeightRequest = ViewUtils.scaleHeight(75);
            ButtonPrint.ButtonBorder     = 1;
            ButtonPrint.Colors.Border    = new Gdk.Color(17, 44, 64);
            ButtonPrint.LabelPosition    = ButtonXD.Position.Center;
            ButtonPrint.BackgroundPixbuf = _functionButtonbackgroundPixbuf;
            ButtonPrint.Image            = new Pixbuf(Constant.PathStyleImageIcon + "print.png", ViewUtils.scale(62), ViewUtils.scaleHeight(56), true);
            ButtonPrint.Clicked          += new ButtonXD.ClickedEventHandler(HandlePrintButtonClicked);
            _MainFixed.Put(ButtonPrint, ViewUtils.scale(814), ViewUtils.scaleHeight(678));

            ButtonExport              = new ButtonXD();
            ButtonExport.WidthRequest = ViewUtils.scale(80);
            ButtonExport.HeightRequest = ViewUtils.scaleHeight(75);
            ButtonExport.ButtonBorder     = 1;
            ButtonExport.Colors.Border    = new Gdk.Color(17, 44, 64);
            ButtonExport.LabelPosition    = ButtonXD.Position.Center;
            ButtonExport.BackgroundPixbuf = _functionButtonbackgroundPixbuf;
            ButtonExport.Image            = new Pixbuf(Constant.PathStyleImageIcon + "export.png", ViewUtils.scale(62), ViewUtils.scaleHeight(55), true);
            ButtonExport.Clicked += new ButtonXD.ClickedEventHandler(HandleExportButtonClicked);
            _MainFixed.Put(ButtonExport, ViewUtils.scale(724), ViewUtils.scaleHeight(678));

            this.Add(_MainFixed);

            // The table view starts selected, which matches TimerAction starting the table thread
            // once data arrives.
            ButtonTable.ToggleValue     = true;

            try {

                #region Chart
                
                ImageGraf                 = new Gtk.Image();
                ImageGraf.HeightRequest = ViewUtils.scaleHeight(600);
                ImageGraf.WidthRequest    = ViewUtils.scale(955);
                _MainFixed.Put(ImageGraf, ViewUtils.scale(30), ViewUtils.scaleHeight(50));
                // The spinner runs here while the query is in progress. ViewResulInTable hides
                // this image when it places the table.
                ImageGraf.PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif");

                #region thVewResuts
                
                // Both threads are only created here. A Thread can be started once, so the toggle
                // handlers create fresh ones for each rebuild.
                thViewResult = new Thread(delegate(object a) {
                    ViewResulInTable();
                });
                
                #endregion

                #region thDoSumatory
                
                thDoSumatory = new Thread(delegate(object o) {
                    Sumatory();
                });
                
                #endregion

                #endregion

            }
            catch (Exception ex) {
                Log.Write(ex);
            }

            #endregion

            // The window is shown before the worker starts, so the spinner is visible during the
            // query.
            this.ShowAll();

            // Do real work
            thDoSumatory.Start();

            // Check when Sumatory thread ends
            TestingIfEnd.Elapsed += new ElapsedEventHandler(TimerAction);
            // TimerAction stops this timer itself after it has handled the finished query once.
            TestingIfEnd.Start();

        }
        
        #region Sumatory Method
        
        /// <summary>
        /// Runs on thDoSumatory. It fetches the report rows, keeps a copy, and sets NoData and
        /// SumatoryEnd for the timer to pick up.
        /// </summary>
        private void Sumatory() {

            try {

                // Both sides of each comparison go through date(), so the range includes the whole
                // first and last day, whatever the time part of CreationDate.
                string dti = _InicialDate.ToString("yyyy-MM-dd");
                string dtf = _FinalDate.ToString("yyyy-MM-dd");

                // Lines are grouped per customer and item. CashierFlow 1 adds and 2 subtracts; any
                // other flow adds 0. The total applies the percentage discount: Total 50 with
                // DiscountValue 10 gives 50 - 5 = 45, or -45 for flow 2. Ordering casts the key to
                // a number, so "10" sorts after "9", and a null key counts as 0.
                string query =
                    "SELECT " +
                        "DocBodys.EntityKeyId AS KeyId, " +
                        "Clients.Name AS Name, " +
                        "DocBodys.ItemKeyId AS ItemKeyId, " +
                        "DocBodys.ItemDescription AS ItemDescription, " +
                        "Sum( " +
                            "CASE " +
                                "WHEN Doctype.CashierFlow = 1 THEN( DocBodys.Quantity )  " +
                                "WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocBodys.Quantity )  )  " +
                            "ELSE 0 " +
                        "END " +
                    ")  AS Quantity, " +

                        "Sum( " +
                            "CASE " +
                                 "WHEN Doctype.CashierFlow = 1 THEN( ( DocBodys.Total -( DocBodys.Total *( DocBodys.DiscountValue / 100.00 )  )  )  ) " +
                                 "WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocBodys.Total -( DocBodys.Total *( DocBodys.DiscountValue / 100.00 )  )  )  )  " +
                             "ELSE 0 " +
                                "END " +
                        ")  AS Total " +
                    "FROM " +
                        "DocumentsBodys AS DocBodys " +
                    "LEFT JOIN " +
                        "Entities AS Clients " +
                        "ON " +
                        "Clients.KeyId = DocBodys.EntityKeyId " +
                    "LEFT JOIN " +
                        "xconfigdocumentstypes AS docType " +
                        "ON " +
                        "DocBodys.documenttypeid = doctype.id " +
                    "WHERE " +
                        "date( DocBodys.CreationDate ) >= date( '" + dti + "' ) " +
                    "AND " +
                        "date( DocBodys.CreationDate ) <= date( '" + dtf + "' ) " +
                    "AND " +
                        "DocBodys.EntityKeyId in( " + _customerList.ToString() + ") " +
                    "GROUP BY " +
                        "EntityKeyId, " +
                        "ItemKeyId " +
                    "ORDER BY " +
                        "Cast(ifnull(EntityKeyId,'0') as Signed);";
                
                myDSTable = Db.CurrentDatabase.GetDataTable(query);

                if (myDSTable != null) {
                    
                    if (myDSTable.Rows.Count > 0) {
                        // A separate copy, so that print and export do not depend on later changes
                        // to myDSTable.
                        tmpDataTabel = myDSTable.Copy();
                    }

                    if (myDSTable.Rows.Count == 0) {
                        NoData = true;
                    }
                }

                // Set only after the table and NoData are assigned, and only when the query did
                // not throw.
                SumatoryEnd = true;

            }
            catch (Exception ex) {
                Log.Write(ex);
            }
        }
        #endregion

        #region ViewResultInGraf Method
        
        /// <summary>
        /// Builds one bar per result row, labelled with the customer name. A customer who bought
        /// several items therefore gets several bars.
        /// </summary>
        private void ViewResultInGraf() {

            try {

                int Masc = myDSTable.Rows.Count;
                string[] datalabels = new string[Masc];
                double[] values = new double[Masc];

                int a = 0;
                foreach (DataRow row in myDSTable.Rows) {
                    datalabels[a] = row["Name"].ToString();
                    values[a] = StringUtils.StringToDouble(row["Total"]);

                    // Example: totals 1200 and 7500 set the flag because 7500 >= 5000. The loop
                    // below then plots 1.2 and 7.5 under the "Total (mill €)" label.
                    if (values[a] >= 5000) {
                        _UpValues = true;
                    }
                    a++;
                }

                chart.Title =  this._reportTitle;
                var xlabel  = Language.Translate(1007);
                                
                var ylabel = Language.Translate(10202) + " (€)";

                if (_UpValues) {
                    ylabel = "Total (mill €)";

                    for (var i = 0; i < values.Length; i++) {
                        values[i] = values[i] / 1000;
                    }
                }
                
                System.Drawing.Color[] bargradient   = new System.Drawing.Color[] { System.Drawing.Color.CornflowerBlue, System.Drawing.Color.White, System.Drawing.Color.CornflowerBlue };
                System.Drawing.Color[] chartgradient = new System.Drawing.Color[] { System.Drawing.Color.White, System.Drawing.Color.CornflowerBlue };
                
                // The chart is drawn and wrapped in a Pixbuf inside the Invoke callback, so that
                // work happens on the GTK thread.
                Gtk.Application.Invoke(delegate {
                    ImageGraf.Pixbuf = new Pixbuf(chart.CreateBarChart(xlabel, ylabel, datalabels, values, bargradient, chartgradient));
                });
            }
            catch (Exception e) {
                Console.WriteLine(e);
                Log.Write(e);
            }
        }
        #endregion

        #region ViewResulInTable
        /// <summary>
        /// Runs on thViewResult. It turns the rows into structs, takes column definitions from the
        /// report XML, and places the grid where the chart image was.
        /// </summary>
        private void ViewResulInTable() {

            try {
                tmpList                      = FillList(myDSTable);
                // The file name is the enum member name, upper-cased, between "REPORT_" and
                // ".xml".
                var auxVal                   = Convert.ToString(ReportType.REPORTS_CUSTOMERS_EXTRACT).ToUpper();
                var reportConfigFile         = "REPORT_" + auxVal + ".xml";
                string[] Header              = ReportInfoBO.GetColumnsOrder(Constant.PathXml + reportConfigFile);

                // With no XML columns, six defaults are used. Each entry is
                // "caption,property,alignment", and the property must be spelled as in
                // CustomerSalesStruct, including ItemQantity.
                if (Header.Length == 0) {
                    Header    = new string[6];
                    Header[0] = Language.Translate(4235) + ",KeyId,left";
                    Header[1] = Language.Translate(4256) + ",Name,left";
                    Header[2] = Language.Translate(10312) + ",ItemKeyId,left";
                    Header[3] = Language.Translate(70) + ",ItemDescription,left";
                    Header[4] = Language.Translate(10302) + ",ItemQantity,right";
                    Header[5] = Language.Translate(10202) + ",Total,right";
                }

                Tabel1 = new DataGridList<CustomerSalesStruct>(tmpList, Header);
                
                Tabel1.HeightRequest = ViewUtils.scaleHeight(600);
                Tabel1.WidthRequest    = ViewUtils.scale(955);
                Tabel1.SetDataGridLines(GridLines.Both);
                Tabel1.SetSortableAndReordenable(true, true);
                Tabel1.SetTextFont("Arial " + ViewUtils.scale(18));
                Tabel1.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);
                
                // Placing the grid and hiding the spinner image are done on the GTK thread.
                Gtk.Application.Invoke(delegate {
                    _MainFixed.Put(Tabel1, ViewUtils.scale(30), ViewUtils.scaleHeight(50));
                    _MainFixed.ShowAll();
                    ImageGraf.Hide();
                });
            }
            catch (Exception ex) {
                Log.Write(ex);
            }
        }
        #endregion

        #region TimerAction
        /// <summary>
        /// Timer callback. It does nothing until Sumatory has finished, then handles the result
        /// once.
        /// </summary>
        private void TimerAction(object source, ElapsedEventArgs e) {

            if (SumatoryEnd) {

                // A label covering the whole window, kept hidden unless the query returned no
                // rows.
                Gtk.Label nodata   = new  Gtk.Label();
                nodata.WidthRequest = ViewUtils.scale(1024);
                nodata.HeightRequest = ViewUtils.scaleHeight(768);
                nodata.Visible     = false;
                nodata.Xalign      = 0.5f;
                nodata.Yalign      = 0.5f;

                SkinUtilsUI.Font.SetLabelFont(nodata);
                _MainFixed.Put(nodata, 0, 0);
                nodata.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(20)));
                
                if (!NoData) {
                    nodata.Visible = false;
                    thViewResult.Start();
                }
                else {
                    // The no-data branch clears the spinner and shows the translated message, on
                    // the GTK thread.
                    Gtk.Application.Invoke(delegate { 
                        ImageGraf.Pixbuf = null;
                        nodata.LabelProp = Language.Translate(12236);
                        nodata.Visible = true;
                        this.ShowAll();
                    });
                }
                    // The flag is cleared and the timer stopped, so any later Elapsed callback
                    // finds nothing to do.
                    SumatoryEnd = false;
                    TestingIfEnd.Stop();
            }
        }
        #endregion

        #region FillList Method
        
        /// <summary>
        /// Maps each DataTable row by column name. The query's Quantity column goes to ItemQantity.
        /// Values are rounded to two decimals: 3.456 becomes 3.46, and 2.345 becomes 2.34 because
        /// decimal rounding defaults to ties-to-even.
        /// </summary>
        private List<CustomerSalesStruct> FillList(DataTable dt) {

            try {

                List<CustomerSalesStruct> Container = new List<CustomerSalesStruct>();

                CustomerSalesStruct my;

                for (int i = 0; i < dt.Rows.Count; i++) {

                    my           = new CustomerSalesStruct();
                    my.KeyId     = dt.Rows[i]["KeyId"].ToString();
                    my.Name      = dt.Rows[i]["Name"].ToString();

                    my.ItemKeyId      = dt.Rows[i]["ItemKeyId"].ToString();
                    my.ItemDescription       = dt.Rows[i]["ItemDescription"].ToString();
                    my.ItemQantity       = Math.Round(StringUtils.StringToDecimal(dt.Rows[i]["Quantity"]), 2);                    
                    my.Total     = Math.Round(StringUtils.StringToDecimal(dt.Rows[i]["Total"]), 2);

                    Container.Add(my);
                }

                return Container;
            }
            catch (Exception ex) {
                // On any failure an empty list is returned, so the table shows no rows and the
                // call does not throw.
                Log.Write(ex);
                return new List<CustomerSalesStruct>();
            }
        }

        #endregion
        
        #region HandleExportButtonClicked Method
        
        /// <summary>
        /// Exports tmpDataTabel under the report title. FieldName values match the query's column
        /// aliases (Quantity, not ItemQantity), because the exporter reads the DataTable rather
        /// than the structs.
        /// </summary>
        protected void HandleExportButtonClicked(ButtonXD sender) {
            if (!NoData) {
                tmpDataTabel.TableName = _reportTitle;
                var columnTypes = new List<BasicColumn> {
                            new BasicColumn {FieldName = "KeyId", FieldCaption = Language.Translate(4235), Width = 40, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                            new BasicColumn {FieldName = "Name", FieldCaption = Language.Translate(4256), Width = 130, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                            new BasicColumn {FieldName = "ItemKeyId", FieldCaption = Language.Translate(10312), Width = 50, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                            new BasicColumn {FieldName = "ItemDescription", FieldCaption = Language.Translate(70), Width = 140, HorizontalAlignment = ColumnHorizontalContentAlignment.Left},
                            new BasicColumn {FieldName = "Quantity", FieldCaption = Language.Translate(10302), Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Right, Format = "0.00#"},
                            new BasicColumn {FieldName = "Total", FieldCaption = Language.Translate(10202), Width = 70, HorizontalAlignment = ColumnHorizontalContentAlignment.Right, Format = "0.00"},
                            
                };


                // The export dialog's constructor does the work, and no reference to it is kept.
                new ReportExporterDG(this, tmpDataTabel, columnTypes);
            }

            else {
                MessageDG.ShowExclamation(this,
                                  Language.Translate(43915),
                                  Language.Translate(43917));
            }
        }
#endregion

        #region HandlePrintButtonClicked Method
        /// <summary>
        /// Prints the report with a subtotal row after each customer. Renaming columns by position
        /// assumes the query's order: KeyId, Name, ItemKeyId, ItemDescription, Quantity, Total.
        /// </summary>
        protected void HandlePrintButtonClicked(ButtonXD sender) {

            if (NoData) {
                MessageDG.ShowExclamation(this,
                    Language.Translate(43916),
                    Language.Translate(43918));
                
            }
            else {
                // Works on a copy, so renaming columns leaves the shared tmpDataTabel unchanged
                // for export and later prints.
                DataTable tmpDataTabel = this.tmpDataTabel.Copy();
                tmpDataTabel.Columns[0].ColumnName = "CUSTOMERID";
                tmpDataTabel.Columns[1].ColumnName = "NAME";
                tmpDataTabel.Columns[2].ColumnName = "PLU";
                tmpDataTabel.Columns[3].ColumnName = "DESCRIPTION";
                tmpDataTabel.Columns[4].ColumnName = "QNT";
                tmpDataTabel.Columns[5].ColumnName = "TOTAL";
                
                // The date range, formatted as "yyyy-MM-dd/yyyy-MM-dd", goes to the print function
                // together with the title.
                var interval = _InicialDate.ToString("yyyy-MM-dd") + "/" + _FinalDate.ToString("yyyy-MM-dd");

                // aux holds the previous row's customer id, and tempSum that customer's running
                // total.
                String aux = "";
                Decimal tempSum = new Decimal();
                DataTable newdt = new DataTable();
                newdt.Columns.Add("CUSTOMERID", typeof(string));
                newdt.Columns.Add("NAME", typeof(string));
                newdt.Columns.Add("PLU", typeof(string));
                newdt.Columns.Add("DESCRIPTION", typeof(string));
                newdt.Columns.Add("QNT", typeof(string));
                newdt.Columns.Add("TOTAL", typeof(string));
                newdt.Columns.Add("TOTALCUSTOMER", typeof(string));

                // Rows arrive sorted by customer. Example: (C1,10), (C1,5), (C2,7) produces a C1
                // row with 10, a row with blank customer fields and 5, subtotal 15.00, then a C2
                // row with 7 and subtotal 7.00.
                for (int i = 0; i < tmpDataTabel.Rows.Count; i++) {
                    if (tmpDataTabel.Rows[i]["CUSTOMERID"].ToString() != aux) {
                        // When a new customer starts, the previous customer's subtotal row is
                        // written first. The first row has no previous customer.
                        if(i!=0){
                            newdt.Rows.Add("", "", "", "", "", "", tempSum.ToString("0.00"));
                            tempSum = 0;
                        }
                        tempSum += StringUtils.StringToDecimal(tmpDataTabel.Rows[i]["TOTAL"]);
                        newdt.Rows.Add(tmpDataTabel.Rows[i]["CUSTOMERID"], tmpDataTabel.Rows[i]["NAME"], tmpDataTabel.Rows[i]["PLU"], tmpDataTabel.Rows[i]["DESCRIPTION"], tmpDataTabel.Rows[i]["QNT"], tmpDataTabel.Rows[i]["TOTAL"],"");
                        aux = tmpDataTabel.Rows[i]["CUSTOMERID"].ToString();
                    }
                    else {
                        tempSum += StringUtils.StringToDecimal(tmpDataTabel.Rows[i]["TOTAL"]);
                        newdt.Rows.Add("", "", tmpDataTabel.Rows[i]["PLU"], tmpDataTabel.Rows[i]["DESCRIPTION"], tmpDataTabel.Rows[i]["QNT"], tmpDataTabel.Rows[i]["TOTAL"], "");
                    }
                    // After the last row, the final customer's subtotal is written.
                    if(i == tmpDataTabel.Rows.Count - 1){
                        newdt.Rows.Add("", "", "", "", "", "", tempSum.ToString("0.00"));
                        tempSum = 0;
                    }
                }

                XCPrintSystem.PrintFunctionREPORTS(IniFile.Terminal, ReportType.REPORTS_CUSTOMERS_EXTRACT.ToString(), newdt,
                                                   _reportTitle, interval);
            }
        }
        #endregion

        #region HandleExitButtonClicked Method
        /// <summary>
        /// Closes the window. Any running background thread is not stopped here.
        /// </summary>
        protected void HandleExitButtonClicked(ButtonXD sender) {
            this.Destroy();
            this.Dispose();
        }
        #endregion

        #region HandleGrafButtonClicked Method
        /// <summary>
        /// When graph is switched on, it disables print and export, turns the table toggle off,
        /// destroys the grid and shows the spinner. When graph is switched off, it goes back to the
        /// table and rebuilds the grid on a new thread.
        /// </summary>
        protected void HandleGrafButtonClicked(ButtonXD sender) {

            if (NoData == false) {
                if (ButtonGraphic.ToggleValue){

                    ButtonPrint.Sensitive = false;
                    ButtonExport.Sensitive = false;
                    // Turning off the other toggle keeps the two view buttons mutually exclusive.
                    ButtonTable.ToggleValue = false;
                    _ViewInGraf = true;
                    if (Tabel1 != null) {
                        Tabel1.Hide();
                        Tabel1.Destroy();
                        Tabel1.Dispose();
                        Tabel1 = null;
                    }
                    ImageGraf.Show();
                    ImageGraf.PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif");
                    
                }
                else {
                    ButtonPrint.Sensitive = true;
                    ButtonExport.Sensitive = true;
                    ButtonTable.ToggleValue = true;
                    _ViewInGraf = false;
                    ImageGraf.PixbufAnimation = new PixbufAnimation(Constant.PathImageControls + "spinner.gif");
                    // A finished thread cannot be restarted, so each rebuild uses a new one.
                    thViewResult = new Thread(delegate(object a) {
                        ViewResulInTable();
                    });
                    thViewResult.Start();
                }
            }
        }
        #endregion

        #region HandleTabelButtonClicked Method
        /// <summary>
        /// When table is switched on, it only turns the graph toggle off. When table is switched
        /// off, it hides the grid (keeping it), shows the spinner and draws the chart on a new
        /// thread.
        /// </summary>
        protected void HandleTabelButtonClicked(ButtonXD sender) {

            if (!NoData) {
                if (ButtonTable.ToggleValue) {
                    ButtonGraphic.ToggleValue = false;
                    _ViewInGraf = false;            
                }
                else {
                    ButtonGraphic.ToggleValue = true;                    
                    _ViewInGraf = true;
                    if (Tabel1 != null) {
                        Tabel1.Hide();
                    }
                    ImageGraf.Show();
                    ImageGraf.PixbufAnimation = new PixbufAnimation(Constant.PathImage + "spinner.gif");
                    // A new thread again, because thViewResult may already have run.
                    thViewResult = new Thread(delegate(object _) {
                        ViewResultInGraf();
                    });
                    thViewResult.Start();
                }
            }
        }
        #endregion
    }

}
