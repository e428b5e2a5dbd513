/*
 * Shows a small window with a prompt and a file chooser limited to *.lng files. Picking a file
 * hands its path to the MainController, asks the controller to open the main window, and then
 * closes this window. The constructor must call Build before Initialize and BehavoirSet, because
 * those two use the chooser widget that Build creates. Closing the window instead quits the whole
 * application through MainWindow.AppQuit.
 */
using System;
using Gtk;


namespace DalnoTo
{
	public class FileSelection: Gtk.Window
	{
		private MainController _controller;
		private Gtk.VBox vbox1;
		private Gtk.Label label1;
		private Gtk.FileChooserButton fileChooserLangFile;
		
		public FileSelection (MainController controller) :
				base (Gtk.WindowType.Toplevel)
		{
			this.Build ();
			// CenterAlways replaces the CenterOnParent position that Build set.
			this.SetPosition (Gtk.WindowPosition.CenterAlways);
			_controller = controller;
			
			Initialize ();
			BehavoirSet ();
		}
		#region PROCEDURES
		
		
		public void Initialize ()
		{
			fileChooserLangFile.SetCurrentFolder (System.IO.Directory.GetCurrentDirectory ());
			fileChooserLangFile.Name = "";
			
			// The filter makes the chooser list only names matching *.lng instead of every file in
			// the folder.
			FileFilter langFilter = new FileFilter ();
			langFilter.Name = "*.lng";
			langFilter.AddPattern ("*.lng");
			fileChooserLangFile.AddFilter (langFilter);
		}
		
		public void BehavoirSet ()
		{
			fileChooserLangFile.FileSet += new EventHandler (HandlerFileChooserLangFileSet);
		}
		#endregion
		#region HANDLERS
		
		
		/// <summary>
		/// Setting LangFile on the controller also reloads and rewrites the phrase file, so the
		/// main window opened next sees that data. This window is destroyed last.
		/// </summary>
		private void HandlerFileChooserLangFileSet (object sender, System.EventArgs e)
		{
			String selectedFile = (sender as FileChooserButton).Filename;
			_controller.LangFile = selectedFile;
			_controller.InitiateMainWindow ();
			this.Destroy ();
		}
		#endregion

		/// <summary>
		/// Closing this dialog from the title bar ends the application rather than just removing
		/// the window.
		/// </summary>
		protected void OnDeleteEvent (object o, Gtk.DeleteEventArgs args)
		{
			this.Destroy ();
			MainWindow.AppQuit ();
		}

		/// <summary>
		/// Stacks the prompt label at position 0 and the chooser at position 1, neither expanding.
		/// It then shows the window and attaches the delete handler.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			this.Name = "DalnoTo.FileSelection";
			this.Title = Mono.Unix.Catalog.GetString ("Select the language file from XDRest");
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			
			this.vbox1 = new Gtk.VBox ();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.vbox1.BorderWidth = 10;
			
			this.label1 = new Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = Mono.Unix.Catalog.GetString ("Please select the language (*.lng) file");
			this.vbox1.Add (this.label1);
			Gtk.Box.BoxChild labelChild = (Gtk.Box.BoxChild)this.vbox1 [this.label1];
			labelChild.Position = 0;
			labelChild.Expand = false;
			labelChild.Fill = false;
			
			this.fileChooserLangFile = new Gtk.FileChooserButton (Mono.Unix.Catalog.GetString ("Select A File"), Gtk.FileChooserAction.Open);
			this.fileChooserLangFile.Name = "fileChooserLangFile";
			this.vbox1.Add (this.fileChooserLangFile);
			Gtk.Box.BoxChild chooserChild = (Gtk.Box.BoxChild)this.vbox1 [this.fileChooserLangFile];
			chooserChild.Position = 1;
			chooserChild.Expand = false;
			chooserChild.Fill = false;
			
			this.Add (this.vbox1);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 68;
			this.Show ();
			this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
		}
	}
}
