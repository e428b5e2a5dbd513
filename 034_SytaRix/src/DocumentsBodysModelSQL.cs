using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;

namespace SytaRix
{
    /// <summary>
    /// The POS's open lines (TmpDocumentsTables) as the board shows them: one TableInformation per
    /// table with its lines, the lines the kitchen marked prepared and whether the board closed
    /// the table. The engine-specific part reads the lines and items.
    /// </summary>
    public abstract class DocumentsBodysModelSQL
    {
        /// <summary>One table of the board.</summary>
        public class TableInformation
        {
            public List<DocumentBodyBE> Items { get; set; } = new List<DocumentBodyBE>();
            /// <summary>Closed on the board: all its lines are prepared.</summary>
            public bool IsFinished { get; set; }
            /// <summary>Time since the table appeared, counted from DateTime.MinValue.</summary>
            public DateTime SpentTime { get; set; } = DateTime.MinValue;
            /// <summary>The longest preparation time of its items, counted the same way.</summary>
            public DateTime LimitTime { get; set; } = DateTime.MinValue;
            public bool IsTimePassed { get; set; }
        }

        /// <summary>The lines last read.</summary>
        public List<DocumentBodyBE> Cache { get; set; }

        /// <summary>Change markers of the last look (highest line id, highest deleted line id).</summary>
        public int PreviousQuantityTables { get; set; }
        public int PreviousQuantityDeleted { get; set; }

        /// <summary>The items with their preparation time and printers.</summary>
        public List<ItemBE> Items { get; set; } = new List<ItemBE>();

        /// <summary>The tables on the board, by number.</summary>
        public Dictionary<int, TableInformation> Map { get; set; } = new Dictionary<int, TableInformation>();

        public abstract List<DocumentBodyBE> GetAllTempDocumentsBodys(bool cacheable, string terminals, bool showByOrders, bool orderDesc, string excludeTables);

        public abstract bool IsTempDocumentsBodysChanged(string terminals, string excludedTables);

        public abstract void LoadItems();

        /// <summary>
        /// The tables with open lines (the ones the configuration leaves out aside). A table
        /// already on the board keeps its time and the prepared marks of its lines; a closed one
        /// opens again when new lines arrive; a table without lines leaves the board.
        /// </summary>
        public Dictionary<int, TableInformation> GetTablesMap(bool cacheable)
        {
            ConfigurationModel configuration = MainController.Singleton.Configuration;
            // The lines read are the cache (in full when lines read before stay on the board).
            List<DocumentBodyBE> lines = GetAllTempDocumentsBodys(cacheable, configuration.Terminal ?? "", configuration.ShowByOrders, configuration.OrderDesc, configuration.BoardsToExclude ?? "");
            lines = Cache ?? lines ?? new List<DocumentBodyBE>();
            var excluded = new HashSet<int>((configuration.BoardsToExclude ?? "").Split(',').Select(id => int.TryParse(id.Trim(), out int table) ? table : -1));

            var map = new Dictionary<int, TableInformation>();
            foreach (IGrouping<int, DocumentBodyBE> table in lines.Where(line => !excluded.Contains(line.SaleZoneAreaObjectId)).GroupBy(line => line.SaleZoneAreaObjectId))
            {
                TableInformation known;
                Map.TryGetValue(table.Key, out known);
                var information = known ?? new TableInformation();
                var previous = information.Items;
                information.Items = table.ToList();
                foreach (DocumentBodyBE line in information.Items)
                    line.IsPrepared = previous.Any(item => item.Id == line.Id && item.IsPrepared);
                if (information.Items.Any(line => !line.IsPrepared))
                    information.IsFinished = false;
                decimal minutes = table.Select(line => Items.FirstOrDefault(item => item.KeyId == line.ItemKeyId)?.PreparationTime ?? 0m).DefaultIfEmpty().Max();
                information.LimitTime = DateTime.MinValue.AddMinutes((double)minutes);
                map.Add(table.Key, information);
            }
            Map = map;
            return Map;
        }

        /// <summary>Lines from the query's rows (Id, Guid, table, item, user, terminal, sort key, quantity).</summary>
        protected List<DocumentBodyBE> DataTableToList(DataTable table, string terminals)
        {
            var lines = new List<DocumentBodyBE>();
            foreach (DataRow row in table.Rows)
            {
                lines.Add(new DocumentBodyBE
                {
                    Id = Convert.ToInt32(row["Id"]),
                    Guid = row.IsNull("Guid") ? Guid.Empty : new Guid(row["Guid"].ToString()),
                    SaleZoneAreaObjectId = Convert.ToInt32(row["SaleZoneAreaObjectId"]),
                    ItemDescription = row["ItemDescription"].ToString(),
                    ItemKeyId = row["ItemKeyId"].ToString(),
                    CreationUserId = Convert.ToInt32(row["CreationUserId"]),
                    Terminal = Convert.ToInt32(row["Terminal"]),
                    SortKey = row.IsNull("SortKey") ? 0 : Convert.ToInt32(row["SortKey"]),
                    Quantity = Convert.ToDecimal(row["Quantity"])
                });
            }
            return lines;
        }

        /// <summary>Items from the query's rows (key, preparation time, printers).</summary>
        protected List<ItemBE> ItemsDataTableToList(DataTable table)
        {
            var items = new List<ItemBE>();
            foreach (DataRow row in table.Rows)
            {
                var item = new ItemBE { KeyId = row["KeyId"].ToString(), PreparationTime = row.IsNull("PreparationTime") ? 0m : Convert.ToDecimal(row["PreparationTime"]) };
                for (int printer = 1; printer <= 20; printer++)
                {
                    if (table.Columns.Contains("Printer" + printer) && !row.IsNull("Printer" + printer))
                        typeof(ItemBE).GetProperty("Printer" + printer).SetValue(item, Convert.ToBoolean(row["Printer" + printer]));
                }
                items.Add(item);
            }
            return items;
        }
    }
}
