/*
 * Sends configuration to one scale named by the button parameter, provided its driver is a
 * RubyMaxima. The checks run in order: a name must be given, it must match a configured scale, the
 * scale's driver id must resolve, the driver must be of that type, and the driver's settings must
 * hold the scale's GUID. Each failure shows a translated error and stops. It reuses the scale
 * functions properties, so the same licence module and scale count decide whether it loads and
 * runs.
 */
using System.Linq;

using RalnoRa.Framework;
using RalnoRa.Scales;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(46116)]
    public class ScaleMaxima_SendConf : XDFunction
    {
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            if (!string.IsNullOrWhiteSpace(buttonParameter))
            {
                // Matching ignores case under the invariant culture, and the first match wins.
                var confConfig = GenericScaleManager.Scales.FirstOrDefault(x => x.ScaleName.Equals(buttonParameter, System.StringComparison.InvariantCultureIgnoreCase));
                if (confConfig != null)
                {
                    var driverScale = GenericScaleManager.GetDriverForId(confConfig.IdDriver);
                    if (driverScale == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45726), Language.Translate(45727, buttonParameter));
                        return;
                    }
                    else if (driverScale is RubyMaxima)
                    {
                        RubyMaxima scaleManager = (RubyMaxima)driverScale;
                        // Being listed as a scale is not enough: the driver must also hold
                        // settings under the scale's GUID. Otherwise the same not-found message as
                        // for an unknown name is shown.
                        if (!scaleManager.ScalesSettings.ContainsKey(confConfig.ScaleGuid))
                        {
                            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45725), Language.Translate(45728, buttonParameter));
                            return;
                        }
                        var config = scaleManager.ScalesSettings[confConfig.ScaleGuid];
                        // A fresh settings object carrying only the driver id and the scale GUID
                        // goes to the send dialog together with the driver's stored settings.
                        GenericScaleSettings configScale = new GenericScaleSettings();
                        configScale.IdDriver = "RubyMaxima";
                        configScale.ScaleGuid = confConfig.ScaleGuid;
                        MaximaConfigSendUI configSendUI = new MaximaConfigSendUI(functionPanel.mainWindow, config, configScale, -1);
                        configSendUI.ShowAll();
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41905), Language.Translate(45736, buttonParameter));
                        return;
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45725), Language.Translate(45728, buttonParameter));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(45725), Language.Translate(45737));
                return;
            }
        }

        public string GetFunctionName() => "MAXIMA_SENDCONF";

        public FunctionProperties GetFunctionProperties() => new ScaleFunctionsFunctionProperties();
    }
}
