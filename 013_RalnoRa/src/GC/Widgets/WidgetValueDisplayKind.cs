namespace RalnoRa.GC.Widgets
{
    /// <summary>How a cloud widget value is shown.</summary>
    public enum WidgetValueDisplayKind
    {
        Text = 0,
        Badge = 1,
        ProgressBar = 2,
        Link = 3,
        Icon = 4
    }
}
