using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The CRM's settings screens (ribbon CRM tab, Settings): a state made, renamed and deleted
    /// through CrmStateViewModel and a category made through CrmCategoryViewModel, read back from
    /// the database as the CRM reads them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CrmSettingsJobTests
    {
        [Fact]
        public void AStateAndACategoryAreMadeThroughTheirScreens()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    GlobalVars.LoadCrmStates();
                    GlobalVars.LoadCrmCategories();

                    var states = new CrmStateViewModel();
                    states.NewEntity(new CommandParameter("new"));
                    int id = states.State.Id;
                    states.State.State = "Aguarda cliente";
                    states.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Aguarda cliente", new CrmUtilitiesProvider().GetState(id).State);

                    states.State = states.StateList.Single(x => x.Id == id);
                    states.State.State = "Resolvido";
                    states.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Resolvido", new CrmUtilitiesProvider().GetAllStates().Single(x => x.Id == id).State);

                    states.DeleteEntity(new CommandParameter("delete"));
                    Assert.DoesNotContain(new CrmUtilitiesProvider().GetAllStates(), x => x.Id == id);
                    Assert.DoesNotContain(states.StateList, x => x.Id == id);

                    var categories = new CrmCategoryViewModel();
                    categories.NewEntity(new CommandParameter("new"));
                    categories.Category.Name = "Reclamação";
                    categories.SaveEntity(new CommandParameter("save"));
                    Assert.Contains(new CrmUtilitiesProvider().GetAllTasks(), x => x.Name == "Reclamação");
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>A priority and a state picked from the list after New are renamed, not inserted again.</summary>
        [Fact]
        public void APriorityAndAStatePickedAfterNewAreRenamed()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    GlobalVars.LoadCrmPriorities();
                    GlobalVars.LoadCrmStates();

                    var priorities = new CrmPriorityViewModel();
                    priorities.NewEntity(new CommandParameter("new"));
                    int priorityId = priorities.Priority.Id;
                    priorities.Priority.Priority = "Alta";
                    priorities.SaveEntity(new CommandParameter("save"));
                    priorities.NewEntity(new CommandParameter("new"));
                    priorities.Priority = priorities.PriorityList.Single(x => x.Id == priorityId);
                    priorities.Priority.Priority = "Urgente";
                    priorities.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Urgente", new CrmUtilitiesProvider().GetPriority(priorityId).Priority);

                    var states = new CrmStateViewModel();
                    states.NewEntity(new CommandParameter("new"));
                    int stateId = states.State.Id;
                    states.State.State = "Aberto";
                    states.SaveEntity(new CommandParameter("save"));
                    states.NewEntity(new CommandParameter("new"));
                    states.State = states.StateList.Single(x => x.Id == stateId);
                    states.State.State = "Fechado";
                    states.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Fechado", new CrmUtilitiesProvider().GetState(stateId).State);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// Of two categories of one name, the one deleted through the screen goes and the other
        /// stays (SQLite, and MariaDB when one is set).
        /// </summary>
        [Fact]
        public void ADeletedCategoryLeavesAnotherOfTheSameName()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (var database = new SalesDatabase())
                database.CheckAlsoOnMariaDb(name =>
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    GlobalVars.LoadCrmCategories();

                    var categories = new CrmCategoryViewModel();
                    for (int i = 0; i < 2; i++)
                    {
                        categories.NewEntity(new CommandParameter("new"));
                        categories.Category.Name = "Visita";
                        categories.SaveEntity(new CommandParameter("save"));
                    }
                    categories.Category = categories.CategoryList.First(x => x.Name == "Visita");
                    categories.DeleteEntity(new CommandParameter("delete"));
                    Assert.Single(new CrmUtilitiesProvider().GetAllTasks(), x => x.Name == "Visita");
                });
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The calendar's CRM category colours (SchedulerViewModel.SaveSchedulerSettings): a list that cannot be stored
        /// (two colours for one calendar label) is refused and the colours stored before stay (SQLite, and MariaDB).
        /// </summary>
        [Fact]
        public void CategoryColoursThatCannotBeStoredLeaveTheStoredOnes()
        {
            using (var database = new SalesDatabase())
            database.CheckAlsoOnMariaDb(name =>
            {
                var colours = new RalnoRa.Data.Providers.SchedulerCrmProvider(database.Context);
                Assert.True(colours.Save(new[] { new SchedulerCrmCategoriesBE { SchedulerId = 1, Color = "#FF0000", DisplayName = "Visita", CrmId = 1 } }.ToList()));
                Assert.False(colours.Save(new[] { new SchedulerCrmCategoriesBE { SchedulerId = 1, Color = "#00FF00", DisplayName = "Chamada" },
                    new SchedulerCrmCategoriesBE { SchedulerId = 1, Color = "#0000FF", DisplayName = "Email" } }.ToList()));
                Assert.Equal("Visita", Assert.Single(colours.GetAll<SchedulerCrmCategoriesBE>()).DisplayName);
            });
        }
    }
}
