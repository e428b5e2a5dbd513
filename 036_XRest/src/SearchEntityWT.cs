/*
 * Generic search panel that shows a list of T in a DataGridList under a search entry, 200 rows per
 * page, with a paginator of numbered page buttons. Typing is debounced by a 130 ms timer. Once
 * half a second passes with no change, ExecuteFilter copies into _listFiltered every item whose
 * visible-column values contain the text. The magnifier icon and the numeric keypad are two more
 * filter paths that also fill _listFiltered. _loadFromFilterList decides whether LoadPage and
 * RefreshPaginator read _listFiltered or _listAll, so each filter path sets it before calling
 * LoadPage(0) and RefreshPaginator. Column entries are 'header,PropertyName' pairs, either passed
 * in or built from T's attributes.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Linq;
using System.Reflection;

using Gdk;
using Gtk;
using ZedGraph;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.GC.Widgets;
using Fixed = Gtk.Fixed;
using Window = Gtk.Window;
using Image = Gtk.Image;
using VBox = Gtk.VBox;
using HBox = Gtk.HBox;
using Button = Gtk.Button;
using Entry = Gtk.Entry;

namespace XRest
{
    /// <summary>
    /// Search entity w t.
    /// </summary>
    public class SearchEntityWT<T> : BinContainer
    {
        #region Atributes

        private VBox _vboxBack;

        /// <summary>
        /// Created in LoadGrid; it is only ever given one page of rows at a time, not the whole
        /// list.
        /// </summary>
        private DataGridList<T> _dataGrid;

        private Entry _entrySearch;

        private HBox _hboxSearch;

        private Button _leftButton;

        private Button _rightButton;

        private HBox _paginatorWidget;

        private HBox _paginatorHBox;

        /// <summary>
        /// Full source list; LoadGrid replaces null with an empty list so counting and paging never
        /// see null.
        /// </summary>
        private List<T> _listAll;

        /// <summary>
        /// Matches of the last filter; it is only paged while _loadFromFilterList is true.
        /// </summary>
        private List<T> _listFiltered;

        /// <summary>
        /// Each entry is 'header,PropertyName'; the filters read the part after the comma as the
        /// property to inspect.
        /// </summary>
        private string[] _visibleColumns;

        /// <summary>
        /// True while _tmr is stopped, so OnEntrySearchTextChange starts the timer once per burst
        /// of typing instead of on every keystroke.
        /// </summary>
        private bool _timerOff = true;

        /// <summary>
        /// Rows per page, and the divisor for the page count in RefreshPaginator.
        /// </summary>
        private int _pageLength = 200;

        /// <summary>
        /// Chooses the list that LoadPage and RefreshPaginator read: _listFiltered when true,
        /// _listAll when false.
        /// </summary>
        private bool _loadFromFilterList;

        /// <summary>
        /// Polls every 130 ms while running; its Elapsed handler runs on a thread-pool thread, not
        /// the GTK thread.
        /// </summary>
        private System.Timers.Timer _tmr = new System.Timers.Timer(130);

        /// <summary>
        /// Total number of pages for the active list, not the page on screen.
        /// </summary>
        private int _pageNumber;

        /// <summary>
        /// Most numbered page buttons shown at once; the arrow handlers shift their labels by up to
        /// this many.
        /// </summary>
        private int _pageButtonQty = 5;

        /// <summary>
        /// Time of the last text change; HandleElapsed waits until it is more than half a second
        /// old.
        /// </summary>
        private DateTime _releaseTime;

        private bool _showNumericKeyboard;

        #endregion

        #region Properties

        /// <summary>
        /// DataSource
        /// </summary>
        /// <value>The data source.</value>
        public List<T> DataSource
        {
            get
            {
                return _listAll;
            }
            set
            {
                // Shows page 0 and rebuilds the paginator; which list is paged still follows
                // _loadFromFilterList, which this setter leaves as it is.
                _listAll = value;
                _dataGrid.ModifyList(LoadPage(0));
                RefreshPaginator();
            }
        }

        public Entry SearchEntry
        {
            get
            {
                return _entrySearch;
            }
        }

        public DataGridList<T> DataGrid
        {
            get
            {
                return _dataGrid;
            }
        }

        /// <summary>
        /// Gets the visible data.
        /// </summary>
        /// <value>The visible data.</value>
        public List<T> VisibleData
        {
            get
            {
                // Returns the filtered list, which stays empty until a filter runs and is emptied
                // again when ExecuteFilter sees blank text.
                return _listFiltered;
            }
        }

        /// <summary>
        /// SearchEntityWT builder constructor
        /// </summary>
        public SearchEntityWT(List<T> objectList, bool showNumericKeyboard = false)
        {

            // The reference is stored as given and may be null; LoadGrid later swaps null for an
            // empty list.
            _listAll = objectList;

            _listFiltered = new List<T>();

            _showNumericKeyboard = showNumericKeyboard;

            MyBuild();
        }

        public SearchEntityWT(List<T> objectList, string[] visibleColumns, bool showNumericKeyboard = false)
        {
            // Set the _listAll atribute privately
            _listAll = objectList;

            // Instantiate the filter list
            _listFiltered = new List<T>();

            // With columns given, LoadGrid skips building them from T's attributes.
            _visibleColumns = visibleColumns;
            
            _showNumericKeyboard = showNumericKeyboard;

            MyBuild();
        }

        /// <summary>
        /// Builds the search row (magnifier icon, entry, optional keypad button, keyboard button),
        /// then the grid and paginator through LoadGrid, and hooks up the Changed and Elapsed
        /// handlers last.
        /// </summary>
        private void MyBuild()
        {
            _vboxBack = new VBox();

            _hboxSearch = new HBox();

            var eventBoxB = new EventBox();

            // The icon is drawn on the row's own background while the event box still receives its
            // clicks.
            eventBoxB.VisibleWindow = false;

            eventBoxB.Add(ResourceManagerUtil.GetImage("32x32.find.png"));

            // Clicking the icon opens the rule-based filter dialog, whatever SearchByGlassButton
            // is set to.
            eventBoxB.ButtonReleaseEvent += (a, b) =>
            {
                ApplyFilter();

            };

            _hboxSearch.PackStart(eventBoxB, false, false, 2);

            _entrySearch = new Entry();

            _entrySearch.HeightRequest = ViewUtils.scaleHeight(45);

            _entrySearch.ModifyFont(Pango.FontDescription.FromString("Bold " + (ViewUtils.scale(12)).ToString()));

            _hboxSearch.PackStart(_entrySearch, true, true, 2);

            // The keypad button is always created and wired, but it is only packed into the row
            // when the constructor asked for it.
            XDctrButtonWT nkeyboardButton = new XDctrButtonWT(ButtonType.Numeric);

            nkeyboardButton.Clicked += NumercKeyBoardButton_Clicked;

            if (_showNumericKeyboard)
            {
                _hboxSearch.PackStart(nkeyboardButton, false, false, 2);
            }

            XDctrButtonWT keyboardButton = new XDctrButtonWT(ButtonType.EVKeyboard);

            keyboardButton.Clicked += OnEVKeyboardClicked;

            _hboxSearch.PackStart(keyboardButton, false, false, 2);

            _vboxBack.PackStart(_hboxSearch, false, false, 0);

            // Must run after the search row is packed, since RefreshPaginator and LoadGrid place
            // the paginator by child index in _vboxBack.
            LoadGrid();

            Add(_vboxBack);

            ShowAll();

            // Each edit restarts the debounce, and the timer's Elapsed handler then runs the
            // filter.
            _entrySearch.Changed += new EventHandler(OnEntrySearchTextChange);

            _tmr.Elapsed += new ElapsedEventHandler(HandleElapsed);
        }

        /// <summary>
        /// Reads a number from the keypad dialog and keeps the items whose first grid column
        /// property has the same text as that number, ignoring case. A number of zero or less drops
        /// the filter and pages _listAll again.
        /// </summary>
        private void NumercKeyBoardButton_Clicked(XDctrButtonWT button)
        {
            XDctrNumericKeyboardWT nKeyboard = new XDctrNumericKeyboardWT(this.Parent.GetParentWindow(), string.Empty, false, "");

            decimal filter = nKeyboard.RunDecimal();

            // T needs a public parameterless constructor, or Activator throws.
            T firstPropety = (T)Activator.CreateInstance(typeof(T));

            PropertyInfo myPropInfo = null;

            int col = _dataGrid.SelectedColumn;

            TableColumn selColumn = _dataGrid.Columns[0];
            
            myPropInfo = firstPropety.GetType().GetProperty(selColumn.SourceColumnName);

            if (filter > 0)
            {
                _loadFromFilterList = true;

                 // Items whose property value is null never match; others match only when their
                 // text equals the decimal's text exactly, not when it merely contains it.
                 _listFiltered = _listAll.Where(e =>(e.GetType().GetProperty(myPropInfo.Name).GetValue(e, null) != null ? (e.GetType().GetProperty(myPropInfo.Name).GetValue(e, null).ToString().Equals(filter.ToString(), StringComparison.InvariantCultureIgnoreCase)): false )).ToList();
            }
            else
            {
                _loadFromFilterList = false;
            }

            _dataGrid.ModifyList(LoadPage(0));
            
            RefreshPaginator();
        }

        /// <summary>
        /// Makes _listAll non-null before RefreshPaginator reads its Count, fills _visibleColumns
        /// if needed, then creates the grid empty and loads page 0 into it.
        /// </summary>
        private void LoadGrid()
        {
            // Checking list not null
            if (_listAll == null)
                _listAll = new List<T>();

            //actualizar los botones para seleccionar una pagina
            RefreshPaginator();

            // With no columns passed, uses properties whose BrowsableFlags include Visible, or
            // every public property when none do. Each entry is the DisplayNameLocalized text or
            // the property name, then a comma and the property name, e.g. 'Price,Price'.
            if (_visibleColumns == null)
            {
                // We should only take BrowsableFlag attributes that have property DataVisible true
                PropertyInfo[] properties = typeof(T).GetProperties().Where(x => Attribute.IsDefined(x, typeof(BrowsableFlagsAttribute)) && x.GetCustomAttributes(typeof(BrowsableFlagsAttribute), true).Any(a => (a as BrowsableFlagsAttribute).Flags.HasFlag(BrowsableFlagTypes.Visible))).ToArray();

                // If there are no attributes set, take all properties
                if ((properties == null) || (properties.Length == 0))
                    properties = typeof(T).GetProperties();

                _visibleColumns = new string[properties.Length];

                for (int i = 0; i < properties.Length; i++)
                {
                    PropertyInfo prop = properties[i];

                    // Check if we have a localized name, then add to the array
                    if (Attribute.IsDefined(prop, typeof(DisplayNameLocalized)))
                    {
                        _visibleColumns[i] = (Attribute.GetCustomAttribute(prop, typeof(DisplayNameLocalized)) as DisplayNameLocalized).DisplayName + "," + prop.Name;
                    }
                    else
                    {
                        _visibleColumns[i] = prop.Name + "," + prop.Name;
                    }
                }
            }

            // Create the grid - we use all properties, unless we have the BrowsableAttribute

            _dataGrid = new DataGridList<T>(new List<T>(), _visibleColumns);

            _dataGrid.SetTextFont("Bold " + (ViewUtils.scale(16)).ToString());

            _dataGrid.SetTextMargin(ViewUtils.scale(50));

            _dataGrid.SetSortableAndReordenable(true, true);

            _dataGrid.SetColumnsResizable(true);

            _dataGrid.SetScrollBarPolicy(PolicyType.Automatic, PolicyType.Automatic);

            this._dataGrid.Name = "ScroolBarLarge";

            _dataGrid.ModifyList(LoadPage(0));

            // The grid is packed after the paginator, which RefreshPaginator above may already
            // have added.
            _vboxBack.PackStart(_dataGrid, true, true, 2);

            // Moves the paginator below the grid; with three children, index 3 is past the last
            // one, so it ends up last.
            if (this._vboxBack.Children.Contains(_paginatorWidget))
            {
                _vboxBack.ReorderChild(_paginatorWidget, 3);
            }
        }

        /// <summary>
        /// Refreshs the paginator.
        /// </summary>
        private void RefreshPaginator()
        {
            //calcular cuantas paginas son
            if (_loadFromFilterList)
            {
                // Ceiling division: 450 items at 200 per page gives (200 + 449) / 200 = 3 pages,
                // and an empty list gives 199 / 200 = 0.
                _pageNumber = (_pageLength + _listFiltered.Count - 1) / _pageLength;
            }
            else
            {
                _pageNumber = (_pageLength + _listAll.Count - 1) / _pageLength;
            }


            //remover el widget de botones
            if (_vboxBack.Children.Contains(_paginatorWidget))
            {
                // The old paginator is always removed first, so a list that now fits on one page
                // ends up with no paginator at all.
                _vboxBack.Remove(_paginatorWidget);
            }

            // The paginator is only built when there are two or more pages.
            if (_pageNumber > 1)
            {
                _paginatorWidget = new HBox
                {
                    Homogeneous = false
                };

                _paginatorWidget.PackStart(new Fixed(), true, true, 0);

                _leftButton = new Button(new Image(new Pixbuf(Constant.PathImageControls + "arrow_left.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40))));

                _leftButton.HeightRequest = ViewUtils.scaleHeight(45);

                _leftButton.WidthRequest = ViewUtils.scale(40);

                _leftButton.Clicked += new EventHandler(LeftButtonClicked);

                _paginatorWidget.PackStart(_leftButton, false, false, 0);

                _paginatorHBox = new HBox
                {
                    Homogeneous = false
                };

                // Both lines work out to the smaller of _pageNumber and _pageButtonQty: 3 pages
                // give buttons 1 to 3, and 12 pages give buttons 1 to 5.
                int amount = _pageNumber <= _pageButtonQty ? _pageNumber : _pageButtonQty;
                int loop = _pageButtonQty != amount ? amount : _pageButtonQty;

                if (loop > 1)
                {
                    for (int i = 0; i < loop; i++)
                    {
                        Button newButton = new Button();
                        // Labels are one-based page numbers; btClickedEvent and the arrow handlers
                        // parse them back as ints.
                        newButton.Label = (i + 1).ToString();
                        newButton.Clicked += new EventHandler(btClickedEvent);
                        newButton.WidthRequest = ViewUtils.scale(50);
                        newButton.HeightRequest = ViewUtils.scaleHeight(50);
                        _paginatorHBox.PackStart(newButton);
                    }
                }

                _paginatorWidget.PackStart(_paginatorHBox, false, false, 0);

                _rightButton = new Button(new Image(new Pixbuf(Constant.PathImageControls + "arrow_right.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40))));

                _rightButton.HeightRequest = ViewUtils.scaleHeight(45);

                _rightButton.WidthRequest = ViewUtils.scale(40);

                _rightButton.Clicked += new EventHandler(RightButtonClicked);

                _paginatorWidget.PackStart(_rightButton, false, false, 0);

                _paginatorWidget.PackStart(new Fixed(), true, true, 0);

                _vboxBack.PackStart(_paginatorWidget, false, false, 0);

                // Index 2 puts the paginator after the search row and the grid, at the bottom.
                _vboxBack.ReorderChild(_paginatorWidget, 2);
            }

            // Widgets added after an earlier ShowAll stay hidden until shown, so the new buttons
            // need this call.
            _vboxBack.ShowAll();
        }

        #endregion

        #region Events

        /// <summary>
        /// Opens the on-screen keyboard with the search entry passed by ref.
        /// </summary>
        protected void OnEVKeyboardClicked(XDctrButtonWT sender)
        {
            var keyboard = new KeyboardWT(this.Parent.GetParentWindow(), ref _entrySearch, true, true);

            keyboard.OnEnterKeyPress += () =>
            {
                // Enter on an empty entry restarts the debounce, so the full list comes back.
                if (String.IsNullOrEmpty(_entrySearch.Text))
                {
                    OnEntrySearchTextChange(_entrySearch, new EventArgs());
                }
            };
        }

        /// <summary>
        /// Rights the button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void RightButtonClicked(object sender, EventArgs e)
        {
            //calcular la ultima pagina basandose en la ultima pagina vista
            // Si la última página vista - la última página en la paginación <= _pageButtonQty
            int amount = 0;
            // Shifts every page label right by at most _pageButtonQty without passing _pageNumber.
            // With 12 pages and buttons 1 to 5: 12 - 5 = 7 > 5, so they become 6 to 10; next 12 -
            // 10 = 2, so 8 to 12; then 0, so no change. Only the labels change; the grid keeps its
            // page.
            if (_pageNumber - Convert.ToInt32((_paginatorHBox.Children[_paginatorHBox.Children.Length - 1] as Button).Label) <= _pageButtonQty)
            {
                amount = _pageNumber - Convert.ToInt32((_paginatorHBox.Children[_paginatorHBox.Children.Length - 1] as Button).Label);
            }
            else
            {
                amount = _pageButtonQty;
            }

            // Se actualiza el label de cad boton
            for (int i = 0; i < _paginatorHBox.Children.Length; i++)
            {
                (_paginatorHBox.Children[i] as Button).Label = (Convert.ToInt32((_paginatorHBox.Children[i] as Button).Label) + amount).ToString();
            }
        }

        /// <summary>
        /// Lefts the button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void LeftButtonClicked(object sender, EventArgs e)
        {
            // Si el primer botón - _pageButtonQty >= 1
            int amount = 0;
            // Shifts the labels left by _pageButtonQty while the first label stays at least 1,
            // otherwise down to 1. From 8 to 12: 8 - 5 = 3, so 3 to 7; then 3 - 5 < 1 but 3 - 1 =
            // 2, so 1 to 5; after that nothing moves.
            if (Convert.ToInt32((_paginatorHBox.Children[0] as Button).Label) - _pageButtonQty >= 1)
            {
                amount = _pageButtonQty;
            }
            // Si el primer botón - 1 >= 1
            else if (Convert.ToInt32((_paginatorHBox.Children[0] as Button).Label) - 1 >= 1)
            {
                amount = Convert.ToInt32((_paginatorHBox.Children[0] as Button).Label) - 1;
            }
            else
            {
                amount = 0;
            }

            // Se actualiza el label de cad boton
            for (int i = 0; i < _paginatorHBox.Children.Length; i++)
            {
                (_paginatorHBox.Children[i] as Button).Label = (Convert.ToInt32((_paginatorHBox.Children[i] as Button).Label) - amount).ToString();
                
            }
        }

        /// <summary>
        /// Lefts the button clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void btClickedEvent(object sender, EventArgs e)
        {
            // Labels are one-based, so label 3 loads page index 2, rows 400 to 599 of the active
            // list.
            if ((sender as Button).Label != "")
            {
                _dataGrid.ModifyList(LoadPage(Convert.ToInt32((sender as Button).Label) - 1));
            }
        }

        /// <summary>
        /// Handles the elapsed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        protected void HandleElapsed(object sender, ElapsedEventArgs e)
        {
            // Runs every 130 ms while the timer is on and acts only once more than half a second
            // has passed since the last edit, so a burst of typing runs one filter.
            if (DateTime.Now.Subtract(this._releaseTime).TotalSeconds > .5)
            {
                this._tmr.Stop();

                // Elapsed runs off the GTK thread, so the filter, which touches widgets, is queued
                // onto the main loop.
                Gtk.Application.Invoke(delegate
                {
                    ExecuteFilter();
                });

                // Marking the timer off lets the next edit start it again.
                this._timerOff = true;
            }
        }

        /// <summary>
        /// Update the list with only the items that match the searched string.
        /// </summary>
        /// <param name="sender">widget that emitted the signal</param>
        /// <param name="e">event args</param>
        protected void OnEntrySearchTextChange(object sender, EventArgs e)
        {
            // When the config sets SearchByGlassButton, typing starts no search at all.
            if (!GlobalVars.GlobalXConfigBE.SearchByGlassButton)
            {
                // Each edit pushes the release time forward; the timer is started only when it is
                // stopped, so it keeps polling instead of restarting.
                _releaseTime = DateTime.Now;

                if (_timerOff)
                {
                    this._tmr.Start();

                    this._timerOff = false;
                }
            }
        }

        /// <summary>
        /// Executes the filter.
        /// </summary>
        private void ExecuteFilter()
        {
            try
            {
                // Blank or whitespace-only text goes back to paging _listAll and empties
                // _listFiltered.
                if (_entrySearch.Text.Trim().Equals(""))
                {
                    //if the search text box is empty, then we stop using the filtered list, and load data from the source list                
                    _loadFromFilterList = false;

                    _dataGrid.ModifyList(LoadPage(0));

                    _listFiltered.Clear();
                }
                else
                {
                    //else, we use the filtered list to calculate paginator and information paging.
                    _listFiltered.Clear();

                    _loadFromFilterList = true;

                    // An item is kept when any visible column's value, as text, contains the
                    // search text with case ignored; null values never match.
                    for (int i = 0; i < _listAll.Count; i++)
                    {
                        Boolean containStr = false;
                        for (int j = 0; j < _visibleColumns.Length; j++)
                        {
                            
                            string fieldName = String.Empty;

                            // The property name is the part after the comma. An entry with no
                            // comma, or one naming no property, makes GetProperty return null, and
                            // the exception that follows ends up in the catch below.
                            string[] names = _visibleColumns[j].Split(',');
                            if (names.Length > 1)
                                fieldName = names[1];

                            var attvalue = _listAll[i].GetType().GetProperty(fieldName).GetValue(_listAll[i], null);
                            if ((attvalue != null) && StringUtils.Contains(attvalue.ToString(), _entrySearch.Text, StringComparison.InvariantCultureIgnoreCase))
                            {
                                containStr = true;
                            }
                        }

                        //if each item contains the search string, then add.                                                                            
                        if (containStr)
                        {
                            _listFiltered.Add(_listAll[i]);
                        }
                    }

                    _dataGrid.ModifyList(LoadPage(0));
                }

                RefreshPaginator();
            }
            catch (Exception ex)
            {
                // Any failure is logged and the grid is shown empty; the paginator and
                // _loadFromFilterList keep their last state.
                Log.Write(ex);

                // If there is a problem with the filter like not found
                _dataGrid.ModifyList(new List<T>());
            }
        }

        /// <summary>
        /// Opens the rule-based filter dialog over _listAll with the current search text. When a
        /// grid column is selected, it also passes the selected row and that column's property;
        /// otherwise it passes a fresh T and no property.
        /// </summary>
        public void ApplyFilter()
        {
            T firstPropety = (T)Activator.CreateInstance(typeof(T));

            PropertyInfo myPropInfo = null;

            int col = _dataGrid.SelectedColumn;

            if (col >= 0)
            {
                TableColumn selColumn = _dataGrid.Columns[col];
                // Replaces the fresh instance with whatever GetSelectedDocument returns, which may
                // be null; then no property is looked up.
                firstPropety = _dataGrid.GetSelectedDocument();

                if (firstPropety != null)
                {
                    myPropInfo = firstPropety.GetType().GetProperty(selColumn.SourceColumnName);
                }
            }

            FilterRuleUI<T> filter = new FilterRuleUI<T>(this.Parent.GetParentWindow(), this._listAll, firstPropety, myPropInfo, this._entrySearch.Text);

            int filterResult = filter.Run();

            // Only do something if the ACCEPT button was pressed and user completed the filter.            
            if (filterResult == (int)ResponseType.Accept && filter.FilterList != null)
            {
                // Only Accept with a non-null result changes anything; the dialog's own list
                // object becomes _listFiltered.
                _loadFromFilterList = true;

                _listFiltered = filter.FilterList;

                _dataGrid.ModifyList(LoadPage(0));

                RefreshPaginator();
            }
        }

        /// <summary>
        /// Loads the page.
        /// </summary>
        /// <returns>The page.</returns>
        /// <param name="Page">Page.</param>
        private List<T> LoadPage(int Page)
        {
            // Pages are zero-based: page 2 with 200 per page skips 400 rows and takes up to 200. A
            // page past the end gives an empty list, and each call returns a new list.
            if (_loadFromFilterList)
            {
                return _listFiltered.Skip(Page * _pageLength).Take(_pageLength).ToList();
            }
            else
            {
                return _listAll.Skip(Page * _pageLength).Take(_pageLength).ToList();
            }
        }

        /// <summary>
        /// Gotoes the page.
        /// </summary>
        /// <param name="page">Page.</param>
        public void GotoPage(int page)
        {
            // Ignores pages outside 0 to _pageNumber - 1, and does nothing before a paginator has
            // been built.
            if (page >= 0 && page < _pageNumber)
            {
                if (_paginatorHBox != null)
                {
                    // Rounds down to the start of the button group: page 7 gives 7 - 7 % 5 = 5, so
                    // the labels read 6 to 10 and row page 7 (label 8) is loaded.
                    int baseValue = ((page) - (page % _pageButtonQty));

                    for (int i = 0; i < _paginatorHBox.Children.Length; i++)
                    {
                        (_paginatorHBox.Children[i] as Button).Label = (baseValue + 1 + i).ToString();
                    }
                    _dataGrid.ModifyList(LoadPage(page));

                }
            }
        }
        #endregion
    }
}
