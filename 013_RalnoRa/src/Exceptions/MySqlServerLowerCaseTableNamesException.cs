using System;

namespace RalnoRa.Exceptions
{
    /// <summary>The server's lower_case_table_names is not the value the application needs.</summary>
    public class MySqlServerLowerCaseTableNamesException : Exception
    {
        public MySqlServerLowerCaseTableNamesException() : base("The MySQL server variable lower_case_table_names must be 1.") { }
    }
}
