using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Plugins.Manager
{
    /// <summary>
    /// Hands a screen's view model to the plugins that extend screens of its type
    /// (ISimpleViewExtensions&lt;T&gt;): when it is built (Bind), shown, hidden and closed. A plugin
    /// that fails is logged and the others still run.
    /// </summary>
    public static class SimpleViewExtensionManager
    {
        [ImportMany(typeof(ISimpleViewExtensions), AllowRecomposition = true)]
        public static IEnumerable<Lazy<ISimpleViewExtensions>> SimpleViewPlugins;

        public static void BindView(ViewModelBase viewModel)
        {
            Call(viewModel, "Bind");
        }

        public static void ShowView(ViewModelBase viewModel)
        {
            Call(viewModel, "Show");
        }

        public static void HideView(ViewModelBase viewModel)
        {
            Call(viewModel, "Hide");
        }

        /// <summary>False when a plugin refuses to let the screen close.</summary>
        public static bool CloseView(ViewModelBase viewModel)
        {
            return Call(viewModel, "Close").All(result => !(result is bool) || (bool)result);
        }

        private static List<object> Call(ViewModelBase viewModel, string method)
        {
            var results = new List<object>();
            if (viewModel == null || SimpleViewPlugins == null)
                return results;
            foreach (var plugin in SimpleViewPlugins)
            {
                try
                {
                    ISimpleViewExtensions extension = plugin.Value;
                    foreach (Type contract in extension.GetType().GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISimpleViewExtensions<>)))
                    {
                        if (contract.GetGenericArguments()[0].IsInstanceOfType(viewModel))
                            results.Add(contract.GetMethod(method).Invoke(extension, new object[] { viewModel }));
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            return results;
        }
    }
}
