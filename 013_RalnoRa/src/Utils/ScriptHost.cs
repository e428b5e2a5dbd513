/*
 * Loads C# scripts from files or from source text, makes sure each one begins with a fixed block
 * of using directives, compiles it with CS-Script and calls a method named Execute in it, passing
 * this host as the first argument. StartForTray and Start take a file argument. They turn a bare
 * file name into a path in a scripts folder two levels above the working directory, and split the
 * argument on commas into a path plus extra string arguments. When ScriptDebug is ON, they run a
 * time-stamped copy of the script and delete it afterwards. The scriptHeader field must be rebuilt
 * by BuildScriptHeader before any prefix check. The needsPrepending and fileContent fields carry
 * state from the read step to Prepend. StartScript and Compile work on source text in memory, and
 * failures anywhere are logged, shown or returned rather than thrown.
 */
using CSScriptLibrary;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Text;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    public class ScriptHost
    {
        /// <summary>
        /// Holds the using block for the current call. It is null until BuildScriptHeader first
        /// runs and is rebuilt at the start of every public entry point, so the extra line added by
        /// StartScript or Compile is discarded by the next call.
        /// </summary>
        private StringBuilder scriptHeader;
        /// <summary>
        /// Set when the file read did not already begin with the header. It is reset to false
        /// before each read, so a previous call's value cannot trigger a rewrite.
        /// </summary>
        private bool needsPrepending = false;

        /// <summary>
        /// Exposes common class to Scripts direct calls using a object syntax
        /// </summary>
        public Dictionary<string, object> ScriptVars { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Prepend the headers of Script
        /// </summary>
        private void Prepend(string filePath, string contents)
        {
            // Rewrites the script file in place, so the header becomes part of the file on disk
            // and later runs find it and skip this step.
            File.WriteAllText(filePath, scriptHeader?.ToString() + contents);
        }

        /// <summary>
        /// Start a script file
        /// </summary>
        /// <param name="script"></param>
        public void StartForTray(string script)
        {
            // Only the text before the first comma is treated as the path. If it contains no slash
            // of either kind it is a bare name, so "Job.cs,A,B" becomes the scripts folder path
            // followed by "Job.cs,A,B", and the extra arguments stay attached for the split below.
            if (!script.Split(',')[0].Contains("/") && !script.Split(',')[0].Contains("\\"))
            {
                // Resolved against the current working directory, not the executable's folder.
                string scriptPath = Path.GetFullPath("..//..//scripts//");
                if (!Directory.Exists(scriptPath))
                {
                    Directory.CreateDirectory(scriptPath);
                }
                script = scriptPath + script;
            }
            #region BUILD_SCRIPT_HEADER
            // Must run before the StartsWith checks below, which dereference scriptHeader.
            BuildScriptHeader();
            #endregion
            #region TRATAMENTO_SCRIPT
            string[] scriptParams = script.Split(',');

            // Joins hour, minute, second and millisecond without padding, so 9:05:07.042 gives
            // "95742.script", placed in the working directory.
            string newFileName = DateTime.Now.Hour.ToString() +
            DateTime.Now.Minute.ToString() +
            DateTime.Now.Second.ToString() +
            DateTime.Now.Millisecond.ToString() + ".script";

            needsPrepending = false;

            try
            {
                // When comma-separated arguments follow, only the first element is the file;
                // otherwise the whole string is the path. Both branches do the same steps.
                if (scriptParams.Length > 1)
                {

                    using (StreamReader sr = new StreamReader(scriptParams[0]))
                    {
                        string contents = sr.ReadToEnd();
                        // An exact prefix match, so any difference in order or line endings counts
                        // as a missing header.
                        if (!contents.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = contents;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(scriptParams[0], fileContent);
                    }

                    // In debug mode the copy is compiled and the source file stays open for
                    // editing; otherwise the source itself is compiled. File.Copy throws if that
                    // name already exists, which is caught below.
                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                        File.Copy(scriptParams[0], newFileName);
                    else
                        newFileName = scriptParams[0];
                }
                else
                {

                    using (StreamReader sr = new StreamReader(script))
                    {
                        string contents = sr.ReadToEnd();
                        if (!contents.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = contents;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(script, fileContent);
                    }

                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                        File.Copy(script, newFileName);
                    else
                        newFileName = script;
                }

            }
            catch (Exception ex)
            {
                // A read, write or copy failure is logged and ends the call; nothing is shown to
                // the user.
                Log.Write(ex);
                return;
            }
            #endregion
            try
            {
                Assembly asm;

                // Reuses an assembly already held in CS-Script's cache for the same file name, so
                // the script is not compiled again.
                if (CSScript.ScriptCache != null && CSScript.ScriptCache.Any(s => s.script == newFileName))
                {
                    asm = CSScript.ScriptCache.FirstOrDefault(s => s.script == newFileName)?.asm;
                }
                else
                {
                    // Compiles with warnings at level 0, passing false where Start passes true.
                    asm = CSScript.LoadWithConfig(newFileName, null, false, CSScript.GlobalSettings, "-warn:0");
                }

                // The helper is disposed as soon as Execute returns.
                using (AsmHelper engine = new AsmHelper(asm))
                {
                    ScriptExecute(scriptParams, engine);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            try
            {
                // Only the debug copy is deleted; in normal mode newFileName is the script itself
                // and is left in place.
                if (IniFile.ScriptDebug.ToUpper() == "ON")
                    File.Delete(newFileName);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            } // ignore all errors while deleting
        }

        /// <summary>
        /// Everything after the first comma is passed as string arguments, so "Job.cs,A,B" calls
        /// Execute(host, "A", "B"). The "*.Execute" pattern lets AsmHelper find Execute on any type
        /// in the script assembly.
        /// </summary>
        private void ScriptExecute(string[] scriptParams, AsmHelper helper)
        {
            if (scriptParams.Length > 1)
            {
                // Copies elements 1 to n-1 into a new array, dropping the path.
                string[] fileParams = new string[scriptParams.Length - 1];
                for (var i = 1; i < scriptParams.Length; i++)
                    fileParams[i - 1] = scriptParams[i];
                helper.Invoke("*.Execute", this, fileParams);
            }
            else
            {
                helper.Invoke("*.Execute", this);
            }
        }

        /// <summary>
        /// Build the Header for the Scripts
        /// </summary>
        private void BuildScriptHeader()
        {
            // A new builder each time, so lines added by earlier calls do not accumulate.
            scriptHeader = new StringBuilder();
            scriptHeader.AppendLine("using RalnoRa.Business;");
            scriptHeader.AppendLine("using RalnoRa.Data;");
            scriptHeader.AppendLine("using RalnoRa.Entities;");
            scriptHeader.AppendLine("using RalnoRa.Utils;");
            scriptHeader.AppendLine("using RalnoRa.Framework;");
        }

        /// <summary>
        /// Start a script file
        /// </summary>
        /// <param name="script"></param>
        public void Start(string script)
        {
            #region BUILD_SCRIPT_HEADER
            BuildScriptHeader();
            #endregion
            if (!script.Split(',')[0].Contains("/") && !script.Split(',')[0].Contains("\\"))
            {
                string scriptPath = Path.GetFullPath("..//..//scripts//");
                if (!Directory.Exists(scriptPath))
                {
                    Directory.CreateDirectory(scriptPath);
                }
                script = scriptPath + script;
            }
            // Split after the path is resolved, so element 0 is the full path.
            string[] scriptParams = script.Split(',');
            // Captured by the local function start, which reads it only after ReadScriptContents
            // has assigned it.
            string _fileName = "";

            void start()
            {
                // Always compiles through LoadWithConfig without looking in the script cache,
                // unlike StartForTray.
                using (AsmHelper scScript = new AsmHelper(CSScript.LoadWithConfig(_fileName, null, true, CSScript.GlobalSettings, "-warn:0")))
                {
                    ScriptExecute(scriptParams, scScript);
                    // Requests a generation-0 collection after the script has run.
                    System.GC.Collect(0);
                }
            }
            #region TRATAMENTO_SCRIPT

            try
            {
                // Chooses the file the same way as the two branches in StartForTray.
                _fileName = ReadScriptContents((scriptParams.Length > 1) ? scriptParams[0] : script);
            }
            catch (Exception ex)
            {
                // Read and prepare failures are shown to the user with the exception text but not
                // logged, unlike execution failures below.
                MessageDispatcher.ViewMessage( ViewMessageImage.Warning, Localization.Language.Translate(35974), ex.Message.ToString());
                return;
            }
            #endregion
            try
            {
                start();
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Localization.Language.Translate(35974), ex.Message.ToString());
                Log.Write(ex);
            }

            try
            {
                // In debug mode _fileName is the time-stamped copy; otherwise it is the script
                // itself and stays.
                if (IniFile.ScriptDebug.ToUpper() == "ON")
                    File.Delete(_fileName);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            } // ignore all errors while deleting
        }

        /// <summary>
        /// Buffer shared between the read step and Prepend; it is only assigned when the header is
        /// missing.
        /// </summary>
        private string fileContent = "";
        /// <summary>
        /// Does the same read, prepend and optional copy steps as StartForTray and returns the path
        /// to compile. Exceptions propagate to Start.
        /// </summary>
        private string ReadScriptContents(string fileName)
        {
            string newFileName = DateTime.Now.Hour.ToString() +
            DateTime.Now.Minute.ToString() +
            DateTime.Now.Second.ToString() +
            DateTime.Now.Millisecond.ToString() + ".script";

            needsPrepending = false;

            using (StreamReader sr = new StreamReader(fileName))
            {
                string contents = sr.ReadToEnd();
                if (!contents.StartsWith(scriptHeader.ToString()))
                {
                    needsPrepending = true;
                    fileContent = contents;
                }
            }

            if (needsPrepending)
            {
                Prepend(fileName, fileContent);
            }

            if (IniFile.ScriptDebug.ToUpper() == "ON")
            {
                File.Copy(fileName, newFileName);
            }
            else
            {
                newFileName = fileName;
            }

            return newFileName;
        }

        /// <summary>
        /// Runs source text held in memory. Nothing is written to disk, and Execute receives only
        /// the host.
        /// </summary>
        public void StartScript(string script)
        {
            #region BUILD_SCRIPT_HEADER
            BuildScriptHeader();
            // Adds one more namespace that only the in-memory entry points use.
            scriptHeader.AppendLine("using RalnoRa.GC.Core;");
            #endregion

            #region TRATAMENTO_SCRIPT

            try
            {
                // The check uses the extended header, so text that begins with only the five-line
                // block still gets the full six-line header added in front.
                if (!script.StartsWith(scriptHeader.ToString()))
                {
                    script = scriptHeader?.ToString() + script;
                }
            }
            catch (Exception ex)
            {
                // Errors here are reported as Error messages through the data-layer events.
                EventDispatcher.getDataLayerEvents().SendMessage(Localization.Language.Translate(35974), ex.Message.ToString(), MessageType.Error);
                return;
            }
            #endregion
            try
            {
                // Sets a process-wide CS-Script flag that stays on for later compilations.
                CSScript.GlobalSettings.HideCompilerWarnings = true;
                new AsmHelper(CSScript.LoadCode(script)).Invoke("*.Execute", this);
                System.GC.Collect(0);
            }
            catch (Exception ex)
            {
                EventDispatcher.getDataLayerEvents().SendMessage(Localization.Language.Translate(35974), ex.Message.ToString(), MessageType.Error);
            }

        }

        /// <summary>
        /// Compiles without running. It returns "OK" on success or the exception message otherwise,
        /// so callers must compare the text to tell the two apart. With appendHeader false, the
        /// text is compiled exactly as given.
        /// </summary>
        public string Compile(string script, bool appendHeader = true)
        {
            #region BUILD_SCRIPT_HEADER
            BuildScriptHeader();
            scriptHeader.AppendLine("using RalnoRa.GC.Core;");

            #endregion

            #region TRATAMENTO_SCRIPT

            try
            {
                // The non-short-circuit & evaluates StartsWith even when appendHeader is false, so
                // a null script throws here and its message is returned.
                if (!script.StartsWith(scriptHeader.ToString()) & appendHeader)
                {
                    script = scriptHeader?.ToString() + script;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            #endregion
            try
            {
                CSScript.GlobalSettings.HideCompilerWarnings = true;
                try
                {
                    // The compiled result is not kept; only whether compilation throws matters.
                    var result = CSScript.CompileCode(script);
                    return "OK";
                }
                catch (Exception ex)
                {
                    // Only compile failures are logged; the outer catch returns the message
                    // without logging.
                    Log.Write(ex);
                    return ex.Message;
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

        }
    }

    /// <summary>
    /// Event data pairing a message text with one of the three severities of its nested MessageType
    /// enum.
    /// </summary>
    public class ScriptMessageArgs : System.EventArgs
    {
        public enum MessageType { Information, Warning, Error }
        public MessageType Type { get; set; }
        public string Message { get; set; }
    }
}
