namespace RalnoRa.GC.Core.Model
{
    /// <summary>
    /// What the start screen found before the licence is read: the demo licence files (full
    /// paths of the *.lic.gc files in the demos folder; null when there is no such folder).
    /// </summary>
    public class StartupData
    {
        public string[] DemoLicenses { get; set; }
    }
}
