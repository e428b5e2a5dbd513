/*
 * Lets the user tick which item-contract detail lines to keep, shown as children under one checked
 * root row in a tree-style list view. The constructor stores the caller's list, builds the form
 * and wires the buttons, and GetDataTable turns each detail into a row linked to the root through
 * rowId and parentId. On OK, details whose rows are left unticked are removed from the caller's
 * own list, so the caller sees the filtered list afterwards; Cancel leaves the list unchanged.
 */
using System;
using System.Data;
using System.Collections.Generic;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Business;

namespace XRest
{
    public class ItemContractSelectionDetailsUI : CommonFormUI
    {
        private Window _mainWindow;          
        /// <summary>
        /// The caller's list, edited in place by the OK handler.
        /// </summary>
        private List<ItemContractSalesDocumentDetailHolder> _details;
        DataTable dataTable;
        XDctrListView listView;

        public ItemContractSelectionDetailsUI(Window parent, DialogFlags flags, List<ItemContractSalesDocumentDetailHolder> details)
            : base(parent, 600, 400, "ItemContractSelectionDetailsUI", Language.Translate(43776))
        {
            _mainWindow = parent;                  
            _details = details;

            Initialize(CommonFormUI.FormType.OkCancelForm, true);
            FormButtonOK.Clicked += OnOkclickedHandler;
            FormButtonExit.Clicked += FormButtonExit_Clicked1;
            MyBuild();
        }

        private void MyBuild()
        {
            VBox vbox = new VBox(false, 10);
            Content.PackStart(vbox, true, true, 0);

            VBox vboxp = new VBox();
            XDctrListView lv = GetDataTable();
            vboxp.PackStart(lv, true, true, 0);
            vbox.PackStart(vboxp, true, true, 0);

            ShowAll();
        }

        private XDctrListView GetDataTable()
        {
            dataTable = new DataTable();
            dataTable.Columns.Add(Language.Translate(43777), typeof(Boolean));
            dataTable.Columns.Add(Language.Translate(43778), typeof(String));
            dataTable.Columns.Add(Language.Translate(43779), typeof(String));
            dataTable.Columns.Add(Language.Translate(14043), typeof(String));
            dataTable.Columns.Add(Language.Translate(70), typeof(String));
            dataTable.Columns.Add(Language.Translate(10302), typeof(decimal));
            dataTable.Columns.Add(Language.Translate(14467), typeof(decimal));
            // Columns 7 and 8 are the indices passed to the list view below, linking each row to
            // its parent.
            dataTable.Columns.Add("rowId", typeof(int));
            dataTable.Columns.Add("parentId", typeof(int));

            int iRowId = 1;
            bool isCheckedRow0 = true;

            // The root row takes rowId 1 and parentId -1; each detail gets rowId 2, 3, … and
            // parentId 1, so every detail hangs under this row.
            dataTable.Rows.Add(new object[] { true, Language.Translate(14412), "", "", "", null, null, iRowId, -1 });
            foreach (ItemContractSalesDocumentDetailHolder row in _details)
            {
                dataTable.Rows.Add(new object[] { row.IsChecked, row.DocumentIdentifier, row.ContractDescription, row.ItemKeyId, row.ItemDescription, row.DetailQuantiy, row.DetailTotalAmount, ++iRowId, 1 });
            }

            dataTable.Rows[0][0] = isCheckedRow0;
            listView = new XDctrListView(dataTable, 7, 8);
            listView.AppliedToggleValueToChilds = true;
            listView.AppliedToggleValueToParents = true;

            listView.ExpandAll();
            return listView;
        }

        #region Handlers
        public void OnOkclickedHandler (XDctrButtonWT sender)
        {
            Respond(ResponseType.Ok);

            // Rows are read back in the order they were added, so table row r matches the detail
            // at r - 1.
            dataTable = listView.GetDataTable();

            int itemsRemoved = 0;
            for (int row = 1; row < dataTable.Rows.Count; row++)
            {
                if (!(Boolean)dataTable.Rows[row][0])
                {
                    // Each removal shifts later details down by one. With three details where rows
                    // 1 and 3 are unticked, row 1 removes index 0, then row 3 removes 3 - 1 - 1 =
                    // 1, leaving only the second detail.
                    _details.RemoveAt(row - 1 - itemsRemoved++);
                }                
            }

            Destroy();
        }

        private void FormButtonExit_Clicked1(XDctrButtonWT button)
        {
            Respond(ResponseType.Cancel);
            Destroy();
        }

        #endregion
    }
}
