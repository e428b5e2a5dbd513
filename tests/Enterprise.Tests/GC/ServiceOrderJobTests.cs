using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A service order (ServiceOrderViewModel, as the S.A.T. ribbon opens it) on the test database:
    /// without an assistance type it is refused; filled in it is saved under its series and number,
    /// with its customer, accessories, a line and its state history, and typing its number reads it back.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ServiceOrderJobTests
    {
        [Fact]
        public void AServiceOrderIsSavedAndReadBackByItsNumber()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    new SimpleObjectProvider<ServiceOrderState>(db.Context).Save(new ServiceOrderState { KeyId = "AB", Description = "Open" }, true);
                    new SimpleObjectProvider<ServiceOrderPriority>(db.Context).Save(new ServiceOrderPriority { KeyId = "N", Description = "Normal" }, true);
                    new SimpleObjectProvider<AssistanceType>(db.Context).Save(new AssistanceType { KeyId = "W", Description = "Warranty" }, true);

                    var order = new ServiceOrderViewModel();
                    Assert.True(order.IsNew);
                    Assert.Equal(1, order.Number);
                    order.EntityId = "C1";
                    order.ServiceOrder.BreakdownDescription = "Does not start";
                    order.SelectedAccessories.Add(new Accessory { Description = "Charger", SerialNumber = "CH-1" });
                    Assert.True(order.SetItem("A"));
                    Assert.True(order.SetQuantity(2));
                    order.CurrentDetail.State = DetailStateType.Edit;
                    order.SelectNewDetail();
                    order.SaveEntity(null);
                    Assert.True(order.IsNew);
                    Assert.Contains(dispatcher.Messages, m => m.Contains("tipo de assistência"));

                    order.AssistanceTypeKeyId = "W";
                    order.SaveEntity(null);
                    Assert.False(order.IsNew);

                    var reopened = new ServiceOrderViewModel();
                    Assert.Equal(2, reopened.Number);
                    reopened.Number = 1;
                    Assert.False(reopened.IsNew);
                    Assert.Equal("C1", reopened.EntityId);
                    Assert.Equal("Customer", reopened.ServiceOrder.Entity.Name);
                    Assert.Equal("Does not start", reopened.ServiceOrder.BreakdownDescription);
                    Assert.Equal("AB", reopened.ServiceOrderStatusKeyId);
                    Assert.Equal("W", reopened.AssistanceTypeKeyId);
                    Assert.Equal("CH-1", Assert.Single(reopened.SelectedAccessories).SerialNumber);
                    ServiceOrderDetail line = Assert.Single(reopened.DetailsList, d => d.State != DetailStateType.New);
                    Assert.Equal("A", line.ItemKeyId);
                    Assert.Equal(2m, line.Quantity);
                    Assert.Equal(1L, System.Convert.ToInt64(db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM ServiceOrderStateHistory WHERE NewState = 'AB';")));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A state that closes orders closes the order on its save (logged as a close); a closed order
        /// is refused further saves until it is reopened (logged as a reopen).
        /// </summary>
        [Fact]
        public void AClosingStateClosesTheOrderUntilItIsReopened()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    new SimpleObjectProvider<ServiceOrderState>(db.Context).Save(new ServiceOrderState { KeyId = "AB", Description = "Open" }, true);
                    new SimpleObjectProvider<ServiceOrderState>(db.Context).Save(new ServiceOrderState { KeyId = "RP", Description = "Repaired", CloseServiceOrder = true }, true);
                    new SimpleObjectProvider<ServiceOrderPriority>(db.Context).Save(new ServiceOrderPriority { KeyId = "N", Description = "Normal" }, true);
                    new SimpleObjectProvider<AssistanceType>(db.Context).Save(new AssistanceType { KeyId = "W", Description = "Warranty" }, true);

                    var order = new ServiceOrderViewModel();
                    order.EntityId = "C1";
                    order.AssistanceTypeKeyId = "W";
                    order.SaveEntity(null);
                    order.ServiceOrderStatusKeyId = "RP";
                    order.SaveEntity(null);
                    Assert.True(order.ServiceOrder.Closed);
                    Assert.True(order.ShowStamp);

                    dispatcher.Messages.Clear();
                    order.ServiceOrder.BreakdownDescription = "Changed after closing";
                    order.SaveEntity(null);
                    Assert.Contains(dispatcher.Messages, m => m.Contains("O.A.T. fechada"));

                    order.ServiceOrderStatusKeyId = "AB";
                    order.UnlockServiceOrder();
                    Assert.False(order.ServiceOrder.Closed);

                    var reopened = new ServiceOrderViewModel();
                    reopened.Number = 1;
                    Assert.False(reopened.ServiceOrder.Closed);
                    Assert.Equal("AB", reopened.ServiceOrderStatusKeyId);
                    string operations = string.Join(",", db.Context.GetDataTable("SELECT OperationType FROM ServiceOrderStateHistory ORDER BY ChangeDate, OperationType;").Rows
                        .Cast<System.Data.DataRow>().Select(r => ((OperationTypes)System.Convert.ToInt32(r[0])).ToString()));
                    Assert.Equal("create,close,reopen", operations);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The scheduler edits an intervention through its order (InterventionEdit, as the back office's window answers
        /// the appointment form): the order is opened, the intervention selected and its edit asked of the screen;
        /// HasChanges tells the appointment whether to take the intervention's values.
        /// </summary>
        [Fact]
        public void TheSchedulerEditsAnInterventionThroughItsOrder()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    new SimpleObjectProvider<ServiceOrderState>(db.Context).Save(new ServiceOrderState { KeyId = "AB", Description = "Open" }, true);
                    new SimpleObjectProvider<ServiceOrderPriority>(db.Context).Save(new ServiceOrderPriority { KeyId = "N", Description = "Normal" }, true);
                    new SimpleObjectProvider<AssistanceType>(db.Context).Save(new AssistanceType { KeyId = "W", Description = "Warranty" }, true);
                    var order = new ServiceOrderViewModel();
                    order.EntityId = "C1";
                    order.AssistanceTypeKeyId = "W";
                    order.GenerateIntervention();
                    order.SaveEntity(null);
                    Intervention stored = Assert.Single(new InterventionProvider(db.Context).GetAll());

                    var editor = new ServiceOrderViewModel();
                    editor.InterventionEditRequest += (s, e) => editor.SelectedIntervention.Problem = "Battery replaced";
                    var edited = editor.InterventionEdit(new RalnoRa.ViewModel.InterventionEditEventArgs { Intervention = stored });
                    Assert.Equal(1, editor.Number);
                    Assert.Equal(stored.Guid, edited.Intervention.Guid);
                    Assert.Equal("Battery replaced", edited.Intervention.Problem);
                    Assert.True(edited.HasChanges);
                    Assert.False(new ServiceOrderViewModel().InterventionEdit(new RalnoRa.ViewModel.InterventionEditEventArgs { Intervention = stored }).HasChanges);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// An appointment of an intervention under a customer's contract, moved in the scheduler to another customer
        /// (SchedulerViewModel.AppointmentsChanged), is warned of and leaves the intervention with its customer.
        /// </summary>
        [Fact]
        public void AContractInterventionKeepsItsCustomerWhenItsAppointmentMovesToAnother()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var intervention = new Intervention { Status = "Open", Type = "Visit", Description = "Visit", EntityKeyId = "C1", UserId = 1, EntityContractId = 5,
                        OpeningTime = System.DateTime.Today.AddHours(9), EstimatedConclusion = System.DateTime.Today.AddHours(10) };
                    Assert.True(new InterventionProvider(db.Context).Save(intervention, true));
                    new AppointmentProvider(db.Context).Save(new AppointmentBE { Subject = "Visit", StartTime = intervention.OpeningTime, EndTime = intervention.EstimatedConclusion,
                        EntityKeyId = "C1", InterventionGuid = intervention.Guid }, true);

                    var scheduler = new RalnoRa.ViewModel.SchedulerViewModel();
                    scheduler.LoadAppointments(true);
                    AppointmentBE moved = scheduler.AppointmentsData.Single();
                    moved.EntityKeyId = "C2";
                    Assert.True(scheduler.AppointmentsChanged(new System.Collections.Generic.List<int> { moved.Id }));

                    Assert.Equal("C1", new InterventionProvider(db.Context).Get(intervention.Guid).EntityKeyId);
                    Assert.NotEmpty(dispatcher.Messages);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// An intervention saved from its own screen (InterventionViewModel) stores its lines without the blank last
        /// line the screen keeps for typing the next one.
        /// </summary>
        [Fact]
        public void AnInterventionIsSavedWithoutItsBlankLastLine()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher { Answer = MessageResult.No };
            try
            {
                using (var db = new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new InterventionViewModel();
                    screen.NewEntity();
                    Intervention intervention = screen.CurrentIntervention;
                    intervention.Status = "Open";
                    intervention.Type = "Visit";
                    intervention.Description = "Visit";
                    intervention.EntityKeyId = "C1";
                    intervention.UserId = 1;
                    screen.SelectNewDetail();
                    Assert.True(screen.SetItem("A"));
                    screen.CurrentDetail.State = DetailStateType.Edit;
                    screen.SelectNewDetail();
                    Assert.True(screen.Save());
                    Assert.False(screen.IsNew);

                    Assert.Equal(1L, System.Convert.ToInt64(db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM ServiceOrderDetails;")));
                    Assert.Equal(2, screen.DetailsList.Count);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
