/*
 * Registers function "FE", which loads the AGT settings if they are missing and then opens the AGT
 * invoice-status window over the main window. It can be loaded only when the global flag for AO
 * electronic invoicing is set, and CanExecute returns true without any checks.
 */
using Gtk;
using RalnoRa.Utils;
using XRest.UI_Forms;

namespace XRest.InjectedFunctions
{
    [FunctionDescription("Função responsável por obter o estado das faturas comunicadas à AGT, registar faturas ainda não comunicadas e processar a retificação das faturas que foram rejeitadas pela AGT")]
    public class AgtDocumentStatusFunction : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {            
            GlobalVars.LoadAGTSettingsIfMissing();
            new AgtInvoiceStatusUI(functionPanel.mainWindow);
        }

        public string GetFunctionName()
        {
            return "FE";
        }

        public FunctionProperties GetFunctionProperties()
        {
            // A new properties instance is created on each call; nothing is cached.
            return new AgtDocumentStatusProperties();
        }

        public class AgtDocumentStatusProperties : FunctionProperties
        {           
            public override bool CanBeLoaded()
            {
                return GlobalVars.IsElectronicInvoiceAOConfigured;
            }

            public override bool CanExecute()
            {
                return true;
            }

            /// <summary>
            /// CanExecute here never returns false, so a failed check never leads to this text
            /// being shown.
            /// </summary>
            public override string UnableToExecuteMessage => $"Não foi possível executar  A função FE";
        }
    }
}
