using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's start as its start screen (StartupView) runs it through StartupViewModel
    /// and StartupPresenter: on a first run the language and a SQLite database are chosen and
    /// saved, and the start then stops at the licence: without a licence file it goes back to the
    /// first steps, with a file that is no valid licence it shows the licence error; in both cases
    /// no database is opened and no login is offered.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackOfficeStartJobTests
    {
        [Fact]
        public void TheStartOnSqliteStopsWithoutAValidLicence()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gc-start-" + Guid.NewGuid().ToString("N"))).FullName + Path.DirectorySeparatorChar;
            // The start changes the settings, the licence and the language the whole process
            // shares: they are put back as they were for the tests that follow.
            var shared = new[] { typeof(Constant), typeof(IniFile), typeof(SolroMex), typeof(Localization), typeof(GlobalVars) }
                .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Where(f => !f.IsLiteral && !f.IsInitOnly)
                .Select(f => (field: f, value: f.GetValue(null))).ToList();
            StartupViewModel start = null;
            try
            {
                Constant.PathConfig = Constant.PathLicense = Constant.PathLog = folder;
                IniFile.LoadDefaultValues();
                Localization.Language = new Languages("EN");
                Db.CurrentDatabase = null;

                start = new StartupViewModel();
                start.InitLanguage();
                start.InitializeApplication();
                Assert.True(SpinWait.SpinUntil(() => start.IsConfigLanguageVisible, 20000));
                Assert.Equal(0, start.SplashCurrentCount);

                // The first steps: the language, then a SQLite database; saving starts again.
                start.Language = "EN";
                start.DatabaseType = DatabaseType.SQLite;
                start.DatabaseName = folder + "gc.db";
                start.SaveCurrentSettings();
                Assert.True(SpinWait.SpinUntil(() => start.IsConfigLanguageVisible && start.SplashCurrentCount == 2, 20000));
                Assert.True(IniFile.Exists());
                Assert.Equal(DatabaseType.SQLite, IniFile.DbType);
                Assert.Null(Db.CurrentDatabase);

                // A licence chosen that is none: it is copied beside the settings and refused.
                File.WriteAllText(folder + "chosen.lic", "{ \"Signature\": \"not a licence\" }");
                start.LicenseFile = folder + "chosen.lic";
                start.SaveCurrentSettings();
                Assert.True(SpinWait.SpinUntil(() => start.IsLicenseErrorVisible, 20000));
                Assert.True(File.Exists(folder + Constant.LicFile));
                Assert.False(SolroMex.ValidLicense);
                Assert.False(string.IsNullOrEmpty(start.LicenseErrorDetail));
                Assert.Equal(2, start.SplashCurrentCount);
                Assert.False(start.IsLoginVisible);
                Assert.Null(Db.CurrentDatabase);
                Assert.False(File.Exists(folder + "gc.db"));
            }
            finally
            {
                start?.CloseView();
                shared.ForEach(x => x.field.SetValue(null, x.value));
                Directory.Delete(folder, true);
            }
        }
    }
}
