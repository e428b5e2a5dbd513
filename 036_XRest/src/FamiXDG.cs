/*
 * Shows a borderless window over the main sale screen for picking items by group. It has a top row
 * of buttons for top-level item groups, a second row for the children of the selected group, and a
 * sideways-scrolling grid of item buttons below. The constructor builds the widgets, wires the
 * barcode and shortcut mapper, and calls AddFamilies, which creates the top buttons and preselects
 * one through SetFirstFamilie. OnShown then clicks that button when its id is above zero. Every
 * group or subgroup click swaps the grid in the products viewport, taking it from the
 * groupItemsTable cache or building it with GenerateProductTable. Arrow buttons run a background
 * loop that nudges the header rows' scroll positions until released, and item clicks, barcodes and
 * shortcuts are passed to the main window.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;

namespace XRest
{
    /// <summary>
    /// Depends on the MainWindow passed to the constructor: it takes that window's position and
    /// sends barcodes, shortcut commands and chosen items to its commandReceiver and
    /// itemsSelectionWT.
    /// </summary>
    public class FamiXDG : Gtk.Window
    {
        /// <summary>
        /// Direction for MoveContent; LEFT_RIGHT raises a header row's scroll value and RIGHT_LEFT
        /// lowers it, and MoveContent acts on no other value.
        /// </summary>
        public enum MovingOrientation
        {
            TOP_DOWN,
            LEFT_RIGHT,
            RIGHT_LEFT
        }

        #region VIEW

        // FAMILIES CONTROLS

        private Fixed fxdMain;
        /// <summary>
        /// Turns key presses on this window into barcodes or shortcut commands; its events are
        /// wired in Behavoir.
        /// </summary>
        private KeyboardMapper keyboardMapper;
        private HBox hbxFirstLevelGroups;
        private HBox hbxSecondLevelGroups;
        private HBox hbox1;
        private HBox hbox2;
        private Gtk.Table tblMain;
        private Gtk.Table tblProducts;
        private XDctrButtonWT btnMoveRight;
        private XDctrButtonWT btnMoveLeft;
        private Gtk.Button btnFechar;
        private ScrolledWindow sWTitle;
        private ScrolledWindow sWSubTitle;
        private ScrolledWindow sWProducts;
        private VBox headerVBox;

        /// <summary>
        /// Id of the preselected top-level group. SetFirstFamilie overwrites the value parsed in
        /// the constructor, and OnShown clicks this group's button only when the id is above zero.
        /// </summary>
        int defaultGroupId;
        /// <summary>
        /// Position of the preselected button in the top row; multiplied by scale(110) it becomes
        /// the top row's scroll offset, so index 3 scrolls by scale(110) * 3.
        /// </summary>
        int defaultGroupIndex;
        /// <summary>
        /// Top-level group buttons keyed by group id, rebuilt by AddFamilies; OnShown treats a null
        /// or empty dictionary as no groups and closes the window.
        /// </summary>
        private Dictionary<int, FamilieButton> groupButtons;
        /// <summary>
        /// Cache of product grids keyed by group id. Each group's grid is built once and reattached
        /// on every later click; keyword search grids are never stored here.
        /// </summary>
        private Dictionary<int, Gtk.Table> groupItemsTable;
        /// <summary>
        /// True while the second header row shows subgroups. The scroll loops move that row instead
        /// of the top row while it is set, and clear it and hide the row once the row reaches an
        /// end.
        /// </summary>
        private bool subFamiliesActive = false;
        private MainWindow mainWindow;
        /// <summary>
        /// The most recent scroll loop thread; each arrow press replaces it with a new one.
        /// </summary>
        private Thread demoThread;
        /// <summary>
        /// Shared between the GTK thread and the scroll threads: arrow presses set it, releases
        /// clear it, and every running loop exits on its next pass once it is false.
        /// </summary>
        private bool isThreadMovingRunning = false;
        /// <summary>
        /// Top button whose Normal background shows the selection colour. Top button clicks
        /// dereference it to restore the old colour, so AddFamilies must set it through
        /// SetFirstFamilie before any click.
        /// </summary>
        private FamilieButton lastSelectedTopFamilie = null;
        /// <summary>
        /// Selected subgroup button; null until the first subgroup click, which then has no old
        /// colour to restore.
        /// </summary>
        private FamilieButton lastSelectedSubFamilie = null;
        /// <summary>
        /// Read from the terminal settings at the start of AddFamilies: whether group buttons, and
        /// item buttons, are ordered by description.
        /// </summary>
        private bool isItemGroupsAlphaSort;
        private bool isItemsAlphaSort;

        public bool hasFamiliesMenu = false;

        #endregion

        /// <summary>
        /// Lays out a Fixed holding a three-row table. Row 0 is the header, with the left arrow,
        /// the two scrolled header rows and a column holding the right arrow and keyboard button.
        /// Row 1 is the product grid and row 2 the close button. Both arrow buttons get Pressed and
        /// Released handlers at the end.
        /// </summary>
        protected virtual void Build()
        {
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(774);
            this.HeightRequest = ViewUtils.scaleHeight(630);
            this.Name = "ExchangeTable.FamiXDG";
            this.Title = "FAMIX";

            // Main ventana

            fxdMain = new Fixed();
            fxdMain.WidthRequest = ViewUtils.scale(774);
            fxdMain.HeightRequest = ViewUtils.scaleHeight(660);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fxdMain, ViewUtils.scale(774), ViewUtils.scaleHeight(660), false);

            // Create the table
            tblMain = new Gtk.Table(3, 1, false);
            tblMain.Name = "table1";
            tblMain.RowSpacing = (uint)6;
            tblMain.ColumnSpacing = (uint)6;
            tblMain.BorderWidth = (uint)0;

            this.hbox1 = new Gtk.HBox();
            this.hbox1.Name = "hbox1";

            // Container child hbox1.Gtk.Box+BoxChild
            this.btnMoveLeft = SkinUtilsUI.Button.GenerateSkinButton();
            this.btnMoveLeft.Image = new Gdk.Pixbuf(Constant.PathImageControls + "arrow_left.png", ViewUtils.scale(30), ViewUtils.scaleHeight(50));
            this.btnMoveLeft.WidthRequest = ViewUtils.scale(50);
            this.btnMoveLeft.CanFocus = true;
            this.btnMoveLeft.Name = "btnMoveLeft";
            this.hbox1.Add(this.btnMoveLeft);
            Gtk.Box.BoxChild w1 = ((Gtk.Box.BoxChild)(this.hbox1[this.btnMoveLeft]));
            w1.Position = 0;
            w1.Expand = false;
            w1.Fill = false;

            this.sWTitle = new Gtk.ScrolledWindow();
            this.sWTitle.HeightRequest = ViewUtils.scaleHeight(50);
            this.sWTitle.CanFocus = true;
            this.sWTitle.Name = "sWTitle";
            // Both header rows hide their scrollbars, so they move only when code sets their
            // Hadjustment.Value, as MoveContent and the startup scrolling do.
            this.sWTitle.VscrollbarPolicy = Gtk.PolicyType.Never;
            this.sWTitle.HscrollbarPolicy = Gtk.PolicyType.Never;

            Gtk.Viewport viewport35 = new Gtk.Viewport();
            viewport35.ModifyBg(Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
            viewport35.ShadowType = Gtk.ShadowType.None;

            this.hbxFirstLevelGroups = new Gtk.HBox();
            this.hbxFirstLevelGroups.Name = "hBoxFamis";
            this.hbxFirstLevelGroups.Spacing = 6;

            this.headerVBox = new VBox();
            this.headerVBox.HeightRequest = ViewUtils.scaleHeight(50);

            this.headerVBox.PackStart(this.hbxFirstLevelGroups);

            this.hbxSecondLevelGroups = new HBox();
            // Starts at height 1 so the empty subgroup row takes no space until a selected group
            // has children.
            this.hbxSecondLevelGroups.HeightRequest = 1;

            viewport35.Add(headerVBox);

            sWSubTitle = new ScrolledWindow();
            sWSubTitle.HeightRequest = ViewUtils.scaleHeight(50);
            sWSubTitle.CanFocus = true;
            sWSubTitle.Name = "sWSubTitle";
            sWSubTitle.VscrollbarPolicy = Gtk.PolicyType.Never;
            sWSubTitle.HscrollbarPolicy = Gtk.PolicyType.Never;

            Gtk.Viewport viewport1 = new Gtk.Viewport();
            viewport1.ModifyBg(Gtk.StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
            viewport1.ShadowType = Gtk.ShadowType.None;

            sWSubTitle.Add(viewport1);

            Gtk.VBox v3 = new Gtk.VBox();

            viewport1.Add(hbxSecondLevelGroups);

            sWTitle.Add(viewport35);
            v3.PackStart(sWTitle);
            v3.PackStart(sWSubTitle);

            // Container child hbox1.Gtk.Box+BoxChild
            hbox1.Add(v3);
            hbox1.WidthRequest = 400;

            this.btnMoveRight = SkinUtilsUI.Button.GenerateSkinButton();
            this.btnMoveRight.Image = new Gdk.Pixbuf(Constant.PathImageControls + "arrow_right.png", ViewUtils.scale(30), ViewUtils.scaleHeight(50));
            this.btnMoveRight.WidthRequest = ViewUtils.scale(70);
            this.btnMoveRight.CanFocus = true;
            this.btnMoveRight.Name = "btnMoveRight";

            var vbox = new VBox();
            vbox.WidthRequest = ViewUtils.scale(70);
            vbox.PackStart(btnMoveRight);
            // Opens the on-screen keyboard for a description search; the button's label mirrors
            // the typed text.
            var btnKeyboard = new XDctrButtonWT(RalnoRa.Utils.ButtonType.BtnSkin);
            btnKeyboard.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(HandleBtnKeyboardClicked);
            vbox.PackStart(btnMoveRight);
            vbox.PackStart(btnKeyboard);
            btnKeyboard.BorderWidth = 5;
            this.hbox1.Add(vbox);
            Gtk.Box.BoxChild w2 = ((Gtk.Box.BoxChild)(this.hbox1[vbox]));
            w2.Position = 2;
            w2.Expand = false;
            w2.Fill = false;
            tblMain.Add(this.hbox1);
            ((Gtk.Table.TableChild)(tblMain[this.hbox1])).YOptions = Gtk.AttachOptions.Fill;
            // Container child tblMain.Gtk.Table+TableChild
            // hbox2
            this.hbox2 = new Gtk.HBox();
            this.hbox2.Name = "hbox2";

            this.btnFechar = new Gtk.Button();
            this.btnFechar.CanFocus = true;
            this.btnFechar.Name = "btnFechar";
            this.btnFechar.UseUnderline = true;
            this.btnFechar.Image = GTKViewUtils.GenerateImage(Constant.PathImageControls + "exit.png", ViewUtils.scale(30), ViewUtils.scaleHeight(30));

            // Container child hbox2.Gtk.Box+BoxChild
            this.hbox2.Add(this.btnFechar);
            Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.hbox2[this.btnFechar]));
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;

            this.tblMain.Add(this.hbox2);
            Gtk.Table.TableChild w5 = ((Gtk.Table.TableChild)(this.tblMain[this.hbox2]));
            w5.TopAttach = ((uint)(2));
            w5.BottomAttach = ((uint)(3));
            w5.YOptions = Gtk.AttachOptions.Fill;

			// Vertical scrolling is off, and the constructor turns horizontal scrolling to
			// Automatic, because GenerateProductTable grows the grid sideways.
			sWProducts = new ScrolledWindow();
			sWProducts.CanFocus = true;
			sWProducts.Name = "ScroolBarLarge2";
			sWProducts.VscrollbarPolicy = PolicyType.Never;

			Gtk.Viewport viewport2 = new Gtk.Viewport();
			viewport2.ModifyBg (StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
			viewport2.ShadowType = Gtk.ShadowType.None;

            // Placeholder grid; the first SetFirstFamilie call removes it from viewport2 and puts
            // a real grid in its place.
            tblProducts = new Table(3, 3, true);
            tblProducts.Name = "tblProducts";
            tblProducts.RowSpacing = (uint)6;
            tblProducts.ColumnSpacing = (uint)6;
            tblProducts.BorderWidth = 5;
            viewport2.Add(tblProducts);

            sWProducts.Add(viewport2);
            this.tblMain.Add(sWProducts);

            Gtk.Table.TableChild w7 = ((Gtk.Table.TableChild)(this.tblMain[this.sWProducts]));
            w7.TopAttach = ((uint)(1));
            w7.BottomAttach = ((uint)(2));

            this.tblMain.WidthRequest = ViewUtils.scale(774);
            this.tblMain.WidthRequest = ViewUtils.scale(768);
            fxdMain.Put(tblMain, 4, 7);

            this.Add(fxdMain);
            // Each press starts a scroll loop in MoveContent and each release stops it by clearing
            // isThreadMovingRunning.
            this.btnMoveLeft.Pressed += OnBtnMoveLeftPressed;
            this.btnMoveLeft.Released += OnBtnMoveLeftReleased;

            this.btnMoveRight.Pressed += OnBtnMoveRightPressed;
            this.btnMoveRight.Released += OnBtnMoveRightReleased;
        }

        /// <summary>
        /// Shows the FamiX any other resize or click is done, it completes this action
        /// </summary>
        protected override void OnShown()
        {
            // With no visible top-level groups there is nothing to pick from, so the user is
            // warned and the window destroys itself instead of finishing its startup.
            if (groupButtons == null || groupButtons.Count <= 0)
            {
                MessageDG.ShowExclamation(this.mainWindow, Constant.ApplicationName, Language.Translate(42451));
                this.Destroy();
                return;
            }

            if (defaultGroupId > 0)
            {
                // Clicking runs the same handler a user click would, so the subgroup row and
                // product grid are rebuilt for the preselected group and the highlight moves to
                // it.
                groupButtons[defaultGroupId].Click();
                this.sWTitle.Hadjustment.Value = ViewUtils.scale(110) * defaultGroupIndex;
            }
            base.OnShown();

            // Places the window at the main window's position, or at 0,0 in FULLSCREEN mode, where
            // that position is not read.
            int x = 0, y = 0;

            if (mainWindow != null)
            {
                SetPosition(WindowPosition.None);

                if (!IniFile.ScreenMode.Trim().ToUpper().Equals("FULLSCREEN"))
                {
                    mainWindow.GetPosition(out x, out y);
                }

                Move(x, y);
            }
        }

        /// <summary>
        /// Creates an Entry bound to a new KeyboardWT. Typing searches item descriptions and shows
        /// the hits in the product area, and Enter closes the keyboard.
        /// </summary>
        private void HandleBtnKeyboardClicked(object sender)
        {
            KeyboardWT keyboard = null;
            var entry = new Gtk.Entry();
            keyboard = new KeyboardWT(this, ref entry, false, true);
            entry.Changed += delegate
            {
                // Searching starts at four characters. 'abcd' rebuilds the grid, 'abc' only
                // updates the button label, and four spaces fail both tests and change nothing.
                if (!entry.Text.Trim().Equals("") && entry.Text.Length >= 4)
                {
                    (this.sWProducts.Children[0] as Gtk.Viewport).Remove(tblProducts);
                    // Search grids bypass groupItemsTable, so each change builds a new grid, and
                    // the next group click replaces it with that group's cached grid.
                    tblProducts = GenerateProductTable(entry.Text);
                    (this.sWProducts.Children[0] as Gtk.Viewport).Add(tblProducts);
                    this.tblProducts.ShowAll();
                    this.sWProducts.ShowAll();
                    ((XDctrButtonWT)sender).Text = entry.Text;
                }
                else if (entry.Text.Length < 4)
                {
                    ((XDctrButtonWT)sender).Text = entry.Text;
                }
            };
            // Enter clears the keyboard button's label and destroys the keyboard; the search grid
            // stays in place.
            keyboard.OnEnterKeyPress += () =>
            {
                ((XDctrButtonWT)sender).Text = string.Empty;
                keyboard.Destroy();
            };
        }

        /// <summary>
        /// Builds the widgets, then picks the group to preselect: a positive numeric parameter
        /// first, then the terminal's FamixInitialGroupId, else the first top-level group.
        /// </summary>
        public FamiXDG(MainWindow MainWindow, string parameter)
            : base(Gtk.WindowType.Toplevel)
        {
            this.TransientFor = MainWindow;
            this.TypeHint = Gdk.WindowTypeHint.Toolbar;

            Build();

            this.groupItemsTable = new Dictionary<int, Gtk.Table>();

            // Lets the wide product grids scroll sideways; vertical scrolling stays off as set in
            // Build.
            this.sWProducts.SetPolicy(Gtk.PolicyType.Automatic, Gtk.PolicyType.Never);

                this.mainWindow = MainWindow;

                int x = 0, y = 0;

                // Starts at the main window's position unless the screen mode is FULLSCREEN, where
                // it uses 0,0; OnShown repeats this step.
                if (!IniFile.ScreenMode.Trim().ToUpper().Equals("FULLSCREEN"))
                {
                    this.mainWindow.GetPosition(out x, out y);
                }

                this.Move(x, y);

            // Behavoir needs mainWindow, which is set just above.
            this.Behavoir();

            // A missing or non-numeric parameter leaves defaultGroupId at 0.
            Int32.TryParse(parameter, out defaultGroupId);

            if (defaultGroupId > 0)
            {
                AddFamilies(parameter);
            }
            else if (IniFile.TerminalConfiguration.FamixInitialGroupId > 0)
            {
                AddFamilies(IniFile.TerminalConfiguration.FamixInitialGroupId.ToString());
            }
            else
            {
                // With no configured group, AddFamilies still preselects the first group, but
                // defaultGroupId is reset to 0 so OnShown does not click it again.
                AddFamilies("0");
                defaultGroupId = 0;
            }

            // Scrolls the top row so the preselected button is in view; defaultGroupIndex comes
            // from the last SetFirstFamilie call.
            this.sWTitle.Hadjustment.Value = ViewUtils.scale(110) * defaultGroupIndex;
        }

        /// <summary>
        /// Wires the keyboard mapper to the main window and attaches the close handler. The main
        /// window's barcode box is shown, filled and hidden only when HideBCInput is off.
        /// </summary>
        private void Behavoir()
        {
            keyboardMapper = new KeyboardMapper(this);
            keyboardMapper.ReadBarcodes = IniFile.TerminalConfiguration.DirectBarcode;
            keyboardMapper.ReadFunctions = IniFile.TerminalConfiguration.KeyboardOnly;
            keyboardMapper.AltBarcodeMode = IniFile.TerminalConfiguration.AltBarcodeMode;

            if (!IniFile.TerminalConfiguration.HideBCInput)
            {
                keyboardMapper.StringCodeChange += delegate (string barcode)
                {
                    mainWindow.itemsSelectionWT.SetBarcodeBoxVisible(true);
                    mainWindow.itemsSelectionWT.SetBarcodeBoxText(barcode);
                };
            }

            // A finished barcode goes to the main window's command receiver whatever HideBCInput
            // is.
            keyboardMapper.BarcodeReadCompleted += delegate (string barcode)
            {
                if (!IniFile.TerminalConfiguration.HideBCInput)
                {
                    mainWindow.itemsSelectionWT.SetBarcodeBoxVisible(false);
                }

                mainWindow.commandReceiver.ProcessStringCode(barcode);
            };

            // A shortcut found by the mapper is looked up and run by the main window's command
            // receiver.
            keyboardMapper.CommandFound += delegate (KeyboardShortcutBE command)
            {
                mainWindow.commandReceiver.SearchCommand(command);
                if (!IniFile.TerminalConfiguration.HideBCInput)
                {
                    mainWindow.itemsSelectionWT.SetBarcodeBoxVisible(false);
                }
            };

            keyboardMapper.StringCodeCanceled += delegate
            {
                if (!IniFile.TerminalConfiguration.HideBCInput)
                {
                    mainWindow.itemsSelectionWT.SetBarcodeBoxVisible(false);
                }
            };

            btnFechar.Clicked += CloseWindowHandler;
        }

        /// <summary>
        /// Closes the window, but only hides it when the terminal's InitialPage setting is 1003; a
        /// hidden window keeps its widgets and cached grids.
        /// </summary>
        private void CloseWindowHandler(object sender, EventArgs e)
        {
            if (IniFile.TerminalConfiguration.InitialPage == 1003)
                this.HideAll();
            else
                this.Destroy();
        }

		/// <summary>
		/// Preselects a top-level button without the click handler's step of restoring the previous
		/// highlight. It records the button as selected and builds its subgroup row when it has
		/// children, or collapses that row and makes the top row tall when not. It then swaps in
		/// the group's product grid from the cache or from a new build.
		/// </summary>
		private void SetFirstFamilie(FamilieButton btn, Dictionary<int, string> dt, int i)
		{
            this.lastSelectedTopFamilie = btn;

            defaultGroupId = btn.Id;

            defaultGroupIndex = i;

            // The first button keeps its Normal colour; any later preselected button gets the
            // selection colour.
            if (i != 0)
                btn.evt.ModifyBg(StateType.Normal, new Color(0, 180, 255));

            Dictionary<int, string> groups;

            //Here are created the brands for example
            if (isItemGroupsAlphaSort)
            {
                // Children of this group that are visible for FAMIX, ordered by description when
                // alphabetical sorting is on.
                groups = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == btn.Id && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                           .OrderBy(g => g.Description).ToDictionary(o => o.Id, o => o.Description);
            }
            else
            {
                groups = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == btn.Id && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX)).ToDictionary(o => o.Id, o => o.Description);
            }


            if (groups != null && groups.Count > 0)
            {
                (this.sWSubTitle.Children[0] as Gtk.Viewport).Remove(this.hbxSecondLevelGroups);

                // The old subgroup box is destroyed before a new one is built from groups and put
                // in its place.
                this.hbxSecondLevelGroups.Destroy();
                this.hbxFirstLevelGroups.HeightRequest = ViewUtils.scaleHeight(60);
                this.hbxSecondLevelGroups.HeightRequest = ViewUtils.scaleHeight(40);

                this.hbxSecondLevelGroups = this.GenerateSubFamiliesBox(groups);
                (this.sWSubTitle.Children[0] as Gtk.Viewport).Add(this.hbxSecondLevelGroups);
                this.sWSubTitle.Children[0].ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);

                this.subFamiliesActive = true;

                this.hbxSecondLevelGroups.Homogeneous = false;
                // Width grows with the subgroup count; for example, 5 subgroups request
                // scale(500).
                this.hbxSecondLevelGroups.WidthRequest = ViewUtils.scale(groups.Count * 100);
                this.sWTitle.HeightRequest = ViewUtils.scaleHeight(50);
                this.sWSubTitle.HeightRequest = ViewUtils.scaleHeight(50);
                this.sWTitle.WidthRequest = ViewUtils.scale(400);
                this.sWProducts.ShowAll();
                this.hbxSecondLevelGroups.ShowAll();
                this.sWSubTitle.ShowAll();
            }
            else
            {
                // No children: the top row takes the height and the subgroup row shrinks to 1
                // pixel.
                this.hbxFirstLevelGroups.HeightRequest = ViewUtils.scaleHeight(100);
                this.subFamiliesActive = false;
                this.sWSubTitle.HeightRequest = 1;
                this.sWTitle.HeightRequest = ViewUtils.scaleHeight(100);
                this.sWProducts.ShowAll();
            }

            (this.sWProducts.Children[0] as Gtk.Viewport).Remove(tblProducts);

            try
            {
                 int groupId = btn.Id;

                    // Reuses the group's cached grid or builds and caches it, so a group's items
                    // are read from GlobalVars once per window.
                    if (groupItemsTable.ContainsKey(groupId))
                        tblProducts = groupItemsTable[groupId];
                    else
                    {
                            tblProducts = GenerateProductTable(btn.Id);
                            groupItemsTable.Add(groupId, tblProducts);
                    }
                
            }
            catch (NullReferenceException)
            {
                // A NullReferenceException while getting the grid is reported in a message, and
                // the current tblProducts is put back below.
                MessageDG.ShowInfo(this.mainWindow, Language.Translate(42452), Language.Translate(42454));
            }

            (this.sWProducts.Children[0] as Gtk.Viewport).Add(this.tblProducts);
            this.tblProducts.ShowAll();   
            this.sWProducts.ShowAll();
        }

        /// <summary>
        /// Adds the families in the visible area
        /// </summary>
        /// <param name="firstFamilie">Selected Group</param>
		public void AddFamilies (string firstFamilie)
		{
            // Sort settings are read on each call and used by every later click and grid build.
            isItemGroupsAlphaSort = IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName;
            isItemsAlphaSort = IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName;

            // Convert.ToInt32 throws on a non-numeric string; the constructor passes only a
            // positive parsed parameter, a configured id or "0".
            int InitialGroupId = Convert.ToInt32(firstFamilie);

            //here are created the categories in the upper tabs
            Dictionary<int, string> dt;

            // Top-level groups are those with IdParent 0 that are visible for FAMIX.
            if (isItemGroupsAlphaSort)
            {
                dt = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == 0 && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                .OrderBy(g => g.Description).ToDictionary(o => o.Id, o => o.Description);
            }
            else
            {
                dt = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == 0 && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX)).ToDictionary(o => o.Id, o => o.Description);
            }


            this.hbxFirstLevelGroups.HeightRequest = 50;

            // Clears the old top buttons so a repeated call does not stack rows.
            foreach (Gtk.Widget child in this.hbxFirstLevelGroups)
            {
                this.hbxFirstLevelGroups.Remove(child);
            }

            // groupButtons is replaced, so ids from an earlier call are dropped.
            groupButtons = new Dictionary<int, FamilieButton>(dt.Count);

            if (dt != null)
            {
                int index = -1;
                foreach (var d in dt)
                {
                    index++;
                    Int32 k = d.Key;

                    FamilieButton btn = new FamilieButton(d.Key, d.Value, false);
                    groupButtons.Add(d.Key, btn);

                    //Here it is verify the first selected button
                    if (index == 0)
                    {
                        // The first button is always preselected, so lastSelectedTopFamilie and a
                        // product grid exist even when no id matches. A later matching id calls
                        // SetFirstFamilie again and wins: InitialGroupId 7 at index 3 leaves
                        // defaultGroupId 7 and defaultGroupIndex 3.
                        this.SetFirstFamilie(btn, dt, index);
                    }
                    else if (InitialGroupId == k)
                    {
                        this.SetFirstFamilie(btn, dt, index);
                    }

                    //Setting butten's styles
                    btn.ModifyFg(StateType.Normal, new Color(0, 191, 255));
                    btn.ModifyBg(StateType.Normal, new Color(0, 191, 255));
                    btn.ModifyBase(StateType.Normal, new Color(0, 191, 255));

                    btn.Name = "btnFamilie";
                    btn.WidthRequest = ViewUtils.scale(103);
                    btn.HeightRequest = ViewUtils.scaleHeight(50);

                    this.hbxFirstLevelGroups.PackStart(btn);

                    // Selects this top group: moves the highlight, rebuilds or clears the subgroup
                    // row, and swaps in the group's grid from the cache.
                    btn.Clicked += delegate(XDctrButtonWT sender)
                    {
                        // Hides the old subgroup row first; it is shown again below only when this
                        // group has children.
                        if (subFamiliesActive)
                        {
                            subFamiliesActive = false;
                            this.sWSubTitle.HideAll();
                        }

                        // Restores the previous button to the top-level colour set in
                        // FamilieButton, then highlights this one.
                        this.lastSelectedTopFamilie.evt.ModifyBg(StateType.Normal, new Color(127, 148, 176));
                        this.lastSelectedTopFamilie = btn;
                        btn.evt.ModifyBg(StateType.Normal, new Color(0, 180, 255));

                        (this.sWSubTitle.Children[0] as Gtk.Viewport).Remove(this.hbxSecondLevelGroups);

                        Dictionary<int, string> groups;

                        if (isItemGroupsAlphaSort)
                        {
                            groups = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == btn.Id && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                                     .OrderBy(g => g.Description).ToDictionary(o => o.Id, o => o.Description);
                        }
                        else
                        {
                            groups = GlobalVars.GlobalListItemGroups.Where(g => g.IdParent == btn.Id && g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                                     .OrderBy(g => g.Id).ToDictionary(o => o.Id, o => o.Description);
                        }

                        // Any visible child group keeps the second row in use; both branches swap
                        // the product grid the same way.
                        if (groups != null && groups.Count > 0)
                        {
                            (this.sWSubTitle.Children[0] as Gtk.Viewport).Remove(this.hbxSecondLevelGroups);

                            // The old box is destroyed and a new one built; it is added to the
                            // viewport at the end of the handler, after both branches.
                            this.hbxSecondLevelGroups.Destroy();
                            this.hbxFirstLevelGroups.HeightRequest = ViewUtils.scale(60);
                            this.hbxSecondLevelGroups.HeightRequest = ViewUtils.scaleHeight(40);

                            this.hbxSecondLevelGroups = this.GenerateSubFamiliesBox(groups);

                            this.subFamiliesActive = true;

                            this.hbxSecondLevelGroups.Homogeneous = false;
                            this.hbxSecondLevelGroups.WidthRequest = ViewUtils.scale(groups.Count * 100);
                            this.sWTitle.HeightRequest = ViewUtils.scaleHeight(50);
                            this.sWSubTitle.HeightRequest = ViewUtils.scaleHeight(50);

                            (this.sWProducts.Children[0] as Gtk.Viewport).Remove(tblProducts);

                            int groupId = btn.Id;
                            if (groupItemsTable.ContainsKey(groupId))
                                tblProducts = groupItemsTable[groupId];
                            else
                            {
                                tblProducts = GenerateProductTable(groupId);
                                groupItemsTable.Add(groupId, tblProducts);
                            }

                            (this.sWProducts.Children[0] as Gtk.Viewport).Add(this.tblProducts);
                            this.tblProducts.ShowAll();
                            this.sWProducts.ShowAll();
                            this.sWSubTitle.ShowAll();
                        }
                        else
                        {
                            this.subFamiliesActive = false;
                            // An empty box stands in so the shared step at the end of the handler
                            // always has a box to add.
                            this.hbxSecondLevelGroups = new Gtk.HBox();
                            this.hbxFirstLevelGroups.HeightRequest = ViewUtils.scaleHeight(100);
                            this.sWSubTitle.HeightRequest = 1;
                            this.sWTitle.HeightRequest = ViewUtils.scaleHeight(100);
                            this.sWTitle.WidthRequest = ViewUtils.scale(400);

                            (this.sWProducts.Children[0] as Gtk.Viewport).Remove(tblProducts);

                            int groupId = btn.Id;
                            if (groupItemsTable.ContainsKey(groupId))
                                tblProducts = groupItemsTable[groupId];
                            else
                            {
                                tblProducts = GenerateProductTable(groupId);
                                groupItemsTable.Add(groupId, tblProducts);
                            }

                            (this.sWProducts.Children[0] as Gtk.Viewport).Add(this.tblProducts);
                            this.tblProducts.ShowAll();
                            this.sWProducts.ShowAll();
                        }

                        this.sWSubTitle.Children[0].ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
                        (this.sWSubTitle.Children[0] as Gtk.Viewport).Add(this.hbxSecondLevelGroups);
                        this.hbxSecondLevelGroups.ShowAll();
                        this.sWSubTitle.WidthRequest = ViewUtils.scale(400);
                    };
				}
			}
			else
				throw new Exception ("There is no families available.");
		}

        /// <summary>
        /// Generates Secondary tabs in the families
        /// </summary>
        /// <param name="dt">Secondary</param>
        private HBox GenerateSubFamiliesBox (Dictionary<int, String> dt)
		{
			// Builds one orange subgroup button per entry, in the dictionary's order. Each click
			// highlights that button, restores the last one to orange and swaps in that subgroup's
			// grid from the cache.
			HBox childButtons = new HBox ();
			childButtons.Homogeneous = false;
			
			foreach (var d in dt) {
				FamilieButton btn = new FamilieButton (d.Key, d.Value, true);
				btn.Name = "btnFamilie";
				btn.WidthRequest = ViewUtils.scale(30);
				btn.HeightRequest = ViewUtils.scaleHeight (55);
				btn.evt.BorderWidth = 2;
                childButtons.PackStart (btn);

				btn.Clicked += delegate(XDctrButtonWT sender) { 
					// On the first subgroup click there is no previous button to recolour.
					if (lastSelectedSubFamilie != null) {
						lastSelectedSubFamilie.evt.ModifyBg (StateType.Normal, new Color (255, 153, 0));
						lastSelectedSubFamilie = btn;
						btn.evt.ModifyBg (StateType.Normal, new Color (0, 180, 255));
					} else {
						lastSelectedSubFamilie = btn;
						btn.evt.ModifyBg (StateType.Normal, new Color (0, 180, 255));
					}
					
					this.tblProducts.ShowAll ();
					this.sWProducts.ShowAll ();

					(this.sWProducts.Children[0] as Gtk.Viewport).Remove (tblProducts);
					if (groupItemsTable.ContainsKey (btn.Id))
						tblProducts = groupItemsTable [btn.Id];
					else {
						tblProducts = GenerateProductTable (btn.Id);
						groupItemsTable.Add(btn.Id, tblProducts);
					}

					(this.sWProducts.Children[0] as Gtk.Viewport).Add (tblProducts);

					this.tblProducts.ShowAll ();
					this.sWProducts.ShowAll ();
				};
			}

			return childButtons;
		}

		/// <summary>
		/// Builds a grid of items whose description contains the search text, ignoring case through
		/// ToUpper; it checks no group or visibility settings.
		/// </summary>
		private Gtk.Table GenerateProductTable (string productName)
		{
			List<ItemBE> items = GlobalVars.GlobalListItemBE.Where (item => item.Description.ToUpper ().Contains (productName.ToUpper ())).ToList ();

			Gtk.Table productsTable = new Gtk.Table (1, 1, false);
			productsTable.HeightRequest = ViewUtils.scaleHeight(460);
			productsTable.RowSpacing = 0;
			productsTable.ColumnSpacing = 0;

			int lineMultiplier = 80;
            int folderWidth = ViewUtils.scale(lineMultiplier);
            int lineHeight = ViewUtils.scaleHeight(100);
			int productWidth;
			int productHeight;

			int itemNumber = 0;
			int multiplier = 1;

			// Up to 20 items fit the fixed 4 by 5 layout with large buttons; more items switch to
			// smaller buttons and more columns.
			if (items.Count <= 20) {
				multiplier = 1;
				productsTable.WidthRequest = ViewUtils.scale((folderWidth * 4) * multiplier);
				productWidth = ViewUtils.scale(175);
				productHeight = ViewUtils.scaleHeight(86);
			} else {
				// Columns come in blocks of four per 20 items. For 45 items, 2.25 + 0.5 = 2.75
				// rounds to 3, so 12 columns by 5 rows hold 60 cells. Math.Round here rounds
				// halves to even, so 40 items give 2.5 and a multiplier of 2.
				multiplier = (int)Math.Round((items.Count / 20.0) + 0.5);
				productsTable.WidthRequest = ViewUtils.scale(170 * (4 * multiplier));
				lineHeight = ViewUtils.scaleHeight(70);
				productWidth = ViewUtils.scale(156);
				productHeight = ViewUtils.scaleHeight(78);
			}

			var itemsEnumerator = items.GetEnumerator ();

			// Attach takes left, right, top and bottom, so row picks the horizontal position and
			// col the vertical one. Each of the 4 * multiplier columns fills its 5 cells top to
			// bottom before the next column starts.
			for (int row = 0; row < 4 * multiplier; row++) {
				for (int col = 0; col < 5; col++) {
					if (itemsEnumerator.MoveNext ()) {
						// The label is the short or full name per terminal setting. When prices
						// are shown, the price is added on a second line, formatted with the
						// currency mask and stripped of spaces.
						string description = IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? itemsEnumerator.Current.ShortName1 : itemsEnumerator.Current.Description;
						if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons)
							description += "\n" + String.Format ("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency (false, true) + "}", Function.GetCurrentPrice (itemsEnumerator.Current)).Replace (" ", "");
						// Image size follows the chosen layout: 175 by 86 units for up to 20
						// items, 156 by 78 for more.
						ItemButton btn = ItemButton.GetItemButton (itemsEnumerator.Current.KeyId, description, itemsEnumerator.Current.ImageTag, productWidth, productHeight);

						btn.BorderWidth = 2;
						btn.Clicked += ProductButtonClicked;
						btn.WidthRequest = folderWidth;
						btn.HeightRequest = lineHeight;
						productsTable.Attach (btn, (uint)row, (uint)row + 1, (uint)col, (uint)col + 1);
					} else {
						// Unused cells get an empty Fixed of the same size so every column keeps
						// its width and height.
						Fixed fixedControl = new Fixed ();

						fixedControl.WidthRequest = folderWidth;
						fixedControl.HeightRequest = lineHeight;
						productsTable.Attach (fixedControl, (uint)row, (uint)row + 1, (uint)col, (uint)col + 1);
					}
					itemNumber++;
				}
			}
			return productsTable;
		}

        /// <summary>
        /// Builds the grid for a group from its own visible items. Unless FamixShowGroupItemsOnly
        /// is set, the items of its visible child and grandchild groups are appended after them.
        /// </summary>
        private Gtk.Table GenerateProductTable(int itemGroupId)
        {
            // An unknown id gets a default group marked visible, so FamilyDefined items count as
            // visible.
            var currentGroup = GlobalVars.GlobalListItemGroups.FirstOrDefault(o => o.Id == itemGroupId);

            if (currentGroup == null)
            {
                currentGroup = new ItemGroupBE();
                currentGroup.VisibleOnFAMIX = true;
            }

            List<ItemBE> items;
            // int.MaxValue selects all favourite items rather than a group.
            if (itemGroupId == int.MaxValue) //All Items
            {
                items = GlobalVars.GlobalListItemBE.Where(x => x.IsFavorite).ToList();
            }
            else
            {
                // An item shows when it is in this group and not discontinued, and its own
                // visibility is either Yes, or FamilyDefined while the group is visible. Message
                // items are excluded, and so are CompositionXPrice items whose key starts with
                // "_".
                items = GlobalVars.GlobalListItemBE.Where(item => (item.GroupId == itemGroupId) && !item.Discontinued
                                                        && ((item.VisibleOnFamiX == (int)ItemVisibility.FamilyDefined && currentGroup.VisibleOnFAMIX)
                                                            || (item.VisibleOnFamiX == (int)ItemVisibility.Yes))
                                                        && item.ItemType != (int)ItemType.comment
                                                        && (item.ItemType != (int)ItemType.ComplementScreen || !item.KeyId.StartsWith("_"))).ToList();
            }

            // Only the group's own items follow the item sort setting; appended child items are
            // always ordered by description.
            if (isItemsAlphaSort)
            {
                items = items.OrderBy(item => item.Description).ToList();
            }

            Dictionary<int, string> groups;
            if (isItemGroupsAlphaSort)
            {
                groups = GlobalVars.GlobalListItemGroups.Where(sg => sg.IdParent == itemGroupId && sg.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                     .OrderBy(sg => sg.Description).ToDictionary(o => o.Id, o => o.Description);
            }
            else
            {
                groups = GlobalVars.GlobalListItemGroups.Where(sg => sg.IdParent == itemGroupId && sg.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                     .OrderBy(sg => sg.Id).ToDictionary(o => o.Id, o => o.Description);
            }



            // Child items are appended only when a subgroup box exists, the group has visible
            // children and FamixShowGroupItemsOnly is off.
            if (this.hbxSecondLevelGroups != null && (groups.Count > 0) && !IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly)
            {
                List<ItemBE> groupItems = new List<ItemBE>();
                //Here the items are added to the other categories
                foreach (var categories in groups)
                {
                    var groupId = categories.Key;

                    // Takes every item of the child group, ordered by description, without the
                    // discontinued and visibility tests used above.
                    groupItems = GlobalVars.GlobalListItemBE.Where(o => o.GroupId == groupId).OrderBy(o => o.Description).ToList();

                    items = items.Concat(groupItems).ToList();

                    // Goes one level further: each visible child of the child group adds its items
                    // too, and deeper levels are not read.
                    Dictionary<int, string> subGroups;
                    if (isItemGroupsAlphaSort)
                    {
                        subGroups = GlobalVars.GlobalListItemGroups.Where(sg => sg.IdParent == categories.Key && sg.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                            .OrderBy(sg => sg.Description).ToDictionary(o => o.Id, o => o.Description);
                    }
                    else
                    {
                        subGroups = GlobalVars.GlobalListItemGroups.Where(sg => sg.IdParent == categories.Key && sg.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.FAMIX))
                        .OrderBy(sg => sg.Id).ToDictionary(o => o.Id, o => o.Description);
                    }

                    if (subGroups != null)
                    {
                        foreach (var dictionary in subGroups)
                        {
                            groupId = dictionary.Key;
                            List<ItemBE> subGroupsItems = GlobalVars.GlobalListItemBE.Where(x => x.GroupId == groupId).OrderBy(o => o.Description).ToList();

                            items = items.Concat(subGroupsItems).ToList();
                        }
                    }
                }
            }

            // Starts as 1 by 1; Attach enlarges the table as cells are added.
            Gtk.Table productsTable = new Gtk.Table(1, 1, false);
            productsTable.HeightRequest = ViewUtils.scaleHeight(460);
            productsTable.RowSpacing = 0;
            productsTable.ColumnSpacing = 0;

            int lineMultiplier = ViewUtils.scale(100);
            int folderWidth = lineMultiplier;
            int lineHeight = ViewUtils.scaleHeight(100);
            int productWidth;
            int productHeight;

            int itemNumber = 0;
            int multiplier = 1;

            // Same sizing as the search grid, but with a 100-unit cell width.
            if (items.Count <= 20)
            {
                multiplier = 1;
                productsTable.WidthRequest = (lineMultiplier * 4) * multiplier;
                productWidth = ViewUtils.scale(175);
                productHeight = ViewUtils.scaleHeight(86);
            }
            else
            {
                // Rounding is away from zero here. For 40 items, 2.0 + 0.5 = 2.5 rounds to 3, so
                // 12 columns hold 60 cells; for 21 items, 1.55 rounds to 2, giving 40 cells.
                multiplier = (int)Math.Round((items.Count / 20.0) + 0.5, MidpointRounding.AwayFromZero);
                productsTable.WidthRequest = ViewUtils.scale(153 * (4 * multiplier));
                lineHeight = ViewUtils.scaleHeight(70);
                productWidth = ViewUtils.scale(156);
                productHeight = ViewUtils.scaleHeight(78);
            }

            var itemsEnumerator = items.GetEnumerator();
            // Fills columns top to bottom as in the search grid, with empty Fixed cells after the
            // last item.
            for (int row = 0; row < 4 * multiplier; row++)
            {
                for (int col = 0; col < 5; col++)
                {
                    if (itemsEnumerator.MoveNext())
                    {
                        string description = IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? itemsEnumerator.Current.ShortName1 : itemsEnumerator.Current.Description;
                        if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons)
                            description += "\n" + String.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(true, true) + "}", Function.GetCurrentPrice(itemsEnumerator.Current)).Replace(" ", "");
                        ItemButton btn = ItemButton.GetItemButton(itemsEnumerator.Current.KeyId, description, itemsEnumerator.Current.ImageTag, productWidth, productHeight);

                        btn.BorderWidth = 2;
                        btn.Clicked += ProductButtonClicked;
                        btn.WidthRequest = folderWidth;
                        btn.HeightRequest = lineHeight;
                        productsTable.Attach(btn, (uint)row, (uint)row + 1, (uint)col, (uint)col + 1);
                    }
                    else
                    {
                        Gtk.Fixed fixedControl = new Fixed();

                        fixedControl.WidthRequest = folderWidth;
                        fixedControl.HeightRequest = lineHeight;
                        productsTable.Attach(fixedControl, (uint)row, (uint)row + 1, (uint)col, (uint)col + 1);
                    }
                    itemNumber++;
                }
            }

            return productsTable;
        }

		/// <summary>
		/// Handles any item button in either grid. Reserved keys are refused with a message, and
		/// any other key is passed to the main window's itemsSelectionWT with the current board and
		/// employee numbers.
		/// </summary>
		void ProductButtonClicked(object sender)
		{
            String selectedSaleItemKeyId = ((ItemButton)sender).KeyId;

            if (ItemBE.Reserved.ReservedItems.Contains(selectedSaleItemKeyId))
            {
                // The translated text marks line breaks with |BR|, which are turned into newlines
                // here.
                MessageDG.ShowExclamation(this,
                                          Constant.ApplicationName,
                                          Language.Translate(14214).Replace("|BR|", "\n"));
                return;
            }
            else
            {

                this.mainWindow.itemsSelectionWT.ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, selectedSaleItemKeyId, this);
            }
		}

		#region Moving Contents Methods

		protected void OnBtnMoveRightPressed (object sender, EventArgs e)
		{
			MoveContent (MovingOrientation.LEFT_RIGHT);
		}

		/// <summary>
		/// Release only clears the flag; the loop ends after its current 30 ms pause.
		/// </summary>
		protected void OnBtnMoveRightReleased (object sender, EventArgs e)
		{
			isThreadMovingRunning = false;
		}

		protected void OnBtnMoveLeftPressed (object sender, EventArgs e)
		{
			MoveContent (MovingOrientation.RIGHT_LEFT);
		}

		protected void OnBtnMoveLeftReleased (object sender, EventArgs e)
		{
			isThreadMovingRunning = false;
		}

		/// <summary>
		/// Starts a background loop that, every 30 ms, has the GTK main loop move one header row by
		/// scale(20). The subgroup row moves while subFamiliesActive is set. When that row reaches
		/// an end, the flag is cleared and the row hidden, and later passes move the top row
		/// instead.
		/// </summary>
		private void MoveContent (MovingOrientation orientation)
		{
			isThreadMovingRunning = true;
			if (orientation == MovingOrientation.LEFT_RIGHT) {
				demoThread = new Thread (() => {
					while (isThreadMovingRunning) {
						Thread.Sleep (30);
						if (subFamiliesActive) {
							// Widget changes run on the GTK thread through Application.Invoke, not
							// on this background thread.
							Application.Invoke (delegate {
								// The right limit is Upper minus scale(647); the row moves by
								// scale(20) per pass until Value reaches it.
								if (this.sWSubTitle.Hadjustment.Value < (this.sWSubTitle.Hadjustment.Upper - ViewUtils.scale(647))) {
									this.sWSubTitle.Hadjustment.Value = this.sWSubTitle.Hadjustment.Value + ViewUtils.scale(20);
								} else {
									subFamiliesActive = false;
									this.sWSubTitle.HideAll ();
								}
							});
						} else {
							Application.Invoke (
								delegate {
								if (this.sWTitle.Hadjustment.Value < (this.sWTitle.Hadjustment.Upper - ViewUtils.scale(647))) {
									this.sWTitle.Hadjustment.Value = this.sWTitle.Hadjustment.Value + ViewUtils.scale(20);
								} else {
									// The top row is held at that limit rather than hidden.
									this.sWTitle.Hadjustment.Value = (this.sWTitle.Hadjustment.Upper - ViewUtils.scale(647));
								}
							});
						}
					}
				});
			} else if (orientation == MovingOrientation.RIGHT_LEFT) {
				demoThread = new Thread (() => {
					while (isThreadMovingRunning) {
						Thread.Sleep (30);
						Application.Invoke (
							delegate {

							if (subFamiliesActive) {
								// Moving left stops at 0: the subgroup row is hidden there, while
								// the top row just stays.
								if (this.sWSubTitle.Hadjustment.Value > 0) {
									this.sWSubTitle.Hadjustment.Value = this.sWSubTitle.Hadjustment.Value - ViewUtils.scale(20);
								} else {
									subFamiliesActive = false;
									this.sWSubTitle.HideAll ();
								}
							} else {
								if (this.sWTitle.Hadjustment.Value > 0) {
									this.sWTitle.Hadjustment.Value = this.sWTitle.Hadjustment.Value - ViewUtils.scale(20);
								}
							}
						});
					}
				});
			}
			// A press while a loop is still running starts another; all loops read the same flag,
			// so one release stops them all.
			demoThread.Start ();
		}

		#endregion

        /// <summary>
        /// Header button for a group, holding the group id. Subgroup buttons start orange and
        /// top-level ones grey-blue; the click handlers restore these same colours, so a colour
        /// change must be made in both places.
        /// </summary>
        private class FamilieButton : XDctrButtonWT
        {
            private int id;
            private Gtk.Table productsTable;

            public int Id
            {
                get { return id; }
                set { id = value; }
            }

            public Gtk.Table ProductsTable
            {
                get { return productsTable; }
                set { productsTable = value; }
            }

            /// <summary>
            /// The label's EventBox, whose Normal background marks the selected button.
            /// </summary>
            public Gtk.EventBox evt
            {
                get { return ebLabel; }
            }

            public FamilieButton(int id, string title, bool subfamilie)
            {
                Text = title;
                WrapLabel = true;
                WrapMeasure = ViewUtils.scale(80);

                if (subfamilie)
                    ebLabel.ModifyBg(StateType.Normal, new Color(255, 153, 0));
                else
                    ebLabel.ModifyBg(StateType.Normal, new Color(127, 148, 176));

                // The selection colour is used for all other states, so a pressed or hovered
                // button looks selected.
                Color highlightColor = new Color(0, 180, 255);
                ebLabel.ModifyBg(StateType.Insensitive, highlightColor);
                ebLabel.ModifyBg(StateType.Active, highlightColor);
                ebLabel.ModifyBg(StateType.Prelight, highlightColor);
                ebLabel.ModifyBg(StateType.Selected, highlightColor);

                this.id = id;
            }
        }

        /// <summary>
        /// Item cell button carrying the item's KeyId, which ProductButtonClicked reads.
        /// </summary>
        private class ItemButton : XDctrButtonWT
        {
            private string keyId;

            public string KeyId
            {
                get { return keyId; }
                set { keyId = value; }
            }

            /// <summary>
            /// Factory for item buttons; keyId is stored after construction because neither
            /// constructor takes it.
            /// </summary>
            public static ItemButton GetItemButton(string keyId, string title, string imageUrl, int imageWidth, int imageHeight)
            {
                ItemButton button;

                // An image is shown only when the path is set and the file exists; otherwise the
                // button shows the label alone.
                if (!string.IsNullOrEmpty(imageUrl) && File.Exists(imageUrl))
                {
                    Pixbuf image = new Pixbuf(imageUrl, imageWidth, imageHeight);
                    button = new ItemButton(title, image, imageWidth);
                }
                else
                {
                    button = new ItemButton(title, imageWidth);
                }

                button.KeyId = keyId;
                return button;
            }

            private ItemButton(string title, Pixbuf pfImage, int wrapMeasure)
                : base(pfImage, title)
            {
                WrapLabel = true;
                // The label wraps at the cell width minus scale(70).
                WrapMeasure = wrapMeasure - ViewUtils.scale(70);
            }

            private ItemButton(string title, int wrapMeasure)
            {
                Text = title;
                WrapLabel = true;
                WrapMeasure = wrapMeasure - ViewUtils.scale(70);
            }
        }
    }
}
