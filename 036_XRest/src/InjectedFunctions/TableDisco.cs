/*
 * Registers a function that runs the MESA_DISCO action of the shared items selection panel. Its
 * properties allow it to be loaded and executed at all times.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.DISCO)]
    public class TableDisco : XDFunction
    {
        /// <summary>
        /// Created on first request and reused afterwards, so every GetFunctionProperties call on
        /// one instance returns the same object.
        /// </summary>
        private TableDiscoProperties _properties;

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Acts on the instance returned by GetInstance rather than on the functionPanel passed
            // in.
            ItemsSelectionWT.GetInstance().MESA_DISCO();
        }
        public string GetFunctionName()
        {
            // Translated on each call, so the name follows the current language.
            return Language.Translate(LanguageIndex.TableDisco);
        }
        public FunctionProperties GetFunctionProperties()
        {
            return _properties ?? (_properties = new TableDiscoProperties());
        }

        public class TableDiscoProperties : FunctionProperties
        {
            /// <summary>
            /// The function should always be loaded
            /// </summary>
            /// <returns>True</returns>
            public override bool CanBeLoaded()
            {
                return true;
            }
            /// <summary>
            /// The function can always be executed
            /// </summary>
            /// <returns>True</returns>
            public override bool CanExecute()
            {
                return true;
            }
        }
    }
}
