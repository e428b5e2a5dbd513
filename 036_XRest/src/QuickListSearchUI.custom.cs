/*
 * A generic, modal and undecorated picker dialog that shows a list of items in a filterable grid
 * and lets the user choose one row or, in multi-selection mode, several rows. The constructor
 * stores the list, kind and scaled size, then builds the whole widget tree at once, so the grid
 * exists before any public method is called. A caller then calls GetSelectedItem or
 * GetSelectedListItems, which run the dialog until OK, Cancel or a double-click stores results in
 * tmpReturn and tmpListReturn and closes it. The multi-selection flag decides whether double-click
 * accepts and whether select-all and select-none buttons appear.
 */
using System;
using System.Collections.Generic;
using Gtk;
using Gdk;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.IniFile;
using RalnoRa.Business;
using RalnoRa.License;
using RalnoRa.Entities;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Reports;

namespace XRest
{
    /// <summary>
    /// Dialog subclass whose T is the row type handed to the grid; one instance is meant to be run
    /// once, because every way of closing it destroys and disposes the widget.
    /// </summary>
    public class QuickListSearchUI<T> : Dialog
    {
        private XDctrButtonWT btOk;
        private XDctrButtonWT btCancel;
        /// <summary>
        /// Column layout for the grid; left null by the caller to get the default layout of the
        /// list kind in MyBuild.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _columns;
        private XDctrGridView<T> _grid;

        private Gtk.Fixed BgFixed;
        private Gtk.VBox MainVBox;
        private Gtk.HBox ButtonHBox;

        /// <summary>
        /// The caller's list, passed straight to the grid as its data source.
        /// </summary>
        private List<T> _listToSearch;

        private Gtk.Window _ParentWin;
        /// <summary>
        /// Already scaled to screen size in the constructor, so the raw pixel values given by the
        /// caller are never stored.
        /// </summary>
        private int _windowHeight, _windowWidth;

        /// <summary>
        /// Result holders filled only by the OK, double-click or Cancel handlers; until then
        /// tmpReturn is default(T) and tmpListReturn is null.
        /// </summary>
        private T tmpReturn;
        private List<T> tmpListReturn;
        private QuickSearchTypes _listType;

        /// <summary>
        /// Set to true only by the Cancel button, so callers can tell a cancel from an accepted
        /// empty selection.
        /// </summary>
        public bool Canceled = false;

        /// <summary>
        /// Caller-supplied override of the multi-selection mode; null means the mode is derived
        /// from the list kind.
        /// </summary>
        private readonly bool? _hasMultiSelection;
        /// <summary>
        /// An explicit constructor value always wins; otherwise only the four multi-select kinds
        /// turn it on, so for example Users gives single selection and UsersMultiSelect gives
        /// multi-selection with the same columns.
        /// </summary>
        private bool HasMultiSelection
        {
            get
            {
                if (_hasMultiSelection.HasValue)
                    return _hasMultiSelection.Value;

                switch (_listType)
                {
                    case QuickSearchTypes.MultiSelection:
                    case QuickSearchTypes.ItemsMultiSelect:
                    case QuickSearchTypes.UsersMultiSelect:
                    case QuickSearchTypes.ItemGroupsMultiSelect:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// The picker over parentWin for the list, with the columns of its kind (or the given ones) in a window of
        /// the given base size; hasMultiSelection, when given, overrides what the kind says.
        /// </summary>
        public QuickListSearchUI(Gtk.Window parentWin, List<T> listToSearch, QuickSearchTypes listType, int windowWidth = 800, int windowHeight = 600,
            List<XDctrGridViewColumn.Settings> columns = null, bool? hasMultiSelection = null)
        {
            // The build runs last so that every field it reads, including the multi-selection
            // override, is already set.
            _ParentWin = parentWin;
            _listToSearch = listToSearch;
            _listType = listType;
            // Width and height go through separate scaling helpers, so an 800 by 600 request may
            // not keep its aspect ratio after scaling.
            _windowWidth = ViewUtils.scale(windowWidth);
            _windowHeight = ViewUtils.scaleHeight(windowHeight);
            _columns = columns;
            _hasMultiSelection = hasMultiSelection;
            MyBuild();
        }

        private void MyBuild()
        {
            // The default content box of the dialog is taken out so the background Fixed can
            // become the window's only child.
            this.Remove(VBox);

            this.WidthRequest = this._windowWidth;
            this.HeightRequest = this._windowHeight;

            // Without decorations the window has no title bar, so the buttons built below are the
            // intended way to close it.
            this.Decorated = false;
            this.TransientFor = this._ParentWin;
            this.TypeHint = WindowTypeHint.Dialog;
            // Modal and transient for the parent, so input to the parent is blocked while the
            // picker is open and it stays above it.
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;

            //Background
            BgFixed = new Fixed();
            // The background is painted at the full scaled size before any content is placed on
            // it.
            SkinUtilsUI.Background.SetFixedBackgroundColor(BgFixed, _windowWidth, _windowHeight);
            this.Add(BgFixed);

            //MainVBox
            this.MainVBox = new VBox(false, 6);
            // The 15-unit border is scaled by height, keeping the margin proportional on every
            // side.
            this.MainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(15);
            this.MainVBox.WidthRequest = _windowWidth;
            this.MainVBox.HeightRequest = _windowHeight;
            // The box is sized like the window and placed at the origin, so it covers the whole
            // background.
            BgFixed.Put(this.MainVBox, 0, 0);

            //Grid
            var gridSettings = new XDctrGridView.settings
            {
                CanResizeColumns = true,
                ShowGenericFilter = true
            };

            // Default columns are chosen only when the caller gave none; an unsupported kind with
            // no columns throws here, during construction.
            if (_columns == null)
                _columns = GetColumnsFromType(_listType);

            // The grid gets the multi-selection flag directly, so grid behaviour and the button
            // set below always agree.
            _grid = new XDctrGridView<T>(_listToSearch, gridSettings, _columns, TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard, HasMultiSelection);

            // Double-click acceptance is wired only in single mode, because in multi mode a click
            // toggles rows rather than ending the choice.
            if (!HasMultiSelection)
                _grid.RowDoubleClicked += _grid_RowDoubleClicked;

            this.MainVBox.PackStart(_grid);
            // Separator and button row are packed without expansion, so all extra height goes to
            // the grid.
            this.MainVBox.PackStart(new Gtk.HSeparator(), false, false, 0);

            this.ButtonHBox = new HBox(false, 6);
            this.ButtonHBox.HeightRequest = ViewUtils.scaleHeight(45);
            this.MainVBox.PackStart(this.ButtonHBox, false, false, 0);

            // Select-all and select-none only make sense with several selectable rows, so they
            // exist only in multi mode.
            if (HasMultiSelection)
            {
                var btSelectAll = new XDctrButtonWT(ButtonType.SelectAll);
                btSelectAll.Text = Language.Translate(30907);
                btSelectAll.Clicked += BtSelectAll_Clickedlicked;
                this.ButtonHBox.PackStart(btSelectAll, false, false, 0);

                var btSelectNone = new XDctrButtonWT(ButtonType.SelectNone);
                btSelectNone.Text = Language.Translate(30908);
                btSelectNone.Clicked += BtSelectNone_Clickedlicked;
                this.ButtonHBox.PackStart(btSelectNone, false, false, 0);
            }

            // An expanding empty Fixed pushes the following end-packed buttons to the right edge
            // of the row.
            this.ButtonHBox.PackStart(new Fixed(), true, true, 0);

            btOk = new XDctrButtonWT(ButtonType.Accept);
            btOk.Clicked += OnButtonOkClicked;
            // With PackEnd the first widget packed sits rightmost, so OK ends up at the far right
            // and Cancel just to its left.
            this.ButtonHBox.PackEnd(btOk, false, false, 0);

            btCancel = new XDctrButtonWT(ButtonType.Cancel);
            btCancel.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnButtonCancelClicked);
            this.ButtonHBox.PackEnd(btCancel, false, false, 0);

            // Shows every child now; the dialog itself only blocks the caller once Run is called
            // in one of the getters.
            this.ShowAll();
        }

        private void BtSelectNone_Clickedlicked(XDctrButtonWT button)
        {
            // Clears every row's mark through the grid; reachable only from the multi-mode button.
            _grid.MultiSelectionSelectAllItems(false);
        }

        private void BtSelectAll_Clickedlicked(XDctrButtonWT button)
        {
            // Marks every row through the grid; reachable only from the multi-mode button.
            _grid.MultiSelectionSelectAllItems(true);
        }

        /// <summary>
        /// Returns a fresh column list for each call, keyed by member name with a translated
        /// caption; kinds that share a layout fall through to one case, and any kind without a case
        /// reaches the throw below.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> GetColumnsFromType(QuickSearchTypes listTypes)
        {
            switch (listTypes)
            {
                case QuickSearchTypes.Customers:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("KeyId") { Caption = Language.Translate(102) },
                        new XDctrGridViewColumn.Settings("Name") { Caption = Language.Translate(2501) },
                        new XDctrGridViewColumn.Settings("Vat") { Caption = Language.Translate(2513) },
                        new XDctrGridViewColumn.Settings("CustomerCard") { Caption = Language.Translate(12271) }
                    };

                // Single and multi-select users share this layout; the mode difference lives only
                // in HasMultiSelection.
                case QuickSearchTypes.Users:
                case QuickSearchTypes.UsersMultiSelect:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Id") { Caption = Language.Translate(102) },
                        new XDctrGridViewColumn.Settings("Name") { Caption = Language.Translate(2501) }
                    };

                case QuickSearchTypes.Receipt:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("DocumentIdentifier") { Caption = Language.Translate(10412) },
                        new XDctrGridViewColumn.Settings("EntityVat") { Caption = Language.Translate(2513) },
                        new XDctrGridViewColumn.Settings("EntityDescription") { Caption = Language.Translate(10417) },
                        new XDctrGridViewColumn.Settings("CreationDate") { Caption = Language.Translate(13016) },
                    };

                case QuickSearchTypes.DocumentsHeaders:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("DocumentTypeDescriptionHolder") { Caption = Language.Translate(5041) },
                        new XDctrGridViewColumn.Settings("SerieId") { Caption = Language.Translate(10449) },
                        new XDctrGridViewColumn.Settings("Number") { Caption = Language.Translate(102) },
                        new XDctrGridViewColumn.Settings("DocumentIdentifier") { Caption = Language.Translate(5041) },
                        new XDctrGridViewColumn.Settings("EntityVat") { Caption = Language.Translate(2513) },
                        new XDctrGridViewColumn.Settings("EntityDescription") { Caption = Language.Translate(10417) },
                        new XDctrGridViewColumn.Settings("CreationDateDate") { Caption = Language.Translate(13016) },

                    };

                case QuickSearchTypes.Items:
                case QuickSearchTypes.ItemsMultiSelect:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("KeyId") { Caption = Language.Translate(4294) },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(4252) }
                    };

                case QuickSearchTypes.AmEnterprises:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Key") { Caption = Language.Translate(4294) },
                        new XDctrGridViewColumn.Settings("Value") { Caption = Language.Translate(4252) }
                    };

                case QuickSearchTypes.LoadUnloadPlaces:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Id") { Caption = Language.Translate(12330) },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(2504) },
                        new XDctrGridViewColumn.Settings("City") { Caption = Language.Translate(4305) },
                        new XDctrGridViewColumn.Settings("PostalCode") { Caption = Language.Translate(104) },
                        new XDctrGridViewColumn.Settings("Country") { Caption = Language.Translate(4261) }
                    };

                case QuickSearchTypes.ItemGroups:
                case QuickSearchTypes.ItemGroupsMultiSelect:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Id") { Caption = Language.Translate(12330) },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
                    };

                // Quantity and total use their preformatted string members, aligned right so
                // numbers line up.
                case QuickSearchTypes.StockMovements:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("DocumentTypeShortDescriptionHolder") { Caption = Language.Translate(10412) },
                        new XDctrGridViewColumn.Settings("QuantityStringN3") { Caption = Language.Translate(10302), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("TotalStringN3") { Caption = Language.Translate(114), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("CreationDateHolder") { Caption = Language.Translate(13016) },
                    };

                case QuickSearchTypes.StockWarehouse:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("WarehouseId") { Caption = Language.Translate(31984), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("WarehouseDescription") { Caption = Language.Translate(32099) },
                        new XDctrGridViewColumn.Settings("AvailableQuantity") { Caption = Language.Translate(31985), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                    };

                // Dates are shown as year-month-day and amounts with two decimals, for example
                // 12.5 shows as 12.50, right aligned.
                case QuickSearchTypes.Voucher:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Barcode") { Caption = Language.Translate(12325) },
                        new XDctrGridViewColumn.Settings("DocumentIdentifier") { Caption = Language.Translate(10412) },
                        new XDctrGridViewColumn.Settings("UsageDate") { Caption = Language.Translate(37364), Format = "yyyy-MM-dd" },
                        new XDctrGridViewColumn.Settings("ExpirationDate") { Caption = Language.Translate(14340), Format = "yyyy-MM-dd" },
                        new XDctrGridViewColumn.Settings("TotalValue") { Caption = Language.Translate(10153), Format = "N2", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("SpentValue") { Caption = Language.Translate(37366), Format = "N2", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right }
                    };

                // The three identifier columns share one translated caption followed by the digits
                // 1 to 3.
                case QuickSearchTypes.ItemSerialNumber:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("ItemKeyId") { Caption = Language.Translate(39607) },
                        new XDctrGridViewColumn.Settings("Identifier1") { Caption = Language.Translate(32204) + "1" },
                        new XDctrGridViewColumn.Settings("Identifier2") { Caption = Language.Translate(32204) + "2" },
                        new XDctrGridViewColumn.Settings("Identifier3") { Caption = Language.Translate(32204) + "3" }
                    };

                // Dates here are declared as DateTime through DataType rather than through a
                // format string.
                case QuickSearchTypes.ItemBatch:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("KeyId") { Caption = Language.Translate(4294) },
                        new XDctrGridViewColumn.Settings("ItemKeyId") { Caption = Language.Translate(39607) },
                        new XDctrGridViewColumn.Settings("Quantity") { Caption = Language.Translate(10302), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("ProductionDate") { Caption = Language.Translate(39601), DataType = typeof(DateTime) },
                        new XDctrGridViewColumn.Settings("ExpirationDate") { Caption = Language.Translate(39600), DataType = typeof(DateTime) }
                    };

                // Some captions in this layout and in the Cfop layout are literal text, not
                // translated.
                case QuickSearchTypes.NcmBR:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Code") { Caption = "Codigo" },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) },
                        new XDctrGridViewColumn.Settings("NationalTax") { Caption = "Taxa Nacional", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("ImportedTax") { Caption = "Taxa Importação", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("StateTax") { Caption = "Taxa Estadual", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                        new XDctrGridViewColumn.Settings("MunicipalTax") { Caption = "Taxa Municipal", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                    };

                case QuickSearchTypes.ItemCategories:
                    return new List<XDctrGridViewColumn.Settings>()
                    {
                        new XDctrGridViewColumn.Settings("Id") { Caption = Language.Translate(12330) },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
                    };

                case QuickSearchTypes.Cfop:
                    return new List<XDctrGridViewColumn.Settings>(2)
                    {
                        new XDctrGridViewColumn.Settings("Code") { Caption = "Código" },
                        new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
                    };
            }

            // Reached for any kind with no case above, including the plain MultiSelection kind
            // when no columns were given.
            throw new NotImplementedException("This Type ( " + listTypes.ToString() + " ) in Quick List Search is not Implemented");
        }

        /// <summary>
        /// Blocks in Run until OK, double-click or Cancel ends the dialog, then returns the single
        /// stored item; after Cancel this is default(T), for example null for a class type.
        /// </summary>
        public T GetSelectedItem()
        {
            this.Run();
            // Destroy and Dispose follow Run, so the dialog cannot be shown again after this call.
            this.Destroy();
            this.Dispose();

            return tmpReturn;
        }

        /// <summary>
        /// Same run and teardown as GetSelectedItem but returns the stored list; after Cancel it is
        /// an empty list, and if the run ends without any handler setting it the result is null.
        /// </summary>
        public List<T> GetSelectedListItems()
        {
            this.Run();
            this.Destroy();
            this.Dispose();

            return tmpListReturn;
        }

        /// <summary>
        /// Use this only when you have multi select
        /// </summary>
        /// <returns></returns>
        public List<T> GetSelectedList()
        {
            // Does not run the dialog; it only reads what a previous run stored, so called before
            // any run it returns null.
            return tmpListReturn;
        }

        /// <summary>
        /// Clears both results so a selection made before cancelling is never returned, then
        /// destroys the dialog, which also ends a pending Run.
        /// </summary>
        protected void OnButtonCancelClicked(XDctrButtonWT button)
        {
            Canceled = true;
            tmpReturn = default(T);
            // A new empty list is stored, so list callers get an empty list rather than null after
            // a cancel.
            tmpListReturn = new List<T>();
            this.Destroy();
            this.Dispose();
        }

        /// <summary>
        /// Stores the grid's current single and multiple selection, then answers Accept so Run
        /// returns before teardown.
        /// </summary>
        protected void OnButtonOkClicked(XDctrButtonWT button)
        {
            // In multi mode, rows selected but hidden by the grid filter would still be returned,
            // so the user is asked first; answering No returns early and keeps the dialog open
            // with nothing stored.
            if (HasMultiSelection && _grid.HasSelectedHiddenRows())
            {
                if (MessageDispatcher.Show(Language.Translate(45524), Language.Translate(32275), MessageButton.YesNo, MessageImage.Warning) == MessageResult.No)
                    return;
            }

            // Both results are captured in either mode, so in single mode the list getter still
            // returns the grid's selected items.
            tmpReturn = _grid.SelectedItem;
            tmpListReturn = _grid.SelectedItems;
            this.Respond(ResponseType.Accept);
            this.Destroy();
            this.Dispose();

        }

        /// <summary>
        /// Handles double-click as an accept in single mode; the check repeats the subscription
        /// condition, so this handler does nothing if it is ever attached in multi mode.
        /// </summary>
        protected void _grid_RowDoubleClicked(object o, EventArgs args)
        {
            if (!HasMultiSelection)
            {
                tmpReturn = _grid.SelectedItem;
                tmpListReturn = _grid.SelectedItems;
                this.Respond(ResponseType.Accept);
                this.Destroy();
                this.Dispose();
            }
        }

        /// <summary>
        /// Lets a caller preselect every row before running the dialog, because the grid is fully
        /// built in the constructor; in single mode it does nothing.
        /// </summary>
        public void SelectAllItems()
        {
            if (HasMultiSelection)
                _grid.MultiSelectionSelectAllItems(true);
        }
    }
}
