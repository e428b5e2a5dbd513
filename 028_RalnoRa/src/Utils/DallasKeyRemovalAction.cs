namespace RalnoRa.Utils
{
	/// <summary>
	/// SendToTable is 0 and the default.
	/// </summary>
	public enum DallasKeyRemovalAction
	{
		SendToTable = 0,
		SuspendOrder = 1,
		NoAction = 2
	}
}
