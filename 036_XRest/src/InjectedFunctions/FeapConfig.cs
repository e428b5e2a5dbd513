/*
 * Opens the configuration of the public entities document submission manager. The class is its own
 * properties object: execution needs the web services communication licence module, and otherwise
 * a translated message is shown.
 */
using RalnoRa.Business;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    public class FeapConfig : FunctionProperties, XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter) => new PublicEntitiesDocumentSubmissionManager().ShowConfig();

        public string GetFunctionName() => "FEAP_CONFIG";

        public FunctionProperties GetFunctionProperties() => this;

        public override bool CanExecute() => SolroMex.IsModuleActive(LicenseModules.IC_Modulo_de_Comunicao_em_WebServices);

        public override string UnableToExecuteMessage => Language.Translate(14124);
    }
}
