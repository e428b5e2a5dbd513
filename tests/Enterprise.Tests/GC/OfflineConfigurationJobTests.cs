using System;
using System.Collections.Generic;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The ribbon's offline configuration screen (OfflineConfigurationViewModel) on the MariaDB server of the tests
    /// standing for this machine's server: the connection test, the save of the connection (the terminal's ini file)
    /// and of the terminal's offline series, and the making of the offline copy the screen waits for.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class OfflineConfigurationJobTests
    {
        [Fact]
        public void TheScreenSavesTheOfflineConnectionAndMakesTheOfflineCopy()
        {
            if (!SalesDatabase.MySqlConfigured()) return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                string offlineName = IniFile.DbName + "_offline";
                try
                {
                    var screen = new OfflineConfigurationViewModel { Port = IniFile.DbPort, User = IniFile.DbUser, Password = IniFile.DbPassword + "-wrong" };
                    Assert.Equal(IniFile.Terminal, screen.Terminal.Id);
                    Assert.False(screen.TestConnection());
                    screen.Password = IniFile.DbPassword;
                    Assert.True(screen.TestConnection());

                    if (screen.Terminal.TerminalMisc == null)
                        screen.Terminal.TerminalMisc = new TerminalMisc();
                    screen.Terminal.TerminalMisc.ListOfflineSeries = new List<int> { 9 };
                    Assert.True(screen.Save());
                    IniFile.OfflineDbPassword = null;
                    IniFile.Load();
                    Assert.Equal(IniFile.DbPassword, IniFile.OfflineDbPassword);
                    Assert.True(new TerminalProvider().Get(IniFile.Terminal).HasOfflineSeries);

                    using (var ended = new ManualResetEventSlim())
                    {
                        screen.ProgressBarImportCloseRequest += (sender, e) => ended.Set();
                        screen.InitializeOfflineDataBase();
                        Assert.True(ended.Wait(TimeSpan.FromMinutes(3)));
                    }
                    var offline = new DbUniversal(DatabaseType.MySql, IniFile.DbUser, IniFile.DbPassword, offlineName, "localhost", IniFile.DbPort, IniFile.DbExtraOptions, IniFile.DbDriver);
                    offline.Open();
                    Assert.Equal(2L, Convert.ToInt64(offline.GetDataTable("SELECT COUNT(*) FROM Items WHERE KeyId IN ('A', 'B')").Rows[0][0]));
                    offline.Close();
                }
                finally
                {
                    db.Context.ExecuteCommand("DROP DATABASE IF EXISTS `" + offlineName + "`;");
                }
            }
        }
    }
}
