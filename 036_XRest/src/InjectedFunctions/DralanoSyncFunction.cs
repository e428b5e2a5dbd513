/*
 * Registers function "DRALANO_SYNC", which opens an AirMenuSyncUI over the main window using the
 * global AirMenu config. Execution is allowed only when that config exists and its EnterpriseId is
 * not empty; otherwise message 43312 applies. A new properties object is created on each call.
 */
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    public class DralanoSyncFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new DralanoSyncProperties();
        }
        public string GetFunctionName()
        {
            return "DRALANO_SYNC";
        }
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            new AirMenuSyncUI(functionPanel.mainWindow, null, GlobalVars.GlobalAirMenuConfig);
        }
        class DralanoSyncProperties : FunctionProperties
        {
            public override bool CanBeLoaded()
            {
                return true;
            }
            public override bool CanExecute()
            {
                // The null check comes first, so EnterpriseId is read only when the config exists.
                return GlobalVars.GlobalAirMenuConfig != null && 
                      !string.IsNullOrEmpty(GlobalVars.GlobalAirMenuConfig.EnterpriseId);
            }
            public override string UnableToExecuteMessage => Language.Translate(43312);
        }
    }
}
