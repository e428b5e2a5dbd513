using RalnoRa.Data;

namespace RENRELOR.MultiCompany.Interfaces
{
    /// <summary>
    /// Interface base para migrações do MultiCompany.
    /// Cada nova versão deverá implementar esta interface.
    /// </summary>
    public interface IDatabaseMigration
    {
        /// <summary>
        /// Compared ordinally as a string against the last recorded version.
        /// </summary>
        string Version { get; }
        /// <summary>
        /// Must throw on failure so the version is not recorded.
        /// </summary>
        void Up(DbUniversal db);
    }
}
