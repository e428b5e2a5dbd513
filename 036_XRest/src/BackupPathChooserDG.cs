/*
 * Shows an undecorated dialog where the user picks a folder and starts a backup into it. The path
 * entry starts from the configured backup path and can be typed into or filled from a folder
 * chooser. Backup hands the path to BackupUtil and waits for its BackupCompleted event, which
 * tears the dialog down on the GTK thread. The exit button and the window-close event also tear it
 * down and drop that subscription.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.BackupUtilCLR;

namespace XRest
{
    public class BackupPathChooserDG : Window
    {
		/// <summary>
		/// Kept so it can be handed on to BackupUtil.StartEventBackup when a backup starts.
		/// </summary>
		private Window parentWindow;
		private Fixed fx_main;
		private Label lb_path;
		private Entry tx_path;
        private XDctrButtonWT bt_backup;
        private XDctrButtonWT bt_browse;
        private XDctrButtonWT ev_exit;
		public BackupPathChooserDG(String title, Window parent) : base(WindowType.Toplevel)
		{
            Decorated = false;
            // The Fixed below is requested at the same scaled 400 by 200 size, and every child is
            // placed at absolute scaled coordinates inside it.
            SetDefaultSize(ViewUtils.scale(400), ViewUtils.scaleHeight(200));
            DeleteEvent += fx_main_Delete;
            WindowPosition = WindowPosition.CenterAlways;
			
			fx_main = new Fixed();
            fx_main.WidthRequest = ViewUtils.scale(400);
            fx_main.HeightRequest = ViewUtils.scaleHeight(200);
			Add(fx_main);
			
			parentWindow = parent;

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
			// Pre-filled from the terminal configuration; the entry stays editable, so a typed
			// path is used as it stands.
			tx_path.Text = IniFile.TerminalConfiguration.BackupPath;
			fx_main.Put(tx_path, ViewUtils.scale(25), ViewUtils.scaleHeight(60));
			
			bt_browse = new XDctrButtonWT(ButtonType.small);
            bt_browse.HeightRequest = ViewUtils.scaleHeight(30);
            bt_browse.Text = Language.Translate(29);
			bt_browse.Clicked += HandleBrowseButtonClicked;
			fx_main.Put(bt_browse, ViewUtils.scale(275), ViewUtils.scaleHeight(60));
            
            bt_backup = new XDctrButtonWT(ButtonType.basic);
            bt_backup.HeightRequest = ViewUtils.scaleHeight(45);
            bt_backup.Text = Language.Translate(10103);
			bt_backup.Clicked += BackupClicked;
			// Because of MavericksFix.dylib  override 
			bt_backup.CanFocus = true;
			fx_main.Put(bt_backup, ViewUtils.scale(265), ViewUtils.scaleHeight(135));
            
            ev_exit = new XDctrButtonWT(ButtonType.exit);
            ev_exit.HeightRequest = ViewUtils.scaleHeight(45);
            ev_exit.ButtonReleaseEvent += HandleEvExit;
			fx_main.Put(ev_exit, ViewUtils.scale(165), ViewUtils.scaleHeight(135));            
		}
		
		private void HandleBrowseButtonClicked (object sender)
		{
			// Run blocks until the user answers; the chooser is destroyed on both branches, and
			// only an accepted folder replaces the entry text.
			FileChooserDialog fileChooser = new FileChooserDialog (Language.Translate(10104),
                 this, FileChooserAction.SelectFolder,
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

		private void BackupClicked (object sender)
		{
			// An empty path stops here with a warning and without subscribing, so the dialog stays
			// open for another try.
			if(tx_path.Text == null || tx_path.Text == "")
			{
				MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(10105));
				return;
			}

			// Subscribed before starting, so a backup that ends at once still closes the dialog;
			// every close path unsubscribes so a finished backup does not destroy a dialog that is
			// already gone.
			BackupUtil.BackupCompleted += BackupUtil_BackupCompleted;
			// Only emptiness is checked; unlike the restore dialog, nothing here tests whether the
			// folder exists.
			BackupUtil.StartEventBackup(tx_path.Text, parentWindow, false);
        }

		void BackupUtil_BackupCompleted (object sender, ReturnCodeArgs e)
		{
			// Unsubscribing and destroying are queued onto the GTK main loop so they run on the UI
			// thread whichever thread raises the event; removing the handler first keeps a later
			// completion from reaching a destroyed window.
			Application.Invoke(delegate
				{
					BackupUtil.BackupCompleted -= BackupUtil_BackupCompleted;
					Destroy();
					Dispose();
				});
		}

		void HandleEvExit(object sender, EventArgs e)
		{
			// Same teardown as a finished backup, but run directly because the button handler is
			// already on the GTK thread.
			BackupUtil.BackupCompleted -= BackupUtil_BackupCompleted;
			Destroy();
			Dispose();
		}
        
        void fx_main_Delete(object sender, DeleteEventArgs args)
        {       
			BackupUtil.BackupCompleted -= BackupUtil_BackupCompleted;
            Destroy();
            // Destroy has already run, so returning true marks the delete event handled and stops
            // GTK's default handling from acting on the window again.
            args.RetVal = true;
        }
    }
}
