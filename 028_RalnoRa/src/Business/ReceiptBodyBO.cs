/*
 * Wraps the receipt-body data calls: each Db method passes a ReceiptBodyBE or its id to the
 * matching Db routine and returns that result unchanged. An instance can also hold one
 * ReceiptBodyBE through the ReceiptBody property.
 */
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
	public class ReceiptBodyBO
	{
		private ReceiptBodyBE _receiptBody;
		private static ReceiptBodyBO _instance;

		public ReceiptBodyBO ()
		{
		}

		public ReceiptBodyBO(ReceiptBodyBE receiptBody)
		{
			_receiptBody = receiptBody;
		}

		/// <summary>
		/// Builds the shared object on the first call and returns it afterwards. Its ReceiptBody
		/// starts null.
		/// </summary>
		public static ReceiptBodyBO GetInstance()
		{
			if (_instance == null)
				_instance = new ReceiptBodyBO();

			return _instance;
		}

		public ReceiptBodyBE ReceiptBody
		{
			get { return _receiptBody; }
			set { _receiptBody = value; }
		}

		public int DbInsert(ReceiptBodyBE receiptBody)
		{
			return Db.ReceiptBodyInsert(receiptBody);
		}

		public int DbUpdate(ReceiptBodyBE receiptBody)
		{
			return Db.ReceiptBodyUpdate(receiptBody);
		}

		public int DbDelete(ReceiptBodyBE receiptBody)
		{
			return Db.ReceiptBodyDelete(receiptBody);
		}

		public ReceiptBodyBE DbSelect(int receiptBodyId)
		{
			return Db.ReceiptBodySelect(receiptBodyId);
		}
	}
}
