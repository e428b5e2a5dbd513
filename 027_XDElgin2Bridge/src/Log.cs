/*
 * Appends timestamped lines to Log.txt in the process's current working directory, creating the
 * file first when it is missing. The exception overload reduces an exception to its source and
 * message and passes that to the string overload.
 */
using System;
using System.IO;

namespace XDElgin2Bridge
{
    public static class Log
    {
        private const string FILE_NAME = "Log.txt";
        private static string ConfigFilePath { get { return Path.Combine(Directory.GetCurrentDirectory(), Log.FILE_NAME); } }
        public static void Write(string message)
        {
            FileStream fs = null;
            if (!File.Exists(ConfigFilePath))
            {
                using (fs = File.Create(ConfigFilePath)) { };
            }

            try
            {
                if (!String.IsNullOrEmpty(message))
                {
                    StreamWriter sw = new StreamWriter(ConfigFilePath, true);
                    // Adds an extra \r\n after WriteLine's own line ending, so consecutive entries
                    // are separated by a blank line.
                    sw.WriteLine(DateTime.Now + " - " + message + "\r\n");
                    sw.Close();
                }
            }
            catch 
            {
                
            }
            
        }

        public static void Write(Exception ex)
        {
            string msg = "Source: " + ex.Source + "; Message: " + ex.Message;
            Log.Write(msg);
        }
    }
}
