/*
 * Registers function "CFOP", which opens a numeric keyboard. On OK it sets the general CFOP used
 * for DFe issue data if CfopManager finds the entered code, and shows an error otherwise. It can
 * be loaded only on Brazil setups.
 */
using Gtk;
using RalnoRa.Business.Brazil.FiscalTables;
using RalnoRa.Utils;

namespace XRest.InjectedFunctions
{
    public class CFOPFunction : XDFunction
    {
        public FunctionProperties GetFunctionProperties()
        {
            return new CFOPProperties();
        }

        public string GetFunctionName()
        {
            return "CFOP";
        }
	
	public void ExecuteFunction(XRest.ItemsSelectionWT functionPanel, string buttonParameter)
        {
	    MacEmployeeKeyboardWT macEmployeeKeyboardWT = new MacEmployeeKeyboardWT((Window)functionPanel.mainWindow, "CFOP", 0);
	    // The entered double is truncated by the int cast, so 5102.7 becomes 5102 for both the
	    // lookup and the stored value.
	    macEmployeeKeyboardWT.OnOKClickedEvent += delegate(double value)
	    {
	   	 if (CfopManager.Get((int)value) == null)
		 {
			MessageDG.ShowError("CFOP", "Inseriu um CFOP inválido. Por favor verifique.");
			return;
		 }
		 // A shared static value. After an invalid entry it keeps its previous value, because of
		 // the early return above.
		 RalnoRa.Business.Brazil.DFeIssueData.GeneralCfop = (int)value;
	      };
        }

        class CFOPProperties : FunctionProperties
        {
            public override bool CanBeLoaded()
            {
                return GlobalVars.GlobalIsBrazil;
            }
            public override bool CanExecute()
            {
                return true;
            }
            public override string UnableToExecuteMessage { get { return ""; } }
        }
     
    }
}
