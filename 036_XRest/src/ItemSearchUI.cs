/*
 * Shows a modal GTK dialog where the user picks a row from the Items table in a paginated,
 * filterable grid, and returns that row's KeyId. The constructor builds a SQL condition, sizes and
 * lays out the window through MyBuild, loads rows with GetDataTableItems and packs the grid.
 * SelectItem blocks in Run until the OK, Cancel, double-click or close handler destroys the
 * dialog, then returns whatever those handlers left in _selectedKeyId, which is empty when nothing
 * was chosen.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Gdk;

using Gtk;

using RalnoRa.Data;

using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Boolean = System.Boolean;
using Exception = System.Exception;
using Int32 = System.Int32;
using String = System.String;
using ViewUtils = RalnoRa.Utils.ViewUtils;
using Window = Gtk.Window;

namespace XRest
{
    public class ItemSearchUI : Dialog
    {
        private XDctrGridPaginatedView _gridItemsFilter;
        /// <summary>
        /// Result handed back by SelectItem; an empty string means no selection, and the
        /// constructor, Cancel and any failed read all set it that way.
        /// </summary>
        private String _selectedKeyId;
        private String _itemDescription;
        bool IsMenuCombo;
        /// <summary>
        /// SQL condition text built in the constructor; it must be set before GetDataTableItems
        /// runs, because that method pastes it straight into the query.
        /// </summary>
        private String FilterList = String.Empty;
        private Gtk.Window Parent;
        /// <summary>
        /// The constructor scales these before calling MyBuild, which sizes the window, background
        /// and action area from them.
        /// </summary>
        int winWidth = 0;
        int winHeight = 0;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonOk;
        private Fixed fix;


        /// <summary>
        /// Replaces the dialog's default layout with a Fixed container painted with the skin
        /// background, places the dialog's VBox inside it at offset 10,10, and adds the Cancel and
        /// OK buttons at the bottom; Parent, winWidth and winHeight must already be set.
        /// </summary>
        private void MyBuild()
        {
            Name = "XRest.ItemSearchDG";
            Title = Language.Translate(12318);
            TypeHint = Gdk.WindowTypeHint.Utility;
            WindowPosition = Gtk.WindowPosition.CenterAlways;
            Decorated = false;
            WidthRequest = winWidth;
            HeightRequest = winHeight;
            int parentX = 0, parentY = 0;
            // The parent's screen origin is read here and used only at the end for menu-combo
            // placement.
            Parent.GdkWindow.GetOrigin(out parentX, out parentY);

            // Detaches the default VBox so it can be re-parented into the Fixed container.
            Remove(VBox);

            fix = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, winWidth, winHeight);
            Add(fix);

            VBox vbox = new VBox();
            vbox.Name = "dialog1_VBox";
            vbox.BorderWidth = 2;

            HButtonBox dialog1_ActionArea = ActionArea;
            dialog1_ActionArea.Name = "dialog1_ActionArea";
            dialog1_ActionArea.Spacing = 10;
            // For an 800x600 window the action area becomes 770x550.
            dialog1_ActionArea.WidthRequest = winWidth - 30;
            dialog1_ActionArea.HeightRequest = winHeight - 50;
            (VBox as Container).Add(dialog1_ActionArea);

            buttonCancel = new XDctrButtonWT(ButtonType.btInvalid);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(45);

            HBox hboxBottom = new HBox();
            hboxBottom.Spacing = 10;
            buttonOk = new XDctrButtonWT(ButtonType.btConfirm);
            buttonOk.Name = "buttonOk";
            buttonOk.HeightRequest = ViewUtils.scaleHeight(45);

            // PackEnd fills from the right, so OK ends up rightmost with Cancel to its left.
            hboxBottom.PackEnd(buttonOk, false, false, 5);
            hboxBottom.PackEnd(buttonCancel, false, false, 5);

            VBox.PackEnd(hboxBottom);


            fix.Put(VBox, 10, 10);
            Add(fix);

            if (Child != null)
            {
                Child.ShowAll();
            }

            ShowAll();

            buttonCancel.Clicked += OnButtonCancelClicked;
            buttonOk.Clicked += OnButtonOkClicked;

            // In menu-combo mode, centring is turned off and the dialog is pinned to the parent's
            // top-left corner.
            if (IsMenuCombo)
            {
                WindowPosition = Gtk.WindowPosition.None;
                Move(parentX, parentY);
                Modal = true;
            }
        }


        public ItemSearchUI(Gtk.Window parent, String filterList = "", Boolean isMenuCombo = false, Boolean includeDiscontinued = false)
        {
            Parent = parent;
            TransientFor = parent;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            IsMenuCombo = isMenuCombo;
            // Base size is 722x765 for menu-combo mode and 800x600 otherwise, before scaling.
            winWidth = ViewUtils.scale(isMenuCombo ? 722 : 800);
            winHeight = ViewUtils.scaleHeight(isMenuCombo ? 765 : 600);

            // Turns the reserved keys into a quoted list for NOT IN, e.g. keys A and B give
            // 'A','B'.
            String groupsReserved = "'" + string.Join("','", ItemBE.Reserved.ReservedItems) + "'";
            String filterDb;
            // In the LIKE pattern, the escaped underscore matches a literal underscore, so keys
            // starting with one are dropped; SQLite is given the escape character explicitly,
            // while the other branch relies on the database's default.
            if (IniFile.DbType == DataBaseType.SQLite)
            {
                filterDb = "((KeyId not like '\\_%' escape '\\') and KeyId not in(" + groupsReserved + ")) ";
            }
            else
            {
                filterDb = "((KeyId not like '\\_%') and KeyId not in(" + groupsReserved + "))";
            }
            FilterList = filterDb;

            // The caller's text is ANDed in as raw SQL; a null filterList would throw on Trim.
            if (filterList.Trim() != "")
            {
                FilterList = FilterList + " and " + filterList;
            }

            // MyBuild later sets WidthRequest and HeightRequest to the scaled size, which replaces
            // this request.
            SetSizeRequest(800, 600);

            MyBuild();
            DeleteEvent += delegate { Destroy(); };
            _selectedKeyId = "";

            XDctrGridView.settings settings = new XDctrGridView.settings { ShowGenericFilter = true };

            if (isMenuCombo)
            {
                settings.RowFontFamily = "Arial";
                settings.RowFontSize = ViewUtils.scaleHeight(16);
                settings.RowHeight = ViewUtils.scaleHeight(20);
            }

            List<XDctrGridViewColumn.Settings> gridCol = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("KeyId", typeof(String), true, false) { Caption = Language.Translate(12321), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                new XDctrGridViewColumn.Settings("GroupId", typeof(Int32), true, false) { Caption = Language.Translate(12322) },
                new XDctrGridViewColumn.Settings("Description", typeof(String), true, false) { Caption = Language.Translate(12323) },
                new XDctrGridViewColumn.Settings("RetailPrice1", typeof(decimal), true, false) { Caption = Language.Translate(12324), Format = "0.00", HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                new XDctrGridViewColumn.Settings("BarCode", typeof(String), true, false) { Caption = Language.Translate(12325), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right }
            };

            _gridItemsFilter = new XDctrGridPaginatedView(GetDataTableItems(includeDiscontinued), settings, gridCol, false, false);
            _gridItemsFilter.HeightRequest = winHeight - ViewUtils.scaleHeight(80);
            // A double-click behaves like OK; the new button exists only to fit the handler's
            // signature.
            _gridItemsFilter.RowDoubleClicked += (a, b) => { OnButtonOkClicked(new XDctrButtonWT()); };
            VBox.PackStart(_gridItemsFilter, true, true, 5);
            _gridItemsFilter.SetFocusOnFilterField();
        }


        public String SelectItem()
        {
            Modal = true;
            Run();
            Destroy();
            return _selectedKeyId;
        }


        /// <summary>
        /// ItemDescription stays null unless OK read a selected row, since Cancel never assigns it.
        /// </summary>
        public String SelectItem(out String ItemDescription)
        {
            Modal = true;
            Run();
            ItemDescription = _itemDescription;
            Destroy();
            return _selectedKeyId;
        }


        /// <summary>
        /// With no selected row, both fields keep their earlier values; an exception while reading
        /// the columns resets both to empty.
        /// </summary>
        protected void OnButtonOkClicked(XDctrButtonWT sender)
        {
            try
            {
                if (_gridItemsFilter.SelectedItem != null)
                {
                    _itemDescription = _gridItemsFilter.SelectedItem["Description"] == null ? "" : _gridItemsFilter.SelectedItem["Description"].ToString();
                    _selectedKeyId = _gridItemsFilter.SelectedItem["KeyId"] == null ? "" : _gridItemsFilter.SelectedItem["KeyId"].ToString();
                }
            }
            catch (Exception)
            {
                _itemDescription = "";
                _selectedKeyId = "";
            }
            Destroy();
        }


        protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            _selectedKeyId = "";
            Destroy();
        }


        /// <summary>
        /// Builds one SELECT whose {0} slot takes the discontinued condition, always excludes
        /// ItemType 15, and sorts KeyId numerically. Without discontinued items it reads: Where 1=1
        /// and ifnull(Discontinued,0) = 0 and ItemType &lt;&gt; 15 and &lt;filter&gt; order by
        /// cast(keyid as integer) on SQLite.
        /// </summary>
        private DataTable GetDataTableItems(Boolean includeDiscontinued)
        {
            try
            {
                String order = " order by cast(keyid as signed) ";
                if (IniFile.DbType == DataBaseType.SQLite)
                {
                    order = " order by cast(keyid as integer) ";
                }

                String query = "select KeyId,GroupId,Description,RetailPrice1,Barcode from Items Where 1=1 {0} and ItemType <> 15 " + order;

                // After the constructor, FilterList is never empty, so this form is the one used.
                if (!String.IsNullOrEmpty(FilterList))
                {
                    query = "select KeyId,GroupId,Description,RetailPrice1,Barcode from Items Where 1=1 {0} and ItemType <> 15 and " + FilterList + order;
                }

                if (!includeDiscontinued)
                {
                    query = String.Format(query, " and ifnull(Discontinued,0) = 0 ");
                }
                else
                {
                    query = String.Format(query, "");
                }

                DataTable dataTable = Db.CurrentDatabase.GetDataTable(query);
                return dataTable;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and null is returned to the grid constructor.
                Log.Write(ex);
                return null;
            }
        }
    }
}
