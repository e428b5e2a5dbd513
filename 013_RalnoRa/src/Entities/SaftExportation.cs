using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A SAF-T file exported from the program: when, by whom, on which terminal, in which version
    /// of the format and of which kind (a row of SaftExportations).
    /// </summary>
    public class SaftExportation
    {
        /// <summary>The kinds of SAF-T file: invoicing (full or simplified), stock, goods movements.</summary>
        public enum SaftType
        {
            Invoicing = 0,
            SimplifiedInvoicing = 1,
            Inventory = 2,
            GoodsInOutMovements = 3
        }

        public SaftExportation()
        {
        }

        public SaftExportation(int userId, int terminal, SaftPTVersion version, SaftType type)
        {
            UserId = userId;
            Terminal = terminal;
            Version = version;
            Type = type;
            ExportDate = DateTime.Now;
        }

        public int Id { get; set; }
        public DateTime ExportDate { get; set; }
        public int UserId { get; set; }
        public int Terminal { get; set; }
        public SaftPTVersion Version { get; set; }
        public SaftType Type { get; set; }

        /// <summary>A file of the documents issued (invoicing), the one the tax authority receives.</summary>
        public bool IsInvoicing => Type == SaftType.Invoicing || Type == SaftType.SimplifiedInvoicing;
    }
}
