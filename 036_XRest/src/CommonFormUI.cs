/*
 * Builds a modal, undecorated GTK dialog that concrete forms derive from. The constructor scales
 * the requested size, creates the title label, content box and standard buttons, and routes each
 * button's click to a virtual handler. Initialize must then run to pack the title, the content and
 * a button row chosen by FormType into MainVBox, which sits inside MainFixed. Factory methods
 * create widgets through a CommonUIUtils bound to this dialog. When the terminal setting asks for
 * it, they also hook focus so that entering a field opens an on-screen keyboard. That keyboard
 * edits whichever widget holds the dialog's focus and signals completion through
 * Keyboard_OnEnterKeyPress.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;

namespace XRest
{
    public class CommonFormUI : Dialog
    {
        /// <summary>
        /// Bound to this dialog in the constructor; the factory methods below that do not build
        /// widgets inline go through it, and so does the keyboard button.
        /// </summary>
        private CommonUIUtils _commondFormUtils;

        private Window _parent;

        /// <summary>
        /// Scaled once when the instance is created, before the constructor body runs; the
        /// MainVBoxBorderWidth setter stores its value as given, without scaling.
        /// </summary>
        private uint _mainVboxBorderWidth = (uint)ViewUtils.scaleHeight(15);
        private int _mainVboxSpacing = 6;
        /// <summary>
        /// These hold the scaled size, not the size passed to the constructor; InitializeForm uses
        /// them for the window, background and MainVBox size requests.
        /// </summary>
        protected int _formWidth;
        protected int _formHeight;
        /// <summary>
        /// Zero unless FormBorderWidth is set before Initialize, since InitializeForm reads it once
        /// to set the dialog's BorderWidth.
        /// </summary>
        private uint _formBorderWidth;
        private String _formName;
        private String _formTitle;
        /// <summary>
        /// Initialize overwrites this with its argument before InitializeButtons reads it, so the
        /// initial true only matters if InitializeButtons is called on its own.
        /// </summary>
        private Boolean _hasKeyboardButton = true;
        private Boolean _withScroll;

        /// <summary>
        /// Set only when the form is declared at exactly 1024 by 768 before scaling; InitializeForm
        /// then goes full screen if the ini file asks for it.
        /// </summary>
        private Boolean _canUseFullScreen;

        #region Properties

        /// <summary>
        /// Static, so a single flag is shared by every form instance rather than one per dialog.
        /// </summary>
        public static bool changedContent = false;
        public Window ParentForm
        {
            get
            {
                return this._parent;
            }
        }
        public Fixed MainFixed { get; set; }
        public VBox MainVBox { get; set; }
        public uint FormBorderWidth
        {
            get { return _formBorderWidth; }
            set
            {
                this._formBorderWidth = value;
            }
        }
        public uint MainVBoxBorderWidth
        {
            get { return _mainVboxBorderWidth; }
            set
            {
                this._mainVboxBorderWidth = value;
            }
        }
        public int MainVBoxSpacing
        {
            get { return _mainVboxSpacing; }
            set
            {
                this._mainVboxSpacing = value;
            }
        }
        public Label FormLabelTitle { get; set; }
        public HBox FormHBoxTitle { get; set; }
        public VBox Content { get; set; }
        public HBox ContentButtons { get; set; }
        public HBox FormHBoxButtons { get; set; }
        public XDctrButtonWT FormButtonKeyboard { get; set; }
        public XDctrButtonWT FormButtonExit { get; set; }
        public XDctrButtonWT FormButtonOK { get; set; }
        public XDctrButtonWT FormButtonSave { get; set; }
        public XDctrButtonWT FormButtonDelete { get; set; }
        public XDctrButtonWT FormButtonNew { get; set; }
        public XDctrButtonWT FormButtonBack { get; set; }
        public XDctrButtonWT FormButtonNext { get; set; }
        public XDctrButtonWT FormButtonFinish { get; set; }
        public MessageDG.MessageResponse Response { get; set; }
        #endregion Properties

        public enum FormType
        {
            OkCancelForm,
            DbObjectForm,
            ExitOnlyForm,
            WizardForm,
            EmptyForm
        }

        public enum DataGridColumnAlignment
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Creates widgets and wires button handlers but packs nothing until Initialize runs, so
        /// subclasses can adjust these widgets in between; a button object replaced through its
        /// property does not receive the handler wired here.
        /// </summary>
        public CommonFormUI(Window parentForm, int formWidth, int formHeight, String formName, String formTitle = "")
        {
            this._commondFormUtils = new CommonUIUtils(this);
            this._parent = parentForm;

            // The check runs on the unscaled arguments, so a 1024 x 768 form qualifies whatever
            // the screen scaling, while a 1024 x 700 form does not.
            if (formWidth == 1024 && formHeight == 768)
                this._canUseFullScreen = true;

            // From here on the form size is kept only in scaled pixels; the design size passed in
            // is not stored.
            this._formWidth = ViewUtils.scale(formWidth);
            this._formHeight = ViewUtils.scaleHeight(formHeight);
            this._formName = formName;
            this._formTitle = formTitle;

            this.MainFixed = new Fixed();
            this.MainVBox = new VBox();
            this.FormHBoxTitle = new HBox();
            this.FormLabelTitle = new Label(this._formTitle);
            this.Content = new VBox();
            this.FormHBoxButtons = new HBox();
            this.ContentButtons = new HBox();

            // Built through the helper, so the helper must already exist, which is why it is the
            // first thing the constructor creates.
            this.FormButtonKeyboard = this._commondFormUtils.GetNewKeyboardButton();
            this.FormButtonExit = new XDctrButtonWT(ButtonType.Exit);
            this.FormButtonOK = new XDctrButtonWT(ButtonType.Ok);
            this.FormButtonSave = new XDctrButtonWT(ButtonType.Save);
            this.FormButtonDelete = new XDctrButtonWT(ButtonType.Delete);
            this.FormButtonNew = new XDctrButtonWT(ButtonType.New);
            this.FormButtonBack = new XDctrButtonWT();
            this.FormButtonBack.Text = "< Anterior";
            this.FormButtonNext = new XDctrButtonWT();
            this.FormButtonNext.Text = "Seguinte >";
            this.FormButtonFinish = new XDctrButtonWT();
            this.FormButtonFinish.Text = "Finalizar";

            // Each click goes to a virtual method, so subclasses change behaviour by overriding
            // the handler; by default only Exit and Keyboard do anything.
            this.FormButtonExit.Clicked += this.FormButtonExit_Clicked;
            this.FormButtonOK.Clicked += this.FormButtonOK_Clicked;
            this.FormButtonSave.Clicked += this.FormButtonSave_Clicked;
            this.FormButtonDelete.Clicked += this.FormButtonDelete_Clicked;
            this.FormButtonNew.Clicked += this.FormButtonNew_Clicked;
            this.FormButtonBack.Clicked += this.FormButtonBack_Clicked;
            this.FormButtonNext.Clicked += this.FormButtonNext_Clicked;
            this.FormButtonFinish.Clicked += this.FormButtonFinish_Clicked;
            this.FormButtonKeyboard.Clicked += this.FormButtonKeyboard_Clicked;
        }

        #region Virtual methods
        /// <summary>
        /// Builds the layout in a fixed order: window settings, title, content, buttons. Each step
        /// packs into MainVBox from the top, so this order is the vertical order on screen. Call it
        /// once; calling it again packs the same widgets a second time.
        /// </summary>
        /// <param name="withScroll">The content scrolls inside the form when it is taller than the form.</param>
        /// <param name="noSubBox">The content box is packed straight into the form's box, as this layout always does.</param>
        /// <param name="wideEntry">The entries keep their standard widths (false), as this layout always does.</param>
        public virtual void Initialize(FormType formType = FormType.OkCancelForm, Boolean withKeyboardButton = true, Boolean withScroll = false, Boolean noSubBox = true, Boolean wideEntry = false)
        {
            this._hasKeyboardButton = withKeyboardButton;
            this._withScroll = withScroll;

            this.InitializeForm();
            this.InitializeTitle(formType);
            this.InitializeMainContent(formType);
            this.InitializeButtons(formType);
        }

        /// <summary>
        /// Sets the window properties and builds the MainFixed and MainVBox frame that the later
        /// Initialize steps pack into, so it must run before them.
        /// </summary>
        public virtual void InitializeForm()
        {
            this.Name = this._formName;
            this.Title = this._formTitle;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            // With no parent the dialog is centred on the screen, and TransientFor below is set to
            // that same null parent.
            if (this._parent != null)
                this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            else
                this.WindowPosition = Gtk.WindowPosition.Center;

            this.Modal = true;
            // Undecorated and not resizable, so the window manager draws no title bar or close
            // button around the form.
            this.Decorated = false;
            this.BorderWidth = this._formBorderWidth;
            this.Resizable = false;
            this.AllowGrow = false;
            this.TransientFor = this._parent;

            this.WidthRequest = this._formWidth;
            this.HeightRequest = this._formHeight;

            // The background is drawn on MainFixed at the full scaled size, which is why
            // MainFixed, not the dialog itself, wraps all content.
            SkinUtilsUI.Background.SetFixedBackgroundColor(this.MainFixed, this._formWidth, this._formHeight);

            // The dialog's own VBox holds only MainFixed; every other widget hangs off MainVBox
            // inside it.
            this.VBox.Add(this.MainFixed);

            this.MainVBox.Spacing = this._mainVboxSpacing;
            this.MainVBox.BorderWidth = this._mainVboxBorderWidth;
            this.MainVBox.HeightRequest = this._formHeight;
            // Four pixels narrower than the form, so a scaled width of 800 gives a 796-pixel box,
            // while the height request is the full form height.
            this.MainVBox.WidthRequest = this._formWidth - 4;

            // Put at the top-left corner of the fixed container, so its own size requests decide
            // how much of the form it covers.
            this.MainFixed.Put(this.MainVBox, 0, 0);

            // Both conditions are needed: the form must be 1024 x 768 at construction, and the ini
            // screen mode, upper-cased before comparing, must read FULLSCREEN.
            if (this._canUseFullScreen)
                if (IniFile.ScreenMode.ToUpper() == "FULLSCREEN")
                    this.Fullscreen();
        }

        public virtual void InitializeTitle(FormType formType)
        {
            SkinUtilsUI.Font.SetLabelFont(this.FormLabelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            this.FormLabelTitle.Xalign = 0.5f;

            // The label always goes into the title row, even when that row is never shown.
            this.FormHBoxTitle.PackStart(this.FormLabelTitle, true, true, 6);

            // The row and separator are added only for a non-empty label text on a form other than
            // EmptyForm. Because the label's current text is what gets checked, setting
            // FormLabelTitle's text before Initialize shows a title even when the constructor got
            // an empty one.
            if (!String.IsNullOrEmpty(this.FormLabelTitle.LabelProp) && formType != FormType.EmptyForm)
            {
                this.MainVBox.PackStart(this.FormHBoxTitle, false, true, 6);
                this.MainVBox.PackStart(new HSeparator(), false, true, 6);
            }
        }

        public virtual void InitializeMainContent(FormType formType)
        {
            // When scrolling is on, the content scrolls only vertically, and AddWithViewport wraps
            // the VBox in a viewport because a VBox cannot scroll by itself. Both branches pack
            // with expand and fill, so the content takes all the height that the title and buttons
            // leave over.
            if (this._withScroll)
            {
                ScrolledWindow scrolledWindow = new ScrolledWindow { Name = "ScroolBarLarge", ShadowType = ShadowType.None };
                scrolledWindow.SetPolicy(PolicyType.Never, PolicyType.Automatic);
                scrolledWindow.AddWithViewport(this.Content);
                this.MainVBox.PackStart(scrolledWindow, true, true, 0);
            }
            else
                this.MainVBox.PackStart(this.Content, true, true, 0);
        }

        public virtual void InitializeButtons(FormType formType)
        {
            // When wanted, the keyboard button is packed first, so it sits at the far left of the
            // row for every form type.
            if (this._hasKeyboardButton)
                this.FormHBoxButtons.PackStart(this.FormButtonKeyboard, false, false, 0);

            // ContentButtons is packed with expand and fill in each row that holds it, so it takes
            // the spare width and pushes the standard buttons after it to the right edge;
            // subclasses can put their own buttons inside it.
            if (formType == FormType.OkCancelForm)
            {
                this.FormHBoxButtons.PackStart(this.ContentButtons, true, true, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonExit, false, false, 6);
                this.FormHBoxButtons.PackStart(this.FormButtonOK, false, false, 0);
            }
            else if (formType == FormType.DbObjectForm)
            {
                // New sits to the left of the spare space, and Delete, Exit and Save follow to its
                // right, in that order.
                this.FormHBoxButtons.PackStart(this.FormButtonNew, false, false, 6);
                this.FormHBoxButtons.PackStart(this.ContentButtons, true, true, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonDelete, false, false, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonExit, false, false, 6);
                this.FormHBoxButtons.PackStart(this.FormButtonSave, false, false, 0);
            }
            else if (formType == FormType.ExitOnlyForm)
            {
                this.FormHBoxButtons.PackStart(this.ContentButtons, true, true, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonExit, false, false, 0);
            }
            else if (formType == FormType.WizardForm)
            {
                // After the spare space the row runs Back, Next, Finish, Exit; the three wizard
                // handlers do nothing unless overridden.
                this.FormHBoxButtons.PackStart(this.ContentButtons, true, true, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonBack, false, false, 6);
                this.FormHBoxButtons.PackStart(this.FormButtonNext, false, false, 0);
                this.FormHBoxButtons.PackStart(this.FormButtonFinish, false, false, 6);
                this.FormHBoxButtons.PackStart(this.FormButtonExit, false, false, 0);
            }

            // EmptyForm gets neither this button row nor a title, which leaves MainVBox holding
            // only the content.
            if (formType != FormType.EmptyForm)
                this.MainVBox.PackStart(this.FormHBoxButtons, false, false, 6);
        }
        #endregion Virtual methods

        #region Elements creation
        public Label GetNewLabel(String text = "", int width = -1, float xAlign = 0.0f, Boolean hasSkin = true, SkinUtilsUI.Font.FontSize fontSize = SkinUtilsUI.Font.FontSize.Paragraph1)
        {
            return this._commondFormUtils.GetNewLabel(text, width, xAlign, hasSkin, fontSize);
        }

        /// <summary>A skinned label of the standard width, placed by halign and in bold when asked.</summary>
        public Label GetNewLabel(String text, float halign, Boolean bold, SkinUtilsUI.Font.FontSize fontSize = SkinUtilsUI.Font.FontSize.Paragraph1)
        {
            // Created unskinned, then styled by SetLabelFont with the requested weight and size.
            Label label = this._commondFormUtils.GetNewLabel(text, -1, halign, false);
            SkinUtilsUI.Font.SetLabelFont(label, bold, fontSize);
            return label;
        }

        /// <summary>
        /// Hands back the same entry so the call can be chained, and a null entry comes back
        /// unchanged. Nothing is attached when the setting is off. Each call adds another pair of
        /// handlers, so calling it twice on one entry runs the keyboard handler twice per focus.
        /// </summary>
        public Entry SetEntryKeyboard(Entry entry)
        {
            if (entry != null)
                if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
                {
                    // Gaining focus runs the keyboard handler as if its button were clicked, with
                    // a null button; the handler finds the field through the dialog's Focus.
                    entry.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                    {
                        this.FormButtonKeyboard_Clicked(null);
                    };

                    // Losing focus clears the dialog's focus widget, so a later keyboard click
                    // finds no focused widget and does nothing until a field gains focus again.
                    entry.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                    {
                        this.Focus = null;
                    };
                }

            return entry;
        }

        public EntryXD GetNewEntryInt(int currentValue = 0, Boolean allowNegative = false, int width = -1, Boolean hasFrame = true)
        {
            EntryXD entry = this._commondFormUtils.GetNewEntryInt(currentValue, allowNegative, width, hasFrame);
            // Same focus wiring as SetEntryKeyboard, repeated inline; when the entry's Format is
            // not Text, the keyboard handler shows the numeric pad instead of the text keyboard.
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                entry.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                {
                    this.FormButtonKeyboard_Clicked(null);
                };

                entry.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                {
                    this.Focus = null;
                };
            }
            return entry;
        }

        public EntryXD GetNewEntryDecimal(decimal currentValue = 0, Boolean allowNegative = false, int width = -1, Boolean hasFrame = true)
        {
            EntryXD entry = this._commondFormUtils.GetNewEntryDecimal(currentValue, allowNegative, width, hasFrame);
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                entry.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                {
                    this.FormButtonKeyboard_Clicked(null);
                };

                entry.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                {
                    this.Focus = null;
                };
            }
            return entry;
        }

        public EntryXD GetNewEntryText(String currentValue = "", int width = -1, int maxLength = 100, Boolean hasFrame = true, Boolean editable = true)
        {
            EntryXD entry = this._commondFormUtils.GetNewEntryText(currentValue, width, maxLength, hasFrame);
            // Editability is set after creation because the helper takes no such argument; a
            // read-only entry still gets the keyboard focus handlers when the setting is on.
            entry.IsEditable = editable;
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                entry.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                {
                    this.FormButtonKeyboard_Clicked(null);
                };

                entry.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                {
                    this.Focus = null;
                };
            }
            return entry;
        }

        public TextView GetNewEntryTextMultiLine(String currentValue = "", int width = -1, int height = -1, int maxLength = 500, Boolean hasFrame = true)
        {
            // Gets the same focus wiring, and the keyboard handler matches a focused TextView only
            // when its runtime type is exactly TextView.
            TextView entry = this._commondFormUtils.GetNewEntryTextMultiLine(currentValue, width, height, maxLength, hasFrame);
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                entry.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                {
                    this.FormButtonKeyboard_Clicked(null);
                };

                entry.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                {
                    this.Focus = null;
                };
            }
            return entry;
        }

        public ComboBox GetNewCombo(int width = -1, Boolean hasFrame = true)
        {
            // A combo without an entry gets no keyboard wiring, unlike GetNewComboEntry below.
            return this._commondFormUtils.GetNewCombo(width, hasFrame);
        }

        public ComboBoxEntry GetNewComboEntry(int width = -1, Boolean hasFrame = true)
        {
            ComboBoxEntry combo = this._commondFormUtils.GetNewComboEntry(width, hasFrame);
            if (RalnoRa.Utils.IniFile.TerminalConfiguration.TerminalMisc.AutoShowVirtualKeyboard)
            {
                combo.FocusInEvent += delegate (object a, Gtk.FocusInEventArgs b)
                {
                    this.FormButtonKeyboard_Clicked(null);
                };

                combo.FocusOutEvent += delegate (object a, Gtk.FocusOutEventArgs b)
                {
                    this.Focus = null;
                };
            }
            return combo;
        }

        public ComboBoxXD GetNewComboXD(int width = -1, params String[] content)
        {
            return this._commondFormUtils.GetNewComboXD(width, content);
        }

        public ComboBoxXD GetNewComboXD(int width, List<Node> content)
        {
            return this._commondFormUtils.GetNewComboXD(width, content);
        }

        /// <summary>A row for a paragraph of the form: a box laid out left to right.</summary>
        public HBox GetNewHBox()
        {
            // Spacing is read from MainVBoxSpacing at the time of the call, so changing that
            // property later does not affect boxes already made.
            return new HBox(false, MainVBoxSpacing);
        }

        /// <summary>A column for the lines of the form: a box laid out top to bottom.</summary>
        public VBox GetNewVBox()
        {
            return new VBox(false, MainVBoxSpacing);
        }

        public CheckButton GetNewCheckBox(String text = "", int width = -1, Boolean hasSkin = true, Boolean isActive = false)
        {
            return this._commondFormUtils.GetNewCheckBox(text, width, hasSkin, isActive);
        }

        public RadioButton GetNewRadioButton(String text = "", int width = -1, Boolean hasSkin = true, Boolean isActive = false, GLib.SList group = null)
        {
            return this._commondFormUtils.GetNewRadioButton(text, width, hasSkin, isActive, group);
        }

        public XDctrButtonWT GetNewButton(String text = "", int width = -1, ButtonType buttonType = ButtonType.Default)
        {
            return this._commondFormUtils.GetNewButton(text, width, -1, buttonType);
        }

        public XDctrButtonWT GetNewButton(String text, int width, int height, ButtonType buttonType)
        {
            return this._commondFormUtils.GetNewButton(text, width, height, buttonType);
        }

        public XDctrDateCalendarWT GetNewDateCalendar(DateTime date, int width = -1)
        {
            return this._commondFormUtils.GetNewDateCalendar(date, width);
        }

        public XDctrDateTimeWT GetNewDateTimeWT(DateTime dateTime, Boolean showSeconds = false, int width = -1)
        {
            return this._commondFormUtils.GetNewDateTimeWT(dateTime, showSeconds, width);
        }

        public HourPickerXD GetNewTimeWT(DateTime time, int width = -1)
        {
            return this._commondFormUtils.GetNewTimeWT(time, width);
        }

        public Frame GetNewFrame(String title = "", SkinUtilsUI.Font.FontSize fontSize = SkinUtilsUI.Font.FontSize.H2)
        {
            Frame frame = new Frame(title);
            // The frame's first child is taken as its title label and given the font.
            SkinUtilsUI.Font.SetLabelFont(frame.Children[0] as Label, false, fontSize);
            return frame;
        }

        public NotebookXD GetNewNotebook()
        {
            NotebookXD notebook = new NotebookXD();

            return notebook;
        }

        public ColorButton GetNewColorButton(int width = -1, int height = -1)
        {
            ColorButton colorButton = new ColorButton();

            // Negative sizes, including the default -1, keep GTK's natural size, while zero is
            // applied as given.
            if (width >= 0)
                colorButton.WidthRequest = width;

            if (height >= 0)
                colorButton.HeightRequest = height;

            return colorButton;
        }

        public FontButton GetNewFontButton(string currentFont = "", int width = -1, int height = -1)
        {
            // The font name goes to the constructor and, when non-empty, is set again through
            // SetFontName.
            FontButton fontButton = new FontButton(currentFont);

            if (!string.IsNullOrEmpty(currentFont))
                fontButton.SetFontName(currentFont);

            if (width >= 0)
                fontButton.WidthRequest = width;

            if (height >= 0)
                fontButton.HeightRequest = height;

            return fontButton;
        }

        public DataGridList<T> GetNewDataGrid<T>(List<T> list, params string[] values)
        {
            // The column strings are passed on as they are, unlike GetNewGridView below, which
            // parses them itself.
            return new DataGridList<T>(list, values);
        }

        /// <summary>
        /// Each string holds four comma-separated parts, as GetDataGridColumnDefinition writes
        /// them: caption, field name, alignment name, fixed width. For example,
        /// "Price,UnitPrice,right,80" gives a right-aligned column 80 wide, captioned Price and
        /// bound to UnitPrice.
        /// </summary>
        public XDctrGridView<T> GetNewGridView<T>(List<T> list, params string[] values)
        {
            List<XDctrGridViewColumn.Settings> columns = new List<XDctrGridViewColumn.Settings>();

            foreach (string value in values)
            {
                // Empty parts are dropped, so an empty caption leaves three parts and reading
                // index 3 throws, and a caption containing a comma shifts every later field. An
                // alignment other than left, center or right makes Enum.Parse throw, and a
                // non-numeric width makes Convert.ToInt32 throw.
                String[] columnDef = value.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                // Enum.Parse here ignores case, since GetDataGridColumnDefinition writes the
                // name in lower case ("right").
                DataGridColumnAlignment alignment = (DataGridColumnAlignment)Enum.Parse(typeof(DataGridColumnAlignment), columnDef[2], true);
                XDctrGridViewColumn.HAlignment hAlignment;

                switch (alignment)
                {
                    case DataGridColumnAlignment.Left:
                        hAlignment = XDctrGridViewColumn.HAlignment.left;
                        break;
                    case DataGridColumnAlignment.Center:
                        hAlignment = XDctrGridViewColumn.HAlignment.center;
                        break;
                    case DataGridColumnAlignment.Right:
                        hAlignment = XDctrGridViewColumn.HAlignment.right;
                        break;
                    default:
                        hAlignment = XDctrGridViewColumn.HAlignment.none;
                        break;
                }

                // The field name goes to the settings constructor, and the two boolean flags are
                // the same for every column built from strings.
                columns.Add(new XDctrGridViewColumn.Settings(columnDef[1], true, false)
                {
                    Caption = columnDef[0],
                    HorizontalAlignment = hAlignment,
                    FixedWidth = Convert.ToInt32(columnDef[3])
                });
            }

            return new XDctrGridView<T>(list, viewColumnSettingList: columns);
        }

        public XDctrGridView<T> GetNewGridView<T>(List<T> list, List<XDctrGridViewColumn.Settings> columns = null)
        {
            // A null column list is handed to the grid unchanged.
            return new XDctrGridView<T>(list, viewColumnSettingList: columns);
        }

        /// <summary>
        /// Builds the string that GetNewGridView parses, so ("Qty", "Quantity", Right, 60) gives
        /// "Qty,Quantity,right,60". Nothing is escaped, so a comma inside the title or field name
        /// becomes a separator when the string is parsed.
        /// </summary>
        public String GetDataGridColumnDefinition(String title, String fieldName, DataGridColumnAlignment align, int size)
        {
            String columns = String.Format("{0},{1},{2},{3}",
                title, fieldName, align.ToString("F").ToLower(), size);

            return columns;
        }
        #endregion Elements creation

        #region Ask for value
        /// <summary>
        /// A null or empty title is replaced by a translated default, and alphanumeric input stays
        /// off unless requested, which the Ask methods below never do.
        /// </summary>
        private XDctrNumericKeyboardWT CreateKeyboard(String title = "", Boolean canUseAlphanumeric = false)
        {
            if (String.IsNullOrEmpty(title))
                title = Localization.Language.Translate(32031); // "Moeda" (currency)

            XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, title, canUseAlphanumeric);

            return keyboard;
        }

        /// <summary>
        /// Each Ask method builds a fresh keyboard and returns the value from the matching Run
        /// variant for int, double or decimal.
        /// </summary>
        public int AskIntValue(String title = "")
        {
            XDctrNumericKeyboardWT keyboard = this.CreateKeyboard(title);

            return keyboard.RunInt();
        }

        public double AskDoubleValue(String title = "")
        {
            XDctrNumericKeyboardWT keyboard = this.CreateKeyboard(title);

            return keyboard.Run();
        }

        public decimal AskDecimalValue(String title = "")
        {
            XDctrNumericKeyboardWT keyboard = this.CreateKeyboard(title);

            return keyboard.RunDecimal();
        }
        #endregion Ask for value

        #region Events
        /// <summary>
        /// Destroys the dialog, so an override that skips the base call keeps the form open when
        /// Exit is clicked.
        /// </summary>
        public virtual void FormButtonExit_Clicked(XDctrButtonWT button)
        {
            Destroy();
        }

        /// <summary>
        /// These handlers are empty so that forms using the buttons override them; the argument is
        /// the clicked button.
        /// </summary>
        public virtual void FormButtonOK_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonSave_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonDelete_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonNew_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonBack_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonNext_Clicked(XDctrButtonWT button)
        {
        }

        public virtual void FormButtonFinish_Clicked(XDctrButtonWT button)
        {
        }

        /// <summary>
        /// Acts on the dialog's focus widget, chosen by its exact runtime type, so a subclass of
        /// these widget types other than EntryXD matches no branch and nothing happens. A null
        /// Focus also does nothing.
        /// </summary>
        public virtual void FormButtonKeyboard_Clicked(XDctrButtonWT button)
        {
            if (this.Focus != null)
            {
                KeyboardWT keyboard = null;

                if (this.Focus.GetType() == typeof(EntryXD))
                {
                    EntryXD entryXD = this.Focus as EntryXD;
                    // A Text-format EntryXD gets the full keyboard, which edits the entry through
                    // the ref argument; any other format gets the numeric pad.
                    if (entryXD.Format == EntryXD.FormatType.Text)
                    {
                        EntryXD entryKeyb = this.Focus as EntryXD;
                        keyboard = new KeyboardWT(this, ref entryKeyb);
                    }
                    else
                    {
                        XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "");
                        // The pad's double result is cast to decimal and written as text.
                        // Keyboard_OnEnterKeyPress is then called directly, because no keyboard
                        // object is kept here to raise it.
                        decimal value = (decimal)numKeyboard.Run();
                        entryXD.Text = value.ToString();
                        this.Keyboard_OnEnterKeyPress();
                    }
                }
                else if (this.Focus.GetType() == typeof(TextView))
                {
                    TextView textView = this.Focus as TextView;
                    // The multi-line keyboard is created with an extra true flag and made modal,
                    // unlike the single-line entry keyboards.
                    keyboard = new KeyboardWT(this, ref textView, true);
                    keyboard.Modal = true;
                }
                else if (this.Focus.GetType() == typeof(Entry))
                {
                    Entry entry = this.Focus as Entry;
                    keyboard = new KeyboardWT(this, ref entry);
                }
                else if (this.Focus.GetType() == typeof(SpinButton))
                {
                    // The spin button takes the pad's value directly, and no enter notification
                    // follows on this path.
                    SpinButton spinButton = this.Focus as SpinButton;
                    XDctrNumericKeyboardWT numKeyboard = new XDctrNumericKeyboardWT(this, "");
                    double iSpinValue = numKeyboard.Run();
                    spinButton.Value = iSpinValue;
                }

                //Attach keyboard events
                if (keyboard != null)
                {
                    // Only the full text keyboards raise OnEnterKeyPress; of the numeric branches,
                    // the EntryXD one calls the handler itself and the SpinButton one does not
                    // call it.
                    keyboard.OnEnterKeyPress += this.Keyboard_OnEnterKeyPress;
                }
            }
        }

        /// <summary>
        /// Runs once a keyboard has finished entering a value; it is empty by default, so forms
        /// override it to react to the new value.
        /// </summary>
        public virtual void Keyboard_OnEnterKeyPress()
        {
        }
        #endregion Events
    }
}
