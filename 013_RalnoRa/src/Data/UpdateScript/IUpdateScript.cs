/*
 * Declares an internal, numbered update step with separate MySqlDA and SqliteDA entry points.
 */
namespace RalnoRa.Data.UpdateScript
{
    interface IUpdateScript
    {
        int Version { get; }

        void ExecuteMySQL(MySqlDA mySqlDA);

        void ExecuteSQLite(SqliteDA sqliteDA);
    }
}
