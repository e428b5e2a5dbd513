/*
 * Shows a transaction history for a date range as a grouped, searchable two-column list in a
 * borderless modal dialog. The constructor first opens a DateRequestUI and builds this dialog's
 * widgets only when that dialog raises Executed with the chosen dates. LoadGrid fetches the
 * history for that range, and FillGridList turns the records into display rows, grouping moves
 * that share tables and fall close together in time. The search handler filters the fetched
 * records and regroups the subset through FillGridList, so the block layout always reflects only
 * the records on screen.
 */
using System;
using Gtk;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using System.Linq;
using Gdk;
using RalnoRa.License;

namespace XRest
{
    public partial class TransactionHistoryUI : Dialog
    {
        /// <summary>
        /// Each instance is one grid row, and Col01 and Col02 are the two displayed columns.
        /// </summary>
        private struct GridItem
        {
            public string Col01
            {
                get;
                set;
            }

            public string Col02
            {
                get;
                set;
            }
        }



        #region "UI Components Declarations"

        private Gtk.Window parentWindow;
        /// <summary>
        /// The range chosen in DateRequestUI; both fields keep their default values until Executed
        /// fires.
        /// </summary>
        private DateTime _iniDate;
        private DateTime _finDate;

        private Entry entrySearch;
        private XDctrButtonWT exitButton;
        private VBox vboxGrid;

        #endregion "UI Components Declarations"

        /// <summary>
        /// The full fetched history, kept so that each search filters it anew. LoadGrid and the
        /// blank-text path of OnTextInsert guard it against null.
        /// </summary>
        List<TransactionHistoryBE> ListTransactionHistory;
        private DataGridList<GridItem> dataGrid;

        public TransactionHistoryUI(Gtk.Window parent)
        {
            parentWindow = parent;

            // Default dates
            DateTime inicialDate = DateTime.Now.AddMonths(-1);
            DateTime finalDate = DateTime.Now;

            if (SolroMex.XDProgram == XDProg.RestBack)
            {
                inicialDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
                finalDate = Function.GetSessionDateTime(GlobalVars.GlobalXConfigBE);
            }

            // Call Date request Dialog
            DateRequestUI dateRequestUI = new DateRequestUI(parentWindow, inicialDate, finalDate, false);
            dateRequestUI.ShowAll();

            dateRequestUI.Executed += ((DateTime InicialDate, DateTime FinalDate) =>
            {
                // Save dates
                _iniDate = InicialDate;
                _finDate = FinalDate;

                // Draw stuff
                MyBuild(parentWindow, "");
            });
        }

        private void MyBuild(Gtk.Window parent, string title)
        {
            Decorated = false;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Modal = true;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WidthRequest = ViewUtils.scale(600);
            HeightRequest = ViewUtils.scaleHeight(600);
            var fixedOut = new VBox();
            fixedOut.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            fixedOut.WidthRequest = ViewUtils.scale(600);
            fixedOut.HeightRequest = ViewUtils.scaleHeight(600);
            var fixedFather = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedFather, ViewUtils.scale(600), ViewUtils.scaleHeight(600));

            // Title
            Label labelTitle = new Label(title);
            SkinUtilsUI.Font.SetLabelFont(labelTitle, true, SkinUtilsUI.Font.FontSize.H2);

            // Label & entry for searching
            HBox hboxSearch = new HBox();
            Label labelSearch = new Label(Language.Translate(29));
            labelSearch.Xalign = 0;
            labelSearch.SetPadding(ViewUtils.scale(5), 0);
            labelSearch.HeightRequest = ViewUtils.scaleHeight(40);
            SkinUtilsUI.Font.SetLabelFont(labelSearch, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            entrySearch = new Entry();
            entrySearch.HeightRequest = ViewUtils.scaleHeight(40);
            entrySearch.Changed += OnTextInsert;
            XDctrButtonWT keyboadButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboadButton.HeightRequest = ViewUtils.scaleHeight(45);
            keyboadButton.Clicked += OnKeyboadButtonClicked;
            hboxSearch.PackStart(labelSearch, false, false, 5);
            hboxSearch.PackStart(entrySearch, true, true, 5);
            hboxSearch.PackEnd(keyboadButton, false, false, 5);

            // ListBox config
            var scrollWindow1 = new ScrolledWindow();
            scrollWindow1.BorderWidth = (uint)5;
            vboxGrid = new VBox();
            scrollWindow1.Add(vboxGrid);

            // Config Buttons
            exitButton = new XDctrButtonWT(ButtonType.Exit);
            exitButton.HeightRequest = ViewUtils.scaleHeight(45);
            exitButton.Clicked += OnExitButtonClicked;

            HBox hbButtons = new HBox();
            hbButtons.PackEnd(exitButton, false, false, 5);

            // Display components
            fixedOut.PackStart(labelTitle, false, true, 5);
            fixedOut.PackStart(hboxSearch, false, true, 5);
            fixedOut.PackStart(scrollWindow1, true, true, 20);
            fixedOut.PackStart(hbButtons, false, true, 5);

            fixedFather.Put(fixedOut, 0, 0);

            base.VBox.Add(fixedFather);

            LoadGrid();
            ShowAll();
        }

        #region "Grid Load"

        void LoadGrid()
        {
            // Get Trans Histories
            ListTransactionHistory = new TransactionHistoryProvider().GetAll(_iniDate, _finDate.AddDays(1));

            // Create Grid
            dataGrid = new DataGridList<GridItem>(new List<GridItem>(), new string[]{
               Language.Translate(31906) + ",Col01,left",
               Language.Translate(31906) + ",Col02,left"
            });
            dataGrid.WidthRequest = ViewUtils.scale(450);
            dataGrid.HeightRequest = ViewUtils.scaleHeight(350);
            dataGrid.HeadersVisible = false;
            dataGrid.SetTextMargin(30);
            dataGrid.SetTextFont("Sans " + ViewUtils.scaleHeight(10));
            dataGrid.SetScrollBarPolicy(PolicyType.Never, PolicyType.Always);

            // Fill grid
            if (ListTransactionHistory != null)
            {
                dataGrid.ModifyList(FillGridList(ListTransactionHistory));
            }

            // Show grid
            vboxGrid.Add(dataGrid);
            vboxGrid.ShowAll();
        }

        /// <summary>
        /// Walks the records in the order received. A record starts a new block when its initial or
        /// final table differs from the current block's, or when its time is more than 10 seconds
        /// after the block's first move, or earlier than it. A block holds a spacer, an optional
        /// entity row, the initial table with date, the final table with employee, and the item
        /// line. Later records in the same block add only their item line. For example, same-table
        /// moves at 12:00:00, 12:00:08 and 12:00:15 give one block of two items, then a new block.
        /// </summary>
        private List<GridItem> FillGridList(List<TransactionHistoryBE> listTransHistory)
        {
            // GridItem is a struct, so each Add stores a copy, and reassigning Item's fields
            // afterwards does not change rows already added.
            GridItem Item;
            List<GridItem> _List = new List<GridItem>();
            int previousTableFrom = 0;
            int previousTableTo = 0;
            // MinValue together with previousTableFrom 0 marks that no block has started yet,
            // which suppresses the spacer row before the first block.
            DateTime dtStart = DateTime.MinValue;
            foreach (TransactionHistoryBE item in listTransHistory)
            {
                Item = new GridItem();

                // The full date and time are compared, so moves on different days do not merge.
                // A move earlier than the group's first move starts a new block.
                TimeSpan timePassed = new TimeSpan(dtStart.Ticks);
                TimeSpan timeTransaction = new TimeSpan(item.Date.Ticks);

                if (previousTableFrom != item.InitialTable || timeTransaction - timePassed > new TimeSpan(0, 0, 10) || timeTransaction < timePassed || previousTableTo != item.FinalTable)
                {
                    // Top Space
                    if (previousTableFrom != 0 || dtStart != DateTime.MinValue)
                    {
                        Item.Col01 = "";
                        Item.Col02 = "";
                        _List.Add(Item);
                    }

                    // Row 1
                    if (!string.IsNullOrEmpty(item.EntityKeyId))
                    {
                        Item.Col01 = string.Format(Language.Translate(4235) + ": {0}", item.EntityKeyId + " - " + item.EntityDescription);
                        Item.Col02 = "";
                        _List.Add(Item);
                    }

                    // Row 2
                    Item.Col01 = string.Format(Language.Translate(44292) + ": {0}", item.InitialTable);
                    Item.Col02 = string.Format(Language.Translate(10151) + ": {0}", item.Date.ToString("dd-MM-yyyy HH:mm"));
                    _List.Add(Item);

                    // Row 3
                    Item.Col01 = string.Format(Language.Translate(44293) + ": {0}", item.FinalTable);
                    // Employee and item names come from global lists; a missing match shows an
                    // empty name instead of failing.
                    UserBE userBE = GlobalVars.GlobalListEmployee.Find(e => e.Id == item.Employee);
                    Item.Col02 = string.Format(Language.Translate(10325) + ": {0}", userBE != null ? userBE.Name.ToUpper() : string.Empty);
                    _List.Add(Item);

                    // Row 4
                    Item.Col01 = Language.Translate(20074) + ":"; ;
                    ItemBE itemBE = GlobalVars.GlobalListItemBE.Find(i => i.KeyId.Equals(item.ItemKeyId));
                    // Quantity shows three decimals and the value two, so 2 of an item worth 3.5
                    // renders as "2.000 x Water = 3.50".
                    Item.Col02 = item.Quantity.ToString("0.000") + " x " + (itemBE != null ? itemBE.Description : string.Empty) + " = " + item.TransactionValue.ToString("0.00");
                    _List.Add(Item);

                    // Keep values
                    previousTableFrom = item.InitialTable;
                    previousTableTo = item.FinalTable;
                    // dtStart moves only when a block starts, so the 10-second window is measured
                    // from the block's first move and not from the previous record.
                    dtStart = item.Date;
                }
                else
                {
                    Item.Col01 = "";
                    ItemBE itemBE = GlobalVars.GlobalListItemBE.Find(i => i.KeyId.Equals(item.ItemKeyId));
                    Item.Col02 = item.Quantity.ToString("0.000") + " x " + (itemBE != null ? itemBE.Description : string.Empty) + " = " + item.TransactionValue.ToString("0.00");
                    _List.Add(Item);
                }
            }
            return _List;
        }

        #endregion "Grid Load"

        #region "Button Events"

        protected void OnKeyboadButtonClicked(XDctrButtonWT button)
        {
            // Runs a modal keyboard dialog; on Accept its value replaces the search text, which
            // fires Changed and filters the list.
            KeyboardDG Keyboad = new KeyboardDG("", "0", this, DialogFlags.DestroyWithParent);
            int result = Keyboad.Run();
            if (result == (int)Gtk.ResponseType.Accept)
            {
                entrySearch.Text = Keyboad.Value.ToString();
            }
        }

        protected void OnExitButtonClicked(XDctrButtonWT sender)
        {
            // Closes without calling Respond, so the dialog carries no result.
            this.Destroy();
        }

        /// <summary>
        /// Blank text restores the full grouped list. Otherwise, RestBack keeps records whose
        /// EntityKeyId equals the lowercased text exactly or whose EntityDescription contains it.
        /// Other programs keep records whose FinalTable equals the text parsed as an integer.
        /// </summary>
        protected void OnTextInsert(object sender, EventArgs args)
        {
            // Setup filter
            if (entrySearch.Text.Trim().Equals(""))
            {
                if (ListTransactionHistory != null)
                {
                    dataGrid.ModifyList(FillGridList(ListTransactionHistory));
                }
            }
            else
            {
                List<TransactionHistoryBE> filteredTransHistory = new List<TransactionHistoryBE>();
                try
                {
                    string lookup = entrySearch.Text.ToLower();
                    if (SolroMex.XDProgram == XDProg.RestBack)
                    {
                        filteredTransHistory = ListTransactionHistory.Where(item => (item.EntityKeyId ?? string.Empty).ToLower() == lookup ||
                (item.EntityDescription ?? string.Empty).ToLower().Contains(lookup)).ToList();
                    }
                    else
                    {
                        // Non-numeric text makes Convert.ToInt32 throw while ToList runs, and a
                        // null ListTransactionHistory makes Where throw. Either exception is
                        // caught, filteredTransHistory stays the empty list, and the grid is
                        // cleared.
                        filteredTransHistory = ListTransactionHistory.Where(item => item.FinalTable == Convert.ToInt32(lookup)).ToList();
                    }
                }
                catch (Exception)
                { }

                // Apply filter
                if (filteredTransHistory == null)
                {
                    dataGrid.ModifyList(FillGridList(ListTransactionHistory));
                }
                else
                {
                    dataGrid.ModifyList(FillGridList(filteredTransHistory));
                }
            }
        }

        #endregion "Button Events"
    }
}
