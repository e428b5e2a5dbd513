using System;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Utils;
using RENRELOR.MultiCompany.Business;
using RENRELOR.MultiCompany.Data;
using RENRELOR.MultiCompany.Entities;
using RENRELOR.MultiCompany.Utils;
using RENRELOR.MultiCompany.ViewModel;
using Xunit;

namespace Enterprise.Tests.MultiCompany
{
    /// <summary>
    /// The companies of the multi-company launcher (020) on MariaDB, through the main window's CompanyViewModel: the
    /// Companies database created as the start does and brought to version 1.0, two companies registered as the wizard
    /// finishes (each with its settings file), a third on a taken terminal refused, reordered as the card arrows do,
    /// one edited and one removed.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CompaniesDatabaseTests
    {
        [Fact]
        public void CompaniesAreAddedReorderedAndRemoved()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            UseTestServer();
            var db = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, ServerInfoHandler.DataBaseName, ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
            var server = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, "information_schema", ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
            string pathConfig = Constant.PathConfig;
            Constant.PathConfig = Path.Combine(Path.GetTempPath(), ServerInfoHandler.DataBaseName) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Constant.PathConfig);
            server.Open();
            try
            {
                // As the start's MainViewModel does (it holds WPF events, so it does not load under Mono).
                new DatabaseHelperHandler(server).CreateDatabase();
                db.Open();
                Assert.True(new DatabaseHelperHandler(db).CreateTables());

                var viewModel = new CompanyViewModel();
                Assert.Equal("1.0", db.ExecuteScalarCommand("SELECT VersionNumber FROM Version").ToString());
                foreach (string name in new[] { "First", "Second" })
                {
                    viewModel.ResetViewModel();
                    viewModel.Company = new Company { CompanyName = name, Vat = "50000000" + name.Length, LicenseId = "L" + name, Terminal = 1 };
                    viewModel.IsMySqlSelected = true;
                    viewModel.Server.DataBaseName = "xd_" + name;
                    Assert.True(viewModel.Save());
                }
                viewModel.ResetViewModel();
                viewModel.Company = new Company { CompanyName = "Third", Vat = "500000009", LicenseId = "LFirst", Terminal = 1 };
                Assert.False(viewModel.Save());

                Company first = viewModel.Companies[0], second = viewModel.Companies[1];
                Assert.Equal(new[] { "First", "Second" }, viewModel.Companies.Select(c => c.CompanyName));
                int order = first.DisplayOrder;
                first.DisplayOrder = second.DisplayOrder;
                second.DisplayOrder = order;
                viewModel.SaveCompanyDisplayOrder(first);
                viewModel.SaveCompanyDisplayOrder(second);
                Assert.Equal(new[] { "Second", "First" }, new CompanyViewModel().Companies.Select(c => c.CompanyName));

                viewModel.IsNew = false;
                viewModel.Company = second;
                viewModel.LoadServerConfigFromIniFile();
                Assert.Equal("xd_Second", viewModel.Server.DataBaseName);
                Assert.True(viewModel.IsMySqlSelected);

                viewModel.Company = first;
                Assert.True(viewModel.DeleteCompany());
                Assert.Equal("Second", new CompanyViewModel().Companies.Single().CompanyName);
                Assert.Single(Directory.GetFiles(Constant.PathConfig, "*.ini"));
            }
            finally
            {
                server.ExecuteCommand("DROP DATABASE IF EXISTS `" + ServerInfoHandler.DataBaseName + "`");
                MySqlConnector.MySqlConnection.ClearAllPools();
                Directory.Delete(Constant.PathConfig, true);
                Constant.PathConfig = pathConfig;
            }
        }

        /// <summary>A company's commercial name read back with the companies, so an edit saved from the list keeps it.</summary>
        [Fact]
        public void CommercialNameIsKeptWhenAListedCompanyIsEdited()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            UseTestServer();
            var server = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, "information_schema", ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
            server.Open();
            try
            {
                new DatabaseHelperHandler(server).CreateDatabase();
                var db = new DbUniversal(1, ServerInfoHandler.User, ServerInfoHandler.Password, ServerInfoHandler.DataBaseName, ServerInfoHandler.ServerName, ServerInfoHandler.Port, string.Empty, string.Empty);
                db.Open();
                Assert.True(new DatabaseHelperHandler(db).CreateTables());
                var provider = new MultiCompanyProvider();
                provider.Save(new Company { CompanyName = "Empresa", CommercialName = "Loja", Vat = "500000001", LicenseId = "L1", Terminal = 1 }, true);

                Company listed = provider.GetAll().Single();
                listed.City = "Porto";
                provider.Save(listed, false);
                Assert.Equal("Loja", provider.GetAll().Single().CommercialName);
            }
            finally
            {
                server.ExecuteCommand("DROP DATABASE IF EXISTS `" + ServerInfoHandler.DataBaseName + "`");
                MySqlConnector.MySqlConnection.ClearAllPools();
            }
        }

        /// <summary>The companies' server settings pointed at the test server, on a new Companies database name.</summary>
        private static void UseTestServer()
        {
            ServerInfoHandler.ServerName = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            ServerInfoHandler.Port = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            ServerInfoHandler.User = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            ServerInfoHandler.Password = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            ServerInfoHandler.DataBaseName = "companies_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        }
    }
}
