using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RENRELOR.MultiCompany.Business;
using RENRELOR.MultiCompany.Data;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.Utils;
using Xunit;

namespace Enterprise.Tests.MultiCompany
{
    /// <summary>
    /// The Companies database of the multi-company launcher (020) on MariaDB: created as the start's view model does,
    /// brought to version 1.0 by its migration, then two companies added, reordered and one removed.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CompaniesDatabaseTests
    {
        [Fact]
        public void CompaniesAreAddedReorderedAndRemoved()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            ServerInfoHandler.ServerName = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            ServerInfoHandler.Port = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            ServerInfoHandler.User = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            ServerInfoHandler.Password = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            ServerInfoHandler.DataBaseName = "companies_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var db = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, ServerInfoHandler.DataBaseName, ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
            var server = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, "information_schema", ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
            server.Open();
            try
            {
                // As the start's view model does (it holds WPF commands, so it does not load under Mono).
                var helper = new DatabaseHelperHandler(server);
                Assert.False(helper.DoesDatabaseExist());
                helper.CreateDatabase();
                db.Open();
                Assert.True(new DatabaseHelperHandler(db).CreateTables());
                new MigrationManager(db).ApplyPendingMigrations();
                Assert.Equal("1.0", db.ExecuteScalarCommand("SELECT VersionNumber FROM Version").ToString());

                var provider = new MultiCompanyProvider();
                var first = new Company { CompanyName = "First", Vat = "500000001", LicenseId = "L1", Terminal = 1 };
                var second = new Company { CompanyName = "Second", Vat = "500000002", LicenseId = "L2", Terminal = 1 };
                Assert.True(provider.Save(first, true));
                Assert.True(provider.Save(second, true));
                Assert.Equal(new[] { "First", "Second" }, provider.GetAll().OrderBy(c => c.DisplayOrder).Select(c => c.CompanyName));

                Company[] companies = provider.GetAll().ToArray();
                foreach (Company company in companies)
                {
                    company.DisplayOrder = company.CompanyName == "First" ? 2 : 1;
                    Assert.True(provider.UpdateCompanyOrderInDb(company));
                }
                Assert.Equal(new[] { "Second", "First" }, provider.GetAll().OrderBy(c => c.DisplayOrder).Select(c => c.CompanyName));

                Assert.True(provider.Delete(companies.Single(c => c.CompanyName == "First")));
                Assert.Equal("Second", provider.GetAll().Single().CompanyName);
            }
            finally
            {
                server.ExecuteCommand("DROP DATABASE IF EXISTS `" + ServerInfoHandler.DataBaseName + "`");
            }
        }
    }
}
