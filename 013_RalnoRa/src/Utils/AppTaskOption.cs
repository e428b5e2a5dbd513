namespace RalnoRa.Utils
{
    /// <summary>
    /// Values are explicit, starting at 0, so an unassigned option means ExecuteNow.
    /// </summary>
    public enum AppTaskOption
    {
        ExecuteNow = 0,
        Cancel = 1,
        Reschedule = 2,
        // The names the task confirmation dialogs give them.
        Execute = ExecuteNow,
        ReSchedule = Reschedule
    }
}
