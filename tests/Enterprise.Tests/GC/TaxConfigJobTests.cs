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
    /// The taxes screens (ribbon Settings, Taxes): a tax made through XConfigTaxesViewModel and a
    /// tax group that applies it to a tax code and region made through XConfigTaxGroupViewModel,
    /// read back from the database and the program's tax lists.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TaxConfigJobTests
    {
        [Fact]
        public void ATaxAndItsGroupAreMadeThroughTheirScreens()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };

                    var taxes = new XConfigTaxesViewModel();
                    taxes.NewEntity(new CommandParameter("new"));
                    int id = taxes.Id;
                    taxes.Taxe.Description = "Taxa intermédia";
                    taxes.Taxe.Tax = 13;
                    taxes.Taxe.TaxCode = "INT";
                    taxes.SaveEntity(new CommandParameter("save"));
                    Assert.Equal(13, new TaxProvider().Get(id).Tax);
                    Assert.Contains(GlobalVars.GlobalListTaxes, x => x.Id == id);

                    var groups = new XConfigTaxGroupViewModel();
                    groups.TaxGroup.TaxTypeKeyId = "IVA";
                    groups.TaxGroupTaxCodeId = GlobalVars.GlobalListTaxesCodes.Max(x => x.Id) + 1;
                    groups.TaxGroupRegionId = GlobalVars.GlobalListRegions.First().Id;
                    groups.TaxGroupTaxId = id;
                    groups.SaveEntity(new CommandParameter("save"));
                    Assert.Contains(new TaxGroupProvider().GetAll(), x => x.TaxId == id);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
