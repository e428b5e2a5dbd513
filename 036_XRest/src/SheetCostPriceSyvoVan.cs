/*
 * Builds a cost sheet for composed items. The query pairs each item with its composition lines and
 * each component's purchase price. GetTableValuesFromDataTable turns those pairs into a
 * master/detail table. Each item gets a header row whose PurchasePrice is the summed component
 * cost, followed by detail rows with each component's quantity and cost. The Id and ParentId
 * columns named in _masterDetail link each detail row to its header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using static XRest.XDctrGridViewColumn;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;

namespace XRest
{
    [ClassTranslation(46929)]
    public class SheetCostPriceSyvoVan : SyvoVanBase
    {
        #region Members

        private readonly List<Settings> _gridColumns = new List<Settings>();
        /// <summary>
        /// Names the row-id and parent-id columns that GetTableValuesFromDataTable adds and fills.
        /// Header rows get parent "0".
        /// </summary>
        private readonly Tuple<string, string> _masterDetail = new Tuple<string, string>("Id", "ParentId");

        #endregion

        #region Constructor

        public SheetCostPriceSyvoVan()
        {
            _gridColumns.Add(new Settings("KeyId", typeof(string))
            {
                Caption = Language.Translate(14181), // Código.
            });
            
            _gridColumns.Add(new Settings("Items", typeof(string)) 
            {
                Caption = Language.Translate(14444), //Articulo 
            });
            // On header rows this holds the summed cost of the components, not the item's own
            // purchase price.
            _gridColumns.Add(new Settings("PurchasePrice", typeof(decimal))
            { 
                Caption = Language.Translate(39732), // Precio Compra
                Format = CurrencyFormat 
            });
            
            _gridColumns.Add(new Settings("CompositionKeyId", typeof(string))
            {
                Caption = Language.Translate(31311), // Código de articulo
            });

            _gridColumns.Add(new Settings("Description", typeof(string)) 
            {
                Caption = Language.Translate(40442) // Descripción.
            });

            _gridColumns.Add(new Settings("Quantity", typeof(decimal))
            {
                Caption = Language.Translate(31595), // Cantidad
                Format = QuantityFormat
            });

            // On detail rows this holds Quantity times the component's purchase price.
            _gridColumns.Add(new Settings("Price", typeof(decimal))
            {
                Caption = Language.Translate(39732),
                Format = CurrencyFormat
            });
           
        }

        #endregion

        #region Properties

        public override string Name => Language.Translate(46929);
        public override Tuple<string, string> MasterDetail => _masterDetail;
        public override List<Settings> GridColumns => _gridColumns;
        /// <summary>
        /// The query has no date filter, so date parameters are hidden.
        /// </summary>
        public override bool ShowDateParameters => false;

        #endregion

        #region Methods

        /// <summary>
        /// Both joins are inner joins. Items without composition lines, and components whose key
        /// has no items row, drop out.
        /// </summary>
        public override ReportQuery GetQuery()
        {
            return new ReportQuery
            { 
                Sql = @"
                   SELECT 
                        items.KeyId,
                        items.Description AS 'Items',
                        itemscomposition.CompositionKeyId,
                        itemscomposition.Description,
                        itemscomposition.Quantity,
                        items2.PurchasePrice
                   FROM 
                        items
                   INNER JOIN 
                        itemscomposition ON items.KeyId = itemscomposition.ItemKeyId
                   INNER JOIN 
                        items AS items2 ON itemscomposition.CompositionKeyId = items2.KeyId"
                                    };
        }

        /// <summary>
        /// Header and detail rows are created unattached and collected first. They are added to the
        /// table only in the numbering pass, so each header precedes its own details.
        /// </summary>
        protected override DataTable GetTableValuesFromDataTable(DataTable data)
        {
            var table = new DataTable();

            foreach (var column in _gridColumns)
            {
                table.Columns.Add(column.Field, column.DataType);
            }

            // Added after the grid columns, as strings.
            table.Columns.Add(_masterDetail.Item1, typeof(string));
            table.Columns.Add(_masterDetail.Item2, typeof(string));

            // Keyed by the item's KeyId. Holds its header row and its component rows in query
            // order.
            var rows = new Dictionary<string, (DataRow ParentRow, List<DataRow> DetailRows)>();

            foreach (DataRow rw in data.Rows)
            {
                var id = rw["KeyId"].ToString(); 

                // The first line for an item creates its header with cost 0. Later lines for the
                // same KeyId reuse it.
                if (!rows.TryGetValue(id, out var header))
                {
                    var newRow = table.NewRow();
                    
                    newRow["KeyId"] = id;
                    newRow["Items"] = rw["Items"];
                    newRow["PurchasePrice"] = 0M;

                    header = (newRow, new List<DataRow>());
                    rows[id] = header;
                }

                // Convert.ToDecimal throws on a DBNull value, so a null Quantity or PurchasePrice
                // ends the method with an exception.
                decimal quantity = System.Convert.ToDecimal(rw["Quantity"]);
                decimal purchasePrice = System.Convert.ToDecimal(rw["PurchasePrice"]);
                
                var detailRow = table.NewRow();

                detailRow["CompositionKeyId"] = rw["CompositionKeyId"];
                detailRow["Description"] = rw["Description"];
                detailRow["Quantity"] = quantity;
                detailRow["Price"] = quantity * purchasePrice;
                
                header.DetailRows.Add(detailRow);
                // Adds this component's cost to the header total. Example: components 2 × 1.50 and
                // 0.5 × 4.00 give detail prices 3.00 and 2.00, and a header PurchasePrice of 5.00.
                header.ParentRow["PurchasePrice"] = (header.ParentRow["PurchasePrice"] as decimal? ?? 0) + (detailRow["Price"] as decimal? ?? 0);
            
            }

            // One counter numbers every row, so Ids are unique across the table. Example: item A
            // with two components gets 1, 2 and 3, and the next item starts at 4.
            int numerator = 1;

            // Headers come out in the dictionary's enumeration order.
            foreach (var (parentRow, detailRows) in rows.Values)
            {
                
                string relationshipId = (numerator++).ToString();
                
                parentRow[_masterDetail.Item1] = relationshipId;
                parentRow[_masterDetail.Item2] = "0";

                table.Rows.Add(parentRow);

                foreach (var detailRow in detailRows)
                {
                    detailRow[_masterDetail.Item1] = (numerator++).ToString();
                    detailRow[_masterDetail.Item2] = relationshipId;

                    table.Rows.Add(detailRow);
                }
            }

            // An empty input returns the empty table with its columns, not null.
            return table;
        }


        #endregion
    }
}
