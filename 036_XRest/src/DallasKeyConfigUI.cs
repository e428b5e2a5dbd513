/*
 * Shows a modal, undecorated dialog for the Dallas key settings held in a terminal's TerminalMisc
 * object: whether the key is used, its serial port, preamble, separator, postamble and removal
 * action. The constructor builds every widget through MyBuild and then copies the current values
 * into them when TerminalMisc is present. OK checks that a port is given when the key is enabled,
 * writes the widget values back into the same terminal object, saves it through a TerminalProvider
 * on a cloned database connection and closes the window on success. Each text entry reports its
 * focus so that the keyboard button can open an on-screen keyboard for the field last focused.
 */
using System;
using System.IO.Ports;
using Gtk;
using FontDescription = Pango.FontDescription;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class DallasKeyConfigUI : Window
    {
        /// <summary>
        /// Design size in unscaled units; every use goes through ViewUtils.scale or scaleHeight, so
        /// the window and its background grow with the display scale.
        /// </summary>
        private int _formWidth = 400, _formHeight = 350;
        /// <summary>
        /// Last entry that gained focus, set by ActivateKeyboard and read by OpenKeyboard; while it
        /// is null the keyboard button does nothing.
        /// </summary>
        private object currentFocusedObject;
        public Window _parent;
        private VBox mainVbox;
        private CheckButton checkBoxUse;
        private ComboBoxEntry comboPort;
        private ComboBox comboRemovalAction;
        private EntryXD entryPreamble;
        private EntryXD entrySeparator;
        private EntryXD entryPostamble;
        private XDctrButtonWT buttonKeyboard, buttonOk, buttonCancel;
        /// <summary>
        /// The terminal being edited; ButtonOk writes into its TerminalMisc in place before saving,
        /// so the new values stay on this object even when the save throws.
        /// </summary>
        private TerminalBE _currentTerminal;

        public DallasKeyConfigUI(Window parentWindow, TerminalBE terminal) : base(WindowType.Toplevel)
        {
            _parent = parentWindow;
            TransientFor = parentWindow;
            Modal = true;
            TypeHint = Gdk.WindowTypeHint.Dialog;
            _currentTerminal = terminal;
            // MyBuild creates the widgets, so it must run before the settings below are copied
            // into them.
            MyBuild();
            // With no TerminalMisc the widgets keep their defaults: unchecked, empty texts and no
            // removal action selected.
            if (_currentTerminal.TerminalMisc != null)
            {
                checkBoxUse.Active = _currentTerminal.TerminalMisc.UseDallasKey;
                comboPort.Entry.Text = _currentTerminal.TerminalMisc.DallasPort;
                entryPreamble.Text = _currentTerminal.TerminalMisc.DallasPreamble;
                entrySeparator.Text = _currentTerminal.TerminalMisc.DallasSeparator;
                entryPostamble.Text = _currentTerminal.TerminalMisc.DallasPostamble;
                // The enum is cast straight to a combo index, while ButtonOk maps index 1 and 2 by
                // name and every other index to ShowingDialog, so loading and saving agree only
                // when the enum values equal those indexes.
                comboRemovalAction.Active = (int)_currentTerminal.TerminalMisc.DallasRemovalAction;
            }
            ShowAll();
        }

        /// <summary>
        /// Lays out a Fixed background holding one VBox of rows, each with a label and its control,
        /// then an expanding filler and the button row.
        /// </summary>
        public void MyBuild()
        {
            Name = "DallasKeyConfigUI";
            Title = Language.Translate(40334);
            TypeHint = Gdk.WindowTypeHint.Dialog;
            WindowPosition = WindowPosition.CenterAlways;
            BorderWidth = 3;
            Decorated = false;
            WidthRequest = ViewUtils.scale(_formWidth);
            HeightRequest = ViewUtils.scaleHeight(_formHeight);
            AllowGrow = false;

            Fixed Content = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(Content, ViewUtils.scale(_formWidth), ViewUtils.scaleHeight(_formHeight));
            Add(Content);

            mainVbox = new VBox();
            // Twenty scaled units are taken off so that, with the box placed at offset 10, there
            // is a 10-unit margin on each side.
            mainVbox.WidthRequest = ViewUtils.scale(_formWidth) - ViewUtils.scale(20);
            mainVbox.HeightRequest = ViewUtils.scaleHeight(_formHeight) - ViewUtils.scaleHeight(20);
            Content.Put(mainVbox, ViewUtils.scale(10), ViewUtils.scaleHeight(10));

            HBox hBoxFormName = new HBox();
            Label labelFromName = new Label
            {
                LabelProp = Language.Translate(40334),
                Xalign = 0
            };
            labelFromName.ModifyFont(FontDescription.FromString("Sans Bold " + ViewUtils.scale(14)));
            SkinUtilsUI.Font.SetLabelFontColor(labelFromName);
            hBoxFormName.PackStart(labelFromName, false, false, 6);
            mainVbox.PackStart(hBoxFormName, false, true, 6);

            HBox hBoxUse = new HBox();
            checkBoxUse = new CheckButton(Language.Translate(43467));
            SkinUtilsUI.Font.SetLabelFont(checkBoxUse.Children[0] as Label);
            SkinUtilsUI.Font.SetLabelFontColor(checkBoxUse.Children[0] as Label);
            hBoxUse.PackStart(checkBoxUse, false, false, 6);
            mainVbox.PackStart(hBoxUse, false, false, 6);

            HBox portHBox = new HBox();
            Label portLabel = new Label(Language.Translate(12220))
            {
                WidthRequest = ViewUtils.scale(100),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(portLabel);
            SkinUtilsUI.Font.SetLabelFontColor(portLabel); ;
            portHBox.PackStart(portLabel, false, false, 6);
            // GetPortNames can throw; the error is only logged and the combo starts with no items,
            // but its entry part still accepts a typed port name.
            string[] nameArray = null;
            try
            {
                nameArray = SerialPort.GetPortNames();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            // A ComboBoxEntry lets the user type a port as well as pick a listed one; ButtonOk
            // reads the result from ActiveText.
            comboPort = ComboBoxEntry.NewText();
            comboPort.WidthRequest = ViewUtils.scale(100);
            if (nameArray != null)
            {
                for (int i = 0; i < nameArray.Length; i++)
                {
                    comboPort.AppendText(nameArray[i]);
                }
            }
            portHBox.PackStart(comboPort, false, false, 6);
            mainVbox.PackStart(portHBox, false, false, 6);

            HBox preambleHBox = new HBox();
            Label preambleLabel = new Label("Preamble :")
            {
                WidthRequest = ViewUtils.scale(100),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(preambleLabel);
            SkinUtilsUI.Font.SetLabelFontColor(preambleLabel); ;
            preambleHBox.PackStart(preambleLabel, false, false, 6);
            
            entryPreamble = new EntryXD();
            entryPreamble.MaxLength = 120;
            // Every text entry is hooked to ActivateKeyboard so the keyboard button follows the
            // field that has focus.
            entryPreamble.FocusInEvent += ActivateKeyboard;
            preambleHBox.PackStart(entryPreamble, false, false, 6);
            mainVbox.PackStart(preambleHBox, false, true, 6);

            HBox postambleHBox = new HBox();
            Label postambleLabel = new Label("Postamble :")
            {
                WidthRequest = ViewUtils.scale(100),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(postambleLabel);
            SkinUtilsUI.Font.SetLabelFontColor(postambleLabel); ;
            postambleHBox.PackStart(postambleLabel, false, false, 6);

            entryPostamble = new EntryXD();
            entryPostamble.MaxLength = 120;
            entryPostamble.FocusInEvent += ActivateKeyboard;
            postambleHBox.PackStart(entryPostamble, false, false, 6);
            mainVbox.PackStart(postambleHBox, false, true, 6);

            HBox separatorHBox = new HBox();
            // Despite its caption, this row holds entrySeparator, whose text is stored as
            // DallasSeparator.
            Label separatorLabel = new Label("RemoveData :")
            {
                WidthRequest = ViewUtils.scale(100),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(separatorLabel);
            SkinUtilsUI.Font.SetLabelFontColor(separatorLabel); ;
            separatorHBox.PackStart(separatorLabel, false, false, 6);

            entrySeparator = new EntryXD();
            entrySeparator.MaxLength = 120;
            entrySeparator.FocusInEvent += ActivateKeyboard;
            separatorHBox.PackStart(entrySeparator, false, false, 6);
            mainVbox.PackStart(separatorHBox, false, false, 6);

            HBox hBoxRemovalAction = new HBox();
            Label labelOperation = new Label(Language.Translate(43468))
            {
                WidthRequest = ViewUtils.scale(100),
                Xalign = 0
            };
            SkinUtilsUI.Font.SetLabelFont(labelOperation);
            SkinUtilsUI.Font.SetLabelFontColor(labelOperation);
            hBoxRemovalAction.PackStart(labelOperation, false, false, 6);
            // The order of these three items fixes the indexes 0, 1 and 2 that ButtonOk turns into
            // removal actions.
            comboRemovalAction = ComboBox.NewText();
            comboRemovalAction.AppendText(Language.Translate(43471));
            comboRemovalAction.AppendText(Language.Translate(43473));
            comboRemovalAction.AppendText(Language.Translate(43474));
            hBoxRemovalAction.PackStart(comboRemovalAction, false, false, 6);
            mainVbox.PackStart(hBoxRemovalAction, false, true, 6);

            // This expanding filler takes the spare height, which keeps the button row at the
            // bottom of the dialog.
            mainVbox.PackStart(new Fixed(), true, true, 6);

            HBox buttonBox = new HBox();
            buttonKeyboard = new XDctrButtonWT(ButtonType.BackKeyboard);
            buttonKeyboard.HeightRequest = 45;
            buttonKeyboard.Clicked += OpenKeyboard;
            buttonBox.PackStart(buttonKeyboard, false, false, 6);
            // This expanding filler keeps the keyboard button on the left and pushes Cancel and OK
            // to the right.
            buttonBox.PackStart(new Fixed(), true, false, 6);
            buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.HeightRequest = ViewUtils.scaleHeight(50);
            buttonCancel.ButtonClicked += ButtonCancel_ButtonClicked;
            buttonBox.PackStart(buttonCancel, false, false, 6);
            buttonOk = new XDctrButtonWT(ButtonType.OK);
            buttonOk.HeightRequest = ViewUtils.scaleHeight(50);
            buttonOk.ButtonClicked += ButtonOk_ButtonClicked;
            buttonBox.PackStart(buttonOk, false, false, 6);
            mainVbox.PackStart(buttonBox, false, false, 6);
        }


        /// <summary>
        /// Validates the form, copies all six widget values into TerminalMisc and saves the
        /// terminal, closing the dialog only if the save succeeds.
        /// </summary>
        private void ButtonOk_ButtonClicked(object sender, EventArgs args)
        {
            // A port is required only while the key is enabled; a disabled key may be saved with
            // an empty port.
            if (checkBoxUse.Active && String.IsNullOrEmpty(comboPort.ActiveText))
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(38334));
                return;
            }

            _currentTerminal.TerminalMisc.UseDallasKey = checkBoxUse.Active;
            _currentTerminal.TerminalMisc.DallasPort = comboPort.ActiveText;
            _currentTerminal.TerminalMisc.DallasPreamble = entryPreamble.Text;
            _currentTerminal.TerminalMisc.DallasSeparator = entrySeparator.Text;
            _currentTerminal.TerminalMisc.DallasPostamble = entryPostamble.Text;

            // Active is -1 when nothing is selected, which the default branch stores as
            // ShowingDialog, as it does index 0.
            switch (comboRemovalAction.Active)
            {
                case 1: _currentTerminal.TerminalMisc.DallasRemovalAction = DallasKeyRemovalAction.ShowingDialogSpecialCommand; break;
                case 2: _currentTerminal.TerminalMisc.DallasRemovalAction = DallasKeyRemovalAction.SpecialCommand; break;
                default: _currentTerminal.TerminalMisc.DallasRemovalAction = DallasKeyRemovalAction.ShowingDialog; break;
            }

            // The provider works on a clone of the current database object rather than on the
            // shared instance.
            TerminalProvider provider = new TerminalProvider(RalnoRa.Data.Db.CurrentDatabase.Clone());
            try
            {
                provider.Save(_currentTerminal, false);
                // Destroy is reached only after a successful save; on an error the dialog stays
                // open behind the error message, so the user can retry or cancel.
                this.Destroy();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(1106));
            }
        }

        private void ButtonCancel_ButtonClicked(object sender, EventArgs args)
        {
            this.Destroy();
        }

        /// <summary>
        /// Disables the keyboard button first and enables it again only when the sender is exactly
        /// an EntryXD, TextView or FormatedEntryWT that has focus; the exact type test does not
        /// match subclasses.
        /// </summary>
        protected void ActivateKeyboard(object sender, FocusInEventArgs args)
        {
            buttonKeyboard.Sensitive = false;

            if (sender.GetType() == typeof(EntryXD) && (sender as EntryXD).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(TextView) && (sender as TextView).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }

            if (sender.GetType() == typeof(FormatedEntryWT) && (sender as FormatedEntryWT).IsFocus)
            {
                currentFocusedObject = sender;
                buttonKeyboard.Sensitive = true;
            }
        }

        /// <summary>
        /// For an alphanumeric EntryXD it opens the text keyboard on that entry; for any other
        /// EntryXD it runs the numeric keyboard and writes the returned number as the entry's text;
        /// a TextView gets a modal text keyboard.
        /// </summary>
        protected void OpenKeyboard(XDctrButtonWT sender)
        {
            if (currentFocusedObject != null)
            {
                if (currentFocusedObject.GetType() == typeof(EntryXD))
                {
                    EntryXD entry = currentFocusedObject as EntryXD; ;
                    if (entry.Format == EntryXD.FormatType.AlphaNumeric)
                    {
                        EntryXD entryXD = currentFocusedObject as EntryXD;
                        new KeyboardWT(this, ref entryXD, false);
                        ShowAll();
                        return;
                    }

                    XDctrNumericKeyboardWT keyboard = new XDctrNumericKeyboardWT(this, "", false, "");
                    // Run's result is cast to decimal and written through ToString, so a result of
                    // 12.5 shows as "12.5", formatted by the current culture.
                    decimal returnValue = (decimal)keyboard.Run();
                    entry.Text = returnValue.ToString();
                }

                if (currentFocusedObject.GetType() == typeof(TextView))
                {
                    TextView textTo = currentFocusedObject as TextView;
                    new KeyboardWT(this, ref textTo, false, true).Modal = true;
                }
            }
        }
    }
}
