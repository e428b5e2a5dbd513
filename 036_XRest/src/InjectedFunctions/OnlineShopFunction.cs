/*
 * Opens the online shop screen. It is loaded only outside demo mode and only with the delivery
 * licence module active. It runs only when at least one shop is known and a current shop is set;
 * otherwise a translated message is shown. A new properties object is built on each request.
 */
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46107)]
    public class OnlineShopFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties() => new OnlineShopProperties();

        public string GetFunctionName() => "ONLINE_SHOP";

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => new OnlineShopUI();

        private class OnlineShopProperties : FunctionProperties
        {
            public override bool CanBeLoaded() => !SolroMex.IsDemo && SolroMex.IsModuleActive(LicenseModules.ST_XDDelivery);

            public override bool CanExecute() => OnlineShop.AllShops != null && OnlineShop.AllShops.Any() && OnlineShop.Current != null;

            public override string UnableToExecuteMessage => Language.Translate(43303);
        }
    }
}
