/*
 * Shows an undecorated dialog where the user picks a database file and starts a restore from it.
 * The path entry is insensitive, so a path only arrives through the file chooser. Restore checks
 * that the file exists, hands it to BackupUtil together with this dialog and the parent window,
 * then subscribes to RestoreCompleted, whose handler tears the dialog down on the GTK thread. When
 * the database path holds a double backslash, the constructor warns and closes the dialog at once.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.BackupUtilCLR;

namespace XRest
{
    public class RestorePathChooserDG : Window
    {
		private Fixed fx_main;
        private Label lb_path;
		private Entry tx_path;
		private XDctrButtonWT bt_restore;
        private XDctrButtonWT bt_browse;        
        private XDctrButtonWT ev_exit;
		private Window parentWindow;
		public RestorePathChooserDG(String title, Window parent) : base(WindowType.Toplevel)
		{
            Decorated = false;
            SetDefaultSize(ViewUtils.scale(400), ViewUtils.scaleHeight(200));
            DeleteEvent += fx_main_Delete;
			WindowPosition = WindowPosition.CenterAlways;
 
			fx_main = new Fixed();
            fx_main.WidthRequest = ViewUtils.scale(400);
            fx_main.HeightRequest = ViewUtils.scaleHeight(200);
			Add(fx_main);
			
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, ViewUtils.scale(400), ViewUtils.scaleHeight(200));
            
			lb_path = new Label(Language.Translate(10100));
			SkinUtilsUI.Font.SetLabelFont(lb_path, true, SkinUtilsUI.Font.FontSize.Paragraph1);
			lb_path.WidthRequest = ViewUtils.scale(400);
			lb_path.HeightRequest = ViewUtils.scaleHeight(30);
			lb_path.Justify = Justification.Left;
			lb_path.Xalign = 0;
			fx_main.Put(lb_path, ViewUtils.scale(25), ViewUtils.scaleHeight(25));
			
			tx_path = new Entry();
			tx_path.WidthRequest = ViewUtils.scale(240);
			tx_path.HeightRequest = ViewUtils.scaleHeight(30);
			tx_path.ModifyFg(StateType.Normal, new Gdk.Color(0x00, 0x00, 0x00));
		    tx_path.ModifyFont(Pango.FontDescription.FromString("Arial " + ViewUtils.scale(13)));
			tx_path.Xalign = 0;
			// Insensitive, so the path can't be typed and RestoreClicked only sees a chooser
			// result or the empty default.
			tx_path.Sensitive = false;
			fx_main.Put(tx_path, ViewUtils.scale(25), ViewUtils.scaleHeight(60));
			
			bt_browse = new XDctrButtonWT(ButtonType.small);
            bt_browse.HeightRequest = ViewUtils.scaleHeight(30);
            bt_browse.Text = Language.Translate(29);
			bt_browse.Clicked += HandleBrowseButtonClicked;
			fx_main.Put(bt_browse, ViewUtils.scale(275), ViewUtils.scaleHeight(60));
            
            bt_restore = new XDctrButtonWT(ButtonType.basic);
            bt_restore.HeightRequest = ViewUtils.scaleHeight(45);
            bt_restore.Text = Language.Translate(10101);
			bt_restore.Clicked += RestoreClicked;
			// Because of MavericksFix.dylib  override 
			bt_restore.CanFocus = true;
			fx_main.Put(bt_restore, ViewUtils.scale(255), ViewUtils.scaleHeight(135));
            
            ev_exit = new XDctrButtonWT(ButtonType.exit);
            ev_exit.HeightRequest = ViewUtils.scaleHeight(45);
            ev_exit.ButtonReleaseEvent += HandleEvExit;
			fx_main.Put(ev_exit, ViewUtils.scale(160), ViewUtils.scaleHeight(135));

			parentWindow = parent;

			// The literal is two backslash characters, as at the start of a network share path; in
			// that case restore is refused and the dialog is closed from within the constructor.
			if (Constant.PathDatabase.Contains("\\\\"))
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44517));
				HandleEvExit(ev_exit, null);
			}
		}	
		
		private void HandleBrowseButtonClicked (object sender)
		{
			// Open mode picks an existing file rather than a folder; the chooser is destroyed on
			// both branches, and only an accepted file replaces the entry text.
			FileChooserDialog fileChooser = new FileChooserDialog (Language.Translate(10102),
                 this, FileChooserAction.Open,
                 Language.Translate(21), ResponseType.Cancel,
                 Language.Translate(35), ResponseType.Accept);
			 if (fileChooser.Run () == (int)ResponseType.Accept) {	
				tx_path.Text = fileChooser.Filename;
				fx_main.ShowAll();
				fileChooser.Destroy();	
			} else {
				fileChooser.Destroy();
			}
		}
		
		private void RestoreClicked (object sender)
		{	
			String db_path = tx_path.Text;
			
			// Whitespace-only text and a path to a missing file both stop here with a warning,
			// leaving the dialog open.
			if (string.IsNullOrWhiteSpace(db_path) || !System.IO.File.Exists(db_path))
			{
				MessageDG.ShowExclamation(this, Language.Translate(63), Language.Translate(10111));
				return;
			}
			
			// Unlike the backup dialog, this dialog itself is passed along with the parent window.
			BackupUtil.StartEventRestore(db_path, this, parentWindow);
			BackupUtil.RestoreCompleted += BackupUtil_RestoreCompleted;
        }

		void BackupUtil_RestoreCompleted (object sender, ReturnCodeArgs e)
		{
			// Queued onto the GTK main loop so teardown runs on the UI thread whichever thread
			// raises the event; the handler removes itself before the window is destroyed.
			Application.Invoke(delegate
				{
					BackupUtil.RestoreCompleted -= BackupUtil_RestoreCompleted;
					Destroy();
					Dispose();
				});
		}

		void HandleEvExit(object sender, EventArgs e)
		{
			// Also called from the constructor with null event args, so it must not read them.
			BackupUtil.RestoreCompleted -= BackupUtil_RestoreCompleted;
			Destroy();
			Dispose();
		}
        
        void fx_main_Delete(object sender, DeleteEventArgs args)
        {       
			BackupUtil.RestoreCompleted -= BackupUtil_RestoreCompleted;
            Destroy();
            // Destroy has already run; returning true marks the delete handled so GTK's default
            // delete handling does not act on the window again.
            args.RetVal = true;
        }
    }
}
