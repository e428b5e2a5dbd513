/*
 * Builds a sales report that totals sold items by item group and nests the groups as a tree with
 * subtotals. The constructor declares the grid columns and the terminal, item-group and view
 * parameters. GetQuery turns the chosen parameters into WHERE fragments and passes them to GetSql,
 * whose query returns one aggregated row per group, item key, description and rounded price.
 * GetTableValuesFromDataTable turns those rows into item rows under group rows, adding ancestor
 * groups from the global group list. buildDataTableByTreeOrder then writes them depth first while
 * filling group totals and percentages, and getSubGroups supplies descendant ids for the
 * item-group filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.ComponentModel.Composition;
using RalnoRa.Entities;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using DataSet = System.Data.DataSet;

namespace XRest
{
    [ClassTranslation(126)]
    public class TotalItemsByItemGroupSyvoVan : SyvoVanBase
    {

        EDocumentType _documentType;
        /// <summary>
        /// Multi-selection of terminals; Values holds the chosen ids, and GetQuery adds no terminal
        /// clause while every entry of ValueList is chosen.
        /// </summary>
        private ReportParameterList<int> _terminalSelection;
        /// <summary>
        /// Single chosen item group; the value 0 is the entry inserted at the head of the list and
        /// adds no group clause.
        /// </summary>
        private ReportParameterList<int> _itemGroupSelection;
        /// <summary>
        /// Tab with keys 0 and 1, read by GetQuery and GetSql to pick the CashierFlow value and the
        /// table whose Terminal column is filtered.
        /// </summary>
        private ReportParameterList<int> _view;
        /// <summary>
        /// Names of the two columns that GetTableValuesFromDataTable appends after the grid
        /// columns; group rows use their group id as Id, while item rows count down from -1.
        /// </summary>
        private Tuple<string, string> _masterDetail = new Tuple<string, string>("Id", "ParentId");
        /// <summary>
        /// Column settings in display order; GetTableValuesFromDataTable creates its output columns
        /// from this list, so each Field must match a column name that method writes.
        /// </summary>
        private List<XDctrGridViewColumn.Settings> _gridColumns = new List<XDctrGridViewColumn.Settings>();
        /// <summary>
        /// Reads the global terminal and item-group lists as they are at construction, and
        /// registers two parameter groups: the filters and the view tab.
        /// </summary>
        public TotalItemsByItemGroupSyvoVan()
        {
            // The group columns are filled only on group rows and the item columns only on item
            // rows, except quantity, totals and percentage, which buildDataTableByTreeOrder also
            // writes onto group rows.
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemGroupId", typeof(string), true, false) { Caption = Language.Translate(72), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemGroupDescription", typeof(string), true, false) { Caption = Language.Translate(103) });

            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemKeyId", typeof(string), true, false) { Caption = Language.Translate(10312), HorizontalAlignment = XDctrGridViewColumn.HAlignment.right });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemDescription", typeof(string), true, false) { Caption = Language.Translate(70) });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("ItemQuantity", typeof(decimal), true, false) { Caption = Language.Translate(10302), Format = QuantityFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("RetailPrice", typeof(decimal), true, false) { Caption = Language.Translate(10303), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Total", typeof(decimal), true, false) { Caption = Language.Translate(10752), Format = TotalFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("Percentage", typeof(decimal), true, false) { Caption = Language.Translate(13501), Format = TaxSymbolFormat });
            _gridColumns.Add(new XDctrGridViewColumn.Settings("TotalCashier", typeof(decimal), true, false) { Caption = Language.Translate(38825), Format = TotalFormat });

            //Dados Para Filtro

            // Terminal

            List<KeyValuePair<int, string>> ListTerminals = GlobalVars.GlobalListTerminals.Select(x => new KeyValuePair<int, string>(x.Id, x.Description)).ToList();
            // Every terminal id starts in Values, so by default the whole list is chosen and the
            // report is not filtered by terminal.
            _terminalSelection = new ReportParameterList<int>()
            {
                Caption = Language.Translate(32996) + ":",
                Name = "Terminal",
                Values = ListTerminals.Select(x => (object)x.Key).ToList(),
                ValueList = ListTerminals,
                ParamHolder = "@_terminal",
                IsVisible = true,
                AllowMultipleSelection = true,
            };

            //Familia

            var ListItemGroup = GlobalVars.GlobalListItemGroups.Select(x => new KeyValuePair<int, string>(x.Id, x.Description)).ToList();
            // Key 0 goes at the head so the default Value of 0 selects it.
            ListItemGroup.Insert(0, new KeyValuePair<int, string>(0, Language.Translate(4223)));
            _itemGroupSelection = new ReportParameterList<int>()
            {
                Caption = Language.Translate(43243) + ":",
                Name = "Familia",
                Value = 0,
                ValueList = ListItemGroup,
                ParamHolder = "@_itemGroup",
                IsVisible = true,
            };

            ParameterGroups.Add(new ReportParameterGroup() { Parameters = new List<ReportParameter> { _terminalSelection, _itemGroupSelection } });

            // Key 1 switches the CashierFlow filter from 1 to 2 and filters terminals on
            // DocHeaders instead of DocBody.
            _view = new ReportParameterList<int>()
            {
                Name = "View",
                Value = 0,
                Caption = Language.Translate(2101) + ":",
                ValueList = new List<KeyValuePair<int, string>> {
                    new KeyValuePair<int, string>(0, Language.Translate(13032)),
                    new KeyValuePair<int, string>(1, Language.Translate(40046)) },
                ViewType = ReportParameter.ParameterViewType.TabView
            };
            ParameterGroups.Add(new ReportParameterGroup() { Parameters = new List<ReportParameter> { _view } });

        }

        public override string Name
        {
            get
            {
                return Language.Translate(126);
            }
        }

        public override Tuple<string, string> MasterDetail
        {
            get
            {
                return _masterDetail;
            }
        }

        public override List<XDctrGridViewColumn.Settings> GridColumns
        {
            get
            {
                return _gridColumns;
            }
        }


        /// <summary>
        /// Returns empty SQL, after setting the terminal Value to -1, when no terminal is chosen or
        /// the chosen values can't be cast to int. Otherwise it builds the terminal and group
        /// fragments, each starting with AND, and hands them to GetSql.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            String sqlTerminalsBaseConfig = "";
            String sqlItemGroup = "";


            //Verifica se existe filtro de Terminal
            if (_terminalSelection.Values == null || _terminalSelection.Values.Count == 0)
            {
                _terminalSelection.Value = -1;
                return new ReportQuery() { Sql = "" };
            }
            else
            if (_terminalSelection.Values.Count != _terminalSelection.ValueList.Count)
            {
                try
                {
                    List<int> lst = _terminalSelection.Values.Cast<int>().ToList();
                    // One id gives an equality test and several an IN list; e.g. ids 2 and 5 in
                    // view 0 give " AND DocBody.Terminal in (2, 5)".
                    if (_terminalSelection.Values.Count == 1)
                        sqlTerminalsBaseConfig = " AND " + (_view.Value == 1 ? "DocHeaders" : "DocBody") + ".Terminal = " + lst[0];
                    else
                        sqlTerminalsBaseConfig = " AND " + (_view.Value == 1 ? "DocHeaders" : "DocBody") + ".Terminal in (" + string.Join(", ", lst) + ")";
                }
                catch
                {
                    _terminalSelection.Value = -1;
                    return new ReportQuery() { Sql = "" };
                }

            }

            //Verifica se existe filtro de Familia
            if (_itemGroupSelection.Value != 0)
            {
                //Fazendo consutla para trazer familia e sub familia
                List<int> grupos = new List<int> { _itemGroupSelection.Value };
                // Picking a parent also counts items booked to its sub-groups; e.g. group 4 with
                // children 7 and 8 gives "in (4, 7, 8)".
                grupos.AddRange(getSubGroups(_itemGroupSelection.Value));

                sqlItemGroup = " AND DocBody.ItemGroupId in (" + string.Join(", ", grupos) + ") ";
            }

            var sql = GetSql(sqlTerminalsBaseConfig, sqlItemGroup);
            return new ReportQuery() { Sql = sql };
        }

        /// <summary>
        /// Each query row becomes one item row, and the first row of a group also creates that
        /// group's row. If the group has a parent, rows are also made for any ancestors not yet in
        /// the tree, with parents and descriptions taken from the global list. dictTree maps each
        /// group id to its row and child group ids, and dictData maps it to its item rows.
        /// buildDataTableByTreeOrder then adds all of these rows to the table.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            DataTable dtReturn = new DataTable();
            for (int shortCount = 0; shortCount < _gridColumns.Count; shortCount++)
            {
                dtReturn.Columns.Add(_gridColumns[shortCount].Field, _gridColumns[shortCount].DataType);
            }
            dtReturn.Columns.Add(_masterDetail.Item1, typeof(int));
            dtReturn.Columns.Add(_masterDetail.Item2, typeof(int));

            // Counts down, so item rows get -1, -2, -3 in query order.
            int indexRowId = -1;
            // Maps each group id to its parent id and description; ToDictionary throws if the
            // global list holds the same id twice.
            var dictParentGroup = GlobalVars.GlobalListItemGroups.ToDictionary( x => x.Id, y => new KeyValuePair<int, string>(y.IdParent, y.Description));
            var dictTree = new Dictionary<int, Tuple<DataRow, List<int>>>();
            var dictData = new Dictionary<int, List<DataRow>>();

            foreach (DataRow physicalRow in data.Rows)
            {
                var itemGroupId = Convert.ToInt32(physicalRow["ItemGroupId"]);
                // A group id missing from the global list gets parent 0 and so becomes a root.
                var itemGroupParentId = dictParentGroup != null && dictParentGroup.ContainsKey(itemGroupId) ? dictParentGroup[itemGroupId].Key : 0;
                #region DataRow
                var dataRow = dtReturn.NewRow();
                dataRow["Id"] = indexRowId--;
                // Item rows point at their own group, which places them under that group's row.
                dataRow["ParentId"] = itemGroupId;
                dataRow["ItemKeyId"] = physicalRow["ItemKeyId"];
                dataRow["ItemDescription"] = physicalRow["ItemDescription"];
                dataRow["ItemQuantity"] = physicalRow["ItemQuantity"];
                dataRow["RetailPrice"] = physicalRow["RetailPrice"];
                dataRow["Total"] = physicalRow["Total"];
                dataRow["TotalCashier"] = physicalRow["TotalCashier"];
                #endregion
                // Only the first query row of a group builds its group row; later rows are just
                // appended to that group's item list.
                if (dictData.ContainsKey(itemGroupId))
                {
                    dictData[itemGroupId].Add(dataRow);
                }
                else
                {
                    #region Group Row
                    var grpRow = dtReturn.NewRow();
                    grpRow["Id"] = itemGroupId;
                    grpRow["ParentId"] = itemGroupParentId;
                    grpRow["ItemGroupId"] = itemGroupId;
                    grpRow["ItemGroupDescription"] = physicalRow["ItemGroupDescription"];
                    #endregion
                    dictData.Add(itemGroupId, new List<DataRow> { dataRow });
                    // A root not yet in the tree is added directly. Everything else goes through
                    // the ancestor walk below, including a root already placed there as an
                    // ancestor of an earlier group; in that case the new row is dropped and the
                    // existing one kept.
                    if (itemGroupParentId == 0 && !dictTree.ContainsKey(itemGroupId))
                    {
                        dictTree.Add(itemGroupId, new Tuple<DataRow, List<int>>(grpRow, new List<int>()));
                    }
                    else
                    {
                        List<Tuple<int, int, DataRow>> tupleGrp = new List<Tuple<int, int, DataRow>>
                        {
                            new Tuple<int, int, DataRow>(itemGroupId, itemGroupParentId, grpRow)
                        };
                        // Climbs parent links until it reaches parent 0 or an ancestor already in
                        // the tree; e.g. group 12 under 5 under 1, with 1 present, stops at 1 and
                        // leaves the chain as 5, 12.
                        while (itemGroupParentId != 0)
                        {
                            if (dictTree.ContainsKey(itemGroupParentId))
                            {
                                break;
                            }
                            var itemGroupIdd = itemGroupParentId;
                            // itemGroupId serves as the climbing cursor here, so after the loop it
                            // no longer holds the query row's group.
                            itemGroupId = itemGroupIdd;
                            itemGroupParentId = dictParentGroup != null && dictParentGroup.ContainsKey(itemGroupId) ? dictParentGroup[itemGroupId].Key : 0;
                            #region Group Row
                            var grpRow2 = dtReturn.NewRow();
                            grpRow2["Id"] = itemGroupIdd;
                            grpRow2["ParentId"] = itemGroupParentId;
                            grpRow2["ItemGroupId"] = itemGroupIdd;
                            // Ancestor rows take their description from the global list, since no
                            // query row names them; an id absent from that list gets an empty
                            // description.
                            grpRow2["ItemGroupDescription"] = dictParentGroup != null && dictParentGroup.ContainsKey(itemGroupIdd) ? dictParentGroup[itemGroupIdd].Value : "";
                            #endregion
                            // Inserting at the front keeps the chain ordered from the topmost
                            // ancestor down, so in the loop below each parent is in the tree
                            // before its child is linked to it.
                            tupleGrp.Insert(0, new Tuple<int, int, DataRow>(itemGroupIdd, itemGroupParentId, grpRow2));
                        }
                        if (tupleGrp.Count > 0)
                        {
                            foreach (var tuple in tupleGrp)
                            {
                                // A group already in the tree keeps its first row, and the row
                                // built here is dropped.
                                if (!dictTree.ContainsKey(tuple.Item1))
                                {
                                    dictTree.Add(tuple.Item1, new Tuple<DataRow, List<int>>(tuple.Item3, new List<int>()));
                                }
                                // A group that first entered as an ancestor and later shows up
                                // with its own items is linked to its parent a second time. Its id
                                // can therefore appear twice in a child list, and the allLines
                                // check in buildDataTableByTreeOrder writes it only once.
                                if (tuple.Item2 != 0 && dictTree.ContainsKey(tuple.Item2))
                                {
                                    dictTree[tuple.Item2].Item2.Add(tuple.Item1);
                                }
                            }
                        }
                    }
                }
            }
            // Every tree key is passed at the top level, not only roots. allLines is a separate
            // copy of the keys that the recursion shrinks, so a group already written under its
            // parent is skipped when this loop reaches it.
            buildDataTableByTreeOrder(dictTree.Keys, dictTree.Keys.ToList(), dictTree, dictData, dtReturn);
            return dtReturn;
        }

        /// <summary>
        /// Writes each group's row, then its item rows, then its child groups the same way. It
        /// returns the summed quantity, total and cashier total of the subtrees it wrote, which the
        /// caller adds into its own group row. For example, a group with items worth 20 and
        /// children totalling 30 and 50 gets 100.
        /// </summary>
        private Tuple<decimal, decimal, decimal> buildDataTableByTreeOrder(ICollection<int> ids, List<int> allLines, Dictionary<int, Tuple<DataRow, List<int>>> allParents, Dictionary<int, List<DataRow>> allData, DataTable dataTable)
        {
            decimal ItemQuantity = 0;
            decimal TotalValue = 0;
            decimal TotalCashier = 0;
            if (ids.Count > 0)
            {
                var allItensValues = new List<Tuple<DataRow, decimal, decimal>>();
                foreach (var id in ids)
                {
                    // Removing the id first means a group is added to the table only once; adding
                    // the same DataRow to Rows twice would throw.
                    if (allLines.Contains(id))
                    {
                        allLines.Remove(id);
                        #region Tratar Grupo
                        var parentInfo = allParents[id];
                        var dataParents = new List<Tuple<DataRow, decimal, decimal>>();
                        decimal parentItemQuantity = 0;
                        decimal parentTotalValue = 0;
                        decimal parentTotalCashier = 0;
                        // The group row is added before its items and children, so it precedes
                        // them; its totals are set afterwards on the same row object.
                        dataTable.Rows.Add(parentInfo.Item1);
                        #endregion
                        if (allData.ContainsKey(id))
                        {
                            #region Tratar Itens
                            foreach (var itemParent in allData[id])
                            {
                                decimal itemQuantity = Convert.ToDecimal(itemParent["ItemQuantity"]);
                                decimal totalValue = Convert.ToDecimal(itemParent["Total"]);
                                decimal totalCashier = Convert.ToDecimal(itemParent["TotalCashier"]);
                                dataParents.Add(new Tuple<DataRow, decimal, decimal>(itemParent, totalValue, totalCashier));
                                parentItemQuantity += itemQuantity;
                                parentTotalValue += totalValue;
                                parentTotalCashier += totalCashier;
                                dataTable.Rows.Add(itemParent);
                            }
                            #endregion
                        }
                        // Child groups come after this group's items, and their returned sums are
                        // added into this group's totals.
                        Tuple<decimal, decimal, decimal> dataChildTuple = buildDataTableByTreeOrder(parentInfo.Item2, allLines, allParents, allData, dataTable);
                        parentItemQuantity += dataChildTuple.Item1;
                        parentTotalValue += dataChildTuple.Item2;
                        parentTotalCashier += dataChildTuple.Item3;
                        #region Totais Parents
                        ItemQuantity += parentItemQuantity;
                        TotalValue += parentTotalValue;
                        TotalCashier += parentTotalCashier;
                        parentInfo.Item1["ItemQuantity"] = parentItemQuantity;
                        parentInfo.Item1["Total"] = parentTotalValue;
                        parentInfo.Item1["TotalCashier"] = parentTotalCashier;
                        // Group rows are collected so their percentage can be set once the sum of
                        // all groups at this level is known.
                        allItensValues.Add(new Tuple<DataRow, decimal, decimal>(parentInfo.Item1, parentTotalValue, parentTotalCashier));
                        if (dataParents.Count > 0)
                        {
                            foreach (var dtRowTotal in dataParents)
                            {
                                // An item's share is of its own group's total, and that total
                                // already includes every sub-group beneath it. Example: item 30,
                                // group total 120 gives 25. A zero total gives 0
                                // instead of dividing.
                                dtRowTotal.Item1["Percentage"] = parentTotalValue != 0 ? ((dtRowTotal.Item2 * 100) / parentTotalValue) : 0;
                            }
                        }
                        #endregion
                    }
                }
                if (allItensValues.Count > 0)
                {
                    foreach (var tupleTotals in allItensValues)
                    {
                        // A group's share is of the sum of its siblings, not of its parent's
                        // total. For example, children of 30 and 50 under a parent whose own items
                        // add 20 get 37.5 and 62.5, while the parent's total is 100. A zero sum
                        // gives 0.
                        tupleTotals.Item1["Percentage"] = TotalValue != 0 ? ((tupleTotals.Item2 * 100) / TotalValue) : 0;
                    }
                }
            }
            return new Tuple<decimal, decimal, decimal>(ItemQuantity, TotalValue, TotalCashier);
        }
        /// <summary>
        /// The @ date and time placeholders are not filled here. Rows are grouped by group, item
        /// key, description and price rounded to 2 places, so an item sold at 1.50 and at 1.80
        /// yields two rows, while 1.004 and 1.001 share one.
        /// </summary>
        private string GetSql(String sqlTerminals, String sqlItemGroups)
        {

            // Adds a series filter only when a criteria value is configured; the value is placed
            // into the SQL without quotes.
            String sqlSeries = String.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria) ? "" : $" and xconfigdocumentsseries.CertificationNumber = {IniFile.TerminalConfiguration.TerminalMisc.TerminalAplicationSeriesCriteria}";
            // The currency's decimal places set the rounding of the discount share in both total
            // expressions.
            int decimalPlaces = GlobalVars.GlobalCurrency.DecimalPlaces;
            // Line value for document types whose InvoiceType is not 'CAS': TotalAmount plus the
            // rounded Total times PaymentDivisionDiscount over 100, all times CurrencyRate. For
            // example, 18 + round(20 * 5 / 100) = 19 at rate 1. 'CAS' types count 0 here.
            string CaseTotalFinalNormal = $" (DocBody.CurrencyRate * (CASE WHEN DocType.InvoiceType <> 'CAS' THEN DocBody.TotalAmount ELSE 0 END + round(CASE WHEN DocType.InvoiceType <> 'CAS' THEN DocBody.Total ELSE 0 END * DocBody.PaymentDivisionDiscount / 100, {decimalPlaces}))) ";
            // Mirrors the expression above but counts only 'CAS' types, so Total and TotalCashier
            // split the lines by invoice type.
            string CaseTotalFinalCashier = $" (DocBody.CurrencyRate * (CASE WHEN DocType.InvoiceType = 'CAS' THEN DocBody.TotalAmount ELSE 0 END + round(CASE WHEN DocType.InvoiceType = 'CAS' THEN DocBody.Total ELSE 0 END * DocBody.PaymentDivisionDiscount / 100, {decimalPlaces}))) ";

            // CashierFlow 1 adds and 2 subtracts. The WHERE clause keeps only the flow of the
            // current view, 1 for Sales and 2 for Returns. Rows with no group fall into id 9999.
            // The hours are taken in SyvoVanBase's two windows, so a period over midnight is kept.
            return $@"SELECT
	IFNULL(IG.Id,9999) AS ItemGroupId,
	IFNULL(IG.Description,'Desconhecido') AS ItemGroupDescription,
	DocBody.ItemKeyId,
    DocBody.ItemDescription,
	sum( CASE 
        WHEN Doctype.CashierFlow = 1 THEN( DocBody.Quantity + 0.000000)
        WHEN Doctype.CashierFlow = 2 THEN( ( -1 )  *( DocBody.Quantity + 0.000000) )
        ELSE 0.000
    END )  AS ItemQuantity,
	round(DocBody.RetailPrice,2) as RetailPrice,
    sum( CASE 
        WHEN Doctype.CashierFlow = 1 THEN {CaseTotalFinalNormal}
        WHEN Doctype.CashierFlow = 2 THEN -1 * {CaseTotalFinalNormal}
        ELSE 0.000
    END )  AS Total,
sum( CASE 
        WHEN Doctype.CashierFlow = 1 THEN {CaseTotalFinalCashier}
        WHEN Doctype.CashierFlow = 2 THEN -1 * {CaseTotalFinalCashier}
        ELSE 0.000
    END )  AS TotalCashier
FROM DocumentsBodys AS DocBody
LEFT JOIN DocumentsHeaders AS DocHeaders
    ON DocHeaders.DocumentTypeId = DocBody.DocumentTypeId AND DocHeaders.SerieId = DocBody.SerieId AND DocHeaders.Number = DocBody.Number
LEFT JOIN ItemsGroups AS IG
	   ON IG.Id = DocBody.ItemGroupId
LEFT JOIN Items
	   ON Items.KeyId = DocBody.ItemKeyId
LEFT JOIN XConfigDocumentsTypes AS DocType
      ON DocType.Id = DocBody.DocumentTypeId
LEFT JOIN XConfigDocumentsSeries
      ON XConfigDocumentsSeries.Id = DocBody.SerieId
Where DocBody.ItemKeyId <> '9000' AND 
    DATE( DocBody.CloseDate ) >= DATE(@initialDate) AND ( TIME( DocBody.CloseDate ) >= TIME(@initialTime) AND TIME( DocBody.CloseDate ) <= TIME(@initialSecondTime)
        OR TIME( DocBody.CloseDate ) >= TIME(@finalSecondTime) AND TIME( DocBody.CloseDate ) <= TIME(@finalTime) )
    AND
        DATE( DocBody.CloseDate ) <= DATE(@finalDate)
    {sqlTerminals} {sqlItemGroups}
    AND
        DocType.CashierFlow = {(_view.Value == 1 ? "2" : "1")}
    AND DocType.DocumentType = {(int)_documentType} {sqlSeries}
group by IFNULL(IG.Id,9999),
   DocBody.ItemKeyId, DocBody.ItemDescription,
   round(DocBody.RetailPrice,2);";

        }


        /// <summary>
        /// Returns all descendant ids of a group: direct children first, then each child's
        /// descendants appended in turn. For example, 1 with children 2 and 3, where 2 has child 5,
        /// gives [2, 3, 5].
        /// </summary>
        private List<int> getSubGroups(int id)
        {

            var groups = GlobalVars.GlobalListItemGroups.Where(x => x.IdParent == id).Select(y => y.Id).ToList();
            // ForEach runs over a copy made by ToList, so appending to groups inside the loop
            // leaves the enumeration undisturbed and only the direct children are walked.
            groups.ToList().ForEach(x =>
            {
                groups.AddRange(getSubGroups(x));
            });

            return groups;
        }
    }
}
