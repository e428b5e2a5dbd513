/*
 * Registers a function that runs the update-pack configuration download when pressed, ignoring the
 * panel and the button parameter. Each request returns a new properties object that adds nothing
 * to the base class.
 */
using System.Xml.Serialization;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;
using RalnoRa.Business;



namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.UPDATE_CONFIG)]
    public class UpdatePackConfigFunction : XDFunction
    {
        /// <summary>
        /// An empty sealed subclass, so every availability rule comes from the FunctionProperties
        /// defaults.
        /// </summary>
        private sealed class UpdatePackConfigFunctionProperties : FunctionProperties { };

        public FunctionProperties GetFunctionProperties()
        {
            return new UpdatePackConfigFunctionProperties();
        }

        public string GetFunctionName()
        {
            return "UPDATE_CONFIG";
        }

        public void ExecuteFunction(ItemsSelectionWT functionPanel, string buttonParameter)
        {
            // Run configuration download
            RalnoRa.Business.UpdatePack.DownloadPackConfiguration.Execute();
        }
    }
}
