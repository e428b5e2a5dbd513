using System;

namespace RalnoRa.Exceptions
{
    /// <summary>Another terminal is updating the database; this one must wait. Names that terminal.</summary>
    public class ApplicationIsAlreadyUpdatingException : Exception
    {
        public int TerminalUpdating { get; }

        public ApplicationIsAlreadyUpdatingException(int terminalUpdating)
            : base("The database is being updated by terminal " + terminalUpdating + ".")
        {
            TerminalUpdating = terminalUpdating;
        }
    }
}
