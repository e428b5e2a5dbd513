/*
 * Creates and checks the MySQL database and Companies table named by ServerInfoHandler through a
 * shared DbUniversal. CreateDatabase must run before CreateTables, which switches to that database
 * with USE and then runs TablesScript; DoesDatabaseExist lets a caller decide whether the create
 * step is needed. Names enter the SQL as backtick-quoted identifiers or escaped string literals.
 */
using System.Data;
using System;
using RENRELOR.MultiCompany.Utils;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RENRELOR.MultiCompany.Data;

public class DatabaseHelperHandler
{
    private readonly DbUniversal _dataAccess;

    public DatabaseHelperHandler(DbUniversal dataAccess)
    {
        _dataAccess = dataAccess;
    }

    /// <summary>
    /// IF NOT EXISTS makes rerunning harmless, but it leaves an existing table's columns as they
    /// are.
    /// </summary>
    public string TablesScript => @" CREATE TABLE IF NOT EXISTS Companies (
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
            DisplayOrder INT(11) NOT NULL DEFAULT 0
        );";

    public bool CreateTables()
    {
        _dataAccess.ExecuteCommand("USE  " + QuoteIdentifier(ServerInfoHandler.DataBaseName) + ";");
        _dataAccess.ExecuteCommand(TablesScript);
        return true;
    }

    public void CreateDatabase()
    {
        _dataAccess.ExecuteCommand("CREATE DATABASE IF NOT EXISTS " + QuoteIdentifier(ServerInfoHandler.DataBaseName));
    }

    public DataTable GetDataTable(string query)
    {
        return _dataAccess.GetDataTable(query);
    }

    public bool DoesDatabaseExist()
    {
        var query = @"
            SELECT COUNT(*)
            FROM INFORMATION_SCHEMA.SCHEMATA
            WHERE SCHEMA_NAME = '" + EscapeLiteral(ServerInfoHandler.DataBaseName) + @"'";

        var result = _dataAccess.ExecuteScalarCommand(query);

        // A null scalar counts as zero, so the method then reports false.
        return (result != null ? Convert.ToInt32(result) : 0) > 0;
    }

    /// <summary>
    /// Wraps the name in backticks and doubles any backtick inside it, so my`db becomes `my``db`.
    /// </summary>
    private static string QuoteIdentifier(string name)
    {
        return "`" + (name ?? string.Empty).Replace("`", "``") + "`";
    }

    /// <summary>
    /// Doubles backslashes and single quotes for use inside a quoted literal, so it's becomes
    /// it''s.
    /// </summary>
    private static string EscapeLiteral(string value)
    {
        return (value ?? string.Empty).Replace("\\", "\\\\").Replace("'", "''");
    }
}
