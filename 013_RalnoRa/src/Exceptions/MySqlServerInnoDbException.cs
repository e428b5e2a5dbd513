using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The server has no InnoDB engine (or it is not the default).</summary>
    public class MySqlServerInnoDbException : Exception
    {
        public MySqlServerInnoDbException() : base("The MySQL server must have the InnoDB engine enabled.") { }
    }
}
