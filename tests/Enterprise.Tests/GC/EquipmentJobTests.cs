using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The S.A.T. equipment screen (EquipmentViewModel, as the ribbon opens it): an equipment
    /// without a description is not saved; one saved with a brand and a model typed in stores them
    /// too, and is read back with them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EquipmentJobTests
    {
        [Fact]
        public void AnEquipmentIsSavedWithTheBrandAndModelTypedIn()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new EquipmentViewModel();
                    screen.AddNewBrand("Acme");
                    screen.AddNewModel("Press 2");
                    screen.SaveEntity(null);
                    Assert.True(screen.IsNew);
                    screen.Equipment.Description = "Coffee machine";
                    screen.SaveEntity(null);
                    Assert.False(screen.IsNew);

                    Equipment stored = new EquipmentProvider().Get(screen.Equipment.Id);
                    Assert.Equal("Coffee machine", stored.Description);
                    Assert.Equal("Acme", new EquipmentBrandPresenter().Get(stored.Brand.KeyId).Description);
                    Assert.Equal("Press 2", new EquipmentModelPresenter().Get(stored.Model.KeyId).Description);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The brand screen (EquipmentBrandViewModel): a model removed from a brand that is then left
        /// unsaved stays stored when another brand is saved.
        /// </summary>
        [Fact]
        public void AModelRemovedFromAnUnsavedBrandStaysWhenAnotherBrandIsSaved()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var brands = new EquipmentBrandViewModel();
                    brands.NewEntity(null);
                    brands.KeyId = "ACME";
                    brands.Description = "Acme";
                    brands.EquipModelKeyId = "P2";
                    brands.EquipModelDescription = "Press 2";
                    brands.SaveEquipModel();
                    brands.SaveEntity(new CommandParameter("save"));

                    brands.KeyId = "ACME";
                    brands.SelectedEquipmentModel = brands.EquipmentModels.Single(x => x.KeyId == "P2");
                    brands.DeleteEquipModel();
                    brands.KeyId = "BOSCH";
                    brands.Description = "Bosch";
                    brands.SaveEntity(new CommandParameter("save"));

                    Assert.Equal("Press 2", new EquipmentModelPresenter().Get("P2").Description);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
