/*
 * Shows a modal, undecorated dialog that lists backups from Dropbox, restores the one the user
 * picks, and then may relaunch the application and shut it down. The constructor builds the layout
 * and starts loading the backup list on a background task, which fills the grid through
 * Application.Invoke. The Download handler runs DropboxBackupManager.RestoreAsync and wires its
 * operation and progress events to the status label and progress bar. The static isRestoring flag
 * stops grid cursor changes from overwriting those restore messages. The keyboard helpers open an
 * on-screen keyboard for the last focused entry or text view.
 */
using System;
using System.Threading.Tasks;
using Gtk;
using Process = System.Diagnostics.Process;
using static XRest.SkinUtilsUI;
using RalnoRa.Utils;
using RalnoRa.Business;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.BackupUtilCLR;
using System.Linq;
namespace XRest
{
	public class DropboxRestoreUI : Gtk.Window
    {
        /// <summary>
        /// Holds the row last taken from the grid; while it is still default its Value is null, and
        /// the Download handler then does nothing.
        /// </summary>
        private RestoreObject selectedItem;

        /// <summary>
        /// Grid row type: the grid column spec binds the "Value" property, which holds one backup
        /// name returned by ListBackupsAsync.
        /// </summary>
        public struct RestoreObject
        {
            public string Value { get; set; }
        }

        /// <summary>
        /// Set by the Download handler just before RestoreAsync and cleared in its finally block;
        /// being static, it is shared by every instance of this dialog.
        /// </summary>
        static bool isRestoring = false;

		#region Gtk - CTR
		/// <summary>
		/// Last EntryXD, TextView or FormatedEntryWT that ActivateKeyboard saw focused;
		/// OpenKeyboard does nothing while it is null.
		/// </summary>
		private object currentFocusedObject;

        private Gtk.Window _parent;
        private Gtk.VBox mainVbox;
        private SearchEntityWT<RestoreObject> backupsDataGrid;
        private Gtk.Label labelProgressStatus;
        private Gtk.ProgressBar progressBar;

        private XDctrButtonWT buttonKeyboard;
        private XDctrButtonWT buttonSave;
        private XDctrButtonWT buttonExit;

        #endregion

		public DropboxRestoreUI (Gtk.Window parentWindow) : base (Gtk.WindowType.Toplevel)
		{
			
			_parent = parentWindow;
			this.TransientFor = parentWindow;
			this.Modal = true;

            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Name = "DropboxConfigUI";
            this.Title = Language.Translate(40268);
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.BorderWidth = 3;
			this.Decorated = false; 
            this.WidthRequest = ViewUtils.scale(450);
			this.HeightRequest = ViewUtils.scaleHeight(500);
            this.AllowGrow = false;
            
            Fixed fixedBackground = new Fixed();
            
            Background.SetFixedBackgroundColor(fixedBackground,ViewUtils.scale(450),ViewUtils.scaleHeight(500));
            
            this.Add(fixedBackground);

            mainVbox = new VBox();
            mainVbox.WidthRequest = ViewUtils.scale(450);
            mainVbox.HeightRequest = ViewUtils.scaleHeight(500);
            mainVbox.BorderWidth = 20;
            fixedBackground.Put(mainVbox, 0, 0);
            
            // A single column, headed by translated text 325, bound to RestoreObject.Value and
            // left aligned.
            backupsDataGrid = new SearchEntityWT<RestoreObject>(null, new string[]
            {
                $"{Language.Translate(325)},Value,Left",
            },false)
            {
                WidthRequest = ViewUtils.scale(430),
                HeightRequest = ViewUtils.scaleHeight(300)
            };
            this.mainVbox.PackStart(backupsDataGrid, false, false, 5);
            
            // STATUS LABEL
			labelProgressStatus = new Label();
            labelProgressStatus.Xalign = 0;
			labelProgressStatus.ModifyFont(Pango.FontDescription.FromString("Sans " + ViewUtils.scaleHeight(10).ToString()));
			Font.SetLabelFontColor(labelProgressStatus, "");
            labelProgressStatus.HeightRequest = ViewUtils.scaleHeight(30);
            
            this.mainVbox.PackStart(labelProgressStatus, false, false, 5);
            
            // PROGRESS BAR
			progressBar = new ProgressBar();
            progressBar.HeightRequest = ViewUtils.scaleHeight(20);
            this.mainVbox.PackStart(progressBar, false, false, 5);
            
            var fixedExpander = new Fixed();
            fixedExpander.HeightRequest = ViewUtils.scale(10);
            mainVbox.PackStart(fixedExpander, true, true, 0);

            var hBoxButtons = new HBox();
            
            buttonKeyboard = new XDctrButtonWT(ButtonType.show_keybaord);
            // Fixed at 45 pixels, unlike the other two buttons, which use
            // ViewUtils.scaleHeight(50).
            buttonKeyboard.HeightRequest = (100 / 2 - 5);
            this.buttonKeyboard.Clicked += OpenKeyboard;
           hBoxButtons.PackStart(buttonKeyboard, false, false, 5);
            
            buttonSave = new XDctrButtonWT(ButtonType.send);
            buttonSave.HeightRequest = ViewUtils.scaleHeight(50);
            buttonSave.ButtonClicked += this.ButtonOk_ButtonClicked;
            buttonSave.Text = "Download";
			hBoxButtons.PackEnd(buttonSave, false, false, 0);

			buttonExit = new XDctrButtonWT(ButtonType.erase);
			buttonExit.HeightRequest = ViewUtils.scaleHeight(50);
			buttonExit.ButtonClicked += this.ButtonCancel_ButtonClicked;
			hBoxButtons.PackEnd(buttonExit, false, false, 5);

            this.mainVbox.PackEnd(hBoxButtons, false, false, 5);
            
			this.Focus = backupsDataGrid.SearchEntry;
			this.ShowAll();

            // Sets the range to 0..100, so RestoreManager_CurrentProgress assumes values on a 0 to
            // 100 scale.
            progressBar.Adjustment.Upper = 100;
            progressBar.Adjustment.Lower = 0;
            progressBar.Adjustment.Value = 0;
            
            // Because the lambda is async, StartNew returns a Task<Task>, and Wait blocks only
            // until the lambda first awaits an unfinished task; the grid is filled later through
            // Application.Invoke on the GTK thread.
            Task.Factory.StartNew(async () => 
            {
                var restoreObjectFiles = new System.Collections.Generic.List<RestoreObject>();
                try
                {
                    var listBackups = await new DropboxBackupManager().ListBackupsAsync();
                    restoreObjectFiles = listBackups.Select(x => new RestoreObject() { Value = x}).ToList();
                }
                catch (Exception ex)
                {
                    // On failure the error text goes to the status label and the grid stays empty,
                    // so selectedItem.Value stays null and Download does nothing.
                    Application.Invoke((a, b) =>
                    {
                        labelProgressStatus.Text = ex.Message;
                    });
                    return;
                }
                
                Application.Invoke((a, b) =>
                {
                    // Sorts by name as strings in descending order, for example "b" before "a",
                    // and row 0, the first in that order, becomes the initial selection.
                    restoreObjectFiles = restoreObjectFiles.OrderByDescending(x => x.Value).ToList();
                    backupsDataGrid.DataSource = restoreObjectFiles;
                    backupsDataGrid.DataGrid.SelectedRow = 0;
                    selectedItem = backupsDataGrid.DataGrid.GetSelectedDocument();
                    labelProgressStatus.Text = $"{Language.Translate(40269)}: {selectedItem.Value}" ;
                });
            }).Wait();

            
            // Attached only after the load has started, so the initial selection made inside the
            // Invoke callback sets selectedItem and the label on its own.
            backupsDataGrid.DataGrid.TreeView.CursorChanged += (sender, args) =>
            {
                // isRestoring is static; while a restore runs the status label keeps showing
                // restore messages instead of the selected name.
                if (isRestoring) return;
                    
                selectedItem = backupsDataGrid.DataGrid.GetSelectedDocument();
                labelProgressStatus.Text = $"{Language.Translate(40269)}: {selectedItem.Value}" ;

            };

		}
		
		private void ButtonCancel_ButtonClicked (object sender, EventArgs args)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// Download handler: disables the button, subscribes this window to the manager's events,
		/// awaits the restore, and re-enables the button in finally whether the restore succeeded,
		/// failed or threw.
		/// </summary>
		private async void ButtonOk_ButtonClicked (object sender, EventArgs args)
		{
            if (selectedItem.Value != null)
            {
                isRestoring = true;
                buttonSave.Sensitive = false;
                DropboxBackupManager manager = new DropboxBackupManager();
                // A new manager is made for each click, so these subscriptions last only as long
                // as that manager.
                manager.CurrentOperation += RestoreManager_CurrentOperation;
                manager.CurrentProgress += RestoreManager_CurrentProgress;
                
                bool restored;
                try
                {
                    restored = await manager.RestoreAsync(selectedItem.Value);
                }
                finally
                {
                    isRestoring = false;
                    Application.Invoke((a, b) =>
                    {
                        buttonSave.Sensitive = true;
                    });
                }
                
                // When the restore returns false, the only visible result is the last status and
                // progress the manager reported.
                if(restored)
                {
                    Application.Invoke((a, b) =>
                    {
                        // The restart path runs only when the success dialog returns Ok; any other
                        // response leaves the application running.
                        if (MessageDG.ShowSuccess(this, "Dropbox", Language.Translate(40270))
                            == MessageDG.MessageResponse.Ok)
                        {
							if (Platform.IsWindows)
							{
								try
								{
									System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
									// On Windows the restart launches xdwin.exe, passing the
									// settings and license file names only when they differ from
									// the defaults; for example, IniFile "shop.ini" gives
									// Arguments " /IniFile=shop.ini".
									psi.FileName = "xdwin.exe";


									if (Constant.IniFile != "xd.ini")
									{
										psi.Arguments += " /IniFile=" + Constant.IniFile;
									}
									if (Constant.LicFile != "xd.lic")
									{
										psi.Arguments += " /LicFile=" + Constant.LicFile;
									}
									// Any failure to start the process is swallowed, so
									// Shutdown.Now still runs either way.
									Process.Start(psi);
								}
								catch
								{ }
							}
							Shutdown.Now(false);
						}
                    });
                }
            }
		}
		
        /// <summary>
        /// Raised by the manager during RestoreAsync; the value goes to the GTK thread through
        /// Application.Invoke before it touches the widget.
        /// </summary>
        private void RestoreManager_CurrentProgress(object sender, IncrementProgressArgs e)
        {
            Application.Invoke((a, b) =>
            {
                this.progressBar.Adjustment.Value = e.Progress;   
            });
        }
        
        private void RestoreManager_CurrentOperation(object sender, DropboxOperationArgs e)
        {
            Application.Invoke((a, b) =>
            {
                this.labelProgressStatus.Text = e.OperationDescription;
            });
        }
        
		/// <summary>
		/// Disables the keyboard button first, then enables it again only if the sender is focused
		/// and is exactly one of the three checked types; GetType equality means subclasses do not
		/// match.
		/// </summary>
		protected void ActivateKeyboard(object sender, FocusInEventArgs args)
		{
            this.buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
			{
				this.currentFocusedObject = sender;

				this.buttonKeyboard.Sensitive = true;
			}


			if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
			{
				this.currentFocusedObject = sender;
							
				this.buttonKeyboard.Sensitive = true;
			}
			
			if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
			{
				this.currentFocusedObject = sender;
				
				this.buttonKeyboard.Sensitive = true;
			}
		}
		
		/// <summary>
		/// Text-format EntryXD fields get the alphabetic KeyboardWT, which receives the entry by
		/// ref; other EntryXD formats get the numeric keyboard, whose Run result is cast to decimal
		/// and written back as text.
		/// </summary>
		protected void OpenKeyboard (XDctrButtonWT sender)
		{
			if (this.currentFocusedObject != null)
			{
				if (currentFocusedObject.GetType () == typeof(EntryXD))
				{
					var entry = this.currentFocusedObject as EntryXD;
					
					if(entry.Format == EntryXD.FormatType.Text)
					{
						EntryXD entryTemp = currentFocusedObject as EntryXD;
						KeyboardWT keyboardAlpha = new KeyboardWT (this, ref entryTemp, false);
						this.ShowAll ();					
					}
					else
					{
						// The result must unbox to decimal; any other return type throws
						// InvalidCastException at the cast below.
						XDctrNumericKeyboardWT numericKeyboardControl = new XDctrNumericKeyboardWT (this, "", false, "");
						
						decimal resultValue = (decimal)numericKeyboardControl.Run ();
						entry.Text = (resultValue).ToString ();
					}
				}
				else if(currentFocusedObject.GetType () == typeof(TextView))
				{
					var textView = currentFocusedObject as TextView;
					// A TextView gets the alphabetic keyboard with its extra flag set to true and
					// made modal; a FormatedEntryWT never reaches a keyboard here even though
					// ActivateKeyboard can store one.
					KeyboardWT keyboardAlpha = new KeyboardWT (this, ref textView, false, true);
					keyboardAlpha.Modal = true;
				}
			}
			
		}
		
	}
}
