/*
 * Asks the user for a save path through a GTK file chooser. It adds the given extension when it is
 * missing and asks before an existing file is overwritten. A null result means the dialog was not
 * confirmed with OK or the overwrite was declined.
 */
using System;
using WTK = Gtk;
using static RalnoRa.Utils.Localization;
using System.IO;
using RalnoRa.Utils;
using RalnoRa.Framework;
using static RalnoRa.Utils.Extensions;

namespace XRest
{
	public static class PathDialog
	{
		/// <summary>
		/// Shows a save file dialog box (with filter option).
		/// </summary>
		/// <param name="parent">Parent window.</param>
		/// <param name="folderPath">Initial folder path.</param>
		/// <param name="fileName">File name. Extension not necessary</param>
		/// <param name="ext">File extension (without the dot)</param>
		/// <returns>Full path for the file name. Null if the dialog was cancelled.</returns>
		public static string SaveFile(WTK.Window parent, string folderPath, string fileName, string ext)
		{
			if (parent == null) parent = WidgetUtil.GetActiveWindow();
			if (String.IsNullOrEmpty(folderPath)) folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

			string suggestedFileName = null;

			// With fileName "report" and ext "pdf" the suggestion is "report.pdf"; without a
			// fileName the name box starts empty even when ext is set.
			if (String.IsNullOrEmpty(fileName)) {
				suggestedFileName = "";
			} else {
				suggestedFileName = fileName;
				if (!String.IsNullOrEmpty(ext))
				{
					suggestedFileName += "." + ext;
				}
			}

			WTK.FileFilter fileFilter = null;

			if (!String.IsNullOrEmpty(ext))
			{
				fileFilter = new WTK.FileFilter ();
				fileFilter.Name = ext;
				// The extension is registered as a MIME type rather than a glob pattern, and this
				// filter is added before the catch-all "*" filter.
				fileFilter.AddMimeType (ext);
			}

			WTK.FileFilter filterAll = new WTK.FileFilter ();
			filterAll.Name = Language.Translate (40853);
			filterAll.AddPattern ("*");

			WTK.FileChooserDialog fileDialog = new WTK.FileChooserDialog (Language.Translate (31),
				parent, WTK.FileChooserAction.Save, new object[]{WTK.FileChooserAction.Save});

			fileDialog.SetCurrentFolderUri (folderPath);
			fileDialog.CurrentName = suggestedFileName;

			if (fileFilter != null)
			{
				fileDialog.AddFilter (fileFilter);
			}
			fileDialog.AddFilter (filterAll);

			fileDialog.AddButton (Language.Translate (31), WTK.ResponseType.Ok);
			fileDialog.AddButton (Language.Translate (2112), WTK.ResponseType.Cancel);

			fileDialog.WindowPosition = WTK.WindowPosition.CenterAlways;

			WTK.ResponseType rs = (WTK.ResponseType) fileDialog.Run ();

			// The filename is read before Destroy, while the dialog still exists.
			string path = fileDialog.Filename;
			// The check ignores case: "Data.CSV" with ext "csv" is kept as is, while "data"
			// becomes "data.csv".
			if (path != null && !string.IsNullOrEmpty(ext) && !path.ToLower().EndsWith("." + ext.ToLower()))
			{
				path = path + "." + ext.ToLower();
			}

			fileDialog.Destroy ();
			fileDialog.Dispose ();

			// Any response other than OK, including closing the dialog, returns null.
			if (rs != WTK.ResponseType.Ok)
			{
				return null;
			}

			// Existence is checked on the path after the extension was added, so it matches the
			// file that would be written.
			if (File.Exists (path) && MessageDG.ShowQuestionYesNo(WidgetUtil.GetActiveWindow(), Language.Translate(31), Language.Translate(40624)) != MessageDG.MessageResponse.Yes)
			{
				return null;
			}

			return path;
		}
	}
}
