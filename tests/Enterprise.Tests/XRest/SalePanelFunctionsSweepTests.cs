using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Gtk;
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
        /// The sale panel's functions that ended the POS, each pressed as a button with that function and
        /// no parameter (ItemsSelectionWT.ButtonClicked), on the POS with items A and B on table 1, a second customer and
        /// the cashier's session open. None throws, in the press or in a Gtk callback while its windows are open, and
        /// the delivery screen opens (its handler only prints what it throws). The messages are answered and every
        /// other window a press opens is closed.
        /// </summary>
        [Fact]
        public void SalePanelFunctionsRunWithoutEndingThePos()
        {
            string[] functions = { "DELIVERY_NOVO", "CLIE", "ADIANTAMENTO", "SERIE", "CUSTOMERDATA", "NFE_ISSUE_CONTRACT", "NFCE_RETURN", "NOTAS_FISCAIS_NFCE",
                "NOTAS_FISCAIS_NFE", "NOTAS_FISCAIS_NFSE", "NOTIFICATIONS", "VOUCHER_PRINT", "COZINHAPESO", "FE", "LAYOUTUPDATE" };
            var failures = new List<string>();
            var opened = new List<string>();
            string function = null;
            GLib.UnhandledExceptionHandler caught = e => { failures.Add(function + ": " + e.ExceptionObject); e.ExitApplication = false; };
            new RalnoRa.Data.EntityProvider().Save(new Entity { KeyId = "C2", Name = "Customer 2" }, true);
            SaveCashier();
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                PosWindow main = StartPos();
                PosSaleJobTests.OpenTableWithTwoItems(main);
                FunctionResponse cashier = new RalnoRa.ViewModel.OpenCashierViewModel(1).OpenCashier();
                Assert.True(cashier.Success, cashier.GetErrorMessage());
                // A notification received shows the main window's icon, which NOTIFICATIONS takes away to list it.
                NotificationManager.InternalNotify(new BaseNotification());
                Assert.NotNull(main.eventBoxNotificationIcon.Child);
                var before = new HashSet<Window>(Window.ListToplevels());
                Func<bool> close = () =>
                {
                    foreach (Window window in Window.ListToplevels().Where(w => w.Visible && !before.Contains(w) && w.GetType() != typeof(Dialog)))
                    {
                        opened.Add(function + ": " + window.GetType().Name);
                        window.Destroy();
                    }
                    return true;
                };
                uint closing = GLib.Timeout.Add(200, () => close());
                try
                {
                    foreach (string each in functions)
                    {
                        function = each;
                        try
                        {
                            main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = function, Parameter = "" }, EventArgs.Empty);
                        }
                        catch (Exception e)
                        {
                            failures.Add(function + ": " + e);
                        }
                        while (Application.EventsPending())
                            Application.RunIteration();
                        close();
                    }
                }
                finally
                {
                    GLib.Source.Remove(closing);
                }
            }
            finally
            {
                // Table 1's order is left unsent: the next POS starts with none waiting.
                GlobalVars.GlobalStartRequest = false;
                GLib.ExceptionManager.UnhandledException -= caught;
            }
            Assert.True(failures.Count == 0, string.Join("\n", failures));
            Assert.Contains("DELIVERY_NOVO: DeliveryUI", opened);
            // PRINT_CERTIFICATE draws on the image it reads from the entry program, xd.exe when it runs; the test host's
            // test domain has none, so the image is looked for in xd.exe.
            Assert.NotNull(typeof(PosWindow).Assembly.GetManifestResourceStream("XRest.Resources.Images.certificate.png"));
        }
    }
}
