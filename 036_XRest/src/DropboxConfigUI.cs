/*
 * Dialog for linking this terminal to Dropbox and editing its backup settings: how many days
 * between backups, the target folder, a confirmation flag and which kinds of data to back up. The
 * constructor loads the stored DropboxBackupConfig, builds the widgets from it and lays them out.
 * Authorization runs on a background task kept in t, and every handler checks t first, so closing
 * or saving cancels an authorization still running. Saving validates the inputs, checks or creates
 * the folder, writes the config and can then run a backup with its own progress window. Work off
 * the main loop reaches widgets only through Gtk.Application.Invoke.
 */
using Gtk;
using FontDescription = Pango.FontDescription;
using System;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using static RalnoRa.Utils.BackupUtilCLR;

namespace XRest
{
    public class DropboxConfigUI : Gtk.Window
    {
        /// <summary>
        /// Last widget that got focus and qualified in ActivateKeyboard; OpenKeyboard sends
        /// on-screen input to it. It is never cleared, so it can point to an entry that has since
        /// lost focus.
        /// </summary>
        private object currentFocusedObject;
        private EntryXD _entrySchedule;
        private EntryXD _entryFolderPath;
        private CheckButton _checkBoxAskForConfirmation;
        private CheckButton _checkBoxBackupDatabase;
        private CheckButton _checkBoxBackupDocLayouts;
        private CheckButton _checkBoxBackupUserImages;
        private Label _lbTitle;
        private Label _lbTerminalTitle;
        private Label _lbSchedule;
        private Label _lbFolderPath;
        private ButtonXD _dropboxConfigButton;
        private XDctrButtonWT _buttonKeyboard;
        private XDctrButtonWT _buttonSave;
        private XDctrButtonWT _buttonExit;
        private Gtk.Window _progressWindow;
        private ProgressBar _progressBar;
        private Gtk.Label _progressLabel;
        /// <summary>
        /// Background authorization task started by XdButton_Clicked; null until the first connect
        /// attempt. Handlers treat TaskStatus.Running as "authorization pending".
        /// </summary>
        private Task t;

        /// <summary>
        /// Loaded into _dropboxBackupConfig at construction and written back from it on save, so
        /// the same instance holds the values shown and the values saved.
        /// </summary>
        private readonly ConfigProvider _configProvider = new ConfigProvider();
        private readonly DropboxManager _manager = new DropboxManager();
        private readonly DropboxBackupConfig _dropboxBackupConfig = new DropboxBackupConfig();

        public DropboxConfigUI(Gtk.Window parentWindow) : base(WindowType.Toplevel)
        {
            // Must run before the Build* calls, because they seed entries and check boxes from
            // this object.
            _configProvider.Get(_dropboxBackupConfig);

            this.TransientFor = parentWindow;
            this.Modal = true;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.Name = "DropboxConfigUI";
            this.Title = Language.Translate(4114) + " Dropbox";
            this.TypeHint = Gdk.WindowTypeHint.Dialog;
            this.WindowPosition = WindowPosition.CenterOnParent;
            this.BorderWidth = 3;
            this.Decorated = false;
            this.WidthRequest = ViewUtils.scale(450);
            this.HeightRequest = ViewUtils.scaleHeight(470);
            this.AllowGrow = false;

            // The widgets have to exist before the layout code below packs these fields, or null
            // children would be packed.
            BuildLabels();
            BuildEntry();
            BuildCheckButton();
            BuildButtons();

            var background = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(background, ViewUtils.scale(450), ViewUtils.scaleHeight(470));
            this.Add(background);

            var vbMain = new VBox() { WidthRequest = ViewUtils.scale(450), HeightRequest = ViewUtils.scaleHeight(470), BorderWidth = 20 };
            background.Put(vbMain, 0, 0);

            var hboxSubMain = new HBox() { HeightRequest = ViewUtils.scaleHeight(90) };
            var eventBox = new EventBox() { VisibleWindow = false };
            // Scaled to a fixed 90x90 pixels, unlike the other sizes, which go through ViewUtils.
            var imgtag = ResourceManagerUtil.GetPixbuf("diverse.dropbox.png").ScaleSimple(90, 90, Gdk.InterpType.Bilinear);
            var img = new Gtk.Image() { Pixbuf = imgtag };
            eventBox.Add(img);
            hboxSubMain.PackStart(eventBox, false, false, 10);

            var vboxSub = new VBox() { HeightRequest = ViewUtils.scaleHeight(90) };
            vboxSub.PackStart(_lbTitle, false, false, 5);

            var hboxSub = new HBox();
            hboxSub.PackStart(new Fixed(), true, true, 0);
            hboxSub.PackStart(_dropboxConfigButton, false, false, 0);
            hboxSub.PackEnd(new Fixed(), true, true, 0);

            vboxSub.PackStart(hboxSub, false, false, 5);

            hboxSubMain.PackStart(vboxSub, true, true, 0);

            vbMain.PackStart(_lbTerminalTitle, false, false, 5);
            vbMain.PackStart(hboxSubMain, true, true, 0);

            var hSeparator = new HSeparator();
            hSeparator.ModifyFg(StateType.Normal, new Gdk.Color(255, 255, 255));

            vbMain.PackStart(hSeparator, false, false, 0);

            var hboxSchedule = new HBox();
            hboxSchedule.PackStart(_lbSchedule, false, false, 0);
            hboxSchedule.PackEnd(_entrySchedule, false, false, 0);

            var hboxFolderPath = new HBox();
            hboxFolderPath.PackStart(_lbFolderPath, false, false, 0);
            hboxFolderPath.PackEnd(_entryFolderPath, false, false, 0);

            vbMain.PackStart(hboxSchedule, false, false, 5);
            vbMain.PackStart(hboxFolderPath, false, false, 5);
            vbMain.PackStart(_checkBoxAskForConfirmation, false, false, 5);
            vbMain.PackStart(_checkBoxBackupDatabase, false, false, 5);
            vbMain.PackStart(_checkBoxBackupDocLayouts, false, false, 5);
            vbMain.PackStart(_checkBoxBackupUserImages, false, false, 5);

            var actionsButtonHBox = new HBox();
            actionsButtonHBox.PackStart(_buttonKeyboard, false, false, 5);
            actionsButtonHBox.PackEnd(_buttonExit, false, false, 5);
            actionsButtonHBox.PackEnd(_buttonSave, false, false, 0);
            vbMain.PackEnd(actionsButtonHBox, false, false, 5);

            // ShowAll also shows every packed child, including the widgets made insensitive in the
            // Build methods.
            this.ShowAll();
        }

        public void BuildCheckButton()
        {
            // Each box starts checked from the loaded config and is editable only while the
            // manager reports a Dropbox connection. UpdateSensitiveWidgets sets this again later.
            _checkBoxAskForConfirmation = CreateCheckButton(Language.Translate(40275), _dropboxBackupConfig.AskForConfirmation, _manager.IsConnectedToDropbox);
            _checkBoxBackupDatabase = CreateCheckButton(Language.Translate(40297), _dropboxBackupConfig.BackupDatabase, _manager.IsConnectedToDropbox);
            _checkBoxBackupDocLayouts = CreateCheckButton(Language.Translate(40276), _dropboxBackupConfig.BackupDocLayouts, _manager.IsConnectedToDropbox);
            _checkBoxBackupUserImages = CreateCheckButton(Language.Translate(40277), _dropboxBackupConfig.BackupUserImages, _manager.IsConnectedToDropbox);
        }

        void BuildButtons()
        {
            _buttonKeyboard = new XDctrButtonWT(ButtonType.MetalTecladoQWERTY) { HeightRequest = 45 };
            _buttonKeyboard.Clicked += OpenKeyboard;

            _buttonSave = new XDctrButtonWT(ButtonType.Confirmation) { HeightRequest = ViewUtils.scaleHeight(50) };
            _buttonSave.ButtonClicked += ButtonOk_ButtonClicked;

            _buttonExit = new XDctrButtonWT(ButtonType.CancelModal) { HeightRequest = ViewUtils.scaleHeight(50) };
            _buttonExit.ButtonClicked += ButtonCancel_ButtonClicked;

            // Label and colors follow the connection state. The set with middle color (184, 0, 32)
            // goes with the connected label 40273, and the set with (99, 187, 74) goes with the
            // disconnected label 40272. XdButton_Clicked and the close handlers reuse these same
            // pairs.
            _dropboxConfigButton = new ButtonXD
            {
                FontSize = 12,
                ButtonBorder = 3,
                Label = _manager.IsConnectedToDropbox ? Language.Translate(40273) : Language.Translate(40272),
                Colors = _manager.IsConnectedToDropbox ? new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(184, 0, 32), new Gdk.Color(255, 255, 255)) : new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255)),
                WidthRequest = ViewUtils.scale(200),
                HeightRequest = ViewUtils.scaleHeight(45)
            };
            _dropboxConfigButton.Clicked += XdButton_Clicked;
        }

        void BuildEntry()
        {
            // The schedule uses the Integer format and starts from BackupEveryNDays. For example,
            // a stored 7 shows as "7".
            _entrySchedule = CreateEntryXD(EntryXD.FormatType.Integer, _dropboxBackupConfig.BackupEveryNDays.ToString(), _manager.IsConnectedToDropbox);
            _entrySchedule.WidthRequest = ViewUtils.scale(200);
            // Both entries report focus to ActivateKeyboard, which is what enables the keyboard
            // button and records the target for OpenKeyboard.
            _entrySchedule.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
            _entryFolderPath = CreateEntryXD(EntryXD.FormatType.Text, _dropboxBackupConfig.BackupFolderPath, _manager.IsConnectedToDropbox);
            _entryFolderPath.WidthRequest = ViewUtils.scale(200);
            _entryFolderPath.FocusInEvent += new FocusInEventHandler(ActivateKeyboard);
        }

        void BuildLabels()
        {
            _lbTitle = CreateLabel(Language.Translate(40271), 0.5f, ViewUtils.scaleHeight(45), $"Sans Bold {ViewUtils.scale(14)}");
            _lbTerminalTitle = CreateLabel($"{Language.Translate(4029)} {IniFile.Terminal}", 0, ViewUtils.scaleHeight(30), $"Sans Bold {ViewUtils.scaleHeight(14)}");
            _lbSchedule = CreateLabel(Language.Translate(40274), 0, -1, $"Sans {ViewUtils.scaleHeight(10)}");
            _lbFolderPath = CreateLabel("Pasta do backup: ", 0, -1, $"Sans {ViewUtils.scaleHeight(10)}");
        }

        /// <summary>
        /// Re-reads the connection state and applies it to the settings widgets only; the action
        /// buttons are left alone. It sets widgets directly, so callers must already be on the main
        /// loop. The authorization callback and the disconnect branch both call it from there.
        /// </summary>
        void UpdateSensitiveWidgets()
        {
            _entrySchedule.Sensitive = _manager.IsConnectedToDropbox;
            _entryFolderPath.Sensitive = _manager.IsConnectedToDropbox;
            _checkBoxAskForConfirmation.Sensitive = _manager.IsConnectedToDropbox;
            _checkBoxBackupDatabase.Sensitive = _manager.IsConnectedToDropbox;
            _checkBoxBackupDocLayouts.Sensitive = _manager.IsConnectedToDropbox;
            _checkBoxBackupUserImages.Sensitive = _manager.IsConnectedToDropbox;
        }

        /// <summary>
        /// Unlike UpdateSensitiveWidgets, this also locks the action and connect buttons, so
        /// nothing can be clicked while a save is running. The change is queued through
        /// Application.Invoke, so it takes effect when the main loop next runs.
        /// </summary>
        void SetWidgetsSensitivity(bool isActive)
        {
            Gtk.Application.Invoke((a, b) =>
            {
                _entrySchedule.Sensitive = isActive;
                _entryFolderPath.Sensitive = isActive;
                _checkBoxAskForConfirmation.Sensitive = isActive;
                _checkBoxBackupDatabase.Sensitive = isActive;
                _checkBoxBackupDocLayouts.Sensitive = isActive;
                _checkBoxBackupUserImages.Sensitive = isActive;
                _buttonExit.Sensitive = isActive;
                _buttonSave.Sensitive = isActive;
                _buttonKeyboard.Sensitive = isActive;
                _dropboxConfigButton.Sensitive = isActive;
            });

        }

        /// <summary>
        /// Handles three cases. If authorization is still running, it is cancelled and the button
        /// goes back to "connect". If not connected, authorization starts on a background task. If
        /// already connected, it disconnects.
        /// </summary>
        void XdButton_Clicked(ButtonXD button)
        {
            if (t != null && t.Status == TaskStatus.Running)
            {
                _manager.CancelAuthorization();
                _dropboxConfigButton.Label = Language.Translate(40272);
                _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
            }
            else
            {
                if (!_manager.IsConnectedToDropbox)
                {
                    // GetAuthorization runs off the main loop so the dialog stays responsive while
                    // it waits. Every outcome goes back to the UI through Application.Invoke.
                    t = Task.Factory.StartNew(() =>
                    {
                        // InitializeClient runs before the try, so only exceptions from
                        // GetAuthorization reach the HttpListenerException handler.
                        _manager.InitializeClient();
                        try
                        {
                            var authorized = _manager.GetAuthorization();
                            if (authorized)
                            {
                                Gtk.Application.Invoke((a, b) =>
                                {
                                    _dropboxConfigButton.Label = Language.Translate(40273);
                                    _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(184, 0, 32), new Gdk.Color(255, 255, 255));
                                    // Runs inside the Invoke callback, so re-enabling the settings
                                    // widgets happens on the main loop, as UpdateSensitiveWidgets
                                    // needs.
                                    this.UpdateSensitiveWidgets();
                                    MessageDG.ShowSuccess(this, "Dropbox", Language.Translate(40278));
                                });
                            }
                            else
                            {
                                Gtk.Application.Invoke((a, b) =>
                                {
                                    MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(40279));
                                    _dropboxConfigButton.Label = Language.Translate(40272);
                                    _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
                                });
                            }
                        }
                        catch (System.Net.HttpListenerException)
                        {
                            Gtk.Application.Invoke((a, b) =>
                            {
                                // The message takes the brand's ProductPrefix as an argument, and
                                // falls back to "XD" when no brand is set.
                                MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(42606, Branding.CurrentBrand is null ? "XD" : Branding.CurrentBrand.ProductPrefix));
                                _dropboxConfigButton.Label = Language.Translate(40272);
                                _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
                            });
                        }
                    });
                    // This click handler runs on the main loop, and the task's results arrive
                    // through Application.Invoke callbacks queued to that loop. So this
                    // in-progress label and its (252, 185, 0) colors are applied before any result
                    // callback replaces them.
                    _dropboxConfigButton.Label = Language.Translate(40306);
                    _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(252, 185, 0), new Gdk.Color(255, 255, 255));
                }
                else
                {
                    // Disconnect is preceded by InitializeClient, as the save path also does
                    // before using the manager.
                    _manager.InitializeClient();
                    _manager.Disconnect();
                    UpdateSensitiveWidgets();
                    _dropboxConfigButton.Label = Language.Translate(40272);
                    _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
                }
            }
        }

        /// <summary>
        /// Saving only happens while connected. If not connected and no authorization is pending,
        /// the click does nothing and the window stays open. Validation runs before anything is
        /// locked, so invalid input leaves the dialog fully editable.
        /// </summary>
        async void ButtonOk_ButtonClicked(object sender, EventArgs args)
        {
            // A pending authorization is cancelled and the window closed. Execution then continues
            // to the connection check below.
            if (t != null && t.Status == TaskStatus.Running)
            {
                _manager.CancelAuthorization();
                _dropboxConfigButton.Label = Language.Translate(40272);
                _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
                this.Destroy();
            }

            if (_manager.IsConnectedToDropbox)
            {
                if (!ValidateBackupSettings())
                    return;

                _manager.InitializeClient();

                // The widgets stay locked through the folder check and the save, and are unlocked
                // again only if the folder is refused.
                SetWidgetsSensitivity(false);

                // Awaits a folder check that may show a yes/no question; false means the folder
                // neither exists nor was approved for creation.
                var allowCreate = await this.ShouldCreateFolder(_entryFolderPath.Text);
                if (!allowCreate)
                {
                    SetWidgetsSensitivity(true);
                    return;
                }

                // ValidateBackupSettings has already checked that this text is numeric, so it is
                // treated as numeric here. A null text gives 0.
                _dropboxBackupConfig.BackupEveryNDays = Convert.ToInt32(_entrySchedule.Text?.Trim());
                // Stores the path returned by EnsureFolderPathExistsAsync, not the raw entry text.
                _dropboxBackupConfig.BackupFolderPath = await _manager.EnsureFolderPathExistsAsync(_entryFolderPath.Text);
                _dropboxBackupConfig.AskForConfirmation = _checkBoxAskForConfirmation.Active;
                _dropboxBackupConfig.BackupDatabase = _checkBoxBackupDatabase.Active;
                _dropboxBackupConfig.BackupDocLayouts = _checkBoxBackupDocLayouts.Active;
                _dropboxBackupConfig.BackupUserImages = _checkBoxBackupUserImages.Active;

                // Saved before the backup question, so the settings persist even if the user then
                // declines the backup.
                _configProvider.Save(_dropboxBackupConfig);

                // A schedule of 0 is valid only with no data kinds checked (see
                // ValidateBackupSettings) and closes the dialog without asking.
                if (_dropboxBackupConfig.BackupEveryNDays > 0)
                {
                    var response = await ShowQuestionAsync(Language.Translate(40282), "Dropbox");
                    if (response)
                    {
                        // A separate popup window, modal and transient for this dialog, that shows
                        // backup progress. It stays open until its OK button is pressed.
                        _progressWindow = new Gtk.Window(Gtk.WindowType.Popup)
                        {
                            TransientFor = this,
                            Modal = true,
                            TypeHint = Gdk.WindowTypeHint.Dialog,
                            WindowPosition = WindowPosition.CenterAlways,
                            BorderWidth = 3,
                            Decorated = false,
                            WidthRequest = ViewUtils.scale(425),
                            HeightRequest = ViewUtils.scaleHeight(170),
                            AllowGrow = false
                        };

                        var background = new Gtk.Fixed();
                        SkinUtilsUI.Background.SetFixedBackgroundColor(background, ViewUtils.scale(425), ViewUtils.scaleHeight(170));
                        _progressWindow.Add(background);

                        var vbMain = new VBox() { WidthRequest = ViewUtils.scale(425), BorderWidth = 20 };
                        background.Put(vbMain, 0, 0);

                        _progressLabel = new Label() { Xalign = 0, HeightRequest = ViewUtils.scaleHeight(30), Text = Language.Translate(40283) };
                        _progressLabel.ModifyFont(FontDescription.FromString($"Sans {ViewUtils.scaleHeight(10)}"));
                        SkinUtilsUI.Font.SetLabelFontColor(_progressLabel);
                        vbMain.PackStart(_progressLabel, false, false, 5);

                        _progressBar = new ProgressBar() { WidthRequest = ViewUtils.scale(385) };
                        vbMain.PackStart(_progressBar, false, false, 0);

                        var hboxSubMain = new HBox();
                        hboxSubMain.PackStart(new Label(), true, true, 0);

                        var backupManager = new DropboxBackupManager();
                        // The OK button stays insensitive until BackupAsync finishes, so the
                        // progress window cannot be closed mid-backup.
                        var okButton = new XDctrButtonWT(default(ButtonType))
                        {
                            WidthRequest = ViewUtils.scale(100),
                            Sensitive = false
                        };
                        // Unsubscribes both progress handlers before destroying the windows, so
                        // late events cannot reach destroyed widgets. It closes the config dialog
                        // too.
                        okButton.Clicked += (a) =>
                        {
                            backupManager.CurrentOperation -= BackupManager_CurrentOperation;
                            backupManager.CurrentProgress -= BackupManager_CurrentProgress;
                            this._progressWindow.Destroy();
                            this.Destroy();
                        };
                        hboxSubMain.PackStart(okButton, false, false, 5);
                        hboxSubMain.PackStart(new Label(), true, true, 0);
                        vbMain.PackEnd(hboxSubMain, true, true, 10);

                        _progressWindow.ShowAll();

                        // Pumps pending GTK events so the progress window is drawn before the
                        // backup starts.
                        while (Application.EventsPending())
                        {
                            Application.RunIteration();
                        }

                        // Fixes the bar's range to 0–100, so e.Progress values are read on that
                        // scale; for example, 40 fills the bar to 40%.
                        _progressBar.Adjustment.Lower = 0;
                        _progressBar.Adjustment.Value = 0;
                        _progressBar.Adjustment.Upper = 100;

                        // Subscribed only after _progressBar and _progressLabel exist, because
                        // both handlers write to them.
                        backupManager.CurrentOperation += BackupManager_CurrentOperation;
                        backupManager.CurrentProgress += BackupManager_CurrentProgress;

                        await backupManager.BackupAsync();
                        // Marshalled through Invoke so the button change runs on the main loop
                        // whichever thread the await resumes on.
                        Gtk.Application.Invoke((a, b) =>
                        {
                            okButton.Sensitive = true;
                        });
                    }
                    else
                    {
                        this.Destroy();
                    }
                }
                else
                {
                    this.Destroy();
                }
            }
        }

        /// <summary>
        /// An empty or whitespace path returns true at once, with no check. Otherwise, outer
        /// slashes are trimmed ("/a/b/" becomes "a/b") and the full path is checked. If the path is
        /// missing, the user is asked, and "yes" returns true. If it already exists, or the user
        /// said "no", the result is a second existence check. That second check returns true for an
        /// existing path and false after a refusal.
        /// </summary>
        private async Task<bool> ShouldCreateFolder(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
                return true;

            folderPath = folderPath?.TrimStart('/').TrimEnd('/');
            var fullBackupPath = _manager.GetFullBackupPath(folderPath);

            var shouldCreate = await _manager.CheckPathExistsAsync(fullBackupPath) == false;
            if (shouldCreate)
                shouldCreate = await ShowQuestionAsync(Language.Translate(47087), "Dropbox");

            if (shouldCreate)
                return true;

            return await _manager.CheckPathExistsAsync(fullBackupPath);
        }

        /// <summary>
        /// Checks run in order, and the first failure shows its message and returns false. Text
        /// that does not parse fails. Any checked data kind needs a positive day count: "0" with
        /// Database checked fails. A positive count needs at least one kind checked: "5" with
        /// nothing checked fails. "0" or a negative number with nothing checked passes. Last, the
        /// folder name must pass IsValidFolderName.
        /// </summary>
        private bool ValidateBackupSettings()
        {
            if (!int.TryParse(_entrySchedule.Text ?? "0", out var days))
            {
                MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(40280));
                return false;
            }
            if (_checkBoxBackupDatabase.Active || _checkBoxBackupDocLayouts.Active || _checkBoxBackupUserImages.Active)
            {
                // Non-numeric or empty text has already been rejected above; a null text counts
                // as 0 here.
                if (days <= 0)
                {
                    MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(40280));
                    return false;
                }
            }
            if (_checkBoxBackupDatabase.Active == false && _checkBoxBackupDocLayouts.Active == false && _checkBoxBackupUserImages.Active == false && days > 0)
            {
                MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(40281));
                return false;
            }
            if (_manager.IsValidFolderName(_entryFolderPath.Text) == false)
            {
                MessageDG.ShowExclamation(this, "Dropbox", Language.Translate(47088));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Backup events may be raised off the main loop, so the bar update is queued through
        /// Invoke. The value is also echoed to the console.
        /// </summary>
        private void BackupManager_CurrentProgress(object sender, IncrementProgressArgs e)
        {
            Gtk.Application.Invoke((a, b) =>
            {
                _progressBar.Adjustment.Value = e.Progress;
                System.Console.WriteLine(e.Progress);
            });
        }

        /// <summary>
        /// Same marshalling as the progress handler: the operation text replaces the label on the
        /// main loop and is echoed to the console.
        /// </summary>
        private void BackupManager_CurrentOperation(object sender, DropboxOperationArgs e)
        {
            Gtk.Application.Invoke((a, b) =>
            {
                _progressLabel.Text = e.OperationDescription;
                System.Console.WriteLine(e.OperationDescription);
            });
        }

        EntryXD CreateEntryXD(EntryXD.FormatType format, string text = "", bool sensitive = true)
        {
            return new EntryXD()
            {
                Format = format,
                Sensitive = sensitive,
                Text = text
            };
        }

        Label CreateLabel(string text, float xalign, int heightRequest, string fontDescription)
        {
            // The label text is set through LabelProp. Font and skin color are applied after
            // construction.
            var label = new Label() { LabelProp = text, Xalign = xalign, HeightRequest = heightRequest };
            label.ModifyFont(FontDescription.FromString(fontDescription));
            SkinUtilsUI.Font.SetLabelFontColor(label);
            return label;
        }

        CheckButton CreateCheckButton(string text, bool active = false, bool sensitive = true)
        {
            // A CheckButton built with text holds a single Label child, which is why Children[0]
            // can be cast to Label to apply the skin font and color.
            var result = new CheckButton(text) { Active = active, Sensitive = sensitive };
            SkinUtilsUI.Font.SetLabelFont((Label)((Container)result).Children[0]);
            SkinUtilsUI.Font.SetLabelFontColor((Label)((Container)result).Children[0]);
            return result;
        }

        /// <summary>
        /// Cancels any pending authorization before closing, so the background task is not left
        /// waiting after the window is gone.
        /// </summary>
        void ButtonCancel_ButtonClicked(object sender, EventArgs args)
        {
            if (t != null && t.Status == TaskStatus.Running)
            {
                _manager.CancelAuthorization();
                _dropboxConfigButton.Label = Language.Translate(40272);
                _dropboxConfigButton.Colors = new ButtonColorsProprertie(new Gdk.Color(255, 255, 255), new Gdk.Color(99, 187, 74), new Gdk.Color(255, 255, 255));
            }
            this.Destroy();
        }

        /// <summary>
        /// Bridges a dialog shown through Application.Invoke back to async code. The
        /// TaskCompletionSource completes with true only for a Yes response. When called from the
        /// main loop, the dialog opens after the caller yields at the await, not at once.
        /// </summary>
        private async Task<bool> ShowQuestionAsync(string message, string title)
        {
            var tcs = new TaskCompletionSource<bool>();
            Gtk.Application.Invoke((a, b) =>
            {
                var response = MessageDG.ShowQuestionYesNo(this, title, message) == MessageDG.MessageResponse.Yes;
                tcs.SetResult(response);

            });

            return await tcs.Task;
        }

        /// <summary>
        /// The keyboard button is disabled first and re-enabled only if the sender's exact runtime
        /// type is EntryXD, Gtk.TextView or FormatedEntryWT and it holds focus. Subclasses do not
        /// match because the test is type equality. A non-matching sender leaves the previous focus
        /// target in place.
        /// </summary>
        protected void ActivateKeyboard(object sender, Gtk.FocusInEventArgs args)
        {
            _buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD))
            {
                if ((sender as EntryXD).IsFocus == true)
                {
                    this.currentFocusedObject = (EntryXD)sender;
                    _buttonKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(Gtk.TextView))
            {
                if ((sender as Gtk.TextView).IsFocus == true)
                {
                    this.currentFocusedObject = (Gtk.TextView)sender;
                    _buttonKeyboard.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if ((sender as FormatedEntryWT).IsFocus == true)
                {
                    this.currentFocusedObject = (FormatedEntryWT)sender;
                    _buttonKeyboard.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// Text-format EntryXD targets get the full KeyboardWT, passed the entry by ref. Any other
        /// EntryXD format gets the numeric keyboard, whose result is written back as a decimal
        /// string. A value like 7.5 would then fail ValidateBackupSettings on save.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (this.currentFocusedObject != null)
            {
                if (this.currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = (this.currentFocusedObject as EntryXD);
                    if (entry.Format == EntryXD.FormatType.Text)
                    {
                        EntryXD teste = this.currentFocusedObject as EntryXD;
                        _ = new KeyboardWT(this, ref teste, false);
                        this.ShowAll();
                    }
                    else
                    {
                        XDctrNumericKeyboardWT tecladoNumerico = new XDctrNumericKeyboardWT(this, "");
                        // Run's result is cast to decimal, and that value replaces the entry text.
                        decimal retorno = (decimal)tecladoNumerico.Run();
                        (entry as EntryXD).Text = retorno.ToString();
                    }
                }
                else if (this.currentFocusedObject.GetType() == typeof(Gtk.TextView))
                {
                    Gtk.TextView _textboxObjeto = this.currentFocusedObject as Gtk.TextView;
                    // TextView targets get KeyboardWT with an extra true argument and are marked
                    // modal. currentFocusedObject itself is not changed.
                    new KeyboardWT(this, ref _textboxObjeto, false, true).Modal = true;
                }
            }
        }
    }
}
