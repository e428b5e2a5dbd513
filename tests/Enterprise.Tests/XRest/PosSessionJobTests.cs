using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using XRest.UI_Dialog;
using PosWindow = XRest.MainWindow;
using CashierFunction = XRest.InjectedFunctions.Cashier;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's session jobs through its own windows, on a new SQLite sales database, from where
    /// MainWindow.Start goes on after the licence check (no licence is made): the login that
    /// MainWindow.SetEmployee opens (UserLoginWT), and a cashier session opened and closed by the
    /// Cashier function's windows (CashierOpeningUI, CashierClosingUI), the controller's buttons
    /// and the table map on what the start leaves, and the plug-ins the start composes and starts.
    /// The dialogs the windows run modally are answered from the main loop, and the messages' texts are kept.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public partial class PosSessionJobTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly List<string> _messages = new List<string>();
        private readonly HashSet<Window> _answered = new HashSet<Window>();
        private readonly uint _answering;
        private readonly string[] _paths = { Constant.PathImage, Constant.PathXml, Constant.PathServerDatabase };
        private readonly string _pages = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "xrest-pages-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _images = Path.Combine(Path.GetTempPath(), "xrest-images-" + Guid.NewGuid().ToString("N"));

        public PosSessionJobTests()
        {
            // A copy of the program's images (036_XRest/images, beside its bin/ folder), where the sale panel writes its
            // buttons' thumbnails, and of its button pages (dbconf), which the sale panel adds its own pages to.
            string program = SalesDatabase.PartFolder("036_XRest");
            PosSaleJobTests.CopyFolder(Path.Combine(program, "images"), _images);
            Constant.PathImage = _images + Path.DirectorySeparatorChar;
            PosSaleJobTests.CopyFolder(Path.Combine(program, "dbconf"), _pages);
            Constant.PathXml = _pages + Path.DirectorySeparatorChar;
            Application.Init();
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            // As Main does: the skin read before any window.
            SkinBO.GetInstance().LoadSkin();
            SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
            _answering = GLib.Timeout.Add(50, AnswerDialogs);
        }

        public void Dispose()
        {
            GLib.Source.Remove(_answering);
            StopStartTimers();
            foreach (Window window in Window.ListToplevels().Where(w => w.Visible))
                window.Destroy();
            _db.Dispose();
            Constant.PathImage = _paths[0];
            Constant.PathXml = _paths[1];
            Constant.PathServerDatabase = _paths[2];
            Directory.Delete(_pages, true);
            Directory.Delete(_images, true);
        }

        /// <summary>
        /// The administrator of a new database has no password: the login makes him set one
        /// (ChangePasswordDG) before anything else. A wrong PIN on the keypad is then refused with
        /// message 2451 and nobody is logged in; his own PIN logs him in, and the next login reads
        /// him back with it.
        /// </summary>
        [Fact]
        public void AdministratorSetsHisPasswordAndLogsInAndAWrongOneIsRefused()
        {
            PosWindow main = StartPos();
            GlobalVars.GlobalEmployeeNumber = 0;

            Assert.True(main.SetEmployee(PosWindow.GetUserOnGlobalListEmployee(1), false, false, true, false));
            UserLoginWT login = UserLoginWT._instance;
            Pin(login, "9999");
            Assert.Equal(0, GlobalVars.GlobalEmployeeNumber);
            Assert.Equal(Localization.Language.Translate(2451), _messages.Last());

            Pin(login, "1234");
            Assert.Equal(1, GlobalVars.GlobalEmployeeNumber);
            Assert.Equal("1", main.labelEmployeeNumber.Text);
            Assert.Equal(Hash.GetHash("1234", Hash.HashType.SHA1), new RalnoRa.Data.UserProvider().Get(1).Password);
            Assert.False(login.Visible, string.Join("|", _messages));
        }

        /// <summary>
        /// The Cashier function's opening (parameter 1) opens the chosen cashier with the amount
        /// typed over its working capital; its closing (5) declares the cash counted. The ledger
        /// holds the opening of 60.00 and the closing of the session's balance, 60.00; the closed
        /// session keeps that balance and, under its own key, the 55.00 declared in cash.
        /// </summary>
        [Fact]
        public void CashierSessionIsOpenedAndClosedWithItsTotals()
        {
            new RalnoRa.Data.BusinessAccountProvider().Save(new BusinessAccount
            {
                Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, WorkingCapital = 50m
            }, true);
            PosWindow main = StartPos();
            CashierFunction cashier = main.InjectedFunctions.Select(f => f.Value).OfType<CashierFunction>().Single();
            Assert.True(cashier.GetFunctionProperties().CanExecute());

            cashier.ExecuteFunction(ItemsSelectionWT.GetInstance(), "1");
            CashierOpeningUI opening = Window.ListToplevels().OfType<CashierOpeningUI>().Single(w => w.Visible);
            Widgets(opening).OfType<ComboBoxXD>().First().Active = 0;
            Widgets(opening).OfType<EntryXD>().Single(e => e.Text == 50m.ToString("N2")).Text = "60";
            opening.FormButtonOK.Click();
            var sessions = new RalnoRa.Data.CashierAccountSessionProvider();
            Assert.True(sessions.IsOpenCashier(1, out CashierAccountSession session), string.Join("|", _messages));

            cashier.ExecuteFunction(ItemsSelectionWT.GetInstance(), "5");
            CashierClosingUI closing = Window.ListToplevels().OfType<CashierClosingUI>().Single(w => w.Visible);
            Widgets(closing).OfType<ComboBoxXD>().First().Active = 0;
            Widgets(closing).OfType<EntryXD>().First(e => e.Sensitive && e.IsEditable).Text = "55";
            closing.FormButtonOK.Click();

            Assert.False(sessions.IsOpenCashier(1), string.Join("|", _messages));
            Assert.Equal(2, _messages.Count(m => m == Localization.Language.Translate(10160)));
            Assert.Equal(60m, Ledger(CashierMovementType.Opening));
            Assert.Equal(60m, Ledger(CashierMovementType.Closing));
            Assert.Equal(60m, sessions.Get(session.Guid).Balance);
            Assert.Equal(55m, new RalnoRa.Data.CashierAccountSessionDeclarationProvider().GetTotalDeclaredInSessionByPaymentGroup(session.Guid, PaymentTypeGroup.Cash));
        }

        /// <summary>
        /// The start leaves the sale panel on the terminal's initial page, which the controller's
        /// buttons act on: Employees asks it for the employees' page (1001, which the shipped pages
        /// lack: message 2205) and Home for the initial page; a table touched on the table map
        /// (Boards) is opened on the main window.
        /// </summary>
        [Fact]
        public void StartLeavesTheSalePanelThatTheControllerAndTheTableMapUse()
        {
            GLib.UnhandledExceptionHandler caught = e => { _messages.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                PosWindow main = StartPos();
                // The controller's touch areas in the order MainWindow puts them: Boards, Employees, Home, ...
                List<EventBox> controller = Widgets(main.fixedController).OfType<EventBox>().ToList();
                Press(controller[1]);
                Press(controller[2]);
                Assert.Equal(GlobalVars.GlobalInitialPageNumber, main.GetPageNumber());
                Press(controller[0]);
                Widgets(TablesDG.Instance.Dialog).OfType<ButtonBoardWT>().First(b => b.Number == 2).Click();
                Assert.Equal(2, GlobalVars.GlobalBoardNumber);
                Assert.Equal(new[] { Localization.Language.Translate(2205) }, _messages);
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
        }

        /// <summary>
        /// The IfThenPay plug-in (021) in plugins/ beside the POS is composed at its start and its
        /// entry point started (Init); without the licence module it adds no reference service.
        /// </summary>
        [Fact]
        public void PluginInPluginsIsStartedByTheStart()
        {
            // The program's folder, where it is started from.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy("RalnoRaIfThenPay.dll", Path.Combine(Directory.CreateDirectory("plugins").FullName, "RalnoRaIfThenPay.dll"));
            try
            {
                var main = new PosWindow(new SplashDG());
                main.Start();
                // The composition runs on a thread of its own.
                var entryPoints = typeof(PosWindow).GetField("entryPoints", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                Lazy<RalnoRa.Plugins.IXDEntryPoint> started = null;
                for (int wait = 0; wait < 600 && started == null; wait++, System.Threading.Thread.Sleep(100))
                    started = ((IEnumerable<Lazy<RalnoRa.Plugins.IXDEntryPoint>>)entryPoints.GetValue(main))?.FirstOrDefault(e => e.IsValueCreated);
                Assert.Equal("RalnoRa.IfThenPay.EntryPoint", started?.Value.GetType().FullName);
                Assert.DoesNotContain(GlobalVars.GlobalListMBReferenceService, service => service.GetType().FullName == "RalnoRa.IfThenPay.IfThenPay");
            }
            finally
            {
                Directory.Delete("plugins", true);
                Environment.CurrentDirectory = current;
            }
        }

        /// <summary>
        /// The POS as MainWindow.Start leaves it without a licence (the licence screen shown), then
        /// the rest of the start that it runs behind the check.
        /// </summary>
        internal static PosWindow StartPos()
        {
            var main = new PosWindow(new SplashDG());
            main.Start();
            Assert.Contains(Window.ListToplevels(), w => w is LicenseUI && w.Visible);
            typeof(PosWindow).GetMethod("StartLicensed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(main, null);
            return main;
        }

        /// <summary>The timers that the start set going stop with the test: the configuration check, the print system and the app tasks.</summary>
        internal static void StopStartTimers()
        {
            PosWindow.timerConfigCheck?.Stop();
            PosWindow.timerPrintSystem?.Stop();
            PosWindow.AppTaskManager?.Stop();
        }

        /// <summary>A finger on the widget.</summary>
        private static void Press(Widget widget)
        {
            Gdk.Event press = Gdk.EventHelper.New(Gdk.EventType.ButtonPress);
            System.Runtime.InteropServices.Marshal.WriteIntPtr(press.Handle, IntPtr.Size, widget.GdkWindow.Handle); // GdkEventAny.window
            widget.ProcessEvent(press);
        }

        private decimal Ledger(CashierMovementType movement)
        {
            return Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT SUM(Amount) FROM BusinessAccountLedger WHERE BusinessAccountId = 1 AND MovementType = @p_movement;",
                _db.Context.CreateParameter("@p_movement", (int)movement)));
        }

        private void Pin(UserLoginWT login, string pin)
        {
            List<Widget> widgets = Widgets(login);
            foreach (char digit in pin)
                widgets.OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
            OkButton(login).Click();
        }

        /// <summary>
        /// Each dialog the POS runs is answered once, from an idle call of its own, so that a dialog
        /// it opens in turn is answered too: the forced password change sets 1234, a message is
        /// read and closed with its button.
        /// </summary>
        private bool AnswerDialogs()
        {
            foreach (Window window in Window.ListToplevels().Where(w => w.Visible && !_answered.Contains(w)))
            {
                if (window is ChangePasswordDG change)
                {
                    _answered.Add(window);
                    Later(() =>
                    {
                        List<EntryXD> entries = Widgets(change).OfType<EntryXD>().ToList();
                        entries[1].Text = entries[2].Text = "1234";
                        OkButton(change).Click();
                    });
                }
                else if (window.GetType() == typeof(Dialog))
                {
                    _answered.Add(window);
                    Later(() =>
                    {
                        List<Widget> widgets = Widgets(window);
                        _messages.Add(widgets.OfType<Label>().Select(l => l.Text).Last(t => !string.IsNullOrEmpty(t)));
                        widgets.OfType<XDctrButtonWT>().First().Click();
                    });
                }
            }
            return true;
        }

        private void Later(System.Action answer)
        {
            GLib.Idle.Add(() =>
            {
                try
                {
                    answer();
                }
                catch (Exception e)
                {
                    _messages.Add(e.ToString());
                }
                return false;
            });
        }

        private static XDctrButtonWT OkButton(Widget window)
        {
            return Widgets(window).OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.Ok && b.Text.Trim() == Localization.Language.Translate(22));
        }

        private static List<Widget> Widgets(Widget widget)
        {
            var found = new List<Widget> { widget };
            if (widget is Container container)
                foreach (Widget child in container.AllChildren)
                    found.AddRange(Widgets(child));
            return found;
        }
    }
}
