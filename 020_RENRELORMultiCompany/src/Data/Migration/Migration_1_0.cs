/*
 * Defines the first schema migration, version "1.0", which creates the Version history table and
 * the Companies table when they are absent.
 */
using System;
using RalnoRa.Data;
using RalnoRa.Utils;
using RENRELOR.MultiCompany.Interfaces;

namespace RENRELOR.MultiCompany.Data.Migration
{
    public class Migration_1_0 : IDatabaseMigration
    {
        /// <summary>
        /// MigrationManager compares this text ordinally with the last registered version, so it
        /// must sort after "0.0", the value used for a fresh database.
        /// </summary>
        public string Version => "1.0";

        /// <summary>
        /// The CREATE TABLE IF NOT EXISTS statements make a repeated run harmless. CompanyId is 36
        /// characters, the length of a hyphenated Guid string, which ConfigurationFileMigrator
        /// reads back with Guid.TryParse.
        /// </summary>
        public void Up(DbUniversal db)
        {
            try
            {
                // Criar tabela Version
                db.ExecuteCommand(@"
                CREATE TABLE IF NOT EXISTS Version (
                    VersionId INT AUTO_INCREMENT PRIMARY KEY,
                    VersionNumber VARCHAR(20) NOT NULL,
                    ReleaseDate DATETIME NOT NULL
                );");

                // Criar tabela Companies
                db.ExecuteCommand(@"
                CREATE TABLE IF NOT EXISTS Companies (
                CompanyId VARCHAR(36) NOT NULL PRIMARY KEY,
                Vat VARCHAR(25) NOT NULL,
                CompanyName VARCHAR(100) NOT NULL,
                CommercialName VARCHAR(100) NULL,
                LicenceId VARCHAR(50) NOT NULL,
                UseBackOffice INT DEFAULT 0,
                UseRetail INT DEFAULT 0,
                UseTouch INT DEFAULT 0, 
                LicenseType INT NOT NULL,
                Terminal INT NOT NULL,
                Address VARCHAR(100) NULL,
                PostalCode VARCHAR(36) NULL,
                Country VARCHAR(50) NULL,
                City VARCHAR(50) NULL,
                PhoneNumber VARCHAR(100) NULL,
                Email VARCHAR(100) NULL,
                MaxTerminalNumber INT DEFAULT 0,
                DisplayOrder INT(11) NOT NULL DEFAULT 0);");
            }
            catch (Exception ex)
            {
                Log.Write($"Erro ao aplicar migração inicial: {ex.Message}");
                // Rethrowing stops ApplyPendingMigrations before it registers this version, so the
                // migration is attempted again on the next run.
                throw;
            }
        }
    }
}
