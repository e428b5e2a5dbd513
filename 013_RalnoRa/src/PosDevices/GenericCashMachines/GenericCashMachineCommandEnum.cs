namespace RalnoRa.PosDevices.GenericCashMachines
{
	/// <summary>
	/// Enumerates the commands sent to a generic cash machine.
	/// </summary>
	public enum GenericCashMachineCommandEnum
	{
		/// <summary>
		/// Members take implicit values starting at zero, so reordering them changes their numbers.
		/// </summary>
		Configuration,
		Startup,
		Shutdown,
		Cancel,
		Pay,
		Sale,
		ConfigurationData
	}
}
