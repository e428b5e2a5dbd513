/*
 * Lets an operator pick an origin employee and a destination employee, then asks the business
 * layer to move user exclusivity from the first to the second. An employee can be chosen in three
 * ways: by scanning a barcode whose SHA1 hash is matched against an employee's SalesKeyId, by the
 * keypad button next to each label, or by the optional row buttons at the bottom. Every path
 * writes into the shared _originUser and _destinationUser fields and shows the choice as "Id -
 * Name" in the matching label. The OK handler validates both fields, asks for confirmation, and
 * calls ReplaceUserExclusivity. The window closes only on success or Exit.
 */
using System;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Entities;
using System.Linq;
namespace XRest
{
	public class SaleZoneAreaObjectInitialUserChangeUI : Gtk.Window
	{
        #region Attributes
		/// <summary>
		/// The scaled size is reused for the window request, the Fixed background and the main
		/// VBox, so all three cover the same area.
		/// </summary>
		int formWidth = ViewUtils.scale(450);
		int formHeight = ViewUtils.scaleHeight(400);
		Window _parentWindow;
		Fixed fix;
		VBox mainVBox;
        /// <summary>
        /// Both stay null until chosen, and the OK handler refuses to proceed while either is null.
        /// </summary>
        private UserBE _originUser;
        private UserBE _destinationUser;
        /// <summary>
        /// Only controls whether buttonEmp1 and buttonEmp2 are packed into the button row; MyBuild
        /// creates them either way.
        /// </summary>
        private bool _showEmployeeButtons;

        #region Labels
        private Gtk.Label labelInitialUser;
        private Gtk.Label labelDestinationUser;
        private Gtk.Label labelTitle;
        #endregion

        #region Buttons
        private XDctrButtonWT buttonInitialUser;
        private XDctrButtonWT buttonFinalUser;
        private XDctrButtonWT buttonClear;
        private XDctrButtonWT buttonOk;
        private XDctrButtonWT buttonExit;
        private XDctrButtonWT buttonEmp1;
        private XDctrButtonWT buttonEmp2;
        #endregion

        #region Mapper
        private KeyboardMapper keyboardMapper;
        #endregion

        #endregion

        #region Constructor
        public SaleZoneAreaObjectInitialUserChangeUI(Window parentWindow, bool showEmployeeButtons) : base(WindowType.Toplevel)
		{
			_parentWindow = parentWindow;
            _showEmployeeButtons = showEmployeeButtons;
			// MyBuild must run before the mapper is attached, because the barcode handler writes
			// to labels and buttons that MyBuild creates.
			MyBuild();

            keyboardMapper = new KeyboardMapper(this);
            keyboardMapper.ReadBarcodes = true;
            keyboardMapper.AltBarcodeMode = IniFile.TerminalConfiguration.AltBarcodeMode;
            // The mapper reads barcodes but not function keys, so scanned input only reaches
            // KeyboardMapper_BarcodeReadCompleted.
            keyboardMapper.ReadFunctions = false;

            keyboardMapper.BarcodeReadCompleted += KeyboardMapper_BarcodeReadCompleted;
        }
        #endregion

        /// <summary>
        /// The first match sets the origin. Later matches set or replace the destination unless
        /// they are the origin again. For example, scanning A sets origin A, scanning A again does
        /// nothing, scanning B sets destination B, and scanning C then replaces it with C.
        /// </summary>
        private void KeyboardMapper_BarcodeReadCompleted(string stringMapper)
        {
            // TerminalConfiguration is null-checked here. When ReadNumberOnly is set, non-digit
            // characters are stripped first, so the hash covers only the digits.
            if (IniFile.TerminalConfiguration != null && IniFile.TerminalConfiguration.ReadNumberOnly)
            {
                stringMapper = stringMapper.GetDigitsFromString();
            }

            try
            {
                // Employees are looked up by the hash of the scanned text, not the raw text, so
                // SalesKeyId must hold the same SHA1 form for a match.
                stringMapper = Hash.GetHash(stringMapper, Hash.HashType.SHA1, null);
                UserBE u = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.SalesKeyId == stringMapper);

                if (u != null)
                {
                    if (_originUser == null)
                    {
                        _originUser = u;
                        labelInitialUser.LabelProp = u.Id.ToString() + " - " + u.Name;

                        // Hiding the keypad button marks the origin as chosen. Nothing in this
                        // class shows it again.
                        buttonInitialUser.Visible = false;
                    }
                    else if (_originUser.Id != u.Id)
                    {
                        _destinationUser = u;
                        labelDestinationUser.LabelProp = u.Id.ToString() + " - " + u.Name;

                        buttonFinalUser.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from hashing or lookup is logged and swallowed, so a failed scan
                // leaves the current selection unchanged.
                Log.Write(ex);
            }
        }

        #region Methods
        /// <summary>
        /// Builds a VBox with the title, origin rows, destination rows, a spacer and the button
        /// row, and places it at 0,0 inside a Fixed that carries the background colour.
        /// </summary>
        public void MyBuild()
		{
			Name = "XRest.SaleZoneAreaObjectInitialUserChangeUI";
			Title = Language.Translate(44193);
			TypeHint = Gdk.WindowTypeHint.Utility;
			WindowPosition = Gtk.WindowPosition.CenterAlways;
			Modal = true;
			Decorated = false;
			BorderWidth = ((uint)(3));
			Resizable = false;
			AllowGrow = false;
			// Together with Modal, this keeps the dialog above and blocking its parent window.
			this.TransientFor = _parentWindow;

			

			WidthRequest = formWidth;
			HeightRequest = formHeight;
		

			fix = new Fixed();
			SkinUtilsUI.Background.SetFixedBackgroundColor(fix, formWidth, formHeight);
			this.Add(fix);

			mainVBox = new VBox();
			mainVBox.Spacing = 6;
			mainVBox.BorderWidth = ((uint)(ViewUtils.scaleHeight(15)));
            mainVBox.HeightRequest = formHeight;
            mainVBox.WidthRequest = formWidth;

            labelTitle = new Label(Language.Translate(44193));
            SkinUtilsUI.Font.SetLabelFont(labelTitle, false, SkinUtilsUI.Font.FontSize.H1);
            mainVBox.PackStart(labelTitle, false, true, 6);
            mainVBox.PackStart(new HSeparator(), false, true, 6);
            #region Origin
            HBox hboxLabel1 = new HBox();
            Label label1 = new Label(Language.Translate(44194) + ":");
            label1.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(label1, false, SkinUtilsUI.Font.FontSize.H4);
            hboxLabel1.PackStart(label1, false, false, 6);

            HBox hboxLabel2 = new HBox();
            buttonInitialUser = new XDctrButtonWT(ButtonType.Specific);
            buttonInitialUser.Text = Language.Translate(44197);
            // The keypad result is accepted only if it parses to a positive id that exists in
            // GlobalListEmployee. A match updates the label, hides this button and sets the
            // origin; any other value is ignored. A same-id pair is rejected later in
            // OnButtonOkClicked.
            buttonInitialUser.Clicked += ((a) =>
            {
                MacEmployeeKeyboardWT numGerent = new MacEmployeeKeyboardWT(this, Language.Translate(44202), 0);
                numGerent.OnOKClickedEvent += nValue =>
                {
                    int id = 0;
                    if (Int32.TryParse(nValue.ToString(), out id))
                    {
                        if (id > 0)
                        {
                            UserBE e = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == id);

                            if (e != null)
                            {
                                labelInitialUser.LabelProp = e.Id.ToString() + " - " + e.Name;
                                buttonInitialUser.Visible = false;
                                _originUser = e;
                            }
                        }
                    }
                };
            });
            hboxLabel2.PackStart(buttonInitialUser, false, false, 6);
            labelInitialUser = new Label(Language.Translate(44210));
            labelInitialUser.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelInitialUser, false, SkinUtilsUI.Font.FontSize.H3);
            hboxLabel2.PackStart(labelInitialUser, false, true, 6);

            mainVBox.PackStart(hboxLabel1, false, false, 6);
            mainVBox.PackStart(hboxLabel2, false, false, 6);
            #endregion

            #region Destination
            HBox hboxLabel3 = new HBox();
            Label label2 = new Label(Language.Translate(44212) + ":");
            label2.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(label2, false, SkinUtilsUI.Font.FontSize.H4);
            hboxLabel3.PackStart(label2, false, false, 6);

            HBox hboxLabel4 = new HBox();
            buttonFinalUser = new XDctrButtonWT(ButtonType.Specific);
            buttonFinalUser.Text = Language.Translate(44197);
            // This mirrors the origin keypad logic but writes to the destination label, button and
            // field.
            buttonFinalUser.Clicked += ((a) =>
            {
                MacEmployeeKeyboardWT numGerent = new MacEmployeeKeyboardWT(this, Language.Translate(44213), 0);
                numGerent.OnOKClickedEvent += nValue =>
                {
                    int id = 0;
                    if (Int32.TryParse(nValue.ToString(), out id))
                    {
                        if (id > 0)
                        {
                            UserBE e = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == id);

                            if (e != null)
                            {
                                labelDestinationUser.LabelProp = e.Id.ToString() + " - " + e.Name;
                                buttonFinalUser.Visible = false;
                                _destinationUser = e;
                            }
                        }
                    }
                };
            });
            hboxLabel4.PackStart(buttonFinalUser, false, false, 6);
            labelDestinationUser = new Label(Language.Translate(44210));
            labelDestinationUser.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(labelDestinationUser, false, SkinUtilsUI.Font.FontSize.H3);
            hboxLabel4.PackStart(labelDestinationUser, false, true, 6);

            mainVBox.PackStart(hboxLabel3, false, false, 6);
            mainVBox.PackStart(hboxLabel4, false, false, 6);
            #endregion

            // This expanding empty Fixed absorbs the remaining height, which pushes the separator
            // and button row to the bottom of the form.
            mainVBox.PackStart(new Fixed(), true, true, 6);

            #region Buttons
            HBox hBoxButtons = new HBox();

            #region Employees
            buttonEmp1 = new XDctrButtonWT(ButtonType.RowButton);
            buttonEmp1.Text = Language.Translate(40592);
            // This path does not check the parsed result. If parsing fails, id stays 0 and the
            // lookup runs with 0. It also leaves buttonInitialUser visible, unlike the keypad next
            // to the label.
            buttonEmp1.Clicked += ((a) =>
            {
                MacEmployeeKeyboardWT numGerent = new MacEmployeeKeyboardWT(this, Language.Translate(40592), 0);
                numGerent.OnOKClickedEvent += nValue =>
                {
                    Int32.TryParse(nValue.ToString(), out int id);
                    UserBE e = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == id);
                    if (e != null)
                    {
                        _originUser = e;
                    }
                    // Called even when no employee matched. SetLabels only rewrites labels for
                    // non-null fields, so a miss keeps the previous text.
                    SetLabels();
                };
            });
            buttonEmp2 = new XDctrButtonWT(ButtonType.RowButton);
            buttonEmp2.Text = Language.Translate(44214);
            buttonEmp2.Clicked += ((a) =>
            {
                MacEmployeeKeyboardWT numGerent = new MacEmployeeKeyboardWT(this, Language.Translate(44214), 0);
                numGerent.OnOKClickedEvent += nValue =>
                {
                    Int32.TryParse(nValue.ToString(), out int id);
                    UserBE e = GlobalVars.GlobalListEmployee.FirstOrDefault(o => o.Id == id);
                    if (e != null)
                    {
                        _destinationUser = e;
                    }
                    // This refreshes both labels from the fields, mirroring buttonEmp1 for the
                    // destination.
                    SetLabels();
                };
            });
            #endregion

            if (_showEmployeeButtons)
            {
                hBoxButtons.PackStart(buttonEmp1, false, false, 6);
                hBoxButtons.PackStart(buttonEmp2, false, false, 6);
            }
            // This expanding spacer sits between the optional employee buttons and Exit/OK, so
            // Exit and OK are pushed to the right edge.
            hBoxButtons.PackStart(new Fixed(), true, false, 6);

            buttonExit = new XDctrButtonWT(ButtonType.Exit);
            buttonExit.Clicked += OnButtonExitClicked;
            hBoxButtons.PackStart(buttonExit, false, false, 6);

            buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.Clicked += OnButtonOkClicked;
            hBoxButtons.PackStart(buttonOk, false, false, 6);
            #endregion

            mainVBox.PackStart(new HSeparator(), false, true, 6);
            mainVBox.PackStart(hBoxButtons, false, false, 6);

            fix.Put(mainVBox, 0, 0);
		}

        /// <summary>
        /// The guards run in order: both employees selected, then different ids, then a Yes from
        /// the operator. Any failing guard returns with the window still open.
        /// </summary>
        private void OnButtonOkClicked(XDctrButtonWT button)
        {
            if (_originUser == null || _destinationUser == null)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44216));
                return;
            }

            if (_originUser.Id == _destinationUser.Id)
            {
                MessageDG.ShowExclamation(this, Constant.ApplicationName, Language.Translate(44218));
                return;
            }

            if (MessageDG.ShowQuestionYesNo(this, Constant.ApplicationName, Language.Translate(44221)) == MessageDG.MessageResponse.No)
            {
                return;
            }

            try
            {
                // A successful call shows a success message and destroys the window. An exception
                // is logged and shown as an error, and the window stays open with the same
                // selection, so the operator can retry or exit.
                RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().ReplaceUserExclusivity(_originUser.Id, _destinationUser.Id);

                MessageDG.ShowSuccess(this, Constant.ApplicationName, Language.Translate(44222));

                this.Destroy();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDG.ShowError(this, Constant.ApplicationName, Language.Translate(44223));
            }
        }

        private void OnButtonExitClicked(XDctrButtonWT button)
        {
            // Closes without changing anything; selections live only in this instance.
            this.Destroy();
        }

        /// <summary>
        /// Writes "Id - Name" for each non-null selection. An employee with Id 12 shows as "12 - "
        /// followed by its Name. A null field leaves its label as it was.
        /// </summary>
        private void SetLabels()
        {
            if (_originUser != null)
            {
                labelInitialUser.LabelProp = _originUser.Id.ToString() + " - " + _originUser.Name;
            }

            if (_destinationUser != null)
            {
                labelDestinationUser.LabelProp = _destinationUser.Id.ToString() + " - " + _destinationUser.Name;
            }
        }
    }
    #endregion
}
