/*
 * Runs a modal, undecorated editor for one button of the parent ItemsSelectionWT grid. The
 * constructor clones the parent's active ButtonBE, and the control handlers write into that clone
 * and call LoadButtonPreview, which rebuilds a 260x130 preview. The background and image combos
 * are MainWindow's shared widgets. They are borrowed on load, with MainWindow's handler swapped
 * for this window's, and CommonCodeOnExit removes them again. On OK, SaveAtributes builds the real
 * button at its stored size and copies the clone into a new ButtonBE that keeps the original grid
 * position. It fills function, script, password and parameters from the controls and reinserts the
 * button into the parent's matrix and table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gdk;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Constant = RalnoRa.Utils.Constant;
using Label = Gtk.Label;
using Log = RalnoRa.Utils.Log;
using XRest.InjectedFunctions;

namespace XRest
{
    using static CustomButtonCC;

    /// <summary>
    /// Reads buttonActivo, tableButtons and matrixButtons from the ItemsSelectionWT that opens it,
    /// and on OK writes buttonActivo back. Construction order matters: MyBuild wires the control
    /// events first, so every later load step that sets a control value already runs the same
    /// handlers a user edit would.
    /// </summary>
    public class OptionButtonUI : Gtk.Window
    {
        /// <summary>
        /// The button being edited, taken from parent.buttonActivo. SaveAtributes replaces it with
        /// a new object, which is why ButtonOkAction has to assign it back to the parent
        /// afterwards.
        /// </summary>
        public ButtonBE buttonBE = new ButtonBE();
        /// <summary>
        /// Working copy that the control handlers edit and that LoadButtonPreview and SaveAtributes
        /// read. The original in buttonBE and the parent's grid stay untouched until OK, so Cancel
        /// only has to drop this copy.
        /// </summary>
        public ButtonBE buttonBEClone = new ButtonBE();
        public ImportImageDG dialogImportImage = new ImportImageDG();
        /// <summary>
        /// Preview widget, replaced by a fresh CustomButtonCC on every LoadButtonPreview call; the
        /// instance created here is only the starting value.
        /// </summary>
        public CustomButtonCC buttonPreview = new CustomButtonCC(false);
        /// <summary>
        /// Image and text items last added to the preview, kept so each rebuild replaces them
        /// rather than adding to them.
        /// </summary>
        public ItemImageBE buttonPreviewImage = new ItemImageBE();
        public ItemTextBE buttonPreviewText = new ItemTextBE();
        /// <summary>
        /// True while the constructor fills the controls. OnEntryParameterTextInserted skips its
        /// item and user lookups until this turns false, so loading the stored parameter does not
        /// overwrite the stored button text.
        /// </summary>
        public bool flagOpen = true;
        /// <summary>
        /// Function names in the order they were appended to the function combo, starting with "[
        /// Select ]". SaveAtributes keeps the combo text as the function only if it appears here,
        /// so a partly typed name is not saved.
        /// </summary>
        readonly List<String> ListFunctions = new List<string>();

        public OptionButtonUI() :
                base(Gtk.WindowType.Toplevel)
        {

        }

        /// <summary>
        /// Set-up order is significant. LoadComboBox must fill the function combo before
        /// LoadAtributes sets entryText, because OnEntryNameChanged, already wired by MyBuild,
        /// reads comboboxFunction.ActiveText. LoadButtonPreview then draws the first full preview
        /// from the clone.
        /// </summary>
        public OptionButtonUI(ItemsSelectionWT _parent, String title, Gtk.Window parentWin, DialogFlags flags)
                : base(Gtk.WindowType.Toplevel)
        {
            // Centered, modal and transient for the calling window, with a dialog type hint, so
            // the calling window cannot be used while this editor is open.
            WindowPosition = WindowPosition.CenterAlways;
            Parent = parentWin;
            Modal = true;
			TransientFor = parentWin;
            TypeHint = WindowTypeHint.Dialog;

            MyBuild();
            // The request grows with the platform scale: 400 pixels plus scale(100) wide and
            // scaleHeight(680) high, smaller than the 720 high content, which the scrolled area
            // absorbs.
            this.WidthRequest = 400 + ViewUtils.scale(100);
            this.HeightRequest = ViewUtils.scaleHeight(680); //Window height


            //set entry lenght
            entryText.MaxLength = 255;
            // The password is capped at 40 characters and the button text at 255; longer typing is
            // cut off by the entries themselves.
            entryPassword.MaxLength = 40;

            // tableButtons and matrixBE below come from this same parent, so SaveAtributes edits
            // the parent's live grid rather than copies.
            parent = _parent;
            // Until SaveAtributes runs, buttonBE and parent.buttonActivo refer to the same object.
            buttonBE = _parent.buttonActivo;
            //When we click cancel we use the original data to renew the button
            buttonBEClone = buttonBE.Clone();

            // Shared references: removing, updating and inserting buttons in SaveAtributes changes
            // what the parent shows and stores.
            tableButtons = _parent.tableButtons;
            matrixBE = _parent.matrixButtons;

            // Subscribed before LoadComboBox, so selecting the stored function while the combo is
            // filled already shows or hides buttonSelect and attaches the matching picker handler.
            comboboxFunction.Entry.Changed += OnComboboxFunctionXDComboBoxChage;

            LoadLanguage();
            LoadComboBox();

            LoadAtributes();

            LoadButtonPreview();

            // Hides the select button unless the loaded function is one of these names. The
            // comparison is exact and case-sensitive, so "item_n" would hide it too. HideAll also
            // hides the button's children.
            if (!comboboxFunction.ActiveText.Equals("ITEM_N") &&
                    !comboboxFunction.ActiveText.Equals("EMPR_I") &&
                    !comboboxFunction.ActiveText.Equals("EMPL_I") &&
                    !comboboxFunction.ActiveText.Equals("EXTERNO") &&
					!comboboxFunction.ActiveText.Equals("EXTERNAL") &&
                    !comboboxFunction.ActiveText.Equals("SCRIPT") &&
                    !comboboxFunction.ActiveText.Equals("EMPRF_I") &&
                    !comboboxFunction.ActiveText.Equals("EMPLF_I") &&
                    !comboboxFunction.ActiveText.Equals("REPORTS"))
            {
                buttonSelect.HideAll();
            }

            // OK saves, updates the parent and closes. The handler runs on the XDctrButtonWT
            // click, whose delegate passes the button itself.
            buttonOk.Clicked += (XDctrButtonWT sender) =>
            {
                ButtonOkAction();
            };

            // buttonCancel already has OnButtonCancelClicked from MyBuild, which detaches the
            // shared combos and refreshes the parent; this handler was added after it.
            buttonCancel.Clicked += (XDctrButtonWT sender) =>
            {
                ButtonCancelAction();
            };

            // From here on, edits to entryParameter count as user input and trigger item or user
            // lookups.
            flagOpen = false;

            // Each text field reports focus to ActivateKeyboard, which enables keyboardButton and
            // remembers the field that OpenKeyboard will fill.
            keyboardButton.Clicked += OpenKeyboard;
            comboboxFunction.Entry.FocusInEvent += ActivateKeyboard;
            entryParameter.FocusInEvent += ActivateKeyboard;
            entryText.FocusInEvent += ActivateKeyboard;
            entryParameterPage.FocusInEvent += ActivateKeyboard;
            entryPassword.FocusInEvent += ActivateKeyboard;
        }

        #region interface
        Gtk.VBox vbox1;
        Gtk.VBox vbox2;
        Gtk.VBox vbox3;
        Gtk.VBox vbox4;
        Gtk.HBox hbox1;
        Gtk.HBox hbox2;
        Gtk.HBox hbox3;
        Gtk.HBox hboxPreview;
        Gtk.HBox hboxAlign;
        Gtk.HBox hboxImageAlign;
        Gtk.HBox hboxColor;
        Gtk.HBox hboxFont;
        Gtk.HBox hboxFunction;
        Gtk.HBox hboxFuctionOptions;
        Gtk.HBox hboxImage;
        Gtk.HBox hboxPassword;
        Gtk.HBox hboxScript;
        Gtk.HBox hboxText;
        Gtk.Entry entryParameter;
        Gtk.Entry entryParameterPage;
        Gtk.Entry entryPassword;
        Gtk.Entry entryText;
        Gtk.FontButton fontButton;
        Gtk.ColorButton colorButton;
        Gtk.HSeparator hseparator1;
        Gtk.HSeparator hseparator2;
        Gtk.HSeparator hseparator6;
        Gtk.Label labelParameter;
        Gtk.Label labelChangePage;
        Gtk.Label labelActions;
        Gtk.Label labelAlign;
        Gtk.Label labelImageAlign;
        Gtk.Label labelBackground;
        Gtk.Label labelFont;
        Gtk.Label labelFunction;
        Gtk.Label labelImage;
        Gtk.Label labelPassword;
        Gtk.Label labelPreview;
        Gtk.Label labelProperties;
        Gtk.Label labelScript;
        Gtk.Label labelText;
        Gtk.ScrolledWindow ScroolBarLarge;
        XDctrButtonWT buttonAddColor;
        XDctrButtonWT buttonSelect;
        XDctrButtonWT buttonFindFunction;
        XDctrButtonWT buttonAddImage;
        XDctrButtonWT keyboardButton;
        XDctrButtonWT buttonCancel;
        XDctrButtonWT buttonOk;
        XDctrEntryComboBox comboboxFunction;
        Gtk.ComboBox comboboxAlign;
        Gtk.ComboBox comboboxImageAlign;
        Gtk.ComboBox comboboxScript;
        /// <summary>
        /// Taken from the parent in the constructor; SaveAtributes removes the old button from this
        /// table and inserts the new one.
        /// </summary>
        public Table tableButtons;
        /// <summary>
        /// The parent's button matrix; SaveAtributes passes it by ref to ButtonBO.UpdateById.
        /// </summary>
        public ButtonMatrixBE matrixBE;
        public ItemsSelectionWT parent;
        /// <summary>
        /// Each flagEvent* field is true when its picker handler has been detached from
        /// buttonSelect and must be attached again the next time its function is chosen. This keeps
        /// each handler attached at most once; see OnComboboxFunctionXDComboBoxChage.
        /// </summary>
        public bool flagEventITEM = false;
        public bool flagEventREPORTS = false;
        public bool flagEventEXTERNO = false;
        public bool flagEventSCRIPT = false;
        public bool flagEventEMPR = false;
        /// <summary>
        /// Set true at the end of LoadComboBoxBackground. Before that,
        /// OnComboboxCcBackgroundChanged ignores "[ Select ]"; after it, every text is accepted.
        /// </summary>
        public bool flagBackground = false;
        public bool flagEventDOK = false;
        /// <summary>
        /// Set true at the end of LoadComboBoxImage; OnComboboxCcImageChanged ignores every
        /// callback until then.
        /// </summary>
        public bool flagImage = false;
        /// <summary>
        /// Gates OnComboboxCcItemChanged; it starts false and nothing in this class sets it.
        /// </summary>
        public bool flagItem = false;
        /// <summary>
        /// Last Entry, TextView or FormatedEntryWT that gained focus, as recorded by
        /// ActivateKeyboard. It is never reset in this class, so OpenKeyboard targets the most
        /// recent of these fields.
        /// </summary>
        private object currentFocusedObject;

        /// <summary>
        /// Builds the widget tree: vbox4 holds the labelled property rows inside a scrolled
        /// viewport, and vbox1 stacks that above a separator and the keyboard, Cancel and OK row.
        /// Everything sits on a Fixed with a skinned background. Control events are wired at the
        /// end, so the constructor's load steps that follow already trigger them.
        /// </summary>
        private void MyBuild()
        {
            this.Name = "ExtraProject.OptionButtonUIU";
            this.Title = string.Format("OptionButtonUIU");
            // No window manager title bar, so the window is closed through the Cancel and OK
            // buttons or a delete event, all of which end in Destroy.
            this.Decorated = false;
            this.WindowPosition = global::Gtk.WindowPosition.CenterAlways;
            vbox1 = new global::Gtk.VBox();
            vbox1.Name = "vbox1";
            vbox1.Spacing = 6;
            vbox1.BorderWidth = ((uint)(10));

            // The property rows sit in a scrolled window, so a row list taller than the window's
            // height request can still be reached.
            ScroolBarLarge = new global::Gtk.ScrolledWindow();
            ScroolBarLarge.CanFocus = true;
            ScroolBarLarge.Name = "ScroolBarLarge";
            ScroolBarLarge.ShadowType = global::Gtk.ShadowType.In;
            Gtk.Viewport w1 = new Gtk.Viewport();
            w1.ShadowType = global::Gtk.ShadowType.None;
            vbox4 = new global::Gtk.VBox();
            vbox4.Name = "vbox4";
            vbox4.Spacing = 6;
            vbox4.BorderWidth = ((uint)(6));
            // Container child vbox4.Gtk.Box+BoxChild
            hboxPreview = new global::Gtk.HBox();
            hboxPreview.Name = "hbox4";
            hboxPreview.Spacing = 6;
            hboxPreview.BorderWidth = ((uint)(3));
            // Container child hbox4.Gtk.Box+BoxChild
            labelPreview = new global::Gtk.Label();
            // The 130 pixel label height matches the 130 pixel height of the preview button that
            // LoadButtonPreview packs next to it.
            labelPreview.WidthRequest = 85;
            labelPreview.HeightRequest = 130;
            labelPreview.Name = "labelPreview";
            labelPreview.Xalign = 0F;
            labelPreview.LabelProp = string.Format("Preview");
            hboxPreview.Add(labelPreview);
            global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(hboxPreview[labelPreview]));
            // Box positions are child indexes; later rows use higher indexes so they appear in the
            // order built.
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;
            vbox4.Add(hboxPreview);
            global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(vbox4[hboxPreview]));
            w5.Position = 0;
            w5.Expand = false;
            w5.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hbox2 = new global::Gtk.HBox();
            hbox2.Name = "hbox2";
            hbox2.Spacing = 6;
            // Container child hbox2.Gtk.Box+BoxChild
            labelProperties = new global::Gtk.Label();
            labelProperties.WidthRequest = 85;
            labelProperties.Name = "labelProperties";
            labelProperties.Xalign = 0F;
            labelProperties.LabelProp = string.Format("Properties");
            hbox2.Add(labelProperties);
            global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(hbox2[labelProperties]));
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;
            // Container child hbox2.Gtk.Box+BoxChild
            hseparator6 = new global::Gtk.HSeparator();
            hseparator6.WidthRequest = 342;
            hseparator6.Name = "hseparator6";
            hbox2.Add(hseparator6);
            global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(hbox2[hseparator6]));
            w8.Position = 1;
            vbox4.Add(hbox2);
            global::Gtk.Box.BoxChild w9 = ((global::Gtk.Box.BoxChild)(vbox4[hbox2]));
            w9.Position = 1;
            w9.Expand = false;
            w9.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxText = new global::Gtk.HBox();
            hboxText.Name = "hboxText";
            hboxText.Spacing = 6;
            // Container child hboxText.Gtk.Box+BoxChild
            labelText = new global::Gtk.Label();
            labelText.WidthRequest = 85;
            labelText.Name = "labelText";
            labelText.Xalign = 0F;
            labelText.LabelProp = string.Format("Text");
            labelText.Justify = global::Gtk.Justification.Right;
            hboxText.Add(labelText);
            global::Gtk.Box.BoxChild w10 = ((global::Gtk.Box.BoxChild)(hboxText[labelText]));
            w10.Position = 0;
            w10.Expand = false;
            w10.Fill = false;
            // Container child hboxText.Gtk.Box+BoxChild
            entryText = new global::Gtk.Entry();
            // Fixed width for the text entry; its row does not expand, so the label column keeps
            // its 85 pixels.
            entryText.WidthRequest = 342;
            entryText.HeightRequest = 40;
            entryText.CanFocus = true;
            entryText.Name = "entryText";
            entryText.IsEditable = true;
            entryText.InvisibleChar = '●';
            hboxText.Add(entryText);
            global::Gtk.Box.BoxChild w11 = ((global::Gtk.Box.BoxChild)(hboxText[entryText]));
            w11.Position = 1;
            vbox4.Add(hboxText);
            global::Gtk.Box.BoxChild w12 = ((global::Gtk.Box.BoxChild)(vbox4[hboxText]));
            w12.Position = 2;
            w12.Expand = false;
            w12.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxAlign = new global::Gtk.HBox();
            hboxAlign.Name = "hboxAlign";
            hboxAlign.Spacing = 6;
            // Container child hboxAlign.Gtk.Box+BoxChild
            labelAlign = new global::Gtk.Label();
            labelAlign.WidthRequest = 85;
            labelAlign.Name = "labelAlign";
            labelAlign.Xalign = 0F;
            labelAlign.LabelProp = string.Format("Align");
            hboxAlign.Add(labelAlign);
            global::Gtk.Box.BoxChild w13 = ((global::Gtk.Box.BoxChild)(hboxAlign[labelAlign]));
            w13.Position = 0;
            w13.Expand = false;
            w13.Fill = false;
            // Container child hboxAlign.Gtk.Box+BoxChild
            comboboxAlign = global::Gtk.ComboBox.NewText();
            comboboxAlign.HeightRequest = 40;
            comboboxAlign.Name = "comboboxAlign";
            hboxAlign.Add(comboboxAlign);
            global::Gtk.Box.BoxChild w14 = ((global::Gtk.Box.BoxChild)(hboxAlign[comboboxAlign]));
            w14.Position = 1;
            vbox4.Add(hboxAlign);
            global::Gtk.Box.BoxChild w15 = ((global::Gtk.Box.BoxChild)(vbox4[hboxAlign]));
            w15.Position = 4;
            w15.Expand = false;
            w15.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxFont = new global::Gtk.HBox();
            hboxFont.Name = "hboxFont";
            hboxFont.Spacing = 6;
            // Container child hboxFont.Gtk.Box+BoxChild
            labelFont = new global::Gtk.Label();
            labelFont.WidthRequest = 85;
            labelFont.Name = "labelFont";
            labelFont.Xalign = 0F;
            labelFont.LabelProp = string.Format("Font");
            labelFont.Justify = global::Gtk.Justification.Right;
            hboxFont.Add(labelFont);
            global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(hboxFont[labelFont]));
            w16.Position = 0;
            w16.Expand = false;
            w16.Fill = false;
            // Container child hboxFont.Gtk.Box+BoxChild
            fontButton = new global::Gtk.FontButton();
            fontButton.HeightRequest = 40;
            fontButton.CanFocus = true;
            fontButton.Name = "fontButton";
            hboxFont.Add(fontButton);
            global::Gtk.Box.BoxChild w17 = ((global::Gtk.Box.BoxChild)(hboxFont[fontButton]));
            w17.Position = 1;
            // Container child hboxFont.Gtk.Box+BoxChild
            colorButton = new global::Gtk.ColorButton();
            colorButton.WidthRequest = 100;
            colorButton.HeightRequest = 40;
            colorButton.CanFocus = true;
            // Press, release and motion events are enabled so the color button reacts to pointer
            // presses.
            colorButton.Events = global::Gdk.EventMask.ButtonMotionMask | global::Gdk.EventMask.ButtonPressMask | global::Gdk.EventMask.ButtonReleaseMask;
            colorButton.Name = "colorButton";
            hboxFont.Add(colorButton);
            global::Gtk.Box.BoxChild w18 = ((global::Gtk.Box.BoxChild)(hboxFont[colorButton]));
            w18.Position = 2;
            w18.Expand = false;
            w18.Fill = false;
            vbox4.Add(hboxFont);
            global::Gtk.Box.BoxChild w19 = ((global::Gtk.Box.BoxChild)(vbox4[hboxFont]));
            w19.Position = 5;
            w19.Expand = false;
            w19.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxColor = new global::Gtk.HBox();
            hboxColor.Name = "hboxColor";
            hboxColor.Spacing = 6;
            // Container child hboxColor.Gtk.Box+BoxChild
            labelBackground = new global::Gtk.Label();
            labelBackground.WidthRequest = 85;
            labelBackground.Name = "labelBackground";
            labelBackground.Xalign = 0F;
            labelBackground.LabelProp = "Background";
            labelBackground.Justify = global::Gtk.Justification.Left;
            hboxColor.Add(labelBackground);
            global::Gtk.Box.BoxChild w20 = ((global::Gtk.Box.BoxChild)(hboxColor[labelBackground]));
            w20.Position = 0;
            w20.Expand = false;
            w20.Fill = false;
            // Sits at index 2, leaving index 1 for MainWindow.ComboButtonBackground, which
            // LoadComboBoxBackground inserts between the label and this button.
            buttonAddColor = new XDctrButtonWT(ButtonType.Select);
            buttonAddColor.Text = "";
            buttonAddColor.WidthRequest = 40;
            buttonAddColor.HeightRequest = 40;
            buttonAddColor.CanFocus = true;
            buttonAddColor.Name = "buttonAddColor";
            hboxColor.Add(buttonAddColor);
            global::Gtk.Box.BoxChild w21 = ((global::Gtk.Box.BoxChild)(hboxColor[buttonAddColor]));
            w21.Position = 2;
            w21.Expand = false;
            w21.Fill = false;
            vbox4.Add(hboxColor);
            global::Gtk.Box.BoxChild w22 = ((global::Gtk.Box.BoxChild)(vbox4[hboxColor]));
            w22.Position = 6;
            w22.Expand = false;
            w22.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxImage = new global::Gtk.HBox();
            hboxImage.Name = "hboxImage";
            hboxImage.Spacing = 6;
            // Container child hboxImage.Gtk.Box+BoxChild
            labelImage = new global::Gtk.Label();
            labelImage.WidthRequest = 85;
            labelImage.Name = "labelImage";
            labelImage.Xalign = 0F;
            labelImage.LabelProp = string.Format("Image");
            labelImage.Justify = global::Gtk.Justification.Right;
            hboxImage.Add(labelImage);
            global::Gtk.Box.BoxChild w23 = ((global::Gtk.Box.BoxChild)(hboxImage[labelImage]));
            w23.Position = 0;
            w23.Expand = false;
            w23.Fill = false;
            buttonAddImage = new XDctrButtonWT(ButtonType.Select);
            buttonAddImage.Text = "";
            buttonAddImage.WidthRequest = 40;
            buttonAddImage.HeightRequest = 40;
            buttonAddImage.CanFocus = true;
            buttonAddImage.Name = "buttonAddImage";

            hboxImage.Add(buttonAddImage);

            global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(hboxImage[buttonAddImage]));
            // Packed from the end, so the image combo that LoadComboBoxImage packs from the start
            // lands between the label and this button.
            w24.PackType = global::Gtk.PackType.End;
            w24.Position = 2;
            w24.Expand = false;
            w24.Fill = false;
            vbox4.Add(hboxImage);
            global::Gtk.Box.BoxChild w25 = ((global::Gtk.Box.BoxChild)(vbox4[hboxImage]));
            w25.Position = 7;
            w25.Expand = false;
            w25.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxImageAlign = new global::Gtk.HBox();
            hboxImageAlign.Name = "hboxImageAlign";
            hboxImageAlign.Spacing = 6;
            // Container child hboxImageAlign.Gtk.Box+BoxChild
            labelImageAlign = new global::Gtk.Label();
            labelImageAlign.WidthRequest = 85;
            labelImageAlign.Name = "labelAlign";
            labelImageAlign.Xalign = 0F;
            labelImageAlign.LabelProp = string.Format("Align");
            hboxImageAlign.Add(labelImageAlign);
            global::Gtk.Box.BoxChild w26 = ((global::Gtk.Box.BoxChild)(hboxImageAlign[labelImageAlign]));
            w26.Position = 0;
            w26.Expand = false;
            w26.Fill = false;
            // Container child hboxImageAlign.Gtk.Box+BoxChild
            comboboxImageAlign = global::Gtk.ComboBox.NewText();
            comboboxImageAlign.HeightRequest = 40;
            comboboxImageAlign.Name = "comboboxImageAlign";
            hboxImageAlign.Add(comboboxImageAlign);
            global::Gtk.Box.BoxChild w27 = ((global::Gtk.Box.BoxChild)(hboxImageAlign[comboboxImageAlign]));
            w27.Position = 1;
            vbox4.Add(hboxImageAlign);
            global::Gtk.Box.BoxChild w28 = ((global::Gtk.Box.BoxChild)(vbox4[hboxImageAlign]));
            w28.Position = 8;
            w28.Expand = false;
            w28.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hbox3 = new global::Gtk.HBox();
            hbox3.Name = "hbox3";
            hbox3.Spacing = 6;
            // Container child hbox3.Gtk.Box+BoxChild
            labelActions = new global::Gtk.Label();
            labelActions.WidthRequest = 85;
            labelActions.Name = "labelActions";
            labelActions.Xalign = 0F;
            labelActions.LabelProp = string.Format("Actions");
            hbox3.Add(labelActions);
            global::Gtk.Box.BoxChild w29 = ((global::Gtk.Box.BoxChild)(hbox3[labelActions]));
            w29.Position = 0;
            w29.Expand = false;
            w29.Fill = false;
            // Container child hbox3.Gtk.Box+BoxChild
            hseparator1 = new global::Gtk.HSeparator();
            hseparator1.WidthRequest = 342;
            hseparator1.Name = "hseparator1";
            hbox3.Add(hseparator1);
            global::Gtk.Box.BoxChild w30 = ((global::Gtk.Box.BoxChild)(hbox3[hseparator1]));
            w30.Position = 1;
            vbox4.Add(hbox3);
            global::Gtk.Box.BoxChild w31 = ((global::Gtk.Box.BoxChild)(vbox4[hbox3]));
            w31.Position = 9;
            w31.Expand = false;
            w31.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxFunction = new global::Gtk.HBox();
            hboxFunction.Name = "hboxFunction";
            hboxFunction.Spacing = 6;
            // Container child hboxFunction.Gtk.Box+BoxChild
            labelFunction = new global::Gtk.Label();
            labelFunction.WidthRequest = 85;
            labelFunction.Name = "labelFunction";
            labelFunction.Xalign = 0F;
            labelFunction.LabelProp = string.Format("Function");
            labelFunction.Justify = global::Gtk.Justification.Right;
            hboxFunction.Add(labelFunction);
            global::Gtk.Box.BoxChild w32 = ((global::Gtk.Box.BoxChild)(hboxFunction[labelFunction]));
            w32.Position = 0;
            w32.Expand = false;
            w32.Fill = false;
            // Container child hboxFunction.Gtk.Box+BoxChild
            comboboxFunction = new XDctrEntryComboBox();
            comboboxFunction.Active = 0;
            comboboxFunction.HeightRequest = 40;
            hboxFunction.Add(comboboxFunction);
            global::Gtk.Box.BoxChild w33 = ((global::Gtk.Box.BoxChild)(hboxFunction[comboboxFunction]));
            w33.Position = 1;

            buttonFindFunction = new XDctrButtonWT(ButtonType.Find);
            buttonFindFunction.HeightRequest = 40;
            buttonFindFunction.WidthRequest = 40;
            buttonFindFunction.CanFocus = true;
            buttonFindFunction.Name = "buttonFindFunction";
            hboxFunction.Add(buttonFindFunction);
            global::Gtk.Box.BoxChild w34 = ((global::Gtk.Box.BoxChild)(hboxFunction[buttonFindFunction]));
            w34.Position = 2;
            w34.Expand = false;
            w34.Fill = false;
            vbox4.Add(hboxFunction);
            global::Gtk.Box.BoxChild w35 = ((global::Gtk.Box.BoxChild)(vbox4[hboxFunction]));
            w35.Position = 10;
            w35.Expand = false;
            w35.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            Gtk.HBox w36 = new global::Gtk.HBox(false, 6);
            w36.Name = "hboxParameter";
            // Container child hboxParameter.Gtk.Box+BoxChild
            labelParameter = new global::Gtk.Label();
            labelParameter.WidthRequest = 85;
            labelParameter.Name = "labelParameter";
            labelParameter.LabelProp = string.Format("label");
            labelParameter.Xalign = 0F;
            labelParameter.Justify = global::Gtk.Justification.Right;
            w36.Add(labelParameter);
            global::Gtk.Box.BoxChild w37 = ((global::Gtk.Box.BoxChild)(w36[labelParameter]));
            w37.Position = 0;
            w37.Expand = false;
            w37.Fill = false;
            // Container child hboxParameter.Gtk.Box+BoxChild
            entryParameter = new global::Gtk.Entry();
            entryParameter.HeightRequest = 40;
            entryParameter.CanFocus = true;
            entryParameter.Name = "entryParameter";
            entryParameter.IsEditable = true;
            w36.Add(entryParameter);
            global::Gtk.Box.BoxChild w38 = ((global::Gtk.Box.BoxChild)(w36[entryParameter]));
            w38.Position = 1;
            w38.Expand = true;
            w38.Fill = true;
            // One button whose Clicked handlers are swapped by OnComboboxFunctionXDComboBoxChage
            // to match the function. MyBuild attaches OnButtonSelectItemsClicked as its starting
            // handler, which matches flagEventITEM starting false.
            buttonSelect = new XDctrButtonWT(ButtonType.Find);
            buttonSelect.HeightRequest = 40;
            buttonSelect.WidthRequest = 40;
            buttonSelect.CanFocus = true;
            buttonSelect.Name = "buttonSelect";
            w36.Add(buttonSelect);
            global::Gtk.Box.BoxChild w39 = ((global::Gtk.Box.BoxChild)(w36[buttonSelect]));
            w39.Position = 2;
            w39.Expand = false;
            w39.Fill = false;

            vbox3 = new global::Gtk.VBox();

            // Container child vbox3.Gtk.Box+BoxChild
            labelChangePage = new global::Gtk.Label();
            labelChangePage.Name = "labelChangePage";
            labelChangePage.LabelProp = string.Format("label");
            vbox3.Add(labelChangePage);
            global::Gtk.Box.BoxChild w40 = ((global::Gtk.Box.BoxChild)(vbox3[labelChangePage]));
            w40.Position = 0;
            w40.Expand = false;
            w40.Fill = false;
            // Container child vbox3.Gtk.Box+BoxChild
            entryParameterPage = new global::Gtk.Entry();
            entryParameterPage.WidthRequest = 40;
            entryParameterPage.CanFocus = true;
            entryParameterPage.Name = "entryParameterPage";
            entryParameterPage.IsEditable = true;
            vbox3.Add(entryParameterPage);
            global::Gtk.Box.BoxChild w41 = ((global::Gtk.Box.BoxChild)(vbox3[entryParameterPage]));
            w41.Position = 1;
            w41.Expand = false;
            w41.Fill = false;
            w36.Add(vbox3);
            global::Gtk.Box.BoxChild w42 = ((global::Gtk.Box.BoxChild)(w36[vbox3]));
            w42.Position = 3;
            w42.Expand = false;
            w42.Fill = false;
            vbox4.Add(w36);
            global::Gtk.Box.BoxChild w43 = ((global::Gtk.Box.BoxChild)(vbox4[w36]));
            w43.Position = 10;
            w43.Expand = false;
            w43.Fill = false;
            // Container child vbox4.Gtk.Box+BoxChild
            hboxScript = new global::Gtk.HBox();
            hboxScript.Name = "hboxScript";
            hboxScript.Spacing = 6;
            // Container child hboxScript.Gtk.Box+BoxChild
            labelScript = new global::Gtk.Label();
            labelScript.WidthRequest = 85;
            labelScript.Name = "labelScript";
            labelScript.Xalign = 0F;
            labelScript.LabelProp = string.Format("Script");
            labelScript.Justify = global::Gtk.Justification.Right;
            hboxScript.Add(labelScript);
            global::Gtk.Box.BoxChild w44 = ((global::Gtk.Box.BoxChild)(hboxScript[labelScript]));
            w44.Position = 0;
            w44.Expand = false;
            w44.Fill = false;
            // Container child hboxScript.Gtk.Box+BoxChild
            comboboxScript = global::Gtk.ComboBox.NewText();
            comboboxScript.WidthRequest = 342;
            comboboxScript.HeightRequest = 40;
            comboboxScript.Name = "comboboxScript";
            hboxScript.Add(comboboxScript);
            global::Gtk.Box.BoxChild w45 = ((global::Gtk.Box.BoxChild)(hboxScript[comboboxScript]));
            w45.Position = 1;
            // Container child hboxPassword.Gtk.Box+BoxChild

            hboxPassword = new global::Gtk.HBox();
            hboxPassword.Name = "hboxPassword";
            hboxPassword.Spacing = 6;
            // Container child hboxPassword.Gtk.Box+BoxChild
            labelPassword = new global::Gtk.Label();
            labelPassword.WidthRequest = 85;
            labelPassword.Name = "labelPassword";
            labelPassword.Xalign = 0F;
            labelPassword.LabelProp = string.Format("Password");
            labelPassword.Justify = global::Gtk.Justification.Right;
            hboxPassword.Add(labelPassword);
            global::Gtk.Box.BoxChild w34PW = ((global::Gtk.Box.BoxChild)(hboxPassword[labelPassword]));
            w34PW.Position = 0;
            w34PW.Expand = false;
            w34PW.Fill = false;
            // Container child hboxPassword.Gtk.Box+BoxChild
            entryPassword = new global::Gtk.Entry();
            entryPassword.WidthRequest = 342;
            entryPassword.HeightRequest = 40;
            entryPassword.CanFocus = true;
            entryPassword.Name = "entryPassword";
            entryPassword.IsEditable = true;
            entryPassword.InvisibleChar = '●';
            hboxPassword.Add(entryPassword);
            global::Gtk.Box.BoxChild w35PW = ((global::Gtk.Box.BoxChild)(hboxPassword[entryPassword]));
            w35PW.Position = 1;
            vbox4.Add(hboxPassword);
            global::Gtk.Box.BoxChild w36PW = ((global::Gtk.Box.BoxChild)(vbox4[hboxPassword]));
            w36PW.Position = 12;
            w36PW.Expand = false;
            w36PW.Fill = false;

            // A Viewport wraps vbox4 because a plain Box cannot scroll inside a ScrolledWindow on
            // its own.
            w1.Add(vbox4);
            ScroolBarLarge.Add(w1);
            vbox1.Add(ScroolBarLarge);
            global::Gtk.Box.BoxChild w40b = ((global::Gtk.Box.BoxChild)(vbox1[ScroolBarLarge]));
            w40b.Position = 0;
            // Container child vbox1.Gtk.Box+BoxChild
            hseparator2 = new global::Gtk.HSeparator();
            hseparator2.WidthRequest = 342;
            hseparator2.Name = "hseparator2";
            vbox1.Add(hseparator2);
            global::Gtk.Box.BoxChild w41b = ((global::Gtk.Box.BoxChild)(vbox1[hseparator2]));
            w41b.Position = 1;
            w41b.Expand = false;
            w41b.Fill = false;
            // Container child vbox1.Gtk.Box+BoxChild
            hbox1 = new global::Gtk.HBox();
            hbox1.Name = "hbox1";
            hbox1.Spacing = 6;
            hbox1.BorderWidth = ((uint)(3));
            hbox1.HeightRequest = 45;
            // Container child hbox1.Gtk.Box+BoxChild
            keyboardButton = new XDctrButtonWT(ButtonType.Keyboard);
            keyboardButton.Text = "";
            keyboardButton.CanFocus = true;
            keyboardButton.Name = "keyboardButton";
            keyboardButton.HeightRequest = ViewUtils.scaleHeight(40);
            hbox1.Add(keyboardButton);
            global::Gtk.Box.BoxChild w43b = ((global::Gtk.Box.BoxChild)(hbox1[keyboardButton]));
            w43b.Position = 0;
            w43b.Expand = false;
            w43b.Fill = false;
            // Empty Fixed left at the default expand, so it takes the spare width and pushes
            // Cancel and OK to the right end of the row.
            global::Gtk.Fixed fixed1 = new global::Gtk.Fixed();
            fixed1.Name = "fixed1";
            fixed1.HasWindow = false;
            hbox1.Add(fixed1);
            global::Gtk.Box.BoxChild w44b = ((global::Gtk.Box.BoxChild)(hbox1[fixed1]));
            w44b.Position = 1;
            // Container child hbox1.Gtk.Box+BoxChild
            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.CanFocus = true;
            buttonCancel.Name = "buttonCancel";
            hbox1.Add(buttonCancel);
            global::Gtk.Box.BoxChild w46 = ((global::Gtk.Box.BoxChild)(hbox1[buttonCancel]));
            w46.Position = 2;
            w46.Expand = false;
            w46.Fill = false;
            // Container child hbox1.Gtk.Box+BoxChild
            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.CanFocus = true;
            buttonOk.Name = "buttonOk";
            hbox1.Add(buttonOk);
            global::Gtk.Box.BoxChild w47 = ((global::Gtk.Box.BoxChild)(hbox1[buttonOk]));
            w47.Position = 3;
            w47.Expand = false;
            w47.Fill = false;
            vbox1.Add(hbox1);
            global::Gtk.Box.BoxChild w48 = ((global::Gtk.Box.BoxChild)(vbox1[hbox1]));
            w48.Position = 2;
            w48.Expand = false;
            w48.Fill = false;
            // Container child GtkWindow3.Gtk.Container+ContainerChild
            vbox4.WidthRequest = 400 + ViewUtils.scale(20);
            // Container child fixed.Gtk.Fixed+FixedChild
            Gtk.Fixed fixedWindow = new global::Gtk.Fixed();
            // The background fixed uses the same scaled size as vbox1 below, 400 plus scale(100)
            // by scaleHeight(720), so the skin covers the whole content.
            SkinUtilsUI.Background.SetFixedBackgroundColor(fixedWindow, 400 + ViewUtils.scale(100), ViewUtils.scaleHeight(720));
            vbox1.HeightRequest = ViewUtils.scaleHeight(720);
            vbox1.WidthRequest = 400 + ViewUtils.scale(100);
            vbox1.BorderWidth = (uint)ViewUtils.scaleHeight(15);

            // vbox1 is placed at the top-left of the background Fixed.
            fixedWindow.Put(vbox1, 0, 0);
            this.Add(fixedWindow);

            // Shows everything before the handlers are wired; the constructor later hides
            // buttonSelect when the function has no picker.
            this.ShowAll();
            this.DeleteEvent += OnDeleteEvent;
            // Wired here, before the constructor's load steps. Setting entryText, entryParameter
            // and the align combos during loading runs these handlers and rebuilds the preview,
            // just as user edits do.
            this.entryText.Changed += OnEntryNameChanged;
            this.buttonAddImage.Clicked += OnButtonAddImageClicked;
            this.entryParameter.TextInserted += OnEntryParameterTextInserted;
            this.buttonSelect.Clicked += OnButtonSelectItemsClicked;
            this.fontButton.FontSet += OnFontButtonFontSet;
            this.colorButton.ColorSet += OnColorButtonColorSet;
            this.buttonAddColor.Clicked += OnButtonAddColorClicked;
            this.comboboxAlign.Changed += OnComboboxAlignChanged;
            // Both align combos share one handler, which reads both combos on each change.
            this.comboboxImageAlign.Changed += OnComboboxAlignChanged;
            this.buttonCancel.Clicked += OnButtonCancelClicked;
            this.buttonFindFunction.Clicked += ButtonFindFunctionOnClicked;
        }

        #endregion

        #region Custom Code

        /// <summary>
        /// SaveAtributes logs and swallows its own exceptions, so the window closes and the parent
        /// is updated even when saving stopped part way.
        /// </summary>
        void ButtonOkAction()
        {
            SaveAtributes();

            // SaveAtributes assigned a new object to buttonBE, so the parent would otherwise keep
            // the stale one.
            parent.buttonActivo = buttonBE;

            // Must run before Destroy: it takes the shared MainWindow combos out of this window's
            // boxes so they are not destroyed with it.
            CommonCodeOnExit();

            this.Destroy();
        }

        /// <summary>
        /// Drops the working copy. buttonBE and the parent's table were never changed, so nothing
        /// needs undoing. Detaching the shared combos and refreshing the parent come from
        /// OnButtonCancelClicked.
        /// </summary>
        void ButtonCancelAction()
        {
            buttonBEClone = null;
            this.Destroy();
        }

        /// <summary>
        /// Load the language
        /// </summary>
        private void LoadLanguage()
        {
            try
            {
                labelPreview.Text = Language.Translate(2101);
                labelProperties.Text = Language.Translate(2102);
                labelText.Text = Language.Translate(2103);
                labelBackground.Text = Language.Translate(2104);
                labelImage.Text = Language.Translate(2105);
                labelAlign.Text = Language.Translate(2106);
                // Text and image alignment share the same translated caption.
                labelImageAlign.Text = Language.Translate(2106);
                labelFont.Text = Language.Translate(2107);
                labelActions.Text = Language.Translate(2108);
                labelFunction.Text = Language.Translate(2109);
                labelScript.Text = Language.Translate(2110);
                labelPassword.Text = Language.Translate(2111);
                labelParameter.Text = Language.Translate(2115);
                labelChangePage.Text = Language.Translate(2118);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Load the atributes of the button
        /// </summary>
        private void LoadAtributes()
        {
            try
            {
                entryText.Text = buttonBEClone.Text;
                fontButton.SetFontName(buttonBEClone.FontDescription);
                colorButton.Color = buttonBEClone.FontColor;
                entryPassword.Text = buttonBEClone.Password;
                entryParameter.Text = buttonBEClone.Parameter;
                entryParameterPage.Text = buttonBEClone.ParameterPage;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Load Button for preview
        /// </summary>
        private void LoadButtonPreview()
        {
            try
            {
                int itemImageWidth = 260;
                int itemImageHeight = 130;

                // The previous preview is removed first, so repeated calls keep a single preview
                // in hboxPreview.
                hboxPreview.Remove(buttonPreview);

                Gdk.Color color = buttonBEClone.FontColor;
                Pango.FontDescription fontDesc = Pango.FontDescription.FromString(buttonBEClone.FontDescription);

                // Background lookup order: user buttons folder, then style color folder, else the
                // transparent image. Existence is checked on the full-size file, but the matching
                // thumbnail path is used. For example, Style "Blue" with PathUserButtons +
                // "Blue.png" present gives PathUserButtonThumbs + "Blue.png".
                if (!String.IsNullOrEmpty(buttonBEClone.Style) && !buttonBEClone.Style.Equals("[ Select ]"))
                {
                    string image;
                    if (File.Exists(Constant.PathUserButtons + buttonBEClone.Style + ".png"))
                    {
                        image = Constant.PathUserButtonThumbs + buttonBEClone.Style + ".png";
                    }
                    else
                    {
                        if (File.Exists(Constant.PathStyleImageColor + buttonBEClone.Style + ".png"))
                        {
                            image = Constant.PathStyleImageColorThumbs + buttonBEClone.Style + ".png";
                        }
                        else
                        {
                            image = Constant.PathStyleImageColorThumbs + "transparent.png";
                        }
                    }
                    buttonPreview = new CustomButtonCC(image, itemImageWidth, itemImageHeight, true);
                }
                else
                {
                    string image = Constant.PathStyleImageColorThumbs + "transparent.png";
                    buttonPreview = new CustomButtonCC(image, itemImageWidth, itemImageHeight, true);
                }

                // Defaults are bottom-center text and top-center image. The stored strings must
                // equal a Position name exactly, such as "CenterLeft", because == is
                // case-sensitive; any other value keeps the default.
                Position align = Position.BottomCenter;
                Position alignImage = Position.TopCenter;

                if (buttonBEClone.Align == Position.BottomCenter.ToString())
                {
                    align = Position.BottomCenter;
                }
                else if (buttonBEClone.Align == Position.CenterCenter.ToString())
                {
                    align = Position.CenterCenter;
                }
                else if (buttonBEClone.Align == Position.TopCenter.ToString())
                {
                    align = Position.TopCenter;
                }
                else if (buttonBEClone.Align == Position.BottomLeft.ToString())
                {
                    align = Position.BottomLeft;
                }
                else if (buttonBEClone.Align == Position.CenterLeft.ToString())
                {
                    align = Position.CenterLeft;
                }
                else if (buttonBEClone.Align == Position.TopLeft.ToString())
                {
                    align = Position.TopLeft;
                }
                else if (buttonBEClone.Align == Position.BottomRight.ToString())
                {
                    align = Position.BottomRight;
                }
                else if (buttonBEClone.Align == Position.CenterRight.ToString())
                {
                    align = Position.CenterRight;
                }
                else if (buttonBEClone.Align == Position.TopRight.ToString())
                {
                    align = Position.TopRight;
                }

                // Same mapping for the image alignment string, falling back to TopCenter.
                if (buttonBEClone.AlignImage == Position.BottomCenter.ToString())
                {
                    alignImage = Position.BottomCenter;
                }
                else if (buttonBEClone.AlignImage == Position.CenterCenter.ToString())
                {
                    alignImage = Position.CenterCenter;
                }
                else if (buttonBEClone.AlignImage == Position.TopCenter.ToString())
                {
                    alignImage = Position.TopCenter;
                }
                else if (buttonBEClone.AlignImage == Position.BottomLeft.ToString())
                {
                    alignImage = Position.BottomLeft;
                }
                else if (buttonBEClone.AlignImage == Position.CenterLeft.ToString())
                {
                    alignImage = Position.CenterLeft;
                }
                else if (buttonBEClone.AlignImage == Position.TopLeft.ToString())
                {
                    alignImage = Position.TopLeft;
                }
                else if (buttonBEClone.AlignImage == Position.BottomRight.ToString())
                {
                    alignImage = Position.BottomRight;
                }
                else if (buttonBEClone.AlignImage == Position.CenterRight.ToString())
                {
                    alignImage = Position.CenterRight;
                }
                else if (buttonBEClone.AlignImage == Position.TopRight.ToString())
                {
                    alignImage = Position.TopRight;
                }

                // The text item carries the clone's text, alignment, font and color; it is added
                // before any image.
                buttonPreviewText = new ItemTextBE(buttonBEClone.Text, align, false, fontDesc, color);

                buttonPreview.AddItemTextBE(buttonPreviewText);

                // An empty Image adds no image item; "[ Select ]" uses the transparent image, and
                // other names are looked up in the user items folder, then in the style icon
                // folder.
                if (!String.IsNullOrEmpty(buttonBEClone.Image))
                {
                    string imageName;
                    string thumbName;
                    if (buttonBEClone.Image.Equals("[ Select ]"))
                    {
                        imageName = Constant.PathStyleImageColor + "transparent.png";
                        thumbName = Constant.PathStyleImageColorThumbs + "transparent.png";
                    }
                    else
                    {
                        if (File.Exists(Constant.PathUserItems + buttonBEClone.Image + ".png"))
                        {
                            imageName = Constant.PathUserItems + buttonBEClone.Image + ".png";
                            thumbName = Constant.PathUserItemThumbs + buttonBEClone.Image + ".png";
                        }
                        else
                        {
                            if (File.Exists(Constant.PathStyleImageIcon + buttonBEClone.Image + ".png"))
                            {
                                imageName = Constant.PathStyleImageIcon + buttonBEClone.Image + ".png";
                                thumbName = Constant.PathStyleImageIconThumbs + buttonBEClone.Image + ".png";
                            }
                            else
                            {
                                imageName = Constant.PathStyleImageColor + "transparent.png";
                                thumbName = Constant.PathStyleImageColorThumbs + "transparent.png";
                            }
                        }
                    }
                    // The full-size image is loaded only to measure it, while the thumbnail is
                    // what gets drawn. A missing or unreadable file makes the Pixbuf constructor
                    // throw, and the rebuild ends in the catch.
                    Gdk.Pixbuf image = new Pixbuf(imageName);

                    // Crop sizes are computed for the 260x130 preview and the button text. The
                    // image keeps its own size only when both dimensions are below the scaled
                    // remaining area. For example, with scale 1 and crops of 0 and 40, a 64x64
                    // image stays 64x64 because 64 < 260 and 64 < 90. Otherwise ButtonBO supplies
                    // the size.
                    int imageCropWidth = Function.GetCropSizeWidth(260, buttonBEClone.Text);
                    int imageCropHeight = Function.GetCropSizeHeight(130, buttonBEClone.Text);


                    if (image.Width < ViewUtils.scale(itemImageWidth - imageCropWidth) && image.Height < ViewUtils.scaleHeight(itemImageHeight - imageCropHeight))
                    {
                        itemImageWidth = image.Width;
                        itemImageHeight = image.Height;
                    }
                    else
                    {
                        ButtonBO.GetInstance().GetItemImageOnButtonSize(260, 130, imageCropWidth, imageCropHeight, out itemImageWidth, out itemImageHeight);
                    }

                    // The transparent "[ Select ]" image is shrunk further by scale(100) and
                    // scaleHeight(120).
                    if (buttonBEClone.Image.Equals("[ Select ]"))
                    {
                        itemImageWidth -= ViewUtils.scale(100);
                        itemImageHeight -= ViewUtils.scaleHeight(120);
                    }
                    buttonPreviewImage = new ItemImageBE(thumbName, itemImageWidth, itemImageHeight, alignImage);
                    buttonPreview.AddItemImageBE(buttonPreviewImage, true);
                }



                // Expands within the row but is not stretched, with 3 pixels of padding.
                hboxPreview.PackStart(buttonPreview, true, false, 3);

                hboxPreview.ShowAll();

                // ActiveText is null while the function combo is still empty, as when a background
                // callback rebuilds the preview during LoadComboBox, so it is checked before
                // comparing.
                if (comboboxFunction != null)
                {
                    if (comboboxFunction.ActiveText != null)
                    {
                        if (!comboboxFunction.ActiveText.Equals("ITEM_N") &&
                                !comboboxFunction.ActiveText.Equals("EMPR_I") &&
                                !comboboxFunction.ActiveText.Equals("EMPL_I") &&
                                !comboboxFunction.ActiveText.Equals("EXTERNO") &&
								!comboboxFunction.ActiveText.Equals("EXTERNAL") &&
								!comboboxFunction.ActiveText.Equals("SCRIPT") &&
                                !comboboxFunction.ActiveText.Equals("EMPRF_I") &&
                                !comboboxFunction.ActiveText.Equals("EMPLF_I") &&
                                !comboboxFunction.ActiveText.Equals("REPORTS"))
                        {
                            buttonSelect.Hide();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Loads the combos in a fixed order: background, image, script, function, then align. The
        /// first four log and rethrow, so a failure skips the later loaders. It is caught here and
        /// only logged, so the constructor still goes on.
        /// </summary>
        private void LoadComboBox()
        {
            try
            {
                LoadComboBoxBackground();
                LoadComboBoxImage();
                LoadComboBoxScript();
                LoadComboBoxFunction();
                LoadComboBoxAlign();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Builds the real grid button from the clone and puts it in place of the old one. It
        /// removes the old widget, creates a CustomButtonCC at the clone's stored size with
        /// full-size images, copies the clone into a new buttonBE that keeps the old grid
        /// placement, and fills the remaining fields from the controls. It then updates the matrix
        /// and table. Errors are logged and swallowed.
        /// </summary>
        private void SaveAtributes()
        {
            try
            {
                // Marks the parent's page as edited.
                parent.FlagEditPage = true;

                //Quita el boton para cambiar el tamano
                tableButtons.Remove(buttonBEClone.Button);

                Gdk.Color color = buttonBEClone.FontColor;
                Pango.FontDescription fontDesc = Pango.FontDescription.FromString(buttonBEClone.FontDescription);

                CustomButtonCC button;

                // Same lookup order as the preview, but with the full-size files, and the button
                // is built at buttonBEClone.Width by buttonBEClone.Height instead of 260x130.
                if (!String.IsNullOrEmpty(buttonBEClone.Style) && !buttonBEClone.Style.Equals("[ Select ]"))
                {
                    string image;
                    if (File.Exists(Constant.PathUserButtons + buttonBEClone.Style + ".png"))
                    {
                        image = Constant.PathUserButtons + buttonBEClone.Style + ".png";
                    }
                    else
                    {
                        if (File.Exists(Constant.PathStyleImageColor + buttonBEClone.Style + ".png"))
                        {
                            image = Constant.PathStyleImageColor + buttonBEClone.Style + ".png";
                        }
                        else
                        {
                            image = Constant.PathStyleImageColor + "transparent.png";
                        }
                    }
                    //Estava default 260x130 e agora colocado o tamanho  que o cliente definiu para o tamanho do botao.
                    button = new CustomButtonCC(image, buttonBEClone.Width, buttonBEClone.Height);
                }
                else
                {
                    string image = Constant.PathStyleImageColor + "transparent.png";
                    //Estava default 260x130 e agora colocado o tamanho  que o cliente definiu para o tamanho do botao.
                    button = new CustomButtonCC(image, buttonBEClone.Width, buttonBEClone.Height);
                }

                // Same text and image alignment mapping as LoadButtonPreview, with the same
                // defaults.
                Position align = Position.BottomCenter;
                Position alignImage = Position.TopCenter;

                if (buttonBEClone.Align == Position.BottomCenter.ToString())
                {
                    align = Position.BottomCenter;
                }
                else if (buttonBEClone.Align == Position.CenterCenter.ToString())
                {
                    align = Position.CenterCenter;
                }
                else if (buttonBEClone.Align == Position.TopCenter.ToString())
                {
                    align = Position.TopCenter;
                }
                else if (buttonBEClone.Align == Position.BottomLeft.ToString())
                {
                    align = Position.BottomLeft;
                }
                else if (buttonBEClone.Align == Position.CenterLeft.ToString())
                {
                    align = Position.CenterLeft;
                }
                else if (buttonBEClone.Align == Position.TopLeft.ToString())
                {
                    align = Position.TopLeft;
                }
                else if (buttonBEClone.Align == Position.BottomRight.ToString())
                {
                    align = Position.BottomRight;
                }
                else if (buttonBEClone.Align == Position.CenterRight.ToString())
                {
                    align = Position.CenterRight;
                }
                else if (buttonBEClone.Align == Position.TopRight.ToString())
                {
                    align = Position.TopRight;
                }

                if (buttonBEClone.AlignImage == Position.BottomCenter.ToString())
                {
                    alignImage = Position.BottomCenter;
                }
                else if (buttonBEClone.AlignImage == Position.CenterCenter.ToString())
                {
                    alignImage = Position.CenterCenter;
                }
                else if (buttonBEClone.AlignImage == Position.TopCenter.ToString())
                {
                    alignImage = Position.TopCenter;
                }
                else if (buttonBEClone.AlignImage == Position.BottomLeft.ToString())
                {
                    alignImage = Position.BottomLeft;
                }
                else if (buttonBEClone.AlignImage == Position.CenterLeft.ToString())
                {
                    alignImage = Position.CenterLeft;
                }
                else if (buttonBEClone.AlignImage == Position.TopLeft.ToString())
                {
                    alignImage = Position.TopLeft;
                }
                else if (buttonBEClone.AlignImage == Position.BottomRight.ToString())
                {
                    alignImage = Position.BottomRight;
                }
                else if (buttonBEClone.AlignImage == Position.CenterRight.ToString())
                {
                    alignImage = Position.CenterRight;
                }
                else if (buttonBEClone.AlignImage == Position.TopRight.ToString())
                {
                    alignImage = Position.TopRight;
                }

                // A price is drawn on the button only when either price option is enabled in the
                // terminal configuration.
                if (IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons || IniFile.TerminalConfiguration.TerminalMisc.ShowCurrencyPriceInItemsButtons)
                {
                    // Tests the clone's Function, which is not changed from the combo in this
                    // class; the combo's value is written to buttonBE.Function only further down.
                    // The comparison ignores case.
                    if (buttonBEClone.Function.Equals("ITEM_N", StringComparison.InvariantCultureIgnoreCase))
                    {
                        //Se exist pre define na descricao do botao da preco.
                        if (!string.IsNullOrEmpty(entryParameter.Text.Trim()) && GlobalVars.GlobalListItemBE != null && GlobalVars.GlobalListItemBE.Count > 0)
                        {
                            ItemBE item = null;
                            // Takes the first item whose KeyId equals the trimmed parameter. The
                            // price is formatted with the currency mask and spaces are removed;
                            // for example, a mask of "0.00" turns 3.5 into "3.50".
                            if ((item = GlobalVars.GlobalListItemBE.FirstOrDefault(x => x.KeyId == entryParameter.Text.Trim())) != null)
                            {
                                button.SetPrice(string.Format("{0:" + GlobalVars.GlobalActualCurrency.MaskCurrency(IniFile.TerminalConfiguration.TerminalMisc.ShowPriceInItemsButtons, true) + "}", item.RetailPrice1).Replace(" ", ""));
                            }
                        }
                    }
                }

                // The text item uses the same values as the preview, but is drawn on the full-size
                // button.
                ItemTextBE textBE = new ItemTextBE(buttonBEClone.Text, align, false, fontDesc, color);

                button.AddItemTextBE(textBE);

                // The image source is the same as in the preview, but uses the full-size file,
                // which is drawn as well as measured.
                if (!String.IsNullOrEmpty(buttonBEClone.Image))
                {
                    //Inicializa a imagem com uma dimensao preferida para a plataforma 
                    int itemImageWidth = 0;
                    int itemImageHeight = 0;
                    string image;
                    if (buttonBEClone.Image.Equals("[ Select ]"))
                    {
                        image = Constant.PathStyleImageColor + "transparent.png";
                    }
                    else
                    {
                        if (File.Exists(Constant.PathUserItems + buttonBEClone.Image + ".png"))
                        {
                            image = Constant.PathUserItems + buttonBEClone.Image + ".png";
                        }
                        else
                        {
                            if (File.Exists(Constant.PathStyleImageIcon + buttonBEClone.Image + ".png"))
                            {
                                image = Constant.PathStyleImageIcon + buttonBEClone.Image + ".png";
                            }
                            else
                            {
                                image = Constant.PathStyleImageColor + "transparent.png";
                            }
                        }
                    }

                    Gdk.Pixbuf imageBuffer = new Pixbuf(image);

                    // Crop sizes use the original buttonBE's width and height, which SaveAtributes
                    // keeps for the saved button anyway.
                    int imageCropWidth = Function.GetCropSizeWidth(buttonBE.Width, buttonBE.Text);
                    int imageCropHeight = Function.GetCropSizeHeight(buttonBE.Height, buttonBE.Text);


                    // Same fit test as the preview: the native size is kept only if both
                    // dimensions are below the scaled button area minus the crop; otherwise
                    // ButtonBO computes the size.
                    if (imageBuffer.Width < ViewUtils.scale(buttonBE.Width - imageCropWidth) && imageBuffer.Height < ViewUtils.scaleHeight(buttonBE.Height - imageCropHeight))
                    {
                        itemImageWidth = imageBuffer.Width;
                        itemImageHeight = imageBuffer.Height;
                    }
                    else
                    {
                        ButtonBO.GetInstance().GetItemImageOnButtonSize(buttonBE.Width, buttonBE.Height, imageCropWidth, imageCropHeight, out itemImageWidth, out itemImageHeight);
                    }

                    // The transparent "[ Select ]" image replaces the computed size with
                    // scale(Width - 50) by scaleHeight(Height - 100); at scale 1 a 260x130 button
                    // gives 210x30.
                    if (buttonBEClone.Image.Equals("[ Select ]"))
                    {
                        itemImageWidth = ViewUtils.scale(buttonBE.Width - 50);
                        itemImageHeight = ViewUtils.scaleHeight(buttonBE.Height - 100);
                    }

                    ItemImageBE imageBE = new ItemImageBE(image, itemImageWidth, itemImageHeight, alignImage);

                    button.AddItemImageBE(imageBE);
                }

                // The new button keeps the old Id, which UpdateById uses to find its matrix entry,
                // and its clicks go to the parent's GetActiveButton.
                button.Id = buttonBEClone.Id;
                button.Clicked += parent.GetActiveButton;

                buttonBEClone.Button = button;

                // Grid placement and size are saved from the original before buttonBE is replaced,
                // then restored onto the copy, so geometry on the clone never moves the button.
                uint left = buttonBE.Left;
                uint right = buttonBE.Right;
                uint top = buttonBE.Top;
                uint bottom = buttonBE.Bottom;
                int width = buttonBE.Width;
                int height = buttonBE.Height;

                buttonBE = buttonBEClone.Clone();

                buttonBE.Left = left;
                buttonBE.Right = right;
                buttonBE.Top = top;
                buttonBE.Bottom = bottom;
                buttonBE.Width = width;
                buttonBE.Height = height;
                // A combo text not found in ListFunctions is saved as "[ Select ]". For example, a
                // half-typed "ITE" is not kept.
                buttonBE.Function = ListFunctions.Contains(comboboxFunction.ActiveText) ? comboboxFunction.ActiveText : "[ Select ]";
                // Taken directly from the script combo, which has no active text if
                // LoadComboBoxScript found no XML file.
                buttonBE.Script = comboboxScript.ActiveText;
                // The password and both parameters are saved trimmed, so "  12 " is stored as
                // "12".
                buttonBE.Password = entryPassword.Text.Trim();
                buttonBE.Parameter = entryParameter.Text.Trim();
                buttonBE.ParameterPage = entryParameterPage.Text.Trim();

                // Application.Invoke runs the ARTIGOS call on the GTK main loop. The lambda reads
                // the buttonBE field when the press happens, not when it subscribes.
                buttonBE.Button.LongPress += new LongPressEventHandler(_ =>
                {
                    Gtk.Application.Invoke((a, b) =>
                    {
                        ItemsSelectionWT.GetInstance().ARTIGOS(buttonBE.Button);
                    });
                });

                // The matrix entry is updated first and the button inserted into the table second;
                // ShowAll is needed because the new widget starts hidden.
                ButtonBO.GetInstance().UpdateById(buttonBE, ref matrixBE);
                ButtonBO.GetInstance().InsertIntoTable(buttonBE, ref tableButtons);
                tableButtons.ShowAll();


            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Borrows MainWindow's shared background combo: it swaps MainWindow's handler for this
        /// window's, selects the clone's style and inserts the combo into hboxColor.
        /// CommonCodeOnExit takes it out again. Errors are logged and rethrown to LoadComboBox.
        /// </summary>
        private void LoadComboBoxBackground()
        {
            try
            {
                if (MainWindow.ComboButtonControllBackground)
                {
                    // MainWindow's handler is detached only when its flag says it is attached, and
                    // the flag is then cleared so it is not detached twice.
                    MainWindow.ComboButtonBackground.OnComboClickEvent -= MainWindow.OnComboChanged;
                    MainWindow.ComboButtonControllBackground = false;
                }
                MainWindow.ComboButtonBackground.OnComboClickEvent += new CustomComboBoxCC.ComboClickEvent(OnComboboxCcBackgroundChanged);
                // If SetPosition raises the click event, OnComboboxCcBackgroundChanged ignores a
                // "[ Select ]" value because flagBackground is still false.
                MainWindow.ComboButtonBackground.SetPosition(buttonBEClone.Style);

                MainWindow.ComboButtonBackground.SetSizeRequest(300, 40);
                // Inserted at index 1, between the Background label and the add-color button.
                hboxColor.Add(MainWindow.ComboButtonBackground);
                global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(hboxColor[MainWindow.ComboButtonBackground]));
                w24.Position = 1;

                hboxColor.ShowAll();

                flagBackground = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Borrows MainWindow's shared image combo in the same way. Because flagImage is set only
        /// at the end, every image callback raised while positioning it is ignored.
        /// </summary>
        private void LoadComboBoxImage()
        {
            try
            {
                if (MainWindow.ComboButtonControllImage)
                {
                    MainWindow.ComboButtonImage.OnComboClickEvent -= MainWindow.OnComboChanged;
                    MainWindow.ComboButtonControllImage = false;
                }
                MainWindow.ComboButtonImage.OnComboClickEvent += new CustomComboBoxCC.ComboClickEvent(OnComboboxCcImageChanged);
                MainWindow.ComboButtonImage.SetPosition(buttonBEClone.Image);

                MainWindow.ComboButtonImage.SetSizeRequest(300, 40);
                // Packed from the start, so it sits before the add-image button, which was packed
                // from the end.
                hboxImage.PackStart(MainWindow.ComboButtonImage);

                hboxImage.ShowAll();

                flagImage = true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

		/// <summary>
		/// Chooses which name column the function combo shows and sorts by, and which column
		/// ButtonFindFunctionOnClicked shows first and writes back.
		/// </summary>
		RalnoRa.Utils.CountryCode _currentCountryCode;

        /// <summary>
        /// Fills the function combo and the picker's row list. It picks a country code, sorts the
        /// global function list by that language's column, and prepends "[ Select ]". It then
        /// appends built-in, injected and API functions, keeping a running index to select the
        /// stored function. The picker list is sorted ordinally afterwards, and the entry is wired
        /// to upper-case typed text.
        /// </summary>
        private void LoadComboBoxFunction()
        {
            try
            {

				// The client country is the default. A FunctionLang setting overrides it: PT
				// selects Portugal, ES selects Spain, and EN, IT and RU select UnitedKingdom, so
				// "IT" shows English names.
				_currentCountryCode = (CountryCode)SolroMex.ClientCountryCode;
				if (!String.IsNullOrEmpty(IniFile.FunctionLang))
				{
					if (IniFile.FunctionLang.Equals("PT"))
                        _currentCountryCode = RalnoRa.Utils.CountryCode.Portugal;
					else if (IniFile.FunctionLang.Equals("EN"))
						_currentCountryCode = RalnoRa.Utils.CountryCode.UnitedKingdom;
					else if (IniFile.FunctionLang.Equals("ES"))
						_currentCountryCode = RalnoRa.Utils.CountryCode.Spain;
					else if (IniFile.FunctionLang.Equals("IT"))
						_currentCountryCode = RalnoRa.Utils.CountryCode.UnitedKingdom;
					else if (IniFile.FunctionLang.Equals("RU"))
						_currentCountryCode = RalnoRa.Utils.CountryCode.UnitedKingdom;
					else _currentCountryCode = (CountryCode)SolroMex.ClientCountryCode;
                }
                else
                {
                    // With no FunctionLang, only Lang "ES" or "DO" overrides the client country;
                    // other languages keep it.
                    if (IniFile.Lang == "ES")
                        _currentCountryCode = CountryCode.Spain;
                    else if (IniFile.Lang == "DO")
                        _currentCountryCode = CountryCode.DominicanReplublic;
                }

                List<XmlComboBoxBE> ListFunctionsAux = new List<XmlComboBoxBE>();
                // This assignment makes ListFunctionsAux the global list itself, so the sorts
                // below reorder GlobalVars.GlobalListFunctions in place for every other reader,
                // and the new list above is dropped.
                ListFunctionsAux = GlobalVars.GlobalListFunctions;

                if (_currentCountryCode == RalnoRa.Utils.CountryCode.Portugal || _currentCountryCode == RalnoRa.Utils.CountryCode.Brazil ||
                        _currentCountryCode == RalnoRa.Utils.CountryCode.WestTimor || _currentCountryCode == RalnoRa.Utils.CountryCode.AngolaNew)
                {
                    // Portugal, Brazil, WestTimor and AngolaNew sort by Content, Spain and
                    // DominicanReplublic by ContentES, and the rest by ContentEN. CompareTo is
                    // culture-sensitive, unlike the ordinal sort of the picker list below.
                    if (ListFunctionsAux.Count > 0)
                        ListFunctionsAux.Sort((X, Y) => X.Content.CompareTo(Y.Content));
                }
                else if (_currentCountryCode == RalnoRa.Utils.CountryCode.Spain || _currentCountryCode == RalnoRa.Utils.CountryCode.DominicanReplublic)
                {
                    if (ListFunctionsAux.Count > 0)
                        ListFunctionsAux.Sort((X, Y) => X.ContentES.CompareTo(Y.ContentES));
                }
                else if (ListFunctionsAux.Count > 0)
                    ListFunctionsAux.Sort((X, Y) => X.ContentEN.CompareTo(Y.ContentEN));

				// Index 0 is "[ Select ]" in ListFunctions, in the combo and in the picker list,
				// and is the selection when nothing matches.
				ListFunctions.Add("[ Select ]");
                comboboxFunction.AppendText("[ Select ]");
                comboboxFunction.Active = 0;

				_functionObjectList = new List<FunctionData>();
				_functionObjectList.Add(new FunctionData("[ Select ]", "[ Select ]", "[ Select ]", ""));

                // i is the combo index of the next appended name. If the third function appended
                // matches, Active becomes 3, because "[ Select ]" occupies 0.
                int i = 1;
                if (_currentCountryCode == CountryCode.Portugal || _currentCountryCode == CountryCode.Brazil ||
                    _currentCountryCode == RalnoRa.Utils.CountryCode.WestTimor || _currentCountryCode == RalnoRa.Utils.CountryCode.AngolaNew)
                {
                    foreach (XmlComboBoxBE xmlBE in ListFunctionsAux)
                    {
                        ListFunctions.Add(xmlBE.Content);
						_functionObjectList.Add(new FunctionData(xmlBE.Content, xmlBE.ContentEN, xmlBE.ContentES, ""));
						comboboxFunction.AppendText(xmlBE.Content);

						// Both the shown name and the stored function are passed through
						// Localization.PTFunction before comparing. The injected and API functions
						// below compare exact names instead.
						if (Localization.PTFunction(xmlBE.Content).Equals(Localization.PTFunction(buttonBEClone.Function)))
					    	comboboxFunction.Active = i;

					    i++;
					}
				}
				else if (_currentCountryCode == CountryCode.Spain || _currentCountryCode == CountryCode.DominicanReplublic)
				{
					foreach (XmlComboBoxBE xmlBE in ListFunctionsAux)
					{
						ListFunctions.Add(xmlBE.ContentES);
						_functionObjectList.Add(new FunctionData(xmlBE.Content, xmlBE.ContentEN, xmlBE.ContentES, ""));
						comboboxFunction.AppendText(xmlBE.ContentES);

						if (Localization.PTFunction(xmlBE.ContentES).Equals(Localization.PTFunction(buttonBEClone.Function)))
							comboboxFunction.Active = i;

						i++;
					}
				}
				else
				{
					foreach (XmlComboBoxBE xmlBE in ListFunctionsAux)
					{
						ListFunctions.Add(xmlBE.ContentEN);
						_functionObjectList.Add(new FunctionData(xmlBE.Content, xmlBE.ContentEN, xmlBE.ContentES, ""));
						comboboxFunction.AppendText(xmlBE.ContentEN);

						if (Localization.PTFunction(xmlBE.ContentEN).Equals(Localization.PTFunction(buttonBEClone.Function)))
							comboboxFunction.Active = i;

						i++;
					}
				}

				//Verificar para os injected pelo xfrontoffice.uitls.cs .
				if (parent.mainWindow.InjectedFunctions != null)
				{
					// Only functions reporting CanBeLoaded are added. Their name fills all three
					// language columns, so they appear identically in every language.
					foreach (Lazy<XDFunction> injectedFunction in parent.mainWindow.InjectedFunctions)
					{
						if (injectedFunction.Value.GetFunctionProperties().CanBeLoaded())
						{
							String functionName = injectedFunction.Value.GetFunctionName();

							// Get the function description attribute of the function
							FunctionDescriptionAttribute desc = null;
							// The description comes from the first FunctionDescriptionAttribute,
							// inherited ones included, and is empty when none is present.
							object[] o = injectedFunction.Value.GetType().GetCustomAttributes(typeof(FunctionDescriptionAttribute), true);
							if (o != null && o.Length > 0)
							{
								desc = o[0] as FunctionDescriptionAttribute;
							}

							_functionObjectList.Add(new FunctionData(functionName, functionName, functionName, desc == null ? "" : desc.Description));
							ListFunctions.Add(functionName);
							comboboxFunction.AppendText(functionName);

							if (buttonBEClone.Function.Equals(functionName))
								comboboxFunction.Active = i;

							i++;
						}
					}

					//Mete todos os injectedfunctions por ordem alfabetica
					//funcionou, mesmo que já estejam na lista por impor
					comboboxFunction.AscendingSort();
				}

                //Verificar para os injected pelo library API.
                if (parent.mainWindow.InjectedAPIFunctions != null)
                {
                    // Each API function is loaded in its own try, so one that fails, including
                    // when its lazy Value is created, is logged and the rest still load.
                    foreach (var apiFunction in parent.mainWindow.InjectedAPIFunctions)
                    {
                        try
                        {
                            if (apiFunction.Value.CanBeLoaded)
                            {
                                String functionName = apiFunction.Value.CommandKey;

                                _functionObjectList.Add(new FunctionData(functionName, functionName, functionName, ""));
                                ListFunctions.Add(functionName);
                                comboboxFunction.AppendText(functionName);

                                if (buttonBEClone.Function.Equals(functionName))
                                    comboboxFunction.Active = i;

                                i++;
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Error loading a common function");
                            Log.Write(ex);
                        }
                    }

                    //Mete todos os injectedfunctions por ordem alfabetica
                    //funcionou, mesmo que já estejam na lista por impor
                    comboboxFunction.AscendingSort();
                }

				// The picker list is sorted ordinally by the chosen country's column. With ordinal
				// order, "[ Select ]" (character 91) sorts after names starting with an upper-case
				// letter or a digit and before lower-case ones.
				if (_functionObjectList.Count > 0)
				{
					switch (_currentCountryCode)
					{
						case CountryCode.Brazil:
						case CountryCode.AngolaNew:
						case CountryCode.WestTimor:
						case CountryCode.MozambiqueNew:
						case CountryCode.Portugal:
							_functionObjectList.Sort((X, Y) => String.Compare(X.Content, Y.Content, StringComparison.Ordinal));
							break;
						case CountryCode.France:
						case CountryCode.Italy:
						case CountryCode.UnitedKingdom:
						case CountryCode.Luxemburgo:
							_functionObjectList.Sort((X, Y) => String.Compare(X.ContentEN, Y.ContentEN, StringComparison.Ordinal));
							break;
						case CountryCode.DominicanReplublic:
						case CountryCode.Spain:
							_functionObjectList.Sort((X, Y) => String.Compare(X.ContentES, Y.ContentES, StringComparison.Ordinal));
							break;
						default:
							_functionObjectList.Sort((X, Y) => String.Compare(X.Content, Y.Content, StringComparison.Ordinal));
							break;
					}
				}

                // Typed text is upper-cased, which matters because the function names are compared
                // case-sensitively elsewhere in this class.
                comboboxFunction.Entry.TextInserted += OnComboFunctionTextInserted;
                comboboxFunction.Entry.TextDeleted += OnComboFunctionTextDeleted;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

		/// <summary>
		/// Rows for the ButtonFindFunctionOnClicked picker, each holding all three language names
		/// and a description; it is kept apart from the combo's plain strings.
		/// </summary>
		private List<FunctionData> _functionObjectList;
		
        /// <summary>
        /// Fills the script combo only when the script XML file exists; otherwise the combo stays
        /// empty. "[ Select ]" is index 0, and the stored Script is selected by exact match.
        /// </summary>
        private void LoadComboBoxScript()
        {
            try
            {
                List<XmlComboBoxBE> ListScript = new List<XmlComboBoxBE>();
                if (File.Exists(Constant.PathXml + "POS_COMBO_BOX_SCRIPT_BUTTON.xml"))
                {
                    ListScript = XmlComboBoxBO.GetInstance().LoadXml("POS_COMBO_BOX_SCRIPT_BUTTON.xml");

                    comboboxScript.AppendText("[ Select ]");
                    comboboxScript.Active = 0;
                    int i = 1;
                    foreach (XmlComboBoxBE xmlBE in ListScript)
                    {
                        comboboxScript.AppendText(xmlBE.Content);

                        if (xmlBE.Content.Equals(buttonBEClone.Script))
                            comboboxScript.Active = i;

                        i++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Both align combos get the same nine translated captions in the same order.
        /// GetButtonAlignValue must return an index that matches this order. Setting Active raises
        /// Changed, so OnComboboxAlignChanged writes both alignments back into the clone and
        /// rebuilds the preview.
        /// </summary>
        private void LoadComboBoxAlign()
        {

            comboboxAlign.AppendText(Language.Translate(15074));
            comboboxAlign.AppendText(Language.Translate(15073));
            comboboxAlign.AppendText(Language.Translate(15072));
            comboboxAlign.AppendText(Language.Translate(15071));
            comboboxAlign.AppendText(Language.Translate(15070));
            comboboxAlign.AppendText(Language.Translate(15069));
            comboboxAlign.AppendText(Language.Translate(15077));
            comboboxAlign.AppendText(Language.Translate(15076));
            comboboxAlign.AppendText(Language.Translate(15075));

            comboboxImageAlign.AppendText(Language.Translate(15074));
            comboboxImageAlign.AppendText(Language.Translate(15073));
            comboboxImageAlign.AppendText(Language.Translate(15072));
            comboboxImageAlign.AppendText(Language.Translate(15071));
            comboboxImageAlign.AppendText(Language.Translate(15070));
            comboboxImageAlign.AppendText(Language.Translate(15069));
            comboboxImageAlign.AppendText(Language.Translate(15077));
            comboboxImageAlign.AppendText(Language.Translate(15076));
            comboboxImageAlign.AppendText(Language.Translate(15075));

            comboboxAlign.Active = (int)Function.GetButtonAlignValue(buttonBEClone.Align);
            comboboxImageAlign.Active = (int)Function.GetButtonAlignValue(buttonBEClone.AlignImage);
        }
        #endregion

        #region Events

        /// <summary>
        /// To do some common things
        /// </summary>
        private void CommonCodeOnExit()
        {
            hboxImage.Remove(MainWindow.ComboButtonImage);
            hboxColor.Remove(MainWindow.ComboButtonBackground);
            MainWindow.ComboButtonImage.OnComboClickEvent -= new CustomComboBoxCC.ComboClickEvent(OnComboboxCcImageChanged);
            MainWindow.ComboButtonBackground.OnComboClickEvent -= new CustomComboBoxCC.ComboClickEvent(OnComboboxCcBackgroundChanged);
        }

        /// <summary>
        /// Opens a searchable grid of all functions. The columns put the country's language first,
        /// followed by the others and the description. The chosen row's name in the same language
        /// is written into the combo.
        /// </summary>
        private void ButtonFindFunctionOnClicked(XDctrButtonWT button)
        {
			List<XDctrGridViewColumn.Settings> descWithLang = null;
			switch(_currentCountryCode)
			{
				case CountryCode.France:
				case CountryCode.Italy:
				case CountryCode.UnitedKingdom:
				case CountryCode.Luxemburgo:
					descWithLang = new List<XDctrGridViewColumn.Settings>
					{
						new XDctrGridViewColumn.Settings("ContentEN") { Caption = "EN" },
						new XDctrGridViewColumn.Settings("Content") { Caption = "PT" },
						new XDctrGridViewColumn.Settings("ContentES") { Caption = "ES" },
						new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
					};
				break;
				case CountryCode.DominicanReplublic:
				case CountryCode.Spain:
					descWithLang = new List<XDctrGridViewColumn.Settings>
					{
						new XDctrGridViewColumn.Settings("ContentES") { Caption = "ES" },
						new XDctrGridViewColumn.Settings("Content") { Caption = "PT" },
						new XDctrGridViewColumn.Settings("ContentEN") { Caption = "EN" },
						new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
					};
				break;
				default:
					descWithLang = new List<XDctrGridViewColumn.Settings>
					{
						new XDctrGridViewColumn.Settings("Content") { Caption = "PT" },
						new XDctrGridViewColumn.Settings("ContentEN") { Caption = "EN" },
						new XDctrGridViewColumn.Settings("ContentES") { Caption = "ES" },
						new XDctrGridViewColumn.Settings("Description") { Caption = Language.Translate(70) }
					};
				break;
			}


			// The search form is 1024x600 over _functionObjectList; a null selection means nothing
			// was chosen and the combo is left as it was.
			var selectionForm = new QuickListSearchUI<FunctionData>(this, _functionObjectList, QuickSearchTypes.Selection, 1024, 600, descWithLang);
			var selectedFunction = selectionForm.GetSelectedItem();

			if (selectedFunction == null)
				return;

			var functionContent = "";
			
			// Picks the name column for the country. For example, Spain writes ContentES;
			// countries not listed fall back to Content.
			switch (_currentCountryCode)
			{
				case CountryCode.Brazil:
				case CountryCode.AngolaNew:
				case CountryCode.WestTimor:
				case CountryCode.MozambiqueNew:
				case CountryCode.Portugal:
					functionContent = selectedFunction.Content;
                break;
                case CountryCode.France:
				case CountryCode.Italy:
				case CountryCode.UnitedKingdom:
				case CountryCode.Luxemburgo:
					functionContent = selectedFunction.ContentEN;
				break;
				case CountryCode.DominicanReplublic:
				case CountryCode.Spain:
					functionContent = selectedFunction.ContentES;
				break;
				default:
					functionContent = selectedFunction.Content;
				break;
			}

			// Setting ActiveText raises the entry's Changed event, so
			// OnComboboxFunctionXDComboBoxChage updates the select button for the new function.
			comboboxFunction.ActiveText = functionContent;
		}

		/// <summary>
		/// Detaches the shared combos, closes this window, and refreshes the parent by hiding it
		/// and showing it again. ShowAll also shows every child of the parent.
		/// </summary>
		protected void OnButtonCancelClicked(XDctrButtonWT sender)
        {
            CommonCodeOnExit();
            this.Destroy();
            parent.Hide();
            parent.ShowAll();
        }

        /// <summary>
        /// Stores the chosen font's description in the clone and redraws the preview with it.
        /// </summary>
        protected void OnFontButtonFontSet(object sender, EventArgs e)
        {
            buttonBEClone.FontDescription = fontButton.FontName;
            LoadButtonPreview();
        }

        /// <summary>
        /// Stores the chosen text color in the clone and redraws the preview.
        /// </summary>
        protected void OnColorButtonColorSet(object sender, EventArgs e)
        {
            buttonBEClone.FontColor = colorButton.Color;
            LoadButtonPreview();
        }

        /// <summary>
        /// Before flagBackground is set, a "[ Select ]" callback is ignored. Afterwards every text
        /// is stored, so choosing "[ Select ]" makes the preview fall back to the transparent
        /// background.
        /// </summary>
        protected void OnComboboxCcBackgroundChanged(string text, int id)
        {
            try
            {
                if (!text.Equals("[ Select ]") || flagBackground)
                {
                    buttonBEClone.Style = text;
                    LoadButtonPreview();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Callbacks raised before LoadComboBoxImage finishes are ignored. After that the chosen
        /// name, including "[ Select ]", becomes the clone's image.
        /// </summary>
        protected void OnComboboxCcImageChanged(string text, int id)
        {
            try
            {
                if (flagImage)
                {
                    buttonBEClone.Image = text;
                    LoadButtonPreview();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return;
            }
        }

        /// <summary>
        /// Only when the function is "ITEM_N" and flagItem is set: the text goes into the entry and
        /// the clone, and the id goes into Parameter as a decimal string. Setting entryText also
        /// runs OnEntryNameChanged, so the preview is rebuilt twice.
        /// </summary>
        protected void OnComboboxCcItemChanged(string text, int id)
        {
            if (comboboxFunction.ActiveText.Equals("ITEM_N") && flagItem)
            {
                entryText.Text = text;
                buttonBEClone.Text = text;
                buttonBEClone.Parameter = id.ToString();
                LoadButtonPreview();
            }
        }

        /// <summary>
        /// Shared by both align combos: each call reads both and leaves a value unchanged when its
        /// combo has no active text.
        /// </summary>
        protected void OnComboboxAlignChanged(object sender, System.EventArgs e)
        {
            if (!String.IsNullOrEmpty(comboboxAlign.ActiveText))
            {
                buttonBEClone.Align = Function.GetButtonAlignText(comboboxAlign.ActiveText);
            }
            if (!String.IsNullOrEmpty(comboboxImageAlign.ActiveText))
            {
                buttonBEClone.AlignImage = Function.GetButtonAlignText(comboboxImageAlign.ActiveText);
            }
            LoadButtonPreview();
        }

        /// <summary>
        /// Stores the trimmed text in the clone and redraws the preview. It can only hide
        /// buttonSelect; showing it is left to OnComboboxFunctionXDComboBoxChage.
        /// </summary>
        protected void OnEntryNameChanged(object sender, EventArgs e)
        {
            buttonBEClone.Text = entryText.Text.Trim();
            LoadButtonPreview();

            if (!comboboxFunction.ActiveText.Equals("ITEM_N") &&
                    !comboboxFunction.ActiveText.Equals("EMPR_I") &&
                    !comboboxFunction.ActiveText.Equals("EMPL_I") &&
                    !comboboxFunction.ActiveText.Equals("EXTERNO") &&
					!comboboxFunction.ActiveText.Equals("EXTERNAL") &&
					!comboboxFunction.ActiveText.Equals("SCRIPT") &&
                    !comboboxFunction.ActiveText.Equals("EMPRF_I") &&
                    !comboboxFunction.ActiveText.Equals("EMPLF_I") &&
                    !comboboxFunction.ActiveText.Equals("REPORTS"))
            {
                buttonSelect.Hide();
            }
        }

        /// <summary>
        /// Copies a picked image into the user buttons folder under its cleared name, with the last
        /// four characters replaced by ".png". For example, "logo.jpg" becomes "logo.png". The
        /// thumbnail is then added to the shared background combo and selected. An existing target
        /// file is reported rather than overwritten; a failing copy is logged and reported.
        /// </summary>
        protected void OnButtonAddColorClicked(XDctrButtonWT sender)
        {
            ImageSelectorDG imageSelector = new ImageSelectorDG(this);

            string newImagePath = imageSelector.GetImagePath();
            string imageName = System.IO.Path.GetFileName(newImagePath);

            // The target path is computed before the empty check below; only after that check is
            // anything copied.
            string auxImageName = Constant.PathUserButtons + RalnoRa.Utils.StringUtils.GetClearString(imageName);
            auxImageName = auxImageName.Substring(0, auxImageName.Length - 4) + ".png";

            if (String.IsNullOrEmpty(newImagePath))
            {
                //Nao escolheu nada na janela de selecao de imagens.
                return;
            }

            try
            {
                if (!File.Exists(auxImageName))
                { /*First part: Show if is not already in the folder*/

                    File.Copy(newImagePath, auxImageName);
                    imageName = RalnoRa.Utils.StringUtils.GetClearString(imageName);
                    imageName = imageName.Substring(0, imageName.Length - 4);
                    // The thumbnail is looked up by the cleared name without its last four
                    // characters, as the file was copied. A missing thumbnail shows an error, but
                    // the combo is still positioned.
                    Gdk.Pixbuf image = Function.GetThumbForCombo(Constant.PathUserButtonThumbs + imageName + ".png");
                    if (image != null)
                        MainWindow.ComboButtonBackground.AddItem(image, imageName, MainWindow.ComboButtonBackground.Count());
                    else
                        MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2304));

                    // Selects the new entry; any change callback it raises stores the name as the
                    // clone's Style through OnComboboxCcBackgroundChanged.
                    MainWindow.ComboButtonBackground.SetPosition(imageName);
                }
                else
                {
                    /* Second part: To inform that the image already exists*/
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(20491));//Icon already exists.
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2301)); //Imposible to copy the image.
            }
        }

        /// <summary>
        /// Same flow for item images: copied into the user items folder as ".png", and its
        /// thumbnail added to the shared image combo and selected.
        /// </summary>
        protected void OnButtonAddImageClicked(XDctrButtonWT sender)
        {
            ImageSelectorDG imageSelector = new ImageSelectorDG(this);

            string newImagePath = imageSelector.GetImagePath();
            string imageName = System.IO.Path.GetFileName(newImagePath);

            string auxImageName = Constant.PathUserItems + RalnoRa.Utils.StringUtils.GetClearString(imageName);

            auxImageName = auxImageName.Substring(0, auxImageName.Length - 4) + ".png";

            if (String.IsNullOrEmpty(newImagePath))
            {
                return;
            }

            try
            {
                if (!File.Exists(auxImageName))
                {/*First part: To show the image if is not already in the folder*/
                    File.Copy(newImagePath, auxImageName);
                    imageName = RalnoRa.Utils.StringUtils.GetClearString(imageName);
                    imageName = imageName.Substring(0, imageName.Length - 4);
                    Gdk.Pixbuf image = Function.GetThumbForCombo(Constant.PathUserItemThumbs + imageName + ".png");
                    if (image != null)
                        MainWindow.ComboButtonImage.AddItem(image, imageName, MainWindow.ComboButtonImage.Count());
                    else
                        MessageDG.ShowError(Constant.ApplicationName, Language.Translate(2304));
                    MainWindow.ComboButtonImage.SetPosition(imageName);
                }
                else
                {
                    /*Second part: to Inform that the icon already exists in the universal folder*/
                    MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(2301));
                }

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(20491));
            }
        }

        /// <summary>
        /// After loading, typing into the parameter fills the button text. For "ITEM_N" the item is
        /// looked up by KeyId, using the short name or the description depending on configuration.
        /// For the four user functions the id is parsed and the user's name is used. Before
        /// flagOpen is cleared, nothing happens.
        /// </summary>
        protected void OnEntryParameterTextInserted(object o, TextInsertedArgs args)
        {
            if (comboboxFunction.ActiveText.Equals("ITEM_N") && !flagOpen)
            {
                ItemBE item = null;
                try
                {
                    // Single throws when no item or more than one item matches; both cases fall
                    // into the catch and show the not-found text.
                    item = GlobalVars.GlobalListItemBE.Single(l => l.KeyId == entryParameter.Text);
                }
                catch (Exception)
                {
                    item = null;
                }

                if (item != null)
                {
                    entryText.Text = IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? item.ShortName1 : item.Description;
                    buttonBEClone.Text = IniFile.TerminalConfiguration.TerminalMisc.UseShortDescription ? item.ShortName1 : item.Description;
                    LoadButtonPreview();
                }
                else
                {
                    entryText.Text = Language.Translate(2114);
                    buttonBEClone.Text = Language.Translate(2114);
                    LoadButtonPreview();
                }
            }
            else if (comboboxFunction.ActiveText.Equals("EMPR_I") || comboboxFunction.ActiveText.Equals("EMPRF_I") || comboboxFunction.ActiveText.Equals("EMPL_I") || comboboxFunction.ActiveText.Equals("EMPLF_I"))
            {
                UserProvider user = new UserProvider();

	             Int32 userId = 0;

	             // A non-numeric parameter such as "12a" fails TryParse and is ignored, as is an
	             // id that Get returns null for.
	             if (!flagOpen && Int32.TryParse(entryParameter.Text, out userId))
                 {
		              RalnoRa.Entities.UserBE userBE = user.Get(userId);
	                  if (userBE != null)
	                  {
		              	entryText.Text = userBE.Name;
						buttonBEClone.Text = userBE.Name;
						LoadButtonPreview();
	                  }

                 }
            }
        }

        /// <summary>
        /// The search form gets a filter expression for items. Assigning the returned id runs
        /// OnEntryParameterTextInserted, which looks the item up and fills the text.
        /// </summary>
        protected void OnButtonSelectItemsClicked(XDctrButtonWT sender)
        {
            ItemSearchUI itemSearch = new ItemSearchUI(this, "discontinued=0 and itemtype <> 15");
            String itemId = itemSearch.SelectItem();
            ShowAll();
            entryParameter.Text = itemId;
        }

        /// <summary>
        /// Lists all users for picking; a null list shows an information message. The chosen user's
        /// Id is written as text, which then triggers the user lookup.
        /// </summary>
        protected void OnButtonSelectUsersClicked(XDctrButtonWT sender)
        {
            UserProvider user = new UserProvider();
            List<RalnoRa.Entities.UserBE> listUser = user.GetAll();

            if (listUser != null)
            {
                QuickListSearchUI<RalnoRa.Entities.UserBE> list = new QuickListSearchUI<RalnoRa.Entities.UserBE>(this, listUser, QuickSearchTypes.Users);
                RalnoRa.Entities.UserBE selectedUser = list.GetSelectedItem();

                if (selectedUser == null)
                    return;

	            entryParameter.Text = selectedUser.Id + "";
            }
            else
            {
                MessageDG.ShowInfo(this, Constant.ApplicationName, Language.Translate(2054));
            }
        }

        /// <summary>
        /// Writes the full path of the chosen file into the parameter; Cancel leaves it unchanged,
        /// and the dialog is destroyed in both cases.
        /// </summary>
        protected void OnButtonShowFiles(XDctrButtonWT sender)
        {
            FileChooserDialog fileChooseDialog = new FileChooserDialog("Choose the file to open", this, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            fileChooseDialog.Modal = true;
            fileChooseDialog.TransientFor = this;

            if (fileChooseDialog.Run() == (int)ResponseType.Accept)
            {
                entryParameter.Text = fileChooseDialog.Filename;
            }
            fileChooseDialog.Destroy();
        }

        protected void OnButtonShowFilesS(XDctrButtonWT sender)
        {
            FileChooserDialog fileChooseDialog = new FileChooserDialog("Choose the file to open", this, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            // The starting folder is resolved against the process's current directory, two levels
            // up.
            fileChooseDialog.SetCurrentFolder(System.IO.Path.GetFullPath("..//..//scripts"));
            fileChooseDialog.Modal = true;
            fileChooseDialog.TransientFor = this;

            if (fileChooseDialog.Run() == (int)ResponseType.Accept)
            {
                entryParameter.Text = fileChooseDialog.Filename;
            }
            fileChooseDialog.Destroy();
        }

        protected void OnButtonShowFilesDOK(XDctrButtonWT sender)
        {
            FileChooserDialog fileChooseDialog = new FileChooserDialog("Choose the file to open", this, FileChooserAction.Open, "Cancel", ResponseType.Cancel, "Open", ResponseType.Accept);
            fileChooseDialog.SetCurrentFolder(System.IO.Path.GetFullPath("..//..//doclayout"));
            fileChooseDialog.Modal = true;
            fileChooseDialog.TransientFor = this;

            if (fileChooseDialog.Run() == (int)ResponseType.Accept)
            {
                // Only the file name is kept, splitting on both separator styles; for example,
                // "/opt/doclayout/ticket.xml" gives "ticket.xml".
                string[] nameAux = fileChooseDialog.Filename.Replace("\\", "|").Replace("/", "|").Split('|');
                if (nameAux.Length > 0)
                    entryParameter.Text = nameAux[nameAux.Length - 1];
                else
                    entryParameter.Text = "";
            }
            fileChooseDialog.Destroy();
        }

        /// <summary>
        /// Opens the report selector and writes the id into the parameter whenever it raises
        /// ReportSelected; nothing waits for the selector here.
        /// </summary>
        protected void OnButtonSelectReportsClicked(XDctrButtonWT sender)
        {
            SelectSyvoVanUI select = new SelectSyvoVanUI(this);
            select.ReportSelected += delegate(string id)
            {
                entryParameter.Text = id;
            };
        }


        /// <summary>
        /// Closing the window does the same as the Cancel click: detaches the shared combos,
        /// destroys this window and refreshes the parent.
        /// </summary>
        protected void OnDeleteEvent(object o, DeleteEventArgs args)
        {
            CommonCodeOnExit();
            this.Destroy();
            parent.Hide();
            parent.ShowAll();
        }

        /// <summary>
        /// Upper-cases the whole entry on each insertion; typing "item_n" ends as "ITEM_N", which
        /// the exact comparisons in this class then match.
        /// </summary>
        protected void OnComboFunctionTextInserted(object sender, EventArgs args)
        {
            comboboxFunction.Entry.Text = comboboxFunction.Entry.Text.ToUpper();
        }

        protected void OnComboFunctionTextDeleted(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Fills the combo with every function when the entry is blank or holds an exact name.
        /// Otherwise it uses only names starting with the upper-cased text; for example "IT" keeps
        /// names such as "ITEM_N".
        /// </summary>
        private void FilterFunctions()
        {
            ClearFunctions();

            if (comboboxFunction.Entry.Text.Trim().Equals("") || ListFunctions.Contains(comboboxFunction.Entry.Text))
            {
                foreach (string function in ListFunctions)
                {
                    comboboxFunction.AppendText(function);
                }
            }
            else
            {
                List<String> filterList = ListFunctions.FindAll((string l) => l.StartsWith(comboboxFunction.Entry.Text.ToUpper()));
                foreach (string function in filterList)
                {
                    comboboxFunction.AppendText(function);
                }
                if (filterList.Count == 0)
                {
                    ClearFunctions();
                }
            }
        }

        private void ClearFunctions()
        {
            for (int i = 0; i < ListFunctions.Count; i++)
            {
            }
        }

        /// <summary>
        /// Runs on every change of the function text, including each typed character. It hides the
        /// select button, then for each group of functions shows it and attaches that group's
        /// handler if it was detached, or detaches it when the group is not selected. For example,
        /// switching from ITEM_N to REPORTS detaches the item picker, sets flagEventITEM, and
        /// attaches the report picker when flagEventREPORTS is true.
        /// </summary>
        protected void OnComboboxFunctionXDComboBoxChage(object sender, EventArgs e)
        {
            buttonSelect.HideAll();

            if (comboboxFunction.ActiveText.Equals("ITEM_N"))
            {
                buttonSelect.ShowAll();
                if (flagEventITEM)
                {
                    buttonSelect.Clicked += OnButtonSelectItemsClicked;
                }
                flagEventITEM = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonSelectItemsClicked;
                flagEventITEM = true;
            }

            if (comboboxFunction.ActiveText.Equals("REPORTS"))
            {
                buttonSelect.ShowAll();
                if (flagEventREPORTS)
                {
                    buttonSelect.Clicked += OnButtonSelectReportsClicked;
                }
                flagEventREPORTS = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonSelectReportsClicked;
                flagEventREPORTS = true;
            }
            if (comboboxFunction.ActiveText.Equals("EXTERNO") || comboboxFunction.ActiveText.Equals("EXTERNAL"))
            {
                buttonSelect.ShowAll();
                if (flagEventEXTERNO)
                {
                    buttonSelect.Clicked += OnButtonShowFiles;
                }
                flagEventEXTERNO = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonShowFiles;
                flagEventEXTERNO = true;
            }
            if (comboboxFunction.ActiveText.Equals("SCRIPT"))
            {
                buttonSelect.ShowAll();
                if (flagEventSCRIPT)
                {
                    buttonSelect.Clicked += OnButtonShowFilesS;
                }
                flagEventSCRIPT = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonShowFilesS;
                flagEventSCRIPT = true;
            }
            if (comboboxFunction.ActiveText.Equals("EMPR_I") || comboboxFunction.ActiveText.Equals("EMPRF_I") || comboboxFunction.ActiveText.Equals("EMPL_I") || comboboxFunction.ActiveText.Equals("EMPLF_I"))
            {
                buttonSelect.ShowAll();
                if (flagEventEMPR)
                {
                    buttonSelect.Clicked += OnButtonSelectUsersClicked;
                }
                flagEventEMPR = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonSelectUsersClicked;
                flagEventEMPR = true;
            }
            if (comboboxFunction.ActiveText.Equals("PRINTDOK"))
            {
                buttonSelect.ShowAll();
                if (flagEventDOK)
                {
                    buttonSelect.Clicked += OnButtonShowFilesDOK;
                }
                flagEventDOK = false;
            }
            else
            {
                buttonSelect.Clicked -= OnButtonShowFilesDOK;
                flagEventDOK = true;
            }
        }

        /// <summary>
        /// Disables the keyboard button, then enables it and remembers the sender only if it has
        /// focus and its runtime type is exactly Entry, TextView or FormatedEntryWT. Subclasses do
        /// not match the exact type test.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            keyboardButton.Sensitive = false;

            if (sender.GetType() == typeof(Entry))
            {
                if (((sender as Entry).IsFocus))
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(TextView))
            {
                if (((sender as TextView).IsFocus))
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }

            if (sender.GetType() == typeof(FormatedEntryWT))
            {
                if (((sender as FormatedEntryWT).IsFocus))
                {
                    currentFocusedObject = sender;
                    keyboardButton.Sensitive = true;
                }
            }
        }

        /// <summary>
        /// Acts only when the remembered widget's type is exactly Entry. An entry named
        /// "XDctrNumbersEntry" gets the numeric keyboard, and its result is written as a decimal
        /// string. Any other entry is passed by ref to KeyboardWT, and nothing is written back
        /// here.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(Entry))
                {
                    Entry entry = currentFocusedObject as Entry;
                    if (entry.Name.ToString().Equals("XDctrNumbersEntry"))
                    {
                        XDctrNumericKeyboardWT numericKeyboard = new XDctrNumericKeyboardWT(this, "", false);
                        Decimal amount = (decimal)numericKeyboard.Run();
                        entry.Text = amount.ToString();
                    }
                    else
                    {
                        Entry dummyEntry = (currentFocusedObject as Entry);
                        KeyboardWT keyboard = new KeyboardWT(this, ref dummyEntry, false, true);
                    }
                }
            }
        }

        #endregion
    }
}
