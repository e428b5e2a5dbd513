/*
 * Reads and writes Company rows in a MySQL Companies table through one connection that the
 * constructor opens and every method then reuses. Reads run a parameterized query, then turn each
 * DataRow into a Company through GetFromDataRow, with GetFromDataTable doing the same for every
 * row of a list. Save picks an INSERT or an UPDATE by its isNew flag; for inserts it first asks
 * GetNextDisplayOrder for the slot after the current highest, and CompanyParameters fills every
 * parameter and may assign a new id. Lookups log errors and return a fallback, while Delete, Save
 * and UpdateCompanyOrderInDb log and rethrow.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.Utils;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RENRELOR.MultiCompany.Business;

public class MultiCompanyProvider : IEntityProvider<Company>, IEntityProvider<Company, string>
{
    /// <summary>
    /// Opened once in the constructor and shared by every query for the provider's lifetime; no
    /// method here closes it.
    /// </summary>
    private MySqlDA _mySqlConnection;

    public MultiCompanyProvider()
    {
        // ServerInfoHandler must already hold the server settings, since they are read once here
        // and never again for this instance.
        _mySqlConnection = new MySqlDA(ServerInfoHandler.User, ServerInfoHandler.Password,
            ServerInfoHandler.DataBaseName, ServerInfoHandler.ServerName,
            ServerInfoHandler.Port, string.Empty);
        _mySqlConnection.Open();
    }

    /// <summary>
    /// Returns true only when at least one row matched the entity's CompanyId, so a company that is
    /// already gone gives false. Errors are logged, then thrown on to the caller.
    /// </summary>
    public bool Delete(Company entity)
    {
        var query = $"DELETE FROM Companies WHERE companyId = @p_companyId;";

        try
        {
            var parameters = new DbParameter[]
            {
                _mySqlConnection.CreateParameter("@p_companyId", entity.CompanyId)
            };

            return _mySqlConnection.ExecuteCommand(query, parameters) > 0;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            throw ex;
        }
    }

    public void Fill(Company Entity)
    {
    }

    /// <summary>
    /// Three outcomes: a mapped Company when the row exists, null when no row matches, and an empty
    /// Company with Guid.Empty as its id when the query throws, so callers should check for both
    /// null and an empty id. A null companyId also ends in the catch, because calling ToString on
    /// it throws inside the try.
    /// </summary>
    public Company Get(string companyId)
    {
        // Every column that an update writes is selected, so the entity can be saved back as is.
        var query = @"SELECT CompanyId, 
                               commercialName,
                               address,
                               postalCode,
                               country,
                               city,
                               email,
                               phoneNumber,
                               maxTerminalNumber,
                               vat, 
                               companyName, 
                               licenceId, 
                               useBackOffice, 
                               useRetail, 
                               useTouch,
                               licenseType, 
                               terminal,
                               displayOrder
                        FROM Companies 
                        Where CompanyId = @p_companyId;";

        try
        {
            var parameters = new DbParameter[]
            {
                _mySqlConnection.CreateParameter("@p_companyId", companyId.ToString())
            };

            DataRow dr = _mySqlConnection.GetDataRow(query, parameters);
            Company entity = null;

            if (dr != null)
            {
                entity = GetFromDataRow(dr);
            }

            return entity;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            return new Company();
        }
    }

    /// <summary>
    /// Same three outcomes as Get, but matches on the vat column and selects only the id, license,
    /// flag, terminal and display columns, so address, contact and commercial name are not read
    /// from the database here.
    /// </summary>
    public Company GetByVat(string vat)
    {
        var query = @"SELECT 
                               companyId, 
                               vat, 
                               companyName, 
                               licenceId, 
                               useBackOffice, 
                               useRetail, 
                               useTouch,
                               licenseType,
                               terminal,
                               displayOrder
                          FROM Companies 
                          WHERE vat = @p_vat;";

        try
        {
            var parameters = new DbParameter[]
            {
                _mySqlConnection.CreateParameter("@p_vat", vat)
            };

            DataRow dr = _mySqlConnection.GetDataRow(query, parameters);
            Company entity = null;

            if (dr != null)
            {
                entity = GetFromDataRow(dr);
            }

            return entity;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            return new Company();
        }
    }

    /// <summary>
    /// Returns companies sorted by DisplayOrder, lowest first. A null table or any error yields an
    /// empty list, so an empty result does not by itself mean the table has no rows.
    /// </summary>
    public List<Company> GetAll()
    {
        try
        {
            string query = @"
            SELECT 
                CompanyId, 
                vat, 
                companyName, 
                commercialName,
                licenceId, 
                useBackOffice, 
                useRetail, 
                useTouch, 
                licenseType,
                terminal,
                address,
                postalCode,
                country,
                city,
                email,
                phoneNumber,
                maxTerminalNumber,
                displayOrder
            FROM Companies
            ORDER BY 
                DisplayOrder ASC";

            var dt = _mySqlConnection.GetDataTable(query);
            return dt != null ? GetFromDataTable(dt) : new List<Company>();
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            return new List<Company>();
        }
    }

    /// <summary>
    /// Returns true whenever the command runs without throwing, so an update whose companyId
    /// matches no row still returns true. Errors, including those from GetNextDisplayOrder, are
    /// logged and rethrown.
    /// </summary>
    public bool Save(Company entity, bool isNew)
    {
        try
        {
            var query = string.Empty;
            int nextOrder;

            if (isNew)
            {
                // Read before the insert so the new company goes after the current highest slot;
                // for example, a table whose largest displayOrder is 4 gives 5.
                nextOrder = GetNextDisplayOrder();
                query = @"
                    INSERT INTO Companies(
                        companyId, 
                        vat, 
                        companyName,
                        commercialName,
                        address,
                        postalCode,
                        country,
                        city,
                        email,
                        phoneNumber,
                        licenceId,  
                        useBackOffice, 
                        useRetail, 
                        useTouch, 
                        licenseType, 
                        terminal,
                        maxTerminalNumber, 
                        displayOrder
                    ) 
                    VALUES (
                        @p_companyId, 
                        @p_vat, 
                        @p_companyName, 
                        @p_commercialName, 
                        @p_address, 
                        @p_postalCode, 
                        @p_country, 
                        @p_city, 
                        @p_email, 
                        @p_phoneNumber, 
                        @p_licenceId, 
                        @p_useBackOffice, 
                        @p_useRetail, 
                        @p_useTouch, 
                        @p_licenseType, 
                        @p_terminal, 
                        @p_maxTerminalNumber,
                        @p_displayOrder
                    );
                ";
                // Must be set before CompanyParameters runs below, because that is where the
                // @p_displayOrder value is taken from the entity; the caller's object also ends up
                // holding the assigned order.
                entity.DisplayOrder = nextOrder;
            }
            else
            {
                // Updates leave vat and licenceId unchanged; only the listed columns are written,
                // on the row picked by companyId.
                query = @"
                    UPDATE Companies 
                    SET
                        companyName = @p_companyName,
                        commercialName = @p_commercialName,
                        address = @p_address,
                        postalCode = @p_postalCode,
                        country = @p_country,
                        city = @p_city,
                        email = @p_email,
                        phoneNumber = @p_phoneNumber,
                        useBackOffice = @p_useBackOffice,
                        useRetail = @p_useRetail,
                        useTouch = @p_useTouch,
                        terminal = @p_terminal,
                        maxTerminalNumber = @p_maxTerminalNumber,
                        licenseType = @p_licenseType, 
                        displayOrder = @p_displayOrder
                    WHERE companyId = @p_companyId;";
            }

            // The parameter array is built here, after DisplayOrder has been set, and for a new
            // entity this call may also assign CompanyId; the UPDATE receives the same full set of
            // parameters as the INSERT.
            _mySqlConnection.ExecuteCommand(query, CompanyParameters(entity, isNew));
            return true;
        }
        catch (Exception e)
        {
            Log.Write(e);
            throw;
        }
    }

    /// <summary>
    /// Builds all eighteen parameters shared by the INSERT and the UPDATE. For a new entity whose
    /// id is Guid.Empty it generates a Guid and writes it back onto the entity, so after Save the
    /// caller can read the id that was stored; a new entity that already carries an id keeps it.
    /// </summary>
    private DbParameter[] CompanyParameters(Company entity, bool isNew)
    {
        if (isNew && entity.CompanyId == Guid.Empty)
        {
            entity.CompanyId = Guid.NewGuid();
        }

        return new[]
        {
            _mySqlConnection.CreateParameter("@p_companyId", entity.CompanyId),
            _mySqlConnection.CreateParameter("@p_vat", entity.Vat),
            _mySqlConnection.CreateParameter("@p_companyName", entity.CompanyName),
            _mySqlConnection.CreateParameter("@p_commercialName", entity.CommercialName),
            _mySqlConnection.CreateParameter("@p_address", entity.Address),
            _mySqlConnection.CreateParameter("@p_postalCode", entity.PostalCode),
            _mySqlConnection.CreateParameter("@p_country", entity.Country),
            _mySqlConnection.CreateParameter("@p_city", entity.City),
            _mySqlConnection.CreateParameter("@p_email", entity.Email),
            _mySqlConnection.CreateParameter("@p_phoneNumber", entity.PhoneNumber),
            _mySqlConnection.CreateParameter("@p_licenceId", entity.LicenseId),
            _mySqlConnection.CreateParameter("@p_useBackOffice", entity.UseBackOffice),
            _mySqlConnection.CreateParameter("@p_useRetail", entity.UseRetail),
            _mySqlConnection.CreateParameter("@p_useTouch", entity.UseTouch),
            _mySqlConnection.CreateParameter("@p_licenseType", entity.LicenseType),
            _mySqlConnection.CreateParameter("@p_terminal", entity.Terminal),
            _mySqlConnection.CreateParameter("@p_maxTerminalNumber", entity.MaxTerminalNumber),
            _mySqlConnection.CreateParameter("@p_displayOrder", entity.DisplayOrder)
        };
    }

    /// <summary>
    /// Maps one row to a Company, using an empty string, false or 0 as the fallback for each field
    /// by its type. A null row gives an empty Company rather than null.
    /// </summary>
    private Company GetFromDataRow(DataRow dr)
    {
        if (dr == null)
        {
            return new Company();
        }

        // The id column is read as text and parsed; any text that does not parse as a Guid leaves
        // CompanyId as Guid.Empty rather than throwing.
        Guid outCompanyId;

        var entity = new Company
        {
            CompanyId = Guid.TryParse(dr.GetValueOrFallback("CompanyId", string.Empty), out outCompanyId) ? outCompanyId : Guid.Empty,
            CompanyName = dr.GetValueOrFallback("CompanyName", string.Empty),
            CommercialName = dr.GetValueOrFallback("CommercialName", string.Empty),
            Address = dr.GetValueOrFallback("Address", string.Empty),
            PostalCode = dr.GetValueOrFallback("PostalCode", string.Empty),
            Country = dr.GetValueOrFallback("Country", string.Empty),
            City = dr.GetValueOrFallback("City", string.Empty),
            Email = dr.GetValueOrFallback("Email", string.Empty),
            PhoneNumber = dr.GetValueOrFallback("PhoneNumber", string.Empty),
            LicenseId = dr.GetValueOrFallback("LicenceId", string.Empty),
            UseBackOffice = dr.GetValueOrFallback("UseBackOffice", false),
            UseRetail = dr.GetValueOrFallback("UseRetail", false),
            UseTouch = dr.GetValueOrFallback("UseTouch", false),
            Vat = dr.GetValueOrFallback("Vat", string.Empty),
            LicenseType = dr.GetValueOrFallback("LicenseType", 0),
            Terminal = dr.GetValueOrFallback("Terminal", 0),
            MaxTerminalNumber = dr.GetValueOrFallback("MaxTerminalNumber", 0),
            DisplayOrder = dr.GetValueOrFallback("DisplayOrder", 0),
        };

        return entity;
    }

    /// <summary>
    /// Maps every row in table order, so the list keeps the query's sort, which for GetAll is
    /// ascending DisplayOrder.
    /// </summary>
    private List<Company> GetFromDataTable(DataTable dt)
    {
        var list = new List<Company>();

        foreach (DataRow dr in dt.Rows)
        {
            Company entity = GetFromDataRow(dr);
            list.Add(entity);
        }

        return list;
    }

    /// <summary>
    /// Writes only DisplayOrder for the matching CompanyId and leaves every other column untouched.
    /// Returns false when no row matches, and logs then rethrows on error; reordering several
    /// companies takes one call per company.
    /// </summary>
    public bool UpdateCompanyOrderInDb(Company entity)
    {
        var query = "UPDATE Companies SET DisplayOrder = @p_displayOrder WHERE CompanyId = @p_companyId;";
        try
        {
            var parameters = new DbParameter[]
            {
                _mySqlConnection.CreateParameter("@p_displayOrder", entity.DisplayOrder),
                _mySqlConnection.CreateParameter("@p_companyId", entity.CompanyId)
            };

            return _mySqlConnection.ExecuteCommand(query, parameters) > 0;
        }
        catch (Exception ex)
        {
            Log.Write(ex);
            throw;
        }
    }

    /// <summary>
    /// IFNULL turns the MAX of an empty table into 0, so the first company gets order 1. There is
    /// no try here, so a failure surfaces in Save's catch.
    /// </summary>
    private int GetNextDisplayOrder()
    {
        var query = "SELECT IFNULL(MAX(displayOrder), 0) + 1 FROM Companies;";

        return Convert.ToInt32(_mySqlConnection.ExecuteScalarCommand(query));
    }
}
