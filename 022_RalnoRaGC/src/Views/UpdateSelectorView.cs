namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The update choice made at the start (StartupView's forced update: local network package,
    /// AutoPen package or the web): OPERATION_COMPLETED tells that an update operation ran.
    /// </summary>
    public static class UpdateSelectorView
    {
        public static bool OPERATION_COMPLETED;
    }
}
