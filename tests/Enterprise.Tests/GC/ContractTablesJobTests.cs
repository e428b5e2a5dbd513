using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Presenter;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The contract groups and types tables of the S.A.T. contracts (EntityContractGroupViewModel,
    /// EntityContractTypeViewModel, as the ribbon opens them): a group without a description is
    /// not saved; a group saved is read back by its id and, once deleted, is gone; a type is saved
    /// with its renewal; a contract (EntityContractViewModel) without a group is refused with a warning.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ContractTablesJobTests
    {
        [Fact]
        public void AGroupIsSavedReadBackAndDeleted()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { AskUpdateConfirmation = true } };
                    var groups = new EntityContractGroupViewModel();
                    int id = groups.GroupId;
                    groups.SaveEntity(null);
                    Assert.Null(new EntityContractGroupPresenter().Get(id));
                    groups.EntityContractGroup.Description = "Maintenance";
                    groups.SaveEntity(null);

                    var reopened = new EntityContractGroupViewModel();
                    reopened.GroupId = id;
                    Assert.False(reopened.IsNew);
                    Assert.Equal("Maintenance", reopened.EntityContractGroup.Description);
                    reopened.DeleteEntity(null);
                    Assert.Null(new EntityContractGroupPresenter().Get(id));

                    var types = new EntityContractTypeViewModel();
                    types.EntityContractType.Description = "Yearly";
                    types.EntityContractType.Renewable = true;
                    types.SaveEntity(null);
                    Assert.True(new EntityContractTypePresenter().Get(types.TypeId).Renewable);

                    var contract = new EntityContractViewModel();
                    contract.EntityKeyId = "C1";
                    contract.ContractTypeId = types.TypeId;
                    contract.SaveEntity(null);
                    Assert.Contains("37424", ((PlainMessageDispatcher)MessageDispatcher.Dispatcher).Messages.Last());
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
