using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalnoTo;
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
    /// and the table map on what the start leaves, and the plug-ins the start composes and starts;
    /// the screens of the configuration menu and the reports screen on the started POS (series, items,
    /// currencies, two reports in turn) and the day's cashier reports.
    /// The dialogs the windows run modally are answered from the main loop, and the messages' texts are kept.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public partial class PosSessionJobTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly List<string> _messages = new List<string>();
        private readonly HashSet<Window> _answered = new HashSet<Window>();
        private readonly uint _answering;
        private Action<List<Widget>> _request;
        private string _refused;
        private readonly string[] _paths = { Constant.PathImage, Constant.PathXml, Constant.PathServerDatabase, Constant.PathDocLayout };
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
            // What the start posted to the main loop (its licence-date notice) is shown and answered in this test, not
            // run by the next one's database start after the program's folders are given back.
            while (Application.EventsPending())
                Application.RunIteration();
            GLib.Source.Remove(_answering);
            StopStartTimers();
            foreach (Window window in Window.ListToplevels().Where(w => w.Visible))
                window.Destroy();
            _db.Dispose();
            Constant.PathImage = _paths[0];
            Constant.PathXml = _paths[1];
            Constant.PathServerDatabase = _paths[2];
            Constant.PathDocLayout = _paths[3];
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
        /// typed over its working capital; its cash in (2) and cash out (3) move 15.00 in and 5.00 out; a bill of 10.80
        /// (5.90 + 4.90) is paid to it in cash (20.00 given); its closing (5) declares the cash counted. The ledger holds the opening
        /// of 60.00, the sale of 10.80 and the closing of the session's balance, 80.80; the closed session keeps that
        /// balance and, under its own key, the 80.80 declared in cash, both of which the day's cashier reports give; the
        /// movements report names each movement as the ledger holds it, with its cents. The closing ticket (a session
        /// without receipts) is printed on the terminal's CAIXAFECHO printer with the session's movements and its cash declared, with its cents.
        /// </summary>
        [Fact]
        public void CashierSessionWithMovementsAndACashSaleIsClosedWithItsTotals()
        {
            SaveCashier();
            // The terminal's bills are invoice-receipts (type 3, FR, of a new database).
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultDocumentTypeId = 3; UPDATE Items SET RetailPrice1 = 5.9 WHERE KeyId = 'A'; UPDATE Items SET RetailPrice1 = 4.9 WHERE KeyId = 'B';");
            string ticket = PosSaleJobTests.FilePrinter(_pages + "/", "CAIXAFECHO", PrinterUtils.GetPrinterCode(1, "CAIXAFECHO"), "<<DBVAL=BEGIN>>\n[#Amount,10]\n<<DBVAL=END>>\n<<DBVAL=BEGIN>>\nDeclared [#Declared,10]\n<<DBVAL=END>>\n");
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
            foreach (var (movement, amount) in new[] { ("2", "15"), ("3", "5") })
            {
                cashier.ExecuteFunction(ItemsSelectionWT.GetInstance(), movement);
                ManualCashierMovementsUI form = Window.ListToplevels().OfType<ManualCashierMovementsUI>().Single(w => w.Visible);
                Widgets(form).OfType<ComboBoxXD>().First().Active = 0;
                Field<EntryXD>(form, "_valueEntryXD").Text = amount;
                form.FormButtonOK.Click();
                form.FormButtonExit.Click();
            }
            main.itemsSelectionWT.MESA_N("1");
            foreach (string item in new[] { "A", "B" })
                main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), item, main);
            main.itemsSelectionWT.MULTIPAYMENT();

            cashier.ExecuteFunction(ItemsSelectionWT.GetInstance(), "5");
            CashierClosingUI closing = Window.ListToplevels().OfType<CashierClosingUI>().Single(w => w.Visible);
            Widgets(closing).OfType<ComboBoxXD>().First().Active = 0;
            Widgets(closing).OfType<EntryXD>().First(e => e.Sensitive && e.IsEditable).Text = 80.8m.ToString("N2");
            closing.FormButtonOK.Click();

            Assert.False(sessions.IsOpenCashier(1), string.Join("|", _messages));
            Assert.Equal(4, _messages.Count(m => m == Localization.Language.Translate(10160)));
            Assert.Equal(60m, Ledger(CashierMovementType.Opening));
            Assert.Equal(10.8m, Ledger(CashierMovementType.sales));
            Assert.Equal(80.8m, Ledger(CashierMovementType.Closing));
            Assert.Equal(80.8m, sessions.Get(session.Guid).Balance);
            string printed = PosSaleJobTests.Printed(ticket);
            Assert.Contains("     10.80", printed);
            // The session's conference: the cash declared, with its cents (SQLite gives the column's first row, no declaration, as a whole 0).
            Assert.Contains("Declared      80.80", printed);
            Assert.Equal(80.8m, new RalnoRa.Data.CashierAccountSessionDeclarationProvider().GetTotalDeclaredInSessionByPaymentGroup(session.Guid, PaymentTypeGroup.Cash));
            // The day's cashier reports: the cash of the session against its declaration, and the movements one by one.
            System.Data.DataRow cash = Report(new TotalCashierByPaymentTypeSyvoVan()).Single(r => Convert.ToDecimal(r["Declared"]) == 80.8m);
            Assert.Equal(80.8m, Convert.ToDecimal(cash["Sales"]));
            var movements = new[] { (CashierMovementType.Opening, 60m), (CashierMovementType.Inlet, 15m), (CashierMovementType.Outlet, -5m), (CashierMovementType.sales, 10.8m) };
            Assert.Equal(movements.Select(m => m.Item1.GetEnumDisplayName() + " " + m.Item2.ToString("0.00")),
                Report(new CashierMovementsSyvoVan()).Select(r => r["MovTypeDescription"] + " " + Convert.ToDecimal(r["MovValue"]).ToString("0.00")));
        }

        /// <summary>
        /// On cashier 1, the terminal's own, opened with 60.00, 5.00 typed on the keypad of the cash machine's payment (CASHMACHINEPAYMENT) and paid
        /// out by the machine is booked as the cashier's cash out of 5.00.
        /// </summary>
        [Fact]
        public void CashMachinePaymentIsBookedAsTheCashiersCashOut()
        {
            SaveCashier();
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultAccountId = 1;");
            PosWindow main = StartPos();
            CashierFunction cashier = main.InjectedFunctions.Select(f => f.Value).OfType<CashierFunction>().Single();
            cashier.ExecuteFunction(ItemsSelectionWT.GetInstance(), "1");
            CashierOpeningUI opening = Window.ListToplevels().OfType<CashierOpeningUI>().Single(w => w.Visible);
            Widgets(opening).OfType<ComboBoxXD>().First().Active = 0;
            Widgets(opening).OfType<EntryXD>().Single(e => e.Text == 50m.ToString("N2")).Text = "60";
            opening.FormButtonOK.Click();
            RalnoRa.ICashMachine previous = RalnoRa.Business.CashMachine.Current;
            GLib.UnhandledExceptionHandler caught = e => { _messages.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                RalnoRa.Business.CashMachine.Current = new PayingMachine();
                main.itemsSelectionWT.CASHMACHINEPAYMENT();
                List<Widget> keypad = Widgets(Window.ListToplevels().OfType<MacEmployeeKeyboardWT>().Single(w => w.Visible));
                foreach (string key in new[] { "5", "Enter" })
                    keypad.OfType<KeyBoardButton>().First(b => b.Caracter == key).Click();
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
                RalnoRa.Business.CashMachine.Current = previous;
            }

            Assert.True(5m == Ledger(CashierMovementType.Outlet), string.Join("|", _messages));
        }

        /// <summary>A cash machine that pays out what it is asked, answering a moment later as a machine does.</summary>
        private sealed class PayingMachine : RalnoRa.ICashMachine
        {
            public string DriverDescription => "test machine";
            public RalnoRa.Framework.BasicCommand ShowConfigOperation => null;
            public RalnoRa.Framework.BasicCommand CancellationOperation => null;
            public RalnoRa.Framework.BasicCommand StartupOperation => null;
            public RalnoRa.Framework.BasicCommand ShutdownOperation => null;
            public event EventHandler<RalnoRa.PosDevices.ResponseArgs> ResponseReceived;
            public event EventHandler<RalnoRa.PosDevices.CROperationArgs> CashRegisterOperationReceived { add { } remove { } }

            public string RequestSaleWithValue(decimal value, RalnoRa.Data.DbUniversal dbContext = null) => throw new NotSupportedException();

            public string RequestPaymentWithValue(decimal value)
            {
                string id = Guid.NewGuid().ToString();
                System.Threading.Tasks.Task.Delay(100).ContinueWith(t => ResponseReceived?.Invoke(this, new RalnoRa.PosDevices.ResponseArgs { SuccessfullOperation = true, OperationIdentifier = id, TotalPaidOut = value }));
                return id;
            }
        }

        /// <summary>
        /// The card total that the cashier closing prefills (CashierClosingUI, from TefTransactionDetailProvider's totals
        /// per payment type): a card payment of 30.00 that took two TEF transactions counts once.
        /// </summary>
        [Fact]
        public void CardPaymentOfTwoTefTransactionsIsPrefilledOnceAtTheClosing()
        {
            string document = Guid.NewGuid().ToString();
            _db.Context.ExecuteCommand("INSERT INTO CashierAccountSession (StartDate) VALUES (@p_start);", _db.Context.CreateParameter("@p_start", DateTime.Now.AddHours(-1)));
            _db.Context.ExecuteCommand("INSERT INTO BusinessAccountLedger (CreationDate, Amount, PaymentTypeId, DocumentGuid) VALUES (@p_now, 30, 3, @p_doc);",
                _db.Context.CreateParameter("@p_now", DateTime.Now), _db.Context.CreateParameter("@p_doc", document));
            _db.Context.ExecuteCommand("INSERT INTO TefTransactionDetails (DocumentGuid, Amount, PaymentTypeId) VALUES (@p_doc, 10, 3), (@p_doc, 20, 3);", _db.Context.CreateParameter("@p_doc", document));

            var total = Assert.Single(new RalnoRa.Data.TefTransactionDetailProvider(_db.Context).GetTefTotalsByPaymentType());
            Assert.Equal((3, 30m), total);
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
        /// A table chosen while the configuration is not loaded (MainWindow.SetBoardNumber, which loads it then) is opened,
        /// and the configuration loaded.
        /// </summary>
        [Fact]
        public void TableChosenBeforeTheConfigurationIsLoadedIsOpened()
        {
            PosWindow main = StartPos();
            GlobalVars.GlobalXConfigBE = null;

            Assert.True(main.SetBoardNumber(2));
            Assert.Equal(2, GlobalVars.GlobalBoardNumber);
            Assert.NotNull(GlobalVars.GlobalXConfigBE);
        }

        /// <summary>
        /// The database lost (MainWindow's handler of Db.ConnectionRetriesExceeded) asks to go offline or retry; Retry
        /// while the server still refuses the connection asks again, and Retry once it answers ends the questions.
        /// </summary>
        [Fact]
        public void RetryThatFailsToReconnectAsksAgain()
        {
            PosWindow main = StartPos();
            // Only this POS's handler: those of the POS windows of earlier tests stay subscribed to the event.
            var handlers = typeof(RalnoRa.Data.Db).GetField("connectionRetriesExceededHandler", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object subscribed = handlers.GetValue(null);
            var lost = (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), main, "CurrentDatabase_ConnectionRetriesExceeded");
            handlers.SetValue(null, lost);
            RalnoRa.Data.DbUniversal database = RalnoRa.Data.Db.CurrentDatabase;
            // A server that refuses the connection.
            RalnoRa.Data.Db.CurrentDatabase = new RalnoRa.Data.DbUniversal(DbTypes.MYSQL, "root", "", "xd", "127.0.0.1", 1, "");
            string question = Localization.Language.Translate(38606);
            // The questions shown, seen in each turn of the main loop before they are answered.
            var asked = new HashSet<Window>();
            uint seeing = GLib.Idle.Add(() =>
            {
                asked.UnionWith(Window.ListToplevels().Where(w => w.Visible && Widgets(w).OfType<Label>().Any(l => l.Text == question)));
                return true;
            });
            try
            {
                lost(null, EventArgs.Empty);
                for (DateTime until = DateTime.Now.AddSeconds(10); asked.Count == 0 && DateTime.Now < until; )
                    Application.RunIteration();
                RalnoRa.Data.Db.CurrentDatabase = database;
                for (DateTime until = DateTime.Now.AddSeconds(3); DateTime.Now < until; )
                    Application.RunIteration();

                Assert.Equal(2, asked.Count);
                Assert.False(GlobalVars.ShowingOfflineMessage);
            }
            finally
            {
                GLib.Source.Remove(seeing);
                RalnoRa.Data.Db.CurrentDatabase = database;
                handlers.SetValue(null, subscribed);
                GlobalVars.ShowingOfflineMessage = false;
                PosWindow.FCONTA_FLAG = false;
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
        /// The series screen's New asks the new series' code and description through the core's RequestData, which
        /// the POS's message dispatcher shows (DataRequestUI), and saves the series described.
        /// </summary>
        [Fact]
        public void SeriesScreenAsksANewSeriesAndSavesIt()
        {
            PosWindow main = StartPos();
            var series = new XConfigDocumentsSeriesUI(main);
            Widgets(series).OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.New).Click();

            Assert.Contains(new RalnoRa.Data.DocumentSeriesProvider().GetAll(), s => s.Description == "Balcao");
        }

        /// <summary>
        /// A new database has no unit of sale: the item form saves the first item with the unit typed in its combo,
        /// which it creates, and writes the item's stock row in the terminal's warehouse; the next item typed is saved
        /// on that unit, which the form then offers first.
        /// </summary>
        [Fact]
        public void FirstItemIsSavedWithATypedUnitAndItsStock()
        {
            PosWindow main = StartPos();
            var form = new ItemUI(main);
            Field<Entry>(form, "txtKeyId").Text = "CAFE";
            Field<Entry>(form, "txtDescription").Text = "Cafe";
            Field<ComboBoxXD>(form, "_tree").Active = 1;
            Field<ComboBoxXD>(form, "cmbTax").Active = 0;
            Widgets(Field<ComboBoxXD>(form, "cmbUnitOfSale")).OfType<EntryXD>().Single().Text = "Chavena";
            Field<XDctrButtonWT>(form, "buttonSave").Click();

            Assert.Equal("Chavena", new RalnoRa.Data.ItemUnitProvider().Get(new RalnoRa.Data.ItemProvider().Get("CAFE").UnitOfSale)?.Description);
            Assert.Equal(1L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM ItemStock WHERE ItemKeyId = 'CAFE';")));
            Assert.Empty(_messages);

            Field<Entry>(form, "txtKeyId").Text = "CHA";
            Field<Entry>(form, "txtDescription").Text = "Cha";
            Field<ComboBoxXD>(form, "_tree").Active = 1;
            Field<ComboBoxXD>(form, "cmbTax").Active = 0;
            Field<XDctrButtonWT>(form, "buttonSave").Click();

            Assert.Equal("Chavena", new RalnoRa.Data.ItemUnitProvider().Get(new RalnoRa.Data.ItemProvider().Get("CHA").UnitOfSale)?.Description);
        }

        /// <summary>
        /// With the unit Chavena stored, an item saved on the unit typed Cha (a part of that name) is saved on a new unit
        /// Cha, which the form creates.
        /// </summary>
        [Fact]
        public void UnitTypedAsAPartOfAStoredUnitsNameIsCreated()
        {
            new RalnoRa.Data.ItemUnitProvider().Save(new ItemUnitBE { Id = 1, Description = "Chavena", ShortName = "Cha" }, true);
            var form = new ItemUI(StartPos());
            Field<Entry>(form, "txtKeyId").Text = "CHA";
            Field<Entry>(form, "txtDescription").Text = "Cha";
            Field<ComboBoxXD>(form, "_tree").Active = 1;
            Field<ComboBoxXD>(form, "cmbTax").Active = 0;
            Widgets(Field<ComboBoxXD>(form, "cmbUnitOfSale")).OfType<EntryXD>().Single().Text = "Cha";
            Field<XDctrButtonWT>(form, "buttonSave").Click();

            Assert.Equal("Cha", new RalnoRa.Data.ItemUnitProvider().Get(new RalnoRa.Data.ItemProvider().Get("CHA")?.UnitOfSale ?? 0)?.Description);
        }

        /// <summary>
        /// The currencies' form saves a new currency with its date as the form shows it (today).
        /// </summary>
        [Fact]
        public void CurrencyIsSavedWithTheDateTheFormShows()
        {
            var form = new XConfigCurrencyUI(StartPos());
            Field<Entry>(form, "entryCod").Text = "USD";
            Field<Entry>(form, "entryDescription").Text = "Dolar";
            Field<Entry>(form, "entryExchangeValor").Text = "1.1";
            Field<XDctrButtonWT>(form, "buttonSave").Click();

            Assert.Equal(DateTime.Today, new RalnoRa.Data.CurrencyProvider().GetAll().Single(c => c.KeyId == "USD").Date.Date);
        }

        /// <summary>
        /// A currency selected on the currencies' form (its row activated) is kept when the form is closed by the window
        /// manager (its delete event).
        /// </summary>
        [Fact]
        public void CurrencySelectedIsKeptWhenItsFormIsClosed()
        {
            List<DocumentCurrencyBE> currencies = GlobalVars.GlobalCurrencyList;
            try
            {
                var form = new XConfigCurrencyUI(StartPos());
                Field<Entry>(form, "entryCod").Text = "USD";
                Field<Entry>(form, "entryDescription").Text = "Dolar";
                Field<Entry>(form, "entryExchangeValor").Text = "1.1";
                Field<XDctrButtonWT>(form, "buttonSave").Click();
                var grid = Field<DataGridList<DocumentCurrencyBE>>(form, "dataGrid");
                var row = new TreePath(grid.DocumentList.FindIndex(c => c.KeyId == "USD").ToString());
                grid.TreeView.SetCursor(row, null, false);
                grid.TreeView.ActivateRow(row, grid.TreeView.Columns[0]);
                Gdk.Event close = Gdk.EventHelper.New(Gdk.EventType.Delete);
                System.Runtime.InteropServices.Marshal.WriteIntPtr(close.Handle, IntPtr.Size, form.GdkWindow.Handle); // GdkEventAny.window
                form.ProcessEvent(close);

                Assert.Contains(new RalnoRa.Data.CurrencyProvider().GetAll(), c => c.KeyId == "USD");
            }
            finally
            {
                GlobalVars.GlobalCurrencyList = currencies;
            }
        }

        /// <summary>
        /// A detail of a contract item (XConfigItemContractUI) added with its quantity limit left empty is refused with a
        /// message, not added.
        /// </summary>
        [Fact]
        public void ContractDetailWithAnEmptyLimitIsRefused()
        {
            var item = new ItemBE { KeyId = "CONTRATO" };
            var form = new XConfigItemContractUI(StartPos(), item);
            Field<Entry>(form, "TextItemContractDetailKeyId").Text = "CAFE";
            Field<Entry>(form, "TextItemContractDetailMaxQuantity").Text = "";
            Field<XDctrButtonWT>(form, "AddDetailButton").Click();

            Assert.Empty(form.Item.ItemContractDetails ?? new List<ItemContractDetail>());
            Assert.Contains(Localization.Language.Translate(44347), _messages);
        }

        /// <summary>
        /// Two reports with rows shown one after the other on one reports screen (the items list, then the sales by
        /// hour of the day): the second report's rows are shown under its own columns.
        /// </summary>
        [Fact]
        public void SecondReportIsShownOnTheReportsScreen()
        {
            var screen = new SyvoVansViewUI(StartPos());
            var grid = Field<XDctrGridViewReport>(screen, "_grid");
            foreach (Type report in new[] { typeof(ItemListSyvoVan), typeof(TopRegistryOpenHoursSyvoVan) })
            {
                typeof(SyvoVansViewUI).GetMethod("ShowReport", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .Invoke(screen, new object[] { SyvoVans.GetReport(report) });
                // The report runs off the main loop; the grid is put back with its rows.
                for (int wait = 0; wait < 100 && grid.Parent == null; wait++, System.Threading.Thread.Sleep(100))
                    while (Application.EventsPending())
                        Application.RunIteration();
            }

            Assert.Contains(grid.Columns, c => c.GridField == "HourRange");
            Assert.True(grid.HasVisibleRows, string.Join("|", _messages));
        }

        /// <summary>
        /// The terminals screen of the configuration menu (TerminalUI) saves this terminal on a new database: its
        /// warehouse combo offers the warehouse the database has, which the terminal keeps, and its new description is
        /// stored.
        /// </summary>
        [Fact]
        public void TerminalIsSavedOnANewDatabase()
        {
            var screen = new TerminalUI(StartPos());
            Field<XDctrTextWT>(screen, "txtDescription").Text = "Bar";
            Field<XDctrButtonWT>(screen, "buttonSave").Click();

            TerminalBE terminal = new RalnoRa.Data.TerminalProvider().Get(1);
            Assert.True(terminal.Description == "Bar", string.Join("|", _messages));
            Assert.Equal(1, terminal.DefaultWarehouseId);
        }

        /// <summary>
        /// On the terminals screen, a second terminal saved from this one keeps its delivery printers under its own
        /// number (2), not under this terminal's.
        /// </summary>
        [Fact]
        public void OtherTerminalKeepsItsDeliveryPrintersUnderItsNumber()
        {
            var screen = new TerminalUI(StartPos());
            Field<SpinButton>(screen, "txtTerminalId").Value = 2;
            Field<XDctrTextWT>(screen, "txtDescription").Text = "Esplanada";
            Field<XDctrButtonWT>(screen, "buttonSave").Click();

            Assert.True(new RalnoRa.Data.ConfigProvider().Get(new DeliveryPrinterConfig { SecondaryId = "2" }), string.Join("|", _messages));
            Assert.False(new RalnoRa.Data.ConfigProvider().Get(new DeliveryPrinterConfig { SecondaryId = "1" }));
        }

        /// <summary>
        /// On the terminals screen, the number of a terminal not yet stored typed in shows a blank terminal of that
        /// number to fill in (no message 4101).
        /// </summary>
        [Fact]
        public void UnstoredTerminalNumberShowsABlankTerminal()
        {
            var screen = new TerminalUI(StartPos());
            Field<SpinButton>(screen, "txtTerminalId").Value = 2;

            Assert.True(_messages.Count == 0, string.Join("|", _messages));
            Assert.Equal(2, Field<TerminalBE>(screen, "_terminal").Id);
            Assert.Equal("", Field<XDctrTextWT>(screen, "txtDescription").Text);
        }

        /// <summary>
        /// The AnotaAi settings of the terminals screen's second terminal (AnotaAiConfigUI), confirmed unchanged on this
        /// one, keep that terminal's access key (the restart it then offers is refused).
        /// </summary>
        [Fact]
        public void AnotaAiSettingsOfAnotherTerminalKeepItsAccessKey()
        {
            PosWindow main = StartPos();
            new RalnoRa.Data.ConfigProvider().Save(new RalnoRa.Entities.Brazil.AnotaAi.AnotaAiConfig { SecondaryId = "2", Token = "T2" });
            _refused = "Para terminar o serviço AnotaAi é necessário reniciar a aplicação.\nReiniciar agora?";
            new global::XRest.UI_Forms.Brazil.AnotaAi.AnotaAiConfigUI(main, 2).FormButtonOK.Click();

            var kept = new RalnoRa.Entities.Brazil.AnotaAi.AnotaAiConfig { SecondaryId = "2" };
            new RalnoRa.Data.ConfigProvider().Get(kept);
            Assert.True(kept.Token == "T2", string.Join("|", _messages));
        }

        /// <summary>
        /// The Keeta new payment form (KeetaConfigNewPaymentUI) over payment types whose lowest id is one it leaves out
        /// (mechanism NA): OK keeps the lowest listed payment, the one chosen when it opens.
        /// </summary>
        [Fact]
        public void KeetaNewPaymentKeepsTheLowestListedPayment()
        {
            PosWindow main = StartPos();
            List<PaymentTypeBE> payments = GlobalVars.GlobalListPaymentType;
            GlobalVars.GlobalListPaymentType = new List<PaymentTypeBE> { new PaymentTypeBE { Id = 1, Description = "None", PaymentMechanism = "NA" }, new PaymentTypeBE { Id = 2, Description = "Cash", PaymentMechanism = "NU" } };
            uint answering = Answer<global::XRest.UI_Forms.Brazil.Keeta.KeetaConfigNewPaymentUI>(form =>
            {
                try
                {
                    form.FormButtonOK.Click();
                }
                finally
                {
                    if (form.Visible)
                        form.FormButtonExit.Click();
                }
            });
            try
            {
                var form = new global::XRest.UI_Forms.Brazil.Keeta.KeetaConfigNewPaymentUI(main, new List<RalnoRa.Entities.Brazil.Keeta.KeetaPaymentMatch>());
                Assert.True(form.PaymentMatch?.PaymentId == 2, string.Join("|", _messages));
            }
            finally
            {
                GLib.Source.Remove(answering);
                GlobalVars.GlobalListPaymentType = payments;
            }
        }

        /// <summary>
        /// The POS started as a terminal the database has not stored yet (its second terminal) stores it with its
        /// defaults and starts on it.
        /// </summary>
        [Fact]
        public void StartAsATerminalNotYetStoredStoresIt()
        {
            int terminal = IniFile.Terminal;
            IniFile.Terminal = 2;
            try
            {
                StartPos();
                Assert.Equal(2, IniFile.TerminalConfiguration.Id);
                Assert.NotNull(new RalnoRa.Data.TerminalProvider().Get(2));
            }
            finally
            {
                IniFile.Terminal = terminal;
            }
        }

        /// <summary>
        /// The table zones screen (BoardZoneUI) with three stored zones (tables 1-10, 11-20, 21-30): the middle row's name
        /// cleared and saved deletes that zone and keeps the other two as they were.
        /// </summary>
        [Fact]
        public void ZoneClearedOnTheZonesScreenIsTheOneDeleted()
        {
            var zones = new RalnoRa.Data.Providers.BoardZoneProvider();
            foreach (var (name, first) in new[] { ("Sala", 1), ("Bar", 11), ("Esplanada", 21) })
                zones.Save(new BoardZoneBE { Terminal = 1, Description = name, InitialValue = first, FinalValue = first + 9, AuthorizedEmployees = "", AuthorizedTerminals = "" }, true);
            PosWindow main = StartPos();
            // The zones as the start reads them when it has none yet.
            PosWindow.LoadListBoardZone();
            var screen = new BoardZoneUI(main);
            Widgets(screen).OfType<EntryXD>().Single(e => e.Name == "entryZona1").Text = "";
            screen.FormButtonSave.Click();

            string stored = string.Join(", ", zones.GetAll().Select(z => z.Description + " " + z.InitialValue + "-" + z.FinalValue));
            Assert.True(stored == "Sala 1-10, Esplanada 21-30", stored + " " + string.Join("|", _messages));
        }

        /// <summary>
        /// The cloakroom of card 5 (CloakRoomUI) holding positions 1 and 2: Deliver all, confirmed, gives both back, so the
        /// card holds none.
        /// </summary>
        [Fact]
        public void CloakroomDeliverAllGivesBackEveryPositionOfTheCard()
        {
            var cloakroom = new RalnoRa.Data.Providers.CloakRoomProvider();
            cloakroom.Save(new CloakRoomBE { Id = 1, CardNumber = 5, EmployeeId = 1 }, true);
            cloakroom.Save(new CloakRoomBE { Id = 2, CardNumber = 5, EmployeeId = 1 }, true);
            var screen = new CloakRoomUI(StartPos(), 5);
            Field<XDctrButtonWT>(screen, "buttonDeliverAll").Click();

            Assert.Empty(cloakroom.GetAllForCard(5));
        }

        /// <summary>
        /// Position 1 of card 5 with its cloakroom line (item 9014) on the card: Transfer (CloakRoomManager.CloakTransfer,
        /// as the cloakroom screen's Transfer runs it) to card 6 moves both the position and the line to card 6.
        /// </summary>
        [Fact]
        public void CloakroomTransferMovesThePositionAndItsLineToTheOtherCard()
        {
            StartPos();
            var cloakroom = new RalnoRa.Data.Providers.CloakRoomProvider();
            var cloak = new CloakRoomBE { Id = 1, CardNumber = 5, EmployeeId = 1 };
            cloakroom.Save(cloak, true);
            new RalnoRa.Data.SalesDocumentProvider(_db.Context).DocumentBodyInsert(new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 5, ItemKeyId = "9014", Quantity = 1, RetailPrice = 1, TotalAmount = 1,
                EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
            }, "TmpDocumentsTables");

            Assert.True(new global::XRest.LR_Business.CloakRoomManager(_db.Context).CloakTransfer(cloak, new SaleZoneAreaObjectBE { Id = 6 }));
            Assert.Equal(6L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT SaleZoneAreaObjectId FROM TmpDocumentsTables WHERE ItemKeyId = '9014';")));
            Assert.Single(cloakroom.GetAllForCard(6));
        }

        /// <summary>
        /// Table 4 reserved on the reservation form (MakeReservationDG) from 20.00 to the list's midnight (00.00, after
        /// 23.30) is saved, four hours long.
        /// </summary>
        [Fact]
        public void ReservationEndingAtMidnightIsSavedFourHoursLong()
        {
            PosWindow main = StartPos();
            var form = new MakeReservationDG(new TableReservationDG(main), 4, DateTime.Today.AddDays(2).AddHours(20));
            var finish = Field<ComboBox>(form, "cmbFinishHour");
            string midnight = "00" + System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator + "00";
            for (int i = 0; i < 60 && finish.ActiveText != midnight; i++)
                finish.Active = i;
            Field<ComboBox>(form, "cmbCliente").Active = 0;
            Field<Entry>(form, "txtNumberOfPersons").Text = "2";
            typeof(MakeReservationDG).GetMethod("OnButton1Clicked", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(form, new object[] { null });

            ReservationBE saved = Assert.Single(new RalnoRa.Data.ReservationProvider(_db.Context).GetAll());
            Assert.Equal(TimeSpan.FromHours(4), saved.EndHour - saved.StartHour);
        }

        /// <summary>
        /// The price tables screen (ItemPriceTableUI, in the configuration menu behind its licence module) lists the
        /// table its New saved at 10 %, which is chosen again to edit and then deleted from the list.
        /// </summary>
        [Fact]
        public void PriceTableSavedOnItsScreenIsListedToBeChosenAgain()
        {
            var screen = new ItemPriceTableUI(StartPos());
            var list = Field<DataGridList<PriceTable>>(screen, "grid");
            XDctrButtonWT Button(RalnoRa.Utils.ButtonType type) => Widgets(screen).OfType<XDctrButtonWT>().Single(b => b.ButtonType == type);
            Button(RalnoRa.Utils.ButtonType.NewForm).Click();
            var form = Window.ListToplevels().OfType<ItemPriceTableConfigUI>().Single();
            Field<Entry>(form, "entryDescription").Text = "Staff";
            Field<Entry>(form, "entryDiscount1").Text = "10";
            form.FormButtonOK.Click();

            Assert.Equal("Staff", Assert.Single(list.DocumentList).Description);
            list.SelectedRow = 0;
            Button(RalnoRa.Utils.ButtonType.EditForm).Click();
            Assert.Equal(10m, Field<PriceTable>(Window.ListToplevels().OfType<ItemPriceTableConfigUI>().Single(w => w.Visible), "_priceTable").Discount1);
            Button(RalnoRa.Utils.ButtonType.DeleteForm).Click();
            Assert.Empty(list.DocumentList);
        }

        /// <summary>
        /// On a net price table (its tax included box unticked) item A (23 %) at 10 %, its price typed with the form's Edit
        /// (2.00), is shown as typed when the table is opened again and charged to a customer given the table with the
        /// item's tax, less the 10 %: 2.46, 2.21.
        /// </summary>
        [Fact]
        public void PriceTypedIntoANetPriceTableIsChargedWithTheItemsTax()
        {
            PosWindow main = StartPos();
            var screen = new ItemPriceTableUI(main);
            XDctrButtonWT Button(Widget window, RalnoRa.Utils.ButtonType type) => Widgets(window).OfType<XDctrButtonWT>().Single(b => b.ButtonType == type);
            Button(screen, RalnoRa.Utils.ButtonType.NewForm).Click();
            var form = Window.ListToplevels().OfType<ItemPriceTableConfigUI>().Single();
            Field<Entry>(form, "entryDescription").Text = "Net";
            form.AssignValues();
            PriceTable table = Field<PriceTable>(form, "_priceTable");
            // As the form's Add items adds the items chosen, at the discount its dialog gives.
            new RalnoRa.Business.PriceTableManager().AddItemToPriceTable(table, new[] { GlobalVars.GlobalDictionaryItems["A"] }, 10m, 0m, 0m, 1);
            form.PopulateValues();
            Field<DataGridList<PriceTableItem>>(form, "grid").SelectedRow = 0;
            Button(form, RalnoRa.Utils.ButtonType.Edit).Click();
            List<Widget> keypad = Widgets(Window.ListToplevels().OfType<MacEmployeeKeyboardWT>().Single(w => w.Visible));
            foreach (string key in new[] { "2", "Enter" })
                keypad.OfType<KeyBoardButton>().First(b => b.Caracter == key).Click();
            form.FormButtonOK.Click();

            Field<DataGridList<PriceTable>>(screen, "grid").SelectedRow = 0;
            Button(screen, RalnoRa.Utils.ButtonType.EditForm).Click();
            var reopened = Window.ListToplevels().OfType<ItemPriceTableConfigUI>().Single(w => w.Visible);
            Assert.Equal("2.00", Assert.Single(Field<DataGridList<PriceTableItem>>(reopened, "grid").DocumentList).PriceHolder);

            main.itemsSelectionWT.MESA_N("1");
            GlobalVars.GlobalCustomer = new Entity { KeyId = "C1", PriceLine = table.Id };
            try
            {
                main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), "A", main);
                Assert.Equal(2.21m, Math.Round(main.itemsSelectionWT.documentController.VirtualTotal, 2));
            }
            finally
            {
                // Table 1's order is left on the table: the next POS starts with none waiting.
                GlobalVars.GlobalCustomer = null;
                GlobalVars.GlobalStartRequest = false;
            }
        }

        /// <summary>
        /// Item A's eco tax (ECO, its formula the complement's quantity, at 23 %), edited on the item form's eco-tax tab to 2
        /// charged by volumes, is shown so when the item is opened again and copied so by Duplicate; a sale of A with eco taxes allowed charges it by the
        /// line's volumes, none: no eco-tax line (by unit it is one of 2.46).
        /// </summary>
        [Fact]
        public void EcoTaxEditedToByVolumesIsKeptAndChargedSo()
        {
            new RalnoRa.Data.ItemProvider().Save(new ItemEcoTax { KeyId = "ECO", Description = "Ecovalor", Formula = "[ItemTax]", TaxId = 1 }, true);
            new RalnoRa.Data.ItemComplementProvider().Save(new ItemComplementBE { ItemKeyId = "A", ComplementKeyId = "ECO", ComplementType = ComplementType.EcoTax });
            PosWindow main = StartPos();
            _request = widgets =>
            {
                widgets.OfType<EntryXD>().Last().Text = "2";
                // The type chosen on the combo's list as a finger chooses it.
                ComboBoxXD type = widgets.OfType<ComboBoxXD>().Single();
                PosSaleJobTests.Release(Field<EventBox>(type, "mainEvBox"));
                Field<TreeView>(type, "_tree").SetCursor(new TreePath(((int)EcoTaxCalculationType.CalculateByVolumes).ToString()), null, false);
                PosSaleJobTests.Release(Field<TreeView>(type, "_tree"));
            };
            DataGridList<ItemComplementBE> OpenA(ItemUI form)
            {
                Field<Entry>(form, "txtKeyId").Text = "A";
                form.PopulateItem("A");
                while (Application.EventsPending())
                    Application.RunIteration();
                return Field<DataGridList<ItemComplementBE>>(form, "dataGridItemEcoTax");
            }
            var edited = new ItemUI(main);
            OpenA(edited).SelectedRow = 0;
            Field<XDctrButtonWT>(edited, "btnEditEcoTax").Click();

            ItemComplementBE reopened = Assert.Single(OpenA(new ItemUI(main)).DocumentList);
            Assert.Equal((2m, EcoTaxCalculationType.CalculateByVolumes), (reopened.Quantity, reopened.CalculationType));
            // The item form's Duplicate copies it with its type.
            new RalnoRa.Data.ItemProvider().CopyComplements("A", "B");
            Assert.Equal(EcoTaxCalculationType.CalculateByVolumes, Assert.Single(new RalnoRa.Data.ItemComplementProvider().GetAll("B", ComplementType.EcoTax)).CalculationType);
            GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax = true;
            main.itemsSelectionWT.MESA_N("1");
            main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), "A", main);
            Assert.Equal(new[] { "A" }, main.itemsSelectionWT.documentController.GetList().Select(b => b.ItemKeyId));
            // Table 1's order is left on the table: the next POS starts with none waiting.
            GlobalVars.GlobalStartRequest = false;
        }

        /// <summary>
        /// With eco taxes allowed, a line whose item is not in the catalogue (key Z) is added to table 1's order.
        /// </summary>
        [Fact]
        public void LineOfAnItemNotInTheCatalogueIsAddedWithEcoTaxesAllowed()
        {
            PosWindow main = StartPos();
            GlobalVars.GlobalXConfigBE.OtherConfigurations.AllowSalesWithEcoTax = true;
            main.itemsSelectionWT.MESA_N("1");
            main.itemsSelectionWT.documentController.AddDocumentBody(new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 1, ItemKeyId = "Z", ItemDescription = "Z", Quantity = 1, RetailPrice = 2m,
                EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
            });
            Assert.Equal(new[] { "Z" }, main.itemsSelectionWT.documentController.GetList().Select(b => b.ItemKeyId));
            // Table 1's order is left on the table: the next POS starts with none waiting.
            GlobalVars.GlobalStartRequest = false;
        }

        /// <summary>
        /// After the start the sale panel's header gives the session's date (XConfig's SessionDate of the new database); the
        /// payment mode window, as the payment window's account payment opens it, at its first mode, refuses a due date chosen
        /// on its calendar the day before the session's with message 15027 and takes the day after it.
        /// </summary>
        [Fact]
        public void SessionDateIsShownAfterTheStartAndADueDateBeforeItIsRefused()
        {
            // As a new process has it: an earlier test may have set it.
            GlobalVars.SessionDate = DateTime.MinValue;
            PosWindow main = StartPos();
            DateTime session = new RalnoRa.Data.XConfigProvider().Get(IniFile.ConfigID).SessionDate.Date;
            Assert.StartsWith(session.ToString("dd-MM-yyyy") + " [", main.itemsSelectionWT.labelWorkingDate.Text);

            var mode = new PaymentModeDG(main);
            Widgets(mode).OfType<ComboBoxXD>().Single().Active = 0;
            XDctrButtonWT confirm = Widgets(mode).OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.Confirm);
            foreach (DateTime day in new[] { session.AddDays(-1), session.AddDays(1) })
            {
                // The day picked on the calendar's popup, which a press closes.
                Widgets(Field<XDctrDateCalendarWT>(mode, "calendar")).OfType<ToggleButton>().Single().Click();
                Window popup = Window.ListToplevels().Single(w => w.Name == "XDRest.DateDialogDG" && w.Visible);
                Widgets(popup).OfType<Calendar>().Single().Date = day;
                Press(popup);
                confirm.Click();
            }
            Assert.Equal(new[] { Localization.Language.Translate(15027) }, _messages);
            Assert.Equal(session.AddDays(1), GlobalVars.DueDateInvoice);
            Assert.False(mode.Visible);
        }

        /// <summary>
        /// The day close pressed as the sale panel's FDIA button (ItemsSelectionWT.ButtonClicked), its questions answered
        /// Yes and the exit question 2079 No: the session goes on to the next day, in XConfig and on the panel's header.
        /// </summary>
        [Fact]
        public void DayCloseMovesTheSessionToTheNextDay()
        {
            PosWindow main = StartPos();
            DateTime session = new RalnoRa.Data.XConfigProvider().Get(IniFile.ConfigID).SessionDate.Date;
            _refused = Localization.Language.Translate(2079);

            main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = "FDIA", Parameter = "" }, EventArgs.Empty);
            main.itemsSelectionWT.t.Join();
            while (Application.EventsPending())
                Application.RunIteration();

            Assert.True(session.AddDays(1) == new RalnoRa.Data.XConfigProvider().Get(IniFile.ConfigID).SessionDate.Date, string.Join("|", _messages));
            Assert.StartsWith(session.AddDays(1).ToString("dd-MM-yyyy"), main.itemsSelectionWT.labelWorkingDate.Text);
        }

        /// <summary>
        /// The fiscal menu (BRMenuFiscalDG) of a POS whose bills print on a Daruma fiscal printer: its Cupom Mania button, on
        /// the period of today that the menu opens with, has the printer make its Cupom Mania file and no Nota Fiscal Paulista one.
        /// </summary>
        [Fact]
        public void FiscalMenusCupomManiaButtonMakesThePrintersCupomManiaFile()
        {
            List<XConfigDocumentsPrintersBE> printers = GlobalVars.GlobalListPrintersFCONTA;
            string ecf = Constant.PathECF;
            Constant.PathECF = Path.Combine(_pages, "docECF") + Path.DirectorySeparatorChar;
            GlobalVars.GlobalListPrintersFCONTA = new List<XConfigDocumentsPrintersBE> { new XConfigDocumentsPrintersBE { PrinterDriver = "DARUMAFB" } };
            var menu = new BRMenuFiscalDG("Menu Fiscal", null, DialogFlags.Modal);
            try
            {
                Widgets(menu).OfType<Button>().Single(b => b.Label == "Cupom Mania").Click();
                Assert.True(File.Exists(Constant.PathECF + "CupomMania_DARUMA"), string.Join(",", Directory.GetFiles(Constant.PathECF)));
                Assert.False(File.Exists(Constant.PathECF + "NFPaulista_DARUMA"));
            }
            finally
            {
                menu.Destroy();
                GlobalVars.GlobalListPrintersFCONTA = printers;
                Constant.PathECF = ecf;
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

        /// <summary>
        /// The timers that the start set going stop with the test: the configuration check, the print system and the app
        /// tasks; the message dispatcher that it set, which waits for answers in windows, goes too.
        /// </summary>
        internal static void StopStartTimers()
        {
            PosWindow.timerConfigCheck?.Stop();
            PosWindow.timerPrintSystem?.Stop();
            PosWindow.AppTaskManager?.Stop();
            RalnoRa.Framework.MessageDispatcher.Dispatcher = null;
        }

        /// <summary>Cashier 1, with a working capital of 50.00.</summary>
        private static void SaveCashier()
        {
            new RalnoRa.Data.BusinessAccountProvider().Save(new BusinessAccount
            {
                Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, WorkingCapital = 50m
            }, true);
        }

        /// <summary>A finger on the widget.</summary>
        private static void Press(Widget widget)
        {
            Gdk.Event press = Gdk.EventHelper.New(Gdk.EventType.ButtonPress);
            System.Runtime.InteropServices.Marshal.WriteIntPtr(press.Handle, IntPtr.Size, widget.GdkWindow.Handle); // GdkEventAny.window
            widget.ProcessEvent(press);
        }

        /// <summary>The report's rows as the reports screen runs it (its default period: today).</summary>
        private static IEnumerable<System.Data.DataRow> Report(SyvoVanBase report)
        {
            report.VerifyParameters();
            report.Refresh();
            return report.ValuesTable.Rows.Cast<System.Data.DataRow>();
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
        /// it opens in turn is answered too: the forced password change sets 1234 (given _currentPassword as
        /// the current one; cancelled if refused), a message is read and closed with its button (the question
        /// _refused asks with No), a data
        /// request is given the description Balcao (then what _request fills in), a report's parameters are taken as they are, the payment
        /// screen is paid in cash with 20.00.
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
                        entries[0].Text = _currentPassword;
                        entries[1].Text = entries[2].Text = "1234";
                        OkButton(change).Click();
                        if (change.Visible)
                            Widgets(change).OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.Cancel).Click();
                    });
                }
                else if (window is DataRequestUI request)
                {
                    _answered.Add(window);
                    Later(() =>
                    {
                        List<Widget> widgets = Widgets(request);
                        widgets.OfType<EntryXD>().Last().Text = "Balcao";
                        _request?.Invoke(widgets);
                        widgets.OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.OkButton).Click();
                    });
                }
                else if (window is PaymentWT payment)
                {
                    _answered.Add(window);
                    Later(() => PosSaleJobTests.PayInCash(payment, "20"));
                }
                else if (window is SyvoVanParametersViewUI parameters)
                {
                    _answered.Add(window);
                    Later(() => parameters.FormButtonOK.Click());
                }
                else if (window.GetType() == typeof(Dialog))
                {
                    _answered.Add(window);
                    Later(() =>
                    {
                        List<Widget> widgets = Widgets(window);
                        _messages.Add(widgets.OfType<Label>().Select(l => l.Text).Last(t => !string.IsNullOrEmpty(t)));
                        bool refuse = widgets.OfType<Label>().Any(l => l.Text == _refused);
                        widgets.OfType<XDctrButtonWT>().First(b => !refuse || b.ButtonType == RalnoRa.Utils.ButtonType.No).Click();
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

        internal static T Field<T>(object window, string name)
        {
            return (T)window.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(window);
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
