using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTo;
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
        /// A delivery taken on the screen DELIVERY_NOVO opens, for a new customer: the phone not found opens the
        /// customer form, whose saved customer and address the order goes on with; item A (10.00) is added and paid
        /// in cash with 20.00 on the payment tab's keypad, and the order is sent. It is stored with the address as its
        /// text and the 20.00 given with 10.00 change; its view (the orders tab's view order) opens, its customer made in
        /// this session; nothing throws in a Gtk callback.
        /// </summary>
        [Fact]
        public void CashPaidDeliveryIsStoredWithItsAddress()
        {
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            uint answering = Answer<DeliveryCustomerUI>(form =>
            {
                Field<Entry>(form, "_entryName").Text = "Ana Lima";
                Field<Entry>(form, "_entryAddress").Text = "Rua Nova";
                Field<Entry>(form, "_entryNumber").Text = "12";
                form.FormButtonOK.Click();
            });
            // Items A and B's group, which the order's products are chosen from.
            new RalnoRa.Data.ItemGroupProvider().Save(new ItemGroupBE { Id = 1, Description = "Bebidas" }, true);
            try
            {
                PosWindow main = StartPos();
                main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = "DELIVERY_NOVO", Parameter = "" }, EventArgs.Empty);
                // This POS's delivery screen (the POS started by an earlier test opens its own too).
                DeliveryUI delivery = Window.ListToplevels().OfType<DeliveryUI>().Single(w => w.Visible && w.TransientFor == main);
                Named<XDctrButtonWT>(delivery, "TabExpeditionBtnT4New").Click();
                Named<Entry>(delivery, "TabClientEntryT1Phone").Text = "912345678";
                Named<XDctrButtonWT>(delivery, "TabClientBtnT1FindByPhone").Click();
                PosSaleJobTests.Release(Widgets(delivery).OfType<EventBox>().First(b => b.Name.StartsWith("[G]")));
                PosSaleJobTests.Release(Named<EventBox>(delivery, "[P]A"));
                Named<XDctrButtonWT>(delivery, "TabOrderBtnT2GoToPayment").Click();
                Named<ButtonXD>(delivery, "Payment_1").Click();
                List<Widget> keypad = Widgets(Window.ListToplevels().OfType<MacEmployeeKeyboardWT>().Single(w => w.Visible));
                foreach (string key in new[] { "2", "0", "Enter" })
                    keypad.OfType<KeyBoardButton>().First(b => b.Caracter == key).Click();
                Named<XDctrButtonWT>(delivery, "TabPaymentBtnT3SendOrder").Click();
                while (Application.EventsPending())
                    Application.RunIteration();
                Field<XDctrGridView<DeliveryStatusBE>>(delivery, "uscOrders").SelectedIndex = 0;
                Named<XDctrButtonWT>(delivery, "TabExpeditionBtnT4ViewOrder").Click();
                Assert.Contains(Window.ListToplevels(), w => w is DeliveryViewOrderUI && w.Visible);
            }
            finally
            {
                GLib.Source.Remove(answering);
                GLib.ExceptionManager.UnhandledException -= caught;
                DeliveryHelper.Get().ClearVariables();
                // The next POS starts with no order waiting.
                GlobalVars.GlobalStartRequest = false;
            }

            Assert.True(faults.Count == 0, string.Join("\n", faults));
            DeliveryStatusBE order = new RalnoRa.DeliveryProvider().GetAllPending().Single();
            Assert.Equal("ANA LIMA", order.CustomerName);
            Assert.Equal("RUA NOVA, 12", order.CustomerAddress);
            Assert.Equal("20", order.PaymentTypeValue);
            Assert.Equal(10m, order.ExchangeValue);
        }

        /// <summary>
        /// A delivery for a new customer while the delivery settings force a default region that is no longer among the
        /// regions (ForceUseDeliveryRegion on, DefaultDeliveryRegion 99, no region stored): once the customer form the phone
        /// search opens is saved, the order tab opens on its item groups and takes item A.
        /// </summary>
        [Fact]
        public void DeliveryOrderTabOpensWhenTheForcedDefaultRegionIsGone()
        {
            uint answering = Answer<DeliveryCustomerUI>(form =>
            {
                Field<Entry>(form, "_entryName").Text = "Ana Lima";
                Field<Entry>(form, "_entryAddress").Text = "Rua Nova";
                Field<Entry>(form, "_entryNumber").Text = "12";
                form.FormButtonOK.Click();
            });
            new RalnoRa.Data.ItemGroupProvider().Save(new ItemGroupBE { Id = 1, Description = "Bebidas" }, true);
            _db.Context.ExecuteCommand("UPDATE DeliveryConfig SET ForceUseDeliveryRegion = 1, DefaultDeliveryRegion = 99;");
            try
            {
                PosWindow main = StartPos();
                main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = "DELIVERY_NOVO", Parameter = "" }, EventArgs.Empty);
                DeliveryUI delivery = Window.ListToplevels().OfType<DeliveryUI>().Single(w => w.Visible && w.TransientFor == main);
                Named<XDctrButtonWT>(delivery, "TabExpeditionBtnT4New").Click();
                Named<Entry>(delivery, "TabClientEntryT1Phone").Text = "912345678";
                Named<XDctrButtonWT>(delivery, "TabClientBtnT1FindByPhone").Click();
                EventBox group = Widgets(delivery).OfType<EventBox>().FirstOrDefault(b => b.Name.StartsWith("[G]"));
                Assert.True(group != null, string.Join("|", _messages));
                PosSaleJobTests.Release(group);
                PosSaleJobTests.Release(Named<EventBox>(delivery, "[P]A"));
                Assert.Equal("A", Assert.Single(delivery.gridT2Products.DocumentList).ItemKeyId);
            }
            finally
            {
                GLib.Source.Remove(answering);
                DeliveryHelper.Get().ClearVariables();
                GlobalVars.GlobalStartRequest = false;
            }
        }

        /// <summary>
        /// ADIANTAMENTO on table 1 with items A and B: the amount typed on its keypad (5) and the cash payment type
        /// chosen on its payment methods dialog, with the cashier, are taken on the table as the advance line (item
        /// 9017) of that amount and type.
        /// </summary>
        [Fact]
        public void AdvanceIsPaidThroughItsDialogs()
        {
            SaveCashier();
            uint[] answering =
            {
                Answer<KeyboardDG>(keyboard =>
                {
                    foreach (string key in new[] { "5", "Enter" })
                        Widgets(keyboard).OfType<KeyBoardButton>().First(b => b.Caracter == key).Click();
                }),
                Answer<PaymentMethodsUI>(methods =>
                {
                    Field<ComboBoxXD>(methods, "_destinationCashierComboBox").Active = 1;
                    Field<DataGridList<PaymentTypeBE>>(methods, "DataGrid").TreeView.SetCursor(new TreePath("0"), null, false);
                    Field<XDctrButtonWT>(methods, "buttonOk").Click();
                })
            };
            try
            {
                PosWindow main = StartPos();
                PosSaleJobTests.OpenTableWithTwoItems(main);
                main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = "ADIANTAMENTO", Parameter = "" }, EventArgs.Empty);
            }
            finally
            {
                Array.ForEach(answering, source => GLib.Source.Remove(source));
                // Table 1's order is left on the table: the next POS starts with none waiting.
                GlobalVars.GlobalStartRequest = false;
            }

            System.Data.DataRow advance = _db.Context.GetDataTable("SELECT Total, PaymentType FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = 1 AND ItemKeyId = '9017';").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(5m, Convert.ToDecimal(advance["Total"]));
            Assert.Equal(1, Convert.ToInt32(advance["PaymentType"]));
        }

        /// <summary>Each window of the type that the POS shows is answered once, from an idle call of its own.</summary>
        private uint Answer<T>(Action<T> answer) where T : Window
        {
            return GLib.Timeout.Add(50, () =>
            {
                foreach (T window in Window.ListToplevels().OfType<T>().Where(w => w.Visible && !_answered.Contains(w)).ToList())
                {
                    _answered.Add(window);
                    Later(() => answer(window));
                }
                return true;
            });
        }

        private static T Named<T>(Widget window, string name) where T : Widget
        {
            return Widgets(window).OfType<T>().Single(w => w.Name == name);
        }
    }
}
