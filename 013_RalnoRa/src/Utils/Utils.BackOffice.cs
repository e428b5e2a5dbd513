using System;
using System.IO;

namespace RalnoRa.Utils
{
    public static partial class Utils
    {
        /// <summary>
        /// The folder can be written to (created first when asked and missing).
        /// </summary>
        public static bool CheckDirectoryAccess(string directory, bool create)
        {
            try
            {
                if (!Directory.Exists(directory))
                {
                    if (!create)
                        return false;
                    Directory.CreateDirectory(directory);
                }
                string probe = Path.Combine(directory, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllText(probe, string.Empty);
                File.Delete(probe);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
