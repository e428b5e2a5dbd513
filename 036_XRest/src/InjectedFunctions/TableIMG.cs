using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    /// <summary>
    /// Button function that calls MESA_IMG with the raw button parameter, which is not validated
    /// here.
    /// </summary>
    [FunctionDescription(LanguageIndex.MESAIMG)]
    public class TableIMG : XDFunction
    {
        /// <summary>
        /// Function properties
        /// </summary>
        private TableIMGProperties _properties;

        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Nothing happens while flagEnvia is set on the panel.
            if(!functionPanel.flagEnvia)
            {
                ItemsSelectionWT.GetInstance().MESA_IMG(buttonParameter);
            }
        }

        /// <summary>
        /// Gets the function name
        /// </summary>
        /// <returns>Function name</returns>
        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.TableIMG);
        }

        /// <summary>
        /// Get function properties
        /// </summary>
        /// <returns>Function properties</returns>
        public FunctionProperties GetFunctionProperties()
        {
            // One properties instance is created lazily and reused.
            return _properties ?? (_properties = new TableIMGProperties());
        }
    }

    /// <summary>
    /// TableIMGProperties
    /// </summary>
    public class TableIMGProperties : FunctionProperties
    {
        /// <summary>
        /// Can this function be loaded this time
        /// </summary>
        /// <returns>Always true</returns>
        public override bool CanBeLoaded()
        {
            return true;
        }

        /// <summary>
        /// Can this function be executed?
        /// </summary>
        /// <returns>Always true</returns>
        public override bool CanExecute()
        {
            return true;
        }
    }
}
