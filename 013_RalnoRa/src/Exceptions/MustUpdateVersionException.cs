using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The database was written by a newer application version than this one.</summary>
    public class MustUpdateVersionException : Exception
    {
        public MustUpdateVersionException() : base("The database belongs to a newer version of the application; update the application.") { }
    }
}
