/*
 * Identifies a point-of-sale terminal by hardware id and licence number, together with its
 * terminal and series numbers. AddOrUpdatePosIdentification sends it keyed by the first two.
 */
namespace RalnoRa.Entities
{
	public class PosIdentification
	{
		string hardwareId;
		string licenceNumber;
		int terminal;
		int series;

		public PosIdentification ()
		{
		}

		public string HardwareId
		{
			get { return hardwareId; }
			set { hardwareId = value; }
		}

		public string LicenceNumber
		{
			get { return licenceNumber; }
			set { licenceNumber = value; }
		}

		public int Terminal
		{
			get { return terminal; }
			set { terminal = value; }
		}

		public int Series
		{
			get { return series; }
			set { series = value; }
		}
	}
}
