namespace RalnoRa.Utils
{
	/// <summary>
	/// What removing the Dallas key does to the open order: send it (0, the default), keep it
	/// suspended, or nothing. The settings screen lists them in this order (ShowingDialog,
	/// ShowingDialogSpecialCommand, SpecialCommand); the POS acts on them as IssueOrderPrinting
	/// (suspend) and DoNothing.
	/// </summary>
	public enum DallasKeyRemovalAction
	{
		SendToTable = 0,
		SuspendOrder = 1,
		NoAction = 2,
		ShowingDialog = SendToTable,
		ShowingDialogSpecialCommand = SuspendOrder,
		SpecialCommand = NoAction,
		IssueOrderPrinting = SuspendOrder,
		DoNothing = NoAction
	}
}
