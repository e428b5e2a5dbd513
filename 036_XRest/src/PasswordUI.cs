/*
 * A modal, undecorated password prompt that checks the typed text in one of two ways: plain
 * equality against one password, or SHA1 hash checks against one stored hash or a list of hashes.
 * It reports the outcome through Dialog.Respond and then destroys itself. Three constructors build
 * the same layout: label, security icon, masked entry, on-screen keyboard button, Cancel and OK.
 * They differ in comparison mode, stored target and when the keyboard and key-release handler are
 * attached. Enter on the on-screen keyboard, physical Return keys and the OK button all end in
 * OnButtonOkClicked, while Escape and Cancel respond Cancel.
 */
using System.Collections.Generic;
using Gdk;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class PasswordUI : Dialog
    {
        private Gtk.Entry _entryPassword;
        /// <summary>
        /// True for both hash constructors. It selects CheckHash instead of string.Equals for the
        /// single password and for every list entry alike.
        /// </summary>
        bool _isHash;

        private Gtk.Label _labelPassword;

        private Fixed _mainFixed;
        private Gtk.VBox _mainVbox;
        /// <summary>
        /// Set only by the list constructor. When it is non-null and non-empty, a failed match
        /// responds Close instead of showing the error message.
        /// </summary>
        public List<string> listPassword;

        /// <summary>
        /// The single comparison target: raw text in the first constructor, a hash in the second.
        /// The list constructor leaves it unassigned.
        /// </summary>
        public string password;
        public Gtk.Window parent;

        private Gtk.Image imageSecurity;
        private XDctrButtonWT _keyButton;

        private XDctrButtonWT _btExit;
        private XDctrButtonWT _btOk;

        /// <summary>
        /// Builds no widgets and leaves every field at its default.
        /// </summary>
        public PasswordUI()
        {
        }

        /// <summary>
        /// Plain-text constructor. Any buttons from button_data go into the base dialog's content
        /// area, which is removed on the next line.
        /// </summary>
        public PasswordUI(string _password, string title, Gtk.Window parent, Gtk.DialogFlags flags, params object[] button_data) : base(title, parent, flags, button_data)
        {
            // A window holds a single child, so the built-in VBox is taken out to free that slot
            // for _mainFixed, which is added further down.
            Remove(VBox);

            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;
            TransientFor = parent;

            _isHash = false;
            password = _password;

            _entryPassword = new Entry();
            _entryPassword.Visibility = false;
            _entryPassword.SetSizeRequest(ViewUtils.scale(280), ViewUtils.scaleHeight(45));
            _entryPassword.ModifyFont(FontDescription.FromString("Arial 16")); //Password's dots bigger

            _labelPassword = new Label();
            _labelPassword.WidthRequest = ViewUtils.scale(390);
            SkinUtilsUI.Font.SetLabelFont(_labelPassword, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _labelPassword.Text = Language.Translate(2450);


            imageSecurity = new Gtk.Image();
            // The security icon is loaded at the scaled size, while the keyboard icon below is
            // loaded at a fixed 45x45 inside a scaled button.
            imageSecurity.Pixbuf = new Pixbuf(Constant.PathImageControls + "security.png", ViewUtils.scale(45), ViewUtils.scaleHeight(45));

            _keyButton = new XDctrButtonWT();
            _keyButton.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 45, 45);
            _keyButton.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(45));
            _keyButton.Clicked += OnEVKeyboardClicked;

            _btExit = new XDctrButtonWT(ButtonType.Cancel);
            _btExit.Clicked += OnButtonCancelClicked;
            _btExit.HeightRequest = ViewUtils.scaleHeight(45);

            _btOk = new XDctrButtonWT(ButtonType.OK);
            _btOk.HeightRequest = ViewUtils.scaleHeight(45);
            _btOk.Clicked += OnButtonOkClicked;

            _mainFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(200));

            _mainVbox = new VBox();

            _mainVbox.Add(_labelPassword);
            // The first row holds icon, entry and keyboard button. The same variable is reused for
            // the button row below.
            HBox vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            vboxAction.Add(imageSecurity);
            vboxAction.Add(_entryPassword);
            vboxAction.Add(_keyButton);
            _mainVbox.Add(vboxAction);

            vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            // This invisible EventBox is packed with expand set, so it takes the spare width and
            // pushes Cancel and OK to the right.
            EventBox vboxOpSpace = new EventBox();
            vboxOpSpace.VisibleWindow = false;
            vboxOpSpace.WidthRequest = ViewUtils.scale(100);
            vboxAction.PackStart(vboxOpSpace, true, true, 2);
            vboxAction.PackStart(_btExit, false, false, 2);
            vboxAction.PackStart(_btOk, false, false, 2);
            _mainVbox.Add(vboxAction);

            _mainFixed.Put(_mainVbox, 5, 5);

            this.Add(_mainFixed);

            // This constructor attaches key handling immediately, unlike the single-hash one.
            KeyReleaseEvent += OnKeyReleaseEvent;

            Focus = _entryPassword;

            ShowAll();
            
            // Opens the on-screen keyboard as soon as the dialog is shown. Sender is null because
            // no click occurred.
            OnEVKeyboardClicked(sender: null);
        }

        /// <summary>
        /// Single-hash constructor. A non-empty _screenTitle replaces the default prompt text.
        /// </summary>
        public PasswordUI(Gtk.Window _parentWin, string _passwordHash, string _screenTitle = null) : base(Constant.ApplicationName, _parentWin, DialogFlags.Modal)
        {
            Remove(VBox);

            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;
            TransientFor = _parentWin;

            _isHash = true;
            password = _passwordHash;

            _entryPassword = new Entry();
            _entryPassword.Visibility = false;
            _entryPassword.SetSizeRequest(ViewUtils.scale(280), ViewUtils.scaleHeight(45));
            _entryPassword.ModifyFont(FontDescription.FromString("Arial 16")); //Password's dots bigger

            _labelPassword = new Label();
            _labelPassword.WidthRequest = ViewUtils.scale(390);
            SkinUtilsUI.Font.SetLabelFont(_labelPassword, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _labelPassword.Text = Language.Translate(2450);

            if (!string.IsNullOrEmpty(_screenTitle))
            {
                _labelPassword.Text = _screenTitle;
            }

            imageSecurity = new Gtk.Image();
            imageSecurity.Pixbuf = new Pixbuf(Constant.PathImageControls + "security.png", ViewUtils.scale(45), ViewUtils.scaleHeight(45));

            _keyButton = new XDctrButtonWT();
            _keyButton.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 45, 45);
            _keyButton.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(45));
            _keyButton.Clicked += OnEVKeyboardClicked;

            _btExit = new XDctrButtonWT(ButtonType.Cancel);
            _btExit.Clicked += OnButtonCancelClicked;
            _btExit.HeightRequest = ViewUtils.scaleHeight(45);

            _btOk = new XDctrButtonWT(ButtonType.OK);
            _btOk.HeightRequest = ViewUtils.scaleHeight(45);
            _btOk.Clicked += OnButtonOkClicked;

            _mainFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(200));

            _mainVbox = new VBox();

            _mainVbox.Add(_labelPassword);
            HBox vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            vboxAction.Add(imageSecurity);
            vboxAction.Add(_entryPassword);
            vboxAction.Add(_keyButton);
            _mainVbox.Add(vboxAction);

            vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            EventBox vboxOpSpace = new EventBox();
            vboxOpSpace.VisibleWindow = false;
            vboxOpSpace.WidthRequest = ViewUtils.scale(100);
            vboxAction.PackStart(vboxOpSpace, true, true, 2);
            vboxAction.PackStart(_btExit, false, false, 2);
            vboxAction.PackStart(_btOk, false, false, 2);
            _mainVbox.Add(vboxAction);

            _mainFixed.Put(_mainVbox, 5, 5);

            this.Add(_mainFixed);

            Focus = _entryPassword;

            ShowAll();
            // Here the keyboard and key-release handler are deferred until the first expose, which
            // is handled by OnExposeEvent.
            ExposeEvent += OnExposeEvent;
        }


        /// <summary>
        /// List constructor. It fills listPassword and leaves password unassigned, and
        /// OnButtonOkClicked still runs its single-hash check before walking the list.
        /// </summary>
        public PasswordUI(Gtk.Window _parentWin, List<string> _listPasswordHash) : base(Constant.ApplicationName, _parentWin, DialogFlags.Modal)
        {
            Remove(VBox);

            Decorated = false;
            WindowPosition = WindowPosition.CenterAlways;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;
            TransientFor = _parentWin;

            _isHash = true;
            listPassword = _listPasswordHash;

            _entryPassword = new Entry();
            _entryPassword.Visibility = false;
            _entryPassword.SetSizeRequest(ViewUtils.scale(280), ViewUtils.scaleHeight(45));
            _entryPassword.ModifyFont(FontDescription.FromString("Arial 16")); //Password's dots bigger

            _labelPassword = new Label();
            _labelPassword.WidthRequest = ViewUtils.scale(390);
            SkinUtilsUI.Font.SetLabelFont(_labelPassword, true, SkinUtilsUI.Font.FontSize.Paragraph1);
            _labelPassword.Text = Language.Translate(2450);


            imageSecurity = new Gtk.Image();
            imageSecurity.Pixbuf = new Pixbuf(Constant.PathImageControls + "security.png", ViewUtils.scale(45), ViewUtils.scaleHeight(45));

            _keyButton = new XDctrButtonWT();
            _keyButton.Image = new Pixbuf(Constant.PathImageControls + "keyboard.png", 45, 45);
            _keyButton.SetSizeRequest(ViewUtils.scale(45), ViewUtils.scaleHeight(45));
            _keyButton.Clicked += OnEVKeyboardClicked;

            _btExit = new XDctrButtonWT(ButtonType.Cancel);
            _btExit.Clicked += OnButtonCancelClicked;
            _btExit.HeightRequest = ViewUtils.scaleHeight(45);

            _btOk = new XDctrButtonWT(ButtonType.OK);
            _btOk.HeightRequest = ViewUtils.scaleHeight(45);
            _btOk.Clicked += OnButtonOkClicked;

            _mainFixed = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(400), ViewUtils.scaleHeight(200));

            _mainVbox = new VBox();

            _mainVbox.Add(_labelPassword);
            HBox vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            vboxAction.Add(imageSecurity);
            vboxAction.Add(_entryPassword);
            vboxAction.Add(_keyButton);
            _mainVbox.Add(vboxAction);

            vboxAction = new HBox();
            vboxAction.BorderWidth = 10;
            EventBox vboxOpSpace = new EventBox();
            vboxOpSpace.VisibleWindow = false;
            vboxOpSpace.WidthRequest = ViewUtils.scale(100);
            vboxAction.PackStart(vboxOpSpace, true, true, 2);
            vboxAction.PackStart(_btExit, false, false, 2);
            vboxAction.PackStart(_btOk, false, false, 2);
            _mainVbox.Add(vboxAction);

            _mainFixed.Put(_mainVbox, 5, 5);

            this.Add(_mainFixed);

            KeyReleaseEvent += OnKeyReleaseEvent;

            Focus = _entryPassword;

            ShowAll();
            OnEVKeyboardClicked(sender: null);
        }

        /// <summary>
        /// Unsubscribes itself first so the body runs only on the first expose. It then hooks key
        /// release and opens the keyboard once the dialog has been drawn.
        /// </summary>
        void OnExposeEvent(object sender, ExposeEventArgs e)
        {
            ExposeEvent -= OnExposeEvent;
            KeyReleaseEvent += OnKeyReleaseEvent;
            
            OnEVKeyboardClicked(null);
        }

        protected void OnKeyReleaseEvent(object o, KeyReleaseEventArgs args)
        {
            // Return and keypad Enter both confirm. The check uses key release, so holding a key
            // does not repeat it.
            if ((int) args.Event.Key == (int) Gdk.Key.Return ||
                (int) args.Event.Key == (int) Gdk.Key.KP_Enter)
            {
                OnButtonOkClicked(null);
            }
            else if ((int) args.Event.Key == (int) Gdk.Key.Escape)
            {
                OnButtonCancelClicked(null);
            }
        }

        protected void OnButtonCancelClicked(object sender)
        {
            // Responds Cancel before Destroy so a caller waiting on the dialog receives the
            // response.
            this.Respond(ResponseType.Cancel);
            Destroy();
        }

        protected void OnButtonOkClicked(object sender)
        {
            // Hash mode: CheckHash compares the typed text against the stored SHA1 hash.
            if (_isHash && Hash.CheckHash(_entryPassword.Text, password, Hash.HashType.SHA1, null)) //hash
            {
                this.Respond(ResponseType.Accept);
                Destroy();
                return;
            }
            // Plain mode uses exact, case-sensitive equality.
            if (!_isHash && _entryPassword.Text.Equals(password)) //raw
            {
                this.Respond(ResponseType.Accept);
                Destroy();
                return;
            }
            //check in hist of password
            if (listPassword != null && listPassword.Count > 0)
            {
                foreach (var hPassword in listPassword)
                {
                    // Each list entry is checked in the same mode as _isHash, and the first match
                    // accepts.
                    if (_isHash && Hash.CheckHash(_entryPassword.Text, hPassword, Hash.HashType.SHA1, null) || (!_isHash && _entryPassword.Text.Equals(hPassword)))
                    {
                        this.Respond(ResponseType.Accept);
                        Destroy();
                        return;
                    }
                }
                //password not match in list
                this.Respond(ResponseType.Close);
                // With a list present, a mismatch answers Close, which differs from Cancel and
                // Accept.
                Destroy();
            }
            else
            {
                // Without a list (single-password modes), a mismatch shows an error and destroys
                // the dialog without a Respond call here.
                MessageDG.ShowError(this, Language.Translate(2450), Language.Translate(2451));
                Destroy();
            }
        }

        protected void OnEVKeyboardClicked(object sender)
        {
            // Each call creates a new keyboard bound to the entry by ref, and its Enter key routes
            // to the OK check.
            KeyboardWT keyboard = new KeyboardWT(this, entry: ref _entryPassword);
            keyboard.OnEnterKeyPress += () => OnButtonOkClicked(sender: this);
        }
    }
}
