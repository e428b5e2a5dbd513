/*
 * Holds a licence's last fiscal document and last service order, with their numbers and dates as
 * plain integers. TorveVoServiceManager.UpdateCustomerActivityLog sends it to the account service,
 * using LicenseNumber as the key.
 */
namespace RalnoRa.Entities
{
	public class CustomerActivityLog
	{
		string _licensenumber;
		string _lastFiscalDocument;
		int _lastFiscalDocNumber;
		long _lastFiscalDocDate;
		int _lastServiceOrderNumber;
		long _lastServiceOrderDate;

		public CustomerActivityLog ()
		{
		}

		/// <summary>
		/// Also passed separately as the key of the add-or-update call.
		/// </summary>
		public string LicenseNumber
		{
			get { return _licensenumber; }
			set { _licensenumber = value; }
		}

		public string LastFiscalDocument
		{
			get{ return _lastFiscalDocument; }
			set{ _lastFiscalDocument = value; }
		}

		public int LastFiscalDocNumber
		{
			get{ return _lastFiscalDocNumber; }
			set{ _lastFiscalDocNumber = value; }
		}

		public long LastFiscalDocDate
		{
			get{ return _lastFiscalDocDate; }
			set{ _lastFiscalDocDate = value; }
		}
		public int LastServiceOrderNumber
		{
			get{ return _lastServiceOrderNumber; }
			set{ _lastServiceOrderNumber = value; }
		}

		public long LastServiceOrderDate
		{
			get{ return _lastServiceOrderDate; }
			set{ _lastServiceOrderDate = value; }
		}
	}
}
