using System;
using System.Linq;
using System.Reflection;
using System.IO;
using Microsoft.CSharp;
using RalnoRa.Utils;

namespace RalnoRa.Resources
{
    public static class ResourceManager
    {
        #region Variables and Properties
        private static Assembly _resources;
        #endregion

        /// <summary>
        /// The pack scheme is known once WPF is loaded; a program without WPF (a service, a test)
        /// gets it registered here so that resource addresses can still be made.
        /// </summary>
        static ResourceManager()
        {
            if (!UriParser.IsKnownScheme("pack"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
        }

        #region Methods
        /// <summary>
        /// Builds a WPF pack URI into the resources assembly.
        /// </summary>
        public static Uri GetUri(string relativepath)
        {
            // Without the resources assembly next to the program (a service, a test) the address
            // still names it: the image is looked up only when a screen shows it.
            Assembly info = GetResourcesAssembly();
            string assemblyName = info != null ? info.GetName().Name : "RalnoRa.Resources";
            return new Uri("pack://application:,,,/" + assemblyName + ";component/" + relativepath, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// The assembly is cached after the first successful load. It is looked for next to the
        /// executing assembly, and UnescapeDataString turns escapes such as %20 back into path
        /// characters. If the file is absent, the result is null and the next call tries again.
        /// </summary>
        private static Assembly GetResourcesAssembly()
        {
            if (_resources != null)
                return _resources;

            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string path = Uri.UnescapeDataString(uri.Path);
            path = Path.Combine(Path.GetDirectoryName(path), "RalnoRa.Resources.dll");
            if (File.Exists(path))
                _resources = Assembly.LoadFile(path);

            return _resources;
        }

        /// <summary>
        /// With no assembly name, names are prefixed with "RalnoRa.Resources." and read from the
        /// resources assembly. Otherwise the named assembly must already be loaded. Returns null
        /// when nothing is found. SingleOrDefault throws if two loaded assemblies share the name.
        /// </summary>
        public static Stream GetStream(string name, string assemblyName = "" )
        {
            if (string.IsNullOrEmpty(assemblyName))
            {
                Assembly info = GetResourcesAssembly();
                if (info != null)
                    return info.GetManifestResourceStream("RalnoRa.Resources." + name);
                else
                    return null; 
            }
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().SingleOrDefault(loaded => loaded.GetName().Name == assemblyName);
            if (assembly == null)
                return null;
            return assembly.GetManifestResourceStream(assemblyName + "." + name);
        }

        public static Uri GetImage(string relativepath)
        {
            if (string.IsNullOrEmpty(relativepath))
                return null; 

            return GetUri("Images/" + relativepath);
        }

        /// <summary>
        /// Reads the layout for the current language first, then falls back to PT. For example,
        /// language "en" and report "Invoice" try Layouts.EN.Invoice.lst, then
        /// Layouts.PT.Invoice.lst.
        /// </summary>
        public static Stream GetReport(string reportName, string extension = ".lst")
        {
            Stream streem = GetStream(@"Layouts." + IniFile.Lang.ToUpper() + @"." + reportName + extension);
            if (streem == null)
                streem = GetStream(@"Layouts.PT." + reportName + extension);
            return streem;
        }

        public static Stream GetReportThumbnail(string reportName, string extension = ".lsv")
        {
            Stream streem = GetStream(@"Layouts." + IniFile.Lang.ToUpper() + @"." + reportName + extension);
            if (streem == null)
                streem = GetStream(@"Layouts.PT." + reportName + extension);
            return streem;
        }
        #endregion
    }
}
