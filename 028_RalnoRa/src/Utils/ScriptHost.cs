/*
 * Runs C# scripts through CS-Script and schedules them. Start and StartForTray take a
 * comma-separated string: the first item is a script path, with a bare name looked up in
 * "../../scripts/", and the rest are string arguments. They make sure the file begins with a fixed
 * block of using lines, rewriting it on disk if not, optionally work on a timestamped copy, then
 * load it and call any Execute method with the host and the arguments. StartScript and Compile do
 * the same for source held in memory. TimedScriptBE drives StartForTray from a
 * System.Threading.Timer on a daily, selected-day or fixed-interval schedule, and detects edits
 * through a content hash.
 */
using CSScriptLibrary;
using System;
using System.Linq;
using System.Text;
using RalnoRa.Utils;

namespace RalnoRa.Utils
{
    public class ScriptHost
    {
        /// <summary>
        /// Rebuilt by each entry method before use; Prepend reads it, so it is valid only after one
        /// of them has set it.
        /// </summary>
        private StringBuilder scriptHeader;
        /// <summary>
        /// Holds the original file text between the header check and Prepend.
        /// </summary>
        private string fileContent = "";
        private bool needsPrepending = false;


        public ScriptHost()
        {
            
        }


        /// <summary>
        /// Overwrites the file with the header followed by the given text, so scriptHeader must
        /// already be built.
        /// </summary>
        public void Prepend(string filePath, string fileContent)
        {
            System.IO.File.WriteAllText(filePath, scriptHeader.ToString() + fileContent);
        }


        /// <summary>
        /// Reports every failure only to the log; Start follows the same steps but shows
        /// preparation and run errors to the user.
        /// </summary>
        public void StartForTray(string script)
        {
            needsPrepending = false;
            //if the specified script is not the fill path, let's look for it in scripts directory
            if (!script.Contains("/") && !script.Contains("\\"))
            {
                // Resolved against the working directory and created if missing, so a bare
                // "daily.cs" becomes a full path ending in "scripts/daily.cs".
                string scriptDirPath = System.IO.Path.GetFullPath("..//..//scripts//");
                if (!System.IO.Directory.Exists(scriptDirPath))
                {
                    System.IO.Directory.CreateDirectory(scriptDirPath);
                }

                script = scriptDirPath + script;
            }
            
            scriptHeader = new StringBuilder();
            scriptHeader.AppendLine("using RalnoRa.Business;");
            scriptHeader.AppendLine("using RalnoRa.Data;");
            scriptHeader.AppendLine("using RalnoRa.Entities;");
            scriptHeader.AppendLine("using RalnoRa.Utils;");
            scriptHeader.AppendLine("using RalnoRa.Framework;");

            // "report.cs,x,y" gives the script "report.cs" with arguments "x" and "y"; only the
            // first item received the directory above.
            string[] scripts = script.Split(',');

            // The parts are not zero-padded: 9:05:03.007 gives "9537.script", placed in the
            // working directory.
            string fileName = DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString() + ".script";

            //check if the script header is included in the script path
            try
            {
                if (scripts.Length > 1)
                {
                    using (System.IO.StreamReader r = new System.IO.StreamReader(scripts[0]))
                    {
                        string content = r.ReadToEnd();
                        // An exact text comparison, so a file with the same usings in another
                        // order or with other line endings is prefixed again.
                        if (!content.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = content;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(scripts[0], fileContent);
                    }

                    // Debug mode (any letter case of "ON") runs a throwaway copy that is deleted
                    // afterwards; otherwise the script file itself is loaded and kept.
                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(scripts[0], fileName);
                    }
                    else
                    {
                        fileName = scripts[0];
                    }
                }
                else
                {
                    using (System.IO.StreamReader r = new System.IO.StreamReader(script))
                    {
                        string content = r.ReadToEnd();
                        if (!content.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = content;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(script, fileContent);
                    }

                    
                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(script, fileName);
                    }
                    else
                    {
                        fileName = script;
                    }
                }

            }
            catch (Exception ex)
            {              
                Log.Write(ex);
                // Nothing is loaded when reading, rewriting or copying fails.
                return;
            }

            try
            {
                // CSScript.Load compiles the file into an assembly, and AsmHelper wraps it for
                // calls by name.
                var helper = new CSScriptLibrary.AsmHelper(CSScript.Load(fileName, null, true));

                if (scripts.Length > 1)
                {
                    // Copies the items after the first, in order.
                    string[] pars = new string[scripts.Length - 1];
                    for (int i = 1; i < scripts.Length; i++)
                    {
                        pars[i-1] = scripts[i];
                    }

                    // "*.Execute" matches an Execute method on any type in the script; it receives
                    // the host and then the argument array as one string[] parameter.
                    helper.Invoke("*.Execute", this, pars);
                }
                else
                {
                    // Without arguments, Execute receives only the host.
                    helper.Invoke("*.Execute", this);
                }
                
                // Requests a generation-0 collection after each run.
                System.GC.Collect(0);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            try
            {
                // Only the timestamped copy is deleted; in normal mode fileName is the script
                // itself and stays.
                if (IniFile.ScriptDebug.ToUpper() == "ON")
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch(Exception ex)
            { 
                RalnoRa.Utils.Log.Write(ex);
            }
            
        }

        /// <summary>
        /// Same steps as StartForTray, but failures before and during the run are shown as a
        /// warning with the exception message; only a cleanup error is logged.
        /// </summary>
        public void Start(string script)
        {
            needsPrepending = false;
            //if the specified script is not the fill path, let's look for it in scripts directory
            if (!script.Contains("/") && !script.Contains("\\"))
            {
                string scriptDirPath = System.IO.Path.GetFullPath("..//..//scripts//");
                if (!System.IO.Directory.Exists(scriptDirPath))
                {
                    System.IO.Directory.CreateDirectory(scriptDirPath);
                }

                script = scriptDirPath + script;
            }


            scriptHeader = new StringBuilder();
            scriptHeader.AppendLine("using RalnoRa.Business;");
            scriptHeader.AppendLine("using RalnoRa.Data;");
            scriptHeader.AppendLine("using RalnoRa.Entities;");
            scriptHeader.AppendLine("using RalnoRa.Utils;");
            scriptHeader.AppendLine("using RalnoRa.Framework;");

            string[] scripts = script.Split(',');

            string fileName = DateTime.Now.Hour.ToString() + DateTime.Now.Minute.ToString() + DateTime.Now.Second.ToString() + DateTime.Now.Millisecond.ToString() + ".script";

            //check if the script header is included in the script path
            try
            {
                if (scripts.Length > 1)
                {
                    using (System.IO.StreamReader r = new System.IO.StreamReader(scripts[0]))
                    {
                        string content = r.ReadToEnd();
                        if (!content.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = content;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(scripts[0], fileContent);
                    }

                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(scripts[0], fileName);
                    }
                    else
                    {
                        fileName = scripts[0];
                    }
                }
                else
                {
                    using (System.IO.StreamReader r = new System.IO.StreamReader(script))
                    {
                        string content = r.ReadToEnd();
                        if (!content.StartsWith(scriptHeader.ToString()))
                        {
                            needsPrepending = true;
                            fileContent = content;
                        }
                    }

                    if (needsPrepending)
                    {
                        Prepend(script, fileContent);
                    }

                    
                    if (IniFile.ScriptDebug.ToUpper() == "ON")
                    {
                        System.IO.File.Copy(script, fileName);
                    }
                    else
                    {
                        fileName = script;
                    }
                }

            }
            catch (Exception ex)
            {
                Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, RalnoRa.Localization.Language.Translate(35974), ex.Message.ToString());
                return;
            }

            try
            {
                var helper = new CSScriptLibrary.AsmHelper(CSScript.Load(fileName, null, true));

                if (scripts.Length > 1)
                {
                    string[] pars = new string[scripts.Length - 1];
                    for (int i = 1; i < scripts.Length; i++)
                    {
                        pars[i-1] = scripts[i];
                    }

                    helper.Invoke("*.Execute", this, pars);
                }
                else
                {
                    helper.Invoke("*.Execute", this);
                }
                
                System.GC.Collect(0);
            }
            catch (Exception ex)
            {
                Framework.MessageDispatcher.ViewMessage(Framework.ViewMessageImage.Warning, RalnoRa.Localization.Language.Translate(35974), ex.Message.ToString());
            }

            try
            {
                if (IniFile.ScriptDebug.ToUpper() == "ON")
                {
                    System.IO.File.Delete(fileName);
                }
            }
            catch(Exception ex)
            { 
                RalnoRa.Utils.Log.Write(ex);
            }
            
        }

        /// <summary>
        /// Runs source text instead of a file. Its header also adds RalnoRa.GC.Core, so it differs
        /// from the file header, and text prepared by Start would be prefixed again here.
        /// </summary>
        public void StartScript(string script)
        {
            scriptHeader = new StringBuilder();
            scriptHeader.AppendLine("using RalnoRa.Business;");
            scriptHeader.AppendLine("using RalnoRa.Data;");
            scriptHeader.AppendLine("using RalnoRa.Entities;");
            scriptHeader.AppendLine("using RalnoRa.Utils;");
            scriptHeader.AppendLine("using RalnoRa.GC.Core;");
            scriptHeader.AppendLine("using RalnoRa.Framework;");
            try
            {
                // The header is added in memory only; a null script throws here and is reported
                // instead of run.
                if (!script.StartsWith(scriptHeader.ToString()))
                {
                    script = scriptHeader.ToString() + script;
                }
            }
            catch (Exception ex)
            {              
                EventDispatcher.getDataLayerEvents().SendMessage(RalnoRa.Localization.Language.Translate(35974), ex.Message.ToString(), MessageType.Error);
                return;
            }

            try
            {
                // A global CS-Script setting that stays in effect for later compilations in the
                // process.
                CSScriptLibrary.CSScript.GlobalSettings.HideCompilerWarnings = true;
                // LoadCode compiles the text in memory; no script file is written.
                var helper = new CSScriptLibrary.AsmHelper(CSScript.LoadCode(script, null, false));

                helper.Invoke("*.Execute", this);
                
                System.GC.Collect(0);
            }
            catch (Exception ex)
            {
                // Compile errors and errors raised by Execute both arrive here and are sent as one
                // error message through the data-layer events.
                EventDispatcher.getDataLayerEvents().SendMessage(RalnoRa.Localization.Language.Translate(35974), ex.Message.ToString(), MessageType.Error);
            }
            
        }

        /// <summary>
        /// Checks that the script compiles without running it, returning "OK" on success and
        /// otherwise the exception text. With appendHeader false, the source must carry its own
        /// usings.
        /// </summary>
        public string Compile(string script, bool appendHeader = true)
        {
            scriptHeader = new StringBuilder();
            scriptHeader.AppendLine("using RalnoRa.Business;");
            scriptHeader.AppendLine("using RalnoRa.Data;");
            scriptHeader.AppendLine("using RalnoRa.Entities;");
            scriptHeader.AppendLine("using RalnoRa.Utils;");
            scriptHeader.AppendLine("using RalnoRa.GC.Core;");
            scriptHeader.AppendLine("using RalnoRa.Framework;");
            try
            {
                if (!script.StartsWith(scriptHeader.ToString()))
                {
                    if (appendHeader)
                    {
                        script = scriptHeader.ToString() + script;
                    }
                }
            }
            catch (Exception ex)
            {              
                // A null script ends here with the exception message.
                return ex.Message;
            }

            try
            {
                CSScriptLibrary.CSScript.GlobalSettings.HideCompilerWarnings = true;
                try
                {
                    CSScript.CompileCode(script, null, false);
                    return "OK";
                }
                catch (Exception ex)
                {
                    // Compile errors are logged as well as returned; the outer catch only returns
                    // the message.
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
}

namespace RalnoRa.Entities
{
    /// <summary>
    /// Holds one scheduled script and its timer, which is started by the constructor that sets the
    /// schedule; each firing runs the path through a new ScriptHost.StartForTray.
    /// </summary>
    public class TimedScriptBE 
    {
        /// <summary>
        /// Taken at the end of construction; HasChanges compares against it.
        /// </summary>
        private int _initialHashCode;
        private string _path;
        private bool[] _runOnDay;
        private DateTime _runAtTime;
        private int _frequency;
        private FrequencyType _frequencyUnit;
        /// <summary>
        /// Holds the timer reference; callbacks run on thread-pool threads and may overlap when a
        /// run lasts longer than the period.
        /// </summary>
        private System.Threading.Timer _runThread;
        private RunType _runType;
        
        public enum FrequencyType
        { 
            Seconds,
            Minutes,
            Hours
        }

        public enum RunType
        { 
            Daily,
            SpecificDays,
            TimeSpan
        }

        /// <summary>
        /// Starts no timer; the hash records the default field values, so later property changes
        /// show in HasChanges.
        /// </summary>
        public TimedScriptBE()
        {
            _initialHashCode = ContentHash();
        }

        /// <summary>
        /// Runs daily at the time of day of runAtTime, skipping days whose RunOnDay flag is false.
        /// </summary>
        public TimedScriptBE(string path, bool[] runOnDay, DateTime runAtTime)
        {
            _runType = RunType.SpecificDays;
            _path = path;
            _runOnDay = runOnDay;
            _runAtTime = runAtTime;

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(ProcessSelectedDay);
            if (DateTime.Now < runAtTime)
            {
                _runThread = new System.Threading.Timer(timerDelegate, null, (TimeSpan)runAtTime.Subtract(DateTime.Now), new TimeSpan(24, 0, 0));
            }
            else
            {
                // A past time is moved forward by the whole elapsed days plus one. With runAtTime
                // yesterday 08:00 and now 10:00, 1.08 days floors to 1, plus 1, giving tomorrow
                // 08:00; today 08:00 also lands on tomorrow. Only the local copy moves, so
                // RunAtTime keeps the given value.
                runAtTime = runAtTime.AddDays(Math.Floor((DateTime.Now - runAtTime).TotalDays) + 1);
                _runThread = new System.Threading.Timer(timerDelegate, null, (TimeSpan)runAtTime.Subtract(DateTime.Now), new TimeSpan(24, 0, 0));
            }
            _initialHashCode = ContentHash();
        }

        /// <summary>
        /// Same first-run rule and 24-hour period as the day-filtered constructor, but runs every
        /// day.
        /// </summary>
        public TimedScriptBE(string path, DateTime runAtTime)
        {
            _runType = RunType.Daily;
            _path = path;
            _runAtTime = runAtTime;

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(ProcessEveryDay);
            if (DateTime.Now < runAtTime)
            {
                _runThread = new System.Threading.Timer(timerDelegate, null, (TimeSpan)runAtTime.Subtract(DateTime.Now), new TimeSpan(24, 0, 0));
            }
            else
            {
                runAtTime = runAtTime.AddDays(Math.Floor((DateTime.Now - runAtTime).TotalDays) + 1);
                _runThread = new System.Threading.Timer(timerDelegate, null, (TimeSpan)runAtTime.Subtract(DateTime.Now), new TimeSpan(24, 0, 0));
            }
            _initialHashCode = ContentHash();
        }

        public TimedScriptBE(string path, int frequency, FrequencyType fType)
        {
            _runType = RunType.TimeSpan;
            _path = path;
            FrequencyUnits = fType;
            Frequency = frequency;

            // A one-minute fallback, used only when fType matches none of the three named values.
            int timerInterval = 60000;

            if (FrequencyUnits == FrequencyType.Seconds)
            {
                timerInterval = frequency * 1000;
            }

            if (FrequencyUnits == FrequencyType.Minutes)
            {
                timerInterval = frequency * 1000 * 60;
            }

            if (FrequencyUnits == FrequencyType.Hours)
            {
                // int arithmetic: above 596 hours the product passes int.MaxValue (597 ×
                // 3,600,000), and a negative result makes the Timer constructor throw. A frequency
                // of 0 gives period 0, so the script runs once.
                timerInterval = frequency * 1000 * 60 * 60;
            }

            System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(ProcessInterval);
            // Due time 0 starts the first run at once on a thread-pool thread.
            _runThread = new System.Threading.Timer(timerDelegate, null, 0, timerInterval);
            _initialHashCode = ContentHash();
        }

        private void ProcessEveryDay(object obj)
        {
            // A new host per run, so no header or file state carries over between runs.
            ScriptHost host = new ScriptHost();
            host.StartForTray(_path);
        }

        private void ProcessSelectedDay(object obj)
        {
            // DayOfWeek counts from Sunday = 0; this shifts it to Monday = 0 and Sunday = 6, so
            // RunOnDay needs seven flags starting with Monday. Thursday (4) maps to 3.
            int dayIndex = ((int)DateTime.Now.DayOfWeek + 6) % 7;
            if (RunOnDay[dayIndex])
            {
                ScriptHost host = new ScriptHost();
                host.StartForTray(_path);
            }
        }

        private void ProcessInterval(object obj)
        {
            ScriptHost host = new ScriptHost();
            host.StartForTray(_path);
        }

        public FrequencyType FrequencyUnits
        {
            get { return _frequencyUnit; }
            set { _frequencyUnit = value; }
        }

        public RunType Type
        {
            get { return _runType; }
            set { _runType = value; }
        }

        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        public bool[] RunOnDay
        {
            get { return _runOnDay; }
            set { _runOnDay = value; }
        }

        public DateTime RunAtTime
        {
            get { return _runAtTime; }
            set { _runAtTime = value; }
        }

        public int Frequency
        {
            get { return _frequency; }
            set { _frequency = value; }
        }

        public System.Threading.Timer RunThread
        {
            get { return _runThread; }
            set { _runThread = value; }
        }

        /// <summary>
        /// A shallow copy: the clone shares the RunOnDay array and the Timer, and keeps the
        /// original baseline hash.
        /// </summary>
        public TimedScriptBE Clone()
        {
            return (TimedScriptBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Combines every field with the 17/31 scheme. The Timer contributes its reference hash, so
        /// replacing it counts as a change; true maps to 1 and false to 2, so every flag affects
        /// the result, while a null array adds nothing.
        /// </summary>
        private int ContentHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (_path == null ? 0 : _path.GetHashCode());
                hash = hash * 31 + _runAtTime.GetHashCode();
                hash = hash * 31 + _frequency;
                hash = hash * 31 + (int)_frequencyUnit;
                hash = hash * 31 + (int)_runType;
                hash = hash * 31 + (_runThread == null ? 0 : _runThread.GetHashCode());
                if (_runOnDay != null)
                {
                    foreach (bool day in _runOnDay)
                    {
                        hash = hash * 31 + (day ? 1 : 2);
                    }
                }
                return hash;
            }
        }

        /// <summary>
        /// True when the current hash differs from the baseline; a change that happens to give the
        /// same hash is not detected.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != ContentHash())
            {
                return true;
            }
            return false;
        }
    }
}
