using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRestTray
{
    [Collection(CoreSettingsCollection.Name)]
    public class TimedScriptScheduleTests
    {
        /// <summary>
        /// The tray tool's job on a database of its own: a script added in the Config window as
        /// "repeatedly, every 60 seconds" is written to config.xml and run at once by the core
        /// (TimedScriptBE through ScriptHost.StartForTray); deleting it leaves config.xml empty.
        /// </summary>
        [Fact]
        public void ScriptAddedInConfigWindowIsSavedRunAndRemoved()
        {
            InToolFolder((root, bin) =>
            {
                string marker = Path.Combine(root, "ran.txt");
                string script = Path.Combine(Directory.CreateDirectory(Path.Combine(root, "scripts")).FullName, "mark.cs");
                File.WriteAllText(script, "public class Mark { public static void Execute(ScriptHost host) { System.IO.File.AppendAllText(@\""
                    + marker + "\", Db.CurrentDatabase.GetDataTable(\"SELECT KeyId FROM Items WHERE KeyId = 'A'\").Rows[0][0] + \";\"); } }");

                var window = new BriroTraDg();
                var form = (Fixed)window.Child;
                var entries = form.Children.OfType<Entry>().ToArray();
                var combos = form.Children.OfType<ComboBox>().ToArray();
                var buttons = form.Children.OfType<Button>().Where(b => !(b is CheckButton)).ToArray();
                entries[0].Text = script;
                combos[0].Active = 2;  // repeatedly
                entries[2].Text = "60";
                combos[1].Active = 0;  // seconds
                buttons[1].Click();

                var saved = XElement.Load(Path.Combine(bin, "config.xml")).Elements("script").Single();
                Assert.Equal("2", saved.Element("type").Value);
                Assert.Equal(script, saved.Element("path").Value);
                Assert.Equal("0", saved.Element("frequencyunit").Value);
                Assert.Equal("60", saved.Element("frequency").Value);
                for (int i = 0; i < 600 && !File.Exists(marker); i++)
                    Thread.Sleep(100);
                Assert.Equal("A;", File.ReadAllText(marker));

                buttons[2].Click();
                Assert.Empty(XElement.Load(Path.Combine(bin, "config.xml")).Elements("script"));
                window.Destroy();
            });
        }

        /// <summary>
        /// A script added as "daily at 23:00" under a culture whose short time has 12 hours (en-US) is read back at
        /// 23:00 when the Config window opens again.
        /// </summary>
        [Fact]
        public void DailyScriptIsReadBackAtItsHourUnderATwelveHourCulture()
        {
            InToolFolder((root, bin) =>
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                var window = new BriroTraDg();
                var form = (Fixed)window.Child;
                form.Children.OfType<Entry>().First().Text = Path.Combine(root, "nightly.cs");
                form.Children.OfType<ComboBox>().First().Active = 0;  // daily, at the 23:00 shown
                var buttons = form.Children.OfType<Button>().Where(b => !(b is CheckButton)).ToArray();
                buttons[1].Click();

                var again = new BriroTraDg();
                Assert.Equal(23, Assert.Single(Widgets(again).OfType<ScriptItemWT>()).Item.RunAtTime.Hour);

                ((Fixed)again.Child).Children.OfType<Button>().Where(b => !(b is CheckButton)).ElementAt(2).Click();
                buttons[2].Click();
                again.Destroy();
                window.Destroy();
            });
        }

        /// <summary>
        /// A time typed as the hour alone ("12") adds nothing and ends nothing (a Gtk callback that throws ends the tool).
        /// </summary>
        [Fact]
        public void ATimeTypedAsTheHourAloneEndsNothing()
        {
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                InToolFolder((root, bin) =>
                {
                    var window = new BriroTraDg();
                    var form = (Fixed)window.Child;
                    var entries = form.Children.OfType<Entry>().ToArray();
                    entries[0].Text = Path.Combine(root, "noon.cs");
                    entries[1].Text = "12";
                    form.Children.OfType<ComboBox>().First().Active = 0;  // daily
                    form.Children.OfType<Button>().Where(b => !(b is CheckButton)).ElementAt(1).Click();
                    Assert.False(File.Exists(Path.Combine(bin, "config.xml")));
                    window.Destroy();
                });
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }

        /// <summary>
        /// Runs the job (given the installation's folder and its bin/debug) in an installation of the tool of its own, on a
        /// database of its own, from its bin/debug, with blank icons; the culture and working folder are put back and the
        /// installation deleted after it.
        /// </summary>
        private static void InToolFolder(Action<string, string> job)
        {
            string previous = Directory.GetCurrentDirectory();
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            string root = Path.Combine(Path.GetTempPath(), "xrest-tray-" + Guid.NewGuid().ToString("N"));
            using (new SalesDatabase())
            {
                try
                {
                    IniFile.Save(); // the tool reads the test database from cfg/xd.ini
                    string bin = Directory.CreateDirectory(Path.Combine(root, "bin", "debug")).FullName;
                    Application.Init();
                    foreach (string icon in new[] { "skins/Base/system/controls/add.png", "skins/Base/system/controls/delete_r.png", "common/icon/xdrest.ico" })
                    {
                        string file = Path.Combine(root, "images", icon);
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 32, 32).Save(file, "png");
                    }
                    Directory.SetCurrentDirectory(bin);
                    job(root, bin);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(root, true);
                }
            }
        }

        private static IEnumerable<Widget> Widgets(Widget widget) =>
            new[] { widget }.Concat(widget is Container container ? container.Children.SelectMany(Widgets) : Enumerable.Empty<Widget>());
    }
}
