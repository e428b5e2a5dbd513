using System.Data.SqlClient;

namespace RalnoRa.Data
{
    /// <summary>
    /// Access to a SQL Azure (SQL Server) database, DbUniversal engine 3.
    /// </summary>
    public class SqlAzureDA : ProviderFactoryDA
    {
        private readonly string _driver;

        public SqlAzureDA(string userName, string password, string database, string server, int port, string extraOptions, string driver)
            : base(SqlClientFactory.Instance, userName, password, database, server, port, extraOptions)
        {
            _driver = driver;
        }

        /// <summary>
        /// SQL Server takes the port after a comma; the driver setting names no SqlClient option,
        /// so it is not part of the string.
        /// </summary>
        protected override string BuildConnectionString()
        {
            return "Server=" + Server + "," + Port + ";Database=" + Database + ";User ID=" + UserName + ";Password=" + Password + ";" + ExtraOptions;
        }
    }
}
