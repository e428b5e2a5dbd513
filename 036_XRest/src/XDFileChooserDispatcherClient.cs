/*
 * Shows a GTK file chooser for opening or saving and returns the chosen path, or null when the
 * user cancels, the path fails validation, or an exception occurs. Both public methods delegate to
 * BaseDialog. BaseDialog builds the dialog and uses ParseFilters to turn a pipe-separated filter
 * string into GTK filters. It then runs the chooser and passes the path, plus the extension of the
 * filter selected at close, to ValidDestination.
 */
using Gtk;
using System;
using System.Collections.Generic;
using RalnoRa.Interfaces;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class XDFileChooserDispatcherClient : IFileChooserDispatcher
    {
        public string ShowOpenFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            return BaseDialog(FileChooserAction.Open, folderPath, fileName, extensionFilter);
        }

        public string ShowSaveFileDialog(string folderPath, string fileName, string extensionFilter)
        {
            return BaseDialog(FileChooserAction.Save, folderPath, fileName, extensionFilter);
        }

        private string BaseDialog(FileChooserAction action, string folderPath, string fileName, string extensionFilter)
        {
            try
            {
                string path = null;

                var parent = WidgetUtil.GetActiveWindow();
                // Centered over the active window and pre-filled with the suggested name, or with
                // an empty name when fileName is null.
                var fileChooser = new FileChooserDialog("", parent, action, action)
                {
                    CurrentName = fileName ?? "",
                    WindowPosition = WindowPosition.CenterAlways
                };
                // A null folderPath falls back to the user's Desktop folder.
                fileChooser.SetCurrentFolderUri(folderPath ?? Environment.GetFolderPath(Environment.SpecialFolder.Desktop));

                // Title and accept button depend on the action, and CreateFolder shares the Save
                // labels; every accept button answers Ok, the only response accepted below.
                switch (action)
                {
                    case FileChooserAction.Open:
                        fileChooser.Title = Language.Translate(10102);
                        fileChooser.AddButton(Language.Translate(35), ResponseType.Ok);
                        break;
                    case FileChooserAction.Save:
                    case FileChooserAction.CreateFolder:
                        fileChooser.Title = Language.Translate(31);
                        fileChooser.AddButton(Language.Translate(31), ResponseType.Ok);
                        break;
                    case FileChooserAction.SelectFolder:
                        fileChooser.Title = Language.Translate(14502);
                        fileChooser.AddButton(Language.Translate(4355), ResponseType.Ok);
                        break;
                }
                fileChooser.AddButton(Language.Translate(2112), ResponseType.Cancel);

                Dictionary<FileFilter, string> filters = ParseFilters(extensionFilter);
                // Every filter is added, and each one whose extension doesn't end in * becomes the
                // selected filter, so the last such filter is selected when the dialog opens.
                foreach (var filter in filters)
                {
                    fileChooser.AddFilter(filter.Key);
                    if (!filter.Value.EndsWith("*"))
                    {
                        fileChooser.Filter = filter.Key;
                    }
                }

                var response = fileChooser.Run();
                // Filename and the selected filter are read before Destroy, because the widget is
                // gone afterwards; the selected filter's value is the extension used for
                // validation.
                path = fileChooser.Filename ?? "";
                var ext = filters[fileChooser.Filter];

                fileChooser.Destroy();
                fileChooser.Dispose();

                // Cancel, closing the window, or any response other than Ok returns null.
                if (response != (int)ResponseType.Ok)
                {
                    return null;
                }

                return ValidDestination(action, path, ext);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }

        /// <summary>
        /// Expects alternating name and pattern parts: "Text|*.txt|All|*.*" gives Text with pattern
        /// *.txt mapped to ".txt", and All with *.* mapped to "."; each key is a new FileFilter, so
        /// repeated pairs never collide.
        /// </summary>
        private Dictionary<FileFilter, string> ParseFilters(string extensionFilter)
        {
            Dictionary<FileFilter, string> filters = new Dictionary<FileFilter, string>();

            // A null or blank string yields one *.* filter mapped to an empty extension;
            // EndsWith("") is always true, so ValidDestination never appends it.
            if (string.IsNullOrWhiteSpace(extensionFilter))
            {
                var fileFilter = new FileFilter { Name = Language.Translate(40853) };
                fileFilter.AddPattern("*.*");
                filters.Add(fileFilter, "");
            }
            else
            {
                var filter = extensionFilter.Split('|');
                // An odd number of parts makes filter[index + 1] throw IndexOutOfRangeException,
                // which BaseDialog catches and logs before returning null.
                for (int index = 0; index < filter.Length; index += 2)
                {
                    var fileFilter = new FileFilter { Name = filter[index] };
                    fileFilter.AddPattern(filter[index + 1]);
                    filters.Add(fileFilter, filter[index + 1].Replace("*", ""));
                }
            }

            return filters;
        }

        private string ValidDestination(FileChooserAction action, string filePath, string ext)
        {
            // Open appends a missing extension, except the "." of *.*, then returns null unless
            // the file exists; for example "/tmp/report" with ".TXT" becomes "/tmp/report.txt".
            if (action == FileChooserAction.Open)
            {
                if (ext != "." && !filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    filePath += ext.ToLower();
                }
                if (!System.IO.File.Exists(filePath))
                {
                    filePath =null;
                }
            }
            else if (action == FileChooserAction.Save)
            {
                // The match is case-insensitive, so "report.TXT" with ".txt" is left unchanged; an
                // existing file must be confirmed with Yes, otherwise null is returned.
                if (!filePath.EndsWith(ext, StringComparison.OrdinalIgnoreCase))
                {
                    filePath += ext.ToLower();
                }
                if (System.IO.File.Exists(filePath) && MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), Language.Translate(31), Language.Translate(40624)) != MessageDG.MessageResponse.Yes)
                {
                    filePath =null;
                }
            }

            // Actions other than Open and Save return the path unchanged.
            return filePath;
        }
    }
}
