/*
 * Records one module use: a license id, a module id and UsedOn as a long.
 */
namespace RalnoRa.Entities
{
	public class UtilizationLog
	{
		public UtilizationLog ()
		{
		}

        public string LicenseId { get; set; }
		public string ModuleId {get;set;}
		public long UsedOn {get;set;}
	}
}
