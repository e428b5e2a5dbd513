using System;
using System.Collections;
using System.Drawing.Printing;
using System.IO;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Utils
{
    /// <summary>
    /// Asks the open listing of an entity type for its rows (all, or only those its filters show).
    /// The listing that answers sets Handled and Data.
    /// </summary>
    public class GetEntityListEventArgs : EventArgs
    {
        public GetEntityListEventArgs(Type modelType, bool visibleOnly)
        {
            ModelType = modelType;
            VisibleOnly = visibleOnly;
        }

        public Type ModelType { get; private set; }
        public bool VisibleOnly { get; private set; }
        public bool Handled { get; set; }
        public IList Data { get; set; }
    }

    /// <summary>
    /// Helpers shared by the back office's view models.
    /// </summary>
    public static class Utils
    {
        /// <summary>Key of the configuration group that entity screens add to their list menus.</summary>
        public const string ConfigurationsGroupKey = "ConfigurationsGroup";

        /// <summary>Answered by an open entity listing of the asked model type.</summary>
        public static EventHandler<GetEntityListEventArgs> GetEntityListRequest;

        /// <summary>The title of an entity screen: one text for a new entity, another for an existing one.</summary>
        public static string SetTitle(bool isNew, string newTitle, string editTitle)
        {
            return isNew ? newTitle : editTitle;
        }

        /// <summary>
        /// " (keys)" when the user gave the command a keyboard shortcut in that window, so that the
        /// button's caption shows it; empty otherwise.
        /// </summary>
        public static string GetCommandShortcutCaption(WindowTypes windowType, string commandId)
        {
            string keys = GlobalVars.DictionaryShortcutKeys?.GetShortcutKey(windowType, commandId);
            return string.IsNullOrEmpty(keys) ? string.Empty : " (" + keys + ")";
        }

        /// <summary>
        /// Reads the value at a property path ("TypeEntity.KeyId") of an object; false when the
        /// object is null or a property of the path does not exist.
        /// </summary>
        public static bool GetValue(string path, object source, out object value)
        {
            value = null;
            if (source == null || string.IsNullOrEmpty(path))
            {
                return false;
            }
            object current = source;
            foreach (string name in path.Split('.'))
            {
                if (current == null)
                {
                    return false;
                }
                var property = current.GetType().GetProperty(name);
                if (property == null)
                {
                    return false;
                }
                current = property.GetValue(current, null);
            }
            value = current;
            return true;
        }

        /// <summary>True when a printer of that name is installed on this machine.</summary>
        public static bool PrinterIsInstalled(string printerName)
        {
            foreach (string installed in PrinterSettings.InstalledPrinters)
            {
                if (string.Equals(installed, printerName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A path for a file of that name in the program's temporary folder, the file of a former
        /// run removed; empty when the folder cannot be written.
        /// </summary>
        public static string GetTempPath(string fileName)
        {
            try
            {
                string folder = Path.Combine(Path.GetTempPath(), Constant.ApplicationName ?? "RalnoRa");
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, fileName);
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                return path;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Writes the content to a file of that name in the program's temporary folder (the path
        /// GetTempPath gives) for a viewer that reads files, and returns its path.
        /// </summary>
        public static string SaveTempFile(string fileName, byte[] content)
        {
            string path = GetTempPath(fileName);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>The working days (Monday to Friday) from the day of start to the day of end, both counted; 0 when end is before start.</summary>
        public static int BusinessDaysUntil(DateTime start, DateTime end)
        {
            int days = 0;
            for (DateTime day = start.Date; day <= end.Date; day = day.AddDays(1))
                if (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday)
                    days++;
            return days;
        }
    }
}
