using System;
using System.Diagnostics;

namespace cRMCOM.StandIn
{
	/// <summary>
	/// Stand-in for the application object of the cRM program's COM automation, which the host
	/// hands to its plug-ins. There is no COM and no cRM program here: this plain object answers
	/// the members that evrilix.cRM.COM.cRMApplication reaches through InvokeMember for its
	/// server and process jobs. One instance plays the program running in this process.
	/// </summary>
	public class Application
	{
		public Application(string dbServerName)
		{
			DBServerName = dbServerName;
		}

		public string DBServerName { get; private set; }

		public uint ProcessID
		{
			get { return (uint)Process.GetCurrentProcess().Id; }
		}

		/// <summary>
		/// The application object of the cRM program running as that process, or null.
		/// </summary>
		public object GetcRMByProcessID(uint processID)
		{
			return processID == ProcessID ? this : null;
		}
	}
}
