/*
 * Compiles and runs a CS-Script file and invokes its Execute method. The input is a
 * comma-separated string: the first part is the script path and the remaining parts are passed to
 * Execute as a string array, after the host itself. When IniFile.ScriptDebug is "ON", the script
 * is copied to a time-named file in the working directory, that copy is compiled, and it is
 * deleted afterwards. A missing or unreadable file stops the run with a MessageDG error, and
 * run-time errors are both shown and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CSScriptLibrary;
using RalnoRa;
using RalnoRa.Utils;

namespace XRest
{
    public class ScriptHost
    {

        /// <summary>
        /// Execute always receives this host as its first argument, so a script can read and write
        /// these values through it.
        /// </summary>
        public Dictionary<string, object> ScriptVars { get; set; } = new Dictionary<string, object>();

        public void Start(string script)
        {
            // Only the first comma part is tested; a bare name gets the full path of the scripts
            // folder two levels above the current directory prepended, e.g. "report.cs,a,b"
            // becomes "<that folder>report.cs,a,b".
            if (!script.Split(',')[0].Contains("/") && !script.Split(',')[0].Contains("\\"))
                script = System.IO.Path.GetFullPath("..//..//scripts//") + script;

            string[] arguments = script.Split(',');
            // Hour, minute, second and millisecond are joined without padding, so 9:05:07.030
            // gives "95730.script", a relative name created in the current directory.
            string newFileName = DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString() + ".script";

            try
            {
                if (arguments.Length > 1)
                {
                    // The file is read and the text discarded only to check it can be opened; a
                    // failure jumps to the catch below and nothing is compiled.
                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(arguments[0]))
                    {
                        streamReader.ReadToEnd();
                    }

                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(arguments[0], newFileName);
                    }
                    else
                    {
                        // Without debug mode the original file is compiled directly.
                        newFileName = arguments[0];
                    }
                }
                else
                {
                    using (System.IO.StreamReader streamReader = new System.IO.StreamReader(script))
                    {
                        streamReader.ReadToEnd();
                    }

                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(script, newFileName);
                    }
                    else
                    {
                        newFileName = script;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(null, "Script Error", ex.Message.ToString());
                return;
            }

            try
            {
                string[] argumentsClean = null;

                if (arguments.Length > 1)
                {
                    argumentsClean = new string[(arguments.Length - 1)];

                    for (int i = 1; i < arguments.Length; i++)
                    {
                        argumentsClean[i - 1] = arguments[i];
                    }
                }

                Assembly assembly = null;
                // The cache is matched on the exact file name; in debug mode each run has a new
                // name, so the lookup is unlikely to match.
                if (CSScript.ScriptCache != null && CSScript.ScriptCache.Any(s => s.script == newFileName))
                {
                    assembly = CSScript.ScriptCache.FirstOrDefault(s => s.script == newFileName)?.asm;
                }
                else
                {
                    // "-warn:0" is passed as a compiler option that turns compiler warnings off.
                    assembly = CSScript.LoadWithConfig(newFileName, null, false, CSScript.GlobalSettings, "-warn:0");
                }

                using (AsmHelper scriptX = new AsmHelper(assembly))
                {
                    // "*.Execute" matches an Execute method on any type in the script, so the
                    // script must declare one whose parameters fit the host alone or the host plus
                    // a string array.
                    if (argumentsClean != null)
                        scriptX.Invoke("*.Execute", new object[] { this, argumentsClean });
                    else
                        scriptX.Invoke("*.Execute", new object[] { this });
                }
            }
            catch (Exception ex)
            {
                MessageDG.ShowError(null, "Script Error", ex.Message.ToString());
                Log.Write(ex);
            }
            try
            {
                // The file is deleted only in debug mode, because only then is newFileName the
                // temporary copy rather than the user's script.
                if (IniFile.ScriptDebug.ToUpper() == "ON")
                {
                    System.IO.File.Delete(newFileName);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

        }
    }
}
