/*
 * Shows a modal, borderless item picker over a parent window: it loads the sellable items for the
 * active price line, keeps those whose group is allowed on this terminal, and lists them in a
 * filterable, sortable grid. The constructor calls MyBuild, which calls GetAllItems and builds the
 * grid and buttons. After that, key releases and the two buttons drive paging, typing into the
 * filter entry and selection. A selected key is passed to ItemsSelectionWT.GetInstance().ITEM_N.
 * With OnlyOneItem set, the picker closes after the first pick; otherwise it stays open for more.
 */
using System;
using Gdk;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.License;
using RalnoRa.Entities;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;

namespace XRest
{
    public class KeyboardProductDG : Gtk.Window
    {
        Gtk.VBox _mainVBox;
        Gtk.HBox buttonBox;
        XDctrButtonWT ExitButton;
        XDctrButtonWT SelectButton;
        /// <summary>
        /// Base design sizes; they go through ViewUtils.scale and scaleHeight before use for the
        /// window, the background and the main box.
        /// </summary>
        int _winWidth = 770;
        int _winHeght = 768;
        /// <summary>
        /// Zero-based page index kept in step with gridItemsFilter.GoToPage by the page keys.
        /// </summary>
        int _currentPage;
        bool _onlyOneItem;

        Gtk.Window _parent;

        XDctrListFilter<TmpItemStruct> gridItemsFilter;

        /// <summary>
        /// Used as ROUND precision in GetAllItems, so price and stock arrive as already-rounded
        /// text.
        /// </summary>
        readonly int _stockDecimalPlaces = GlobalVars.GlobalXConfigBE.OtherConfigurations.StockQuantityDecimalsPlaces;
        readonly int _saleDecimalPlaces = GlobalVars.GlobalXConfigBE.OtherConfigurations.SalesQuantityDecimalsPlaces;

        public bool OnlyOneItem
        {
            get { return _onlyOneItem; }
            set { _onlyOneItem = value; }
        }

        /// <summary>
        /// Row model for the grid; every field is a string because values are only shown, and the
        /// column specs in MyBuild refer to these property names.
        /// </summary>
        struct TmpItemStruct
        {
            public string KeyId { get; set; }
            public string GroupId { get; set; }
            public string Description { get; set; }
            public string RetailPrice { get; set; }
            public string BarCode { get; set; }
            public string CurrentStock { get; set; }
        }

        public KeyboardProductDG(Gtk.Window ParentWin)
            : base(Gtk.WindowType.Toplevel)
        {
            _parent = ParentWin;
            _currentPage = 0;
            MyBuild();

            // Preselects the first row when items exist, so Enter or Accept works without a click.
            if (gridItemsFilter.DataGridList.DocumentList.Count > 0)
            {
                gridItemsFilter.DataGridList.SelectedRow = 0;
            }

            this.KeyReleaseEvent += HandleKeyReleaseEvent;
        }

        private void MyBuild()
        {
            this.TransientFor = _parent;
            this.WidthRequest = ViewUtils.scale(_winWidth);
            this.HeightRequest = ViewUtils.scaleHeight(_winHeght);
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.SetSizeRequest(ViewUtils.scale(_winWidth), ViewUtils.scaleHeight(_winHeght));
            int x, y;
            // The parent's screen origin is read before building; Move at the end places this
            // window at the parent's top-left corner.
            _parent.GdkWindow.GetOrigin(out x, out y);

            Fixed myFixed = new Fixed();
            Add(myFixed);
            SkinUtilsUI.Background.SetFixedBackgroundColor(myFixed, ViewUtils.scale(_winWidth), ViewUtils.scaleHeight(_winHeght));

            // Fill VBOX
            _mainVBox = new VBox(false, 6);
            _mainVBox.HeightRequest = ViewUtils.scaleHeight(_winHeght);
            _mainVBox.WidthRequest = ViewUtils.scale(_winWidth);
            _mainVBox.BorderWidth = 15;
            myFixed.Put(_mainVBox, 0, 0);

            // Each spec is comma-separated: translated caption, TmpItemStruct property name,
            // alignment.
            string[] arrColumn = {
                Language.Translate(10312) + ",KeyId,right",
                Language.Translate(70) + ",Description,left",
                Language.Translate(71) + ",RetailPrice,right",
                Language.Translate(12325) + ",BarCode,right",
                Language.Translate(4177) + ",CurrentStock,right",
            };

            List<TmpItemStruct> filterData = GetAllItems();

            // Items are joined to groups on GroupId, so an item whose group is not in the global
            // list is dropped. A group passes when it has no ExtraConfigData, no TerminalIdList,
            // or a list containing this terminal's id. With no groups loaded, the filter is
            // skipped and every item is kept.
            if (filterData != null && GlobalVars.GlobalListItemGroups != null && GlobalVars.GlobalListItemGroups.Count > 0)
            {
                filterData = (from g in filterData
                              join itemGroup in GlobalVars.GlobalListItemGroups
                                on g.GroupId equals itemGroup.Id.ToString()
                              where itemGroup.ExtraConfigData == null ||
                                    itemGroup.ExtraConfigData.TerminalIdList == null ||
                                    itemGroup.ExtraConfigData != null &&
                                    itemGroup.ExtraConfigData.TerminalIdList != null &&
                                    itemGroup.ExtraConfigData.TerminalIdList.Contains(IniFile.Terminal.ToString())
                              select g).ToList();
            }

            gridItemsFilter = new XDctrListFilter<TmpItemStruct>(this, filterData, arrColumn);
            gridItemsFilter.DataGridList.SetSortableAndReordenable(true, true);
            gridItemsFilter.DataGridList.SetTextFont("Arial " + ViewUtils.scaleHeight(16).ToString());
            gridItemsFilter.DataGridList.TreeView.ModifyText(StateType.Selected, new Gdk.Color(255, 255, 255));
            gridItemsFilter.DataGridList.TreeView.ModifyText(StateType.Active, new Gdk.Color(255, 255, 255));
            gridItemsFilter.DataGridList.TreeView.ModifyBase(StateType.Selected, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
            gridItemsFilter.DataGridList.TreeView.ModifyBase(StateType.Active, SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut);
            _mainVBox.PackStart(gridItemsFilter, true, true, 0);

            buttonBox = new Gtk.HBox();
            _mainVBox.PackStart(buttonBox, false, false, 0);

            //Busines Buttons

            buttonBox.PackStart(new Gtk.Fixed(), true, true, 3);

            ExitButton = new XDctrButtonWT(ButtonType.Cancel);
            ExitButton.HeightRequest = ViewUtils.scaleHeight(45);
            ExitButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(ExitButtonClicked);
            buttonBox.PackStart(ExitButton, false, true, 3);

            SelectButton = new XDctrButtonWT(ButtonType.Accept);
            SelectButton.HeightRequest = ViewUtils.scaleHeight(45);
            SelectButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(SelectButtonClicked);
            buttonBox.PackStart(SelectButton, false, true, 3);

            ShowAll();
            // Decoration, position and modality are set after ShowAll, once the window exists.
            this.Decorated = false;
            this.Move(x, y);
            this.Modal = true;
        }

        private List<TmpItemStruct> GetAllItems()
        {
            try
            {
                string priceLineId = "1";
                int lineId = ItemsSelectionWT.GetInstance().documentController.GetActivePriceLineId(GlobalVars.GlobalCustomer, GlobalVars.GlobalBoardNumber, null, IniFile.TerminalConfiguration.Bar, null);
                if (lineId > 0 && lineId < 6)
                {
                    priceLineId = lineId.ToString();
                }

                string lineField = "RetailPrice" + priceLineId;

                // The price column name and decimal counts are put straight into the SQL.
                // Discontinued items and ItemType 15 are left out, and keys matching the
                // terminal-based pattern filled in by the Replace below are excluded.
                string query = $@"
								SELECT 
								    KeyId,
								    GroupId,
								    Description,
								    ROUND({lineField}, {_saleDecimalPlaces}) AS RetailPrice,
								    Barcode,
								    ROUND(CurrentStock, {_stockDecimalPlaces}) AS CurrentStock
								FROM Items
								WHERE 
								    discontinued = 0 
								    AND ItemType <> 15 
								    AND keyid NOT LIKE '\\_<<TERMINAL>>\\_%'
								ORDER BY id;";

                query = query.Replace("<<TERMINAL>>", IniFile.Terminal.ToString());

                // DataTable column lookup ignores case by default, so the selected Barcode column
                // is still found as BarCode in GetFromDataRow.
                DataTable dt = Db.CurrentDatabase.GetDataTable(query);

                List<TmpItemStruct> list = new List<TmpItemStruct>();
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(GetFromDataRow(dr));
                }

                return list;
            }
            catch (Exception e)
            {
                // On any failure the error is logged and an empty list is returned, so the window
                // still opens with an empty grid.
                Log.Write(e);
                return new List<TmpItemStruct>();
            }
        }

        /// <summary>
        /// Accepts char codes 65 to 122, the letters plus the six symbols between Z and a, and
        /// digits 48 to 57. For example, 97 gives "a" and 32 (space) gives "".
        /// </summary>
        private string GetChar(uint CharValue)
        {
            if ((CharValue >= 65 && CharValue <= 122) || (CharValue >= 48 && CharValue <= 57))
                return Convert.ToChar(CharValue).ToString();
            return "";
        }

        protected void ExitButtonClicked(object sender)
        {
            // Both the button and the Escape key close the picker here. Each call destroys and
            // then disposes the window.
            Destroy();
            Dispose();
        }

        /// <summary>
        /// Time of the last key release, starting at DateTime.MinValue, so the first Enter always
        /// passes the half-second check.
        /// </summary>
        DateTime ReleseTime;

        protected void HandleKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            EventKey key = args.Event;
            if ((uint)key.Key == 65307) // escape
            {
                ExitButtonClicked(null);
            }
            else
            {
                if ((uint)key.Key == 65293 || (uint) key.Key == 65421) // select OK
                {
                    // An Enter arriving within 0.5 s of the previous key release is ignored, so a
                    // quick repeat cannot add the item twice.
                    if ((DateTime.Now.Subtract(ReleseTime).TotalSeconds > 0.5))
                    {
                        SelectButtonClicked(null);
                    }
                }
                else if ((uint)key.Key == 65481 && gridItemsFilter.PageButtonQty - 1 > _currentPage) // next page
                {
                    _currentPage++;
                    gridItemsFilter.GoToPage(_currentPage);
                }
                else if ((uint)key.Key == 65480 && _currentPage > 0) // Prev page
                {
                    _currentPage--;
                    gridItemsFilter.GoToPage(_currentPage);
                }
                else if ((uint) key.Key == 65288 && !gridItemsFilter.Entry.IsFocus && gridItemsFilter.Entry.Text.Length > 0) // Backspace
                {
                    gridItemsFilter.Entry.Text = gridItemsFilter.Entry.Text.Substring(0, gridItemsFilter.Entry.Text.Length - 1);
                }
                else if (!gridItemsFilter.Entry.IsFocus)
                {
                    // Typed characters go into the filter entry even when it has no focus. Focus
                    // and caret then move to the end, so later keys reach the entry directly.
                    gridItemsFilter.Entry.Text += GetChar(key.KeyValue);

                    if (GetChar(key.KeyValue) != "")
                    {
                        gridItemsFilter.Entry.GrabFocus();
                        gridItemsFilter.Entry.Position = gridItemsFilter.Entry.Text.Length;
                    }

                }
            }
            // Updated after every key, including Enter itself, to feed the debounce above.
            ReleseTime = DateTime.Now;
        }
        protected void SelectButtonClicked(object sender)
        {
            try
            {
                if (gridItemsFilter.DataGridList.DocumentList.Count > 0)
                {
                    string itemKey;
                    // When the selected row has a null KeyId, the first listed row is used
                    // instead.
                    if (gridItemsFilter.DataGridList.GetSelectedDocument().KeyId != null)
                    {
                        itemKey = gridItemsFilter.DataGridList.GetSelectedDocument().KeyId;
                    }
                    else
                    {
                        itemKey = gridItemsFilter.DataGridList.DocumentList[0].KeyId;
                    }

                    // Reserved item keys are refused with a message, where |BR| in the translated
                    // text becomes a line break.
                    if (ItemBE.Reserved.ReservedItems.Contains(itemKey))
                    {
                        MessageDG.ShowExclamation(this, Constant.ApplicationName,
                            Language.Translate(14214).Replace("|BR|", "\n"));
                        return;
                    }

                    // In single-pick mode the parent becomes the owner window for ITEM_N because
                    // this picker is about to close.
                    if (_onlyOneItem)
                    {
                        ItemsSelectionWT.GetInstance().ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, itemKey, _parent);
                    }
                    else
                    {
                        ItemsSelectionWT.GetInstance().ITEM_N(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber, itemKey, this);
                    }
                }

                // Single-pick mode closes the window even when the list is empty.
                if (_onlyOneItem)
                {
                    ExitButtonClicked(null);
                }

            }
            catch (Exception ex)
            {
                // Errors are written to the console and the log, and the window stays open.
                Console.WriteLine(ex); Log.Write(ex);
            }
        }

        private TmpItemStruct GetFromDataRow(DataRow dr)
        {
            // A null row gives a default struct whose fields are all null, not empty strings.
            if (dr == null) return new TmpItemStruct();
            return new TmpItemStruct
            {
                KeyId = dr.GetValueOrFallback("KeyId", string.Empty),
                Description = dr.GetValueOrFallback("Description", string.Empty),
                RetailPrice = dr.GetValueOrFallback("RetailPrice", string.Empty),
                GroupId = dr.GetValueOrFallback("GroupId", string.Empty),
                BarCode = dr.GetValueOrFallback("BarCode", string.Empty),
                CurrentStock = dr.GetValueOrFallback("CurrentStock", string.Empty)
            };
        }
    }
}
