using System;
using System.Collections.Generic;
using System.Linq;
using DalnoTo;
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
        /// On the customers screen of the started POS, a saved customer's key typed and Enter pressed loads him,
        /// his history shown (no Gtk callback throws, which ends the POS); an entry added to his history with a
        /// task and a user chosen is shown in it with the user's name and saved for him.
        /// </summary>
        [Fact]
        public void SavedCustomerIsLoadedOnItsScreenAndAHistoryEntrySaved()
        {
            new RalnoRa.Data.EntityProvider().Save(new Entity { KeyId = "C201", Name = "Rui Costa" }, true);
            new RalnoRa.Data.CrmUtilitiesProvider().SaveTask(new CRM_TaskBE { Name = "Call" }, true);
            var faults = new List<string>();
            GLib.UnhandledExceptionHandler caught = e => { faults.Add(e.ExceptionObject.ToString()); e.ExitApplication = false; };
            GLib.ExceptionManager.UnhandledException += caught;
            try
            {
                var screen = new CustomerUI(StartPos());
                var key = Field<Entry>(screen, "entryNumber");
                key.Text = "C201";
                Gdk.Event enter = Gdk.EventHelper.New(Gdk.EventType.KeyRelease);
                System.Runtime.InteropServices.Marshal.WriteIntPtr(enter.Handle, IntPtr.Size, key.GdkWindow.Handle); // GdkEventKey.window
                System.Runtime.InteropServices.Marshal.WriteInt32(enter.Handle, 2 * IntPtr.Size + 12, (int)Gdk.Key.Return); // GdkEventKey.keyval
                key.ProcessEvent(enter);
                Assert.Equal("Rui Costa", Field<Entry>(screen, "entryName").Text);

                Field<XDctrButtonWT>(screen, "btAddHistory").Click();
                Field<ComboBox>(screen, "comboHistoryTask").Active = 0;
                Field<ComboBox>(screen, "comboHistoryUser").Active = 0;
                Field<XDctrButtonWT>(screen, "btSaveHistory").Click();
                Assert.Equal(GlobalVars.GlobalListEmployee[0].Name, Field<DataGridList<CRM_HistoryBE>>(screen, "dataGridCustomerHistory").DocumentList.Single().UserName);
            }
            finally
            {
                GLib.ExceptionManager.UnhandledException -= caught;
            }
            Assert.True(faults.Count == 0, string.Join("\n", faults));
            CRM_HistoryBE saved = Assert.Single(new RalnoRa.Data.CrmProvider().GetAllCustomerHistoryTasks("C201"));
            Assert.Equal("Call", saved.TaskDescription);
            Assert.Equal(DateTime.Today, saved.Date);
        }

        /// <summary>
        /// With the customers numbered without a prefix on 2 digits, the customers screen offers the number after the
        /// highest one also once the numbers have grown past 2 digits (100 saved, 101 offered), not a number in use.
        /// </summary>
        [Fact]
        public void CustomersScreenOffersTheNumberAfterTheHighestPastItsPadding()
        {
            var types = new RalnoRa.Data.EntityTypesProvider();
            EntityTypes customers = types.Get(0);
            bool isNew = customers == null;
            customers = customers ?? new EntityTypes { Id = 0, Description = "Clientes" };
            customers.UseConfig = true;
            customers.Prefix = "";
            customers.StartingNumber = 1;
            customers.Padding = 2;
            Assert.True(types.Save(customers, isNew));
            foreach (string key in new[] { "99", "100" })
                new RalnoRa.Data.EntityProvider().Save(new Entity { KeyId = key, Name = "Customer " + key }, true);

            var screen = new CustomerUI(StartPos());
            Assert.Equal("101", Field<Entry>(screen, "entryNumber").Text);
        }

        /// <summary>
        /// The customer chooser's final-customer button gives the walk-in customer (key 0) and opens no other form.
        /// </summary>
        [Fact]
        public void CustomerChooserFinalCustomerButtonGivesTheWalkInCustomer()
        {
            var chooser = new CustomerChooserUI("", StartPos(), true, DialogFlags.DestroyWithParent);
            Widgets(chooser).OfType<XDctrButtonWT>().Single(b => b.Text == Localization.Language.Translate(Constant.FINAL_CUSTOMER)).Click();

            Assert.Equal("0", chooser.Entity?.KeyId);
            Assert.DoesNotContain(Window.ListToplevels(), w => w is CustomerTempUI && w.Visible);
        }

        /// <summary>
        /// The filter of the customer lists (FilterRuleUI), opened on the empty city of the chosen customer as on a
        /// cell of his: it shows, and keeps the customer whose credit limit lies between 100 and 300 and the one born
        /// after 1990.
        /// </summary>
        [Fact]
        public void CustomerFilterOpensOnAnEmptyCellAndComparesAmountsAndDates()
        {
            var customers = new List<Entity>
            {
                new Entity { KeyId = "C1", Name = "Ana", LimitCredit = 50m, DateOfBirth = new DateTime(1980, 5, 1) },
                new Entity { KeyId = "C2", Name = "Rui", LimitCredit = 200m, DateOfBirth = new DateTime(1995, 5, 1) },
                new Entity { KeyId = "C3", Name = "Eva", LimitCredit = 500m, DateOfBirth = new DateTime(1985, 5, 1) }
            };
            Assert.Equal(new[] { "C2" }, Filter(customers, "LimitCredit", "between", "100", "300"));
            Assert.Equal(new[] { "C2" }, Filter(customers, "DateOfBirth", "greaterthan", "1990-01-01", ""));
        }

        /// <summary>
        /// A customer's consent responses (GDPRShowResponse) to one batch, Marketing (1) agreed earlier and Profiling (2)
        /// later: the earlier one selected ticks its own answer, Marketing, and not the later one's.
        /// </summary>
        [Fact]
        public void ConsentResponseSelectedShowsItsOwnAnswers()
        {
            IPersonalDataHolder customer = GlobalVars.GlobalListEntity.Single(e => e.KeyId == "C1");
            string batch = RalnoRa.Framework.SensitiveDataManager.CreateNewConsentmentBatchId(new Dictionary<int, string> { { 1, "Marketing" }, { 2, "Profiling" } }, "");
            var responses = new RalnoRa.Data.Providers.GDPREntityConsentmentResponseProvider();
            responses.Save(new GDPREntityConsentmentResponse { BatchId = batch, EntityId = customer.EntityId, ResponseDate = DateTime.Now.AddDays(-1), Type = GDPRConsentPaths.ManualScanned, Answers = 1 });
            responses.Save(new GDPREntityConsentmentResponse { BatchId = batch, EntityId = customer.EntityId, ResponseDate = DateTime.Now, Type = GDPRConsentPaths.SMS, Answers = 2 });

            var screen = new GDPRShowResponse(null, customer);
            var list = Field<DataGridList<GDPREntityConsentmentResponse>>(screen, "_grid");
            list.SelectedRow = list.DocumentList.FindIndex(r => r.Answers == 1);

            List<CheckButton> answers = Widgets(Field<VBox>(screen, "_rightVBox")).OfType<CheckButton>().ToList();
            Assert.Equal(new[] { "1" }, answers.Where(c => c.Active).Select(c => c.Name));
            screen.Destroy();
        }

        private static IEnumerable<string> Filter(List<Entity> customers, string property, string condition, string from, string to)
        {
            var filter = new FilterRuleUI<Entity>(null, customers, customers[0], typeof(Entity).GetProperty("City"));
            Assert.True(filter.Visible);
            Field<ComboBox>(filter, "_cbProperty").Active = Field<Dictionary<string, string>>(filter, "properties").Keys.ToList().IndexOf(property);
            var conditions = (Dictionary<string, string>)typeof(FilterRuleUI<Entity>).GetMethod("GetConditionDictionary", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(filter, new object[] { typeof(Entity).GetProperty(property) });
            Field<ComboBox>(filter, "_cbCondition").Active = conditions.Keys.ToList().IndexOf(condition);
            Field<Entry>(filter, "_txtEntryFilter1").Text = from;
            Field<Entry>(filter, "_txtEntryFilter2").Text = to;
            Widgets(filter).OfType<XDctrButtonWT>().Single(b => b.ButtonType == RalnoRa.Utils.ButtonType.OK).Click();
            return filter.FilterList.Select(c => c.KeyId);
        }
    }
}
