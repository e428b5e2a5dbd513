using Npgsql;

namespace RalnoRa.Data
{
    /// <summary>
    /// Access to a PostgreSQL database, DbUniversal engine 4.
    /// </summary>
    public class PgSqlDA : ProviderFactoryDA
    {
        public PgSqlDA(string userName, string password, string database, string server, int port, string extraOptions)
            : base(NpgsqlFactory.Instance, userName, password, database, server, port, extraOptions)
        {
        }

        protected override string BuildConnectionString()
        {
            return "Host=" + Server + ";Port=" + Port + ";Database=" + Database + ";Username=" + UserName + ";Password=" + Password + ";" + ExtraOptions;
        }
    }
}
