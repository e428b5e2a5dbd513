/*
 * Passes print queue inserts, updates, deletes and selects through to Db. A lazily created shared
 * instance is available, and one PrinterQueueBE can be held through the constructor or property;
 * the database methods act only on the entry passed to them.
 */
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
	public class PrinterQueueBO
	{
		public static PrinterQueueBO _instance;
		
		private PrinterQueueBE _printerQueue;
		
		public PrinterQueueBO()
		{
		}
		
		public PrinterQueueBO(PrinterQueueBE printerQueue)
		{
			_printerQueue = printerQueue;
		}
		
		/// <summary>
		/// The first call creates the shared instance with no queue entry, and later calls return
		/// that same object; because _instance is public, callers can also replace it directly.
		/// </summary>
		public static PrinterQueueBO GetInstance()
		{
			if (_instance == null)
			{
				_instance = new PrinterQueueBO();
			}
			
			return _instance;
		}
		
		#region properties
		
		public PrinterQueueBE PrinterQueue
		{
			get { return _printerQueue; }
			set { _printerQueue = value; }
		}
		#endregion
		
		#region database procedures
		public int DbInsert(PrinterQueueBE printerQueue)
		{
			return Db.PrinterQueueInsert(printerQueue);
		}
		
		public int DbUpdate(PrinterQueueBE printerQueue)
		{
			return Db.PrinterQueueUpdate(printerQueue);
		}
		
		public int DbDelete(PrinterQueueBE printerQueue)
		{
			return Db.PrinterQueueDelete(printerQueue);
		}
		
		public PrinterQueueBE DbSelect(int printerQueueId)
		{
			return Db.PrinterQueueSelect(printerQueueId);
		}
		#endregion
	}
}
