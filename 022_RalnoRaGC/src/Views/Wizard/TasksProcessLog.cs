using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The log of a wizard's batch run: a line per processed item (LogDetailed), appended to LogFile in the
    /// program's log folder as it is added (from the workers' threads), and the summary the wizard builds once
    /// the run is over (LogResume, appended by WriteResume). TasksProcessLogWizardSlide shows both.
    /// </summary>
    public class TasksProcessLog
    {
        private readonly object _lock = new object();

        public TasksProcessLog(string name)
        {
            LogFile = Path.Combine(Constant.PathLog, name + ".log");
        }

        public string LogFile { get; }

        public List<TasksProcessLogLine> LogDetailed { get; } = new List<TasksProcessLogLine>();

        public List<string> LogResume { get; } = new List<string>();

        public void Add(TasksProcessLogLine line)
        {
            lock (_lock)
            {
                LogDetailed.Add(line);
                Write(line.ToString());
            }
        }

        public void WriteResume()
        {
            lock (_lock)
            {
                Write(string.Join(Environment.NewLine, LogResume));
            }
        }

        private void Write(string text)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                File.AppendAllText(LogFile, text + Environment.NewLine);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }

    /// <summary>
    /// One line of a TasksProcessLog: the process and operation, its status (the wizards count lines by it),
    /// the key of the item and the message or file of the line.
    /// </summary>
    public class TasksProcessLogLine
    {
        public TasksProcessLogLine(string process, string operation, string status, string key, object message)
        {
            Process = process;
            Operation = operation;
            Status = status;
            Key = key;
            Message = message?.ToString();
        }

        public string Process { get; }

        public string Operation { get; }

        public string Status { get; }

        public string Key { get; }

        public string Message { get; }

        public override string ToString()
        {
            return string.Join("\t", Process, Operation, Status, Key, Message);
        }
    }
}
