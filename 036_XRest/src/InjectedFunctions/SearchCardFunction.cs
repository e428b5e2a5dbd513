/*
 * Registers a function that opens the card-search parameters window over the main window. It loads
 * only in the two products its properties allow and, once loaded, is never blocked from executing.
 */
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Forms;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.SEARCH_BY_CARD)]
    public class SearchCardFunction : XDFunction
    {
        /// <summary>
        /// Performs the custom function routine
        /// </summary>
        /// <param name="functionPanel">Access to the main app window</param>
        /// <param name="buttonParameter">Function parameter</param>
        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // The new window object is neither kept nor read here, so the search and its result
            // are handled entirely by that window.
            new SearchCardParamsUI(functionPanel.mainWindow);
        }
        public string GetFunctionName()
        {
            return Language.Translate(LanguageIndex.SearchCardFunction);
        }
        public FunctionProperties GetFunctionProperties()
        {
            return new SearchCardProperties();
        }
        public class SearchCardProperties : FunctionProperties
        {
            public override bool CanBeLoaded()
            {
                // Loading depends only on the licensed product; in any other product the function
                // is not loaded.
                return SolroMex.XDProduct == XDProducts.Paribus || SolroMex.XDProduct == XDProducts.XDRest;
            }
            public override bool CanExecute()
            {
                return true;
            }
            public override string UnableToExecuteMessage
            {
                get
                {
                    // The text is translated on each read, so it follows the current language.
                    return Language.Translate(LanguageIndex.ScanCardNotAvailable);
                }
            }
        }
    }
}
