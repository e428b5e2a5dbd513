/*
 * Provides an editor panel for a button's look (text, text alignment, font, colour, background
 * picture, icon and icon alignment) with a live preview button drawn from the same values. A
 * private DisplaySettings object is the state every method shares. Each widget handler compares
 * the new value with it, raises the changed flag when they differ, stores the value and rebuilds
 * the preview. ReloadAlignmentCombosAndFont copies the settings back into the widgets, so the
 * settings must exist before the widgets are built. Callers load values through the
 * SetDisplaySettings overloads, which clear the flag, and read a copy back through
 * GetDisplaySetting. The two add buttons copy a picked file into the user folders and list it both
 * here and in the shared static combos.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Image = Gtk.Image;
using Window = Gtk.Window;

namespace XRest
{
    public class ButtonConfigWT : BinContainer
    {
        /// <summary>
        /// The combos of the buttons' images and backgrounds, built once by the main window and shared
        /// by the button editors (ComboButtonImage and ComboButtonBackground are these).
        /// </summary>
        public static CustomComboBoxCC ComboButtonImage;
        public static CustomComboBoxCC ComboButtonBackground;

        /// <summary>
        /// Owner window for the image picker and for the error dialogs raised by the two add
        /// buttons.
        /// </summary>
        private Window _parentWindow;
        /// <summary>
        /// Holds only the preview button; LoadButtonPreview removes and destroys the old one before
        /// packing a new one here.
        /// </summary>
        private HBox _previewHBox;
        private CustomButtonCC _buttonPreview;
        private Entry _entryText;
        private ComboBox _comboboxAlign;
        private FontButton _fontButton;
        private ColorButton _colorButton;
        private CustomComboBoxCC _comboButtonBackground;
        private XDctrButtonWT _buttonAddButtonBackgroundImage;
        private CustomComboBoxCC _comboButtonImage;
        private XDctrButtonWT _buttonAddImage;
        private ComboBox _comboboxImageAlign;
        /// <summary>
        /// Set to true only by the change handlers, and only when the new value differs from the
        /// stored one; both SetDisplaySettings overloads clear it.
        /// </summary>
        private bool _settingsHasChanged;
        /// <summary>
        /// Working copy being edited. ResetSettings replaces it with a new object, and
        /// SetDisplaySettings replaces it with a clone of the caller's object.
        /// </summary>
        private DisplaySettings _displaySettings;

        public Entry EntryText
        {
            get
            {
                return _entryText;
            }
            // The setter only swaps the field. The new Entry is not packed into the layout or
            // wired to OnTextChanged, yet later reads and writes in this class go to it.
            set
            {
                _entryText = value;
            }
        }
        
        public bool SettingsHasChanged
        {
            get
            {
                return _settingsHasChanged;
            }
        }

        /// <summary>
        /// ResetSettings must run first because Build draws the preview and fills the widgets from
        /// _displaySettings. Inside Build, ReloadAlignmentCombosAndFont runs before the two
        /// alignment combos receive their entries, so the final call here is what selects the
        /// stored alignments.
        /// </summary>
        public ButtonConfigWT(Window parentwindow, Type displaySettingType)
        {
            ResetSettings(displaySettingType, null);
            Build(parentwindow);
            ReloadAlignmentCombosAndFont();
        }

        /// <summary>
        /// The supplied settings are applied through SetDisplaySettings after the chained
        /// constructor has built everything, so the widgets and preview show a copy of them.
        /// </summary>
        public ButtonConfigWT(Window parentWindow, Type displaySettingType, DisplaySettings displaySettings) :
            this(parentWindow, displaySettingType)
        {
            SetDisplaySettings(displaySettings);
        }

        /// <summary>
        /// Lays out three columns from left to right: the preview; text, text alignment, font and
        /// colour; then background, icon and icon alignment. Combos are filled and the preview is
        /// drawn before any handler is attached, so the loading steps reach no handler. After that,
        /// every edit ends in LoadButtonPreview.
        /// </summary>
        private void Build(Window parentWindow)
        {
            _parentWindow = parentWindow;
            VBox _vboxMain = new VBox();
            VBox _vboxRight = new VBox();

            HBox hboxContainer = new HBox();
            _previewHBox = new HBox();
            VBox _vboxPreview = new VBox();
            _vboxPreview.PackStart(_previewHBox, true, false, 0);

            hboxContainer.PackStart(_vboxPreview, false, true, 2);
            hboxContainer.PackStart(_vboxMain, false, true, 2);
            hboxContainer.PackStart(_vboxRight, false, true, 2);

            HBox _hbox = new HBox();

            Label _labelText = new Label(Language.Translate(2103));
            _labelText.Xalign = 0;
            _labelText.WidthRequest = 80;
            _entryText = new Entry();
            _entryText.Xalign = 0;
            _entryText.WidthRequest = 220;
            _entryText.HeightRequest = 40;

            _hbox.PackStart(_labelText, false, false, 2);
            _hbox.PackStart(_entryText, false, false, 2);
            _vboxMain.PackStart(_hbox, false, false, 2);

            _hbox = new HBox();

            Label _labelAlign = new Label(Language.Translate(2106));
            _labelAlign.Xalign = 0;
            _labelAlign.WidthRequest = 80;
            _comboboxAlign = ComboBox.NewText();
            _comboboxAlign.WidthRequest = 220;
            _comboboxAlign.HeightRequest = 40;

            _hbox.PackStart(_labelAlign, false, false, 2);
            _hbox.PackStart(_comboboxAlign, false, false, 2);
            _vboxMain.PackStart(_hbox, false, false, 2);

            _hbox = new HBox();

            Label _labelFont = new Label(Language.Translate(2107));
            _labelFont.Xalign = 0;
            _labelFont.WidthRequest = 80;
            _fontButton = new FontButton();
            _fontButton.HeightRequest = 40;
            _fontButton.WidthRequest = 160;
            _colorButton = new ColorButton();
            _colorButton.WidthRequest = 50;
            _colorButton.HeightRequest = 40;

            _hbox.PackStart(_labelFont, false, false, 2);
            _hbox.PackStart(_fontButton, false, false, 2);
            _hbox.PackStart(_colorButton, false, false, 2);
            _vboxMain.PackStart(_hbox, false, false, 2);

            _hbox = new HBox();

            Label _labelButton = new Label(Language.Translate(2104));
            _labelButton.Xalign = 0;
            _labelButton.WidthRequest = 80;
            // Transparent picture scaled to 40, used for the "[ Select ]" placeholder that takes
            // index 0 in both picture combos.
            Gdk.Pixbuf emptyPixbuf = Function.GetPixbufFromDictionary(Constant.PathStyleImageColor + "transparent.png", ViewUtils.scale(40), ViewUtils.scaleHeight(40));

            _buttonAddButtonBackgroundImage = new XDctrButtonWT(ButtonType.AddImage);
            _buttonAddButtonBackgroundImage.Text = string.Empty;
            _buttonAddButtonBackgroundImage.WidthRequest = 50;
            _buttonAddButtonBackgroundImage.HeightRequest = 40;
            _buttonAddButtonBackgroundImage.Clicked += OnButtonAddColorClicked;
            _comboButtonBackground = new CustomComboBoxCC();
            _comboButtonBackground.AddItem(emptyPixbuf, "[ Select ]", 0);
            _comboButtonBackground.WidthRequest = 160;
            _hbox.PackStart(_labelButton, false, false, 2);
            _hbox.PackStart(_comboButtonBackground, false, false, 2);
            _hbox.PackStart(_buttonAddButtonBackgroundImage, false, false, 2);
            _vboxRight.PackStart(_hbox, false, false, 2);

            _hbox = new HBox();

            Label _labelImage = new Label(Language.Translate(2105));
            _labelImage.Xalign = 0;
            _labelImage.WidthRequest = 80;
            _comboButtonImage = new CustomComboBoxCC();
            _comboButtonImage.AddItem(emptyPixbuf, "[ Select ]", 0);
            _comboButtonImage.WidthRequest = 160;

            _buttonAddImage = new XDctrButtonWT(ButtonType.AddImage);
            _buttonAddImage.Text = string.Empty;
            _buttonAddImage.WidthRequest = 50;
            _buttonAddImage.HeightRequest = 40;
            _buttonAddImage.Clicked += OnButtonAddImageClicked;

            _hbox.PackStart(_labelImage, false, false, 2);
            _hbox.PackStart(_comboButtonImage, false, false, 2);
            _hbox.PackStart(_buttonAddImage, false, false, 2);
            _vboxRight.PackStart(_hbox, false, false, 2);

            _hbox = new HBox();

            Label _labelButtonAlign = new Label(Language.Translate(2106));
            _labelButtonAlign.Xalign = 0;
            _labelButtonAlign.WidthRequest = 80;
            _comboboxImageAlign = ComboBox.NewText();
            _comboboxImageAlign.HeightRequest = 40;
            _comboboxImageAlign.WidthRequest = 220;

            _hbox.PackStart(_labelButtonAlign, false, false, 2);
            _hbox.PackStart(_comboboxImageAlign, false, false, 2);
            _vboxRight.PackStart(_hbox, false, false, 2);

            LoadComboInFragments();
            LoadComboBoxAlign();
            LoadButtonPreview();

            // Text is read on each key release and again on focus loss, so text that changed
            // without a key release still reaches the settings when the entry is left.
            _entryText.KeyReleaseEvent += OnTextChanged;
            _entryText.FocusOutEvent += OnTextChanged;
            _fontButton.FontSet += OnFontButtonFontSet;
            _colorButton.ColorSet += OnColorButtonColorSet;
            _comboboxAlign.Changed += OnComboboxAlignChanged;
            _comboButtonImage.OnComboClickEvent += OnComboboxCcImageChanged;
            _comboButtonBackground.OnComboClickEvent += OnComboboxCcBackgroundChanged;
            _comboboxImageAlign.Changed += OnComboboxImageAlignChanged;

            Add(hboxContainer);
            ShowAll();
        }
        
        /// <summary>
        /// Rebuilds the preview from scratch on every call instead of updating it. The old button
        /// is removed and destroyed, then a new CustomButtonCC gets one text item and one image
        /// item from _displaySettings and is packed into _previewHBox.
        /// </summary>
        private void LoadButtonPreview()
        {
            if (_buttonPreview != null)
            {
                _previewHBox.Remove(_buttonPreview);
                _buttonPreview.Destroy();
            }

            Gdk.Color _backgroundColor;
            Pango.FontDescription _fontDescription;

            // A null or "[ Select ]" background is written back into the settings as
            // "BorderColored", so GetDisplaySetting returns that name afterwards. An empty string
            // is not caught here and falls to the transparent thumbnail below.
            if (_displaySettings.BackgroudImagePath == null || _displaySettings.BackgroudImagePath.Equals("[ Select ]"))
            {
                _displaySettings.BackgroudImagePath = "BorderColored";
            }

            int width = ViewUtils.scale(150);
            int height = ViewUtils.scaleHeight(150);

            // Built from FontColor; it becomes the text item's colour below.
            _backgroundColor = new Gdk.Color();
            _backgroundColor.Red = _displaySettings.FontColor.Red;
            _backgroundColor.Green = _displaySettings.FontColor.Green;
            _backgroundColor.Blue = _displaySettings.FontColor.Blue;
            _fontDescription = Pango.FontDescription.FromString(_displaySettings.Font);

            string pathBackground = string.Empty;

            // A user-added file in PathUserButtons wins over a style file of the same name in
            // PathStyleImageColor. A name found in neither folder gets the transparent picture.
            if (!string.IsNullOrEmpty(_displaySettings.BackgroudImagePath) && !_displaySettings.BackgroudImagePath.Equals("[ Select ]"))
            {
                if (File.Exists(Constant.PathUserButtons + _displaySettings.BackgroudImagePath + ".png"))
                {
                    pathBackground = Constant.PathUserButtons + _displaySettings.BackgroudImagePath + ".png";
                }
                else if (File.Exists(Constant.PathStyleImageColor + _displaySettings.BackgroudImagePath + ".png"))
                {
                    pathBackground = Constant.PathStyleImageColor + _displaySettings.BackgroudImagePath + ".png";
                }
                else
                {
                    pathBackground = Constant.PathStyleImageColor + "transparent.png";
                }
            }
            else
            {
                pathBackground = Constant.PathStyleImageColorThumbs + "transparent.png";
            }

            int buttonWidth = ViewUtils.scale(150);
            int buttonHeight = ViewUtils.scaleHeight(150);
            _buttonPreview = new CustomButtonCC(pathBackground, buttonWidth, buttonHeight, false);
            // Converted by numeric value, so each ButtonContentAlignment becomes the Position with
            // the same underlying number.
            CustomButtonCC.Position positionText = (CustomButtonCC.Position)_displaySettings.FontPosition;
            CustomButtonCC.Position positionImage = (CustomButtonCC.Position)_displaySettings.ImagePosition;

            CustomButtonCC.ItemTextBE itemTextBE = new CustomButtonCC.ItemTextBE(_displaySettings.Text, positionText, false, _fontDescription, _backgroundColor);
            _buttonPreview.AddItemTextBE(itemTextBE);

            string imagePath = string.Empty;

            // The lookup order matches the background one: PathUserItems first, then
            // PathStyleImageIcon. A missing name, "[ Select ]" or an unknown name shows the
            // transparent picture.
            if (!string.IsNullOrEmpty(_displaySettings.ImagePath) && !_displaySettings.ImagePath.Equals("[ Select ]"))
            {
                if (File.Exists(Constant.PathUserItems + _displaySettings.ImagePath + ".png"))
                {
                    imagePath = Constant.PathUserItems + _displaySettings.ImagePath + ".png";
                }
                else if (File.Exists(Constant.PathStyleImageIcon + _displaySettings.ImagePath + ".png"))
                {
                    imagePath = Constant.PathStyleImageIcon + _displaySettings.ImagePath + ".png";
                }
                else
                {
                    imagePath = Constant.PathStyleImageColor + "transparent.png";
                }
            }
            else
            {
                imagePath = Constant.PathStyleImageColor + "transparent.png";
            }

            // width and height start as the scaled 150 box and feed the text crop sizes.
            // GetItemImageOnButtonSize then overwrites both through its out parameters, so from
            // here on they hold the image size computed from the button and text sizes.
            int textWidth = Function.GetCropSizeWidth(width, _displaySettings.Text);
            int textHeight = Function.GetCropSizeHeight(height, _displaySettings.Text);

            ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonWidth, buttonHeight, textWidth, textHeight, out width, out height);

            CustomButtonCC.ItemImageBE itemImageBE = new CustomButtonCC.ItemImageBE(
            imagePath,
            width,
            height,
            positionImage);

            _buttonPreview.AddItemImageBE(itemImageBE, true);

            _previewHBox.PackStart(_buttonPreview, true, false, 2);
            _previewHBox.ShowAll();
        }
        
        /// <summary>
        /// Appends every stored icon and background name to the two picture combos, each at the
        /// current count, so "[ Select ]" stays at index 0. Names are added in reverse of the order
        /// ReadImageFiles returns. The full image is checked in the user folder first and the style
        /// folder second, while the thumbnail is read from the matching thumbs folder. A name with
        /// no full image, or whose thumbnail comes back null, is left out.
        /// </summary>
        private void LoadComboInFragments()
        {
            List<String> _listImageNames = Function.ReadImageFiles(UploadImage.Icon);
            _listImageNames.Reverse();
            List<String> _listBackgroundNames = Function.ReadImageFiles(UploadImage.Color);
            _listBackgroundNames.Reverse();

            Pixbuf pix = null;
            Pixbuf pixBackground = null;

            foreach (string name in _listImageNames)
            {
                if (File.Exists(Constant.PathUserItems + name + ".png"))
                {
                    pix = Function.GetThumbForCombo(Constant.PathUserItemThumbs + name + ".png");
                }
                else if (File.Exists(Constant.PathStyleImageIcon + name + ".png"))
                {
                    pix = Function.GetThumbForCombo(Constant.PathStyleImageIconThumbs + name + ".png");
                }
                else
                {
                    pix = null;
                }

                if (pix != null)
                    _comboButtonImage.AddItem(pix, name, _comboButtonImage.Count());
            }

            foreach (string name in _listBackgroundNames)
            {
                if (File.Exists(Constant.PathUserButtons + name + ".png"))
                {
                    pixBackground = Function.GetThumbForCombo(Constant.PathUserButtonThumbs + name + ".png");
                }
                else if (File.Exists(Constant.PathStyleImageColor + name + ".png"))
                {
                    pixBackground = Function.GetThumbForCombo(Constant.PathStyleImageColorThumbs + name + ".png");
                }
                else
                {
                    pixBackground = null;
                }

                if (pixBackground != null)
                    _comboButtonBackground.AddItem(pixBackground, name, _comboButtonBackground.Count());
            }

            // Selects the stored background and icon now that their names are in the combos; the
            // alignment combos are still empty at this point.
            ReloadAlignmentCombosAndFont();
        }

        /// <summary>
        /// Both combos get the same nine entries in the same order, and that order is the contract
        /// with GetAlignment and GetActivePosition: index 0 is TopLeft through index 8 BottomRight.
        /// Reordering these lines without changing both switch methods would store an alignment
        /// different from the one shown.
        /// </summary>
        private void LoadComboBoxAlign()
        {
            _comboboxAlign.AppendText(Language.Translate(15074));
            _comboboxAlign.AppendText(Language.Translate(15073));
            _comboboxAlign.AppendText(Language.Translate(15072));
            _comboboxAlign.AppendText(Language.Translate(15071));
            _comboboxAlign.AppendText(Language.Translate(15070));
            _comboboxAlign.AppendText(Language.Translate(15069));
            _comboboxAlign.AppendText(Language.Translate(15077));
            _comboboxAlign.AppendText(Language.Translate(15076));
            _comboboxAlign.AppendText(Language.Translate(15075));

            _comboboxImageAlign.AppendText(Language.Translate(15074));
            _comboboxImageAlign.AppendText(Language.Translate(15073));
            _comboboxImageAlign.AppendText(Language.Translate(15072));
            _comboboxImageAlign.AppendText(Language.Translate(15071));
            _comboboxImageAlign.AppendText(Language.Translate(15070));
            _comboboxImageAlign.AppendText(Language.Translate(15069));
            _comboboxImageAlign.AppendText(Language.Translate(15077));
            _comboboxImageAlign.AppendText(Language.Translate(15076));
            _comboboxImageAlign.AppendText(Language.Translate(15075));
        }

        /// <summary>
        /// Every handler below follows one pattern: compare with the stored value, raise
        /// _settingsHasChanged only on a real difference, store the value anyway and rebuild the
        /// preview. The flag is never lowered here, so an edit that later returns to the original
        /// value still leaves it set.
        /// </summary>
        protected void OnTextChanged(object o, EventArgs e)
        {
            if (_displaySettings.Text != _entryText.Text)
            {
                _settingsHasChanged = true;
            }

            _displaySettings.Text = _entryText.Text;
            LoadButtonPreview();
        }

        protected void OnFontButtonFontSet(object sender, EventArgs e)
        {
            if (_displaySettings.Font != _fontButton.FontName)
            {
                _settingsHasChanged = true;
            }

            // Font is kept as the FontButton's name string, the same "family size" form that
            // ResetSettings builds and Pango.FontDescription.FromString parses in
            // LoadButtonPreview.
            _displaySettings.Font = _fontButton.FontName;
            LoadButtonPreview();
        }

        protected void OnColorButtonColorSet(object sender, EventArgs e)
        {
            // This checks the stored colour against the newly picked colour.
            MyColor newColor = new MyColor(_colorButton.Color.Red, _colorButton.Color.Green, _colorButton.Color.Blue, _colorButton.Color.Pixel);
            // Only red, green and blue decide the flag; a different Pixel value alone is stored
            // but does not count as a change.
            if (_displaySettings.FontColor.Red != newColor.Red || _displaySettings.FontColor.Green != newColor.Green || _displaySettings.FontColor.Blue != newColor.Blue)
            {
                _settingsHasChanged = true;
            }

            _displaySettings.FontColor = newColor;
            LoadButtonPreview();
        }

        /// <summary>
        /// text is the combo entry name, which LoadButtonPreview also uses as the file base name.
        /// Picking "[ Select ]" stores that string, and LoadButtonPreview then replaces it with
        /// "BorderColored".
        /// </summary>
        protected void OnComboboxCcBackgroundChanged(string text, int id)
        {
            if (_displaySettings.BackgroudImagePath != text)
            {
                _settingsHasChanged = true;
            }

            _displaySettings.BackgroudImagePath = text;
            LoadButtonPreview();
        }

        protected void OnComboboxCcImageChanged(string text, int id)
        {
            if (_displaySettings.ImagePath != text)
            {
                _settingsHasChanged = true;
            }

            // Picking "[ Select ]" keeps that string in the settings; the preview shows a
            // transparent picture for it.
            _displaySettings.ImagePath = text;
            LoadButtonPreview();
        }

        protected void OnComboboxAlignChanged(object sender, EventArgs e)
        {
            // Active is -1 when nothing is selected. The stored position is then kept, but the
            // preview is still rebuilt.
            if (_comboboxAlign.Active >= 0)
            {
                if (_displaySettings.FontPosition != GetAlignment(_comboboxAlign.Active))
                {
                    _settingsHasChanged = true;
                }

                _displaySettings.FontPosition = GetAlignment(_comboboxAlign.Active);
            }

            LoadButtonPreview();
        }
        
        protected void OnComboboxImageAlignChanged(object sender, EventArgs e)
        {
            if (_comboboxImageAlign.Active >= 0)
            {
                if (_displaySettings.ImagePosition != GetAlignment(_comboboxImageAlign.Active))
                {
                    _settingsHasChanged = true;
                }

                _displaySettings.ImagePosition = GetAlignment(_comboboxImageAlign.Active);
            }

            LoadButtonPreview();
        }

        /// <summary>
        /// Maps a combo index to an alignment row by row: 0 to 2 are top, 3 to 5 centre, 6 to 8
        /// bottom, each from left to right. Any other index, including -1, gives CenterCenter.
        /// Example: index 5 gives CenterRight, the default text position set by ResetSettings.
        /// </summary>
        private ButtonContentAlignment GetAlignment(int position)
        {
            switch (position)
            {
                case 0:
                    return ButtonContentAlignment.TopLeft;
                case 1:
                    return ButtonContentAlignment.TopCenter;
                case 2:
                    return ButtonContentAlignment.TopRight;
                case 3:
                    return ButtonContentAlignment.CenterLeft;
                case 4:
                    return ButtonContentAlignment.CenterCenter;
                case 5:
                    return ButtonContentAlignment.CenterRight;
                case 6:
                    return ButtonContentAlignment.BottomLeft;
                case 7:
                    return ButtonContentAlignment.BottomCenter;
                case 8:
                    return ButtonContentAlignment.BottomRight;
                default:
                    return ButtonContentAlignment.CenterCenter;
            }
        }

        /// <summary>
        /// Inverse of GetAlignment, so GetAlignment(GetActivePosition(a)) returns a for all nine
        /// values. Any other value selects index 4, CenterCenter.
        /// </summary>
        private int GetActivePosition(ButtonContentAlignment alignment)
        {
            switch (alignment)
            {
                case ButtonContentAlignment.TopLeft:
                    return 0;
                case ButtonContentAlignment.TopCenter:
                    return 1;
                case ButtonContentAlignment.TopRight:
                    return 2;
                case ButtonContentAlignment.CenterLeft:
                    return 3;
                case ButtonContentAlignment.CenterCenter:
                    return 4;
                case ButtonContentAlignment.CenterRight:
                    return 5;
                case ButtonContentAlignment.BottomLeft:
                    return 6;
                case ButtonContentAlignment.BottomCenter:
                    return 7;
                case ButtonContentAlignment.BottomRight:
                    return 8;
                default:
                    return 4;
            }
        }

        /// <summary>
        /// Copies a picked picture into PathUserButtons under its cleaned file name with the last
        /// four characters replaced by ".png"; for example, a cleaned name logo.jpg becomes
        /// logo.png. An existing file of that name is not overwritten and an error is shown
        /// instead. After the copy, the thumbnail is read from PathUserButtonThumbs; if it loads,
        /// the name is added to the shared combo and to this panel's combo. The panel's combo is
        /// then set to that name. Any exception is logged and reported.
        /// </summary>
        protected void OnButtonAddColorClicked(XDctrButtonWT sender)
        {
            ImageSelectorDG _imaselect = new ImageSelectorDG(_parentWindow);
            string pathname = _imaselect.GetImagePath();
            string filename = System.IO.Path.GetFileName(pathname);
            string nome = Constant.PathUserButtons + StringUtils.GetClearString(filename);
            nome = nome.Substring(0, nome.Length - 4) + ".png";

            // The picker returned no path, so the method ends without copying.
            if (String.IsNullOrEmpty(pathname))
                return;

            try
            {
                if (!File.Exists(nome))
                {
                    File.Copy(pathname, nome);
                    // Only the copied file is renamed to .png. The combo entry and thumbnail
                    // lookup use the cleaned file name minus four characters, matching the copy.
                    filename = StringUtils.GetClearString(filename);
                    filename = filename.Substring(0, filename.Length - 4);
                    Pixbuf pix = Function.GetThumbForCombo(Constant.PathUserButtonThumbs + filename + ".png");

                    if (pix != null)
                    {
                        // The static combo is shared with other editors, so the new picture
                        // appears there too without a reload.
                        ComboButtonBackground.AddItem(pix, filename, ComboButtonBackground.Count());
                        _comboButtonBackground.AddItem(pix, filename, _comboButtonBackground.Count());
                    }
                    else
                    {
                        MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2304));
                    }

                    _comboButtonBackground.SetPosition(filename);
                }
                else
                {
                    MessageDG.ShowError(_parentWindow, Constant.ApplicationName, Language.Translate(20491));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(_parentWindow, Constant.ApplicationName, Language.Translate(2301));
            }
        }

        /// <summary>
        /// Follows the same steps as OnButtonAddColorClicked, but for icons: it copies into
        /// PathUserItems, reads the thumbnail from PathUserItemThumbs and adds the name to
        /// ComboButtonImage and to this panel's icon combo.
        /// </summary>
        protected void OnButtonAddImageClicked(XDctrButtonWT sender)
        {
            ImageSelectorDG _imaselect = new ImageSelectorDG(_parentWindow);
            string pathname = _imaselect.GetImagePath();
            string filename = System.IO.Path.GetFileName(pathname);
            string nome = Constant.PathUserItems + StringUtils.GetClearString(filename);
            nome = nome.Substring(0, nome.Length - 4) + ".png";

            if (String.IsNullOrEmpty(pathname))
                return;

            try
            {
                if (!File.Exists(nome))
                {
                    File.Copy(pathname, nome);
                    filename = StringUtils.GetClearString(filename);
                    filename = filename.Substring(0, filename.Length - 4);
                    Pixbuf pix = Function.GetThumbForCombo(Constant.PathUserItemThumbs + filename + ".png");

                    if (pix != null)
                    {
                        ComboButtonImage.AddItem(pix, filename, ComboButtonImage.Count());
                        _comboButtonImage.AddItem(pix, filename, _comboButtonImage.Count());
                    }
                    else
                    {
                        MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2304));
                    }

                    _comboButtonImage.SetPosition(filename);
                }
                else
                {
                    MessageDG.ShowError(_parentWindow, Constant.ApplicationName, Language.Translate(2301));
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(_parentWindow, Constant.ApplicationName, Language.Translate(20491));
            }
        }
        
        /// <summary>
        /// Pushes _displaySettings into the widgets, the reverse of what the change handlers do. A
        /// null text shows "Example" in the entry without writing it to the settings. Font, colour
        /// and the two picture combos are set only when a value is present; otherwise they keep
        /// what they showed before. The picture combos are positioned by entry name.
        /// </summary>
        private void ReloadAlignmentCombosAndFont()
        {
            _entryText.Text = _displaySettings.Text ?? "Example";
            // Once the handlers are wired, setting Active can run the alignment Changed handlers.
            // Because GetAlignment undoes GetActivePosition, the stored position and the flag stay
            // the same, but the preview is rebuilt.
            _comboboxAlign.Active = GetActivePosition(_displaySettings.FontPosition);
            _comboboxImageAlign.Active = GetActivePosition(_displaySettings.ImagePosition);

            if (!String.IsNullOrEmpty(_displaySettings.Font))
            {
                _fontButton.SetFontName(_displaySettings.Font);
            }

            if (_displaySettings.FontColor != null)
            {
                Gdk.Color _color;
                _color = new Gdk.Color();
                _color.Red = _displaySettings.FontColor.Red;
                _color.Green = _displaySettings.FontColor.Green;
                _color.Blue = _displaySettings.FontColor.Blue;
                _colorButton.Color = _color;
            }

            if (!String.IsNullOrEmpty(_displaySettings.BackgroudImagePath))
            {
                _comboButtonBackground.SetPosition(_displaySettings.BackgroudImagePath);
            }

            if (!String.IsNullOrEmpty(_displaySettings.ImagePath))
            {
                _comboButtonImage.SetPosition(_displaySettings.ImagePath);
            }
        }

        /// <summary>
        /// Replaces the working settings with defaults from the loaded skin: its font colour and
        /// font name, text "Example" unless text is given, text centred right and image centred
        /// left. Only the exact type ItemDisplaySettings gets background "2"; any other type,
        /// including a subclass, gets "4". LoadButtonPreview looks both names up as .png files.
        /// type must not be null.
        /// </summary>
        private void ResetSettings(Type type, string text)
        {
            _displaySettings = new DisplaySettings();
            _displaySettings.Text = text ?? "Example";
            _displaySettings.FontColor = new MyColor(SkinUtilsUI.LoadedSkin.SkinFontColor.Red,
                                                    SkinUtilsUI.LoadedSkin.SkinFontColor.Green,
                                                    SkinUtilsUI.LoadedSkin.SkinFontColor.Blue);
            // For example, a skin font named Sans with ViewUtils.scaleHeight(10) returning 10
            // gives "Sans 10", which Pango reads as family and size.
            _displaySettings.Font = SkinUtilsUI.LoadedSkin.SkinFontName + " " + ViewUtils.scaleHeight(10).ToString();
            _displaySettings.FontPosition = ButtonContentAlignment.CenterRight;
            _displaySettings.ImagePosition = ButtonContentAlignment.CenterLeft;

            if (type.Equals(typeof(ItemDisplaySettings)))
            {
                _displaySettings.BackgroudImagePath = "2";
            }
            else
            {
                _displaySettings.BackgroudImagePath = "4";
            }
        }
        
        /// <summary>
        /// Loads defaults rather than a copy. The preview is built before the widgets are
        /// refreshed, and the flag is cleared last so that change handlers run by the refresh
        /// cannot leave it set.
        /// </summary>
        public void SetDisplaySettings(Type type, string text)
        {
            ResetSettings(type, text);
            LoadButtonPreview();
            ReloadAlignmentCombosAndFont();
            _settingsHasChanged = false;
        }

        /// <summary>
        /// Sets the Displayed text of Preview button
        /// </summary>
        public void SetDisplayText(string text)
        {
            // Updates the text in both the settings and the entry without touching
            // _settingsHasChanged. Setting Entry.Text here does not run OnTextChanged, which
            // listens only to key release and focus loss.
            if (_displaySettings != null)
            {
                _displaySettings.Text = text ?? "Example";
                _entryText.Text = text ?? "Example";
                LoadButtonPreview();
            }
        }

        /// <summary>
        /// Sets preview button display settings
        /// </summary>
        public void SetDisplaySettings(DisplaySettings displaySettings)
        {
            // Cloned so that later edits in this panel never reach the caller's object; a null
            // argument throws here.
            _displaySettings = displaySettings.Clone();
            LoadButtonPreview();
            ReloadAlignmentCombosAndFont();
            _settingsHasChanged = false;
        }

        /// <summary>
        /// Gets the Display Settings of preview button
        /// </summary>
        public DisplaySettings GetDisplaySetting()
        {
            // Returns a copy, so the caller can keep or change it without affecting the panel, and
            // each call gives an independent object.
            return _displaySettings.Clone();
        }
    }
}
