/*
 * Shows a window of table boards, each a box for one entry of the table map that the controller's
 * database model returns, and a side list of items for the selected board. The constructor reads
 * colours, builds the widget tree, sizes and fills it, then wires events, a one-second timer and
 * an optional save thread. RefreshBoardsOverview reloads the map, RebuildTableBoxes loads boards
 * by position, and a new grid is attached; clicking a board fills the item list. The kitchen icon
 * or a click on the list switches to a detail layer for marking items prepared and closing the
 * table. Closing can also insert kitchen requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Gdk;
using Cairo;
using DalnoTo;
using RalnoRa.Entities;
using UIUtils = DiscoCardVerification.UIUtils;

namespace SytaRix
{
    /// <summary>
    /// Undecorated top-level window whose widgets all share tablesDictionary, tables and
    /// currentTableNumber, which are updated from the GTK main loop and read by the timer and save
    /// thread.
    /// </summary>
    public class MainWindow : Gtk.Window
    {
        /// <summary>
        /// Board width in scaled units; RefreshBoardsOverview switches it between scaleBase(195)
        /// when the vertical scrollbar shows and scaleBase(205) when it does not.
        /// </summary>
        private int baseBoxWidth = Constants.scaleBase(205);

        private int baseBoxHeight = Constants.scaleHeight(178);

        /// <summary>
        /// Equals the default 4 x 3 grid, so the first grid needs no extra boxes.
        /// </summary>
        private int INITIAL_TABLES_ALLOCATION = 12;

        /// <summary>
        /// Set while a timer tick is in progress so an overlapping tick returns at once; volatile
        /// because it is written on the timer thread and on the GTK thread.
        /// </summary>
        private volatile bool timerControl = false;

        public MainWindow(MainController controller, int width, int height) :
            base(Gtk.WindowType.Toplevel)
        {
            // With a null controller nothing is built or shown; every later step dereferences
            // controller.
            if (controller == null)
                return;

            // Build must run first: it creates the containers that GuiInitialization sizes and
            // fills.
            Build();

            // Goes fullscreen only on an exact match, e.g. 1920x1080 requested on a 1920x1080
            // default screen; any other size keeps the window undecorated at the requested size.
            if (Gdk.Screen.Default.Width == width && Gdk.Screen.Default.Height == height)
                this.Fullscreen();

            this.controller = controller;
            this.windowWidth = width;
            this.windowHeigth = height;
            this.WidthRequest = windowWidth;
            this.HeightRequest = windowHeigth;

            // Order matters: colours must exist before GuiInitialization uses them, and
            // BehaviorInitialization hooks fxdItemsInner and boardCurrentItemsDGL, which
            // GuiInitialization creates.
            DataInitialization();
            GuiInitialization();
            BehaviorInitialization();
            
            if(controller.Configuration.NotifyXD)
            {
                // Created only when NotifyXD is set, the same condition under which CloseTable
                // inserts requests; OnDeleteEvent drops the table unless SaveState is on.
                controller.Database.KitchenRequestsModel.CreateKitchenRequestsTable();
            }
            
            
            Show();
        }

        /// <summary>
        /// Nests hbox1 &gt; evxBackground &gt; vbox1 &gt; hbox2, whose left column stacks fxdTables
        /// over fxdTableInformation and whose right column stacks fxdItems over fxdLogo. The two
        /// left Fixed containers are toggled so that one shows at a time.
        /// </summary>
        protected virtual void Build()
        {
            Stetic.Gui.Initialize(this);
            this.Name = "MainWindow";
            this.Title = Mono.Unix.Catalog.GetString("RENRELOR Tables Overview");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.Decorated = false;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;

            this.evxBackground = new Gtk.EventBox();
            this.evxBackground.WidthRequest = 1024;
            this.evxBackground.HeightRequest = 768;
            this.evxBackground.Name = "evxBackground";

            this.vbox1 = new Gtk.VBox();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            this.vbox1.BorderWidth = 20;

            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";
            this.hbox2.Spacing = 6;

            this.vbxLeft = new Gtk.VBox();
            this.vbxLeft.Name = "vbxLeft";
            this.vbxLeft.Spacing = 6;

            this.fxdTables = new Gtk.Fixed();
            this.fxdTables.Name = "fxdTables";
            // HasWindow false makes the Fixed draw on its parent's window, so the evxBackground
            // colour shows through.
            this.fxdTables.HasWindow = false;
            this.vbxLeft.Add(this.fxdTables);
            // Expand and Fill false keep each child at its requested size instead of sharing spare
            // space.
            Gtk.Box.BoxChild w1 = (Gtk.Box.BoxChild)this.vbxLeft[this.fxdTables];
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;

            this.fxdTableInformation = new Gtk.Fixed();
            this.fxdTableInformation.Name = "fxdTableInformation";
            this.fxdTableInformation.HasWindow = false;
            this.vbxLeft.Add(this.fxdTableInformation);
            Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild)this.vbxLeft[this.fxdTableInformation];
            w2.Position = 1;
            w2.Expand = false;
            w2.Fill = false;

            this.hbox2.Add(this.vbxLeft);
            Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild)this.hbox2[this.vbxLeft];
            w3.Position = 0;

            this.vbox2 = new Gtk.VBox();
            this.vbox2.Name = "vbox2";
            this.vbox2.Spacing = 6;

            this.fxdItems = new Gtk.Fixed();
            this.fxdItems.Name = "fxdItems";
            this.fxdItems.HasWindow = false;
            this.vbox2.Add(this.fxdItems);
            Gtk.Box.BoxChild w4 = (Gtk.Box.BoxChild)this.vbox2[this.fxdItems];
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;

            this.fxdLogo = new Gtk.Fixed();
            this.fxdLogo.Name = "fxdLogo";
            this.fxdLogo.HasWindow = false;
            this.vbox2.Add(this.fxdLogo);
            Gtk.Box.BoxChild w5 = (Gtk.Box.BoxChild)this.vbox2[this.fxdLogo];
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;

            this.hbox2.Add(this.vbox2);
            Gtk.Box.BoxChild w6 = (Gtk.Box.BoxChild)this.hbox2[this.vbox2];
            w6.Position = 1;

            this.vbox1.Add(this.hbox2);
            Gtk.Box.BoxChild w7 = (Gtk.Box.BoxChild)this.vbox1[this.hbox2];
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;

            this.evxBackground.Add(this.vbox1);
            this.hbox1.Add(this.evxBackground);
            Gtk.Box.BoxChild w8 = (Gtk.Box.BoxChild)this.hbox1[this.evxBackground];
            w8.Position = 0;

            this.Add(this.hbox1);
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 1024;
            this.DefaultHeight = 768;
            // Resolves to the class's own Show, so the detail layer is hidden as soon as the tree
            // is shown.
            this.Show();
            // Closing the window runs OnDeleteEvent, which ends the GTK main loop.
            this.DeleteEvent += new Gtk.DeleteEventHandler(this.OnDeleteEvent);
        }
        
        
        /// <summary>
        /// Loads the i-th dictionary key into tables[i], appending boxes when the map has more
        /// entries than boxes. For example, with 14 entries and 12 boxes, 2 boxes are appended and
        /// boxes 0..13 loaded; if a later map holds 10 entries, boxes 10..13 are cleared.
        /// </summary>
        private void RebuildTableBoxes(Dictionary<int, DocumentsBodysModelSQL.TableInformation> dictionary)
        {
            // Key snapshot so position i pairs with a key in the order the dictionary enumerates.
            int[] keys = dictionary.Keys.ToArray();

            // tables is null only before GuiInitialization; the map is then ignored.
            if (tables != null)
            {
                if (dictionary.Count > tables.Count)
                {
                    int extraLines = dictionary.Count - tables.Count;
                    for (int i = 0; i < extraLines; i++)
                    {
                        tables.Add(new GUIUtils.BoardBox(0, new List<DocumentBodyBE>(), baseBoxWidth, baseBoxHeight));
                    }
                }

                for (int i = 0; i < dictionary.Count; i++)
                {
                    int n = keys[i];
                    GUIUtils.BoardBox actBoard = tables[i];

                    if (!dictionary[n].IsFinished)
                    {
                        actBoard.LoadBoard(n, BuildBoardContent(n,true));
                        // Removing before adding keeps exactly one handler per box across repeated
                        // refreshes.
                        actBoard.Selected -= HandleSelected;
                        actBoard.Selected += HandleSelected;
                    }
                    else
                    {
                        // A finished table keeps its slot but gets number 0, which the timer skips
                        // and which makes an empty board.
                        actBoard.LoadBoard(0, new List<DocumentBodyBE>());
                    }

                }

                // Always true after the growth step above; it blanks trailing boxes left from a
                // larger earlier map.
                if (dictionary.Count <= tables.Count)
                {
                    for (int i = dictionary.Count; i < tables.Count; i++)
                    {
                        tables[i].LoadBoard(0, new List<DocumentBodyBE>());
                    }
                }


            }
        }

        /// <summary>
        /// Shows the clicked board's not-yet-prepared items in the side list and sets the count
        /// label. It then unselects the previously selected box unless it is the same one, and
        /// remembers this box for CloseTable and HandleSeeDetailedRequests.
        /// </summary>
        private void HandleSelected(GUIUtils.BoardBox box, int number)
        {
            LoadSelectedTable(number, true);
            // Counts rows with a nonzero Id in the clicked box's own grid, not in
            // boardCurrentItemsDGL.
            lblTotalRequests.Text = box.BoardItemsDGL.DocumentList.Where(o => o.Id != 0).Count().ToString()
                + Functions.Lang.Translate(20138);
            if (previousSelectedTableBox != null && !previousSelectedTableBox.Equals(box))
            {
                previousSelectedTableBox.UnSelect();
            }
            previousSelectedTableBox = box;
        }

        /// <summary>
        /// Tears the board grid down and rebuilds it from a freshly loaded map. It runs on the
        /// NewTableContent event, from the timer when NeedsGuiRefresh is set, and from CloseTable.
        /// Board boxes are reused across rebuilds; only the Table holding them is replaced.
        /// </summary>
        private void RefreshBoardsOverview()
        {

            boardsOverviewTopLayerEventBox.HideAll();




            if (tables != null)
            {
                for (int i = 0; i < tables.Count; i++)
                {
                    // Each board view must leave the old Table first: a GTK widget has one parent,
                    // and destroying the old Table would otherwise destroy the views with it.
                    tblTablesOverview.Remove(tables[i].BoardView);
                }
            }

            boardsOverviewTopLayerEventBox.Remove(tblTablesOverview);

            tblTablesOverview.Destroy();
            tblTablesOverview = null;


            if (threadsRefreshList != null)
            {
                // If stopping or clearing the threads throws, the list is replaced with a new
                // empty one so later refreshes and Destroy still find a list.
                try
                {
                    lock (threadsRefreshList)
                    {
                        foreach (var t in threadsRefreshList)
                        {
                            if (t.IsAlive)
                            {
                                t.Abort();
                            }
                        }
                        threadsRefreshList.Clear();
                    }
                }
                catch (Exception)
                {

                    threadsRefreshList = new List<System.Threading.Thread>();
                }
            }

            // Replaces the shared map; the timer, the save thread and the selection handlers all
            // read this field afterwards.
            tablesDictionary = controller.Database.DocumentsBodysModel.GetTablesMap(true);

            RebuildTableBoxes(tablesDictionary);

            // Default grid is 4 rows by 3 columns, i.e. 12 cells.
            uint linesToCreate = 4;
            uint columnsToCreate = 3;

            // The grid is sized from the full dictionary, as RebuildTableBoxes fills boards
            // from it by position.
            int boardsCount = tablesDictionary.Count;

            // Above 12 boards, rows are the count divided by 3, rounded up. Examples: 14 gives
            // 4.67, so 5 rows and 15 cells; 15 gives exactly 5 rows.
            if (boardsCount > 12)
            {
                double division = (double)boardsCount / 3;
                double restDuvision = division - (boardsCount / 3);
                if (restDuvision > 0)
                {
                    linesToCreate = (uint)(boardsCount / 3 + 1);
                }
                else
                {
                    linesToCreate = (uint)(boardsCount / 3);
                }

            }



            Table table = new Table(linesToCreate, columnsToCreate, false);
            table.ColumnSpacing = 0;
            table.RowSpacing = 5;
            uint x1, x2, y1, y2;
            x1 = y1 = 0;
            x2 = y2 = 1;

            int tableBoards = boardsCount;
            // Shows the scrollbar only when there are more boards than the default 12 cells.
            // Otherwise the scroll position is reset to the top and the bar hidden.
            if (tableBoards > 12 && scrTablesOverview.VScrollbar != null)
            {
                scrTablesOverview.VScrollbar.Visible = true;
                scrTablesOverview.VscrollbarPolicy = PolicyType.Always;
            }
            else if (scrTablesOverview.VScrollbar != null)
            {
                scrTablesOverview.Vadjustment.Value = 0;
                scrTablesOverview.VScrollbar.Hide();
                scrTablesOverview.VscrollbarPolicy = PolicyType.Never;
            }
            bool changeSize = false;
            // Narrower boards while the scrollbar is visible, so three columns and the scrollbar
            // fit in the same width.
            if (scrTablesOverview.VScrollbar != null && scrTablesOverview.VScrollbar.Visible)
            {
                baseBoxWidth = Constants.scaleBase(195);
                changeSize = true;
            }
            else
            {
                baseBoxWidth = Constants.scaleBase(205);
            }
            // Every cell gets a box. When i reaches tables.Count a new empty box is appended, so
            // tables[i] is that new box; afterwards tables.Count is at least rows times 3.
            for (int i = 0; i < (linesToCreate * columnsToCreate); i++)
            {
                GUIUtils.BoardBox boardBox;
                if (i < tables.Count)
                {
                    boardBox = tables[i];

                    if (changeSize)
                    {
                        boardBox.Resize(baseBoxWidth, baseBoxHeight);
                    }
                    else
                    {
                        boardBox.Resize(baseBoxWidth, baseBoxHeight);
                    }
                }
                else
                {
                    tables.Add(new
                        GUIUtils.BoardBox(0, new List<DocumentBodyBE>(), baseBoxWidth, baseBoxHeight));

                    boardBox = tables[i];
                    boardBox.LoadBoard(0, new List<DocumentBodyBE>());
                }

                if (boardBox != null)
                {
                    table.Attach(boardBox.BoardView, x1, x2, y1, y2);
                    // Advances one column up to the third, then wraps to column 0 of the next row;
                    // e.g. i=2 sits at x 2..3, after which the next box goes to (0, 1).
                    if (x2 < 3)
                    {
                        x1++;
                        x2++;
                    }
                    else
                    {
                        x1 = 0;
                        x2 = 1;
                        y1 = y1 + 1;
                        y2 = y2 + 1;
                    }
                }
            }


            // Kept in the field so the next refresh can detach and destroy this Table.
            tblTablesOverview = table;


            tblTablesOverview.ShowAll();
            boardsOverviewTopLayerEventBox.Add(table);

            boardsOverviewTopLayerEventBox.ShowAll();
        }

        /// <summary>
        /// Sets currentTableNumber to the number if it is a map key, else to -1, then fills the
        /// side list. Passing 0 clears the list.
        /// </summary>
        private void LoadSelectedTable(int number, bool showNotPreparedOnly = false)
        {
            if (tablesDictionary.ContainsKey(number))
            {
                currentTableNumber = number;
            }
            else
            {
                currentTableNumber = -1;
            }
            boardCurrentItemsDGL.ModifyList(BuildBoardContent(number, showNotPreparedOnly));
        }

        /// <summary>
        /// Returns the Clone of each map item for the table, optionally keeping only those with
        /// IsPrepared false; number 0 returns an empty list. A nonzero number must be a key of
        /// tablesDictionary, or the indexer throws KeyNotFoundException.
        /// </summary>
        private List<DocumentBodyBE> BuildBoardContent(int number, bool showNotPreparedOnly = false)
        {
            System.Diagnostics.Stopwatch s = new System.Diagnostics.Stopwatch();
            s.Start();
            List<DocumentBodyBE> newList;
            if (number != 0)
            {

                if (showNotPreparedOnly)
                {
                    newList = tablesDictionary[number].Items.Select(item => item.Clone()).Where
                            (o => !o.IsPrepared).ToList();
                }
                else
                {
                    newList = tablesDictionary[number].Items.Select(item => item.Clone()).ToList();
                }

            }
            else
            {
                newList = new List<DocumentBodyBE>();
            }

            // Writes the elapsed build time and table number to the console.
            Console.WriteLine("TIME TO LOAD {1} TABLE:{0}", s.Elapsed, number);
            return newList;

        }

        /// <summary>
        /// Splits the window into a left section of 65% of the width less a scaled 20 margin, and a
        /// right section of 35%. Example with width 1280: 1280 - 448 = 832 before the margin, and
        /// 1280 - 832 = 448 on the right. Both zones are the window height less scaled 40 and
        /// scaled 50 tall.
        /// </summary>
        private void GuiInitialization()
        {

            // Registers a GTK rc style with a 30-pixel slider; it applies to any widget whose path
            // contains the name ScroolBarLarge, which is why scrTablesOverview and
            // boardCurrentItemsDGL are given that Name.
            Rc.ParseString(@"style 'ScroolBarLarge' = 'default' {
				 GtkScrollbar   ::trough_border     = 0
				 GtkScrollbar   ::min_slider_length = 24 
				 GtkScrollbar   ::slider_width  = 30
				 GtkScrollbar   ::stepper_size = 1
			}
			widget  '*ScroolBarLarge*' style 'ScroolBarLarge');");

            evxBackground.ModifyBg(StateType.Normal, background);
            InsertImages();

            int marginLeft = 20;
            int leftSectionWidth = (int)(windowWidth - windowWidth * 0.35) - Constants.scaleBase(marginLeft);
            int RightSectionWidth = (int)(windowWidth - windowWidth * 0.65);
            int boardZoneWidth = leftSectionWidth - Constants.scaleBase(10);

            int menuZoneHeigth = windowHeigth - Constants.scaleHeight(40) - Constants.scaleHeight(TABLE_SET_REQUESTED_BASE_COUNT);


            vbxLeft.WidthRequest = leftSectionWidth;

            fxdTables.HeightRequest = menuZoneHeigth;
            fxdTables.WidthRequest = leftSectionWidth;


            fxdTableInformation.WidthRequest = leftSectionWidth;
            fxdTableInformation.HeightRequest = menuZoneHeigth;

            // Nesting is ScrolledWindow > Viewport > boardsOverviewTopLayerEventBox > Table;
            // RefreshBoardsOverview swaps only the innermost Table.
            scrTablesOverview = new ScrolledWindow();
            scrTablesOverview.HscrollbarPolicy = PolicyType.Never;
            scrTablesOverview.VscrollbarPolicy = PolicyType.Automatic;

            scrTablesOverview.WidthRequest = leftSectionWidth - Constants.scaleBase(10);
            scrTablesOverview.HeightRequest = menuZoneHeigth + Constants.scaleHeight(TABLE_SET_REQUESTED_BASE_COUNT);

            scrTablesOverview.VScrollbar.Visible = false;

            scrTablesOverview.Name = "ScroolBarLarge";

            scrTablesOverview.BorderWidth = 0;

            scrTablesOverviewViewPort = new Viewport();
            scrTablesOverviewViewPort.WidthRequest = leftSectionWidth;
            scrTablesOverviewViewPort.HeightRequest = menuZoneHeigth;
            scrTablesOverviewViewPort.ShadowType = ShadowType.None;
            // Removing before adding keeps one handler even if this setup ran twice.
            scrTablesOverview.Vadjustment.ValueChanged -= OnScrTablesOverviewVadjustmentValueChanged;
            scrTablesOverview.Vadjustment.ValueChanged += new EventHandler(OnScrTablesOverviewVadjustmentValueChanged);


            boardsOverviewTopLayerEventBox = new EventBox();
            boardsOverviewTopLayerEventBox.ModifyBg(StateType.Normal, background);
            // Placeholder Table so the first RefreshBoardsOverview has a Table to remove and
            // destroy.
            tblTablesOverview = new Table(1, 1, false);


            scrTablesOverviewViewPort.Add(boardsOverviewTopLayerEventBox);

            scrTablesOverview.ScrollEvent -= OnScrTableOverviewScrollEvent;
            scrTablesOverview.ScrollEvent += new ScrollEventHandler(OnScrTableOverviewScrollEvent);
            scrTablesOverview.Add(scrTablesOverviewViewPort);
            fxdTables.Put(scrTablesOverview, 0, 0);

            fxdItemsInner = new Fixed();
            fxdItemsInner.HeightRequest = menuZoneHeigth;
            fxdItemsInner.WidthRequest = RightSectionWidth;

            fxdItems.WidthRequest = RightSectionWidth;
            fxdItems.HeightRequest = menuZoneHeigth;

            List<DocumentBodyBE> letDocumentList = new List<DocumentBodyBE>();
            // Each column spec is comma-separated: header text, bound property, alignment and
            // width.
            boardCurrentItemsDGL = new DataGridList<DocumentBodyBE>(letDocumentList,
                    new string[] { 
						"Quantidade,QuantityString,right," + Constants.scaleBase(87),
						"Descrição do pedido,ItemDescription,left," + Constants.scaleBase(200).ToString()});

            boardCurrentItemsDGL.Name = "ScroolBarLarge";

            boardCurrentItemsDGL.SetSelectedRowColor(new Gdk.Color(255, 255, 255), boxes);
            boardCurrentItemsDGL.SetBackgroundColor(new Gdk.Color(255, 255, 255));
            boardCurrentItemsDGL.SetTextFont("Bold 13");
            boardCurrentItemsDGL.SetTextMargin(46);
            boardCurrentItemsDGL.Sensitive = true;

            Label lblCloseTable = new Label(Functions.Lang.Translate(14470));
            lblCloseTable.ModifyFg(StateType.Normal, boxes);
            boardCurrentItemsDGL.HeadersVisible = false;
            boardCurrentItemsDGL.Sw.VscrollbarPolicy = PolicyType.Automatic;
            boardCurrentItemsDGL.Sw.HscrollbarPolicy = PolicyType.Never;
            boardCurrentItemsDGL.SetTextWrapMeasures(Constants.scaleBase(200), Pango.WrapMode.Word);

            boardCurrentItemsDGL.WidthRequest = RightSectionWidth - Constants.scaleBase(30);
            boardCurrentItemsDGL.HeightRequest = menuZoneHeigth - Constants.scaleHeight(70);

            // The translated close label is placed only in demo mode.
            if (RalnoRa.Utils.SolroMex.IsDemo)
            {
                fxdItems.Put(lblCloseTable, 7, menuZoneHeigth + Constants.scaleHeight(TABLE_SET_REQUESTED_BASE_COUNT));
            }

            // Blank boxes (number 0) ready for the first refresh; they are not attached anywhere
            // until RefreshBoardsOverview builds the grid.
            tables = new List<GUIUtils.BoardBox>();
            for (int i = 0; i < INITIAL_TABLES_ALLOCATION; i++)
            {
                tables.Add(new GUIUtils.BoardBox(0, new List<DocumentBodyBE>(), baseBoxWidth, baseBoxHeight));
            }



            Label lblTableMap = new Label(Functions.Lang.Translate(20123));
            SkinUtilsUI.Font.SetLabelFont(lblTableMap, true, SkinUtilsUI.Font.FontSize.H1, boxes);
            lblTableMap.WidthRequest = RightSectionWidth;
            lblTableMap.Xalign = 0.5f;
            lblTableMap.Yalign = 0;
            fxdItems.Put(lblTableMap, -2, -8);

            fxdItems.Put(fxdItemsInner, 0, Constants.scaleHeight(30));

            Gtk.Fixed fixedTable = GUIUtils.CreateRoundedBox(boardCurrentItemsDGL.WidthRequest, 40, new Gdk.Color(255, 255, 255), 0, false);

            Gtk.Fixed header = new Fixed();

            header.WidthRequest = boardCurrentItemsDGL.WidthRequest; ;
            header.HeightRequest = Constants.scaleHeight(40);


            Label lblProductHeader = new Label(Functions.Lang.Translate(4289));

            lblProductHeader.Xalign = 0;

            lblProductHeader.WidthRequest = Constants.scaleBase(94);


            SkinUtilsUI.Font.SetLabelFont(lblProductHeader, true, SkinUtilsUI.Font.FontSize.Paragraph2, boxes);
            Label lblTimeHeader = new Label(Functions.Lang.Translate(20118));
            SkinUtilsUI.Font.SetLabelFont(lblTimeHeader, true, SkinUtilsUI.Font.FontSize.Paragraph2, boxes);

            header.Put(fixedTable, 0, 0);
            header.Put(lblProductHeader, Constants.scaleBase(25), 7);

            header.Put(lblTimeHeader, Constants.scaleBase(97), 7);
            fxdItems.Put(header, Constants.scaleBase(10), Constants.scaleHeight(35));

            HSeparator separator = new HSeparator();
            separator.ModifyBg(StateType.Normal, boxes);
            separator.ModifyBg(StateType.Insensitive, boxes);
            separator.ModifyBg(StateType.Prelight, boxes);
            separator.ModifyBg(StateType.Selected, boxes);
            separator.WidthRequest = Constants.scaleBase(320);
            fxdItems.Put(separator, Constants.scaleBase(15), Constants.scaleHeight(62));

            // A transparent event box laid over the item list at the same position, added after it
            // so it sits on top. Its clicks go to HandleSeeDetailedRequests, switching between
            // overview and detail layer.
            EventBox boardCurrentItemsDGLEvx = new EventBox();
            boardCurrentItemsDGLEvx.WidthRequest = boardCurrentItemsDGL.WidthRequest - Constants.scaleBase(40);
            boardCurrentItemsDGLEvx.HeightRequest = boardCurrentItemsDGL.HeightRequest;
            boardCurrentItemsDGLEvx.VisibleWindow = false;
            boardCurrentItemsDGLEvx.ButtonPressEvent -= HandleButtonPressEvent1;
            boardCurrentItemsDGLEvx.ButtonPressEvent += new ButtonPressEventHandler(HandleButtonPressEvent1);
            fxdItems.Put(boardCurrentItemsDGL, Constants.scaleBase(10), Constants.scaleHeight(65));
            fxdItems.Put(boardCurrentItemsDGLEvx, Constants.scaleBase(10), Constants.scaleHeight(65));


            CreateTableInformationLayer(leftSectionWidth, menuZoneHeigth);
        }

        /// <summary>
        /// Hiding and showing the boards container after a scroll forces it to redraw at the new
        /// position.
        /// </summary>
        void OnScrTablesOverviewVadjustmentValueChanged(object sender, EventArgs e)
        {
            boardsOverviewTopLayerEventBox.Hide();
            boardsOverviewTopLayerEventBox.Show();
        }

        void OnScrTableOverviewScrollEvent(object o, ScrollEventArgs args)
        {

            boardsOverviewTopLayerEventBox.HideAll();
            boardsOverviewTopLayerEventBox.ShowAll();
        }

        protected void HandleButtonPressEvent1(object o, ButtonPressEventArgs args)
        {
            HandleSeeDetailedRequests(null, null);
        }

        /// <summary>
        /// Writes a detail row's prepared flag straight into the current table's map item at that
        /// line index; the side list is not updated here.
        /// </summary>
        void TableBoxDetailed_Selected(int lineNumber, bool isPrepared)
        {
            if (tablesDictionary.ContainsKey(currentTableNumber))
            {
                // Skips only indexes greater than Count.
                if (!(lineNumber > tablesDictionary[currentTableNumber].Items.Count))
                {
                    tablesDictionary[currentTableNumber].Items[lineNumber].IsPrepared = isPrepared;
                }
            }
        }

        /// <summary>
        /// Builds the detail layer over the same area as the boards: a rounded backdrop, a list of
        /// TABLE_SET_REQUESTED_BASE_COUNT preallocated detail rows keyed 0..49, a clock label and a
        /// close button. Rows are reused for every table, so at most 50 items get a row.
        /// </summary>
        private void CreateTableInformationLayer(int width, int height)
        {
            Fixed fixedTable = GUIUtils.CreateRoundedBox(width + Constants.scaleBase(20), height + Constants.scaleHeight(18), boxes, 0, false);

            scrFxdCloseRequests = new ScrolledWindow();
            Viewport viewport = new Viewport();

            // No scrollbars of its own; its vertical position follows the side list through the
            // handler set in BehaviorInitialization.
            scrFxdCloseRequests.SetPolicy(PolicyType.Never, PolicyType.Never);

            viewport.ModifyBg(StateType.Normal, boxes);
            viewport.ShadowType = ShadowType.None;
            
            fxdTableInformation.Put(fixedTable, 0, Constants.scaleHeight(30));
            
            
            vbxMarkedAsRequested = new VBox(false, 7);
            vbxMarkedAsRequested.WidthRequest = width;
           
            scrFxdCloseRequests.WidthRequest = width;
            scrFxdCloseRequests.HeightRequest = height - Constants.scaleHeight(75);

            viewport.WidthRequest = width;
            viewport.HeightRequest = height - Constants.scaleHeight(70);
            viewport.Add(vbxMarkedAsRequested);
            scrFxdCloseRequests.Add(viewport);
            fxdTableInformation.Put(scrFxdCloseRequests, Constants.scaleBase(3), Constants.scaleHeight(71));
            
            
            
            
            RequestsDictionary = new Dictionary<int, GUIUtils.TableBoxDetailed>();
            for (int i = 0; i < TABLE_SET_REQUESTED_BASE_COUNT; i++)
            {

                // Each row carries its index i, which comes back as the line number in
                // TableBoxDetailed_Selected.
                GUIUtils.TableBoxDetailed tableBox = new GUIUtils.TableBoxDetailed(background, i, width);



                tableBox.Selected -= TableBoxDetailed_Selected;
                tableBox.Selected += TableBoxDetailed_Selected;
                RequestsDictionary.Add(i, tableBox);
                vbxMarkedAsRequested.PackStart(tableBox.EvtMarkedAsRequested, false, false, 0);

            }

            lblTableClock = new Label();
            // The timer rewrites this label each tick for every running board in turn, so it ends
            // up showing the last board processed.
            lblTableClock = new Label(DateTime.Now.ToString("hh:mm:ss"));


            SkinUtilsUI.Font.SetLabelFont(lblTableClock, true, SkinUtilsUI.Font.FontSize.Paragraph1, background);

            EventBox evx = new EventBox();

            evx.ModifyBg(StateType.Normal, boxes);
            evx.Add(lblTableClock);

            fxdTableInformation.Put(evx, Constants.scaleBase(10), Constants.scaleHeight(688));

            lblTableNumber = new Label();


            // Placeholder text; LoadTableInformationLayer puts in the real table number.
            lblTableNumber = new Label("10");

            SkinUtilsUI.Font.SetLabelFont(lblTableNumber, true, SkinUtilsUI.Font.FontSize.H1, background);


            btnCloseTable = new Button(Functions.Lang.Translate(20124));
            btnCloseTable.ModifyStyle(null);
            btnCloseTable.ModifyBg(StateType.Normal, background);
            btnCloseTable.ModifyBase(StateType.Normal, background);
            btnCloseTable.ModifyBg(StateType.Normal, background);
            // Relies on fxdTableInformation.WidthRequest having been set by GuiInitialization
            // before this method runs.
            btnCloseTable.WidthRequest = fxdTableInformation.WidthRequest - 200;
            btnCloseTable.HeightRequest = 40;
            btnCloseTable.Clicked -= CloseTable;
            btnCloseTable.Clicked += new EventHandler(CloseTable);


            fxdTableInformation.Put(btnCloseTable, Constants.scaleBase(80), Constants.scaleHeight(700));
        }

        /// <summary>
        /// Inserts one kitchen request per item of the current table, stamped with the current time
        /// and an empty observation. A failed insert does not stop the loop; one dialog is shown if
        /// any insert failed. currentTableNumber must be a map key, which CloseTable checks.
        /// </summary>
        private void SendMessageWithPreparedRequests()
        {
            KitchenRequestBE newRequest;
            bool success = true;
            foreach (var item in tablesDictionary[currentTableNumber].Items)
            {
                    newRequest = new KitchenRequestBE();
                    newRequest.Date = DateTime.Now;
                    newRequest.EmployeeId = item.CreationUserId;
                    newRequest.ItemKeyId = item.ItemKeyId;
                    newRequest.ItemDescription = item.ItemDescription;
                    newRequest.Quantity = item.Quantity;
                    newRequest.TerminalId = item.Terminal;
                    newRequest.XconfigSaleZoneAreaObjectId = item.SaleZoneAreaObjectId;
                    newRequest.Observation = "";
                    if (!controller.Database.KitchenRequestsModel.InsertKitchenRequest(newRequest))
                    {
                        success = false;
                    }
            }
            if(!success)
            {
                UIUtils.ShowMessageDialog(this, Functions.Lang.Translate(20125));
            }
        }

        #region EVENTHANDLERS
        /// <summary>
        /// For a table in the map, marks it finished and all its items prepared, and sends kitchen
        /// requests when NotifyXD is set. It then switches layers, rebuilds the grid so the
        /// finished table's box goes blank, and clears the side list, count label and current
        /// table. HandleSeeDetailedRequests runs while currentTableNumber is still set, so from the
        /// detail layer it returns to the overview.
        /// </summary>
        private void CloseTable(object sender, EventArgs e)
        {
            if (tablesDictionary.ContainsKey(currentTableNumber))
            {
                // Expects the box selected through HandleSelected, the usual way
                // currentTableNumber gets a map key.
                previousSelectedTableBox.UnSelect();
                tablesDictionary[currentTableNumber].IsFinished = true;
                for (int i = 0; i < tablesDictionary[currentTableNumber].Items.Count; i++)
                {
                    tablesDictionary[currentTableNumber].Items[i].IsPrepared = true;
                }
                if(controller.Configuration.NotifyXD)
                {
                    SendMessageWithPreparedRequests();
                }
            }
            HandleSeeDetailedRequests(null, null);
            RefreshBoardsOverview();
            boardCurrentItemsDGL.ModifyList(new List<DocumentBodyBE>());
            lblTotalRequests.Text = "";
            currentTableNumber = -1;
        }

        /// <summary>
        /// For the current table, gives rows below the item count their prepared state and hides
        /// the rest. Each used row adds 51 to the list height, e.g. 3 items give 153 with rows
        /// 3..49 hidden. It reads boardCurrentItemsDGL.DocumentList by index, so that list must
        /// hold every item; HandleSeeDetailedRequests loads it without the not-prepared filter just
        /// before.
        /// </summary>
        private void LoadTableInformationLayer()
        {
            
            if (tablesDictionary.ContainsKey(currentTableNumber))
            {
                int numberOfRequests = tablesDictionary[currentTableNumber].Items.Count;

                vbxMarkedAsRequested.HeightRequest = 0;
                for (int i = 0; i < TABLE_SET_REQUESTED_BASE_COUNT; i++)
                {
                    if (i >= numberOfRequests)
                    {
                        RequestsDictionary[i].EvtMarkedAsRequested.Hide();
                    }
                    else
                    {
                        vbxMarkedAsRequested.HeightRequest += 51;
                        RequestsDictionary[i].SetSelected(boardCurrentItemsDGL.DocumentList[i].IsPrepared);                    }
                }
                lblTableNumber.Text = currentTableNumber.ToString();
            }
        }

        /// <summary>
        /// Fills the bottom-right strip: the logo opens the configuration window, a rounded panel
        /// holds lblTotalRequests, and the kitchen icon switches layers. lblTotalRequests is
        /// created here, before any selection can write to it.
        /// </summary>
        private void InsertImages()
        {
            EventBox imagesView = new EventBox();
            imagesView.ModifyBg(StateType.Normal, background);
            imagesView.WidthRequest = 50;
            imagesView.HeightRequest = 33;

            Gtk.Image xdLogo = new Gtk.Image();
            // Loaded from an embedded resource by manifest name.
            Gdk.Pixbuf logo = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.logo.png");

            xdLogo.WidthRequest = 50;
            xdLogo.HeightRequest = 33;
            xdLogo.Pixbuf = logo;

            imagesView.Add(xdLogo);

            imagesView.ButtonPressEvent -= HandleButtonPressEvent;
            imagesView.ButtonPressEvent += new ButtonPressEventHandler(HandleButtonPressEvent);

            fxdLogo.Put(imagesView, Constants.scaleBase(285), 3);
            fxdLogo.Put(GUIUtils.CreateRoundedBox(Constants.scaleBase(270), 62, boxes, 20, false), 5, 0);


            lblTotalRequests = new Label("");
            SkinUtilsUI.Font.SetLabelFont(lblTotalRequests, true, SkinUtilsUI.Font.FontSize.Paragraph1, new Gdk.Color(255, 255, 255));
            fxdLogo.Put(lblTotalRequests, Constants.scaleBase(59), 8);

            EventBox kitchenEventBox = new EventBox();
            kitchenEventBox.WidthRequest = 30;
            kitchenEventBox.HeightRequest = 30;


            Gtk.Image kitchenImage = new Gtk.Image();
            kitchenImage.WidthRequest = 30;
            kitchenImage.HeightRequest = 30;

            logo = Gdk.Pixbuf.LoadFromResource("SytaRix.resources.kitchen.png");
            // Scaled to 30x30 with bilinear filtering to match its event box.
            Gdk.Pixbuf scaled = logo.ScaleSimple(30, 30, Gdk.InterpType.Bilinear);
            kitchenImage.Pixbuf = scaled;

            kitchenEventBox.VisibleWindow = false;
            kitchenEventBox.Add(kitchenImage);

            fxdLogo.Put(kitchenEventBox, Constants.scaleBase(15), 0);
            kitchenEventBox.ButtonPressEvent += new ButtonPressEventHandler(HandleSeeDetailedRequests);

        }

        /// <summary>
        /// Switches between the boards overview and the detail layer for the selected table. If the
        /// overview is hidden, it returns to it with the not-prepared list and refreshes the
        /// selected box's grid. Otherwise it loads the full list, fills the detail rows and shows
        /// that layer. With no valid table it always shows the overview with an empty list.
        /// </summary>
        protected void HandleSeeDetailedRequests(object o, ButtonPressEventArgs args)
        {

            if (currentTableNumber > 0 && tablesDictionary.ContainsKey(currentTableNumber))
            {
                if (fxdTables.Visible == false)
                {
                    fxdTableInformation.Hide();
                    LoadSelectedTable(currentTableNumber, true);
                    // Rebuilds the selected box's grid so items marked prepared in the detail
                    // layer drop out of it.
                    previousSelectedTableBox.FillDataGridList(BuildBoardContent(currentTableNumber, true));
                    fxdTables.Show();
                    boardsOverviewTopLayerEventBox.ShowAll();
                }
                else
                {
                    LoadSelectedTable(currentTableNumber);
                    LoadTableInformationLayer();
                    fxdTableInformation.Show();
                    fxdTables.Hide();
                }
            }
            else
            {
                fxdTableInformation.Hide();
                LoadSelectedTable(0, true);

                fxdTables.Show();
                boardsOverviewTopLayerEventBox.ShowAll();

            }

        }

        protected void HandleButtonPressEvent(object o, ButtonPressEventArgs args)
        {
            // Opens a new configuration window on every click.
            var configChange = new ConfigurationWindow(this, controller);
            configChange.ShowAll();
        }

        /// <summary>
        /// Wires behaviour that needs the built widgets: the expose painter, the controller's
        /// refresh event, scroll syncing, the one-second timer and, with SaveState, periodic saving
        /// and restoring of the map.
        /// </summary>
        private void BehaviorInitialization()
        {
            threadsRefreshList = new List<System.Threading.Thread>();
            fxdItemsInner.ExposeEvent += new ExposeEventHandler(HandleExposeEvent);

            controller.NewTableContent += RefreshBoardsOverview;


            // Keeps the detail rows scrolled in line with the side list while the detail layer is
            // visible; hiding and showing forces a redraw.
            boardCurrentItemsDGL.Sw.Vadjustment.ValueChanged += delegate(object a, EventArgs e)
            {
                if (fxdTableInformation.Visible)
                {
                    scrFxdCloseRequests.Vadjustment.Value = boardCurrentItemsDGL.Sw.Vadjustment.Value;
                    vbxMarkedAsRequested.Hide();
                    vbxMarkedAsRequested.Show();
                }
            };

            // Fires on a thread-pool thread every 1000 ms after a 1000 ms delay. The null checks
            // run there; all widget and map work is queued to the GTK main thread with
            // Application.Invoke. timerControl is cleared inside the queued delegate, so ticks
            // arriving before the GTK thread has run it are dropped.
            timer = new System.Threading.Timer((state) =>
            {
                if (timerControl)
                    return;
                
                
                timerControl = true;
                if (tablesDictionary == null || tables == null)
                {
                    timerControl = false;
                    return;
                }

                Application.Invoke(delegate
                {
                // Only boxes with a positive number that is still a map key are updated; blank
                // boxes and stale numbers are skipped.
                foreach (var box in tables)
                {
                    int number = box.BoardNumber;
                    if (number <= 0)
                        continue;
                    DocumentsBodysModelSQL.TableInformation info;

                    if (!tablesDictionary.ContainsKey(number))
                    {
                        Console.WriteLine("Not in dictionary: " + number);
                        continue;
                    }

                    info = tablesDictionary[number];
                    TableInformationGui tableGui = new TableInformationGui();
                    tableGui.TableInformation = info;
                    tableGui.TableBox = box;

                    // Adds one second per tick; with format "H:mm:ss", 0:59:59 becomes 1:00:00.
                    // Once past LimitTime the entry is flagged and its box is marked on every
                    // later tick.
                    tableGui.TableInformation.SpentTime = tableGui.TableInformation.SpentTime.AddSeconds(1);
                    if(tableGui.TableInformation.SpentTime > tableGui.TableInformation.LimitTime)
                    {
                        tableGui.TableInformation.IsTimePassed = true;
                        Application.Invoke(delegate
                        {
                            tableGui.TableBox.SetTimeLimitPassed(true);
                        });
                    }
                    
                    // The nested Invoke queues the label update behind the current delegate, so
                    // labels change after the whole loop finishes.
                    Application.Invoke(delegate
                    {
                        tableGui.TableBox.BoardRemainingTimeLabel.Text = tableGui.TableInformation.SpentTime.ToString("H:mm:ss");                        
                        lblTableClock.Text = tableGui.TableInformation.SpentTime.ToString("H:mm:ss");
                    });

                }
                timerControl = false;

                // Static flag set elsewhere; the grid is rebuilt on the GTK thread and the flag
                // cleared there.
                if(MainController.NeedsGuiRefresh)
                {
                    Console.WriteLine("NeedsGuiRefresh!");
                    Application.Invoke(delegate
                    {
                        RefreshBoardsOverview();
                        MainController.NeedsGuiRefresh = false;
                    });
                }
                // Runs pending GTK events before the delegate returns.
                while (Gtk.Application.EventsPending())
                    Gtk.Application.RunIteration();
                });

            }, null, 1000, 1000);

            // With SaveState, a background thread writes the map to Constants.TempMapUri every 10
            // seconds once tablesDictionary is set. IsBackground lets the process exit without
            // waiting for it. Any saved file is loaded into the model's Map right after the thread
            // starts, before its first 10-second sleep ends.
            if (controller.Configuration.SaveState)
            {
                saveStateThread = new System.Threading.Thread(() =>
                {
                    while (true)
                    {
                        System.Threading.Thread.Sleep(10000);
                        if (tablesDictionary != null)
                        {
                            XmlSerializable.SerializeToXML(Constants.TempMapUri, XmlSerializable.BoardMapInformation.ConvertMapToList(this.tablesDictionary));
                        }


                    }

                });

                saveStateThread.IsBackground = true;
                saveStateThread.Start();

                if (System.IO.File.Exists(Constants.TempMapUri))
                {
                    // The saved map becomes the model's Map so later GetTablesMap calls can start
                    // from the restored state.
                    List<XmlSerializable.BoardMapInformation> map =
                        XmlSerializable.DeserializeFromXML<List<XmlSerializable.BoardMapInformation>>(Constants.TempMapUri);
                    (controller.Database.DocumentsBodysModel as DocumentsBodysModelSQL).Map =
                        XmlSerializable.BoardMapInformation.ConvertListToDictionary(map);
                }
            }
        }

        /// <summary>
        /// Paints a filled rounded rectangle of radius 8 in the boxes colour behind the side list.
        /// It goes from the top edge through the top-right, bottom-right, bottom-left and top-left
        /// arcs, then Fill closes the path. Size repeats the right-section math without scaling: at
        /// 1280x800 the width is 448 - 20 = 428 and the height 800 - 40 - 50 - 30 = 680.
        /// </summary>
        private void HandleExposeEvent(object o, ExposeEventArgs args)
        {
            using (Cairo.Context context = Gdk.CairoHelper.Create(fxdItemsInner.GdkWindow))
            {
                double radius = 8;
                double x = args.Event.Area.X + 5;
                double y = args.Event.Area.Y;

                int width = (int)(windowWidth - windowWidth * 0.65) - 20;
                int heigth = windowHeigth - 40 - TABLE_SET_REQUESTED_BASE_COUNT - 30;


                context.MoveTo(x + radius, y);
                context.Arc(x + width - radius, y + radius, radius, Math.PI * 1.5f, Math.PI * 2);
                context.Arc(x + width - radius, y + heigth - radius, radius, 0, Math.PI * 0.5f);
                context.Arc(x + radius, y + heigth - radius, radius, Math.PI * 0.5f, Math.PI);
                context.Arc(x + radius, y + radius, radius, Math.PI, Math.PI * 1.5f);

                context.Color = GUIUtils.ToCairoColor(boxes);
                context.Fill();

                ((IDisposable)context.Target).Dispose();
                ((IDisposable)context).Dispose();
            }
        }
        #endregion

        #region OTHER
        private void HandleButtonExitClicked(object sender, EventArgs e)
        {
            // Goes through the delete handler so the kitchen table rule applies; the handler does
            // not use its event args.
            OnDeleteEvent(sender, null);
        }

        /// <summary>
        /// Aborts the save thread and any listed refresh threads before the window is destroyed.
        /// </summary>
        public override void Destroy()
        {
            if (saveStateThread != null)
            {
                saveStateThread.Abort();
            }
            if (threadsRefreshList != null)
            {
                foreach (var t in threadsRefreshList)
                {
                    t.Abort();
                }
            }
            base.Destroy();
        }
        #endregion

        #region MEMBER OBJECTS
        private void DataInitialization()
        {
            // The two configured colours used by every later setup step: background for the window
            // and board area, boxes for panels, text and separators.
            background = controller.Configuration.BackgroundColor;
            boxes = controller.Configuration.BoxesColor;
        }

        /// <summary>
        /// Hides Gtk.Widget.Show rather than overriding it, so only calls made through a MainWindow
        /// reference run it. It shows the whole tree, then hides the detail layer so the overview
        /// is the first view.
        /// </summary>
        public void Show()
        {
            this.ShowAll();
            fxdTableInformation.Hide();
        }


        protected void OnDeleteEvent(object sender, DeleteEventArgs a)
        {
            // Without SaveState the kitchen requests table is dropped on exit.
            if(!controller.Configuration.SaveState)
            {
                controller.Database.KitchenRequestsModel.DropKitchenRequestsTable();
            }
            Gtk.Application.Quit();
        }
        #endregion

        #region FIELDS
        private Gtk.HBox hbox1;

        private Gtk.EventBox evxBackground;

        private Gtk.VBox vbox1;

        private Gtk.HBox hbox2;

        private Gtk.VBox vbxLeft;

        private Gtk.Fixed fxdTables;

        private Gtk.Fixed fxdTableInformation;

        private Gtk.VBox vbox2;

        private Gtk.Fixed fxdItems;

        private Gtk.Fixed fxdLogo;

        /// <summary>
        /// Requested window size, the base for all section and painting sizes.
        /// </summary>
        int windowWidth, windowHeigth;

        Gdk.Color background;
        
        Gdk.Color boxes;
        
        Fixed fxdItemsInner;

        DataGridList<DocumentBodyBE> boardCurrentItemsDGL;
        
        EventBox boardsOverviewTopLayerEventBox;
        
        VBox vbxMarkedAsRequested;
        
        ScrolledWindow scrTablesOverview;
        
        ScrolledWindow scrFxdCloseRequests;
        
        Viewport scrTablesOverviewViewPort;
        
        Table tblTablesOverview;
        
        /// <summary>
        /// Last clicked board; null until the first selection.
        /// </summary>
        GUIUtils.BoardBox previousSelectedTableBox;
        
        /// <summary>
        /// Board boxes in grid order; it grows when more boards are needed and is never shrunk.
        /// </summary>
        List<GUIUtils.BoardBox> tables;
        Label lblTableClock;
        Label lblTableNumber;
        Button btnCloseTable;
        MainController controller;
        /// <summary>
        /// Table number to table state, replaced on each refresh and read by the timer and save
        /// thread.
        /// </summary>
        Dictionary<int, DocumentsBodysModelSQL.TableInformation> tablesDictionary;
        /// <summary>
        /// Map key of the selected table, or -1 when none; 0 until the first selection.
        /// </summary>
        int currentTableNumber;
        
        /// <summary>
        /// Detail rows keyed 0..49 and reused for every table.
        /// </summary>
        Dictionary<int, GUIUtils.TableBoxDetailed> RequestsDictionary;
        
        /// <summary>
        /// Number of detail rows; it is also subtracted as a height offset in the layout math.
        /// </summary>
        private const int TABLE_SET_REQUESTED_BASE_COUNT = 50;
        
        /// <summary>
        /// Aborted and cleared on every refresh, aborted again on Destroy.
        /// </summary>
        private List<System.Threading.Thread> threadsRefreshList;
        
        /// <summary>
        /// One-second tick created in BehaviorInitialization.
        /// </summary>
        public System.Threading.Timer timer;
        public System.Threading.Timer timerRefresh;
        
        private System.Threading.Thread saveStateThread;
        
        /// <summary>
        /// Count of nonzero-Id items on the selected board; emptied when a table is closed.
        /// </summary>
        private Label lblTotalRequests;
        #endregion

        /// <summary>
        /// Pairs a map entry with its board for one timer tick so the queued delegates capture
        /// both.
        /// </summary>
        public class TableInformationGui
        {
            public DocumentsBodysModelSQL.TableInformation TableInformation;
            public GUIUtils.BoardBox TableBox;
        }


    }
}
