using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RalnoRa.Utils;

namespace RalnoRa.Resources
{
    public static class ResourceManager
    {
        private static Assembly _resources = null;

        /// <summary>
        /// Gets the URI.
        /// </summary>
        /// <returns>The URI.</returns>
        /// <param name="relativepath">Relativepath.</param>
        public static Uri GetUri(string relativepath)
        {
            Assembly assembly = GetResourcesAssembly();
            // Pack URI into the separately loaded resources assembly; it uses the simple
            // assembly name from GetName.
            return new Uri("pack://application:,,,/" + assembly.GetName().Name + ";component/" + relativepath, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Loaded once and cached from the directory of this assembly. The unescaped path handles
        /// spaces and other encoded characters in the CodeBase URI.
        /// </summary>
        private static Assembly GetResourcesAssembly()
        {
            if (_resources == null)
            {
                var assemblyPath = Assembly.GetExecutingAssembly().CodeBase;
                var builder = new UriBuilder(assemblyPath);
                var path = Uri.UnescapeDataString(builder.Path);
                var resourceAssemblyPath = Path.Combine(Path.GetDirectoryName(path), "RalnoRa.Resources.dll");
                // LoadFile throws if the resources DLL is not next to this assembly.
                _resources = Assembly.LoadFile(resourceAssemblyPath);
            }

            return _resources;
        }

        /// <summary>
        /// Gets the stream.
        /// </summary>
        /// <returns>The stream.</returns>
        /// <param name="name">Name.</param>
        public static Stream GetStream(string name, string assemblyName = "")
        {
            Assembly assembly;

            if (string.IsNullOrEmpty(assemblyName))
            {
                assembly = GetResourcesAssembly();
                // Manifest names are the default namespace plus a dotted path, so
                // "Layouts.PT.X.lst" resolves to "RalnoRa.Resources.Layouts.PT.X.lst". Returns
                // null when no such resource exists.
                return assembly.GetManifestResourceStream("RalnoRa.Resources." + name);
            }

            // The named assembly must already be loaded; SingleOrDefault throws if two loaded
            // assemblies share that name.
            assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(assembly1 => assembly1.GetName().Name == assemblyName);
            return assembly.GetManifestResourceStream(assemblyName + "." + name);
        }

        /// <summary>
        /// Gets the image.
        /// </summary>
        /// <returns>The image.</returns>
        /// <param name="relativepath">Relativepath.</param>
        public static Uri GetImage(string relativepath)
        {
            // Null or empty yields null rather than a URI to the Images folder itself.
            if (string.IsNullOrEmpty(relativepath))
            {
                return null;
            }

            return GetUri("Images/" + relativepath);
        }

        /// <summary>
        /// Gets report stream
        /// Tries to fetch the load language report, case not found defaults to the PT folder
        /// </summary>
        /// <returns>The report.</returns>
        /// <param name="reportName">Report name.</param>
        public static Stream GetReport(string reportName, string extension = ".lst")
        {
            // Tries the current language folder first, for example "Layouts.EN.Sales.lst", then
            // falls back to PT; it returns null if neither exists.
            var report = GetStream("Layouts." + IniFile.Lang.ToUpper() + "." + reportName + extension);
            if (report == null)
            {
                report = GetStream("Layouts." + "PT" + "." + reportName + extension);
            }

            return report;
        }

        /// <summary>
        /// Gets report stream
        /// Tries to fetch the load language report, case not found defaults to the PT folder
        /// </summary>
        /// <returns>The report.</returns>
        /// <param name="reportName">Report name.</param>
        public static Stream GetReportThumbnail(string reportName, string extension = ".lsv")
        {
            // Same lookup as GetReport but with the ".lsv" extension by default.
            var report = GetStream("Layouts." + IniFile.Lang.ToUpper() + "." + reportName + extension);
            if (report == null)
            {
                report = GetStream("Layouts." + "PT" + "." + reportName + extension);
            }

            return report;
        }        
    }
}
