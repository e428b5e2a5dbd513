/*
 * Shows a modal, undecorated login dialog. An employee is picked from a paged grid of user buttons
 * or cycled with Tab, then confirmed with a password, or identified by a code read through
 * KeyboardMapper. The password can come from the on-screen keypad, the physical keyboard or a
 * pop-up keyboard. The chosen user is kept in globalUserId: button clicks, Tab, the constructor
 * and SearchEmployee write it, and the password and barcode checks read it. In entry mode a
 * successful login hands the employee to MainWindow and may move open temporary orders to that
 * employee; in other movement modes it records a check movement through ExecutePontoFunction. The
 * static _instance lets CloseControl reach the open dialog from outside, and it is cleared on
 * destroy.
 */
using System;
using System.Linq;
using Gtk;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.Data;
using System.IO;
using RalnoRa.Entities;

namespace XRest
{
    /// <summary>
    /// A Gtk.Dialog whose default content area is replaced by a Fixed background holding a left
    /// column (password entry and keypad), a right column (current user and a 3×5 user grid) and a
    /// column of paging arrows.
    /// </summary>
    public class UserLoginWT : Gtk.Dialog
    {
        /// <summary>
        /// Set at the end of the constructor and nulled in OnDestroyedEvent, so CloseControl can
        /// act only while a dialog built here is alive.
        /// </summary>
        public static UserLoginWT _instance;

        private Gtk.VBox _vboxMain;
        private Gtk.Fixed _backgroudFixed;
        private Gtk.VBox _LeftVbox;
        private Gtk.VBox _RightVbox;
        private Gtk.Entry _passwordEntry;
        UserButton currentUserButton;
        Gtk.Label _currentUserLabel;
        /// <summary>
        /// -1 means no user is selected, and onKeyboardClickEvent refuses keypad digits in that
        /// state. The barcode handler treats only values above 0 as a selected user.
        /// </summary>
        int globalUserId = -1;
        bool globalForceFixedUser;
        MainWindow _mainWindow;
        Gtk.Table userTable;
        Gtk.VBox vboxChangeButton;

        System.Collections.Generic.List<UserBE> userList;
        /// <summary>
        /// Position in userList used by Tab cycling; it is separate from the grid paging in
        /// initialValue.
        /// </summary>
        int ListIndex = 0;
        /// <summary>
        /// Start of the current page of 15 users. It begins one page before 0, so the first
        /// CreateUserSelect(true) call in the constructor lands on 0.
        /// </summary>
        int initialValue = -15;
        /// <summary>
        /// Key from the previous release, used to swallow a J or j released right after a left
        /// Shift.
        /// </summary>
        Gdk.Key lastKey;

        private bool _checkTmpDocumentsBodys;
        private bool _firstLogin;
        private EmployeMovementType _employeeCheck;
        private KeyboardMapper keyboardMapper;
        private Gtk.Fixed _fxImage;

        public bool FirsLogin { get => _firstLogin; set => _firstLogin = value; }
        public bool CheckTmpDocumentsBodys { get => _checkTmpDocumentsBodys; set => _checkTmpDocumentsBodys = value; }

        /// <summary>
        /// employeeNumber preselects a user when it matches one. forceFixedUser is OR-ed with the
        /// user's own FixedUser flag when the employee is handed to MainWindow. employeeCheck
        /// selects between login (EmployeeEntry) and recording a check movement.
        /// </summary>
        public UserLoginWT(MainWindow mainWindow, Gtk.Window parent, int employeeNumber, bool forceFixedUser = false, EmployeMovementType employeeCheck = EmployeMovementType.EmployeeEntry) : base("Utilizadores", parent, DialogFlags.DestroyWithParent, new object[0])
        {
            // A window holds a single child, so the dialog's built-in VBox is removed before the
            // Fixed background is added.
            Remove(VBox);
            _mainWindow = mainWindow;
            CanFocus = true;
            Parent = parent;
            Decorated = false;
            Modal = true;
            TransientFor = parent;
            WindowPosition = Gtk.WindowPosition.None;
            // The 760×530 base size is used again for the background, the main box and the
            // centering in OnRealizedEvent, so all of them must change together.
            SetSizeRequest(ViewUtils.scale(760), ViewUtils.scaleHeight(530));

            // Placement needs the monitor geometry, so it is done when the window is realized
            // rather than here.
            Realized += OnRealizedEvent;

            _backgroudFixed = new Gtk.Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(_backgroudFixed, ViewUtils.scale(760), ViewUtils.scaleHeight(530));
            Add(_backgroudFixed);

            _vboxMain = new Gtk.VBox();
            _vboxMain.BorderWidth = (uint)ViewUtils.scale(10);
            _vboxMain.SetSizeRequest(ViewUtils.scale(760), ViewUtils.scaleHeight(530));
            _backgroudFixed.Put(_vboxMain, 0, 0);

            UserProvider userProvider = new UserProvider();
            // Only active users whose profile is not Client are listed. The sort key replaces the
            // digits 1-9 with 0, so names that differ only in those digits compare equal and keep
            // their provider order, because OrderBy is stable.
            userList = userProvider.GetAll().Where(x => x.Inactive == false && x.Profile != UserProfile.Client)
                .OrderBy(x => System.Text.RegularExpressions.Regex.Replace(x.Name ?? string.Empty, @"[1-9]", "0")).ToList();
            _employeeCheck = employeeCheck;

            _LeftVbox = new Gtk.VBox();
            _RightVbox = new Gtk.VBox();
            _RightVbox.BorderWidth = 0;
            _passwordEntry = new Gtk.Entry();
            // The entry cannot take focus, so its text is filled only by the keypad,
            // OnWindowsKeyPress, the pop-up keyboard and the BackSpace handling.
            _passwordEntry.CanFocus = false;
            _passwordEntry.Visibility = false;
            _passwordEntry.SetSizeRequest(ViewUtils.scale(240), ViewUtils.scaleHeight(50));
            Pango.FontDescription entryFont = Pango.FontDescription.FromString("Sans " + ViewUtils.scale(30));
            _passwordEntry.ModifyFont(entryFont);
            _LeftVbox.PackStart(_passwordEntry, false, false, 5);

            Gtk.HBox currentUserHBox = new Gtk.HBox();
            // A homogeneous 3-row by 5-column grid, which matches the 15 users per page in
            // CreateUserSelect.
            userTable = new Gtk.Table(3, 5, true);
            _currentUserLabel = new Gtk.Label();
            SkinUtilsUI.Font.SetLabelFont(_currentUserLabel, false, SkinUtilsUI.Font.FontSize.H2);
            _fxImage = new Gtk.Fixed();
            _fxImage.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));

            currentUserHBox.PackStart(new VSeparator(), false, false, 0);
            currentUserHBox.PackStart(_fxImage, false, false, 5);
            currentUserHBox.PackStart(new VSeparator(), false, false, 0);
            currentUserHBox.PackStart(_currentUserLabel, true, false, 5);
            currentUserHBox.PackStart(new VSeparator(), false, false, 0);

            _RightVbox.PackStart(new HSeparator(), false, true, 0);
            _RightVbox.PackStart(currentUserHBox, false, true, 0);
            _RightVbox.PackStart(new HSeparator(), false, true, 0);
            _RightVbox.PackStart(userTable, true, true, 0);

            // Builds the keypad into the left column, the first page of user buttons into the
            // grid, and the bottom button row and client label into the main box.
            CreateNumericKeyboard();
            CreateUserSelect(true);
            CreatButtons();

            XDctrButtonWT btnLeft = new XDctrButtonWT();
            btnLeft.Image = new Gdk.Pixbuf(Constant.PathImageControls + "leftarrow.png");
            btnLeft.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(50));
            btnLeft.CanFocus = false;
            btnLeft.Name = "-";
            // The arrows only page the grid; they do not change the selected user.
            btnLeft.Clicked += (XDctrButtonWT button) => CreateUserSelect(false);

            XDctrButtonWT btnRight = new XDctrButtonWT();
            btnRight.Image = new Gdk.Pixbuf(Constant.PathImageControls + "rightarrow.png");
            btnRight.SetSizeRequest(ViewUtils.scale(50), ViewUtils.scaleHeight(50));
            btnRight.CanFocus = false;
            btnRight.Name = "+";
            btnRight.Clicked += (XDctrButtonWT button) => CreateUserSelect(true);

            vboxChangeButton = new Gtk.VBox();
            vboxChangeButton.PackStart(btnLeft, true, true, (uint)ViewUtils.scale(5));
            vboxChangeButton.PackStart(btnRight, true, true, (uint)ViewUtils.scale(5));

            Gtk.HBox Hbox = new Gtk.HBox();
            Hbox.PackStart(_LeftVbox, false, false, 5);
            Hbox.PackStart(_RightVbox, true, true, 5);
            Hbox.PackEnd(vboxChangeButton, false, false, 5);

            _vboxMain.PackStart(Hbox, true, true, 5);
            KeyReleaseEvent += onkeyReleaseHandler;
            KeyPressEvent += OnWindowsKeyPress;
            DeleteEvent += OnDeleEvent;
            this.Destroyed += OnDestroyedEvent;
            // Cancel is the default response, so closing without an explicit OK reports Cancel to
            // a caller running the dialog.
            this.DefaultResponse = ResponseType.Cancel;
            this.GrabFocus();
            // Everything is shown before the preselection below, so OnUserClickedHandler can put
            // the user image into an already visible widget.
            ShowAll();

            this.globalForceFixedUser = forceFixedUser;
            // When the number matches a user, a temporary UserButton is built with that user's id
            // as its Name and passed to the normal click handler, which may ask for a password
            // change. Otherwise the raw number is kept as the selection.
            UserBE u = userProvider.Get(employeeNumber);
            if (u != null)
            {
                UserButton ub = new UserButton(u.Name);
                ub.Name = u.Id.ToString();
                // The image falls back to default.png when the user's own file is missing. If
                // neither exists, the button gets no image.
                if (File.Exists(Constant.PathImageUsers + u.ImagePath))
                    ub.SetImage(Constant.PathImageUsers + u.ImagePath, ViewUtils.scale(54), ViewUtils.scaleHeight(55));
                else
                {
                    if (File.Exists(Constant.PathImageUsers + "default.png"))
                        ub.SetImage(Constant.PathImageUsers + "default.png", ViewUtils.scale(54), ViewUtils.scaleHeight(55));
                }
                OnUserClickedHandler(ub, new EventArgs());
            }
            else
                this.globalUserId = employeeNumber;

            // The mapper is created after the UI is built and only collects barcodes, not function
            // keys. Its completion event is unsubscribed in OnDestroyedEvent.
            keyboardMapper = new KeyboardMapper(this);
            keyboardMapper.ReadBarcodes = true;
            keyboardMapper.AltBarcodeMode = IniFile.TerminalConfiguration.AltBarcodeMode;
            keyboardMapper.ReadFunctions = false;
            keyboardMapper.BarcodeReadCompleted += KeyboardMapper_BarcodeReadCompleted;
            _instance = this;
        }

        /// <summary>
        /// Centers the dialog on the monitor chosen by IniFile.StartOnScreen. For example, with a
        /// 1920-pixel-wide monitor at left 0 and a scaled width of 760, x = (1920 - 760) / 2 + 0 =
        /// 580.
        /// </summary>
        private void OnRealizedEvent(object o, EventArgs args)
        {
            Window s = (Dialog)o;
            Gdk.Rectangle rect = Gdk.Screen.Default.GetMonitorGeometry(IniFile.StartOnScreen);
            var x = ((rect.Width - ViewUtils.scale(760)) / 2) + rect.Left;
            var y = ((rect.Height - ViewUtils.scaleHeight(530)) / 2) + rect.Top;
            Console.WriteLine("UserLogin X:" + x);
            Console.WriteLine("UserLogin Y:" + y);
            s.SetPosition(Gtk.WindowPosition.None);
            s.Move(x, y);
        }

        /// <summary>
        /// Handles a completed barcode read. In entry mode with a user selected, the typed password
        /// is tried first through SetEmployee and the scanned code second through SearchEmployee.
        /// With no user selected, only the code is used. In other modes a matching code records a
        /// movement for the employee that SearchEmployee stored in globalUserId.
        /// </summary>
        private void KeyboardMapper_BarcodeReadCompleted(string stringMapper)
        {
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.ReadNumberOnly)
            {
                // With ReadNumberOnly set, only the digits of the scan are kept before hashing, so
                // a scan with extra characters matches the same stored key as its digits alone.
                stringMapper = StringUtils.GetDigitsFromString(stringMapper);
            }
            try
            {
                if (_employeeCheck == EmployeMovementType.EmployeeEntry)
                {
                    // globalUserId is 0 or -1 when nothing valid is selected, so the password path
                    // is skipped in that case.
                    if (globalUserId > 0)
                    {
                        if (SetEmployee())
                        {
                            Respond(ResponseType.Ok);
                            this.Destroy();
                        }
                        else if (SearchEmployee(stringMapper))
                        {
                            Respond(ResponseType.Ok);
                            this.Destroy();
                        }
                        else
                        {
                            _passwordEntry.Text = string.Empty;
                            MessageDG.ShowInfo(this, "", Language.Translate(2451));
                        }
                    }
                    else
                    {
                        if (SearchEmployee(stringMapper))
                        {
                            Respond(ResponseType.Ok);
                            this.Destroy();
                        }
                        else
                        {
                            _passwordEntry.Text = string.Empty;
                            MessageDG.ShowInfo(this, "", Language.Translate(2451));
                        }
                    }
                }
                else
                {
                    if (SearchEmployee(stringMapper))
                    {
                        ExecutePontoFunction(globalUserId);
                    }
                }
                // The tables view, when visible, is refreshed through WidgetUtil.Invoke so that it
                // shows the new employee.
                if (XRest.TablesDG.Instance?.Dialog?.Visible == true)
                {
                    WidgetUtil.Invoke(this, new System.Action(XRest.TablesDG.Instance.UpdateTables));
                }
            }
            catch (Exception ex)
            {
                _passwordEntry.Text = string.Empty;
                MessageDG.ShowInfo(this, "", ex.Message);
                Graber.FocusIn(this);
                this.GrabFocus();
            }
        }

        /// <summary>
        /// Records an entry or exit movement for employeeId with the current time. The repository
        /// first validates the movement for this employee and type. If it is rejected, a message
        /// chosen by the movement type is shown and the response is Cancel. The dialog is destroyed
        /// in both cases.
        /// </summary>
        private void ExecutePontoFunction(int employeeId)
        {
            RalnoRa.Data.Repository.EmployeeCheckingRepository repository = new RalnoRa.Data.Repository.EmployeeCheckingRepository();
            RalnoRa.Entities.EmployeeCheckingBE employeeChecking = new RalnoRa.Entities.EmployeeCheckingBE();
            employeeChecking.Date = DateTime.Now;
            employeeChecking.EmployeeId = employeeId;
            employeeChecking.MovementType = _employeeCheck;
            if (repository.ValidateEmployeeMovement(employeeId, _employeeCheck))
            {
                // Wait blocks the GTK thread until the record is stored, so the success message
                // and printing happen only after the save.
                repository.CreateAsync(employeeChecking).Wait();

                // The setting must be exactly the uppercase string TRUE; any other value skips
                // printing.
                if (IniFile.EmployeeCheckPrint == "TRUE")
                {
                    XCPrintSystem.PrintFunctionUSERCHECK(IniFile.Terminal, employeeId, Function.GetSessionDateTime(), _employeeCheck);
                }
                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(14390));
                Respond(ResponseType.Ok);
            }
            else
            {
                if (_employeeCheck == EmployeMovementType.EmployeeExit)
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(349));
                }
                else
                {
                    MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(350));
                }
                Respond(ResponseType.Cancel);
            }
            this.Destroy();
        }

        /// <summary>
        /// Unsubscribes from the mapper and clears the static handle, so CloseControl does nothing
        /// after this dialog is gone.
        /// </summary>
        private void OnDestroyedEvent(object sender, EventArgs e)
        {
            if (keyboardMapper != null)
            {
                keyboardMapper.BarcodeReadCompleted -= KeyboardMapper_BarcodeReadCompleted;
            }

            _instance = null;
        }

        /// <summary>
        /// Runs when the window is closed from outside the dialog's buttons. In entry mode it
        /// clears the main window's employee. If temporary documents are open and must be kept, it
        /// opens a fresh login dialog for the same user instead.
        /// </summary>
        protected void OnDeleEvent(object o, DeleteEventArgs args)
        {
            if (_employeeCheck == EmployeMovementType.EmployeeEntry)
            {
                if (_checkTmpDocumentsBodys == true)
                {
                    if (ItemsSelectionWT.GetInstance().documentController.Count == 0)
                    {
                        _mainWindow.SetEmployeeNumber(0, false);
                    }
                    else
                    {
                        // The object initializer sets the flag after the new dialog's constructor
                        // has run. The new dialog also registers itself in _instance.
                        new UserLoginWT(_mainWindow, _mainWindow, globalUserId) { _checkTmpDocumentsBodys = true };
                    }
                }
                else
                {
                    _mainWindow.SetEmployeeNumber(0, false);
                }
            }
        }

        /// <summary>
        /// Makes the clicked button's user the current selection. The user id is parsed from the
        /// button's Name; TryParse leaves 0 when the name is not a number. A user who must change
        /// the password, or has none, gets ChangePasswordDG first. Cancelling it restores the
        /// previous selection and leaves the display unchanged.
        /// </summary>
        protected void OnUserClickedHandler(object userButton, EventArgs args)
        {
            _passwordEntry.Text = string.Empty;
            UserButton ub = userButton as UserButton;

            int auxEmpId = globalUserId;
            int.TryParse(ub.Name, out globalUserId);

            if (GlobalVars.GlobalListEmployee.Any(x => x.Id == globalUserId))
            {
                // Any already confirmed at least one match, so ube is not null here.
                // SingleOrDefault would throw if two employees shared the id.
                UserBE ube = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == globalUserId);

                if (ube.ChangePassword == 1 || string.IsNullOrEmpty(ube.Password))
                {
                    ChangePasswordDG dlg = new ChangePasswordDG(ube, Language.Translate(5015), this, DialogFlags.DestroyWithParent) { Modal = true };
                    if (dlg.Run() != (int)ResponseType.Ok)
                    {
                        globalUserId = auxEmpId;
                        return;
                    }
                }
            }

            // Only one large user image is kept in _fxImage, so the old one is removed before the
            // new one is placed.
            if (currentUserButton != null)
                _fxImage.Remove(currentUserButton);

            _currentUserLabel.Text = ub.TextLable;
            currentUserButton = new UserButton(string.Empty);
            currentUserButton.BorderWidth = 0;
            currentUserButton.SetImage(ub._Path, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            // With a path that exists, the user's image is shown. With a missing file, default.png
            // is used if it exists, and otherwise nothing is placed. With no path, the image-less
            // button is placed.
            if (ub._Path != null)
            {
                if (File.Exists(ub._Path))
                {
                    _fxImage.Put(currentUserButton, 0, 0);
                    return;
                }
                else
                {
                    if (File.Exists(Constant.PathImageUsers + "default.png"))
                    {
                        currentUserButton.SetImage(Constant.PathImageUsers + "default.png", ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                        _fxImage.Put(currentUserButton, 0, 0);
                        return;
                    }
                }
            }
            else
                _fxImage.Put(currentUserButton, 0, 0);
        }

        /// <summary>
        /// Digits are appended only after a user is chosen; otherwise the translated message is
        /// shown and the entry is left as it was.
        /// </summary>
        protected void onKeyboardClickEvent(object button, EventArgs args)
        {
            if (globalUserId != -1)
                _passwordEntry.Text += (button as KeyBoardButton).Caracter;
            else
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(2004));
        }

        /// <summary>
        /// Lays out a phone-style keypad: 7-9 on the top row, 4-6 below, 1-3 below that, and a
        /// double-width 0 with a decimal point at the bottom. hbox1 stays empty and only adds
        /// spacing. Every key appends its character through onKeyboardClickEvent.
        /// </summary>
        private void CreateNumericKeyboard()
        {
            string imagePath = Constant.PathImageKeyboard;

            Gtk.VBox vboxKeyboard = new Gtk.VBox();

            Gtk.HBox hbox1 = new Gtk.HBox();
            Gtk.HBox hbox2 = new Gtk.HBox();
            Gtk.HBox hbox3 = new Gtk.HBox();
            Gtk.HBox hbox4 = new Gtk.HBox();
            Gtk.HBox hbox5 = new Gtk.HBox();
            KeyBoardButton keyBoardBnt1 = new KeyBoardButton(30);

            keyBoardBnt1.ShowLabel = true;
            keyBoardBnt1.Path1 = imagePath + "numbutton.png";
            keyBoardBnt1.Path2 = imagePath + "numbutton.png";
            keyBoardBnt1.Caracter = "1";
            keyBoardBnt1.ShiftCaracter = "1";
            keyBoardBnt1.SetImage(keyBoardBnt1.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt1.StateChanged += keyBoardBnt1.changeImage;
            keyBoardBnt1.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox4.PackStart(keyBoardBnt1, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt1.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt2 = new KeyBoardButton(30);
            keyBoardBnt2.ShowLabel = true;
            keyBoardBnt2.Path1 = imagePath + "numbutton.png";
            keyBoardBnt2.Path2 = imagePath + "numbutton.png";
            keyBoardBnt2.Caracter = "2";
            keyBoardBnt2.ShiftCaracter = "2";
            keyBoardBnt2.SetImage(keyBoardBnt2.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt2.StateChanged += keyBoardBnt2.changeImage;
            keyBoardBnt2.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox4.PackStart(keyBoardBnt2, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt2.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt3 = new KeyBoardButton(30);
            keyBoardBnt3.ShowLabel = true;
            keyBoardBnt3.Path1 = imagePath + "numbutton.png";
            keyBoardBnt3.Path2 = imagePath + "numbutton.png";
            keyBoardBnt3.Caracter = "3";
            keyBoardBnt3.ShiftCaracter = "3";
            keyBoardBnt3.SetImage(keyBoardBnt3.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt3.StateChanged += keyBoardBnt3.changeImage;
            keyBoardBnt3.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox4.PackStart(keyBoardBnt3, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt3.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt4 = new KeyBoardButton(30);
            keyBoardBnt4.ShowLabel = true;
            keyBoardBnt4.Path1 = imagePath + "numbutton.png";
            keyBoardBnt4.Path2 = imagePath + "numbutton.png";
            keyBoardBnt4.Caracter = "4";
            keyBoardBnt4.ShiftCaracter = "4";
            keyBoardBnt4.SetImage(keyBoardBnt4.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt4.StateChanged += keyBoardBnt4.changeImage;
            keyBoardBnt4.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox3.PackStart(keyBoardBnt4, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt4.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt5 = new KeyBoardButton(30);
            keyBoardBnt5.ShowLabel = true;
            keyBoardBnt5.Path1 = imagePath + "numbutton.png";
            keyBoardBnt5.Path2 = imagePath + "numbutton.png";
            keyBoardBnt5.Caracter = "5";
            keyBoardBnt5.ShiftCaracter = "5";
            keyBoardBnt5.SetImage(keyBoardBnt5.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt5.StateChanged += keyBoardBnt5.changeImage;
            keyBoardBnt5.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox3.PackStart(keyBoardBnt5, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt5.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt6 = new KeyBoardButton(30);
            keyBoardBnt6.ShowLabel = true;
            keyBoardBnt6.Path1 = imagePath + "numbutton.png";
            keyBoardBnt6.Path2 = imagePath + "numbutton.png";
            keyBoardBnt6.Caracter = "6";
            keyBoardBnt6.ShiftCaracter = "6";
            keyBoardBnt6.SetImage(keyBoardBnt6.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt6.StateChanged += keyBoardBnt6.changeImage;
            keyBoardBnt6.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox3.PackStart(keyBoardBnt6, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt6.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt7 = new KeyBoardButton(30);
            keyBoardBnt7.ShowLabel = true;
            keyBoardBnt7.Path1 = imagePath + "numbutton.png";
            keyBoardBnt7.Path2 = imagePath + "numbutton.png";
            keyBoardBnt7.Caracter = "7";
            keyBoardBnt7.ShiftCaracter = "7";
            keyBoardBnt7.SetImage(keyBoardBnt7.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt7.StateChanged += keyBoardBnt7.changeImage;
            keyBoardBnt7.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox2.PackStart(keyBoardBnt7, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt7.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt8 = new KeyBoardButton(30);
            keyBoardBnt8.ShowLabel = true;
            keyBoardBnt8.Path1 = imagePath + "numbutton.png";
            keyBoardBnt8.Path2 = imagePath + "numbutton.png";
            keyBoardBnt8.Caracter = "8";
            keyBoardBnt8.ShiftCaracter = "8";
            keyBoardBnt8.SetImage(keyBoardBnt8.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt8.StateChanged += keyBoardBnt8.changeImage;
            keyBoardBnt8.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox2.PackStart(keyBoardBnt8, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt8.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt9 = new KeyBoardButton(30);
            keyBoardBnt9.ShowLabel = true;
            keyBoardBnt9.Path1 = imagePath + "numbutton.png";
            keyBoardBnt9.Path2 = imagePath + "numbutton.png";
            keyBoardBnt9.Caracter = "9";
            keyBoardBnt9.ShiftCaracter = "9";
            keyBoardBnt9.SetImage(keyBoardBnt9.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBnt9.StateChanged += keyBoardBnt9.changeImage;
            keyBoardBnt9.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox2.PackStart(keyBoardBnt9, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt9.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBnt0 = new KeyBoardButton(30);
            keyBoardBnt0.ShowLabel = true;
            keyBoardBnt0.Path1 = imagePath + "numzero.png";
            keyBoardBnt0.Path2 = imagePath + "numzero.png";
            keyBoardBnt0.Caracter = "0";
            keyBoardBnt0.ShiftCaracter = "0";
            keyBoardBnt0.SetImage(keyBoardBnt0.Path1, ViewUtils.scale(160), ViewUtils.scaleHeight(75));
            keyBoardBnt0.StateChanged += keyBoardBnt0.changeImage;
            keyBoardBnt0.SetSizeRequest(ViewUtils.scale(160), ViewUtils.scaleHeight(75));
            hbox5.PackStart(keyBoardBnt0, false, false, (uint)ViewUtils.scale(5));
            keyBoardBnt0.Clicked += onKeyboardClickEvent;

            KeyBoardButton keyBoardBntPoint = new KeyBoardButton(30);
            keyBoardBntPoint.ShowLabel = true;
            keyBoardBntPoint.Path1 = imagePath + "numbutton.png";
            keyBoardBntPoint.Path2 = imagePath + "numbutton.png";
            keyBoardBntPoint.Caracter = ".";
            keyBoardBntPoint.ShiftCaracter = ".";
            keyBoardBntPoint.SetImage(keyBoardBntPoint.Path1, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            keyBoardBntPoint.StateChanged += keyBoardBntPoint.changeImage;
            keyBoardBntPoint.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
            hbox5.PackStart(keyBoardBntPoint, false, false, (uint)ViewUtils.scale(5));
            keyBoardBntPoint.Clicked += onKeyboardClickEvent;

            vboxKeyboard.PackStart(hbox1, false, false, (uint)ViewUtils.scale(5));
            vboxKeyboard.PackStart(hbox2, false, false, (uint)ViewUtils.scale(5));
            vboxKeyboard.PackStart(hbox3, false, false, (uint)ViewUtils.scale(5));
            vboxKeyboard.PackStart(hbox4, false, false, (uint)ViewUtils.scale(5));
            vboxKeyboard.PackStart(hbox5, false, false, (uint)ViewUtils.scale(5));

            _LeftVbox.PackStart(vboxKeyboard, false, false, 0);
        }

        /// <summary>
        /// Rebuilds the user grid one page of up to 15 buttons forward or back. Forward advances
        /// only while the new start is not beyond the list count. Back stops at 0. For example,
        /// with 40 users the pages start at 0, 15 and 30; from 30, forward stays at 30 because 45
        /// &gt; 40, and back goes to 15, then 0.
        /// </summary>
        private void CreateUserSelect(bool increment)
        {
            try
            {
                // Every child is removed first so that the page's buttons replace the previous
                // page rather than stacking onto it.
                foreach (var child in userTable.AllChildren)
                    userTable.Remove((Gtk.Widget)child);

                // leftA/rightA are the column span and leftB/rightB the row span passed to
                // Table.Attach.
                UInt32 leftA = 0, rightA = 1, leftB = 0, rightB = 1;
                string path = string.Empty;
                UserButton userButton;
                if (increment)
                {
                    if (initialValue + 15 <= userList.Count)
                        initialValue += 15;
                }
                else
                {
                    if (initialValue - 15 > 0)
                        initialValue -= 15;
                    else
                        initialValue = 0;
                }
                // The loop end is clamped to the list count, so the last page may hold fewer than
                // 15 buttons.
                for (int i = initialValue; i < (initialValue + 15 > userList.Count ? userList.Count : (initialValue + 15)); i++)
                {
                    userButton = new UserButton((userList[i].Name ?? "").ToString());
                    userButton.BorderWidth = 4;
                    userButton.SetSizeRequest(ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                    userButton.Clicked += OnUserClickedHandler;

                    if (!string.IsNullOrEmpty(userList[i].ImagePath))
                    {
                        if (File.Exists(Constant.PathImageUsers + userList[i].ImagePath))
                        {
                            path = Constant.PathImageUsers + userList[i].ImagePath;
                            userButton.SetImage(path, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                        }
                        else
                        {
                            if (File.Exists(Constant.PathImageUsers + "default.png"))
                            {
                                path = Constant.PathImageUsers + "default.png";
                                userButton.SetImage(path, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                            }
                        }
                    }
                    else
                    {
                        if (File.Exists(Constant.PathImageUsers + "default.png"))
                        {
                            path = Constant.PathImageUsers + "default.png";
                            userButton.SetImage(path, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                        }
                    }
                    // The button's Name carries the user id, which OnUserClickedHandler parses
                    // back into globalUserId.
                    userButton.Name = userList[i].Id.ToString();
                    userTable.Attach(userButton, leftA, rightA, leftB, rightB);
                    // After the fifth column (rightA == 5) placement wraps to column 0 of the next
                    // row. Fifteen buttons therefore fill rows 0-2.
                    if (rightA == 5)
                    {
                        leftA = 0; rightA = 1; leftB++; rightB++;
                    }
                    else
                    {
                        leftA++; rightA++;
                    }
                }
                userTable.ShowAll();

            }
            catch (Exception ex)
            {
                Log.Write(ex.Message);
            }
        }

        /// <summary>
        /// Builds the bottom area. The pop-up keyboard button sits at the left, Close and OK at the
        /// right, and the client label is in its own row beneath them. The label row is packed at
        /// the end first, so it ends up lowest.
        /// </summary>
        private void CreatButtons()
        {

            XDctrButtonWT btnAccept = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Ok);
            btnAccept.HeightRequest = ViewUtils.scaleHeight(50);
            btnAccept.CanFocus = false;
            btnAccept.Clicked += OnbtOkClickedHandler;

            XDctrButtonWT btnClose = new XDctrButtonWT(RalnoRa.Utils.ButtonType.Close);
            btnClose.HeightRequest = ViewUtils.scaleHeight(50);
            btnClose.CanFocus = false;
            btnClose.Clicked += OnbtCloseClickedHandler;

            XDctrButtonWT btnKeyboard = new XDctrButtonWT();
            btnKeyboard.Text = "";
            btnKeyboard.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true);
            btnKeyboard.WidthRequest = ViewUtils.scaleHeight(50);
            btnKeyboard.HeightRequest = ViewUtils.scaleHeight(50);
            btnKeyboard.CanFocus = false;
            btnKeyboard.Clicked += (XDctrButtonWT button) =>
            {
                // The pop-up keyboard writes straight into the password entry, passed by ref, and
                // its Enter key runs the same path as the OK button.
                KeyboardWT keyboard = new KeyboardWT(this, ref _passwordEntry, false, true);
                keyboard.OnEnterKeyPress += delegate
                {
                    OnbtOkClickedHandler(null);
                };
            };

            Gtk.HBox hBoxClient = new Gtk.HBox();
            Gtk.Label lblClient = new Gtk.Label(Language.Translate(4241));
            lblClient.LabelProp += " " + SolroMex.ClientComercialName;
            lblClient.Xalign = 0.5F;
            SkinUtilsUI.Font.SetLabelFont(lblClient, false, SkinUtilsUI.Font.FontSize.H3);
            hBoxClient.PackStart(lblClient, true, true, 5);
            _vboxMain.PackEnd(hBoxClient, false, false, 5);

            Gtk.HBox Spacer = new Gtk.HBox();
            Spacer.PackStart(btnKeyboard, false, false, 5);
            Spacer.PackEnd(btnAccept, false, false, 5);
            Spacer.PackEnd(btnClose, false, false, 5);
            _vboxMain.PackEnd(Spacer, false, true, 5);
        }

        /// <summary>
        /// Closes the dialog with Cancel. In entry mode it refuses to close while open temporary
        /// documents belong to someone. Otherwise it clears the main window's employee and
        /// refreshes a visible tables view before closing.
        /// </summary>
        protected void OnbtCloseClickedHandler(XDctrButtonWT button)
        {
            if (_employeeCheck == EmployeMovementType.EmployeeEntry)
            {
                if (_checkTmpDocumentsBodys == true)
                {
                    if(ItemsSelectionWT.GetInstance().documentController.Count != 0)
                    {
                        MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));
                        return;
                    }
                }
                _mainWindow.SetEmployeeNumber(0, false, null);
                if (XRest.TablesDG.Instance?.Dialog?.Visible == true)
                {
                    WidgetUtil.Invoke(this, new System.Action(XRest.TablesDG.Instance.UpdateTables));
                }
            }
            Respond(ResponseType.Cancel);
            this.Destroy();
        }

        /// <summary>
        /// Checks the typed password for the selected user. On success it applies the login and
        /// returns true; a wrong hashed password returns false. Problems that need their own
        /// message are thrown as exceptions, which callers catch and display. A successful login
        /// also increments Logins, sets LastLogin and saves the user.
        /// </summary>
        private bool SetEmployee()
        {
            UserBE ube = GlobalVars.GlobalListEmployee.SingleOrDefault(x => x.Id == globalUserId);
            if (ube == null)
                return false;

            // A user without a stored password passes only with an empty entry. Stored passwords
            // are compared as the SHA-1 hashes ChangePasswordDG stores.
            if (string.IsNullOrEmpty(ube.Password))
            {
                // A mismatch here throws instead of returning false, so callers show the exception
                // message rather than their own.
                if (_passwordEntry.Text != ube.Password)
                {
                    throw new Exception(Language.Translate(2451));
                }
            }
            else if (!Hash.CheckHash(_passwordEntry.Text, ube.Password, Hash.HashType.SHA1, null))
            {
                return false;
            }

            // Open temporary orders created by another user are reassigned only when the flag is
            // set in entry mode. Supervisors and managers are asked to confirm the takeover. Other
            // users may take over only when the owner does not resolve to a known user with a
            // positive id; GetDataGridUser returns a placeholder with the default id for unknown
            // owners.
            if (_checkTmpDocumentsBodys == true && _employeeCheck == EmployeMovementType.EmployeeEntry)
            {
                if (ItemsSelectionWT.GetInstance().documentController.Count != 0 && ube.Id != ItemsSelectionWT.GetInstance().documentController.FirstCreationUserId)
                {
                    if (ube.Supervisor == true || ube.Manager == true)
                    {
                        if (MessageDG.ShowQuestionYesNo(null, Constant.ApplicationName,
                            Language.Translate(38514).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name))
                            == MessageDG.MessageResponse.No)
                        {
                            throw new Exception(Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));
                        }

                        // The orders are moved to the new employee and the item view is reloaded,
                        // so the screen shows the new owner.
                        ItemsSelectionWT.GetInstance().documentController.ChangeEmployeeOnCurrentTempOrders(ube.Id);
                        ItemsSelectionWT.GetInstance().ReloadRequest();
                    }
                    else
                    {
                        UserBE usr = GetDataGridUser();
                        if (usr != null && usr.Id > 0)
                        {
                            throw new Exception(Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));
                        }

                        ItemsSelectionWT.GetInstance().documentController.ChangeEmployeeOnCurrentTempOrders(ube.Id);
                        ItemsSelectionWT.GetInstance().ReloadRequest();
                    }
                }
            }

            // In entry mode the employee goes to the main window, and the fixed flag is set from
            // either the dialog option or the user's own setting. Any other mode, or a missing
            // main window, records a movement instead, and ExecutePontoFunction destroys the
            // dialog itself.
            if (_mainWindow != null && _employeeCheck == EmployeMovementType.EmployeeEntry)
            {
                _mainWindow.SetEmployeeNumber(globalUserId, false);
                _mainWindow.SetFixedEmployee(globalForceFixedUser || ube.FixedUser);
            }
            else
            {
                ExecutePontoFunction(ube.Id);
            }
            ube.Logins++;
            // Formatting to minutes and parsing back drops the seconds. For example, 14:07:53 is
            // stored as 14:07:00.
            ube.LastLogin = Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
            UserProvider userProvider = new UserProvider();
            userProvider.Save(ube, false);
            return true;
        }

        /// <summary>
        /// OK button and pop-up Enter handler. A false result from SetEmployee clears the entry and
        /// shows the translated message; an exception shows its own message, is logged and takes
        /// focus back.
        /// </summary>
        protected void OnbtOkClickedHandler(object sender)
        {
            try
            {
                if (SetEmployee())
                {
                    if (XRest.TablesDG.Instance?.Dialog?.Visible == true)
                    {
                        WidgetUtil.Invoke(this, new System.Action(XRest.TablesDG.Instance.UpdateTables));
                    }
                    Respond(ResponseType.Ok);
                    this.Destroy();
                }
                else
                {
                    _passwordEntry.Text = string.Empty;
                    MessageDG.ShowInfo(this, "", Language.Translate(2451));
                }
            }
            catch (Exception ex)
            {
                _passwordEntry.Text = string.Empty;
                MessageDG.ShowInfo(this, "", ex.Message);
                Log.Write(ex);
                Graber.FocusIn(this);
                this.GrabFocus();
            }
        }

        /// <summary>
        /// Handles key releases. BackSpace trims one character, Tab moves to the next user in
        /// userList, and Escape closes the dialog. The last released key is remembered at the end
        /// for the Shift+J check.
        /// </summary>
        protected void onkeyReleaseHandler(object sender, KeyReleaseEventArgs args)
        {
            // A J or j released right after a left Shift only updates lastKey and skips every
            // other handling for that release.
            if (lastKey == Gdk.Key.Shift_L)
            {
                if (args.Event.Key == Gdk.Key.j || args.Event.Key == Gdk.Key.J)
                {
                    lastKey = args.Event.Key;
                    return;
                }
            }
            if (args.Event.Key == Gdk.Key.BackSpace && _passwordEntry.Text.Length > 0)
                _passwordEntry.Text = _passwordEntry.Text.Substring(0, _passwordEntry.Text.Length - 1);
            if (args.Event.Key == Gdk.Key.Tab)
            {
                _passwordEntry.Text = string.Empty;
                UserBE user;
                // Tab starts from ListIndex 0, so the first press shows userList[1]. After the
                // last user it wraps to userList[0]. Unlike a button click, it sets globalUserId
                // without the password-change prompt.
                if (ListIndex + 1 < userList.Count)
                {
                    user = userList[ListIndex + 1];
                    ListIndex++;
                }
                else
                {
                    user = userList[0];
                    ListIndex = 0;
                }

                if (currentUserButton != null)
                    _fxImage.Remove(currentUserButton);

                currentUserButton = new UserButton(string.Empty);
                currentUserButton.BorderWidth = 0;
                _currentUserLabel.Text = user.Name;
                if (user.ImagePath != null)
                {
                    if (File.Exists(Constant.PathImageUsers + user.ImagePath))
                    {
                        currentUserButton.SetImage(Constant.PathImageUsers + user.ImagePath, ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                    }
                    else
                    {
                        if (File.Exists(Constant.PathImageUsers + "default.png"))
                        {
                            currentUserButton.SetImage(Constant.PathImageUsers + "default.png", ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                        }
                    }
                    _fxImage.Put(currentUserButton, 0, 0);
                }
                else
                {
                    if (File.Exists(Constant.PathImageUsers + "default.png"))
                    {
                        currentUserButton.SetImage(Constant.PathImageUsers + "default.png", ViewUtils.scale(75), ViewUtils.scaleHeight(75));
                    }
                    _fxImage.Put(currentUserButton, 0, 0);
                }
                globalUserId = user.Id;
            }

            // Escape follows the same temporary-document rule as the Close button but calls
            // Destroy without a Respond, so a caller waiting on the dialog gets no explicit
            // response.
            if (args.Event.Key == Gdk.Key.Escape)
            {
                if (_employeeCheck == EmployeMovementType.EmployeeEntry)
                {
                    if (_checkTmpDocumentsBodys == true)
                    {
                        if (ItemsSelectionWT.GetInstance().documentController.Count != 0)
                        {
                            MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));
                            return;
                        }
                    }
                    _mainWindow.SetEmployeeNumber(0, false);
                }
                this.Destroy();
            }
            lastKey = args.Event.Key;
        }

        /// <summary>
        /// Appends the character of each pressed key to the password. Key names that are an F
        /// followed by up to two digits, such as F1-F12 and a bare F, are matched by the regex and
        /// not appended.
        /// </summary>
        protected void OnWindowsKeyPress(object o, KeyPressEventArgs args)
        {
            if (!(System.Text.RegularExpressions.Regex.IsMatch(args.Event.Key.ToString(), @"\bF\d{0,2}\b")))
            {
                _passwordEntry.Text += KeyboardMapper.GetCharFromKey(args.Event.KeyValue);
            }
        }

        /// <summary>
        /// Finds the employee whose SalesKeyId equals the SHA-512 hash of str; the lookup runs only
        /// when at least one employee has a key. On a match it applies the same temporary-order
        /// takeover rules as SetEmployee. In entry mode it then hands the employee to the main
        /// window; in other modes it only stores the id for ExecutePontoFunction. With forceClose
        /// the dialog answers Ok and is destroyed. It returns false when there is no match or no
        /// main window.
        /// </summary>
        bool SearchEmployee(string str, bool forceClose = false)
        {
            UserBE employee = null;
            if (GlobalVars.GlobalListEmployee.Count(e => !string.IsNullOrEmpty(e.SalesKeyId)) > 0)
                employee = GlobalVars.GlobalListEmployee.FirstOrDefault(e => e.SalesKeyId == Hash.GetHash(str, Hash.HashType.SHA512, null));

            if (employee != null && _mainWindow != null)
            {
                if (_checkTmpDocumentsBodys == true && ItemsSelectionWT.GetInstance().documentController.Count != 0 && employee.Id != ItemsSelectionWT.GetInstance().documentController.FirstCreationUserId)
                {
                    if (employee.Supervisor == true || employee.Manager == true)
                    {
                        if (MessageDG.ShowQuestionYesNo(null, Constant.ApplicationName,
                            Language.Translate(38514).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name))
                            == MessageDG.MessageResponse.No)
                            throw new Exception(Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));

                        ItemsSelectionWT.GetInstance().documentController.ChangeEmployeeOnCurrentTempOrders(employee.Id);
                        ItemsSelectionWT.GetInstance().ReloadRequest();
                    }
                    else
                    {
                        UserBE username = GetDataGridUser();
                        if (username != null && username.Id > 0)
                        {
                            throw new Exception(Language.Translate(15040).Replace("|TABLE|", GlobalVars.GlobalBoardNumber.ToString()).Replace("|EMP|", GetDataGridUser().Name));
                        }

                        ItemsSelectionWT.GetInstance().documentController.ChangeEmployeeOnCurrentTempOrders(employee.Id);
                        ItemsSelectionWT.GetInstance().ReloadRequest();
                    }
                }
                if (_employeeCheck == EmployeMovementType.EmployeeEntry)
                {
                    _mainWindow.SetEmployeeNumber(employee.Id, false);
                    _mainWindow.SetFixedEmployee(globalForceFixedUser || employee.FixedUser);
                }
                else
                {
                    globalUserId = employee.Id;
                }

                if (forceClose)
                {
                    Respond(ResponseType.Ok);
                    this.Destroy();
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the user who created the open temporary documents. When there are none, or the
        /// creator is not in the employee list, it returns a new UserBE with the default id and a
        /// translated name, so callers can read Name without a null check.
        /// </summary>
        private UserBE GetDataGridUser()
        {
            if (GlobalVars.GlobalListEmployee != null && ItemsSelectionWT.GetInstance().documentController.Count > 0)
            {
                UserBE buser = GlobalVars.GlobalListEmployee.FirstOrDefault(u => u.Id == ItemsSelectionWT.GetInstance().documentController.FirstCreationUserId);

                if (buser == null)
                    return new UserBE() { Name = Language.Translate(364) };
                return buser;
            }
            return new UserBE() { Name = Language.Translate(364) };
        }

        /// <summary>
        /// Lets code outside the dialog submit a sales key. The work is queued onto the GTK main
        /// loop with Application.Invoke, and _instance is read again there because the dialog may
        /// be destroyed before the queued delegate runs.
        /// </summary>
        public static void CloseControl(string salesKeyId)
        {
            if (_instance != null)
            {
                Application.Invoke(new EventHandler(delegate
                {
                    UserLoginWT dlg = _instance;
                    if (dlg == null)
                        return;
                    try
                    {
                        // forceClose makes a matching key close the dialog with Ok. Errors from
                        // the takeover rules are logged and shown on the dialog.
                        dlg.SearchEmployee(salesKeyId, true);
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        MessageDG.ShowInfo(dlg, "", ex.Message);
                    }
                }));
            }
        }
    }
}
