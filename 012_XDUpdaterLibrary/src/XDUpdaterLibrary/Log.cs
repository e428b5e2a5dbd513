/*
 * Appends timestamped entries to xdupdater.log in an errorlog folder relative to the working
 * directory, creating the folder first when it is missing. Exceptions are written with their full
 * text, then each inner exception as its own entry. Plain messages can go to the default file or
 * to any path. Write failures are caught rather than thrown, and WriteToFile passes its own
 * failure on to the default log.
 */
using System;
using System.IO;
using System.Text;

namespace XDUpdaterLibrary
{
    public static class Log
    {
        private const string PATH_LOG = "errorlog";
        private const string FILE_LOG = "xdupdater.log";

        /// <summary>
        /// Any failure to create the folder is ignored. The file open that follows then fails and
        /// is caught by the caller.
        /// </summary>
        static void CheckLogFilePath()
        {
            //check that the file path exists
            try
            {
                if (!Directory.Exists(PATH_LOG))
                {
                    Directory.CreateDirectory(PATH_LOG);
                }
            }
            catch
            {
                //ignore errors and carry on
            }
        }

        /// <summary>
        /// Null is ignored. The finally block recurses into the inner exception even if writing the
        /// outer one failed, so a chain of three exceptions gives three entries. ex.ToString()
        /// already contains the inner text, so inner details appear twice.
        /// </summary>
        public static void Write(Exception ex)
        {
            if (ex == null)
                return;

            CheckLogFilePath();

            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(Path.Combine(PATH_LOG, FILE_LOG), true);
                // The timestamp is day-first with a 24-hour clock, and each entry ends with a
                // separator line.
                sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + "\t" + ex?.ToString());
                sw.WriteLine("__________________________________________________________________________");
                sw.Close();
            }
            catch
            {
                //Don't leave a hanging handle to the file...
                if (sw != null)
                {
                    sw.Close();
                    sw.Dispose();
                }
            }
            finally
            {
                if (ex.InnerException != null)
                    Write(ex.InnerException);
            }
        }

        public static void Write(string message)
        {
            var x = Path.Combine(PATH_LOG, FILE_LOG);
            Write(message, x);
        }


        /// <summary>
        /// The file is opened for appending and created if absent. The errorlog folder is still
        /// created even when path points elsewhere.
        /// </summary>
        public static void Write(string message, string path)
        {
            CheckLogFilePath();
            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\t" + message);
                    sw.WriteLine("__________________________________________________________________________");
                    sw.Close();
                }
            }
            catch
            {
                //Do Nothing
            }

        }

        public static void Write(string message, Exception ex, string path)
        {
            Write(CreateExceptionMessage(message, ex), path);
        }

        /// <summary>
        /// Writes a tab-indented line with no timestamp or separator, and creates no folders.
        /// </summary>
        public static void WriteToFile(string message, string path)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine("\t" + message);
                    sw.Close();
                }
            }
            catch (Exception ex )
            {
                Write(ex.Message);
            }
        }

        /// <summary>
        /// Builds one block of text: the caller's message if not blank, ex.ToString(), then
        /// recursively the inner exception headed by its own Message. For outer A with inner B this
        /// gives message, A.ToString(), B.Message, B.ToString().
        /// </summary>
        private static string CreateExceptionMessage(string message, Exception ex)
        {
            StringBuilder sb = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(message))
                sb.AppendLine(message);

            if (ex == null) return sb.ToString();

            sb.AppendLine(ex.ToString());
            if (ex.InnerException != null)
                sb.AppendLine(CreateExceptionMessage(ex.InnerException.Message, ex.InnerException));
            return sb.ToString();
        }
    }
}
