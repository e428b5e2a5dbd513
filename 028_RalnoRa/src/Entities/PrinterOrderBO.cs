/*
 * Passes printer order inserts, updates, deletes, selects and new-id requests through to Db. The
 * order held through the constructor or property is separate from these calls, which each act on
 * the order or id passed in.
 */
using RalnoRa.Data;

namespace RalnoRa.Entities
{
	public class PrinterOrderBO
	{
		private PrinterOrderBE _printerOrder;
		
		public PrinterOrderBO()
		{
		}
		
		public PrinterOrderBO(PrinterOrderBE printerOrder)
		{
			_printerOrder = printerOrder;
		}
		
		#region properties
		
		public PrinterOrderBE PrinterOrder
		{
			get { return _printerOrder; }
			set { _printerOrder = value; }
		}
		#endregion
		
		public int DbInsert(PrinterOrderBE printerOrder)
		{
			return Db.PrinterOrderInsert(printerOrder);
		}
		
		public int DbUpdate(PrinterOrderBE printerOrder)
		{
			return Db.PrinterOrderUpdate(printerOrder);
		}
		
		public int DbDelete(PrinterOrderBE printerOrder)
		{
			return Db.PrinterOrderDelete(printerOrder);
		}
		
		public PrinterOrderBE DbSelect(int printerOrderId)
		{
			return Db.PrinterOrderSelect(printerOrderId);
		}
		
		/// <summary>
		/// Returns whatever entity Db.PrinterOrderNewId produces for the given order.
		/// </summary>
		public PrinterOrderBE GetNewId(PrinterOrderBE order)
		{
			return Db.PrinterOrderNewId(order);
		}
	}
}
