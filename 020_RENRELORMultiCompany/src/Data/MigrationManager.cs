/*
 * Brings the database schema up to date by running each registered migration whose version is
 * newer than the last row in the Version table. Each version is recorded right after its Up call
 * succeeds.
 */
using System;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Collections.Generic;
using RENRELOR.MultiCompany.Interfaces;
using RENRELOR.MultiCompany.Data.Migration;

namespace RENRELOR.MultiCompany.Data
{
    public class MigrationManager
    {
        private readonly DbUniversal _db;
        private readonly List<IDatabaseMigration> _migrations;

        public MigrationManager(DbUniversal db)
        {
            _db = db;
            // A migration is applied only if it is added to this list.
            _migrations = new List<IDatabaseMigration>
            {
                new Migration_1_0()
            };
        }

        /// <summary>
        /// Aplica todas as migrações pendentes por ordem de versão.
        /// </summary>
        public void ApplyPendingMigrations()
        {
            string currentVersion = GetCurrentVersion();

            foreach (var migration in _migrations.OrderBy(m => m.Version))
            {
                // Versions are compared as ordinal text, not numerically, so "1.10" ranks below
                // "1.9".
                if (string.Compare(migration.Version, currentVersion, StringComparison.Ordinal) > 0)
                {
                    // If Up throws, the exception leaves the loop, so later migrations are not run
                    // and this version is not registered.
                    migration.Up(_db);
                    RegisterVersion(migration.Version);
                }
            }
        }

        // --- Métodos auxiliares ---

        private string GetCurrentVersion()
        {
            try
            {
                string sql = "SELECT VersionNumber FROM Version ORDER BY VersionId DESC LIMIT 1;";
                object result = _db.ExecuteScalarCommand(sql);
                return result?.ToString()?.Trim() ?? "0.0";
            }
            catch
            {
                // Any error, such as the Version table not yet existing on a new database, yields
                // "0.0", so every migration is then applied.
                return "0.0";
            }
        }

        private void RegisterVersion(string version)
        {
            // Backslashes and single quotes are doubled so the version text stays inside the SQL
            // string literal.
            string safeVersion = (version ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
            string sql = $"INSERT INTO Version (VersionNumber, ReleaseDate) VALUES ('{safeVersion}', NOW());";
            _db.ExecuteCommand(sql);
        }
    }
}
