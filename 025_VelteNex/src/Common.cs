namespace VelteNex
{
    /// <summary>
    /// The monitor's language, log and xd.ini settings: the helpers of the Gtk# programs
    /// (RalnoRa.Utils.Functions) under the name the monitor calls them by.
    /// </summary>
    public class Common : RalnoRa.Utils.Functions
    {
    }
}
