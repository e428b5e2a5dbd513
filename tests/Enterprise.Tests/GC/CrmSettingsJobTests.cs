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
    }
}
