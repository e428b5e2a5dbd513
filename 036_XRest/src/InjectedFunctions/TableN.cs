using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{

    /// <summary>
    /// MESA-#: Table # function
    /// </summary>
    [FunctionDescription(LanguageIndex.MESA_N)]
    public class TableN : XDFunction
    {
        /// <summary>
        /// Function properties
        /// </summary>
        private TableNProperties _properties;

        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Nothing happens while flagEnvia is set, not even the parameter check.
            if (!functionPanel.flagEnvia)
            {
                // The parameter must pass validation before MESA_N gets it; when it fails the user
                // is told and nothing else happens.
                if (!Function.ValidadeFunctionParameter(buttonParameter, true, false))
                {
                    MessageDG.ShowInfo(functionPanel.mainWindow, Constant.ApplicationName, Language.Translate(LanguageIndex.CUSTOMER_SELECTION_FUNCTION_NOT_SET));
                    return;
                }

                ItemsSelectionWT.GetInstance().MESA_N(buttonParameter);
            }
        }

        /// <summary>
        /// Gets the function name
        /// </summary>
        /// <returns>Function name</returns>
        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.TableN);
        }

        /// <summary>
        /// Get function properties
        /// </summary>
        /// <returns>Function properties</returns>
        public FunctionProperties GetFunctionProperties()
        {
            // One properties instance is created lazily and reused.
            return _properties ?? (_properties = new TableNProperties());
        }
    }
}
