using System.Collections.Generic;
using RalnoRa.Entities;

namespace XRest.Util
{
    /// <summary>
    /// The button functions MEF brought in (MainWindow.InjectedFunctions), for the lists of functions
    /// read from the functions XML.
    /// </summary>
    public static class MefUtils
    {
        /// <summary>
        /// Adds each injected function that may be loaded, under its own name in every language, as
        /// the button options list does.
        /// </summary>
        public static void AppendMefFunctionsToList(List<XmlComboBoxBE> list)
        {
            if (list == null || MainWindow.AppWindow?.InjectedFunctions == null)
                return;

            foreach (var injectedFunction in MainWindow.AppWindow.InjectedFunctions)
            {
                if (injectedFunction.Value.GetFunctionProperties().CanBeLoaded())
                {
                    string functionName = injectedFunction.Value.GetFunctionName();
                    list.Add(new XmlComboBoxBE(functionName, functionName, functionName, string.Empty, string.Empty));
                }
            }
        }
    }
}
