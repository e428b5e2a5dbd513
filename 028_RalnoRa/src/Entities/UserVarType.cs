namespace RalnoRa.Entities
{
    public enum UserVarType
    {
        /// <summary>
        /// Static, user type his constant value manually or server value is read as it is in the database
        /// </summary>
        Static = 0,

        /// <summary>
        /// User Variable type that runs a SQL Query to automatically retrieve the desired content
        /// </summary>
        SqlQuery = 1,

        /// <summary>
        /// License and Variable have no summary; their content comes from a license or another
        /// variable.
        /// </summary>
        License = 2,
        Variable = 3
    }
}
