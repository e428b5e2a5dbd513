/*
 * Appends timestamped entries to a log file under Constant.PathLog, and each writer swallows
 * failures of its file write. Every writer except WriteToFile first calls CheckLogFilePath, which
 * creates the directory and deletes the default log once it grows past IniFile.LogSize KB, so the
 * log starts over instead of growing. The exception overloads store the exception for GetLastError
 * and add detail such as the stack trace when IniFile.LogMode is FULL.
 */
using System;
using System.IO;

namespace RalnoRa.Utils
{
	public class Log
	{
		private static Exception _lastError;
		
		public Log()
		{
		}
		
		private static void CheckLogFilePath()
		{
			try
			{
				if (!Directory.Exists(Constant.PathLog))
				{
					Directory.CreateDirectory(Constant.PathLog);
				}

				FileInfo fi = new FileInfo(Constant.PathLog + Constant.LogFile);
				// Integer division counts a 2047-byte file as 1 KB, so the file is deleted only
				// once its whole-KB size exceeds LogSize. If the file does not exist yet, reading
				// Length throws and the empty catch ignores it.
				if (fi.Length / 1024 > IniFile.LogSize)
				{
					fi.Delete();
				}
			}
			catch {}
		}
		
		/// <summary>The log a line goes to; every kind is written to the program's log file.</summary>
		public enum Identifier
		{
			Errors
		}

		/// <summary>An error written to the log it names (the program's log file).</summary>
		public static void Write(Exception ex, Identifier identifier)
		{
			Write(ex);
		}

		public static Exception GetLastError()
		{
			return (_lastError);
		}
		
		public static void Write(Exception ex)
		{
			if (ex == null) { return; }
			
			// Stored before the write, so GetLastError returns this exception even if writing it
			// fails.
			_lastError = ex;
			
			CheckLogFilePath();
			
			StreamWriter sw = null; 
			try
			{
				sw = new StreamWriter(Constant.PathLog + Constant.LogFile, true);
				sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\t" + ex.Message);
				// The mode is trimmed and upper-cased first, so " full " also turns on the detail
				// lines.
				if (IniFile.LogMode.Trim().ToUpper() == "FULL")
				{
					if (ex.Source != null) { sw.WriteLine("\t" + ex.Source.ToString()); }
					if (ex.StackTrace != null) { sw.WriteLine("\t" + ex.StackTrace.ToString()); }
					if (ex.TargetSite != null) { sw.WriteLine("\t" + ex.TargetSite.ToString()); }
				}
				// A separator line closes each entry, so an entry that spans several lines can be
				// told apart from the next one.
				sw.WriteLine("__________________________________________________________________________");
			}
			catch {}
			finally
			{
				if (sw != null) 
				{ 
					sw.Close();
					sw.Dispose();
				}
			}
		}
		
		public static void Write(string message)
		{
            Write(message, Constant.PathLog + Constant.LogFile);
        }

        public static void Write(string message, string path)
        {
            // This checks and trims only the default log file, even when path names another file.
            CheckLogFilePath();

            try
            {
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\t" + message);
                    sw.WriteLine("__________________________________________________________________________");
                }
            }
            catch { }
        }

        /// <summary>
        /// A message with the exception that caused it, in the default log file.
        /// </summary>
        public static void Write(string message, Exception ex)
        {
            Write(message, ex, Constant.PathLog + Constant.LogFile);
        }

        /// <summary>
        /// A message with the exception that caused it, in the given file.
        /// </summary>
        public static void Write(string message, Exception ex, string path)
        {
            if (ex != null)
            {
                _lastError = ex;
                // The exception message goes on the same line after a tab; in FULL mode the stack
                // trace follows on a new line indented by a tab.
                message += "\t" + ex.Message;
                if (IniFile.LogMode.Trim().ToUpper() == "FULL" && ex.StackTrace != null)
                {
                    message += Environment.NewLine + "\t" + ex.StackTrace;
                }
            }
            Write(message, path);
        }

        public static void WriteToFile(string message, string path)
        {
            try
            {
                // This appends a tab-indented line with no timestamp, separator or size check; if
                // the write fails, the failure's message goes to the default log instead.
                using (StreamWriter sw = new StreamWriter(path, true))
                {
                    sw.WriteLine("\t" + message);
                }
            }
			catch (Exception ex)
			{
                Write(ex.Message);
            }
        }

    }
}
