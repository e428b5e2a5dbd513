using RalnoRa.Entities;

namespace AlriMex
{
	/// <summary>
	/// A row of the customer search grid: the columns it shows and the customer it stands for.
	/// </summary>
	public class SimpleEntity
	{
		public string KeyId { get; set; }
		public string Name { get; set; }
		public string Vat { get; set; }
		public string IdentificationNumber { get; set; }
		public Entity Entity { get; set; }
	}
}
