using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The MySQL server version is below the one the application supports.</summary>
    public class MySqlServerInvalidVersionException : Exception
    {
        public MySqlServerInvalidVersionException() : base("The MySQL server version is not supported.") { }
    }
}
