/*
 * Opens the scale functions screen, either for one scale named by the button parameter or, when
 * the parameter is blank, without a specific scale. It is loaded only with the scale licence
 * module active and runs only when at least one scale is configured. The properties class is also
 * used by the configuration sending function.
 */
using System.Linq;

using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Scales;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46115)]
    public class ScaleFunctions : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            GenericScaleManager scaleManager = new GenericScaleManager();

            if (!string.IsNullOrWhiteSpace(buttonParameter))
            {
                // Names match without regard to case under the invariant culture, and if two
                // scales share a name the first in the list is used.
                var scaleConfig = GenericScaleManager.Scales.FirstOrDefault(x => x.ScaleName.Equals(buttonParameter, System.StringComparison.InvariantCultureIgnoreCase));
                if (scaleConfig != null)
                {
                    // A scale whose driver id resolves to no driver is reported by name, and its
                    // functions are not opened.
                    if (GenericScaleManager.GetDriverForId(scaleConfig.IdDriver) == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45726), Language.Translate(45727, buttonParameter));
                        return;
                    }
                    scaleManager.ShowScaleFunctions(scaleConfig);
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45725), Language.Translate(45728, buttonParameter));
                    return;
                }
            }
            else
            {
                scaleManager.ShowScaleFunctions();
            }
        }

        public string GetFunctionName() => "SCALE_FUNC";

        public FunctionProperties GetFunctionProperties() => new ScaleFunctionsFunctionProperties();
    }
    public class ScaleFunctionsFunctionProperties : FunctionProperties
    {
        public override bool CanBeLoaded() => SolroMex.IsModuleActive(LicenseModules.ST_XDScale);

        public override bool CanExecute() => GenericScaleManager.Scales.Count > 0;

        public override string UnableToExecuteMessage => Language.Translate(45707);
    }
}
