/*
 * Runs a modal, full-size window in which the operator builds one or more set menus for a board. A
 * 3 by 3 grid on the left first pages through the menu items, then walks through the chosen menu's
 * composition levels. Each pick becomes a row in the right-hand list, tied to its menu header by a
 * shared ItemOrder. Plus, minus, copy, quantity and observation buttons edit those rows, keeping
 * sub-item quantities as multiples of the header quantity, and the total is recomputed after each
 * change. On confirm, ActionPay sends the rows through ItemsSelectionWT.ITEM_N, optionally
 * splitting a multi-unit menu into separate one-unit menus. A second constructor reopens an
 * existing document menu, rebuilds its rows, and ProcessEditable reconciles the document with the
 * edited rows before the new ones are sent.
 */
using System;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Utils;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using XRest.UI_Widget;
using RalnoRa.Framework;
using RalnoRa.Data.Providers;
using static RalnoRa.Entities.CommonStructures;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    /// <summary>
    /// Menu selection dialog window
    /// </summary>
    public class MenuSelectionDG : Gtk.Window
    {
        // menu base
        HBox hboxBase;
        VBox vboxLeft;
        HBox hboxHeader;
        Table tableItens;

        // menu right
        VBox vboxRight;
        /// <summary>
        /// Composition rows loaded by LoadTableItens for ItemKeyId. Levels, grid buttons and the
        /// required-item check all read this list. Grid buttons hold references to its entries
        /// rather than copies, so the picks in CreateTableItens and VerifyRequired change these
        /// same objects.
        /// </summary>
        List<MenuCompositionBE> listMenuCompositionBE = new List<MenuCompositionBE>();
        /// <summary>
        /// Distinct LineLevel values of the current menu in ascending order, built by LoadLevels.
        /// With levels [1, 2, 4], index 2 shows level 4.
        /// </summary>
        List<int> CurrentListLevel = new List<int>();
        /// <summary>
        /// An index into CurrentListLevel, not a level value. Several places set it to LineLevel
        /// minus one, which presumes levels numbered from 1 without gaps.
        /// </summary>
        int CurrentLevel = 0;

        /// <summary>
        /// These mirror the enabled state of the next and back arrows, as set by SetImageNext and
        /// SetImageBack. ActionButtonItem also sets NextLevel when a level's pick quota is reached.
        /// VerifyRequired and ActionBackLevel move only while their flag is true.
        /// </summary>
        bool NextLevel = false;
        bool BackLevel = false;
        /// <summary>
        /// True while the grid shows the paged menu list and false while it shows composition
        /// levels. The arrow handlers page menus or change levels depending on it.
        /// </summary>
        bool menuLevel = true;
        /// <summary>
        /// ItemOrder of the menu instance being built or edited. Each picked row takes it so that
        /// GetMenuHeaderFromItem and GetQuantityOfMenu can find its header. New values come from
        /// EnsureUniqueSortLevelInTempTables, and selecting a list row resets it to that row's
        /// order.
        /// </summary>
        int OrderNumber = 0;
        int BoardNumber = 0;
        int EmployeeNumber = 0;
        /// <summary>
        /// Key of the menu whose levels are shown; null or empty means the grid shows the menu
        /// list.
        /// </summary>
        string ItemKeyId = "";
        /// <summary>
        /// Price line id for every price-table lookup in this window, set by the main constructor.
        /// </summary>
        int _currentPriceLine = 1;
        /// <summary>
        /// Replace mode, started by ActionModify. While it is true, the next grid pick swaps
        /// toModify's row instead of adding one, and previousLevel holds the level index to return
        /// to afterwards.
        /// </summary>
        bool modifyActive = false;
        int previousLevel = 0;
        MenuListItemWT toModify = null;
        /// <summary>
        /// Picks made on the current level since the last advance. It is compared with the row's
        /// LineItems to decide when the next level opens.
        /// </summary>
        int QntItemsLine = 0;
        /// <summary>
        /// List handed to the list adapter in CreateWidgets.
        /// </summary>
        List<MenuCompositionBE> data = new List<MenuCompositionBE>();
        Label labelHeader;
        Image imgNext;
        Image imgNewMenu;
        Image imgBack;
        EventBox eventboxNext;
        EventBox eventboxNewMenu;
        EventBox eventboxBack;
        Label labelTotalValue;
        Entry _entryObservation;
        /// <summary>
        /// Half-open window [menuIndexIni, menuIndexMax) over listMenu, drawn as one page of up to
        /// nine menu buttons.
        /// </summary>
        int menuIndexIni = 0;
        int menuIndexMax = 0;
        List<ItemBE> listMenu = new List<ItemBE>();
        private ListViewWT list;

        XDctrButtonWT buttonQuantity;
        XDctrButtonWT buttonPlus;
        XDctrButtonWT buttonMinus;


        /// <summary>
        /// Edit mode only. Maps each row rebuilt from the document to the document body it came
        /// from, so ProcessEditable can compare quantities and find bodies. Rows added during the
        /// edit are put here once their new bodies are created.
        /// </summary>
        private Dictionary<MenuCompositionBE, DocumentBodyBE> _editableMenuAndSubItems = new Dictionary<MenuCompositionBE, DocumentBodyBE>();
        /// <summary>
        /// Maps an ItemOrder generated while splitting the edited menu into one-unit menus to the
        /// edited menu's SortLevel. ActionPay uses it to skip rows already sent, and
        /// ResetItemOrders uses it to restore their order.
        /// </summary>
        private Dictionary<int, int> _itemOrderToSortLevelMap = new Dictionary<int, int>();

        private readonly DocumentControllerBO _documentController = ItemsSelectionWT.GetInstance().documentController;
        private readonly DocumentBodyBO _documentBodyBO = DocumentBodyBO.GetInstance();
        /// <summary>
        /// Created in the main constructor; the edit constructor relies on the chained call having
        /// set it.
        /// </summary>
        private PriceTableManager _priceTableManager = null;
        private DocumentBodyBE _editableMenu;
        private readonly SalesDocumentProvider _salesDocumentProvider;
        private readonly DbUniversal _dataContext;
        private Gtk.Window _parentWindow;

        /// <summary>
        /// Opens an existing menu body for editing. The chained constructor builds the window, and
        /// its Shown handler loads the composition rows for menu.ItemKeyId and adds a fresh header
        /// row. This body then rebuilds the list from the document: the header, each direct
        /// sub-item and their complement rows. subItemMenu, when given, chooses the row to select
        /// and the level to open, and ActionModify at the end puts that row into replace mode.
        /// </summary>
        public MenuSelectionDG(Gtk.Window parent, int boardNumber, int employeeNumber, DocumentBodyBE menu, DocumentBodyBE subItemMenu, DbUniversal dataContext = null) : this(parent, boardNumber, employeeNumber, menu.ItemKeyId)
        {
            // When dataContext is null this clones the current database again, replacing the clone
            // that the chained constructor stored in these readonly fields.
            _dataContext = dataContext ?? Db.CurrentDatabase.Clone();
            _salesDocumentProvider = new SalesDocumentProvider(_dataContext);

            _editableMenu = menu;
            // Drops the rows that the chained constructor's load step added for a new instance, so
            // only rows rebuilt from the document remain.
            list.Clear();
            // Child bodies that hang under another body: every ComplementScreen one, and
            // Complement ones only when IsInEditModeBeforeSendingToKitchen finds no copy of them
            // in the temp documents table.
            var children = menu.ChildrenMenu.Where(x => x.ParentGuid != Guid.Empty && ((x.ItemType == (int)ItemType.Complement && IsInEditModeBeforeSendingToKitchen(x.Guid)) || x.ItemType == (int)ItemType.ComplementScreen)).ToList();
            // The header keeps the document's SortLevel as its ItemOrder and takes its price from
            // the current price line, not from the stored body.
            var w = new MenuCompositionBE
            {
                ItemDescription = menu.ItemDescription,
                ItemId = menu.ItemKeyId,
                ItemPrice = _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, menu.ItemKeyId).Prices.TaxIncludedPrice,
                MenuId = menu.ItemKeyId,
                ItemOrder = menu.SortLevel,
                MenuQuantity = (int)menu.Quantity
            };

            // Fills w.ComplementsList from the children whose parent is the header body.
            LoadComplementsAndObservations(w, children, menu.Guid);


            // As elsewhere in this class, the second argument is false for header rows and true
            // for the rest.
            list.AddNewItem(w, false);
            AddComplementsAndObservationsToMenuItemList(w);
            // Records the header against its body; ProcessEditable later reverses this map.
            _editableMenuAndSubItems.Add(w, menu);

            foreach (DocumentBodyBE body in menu.ChildrenMenu)
            {
                // Only direct sub-items become rows here. Bodies with a parent are complements,
                // carried in their owner's complement list instead.
                if (body.ParentGuid != Guid.Empty) continue;

                // MenuId and ItemOrder copied from the header are what tie this row to it for
                // GetMenuHeaderFromItem and GetQuantityOfMenu.
                var menuCompositionBE = new MenuCompositionBE
                {
                    ItemDescription = body.ItemDescription,
                    ItemId = body.ItemKeyId,
                    MenuId = w.ItemId,
                    ItemOrder = w.ItemOrder,
                    MenuQuantity = (int)body.Quantity
                };

                // Copies level, position, price and flags from the matching composition row.
                // Without a match, the row keeps only the values set just above.
                SetSubItemProperties(menuCompositionBE, subItemMenu, w, body, children);

                list.AddNewItem(menuCompositionBE, true);
                AddComplementsAndObservationsToMenuItemList(menuCompositionBE);
                _editableMenuAndSubItems.Add(menuCompositionBE, body);
            }

            list.Refresh();
            // Rebuilt from the composition rows the chained constructor loaded for the same key.
            CurrentListLevel = LoadLevels(menu.ItemKeyId);

            if (subItemMenu != null)
            {
                // Selects the first row whose item key matches the sub-item. With several rows of
                // the same item, the first is chosen, and FindIndex gives -1 when none matches.
                list.SetSelected(list.Adapter.Data.FindIndex(em => em.ItemId == subItemMenu.ItemKeyId));
            }

            // New picks from here on join the edited menu's ItemOrder instead of the order
            // generated during the chained load.
            OrderNumber = w.ItemOrder;
            SetTotal(GetTotalValue());
            // Enters replace mode for the selected row when it is neither required nor the header;
            // otherwise this does nothing.
            ActionModify(null);
        }

        #region Constructor
        /// <summary>
        /// MenuSelectionDG constructor
        /// </summary>
        /// <param name="parent">Parent window. This window will be blocked while the dialog is activated</param>
        /// <param name="boardNumber">Number of board</param>
        /// <param name="employeeNumber">Number of employee</param>
        /// <param name="itemKeyId">Item key id</param>
        public MenuSelectionDG(Gtk.Window parent, int boardNumber, int employeeNumber, string itemKeyId, DbUniversal dataContext = null) : base(Gtk.WindowType.Toplevel)
        {
            _dataContext = dataContext ?? Db.CurrentDatabase.Clone();
            _salesDocumentProvider = new SalesDocumentProvider(_dataContext);
            
            _priceTableManager = new PriceTableManager();
            _parentWindow = parent;

            if (IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN")
            {
                Fullscreen();
            }

            // The active price line depends on the global customer, the board, that table's series
            // discount and the global bar. All later price lookups use it.
            _currentPriceLine = _documentController.GetActivePriceLineId(GlobalVars.GlobalCustomer, boardNumber, TableManager.GetInstance().GetSeriesDiscountForTable(boardNumber), GlobalVars.GlobalBar);
            SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));

            // Build adds hboxBase straight to the window and shows it. The window is hidden again
            // until the setup below is done.
            Build();
            Hide();

            // Dialog hints and the transient parent keep the window above the caller and out of
            // the pager and taskbar.
            this.SkipPagerHint = true;
            this.SkipTaskbarHint = true;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.TransientFor = parent;

            this.BoardNumber = boardNumber;
            this.EmployeeNumber = employeeNumber;
            this.ItemKeyId = itemKeyId;

            // hboxBase is taken out of the window and placed in a Fixed that paints the skin
            // background, since a Gtk.Window holds a single child.
            this.Remove(hboxBase);

            var fx = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx, ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            this.Add(fx);

            hboxBase.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            hboxBase.SetSizeRequest(ViewUtils.scale(1024), ViewUtils.scaleHeight(768));
            fx.Put(hboxBase, 0, 0);

            // Without the menu image folder a warning is shown and the window is destroyed instead
            // of built.
            if (System.IO.Directory.Exists(Constant.PathImageMenuCombo))
            {
                CreateWidgets();

                // The grid is filled when the window is shown, that is during ShowAll below. By
                // then LoadTableItens sees BoardNumber, ItemKeyId and the list widget already set.
                Shown += delegate
                {
                    LoadTableItens();
                };

                ShowAll();
            }
            else
            {
                MessageDG.ShowExclamation(this, "", "The directory (menucombo) does not exist. Make sure it appears in the (skins).");
                this.Destroy();
            }

            // Checked after the window is built and shown. Unless the licensed program matches one
            // of the two accepted values, a translated warning appears and the window is
            // destroyed.
            if (SolroMex.XDProgram != RalnoRa.License.XDProg.XPoS && SolroMex.XDProgram != RalnoRa.License.XDProg.XPosLite)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(14124));
                this.Destroy();
            }
        }
        #endregion

        /// <summary>
        /// Lays out hboxBase with vboxLeft (a header strip above the grid table) on the left and
        /// vboxRight on the right; CreateWidgets fills both.
        /// </summary>
        protected void Build()
        {
            this.Name = "XRest.MenuSelectionDG";
            this.Title = Language.Translate("MenuSelectionDG");
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.Decorated = false;
            hboxBase = new Gtk.HBox();
            hboxBase.Name = "hboxBase";
            hboxBase.Spacing = 6;
            hboxBase.BorderWidth = ((uint)(6));
            // Container child hboxBase.Gtk.Box+BoxChild
            this.vboxLeft = new Gtk.VBox();
            this.vboxLeft.Name = "vboxLeft";
            this.vboxLeft.Spacing = 6;
            // Container child vboxLeft.Gtk.Box+BoxChild
            this.hboxHeader = new Gtk.HBox();
            this.hboxHeader.Name = "hboxHeader";
            this.hboxHeader.Spacing = 6;
            this.vboxLeft.Add(this.hboxHeader);
            Gtk.Box.BoxChild w3 = ((Gtk.Box.BoxChild)(this.vboxLeft[this.hboxHeader]));
            w3.Position = 0;
            // Container child vboxLeft.Gtk.Box+BoxChild
            this.tableItens = new Gtk.Table(((uint)(3)), ((uint)(3)), true);
            this.tableItens.Name = "tableItens";
            this.tableItens.RowSpacing = ((uint)(6));
            this.tableItens.ColumnSpacing = ((uint)(6));
            this.vboxLeft.Add(this.tableItens);
            Gtk.Box.BoxChild w4 = ((Gtk.Box.BoxChild)(this.vboxLeft[this.tableItens]));
            w4.Position = 1;
            this.hboxBase.Add(this.vboxLeft);
            Gtk.Box.BoxChild w5 = ((Gtk.Box.BoxChild)(this.hboxBase[this.vboxLeft]));
            w5.Position = 0;

            this.vboxRight = new Gtk.VBox();
            this.vboxRight.Name = "vboxRight";
            this.vboxRight.Spacing = 6;
            this.hboxBase.Add(this.vboxRight);
            Gtk.Box.BoxChild w6 = ((Gtk.Box.BoxChild)(this.hboxBase[this.vboxRight]));
            w6.Position = 1;
            // Container child hboxBase.Gtk.Box+BoxChild
            this.Add(this.hboxBase);
            if ((this.Child != null))
            {
                this.Child.ShowAll();
            }
            // These default sizes are overridden by the scaled size requests set in the
            // constructor.
            this.DefaultWidth = 496;
            this.DefaultHeight = 386;
            this.Show();
        }

        /// <summary>
        /// create the required widgets dynamically by C#
        /// </summary>
        private void CreateWidgets()
        {
            // hboxHeader
            this.labelHeader = new Label(Language.Translate(12100));
            this.labelHeader.SetSizeRequest(ViewUtils.scale(524), ViewUtils.scaleHeight(100));
            this.labelHeader.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(20).ToString()));

            // eventboxHeader
            EventBox eb = new EventBox();
            // The title label sits in an event box so it can take the skin's border colour as its
            // background.
            eb.SetSizeRequest(ViewUtils.scale(420), ViewUtils.scaleHeight(100));
            eb.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BorderColor);

            eb.Add(this.labelHeader);

            // eventboxNewMenu
            this.eventboxNewMenu = new EventBox();
            this.eventboxNewMenu.VisibleWindow = false;

            // Each arrow image is loaded only if its file exists in the menu image folder. The
            // start image calls ActionHeader on button release. Back and next start with their
            // disabled look and call ActionBackLevel and ActionNextLevel.
            if (System.IO.File.Exists(Constant.PathImageMenuCombo + "start.png"))
            {
                var imgB = new Gdk.Pixbuf(Constant.PathImageMenuCombo + "start.png", ViewUtils.scale(95), ViewUtils.scaleHeight(95), true);
                this.imgNewMenu = new Gtk.Image();
                this.imgNewMenu.Pixbuf = imgB;
            }

            this.eventboxNewMenu.Add(this.imgNewMenu);
            this.eventboxNewMenu.ButtonReleaseEvent += new ButtonReleaseEventHandler(ActionHeader);

            // eventboxNext
            this.eventboxNext = new EventBox();
            this.eventboxNext.VisibleWindow = false;

            if (System.IO.File.Exists(Constant.PathImageMenuCombo + "next_disabled.png"))
            {
                var imgN = new Gdk.Pixbuf(Constant.PathImageMenuCombo + "next_disabled.png", ViewUtils.scale(95), ViewUtils.scaleHeight(95), true);
                this.imgNext = new Gtk.Image();
                this.imgNext.Pixbuf = imgN;
            }

            this.eventboxNext.Add(this.imgNext);
            this.eventboxNext.ButtonReleaseEvent += new ButtonReleaseEventHandler(ActionNextLevel);

            // eventboxBack
            this.eventboxBack = new EventBox();
            this.eventboxBack.VisibleWindow = false;

            if (System.IO.File.Exists(Constant.PathImageMenuCombo + "back_disabled.png"))
            {
                var imgBk = new Gdk.Pixbuf(Constant.PathImageMenuCombo + "back_disabled.png", ViewUtils.scale(95), ViewUtils.scaleHeight(95), true);
                this.imgBack = new Gtk.Image();
                this.imgBack.Pixbuf = imgBk;
            }
            this.eventboxBack.Add(this.imgBack);
            this.eventboxBack.ButtonReleaseEvent += new ButtonReleaseEventHandler(ActionBackLevel);

            // Header strip order, left to right: start, back, title, next.
            this.hboxHeader.Add(this.eventboxNewMenu);
            this.hboxHeader.Add(this.eventboxBack);
            this.hboxHeader.Add(eb);
            this.hboxHeader.Add(this.eventboxNext);
            // The grid area and header strip together fill the scaled 768 height beside the
            // 287-wide list.
            this.hboxHeader.SetSizeRequest(ViewUtils.scale(724), ViewUtils.scaleHeight(100));
            // tableItens
            this.tableItens.SetSizeRequest(ViewUtils.scale(724), ViewUtils.scaleHeight(668));

            // vbox Right
            var ad = new MenuListAdapter(data);
            // Right-hand list of chosen rows. Later code reaches rows through list.Adapter.Data
            // and their widgets through list.Adapter.List, using the same index for both.
            this.list = new ListViewWT();
            this.list.WidthRequest = ViewUtils.scale(287);
            this.list.HeightRequest = ViewUtils.scaleHeight(460);
            list.Fill(ad);

            // Selecting a row makes its menu instance current for later picks, and enables the
            // quantity button only on header rows.
            list.RowSelectionChanged += (MenuListItemWT selectedItem, EventArgs args) =>
            {
                OrderNumber = selectedItem.Item.ItemOrder;

                if (selectedItem.Item.IsMenuHeader)
                    buttonQuantity.Sensitive = true;
                else
                    buttonQuantity.Sensitive = false;
            };

            var hboxQTDPLUSMINUS = new HBox();
            hboxQTDPLUSMINUS.Spacing = ViewUtils.scale(6);

            // This button, held in buttonDiscount, is labelled Copiar and runs ActionCopy.
            var buttonDiscount = new XDctrButtonWT
            {

                FontSize = ViewUtils.scaleHeight(12)
            };
            buttonDiscount.SetSizeRequest(ViewUtils.scale(67), ViewUtils.scaleHeight(50));
            buttonDiscount.Text = "Copiar";
            buttonDiscount.Clicked += ActionCopy;
            hboxQTDPLUSMINUS.Add(buttonDiscount);


            // Qtd opens a keypad whose value goes to the main window's quantity. Plus, minus, copy
            // and new menus read their multiplier from GlobalVars.GlobalQuantity.
            this.buttonQuantity = new XDctrButtonWT();
            buttonQuantity.Text = "Qtd";
            buttonQuantity.SetSizeRequest(ViewUtils.scale(67), ViewUtils.scaleHeight(50));
            buttonQuantity.Clicked += ActionQuantity;
            buttonQuantity.FontSize = ViewUtils.scaleHeight(12);
            hboxQTDPLUSMINUS.Add(buttonQuantity);


            // Plus and minus act on the selected row through ActionPlus and ActionMinus. Minus on
            // a sub-item ends in ActionDelete.
            this.buttonPlus = new XDctrButtonWT();
            this.buttonPlus.SetSizeRequest(ViewUtils.scale(67), ViewUtils.scaleHeight(50));
            this.buttonPlus.Text = "+";
            this.buttonPlus.Clicked += ActionPlus;
            buttonPlus.FontSize = ViewUtils.scaleHeight(12);
            hboxQTDPLUSMINUS.Add(this.buttonPlus);

            this.buttonMinus = new XDctrButtonWT();
            this.buttonMinus.SetSizeRequest(ViewUtils.scale(67), ViewUtils.scaleHeight(50));
            this.buttonMinus.Text = "-";
            this.buttonMinus.Clicked += ActionMinus;
            buttonMinus.FontSize = ViewUtils.scaleHeight(12);
            hboxQTDPLUSMINUS.Add(this.buttonMinus);

            HBox hboxTotal = new HBox();
            hboxTotal.BorderWidth = (uint)ViewUtils.scale(10);

            Label labelTotal = new Label(Language.Translate(12104));
            // Replaced by SetTotal after each change.
            labelTotalValue = new Label("0.00");

            hboxTotal.Add(labelTotal);
            hboxTotal.Add(labelTotalValue);

            labelTotal.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(15).ToString()));
            labelTotalValue.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(20).ToString()));

            labelTotal.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(100));
            labelTotalValue.SetSizeRequest(ViewUtils.scale(160), ViewUtils.scaleHeight(100));

            labelTotal.Xalign = 0;
            labelTotalValue.Xalign = 1;

            EventBox ebLabel = new EventBox();
            ebLabel.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BorderColor);
            ebLabel.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(100));
            ebLabel.Add(hboxTotal);

            //Adiciona Observação
            VBox observation = new VBox();
            observation.BorderWidth = (uint)ViewUtils.scale(4);

            HBox hboxEntryObservation = new HBox();
            hboxEntryObservation.Spacing = ViewUtils.scale(6);

            Label labelObservation = new Label(Language.Translate(10154));
            labelObservation.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(13).ToString()));
            labelObservation.SetSizeRequest(ViewUtils.scale(120), ViewUtils.scaleHeight(40));
            labelObservation.Xalign = 0;

            this._entryObservation = new Entry();
            this._entryObservation.HeightRequest = ViewUtils.scaleHeight(30);
            // Observation text is capped at 150 characters; CreateObservationItem turns it into
            // the description of a new item.
            this._entryObservation.MaxLength = 150;

            var buttonAddObservation = new XDctrButtonWT
            {
                Text = "+"
            };
            buttonAddObservation.SetSizeRequest(ViewUtils.scale(32), ViewUtils.scaleHeight(34));
            buttonAddObservation.FontSize = ViewUtils.scaleHeight(16);
            buttonAddObservation.Clicked += ActionAddObservation;

            // The entry expands to the available width; the add button keeps its fixed size.
            hboxEntryObservation.PackStart(this._entryObservation, true, true, 0);
            hboxEntryObservation.PackStart(buttonAddObservation, false, false, 0);


            //observation
            observation.PackStart(labelObservation, false, false, 0);
            observation.PackStart(hboxEntryObservation, false, false, 0);

            //eventboxObservation
            EventBox ebObservation = new EventBox();
            ebObservation.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BorderColor);
            ebObservation.SetSizeRequest(ViewUtils.scale(300), ViewUtils.scaleHeight(100));
            ebObservation.Add(observation);

            // hboxBottom
            HBox hboxBottom = new HBox();
            hboxBottom.Spacing = ViewUtils.scale(6);

            var buttonCancel = new XDctrButtonWT
            {
                Text = Language.Translate(12106),

                FontSize = ViewUtils.scaleHeight(12)
            };
            buttonCancel.SetSizeRequest(ViewUtils.scale(100), ViewUtils.scaleHeight(80));
            buttonCancel.Clicked += ActionCancel;

            // OK runs ActionPay, which sends the rows and closes the window. Cancel closes without
            // sending.
            var buttonOk = new XDctrButtonWT
            {
                Text = Language.Translate(12105),

                FontSize = ViewUtils.scaleHeight(18)
            };
            buttonOk.SetSizeRequest(ViewUtils.scale(200), ViewUtils.scaleHeight(80));
            buttonOk.Clicked += ActionPay;

            hboxBottom.Add(buttonCancel);
            hboxBottom.Add(buttonOk);

            //vboxRight
            vboxRight.PackStart(list, false, false, 0);
            // Below the list, top to bottom: observation box, quantity buttons, total, then Cancel
            // and OK.
            vboxRight.Add(ebObservation);
            vboxRight.Add(hboxQTDPLUSMINUS);
            vboxRight.Add(ebLabel);
            vboxRight.Add(hboxBottom);
        }

        /// <summary>
        /// load the comp menu dynamically
        /// </summary>
        private void LoadTableItens()
        {
            try
            {
                // Loads the composition rows for the current key. Any exception in this method is
                // only logged, and the grid keeps what it showed before.
                listMenuCompositionBE = new MenuCompositionProvider(_dataContext ?? Db.CurrentDatabase).GetAll(ItemKeyId);

                if (listMenuCompositionBE == null)
                    return;

                // An empty key resets the levels and fills the grid with the first menu page.
                if (string.IsNullOrEmpty(ItemKeyId))
                {
                    CurrentListLevel = new List<int>();
                    SetHeader(Language.Translate(12107));             // header default: menu :)
                    CreateTableMenus();
                    return;
                }

                menuLevel = false;

                // Find gives null for an unknown key. The property reads below then throw into the
                // catch, so nothing is added.
                ItemBE ItemBE = GlobalVars.GlobalListItemBE.Find(l => l.KeyId == ItemKeyId);

                // creation of the main item using the return of the first item dialog window
                MenuCompositionBE itemMC = new MenuCompositionBE();
                itemMC.ItemDescription = ItemBE.Description;
                itemMC.ItemId = ItemBE.KeyId;

                var currentPriceAndDiscounts = _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, ItemBE.KeyId);

                itemMC.ItemPrice = currentPriceAndDiscounts.Prices.TaxIncludedPrice;
                itemMC.MenuId = ItemBE.KeyId;
                // Each new menu instance gets a fresh order number, which its header and the rows
                // picked for it share.
                OrderNumber = new SaleZoneAreaObjectProvider().EnsureUniqueSortLevelInTempTables();
                itemMC.ItemOrder = OrderNumber;
                // A global quantity of zero or less is lifted to 1.
                itemMC.MenuQuantity = Convert.ToInt32(GlobalVars.GlobalQuantity);

                if (itemMC.MenuQuantity <= 0)
                    itemMC.MenuQuantity = 1;

                // A zero-priced menu marked AskingPrice takes its price from a keypad. A cancelled
                // keypad returns 0, which is kept as the price here.
                if (itemMC.ItemPrice <= 0 && ItemBE.AskingPrice)
                    itemMC.ItemPrice = RequestUserToInsertPrice();

                // This checks IsNullOrWhiteSpace while the earlier check used IsNullOrEmpty, so a
                // key made only of spaces reaches this point and falls to the menu list.
                if (!string.IsNullOrWhiteSpace(ItemKeyId))
                {
                    this.list.Add(itemMC, false);
                    this.list.Refresh();

                    // Shows the first level. If the menu has no levels, ValidateLevel fails for
                    // index 0 and the grid keeps its previous buttons.
                    CurrentListLevel = LoadLevels(ItemKeyId);
                    CurrentLevel = 0;


                    if (CurrentListLevel.Count == 1)
                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);
                    else if (ValidateLevel(CurrentListLevel, CurrentLevel))
                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);

                }
                else
                    CreateTableMenus();
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }
        /// <summary>
        /// Returns the distinct LineLevel values of the composition rows whose MenuId matches the
        /// key (ignoring case), in ascending order. Rows at levels 2, 1, 2, 3 give [1, 2, 3]; no
        /// matching rows give an empty list. The parameter hides the field of the same name.
        /// </summary>
        List<int> LoadLevels(string ItemKeyId)
        {
            List<int> currentListLevel = new List<int>();
            var levelItems = listMenuCompositionBE.FindAll(l => l.MenuId.ToUpper() == ItemKeyId.ToUpper());

            if (levelItems != null && levelItems.Count > 0)
            {
                foreach (MenuCompositionBE item in levelItems)
                {
                    if (!currentListLevel.Contains(item.LineLevel))
                        currentListLevel.Add(item.LineLevel);
                }
            }

            if (currentListLevel.Count > 0)
                currentListLevel.Sort((X, Y) => X.CompareTo(Y));

            return currentListLevel;
        }

        /// <summary>
        /// Redraws the grid with one level's composition rows, three buttons per table row in
        /// LinePosition order, and sets the arrows and title for that level. The arrows read
        /// CurrentLevel and CurrentListLevel, so callers set CurrentLevel first. When isAction is
        /// true, VerifyRequired then adds the level's required rows. A level with no rows leaves
        /// the grid and arrows unchanged.
        /// </summary>
        void CreateTableItens(string menuId, int level, bool isAction = true)
        {
            var listSubMenu = listMenuCompositionBE.FindAll(l => l.MenuId.ToUpper() == menuId.ToUpper() && l.LineLevel == level);

            if (listSubMenu != null && listSubMenu.Count > 0)
            {
                // Next is enabled while another index follows; with three levels it is on at
                // indexes 0 and 1.
                if ((CurrentLevel + 1) < CurrentListLevel.Count)
                    SetImageNext(true);
                else
                    SetImageNext(false);

                // Back compares the one-based position with the first level value. With levels [1,
                // 2, 3] it is off at index 0 (1 > 1 is false) and on from index 1.
                if ((CurrentLevel + 1) > CurrentListLevel[0])
                    SetImageBack(true);
                else
                    SetImageBack(false);

                // Children is read as an array snapshot, so removing widgets inside the loop does
                // not disturb it.
                foreach (Gtk.Widget w in tableItens.Children)
                {
                    tableItens.Remove(w);
                }

                listSubMenu.Sort((X, Y) => X.LinePosition.CompareTo(Y.LinePosition));

                // The level title comes from the first row after sorting; SetHeader shows Menu
                // when that title is empty.
                SetHeader(listSubMenu[0].LineHeader);

                int count = 0;

                // left/leftT and top/topT are one cell's attach bounds. After three buttons the
                // column resets and the row moves down, so five buttons fill (0,0) (1,0) (2,0)
                // (0,1) (1,1).
                uint left = 0;
                uint leftT = 1;

                uint top = 0;
                uint topT = 1;

                ItemBE ib = null;

                foreach (MenuCompositionBE item in listSubMenu)
                {
                    SimpleButtonWT button;

                    // verifica se o pai é FAMI!
                    if (item.ItemId.Contains("FAMI_"))
                    {
                        // A FAMI_ row stands for an item group. The text after the first
                        // underscore is parsed as the group id, and a group missing from the
                        // global list throws into the caller's catch.
                        string itemGroupId = item.ItemId.Split('_')[1];

                        ItemGroupBE ibe = GlobalVars.GlobalListItemGroups.Find(x => x.Id == Convert.ToInt32(itemGroupId));
                        if (ibe == null)
                        {
                            throw new ArgumentNullException(Language.Translate("Item Group"), string.Format(Language.Translate("The item group with the number {0} does not exist or could not be loaded."), itemGroupId));
                        }

                        // The group button shows the table icon, and that path is written into the
                        // row's ItemImage.
                        item.ItemImage = Constant.PathImageCommonControls + "tableicon.png";
                        button = new SimpleButtonWT(ViewUtils.scale(230), ViewUtils.scaleHeight(210), ibe.Description, item.ItemPrice.ToString("0.00"), GetImagePath(item, false), false);
                    }
                    else
                    {
                        ib = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId.ToUpper() == item.ItemId.ToUpper());

                        // dont modify the original price - its must only be removed when production points and related items doesn't exists
                        if (ib != null && (ib.ItemType == (int)ItemType.Complement || ib.ItemType == (int)ItemType.ComplementScreen))
                        {
                            // Complement items show and carry a zero price. This writes into the
                            // shared composition row, so the zero stays for later reads of that
                            // row.
                            item.RealItemPrice = 0;
                            item.ItemPrice = 0;
                        }
                        button = new SimpleButtonWT(ViewUtils.scale(230), ViewUtils.scaleHeight(210), item.ItemDescription, item.ItemPrice.ToString("0.00"), GetImagePath(item, false), false);
                    }

                    tableItens.Attach(button, left, leftT, top, topT);
                    // The button keeps a reference to the composition row, not a copy.
                    // ActionButtonItem clones it before adding, except in replace mode.
                    button.Item = item;
                    button.Clicked += ActionButtonItem;

                    // ActionButtonItem reads this flag in replace mode to decide whether to open
                    // the group item search.
                    if (item.ItemId.Contains("FAMI_"))
                        button.Item.IsFamiN = true;
                    else
                        button.Item.IsFamiN = false;

                    left++;
                    leftT++;
                    count++;

                    if (count == 3)
                    {
                        left = 0;
                        leftT = 1;

                        top++;
                        topT++;

                        count = 0;
                    }
                }

                tableItens.ShowAll();

                // Navigation callers pass false so that moving between levels does not add
                // required rows again.
                if (isAction)
                    VerifyRequired(menuId, level);
            }
        }

        void CreateTableMenus()
        {
            try
            {
                // Menu items that are not discontinued, taken from the global item list.
                listMenu = GlobalVars.GlobalListItemBE.FindAll(l => l.ItemType == Convert.ToInt32(ItemType.MENU) && l.Discontinued == false);

                if (listMenu != null && listMenu.Count > 0)
                {
                    menuLevel = true;

                    // Enables next when more than nine menus exist; the first page holds up to
                    // nine.
                    if (listMenu.Count > 9)
                        SetImageNext(true);

                    menuIndexIni = 0;
                    menuIndexMax = listMenu.Count > 9 ? 9 : listMenu.Count;

                    CreateMenuBoundary(menuIndexIni, menuIndexMax, listMenu);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        /// <summary>
        /// Draws one page of menu buttons: items indexIni up to, but not including, indexMax of the
        /// list sorted by description. The sort is in place, so listMenu keeps that order between
        /// pages. Each button carries a new composition row whose ItemId equals its MenuId, which
        /// marks a header row throughout this class. The button's Name holds the item key that
        /// ActionButtonMenu reads.
        /// </summary>
        void CreateMenuBoundary(int indexIni, int indexMax, List<ItemBE> listItemBE)
        {
            List<ItemBE> listMenuBoundary = new List<ItemBE>();

            foreach (Gtk.Widget w in tableItens.Children)
            {
                tableItens.Remove(w);
            }

            listItemBE.Sort((X, Y) => X.Description.CompareTo(Y.Description));

            for (int i = indexIni; i < indexMax; i++)
                listMenuBoundary.Add(listItemBE[i]);

            int count = 0;

            uint left = 0;
            uint leftT = 1;

            uint top = 0;
            uint topT = 1;

            foreach (ItemBE item in listMenuBoundary)
            {
                // dont modify the original price - its must only be removed when production points and related items doesn't exists
                if (item.ItemType == (int)ItemType.Complement || item.ItemType == (int)ItemType.ComplementScreen)
                {
                    // For complement items, the five retail prices are zeroed on the item object
                    // from the global list itself.
                    item.RetailPrice1 = 0;
                    item.RetailPrice2 = 0;
                    item.RetailPrice3 = 0;
                    item.RetailPrice4 = 0;
                    item.RetailPrice5 = 0;
                }

                // The shown price is the tax-included price on the active price line, not the
                // item's retail price.
                var currentPriceAndDiscounts = _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, item.KeyId);

                SimpleButtonWT button = new SimpleButtonWT(ViewUtils.scale(230), ViewUtils.scaleHeight(210), item.Description, currentPriceAndDiscounts.Prices.TaxIncludedPrice.ToString("0.00"), GetImagePath(item), true);

                tableItens.Attach(button, left, leftT, top, topT);

                MenuCompositionBE itemMC = new MenuCompositionBE();
                itemMC.ItemDescription = item.Description;
                itemMC.ItemId = item.KeyId;
                itemMC.ItemPrice = currentPriceAndDiscounts.Prices.TaxIncludedPrice;
                itemMC.MenuId = item.KeyId;
                button.Item = itemMC;
                button.Name = item.KeyId;
                button.Clicked += ActionButtonMenu;

                left++;
                leftT++;
                count++;

                if (count == 3)
                {
                    left = 0;
                    leftT = 1;

                    top++;
                    topT++;

                    count = 0;
                }
            }

            tableItens.ShowAll();
        }

        /// <summary>
        /// Empty titles show the literal Menu; both branches reset the font to the scaled size 20.
        /// </summary>
        void SetHeader(string header)
        {
            if (string.IsNullOrEmpty(header))
            {
                this.labelHeader.Text = "Menu";
                labelHeader.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(20).ToString()));
            }
            else
            {
                this.labelHeader.Text = header;
                labelHeader.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(20).ToString()));
            }
        }

        /// <summary>
        /// Swaps in a new image widget for the next arrow and records the state in NextLevel. The
        /// flag changes even when the image files are missing, in which case the image stays empty.
        /// </summary>
        void SetImageNext(bool enabled)
        {
            eventboxNext.Remove(imgNext);
            imgNext = new Image();

            if (System.IO.File.Exists(Constant.PathImageMenuCombo + "next_enabled.png") && System.IO.File.Exists(Constant.PathImageMenuCombo + "next_disabled.png"))
            {
                Gdk.Pixbuf img = new Gdk.Pixbuf((enabled) ? Constant.PathImageMenuCombo + "next_enabled.png" : Constant.PathImageMenuCombo + "next_disabled.png", ViewUtils.scale(95), ViewUtils.scaleHeight(95), true);
                this.imgNext.Pixbuf = img;
            }

            NextLevel = enabled;
            eventboxNext.Add(imgNext);
            this.imgNext.Show();
        }

        /// <summary>
        /// Same as SetImageNext, for the back arrow and BackLevel.
        /// </summary>
        void SetImageBack(bool enabled)
        {
            eventboxBack.Remove(imgBack);
            imgBack = new Image();

            if (System.IO.File.Exists(Constant.PathImageMenuCombo + "back_enabled.png") && System.IO.File.Exists(Constant.PathImageMenuCombo + "back_disabled.png"))
            {
                Gdk.Pixbuf img = new Gdk.Pixbuf(((enabled) ? Constant.PathImageMenuCombo + "back_enabled.png" : Constant.PathImageMenuCombo + "back_disabled.png"), ViewUtils.scale(95), ViewUtils.scaleHeight(95), true);
                this.imgBack.Pixbuf = img;
            }

            this.BackLevel = enabled;
            eventboxBack.Add(imgBack);
            this.imgBack.Show();
        }

        /// <summary>
        /// Converts the total from the base currency to the current one, then formats it with that
        /// currency's mask.
        /// </summary>
        void SetTotal(decimal total)
        {
            labelTotalValue.Text = string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency() + "}", GlobalVars.GlobalActualCurrency.FromBaseCurrencyToTarget(total));

            labelTotalValue.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(30).ToString()));
            this.labelTotalValue.Show();
        }

        /// <summary>
        /// Resolves an item image. An empty tag gives default.png. Otherwise
        /// &lt;&lt;PATHTAG&gt;&gt; is replaced by the configured tag path when one is set. The
        /// result is used as given if that file exists, then looked up under the user items folder,
        /// and finally falls back to default.png.
        /// </summary>
        string GetImagePath(ItemBE item)
        {
            string path = item.ImageTag;

            if (string.IsNullOrEmpty(path))
                return Constant.PathImageMenuCombo + "default.png";

            if (!string.IsNullOrEmpty(IniFile.PathTAG))
                path = path.Replace("<<PATHTAG>>", IniFile.PathTAG);

            if (System.IO.File.Exists(path))
                return path;

            if (System.IO.File.Exists(System.IO.Path.Combine(Constant.PathUserItems, path)))
                return System.IO.Path.Combine(Constant.PathUserItems, path);

            return Constant.PathImageMenuCombo + "default.png";
        }

        /// <summary>
        /// Same lookup as the ItemBE overload, applied to the menu image or the item image of a
        /// composition row.
        /// </summary>
        string GetImagePath(MenuCompositionBE item, bool isMenu)
        {
            string path = isMenu ? item.MenuImage : item.ItemImage;

            if (string.IsNullOrEmpty(path))
                return Constant.PathImageMenuCombo + "default.png";

            if (!string.IsNullOrEmpty(IniFile.PathTAG))
                path = path.Replace("<<PATHTAG>>", IniFile.PathTAG);

            if (System.IO.File.Exists(path))
                return path;

            if (System.IO.File.Exists(System.IO.Path.Combine(Constant.PathUserItems, path)))
                return System.IO.Path.Combine(Constant.PathUserItems, path);

            return Constant.PathImageMenuCombo + "default.png";
        }

        /// <summary>
        /// Adds a level's required rows to the current menu instance when they still fit and are
        /// not yet listed, first asking for complements where the item shows them. If the level has
        /// any required rows and the next arrow is on, it moves to the next level, whose redraw
        /// runs this check again. That way a chain of required-only levels is filled in one go.
        /// Returns whether the level has required rows.
        /// </summary>
        bool VerifyRequired(string menuId, int level)
        {
            List<MenuCompositionBE> itemRequired = listMenuCompositionBE.FindAll(l => l.MenuId.ToUpper() == menuId.ToUpper() && l.LineLevel == level && l.ItemRequired == true);

            if (itemRequired != null)
            {
                if (itemRequired.Count > 0)
                {
                    foreach (MenuCompositionBE selectedItem in itemRequired)
                    {
                        if (ValidateMaxItem(selectedItem) && !IsRequiredItemAlreadyAdded(selectedItem))
                        {
                            ItemBE selectedSubItem = GlobalVars.GlobalDictionaryItems.ContainsKey(selectedItem.ItemId) ? GlobalVars.GlobalDictionaryItems[selectedItem.ItemId] : null;

                            if (selectedItem != null && selectedSubItem != null && selectedSubItem.ShowComplements)
                            {
                                // The picker opens only when the item's complements exist and the
                                // first one is not an observation. It is placed at this dialog's
                                // origin, and Run blocks until it closes.
                                List<ItemBE> complementsList = new ItemComplementProvider().GetAllComplements(selectedSubItem.KeyId, false, RalnoRa.Utils.ComplementType.None, true);

                                if (complementsList != null && complementsList.Count > 0 && complementsList[0].ComplementTypeHolder != RalnoRa.Utils.ComplementType.Observation)
                                {
                                    var quickListSearchPP = new QuickListSearchUI<ItemBE>(this, complementsList, QuickSearchTypes.ItemsMultiSelect, 724, 768);

                                    int x, y;
                                    GdkWindow.GetOrigin(out x, out y);

                                    quickListSearchPP.Move(x, y);

                                    quickListSearchPP.ShowAll();
                                    quickListSearchPP.Run();

                                    if (!quickListSearchPP.Canceled)
                                    {
                                        selectedItem.ComplementsList = quickListSearchPP.GetSelectedList();
                                        list.Refresh();
                                    }
                                }
                            }

                            // newMenuItemComposition is the same object as selectedItem, the
                            // shared composition row. These lines set its complement list, order
                            // and quantity before a clone of it is added.
                            MenuCompositionBE newMenuItemComposition = selectedItem;
                            newMenuItemComposition.ComplementsList ??= new List<ItemBE>();
                            selectedItem.ItemOrder = OrderNumber;
                            // Sub-item quantity equals the header's quantity, one unit per menu;
                            // with two menus the required row gets 2.
                            selectedItem.MenuQuantity = GetQuantityOfMenu(OrderNumber);
                            list.Add(selectedItem.Clone(), true);
                            // Complement rows are added right after the cloned row, built from the
                            // complements chosen above.
                            ProcessComplementsFromItemAdded(selectedItem);
                            list.Refresh();
                        }
                    }

                    // NextLevel still holds the arrow state that CreateTableItens set for this
                    // level.
                    if (NextLevel && ValidateLevel(CurrentListLevel, CurrentLevel))
                    {
                        if (CurrentLevel < CurrentListLevel.Count - 1)
                            CurrentLevel++;

                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);
                        SetTotal(GetTotalValue());
                    }

                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Sums quantity times price over every row in the list: headers, sub-items and complement
        /// rows alike. Sub-item quantities already include the menu multiplier, so a header of 2 at
        /// 9.50 with a sub-item of 2 at 1.00 gives 21.00.
        /// </summary>
        public decimal GetTotalValue()
        {
            decimal total = 0;

            foreach (MenuCompositionBE item in this.list.Adapter.Data)
            {
                if (item != null)
                    total = total + ((item.MenuQuantity * item.ItemPrice));
            }

            return total;
        }

        /// <summary>
        /// Fills a sub-item row rebuilt from a document body using its composition row. The row is
        /// matched by menu and item key, or else by a FAMI_ row whose group id equals the body's
        /// group. It also sets CurrentLevel for the sub-item being edited and loads the body's
        /// complements.
        /// </summary>
        private void SetSubItemProperties(MenuCompositionBE subItem, DocumentBodyBE subItemMenu, MenuCompositionBE menuItem, DocumentBodyBE body, List<DocumentBodyBE> docComplements)
        {
            var currentSubItemMenu = listMenuCompositionBE.FirstOrDefault(m => m.MenuId == menuItem.MenuId && m.ItemId == subItem.ItemId)
                ?? listMenuCompositionBE.FirstOrDefault(m => m.MenuId == menuItem.MenuId && m.ItemId.Contains("FAMI_") && m.ItemId.Split('_')[1] == body.ItemGroupId.ToString());

            if (currentSubItemMenu != null)
            {
                subItem.LineLevel = currentSubItemMenu.LineLevel;
                subItem.LinePosition = currentSubItemMenu.LinePosition;

                var currentPriceAndDiscounts = _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, subItem.ItemId);
                var itemPrice = currentPriceAndDiscounts.Prices.TaxIncludedPrice;
                // IsFamiNZeroPrice rows take the current price-table price of the chosen item;
                // other rows keep the price configured in the composition.
                subItem.ItemPrice = currentSubItemMenu.IsFamiNZeroPrice ? itemPrice : currentSubItemMenu.ItemPrice;

                subItem.ItemImage = currentSubItemMenu.ItemImage;
                subItem.LineItems = currentSubItemMenu.LineItems;
                subItem.IsFamiNZeroPrice = currentSubItemMenu.IsFamiNZeroPrice;
                subItem.ItemRequired = currentSubItemMenu.ItemRequired;
                subItem.LineHeader = currentSubItemMenu.LineHeader;
                subItem.IsGroupable = currentSubItemMenu.IsGroupable;

                if (subItemMenu != null && subItemMenu.Guid == body.Guid)
                {
                    // LineLevel becomes an index by subtracting one, so level 2 opens index 1;
                    // level 0 stays 0.
                    CurrentLevel = subItem.LineLevel > 0 ? subItem.LineLevel - 1 : subItem.LineLevel;
                }

                LoadComplementsAndObservations(subItem, docComplements, body.Guid);

            }
        }

        #region Action
        /// <summary>
        /// Cancel operation
        /// </summary>
        /// <param name="button">Button sender</param>
        protected void ActionCancel(XDctrButtonWT button)
        {
            // Nothing is sent. The global quantity goes back to 1 before the window closes.
            ResetGlobalQuantity();
            this.Destroy();
        }

        /// <summary>
        /// Next level window
        /// </summary>
        /// <param name="o">Sender window</param>
        /// <param name="args">Event</param>
        protected void ActionNextLevel(object o, ButtonReleaseEventArgs args)
        {
            // In menu mode this moves to the next page of up to nine. With 20 menus the pages are
            // [0,9), [9,18) and [18,20), and the arrows follow the new bounds. In level mode it
            // advances the index unless it is already on the last level, and redraws without
            // adding required rows; it does not read NextLevel.
            try
            {
                if (menuLevel)
                {
                    menuIndexIni = menuIndexMax;
                    menuIndexMax = listMenu.Count > (menuIndexIni + 9) ? menuIndexIni + 9 : listMenu.Count;

                    if (menuIndexMax == listMenu.Count)
                        SetImageNext(false);
                    else
                        SetImageNext(true);

                    if (menuIndexIni == 0)
                        SetImageBack(false);
                    else
                        SetImageBack(true);

                    CreateMenuBoundary(menuIndexIni, menuIndexMax, listMenu);
                }
                else if (ValidateLevel(CurrentListLevel, CurrentLevel))
                {
                    if (CurrentLevel < CurrentListLevel.Count - 1)
                        CurrentLevel++;

                    CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel], false);
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e.Message);
            }
        }

        /// <summary>
        /// Back level
        /// </summary>
        /// <param name="o">Sender window</param>
        /// <param name="args">Event</param>
        protected void ActionBackLevel(object o, ButtonReleaseEventArgs args)
        {
            // Menu paging backwards: from [18,20) the bounds become [9,18), and from the first
            // page they stay on the first page. In level mode it steps back one index when the
            // back arrow is on and ValidateBackLevel agrees.
            try
            {
                if (menuLevel)
                {
                    menuIndexMax = menuIndexIni == 0 ? (listMenu.Count > 9 ? 9 : listMenu.Count) : menuIndexIni;
                    menuIndexIni = (menuIndexMax - 9) > 0 ? menuIndexMax - 9 : 0;

                    if (menuIndexIni == 0)
                        SetImageBack(false);
                    else
                        SetImageBack(true);

                    if (listMenu.Count > menuIndexMax)
                        SetImageNext(true);
                    else
                        SetImageNext(false);

                    CreateMenuBoundary(menuIndexIni, menuIndexMax, listMenu);

                    buttonQuantity.Sensitive = true;
                }
                else
                {
                    // ValidateBackLevel reads CurrentListLevel[0], so an empty level list throws
                    // here and ends in the catch.
                    if (BackLevel && ValidateBackLevel(CurrentListLevel, CurrentLevel))
                    {
                        CurrentLevel--;
                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel], false);
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e.Message);
            }
        }

        /// <summary>
        /// Switches to the top-most level of the menu from within the switching button.
        /// </summary>
        /// <param name="sender">The top header image from where the method was subscribed.</param>
        /// <param name="e">Event arguments.</param>
        protected void ActionHeader(object sender, EventArgs e)
        {
            ActionHeader();
        }

        /// <summary>
        /// Switches to the top-most level of the menu from where this method is called.
        /// </summary>
        private void ActionHeader()
        {
            // Returns the grid to the menu list. The right-hand list is left as it is, so menus
            // already built stay there and a new one can be added beside them under its own order
            // number.
            menuLevel = true;
            CurrentLevel = 0;
            ItemKeyId = null;
            // With ItemKeyId null, LoadTableItens fetches composition rows for a null key and then
            // draws the first menu page.
            LoadTableItens();

            SetHeader(Language.Translate(12107));

            if (listMenu.Count > 9)
                SetImageNext(true);
            else
                SetImageNext(false);

            SetImageBack(false);
            buttonQuantity.Sensitive = true;
        }

        /// <summary>
        /// Action for menu list - the double is level 1
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event</param>
        protected void ActionButtonMenu(object sender, EventArgs e)
        {
            try
            {
                // The button's Name holds the menu item key set in CreateMenuBoundary.
                ItemKeyId = ((SimpleButtonWT)sender).Name;

                MenuCompositionBE itemSelected = ((SimpleButtonWT)sender).Item;

                // A zero price on a menu marked AskingPrice is asked for. If the keypad gives 0 or
                // less, the click is dropped before anything is added.
                if (itemSelected.ItemPrice <= 0)
                {
                    ItemBE writablePriceItem = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == ItemKeyId);

                    if (writablePriceItem != null && writablePriceItem.AskingPrice)
                    {
                        itemSelected.ItemPrice = RequestUserToInsertPrice();
                        if (itemSelected.ItemPrice <= 0)
                            return;
                        itemSelected.RealItemPrice = 0;
                    }
                }

                // Levels come from the composition rows already loaded. If none belong to this
                // menu, the list stays empty and the grid keeps the menu page.
                CurrentListLevel = LoadLevels(ItemKeyId);

                OrderNumber = new SaleZoneAreaObjectProvider().EnsureUniqueSortLevelInTempTables();
                itemSelected.ItemOrder = OrderNumber;

                if (GlobalVars.GlobalQuantity <= 0)
                    ResetGlobalQuantity();

                itemSelected.MenuQuantity = Convert.ToInt32(GlobalVars.GlobalQuantity);

                // The button's own row object is added as the header, so it is the same instance
                // on every click of that button.
                list.Add(itemSelected, false);
                list.Refresh();

                // A new menu starts its pick count at zero.
                QntItemsLine = 0;

                if (CurrentListLevel.Count > 0)
                {
                    menuLevel = false;
                    CurrentLevel = 0;

                    CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);
                }

                SetTotal(GetTotalValue());
                buttonQuantity.Sensitive = false;
            }
            catch (Exception e_)
            {
                Log.Write(e_);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e_.Message);
            }
        }

        /// <summary>
        /// Finish the identification of the item
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">EventArgs e</param>
        protected void ActionButtonItem(object sender, EventArgs e)
        {
            // Handles a grid pick. In replace mode it swaps the selected row for the picked item
            // and returns to the level that was open before. Otherwise it adds the pick as a new
            // sub-item of the current menu instance, asking for a group item or complements where
            // needed. It moves to the next level once the level's LineItems quota is reached, and
            // refuses a pick when the level is already full for this menu.
            try
            {
                // A pick on a different level than the row being replaced cancels replace mode, so
                // the pick is added as a new row.
                if (toModify != null && toModify.Item.LineLevel != ((SimpleButtonWT)sender).Item.LineLevel)
                    modifyActive = false;

                if (!modifyActive && !ValidateMaxItem(((SimpleButtonWT)sender).Item))
                    return;

                // Replace applies only while the selected list row is still the one ActionModify
                // marked and is not an observation row.
                if (modifyActive && list?.Selected != null && ((MenuListItemWT)list?.Selected is MenuListItemObservationWT) == false && list.Selected == toModify)
                {
                    // The button's row is used here without cloning, so the order set next lands
                    // on the shared composition row.
                    MenuCompositionBE itemModify = ((SimpleButtonWT)sender).Item;

                    itemModify.ItemOrder = OrderNumber;

                    if (itemModify.IsFamiN)
                    {
                        // FAMI_ picks open an item search limited to that group, and the window is
                        // shown again afterwards. An empty result leaves replace mode on.
                        string temp = new ItemSearchUI(this, "GroupId = " + Convert.ToInt32(itemModify.ItemId.Split('_')[1]).ToString()).SelectItem();
                        base.ShowAll();

                        if (temp != "")
                        {
                            ItemBE item = GlobalVars.GlobalListItemBE.Find(i => i.KeyId == temp);

                            // CALLONLY items are not placed; only the total is refreshed and the
                            // multiplier reset.
                            if (item?.ItemType == (int)ItemType.CALLONLY)
                            {
                                SetTotal(GetTotalValue());
                                ResetGlobalQuantity();
                                return;
                            }

                            ((MenuListItemWT)list.Selected).Description.Text = item.Description;

                            var priceAndDiscount = _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, item.KeyId);

                            ((MenuListItemWT)list.Selected).Price.Text = itemModify.ItemPrice > 0 ? itemModify.ItemPrice.ToString("0.00") : priceAndDiscount.Prices.TaxIncludedPrice.ToString("0.00");

                            // Production point and related items are placed at zero price.
                            if (item.ItemType == (int)ItemType.PRODUCTIONPOINT || item.ItemType == (int)ItemType.RELATEDPPITEM)
                            {
                                ((MenuListItemWT)list.Selected).Price.Text = 0.ToString("0.00");
                                itemModify.ItemPrice = 0;
                                itemModify.RealItemPrice = 0;
                            }

                            // The old row is zeroed, and its slot in the data list is overwritten
                            // by a new row at the same position. The new row carries the
                            // composition price, or the item's list price when that is 0, plus the
                            // header's quantity.
                            int index = list.Adapter.Data.FindIndex(o => o == ((MenuListItemWT)list.Selected).Item);
                            ((MenuListItemWT)list.Selected).Item.MenuQuantity = 0;

                            MenuCompositionBE item_ = new MenuCompositionBE()
                            {
                                ItemId = item.KeyId,
                                ItemDescription = item.Description,
                                ItemPrice = itemModify.ItemPrice > 0 ? itemModify.ItemPrice : priceAndDiscount.Prices.TaxIncludedPrice,
                                ItemOrder = itemModify.ItemOrder,
                                MenuQuantity = GetQuantityOfMenu(itemModify.ItemOrder),
                                MenuId = itemModify.MenuId,
                                LineLevel = itemModify.LineLevel,
                                IsGroupable = itemModify.IsGroupable,
                                LineItems = itemModify.LineItems
                            };

                            if (item.ItemType == (int)ItemType.PRODUCTIONPOINT || item.ItemType == (int)ItemType.RELATEDPPITEM)
                            {
                                item_.ItemPrice = 0;
                                item_.RealItemPrice = 0;
                            }

                            list.Adapter.Data[index] = item_;

                            ((MenuListItemWT)list.Selected).Item = item_;

                            list.UpdateItemLabels((MenuListItemWT)list.Selected);

                            // Goes back to the level index ActionModify saved, when that index is
                            // still in range; the redraw runs the required-row check for that
                            // level.
                            if (previousLevel < CurrentListLevel.Count)
                                CurrentLevel = previousLevel;

                            CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);

                            modifyActive = false;
                        }
                    }
                    else
                    {
                        // First throws for a key missing from the global list, which ends in the
                        // catch with a message.
                        ItemBE itemBEModify = GlobalVars.GlobalListItemBE.First(o => o.KeyId.ToUpper() == itemModify.ItemId.ToUpper());

                        itemModify.MenuQuantity = GetQuantityOfMenu(OrderNumber);
                        ((MenuListItemWT)list.Selected).Description.Text = itemModify.ItemDescription;
                        ((MenuListItemWT)list.Selected).Price.Text = ((itemModify.MenuQuantity * itemModify.ItemPrice)).ToString("0.00");
                        ((MenuListItemWT)list.Selected).Quantity.LabelProp = String.Format("{0} x {1}", itemModify.MenuQuantity, itemModify.ItemPrice.ToString("0.00"));

                        if (itemBEModify.ItemType == (int)ItemType.PRODUCTIONPOINT || itemBEModify.ItemType == (int)ItemType.RELATEDPPITEM)
                        {
                            ((MenuListItemWT)list.Selected).Price.Text = 0.ToString("0.00");
                            itemModify.ItemPrice = 0;
                            itemModify.RealItemPrice = 0;
                        }

                        // The replacement inherits a copy of the old row's complements. The size
                        // of that copy then tells RemoveObservationAndComplementsFromListView how
                        // many rows after the slot to drop, and the old row's own list is cleared
                        // afterwards.
                        List<ItemBE> list_ = new List<ItemBE>(((MenuListItemWT)list.Selected).Item.ComplementsList);
                        MenuCompositionBE previousItem = ((MenuListItemWT)list.Selected).Item;
                        var origin = list.Adapter.Data.FindIndex(p => p == ((MenuListItemWT)list.Selected).Item);
                        ((MenuListItemWT)list.Selected).Item.MenuQuantity = 0;

                        // wt is the widget at the old row's slot; it stays the selected widget
                        // after its Item is swapped.
                        MenuListItemWT wt = list.Adapter.List[origin];
                        itemModify.ComplementsList = list_;

                        list.Adapter.Data[origin] = itemModify;
                        list.SetSelected(origin);

                        ((MenuListItemWT)list.Selected).Item = itemModify;
                        RemoveObservationAndComplementsFromListView(wt);

                        previousItem.ComplementsList?.Clear();

                        if (previousLevel < CurrentListLevel.Count)
                            CurrentLevel = previousLevel;

                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);

                        modifyActive = false;
                    }
                }
                else
                {
                    modifyActive = false;

                    // The earlier capacity check is skipped while modifyActive was true, so a
                    // failed replace attempt is still limited by the level's capacity here.
                    if (!ValidateMaxItem(((SimpleButtonWT)sender).Item))
                        return;

                    // The pick is cloned so the shared composition row is not listed itself, and
                    // the clone starts with no complements.
                    MenuCompositionBE subitem = ((SimpleButtonWT)sender).Item.Clone();
                    subitem.ComplementsList = new List<ItemBE>();

                    if (subitem.ItemId.Contains("FAMI_"))
                    {
                        string temp = new ItemSearchUI(this, "GroupId = " + Convert.ToInt32(subitem.ItemId.Split('_')[1]).ToString()).SelectItem();
                        base.ShowAll();

                        if (!string.IsNullOrEmpty(temp))
                        {
                            // First throws for a key missing from the global list, ending in the
                            // catch.
                            ItemBE item = GlobalVars.GlobalListItemBE.First(i => i.KeyId == temp);

                            if (item?.ItemType == (int)ItemType.CALLONLY)
                            {
                                SetTotal(GetTotalValue());
                                ResetGlobalQuantity();
                                return;
                            }

                            // Price order: zero for production point and related items; else the
                            // price-table price when the row is IsFamiNZeroPrice; else the
                            // composition price.
                            MenuCompositionBE item_ = new MenuCompositionBE()
                            {
                                ItemId = item.KeyId,
                                ItemDescription = item.Description,
                                ItemPrice = (item.ItemType == (int)ItemType.PRODUCTIONPOINT
                                    || item.ItemType == (int)ItemType.RELATEDPPITEM)
                                ? 0
                                : (subitem.IsFamiNZeroPrice ? _priceTableManager.GetPriceAndDiscounts(_currentPriceLine, item.KeyId).Prices.TaxIncludedPrice : subitem.ItemPrice),
                                ItemOrder = OrderNumber,
                                MenuId = subitem.MenuId,
                                LineLevel = subitem.LineLevel,
                                IsGroupable = subitem.IsGroupable,
                                LineItems = subitem.LineItems,
                                ComplementsList = subitem.ComplementsList,
                                MenuQuantity = GetQuantityOfMenu(OrderNumber)
                            };

                            // A header quantity of 0, when no header has OrderNumber, still adds
                            // one unit.
                            if (item_.MenuQuantity <= 0)
                                item_.MenuQuantity = 1;

                            list.Add(item_, true);
                            list.Refresh();

                            // Counts picks on this level. With LineItems 2, the first pick stays
                            // (QntItemsLine becomes 1) and the second resets it to 0 and sets
                            // NextLevel. With LineItems 1, every pick advances.
                            if (QntItemsLine < subitem.LineItems - 1)
                            {
                                QntItemsLine++;
                                NextLevel = false;
                            }
                            else
                            {
                                QntItemsLine = 0;
                                NextLevel = true;
                            }
                        }
                    }
                    else
                    {
                        // This lookup is case-sensitive, unlike the case-insensitive one in
                        // CreateTableItens.
                        ItemBE itemConf = GlobalVars.GlobalListItemBE.FirstOrDefault(o => o.KeyId == subitem.ItemId);

                        // dont modify the original price - its must only be removed when production points and related items doesn't exists
                        if (subitem != null && itemConf != null && (itemConf.ItemType == (int)ItemType.PRODUCTIONPOINT || itemConf.ItemType == (int)ItemType.RELATEDPPITEM))
                        {
                            subitem.ItemPrice = 0;
                            subitem.RealItemPrice = 0;
                        }
                        else
                        {

                            if (subitem != null && itemConf != null && itemConf.ShowComplements)
                            {
                                // This local list hides the list field inside this block.
                                List<ItemBE> list = new ItemComplementProvider().GetAllComplements(itemConf.KeyId, false, RalnoRa.Utils.ComplementType.None, true);

                                if (list != null && list.Count > 0 && list[0].ComplementTypeHolder != RalnoRa.Utils.ComplementType.Observation)
                                {
                                    var quickListSearchPP = new QuickListSearchUI<ItemBE>(this, list, QuickSearchTypes.ItemsMultiSelect, 724, 768);

                                    int x, y;
                                    GdkWindow.GetOrigin(out x, out y);

                                    quickListSearchPP.Move(x, y);

                                    quickListSearchPP.ShowAll();
                                    quickListSearchPP.Run();

                                    if (!quickListSearchPP.Canceled)
                                    {
                                        subitem.ComplementsList = quickListSearchPP.GetSelectedList();
                                    }
                                }
                            }
                        }

                        // Quantity follows the header, so under a menu of 3 the pick adds 3 units.
                        // The clone is listed, and complement rows follow from the original, which
                        // holds the complements chosen above.
                        subitem.ItemOrder = OrderNumber;
                        subitem.MenuQuantity = GetQuantityOfMenu(OrderNumber);

                        list.Add(subitem.Clone(), true);

                        if (QntItemsLine < subitem.LineItems - 1)
                        {
                            QntItemsLine++;
                            NextLevel = false;
                        }
                        else
                        {
                            QntItemsLine = 0;
                            NextLevel = true;
                        }

                        ProcessComplementsFromItemAdded(subitem);

                        list.Refresh();
                    }

                    // Advancing redraws the next level with its required rows added, which also
                    // resets NextLevel from the arrow state.
                    if (NextLevel && ValidateLevel(CurrentListLevel, CurrentLevel))
                    {
                        if (CurrentLevel < CurrentListLevel.Count - 1)
                            CurrentLevel++;

                        CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);
                    }
                }

                SetTotal(GetTotalValue());
                ResetGlobalQuantity();
            }
            catch (Exception e_)
            {
                Log.Write(e_);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e_.Message);
            }
        }

        /// <summary>
        /// True when any row in the list has the same LineLevel and ItemId, whatever its ItemOrder,
        /// so a matching row of another menu instance also counts.
        /// </summary>
        private bool IsRequiredItemAlreadyAdded(MenuCompositionBE itemRequired)
        {
            return list.Adapter.Data.Any(x => x.LineLevel == itemRequired.LineLevel && x.ItemId == itemRequired.ItemId);
        }

        /// <summary>
        /// Verify has next level
        /// </summary>
        /// <param name="currentListLevel">Current list level</param>
        /// <param name="currentLevel">Current level</param>
        /// <returns>When has next level return true otherwise return false</returns>
        private bool ValidateLevel(List<int> currentListLevel, int currentLevel)
        {
            // Valid when the index lies in 0..Count-1; an empty level list is never valid.
            if (currentLevel > currentListLevel.Count - 1 || currentLevel < 0)
                return false;

            return true;
        }

        /// <summary>
        /// Verify has back level
        /// </summary>
        /// <param name="currentListLevel">Current list level</param>
        /// <param name="currentLevel">Current level</param>
        /// <returns>When has back level return true otherwise return false</returns>
        private bool ValidateBackLevel(List<int> currentListLevel, int currentLevel)
        {
            // Compares the index with the first level value, not with 0. With levels [1, 2, 3],
            // index 1 passes and index 0 fails. An empty list throws on [0].
            if (currentLevel < currentListLevel[0])
                return false;

            return true;
        }

        /// <summary>
        /// Tells whether one more pick fits on the selected row's level for its menu instance. The
        /// non-observation, non-complement rows on that level with the instance's order are summed
        /// and compared with LineItems times the header quantity. With LineItems 2 and a menu of 3
        /// the capacity is 6; each pick adds 3 units, so the third pick is refused. Any exception,
        /// such as no header being found, is logged and counts as full.
        /// </summary>
        bool ValidateMaxItem(MenuCompositionBE selectedItem)
        {
            bool result = true;

            try
            {
                MenuCompositionBE itemHeader = GetMenuHeaderFromItem(list.Adapter.Data, selectedItem);

                // In replace mode the selected item's own order is used; otherwise the current
                // OrderNumber.
                var items = list.Adapter.Data.FindAll(l => l.LineLevel == selectedItem.LineLevel && l.ItemOrder == (modifyActive ? selectedItem.ItemOrder : OrderNumber));

                items = FilterOutObservationsAndComplements(items);

                int? val = items?.Sum(i => i.MenuQuantity);
                int itemCount = selectedItem.LineItems * itemHeader.MenuQuantity;

                if (val >= itemCount)
                    result = false;

                return result;
            }
            catch (Exception e_)
            {
                Log.Write(e_);
                return false;
            }
        }

        /// <summary>
        /// Modify the current item
        /// </summary>
        /// <param name="button">Button sender</param>
        protected void ActionModify(XDctrButtonWT button)
        {
            // Starts replace mode for the selected row when it is neither required nor a header.
            // It saves the current level index, makes the row's order current and jumps the grid
            // to the row's level (LineLevel minus one), so the next grid pick replaces the row.
            try
            {
                if (list.Adapter.Data.Count > 0 && (MenuListItemWT)list.Selected != null && !((MenuListItemWT)list.Selected).Item.ItemRequired && ((MenuListItemWT)list.Selected).Item.ItemId != ((MenuListItemWT)list.Selected).Item.MenuId)
                {
                    modifyActive = true;
                    previousLevel = CurrentLevel;
                    toModify = ((MenuListItemWT)list.Selected);
                    OrderNumber = toModify.Item.ItemOrder;
                    CurrentLevel = toModify.Item.LineLevel - 1;

                    if (CurrentListLevel.Count == 0)
                        return;

                    if (!ValidateLevel(CurrentListLevel, CurrentLevel))
                        return;

                    CreateTableItens(ItemKeyId, CurrentListLevel[CurrentLevel]);

                }
            }
            catch (Exception e_)
            {
                Log.Write(e_);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e_.Message);
            }
        }

        /// <summary>
        /// Delete of the selected item
        /// </summary>
        /// <param name="button">Button sender</param>
        protected void ActionDelete(XDctrButtonWT button)
        {
            // Removes the selected row. A header takes every row of its menu and order with it,
            // then returns the grid to the menu list. Any other row is reduced through
            // RemoveSubItemFromMinusButton, and its complement rows go with it when it is at one
            // unit per menu.
            if (list.Adapter.Data.Count > 0)
            {
                MenuListItemWT itemCurrent = (MenuListItemWT)list.Selected;

                if (itemCurrent != null)
                {
                    if (itemCurrent.Item.ItemId == itemCurrent.Item.MenuId)
                    {
                        List<MenuListItemWT> itemToRemove = new List<MenuListItemWT>();

                        // Rows are gathered first and removed afterwards, so the list is not
                        // changed while it is being enumerated.
                        foreach (MenuListItemWT item in list.Adapter.List)
                        {
                            if (item.Item.MenuId == itemCurrent.Item.MenuId && item.Item.ItemOrder == itemCurrent.Item.ItemOrder)
                            {
                                itemToRemove.Add(item);
                            }
                        }

                        foreach (MenuListItemWT menuListItem in itemToRemove)
                        {
                            list.Remove(menuListItem);
                        }

                        ActionHeader();
                    }
                    else
                    {
                        var itemMenuBase = GetMenuHeaderFromItem(list.Adapter.Data, itemCurrent.Item);

                        // Complement rows are dropped only when the row's quantity equals the
                        // header's, that is when one unit per menu is left and the row is about to
                        // be removed.
                        if (HasAssociatedObservations(itemCurrent.Item) && itemCurrent.Item.MenuQuantity == itemMenuBase.MenuQuantity)
                        {
                            RemoveObservationAndComplementsFromListView(itemCurrent);
                        }

                        // An observation row is also taken out of its owner's complement list, so
                        // it is not sent.
                        if (itemCurrent is MenuListItemObservationWT observationWT)
                        {
                            RemoveComplementsFromComplementList(observationWT);
                        }

                        // The global multiplier is the amount removed when the menu quantity is 1.
                        RemoveSubItemFromMinusButton(itemCurrent.Item, Convert.ToInt32(GlobalVars.GlobalQuantity));
                        RefreshListAfterItemRemoved();
                    }
                }

                SetTotal(GetTotalValue());
            }
        }

        /// <summary>
        /// Finalize the operation
        /// </summary>
        /// <param name="button">Button sender</param>
        protected void ActionPay(XDctrButtonWT button)
        {
            // Observation and complement rows are left out; they travel as complements of their
            // owners through DoItemNFunction.
            var itemList = FilterOutObservationsAndComplements(list.Adapter.Data);
            // Each row's quantity before splitting changes it, keyed by the row objects. The
            // per-unit shares and the campaign quantity below read from this.
            Dictionary<MenuCompositionBE, int> originalQuantities = itemList.ToDictionary(item => item, item => item.MenuQuantity);

            try
            {
                // The offer flag is read once here, because DoItemNFunction writes GlobalItemOffer
                // for each row.
                bool maunualOffer = GlobalVars.GlobalItemOffer;

                // In edit mode the existing document is reconciled first, and ProcessEditable may
                // already send extra one-unit menus for the edited order.
                if (_editableMenu != null)
                    ProcessEditable(itemList);

                DocumentBodyBO.GetInstance().ProcessMenu(itemList);

                Dictionary<string, MenuCompositionBE> newSeparatedMenuHeaders = new Dictionary<string, MenuCompositionBE>();
                Dictionary<string, List<MenuCompositionBE>> newSeparatedMenuChildren = new Dictionary<string, List<MenuCompositionBE>>();

                // Rows of the edited menu, and rows already sent under orders mapped to it, are
                // skipped; ProcessEditable has handled them.
                foreach (var item in itemList)
                {
                    // adding new items to menu
                    if (_editableMenu != null && item.ItemOrder == _editableMenu.SortLevel)
                        continue;

                    // skip items whose order was already registered for the edited menu
                    if (_editableMenu != null && _itemOrderToSortLevelMap.ContainsKey(item.ItemOrder) && _itemOrderToSortLevelMap[item.ItemOrder] == _editableMenu.SortLevel)
                        continue;

                    // With AssignToMenu on, a multi-unit menu is split. The header is sent with 1
                    // and kept for the rest, each sub-item sends its one-unit share now, and
                    // RegisterRemainingQuantities later sends the remaining units as separate
                    // menus. A sub-item whose header is not registered, because it came first or
                    // the header has a quantity of 1, is sent whole. Example: a header of 3 with a
                    // sub-item of 3 becomes three menus, each with one sub-item.
                    double quantity = Convert.ToDouble(item.MenuQuantity);

                    // verifica se o parametro esta habilitado ATRIBUIR TODOS ITENS SELECIONADOS A UM MENU
                    // se parametro não estiver ativo, envia a quantide de "1" ...
                    // se saida de itens for multipla ... separa a mesma quantidade em varios pedidos
                    if (IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu && quantity > 1)
                    {
                        // Key of one menu instance: the order and the menu key joined by an
                        // underscore.
                        string currenMenuBEId = string.Format("{0}_{1}", item.ItemOrder, item.MenuId);

                        if (!item.IsMenuHeader && !newSeparatedMenuHeaders.ContainsKey(currenMenuBEId))
                        {
                            DoItemNFunction(item, quantity, maunualOffer);
                            continue;
                        }

                        quantity = ProcessMenuItemForSeparatedStructure(item, itemList, newSeparatedMenuHeaders, newSeparatedMenuChildren, originalQuantities, currenMenuBEId);
                    }

                    DoItemNFunction(item, quantity, maunualOffer);
                }

                //send the remaining quantities of each menu header no matter the previous quantity
                RegisterRemainingQuantities(newSeparatedMenuHeaders, newSeparatedMenuChildren, originalQuantities, itemList, 0, maunualOffer);

                // verify if promotion rules are active when not in edit mode
                if (_editableMenu == null)
                {
                    // Campaigns are applied per header using the quantity from before splitting;
                    // the board's orders are reloaded once at the end if any campaign applied.
                    bool havePromotionOnTable = false;
                    foreach (var menuCompositionBE in itemList.Where(mc => mc.IsMenuHeader))
                    {
                        var campaignManagerBO = new CampaignManager(DocumentControllerBO.GetInstance());

                        var campaign = campaignManagerBO.GetActiveCampaignForItem(menuCompositionBE.ItemId);

                        if (campaign != null)
                        {
                            // The menuComponent.Quantity is 1, here we need that the quantity for the campaign be the total, to verify, for exemple, one menu equal to 2 units.
                            decimal offerQuantity = (decimal)originalQuantities[menuCompositionBE];

                            campaignManagerBO.ApplyCampaign(campaign, GlobalVars.GlobalDictionaryItems[menuCompositionBE.ItemId], offerQuantity, GlobalVars.GlobalBoardNumber, null);

                            havePromotionOnTable = true;
                        }
                    }

                    if (havePromotionOnTable)
                        ItemsSelectionWT.GetInstance().ReloadOrdersForGlobalTable();
                }

                // The global customer is passed back to the main window after the rows are sent.
                var customer = GlobalVars.GlobalCustomer;

                if (customer != null)
                    MainWindow.SetCustomer(customer);
            }
            catch (DivideByZeroException)
            {
                // A division by zero is reported as an invalid menu setup. Client country code 351
                // gets the fixed text; others get the translated message.
                if (SolroMex.ClientCountryCode == 351)
                {
                    string message = "A configuração do menu é inválida e não pode ser utilizada.\nO preço do Menu e seus componentes não pode estar configurado como Zero (0.00Euros).\nTerá de especificar um preço na ficha principal do menu e artigos componentes ou valorizar\nna composição do menu.\n\nEm caso de duvida por favor contate o seu agente.";
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, message);
                }
                else
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4121));
            }
            catch (Exception _e)
            {
                RalnoRa.Utils.Log.Write(_e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(4121));
            }
            finally
            {
                // Whatever happened, the main window's quantity is put back to 1.
                ItemsSelectionWT.GetInstance().mainWindow.SetQuantity(1);
            }

            // These steps also run after an error was reported above: the caller's totals are
            // refreshed and the window closes.
            ItemsSelectionWT.GetInstance().SetTotalValue(_documentController.VirtualTotal);
            decimal total = _documentController.Total;
            decimal totalTaxes = _documentController.TotalTaxes;
            ItemsSelectionWT.GetInstance().totalPriceValue = total;
            ItemsSelectionWT.GetInstance().SetTotalValue(total);
            Function.SetExtraInformation(_documentController.GetList(), GlobalVars.GlobalBoardNumber, ref total, ref totalTaxes);

            // With the card system setting on, ENVIA is called for the board right away.
            if (GlobalVars.GlobalCardSystem)
                ItemsSelectionWT.GetInstance().ENVIA(_dataContext, BoardNumber, GlobalVars.GlobalEmployeeNumber, false, false, IniFile.Terminal);

            this.Destroy();
        }
        /// <summary>
        /// Sends one row through ItemsSelectionWT.ITEM_N, which receives the quantity and offer
        /// flag through GlobalVars, so those are set first. The body ITEM_N created is then read
        /// back as LastGroupedBody, and the row's complements are added under it with the row's
        /// order.
        /// </summary>
        private void DoItemNFunction(MenuCompositionBE itemMenu, double quantity, bool manualOffer)
        {
            GlobalVars.GlobalQuantity = quantity;
            GlobalVars.GlobalItemOffer = manualOffer;
            ItemsSelectionWT.GetInstance().ITEM_N(BoardNumber, EmployeeNumber, itemMenu.ItemId, ItemsSelectionWT.GetInstance().mainWindow, "", itemMenu, ignoreRequiresQuantity: true);
            AddItemObservation(itemMenu.ComplementsList, _documentController.LastGroupedBody.Guid, itemMenu.ItemOrder);
        }

        /// <summary>
        /// Adds each complement or observation as a child body of quantity 1 at its first retail
        /// price, under parentGuid and with the given sort level, refreshing the main list after
        /// each. A null or empty list adds nothing.
        /// </summary>
        private void AddItemObservation(List<ItemBE> complementList, Guid parentGuid, int sortLevel)
        {
            if (complementList == null || complementList.Count <= 0)
                return;

            foreach (var itemBE in complementList)
            {
                var bodyH = _documentBodyBO.GetDocumentBody(BoardNumber, itemBE, quantity: 1, price: itemBE.RetailPrice1, employeeId: EmployeeNumber);
                bodyH.SortLevel = sortLevel;
                bodyH.ParentGuid = parentGuid;
                _documentController.AddDocumentBody(bodyH, itemBE);

                ItemsSelectionWT.GetInstance()
                            .dataGridListView
                            .ModifyList(_documentController.GetList());
            }
        }
        /// <summary>
        /// Reconciles the edited document menu with the list rows before ActionPay sends the new
        /// rows. A drop in header quantity is removed, and children that were taken out or lowered
        /// are removed in part or in full. Increased quantities are added. Rows without a body get
        /// a new child body cloned from the header, and new complements are added under the
        /// matching body.
        /// </summary>
        private void ProcessEditable(List<MenuCompositionBE> compositionList)
        {
            UserBE user = null;
            if (GlobalVars.GlobalListEmployee != null)
                user = GlobalVars.GlobalListEmployee.Where(o => o.Id == EmployeeNumber).SingleOrDefault();


            if (user == null)
                user = new UserBE { };

            DocumentBodyBO bodyBO = new DocumentBodyBO();

            // Reverse map from body to row, used to find the row for each existing child.
            Dictionary<DocumentBodyBE, MenuCompositionBE> reverseEditableDictionary =
                _editableMenuAndSubItems.ToDictionary(x => x.Value, y => y.Key);

            // The row mapped to the edited header; RemoveItems divides by its quantity.
            MenuCompositionBE menu = reverseEditableDictionary.TryGetValue(_editableMenu, out var _out) ? _out : null;

            // The first row of the list is taken as the edited header.
            RemoveMenuItem(_editableMenu, compositionList);

            foreach (var complement in _editableMenu.ChildrenMenu)
            {
                // A child is processed when it maps to a row, or when it is a complement its
                // owner's row no longer lists. A mapped child whose quantity is unchanged is left
                // alone.
                if (reverseEditableDictionary.TryGetValue(complement, out var subItem) || ShouldRemoveComplementOrObservation(complement, reverseEditableDictionary))
                {
                    if (subItem != null && ShouldRemoveItemBasedOnQuantityChange(complement, subItem))
                        continue;

                    RemoveItems(complement, subItem, menu);
                }
            }

            // Quantity increases are added after all removals.
            AdjustAddedItemQuantities(reverseEditableDictionary);

            foreach (MenuCompositionBE subItemMenu in compositionList)
            {
                // Rows of other orders or menus, and the header, whose LineLevel is not set, go to
                // AddComplementsAndObservationsToMenu with the header's Guid. That method acts
                // only on rows of the edited order.
                if (subItemMenu.LineLevel == 0 || subItemMenu.MenuId != _editableMenu.ItemKeyId || _editableMenu.SortLevel != subItemMenu.ItemOrder)
                    AddComplementsAndObservationsToMenu(subItemMenu, _editableMenu.Guid);
                else
                {
                    // A row without a body was added during this edit and needs a new child body.
                    if (!_editableMenuAndSubItems.TryGetValue(subItemMenu, out var body))
                    {
                        var itemBE = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == subItemMenu.ItemId);
                        if (itemBE != null)
                        {
                            // Composition rows are fetched again so the new body gets the
                            // configured price for this item at this level; without a match, the
                            // row's own price is used.
                            MenuCompositionBE menuCompositionBE = new MenuCompositionProvider(_dataContext ?? Db.CurrentDatabase).GetAll(subItemMenu.MenuId).FirstOrDefault(x => x.ItemId == subItemMenu.ItemId && x.LineLevel == subItemMenu.LineLevel);

                            // The new body starts as a clone of the edited header, then takes the
                            // item's key, group, description, type, price and quantity, plus a new
                            // sort key.
                            body = _editableMenu.Clone(true);
                            body.ItemKeyId = itemBE.KeyId;
                            body.ItemGroupId = itemBE.GroupId;
                            body.ItemDescription = itemBE.Description;
                            body.ItemType = itemBE.ItemType;
                            body.RetailPrice = menuCompositionBE?.ItemPrice ?? subItemMenu.ItemPrice;
                            body.SortKey = StringUtils.GetUniqueId(false);
                            body.OriginalRetailPrice = menuCompositionBE?.ItemPrice ?? subItemMenu.ItemPrice;

                            body.Quantity = subItemMenu.MenuQuantity;

                            XConfigTaxesBE primaryTax, secondaryTax;
                            TaxCodeProvider taxCodeProvider = new TaxCodeProvider();

                            try
                            {
                                // Tax source: the customer's region when one is set; otherwise the
                                // zone's alternative tax for the item; otherwise the configured
                                // region. A lookup error is shown and ends ProcessEditable here,
                                // leaving later rows unprocessed.
                                if (GlobalVars.GlobalCustomer != null && GlobalVars.GlobalCustomer.RegionId > 0)
                                {
                                    primaryTax = taxCodeProvider.GetPrimaryTax(itemBE.Tax1, GlobalVars.GlobalCustomer.RegionId);
                                    secondaryTax = taxCodeProvider.GetSecondaryTax(itemBE.Tax1, GlobalVars.GlobalCustomer.RegionId);
                                }
                                else
                                {
                                    XConfigTaxesBE taxAlt = BoardZoneBO.GetInstance().GetItemAlternativeTax(body.SaleZoneAreaObjectId, itemBE);
                                    if (taxAlt != null)
                                    {
                                        primaryTax = taxAlt;
                                        secondaryTax = null;
                                    }
                                    else
                                    {
                                        primaryTax = taxCodeProvider.GetPrimaryTax(itemBE.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                                        secondaryTax = taxCodeProvider.GetSecondaryTax(itemBE.Tax1, GlobalVars.GlobalXConfigBE.RegionId);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                MessageDG.ShowExclamation(null, Constant.ApplicationName, ex.Message);
                                return;
                            }

                            body.TaxId = primaryTax.Id;
                            body.TaxValue = primaryTax.Tax;

                            if (secondaryTax != null)
                            {
                                body.SecondTaxId = secondaryTax.Id;
                                body.SecondTaxValue = secondaryTax.Tax;
                            }
                            else
                            {
                                body.SecondTaxId = 0;
                                body.SecondTaxValue = 0;
                            }

                            // CalculateBody runs once prices, quantity and taxes are in place. The
                            // body is then added as a child, mapped to its row and appended to the
                            // header's children.
                            bodyBO.CalculateBody(body, true);

                            _documentController.AddChild(body);
                            _editableMenuAndSubItems.Add(subItemMenu, body);
                            _editableMenu.ChildrenMenu.Add(body);

                        }
                    }
                    // A row whose item key is unknown gets no body, and its complements are
                    // skipped.
                    Guid? bodyGuid = body?.Guid;

                    if (bodyGuid.HasValue)
                        AddComplementsAndObservationsToMenu(subItemMenu, bodyGuid.Value);
                }
            }

            ItemsSelectionWT.GetInstance()
                       .dataGridListView
                       .ModifyList(_documentController.GetList());
        }

        #region Copy

        /// <summary>
        /// Copy operation
        /// </summary>
        /// <param name="button">Button sender</param>
        protected void ActionCopy(XDctrButtonWT button)
        {
            // Duplicates the selected row's whole menu instance under a new order, scaled to the
            // global multiplier (1 when zero or less), and makes the copy current.
            if (list?.Selected == null)
                return;

            var wrapedItem = list?.Selected as MenuListItemWT;

            if (wrapedItem == null)
                return;

            // get menu object
            var currentMenu = wrapedItem.Item;

            if (currentMenu == null)
                return;

            int copyQuantity = Convert.ToInt32(GlobalVars.GlobalQuantity);

            // defaults to at least "1"
            if (copyQuantity <= 0)
                copyQuantity = 1;

            // current menu position (unique ItemOrder key)
            int currentItemOrder = currentMenu.ItemOrder;

            int newItemOrder = new SaleZoneAreaObjectProvider().EnsureUniqueSortLevelInTempTables();

            // Every row of that order is copied, whichever row of the instance was selected.
            List<MenuCompositionBE> copyItems = CopyMenuItems(list.Adapter.Data, currentItemOrder, newItemOrder, copyQuantity);

            for (int i = 0; i < copyItems.Count; i++)
            {
                var itemComposition = copyItems[i];

                // Header rows, those with ItemId equal to MenuId or empty, are added as headers
                // and the rest as sub-items, in the copied order.
                if (string.IsNullOrEmpty(itemComposition.ItemId) || itemComposition.ItemId == itemComposition.MenuId)
                    list.Add(itemComposition, false);
                else
                    list.Add(itemComposition, true);
            }

            // The first copy comes from the first row of the old instance.
            if (copyItems.Count > 0)
                OrderNumber = copyItems[0].ItemOrder;

            list.Refresh();

            SetTotal(GetTotalValue());
            ResetGlobalQuantity();
        }

        #endregion

        protected void ActionQuantity(XDctrButtonWT button)
        {
            // The keypad's OK handler forwards the value to the main window only when it is above
            // zero.
            MacEmployeeKeyboardWT macEmployee = new MacEmployeeKeyboardWT(this, Language.Translate(10302), 0);

            macEmployee.OnOKClickedEvent += delegate (double Value)
            {
                if (Value > 0)
                {
                    // Rounded to a whole number with the default midpoint rule, so 2.5 becomes 2
                    // and 3.5 becomes 4.
                    Value = Math.Round(Value, 0);

                    ItemsSelectionWT.GetInstance().mainWindow.SetQuantity(Value);
                }
            };
        }

        protected void ActionPlus(XDctrButtonWT button)
        {
            var currentItem = (list?.Selected as MenuListItemWT);

            if (currentItem == null)
                return;

            var currentMenu = currentItem.Item;

            if (currentMenu == null)
                return;

            // The selected row's order and level index become current.
            OrderNumber = currentMenu.ItemOrder;
            CurrentLevel = currentMenu.LineLevel - 1;

            // On a header the menu quantity grows by the multiplier, and SetQuantityofMenu
            // rescales its rows: header 1 plus 2 gives 3, and a sub-item of 1 becomes 3.
            if (currentMenu.IsMenuHeader)
            {
                int quantity = GetQuantityOfMenu(currentMenu.ItemOrder);
                quantity = quantity + Convert.ToInt32(GlobalVars.GlobalQuantity);
                SetQuantityofMenu(currentMenu.ItemOrder, quantity);
            }
            else
            {
                if (menuLevel)
                    menuLevel = false;

                // On a sub-item, one more unit per menu is added if the level has room.
                AddSubItemForPlusButton(currentMenu);
            }

            SetTotal(GetTotalValue());
            ResetGlobalQuantity();
        }

        protected void ActionMinus(XDctrButtonWT button)
        {
            try
            {
                var currentItemWrap = (list?.Selected as MenuListItemWT);

                if (currentItemWrap == null)
                    return;

                var subItemMenu = currentItemWrap.Item;

                if (subItemMenu == null)
                    return;

                // The selected row's order and level index become current, as in ActionPlus.
                OrderNumber = subItemMenu.ItemOrder;
                CurrentLevel = subItemMenu.LineLevel - 1;

                // On a header the quantity drops by the multiplier, and reaching 0 or less removes
                // the whole instance. The header's complements are cleared either way.
                if (subItemMenu.IsMenuHeader)
                {
                    int quantity = GetQuantityOfMenu(subItemMenu.ItemOrder);
                    quantity = quantity - Convert.ToInt32(GlobalVars.GlobalQuantity);
                    SetQuantityofMenu(subItemMenu.ItemOrder, quantity);
                    subItemMenu.ComplementsList?.Clear();

                    ResetGlobalQuantity();

                    // If the list became empty, the grid goes back to the menu list. If the
                    // selection was lost, the last row is selected and its order and level index
                    // become current.
                    if (list.Adapter.List.Count <= 0)
                    {
                        // cleaning actual list: back to the menu start area
                        ActionHeader();
                    }
                    else if (list.Selected == null)
                    {
                        // nothing selected: select the last one
                        list.Selected = list.Adapter.List[list.Adapter.List.Count - 1];
                        list.SetSelected(list.Adapter.Data.Count - 1);
                        OrderNumber = list.Adapter.List[list.Adapter.List.Count - 1].Item.ItemOrder;
                        CurrentLevel = list.Adapter.List[list.Adapter.List.Count - 1].Item.LineLevel - 1;
                    }
                }
                else
                {
                    // When the grid still shows menus, it switches to level mode with the row's
                    // ItemId as ItemKeyId and the level index passed as the level.
                    if (menuLevel)
                    {
                        menuLevel = false;
                        ItemKeyId = subItemMenu.ItemId;

                        CreateTableItens(ItemKeyId, CurrentLevel);
                    }

                    // Required rows cannot be removed with minus.
                    if (!subItemMenu.ItemRequired)
                    {
                        ActionDelete(null);
                    }
                }
            }
            catch (Exception e_)
            {
                Log.Write(e_);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, e_.Message);
            }
        }

        protected void ActionAddObservation(XDctrButtonWT button)
        {
            try
            {
                // Adds the entry text as a new observation item under the selected row.
                if (VerifyIfObservationCanNotBeAddedOnItemSelected())
                {
                    return;
                }

                var listItem = (list.Selected as MenuListItemWT);
                ItemBE item = GlobalVars.GlobalListItemBE.First(l => l.KeyId == listItem.Item.ItemId);

                ItemBE itemObservation = CreateObservationItem();
                InitializePrinterSettings(itemObservation, item);

                // The new item, with the selected item's printer settings, is saved through
                // ItemProvider before it is listed.
                DataOperationsManager.Save<ItemBE>(new ItemProvider(), itemObservation);

                MenuCompositionBE itemObservationMenu = BuildMenuCompositionFromItem(itemObservation, listItem.Item);
                // The ItemBE goes into the owner's complement list, which ActionPay sends as child
                // bodies; the composition row built from it is for the list view.
                listItem.Item.ComplementsList ??= new List<ItemBE>();
                listItem.Item.ComplementsList.Add(itemObservation);

                AddItemObservationOnList(listItem.Item, itemObservationMenu.Clone());
                _entryObservation.Text = string.Empty;
            }
            catch (Exception _e)
            {
                Log.Write(_e);
                MessageDG.ShowExclamation(this, Constant.ApplicationName, _e.Message);
            }
        }

        private bool VerifyIfObservationCanNotBeAddedOnItemSelected()
        {
            // Blocks when the selected row is an observation row, when no list row is selected,
            // when the entry text is blank, or when the row has no item.
            return ((MenuListItemWT) list?.Selected is MenuListItemObservationWT)
                   || !(list?.Selected is MenuListItemWT menuListItemWT && !string.IsNullOrWhiteSpace(_entryObservation.Text))
                   || menuListItemWT.Item == null;
        }

        private void AddItemObservationOnList(MenuCompositionBE selectedItem, MenuCompositionBE itemObservation)
        {
            // Rebuilds the list so the observation sits right after its owner. With [header, A,
            // c1, B] and A selected, the result is [header, A, observation, c1, B], and A stays
            // selected.
            int itemIndex = list.Adapter.Data.IndexOf(selectedItem);
            var menuItemsBeforeNewItem = list.Adapter.List.Take(itemIndex + 1).ToList();
            var menuItemsAfterNewItem = list.Adapter.List.Skip(itemIndex + 1).ToList();

            list.Clear();

            foreach (MenuListItemWT menuListItemWT in menuItemsBeforeNewItem)
            {
                list.Add(menuListItemWT.Item, !menuListItemWT.Item.IsMenuHeader);
            }

            list.Add(itemObservation, true);

            foreach (MenuListItemWT menuListItemWT in menuItemsAfterNewItem)
            {
                list.Add(menuListItemWT.Item, !menuListItemWT.Item.IsMenuHeader);
            }
            // itemIndex still points at the owner, since the rows before it were re-added in the
            // same order.
            list.SetSelected(itemIndex);
            list.Refresh();
        }

        private static void InitializePrinterSettings(ItemBE itemObservation, ItemBE itemBase)
        {
            // The observation takes all twenty printer settings of the item it belongs to.
            itemObservation.Printer1 = itemBase.Printer1;
            itemObservation.Printer2 = itemBase.Printer2;
            itemObservation.Printer3 = itemBase.Printer3;
            itemObservation.Printer4 = itemBase.Printer4;
            itemObservation.Printer5 = itemBase.Printer5;
            itemObservation.Printer6 = itemBase.Printer6;
            itemObservation.Printer7 = itemBase.Printer7;
            itemObservation.Printer8 = itemBase.Printer8;
            itemObservation.Printer9 = itemBase.Printer9;
            itemObservation.Printer10 = itemBase.Printer10;
            itemObservation.Printer11 = itemBase.Printer11;
            itemObservation.Printer12 = itemBase.Printer12;
            itemObservation.Printer13 = itemBase.Printer13;
            itemObservation.Printer14 = itemBase.Printer14;
            itemObservation.Printer15 = itemBase.Printer15;
            itemObservation.Printer16 = itemBase.Printer16;
            itemObservation.Printer17 = itemBase.Printer17;
            itemObservation.Printer18 = itemBase.Printer18;
            itemObservation.Printer19 = itemBase.Printer19;
            itemObservation.Printer20 = itemBase.Printer20;
        }

        private MenuCompositionBE BuildMenuCompositionFromItem(ItemBE item, MenuCompositionBE menuComposition)
        {
            // Row for a complement or observation: quantity 1, not required, with the owner's
            // order, level, position and menu. These keep it inside the owner's menu instance for
            // counting and deletion. No price is set on it.
            return new MenuCompositionBE
            {
                ItemId = item.KeyId,
                ItemDescription = item.Description,
                MenuQuantity = 1,
                ItemRequired = false,
                ItemOrder = menuComposition.ItemOrder,
                LineLevel = menuComposition.LineLevel,
                LinePosition = menuComposition.LinePosition,
                MenuId = menuComposition.MenuId
            };
        }

        private ItemBE CreateObservationItem()
        {
            // The key joins the terminal and a unique id after a leading underscore. All five tax
            // fields take the first tax of the configured region, or 0 when the region has none.
            string observation = this._entryObservation.Text.Trim();
            int taxId = new TaxCodeProvider().GetListByRegion(GlobalVars.GlobalXConfigBE.RegionId).FirstOrDefault()?.Id ?? 0;

            return new ItemBE()
            {
                KeyId = string.Format("_{0}_{1}", IniFile.Terminal, StringUtils.GetUniqueId()),
                Description = observation,
                Tax1 = taxId,
                Tax2 = taxId,
                Tax3 = taxId,
                Tax4 = taxId,
                Tax5 = taxId,
                VisibleOnFamiN = false,
                VisibleOnFamiX = 2,
                VisibleOnMobile = 2,
                VisibleOnAutoPLU = 2,
                VisibleOnDelivery = 2,
                ItemType = 8,
                UnitOfSale = 1,
                GroupId = 0,
                StockControl = false,
            };
        }
        /// <summary>
        /// Adjust every value on submenus when add complemnts
        /// </summary>
        /// <param name="currentList">The list of the current menu.</param>
        /// <param name="currentHeader">The current menu header index.</param>
        /// <param name="valueToAdjust">The vale to adjust.</param>
        public void AdjustValue(List<MenuCompositionBE> currentList, int currentHeader, decimal valueToAdjust)
        {
            // Adds valueToAdjust to the first row after currentHeader whose price stays above
            // zero, then stops. With prices 0.00 and 2.00 after the header and -1.50 to adjust,
            // the first would become -1.50 and is skipped; the second becomes 0.50. The value is
            // also written to the console.
            System.Console.WriteLine("Value to Adjust: {0}", valueToAdjust);
            for (int i = currentHeader + 1; i < currentList.Count; i++)
            {
                if ((currentList[i].ItemPrice + valueToAdjust) > 0)
                {
                    currentList[i].ItemPrice = currentList[i].ItemPrice + valueToAdjust;
                    break;
                }
            }
        }

        private static void ResetGlobalQuantity()
        {
            // The multiplier goes back to 1 after each change that used it.
            GlobalVars.GlobalQuantity = 1;
        }

        /// <summary>
        /// Get menu quantity
        /// </summary>
        /// <param name="itemOrder">Item order</param>
        /// <returns>When has items return your quantities otherwise return zero</returns>
        public int GetQuantityOfMenu(int itemOrder)
        {
            // Returns the quantity of the header with this order (ItemId equal to MenuId), or 0
            // when there is none or the list is not ready.
            if (list != null && list.Adapter != null && list.Adapter.Data != null)
            {
                foreach (MenuCompositionBE menuItem in list.Adapter.Data)
                {
                    if (menuItem.ItemOrder == itemOrder && menuItem.ItemId == menuItem.MenuId)
                        return menuItem.MenuQuantity;
                }
            }

            return 0;
        }

        /// <summary>
        /// Set quantity of menu
        /// </summary>
        /// <param name="itemOrder">Item order</param>
        /// <param name="newQuantity">New quantity</param>
        public void SetQuantityofMenu(int itemOrder, int newQuantity)
        {
            // Sets a menu instance's quantity. Zero or less removes all its rows, walking
            // backwards so removals do not shift rows still to be visited. Otherwise each
            // non-observation row of the order is rescaled to the new quantity by its per-menu
            // share.
            if (list != null && list.Adapter != null && list.Adapter.List != null)
            {
                if (newQuantity <= 0)
                {
                    for (int index = list.Adapter.List.Count - 1; index >= 0; index--)
                    {
                        if (list.Adapter.List[index].Item.ItemOrder == itemOrder)
                        {
                            list.Adapter.List[index].Item.MenuQuantity = 0;
                            list.Remove(list.Adapter.List[index]);
                        }
                    }
                }
                else
                {
                    // parentQuantity is read from the header, so the header must come before its
                    // sub-items, or the division is by 0 and throws. Integer division means header
                    // 2 to 5 turns a sub-item of 4 into 10 but one of 3 into 5.
                    int parentQuantity = 0;

                    foreach (MenuListItemWT menuListItem in list.Adapter.List)
                    {
                        if (menuListItem.Item.ItemOrder == itemOrder && !(menuListItem is MenuListItemObservationWT))
                        {
                            if (menuListItem.Item.IsMenuHeader)
                            {
                                parentQuantity = menuListItem.Item.MenuQuantity;
                                menuListItem.Item.MenuQuantity = newQuantity;
                            }
                            else
                                menuListItem.Item.MenuQuantity = (menuListItem.Item.MenuQuantity / parentQuantity) * newQuantity;
                            list.UpdateItemLabels(menuListItem);
                        }
                    }
                }

                // The total refresh is queued on the GTK main loop through Application.Invoke.
                Application.Invoke(delegate { SetTotal(GetTotalValue()); });
            }
        }
        #endregion 

        #region Additional functions

        /// <summary>
        /// Solicits the value of the item to the user.
        /// </summary>
        /// <returns>The value that the user has selected.</returns>
        public decimal RequestUserToInsertPrice()
        {
            // The keypad is parented to this dialog once it is visible, and otherwise to the
            // caller's window, as during loading from the constructor.
            Gtk.Window parent = _parentWindow;

            if (this.Visible)
            {
                parent = this;
            }

            decimal result = 0;

            KeyboardDG frmKeyboard = new KeyboardDG(Language.Translate(61), "0", parent, DialogFlags.Modal);
            // Anything other than Accept returns 0, which ActionButtonMenu treats as a cancel.
            if (frmKeyboard.Run() == (int)ResponseType.Accept)
                result = frmKeyboard.Value;

            return result;
        }

        /// <summary>
        /// Process the complexes decomposition of the added item
        /// </summary>
        /// <param name="addedItem">Item added</param>
        private void ProcessComplementsFromItemAdded(MenuCompositionBE addedItem)
        {
            // Adds a list row for each complement of the just-added item, right after it, built by
            // BuildMenuCompositionFromItem.
            List<MenuCompositionBE> _addedComplements = new List<MenuCompositionBE>();

            List<ItemBE> itemComplementList = addedItem.ComplementsList;

            if (itemComplementList != null && itemComplementList.Count > 0)
            {
                _addedComplements.AddRange(addedItem.ComplementsList.Select(complement => BuildMenuCompositionFromItem(complement, addedItem)));
            }

            foreach (MenuCompositionBE complement in _addedComplements)
            {
                list.Add(complement, true);
            }
        }

        private static bool HasAssociatedObservations(MenuCompositionBE item)
        {
            // True when the row has complements and is not itself an observation.
            return item.ComplementsList?.Count > 0 && item.IsItemObservation() == false;
        }

        private void DeleteDocumentBodiesFromTempTables(DocumentBodyBE body)
        {
            // Children, found by parent Guid, are deleted from this terminal's temp body table
            // before the body itself.
            _salesDocumentProvider.DocumentBodyDeleteByParentGuid(body, "tmpDocumentsBodys" + IniFile.Terminal);
            _salesDocumentProvider.DocumentBodyDelete(body, "tmpDocumentsBodys" + IniFile.Terminal);
        }

        private void LoadComplementsAndObservations(MenuCompositionBE menuItem, List<DocumentBodyBE> docComplements, Guid parentGuid)
        {
            // Adds the global item to the row's complement list for each document child whose
            // parent is parentGuid. A key missing from the global list adds null.
            menuItem.ComplementsList ??= new List<ItemBE>();

            var complements = docComplements.Where(x => x.ParentGuid == parentGuid).ToList();
            complements.ForEach(doc => menuItem.ComplementsList.Add(GlobalVars.GlobalListItemBE.Find(i => i.KeyId == doc.ItemKeyId)));
        }

        private void AddComplementsAndObservationsToMenuItemList(MenuCompositionBE menuItem)
        {
            // Shows a list row for each complement already on the row, after the row itself.
            if (menuItem.ComplementsList == null || menuItem.ComplementsList.Count <= 0)
                return;

            foreach (var itemBE in menuItem.ComplementsList)
            {
                list.Add(BuildMenuCompositionFromItem(itemBE, menuItem), true);
            }
        }

        private void AddComplementsAndObservationsToMenu(MenuCompositionBE subItemMenu, Guid parentGuid)
        {
            // Only rows of the edited order that have complements go on. Of those, only
            // complements not yet a child of the row's existing body are added under parentGuid.
            // The row must be in _editableMenuAndSubItems, since its body Guid is read from there.
            subItemMenu.ComplementsList ??= new List<ItemBE>();

            //tirando primeiro nível
            if (subItemMenu.ComplementsList.Count <= 0 || subItemMenu.ItemOrder != _editableMenu.SortLevel) return;

            var complements = subItemMenu.ComplementsList
                .Where(x => _editableMenu.ChildrenMenu.Exists(y => y.ItemKeyId == x.KeyId && y.ParentGuid == _editableMenuAndSubItems[subItemMenu].Guid) == false)
                .ToList();

            AddItemObservation(complements, parentGuid, subItemMenu.ItemOrder);
        }

        private void RemoveAssociatedObservationOnEdit(DocumentBodyBE body)
        {
            // Removes each complement child of the body, one unit each; ToList takes the matches
            // as a snapshot before removal starts.
            foreach (var child in _editableMenu.ChildrenMenu.Where(x => x.ParentGuid == body.Guid && (x.ItemType == (int)ItemType.Complement || x.ItemType == (int)ItemType.ComplementScreen)).ToList())
            {
                _documentController.RemoveChild(child, 1, true);
            }
        }

        private void RemoveComplementsFromComplementList(MenuListItemObservationWT itemComplement)
        {
            // Finds the row that owns this complement row and drops every entry with the
            // complement's key from its list, so it is not sent at payment.
            var itemBase = list.GetMenuItemFromComplement(itemComplement);

            if (itemBase == null || itemBase.Item == null)
                return;

            itemBase.Item.ComplementsList?.RemoveAll(x => x.KeyId == itemComplement.Item.ItemId);
        }

        private void RemoveObservationAndComplementsFromListView(MenuListItemWT itemBase)
        {
            // Removes as many rows after the item as it has complements, which relies on those
            // rows sitting directly after it.
            int index = list.Adapter.List.FindIndex(x => x == itemBase);
            var count = itemBase.Item.ComplementsList.Count;

            list.RemoveRange(index + 1, count);
        }

        private void RefreshListAfterItemRemoved()
        {
            // Skipped in edit mode; otherwise the list is rebuilt from a snapshot of its rows and
            // the last row is selected.
            if (_editableMenu != null)
                return;

            var currentListSnapshot = list.Adapter.List.ToList();
            list.Clear();
            currentListSnapshot.ForEach(item => list.Add(item.Item, !item.Item.IsMenuHeader));
            list.SetSelected(currentListSnapshot.Count - 1);
            list.Refresh();
        }

        private List<MenuCompositionBE> FilterOutObservationsAndComplements(List<MenuCompositionBE> itemList)
        {
            // Keeps rows that are neither observations nor complements of a sub-item in this list;
            // ActionPay and the capacity check work on this subset.
            return itemList.Where(i => i.IsItemObservation() == false && list.IsItemComplementFromSubItem(i, itemList) == false).ToList();
        }

        private bool ShouldRemoveComplementOrObservation(DocumentBodyBE complement, Dictionary<DocumentBodyBE, MenuCompositionBE> reverseEditableDictionary)
        {
            // Finds the row whose body is this child's parent. Returns true when that row's
            // complement list is missing or lacks the child's item key, meaning the complement was
            // taken out in the dialog.
            Guid parentItemGuid = complement.ParentGuid;

            reverseEditableDictionary.TryGetValue(reverseEditableDictionary.FirstOrDefault(itemMenu => itemMenu.Key.Guid == parentItemGuid).Key, out var itemMenuComposition);

            var shouldRemove = itemMenuComposition.ComplementsList?.Any(x => x.KeyId == complement.ItemKeyId) != true;
            return shouldRemove;
        }

        private bool IsInEditModeBeforeSendingToKitchen(Guid editingItemGuid)
        {
            // True when no body with this Guid is found in the temp documents table.
            DocumentBodyBE exists = _salesDocumentProvider.DocumentBodySelect(editingItemGuid, "tmpdocumentstables");

            return exists == null;
        }

        private int CalculateProporcionalyQuantityFromSubItem(Dictionary<MenuCompositionBE, int> originalItemQuantities, MenuCompositionBE subItem,
                                                                        List<MenuCompositionBE> currentList)
        {

            // Per-menu share of a sub-item, from the original quantities: a sub-item of 6 under a
            // header of 3 gives 2, and 5 under 2 gives 2 by integer division. Returns 0 when
            // either quantity is missing or the header's is 0 or less.
            if (originalItemQuantities.TryGetValue(subItem, out int quantity))
            {
                MenuCompositionBE menuHeader = GetMenuHeaderFromItem(currentList, subItem);

                if (originalItemQuantities.TryGetValue(menuHeader, out int quantityOfMenu) && quantityOfMenu > 0)
                    return (int)(quantity / quantityOfMenu);
            }

            return 0;
        }

        private void AddSubItemForPlusButton(MenuCompositionBE subItem)
        {
            // Refused when the level is already full for this menu.
            if (!ValidateMaxItem(subItem))
                return;

            int quantityToAdd = 1;
            int index = list.Adapter.Data.IndexOf(subItem);

            if (index >= 0 && index < list.Adapter.List.Count)
            {
                MenuListItemWT selectedItem = list.Adapter.List[index];
                MenuCompositionBE menuHeader = GetMenuHeaderFromItem(list.Adapter.Data, selectedItem.Item);

                // quantityToAdd counts only for a groupable row under a menu of 1, where the row
                // grows by 1. Under a larger menu, or for rows that are not groupable,
                // AddOrUpdateSubItem uses the header quantity.
                if (menuHeader.MenuQuantity == quantityToAdd)
                    AddOrUpdateSubItem(subItem, selectedItem, quantityToAdd);
                else
                    AddOrUpdateSubItem(subItem, selectedItem, subItem.MenuQuantity);
            }
        }

        private void AddOrUpdateSubItem(MenuCompositionBE subItem, MenuListItemWT listItem, int quantityToAdd)
        {
            MenuCompositionBE parentItem = GetMenuHeaderFromItem(list.Adapter.Data, subItem);

            // A groupable row grows in place by one unit per menu: under a header of 3, a row of 3
            // becomes 6. Other rows get a deep-cloned sibling that is optional, has no complements
            // and holds the header quantity.
            if (subItem.IsGroupable)
            {
                subItem.MenuQuantity += parentItem.MenuQuantity == 1 ? quantityToAdd : parentItem.MenuQuantity;
                list.UpdateItemLabels(listItem);
            }
            else
            {
                MenuCompositionBE itemToAdd = subItem.DeepClone();
                itemToAdd.ComplementsList.Clear();
                itemToAdd.ItemRequired = false;
                itemToAdd.MenuQuantity = parentItem.MenuQuantity;

                list.Add(itemToAdd, true);
            }
        }

        private void RemoveSubItemFromMinusButton(MenuCompositionBE subItem, int removedQuantity)
        {
            // The widget is found in the widget list by the row's data index, which relies on both
            // lists being in the same order.
            int index = list.Adapter.Data.IndexOf(subItem);

            if (index >= 0 && index < list.Adapter.List.Count)
            {
                MenuListItemWT selectedItem = list.Adapter.List[index];
                MenuCompositionBE parentItem = GetMenuHeaderFromItem(list.Adapter.Data, selectedItem.Item);

                int oldQuantity = subItem.MenuQuantity;

                // Under a header above 1, one unit per menu goes (4 under 2 becomes 2). Under a
                // header of 1, the multiplier goes. Otherwise the row drops to 0.
                subItem.MenuQuantity = parentItem.MenuQuantity switch
                {
                    > 1 => (subItem.MenuQuantity - parentItem.MenuQuantity),
                    1 => (subItem.MenuQuantity - removedQuantity),
                    _ => 0
                };

                // The row stays only when something is left and it was not at one unit per menu; a
                // row of 2 under a header of 2 is removed outright.
                if (subItem.MenuQuantity > 0 && oldQuantity != parentItem.MenuQuantity)
                {
                    list.UpdateItemLabels(selectedItem);
                }
                else
                {
                    list.Remove(selectedItem);
                }
            }
        }

        /// <summary>
        /// Deep-clones every row of one order under a new order. Each quantity is scaled to one
        /// menu and then multiplied: a header of 2 with a sub-item of 4, copied once, gives 1 and
        /// 2. Integer division drops remainders, so a sub-item of 3 under a header of 2 copies as
        /// 1. First throws when the order has no header row.
        /// </summary>
        private List<MenuCompositionBE> CopyMenuItems(List<MenuCompositionBE> originalList, int currentItemOrder, int newItemOrder, int quantityToAdd)
        {
            List<MenuCompositionBE> copyItens = new List<MenuCompositionBE>();
            var menuItemsCopy = originalList.Where(x => x.ItemOrder == currentItemOrder).ToList();
            MenuCompositionBE mainMenu = menuItemsCopy.First(menu => menu.IsMenuHeader);

            foreach (var item in menuItemsCopy)
            {
                MenuCompositionBE copyItem = item.DeepClone();
                copyItem.ItemOrder = newItemOrder;
                copyItem.MenuQuantity = (item.MenuQuantity / mainMenu.MenuQuantity) * quantityToAdd;
                copyItens.Add(copyItem);
            }

            return copyItens;
        }
        /// <summary>
        /// True when the body's quantity equals the row's; ProcessEditable then skips that body as
        /// unchanged.
        /// </summary>
        private static bool ShouldRemoveItemBasedOnQuantityChange(DocumentBodyBE body, MenuCompositionBE subItem)=>body.Quantity == subItem.MenuQuantity;
        /// <summary>
        /// Lowers or removes an existing child body to match its row. Production point and related
        /// items with no row are removed in full. Otherwise the kept quantity is the row's
        /// quantity, or with AssignToMenu the row's quantity divided by the menu row's, and the
        /// body loses the difference.
        /// </summary>
        private void RemoveItems(DocumentBodyBE body, MenuCompositionBE subItem, MenuCompositionBE menu)
        {
            int removeQuantity;
            bool isProductionPointOrRelatedPPItem = body != null && (body.ItemType == (int)ItemType.PRODUCTIONPOINT || body.ItemType == (int)ItemType.RELATEDPPITEM);

            if (isProductionPointOrRelatedPPItem && subItem == null)
            {
                _documentController.RemoveChild(body, (int)body.Quantity, true);
                return;
            }

            int currentMenuQuantity = (int)body.Quantity;

            //when the operator lowers the quantity of a menu, the sub items quantity removed is proportional to it
            int quantityRemoved;
            if (IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu)
                quantityRemoved = subItem.MenuQuantity / menu?.MenuQuantity ?? 1;
            else
                quantityRemoved = subItem.MenuQuantity;

            // A body of 3 keeping 1 loses 2 in part; keeping 0, it loses all 3. Nothing is removed
            // when the row has grown.
            removeQuantity = currentMenuQuantity - quantityRemoved;

            if (removeQuantity <= 0)
                return;

            // A full removal also takes the body's complement children, and unless the body is in
            // both tables it is deleted from the temp tables.
            if ((int)body.Quantity == removeQuantity)
            {
                _documentController.RemoveChild(body, removeQuantity, true);
                RemoveAssociatedObservationOnEdit(body);

                if (!_documentController.VerifyDocumentBodyExistsInBothTables(body.Guid))
                    DeleteDocumentBodiesFromTempTables(body);
            }
            else
            {
                _documentController.RemoveChild(body, removeQuantity, false);
            }
        }

        private void RemoveMenuItem(DocumentBodyBE menuHeader, List<MenuCompositionBE> itemMenuHeader)
        {
            // With no rows left, the header is removed in full and its children list cleared.
            // Otherwise only a drop in quantity is removed, so 5 to 3 removes 2; a rise is left to
            // AdjustAddedItemQuantities.
            var subItemMenuHeader = itemMenuHeader.FirstOrDefault();

            if (subItemMenuHeader == null)
            {
                _documentController.RemoveQuantityMenuHeader(menuHeader, (int)menuHeader.Quantity, true);
                menuHeader.ChildrenMenu.Clear();
            }
            else if (menuHeader.Quantity != subItemMenuHeader.MenuQuantity)
            {
                var removeQuantity = (int)menuHeader.Quantity - subItemMenuHeader.MenuQuantity;

                if (removeQuantity <= 0)
                    return;

                _documentController.RemoveQuantityMenuHeader(menuHeader, removeQuantity, false);
            }
        }

        private void AdjustAddedItemQuantities(Dictionary<DocumentBodyBE, MenuCompositionBE> relationsItems)
        {
            // For each body whose row grew, the difference is added: a body of 2 with a row of 5
            // adds 3. A grown menu header under AssignToMenu is instead sent as that many separate
            // one-unit menus.
            foreach (var relationItems in relationsItems)
            {
                if (relationItems.Key.Quantity == relationItems.Value.MenuQuantity)
                    continue;

                var subItemAdded = relationItems.Value.MenuQuantity - (int)relationItems.Key.Quantity;

                if (subItemAdded <= 0)
                    continue;

                if (relationItems.Key.ItemType == (int)ItemType.MENU && IniFile.TerminalConfiguration.TerminalMisc.AssignToMenu)
                    SentSeparatedMenu(subItemAdded);
                else
                    _documentController.AddQuantityInChild(relationItems.Key, subItemAdded);
            }
        }

        /// <summary>
        /// Send the quantity only from the difference quantities between the old and new. Except when the menu has 100% quiantity
        /// </summary>
        /// <param name="differenceQuantity"></param>
        private void SentSeparatedMenu(int differenceQuantity)
        {
            // Works on clones and quantity snapshots of the current rows. Rows of the edited order
            // are split as in ActionPay, and differenceQuantity one-unit menus are sent with fresh
            // orders recorded in _itemOrderToSortLevelMap. Quantities are then cut back to one
            // menu's worth when the cloned header exceeds 2, and the orders are mapped back.
            var itemList = FilterOutObservationsAndComplements(list.Adapter.Data);

            var differenceList = itemList.Select(item => item.DeepClone()).ToList();

            Dictionary<MenuCompositionBE, int> originalQuantities = itemList.ToDictionary(item => item, item => item.MenuQuantity);
            Dictionary<MenuCompositionBE, int> differenceQuantities = differenceList.ToDictionary(item => item, item => item.MenuQuantity);

            bool maunualOffer = GlobalVars.GlobalItemOffer;
            DocumentBodyBO.GetInstance().ProcessMenu(itemList);

            Dictionary<string, MenuCompositionBE> newSeparatedMenuHeaders = new Dictionary<string, MenuCompositionBE>();
            Dictionary<string, List<MenuCompositionBE>> newSeparatedMenuChildren = new Dictionary<string, List<MenuCompositionBE>>();

            // itemList[0] is taken as the edited header. The method returns here, after
            // ProcessMenu has already run, when that header already equals the edited quantity.
            if (itemList[0].MenuQuantity == _editableMenu.Quantity)
                return;

            foreach (var item in itemList)
            {
                if (_editableMenu.SortLevel != item.ItemOrder)
                    continue;
                // send the quantity only from the difference quantities between the old and new (except the 100% quantity scenario instance)
                string currenMenuBEId = string.Format("{0}_{1}", item.ItemOrder, item.MenuId);

                // Registers the header and queues its sub-items; the one-unit shares returned are
                // not sent here.
                ProcessMenuItemForSeparatedStructure(item, itemList, newSeparatedMenuHeaders, newSeparatedMenuChildren, originalQuantities, currenMenuBEId);
            }
            RegisterRemainingQuantities(newSeparatedMenuHeaders, newSeparatedMenuChildren, originalQuantities, itemList, differenceQuantity, maunualOffer);

            // Example: a header of 4 with a sub-item of 8 becomes 1 and 2 on the live rows.
            if (differenceList[0].MenuQuantity > 2)
                AdjustQuantityToEditableMenu(itemList, differenceList, differenceQuantities);

            ResetItemOrders(itemList);
        }

        private void ResetItemOrders(List<MenuCompositionBE> currentList)
        {
            // Orders generated for split menus map back to the edited SortLevel.
            currentList.ForEach(item =>
            {
                if (_itemOrderToSortLevelMap.ContainsKey(item.ItemOrder))
                    item.ItemOrder = _itemOrderToSortLevelMap[item.ItemOrder];
            });
        }

        private void AdjustQuantityToEditableMenu(List<MenuCompositionBE> currentList, List<MenuCompositionBE> originalList,
                                                                            Dictionary<MenuCompositionBE, int> originalQuantities)
        {
            // Both lists are walked index for index. Shares come from the quantity snapshot, so
            // setting the header to 1 first does not change the sub-item values computed after it.
            for (int i = 0; i < originalList.Count; i++)
            {
                MenuCompositionBE item = originalList[i];
                item.MenuQuantity = item.IsMenuHeader ? 1 : CalculateProporcionalyQuantityFromSubItem(originalQuantities, item, originalList);
                currentList[i].MenuQuantity = originalList[i].MenuQuantity;
            }
        }

        private void RegisterRemainingQuantities(Dictionary<string, MenuCompositionBE> newSeparatedMenuHeaders, Dictionary<string, List<MenuCompositionBE>> newSeparatedMenuChildren,
                                                                            Dictionary<MenuCompositionBE, int> originalItemQuantities, List<MenuCompositionBE> currentList,
                                                                            int differenceQuantity, bool manualOffer)
        {
            // For each split header, sends differenceQuantity menus when it is positive, or else
            // as many as the header has left. Each menu gets a fresh order shared by header and
            // sub-items, with the header at 1 and each sub-item at its per-menu share. In edit
            // mode each new order is mapped to the edited SortLevel.
            foreach (var menu in newSeparatedMenuHeaders)
            {
                var menuQuantity = differenceQuantity > 0 ? differenceQuantity : menu.Value.MenuQuantity;
                for (int i = 0; i < menuQuantity; i++)
                {
                    //Here we need need that all items of remain quantity has the same order because of promotions process
                    var order = new SaleZoneAreaObjectProvider().EnsureUniqueSortLevelInTempTables();

                    menu.Value.ItemOrder = order;
                    if (!_itemOrderToSortLevelMap.ContainsKey(order) && _editableMenu != null)
                        _itemOrderToSortLevelMap[order] = _editableMenu.SortLevel;

                    DoItemNFunction(menu.Value, 1, manualOffer);

                    // The header key has a children entry, which
                    // ProcessMenuItemForSeparatedStructure adds together with the header.
                    foreach (MenuCompositionBE subMenu in newSeparatedMenuChildren[menu.Key])
                    {
                        subMenu.ItemOrder = order;
                        int quantity = CalculateProporcionalyQuantityFromSubItem(originalItemQuantities, subMenu, currentList);
                        DoItemNFunction(subMenu, quantity, manualOffer);
                    }
                }
            }
        }
        private int ProcessMenuItemForSeparatedStructure(MenuCompositionBE itemMenu, List<MenuCompositionBE> currentList,
                                                                            Dictionary<string, MenuCompositionBE> newSeparatedMenuHeaders, Dictionary<string, List<MenuCompositionBE>> newSeparatedMenuChildren,
                                                                            Dictionary<MenuCompositionBE, int> originalItemQuantities, string currenMenuBEId)
        {
            int quantitySendItem;

            // A header gives up one unit, which the caller sends, and is registered with an empty
            // child list. A sub-item gives up its per-menu share and is queued under its header,
            // whose key must already be registered or the indexer throws. Example: a header of 3
            // becomes 2 and sends 1, and a sub-item of 6 under it becomes 4 and sends 2.
            if (itemMenu.IsMenuHeader)
            {
                itemMenu.MenuQuantity -= 1;
                newSeparatedMenuHeaders.Add(currenMenuBEId, itemMenu);
                newSeparatedMenuChildren.Add(currenMenuBEId, new List<MenuCompositionBE>());
                quantitySendItem = 1;
            }
            else
            {
                int quantity = CalculateProporcionalyQuantityFromSubItem(originalItemQuantities, itemMenu, currentList);
                itemMenu.MenuQuantity -= quantity;
                newSeparatedMenuChildren[currenMenuBEId].Add(itemMenu);
                quantitySendItem = quantity;
            }

            return quantitySendItem;
        }

        private MenuCompositionBE GetMenuHeaderFromItem(List<MenuCompositionBE> menuItems, MenuCompositionBE subItem)
        {
            // Prefers the row with the same order whose ItemId is the sub-item's MenuId, which for
            // a header is the header itself. Failing that, it takes the last row anywhere with
            // that ItemId, and Last throws when there is none.
            foreach (MenuCompositionBE currentMenu in menuItems)
            {
                if (subItem.ItemOrder == currentMenu.ItemOrder && subItem.MenuId == currentMenu.ItemId)
                    return currentMenu;
            }

            return menuItems.Last(i => i.ItemId == subItem.MenuId);
        }
        private void OnMenuListItemSelected(MenuListItemWT selectedItem, EventArgs args)
        {
            // Same effect as the selection handler attached in CreateWidgets: the row's order
            // becomes current, and the quantity button is enabled only for headers.
            OrderNumber = selectedItem.Item.ItemOrder;

            if (selectedItem.Item.IsMenuHeader)
                buttonQuantity.Sensitive = true;
            else
                buttonQuantity.Sensitive = false;
        }

        #endregion

    }
}
