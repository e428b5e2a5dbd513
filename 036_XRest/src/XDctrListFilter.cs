/*
 * Wraps a DataGridList<T> with a search entry and optional page buttons. The constructors copy the
 * given list, work out the page count and which properties to match on, build the widgets, and
 * hook the events. Typing is debounced by a timer: once the text has been still for half a second,
 * the filter runs on the GTK thread, fills tmpGridDocuments with matches and switches every page
 * load to that list. Paging slices whichever list loadFromTmpList selects, and RefreshPaginaor
 * rebuilds the page buttons when the list length or page settings change.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Timers;

using RalnoRa;
using RalnoRa.Utils;

namespace XRest
{
    /// <summary>
    /// Composite widget of search row, grid and paginator stacked in vbox1; the grid shows at most
    /// _pageLength rows of the active list at a time.
    /// </summary>
    [System.ComponentModel.ToolboxItem(true)]
    public class XDctrListFilter<T> : BinContainer
    {
        /// <summary>
        /// Default size in scaled units; the grid's height request is this minus a scaled 130 while
        /// the paginator is shown, or minus 74 when it is not.
        /// </summary>
        private int _height = ViewUtils.scaleHeight(600);
        private int _width = ViewUtils.scale(300);

        private VBox vbox1;

        private HBox hbox1;
        private HBox hbox2;

        private Entry _Entry;
        private Image FindImage;
        /// <summary>
        /// Inner grid that receives each page slice through ModifyList.
        /// </summary>
        private DataGridList<T> Grid;
        private Button LeftButton;
        private Button RightButton;
        /// <summary>
        /// Row holding the left arrow, the numbered buttons (hbox2) and the right arrow, padded on
        /// both sides by expanding Fixed widgets so the buttons stay centred.
        /// </summary>
        private HBox sidebuttonbox;
        private XDctrButtonWT keyboardBox;

        /// <summary>
        /// Next label handed out by CreatePaginatorButton, so buttons built in one pass are
        /// numbered 1, 2, 3 and so on.
        /// </summary>
        private int buttonCounter = 1;

        private Window _parentWindow;

        private string[] _columns;
        /// <summary>
        /// Private copy of the caller's list; filtering reads it but never changes it.
        /// </summary>
        private List<T> GridDocuments;
        /// <summary>
        /// Properties of T whose values are searched by ExecuteFilter, in the order of the column
        /// or field names given.
        /// </summary>
        private List<PropertyInfo> PropList = new List<PropertyInfo>();
        /// <summary>
        /// Documents matching the current search text, refilled on each filter run.
        /// </summary>
        private List<T> tmpGridDocuments = new List<T>();

        /// <summary>
        /// Total page count for the active list, computed as a ceiling division (see the
        /// constructor).
        /// </summary>
        private int PageNumebr;
        private int _pageLength = 200;
        private int _pageButtonQty = 4;
        /// <summary>
        /// When true, paging reads tmpGridDocuments instead of GridDocuments.
        /// </summary>
        private bool loadFromTmpList = false;
        private bool _showPaginator = false;
        /// <summary>
        /// True while the debounce timer is stopped, so only the first keystroke of a burst starts
        /// it.
        /// </summary>
        private bool timerOff = true;
        private bool _showSerachBox = true;

        /// <summary>
        /// Debounce timer ticking every 130 ms; its Elapsed handler runs off the GTK thread.
        /// </summary>
        System.Timers.Timer tmr = new System.Timers.Timer(130d);
        /// <summary>
        /// Time of the latest change to the entry text, compared against the clock on each tick.
        /// </summary>
        DateTime ReleseTime;

        /// <summary>
        /// Mostra a barra de busca
        /// </summary>
        /// <value><c>true</c> se for mostrar; caso contrário, <c>false</c>.</value>
        public bool ShowSearchBox
        {
            set
            {
                _showSerachBox = value;
                // Hiding detaches the search row from vbox1; showing packs it at the end of vbox1,
                // not back in its first position.
                if (!value)
                {
                    vbox1.Remove(hbox1);
                }
                else
                {
                    vbox1.PackEnd(hbox1, false, false, 2);

                }
            }

            get
            {
                return _showSerachBox;
            }
        }

        /// <summary>
        /// Altura do controle
        /// </summary>
        /// <value>The height.</value>
        public int Height
        {
            set
            {
                _height = value;
                // Keeps the same scaled 130 units in reserve that MyBuild and RefreshPaginaor use
                // when the paginator is shown.
                Grid.HeightRequest = _height - ViewUtils.scaleHeight(130);
            }

            get
            {
                return _height;
            }
        }

        public int Width
        {
            set
            {
                _width = value;
                // Applies the value to the grid as given, without passing it through
                // ViewUtils.scale.
                Grid.WidthRequest = value;
            }

            get
            {
                return _width;
            }
        }

        public int PageButtonQty
        {
            set
            {
                // Values of 0 or 1 are ignored, so at least two page buttons are kept.
                if (value > 1)
                {
                    _pageButtonQty = value;
                    this.RefreshPaginaor();
                }
            }
            get
            {
                return _pageButtonQty;
            }
        }

        public int PageLength
        {
            set
            {
                // Rebuilds the paginator for the new length and shows the first page of the active
                // list.
                _pageLength = value;
                RefreshPaginaor();
                Grid.ModifyList(LoadPage(0));
            }
            get
            {
                return _pageLength;
            }

        }

        public DataGridList<T> DataGridList
        {
            set { Grid = value; }
            get { return Grid; }
        }

        public Entry Entry
        {
            set { _Entry = value; }
            get { return _Entry; }
        }

        public List<T> ObjectList
        {
            // Replaces the source list directly without copying it; the page count and buttons are
            // not recalculated until the next filter run or page setting change.
            set { GridDocuments = value; }
            get { return GridDocuments; }
        }



        public XDctrListFilter (Gtk.Window parent, List<T> documentList, string[] Columns)
	    {
            this._parentWindow = parent;
            this.Unrealized += OnUnrealized;
            try
            {
                // A null list is treated as empty, so there are zero pages and no paginator.
                if (documentList == null)
                {
                    documentList = new List<T>();
                }

                GridDocuments = documentList.ToList();
                _columns = Columns;
                // Ceiling division: with 450 documents and a page length of 200, (200 + 449) / 200
                // = 3 pages; 200 documents give 1 page and 0 documents give 0.
                PageNumebr = (_pageLength + GridDocuments.Count - 1) / _pageLength;
                if(PageNumebr > 1)
                {
                    _showPaginator = true;
                }

                // MyBuild needs _columns and _showPaginator set first, and InicialiseEvents needs
                // the _Entry that MyBuild creates.
                MyBuild ();
                InicialiseEvents();

                string[] columNames = new string[Columns.Length];
                for (int c = 0; c < Columns.Length; c++)
                {
                    // Each column spec is split on commas and the second part is used as the
                    // property name, so "X,Price" gives "Price"; a spec without a comma throws and
                    // ends up in the catch below.
                    columNames[c] = Columns[c].Split(',')[1];
                }

                PropertyInfo[] PropsInfo = typeof(T).GetProperties();

                // The join keeps the order of columNames, drops names that match no public
                // property of T, and repeats a property for each time its name is listed.
                PropList = (from n in columNames  
                            join p in PropsInfo on n equals p.Name 
                            select p).ToList(); 
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
	    }

        public XDctrListFilter(Gtk.Window parent, List<T> documentList, string[] Columns, int pageLength)
        {
            this._parentWindow = parent;
            try
            {

                GridDocuments = documentList.ToList();
                // Same setup as the first constructor, but with a caller-chosen page length.
                _pageLength = pageLength;
                _columns = Columns;
                PageNumebr = (_pageLength + GridDocuments.Count - 1) / _pageLength;
                if (PageNumebr > 1)
                {
                    _showPaginator = true;
                }

                MyBuild();
                InicialiseEvents();

                string[] columNames = new string[Columns.Length];
                for (int c = 0; c < Columns.Length; c++)
                {
                    columNames[c] = Columns[c].Split(',')[1];
                }

                PropertyInfo[] PropsInfo = typeof(T).GetProperties();
 
                PropList = (from n in columNames  
                            join p in PropsInfo on n equals p.Name 
                            select p).ToList();

            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        public XDctrListFilter(Gtk.Window parent, List<T> documentList, string[] Columns, int pageLength, string[] FildsToFilter)
        {
            this._parentWindow = parent;
            try
            {

                GridDocuments = documentList.ToList();
                _pageLength = pageLength;
                _columns = Columns;
                PageNumebr = (_pageLength + GridDocuments.Count - 1) / _pageLength;
                if (PageNumebr > 1)
                {
                    _showPaginator = true;
                }

                MyBuild();
                InicialiseEvents();

                PropertyInfo[] PropsInfo = typeof(T).GetProperties();

                // The properties to search come from FildsToFilter by exact name rather than from
                // the column specs, so the grid can show columns that are not searched.
                PropList = (from n in FildsToFilter
                            join p in PropsInfo on n equals p.Name
                            select p).ToList();

            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
            }
        }

        private void MyBuild()
        {
            try
            {

                vbox1 = new VBox(false, 6);
                vbox1.BorderWidth = 5;
                this.Add(vbox1);

                hbox1 = new HBox();
                hbox1.Homogeneous = false;
                vbox1.PackStart(hbox1, false, false, 2);

                // The search row is the find icon, then the entry (which takes the spare width),
                // then the on-screen keyboard button.
                FindImage = new Image(this.RenderIcon("gtk-find", Gtk.IconSize.Dnd, ""));
                hbox1.PackStart(FindImage, false, false, 0);

                _Entry = new Entry();
                _Entry.HeightRequest = ViewUtils.scaleHeight(35);
                hbox1.PackStart(_Entry, true, true, 0);

                keyboardBox = new XDctrButtonWT(ButtonType.Keyboard);
                keyboardBox.Clicked += KeyboardBoxButtonPress;
                keyboardBox.HeightRequest = ViewUtils.scaleHeight(35);
                hbox1.PackStart(keyboardBox, false, false, 0);

                // Starts with page 0 of the full list, since no filter is active yet.
                Grid = new DataGridList<T>(LoadPage(0), _columns);

                Grid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);


                Grid.HeightRequest = _height - ViewUtils.scaleHeight(130);

                Grid.WidthRequest = ViewUtils.scale(_width);

                vbox1.PackStart(Grid, true, true, 0);

                // Adds the paginator row after the grid only if the constructor found more than
                // one page.
                LoadPaginator();


                ShowAll();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
        }

        private void RefreshPaginaor()
        {
            // Numbering restarts at 1 because the page buttons are rebuilt from scratch below.
            buttonCounter = 1;

            // The count follows the active list, so a filter that leaves 150 matches with a page
            // length of 200 gives 1 page and hides the paginator.
            if (loadFromTmpList)
            {
                PageNumebr = (_pageLength + tmpGridDocuments.Count - 1) / _pageLength;
            }
            else
            {
                PageNumebr = (_pageLength + GridDocuments.Count - 1) / _pageLength;
            }

            // The old row is dropped before a new one is built, so there is at most one paginator
            // row in vbox1.
            vbox1.Remove(sidebuttonbox);

            if (PageNumebr > 1)
            {

                Grid.HeightRequest = _height - ViewUtils.scaleHeight(130);

                sidebuttonbox = new HBox();
                sidebuttonbox.Homogeneous = false;

                sidebuttonbox.PackStart(new Fixed(), true, true, 0);

                LeftButton = new Button(new Arrow(Gtk.ArrowType.Left, Gtk.ShadowType.None));
                LeftButton.HeightRequest = ViewUtils.scaleHeight(45);
                LeftButton.WidthRequest = ViewUtils.scale(40);

                LeftButton.Clicked += LeftButtonClicked;
                sidebuttonbox.PackStart(LeftButton, false, false, 0);

                hbox2 = new HBox();
                hbox2.Homogeneous = false;

                // Shows at most _pageButtonQty numbers; with 3 pages and a limit of 4, only 3
                // buttons are made.
                int QtyButtonsToCreate = PageNumebr <= _pageButtonQty ? PageNumebr : _pageButtonQty;

                if (QtyButtonsToCreate > 1)
                {
                    for (int c = 0; c < QtyButtonsToCreate; c++)
                    {
                        hbox2.PackStart(CreatePaginatorButton());
                    }
                }

                sidebuttonbox.PackStart(hbox2, false, false, 0);


                RightButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Right, Gtk.ShadowType.None));
                RightButton.HeightRequest = ViewUtils.scaleHeight(45);
                RightButton.WidthRequest = ViewUtils.scale(40);

                RightButton.Clicked += RightButtonClicked;
                sidebuttonbox.PackStart(RightButton, false, false, 0);

                sidebuttonbox.PackStart(new Fixed(), true, true, 0);

                vbox1.PackStart(sidebuttonbox, false, false, 0);
            }
            else
            {
                Grid.HeightRequest = _height - ViewUtils.scaleHeight(74);
            }

            ShowAll();
        }

        /// <summary>
        /// Builds the paginator row once during MyBuild, when the constructor found more than one
        /// page.
        /// </summary>
        private void LoadPaginator()
        {
            if (_showPaginator && !vbox1.Children.Contains(hbox2))
            {
                sidebuttonbox = new HBox();
                sidebuttonbox.Homogeneous = false;

                vbox1.PackStart(sidebuttonbox, false, false, 0);


                sidebuttonbox.PackStart(new Fixed(), true, true, 0);

                LeftButton = new Button(new Arrow(Gtk.ArrowType.Left, Gtk.ShadowType.None));
                LeftButton.HeightRequest = ViewUtils.scaleHeight(45);
                LeftButton.WidthRequest = ViewUtils.scale(40);

                LeftButton.Clicked += LeftButtonClicked;
                sidebuttonbox.PackStart(LeftButton, false, false, 0);

                hbox2 = new HBox();
                hbox2.Homogeneous = false;

                int QtyButtonsToCreate = PageNumebr <= _pageButtonQty ? PageNumebr : _pageButtonQty;

                // Lowers _pageButtonQty to the page count when there are fewer pages, and the
                // arrow handlers then use that smaller step.
                if (_pageButtonQty != QtyButtonsToCreate)
                {
                    _pageButtonQty = QtyButtonsToCreate;
                }

                if (QtyButtonsToCreate > 1)
                {
                    for (int c = 0; c < QtyButtonsToCreate; c++)
                    {
                        hbox2.PackStart(CreatePaginatorButton(), false, false, 0);
                    }
                }



                sidebuttonbox.PackStart(hbox2, false, false, 0);


                RightButton = new Gtk.Button(new Gtk.Arrow(Gtk.ArrowType.Right, Gtk.ShadowType.None));
                RightButton.HeightRequest = ViewUtils.scaleHeight(45);
                RightButton.WidthRequest = ViewUtils.scale(40);

                RightButton.Clicked += RightButtonClicked;
                sidebuttonbox.PackStart(RightButton, false, false, 0);

                sidebuttonbox.PackStart(new Fixed(), true, true, 0);
            }
            else
            {
                if (vbox1.Children.Contains(sidebuttonbox))
                {
                    vbox1.Remove(sidebuttonbox);
                }
            }

        }

        /// <summary>
        /// Page is zero-based; this fills the grid with that slice but does not relabel the page
        /// buttons.
        /// </summary>
        public void GoToPage(int Page)
        {
            if (loadFromTmpList)
            {
                Grid.ModifyList(tmpGridDocuments.Skip(Page * _pageLength).Take(_pageLength).ToList());
            }
            else
            {
                Grid.ModifyList(GridDocuments.Skip(Page * _pageLength).Take(_pageLength).ToList());
            }

            this.ShowAll();
        }

        /// <summary>
        /// Zero-based slice of the active list; a page past the end returns an empty list.
        /// </summary>
        private List<T> LoadPage(int Page)
        {
            if (loadFromTmpList)
            {
                return tmpGridDocuments.Skip(Page * _pageLength).Take(_pageLength).ToList();
            }
            else
            {
                return GridDocuments.Skip(Page * _pageLength).Take(_pageLength).ToList();
            }
        }

        /// <summary>
        /// Sets the grid contents directly, bypassing GridDocuments, the filter and the paginator.
        /// </summary>
        public void ModifyList(List<T> list)
        {
            Grid.ModifyList(list);
        }

        private void ExecuteFilter()
        {
            try
            {
                // Blank or whitespace-only text clears the filter and returns the grid to page 0
                // of the full list.
                if (_Entry.Text.Trim().Equals(""))
                {
                    loadFromTmpList = false;
                    Grid.ModifyList(LoadPage(0));
                    tmpGridDocuments.Clear();

                    if (Grid.DocumentList.Count > 0)
                    {
                        Grid.SelectedRow = 0;
                    }
                }
                else
                {
                    tmpGridDocuments.Clear();

                    loadFromTmpList = true;

                    // A document is added at most once: the inner loop stops at the first property
                    // whose text contains the search text, ignoring case via ToUpper. Null
                    // property values are skipped.
                    for (int i = 0; i < GridDocuments.Count; i++)
                    {
                        foreach (PropertyInfo Prop in PropList)
                        {
                            if (Prop.GetValue((object)GridDocuments[i], null) != null)
                            {
                                if (Prop.GetValue((object)GridDocuments[i], null).ToString().ToUpper().Contains(_Entry.Text.ToUpper()))
                                {
                                    tmpGridDocuments.Add(GridDocuments[i]);
                                    break;
                                }
                            }

                        }
                    }

                    // Shows the first page of the matches, and the first row is selected so the
                    // user can act on the top match at once.
                    Grid.ModifyList(LoadPage(0));

                    if (Grid.DocumentList.Count > 0)
                    {
                        Grid.SelectedRow = 0;
                    }
                }

                // Rebuilds the paginator in both branches, since the active list length has
                // changed.
                RefreshPaginaor();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                // On any error the grid is left empty rather than showing a partial result.
                Grid.ModifyList(new List<T>());
            }
        }

        Button CreatePaginatorButton()
        {
            Button nBut = new Button();
            nBut.Label = buttonCounter.ToString();
            nBut.Clicked += btClickedEvent;
            nBut.WidthRequest = ViewUtils.scale(50);
            nBut.HeightRequest = ViewUtils.scaleHeight(50);
            buttonCounter++;

            return nBut;
        }

        void InicialiseEvents()
        {
            tmr.Elapsed += HandleElapsed;
            _Entry.Changed += EntryTextInserted;
        }

        /// <summary>
        /// Constructs a KeyboardWT with the parent window and the entry passed by reference; any
        /// change it makes to the entry text raises Changed and goes through the same debounce.
        /// </summary>
        protected void KeyboardBoxButtonPress(object o)
        {
            new KeyboardWT(_parentWindow, ref _Entry, false, true);
        }

        /// <summary>
        /// Each change pushes ReleseTime forward, so the filter waits until typing pauses.
        /// </summary>
        protected void EntryTextInserted(object o, EventArgs args)
        {
            ReleseTime = DateTime.Now;

            if (timerOff)
            {
                tmr.Start();
                timerOff = false;
            }
        }

        protected void RightButtonClicked(object sender, EventArgs e)
        {
            int jump = 0;

            // Moves the numbers forward by a full group, or just far enough that the last button
            // shows the last page. With 10 pages and 4 buttons, labels 1–4 become 5–8, then 7–10,
            // then stay put.
            if (PageNumebr - Convert.ToInt32((hbox2.Children[hbox2.Children.Length -1] as Button).Label) <= _pageButtonQty)
            {
                jump = PageNumebr - Convert.ToInt32((hbox2.Children[hbox2.Children.Length -1] as Button).Label);
            }
            else
            {
                jump = _pageButtonQty;
            }

            // Only the labels change; no page is loaded until a numbered button is clicked.
            for (int c = 0; c < hbox2.Children.Length; c++)
            {
                (hbox2.Children[c] as Button).Label = (Convert.ToInt32((hbox2.Children[c] as Button).Label) + jump).ToString();
            }
        }

        protected void LeftButtonClicked(object sender, EventArgs e)
        {
            int jump = 0;

            // Moves the numbers back by a full group, or just far enough that the first button
            // shows 1. With 4 buttons, labels 7–10 become 3–6, then 1–4, then stay put.
            if (Convert.ToInt32((hbox2.Children[0] as Button).Label) - _pageButtonQty >= 1)
            {
                jump = _pageButtonQty;
            }
            else if (Convert.ToInt32((hbox2.Children[0] as Button).Label) - 1 >= 1)
            {
                jump = Convert.ToInt32((hbox2.Children[0] as Button).Label) - 1;
            }
            else 
            {
                jump = 0;
            }

            for (int c = 0; c < hbox2.Children.Length; c++)
            {
                (hbox2.Children[c] as Button).Label = (Convert.ToInt32((hbox2.Children[c] as Button).Label) - jump).ToString();
            }
        }

        protected void btClickedEvent(object sender, EventArgs e)
        {

            if ((sender as Button).Label != "")
            {
                // Label N loads zero-based page N − 1; with a page length of 200, label 3 shows
                // items 400 to 599 of the active list.
                Grid.ModifyList(LoadPage(Convert.ToInt32((sender as Button).Label) - 1));
            }

            if (Grid.DocumentList.Count > 0)
            {
                Grid.SelectedRow = 0;
            }
        }

        protected void HandleElapsed(object sender, ElapsedEventArgs e)
        {
            // Waits until the text has been unchanged for more than 0.5 s. Ticks every 130 ms, so
            // the filter runs about 0.5–0.65 s after the last keystroke.
            if (DateTime.Now.Subtract(ReleseTime).TotalSeconds > 0.5)
            {
                tmr.Stop();
                // ExecuteFilter touches widgets, so it is queued onto the GTK main loop rather
                // than run on the timer thread.
                Application.Invoke(delegate
                {
                    ExecuteFilter();
                });

                // Lets the next keystroke restart the timer; this is set after the filter is
                // queued, not after it has run.
                timerOff = true;
            }
        }


        /// <summary>
        /// Para o funcionamento do Timer em caso de destruição do objeto / janela pai.
        /// </summary>
        private void OnUnrealized(object sender, EventArgs e)
        {
            // Desliga o handler do evento Unrealized para evitar chamar novamente o método.
            try
            {
                this.Unrealized -= OnUnrealized;
            }
            catch { }

            // Desliga o timer
            try
            {
                if (tmr != null)
                {
                    tmr.Stop();
                }
            }
            catch { }
        }

    }
}
