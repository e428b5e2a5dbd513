namespace XRest.InjectedFunctions
{
    using RalnoRa.Entities;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    /// <summary>
    /// MESA: Table function
    /// </summary>
    [FunctionDescription(LanguageIndex.MESA)]
    public class TableFunction : XDFunction
    {
        /// <summary>
        /// Function properties
        /// </summary>
        private TableProperties _properties;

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
                ItemsSelectionWT.GetInstance().MESA();
            }
        }

        /// <summary>
        /// Gets the function name
        /// </summary>
        /// <returns>Function name</returns>
        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.TABLE);
        }

        /// <summary>
        /// Get function properties
        /// </summary>
        /// <returns>Function properties</returns>
        public FunctionProperties GetFunctionProperties()
        {
            // One properties instance is created lazily and reused, so its last message stays with
            // it.
            return _properties ?? (_properties = new TableProperties());
        }
    }
}
