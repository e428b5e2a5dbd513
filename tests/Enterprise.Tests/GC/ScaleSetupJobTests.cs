using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Scales;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The set-up of a Ruby Maxima scale installation as the back office runs it: the driver asks
    /// for its configuration (RubyMaxima.Config), the main window answers with the scales screen
    /// (ConfigureScalesViewModel) over the settings it is handed, and the dialog's accept gives the
    /// edited settings back to the driver, which stores them for the scale.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ScaleSetupJobTests
    {
        [Fact]
        public void TheSectionsSetUpOnTheScreenAreStoredForTheScale()
        {
            ConfigureScalesViewModel screen = null;
            Action<ConfigureScalesViewModel> edit = null;
            EventHandler<RubyMaximaConfigEventArgs> mainWindow = (s, e) =>
            {
                screen = new ConfigureScalesViewModel(e.Settings, e.GenericScaleSettings);
                edit(screen);
                e.Settings = screen.ScalesConfiguration;
                e.Handled = true;
            };
            try
            {
                using (new SalesDatabase())
                {
                    GlobalVars.RubyMaximaConfigRequest += mainWindow;
                    var driver = new RubyMaxima();
                    var scale = Guid.NewGuid();

                    edit = s =>
                    {
                        Assert.Equal(new[] { 0 }, s.Sections.Select(x => x.SectionNumber));
                        s.ScalesConfiguration.IP = "127.0.0.1";
                        s.NewSection(false);
                        s.SetItemGroupsToSection(7, "Fruit");
                        s.SetItemGroupsToSection(8, "Bread");
                        s.RemoveItemGroupsFromSection(new KeyValuePair<int, string>(8, "Bread"));
                    };
                    Assert.True(driver.Config(scale).Success);

                    var stored = new GenericScaleSettings { IdDriver = "RubyMaxima", ScaleGuid = scale };
                    Assert.True(new ConfigProvider().Get(stored));
                    var settings = new ScaleConfiguration();
                    Assert.True(settings.Deserialize(stored.Data));
                    Assert.Equal("127.0.0.1", settings.IP);
                    Assert.Equal(new[] { 0, 1 }, settings.ListSections.Select(x => x.SectionNumber));
                    Assert.Equal(new[] { 7 }, settings.ListSections[1].ItemGroups.Keys);

                    edit = s =>
                    {
                        Assert.Equal(0, s.SelectedSection.SectionNumber);
                        s.RemoveSection();
                        Assert.Equal(1, s.SelectedSection.SectionNumber);
                    };
                    Assert.True(driver.Config(scale).Success);
                    Assert.Equal(new[] { 1 }, driver.ScalesSettings[scale].ListSections.Select(x => x.SectionNumber));
                }
            }
            finally
            {
                GlobalVars.RubyMaximaConfigRequest -= mainWindow;
            }
        }
    }
}
