/*
 * Holds the fixed file names and folders used by IniFile and Log. Both folders are the working
 * directory, read once when the type first loads, with a separator appended so a file name can
 * simply be concatenated.
 */
using System.IO;

namespace RalnoRa.Utils {
    internal static class Constant {
        public static readonly string IniFile = "rallaras.ini";
        public static readonly string LogFile = "rallaras.log";
        public static readonly string PathLog = Path.Combine(GetApplicationPath()) + Path.DirectorySeparatorChar;
        public static readonly string PathConfig = Path.Combine(GetApplicationPath()) + Path.DirectorySeparatorChar;

        public static string GetApplicationPath() {
            return Directory.GetCurrentDirectory();
        }

        public static string ApplicationVersion {
            get { return "2025.1.0.0"; }
        }
    }
}
