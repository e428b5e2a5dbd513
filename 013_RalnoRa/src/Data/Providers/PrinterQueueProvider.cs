using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
	/// <summary>
	/// Rows of the print queue (the text a printer that prints to the database leaves for the
	/// terminal that prints it).
	/// </summary>
	public class PrinterQueueProvider
	{
		DbUniversal _currentDb;

		public PrinterQueueProvider() : this(Db.CurrentDatabase)
		{
		}

		public PrinterQueueProvider(DbUniversal currentDb)
		{
			_currentDb = currentDb;
		}

		/// <summary>
		/// Stores the row (the database layer's result); a refused insert throws.
		/// </summary>
		public int Insert(PrinterQueueBE queue)
		{
			return _currentDb.PrinterQueueInsert(queue);
		}
	}
}
