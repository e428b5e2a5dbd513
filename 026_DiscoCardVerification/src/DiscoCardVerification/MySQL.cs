
/*
 * Builds a MySqlConnector-backed Database by filling a template connection string with the given
 * server details. The pool, connection lifetime and command timeout values are read through
 * Functions.LoadIni.
 */
using RalnoRa.Utils;

namespace DiscoCardVerification
{
    public class MySQL : Database
    {
        /// <summary>
        /// This invariant name must be registered with DbProviderFactories, or the base constructor
        /// throws.
        /// </summary>
        private const string PROVIDER_NAME = "MySqlConnector";

        public MySQL(string host, int port, string username, string password, string databaseName)
            : base(CreateMySQLConnectionString(host, port, username, password, databaseName), PROVIDER_NAME)
        {
        }
        private static string CreateMySQLConnectionString(string host, int port, string username, string password, string databaseName)
        {
            // Each placeholder is filled by plain text substitution, so a value containing ';' or
            // '=' changes the connection string's structure. Replace removes the placeholder when
            // given a null value, and EXTRAOPTIONS is always emptied.
            return "Server=<<SERVER>>;Database=<<DATABASENAME>>;User ID=<<USERNAME>>;Password=<<PASSWORD>>;Pooling=<<DBPOOL>>;Port=<<PORT>>;Allow User Variables = True;DefaultCommandTimeout=<<DBCOMTIMEOUT>>;convertzerodatetime=true;ConnectionLifetime=<<DBLIFE>>;charset=utf8;<<EXTRAOPTIONS>>"
                    .Replace("<<SERVER>>", host)
                    .Replace("<<PORT>>", port.ToString())
                    .Replace("<<DATABASENAME>>", databaseName)
                    .Replace("<<USERNAME>>", username)
                    .Replace("<<PASSWORD>>", password)
                    .Replace("<<EXTRAOPTIONS>>", "")
                    .Replace("<<DBPOOL>>", Functions.LoadIni ("DBPOOL"))
                    .Replace("<<DBLIFE>>", Functions.LoadIni ("DBCONNECTIONLIFETIME"))
                    .Replace("<<DBCOMTIMEOUT>>", Functions.LoadIni ("DBCOMMANDTIMEOUT"));
        }
    }
}
