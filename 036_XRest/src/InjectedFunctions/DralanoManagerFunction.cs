/*
 * Registers function "DRALANO_MANAGER", which fetches new delivery orders and then raises the
 * order-request UI through DeliveryExtenderManager, in that order. In demo mode both
 * ExecuteFunction and CanExecute refuse, using the same message code, 38204. A new properties
 * object is created on each call.
 */
using Gtk;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    public class DralanoManagerFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new DralanoManagerProperties();
        }
        public string GetFunctionName()
        {
            return "DRALANO_MANAGER";
        }
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Checked again here, although CanExecute also refuses demo mode, so a call made
            // without that check still stops.
            if (SolroMex.IsDemo)
            {
                MessageDG.ShowExclamation(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(38204));
                return;
            }

            DeliveryExtenderManager.GetNewOrders();
            DeliveryExtenderManager.OnShowOrderRequestUI(true);
        }

        class DralanoManagerProperties : FunctionProperties
        {
            public override bool CanBeLoaded()
            {
                return true;
            }
            public override bool CanExecute()
            {
                return !SolroMex.IsDemo;
            }
            public override string UnableToExecuteMessage => Language.Translate(38204);
        }
    }
}
