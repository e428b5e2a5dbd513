/*
 * Shows the kitchen order lines read from "TmpDocumentsTables" in a grid sorted by
 * SaleZoneAreaObjectId. After a yes/no confirmation, it sends every line that shares the selected
 * row's order number and sale zone area object id to XCPrintSystem.ReprintKitchenOrder. The grid
 * holds only string copies of the values, and matching compares those strings with the loaded
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class KitchenOrdersPrintUI : CommonFormUI
    {
        /// <summary>
        /// The loaded lines, kept so the OK handler can find all lines of an order, not just the
        /// one shown in the selected row.
        /// </summary>
        List<DocumentBodyBE> _listBody;

        public KitchenOrdersPrintUI(Window parent) : base(parent, 800, 700, "XRest.KitchenOrdersPrintUI", Language.Translate(44076))
        {
            Initialize(FormType.OkCancelForm, false);
            _listBody = new SalesDocumentProvider().GetAllDocumentBody("TmpDocumentsTables");
            // A null result becomes an empty list, so the grid and the filter below never see
            // null.
            if (_listBody == null)
                _listBody = new List<DocumentBodyBE>();
            else
                _listBody = _listBody.OrderBy(o => o.SaleZoneAreaObjectId).ToList();
            // Build reads _listBody, so it must run after the list is loaded and sorted.
            Build();
        }

        private void Build()
        {
            int defaultFontSize = ViewUtils.scale(9);
            var settings = new XDctrGridView.settings()
            {
                HeaderFontSize = defaultFontSize,
                HeaderHeight = defaultFontSize * 2,
                RowFontSize = defaultFontSize,
                RowHeight = Int32.Parse(Math.Ceiling(defaultFontSize * 1.6).ToString()),
                CanResizeColumns = true
            };

            List<XDctrGridViewColumn.Settings> columnSettings = new List<XDctrGridViewColumn.Settings>
            {
                new XDctrGridViewColumn.Settings("SaleZoneAreaObjectId") { Caption = Language.Translate(4124), MinWidth = 90, HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                new XDctrGridViewColumn.Settings("OrderNumber") { Caption = Language.Translate(30278), MinWidth = 95, HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                new XDctrGridViewColumn.Settings("CreationDateHour") { Caption = Language.Translate(35310) },
                new XDctrGridViewColumn.Settings("QuantityStringN3") { Caption = Language.Translate(36001), MinWidth = 120, HorizontalAlignment = XDctrGridViewColumn.HAlignment.right },
                new XDctrGridViewColumn.Settings("ItemKeyId") { Caption = Language.Translate(36036) },
                new XDctrGridViewColumn.Settings("ItemDescription") { Caption = Language.Translate(70) }
            };

            XDctrGridView grid = new XDctrGridView(GetDataForGrid(), settings, columnSettings);
            Content.PackStart(grid, true, true, 6);

            // With no row selected, or when the user answers No, the handler returns and the form
            // stays open. The form closes only after a reprint is sent.
            FormButtonOK.Clicked += delegate
            {
                DataRow dataRow = grid.SelectedItem;
                if (dataRow == null)
                    return;

                var orderNumber = dataRow["OrderNumber"].ToString();
                var saleZoneAreaObjectId = dataRow["SaleZoneAreaObjectId"].ToString();

                string message = Language.Translate(44078, orderNumber);
                if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, message) == MessageDG.MessageResponse.No)
                    return;

                // Both keys are compared as strings, matching how GetDataForGrid wrote them into
                // the row. For example, order 12 in area 3 reprints every loaded line with those
                // two values.
                var linesToReprint = _listBody.Where(o => o.OrderNumber.ToString() == orderNumber && o.SaleZoneAreaObjectId.ToString() == saleZoneAreaObjectId).ToList();
                XCPrintSystem.ReprintKitchenOrder(linesToReprint);

                Destroy();
            };
        }

        /// <summary>
        /// Copies each loaded line into a row of strings, in the order the columns are declared;
        /// ItemDescription is added as it is.
        /// </summary>
        private DataTable GetDataForGrid()
        {
            DataTable tableData = new DataTable
            {
                Columns =
                {
                    new DataColumn("SaleZoneAreaObjectId", typeof(string)),
                    new DataColumn("OrderNumber", typeof(string)),
                    new DataColumn("CreationTimeHolder", typeof(string)),
                    new DataColumn("QuantityStringN3", typeof(string)),
                    new DataColumn("ItemKeyId", typeof(string)),
                    new DataColumn("ItemDescription", typeof(string))
                }
            };
            _listBody.ForEach(item => tableData.Rows.Add(item.SaleZoneAreaObjectId.ToString(), item.OrderNumber.ToString(), item.CreationDateHour.ToString(), item.QuantityStringN3.ToString(), item.ItemKeyId.ToString(), item.ItemDescription));
            return tableData;
        }
    }
}
