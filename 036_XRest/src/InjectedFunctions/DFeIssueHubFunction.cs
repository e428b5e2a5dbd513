/*
 * Opens the electronic fiscal document issue hub from the item selection panel and is loaded only
 * for the client country code 55. ExecuteFunction first asks the panel to validate the current
 * global board and employee, and it stops silently if that check fails.
 */
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace XRest.InjectedFunctions
{
    [FunctionDescription("Central de emissão de Documentos Fiscais Eletrônicos (DFe)")]
    public class DFeIssueHubFunction : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (!functionPanel.ValidateBoardEmployeeRedirect(GlobalVars.GlobalBoardNumber, GlobalVars.GlobalEmployeeNumber))
            {
                return;
            }

            new DFeIssueHub.DFeIssueHubUI(functionPanel.mainWindow);
        }

        public string GetFunctionName() => "DFE_ISSUE_HUB";

        /// <summary>
        /// The field is initialised at construction, so this returns that one shared instance.
        /// </summary>
        public FunctionProperties GetFunctionProperties() => _properties ?? new DFeIssueHubProperties();

        private readonly DFeIssueHubProperties _properties = new DFeIssueHubProperties();

        public class DFeIssueHubProperties : FunctionProperties
        {
            public override bool CanBeLoaded()
            {
                return SolroMex.ClientCountryCode == 55; //BRASIL
            }
        }
    }
}
