/*
 * Builds a per-customer detail report as a three-level tree of day, document and item rows.
 * GetQuery picks the SQLite or the MySQL form of one SQL text, which joins the customer's account
 * movements to their document lines and receipt lines, filtered by the chosen customer, dates and
 * time windows. GetTableValuesFromDataTable then groups the returned lines by calendar day and by
 * document, and gives each row an Id and ParentId for the master/detail grid. Document and day
 * rows hold sums of their child rows. The constructor's column list is shared by the grid and by
 * the table that method builds, so the two always have the same fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using RalnoRa.Entities;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    [ClassTranslation(308)]
    public class CustomerDetailedBalanceSyvoVan : SyvoVanBase
    {
        /// <summary>
        /// Customer lookup whose ParamValue is the customer key; Description and ExtraReportVars
        /// both read it through the ReportParameter cast.
        /// </summary>
        private ReportParameterLookup<string, Entity> _entityParameter;
        /// <summary>
        /// Names of the key column and parent-key column of the tree table;
        /// GetTableValuesFromDataTable adds both as int columns after the grid columns.
        /// </summary>
        private readonly Tuple<string, string> _masterDetail = new Tuple<string, string>("Id", "ParentId");

        /// <summary>
        /// Field names here must match the column names that GetTableValuesFromDataTable writes,
        /// since it builds its table from this list.
        /// </summary>
        private readonly List<Settings> _gridColumns = new List<Settings>();

        public CustomerDetailedBalanceSyvoVan()
        {
            _gridColumns.Add(new Settings("RegisterDate", typeof(DateTime))
            {
                Caption = Language.Translate(10151), Format = DateFormat
            });
            _gridColumns.Add(new Settings("Document", typeof(string))
            {
                Caption = Language.Translate(10412)
            });
            // ServiceTax is only set on document and day rows, from item lines that are left out
            // of the item rows.
            _gridColumns.Add(new Settings("ServiceTax", typeof(decimal))
            {
                Caption = Language.Translate(12256), Format = TotalFormat
            });
            _gridColumns.Add(new Settings("ItemKeyId", typeof(string))
            {
                Caption = Language.Translate(14043)
            });
            _gridColumns.Add(new Settings("ItemDescription", typeof(string))
            {
                Caption = Language.Translate(70)
            });
            _gridColumns.Add(new Settings("Quantity", typeof(decimal))
            {
                Caption = Language.Translate(10302), Format = QuantityFormat
            });
            _gridColumns.Add(new Settings("RetailPrice", typeof(decimal))
            {
                Caption = Language.Translate(10303), Format = TotalFormat
            });
            _gridColumns.Add(new Settings("DiscountValue", typeof(decimal))
            {
                Caption = Language.Translate(4287), Format = TotalFormat
            });
            _gridColumns.Add(new Settings("Total", typeof(decimal))
            {
                Caption = Language.Translate(10202), Format = TotalFormat
            });

            // Both casts below are needed to reach Value and ParamHolder on the base types of the
            // lookup; "@customer" is the placeholder used several times in both SQL texts.
            _entityParameter = new ReportParameterLookup<string, Entity>
            {
                Name = "Customer",
                Caption = Language.Translate(30785)
            };
            ((ReportParameter<string>)_entityParameter).Value = "0"; // cliente nao preenchido
            ((ReportParameter)_entityParameter).ParamHolder = "@customer";

            // One parameter group holding only the customer lookup.
            ParameterGroups.Add(new ReportParameterGroup
            {
                Parameters = new List<ReportParameter> { _entityParameter }
            });
        }

        public override string Name => Language.Translate(308);

        /// <summary>
        /// Gives the title with the customer's name only when a customer other than "0" is chosen
        /// and its key is in the global entity dictionary; otherwise returns null.
        /// </summary>
        public override string Description => _entityParameter != null &&
                                                                ((ReportParameter)_entityParameter).ParamValue != "0" &&
                                                                GlobalVars.GlobalDictionaryEntities.ContainsKey(((ReportParameter)_entityParameter).ParamValue)
                                                                ? Name + " (" + GlobalVars.GlobalDictionaryEntities[((ReportParameter)_entityParameter).ParamValue].Name + ")"
                                                                : null;

        public override Tuple<string, string> MasterDetail => _masterDetail;

        public override List<Settings> GridColumns => _gridColumns;

        /// <summary>
        /// A new dictionary on each read; both values fall back to an empty string when the chosen
        /// key is not in the global entity dictionary, which covers the "0" default.
        /// </summary>
        public override Dictionary<string, string> ExtraReportVars =>
                                new Dictionary<string, string>
                                {
                                { "CUSTOMERKEYID", GlobalVars.GlobalDictionaryEntities.ContainsKey(((ReportParameter)_entityParameter).ParamValue) ? ((ReportParameter)_entityParameter).ParamValue : "" },
                                { "CUSTOMERNAME", GlobalVars.GlobalDictionaryEntities.ContainsKey(((ReportParameter)_entityParameter).ParamValue) ? GlobalVars.GlobalDictionaryEntities[((ReportParameter)_entityParameter).ParamValue].Name : "" }
                                };

        /// <summary>
        /// Only SQLite gets its own SQL text; every other database type gets the MySQL text.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            switch (IniFile.DbType)
            {
                case DbTypes.SQLITE:
                    return new ReportQuery { Sql = GetSqlLite() };

                default:
                    return new ReportQuery { Sql = GetMySql() };
            }
        }

        /// <summary>
        /// Runs two passes: the first creates day, document and item rows and files them in nested
        /// dictionaries without adding them to the table, and the second adds them in tree order
        /// and fills the sums.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            var table = new DataTable();

            // Grid columns first, then the two tree key columns, so every row can carry both shown
            // values and its place in the tree.
            for (var i = 0; i < _gridColumns.Count; i++)
                table.Columns.Add(_gridColumns[i].Field, _gridColumns[i].DataType);

            table.Columns.Add(_masterDetail.Item1, typeof(int));
            table.Columns.Add(_masterDetail.Item2, typeof(int));

            // One counter numbers day, document and item rows alike, so every Id in the table is
            // unique. For example, the first line of a new day and new document gives day Id 1
            // (ParentId 0), document Id 2 (ParentId 1) and item Id 3 (ParentId 2); a second line
            // of that document gives item Id 4 (ParentId 2).
            var pkInt = 1;
            // Key is the day text; value is the day row plus a dictionary keyed by document text
            // whose value is the document row and the set of its item rows.
            var dicAggregation = new Dictionary<string, Tuple<DataRow, Dictionary<string, Tuple<DataRow, HashSet<DataRow>>>>>();

            foreach (DataRow rowData in data.Rows)
            {
                var date = Convert.ToDateTime(rowData["RegisterDate"]);
                // The key holds only the calendar day, so lines at different times on the same day
                // share one day row, whose RegisterDate is the full date and time of the first
                // line seen for that day.
                var regDate = date.ToString("yyyy-MM-dd");

                // ParentId 0 marks a day row as a root of the tree.
                if (!dicAggregation.ContainsKey(regDate))
                {
                    var rowRegDate = table.NewRow();
                    rowRegDate["Id"] = pkInt++;
                    rowRegDate["ParentId"] = 0;
                    rowRegDate["RegisterDate"] = date;
                    dicAggregation.Add(regDate, new Tuple<DataRow, Dictionary<string, Tuple<DataRow, HashSet<DataRow>>>>(rowRegDate, new Dictionary<string, Tuple<DataRow, HashSet<DataRow>>>()));
                }

                // Document text such as "FT 1/12" from type, series and number; a movement with no
                // matching document arrives from the SQL as type 'MOV' with series 0, so it is
                // shown as "MOV 0/" followed by its internal number.
                var documentKey = rowData["DocumentType"] + " " + rowData["SerieId"] + "/" + rowData["Number"];

                // Document keys are looked up only within their day, so the same document text on
                // two days gives two separate document rows.
                if (!dicAggregation[regDate].Item2.ContainsKey(documentKey))
                {
                    var rowDoc = table.NewRow();
                    rowDoc["Id"] = pkInt++;
                    rowDoc["ParentId"] = dicAggregation[regDate].Item1["Id"];
                    rowDoc["Document"] = documentKey;
                    dicAggregation[regDate].Item2.Add(documentKey, new Tuple<DataRow, HashSet<DataRow>>(rowDoc, new HashSet<DataRow>()));
                }

                // Each source line becomes a new item row object, so the set keeps every one of
                // them, including lines with equal values.
                var rowItem = table.NewRow();
                rowItem["Id"] = pkInt++;
                rowItem["ParentId"] = dicAggregation[regDate].Item2[documentKey].Item1["Id"];
                rowItem["ItemKeyId"] = rowData["ItemKeyId"];
                rowItem["ItemDescription"] = rowData["ItemDescription"];
                rowItem["Quantity"] = rowData["Quantity"];
                rowItem["RetailPrice"] = rowData["RetailPrice"];
                rowItem["Total"] = rowData["Total"];
                // DiscountValue goes through StringUtils.StringToDecimal, unlike the other copied
                // values, which are assigned as they came from the query.
                rowItem["DiscountValue"] = StringUtils.StringToDecimal(rowData["DiscountValue"]);
                dicAggregation[regDate].Item2[documentKey].Item2.Add(rowItem);
            }

            // A row is added to the table only here, so each day row comes before its documents
            // and each document row before its items.
            foreach (var regDateRow in dicAggregation)
            {
                decimal summaryRegDateVatTax = 0, summaryRegDateQty = 0, summaryRegDateRetailPrice = 0, summaryRegDateTotal = 0;
                var regDate = regDateRow.Value.Item1;
                table.Rows.Add(regDate);

                foreach (var documentRow in regDateRow.Value.Item2)
                {
                    decimal summaryDocumentVatTax = 0, summaryDocumentQty = 0, summaryDocumentRetailPrice = 0, summaryDocumentTotal = 0;
                    var documentRow1 = documentRow.Value.Item1;
                    table.Rows.Add(documentRow1);

                    foreach (var itemRow in documentRow.Value.Item2)
                    {
                        // Lines whose ItemKeyId is "9003" get no item row of their own; their
                        // Total is added to the document's ServiceTax instead of to its quantity,
                        // price and total sums.
                        if (itemRow["ItemKeyId"].ToString() == "9003")
                        {
                            summaryDocumentVatTax += StringUtils.StringToDecimal(itemRow["Total"]);
                        }
                        else
                        {
                            table.Rows.Add(itemRow);
                            summaryDocumentQty += StringUtils.StringToDecimal(itemRow["Quantity"]);
                            summaryDocumentRetailPrice += StringUtils.StringToDecimal(itemRow["RetailPrice"]);
                            summaryDocumentTotal += StringUtils.StringToDecimal(itemRow["Total"]);
                        }
                    }

                    // A document keeps ServiceTax empty when its "9003" sum is zero or less, while
                    // the day row below always gets a ServiceTax value, 0 included.
                    if (summaryDocumentVatTax > 0)
                        documentRow1["ServiceTax"] = summaryDocumentVatTax;
                    // Document sums cover only the item rows added above; for example, items with
                    // Total 10 and 5 plus a "9003" line with Total 2 give Total 15 and ServiceTax
                    // 2.
                    documentRow1["Quantity"] = summaryDocumentQty;
                    documentRow1["RetailPrice"] = summaryDocumentRetailPrice;
                    documentRow1["Total"] = summaryDocumentTotal;

                    summaryRegDateVatTax += summaryDocumentVatTax;
                    summaryRegDateQty += summaryDocumentQty;
                    summaryRegDateRetailPrice += summaryDocumentRetailPrice;
                    summaryRegDateTotal += summaryDocumentTotal;
                }

                // Day sums are the totals of its document sums, so a day with documents of Total
                // 15 and 20 shows Total 35.
                regDate["ServiceTax"] = summaryRegDateVatTax;
                regDate["Quantity"] = summaryRegDateQty;
                regDate["RetailPrice"] = summaryRegDateRetailPrice;
                regDate["Total"] = summaryRegDateTotal;
            }

            return table;
        }

        /// <summary>
        /// MySQL text: each movement of the customer is LEFT JOINed, on document type, series and
        /// number, to the union of the customer's document lines and receipt lines. A movement with
        /// no match still gives one line, quantity 1, with its own total as price and total.
        /// Document line totals add ServiceTaxValue to TotalAmount. A receipt line's total is its
        /// net amount minus the header's percentage, e.g. 100 with DiscountValue 10 gives 100 - 100
        /// * 0.10 = 90. DistinctField carries the source row Id, so DISTINCT keeps lines that
        /// differ only by it.
        /// </summary>
        private string GetMySql()
        {
            return "Select distinct *  from ( " +
                "SELECT cc.CustomerKeyId AS CustomerKeyId,        cc.CustomerName AS CustomerName,        cc.RegisterDate AS RegisterDate,        IFNULL( bodys.Number, cc.InternalNumber ) AS Number,        IFNULL( bodys.SerieId, 0 ) AS SerieId,        IfNULL( bodys.DocumentTypeId, 0 ) AS DocumentTypeId,        IfNULL( bodys.DocumentType, 'MOV' ) AS DocumentType,        IFNULL( bodys.ItemKeyId, 'MOV' ) AS ItemKeyId,        IFNULL( bodys.Quantity, 1 ) AS Quantity,        IFNULL( bodys.ItemDescription, 'Movimento manual' ) AS ItemDescription,        IFNULL( bodys.RetailPrice, cc.Total ) AS RetailPrice,        IFNULL( bodys.ServiceTaxValue, 0) AS ServiceTaxValue,        IFNULL( bodys.Total,cc.Total) as Total,        IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,        bodys.DistinctField   " +
                "FROM checkingaccountcustomers AS cc        LEFT JOIN (      SELECT bodys.Number AS Number,            bodys.SerieId AS SerieId,            bodys.DocumentTypeId AS DocumentTypeId,            docType.KeyId AS DocumentType,            bodys.ItemKeyId AS ItemKeyId,            bodys.Quantity AS Quantity,            bodys.ItemDescription AS ItemDescription,            bodys.RetailPrice AS RetailPrice,            bodys.ServiceTaxValue as ServiceTaxValue,           bodys.TotalAmount + bodys.ServiceTaxValue AS Total,            IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,            bodys.Id as DistinctField       FROM DocumentsBodys AS bodys            LEFT JOIN xconfigdocumentstypes AS docType                   ON docType.Id = bodys.DocumentTypeId      WHERE bodys.EntityKeyId = @customer     " +
                "UNION ALL     SELECT IFNULL( rh.Number, 0 ) AS Number,            IFNULL( rh.SerieId, 0 ) AS SerieId,            IfNULL( rh.DocumentTypeId, 0 ) AS DocumentTypeId,            IfNULL( rhDocType.KeyId, '' ) AS DocumentType,            concat(rbDocType.KeyId,' ',rb.SerieId,'/',rb.Number) AS ItemKeyId,            1 AS Quantity,            IFNULL( rbDocType.Description, '' ) AS ItemDescription,            IFNULL( rb.NetAmount, 0 ) AS RetailPrice,            0 as ServiceTaxValue,            rb.Netamount -( rb.Netamount *( ( rh.DiscountValue / 100.00 ) + 0.000000 )  ) AS Total,            IFNULL( rh.DiscountValue, 0 ) AS DiscountValue,            rh.Id as DistinctField       FROM receiptsheaders AS rh            LEFT JOIN receiptsbodys AS rb                   ON rh.Guid = rb.DocumentGuid            LEFT JOIN xconfigdocumentstypes AS rhDocType                   ON rhDocType.Id = rh.DocumentTypeId            LEFT JOIN xconfigdocumentstypes AS rbDocType                   ON rbDocType.Id = rb.DocumentTypeId      WHERE rh.EntityKeyId = @customer  )  AS bodys    ON cc.DocumentTypeId = bodys.DocumentTypeId        AND       cc.SerieId = bodys.SerieId        AND       cc.DocNumber = bodys.Number  WHERE cc.CustomerKeyId = @customer" +
                ") as View1 " +
                " WHERE   (  \t(DATE(View1.RegisterDate) >= DATE(@initialDate) AND DATE(View1.RegisterDate) <= DATE(@finalDate))  \tAND   \t(  \t\tTIME(View1.RegisterDate) >= TIME(@initialTime) and TIME(View1.RegisterDate) <= TIME(@initialSecondTime)  \t\tOR  \t\tTIME(View1.RegisterDate) >= TIME(@finalSecondTime) and TIME(View1.RegisterDate) <= TIME(@finalTime)  \t)  ) ORDER BY DATE(View1.RegisterDate), View1.documenttypeid, View1.serieid, View1.number;";
        }

        private string GetSqlLite()
        {
            return "Select distinct *  from ( " +
                "SELECT cc.CustomerKeyId AS CustomerKeyId,        cc.CustomerName AS CustomerName,        cc.RegisterDate AS RegisterDate,        IFNULL( bodys.Number, cc.InternalNumber ) AS Number,        IFNULL( bodys.SerieId, 0 ) AS SerieId,        IfNULL( bodys.DocumentTypeId, 0 ) AS DocumentTypeId,        IfNULL( bodys.DocumentType, 'MOV' ) AS DocumentType,        IFNULL( bodys.ItemKeyId, 'MOV' ) AS ItemKeyId,        IFNULL( bodys.Quantity, 1 ) AS Quantity,        IFNULL( bodys.ItemDescription, 'Movimento manual' ) AS ItemDescription,        IFNULL( bodys.RetailPrice, cc.Total ) AS RetailPrice,        IFNULL( bodys.ServiceTaxValue, 0) AS ServiceTaxValue,        IFNULL( bodys.Total,cc.Total) as Total,        IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,        bodys.DistinctField   " +
                "FROM checkingaccountcustomers AS cc        LEFT JOIN (      SELECT bodys.Number AS Number,            bodys.SerieId AS SerieId,            bodys.DocumentTypeId AS DocumentTypeId,            docType.KeyId AS DocumentType,            bodys.ItemKeyId AS ItemKeyId,            bodys.Quantity AS Quantity,            bodys.ItemDescription AS ItemDescription,            bodys.RetailPrice AS RetailPrice,            bodys.ServiceTaxValue as ServiceTaxValue,           bodys.TotalAmount + bodys.ServiceTaxValue AS Total,            IFNULL( bodys.DiscountValue, 0 ) AS DiscountValue,            bodys.Id as DistinctField       FROM DocumentsBodys AS bodys            LEFT JOIN xconfigdocumentstypes AS docType                   ON docType.Id = bodys.DocumentTypeId      WHERE bodys.EntityKeyId = @customer     " +
                "UNION ALL     SELECT IFNULL( rh.Number, 0 ) AS Number,            IFNULL( rh.SerieId, 0 ) AS SerieId,            IfNULL( rh.DocumentTypeId, 0 ) AS DocumentTypeId,            IfNULL( rhDocType.KeyId, '' ) AS DocumentType,            rbDocType.KeyId || ' ' || rb.SerieId || '/' || rb.Number AS ItemKeyId,            1 AS Quantity,            IFNULL( rbDocType.Description, '' ) AS ItemDescription,            IFNULL( rb.NetAmount, 0 ) AS RetailPrice,            0 as ServiceTaxValue,            rb.Netamount -( rb.Netamount *( ( rh.DiscountValue / 100.00 ) + 0.000000 )  ) AS Total,            IFNULL( rh.DiscountValue, 0 ) AS DiscountValue,            rh.Id as DistinctField       FROM receiptsheaders AS rh            LEFT JOIN receiptsbodys AS rb                   ON rh.Guid = rb.DocumentGuid            LEFT JOIN xconfigdocumentstypes AS rhDocType                   ON rhDocType.Id = rh.DocumentTypeId            LEFT JOIN xconfigdocumentstypes AS rbDocType                   ON rbDocType.Id = rb.DocumentTypeId      WHERE rh.EntityKeyId = @customer  )  AS bodys               ON cc.DocumentTypeId = bodys.DocumentTypeId  AND cc.SerieId = bodys.SerieId  AND cc.DocNumber = bodys.Number  WHERE cc.CustomerKeyId = @customer" +
                ") AS View1  WHERE   (  \t(DATE(View1.RegisterDate) >= DATE(@initialDate) AND DATE(View1.RegisterDate) <= DATE(@finalDate))  \tAND   \t(  \t\tTIME(View1.RegisterDate) >= TIME(@initialTime) and TIME(View1.RegisterDate) <= TIME(@initialSecondTime)  \t\tOR  \t\tTIME(View1.RegisterDate) >= TIME(@finalSecondTime) and TIME(View1.RegisterDate) <= TIME(@finalTime)  \t)  ) ORDER BY DATE(View1.RegisterDate), View1.documenttypeid, View1.serieid, View1.number;";
        }
    }
}
