/*
 * Writes timestamped entries to plain text log files, apart from the NLog-based XDLogger. Each
 * entry carries the time and ApplicationVersion and ends with a separator line. The overloads
 * taking an Exception or an Identifier resolve to Constant.LogFile in the log folder, while the
 * path overloads write wherever they are told. Before each timestamped write, CheckLogFilePath
 * sets aside a file that has grown past LogSize kilobytes. The Write overloads swallow their own
 * failures, and the last exception passed in is kept for GetLastError.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace RalnoRa.Utils {
    public class Log {
        #region Constructor

        public Log () {
        }

        #endregion

        #region Verbs

        /// <summary>
        /// A null or blank name means the default log file.
        /// </summary>
        static private void CheckLogFilePath(string logFile = null) {
            if (string.IsNullOrWhiteSpace(logFile)) {
                logFile = Constant.LogFile;
            }

            string logPath = Constant.PathLog;

            // When the name is an existing file with a directory part, that directory and the bare
            // file name are used instead of the log folder.
            if (File.Exists(logFile)) {
                var path = Path.GetDirectoryName(logFile);
                if (!string.IsNullOrWhiteSpace(path)) {
                    logPath = path;
                    logFile = Path.GetFileName(logFile);
                }
            }

            // Any failure here is ignored, including reading Length of a file that does not exist
            // yet.
            try {
                if (!Directory.Exists(logPath)) {
                    Directory.CreateDirectory(logPath);
                }

                FileInfo fileInfo = new FileInfo(Path.Combine(logPath, logFile));

                // Size is compared in whole kilobytes: with LogSize 1024, the file is set aside
                // once it reaches 1,049,600 bytes (1025 KB). It is renamed with a yyyyMMddHHmmss
                // prefix, so the next write starts a new file.
                if (fileInfo.Length / 1024 > LogSize) {
                    File.Move(fileInfo.FullName, Path.Combine(logPath, DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + logFile));
                }
            } catch {
            }
        }

        static public Exception GetLastError() {
            return _lastError;
        }

        static public void Write(Exception ex) {
            Write(ex, Identifier.Default);
        }

        static public void Write(Exception ex, Identifier logIdentifier) {
            if (ex == null) {
                return;
            }

            // Stored before any file work, so GetLastError reflects this exception even if writing
            // fails.
            _lastError = ex;

            var path = GetLogPath(logIdentifier);
            CheckLogFilePath(path);

            StreamWriter writer = null;

            try {
                // The log folder already ends in a separator, so plain concatenation forms the
                // full path.
                writer = new StreamWriter(Constant.PathLog + path, true);

                writer.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + Constant.ApplicationVersion + " \t" + ex.Message);
                writer.WriteLine(ex.ToString());
                writer.WriteLine("__________________________________________________________________________");
            } catch {
            } finally {
                if (writer != null) {
                    writer.Close();
                    writer.Dispose();
                }

                //Treat Inner Exceptions
                if (ex.InnerException != null) {
                    // Each inner exception is written as its own entry, recursively, even when
                    // this entry failed. Each of those calls also sets _lastError, so GetLastError
                    // ends up returning the innermost exception.
                    Write(ex.InnerException);
                }
            }
        }

        static public void Write(string message) {
            Write(message, Identifier.Default);
        }

        static public void Write(string message, Identifier logIdentifier = Identifier.Default) {
            // The identifier is turned into a full path here, and the entry is written through the
            // path overload.
            Write(message, Constant.PathLog + GetLogPath(logIdentifier));
        }

        static public void Write(string message, string path) {
            CheckLogFilePath(path);

            try {
                using (StreamWriter writer = new StreamWriter(path, true)) {
                    writer.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + Constant.ApplicationVersion + " \t" + message);
                    writer.WriteLine("__________________________________________________________________________");
                }
            } catch {
            }
        }

        static public void Write(string message, Exception ex, string path) {
            Write(CreateExceptionMessage(message, ex), path);
        }

        static public void WriteToFile(string message, string path) {
            try {
                using (StreamWriter writer = new StreamWriter(path, true)) {
                    writer.WriteLine("\t" + message);
                }
            } catch (Exception ex) {
                // A failed raw write is reported as a timestamped entry in the default log.
                Write(ex.Message);
            }
        }
    
        static public string DumpEventLog() {
            // The event log is read only on Windows; elsewhere nothing is written and null is
            // returned.
            if (!Platform.IsWindows)
                return null;

            const string source = "Application";
            EventLog eventLog = new EventLog();
            eventLog.Log = source;

            StringBuilder stringBuilder = new StringBuilder();
            // Walks the entries from newest to oldest, with i counting matches, so at most 10
            // matching entries are collected.
            for (int i = 0, j = eventLog.Entries.Count - 1; j >= 0 && i < 10; j--) {
                EventLogEntry entry = eventLog.Entries[j];

                if (entry.Message.Contains("RalnoRa.GC.Launcher.exe") ||
                    entry.Message.Contains("RalnoRa.GC.exe") ||
                    entry.Message.Contains("xdwin.exe") ||
                    entry.Message.Contains("xd.exe") ||
                    entry.Message.Contains("mono.exe")
                ) {
                    stringBuilder.AppendLine("=====================================================================================================");
                    stringBuilder.AppendFormat("{0} - {1}", entry.TimeGenerated, entry.Message);
                    stringBuilder.AppendLine();
                    stringBuilder.AppendLine("=====================================================================================================");
                    i++;
                }
            }

            // Date and time in fixed digits: the culture's short formats can contain '/' or ':',
            // which are not valid in file names.
            string fileName = Path.Combine(Constant.PathLog, string.Format("Dump_{0:yyyyMMdd}-{0:HHmm}.log", DateTime.Now));
            // Appending means two dumps in the same minute share one file; the returned name lets
            // the caller find it.
            File.AppendAllText(fileName, stringBuilder.ToString());
            return fileName;
        }

        #endregion

        #region Helper

        static private string CreateExceptionMessage(string message, Exception ex) {
            StringBuilder writer = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(message)) {
                writer.AppendLine(message);
            }

            if (ex != null) {
                // The full ToString text is added only when Source is set. Inner exceptions are
                // then added recursively, each preceded by its own message.
                if (ex.Source != null) {
                    writer.AppendLine(ex.ToString());
                }

                if (ex.InnerException != null) {
                    writer.AppendLine(CreateExceptionMessage(ex.InnerException.Message, ex.InnerException));
                }
            }

            return writer.ToString();
        }

        static private string GetLogPath(Identifier logIdentifier) {
            // Every identifier maps to the same file name.
            return Constant.LogFile;
        }

        #endregion

        #region Properties

        static private Exception _lastError;

        public static int LogSize { get; set; } = 1024;
        #endregion

        #region Enumerator

        public enum Identifier {
            Default
        }

        #endregion
    }
}
