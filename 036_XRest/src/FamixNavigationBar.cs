/*
 * Shows a paged grid of item-group ("family") buttons for the groups under a chosen parent, with
 * arrow buttons for paging, an Up button, a search button, and optional navigation strips above
 * the grid. Group data and per-group display settings come from the shared GlobalVars collections,
 * and terminal options are read from and written to IniFile.TerminalConfiguration.TerminalMisc.
 * Clicking a tile calls SetFamily, which rebuilds _currentFamilyList and then redraws the grid
 * through RefreshContent. RefreshNavigationTree then updates the breadcrumb (TREE mode) or the
 * sibling strip (TREE_TWO_LEVELS). Selections and searches go out through the FamilySelected and
 * FilterSelected events. A right-click menu toggles the modes and options, saves them, and raises
 * Init.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Color = Gdk.Color;

namespace XRest;

/// <summary>
/// The constructor builds the widgets but shows no tiles, because _currentFamilyList is still null.
/// SetFamily must be called to fill the grid, and InitNavigationTreeBar must be called to create
/// the root breadcrumb button.
/// </summary>
public class FamixNavigationBar : BinContainer
{
    /// <summary>
    /// Raised with the group whose tile or breadcrumb entry was clicked. The Up button raises it
    /// with the parent group being left.
    /// </summary>
    public event FamilySelectedHandler FamilySelected;
    /// <summary>
    /// Raised from the search keyboard with the items whose short name or description contains the
    /// typed text.
    /// </summary>
    public event FilterSelectedHandler FilterSelected;
    /// <summary>
    /// A plain public delegate field, not an event. It is invoked after each context-menu option
    /// has been saved, so the owner can rebuild the view.
    /// </summary>
    public EventHandler Init;

    /// <summary>
    /// Holds the tile grid, packed at the end, with the breadcrumb or sibling strip packed above it
    /// when a tree mode is active.
    /// </summary>
    VBox _contentVbox = null;

    /// <summary>
    /// Horizontal row holding the left arrow, the content column, the right arrow and the Up/search
    /// column, in that order.
    /// </summary>
    Box _navigationBox = null;
    /// <summary>
    /// Breadcrumb strip for TREE mode. It starts with the root button named "0", followed by one
    /// cloned button for each level entered.
    /// </summary>
    Box _navigationTreeBox = null;
    /// <summary>
    /// Strip of sibling groups of the current parent, filled in TREE_TWO_LEVELS mode. The context
    /// menu also packs it for TREE2_LEVEL.
    /// </summary>
    Box _navigationTreeSubLevelBox = null;

    private Table _familyContent = null;
    private ButtonXD _leftButton = null;
    private ButtonXD _rightButton = null;
    private ButtonXD _upButton = null;

    /// <summary>
    /// Index into _currentFamilyList of the first tile on the visible page. It is always set to a
    /// multiple of _columns * _rows, or clamped to 0.
    /// </summary>
    private int _itemStartIndex = 0;
    /// <summary>
    /// Index into _firstLevelFamilys of the first button in the sibling strip. It pages in steps of
    /// _columns.
    /// </summary>
    private int _itemSubStartIndex = 0;
    /// <summary>
    /// Number of tiles per grid row. It is one higher while the arrow buttons are hidden.
    /// </summary>
    private uint _columns = 5;
    /// <summary>
    /// Number of grid rows. The constructor sets it to 2 for TREE2_LEVEL; the context menu sets it
    /// to 1 or 2.
    /// </summary>
    private uint _rows = 1;
    /// <summary>
    /// Divisor applied to the window height when sizing a tile; it is separate from _rows.
    /// </summary>
    private uint _pageRows = 8;
    /// <summary>
    /// Divisor applied to the window width, after a 250 reserve is removed, when sizing a tile.
    /// </summary>
    private uint _pageColumns = 8;

    /// <summary>
    /// Visible children of _currentParentId in display order, after sorting and favorites handling.
    /// It is null until the first SetFamily call.
    /// </summary>
    private List<ItemGroupBE> _currentFamilyList;
    /// <summary>
    /// Groups that share a parent with the current parent, shown in the sibling strip in
    /// TREE_TWO_LEVELS mode.
    /// </summary>
    private List<ItemGroupBE> _firstLevelFamilys;
    /// <summary>
    /// Id of the group whose children fill the grid. 0 means the top level, which disables the Up
    /// button.
    /// </summary>
    private int _currentParentId;

    /// <summary>
    /// Inherited display settings for tiles of the current level that have no settings of their
    /// own. One object is shared by all those tiles, and its Text is overwritten for each one.
    /// </summary>
    private ItemGroupDisplaySettings _currentItemGroupDisplaySettings;

    /// <summary>
    /// Filled by ConfigProvider in Build. Its FamixVisibility flag decides whether the group with
    /// id Int32.MaxValue is removed or moved to the front.
    /// </summary>
    private FavoritesVisibility favoritesVisibility = new FavoritesVisibility();

    /// <summary>
    /// The column count is adjusted before Build, because Build sizes the Table from _rows and
    /// _columns.
    /// </summary>
    public FamixNavigationBar(uint columns = 5, uint pagecolumns = 8, uint pageRows = 8)
    {
        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        // Increase the columns when the navigation arrows are hidden
        if (IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar)
        {
            // Example: with the default 5 columns and hidden arrows, the grid gets 6 columns to
            // fill the freed width.
            columns++;
        }

        // Increase the row so that the navigation bar can be shown or not
        if (terminalFamixNavigationMode == FamixNavigation.TREE2_LEVEL)
        {
            // _rows starts at 1, so TREE2_LEVEL gives a two-row grid. It must change before Build
            // creates the Table.
            _rows++;
        }

        _columns = columns;
        _pageColumns = pagecolumns;
        _pageRows = pageRows;

        Build();
        // With _currentFamilyList still null, this returns at its first check. No tiles appear
        // until SetFamily runs.
        RefreshContent();
    }

    /// <summary>
    /// Creates the arrow, Up and search buttons and lays out the rows. It also hooks the
    /// right-click menu and loads the favorites visibility setting.
    /// </summary>
    private void Build()
    {
        _navigationTreeBox = new HBox(false, ViewUtils.scale(5));
        _navigationTreeSubLevelBox = new HBox(false, ViewUtils.scale(5));

        _navigationBox = new HBox();

        // Homogeneous table, so every cell gets the same size regardless of each button's
        // requested size.
        _familyContent = new Table(_rows, _columns, true) { ColumnSpacing = (uint)ViewUtils.scale(5) };

        _leftButton = new ButtonXD
        {
            BackgroundPixbuf = ResourceManagerUtil.GetPixbuf("32x32.arrow_left.png"),
            Colors =
            {
                Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut,
                Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut
            },
            ResizeImage = false,
            ButtonBorder = 2,
            WidthRequest = ViewUtils.scale(62),
            HeightRequest = ViewUtils.scaleHeight(61)
        };
        _leftButton.Clicked += LeftButton_Clicked;

        _rightButton = new ButtonXD
        {
            BackgroundPixbuf = ResourceManagerUtil.GetPixbuf("32x32.arrow_right.png"),
            Colors =
            {
                Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut,
                Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut
            },
            ResizeImage = false,
            ButtonBorder = 2,
            WidthRequest = ViewUtils.scale(62),
            HeightRequest = ViewUtils.scaleHeight(61)
        };
        _rightButton.Clicked += RightButton_Clicked;

        _upButton = new ButtonXD
        {
            BackgroundPixbuf = ResourceManagerUtil.GetPixbuf("32x32.arrow_up.png"),
            Colors =
            {
                Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut,
                Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut
            },
            ResizeImage = false,
            ButtonBorder = 2,
            WidthRequest = ViewUtils.scale(62),
            HeightRequest = ViewUtils.scaleHeight(30)
        };
        _upButton.Clicked += UpButton_Clicked;

        var searchButton = new ButtonXD
        {
            BackgroundPixbuf =
                new Pixbuf(Constant.PathImageControls + "keyboard.png", 32, 32, true),
            Colors =
            {
                Border = SkinBO.GetInstance().SkinBE.SkinButton.BorderColorMouseOut,
                Background = SkinBO.GetInstance().SkinBE.SkinButton.ImageBackgroundColorMouseOut
            },
            ResizeImage = false,
            ButtonBorder = 2,
            WidthRequest = ViewUtils.scale(62),
            HeightRequest = ViewUtils.scaleHeight(30)
        };
        searchButton.Clicked += SearchButton_Clicked;

        // The arrows are packed only when not hidden. The hide option later re-inserts them at
        // positions 0 and 2, around the content column.
        if (!IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar)
        {
            _navigationBox.PackStart(_leftButton, true, true, 1);
        }

        _contentVbox = new VBox(false, 0);
        // PackEnd keeps the grid at the bottom, so strips added later with PackStart appear above
        // it.
        _contentVbox.PackEnd(_familyContent, true, true, 1);
        _navigationBox.PackStart(_contentVbox, false, false, 2);

        if (!IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar)
        {
            _navigationBox.PackStart(_rightButton, true, true, 1);
        }

        var buttonsBox = new VBox();
        buttonsBox.PackStart(_upButton, true, true, 1);
        buttonsBox.PackStart(searchButton, true, true, 1);
        // The Up and search buttons are stacked in one column packed at the far end of the row.
        _navigationBox.PackEnd(buttonsBox, true, true, 1);

        Add(_navigationBox);

        // Right clicks anywhere on the bar open the options menu built in
        // FamixNavigationBar_ButtonPressEvent.
        ButtonPressEvent += FamixNavigationBar_ButtonPressEvent;

        var provider = new ConfigProvider();
        // Fills favoritesVisibility from configuration. SetFamily and RefreshNavigationTree read
        // it each time they build a list.
        provider.Get(favoritesVisibility);
    }

    /// <summary>
    /// Rebuilds both navigation strips from scratch. It attaches each strip to the content column
    /// or detaches it according to the current navigation mode.
    /// </summary>
    public void InitNavigationTreeBar()
    {
        // Remove root button
        foreach (CustomButtonCC child in _navigationTreeBox.Children)
        {
            // Each old button is unhooked from FamilyBt_Clicked and destroyed, so stale breadcrumb
            // entries cannot navigate.
            _navigationTreeBox.Remove(child);
            child.Clicked -= FamilyBt_Clicked;
            child.Dispose();
            child.Destroy();
        }

        // Add root button
        _navigationTreeBox.PackStart(GenerateRootButtonCC(), false, false, 0);

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        // Show/Hide TREE navigation
        if (terminalFamixNavigationMode == FamixNavigation.TREE)
        {
            // In TREE mode the breadcrumb strip, now holding only the root button, sits above the
            // grid.
            _contentVbox.PackStart(_navigationTreeBox, false, true, 0);
        }
        else
        {
            _contentVbox.Remove(_navigationTreeBox);
        }

        // Remove subLevel childrens
        foreach (CustomButtonCC child in _navigationTreeSubLevelBox.Children)
        {
            _navigationTreeSubLevelBox.Remove(child);
            child.Clicked -= FamilyBt_Clicked;
            child.Dispose();
            child.Destroy();
        }

        // Show/Hide TREE_TWO_LEVELS navigation
        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            // Only TREE_TWO_LEVELS attaches the sibling strip here. Its buttons are added later by
            // RefreshNavigationTree.
            _contentVbox.PackStart(_navigationTreeSubLevelBox, false, true, 0);
        }
        else
        {
            _contentVbox.Remove(_navigationTreeSubLevelBox);
        }
    }

    /// <summary>
    /// Moves the grid one level up. The group being left is located by id in the global list.
    /// </summary>
    protected void UpButton_Clicked(ButtonXD button)
    {
        if (GlobalVars.GlobalListItemGroups != null)
        {
            var parent = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _currentParentId);
            if (parent != null)
            {
                // Shows the children of the grandparent, which are the siblings of the group being
                // left. SetFamily also updates _currentParentId.
                SetFamily(parent.IdParent);
                if (FamilySelected != null)
                {
                    // Listeners receive the group that was just left, not the new parent.
                    FamilySelected.Invoke(parent);
                }
            }

            // _currentParentId now holds the new level. In TREE mode this removes breadcrumb
            // entries after that level's button; in TREE_TWO_LEVELS it rebuilds the sibling strip.
            RefreshNavigationTree(_currentParentId);
        }
    }

    /// <summary>
    /// Opens the on-screen keyboard. Closing it clears the barcode box, and pressing Enter filters
    /// the global item list and raises FilterSelected.
    /// </summary>
    protected void SearchButton_Clicked(ButtonXD button)
    {
        Entry tmpEntry = new Entry();
        var keyboard = new KeyboardWT(ItemsSelectionWT.GetInstance().mainWindow, true);
        tmpEntry.Changed += (a, b) =>
        {
            ItemsSelectionWT.GetInstance().SetBarcodeBoxText(tmpEntry.Text);
        };
        keyboard.DestroyEvent += (a, b) =>
        {
            ItemsSelectionWT.GetInstance().SetBarcodeBoxText("");
        };
        keyboard.OnEnterKeyPress += () =>
        {
            // Without a loaded item list, Enter does nothing.
            if (GlobalVars.GlobalListItemBE == null)
            {
                return;
            }
            string content = keyboard.ModifyEntry.Text;

            // Collects ids of visible groups using the visibility check with true as its second
            // argument, while SetFamily passes false.
            int[] visibleGroupIds = GlobalVars.GlobalListItemGroups
                .Where(g => g.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.Default, true))
                .Select(g => g.Id)
                .ToArray();

            List<ItemBE> itemList = GlobalVars.GlobalListItemBE
              .Where(x => ItemMatchedFilter(x, content, visibleGroupIds))
              .ToList();
            // The filter runs even for empty text, but the result is only reported when text was
            // entered.
            if (FilterSelected != null && !string.IsNullOrEmpty(content))
            {
                FilterSelected.Invoke(itemList);
            }
        };
    }

    /// <summary>
    /// Matching is case-insensitive and culture-invariant. A null name or description counts as
    /// empty. Example: "cola" matches an item described "Coca-Cola" if the item is not discontinued
    /// and its group is visible or VisibleOnFamiX is 1.
    /// </summary>
    private static bool ItemMatchedFilter(ItemBE item, string content, int[] visibleGroupIds)
    {
        return !item.Discontinued
            && (visibleGroupIds.Contains(item.GroupId) || item.VisibleOnFamiX == 1)
            && (StringUtils.Contains(item.ShortName1 ?? string.Empty, content, StringComparison.InvariantCultureIgnoreCase)
            || StringUtils.Contains(item.Description ?? string.Empty, content, StringComparison.InvariantCultureIgnoreCase));
    }

    /// <summary>
    /// Loads the visible children of parentId into _currentFamilyList, returns to the first page,
    /// updates the Up button and redraws the grid.
    /// </summary>
    public void SetFamily(int parentId)
    {
        _itemStartIndex = 0;
        _currentParentId = parentId;

        // Get display settings (this function is recursive)
        GetParentDisplaySettingsRecursive(parentId);

        _currentFamilyList = new List<ItemGroupBE>();
        // Children keep the order of the global list unless sorting by name is enabled.
        for (var i = 0; i < GlobalVars.GlobalListItemGroups.Count; i++)
        {
            if (GlobalVars.GlobalListItemGroups[i].IdParent == parentId && GlobalVars.GlobalListItemGroups[i].IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.Default, false))
            {
                _currentFamilyList.Add(GlobalVars.GlobalListItemGroups[i]);
            }
        }

        if (IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName)
        {
            _currentFamilyList = _currentFamilyList.OrderBy(f => f.Description).ToList();
        }

        // SET FAVORITES FAMILY GROUP IN FIRST TILE POSITION (IF REQUIRED)
        if (_currentFamilyList != null)
        {
            // The favorites group is recognised by id Int32.MaxValue. Example: [A, B, Fav] becomes
            // [Fav, A, B] when favorites are shown, or [A, B] when hidden. At index 0 it is left
            // where it is.
            int idx = _currentFamilyList.FindIndex(o => o.Id == Int32.MaxValue);
            // HIDE OR SHOW FAVORITES GROUP
            if (!this.favoritesVisibility.FamixVisibility)
            {
                if (idx > -1)
                    _currentFamilyList.RemoveAt(idx);
            }
            // SET FAVORITES GROUP IN FIRST PLACE
            else if (idx > 0)
            {
                var listItemGroups = _currentFamilyList[idx];
                _currentFamilyList.RemoveAt(idx);
                _currentFamilyList.Insert(0, listItemGroups);
            }

        }
        // If "RootGroup" is 0 the Up Button will be Disabled
        if (_currentParentId == 0)
        {
            // At the top level there is no parent to return to.
            _upButton.Sensitive = false;
        }
        else
        {
            _upButton.Sensitive = true;
        }

        RefreshContent();
    }

    /// <summary>
    /// Walks up the IdParent chain until a group with its own settings is found. Example: group 12
    /// (parent 5), group 5 (parent 0), and settings only for 5: the call for 12 recurses to 5 and
    /// clones 5's settings.
    /// </summary>
    private void GetParentDisplaySettingsRecursive(int familyId)
    {
        if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(familyId))
        {
            // A clone is taken because RefreshContent overwrites Text on this object for each
            // tile.
            _currentItemGroupDisplaySettings = GlobalVars.GlobalItemGroupDisplaySettings[familyId].Clone();
            return;
        }

        var family = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == familyId);
        // Reaching a group with IdParent 0, or an id not in the list, ends the walk with default
        // settings.
        if (family != null && family.IdParent > 0)
        {
            GetParentDisplaySettingsRecursive(family.IdParent);
        }
        else
        {
            _currentItemGroupDisplaySettings = new ItemGroupDisplaySettings();
        }
    }

    /// <summary>
    /// Clears the grid and fills one page of tiles, starting at _itemStartIndex, row by row.
    /// </summary>
    private void RefreshContent()
    {
        // A start index equal to Count passes this check and leaves the grid empty. Only a larger
        // index keeps the old tiles.
        if (_currentFamilyList == null || _itemStartIndex > _currentFamilyList.Count) return;

        // Remove childrens
        foreach (CustomButtonCC child in _familyContent.Children)
        {
            // Buttons are unhooked before being destroyed, matching the subscription made in
            // GetItemButton.
            _familyContent.Remove(child);
            child.Clicked -= FamilyBt_Clicked;
            child.Dispose();
            child.Destroy();
        }

        uint left = 0;
        uint right = 1;
        uint top = 0;
        uint bottom = 1;

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        for (var i = _itemStartIndex; i < _currentFamilyList.Count; i++)
        {
            // A ratio of 0.5 makes tiles half height whenever a strip or second row shares the
            // space. In TREE_TWO_LEVELS the top level has no strip, so it keeps full height.
            decimal heightRatio = (terminalFamixNavigationMode == FamixNavigation.TREE || terminalFamixNavigationMode == FamixNavigation.TREE2_LEVEL || (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS && _currentParentId > 0)) ? new decimal(0.5) : new decimal(0);
            if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(_currentFamilyList[i].Id))
            {
                // Groups with their own settings get a fresh clone each time, so nothing is
                // written back into the global dictionary.
                ButtonBE button = GetItemButton(heightRatio, GlobalVars.GlobalItemGroupDisplaySettings[_currentFamilyList[i].Id].Clone(), _currentFamilyList[i].Id.ToString(), _currentFamilyList[i].Description, string.Empty, left, right, top, bottom);

                _familyContent.Attach(button.Button, left, right, top, bottom, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
            }
            else
            {
                // Text is overwritten on the shared object just before each call. GetItemButton
                // copies the text into the button at once, so each tile keeps its own label.
                _currentItemGroupDisplaySettings.Text = _currentFamilyList[i].Description;
                ButtonBE button = GetItemButton(heightRatio, _currentItemGroupDisplaySettings, _currentFamilyList[i].Id.ToString(), _currentFamilyList[i].Description, string.Empty, left, right, top, bottom);

                _familyContent.Attach(button.Button, left, right, top, bottom, AttachOptions.Shrink, AttachOptions.Shrink, 0, 0);
            }

            // Stops after filling the bottom-right cell. Example: 5 columns and 1 row stops after
            // the tile in cells 4 to 5 of row 0 to 1.
            if (bottom >= _rows && right >= _columns)
            {
                break;
            }

            // After the last column, the next tile starts a new row at column 0.
            if (right == _columns)
            {
                left = 0;
                right = 1;
                top++;
                bottom++;
            }
            else
            {
                left++;
                right++;
            }

            // Also caps the page at _columns * _rows tiles, counted from _itemStartIndex.
            if (i - _itemStartIndex >= (_columns * _rows) - 1)
            {
                break;
            }
        }

        // Newly attached buttons stay hidden until shown.
        _contentVbox.ShowAll();
    }

    /// <summary>
    /// Handles tiles, sibling-strip buttons, breadcrumb entries and the root button. The target
    /// group id is read from the button's Name.
    /// </summary>
    private void FamilyBt_Clicked(object button, EventArgs args)
    {
        var familyId = 0;
        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        // Tile Names come from GetItemButton's function argument, which is the group id. The root
        // button's Name is "0".
        if (int.TryParse(((CustomButtonCC)button).Name, out familyId))
        {
            // A group with children is opened as the new level.
            if (GlobalVars.GlobalListItemGroups.Any(x => x.IdParent == familyId))
            {
                SetFamily(familyId);

                if (terminalFamixNavigationMode == FamixNavigation.TREE && familyId != 0)
                {
                    // Appends a clone of the clicked button to the breadcrumb. When an earlier
                    // breadcrumb entry is clicked, this adds a duplicate at the end.
                    // RefreshNavigationTree then removes it, together with every entry after the
                    // first match.
                    SetTreePosition((button as CustomButtonCC).Clone(100, 100, null), familyId);
                }
            }
            else if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
            {
                // For a leaf in TREE_TWO_LEVELS, the grid shows the level containing the clicked
                // group, so the clicked group stays visible among its siblings.
                var parent = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == familyId);
                if (parent != null)
                {
                    SetFamily(parent.IdParent);
                }
            }

            var itemGroup = GlobalVars.GlobalListItemGroups.SingleOrDefault(x => x.Id == familyId);
            if (itemGroup != null && FamilySelected != null)
            {
                // Only raised when a group with that id exists in the list.
                FamilySelected.Invoke(itemGroup);
            }

            // Trims the breadcrumb back to the clicked level, or rebuilds the sibling strip.
            RefreshNavigationTree(familyId);
        }
    }

    /// <summary>
    /// Only acts in TREE mode. The button's Name and click handler are set again, so clicking it
    /// later navigates back to that level.
    /// </summary>
    private void SetTreePosition(CustomButtonCC button, int familyId)
    {
        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        if (terminalFamixNavigationMode == FamixNavigation.TREE)
        {
            button.Name = familyId.ToString();
            button.Clicked += FamilyBt_Clicked;

            _navigationTreeBox.PackStart(button, false, false, 0);

            _navigationTreeBox.Show();
        }
    }

    /// <summary>
    /// In TREE mode, trims the breadcrumb after the entry for familyId. In TREE_TWO_LEVELS,
    /// rebuilds the sibling strip for the current parent.
    /// </summary>
    public void RefreshNavigationTree(int familyId)
    {
        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

        if (terminalFamixNavigationMode == FamixNavigation.TREE)
        {
            var migamiliarStart = false;
            // Example: the breadcrumb holds 0, 3, 8, 8 and familyId is 8. Everything after the
            // first 8 is removed, leaving 0, 3, 8. If no entry matches, nothing is removed.
            foreach (CustomButtonCC child in _navigationTreeBox)
            {
                if (migamiliarStart)
                {
                    child.Clicked -= FamilyBt_Clicked;
                    _navigationTreeBox.Remove(child);
                    child.Dispose();
                    child.Destroy();
                }
                else if (child.Name.Equals(familyId.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    migamiliarStart = true;
                }
            }
        }

        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            // The strip is always emptied first, so at the top level it stays empty.
            foreach (CustomButtonCC child in _navigationTreeSubLevelBox)
            {
                child.Clicked -= FamilyBt_Clicked;
                _navigationTreeSubLevelBox.Remove(child);
                child.Dispose();
                child.Destroy();
            }

            if (_currentParentId > 0)
            {
                var parentFamily = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id == _currentParentId);

                // Siblings of the current parent, including the parent itself, filtered by
                // terminal visibility.
                _firstLevelFamilys = GlobalVars.GlobalListItemGroups.Where(x => x.IdParent == parentFamily.IdParent && x.IsVisibleOnCurrentTerminal(ItemGroupVisibilityType.Default, false)).ToList();
                if (IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName)
                {
                    _firstLevelFamilys = _firstLevelFamilys.OrderBy(f => f.Description).ToList();
                }

                // SET FAVORITES FAMILY GROUP IN FIRST TILE POSITION (IF REQUIRED)
                if (_firstLevelFamilys != null)
                {
                    // Same favorites rule as in SetFamily: the favorites group is removed when
                    // hidden, otherwise moved to the front.
                    int idx = _firstLevelFamilys.FindIndex(o => o.Id == Int32.MaxValue);
                    // HIDE OR SHOW FAVORITES GROUP
                    if (!this.favoritesVisibility.FamixVisibility)
                    {

                        if (idx > -1)
                            _firstLevelFamilys.RemoveAt(idx);
                    }
                    // SET FAVORITES GROUP IN FIRST PLACE
                    else if (idx > 0)
                    {
                        var listItemGroups = _firstLevelFamilys[idx];
                        _firstLevelFamilys.RemoveAt(idx);
                        _firstLevelFamilys.Insert(0, listItemGroups);

                    }

                }


                if (_firstLevelFamilys != null)
                {
                    // Shows at most _columns buttons from _itemSubStartIndex. Example: with 5
                    // columns and start 5, entries 5 through 9 are shown.
                    for (var i = _itemSubStartIndex; i < _firstLevelFamilys.Count; i++)
                    {
                        if (GlobalVars.GlobalItemGroupDisplaySettings.ContainsKey(_firstLevelFamilys[i].Id))
                        {
                            ButtonBE button = GetItemButton(new decimal(0.5), GlobalVars.GlobalItemGroupDisplaySettings[_firstLevelFamilys[i].Id].Clone(), _firstLevelFamilys[i].Id.ToString(), _firstLevelFamilys[i].Description, string.Empty);
                            _navigationTreeSubLevelBox.PackStart(button.Button, false, false, 0);
                        }
                        else
                        {
                            // Loads the inherited settings for this sibling's parent into their own
                            // object, keeping the current level's settings in place.
                            var currentSettings = _currentItemGroupDisplaySettings;
                            GetParentDisplaySettingsRecursive(_firstLevelFamilys[i].IdParent);
                            var siblingSettings = _currentItemGroupDisplaySettings;
                            _currentItemGroupDisplaySettings = currentSettings;
                            siblingSettings.Text = _firstLevelFamilys[i].Description;
                            ButtonBE button = GetItemButton(new Decimal(0.5), siblingSettings, _firstLevelFamilys[i].Id.ToString(), _firstLevelFamilys[i].Description, string.Empty);
                            _navigationTreeSubLevelBox.PackStart(button.Button, false, false, 0);
                        }

                        if (i - _itemSubStartIndex >= _columns - 1)
                        {
                            break;
                        }
                    }

                    // Highlights the current parent among the siblings and in the grid.
                    SetState(parentFamily);
                }
            }
        }
    }

    /// <summary>
    /// Marks every button whose Name parses to family.Id as selected, and clears the selection on
    /// others not in the Normal state. The sibling strip is handled the same way in TREE_TWO_LEVELS
    /// mode.
    /// </summary>
    public void SetState(ItemGroupBE family)
    {
        var familyId = 0;
        foreach (CustomButtonCC child in _familyContent.Children)
        {
            if (int.TryParse(child.Name, out familyId) && familyId == family.Id)
            {
                child.AddSelection(true);
            }
            else if (child.State != StateType.Normal)
            {
                child.RemoveSelection();
            }
        }

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();
        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            foreach (CustomButtonCC child in _navigationTreeSubLevelBox.Children)
            {
                if (int.TryParse(child.Name, out familyId) && familyId == family.Id)
                {
                    child.AddSelection(true);
                }
                else if (child.State != StateType.Normal)
                {
                    child.RemoveSelection();
                }
            }
        }
    }

    /// <summary>
    /// Moves the grid page, and in TREE_TWO_LEVELS the strip page, so that the given family is
    /// visible. The strip itself is not redrawn here.
    /// </summary>
    public void SetIniIndex(ItemGroupBE family)
    {
        if (_currentFamilyList != null)
        {
            var listIndex = _currentFamilyList.IndexOf(_currentFamilyList.FirstOrDefault(x => x.Id == family.Id));
            if (listIndex >= 0)
            {
                // Rounds down to the start of the page holding the family. Example: 5 columns, 1
                // row, index 7 gives page 1 and start index 5.
                var truncatedIniIndex = (int)Math.Truncate(listIndex / (decimal)(_columns * _rows));
                _itemStartIndex = (int)(truncatedIniIndex * (_columns * _rows));

                RefreshContent();
            }
        }

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();
        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            if (_firstLevelFamilys != null)
            {
                var firstLevelFamilyIndex = _firstLevelFamilys.FindIndex(x => x.Id == family.Id);
                if (firstLevelFamilyIndex >= 0)
                {
                    // The strip pages by _columns. Example: index 12 with 5 columns gives start
                    // index 10.
                    var truncatedIniIndex = (int)Math.Truncate(firstLevelFamilyIndex / (decimal)_columns);
                    _itemSubStartIndex = (int)(truncatedIniIndex * _columns);
                }
            }
            else
            {
                // With no sibling list yet, the strip starts from the beginning.
                _itemSubStartIndex = 0;
            }
        }
    }

    /// <summary>
    /// Goes back one grid page, and in TREE_TWO_LEVELS also one strip page, never below 0.
    /// </summary>
    private void LeftButton_Clicked(ButtonXD button)
    {
        // Int minus uint is evaluated as long, so the difference can go negative. Example: start 5
        // with a page size of 5 gives 0, which fails the test and clamps to 0.
        if (_itemStartIndex - (_columns * _rows) > 0)
        {
            _itemStartIndex -= (int)(_columns * _rows);
        }
        else
        {
            _itemStartIndex = 0;
        }

        RefreshContent();

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();
        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            // Same clamping for the strip: 7 minus 5 leaves 2, while 3 minus 5 becomes 0.
            if (_itemSubStartIndex - _columns > 0)
            {
                _itemSubStartIndex -= (int)_columns;
            }
            else
            {
                _itemSubStartIndex = 0;
            }

            RefreshNavigationTree(_currentParentId);
        }
    }

    /// <summary>
    /// Goes forward only when the next page start lies inside the list. Example: 12 groups, page
    /// size 5: 0 to 5 to 10; from 10, 15 is not below 12, so nothing moves.
    /// </summary>
    private void RightButton_Clicked(ButtonXD button)
    {
        if (_currentFamilyList != null && _itemStartIndex + (_columns * _rows) < _currentFamilyList.Count)
        {
            _itemStartIndex += (int)(_columns * _rows);

            RefreshContent();
        }

        var terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();
        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
        {
            if (_firstLevelFamilys != null)
            {
                // The strip is redrawn only when its start index actually changes.
                if (_itemSubStartIndex + _columns < _firstLevelFamilys.Count)
                {
                    _itemSubStartIndex += (int)_columns;
                    RefreshNavigationTree(_currentParentId);
                }
            }
        }
    }

    /// <summary>
    /// Builds a group button sized from the main window and styled by displaySettings. It also
    /// returns the ButtonBE record holding the grid cell and text metadata. The function argument
    /// becomes the button's Name, which FamilyBt_Clicked parses.
    /// </summary>
    private ButtonBE GetItemButton(decimal heightRatio, DisplaySettings displaySettings, string function, string buttonText, string parameter, uint left = 0, uint right = 1, uint top = 0, uint bottom = 1)
    {
        if (displaySettings == null)
        {
            displaySettings = new DisplaySettings();
            // Example: with 5 columns the default font is "sans 11".
            displaySettings.Font = "sans " + (6 + (10 - _columns));
            displaySettings.FontColor = new MyColor(65535, 65535, 65535);
            displaySettings.BackgroudImagePath = "3";
            displaySettings.ImagePosition = ButtonContentAlignment.Center;
            displaySettings.ImagePath = "[ Select ]";
            displaySettings.Text = buttonText;
        }

        var page = GlobalVars.FamixPlus_PageNumber;
        var sysItemGroup = false;

        var width = 0;
        var height = 0;

        var borderButtonPaddingWidth = 5;
        var borderButtonPaddingHeight = 8;

        // Get width. If the width is not greater than 5, the base width = 1024
        width = CalculateWidthBase(ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width > borderButtonPaddingWidth ? ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width : ViewUtils.scale(1024));

        // Get height. If the height is not greater than 8, the base height = 768
        height = CalculateHeightBase(ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height > borderButtonPaddingHeight ? ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height : ViewUtils.scaleHeight(768));

        // Subtract the button padding
        width -= borderButtonPaddingWidth;
        height -= borderButtonPaddingHeight;

        if (heightRatio > 0)
        {
            // Example: a height of 88 with ratio 0.5 becomes 44. The cast truncates any fraction.
            height = (int)(height * heightRatio);
        }

        var buttonBE = new ButtonBE();
        CustomButtonCC btn;
        CustomButtonCC.ItemImageBE itemImage = null;

        var buttonId = Guid.NewGuid().ToString();

        var color = new Color
        {
            Red = displaySettings.FontColor.Red,
            Green = displaySettings.FontColor.Green,
            Blue = displaySettings.FontColor.Blue,
            Pixel = displaySettings.FontColor.Pixel
        };

        // The background is looked up first in the style colour folder, then in the user buttons
        // folder.
        string imagePath = Constant.PathStyleImageColor + displaySettings.BackgroudImagePath + ".png";
        if (!File.Exists(imagePath))
        {
            imagePath = Constant.PathUserButtons + displaySettings.BackgroudImagePath + ".png";
        }

        buttonBE.PageNumber = page;
        buttonBE.Width = width;
        buttonBE.Height = height;
        buttonBE.Left = left;
        buttonBE.Top = top;
        buttonBE.Right = right;
        buttonBE.Bottom = bottom;
        buttonBE.Id = buttonId;
        buttonBE.Text = displaySettings.Text;
        buttonBE.FontColor = color;
        buttonBE.FontDescription = displaySettings.Font;
        buttonBE.Align = displaySettings.FontPosition.ToString();
        buttonBE.Image = displaySettings.ImagePath;
        buttonBE.Style = displaySettings.BackgroudImagePath;
        // Carries the group id, which is later copied into the button's Name.
        buttonBE.Function = function;
        buttonBE.Script = "[ Select ]";
        buttonBE.Parameter = parameter;

        var cropSizeWidth = Function.GetCropSizeWidth(buttonBE.Width, buttonBE.Text);
        var cropSizeHeight = Function.GetCropSizeHeight(buttonBE.Height, buttonBE.Text);

        var resizeWidth = 0;
        var resizeHeight = 0;

        // The crop sizes give the space left beside the text. These feed the image size computed
        // into resizeWidth and resizeHeight.
        ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonBE.Width, buttonBE.Height, cropSizeWidth, cropSizeHeight, out resizeWidth, out resizeHeight);

        // "[ Select ]" means no image. Otherwise the image is searched in the user items folder,
        // then in the style icon folder.
        if (displaySettings.ImagePath != "[ Select ]")
        {
            var sImagePath = System.IO.Path.Combine(Constant.PathUserItems, displaySettings.ImagePath + ".png");
            if (!File.Exists(sImagePath))
            {
                sImagePath = System.IO.Path.Combine(Constant.PathStyleImageIcon, displaySettings.ImagePath + ".png");
            }

            itemImage = new CustomButtonCC.ItemImageBE(sImagePath, resizeWidth, resizeHeight, displaySettings.ImagePosition);
        }

        btn = new CustomButtonCC(imagePath, width, height) { KeepFirstImageAspect = true };

        buttonBE.Button = btn;

        CustomButtonCC.ItemTextBE textBE;
        // Both branches add the same text. The only difference is whether the image is added
        // first.
        if (itemImage != null)
        {
            buttonBE.Align = displaySettings.FontPosition.ToString();
            buttonBE.AlignImage = displaySettings.ImagePosition.ToString();
            textBE = new CustomButtonCC.ItemTextBE(displaySettings.Text, displaySettings.FontPosition, sysItemGroup, Pango.FontDescription.FromString(displaySettings.Font), color);
            btn.AddItemImageBE(itemImage);
            btn.AddItemTextBE(textBE);
        }
        else
        {
            buttonBE.Align = displaySettings.FontPosition.ToString();
            buttonBE.AlignImage = displaySettings.ImagePosition.ToString();
            textBE = new CustomButtonCC.ItemTextBE(displaySettings.Text, displaySettings.FontPosition, sysItemGroup, Pango.FontDescription.FromString(displaySettings.Font), color);
            btn.AddItemTextBE(textBE);
        }

        btn.Id = buttonId;
        btn.WidthRequest = ViewUtils.scale(width);
        btn.HeightRequest = ViewUtils.scaleHeight(height);
        btn.Name = function;
        // Each new button is hooked here. RefreshContent and RefreshNavigationTree unhook it
        // before destroying it.
        btn.Clicked += FamilyBt_Clicked;

        return buttonBE;
    }

    /// <summary>
    /// Divides the available height by _pageRows. The result goes through scaleBaseHeight only when
    /// a scale height is configured.
    /// </summary>
    private int CalculateHeightBase(int height)
    {
        var heightBase = 0;

        if (ViewUtils.scaleSizeHeight == 0)
        {
            heightBase = height / Convert.ToInt32(_pageRows);
        }
        else
        {
            heightBase = ViewUtils.scaleBaseHeight(height / Convert.ToInt32(_pageRows));
        }

        return heightBase;
    }

    /// <summary>
    /// Reserves 250 units of width, scaled when scaling is on, and divides the rest by
    /// _pageColumns. Example: (1024 - 250) / 8 = 96.
    /// </summary>
    private int CalculateWidthBase(int width)
    {
        var widthBase = 0;

        if (ViewUtils.scaleSizeWidth == 0)
        {
            widthBase = (width - 250) / Convert.ToInt32(_pageColumns);
        }
        else
        {
            widthBase = ViewUtils.scaleBase((width - ViewUtils.scale(250)) / Convert.ToInt32(_pageColumns));
        }

        return widthBase;
    }

    /// <summary>
    /// Builds the breadcrumb's root button. It is sized like a half-height tile, but it is read
    /// straight from the window allocation with no fallback size.
    /// </summary>
    private CustomButtonCC GenerateRootButtonCC()
    {
        var displaySettings = new ItemGroupDisplaySettings();

        displaySettings.Font = "sans " + (6 + (10 - _columns));
        displaySettings.FontColor = new MyColor(65535, 65535, 65535);
        displaySettings.BackgroudImagePath = "4";
        displaySettings.ImagePosition = ButtonContentAlignment.Center;
        displaySettings.ImagePath = "[ Select ]";
        displaySettings.Text = Language.Translate(72).ToUpper();

        var sysItemGroup = false;

        var intWidth = 0;
        var intHeight = 0;

        // Get width calculate 
        if (ViewUtils.scaleSizeWidth == 0)
        {
            intWidth = (ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width - 250) / Convert.ToInt32(_pageColumns);
        }
        else
        {
            intWidth = ViewUtils.scaleBase((ItemsSelectionWT.GetInstance().mainWindow.Allocation.Width - ViewUtils.scale(250)) / Convert.ToInt32(_pageColumns));
        }

        // Get height calculate
        if (ViewUtils.scaleSizeHeight == 0)
        {
            intHeight = ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height / Convert.ToInt32(_pageRows);
        }
        else
        {
            intHeight = ViewUtils.scaleBaseHeight(ItemsSelectionWT.GetInstance().mainWindow.Allocation.Height / Convert.ToInt32(_pageRows));
        }

        intWidth -= 5;
        intHeight -= 8;

        var heightRatio = new decimal(0.5);

        // The root button is always half height, like tiles shown together with a navigation
        // strip.
        intHeight = (int)(intHeight * heightRatio);

        var color = new Color
        {
            Red = displaySettings.FontColor.Red,
            Green = displaySettings.FontColor.Green,
            Blue = displaySettings.FontColor.Blue,
            Pixel = displaySettings.FontColor.Pixel
        };

        string imagePath = Constant.PathStyleImageColor + displaySettings.BackgroudImagePath + ".png";
        if (!File.Exists(imagePath))
        {
            imagePath = Constant.PathUserButtons + displaySettings.BackgroudImagePath + ".png";
        }

        var cropSizeWidth = Function.GetCropSizeWidth(intWidth, displaySettings.Text);
        var cropSizeHeight = Function.GetCropSizeHeight(intHeight, displaySettings.Text);

        var resizeWidth = 0;
        var resizeHeight = 0;

        ButtonBO.GetInstance().GetItemImageOnButtonSize(intWidth, intHeight, cropSizeWidth, cropSizeHeight, out resizeWidth, out resizeHeight);

        // Name "0" makes FamilyBt_Clicked open the top level.
        var btn = new CustomButtonCC(imagePath, intWidth, intHeight) { Name = "0" };
        var textBE = new CustomButtonCC.ItemTextBE(displaySettings.Text, displaySettings.FontPosition, sysItemGroup, Pango.FontDescription.FromString(displaySettings.Font), color);
        btn.AddItemTextBE(textBE);

        btn.Id = Guid.NewGuid().ToString();
        btn.WidthRequest = ViewUtils.scale(intWidth);
        btn.HeightRequest = ViewUtils.scaleHeight(intHeight);

        btn.Clicked += FamilyBt_Clicked;

        return btn;
    }

    // Right click on the navigation bar shows the options menu
    private void FamixNavigationBar_ButtonPressEvent(object o, ButtonPressEventArgs args)
    {
        // Button 3 is the right mouse button. Other clicks are left to normal handling.
        if (args.Event.Button == 3)
        {
            // Handles the mode items, whose Name is a FamixNavigation value. Choosing the active
            // mode switches back to FAMILIAR; choosing another mode activates it and swaps the
            // strips.
            void NavigationOptions(object sender, EventArgs itemArgs)
            {
                var item = sender as MenuItem;
                FamixNavigation terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();
                if (item == null) return;

                // Enum.Parse throws if an item's Name is not a FamixNavigation member. Only the
                // three mode items use this handler.
                switch ((FamixNavigation)Enum.Parse(typeof(FamixNavigation), item.Name))
                {
                    case FamixNavigation.TREE:
                        if (terminalFamixNavigationMode == FamixNavigation.TREE)
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.FAMILIAR);
                            _contentVbox.Remove(_navigationTreeBox);
                        }
                        else
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.TREE);
                            _contentVbox.Remove(_navigationTreeSubLevelBox);
                            _contentVbox.PackStart(_navigationTreeBox, false, true, 0);
                        }

                        // TREE always uses a single grid row, whether it is being turned on or
                        // off.
                        _rows = 1;

                        break;
                    case FamixNavigation.TREE2_LEVEL:
                        if (terminalFamixNavigationMode == FamixNavigation.TREE2_LEVEL)
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.FAMILIAR);
                            _contentVbox.Remove(_navigationTreeBox);
                            _rows = 1;
                        }
                        else
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.TREE2_LEVEL);
                            _contentVbox.Remove(_navigationTreeBox);
                            _contentVbox.PackStart(_navigationTreeSubLevelBox, false, true, 0);
                            // TREE2_LEVEL is the only mode that uses two grid rows.
                            _rows = 2;
                        }

                        break;
                    case FamixNavigation.TREE_TWO_LEVELS:
                        if (terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS)
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.FAMILIAR);
                            _contentVbox.Remove(_navigationTreeSubLevelBox);
                        }
                        else
                        {
                            IniFile.TerminalConfiguration.TerminalMisc.SetFamixNavigationMode(FamixNavigation.TREE_TWO_LEVELS);

                            _contentVbox.Remove(_navigationTreeBox);
                            _contentVbox.PackStart(_navigationTreeSubLevelBox, false, true, 0);
                        }

                        _rows = 1;

                        break;
                    default:
                        break;
                }

                var provider = new ConfigProvider();
                // The change is saved before the view is refreshed and the owner is notified
                // through Init.
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                Init?.Invoke(this, EventArgs.Empty);
            }

            // Each menu row wraps a CheckButton whose Active flag mirrors the current setting when
            // the menu opens.
            FamixNavigation terminalFamixNavigationMode = IniFile.TerminalConfiguration.TerminalMisc.GetFamixNavigationMode();

            var menu = new Menu();

            var modeMenu = new MenuItem(Language.Translate(39840));
            var modeSubmenu = new Menu();
            modeMenu.Submenu = modeSubmenu;

            // NAVIGATION OPTION FAMIX PLUS MODE: TREE
            MenuItem treeMode = new MenuItem { Name = FamixNavigation.TREE.ToString() };
            CheckButton tree = new CheckButton(Language.Translate(39841))
            {
                Active = terminalFamixNavigationMode == FamixNavigation.TREE
            };

            treeMode.Add(tree);
            modeSubmenu.Add(treeMode);

            // NAVIGATION OPTION FAMIX PLUS MODE: TREE_TWO_LEVELS
            MenuItem treeTwoLevelsMode = new MenuItem { Name = FamixNavigation.TREE_TWO_LEVELS.ToString() };
            CheckButton treeTwoLevels = new CheckButton(Language.Translate(39842))
            {
                Active = terminalFamixNavigationMode == FamixNavigation.TREE_TWO_LEVELS
            };

            treeTwoLevelsMode.Add(treeTwoLevels);
            modeSubmenu.Add(treeTwoLevelsMode);

            // NAVIGATION OPTION FAMIX PLUS MODE: TREE2_LEVEL
            MenuItem tree2Level = new MenuItem { Name = FamixNavigation.TREE2_LEVEL.ToString() };
            CheckButton tree2LevelMenuItem = new CheckButton(Language.Translate(40585))
            {
                Active = terminalFamixNavigationMode == FamixNavigation.TREE2_LEVEL
            };

            tree2Level.Add(tree2LevelMenuItem);
            modeSubmenu.Add(tree2Level);

            menu.Add(modeMenu);

            MenuItem displayMenu = new MenuItem(Language.Translate(39176));
            Menu displaySubmenu = new Menu();
            displayMenu.Submenu = displaySubmenu;

            MenuItem showMonetaryCost = new MenuItem();
            CheckButton showMonetaryCostCheckButton = new CheckButton($"{Language.Translate(15030)} ({Language.Translate(14043)})")
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons
            };

            showMonetaryCost.Add(showMonetaryCostCheckButton);
            displaySubmenu.Add(showMonetaryCost);

            MenuItem showMonetaryCostInCurrencySecondary = new MenuItem();
            CheckButton showMonetaryCostInCurrencySecondaryCheckButton = new CheckButton($"{Language.Translate(15030)} ({Language.Translate(14013)})")
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons
            };

            showMonetaryCostInCurrencySecondary.Add(showMonetaryCostInCurrencySecondaryCheckButton);
            displaySubmenu.Add(showMonetaryCostInCurrencySecondary);

            menu.Add(displayMenu);
            MenuItem sortElements = new MenuItem();
            CheckButton sortElementsCheckButton = new CheckButton(Language.Translate(39236))
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName
            };

            sortElements.Add(sortElementsCheckButton);
            menu.Add(sortElements);

            MenuItem sortItemsByNameMenu = new MenuItem();
            CheckButton sortItemsByNameCheckButton = new CheckButton(Language.Translate(39834))
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName
            };

            sortItemsByNameMenu.Add(sortItemsByNameCheckButton);
            menu.Add(sortItemsByNameMenu);

            MenuItem sortProductsMenu = new MenuItem();
            CheckButton sortProductsCheckButton = new CheckButton(Language.Translate(39237))
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly
            };

            sortProductsMenu.Add(sortProductsCheckButton);
            menu.Add(sortProductsMenu);

            MenuItem useShortDescriptionMenu = new MenuItem();
            CheckButton useShortDescriptionCheckButton = new CheckButton(Language.Translate(39177))
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription
            };

            useShortDescriptionMenu.Add(useShortDescriptionCheckButton);
            menu.Add(useShortDescriptionMenu);

            MenuItem hideFamIXMenu = new MenuItem();
            CheckButton hideFamIXCheckButton = new CheckButton(Language.Translate(40586))
            {
                Active = IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar
            };

            hideFamIXMenu.Add(hideFamIXCheckButton);
            menu.Add(hideFamIXMenu);

            menu.Popup();
            menu.ShowAll();

            // Handlers are attached after Popup; they only run when an item is later activated.
            treeMode.Activated += NavigationOptions;
            tree2Level.Activated += NavigationOptions;
            treeTwoLevelsMode.Activated += NavigationOptions;

            // Each option handler flips one TerminalMisc flag, saves it, resets the navigation
            // strip to the top level and invokes Init with null arguments.
            showMonetaryCost.Activated += (a, b) =>
            {
                IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons =
                !IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons;

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            showMonetaryCostInCurrencySecondary.Activated += (a, b) =>
            {
                IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons =
                !IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons;

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            sortElements.Activated += (a, b) =>
            {
                IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName =
                !IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemGroupsByName;

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            sortItemsByNameMenu.Activated += (a, b) =>
            {
                IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName =
                !IniFile.TerminalConfiguration.TerminalMisc.FamixSortItemsByName;

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            sortProductsMenu.Activated += (a, b) =>
            {
                if (IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly)
                {
                    IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly = false;
                }
                else
                {
                    IniFile.TerminalConfiguration.TerminalMisc.FamixShowGroupItemsOnly = true;
                }

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            useShortDescriptionMenu.Activated += (a, b) =>
            {
                if (IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription)
                {
                    IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription = false;
                }
                else
                {
                    IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription = true;
                }

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            hideFamIXMenu.Activated += (a, b) =>
            {
                // Show FamIX Tool Bar
                if (IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar)
                {
                    IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar = false;

                    // Re-inserts the arrows at the first and third positions, with the content
                    // column between them.
                    _navigationBox.PackStart(_leftButton, true, true, 1);
                    ((Box.BoxChild)_navigationBox[_leftButton]).Position = 0;

                    _navigationBox.PackStart(_rightButton, true, true, 1);
                    ((Box.BoxChild)_navigationBox[_rightButton]).Position = 2;

                    // Reverses the extra column the constructor adds while the arrows are hidden,
                    // and resizes the Table to match.
                    _columns--;

                    _familyContent.NColumns = _columns;
                }
                else
                {
                    IniFile.TerminalConfiguration.TerminalMisc.FamixHideNavigationBar = true;
                    _navigationBox.Remove(_leftButton);
                    _navigationBox.Remove(_rightButton);

                    // Hiding the arrows frees width, so the grid gains one column.
                    _columns++;

                    _familyContent.NColumns = _columns;
                }

                var provider = new ConfigProvider();
                provider.Save(IniFile.TerminalConfiguration.TerminalMisc, false);

                RefreshNavigationTree(0);
                if (Init != null)
                {
                    Init(this, null);
                }
            };

            // Marks the right click as handled, so it does not propagate further.
            args.RetVal = true;
        }
    }

    // Delegados y Eventos de la ventana
    public delegate void FamilySelectedHandler(ItemGroupBE family);

    /// <summary>
    /// Receives the list of items that matched the search text.
    /// </summary>
    public delegate void FilterSelectedHandler(List<ItemBE> itemList);
}
