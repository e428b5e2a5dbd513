using System.Xml.Serialization;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Framework.Hardware;
using RalnoRa.Framework.Input;
using RalnoRa.License;
using RalnoRa.Rest.PrintModel;
using RalnoRa.Utils;
using RalnoRa.Utils.Context;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Xml;
using XRest.Rest;
using RalnoRa.Framework.Hardware.RestPrint;
using RalnoRa.Data;
using RalnoRa.Printers;
using RalnoRa.PrintModel;
using RalnoRa.Business;
using RalnoRa.Utils.WCF;

using RalnoRa.Peripherals.Printing;


namespace XRest.InjectedFunctions
{
    [FunctionDescription(LanguageIndex.UPDATE_CONFIG)]
    public class UpdatePackConfigFunction : XDFunction
    {
        /// <summary>
        /// Empty properties; the base class defaults decide loading and execution.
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
            UpdatePack.DownloadPackConfiguration.Execute();
        }
    }
}
