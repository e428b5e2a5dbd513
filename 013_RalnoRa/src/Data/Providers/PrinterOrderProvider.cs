using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Print jobs (PrinterOrder rows) of a database: a job is stored when it starts, so that its id
    /// names the queued text; it is marked to print or removed once printed.
    /// </summary>
    public class PrinterOrderProvider
    {
        DbUniversal _currentDb;

        public PrinterOrderProvider() : this(Db.CurrentDatabase)
        {
        }

        public PrinterOrderProvider(DbUniversal currentDb)
        {
            _currentDb = currentDb;
        }

        /// <summary>Gives the order the next free id and stores it.</summary>
        public int InsertAndFillId(PrinterOrderBE printerOrder)
        {
            _currentDb.PrinterOrderNewId(printerOrder);
            return _currentDb.PrinterOrderInsert(printerOrder);
        }

        public int Update(PrinterOrderBE printerOrder)
        {
            return _currentDb.PrinterOrderUpdate(printerOrder);
        }

        /// <summary>Removes the order with its queued text.</summary>
        public int Delete(PrinterOrderBE printerOrder)
        {
            return _currentDb.PrinterOrderDelete(printerOrder);
        }
    }
}
