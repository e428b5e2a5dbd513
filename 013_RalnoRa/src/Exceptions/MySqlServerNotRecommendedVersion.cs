using System;

namespace RalnoRa.Exceptions
{
    /// <summary>
    /// The MySQL server runs the program but is not a version it recommends; the start-up asks
    /// the user whether to go on (GlobalVars.GlobalShownMySqlVersionCheck then skips the check).
    /// </summary>
    public class MySqlServerNotRecommendedVersion : Exception
    {
    }
}
