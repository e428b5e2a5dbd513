using System.Collections.Generic;
using RalnoRa.Entities.XDCLoudSupportApi;

namespace RalnoRa.Interfaces
{
	/// <summary>
	/// Cloud service interface
	/// </summary>
	public interface ICloudSupportApi
	{
		/// <summary>
		/// return all available account overviews
		/// </summary>
		/// <returns>the list with the overviews</returns>
		List<CloudAccountOverview> GetReportAccountOverview();
	}
}
