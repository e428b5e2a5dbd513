using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DalnoTo;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = XRest.MainWindow;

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

        /// <summary>
        /// On the happy hours screen (HappyHourUI) of the started POS, promotion 1 of three is deleted (its question
        /// answered Yes) and a new one saved: it takes id 4 and the others stay as they were. Promotion 3, for terminals 1
        /// to 2, saved with the all-terminals box ticked is stored for all terminals.
        /// </summary>
        [Fact]
        public void HappyHourSavedAfterADeleteTakesAFreeIdAndAllTerminalsIsStored()
        {
            new RalnoRa.Data.PriceTableProvider().Save(new PriceTable { Id = 6, Description = "Happy hour", StartDate = DateTime.Today, EndDate = DateTime.MaxValue }, true);
            var promotions = new HappyHourProvider();
            for (int number = 1; number <= 3; number++)
                promotions.Save(new HappyHourBE { Id = number, Name = "Happy " + number, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(7), StartHour = new DateTime(1900, 1, 1, 17, 0, 0),
                    EndHour = new DateTime(1900, 1, 1, 19, 0, 0), StartTerminal = 1, EndTerminal = 2, Price = 6, WeekDays = WeekDay.All }, true);
            PosWindow main = StartPos();
            GlobalVars.GlobalListHappyHour = promotions.GetAll();
            var screen = new HappyHourUI(main, null);
            var id = Field<EntryXD>(screen, "entryId");

            id.Text = "1";
            screen.FormButtonDelete.Click();
            Field<EntryXD>(screen, "entryDescription").Text = "Evening";
            Field<ComboBox>(screen, "comboPriceLine").Active = Field<List<PriceTable>>(screen, "_priceTableList").FindIndex(t => t.Id == 6);
            screen.FormButtonSave.Click();
            Assert.Equal(new[] { "2 Happy 2", "3 Happy 3", "4 Evening" }, promotions.GetAll().Select(h => h.Id + " " + h.Name).OrderBy(h => h));

            id.Text = "3";
            Field<CheckButton>(screen, "checkAllTerminals").Active = true;
            screen.FormButtonSave.Click();
            Assert.Equal((1, int.MaxValue), (promotions.Get(3).StartTerminal, promotions.Get(3).EndTerminal));
            screen.Destroy();
        }

        /// <summary>
        /// On the second screen's settings (SecondScreenConfigUI, opened from a terminal's screen) of the started POS, the
        /// timeout emptied and Save pressed: the save-failed message (14312) is shown, and nothing throws (which ends the POS).
        /// </summary>
        [Fact]
        public void SecondScreenSettingsSavedWithAnEmptyTimeoutShowTheSaveFailedMessage()
        {
            var screen = new SecondScreenConfigUI(StartPos());
            Field<EntryXD>(screen, "timeoutEntry").Text = "";
            Exception thrown = Record.Exception(() => Field<XDctrButtonWT>(screen, "saveButton").Click());
            Assert.True(thrown == null && _messages.Contains(Localization.Language.Translate(14312)), thrown + " " + string.Join("|", _messages));
            screen.Destroy();
        }

        /// <summary>
        /// On the item attributes screen (ItemAttributeConfigUI) of the started POS, the name of attribute 1 edited and
        /// another id chosen asks to save (answered Yes): the edit is saved and the attribute chosen is loaded. Its name
        /// edited in turn and attribute 1's row activated on the grid saves it the same way and loads attribute 1 (no Gtk
        /// callback throws, which ends the POS).
        /// </summary>
        [Fact]
        public void ItemAttributeEditedIsSavedWhenAnotherIsChosen()
        {
            foreach (var (number, description, value) in new[] { (1, "Size", "S"), (2, "Colour", "Red") })
            {
                var attribute = new ItemAttribute { Id = number, Name = description, BarcodeDigits = 2 };
                attribute.Values.Add(new ItemAttributeValue { Id = 1, ItemAttributeId = number, Value = value, Order = 1 });
                new ItemAttributeProvider(_db.Context.Clone()).Save(attribute, true);
            }
            var attributes = new ItemAttributeProvider();
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                var screen = new ItemAttributeConfigUI(StartPos());
                var id = Field<SpinButton>(screen, "_spId");
                var name = Field<EntryXD>(screen, "_txtDescription");
                id.Value = 1;
                // Typed in the name's field, which keeps the focus.
                name.GrabFocus();
                name.Text = "Sizes";
                id.Value = 2;
                Assert.Equal(("Sizes", "Colour"), (attributes.Get(1).Name, name.Text));

                name.Text = "Colours";
                var grid = Field<DataGridList<ItemAttribute>>(screen, "_grid");
                var row = new TreePath(grid.DocumentList.FindIndex(a => a.Id == 1).ToString());
                grid.TreeView.SetCursor(row, null, false);
                grid.TreeView.ActivateRow(row, grid.TreeView.Columns[0]);
                Assert.Equal(("Colours", "Sizes", 1), (attributes.Get(2).Name, name.Text, id.ValueAsInt));
                screen.Destroy();
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
        }
    }
}
