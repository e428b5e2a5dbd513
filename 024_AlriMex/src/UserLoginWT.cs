/*
 * Modal, undecorated login dialog whose result is MainController.GlobalUser. A user is picked in
 * one of three ways: from a six-per-page grid built from the shared employee list, by cycling with
 * Tab, or through an employee number passed at construction. The pick is shown as a copy button at
 * the top, and its Id is kept in globalUserId. The password goes into a hidden entry from the
 * on-screen keypad or physical keys, and OK or Enter checks it through UserProvider. With card
 * reading on (button or F12), released keys are collected instead, and Enter looks up an
 * 'EMPR-<id>' code. Destroying the window with no GlobalUser set calls Shutdown.Now.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Gtk;
using RalnoRa.Data;
using System.Text.RegularExpressions;
using System.Resources;
using Mono.Unix;
using RalnoRa.Entities;
using RalnoRa.Utils;
using AlriMex.Controller;
using System.Diagnostics;
using Gdk;
using UIUtils = DiscoCardVerification.UIUtils;

namespace AlriMex
{
    public class UserLoginWT : Gtk.Window
    {
        private XDctrButtonWT tgButton;
        private Fixed _backgroudFixed;
        private VBox _LeftVbox;
        private VBox _RightVbox;
        private Entry _passwordEntry;
        private UserButton currentUserButton;
        private Gtk.Window _window;
        private Table userTable;
        private HBox hboxButton;
        /// <summary>
        /// Card-reader mode: while true, released keys feed receiveString instead of the password,
        /// and Enter searches by code instead of logging in.
        /// </summary>
        private bool _isCardReaderActive;
        /// <summary>
        /// Id of the selected user; -1 means none, and the keypad refuses input until a user is
        /// picked.
        /// </summary>
        private int globalUserId = -1;
        /// <summary>
        /// First list index of the visible page; starting at -6 lets the constructor's
        /// CreateUserSelect(true) step it to 0 for the first page.
        /// </summary>
        private int initialValue = -6;
        /// <summary>
        /// Position used by Tab cycling, kept apart from the page; it starts at 0, so the first Tab
        /// selects the second user.
        /// </summary>
        private int ListIndex;
        /// <summary>
        /// Characters gathered in card mode; it starts null and is emptied after a failed or
        /// unrecognised lookup.
        /// </summary>
        private string receiveString;
        /// <summary>
        /// Previous released key, used to spot Left Control followed by J.
        /// </summary>
        private Gdk.Key lastKey;
        public bool _checkTmpDocumentsBodys;
        EmployeMovementType _employeeCheck;
        /// <summary>
        /// Reads and writes the process-wide employee list in GlobalVars, so paging, lookups and
        /// Tab cycling here all see the same list as the rest of the program.
        /// </summary>
        public List<UserBE> userList
        {
            get { return RalnoRa.Utils.GlobalVars.GlobalListEmployee; }
            set { RalnoRa.Utils.GlobalVars.GlobalListEmployee = value; }
        }
        public UserLoginWT(Gtk.Window mainWindow,
                           Gtk.Window parent,
                           int employeeNumber,
                           EmployeMovementType employeeCheck = EmployeMovementType.NotMovement)
			: base(Gtk.WindowType.Toplevel)
        {
            try
            {
                _employeeCheck = employeeCheck;
                Modal = true;
                TransientFor = parent;
                TypeHint = Gdk.WindowTypeHint.Dialog;
                _window = mainWindow;
                this.CanFocus = true;
                this.Parent = parent;
                this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
                this.Decorated = false;
                this.SetSizeRequest(560, 510);
                // Build runs before any child is added, so its Child.ShowAll branch is skipped; it
                // also replaces the CenterOnParent position set just above with CenterAlways.
                this.Build();
                Destroyed += OnDestroyedEvent;
                _backgroudFixed = new Fixed();
                _LeftVbox = new VBox();
                _RightVbox = new VBox();
                _passwordEntry = new Entry();
                _passwordEntry.CanFocus = false;
                _passwordEntry.Visibility = false;
                _passwordEntry.SetSizeRequest(240, 50);
                _backgroudFixed.Put(_passwordEntry, 30, 20);
                new Gtk.Label("Funcionarios").SetSizeRequest(300, 50);
                // The keypad fills _LeftVbox, the first page fills _RightVbox, and CreatButtons
                // puts its buttons in _backgroudFixed, so all three containers must exist before
                // these calls.
                CreateNumericKeyboard();
                this.CreateUserSelect(true);
                this.CreatButtons();
                XDctrButtonWT btnPrevious = new XDctrButtonWT();
                btnPrevious.Image = new Gdk.Pixbuf(@"../../images/skins/Base/system/controls/leftarrow.png");
                btnPrevious.SetSizeRequest(50, 50);
                btnPrevious.CanFocus = false;
                btnPrevious.Name = "-";
                btnPrevious.Clicked += delegate(XDctrButtonWT userButton) { this.CreateUserSelect(false); };
                XDctrButtonWT btnNext = new XDctrButtonWT();
                btnNext.Image = new Gdk.Pixbuf(@"../../images/skins/Base/system/controls/rightarrow.png");
                btnNext.SetSizeRequest(50, 50);
                btnNext.CanFocus = false;
                btnNext.Name = "+";
                btnNext.Clicked += delegate(XDctrButtonWT userButton) { this.CreateUserSelect(true); };
                this.hboxButton = new HBox();
                this.hboxButton.PackStart(btnPrevious, false, false, 5);
                this.hboxButton.PackStart(btnNext, false, false, 5);
                _backgroudFixed.Put(_LeftVbox, 20, 70);
                _backgroudFixed.Put(_RightVbox, 300, 100);
                _backgroudFixed.Put(hboxButton, 355, 355);
                Add(_backgroudFixed);


                // A known employee number preselects that user by passing a temporary button to
                // the same handler a grid click uses; here the image path is tested as given, not
                // under the users folder.
                this.globalUserId = employeeNumber;
                UserBE user = userList == null ? null : userList.FirstOrDefault(o => o.Id == this.globalUserId);
                if (user != null)
                {
                    UserButton aditionalButton = new UserButton(user.Name);
                    aditionalButton.Name = user.Id.ToString();
                    if (System.IO.File.Exists(user.ImagePath))
                    {
                        aditionalButton.SetImage(user.ImagePath, 54, 55);
                    }
                    else if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                    {
                        aditionalButton.SetImage(@"../../images/common/users/default.png", 54, 55);
                    }
                    OnUserClickedHandler(aditionalButton, new EventArgs());
                }
                KeyReleaseEvent += onkeyReleaseHandler;
                KeyPressEvent += OnWindowsKeyPress;
                this.DeleteEvent += delegate { };
                // With no employee list there is nothing to log into: a blank UserBE is stored as
                // GlobalUser before Destroy, so OnDestroyedEvent does not shut down.
                if (userList == null)
                {
                    globalUserId = 1;
                    MainController.GlobalUser = new UserBE();
                    this.Destroy();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building closes the dialog; with GlobalUser still null,
                // OnDestroyedEvent then calls Shutdown.Now.
                System.Console.WriteLine(ex.Message);
                Functions.Log(ex);
                this.Destroy();
            }
        }

        /// <summary>
        /// Every destruction of this window passes here. Within this class, only a successful
        /// login, a card match or the missing-list path set GlobalUser first; any other close leads
        /// to Shutdown.Now(false).
        /// </summary>
        private void OnDestroyedEvent(object sender, EventArgs e)
        {
            if(MainController.GlobalUser == null)
            {
                Shutdown.Now(false);
            }
        }

        public void Build()
        {
            this.Name = "XRest.UserLoginWT";
            this.Title = Mono.Unix.Catalog.GetString("UserLoginWT");
            this.WindowPosition = Gtk.WindowPosition.CenterAlways;
            this.AllowGrow = false;
            if (this.Child != null)
            {
                this.Child.ShowAll();
            }
            this.DefaultWidth = 400;
            this.DefaultHeight = 300;
            this.Show();
        }

        /// <summary>
        /// Shows the chosen user at the top by building a fresh UserButton from the clicked
        /// button's text and image path, and takes the user Id from its Name. The password is
        /// cleared so digits typed for the previous user are not carried over.
        /// </summary>
        protected void OnUserClickedHandler(object userButton, EventArgs args)
        {
            _passwordEntry.Text = string.Empty;
            UserButton btn = userButton as UserButton;
            if (currentUserButton != null)
            {
                this._backgroudFixed.Remove(this.currentUserButton);
            }
            currentUserButton = new UserButton(btn.TextLable);
            currentUserButton.SetImage(btn._Path, 54, 55);
            // The default picture is tried only when the clicked button's path no longer exists;
            // if neither file exists, the new button is kept in currentUserButton but not placed.
            // A null path places the name-only button.
            if (btn._Path != null)
            {
                if (System.IO.File.Exists(btn._Path))
                {
                    _backgroudFixed.Put(currentUserButton, 312, 12);
                }
                else if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                {
                    currentUserButton.SetImage(@"../../images/common/users/default.png", 60, 60);
                    _backgroudFixed.Put(currentUserButton, 312, 12);
                }
            }
            else
            {
                _backgroudFixed.Put(currentUserButton, 312, 12);
            }
            // Name holds the Id as text; if it does not parse, TryParse sets globalUserId to 0,
            // not -1.
            int.TryParse(btn.Name, out globalUserId);
            ShowAll();
        }

        /// <summary>
        /// Appends the pressed key's Caracter to the hidden password entry, but only once a user is
        /// selected; otherwise a dialog asks for one.
        /// </summary>
        protected void onKeyboardClickEvent(object button, EventArgs args)
        {
            if (globalUserId != -1)
            {
                _passwordEntry.Text = _passwordEntry.Text + (button as KeyBoardButton).Caracter;
                return;
            }
            UIUtils.ShowMessageDialog(null, "Selecione o Funcionario!");
        }

        /// <summary>
        /// Builds the keypad from KeyBoardButtons that share one background image, each with its
        /// character drawn as a label. StateChanged is tied to the key's own changeImage, and
        /// Clicked to onKeyboardClickEvent.
        /// </summary>
        private void CreateNumericKeyboard()
        {
            string resPath = @"../../images/common/keyboard/";
            VBox tecladook = new VBox();
            HBox LinhaUm = new HBox();
            HBox LinhaDois = new HBox();
            HBox LinhaTres = new HBox();
            HBox LinhaQuatro = new HBox();
            HBox LinhaCinco = new HBox();
            KeyBoardButton _btn;
            _btn = new KeyBoardButton(30);
            _btn.ShowLabel = true;
            _btn.Path1 = resPath + "numbutton.png";
            _btn.Path2 = resPath + "numbutton.png";
            _btn.Caracter = "1";
            _btn.ShiftCaracter = "1";
            _btn.SetImage(_btn.Path1, 75, 75);
            _btn.StateChanged += _btn.changeImage;
            _btn.SetSizeRequest(75, 75);
            LinhaUm.PackStart(_btn, false, false, 5);
            _btn.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn2 = new KeyBoardButton(30);
            _btn2.ShowLabel = true;
            _btn2.Path1 = resPath + "numbutton.png";
            _btn2.Path2 = resPath + "numbutton.png";
            _btn2.Caracter = "2";
            _btn2.ShiftCaracter = "2";
            _btn2.SetImage(_btn2.Path1, 75, 75);
            _btn2.StateChanged += _btn2.changeImage; 
            _btn2.SetSizeRequest(75, 75);
            LinhaUm.PackStart(_btn2, false, false, 5);
            _btn2.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn3 = new KeyBoardButton(30);
            _btn3.ShowLabel = true;
            _btn3.Path1 = resPath + "numbutton.png";
            _btn3.Path2 = resPath + "numbutton.png";
            _btn3.Caracter = "3";
            _btn3.ShiftCaracter = "3";
            _btn3.SetImage(_btn3.Path1, 75, 75);
            _btn3.StateChanged += _btn3.changeImage;
            _btn3.SetSizeRequest(75, 75);
            LinhaUm.PackStart(_btn3, false, false, 5);
            _btn3.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn4 = new KeyBoardButton(30);
            _btn4.ShowLabel = true;
            _btn4.Path1 = resPath + "numbutton.png";
            _btn4.Path2 = resPath + "numbutton.png";
            _btn4.Caracter = "4";
            _btn4.ShiftCaracter = "4";
            _btn4.SetImage(_btn4.Path1, 75, 75);
            _btn4.StateChanged += _btn4.changeImage;
            _btn4.SetSizeRequest(75, 75);
            LinhaDois.PackStart(_btn4, false, false, 5);
            _btn4.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn5 = new KeyBoardButton(30);
            _btn5.ShowLabel = true;
            _btn5.Path1 = resPath + "numbutton.png";
            _btn5.Path2 = resPath + "numbutton.png";
            _btn5.Caracter = "5";
            _btn5.ShiftCaracter = "5";
            _btn5.SetImage(_btn5.Path1, 75, 75);
            _btn5.StateChanged += _btn5.changeImage;
            _btn5.SetSizeRequest(75, 75);
            LinhaDois.PackStart(_btn5, false, false, 5);
            _btn5.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn6 = new KeyBoardButton(30);
            _btn6.ShowLabel = true;
            _btn6.Path1 = resPath + "numbutton.png";
            _btn6.Path2 = resPath + "numbutton.png";
            _btn6.Caracter = "6";
            _btn6.ShiftCaracter = "6";
            _btn6.SetImage(_btn6.Path1, 75, 75);
            _btn6.StateChanged += _btn6.changeImage;
            _btn6.SetSizeRequest(75, 75);
            LinhaDois.PackStart(_btn6, false, false, 5);
            _btn6.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn7 = new KeyBoardButton(30);
            _btn7.ShowLabel = true;
            _btn7.Path1 = resPath + "numbutton.png";
            _btn7.Path2 = resPath + "numbutton.png";
            _btn7.Caracter = "7";
            _btn7.ShiftCaracter = "7";
            _btn7.SetImage(_btn7.Path1, 75, 75);
            _btn7.StateChanged += _btn7.changeImage;
            _btn7.SetSizeRequest(75, 75);
            LinhaTres.PackStart(_btn7, false, false, 5);
            _btn7.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn8 = new KeyBoardButton(30);
            _btn8.ShowLabel = true;
            _btn8.Path1 = resPath + "numbutton.png";
            _btn8.Path2 = resPath + "numbutton.png";
            _btn8.Caracter = "8";
            _btn8.ShiftCaracter = "8";
            _btn8.SetImage(_btn8.Path1, 75, 75);
            _btn8.StateChanged += _btn8.changeImage;
            _btn8.SetSizeRequest(75, 75);
            LinhaTres.PackStart(_btn8, false, false, 5);
            _btn8.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn9 = new KeyBoardButton(30);
            _btn9.ShowLabel = true;
            _btn9.Path1 = resPath + "numbutton.png";
            _btn9.Path2 = resPath + "numbutton.png";
            _btn9.Caracter = "9";
            _btn9.ShiftCaracter = "9";
            _btn9.SetImage(_btn9.Path1, 75, 75);
            _btn9.StateChanged += _btn9.changeImage;
            _btn9.SetSizeRequest(75, 75);
            LinhaTres.PackStart(_btn9, false, false, 5);
            _btn9.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btn0 = new KeyBoardButton(30);
            _btn0.ShowLabel = true;
            _btn0.Path1 = resPath + "numzero.png";
            _btn0.Path2 = resPath + "numzero.png";
            _btn0.Caracter = "0";
            _btn0.ShiftCaracter = "0";
            // The zero key is 160 pixels wide, about two normal keys, to fill the row it shares
            // with the '.' key.
            _btn0.SetImage(_btn0.Path1, 160, 75);
            _btn0.StateChanged += _btn0.changeImage;
            _btn0.SetSizeRequest(160, 75);
            LinhaQuatro.PackStart(_btn0, false, false, 5);
            _btn0.Clicked += new EventHandler(onKeyboardClickEvent);
            KeyBoardButton _btnBackspace = new KeyBoardButton(30);
            _btnBackspace.ShowLabel = true;
            _btnBackspace.Path1 = resPath + "numbutton.png";
            _btnBackspace.Path2 = resPath + "numbutton.png";
            // _btnBackspace types '.' through onKeyboardClickEvent, like the digit keys.
            _btnBackspace.Caracter = ".";
            _btnBackspace.ShiftCaracter = ".";
            _btnBackspace.SetImage(_btnBackspace.Path1, 75, 75);
            _btnBackspace.StateChanged += _btnBackspace.changeImage;
            _btnBackspace.SetSizeRequest(75, 75);
            LinhaQuatro.PackStart(_btnBackspace, false, false, 5);
            _btnBackspace.Clicked += new EventHandler(onKeyboardClickEvent);
            // Rows are stacked top to bottom as 7-8-9, the empty LinhaCinco, 4-5-6, 1-2-3, then 0
            // and '.'.
            tecladook.PackStart(LinhaTres, false, false, 5);
            tecladook.PackStart(LinhaCinco, false, false, 5);
            tecladook.PackStart(LinhaDois, false, false, 5);
            tecladook.PackStart(LinhaUm, false, false, 5);
            tecladook.PackStart(LinhaQuatro, false, false, 5);
            _LeftVbox.PackStart(tecladook, false, false, 0);
        }


        /// <summary>
        /// Rebuilds the visible page of up to six user buttons. Moving forward adds six to
        /// initialValue only while initialValue plus six stays within the list size; moving back
        /// subtracts six but stops at 0. With 14 users, forward gives 0, then 6, then 12, which
        /// shows users 12 and 13. A further forward press stays at 12, and going back gives 6, then
        /// 0.
        /// </summary>
        private void CreateUserSelect(bool increment)
        {
            try
            {
                _RightVbox.Remove(userTable);
                userTable = new Table(3, 2, true);
                uint left = 0;
                uint right = 1;
                uint top = 0;
                uint bottom = 1;
                UserButton _userButton;
                string path = string.Empty;
                if (increment)
                {
                    if ((initialValue + 6) <= userList.Count)
                    {
                        initialValue = initialValue + 6;
                    }
                }
                else
                {
                    if ((initialValue - 6) > 0)
                    {
                        initialValue = initialValue - 6;
                    }
                    else
                    {
                        initialValue = 0;
                    }
                }
                // The upper bound is initialValue + 6 capped at the list size, so the last page
                // may hold fewer buttons.
                for (int i = initialValue; i < ((initialValue + 6) > userList.Count ? userList.Count : (initialValue + 6)); i++)
                {

                    _userButton = new UserButton(userList[i].Name.ToString());
                    _userButton.BorderWidth = 4;
                    _userButton.SetSizeRequest(75, 75);
                    _userButton.Clicked += OnUserClickedHandler;
                    // Stored ImagePath values are file names under the users folder. A missing or
                    // empty one falls back to default.png, and with no default file the button
                    // shows only the name.
                    if (!string.IsNullOrEmpty(userList[i].ImagePath))
                    {
                        if (System.IO.File.Exists(@"../../images/common/users/" + userList[i].ImagePath))
                        {
                            path = @"../../images/common/users/" + userList[i].ImagePath;
                            _userButton.SetImage(path, 78, 78);
                        }
                        else if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                        {
                            path = @"../../images/common/users/default.png";
                            _userButton.SetImage(path, 78, 78);
                        }
                    }
                    else if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                    {
                        path = @"../../images/common/users/default.png";
                        _userButton.SetImage(path, 78, 78);
                    }
                    // Name carries the Id as text; OnUserClickedHandler parses it back into
                    // globalUserId.
                    _userButton.Name = userList[i].Id.ToString();
                    userTable.Attach(_userButton, left, right, top, bottom,
                                    AttachOptions.Fill, AttachOptions.Fill,
                                    2, 10);
                    // Buttons fill three per row: cells (0,0), (1,0) and (2,0), then a wrap to the
                    // next row when right reaches 3, so six users take two rows.
                    if (right == 3)
                    {
                        left = 0;
                        right = 1;
                        top = top + 1;
                        bottom = bottom + 1;
                    }
                    else
                    {
                        left = left + 1;
                        right = right + 1;
                    }
                }
                _RightVbox.PackStart(userTable, false, false, 2);
                _RightVbox.ShowAll();
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the dialog stays open.
                Functions.Log(ex.Message);
            }
        }

        private void CreatButtons()
        {
            XDctrButtonWT _buttonLogin = new XDctrButtonWT(ButtonType.Ok);
            _buttonLogin.HeightRequest = 50;
            _buttonLogin.CanFocus = false;
            _buttonLogin.Clicked += OnbtOkClickedHandler;
            XDctrButtonWT _buttonExit = new XDctrButtonWT(ButtonType.Exit);
            _buttonExit.HeightRequest = 50;
            _buttonExit.CanFocus = false;
            // Exit does nothing once GlobalUser is set; otherwise it quits the GTK main loop and
            // kills the current process.
            _buttonExit.Clicked += delegate {
                if(MainController.GlobalUser == null)
                {
                    Gtk.Application.Quit();
                    Process.GetCurrentProcess().Kill();
                    this.Destroy();
                }
            };
            tgButton = new XDctrButtonWT();
            tgButton.CanFocus = false;
            tgButton.Text = "Ler Cartão\n    (F12)";
            tgButton.HeightRequest = 70; 
            tgButton.WidthRequest = 100;
			
            // F12 in OnWindowsKeyPress also presses this toggle.
            tgButton.Clicked += new XDctrButtonWT.XDctrButtonClickedEventHandler(OnToggledEvent);
            _backgroudFixed.Put(tgButton, 450, 10);
            _backgroudFixed.Put(_buttonExit, 350, 448);
            _backgroudFixed.Put(_buttonLogin, 450, 448); 
            this.ShowAll();
        }

        /// <summary>
        /// Flips card-reader mode and shows it by holding the toggle in the Selected state while on
        /// and Normal while off.
        /// </summary>
        protected void OnToggledEvent(object sender)
        {
            if(this._isCardReaderActive)
            {
				_isCardReaderActive = false;
				tgButton.State = StateType.Normal;
                return;
            }
			_isCardReaderActive = true;
			tgButton.State = StateType.Selected;
        }

        /// <summary>
        /// Logs in the selected user when UserProvider accepts the typed password; GlobalUser is
        /// set before Destroy so OnDestroyedEvent lets the program continue. If no user matches and
        /// the list is empty, the window just closes; any other outcome clears the entry for a new
        /// try. sender is not read, so Enter passes null.
        /// </summary>
        protected void OnbtOkClickedHandler(object sender)
        {
            try
            {
                UserBE _user = userList.FirstOrDefault(o => o.Id == globalUserId);
                UserProvider _usurProvider = new UserProvider();
                if (_user != null)
                {
                    if (_usurProvider.ValidateUserCredentials(_user, _passwordEntry.Text))
                    {
                        MainController.GlobalUser = _user;
                        this.Destroy();
                        return;
                    }
                }
                else if (userList == null || userList.Count <= 0)
                {
                    this.Destroy();
                    return;
                }
                _passwordEntry.Text = "";
            }
            catch (Exception ex)
            {
                Functions.Log(ex.Message);
            }
        }

        /// <summary>
        /// Handles released keys. Left Control followed by J is only recorded. Otherwise Tab
        /// selects the next user, Enter logs in unless card mode is on, Escape closes the dialog,
        /// and in card mode the key is added to receiveString.
        /// </summary>
        protected void onkeyReleaseHandler(object sender, KeyReleaseEventArgs args)
        {
            if (lastKey == Gdk.Key.Control_L && (args.Event.Key == Gdk.Key.j || args.Event.Key == Gdk.Key.J))
            {
                lastKey = args.Event.Key;
            }
            else
            {
                if (args.Event.Key == Gdk.Key.Tab)
                {
                    _passwordEntry.Text = string.Empty;
                    UserBE _userItem;
                    // Steps to the next user and wraps to the first after the last; with 3 users
                    // ListIndex goes 0→1→2→0, selecting users 1, 2, then 0.
                    if ((ListIndex + 1) < userList.Count)
                    {
                        _userItem = userList[(ListIndex + 1)];
                        ListIndex = ListIndex + 1;
                    }
                    else
                    {
                        _userItem = userList[0];
                        ListIndex = 0;
                    }

                    if (currentUserButton != null)
                    {
                        this._backgroudFixed.Remove(this.currentUserButton);
                    }
                    currentUserButton = new UserButton(_userItem.Name);
                    if (_userItem.ImagePath != null)
                    {                        
                        if (System.IO.File.Exists(@"../../images/common/users/" + _userItem.ImagePath))
                        {
                            currentUserButton.SetImage(@"../../images/common/users/" + _userItem.ImagePath, 54, 55);
                        }
                        else if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                        {
                            currentUserButton.SetImage(@"../../images/common/users/default.png", 54, 55);
                        }
                        _backgroudFixed.Put(currentUserButton, 312, 12);
                    }
                    else
                    {
                        if (System.IO.File.Exists(@"../../images/common/users/default.png"))
                        {
                            currentUserButton.SetImage(@"../../images/common/users/default.png", 54, 55);
                        }
                        _backgroudFixed.Put(currentUserButton, 312, 12);
                    }
                    globalUserId = _userItem.Id;
                    ShowAll();
                }
                // With card mode off, Enter tries the password; with it on, the card block below
                // runs the code search instead.
                if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                {
                    if (!_isCardReaderActive)
                        OnbtOkClickedHandler(null);
                }
                // Escape before a login reaches Shutdown.Now through OnDestroyedEvent.
                if (args.Event.Key == Gdk.Key.Escape)
                {
                    this.Destroy();
                }
                if (_isCardReaderActive)
                {
                    if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
                    {
                        // If no card character came first, receiveString is still null;
                        // SearchEmployee then throws on Replace, catches the error and resets the
                        // buffer.
                        SearchEmployee(receiveString);
                    }
                    else if (args.Event.Key == Gdk.Key.minus
                         || args.Event.Key == Gdk.Key.KP_Subtract
                         || args.Event.Key == Gdk.Key.apostrophe)
                    {
                        // Minus, keypad minus and apostrophe all become '-', the separator
                        // SearchEmployee splits on.
                        receiveString = receiveString + "-";
                    }
                    else if (args.Event.Key.ToString().Length == 1)
                        receiveString = receiveString + args.Event.Key.ToString().ToUpper();
                    else if (Regex.IsMatch(args.Event.Key.ToString(), @"[0-9]{1}")
                            && !Regex.IsMatch(args.Event.Key.ToString(), @"\bF\d{0,2}\b"))
                    {
                        // A key name that contains a digit but is not a function key, such as
                        // 'KP_7', adds its last character, here '7'. Single-character names such
                        // as 'a' are added upper-cased as 'A'.
                        receiveString = receiveString + args.Event.Key.ToString().Substring(args.Event.Key.ToString().Length - 1).ToUpper();
                    }
                }
            }
            // Recorded on every release, including the Control+J case, so the next release can
            // compare against it.
            lastKey = args.Event.Key;
        }

		/// <summary>
		/// Handles key presses: F12 toggles card mode through the toggle button. With card mode
		/// off, digits and single letters are appended to the hidden password entry, which cannot
		/// take focus itself. Key names matching F plus up to two digits are skipped, so function
		/// keys add nothing.
		/// </summary>
		protected void OnWindowsKeyPress(object o, KeyPressEventArgs args)
		{
			if(args.Event.Key == Gdk.Key.F12)
			{
				tgButton.Click();
			}
			if(!_isCardReaderActive)
			{
				if (!Regex.IsMatch(args.Event.Key.ToString(), @"\bF\d{0,2}\b"))
				{
					if (Regex.IsMatch(args.Event.Key.ToString(), @"[0-9]{1}"))
					{
						// For 'KP_3' or any other digit key name, only the last character, '3', is
						// appended.
						this._passwordEntry.Text += args.Event.Key.ToString().Substring(args.Event.Key.ToString().Length - 1);
					}
					else if (Regex.IsMatch(args.Event.Key.ToString(), @"\b[a-zA-Z]\b"))
					{
						// Letters keep their case, since a shifted letter arrives with an
						// upper-case key name.
						if (args.Event.Key.ToString().Length == 1)
						{
							this._passwordEntry.Text += args.Event.Key.ToString();
						}
					}
				}
			}
		}

        /// <summary>
        /// Turns apostrophe, acute accent, backtick and underscore into '-', then accepts codes
        /// starting with 'EMPR-' in any letter case. For example, "empr_42" becomes "empr-42", and
        /// the second '-' part gives Id 42; a non-numeric part leaves the Id at 0.
        /// </summary>
        private void SearchEmployee(string str)
        {
            try
            {
                string bsCode = str.Replace("'", "-");
                bsCode = bsCode.Replace("´", "-");
                bsCode = bsCode.Replace("`", "-");
                bsCode = bsCode.Replace("_", "-");
                if (bsCode.Length > 5 && bsCode.Substring(0, 5).ToUpper() == "EMPR-")
                {
                    int userID;
                    int.TryParse(bsCode.Split('-')[1], out userID);
                    UserBE _user = userList.FirstOrDefault(a => a.Id == userID);
                    if (_user != null)
                    {
                        // A match logs in only when a main window was passed to the constructor.
                        if (_window != null)
                        {
                            MainController.GlobalUser = _user;
                            Destroy();
                        }
                    }
                    else
                    {
                        // Unknown Ids, like unrecognised codes below, clear the buffer so the next
                        // card starts fresh.
                        receiveString = string.Empty;
                        UIUtils.ShowMessageDialog(null, "O utilizador não existe!");
                    }

                }
                else
                {
                    receiveString = string.Empty;
                } 
            }
            catch (Exception ex)
            {
                receiveString = string.Empty;
                   Functions.Log(ex);
            }
        }

        /// <summary>
        /// Returns the first user of the shared list, or null when the list is null or empty.
        /// </summary>
        private UserBE GetDataGridUser()
        {
            if (userList != null && userList.Count > 0)
            {
                return userList[0];
            }
            return null;
        }
    }
}
