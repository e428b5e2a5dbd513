using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    public partial class PosSessionJobTests
    {
        /// <summary>
        /// Every button of the configuration menu (ConfigUI), as its sections list them, is pressed on the POS
        /// behind the licence screen, with the lists holding a row, and the screen it opens is closed: none throws,
        /// neither in its handler nor later in a Gtk callback (which ends the POS), and none shows a message but the
        /// licence screen and the refusals of what this installation lacks (card series: 213, module: 14124). The
        /// language package is read as Main reads it.
        /// </summary>
        [Fact]
        public void EveryScreenOfTheConfigurationMenuOpensAndCloses()
        {
            File.Copy(Path.Combine(SalesDatabase.PartFolder("036_XRest"), "cfg", LanguageSetup.PackageFile), Path.Combine(Constant.PathConfig, LanguageSetup.PackageFile));
            LanguagePackage package = LanguageSetup.CurrentPackage;
            LanguageSetup.LoadPackage();
            new RalnoRa.Data.PriceTableProvider().Save(new PriceTable { Id = 6, Description = "Happy hour", StartDate = DateTime.Today, EndDate = DateTime.MaxValue }, true);
            new RalnoRa.Data.BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier }, true);
            var faults = new List<string>();
            string[] refusals = { Localization.Language.Translate(213), Localization.Language.Translate(14124) };
            string screen = null;
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(screen + ": " + e.ExceptionObject); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                var main = StartPos();
                var menu = new ConfigUI(main);
                var user = GlobalVars.GlobalListEmployee.Find(u => u.Id == 1);
                foreach (ButtonInfo button in typeof(ConfigUI).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic).Where(m => m.Name.StartsWith("Build") && m.Name.EndsWith("Buttons"))
                    .SelectMany(m => (List<ButtonInfo>)m.Invoke(menu, new object[] { user })))
                {
                    screen = button.Label;
                    List<Window> open = Window.ListToplevels().Where(w => w.Visible).ToList();
                    int messages = _messages.Count;
                    try
                    {
                        button.Command.Execute(menu);
                    }
                    catch (Exception e)
                    {
                        faults.Add(screen + ": " + e);
                    }
                    for (int wait = 0; wait < 10; wait++, System.Threading.Thread.Sleep(50))
                        while (Application.EventsPending())
                            Application.RunIteration();
                    foreach (Window opened in Window.ListToplevels().Where(w => w.Visible && !open.Contains(w)))
                        opened.Destroy();
                    if (screen != Localization.Language.Translate(1077))
                        faults.AddRange(_messages.Skip(messages).Except(refusals).Select(m => screen + " said: " + m));
                }
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
                LanguageSetup.CurrentPackage = package;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }
    }
}
