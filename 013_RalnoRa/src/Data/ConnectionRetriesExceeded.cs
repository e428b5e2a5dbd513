using System;

namespace RalnoRa.Data
{
    /// <summary>
    /// The database could not be reached; thrown by the handlers of Db.ConnectionRetriesExceeded
    /// and passed on by Db.Connect.
    /// </summary>
    public class ConnectionRetriesExceeded : Exception
    {
    }
}
