/*
 * Builds a Mono.Data.Sqlite-backed Database whose connection string is "Data Source =" followed by
 * the given path or URI.
 */
namespace DiscoCardVerification
{
    public class SQLite : Database
    {
        private const string PROVIDER_NAME = "Mono.Data.Sqlite";

        public SQLite(string stringURI)
            : base(CreateSQLiteConnectionString(stringURI), PROVIDER_NAME)
        {
        }
        private static string CreateSQLiteConnectionString(string stringURI)
        {
            return "Data Source =" + stringURI;
        }
    }
}
