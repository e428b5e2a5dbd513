/*
 * Lets the user pick a layout pack and replace the installed receipt (.dok) and A4 (.xdr) report
 * layouts with that pack's versions. The constructor finds the pack folders, then calls
 * UpdateReportList, which fills two DataTables with the layouts that already exist locally and
 * copies in any that don't. Each table is shown in its own notebook tab with a checkbox column.
 * Changing the pack in the combo rebuilds both lists. The confirm button runs UpdateLayouts, which
 * backs up and overwrites each checked file, then rewrites report names in the printer
 * configuration tables.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data;

namespace XRest
{
	public class ReportUpdateUI : Window
	{
		/// <summary>
		/// Holds, top to bottom, the pack combo row, the two-tab notebook and the button row.
		/// </summary>
		private VBox mainVBox;
		private HBox buttonHBox;
		private XDctrListView dokReportListView;
		private XDctrListView a4ReportListView;
		private XDctrButtonWT exitButton, updateButton;
		private ButtonXD selectAllButton;
		private ComboBoxXD packsCombo;
		/// <summary>
		/// The selected pack folder with a trailing separator, so file names can be appended to it
		/// directly; empty when no pack folder was found.
		/// </summary>
		private string newLayoutCupoundDir;
		/// <summary>
		/// Full paths of the pack folders, in the same order as the combo entries, so a combo index
		/// is also an index into this list.
		/// </summary>
		private List<string> newLayoutDirs;
		/// <summary>
		/// Source folder for A4 reports; unlike the .dok source it does not change when another
		/// pack is chosen.
		/// </summary>
		private string newLayoutA4Dir;
		
		/// <summary>
		/// Each table has three columns: the checkbox (index 0), a type label (index 1) and the
		/// file name without extension (index 2); later code reads them by index.
		/// </summary>
		private DataTable dokLayoutList, a4LayoutList;
		
		private int windWidth = ViewUtils.scale (500);
		private int windHeight = ViewUtils.scaleHeight (768);
		
		public ReportUpdateUI(Window parentWin)
			:base(WindowType.Toplevel)
		{	
			this.WidthRequest = windWidth;
			this.HeightRequest = windHeight;
			this.Decorated = false;
			this.TransientFor = parentWin;
			this.WindowPosition = WindowPosition.CenterAlways;
			this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.Modal = true;
			
			dokLayoutList = new DataTable("dokLayouts");
			dokLayoutList.Columns.Add("Update", typeof(bool));
			dokLayoutList.Columns.Add("Tipo");
			dokLayoutList.Columns.Add("Nome");
			a4LayoutList = new DataTable("a4Layouts");
			a4LayoutList.Columns.Add("Update", typeof(bool));
			a4LayoutList.Columns.Add("Tipo");
			a4LayoutList.Columns.Add("Nome");
			
			this.newLayoutA4Dir = System.IO.Path.Combine (Constant.PathDocLayout, "SAMPLES_Layouts", "Reports") + System.IO.Path.DirectorySeparatorChar;
			
			string baseLayoutDir = System.IO.Path.Combine (Constant.PathDocLayout, "SAMPLES_Layouts", "LAYOUT_IMPRESSORAS");
			this.newLayoutDirs = new List<string> ();
			if (Directory.Exists (baseLayoutDir))
			{
				string[] dirlist = Directory.GetDirectories (baseLayoutDir);
				for (int i = 0; i < dirlist.Length; i++)
				{
					// The upper-cased last path segment is tested, so a folder named layout_x
					// matches as well as LAYOUT_X.
					if (!string.IsNullOrEmpty (dirlist [i]) && dirlist [i].ToUpper ().Substring (dirlist [i].LastIndexOf (System.IO.Path.DirectorySeparatorChar) + 1).StartsWith ("LAYOUT_"))
					{
						this.newLayoutDirs.Add (dirlist [i]);
					}
				}   
			}
			else
			{
				System.Console.WriteLine ("Directorio Inexistente: " + "\n" + baseLayoutDir);
			}
			
			// With no pack folders this stays empty, so UpdateReportList finds no such directory
			// and shows a warning instead of listing .dok files.
			this.newLayoutCupoundDir = newLayoutDirs.Count > 0 ? newLayoutDirs [0] + System.IO.Path.DirectorySeparatorChar : string.Empty;
			// Runs before any widget exists; it may still open message dialogs parented to this
			// window.
			UpdateReportList ();
			
			Fixed mainFixed = new Fixed ();
			SkinUtilsUI.Background.SetFixedBackgroundColor (mainFixed, windWidth, windHeight);
			this.Add (mainFixed);
			
			mainVBox = new VBox (false, 6);
			mainVBox.WidthRequest = windWidth;
			mainVBox.HeightRequest = windHeight;
			mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight (15);
			mainFixed.Put (mainVBox, 0, 0);
			
			HBox comboHBox = new HBox (false, 6);
			mainVBox.PackStart (comboHBox, false,  false, 0);
			Label layoutLabel = new Label (Language.Translate (42849));
			SkinUtilsUI.Font.SetLabelFont (layoutLabel);
			comboHBox.PackStart (layoutLabel, false, false,  0);
			// Entries are the upper-cased folder names, built from newLayoutDirs in the same
			// order.
			packsCombo = new ComboBoxXD (newLayoutDirs.Select (x=> x.ToUpper ().Substring (x.LastIndexOf (System.IO.Path.DirectorySeparatorChar) + 1)).ToArray ());
			// The first pack is selected before the Changed handler is attached, so building the
			// window does not trigger a second UpdateReportList call.
			if (newLayoutDirs.Count > 0)
				packsCombo.Active = 0;
			packsCombo.HasEntry = false;
			packsCombo.Changed += OnPacksComboActiveChanged;
			comboHBox.PackStart (packsCombo, true,  true,  0);
			comboHBox.PackStart (new Fixed (), true, true, 0);
			
			NotebookXD notebook = new NotebookXD ();
			mainVBox.PackStart (notebook,  true,  true, 0);
			
			dokReportListView = new XDctrListView (dokLayoutList);
			// Only the checkbox column can be edited; type and name are read-only.
			dokReportListView.EditableColumns = new bool[]{true, false, false};
			dokReportListView.Resizable = true;
			dokReportListView.SetColumnWidth(0, 40);
			dokReportListView.SetColumnWidth(1, 60);
			notebook.AddNewTab (Language.Translate (392)+"\t", null, dokReportListView);
			
			a4ReportListView = new XDctrListView (a4LayoutList);
			a4ReportListView.EditableColumns = new bool[]{true, false, false};
			a4ReportListView.Resizable = true;
			a4ReportListView.SetColumnWidth(0, 40);
			a4ReportListView.SetColumnWidth(1, 60);
			notebook.AddNewTab ("A4\t\t", null, a4ReportListView);
			
			buttonHBox = new HBox (false, 6);
			buttonHBox.HeightRequest = ViewUtils.scaleHeight (40);
			mainVBox.PackStart (buttonHBox, false, false, 0);

			selectAllButton = new ButtonXD ();
			selectAllButton.Label = Language.Translate (10493);
			// Starts toggled on to match UpdateReportList, which checks every row by default.
			selectAllButton.ToggleValue = true;
			selectAllButton.Clicked += OnSelectAllButtonClicked;
			selectAllButton.IsToggleButton = true;
			selectAllButton.ButtonBorder = ViewUtils.scaleHeight (2);
			buttonHBox.PackStart (selectAllButton, false, false, 0);
			buttonHBox.PackStart (new Fixed (), true, true, 0);
			
			updateButton = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Confirm);
			updateButton.Clicked += OnUpdateButtonClicked;
			buttonHBox.PackStart (updateButton, false, false, 0);
			// The confirm button is disabled when neither table has rows, because there would be
			// nothing to replace.
			if (dokLayoutList.Rows.Count <= 0 && a4LayoutList.Rows.Count <= 0)
				updateButton.Sensitive = false;
			else
				updateButton.Sensitive = true;
			
			exitButton = new XDctrButtonWT (RalnoRa.Utils.ButtonType.Exit);
			exitButton.Clicked += OnButtonExitClicked;
			buttonHBox.PackStart (exitButton, false, false, 0);
		}
		
		/// <summary>
		/// Sets or clears the checkbox on every row of both tables, depending on the button's new
		/// toggle state. It then swaps the label between the two texts and pushes both tables back
		/// into the views so the change is shown.
		/// </summary>
		protected void OnSelectAllButtonClicked (ButtonXD button)
		{
			if (button.ToggleValue)
			{
				for (int i = 0; i < a4LayoutList.Rows.Count; i++)
				{
					a4LayoutList.Rows [i] [0] = true;
				}
				for (int i = 0; i < dokLayoutList.Rows.Count; i++)
				{
					dokLayoutList.Rows [i] [0] = true;
				}
				selectAllButton.Label = Language.Translate (10493);
			}
			else
			{
				for (int i = 0; i < a4LayoutList.Rows.Count; i++)
				{
					a4LayoutList.Rows [i] [0] = false;
				}
				for (int i = 0; i < dokLayoutList.Rows.Count; i++)
				{
					dokLayoutList.Rows [i] [0] = false;
				}
				selectAllButton.Label = Language.Translate (14412);
			}
			
			this.a4ReportListView.ModifyDataTable (a4LayoutList);
			this.dokReportListView.ModifyDataTable (dokLayoutList);
			this.ShowAll ();
		}
		
		/// <summary>
		/// Used both by the exit button and by the end of OnUpdateButtonClicked.
		/// </summary>
		protected void OnButtonExitClicked (XDctrButtonWT button)
		{
			this.Destroy ();
			this.Dispose ();
		}
		
		/// <summary>
		/// Copies the checked layouts, updates the database, reports success and finally closes the
		/// window through the exit button. If any step throws, the error is logged and shown with
		/// the exception message appended.
		/// </summary>
		protected void OnUpdateButtonClicked (XDctrButtonWT button)
		{
			try
			{
				// Measured before copying. The success message therefore depends on whether any
				// rows were listed, not on whether any were checked.
				bool hasItems = true;
				if (dokLayoutList.Rows.Count <= 0 && a4LayoutList.Rows.Count <= 0)
					hasItems = false;
				UpdateLayouts ();
				// Runs even when no rows are checked. It removes the G from 'G.DOK' in the report
				// names stored in both printer configuration tables.
				Db.CurrentDatabase.ExecuteCommand (@"UPDATE XConfigDocumentsPrinters
   SET Report = replace(report,'G.DOK','.DOK'); 
UPDATE XConfigPrinters
   SET ReportConfiguration = replace(ReportConfiguration,'G.DOK','.DOK'); ");
				if (hasItems)
					MessageDG.ShowSuccess (this, Constant.ApplicationName, Language.Translate (42852));
				
				// The question is skipped when DokDebug is "ON", compared without case; otherwise
				// a Yes answer calls SAIR on the shared ItemsSelectionWT instance before the
				// window closes.
				if (IniFile.DokDebug.ToUpper () != "ON" && MessageDG.ShowQuestionYesNo (this, Constant.ApplicationName, Language.Translate (12206)) == MessageDG.MessageResponse.Yes)
					ItemsSelectionWT.GetInstance ().SAIR ();
                
				exitButton.Click ();
			}
			catch (Exception ex)
			{
				Log.Write (ex);
				MessageDG.ShowError (this, Constant.ApplicationName, Language.Translate (42854) + ex.Message);
			}
		}
		
		/// <summary>
		/// Points the .dok source at the newly chosen pack, rebuilds both lists, refreshes both
		/// views and re-evaluates whether the confirm button can be used.
		/// </summary>
		protected void OnPacksComboActiveChanged (object sender, EventArgs e)
		{
			this.newLayoutCupoundDir = newLayoutDirs [packsCombo.Active] + System.IO.Path.DirectorySeparatorChar;
			UpdateReportList ();
			dokReportListView.ModifyDataTable (dokLayoutList);
			a4ReportListView.ModifyDataTable (a4LayoutList);
			if (dokLayoutList.Rows.Count <= 0 && a4LayoutList.Rows.Count <= 0)
				updateButton.Sensitive = false;
			else
				updateButton.Sensitive = true;
		}
		
		/// <summary>
		/// For each checked row, first copies the installed file to a .bak beside it, then
		/// overwrites the installed file with the pack's copy. Both copies overwrite existing
		/// files. Nothing is rolled back: if one copy throws, rows handled earlier stay replaced
		/// and the exception reaches OnUpdateButtonClicked.
		/// </summary>
		private void UpdateLayouts ()
		{
			for (int i = 0; i < dokLayoutList.Rows.Count; i++)
			{
				if (Convert.ToBoolean (dokLayoutList.Rows [i] [0]))
				{
					File.Copy (Constant.PathDocLayout + dokLayoutList.Rows [i] [2]?.ToString () + ".dok", Constant.PathDocLayout + dokLayoutList.Rows [i] [2]?.ToString () + ".bak", true);
					File.Copy (newLayoutCupoundDir + dokLayoutList.Rows [i] [2]?.ToString () + ".dok", Constant.PathDocLayout + dokLayoutList.Rows [i] [2]?.ToString () + ".dok", true);
				}
			}
			
			for (int i = 0; i < a4LayoutList.Rows.Count; i++)
			{
				if (Convert.ToBoolean (a4LayoutList.Rows [i] [0]))
				{
					// The A4 target folder is resolved per file by Constant.PathReportA4 from the
					// name with its .xdr extension, and is used for both the backup and the
					// replacement.
					File.Copy (Constant.PathReportA4(a4LayoutList.Rows [i] [2]?.ToString () +".xdr")+ a4LayoutList.Rows [i] [2]?.ToString () + ".xdr", Constant.PathReportA4(a4LayoutList.Rows [i] [2]?.ToString () +".xdr")+ a4LayoutList.Rows [i] [2]?.ToString () + ".xdr.bak", true);
					File.Copy (newLayoutA4Dir + a4LayoutList.Rows [i] [2]?.ToString () + ".xdr", Constant.PathReportA4(a4LayoutList.Rows [i] [2]?.ToString () +".xdr") + a4LayoutList.Rows [i] [2]?.ToString () + ".xdr", true);
				}
			}
		}
		
		/// <summary>
		/// Rebuilds both tables from the current sources. A source file whose name already exists
		/// in the local layout folder becomes a checked row offered for replacement. A file that
		/// does not exist locally is copied in at once, without overwrite, and listed in a summary.
		/// Missing source folders add a warning instead, and any exception is logged and reported
		/// generically.
		/// </summary>
		private void UpdateReportList ()
		{
			string message = "";
			try
			{
				string messageModLayouts = Language.Translate (42855) + "\n"; 
				bool haveMod = false;

				dokLayoutList.Clear ();
				
				if (Directory.Exists (newLayoutCupoundDir))
				{
					string[] dirlist = Directory.GetFiles (newLayoutCupoundDir, "*.dok");
					DataRow row;
					for (int i = 0; i < dirlist.Length; i++)
					{
						if (File.Exists (Constant.PathDocLayout + GetFileName (dirlist [i], true)))
						{
							row = dokLayoutList.NewRow ();
							row [0] = true;
							row [1] = "Talão";
							row [2] = GetFileName (dirlist [i], false);
							dokLayoutList.Rows.Add (row);
						}
						else
						{
							messageModLayouts += "\t- " + GetFileName (dirlist [i], true) + "\n";
							File.Copy (dirlist [i], Constant.PathDocLayout + GetFileName (dirlist [i], true));
							haveMod = true;
						}
					}
					// Renamed after filling so the checkbox column header shows blank; rows are
					// addressed by index, so the rename does not affect them.
					dokLayoutList.Columns [0].ColumnName = " ";
				} else {
					message = Language.Translate (42857) + "\n" + newLayoutCupoundDir + "\n";
				}
				
				a4LayoutList.Clear ();
				
				if (Directory.Exists (newLayoutA4Dir))
				{
					string[] dirlist = Directory.GetFiles (newLayoutA4Dir, "*.xdr");
					DataRow row;
					for (int i = 0; i < dirlist.Length; i++)
					{
						if (File.Exists (Constant.PathReportA4(GetFileName (dirlist [i], true)) + GetFileName (dirlist [i], true)))
						{
							row = a4LayoutList.NewRow ();
							row [0] = true;
							row [1] = "A4";
							row [2] = GetFileName (dirlist [i], false);
							a4LayoutList.Rows.Add (row);
						}
						else
						{
							messageModLayouts += "\t- " + GetFileName (dirlist [i], true) + "\n";
							File.Copy (dirlist [i], Constant.PathReportA4(GetFileName (dirlist [i], true)) + GetFileName (dirlist [i], true));
							haveMod = true;
						}
					}
					a4LayoutList.Columns [0].ColumnName = " ";
				} else {
					// Appended with += so that, when both source folders are missing, the two
					// warnings show in one dialog.
					message += Language.Translate (42860) + "\n" + newLayoutA4Dir;
				}
				
				if (!string.IsNullOrEmpty (message))
					MessageDG.ShowExclamation (this, Constant.ApplicationName, message);
				if (haveMod)
					MessageDG.ShowDetailedMessage (this, Constant.ApplicationName, messageModLayouts);
				
			}
			catch (Exception ex)
			{
				Log.Write (ex);
				MessageDG.ShowError (this, Constant.ApplicationName, Language.Translate (42862));
			}
		}
		
		/// <summary>
		/// Returns the text after the last directory separator, without the extension if asked. For
		/// example, "/a/b/TICKET.dok" has its separator at 4 and its dot at 11, giving
		/// "TICKET.dok", or Substring(5, 11 - 4 - 1) = "TICKET".
		/// </summary>
		public string GetFileName(string path, bool withExtencion)
		{
			if (withExtencion)
			{
				return path.Substring(path.LastIndexOf (System.IO.Path.DirectorySeparatorChar) + 1);
			}
			return path.Substring(path.LastIndexOf (System.IO.Path.DirectorySeparatorChar) + 1, path.LastIndexOf('.') - path.LastIndexOf (System.IO.Path.DirectorySeparatorChar) - 1);
		}
	}

}
