/*
 * Shows one shared modal dialog that lays board numbers out as pages of buttons. A side menu
 * switches between all authorized boards, one zone's number range, and the open, free or employee
 * board lists held in GlobalVars. LoadListOfTables or a menu handler first turns the chosen source
 * into _listOfTables, a list of pages sized to the grid. PopulateTable(int) then rebuilds the grid
 * for one page and reapplies zone-button visibility. A board click either hands the number to
 * MainWindow.SetBoardNumber or, while GetTableNumber runs the dialog, stores it for that caller;
 * an optional ten-second timer reloads board data and redraws the current page.
 */
using System;
using System.Collections.Generic;
using Gdk;
using Gtk;
using System.Linq;
using RalnoRa.Utils;
using System.IO;
using System.Timers;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using Timer = System.Timers.Timer;
using Window = Gtk.Window;

namespace XRest
{
    public class TablesDG
    {
        /// <summary>
        /// Shared instance that GetInstance reuses when a parent window is given, instead of
        /// building a new dialog.
        /// </summary>
        public static TablesDG Instance { get; private set; }

        private HBox _hbox;
        private VBox _vbox;
        private Fixed _mainFixed;
        private Gtk.Image _mainImage;
        private Table _table;

        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Window the dialog was opened from. A FamiXDG parent is restored on exit or after a
        /// selection; any other parent is only used as TransientFor.
        /// </summary>
        private Window _parentView;

        /// <summary>
        /// Static busy flag, shared by every instance, that PopulateTable(int) sets while it swaps
        /// the grid; a second rebuild waits in a sleep loop until it clears.
        /// </summary>
        private static bool _eventControl;

        /// <summary>
        /// The menu buttons are static, so a new instance built by GetInstance overwrites the
        /// previous instance's references; _buttonZones ends up holding the last zone button
        /// created.
        /// </summary>
        private static ButtonXD _buttonArrowUp;
        private static ButtonXD _buttonArrowDown;
        private static ButtonXD _buttonExit;
        private static ButtonXD _buttonFreeTables;
        private static ButtonXD _buttonOpenTables;
        private static ButtonXD _buttonEmployeeTables;
        private static ButtonXD _buttonZones;
        private static ButtonXD _buttonAllZones;
        private ButtonXD _btnAutoUpdate;
        /// <summary>
        /// Fires every 10 seconds while enabled. DisableUpdate only clears Enabled, so GetInstance
        /// can resume the same timer, while ButtonAutoUpdateClick stops it and drops it.
        /// </summary>
        private Timer _timerUpdate;

        /// <summary>
        /// Pages of board numbers: each inner list holds at most _maxbut numbers and fills one
        /// grid, and its position is the page index used by the arrow buttons.
        /// </summary>
        private List<List<int>> _listOfTables;
        /// <summary>
        /// Records which source _listOfTables came from, so UpdateTables knows which list to
        /// reload; TABLES covers both a single zone and all authorized boards, told apart by
        /// _currentSelectedZone.
        /// </summary>
        private enum ZoneSelected
        {
            TABLES,
            OPEN,
            FREE,
            EMPLOYEE
        }
        /// <summary>
        /// Grid rows and columns come from the scaled 7 and 10, and _maxbut is their product, the
        /// page size for every pagination method; for example 7 rows by 10 columns gives 70 buttons
        /// per page.
        /// </summary>
        private int _lin;
        private int _col;
        private int _maxbut;
        /// <summary>
        /// Index of the page currently shown; the arrow handlers step from it and UpdateTables
        /// tries to stay on it.
        /// </summary>
        private int _lastPageIndex;
        private ZoneSelected _currentSelectedZoneType;
        /// <summary>
        /// Set only while a named zone is showing; null with type TABLES means all authorized
        /// boards are shown instead.
        /// </summary>
        private BoardZoneBE _currentSelectedZone;
        /// <summary>
        /// When ReturnTableNumberRequest is true, EventClick stores the clicked number here instead
        /// of calling SetBoardNumber, and GetTableNumber returns it.
        /// </summary>
        private int SelectedTableNumber { get; set; }
        private bool ReturnTableNumberRequest { get; set; }
        public Gtk.Dialog Dialog;

        /// <summary>
        /// With no instance yet, or with a null parentWindow, a fresh dialog is built and replaces
        /// Instance. With a parent window, the existing dialog is hidden, moved under that parent
        /// and reloaded for parameter at page 0. It is then reset to normal click mode and shown
        /// again, and a paused timer is re-enabled.
        /// </summary>
        public static TablesDG GetInstance(String parameter, Window parentWindow)
        {
            if (Instance == null)
            {
                Instance = new TablesDG(ItemsSelectionWT.GetInstance().mainWindow, parameter, parentWindow);
            }
            else if (parentWindow != null)
            {
                Instance.Dialog.HideAll();
                Instance.Dialog.Reparent(parentWindow);
                Instance._parentView = parentWindow;
                // A FamiXDG parent is hidden while the tables dialog is up; OnButtonExitClicked
                // and EventClick show it again, or reload page 1003, on the way out.
                if (parentWindow.GetType().Equals(typeof(FamiXDG)))
                {
                    Instance._parentView = parentWindow;
                    parentWindow.HideAll();
                }
                Instance.LoadListOfTables(parameter);
                Instance.PopulateTable(0);
                Instance.ResetTableRequest();
                Instance.ShowAll();
                if (Instance._timerUpdate != null) Instance._timerUpdate.Enabled = true;
            }
            else
            {
                Instance = new TablesDG(ItemsSelectionWT.GetInstance().mainWindow, parameter, parentWindow);
            }
            return Instance;
        }

        /// <summary>
        /// _parentView must be set before CreateWidgets, which reads it to decide on TransientFor.
        /// The menu and the first page are built only when LoadListOfTables produced a list.
        /// </summary>
        private TablesDG(MainWindow parent, string parameter, Window parentView)
        {
            _mainWindow = parent;
            _parentView = parentView;

            CreateWidgets(parent);
            LoadListOfTables(parameter);
            if (_listOfTables != null)
            {
                PopulateMenu();
                PopulateTable(0);

                ShowAll();
                Dialog.Modal = true;
                // Closing the window only hides it and pauses the timer, so GetInstance can show
                // the same dialog again; setting RetVal to true stops GTK from destroying it.
                Dialog.DeleteEvent += (o, args) =>
                {
                    DisableUpdate();
                    ResetTableRequest();
                    Dialog.HideAll();
                    args.RetVal = true; /* avoid destroy window */
                };
            }
            else
            {
                MessageDG.ShowExclamation(null, Constant.ApplicationName, Language.Translate(12114));
            }

            /* auto update TablesDG */
            if (!GlobalVars.GlobalAutoUpdateTables) return;
            // The timer is created here only when auto update is on at construction. Its Elapsed
            // handler runs on a thread-pool thread, which is why TimerUpdate passes the work to
            // the GTK thread.
            _timerUpdate = new Timer(10000);
            _timerUpdate.Elapsed += TimerUpdate;
            _timerUpdate.Start();
        }

        private void CreateWidgets(Window parent)
        {
            // The default VBox is removed so a Fixed container can be the only child. The optional
            // background image sits at 0,0 and the HBox holding the grid and the menu is placed
            // over it at 2,2.
            Dialog = new Dialog("", parent, DialogFlags.Modal);
            Dialog.Name = "TablesDGDialog";
            Dialog.Remove(Dialog.VBox);
            Dialog.WidthRequest = ViewUtils.scale(1024);
            Dialog.HeightRequest = ViewUtils.scaleHeight(768);
            Dialog.Decorated = false;
            Dialog.BorderWidth = 0;
            Dialog.Gravity = Gdk.Gravity.NorthEast;
            Dialog.TypeHint = Gdk.WindowTypeHint.Dialog;
            Dialog.WindowPosition = WindowPosition.CenterAlways;
            // A FamiXDG parent is hidden rather than stacked over, so the dialog is made transient
            // only for other parent types.
            if (_parentView != null && !_parentView.GetType().Equals(typeof(FamiXDG)))
            {
                Dialog.TransientFor = _parentView;
            }
            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                Dialog.Fullscreen();
            }
            _hbox = new HBox(false, 0);
            _hbox.WidthRequest = ViewUtils.scale(1024);
            _hbox.HeightRequest = ViewUtils.scaleHeight(768);
            _hbox.Spacing = 2;
            _hbox.BorderWidth = 2;
            // Placeholder grid so that _hbox always holds a table for PopulateTable(int) to
            // remove; its rows and columns use the same scaled 7 and 10 as _lin and _col.
            _table = new Table((uint)ViewUtils.scaleHeight(7), (uint)ViewUtils.scale(10), true);
            _table.BorderWidth = 2;
            _table.RowSpacing = 2;
            _table.ColumnSpacing = 2;
            _table.WidthRequest = ViewUtils.scale(924);
            _table.HeightRequest = ViewUtils.scaleHeight(768);
            _hbox.PackStart(_table);
            _lin = ViewUtils.scaleHeight(7);
            _col = ViewUtils.scale(10);
            _maxbut = _lin * _col;
            _vbox = new VBox(false, ViewUtils.scale(5));
            _vbox.WidthRequest = ViewUtils.scale(100);
            _vbox.HeightRequest = ViewUtils.scaleHeight(768);
            _vbox.Spacing = 2;
            _vbox.BorderWidth = 2;
            // The menu column is packed at the end without expanding, which leaves the rest of the
            // width to the grid.
            _hbox.PackEnd(_vbox, false, false, 0);
            _mainFixed = new Fixed();
            _mainFixed.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            _mainImage = new Gtk.Image();
            string imagePath = Constant.PathImageTables + "background.png";
            // Without background.png the dialog simply has no background image; nothing else
            // depends on it.
            if (File.Exists(imagePath))
            {
                _mainImage.Pixbuf = new Pixbuf(imagePath, ViewUtils.scale(1024), ViewUtils.scaleHeight(768), false);
                _mainFixed.Put(_mainImage, 0, 0);
            }
            _mainFixed.Put(_hbox, ViewUtils.scale(2), ViewUtils.scaleHeight(2));
            Dialog.Add(_mainFixed);
        }

        /// <summary>
        /// Maps parameter to a board source. Empty or "0" gives all authorized boards, falling back
        /// to the employee list when none are authorized; "1" or "4" gives the employee list, "2"
        /// the open list and "3" the free list. Texts 12116 to 12118 select the same three lists by
        /// their translated names. Any other text is tried as a zone description; if no zone
        /// matches, the whole range from 1 to the highest zone end is shown without authorization
        /// filtering.
        /// </summary>
        private void LoadListOfTables(string parameter)
        {
            _currentSelectedZone = null;
            if (string.IsNullOrEmpty(parameter) || parameter.Equals("0"))
            {
                _listOfTables = GetAllAuthorizedTables();
                _currentSelectedZoneType = ZoneSelected.TABLES;
                if (_listOfTables.Count != 0) return;
                _listOfTables = PopulateListTable(GlobalVars.GlobalListEmployeeBoards);
                _currentSelectedZoneType = ZoneSelected.EMPLOYEE;
                return;
            }
            else if (parameter.Equals("1") || parameter.Equals(Language.Translate(12116)))
            {
                _listOfTables = PopulateListTable(GlobalVars.GlobalListEmployeeBoards);
                _currentSelectedZoneType = ZoneSelected.EMPLOYEE;
                return;
            }
            else if (parameter.Equals("2") || parameter.Equals(Language.Translate(12117)))
            {
                _listOfTables = PopulateListTable(GlobalVars.GlobalListOpenBoards);
                _currentSelectedZoneType = ZoneSelected.OPEN;
                return;
            }
            else if (parameter.Equals("3") || parameter.Equals(Language.Translate(12118)))
            {
                _listOfTables = PopulateListTable(GlobalVars.GlobalListFreeBoards);
                _currentSelectedZoneType = ZoneSelected.FREE;
                return;
            }
            else if (parameter.Equals("4"))
            {
                _listOfTables = PopulateListTable(GlobalVars.GlobalListEmployeeBoards);
                _currentSelectedZoneType = ZoneSelected.EMPLOYEE;
                return;
            }
            else if (GetBoardZoneOnList(parameter) != null)
            {
                _currentSelectedZone = GetBoardZoneOnList(parameter);
                _listOfTables = PopulateListTable(_currentSelectedZone);
            }
            else
            {
                _listOfTables = PopulateListTable(GetTmpAllZone());
            }
            _currentSelectedZoneType = ZoneSelected.TABLES;
        }

        /// <summary>
        /// Expects index to be a valid page of _listOfTables, and the callers check the bounds;
        /// with no pages an empty grid is shown instead.
        /// </summary>
        private void PopulateTable(int index)
        {
            while (_eventControl)
            {
                Thread.Sleep(10);
            }
            _eventControl = true;
            _lastPageIndex = index;
            // The old grid is removed and destroyed before the new one is packed, so its board
            // buttons and their click handlers go with it.
            _hbox.Remove(_table);
            _table.Destroy();
            _table = _listOfTables != null && _listOfTables.Count > 0 ? GetTableFrom(_listOfTables[index]) : new Table((uint)ViewUtils.scaleHeight(7), (uint)ViewUtils.scale(10), true);
            _hbox.PackStart(_table);
            _hbox.ShowAll();
            // ShowAll also reruns PopulateAuthorizedZones, because Dialog.ShowAll makes hidden
            // zone buttons visible again.
            ShowAll();
            _eventControl = false;
        }

        /// <summary>
        /// Fills the grid row by row, with the column wrapping at the scaled 10. With 10 columns
        /// the 23rd number (position 22) lands in row 2, column 2, counting from 0.
        /// </summary>
        private Table GetTableFrom(List<int> listOfTables)
        {
            Table table = new Table((uint)ViewUtils.scaleHeight(7), (uint)ViewUtils.scale(10), true);
            uint lin = 0;
            uint col = 0;
            foreach (int number in listOfTables)
            {
                table.Attach(GetButtonOfBoard(number), col, col + 1, lin, lin + 1);
                col++;
                if (col >= ViewUtils.scale(10))
                {
                    col = 0;
                    lin++;
                }
            }
            return table;
        }

        private ButtonBoardWT GetButtonOfBoard(int number)
        {
            SaleZoneAreaObjectBE boardToPayment = null;
            // The scan stops as soon as an Id larger than number is seen, so it relies on
            // GlobalListBoardsBD being ordered by ascending Id; a board listed after that point is
            // treated as missing.
            if (GlobalVars.GlobalListBoardsBD != null)
            {
                foreach (SaleZoneAreaObjectBE saleZoneAreaObjectBE in GlobalVars.GlobalListBoardsBD)
                {
                    if (saleZoneAreaObjectBE.Id == number)
                    {
                        boardToPayment = saleZoneAreaObjectBE;
                        break;
                    }

                    if (saleZoneAreaObjectBE.Id > number)
                    {
                        break;
                    }
                }
            }

            // A board with no stored record still gets a button, labelled with its number and with
            // every other field left at its default.
            if (boardToPayment == null)
            {
                boardToPayment = new SaleZoneAreaObjectBE();
                boardToPayment.Id = number;
                boardToPayment.Description = number.ToString();
            }
            var bt = new ButtonBoardWT(boardToPayment.Id, boardToPayment.Total, (BoardStatus)boardToPayment.Status,
                boardToPayment.Description, boardToPayment.LoginDate, boardToPayment.LogoutDate, boardToPayment.InitialUser);
            bt.OnButtonClick += EventClick;
            // Inactive boards stay on the grid but cannot be clicked.
            bt.Sensitive = !boardToPayment.Inactive;
            return bt;
        }

        /// <summary>
        /// Builds the right-hand menu from top to bottom: up arrow, all zones, one button per board
        /// zone, open, free, employee, down arrow, exit and the auto-update toggle. The arrows,
        /// exit and toggle keep fixed heights, while the list buttons expand to share the remaining
        /// height.
        /// </summary>
        private void PopulateMenu()
        {
            Pixbuf pixbufButton = new Pixbuf(Constant.PathImageTables + "arrow_up.png", ViewUtils.scale(46), ViewUtils.scaleHeight(46));
            Pixbuf pixbufBackground = null;
            _buttonArrowUp = new ButtonXD();
            _buttonArrowUp.BackgroundPixbuf = pixbufBackground;
            _buttonArrowUp.Image = pixbufButton;
            _buttonArrowUp.LabelPosition = ButtonXD.Position.Center;
            _buttonArrowUp.ButtonBorder = 1;
            _buttonArrowUp.WidthRequest = ViewUtils.scale(100);
            _buttonArrowUp.HeightRequest = ViewUtils.scaleHeight(60);
            _buttonArrowUp.Clicked += OnButtonArrowUpClicked;
            _vbox.PackStart(_buttonArrowUp, false, false, 1);

            /* All zones */
            _buttonAllZones = new ButtonXD();
            _buttonAllZones.BackgroundPixbuf = pixbufBackground;
            _buttonAllZones.LabelPosition = ButtonXD.Position.Center;
            _buttonAllZones.ButtonBorder = 1;
            _buttonAllZones.Label = Language.Translate(12115);
            _buttonAllZones.Clicked += OnButtonAllTablesClicked;
            _vbox.PackStart(_buttonAllZones, true, true, 1);

            /* Zones */
            foreach (var boardZoneBE in GlobalVars.GlobalListBoardZone)
            {
                // Every zone button shares OnClick, which finds its zone by the button label. Two
                // zones whose descriptions differ only in case or surrounding spaces both resolve
                // to the first one.
                _buttonZones = new ButtonXD();
                _buttonZones.BackgroundPixbuf = pixbufBackground;
                _buttonZones.LabelPosition = ButtonXD.Position.Center;
                _buttonZones.ButtonBorder = 1;
                _buttonZones.Label = boardZoneBE.Description;
                _buttonZones.Clicked += OnClick;
                _vbox.PackStart(_buttonZones, true, true, 1);
            }

            /* Open zone */
            _buttonOpenTables = new ButtonXD();
            _buttonOpenTables.BackgroundPixbuf = pixbufBackground;
            _buttonOpenTables.LabelPosition = ButtonXD.Position.Center;
            _buttonOpenTables.ButtonBorder = 1;
            _buttonOpenTables.Label = Language.Translate(12117);
            _buttonOpenTables.Clicked += OnButtonOpenTablesClicked;
            _vbox.PackStart(_buttonOpenTables, true, true, 1);

            /* Free zone */
            _buttonFreeTables = new ButtonXD();
            _buttonFreeTables.BackgroundPixbuf = pixbufBackground;
            _buttonFreeTables.LabelPosition = ButtonXD.Position.Center;
            _buttonFreeTables.ButtonBorder = 1;
            _buttonFreeTables.Label = Language.Translate(12118);
            _buttonFreeTables.Clicked += OnButtonFreeTablesClicked;
            _vbox.PackStart(_buttonFreeTables, true, true, 1);
            /* Employee zone */
            pixbufButton = new Pixbuf(Constant.PathImageTables + "employee.png", ViewUtils.scale(46), ViewUtils.scaleHeight(46));
            _buttonEmployeeTables = new ButtonXD();
            _buttonEmployeeTables.BackgroundPixbuf = pixbufBackground;
            _buttonEmployeeTables.LabelPosition = ButtonXD.Position.Center;
            _buttonEmployeeTables.ButtonBorder = 1;
            _buttonEmployeeTables.Image = pixbufButton;
            _buttonEmployeeTables.Clicked += OnButtonEmployeeTablesClicked;
            _vbox.PackStart(_buttonEmployeeTables, true, true, 1);

            pixbufButton = new Pixbuf(Constant.PathImageTables + "arrow_down.png", ViewUtils.scale(46), ViewUtils.scaleHeight(46));
            _buttonArrowDown = new ButtonXD();
            _buttonArrowDown.BackgroundPixbuf = pixbufBackground;
            _buttonArrowDown.LabelPosition = ButtonXD.Position.Center;
            _buttonArrowDown.ButtonBorder = 1;
            _buttonArrowDown.Image = pixbufButton;
            _buttonArrowDown.HeightRequest = ViewUtils.scaleHeight(60);
            _buttonArrowDown.Clicked += OnButtonArrowDownClicked;
            _vbox.PackStart(_buttonArrowDown, false, false, 1);

            pixbufButton = new Pixbuf(Constant.PathImageTables + "close.png", ViewUtils.scale(46), ViewUtils.scaleHeight(46));
            _buttonExit = new ButtonXD();
            _buttonExit.BackgroundPixbuf = pixbufBackground;
            _buttonExit.LabelPosition = ButtonXD.Position.Center;
            _buttonExit.ButtonBorder = 1;
            _buttonExit.Image = pixbufButton;
            _buttonExit.HeightRequest = ViewUtils.scaleHeight(60);
            _buttonExit.Clicked += OnButtonExitClicked;
            _vbox.PackStart(_buttonExit, false, false, 1);
            // The toggle image reflects the current GlobalAutoUpdateTables value, and
            // ButtonAutoUpdateClick swaps it.
            pixbufButton = GlobalVars.GlobalAutoUpdateTables ? new Pixbuf(Constant.PathImageTables + "autoupdate_on.png", ViewUtils.scale(90), ViewUtils.scaleHeight(46)) :
                    new Pixbuf(Constant.PathImageTables + "autoupdate_off.png", ViewUtils.scale(90), ViewUtils.scaleHeight(46));
            _btnAutoUpdate = new ButtonXD();
            _btnAutoUpdate.BackgroundPixbuf = pixbufBackground;
            _btnAutoUpdate.LabelPosition = ButtonXD.Position.Center;
            _btnAutoUpdate.ButtonBorder = 1;
            _btnAutoUpdate.Image = pixbufButton;
            _btnAutoUpdate.HeightRequest = ViewUtils.scaleHeight(60);
            _btnAutoUpdate.Clicked += ButtonAutoUpdateClick;
            _vbox.PackStart(_btnAutoUpdate, false, false, 1);
        }

        /// <summary>
        /// Hides each zone button whose zone the current employee or this terminal may not use,
        /// testing both against the zone's InitialValue, and shows it otherwise. Buttons are
        /// matched to zones by trimmed label text; buttons with no matching zone, and the all-zones
        /// entry, are left as they are.
        /// </summary>
        private void PopulateAuthorizedZones()
        {
            UserBE userBE = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
            foreach (var item in _vbox)
            {
                // Only exact ButtonXD instances are considered. The board grid lives in _hbox, not
                // _vbox, so board buttons are never touched here.
                if (item.GetType() != typeof(ButtonXD)) continue;
                foreach (var boardZoneBE in GlobalVars.GlobalListBoardZone)
                {
                    if (Language.Translate(12115).Trim() == boardZoneBE.Description.Trim() || !(item as ButtonXD).Label.Trim().Equals(boardZoneBE.Description.Trim())) continue;
                    if (!Function.ValidateZoneBoardEmployee(userBE, boardZoneBE.InitialValue) || !Function.ValidateZoneBoardTerminal(boardZoneBE.InitialValue))
                    {
                        (item as ButtonXD).Visible = false;
                    }
                    else
                    {
                        (item as ButtonXD).Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Order matters: PopulateAuthorizedZones must run after Dialog.ShowAll, or the hidden zone
        /// buttons would be shown again.
        /// </summary>
        private void ShowAll()
        {
            Dialog.ShowAll();
            PopulateAuthorizedZones();
        }

        private void OnButtonArrowUpClicked(ButtonXD button)
        {
            int index = _lastPageIndex;
            if (index > 0)
            {
                PopulateTable(index - 1);
            }
        }

        private void OnButtonArrowDownClicked(ButtonXD button)
        {
            int index = _lastPageIndex;
            // With no pages Count - 1 is -1, so the down arrow does nothing.
            if (index < _listOfTables.Count - 1)
            {
                PopulateTable(index + 1);
            }
        }

        /// <summary>
        /// Pauses auto update and hides the dialog. Only a FamiXDG parent is restored, either by
        /// reloading page 1003 when that is the initial page or by showing the existing FamiXDG.
        /// </summary>
        private void OnButtonExitClicked(ButtonXD button)
        {
            DisableUpdate();
            Dialog.HideAll();

            if (_parentView == null) return;
            if (!_parentView.GetType().Equals(typeof(FamiXDG))) return;

            if (GlobalVars.GlobalInitialPageNumber == 1003)
            {
                ItemsSelectionWT.GetInstance().LoadPage(1003, "1");
            }
            else if (ItemsSelectionWT.GetInstance().famiXDG != null)
            {
                ItemsSelectionWT.GetInstance().famiXDG.ShowAll();
            }
        }

        /// <summary>
        /// The open, employee and free handlers differ only in the global list they page. Each one
        /// clears the zone and starts at page 0, so _lastPageIndex cannot point past the new list.
        /// </summary>
        private void OnButtonOpenTablesClicked(ButtonXD button)
        {
            _currentSelectedZone = null;
            _currentSelectedZoneType = ZoneSelected.OPEN;
            _listOfTables = PopulateListTable(GlobalVars.GlobalListOpenBoards);
            PopulateTable(0);
        }

        private void OnButtonEmployeeTablesClicked(ButtonXD button)
        {
            _currentSelectedZone = null;
            _currentSelectedZoneType = ZoneSelected.EMPLOYEE;
            _listOfTables = PopulateListTable(GlobalVars.GlobalListEmployeeBoards);
            PopulateTable(0);
        }

        private void OnButtonFreeTablesClicked(ButtonXD button)
        {
            _currentSelectedZone = null;
            _currentSelectedZoneType = ZoneSelected.FREE;
            _listOfTables = PopulateListTable(GlobalVars.GlobalListFreeBoards);
            PopulateTable(0);
        }

        private void OnButtonAllTablesClicked(ButtonXD button)
        {
            _currentSelectedZone = null;
            _currentSelectedZoneType = ZoneSelected.TABLES;
            _listOfTables = GetAllAuthorizedTables();
            PopulateTable(0);
        }

        /// <summary>
        /// Walks board numbers from 1 to the highest FinalValue of all zones and collects a record
        /// for each number in a zone that the employee and the terminal may use, then pages that
        /// list. Any exception is logged and an empty list of pages is returned.
        /// </summary>
        private List<List<int>> GetAllAuthorizedTables()
        {
            try
            {
                BoardZoneBE tmpAllZone = GetTmpAllZone();
                List<SaleZoneAreaObjectBE> list = new List<SaleZoneAreaObjectBE>();
                if (tmpAllZone == null)
                {
                    return PopulateListTable(list);
                }

                BoardZoneBE boardZoneBE = MainWindow.GetZoneByBoardNumber(tmpAllZone.InitialValue);
                // Numbers that belong to no zone are skipped, and the walk picks up the next zone
                // where its range begins.
                for (int i = 1; i <= tmpAllZone.FinalValue; i++)
                {
                    if (boardZoneBE == null) boardZoneBE = MainWindow.GetZoneByBoardNumber(i);
                    if (boardZoneBE == null) continue;
                    /* Checa se pula para a proxima zona */
                    if (i == boardZoneBE.InitialValue)
                    {
                        /* Verifica se usuario autorizado na zona */
                        if (!Function.ValidateZoneBoardEmployee(GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber), i)
                            || !Function.ValidateZoneBoardTerminal(i))
                        {
                            // Skips a whole zone: i jumps to the zone's FinalValue, so the loop
                            // increment lands on the next number, and the next zone is looked up
                            // there. For example, zones 1–10, 11–20 and 21–30 with only 11–20
                            // refused give boards 1–10 and 21–30.
                            i = boardZoneBE.FinalValue;
                            if (i < tmpAllZone.FinalValue) boardZoneBE = MainWindow.GetZoneByBoardNumber(boardZoneBE.FinalValue + 1);
                            continue;
                        }
                    }

                    /* Troca Zona */
                    if (i == boardZoneBE.FinalValue)
                    {
                        // Reaching a zone's last number moves on to the zone that starts right
                        // after it, so the InitialValue check above matches on the next iteration.
                        boardZoneBE = MainWindow.GetZoneByBoardNumber(boardZoneBE.FinalValue + 1);
                    }

                    // Live board data from GlobalListBoardsBD is preferred, with
                    // GlobalListAllBoards as the fallback for numbers not found there.
                    SaleZoneAreaObjectBE item = GlobalVars.GlobalListBoardsBD.FirstOrDefault(x => x.Id == i) ?? GlobalVars.GlobalListAllBoards.FirstOrDefault(x => x.Id == i);
                    list.Add(item);
                }
                return PopulateListTable(list);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return new List<List<int>>();
        }

        /// <summary>
        /// Zone buttons land here and the zone is found by the button's label; an unknown label
        /// leaves _currentSelectedZone null and shows an empty grid.
        /// </summary>
        private void OnClick(ButtonXD sender)
        {
            _currentSelectedZoneType = ZoneSelected.TABLES;
            _currentSelectedZone = GetBoardZoneOnList(sender.Label.Trim());
            _listOfTables = PopulateListTable(_currentSelectedZone);
            PopulateTable(0);
        }

        /// <summary>
        /// Pages a zone's consecutive number range, and length is the page count rounded up. With a
        /// page size of 70 and a zone of 101–250, length is (149 + 70) / 70 = 3, giving pages
        /// 101–170, 171–240 and 241–250. A null zone gives no pages.
        /// </summary>
        private List<List<int>> PopulateListTable(BoardZoneBE board)
        {
            List<List<int>> list = new List<List<int>>();
            if (board != null)
            {
                int length = ((board.FinalValue - board.InitialValue) + _maxbut) / _maxbut;
                int min = board.InitialValue;
                // The first page ends at FinalValue when the zone fits in one page; otherwise it
                // ends after _maxbut numbers.
                int max = board.FinalValue - board.InitialValue < _maxbut ? (board.InitialValue) + (board.FinalValue - board.InitialValue) : (board.InitialValue) + (_maxbut - 1);
                max = max > GlobalVars.GlobalMaxBoardNumber ? GlobalVars.GlobalMaxBoardNumber : max;
                for (int i = 0; i < length; i++)
                {
                    List<int> t = PopulateTable(min, max);
                    list.Add(t);
                    min = max + 1;
                    max = min + (_maxbut - 1) < board.FinalValue ? min + (_maxbut - 1) : board.FinalValue;
                    // Page ends are clamped to GlobalMaxBoardNumber, and paging stops once a page
                    // would start past that limit, so such a zone gets fewer pages than length.
                    if (min > GlobalVars.GlobalMaxBoardNumber) break;
                    max = max > GlobalVars.GlobalMaxBoardNumber ? GlobalVars.GlobalMaxBoardNumber : max;
                }
            }

            return list;
        }

        /* Sequencia especifica */
        private List<int> PopulateTable(int min, int max)
        {
            List<int> list = new List<int>();
            for (int i = min; i <= max; i++)
            {
                list.Add(i);
            }
            return list;
        }

        /// <summary>
        /// Pages an arbitrary board list by position rather than by board number, keeping the
        /// list's order. length rounds up: 150 boards with a page size of 70 give (150 + 69) / 70 =
        /// 3 pages, covering positions 0–69, 70–139 and 140–149. An empty list gives 0 pages.
        /// </summary>
        public List<List<int>> PopulateListTable(List<SaleZoneAreaObjectBE> listBoards)
        {
            if (listBoards == null) return new List<List<int>>();
            List<List<int>> list = new List<List<int>>();
            int length = (listBoards.Count + (_maxbut - 1)) / _maxbut;
            int min = 0;
            int max = listBoards.Count - 1 < _maxbut - 1 ? listBoards.Count - 1 : _maxbut - 1;
            for (int i = 0; i < length; i++)
            {
                List<int> t = PopulateTable(min, max, listBoards);
                list.Add(t);
                min = max + 1;
                max = min + (_maxbut - 1) < listBoards.Count - 1 ? min + (_maxbut - 1) : listBoards.Count - 1;
            }

            return list;
        }

        /* Sequencia pelo item da lista */
        private List<int> PopulateTable(int min, int max, List<SaleZoneAreaObjectBE> listBoards)
        {
            List<int> list = new List<int>();
            if (listBoards == null) return list;
            for (int i = min; i <= max; i++)
            {
                list.Add(listBoards[i].Id);
            }
            return list;
        }

        /// <summary>
        /// Matches the zone description case-insensitively with whitespace trimmed and returns the
        /// first zone found; any exception, such as a null zone list, yields null.
        /// </summary>
        private BoardZoneBE GetBoardZoneOnList(string zone)
        {
            try
            {
                return GlobalVars.GlobalListBoardZone.Find(l => l.Description.Trim().ToUpper() == zone.Trim().ToUpper());
            }
            catch (Exception)
            {
                return null;
            }
        }

        private BoardZoneBE GetBoardZoneOnList(int first, int last)
        {
            try
            {
                return GlobalVars.GlobalListBoardZone.Find(l => l.InitialValue == first);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// A user who lacks both table-selection permissions gets a message and the dialog stays
        /// open; if the current employee is not found, the check is skipped.
        /// </summary>
        private void EventClick(int number)
        {
            try
            {
                UserBE userBE = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == GlobalVars.GlobalEmployeeNumber);
                if (userBE != null && !Function.ValidatePermission(userBE, "xdpos_operations_tableselection") && !Function.ValidatePermission(userBE, Permission._1101))
                {
                    MessageDG.ShowExclamation(_mainWindow, Constant.ApplicationName, Language.Translate(57));
                    return;
                }

                DisableUpdate();
                Dialog.HideAll();
                // In GetTableNumber mode the number is only stored. Hiding the dialog above ends
                // the Dialog.Run loop, so GetTableNumber can return it.
                if (ReturnTableNumberRequest)
                {
                    SelectedTableNumber = number;
                }
                else if (!_mainWindow.SetBoardNumber(number, false, true, null))
                {
                    // If SetBoardNumber refuses the board, the dialog stays hidden and the FamiXDG
                    // parent is not restored.
                    return;
                }

                // Restores the parent the same way OnButtonExitClicked does.
                if (_parentView == null) return;
                if (!_parentView.GetType().Equals(typeof(FamiXDG))) return;

                if (GlobalVars.GlobalInitialPageNumber == 1003)
                {
                    ItemsSelectionWT.GetInstance().LoadPage(1003, "1");
                }
                else if (ItemsSelectionWT.GetInstance().famiXDG != null)
                {
                    ItemsSelectionWT.GetInstance().famiXDG.ShowAll();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(_mainWindow, Constant.ApplicationName, ex.Message);
            }
        }

        /// <summary>
        /// Removes the toggle button, rebuilds it with the matching image and appends it to the end
        /// of _vbox, where it sat before. Turning auto update off stops and drops the timer.
        /// Turning it on creates a new 10-second timer, so GetInstance has a timer to re-enable
        /// later.
        /// </summary>
        private void ButtonAutoUpdateClick(ButtonXD sender)
        {
            _vbox.Remove(_btnAutoUpdate);
            Pixbuf pixbufBackground = null;
            if (GlobalVars.GlobalAutoUpdateTables)
            {
                GlobalVars.GlobalAutoUpdateTables = false;
                DisableUpdate();
                if (_timerUpdate != null)
                {
                    _timerUpdate.Stop();
                    _timerUpdate = null;
                    GlobalVars.GlobalAutoUpdateTables = false;
                }
                Pixbuf pixbufButton;
                pixbufButton = new Pixbuf(Constant.PathImageTables + "autoupdate_off.png", ViewUtils.scale(90), ViewUtils.scaleHeight(46));
                _btnAutoUpdate = new ButtonXD();
                _btnAutoUpdate.BackgroundPixbuf = pixbufBackground;
                _btnAutoUpdate.LabelPosition = ButtonXD.Position.Center;
                _btnAutoUpdate.ButtonBorder = 1;
                _btnAutoUpdate.Image = pixbufButton;
                _btnAutoUpdate.Clicked += ButtonAutoUpdateClick;
            }
            else
            {
                GlobalVars.GlobalAutoUpdateTables = true;
                Pixbuf pixbufButton = new Pixbuf(Constant.PathImageTables + "autoupdate_on.png", ViewUtils.scale(90), ViewUtils.scaleHeight(46));
                _btnAutoUpdate = new ButtonXD();
                _btnAutoUpdate.BackgroundPixbuf = pixbufBackground;
                _btnAutoUpdate.LabelPosition = ButtonXD.Position.Center;
                _btnAutoUpdate.ButtonBorder = 1;
                _btnAutoUpdate.Image = pixbufButton;
                _btnAutoUpdate.Clicked += ButtonAutoUpdateClick;
                _timerUpdate = new Timer(10000);
                _timerUpdate.Elapsed += TimerUpdate;
                _timerUpdate.Start();
            }

            _vbox.Add(_btnAutoUpdate);
            _btnAutoUpdate.ShowAll();
        }

        /// <summary>
        /// GTK widgets must be touched only from the main loop thread, so the timer's thread-pool
        /// callback queues UpdateTables through Application.Invoke.
        /// </summary>
        private void TimerUpdate(object senderx, ElapsedEventArgs ex)
        {
            Application.Invoke((s, e) => { UpdateTables(); });
        }

        /// <summary>
        /// Reloads board records into GlobalListBoardsBD so the rebuilt buttons show current totals
        /// and statuses, then rebuilds the pages for the current source. The open and free lists
        /// are reloaded only when the current employee is found; otherwise the old pages are kept.
        /// </summary>
        public void UpdateTables()
        {
            /* Atualiza mesas que estao no pedido */
            GlobalVars.GlobalListBoardsBD = SaleZoneAreaObjectBO.GetInstance().GetAllSaleZoneAreaObjectFaster();
            switch (_currentSelectedZoneType)
            {
                case ZoneSelected.OPEN:
                    UserBE user = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
                    if (user != null)
                    {
                        GlobalVars.GlobalListOpenBoards = TablesBO.GetInstance().LoadListOpenBoards(user);
                        _listOfTables = PopulateListTable(GlobalVars.GlobalListOpenBoards);
                    }
                    break;

                case ZoneSelected.FREE:
                    UserBE userx = MainWindow.GetUserOnGlobalListEmployee(GlobalVars.GlobalEmployeeNumber);
                    if (userx != null)
                    {
                        GlobalVars.GlobalListFreeBoards = TablesBO.GetInstance().LoadListFreeBoards(userx);
                        _listOfTables = PopulateListTable(GlobalVars.GlobalListFreeBoards);
                    }
                    break;

                case ZoneSelected.EMPLOYEE:
                    GlobalVars.GlobalListEmployeeBoards = TablesBO.GetInstance().LoadListEmployeeBoards();
                    _listOfTables = PopulateListTable(GlobalVars.GlobalListEmployeeBoards);
                    break;

                default:
                    _listOfTables = _currentSelectedZone != null ? PopulateListTable(_currentSelectedZone) : GetAllAuthorizedTables();
                    break;
            }
            // Stays on the same page if it still exists after the reload, otherwise returns to
            // page 0. For example, if page 2 was showing and only 2 pages remain, page 0 is shown.
            PopulateTable(_listOfTables == null || _lastPageIndex < _listOfTables.Count ? _lastPageIndex : 0);
        }

        /// <summary>
        /// Only pauses the timer; it stays allocated so GetInstance can enable it again.
        /// </summary>
        private void DisableUpdate()
        {
            if (_timerUpdate != null) _timerUpdate.Enabled = false;
        }

        /// <summary>
        /// Blocks in Dialog.Run until the dialog is hidden, then returns the stored number. If no
        /// board was clicked, it returns whatever SelectedTableNumber held, which ResetTableRequest
        /// sets to 0; ReturnTableNumberRequest stays true until ResetTableRequest runs.
        /// </summary>
        public int GetTableNumber()
        {
            ReturnTableNumberRequest = true;
            Dialog.Run();
            return SelectedTableNumber;
        }

        private void ResetTableRequest()
        {
            SelectedTableNumber = 0;
            ReturnTableNumberRequest = false;
        }

        /// <summary>
        /// Builds a synthetic zone covering 1 to the highest FinalValue of all zones. With no zones
        /// its FinalValue is 0, which yields no pages from PopulateListTable and an empty walk in
        /// GetAllAuthorizedTables.
        /// </summary>
        private BoardZoneBE GetTmpAllZone()
        {
            return new BoardZoneBE
            {
                Description = Language.Translate(12115),
                InitialValue = 1,
                FinalValue = GlobalVars.GlobalListBoardZone != null && GlobalVars.GlobalListBoardZone.Count > 0 ? GlobalVars.GlobalListBoardZone.Max(x => x.FinalValue) : 0
            };
        }
    }
}
