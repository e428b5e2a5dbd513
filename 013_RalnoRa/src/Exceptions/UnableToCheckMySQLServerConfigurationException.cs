using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The server variables could not be read, so the configuration checks could not run.</summary>
    public class UnableToCheckMySQLServerConfigurationException : Exception
    {
        public UnableToCheckMySQLServerConfigurationException() : base("Unable to check the MySQL server configuration.") { }
    }
}
