using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// MESA-PNL: Table PNL function
    /// </summary>
    [FunctionDescription(LanguageIndex.MESA_PNL)]
    public class TablePNL : XDFunction
    {
        /// <summary>
        /// Function properties
        /// </summary>
        private TablePNLProperties _properties;

        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Nothing happens while flagEnvia is set; the parameter goes to MESA_PNL unchecked.
            if (!functionPanel.flagEnvia)
            {
                ItemsSelectionWT.GetInstance().MESA_PNL(buttonParameter);
            }
        }

        /// <summary>
        /// Gets the function name
        /// </summary>
        /// <returns>Function name</returns>
        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.TablePNL);
        }

        /// <summary>
        /// Get function properties
        /// </summary>
        /// <returns>Function properties</returns>
        public FunctionProperties GetFunctionProperties()
        {
            // One properties instance is created lazily and reused.
            return _properties ?? (_properties = new TablePNLProperties());
        }
    }
}
