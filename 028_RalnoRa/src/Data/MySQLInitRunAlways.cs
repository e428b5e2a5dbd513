using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Sql;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Runs on every start, for all versions, and records which version, licence, OS and database
    /// type each terminal has run. It also adds the address's State, the customers' account MovementType and the
    /// communication log EntityComunicationLog, which a database already at schema version 2.437 would not get from the steps.
    /// </summary>
    public class MySqlInitRunAlways : DatabaseInitializerBase
    {
        /// <summary>
        /// True only on the run that adds LicenceNumber; that is when the unique key must be
        /// widened to take in the licence columns.
        /// </summary>
        bool _executeIndexDrop = false;
        public MySqlInitRunAlways(MySqlDA db)
          : base(db, DbScriptRunFromVersion.AllVersions)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {            
            // The default "''" is a quoted SQL literal that gives an empty string.
            _executeIndexDrop = AddDatabaseColumn(new DbVarchar("XConfigTerminalVersion", "LicenceNumber", 50, true, "''"));
            AddDatabaseColumn(new DbVarchar("XConfigTerminalVersion", "LicenceType", 50, true, "''"));
            AddDatabaseColumn(new DbVarchar("XConfigTerminalVersion", "LicenceLine", 50, true, "''"));
            AddDatabaseColumn(new DbVarchar("XConfigTerminalVersion", "OsType", 50, true, "''"));
            AddDatabaseColumn(new DbInt("XConfigTerminalVersion", "DbType", true, "0"));
            AddDatabaseColumn(new DbVarchar("EntityAddresses", "State", 255));
            AddDatabaseColumn(new DbInt("CheckingAccountCustomers", "MovementType", false, "0"));
            return ColumnCreationDictionary;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetExecuteCommands()
        {
            string query = string.Empty;

            // The first unique key covers only Terminal and Version. It is rebuilt in the
            // post-execute step once the licence columns exist.
            query += "create table if not exists XConfigTerminalVersion ( " +
                        "Id int PRIMARY KEY AUTO_INCREMENT NOT NULL, " +
                        "Terminal int, " +
                        "Version VARCHAR(50), " +
                        "VersionDate VARCHAR(250), " +
                        "Constraint UK_XConfigTerminalVersion UNIQUE (Terminal,Version) " +
                        " );";
            query += "create table if not exists EntityComunicationLog ( " +
                        "Guid VARCHAR(36) NOT NULL PRIMARY KEY, KeyId VARCHAR(255) NULL, ComunicationType INT(11) NOT NULL DEFAULT 0, " +
                        "SendDate DATETIME NOT NULL, SendedTo VARCHAR(1024) NULL, Subject VARCHAR(1024) NULL, ComunicationDescriptor VARCHAR(255) NULL);";
            // A discount's template type name (RalnoRa.Entities.DiscountInDocumentLineTemplate, 47 characters) does not fit the
            // 45 characters step 201760 gives PreCompiledObjectType: the column is widened on every database.
            if (Database.ColumnExists("AdvancedDiscount", "PreCompiledObjectType"))
            {
                query += "ALTER TABLE AdvancedDiscount MODIFY COLUMN PreCompiledObjectType VARCHAR(255) DEFAULT NULL;";
            }
            return query;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetPostExecuteCommands()
        {
            string query = string.Empty;
            // The drop and re-add happen once, on the run that added the columns. A rerun would
            // fail because the new key already exists.
            if(_executeIndexDrop)
            {
                query += "alter table XConfigTerminalVersion drop index UK_XConfigTerminalVersion;";
                query += "alter table XConfigTerminalVersion add constraint UK_XConfigTerminalVersion unique (terminal, version, licencenumber,licencetype, osType, dbType);";

            }
            // INSERT IGNORE adds one row per distinct terminal, version, licence, OS and database
            // type. Repeated starts with the same values add nothing, and the first VersionDate is
            // kept.
            query += " insert ignore into XConfigTerminalVersion(Terminal, Version, VersionDate, LicenceNumber, LicenceType, LicenceLine, OsType, DbType) values ("
                    + IniFile.Terminal.ToString() + ",'" + Constant.ApplicationVersion.ToString() + "','" + DateTime.Now.ToString() + "','"
                    + SolroMex.Number + "','"+SolroMex.XDProgram.ToString("F") + "','"+SolroMex.XDProgramLine.ToString("F")+"','"+Environment.OSVersion.ToString()+"',"
                    + IniFile.DbType + ");";
            return query;
        }
    }
}
