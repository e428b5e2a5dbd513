/*
 * Builds a modal, undecorated dialog that asks for a page number and a grid size in rows and
 * columns, checks them, and exposes the accepted values through PageNumber, NumRows and
 * NumColumns. The three entries share one focus-tracking field, CurrentEntry, which decides
 * whether the on-screen keyboard button is enabled and which entry gets the keypad result. The OK
 * handler parses and checks the entries in a fixed order. Only on success does it fill the
 * properties and respond Accept, so callers should read the properties after that response.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace XRest
{
	public class NewPageUI : Dialog
	{
        Fixed _mainFixed;
        VBox _mainVBox;
        Label labelNumber, labelRows, labelColumns;
        Entry entryNumber, entryRows, entryColumns;
        /// <summary>
        /// Entry that currently has focus, or null when none has it; each entry's focus handlers
        /// set it and OnButtonKeyboardClicked reads it to pick the target of the keypad value.
        /// </summary>
        Entry CurrentEntry;
        XDctrButtonWT buttonCancel;
        XDctrButtonWT buttonOk;
        XDctrButtonWT buttonKeyboard;
		
		#region ctor
		public NewPageUI (string title, Window parent, DialogFlags flags,
		   params object[] button_data) : base (title, parent, flags, button_data)
		{
            this.Decorated = false;
			this.Modal = true;
			this.TransientFor = parent;
            // The dialog's own VBox is taken out so the Fixed built below can become its single
            // child, which the Add near the end of the constructor relies on.
            this.Remove(this.VBox);
            
            #region mainFixed
            _mainFixed = new Fixed();
            // The Fixed and the VBox get the same scaled 310 by 270 area, so the background
            // painted on the Fixed covers the whole content.
            _mainFixed.SetSizeRequest(ViewUtils.scale(310), ViewUtils.scaleHeight(270));
            
            SkinUtilsUI.Background.SetFixedBackgroundColor(_mainFixed, ViewUtils.scale(310), ViewUtils.scaleHeight(270));
            #endregion



            #region mainVBox
            _mainVBox = new VBox();
            _mainVBox.BorderWidth = (uint)ViewUtils.scaleHeight(10);
            _mainVBox.SetSizeRequest(ViewUtils.scale(310), ViewUtils.scaleHeight(270));            
            #endregion


            #region widgets
            labelNumber = new Label(Language.Translate(2208));
            SkinUtilsUI.Font.SetLabelFont(labelNumber, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            labelRows = new Label(Language.Translate(2209));
            SkinUtilsUI.Font.SetLabelFont(labelRows, false, SkinUtilsUI.Font.FontSize.Paragraph1);

            labelColumns = new Label(Language.Translate(2210));
            SkinUtilsUI.Font.SetLabelFont(labelColumns, false, SkinUtilsUI.Font.FontSize.Paragraph1);


            //Entrys
            entryNumber = new Entry();
            // The entry's Name is set to the same translated text as its label.
            // OnButtonKeyboardClicked compares the name with the same translation keys to find the
            // entry, so the keys here and there must match.
            entryNumber.Name = Language.Translate(2208);
            // Only the page number entry drives the OK button's sensitivity; rows and columns get
            // default values at the end of the constructor.
            entryNumber.TextInserted += OnEntryNumberChanged;
            // Focus in marks this entry as the keypad target and enables the keyboard button;
            // focus out clears both, so the button is live only while one of the three entries
            // holds focus.
            entryNumber.FocusInEvent += (a, b) => {
                CurrentEntry = entryNumber;
                buttonKeyboard.Sensitive = true;
            };
            entryNumber.FocusOutEvent += (a, b) => {
                CurrentEntry = null;
                buttonKeyboard.Sensitive = false;
            };

            entryColumns = new Entry();
            entryColumns.Name = Language.Translate(2210);
            entryColumns.FocusInEvent += (a, b) => {
                CurrentEntry = entryColumns;
                buttonKeyboard.Sensitive = true;
            };
            entryColumns.FocusOutEvent += (a, b) => {
                CurrentEntry = null;
                buttonKeyboard.Sensitive = false;
            };

            entryRows = new Entry();
            entryRows.Name = Language.Translate(2209);
            entryRows.FocusInEvent += (a, b) => {
                CurrentEntry = entryRows;
                buttonKeyboard.Sensitive = true;
            };
            entryRows.FocusOutEvent += (a, b) => {
                CurrentEntry = null;
                buttonKeyboard.Sensitive = false;
            };
            #endregion


            #region Table
            // Each table row pairs a label in column 0 with its entry in column 1; rows 0, 1 and 2
            // hold page number, rows and columns.
            var table = new Table(2,2,false);
            table.Attach(labelNumber,0,1,0,1);
            table.Attach(entryNumber,1,2,0,1);
            table.Attach(labelRows,0,1,1,2);
            table.Attach(entryRows,1,2,1,2);
            table.Attach(labelColumns,0,1,2,3);
            table.Attach(entryColumns,1,2,2,3);
            //insert
            _mainVBox.PackStart(table,true,true,2);
            #endregion


            #region Options
            //Cancelar
            buttonCancel = new XDctrButtonWT (ButtonType.Cancelar);
            buttonCancel.SetSizeRequest (ViewUtils.scale (120), ViewUtils.scaleHeight (45));
            buttonCancel.Clicked += OnButtonCancelClicked;

            //Ok
            buttonOk = new XDctrButtonWT (ButtonType.Ok);
            buttonOk.SetSizeRequest (ViewUtils.scale (120), ViewUtils.scaleHeight (45));
            buttonOk.Clicked += OnButtonOkClicked;

            //Keyboard
            buttonKeyboard = new XDctrButtonWT (ButtonType.Keyboard);
            buttonKeyboard.HeightRequest = ViewUtils.scaleHeight (45);
            buttonKeyboard.Clicked += OnButtonKeyboardClicked;
            

            var hboxOptions = new HBox();
            // PackEnd fills from the right edge, so from left to right the buttons read keyboard,
            // Cancel, OK.
            _mainVBox.PackEnd(hboxOptions,false,false,2);
            hboxOptions.PackEnd(buttonOk,false,false,2);
            hboxOptions.PackEnd(buttonCancel,false,false,2);
            hboxOptions.PackEnd(buttonKeyboard,false,false,2);            
            #endregion


            _mainFixed.Put(_mainVBox, 0, 0);

            this.Add(_mainFixed);

            this.ShowAll();

            // Defaults are set after ShowAll: rows and columns start at 6, and OK stays disabled
            // until text is inserted into the page number entry.
            entryRows.Text = "6";
            entryColumns.Text = "6";
            buttonOk.Sensitive = false;
		}
		#endregion

        /// <summary>
        /// Opens a numeric keypad titled with the focused entry's Name and waits on Run. The
        /// returned value is written as text into the entry whose Name matches. With no focused
        /// entry nothing happens.
        /// </summary>
        protected void OnButtonKeyboardClicked(XDctrButtonWT button)
        {
            if (CurrentEntry != null)
            {
                var entryName = CurrentEntry.Name;
                var keyboard = new XDctrNumericKeyboardWT(this, entryName, false, "");
                // The value that Run returns is treated as the number entered on the keypad.
                int keyboardRes = (int)keyboard.Run();

                if (entryName == Language.Translate(2208))
                {
                    entryNumber.Text = keyboardRes.ToString();
                }
                else if (entryName == Language.Translate(2210))
                {
                    entryColumns.Text = keyboardRes.ToString();
                }
                else if (entryName == Language.Translate(2209))
                {
                    entryRows.Text = keyboardRes.ToString();
                }
            }

            
        }



        #region Events
        /// <summary>
        /// Parses the three entries and checks them in a fixed order, stopping at the first
        /// failure. A failure clears and focuses the offending entry and sets one message, which is
        /// shown after the chain before the dialog is destroyed.
        /// </summary>
        protected void OnButtonOkClicked(object sender)
        {
            const int rowMin = 1, rowsMax = 10,
                      columnMin = 1, columnsMax = 10;

            int pageNumber = 0, rows = 0, columns = 0;
            // TryParse leaves 0 when the text is empty or not a number, so an unparsable entry is
            // handled the same as an entry holding 0.
            int.TryParse(entryNumber.Text.Trim(), out pageNumber);
            int.TryParse(entryRows.Text.Trim(), out rows);
            int.TryParse(entryColumns.Text.Trim(), out columns);

            string errorMessage = string.Empty;

            // With all three values non-zero, the checks run in this order: page already in
            // ItemsSelectionWT.ListOfPages, page in 1000 to 1100 unless it equals
            // GlobalVars.FamixPlus_PageNumber, rows outside 1 to 10, columns outside 1 to 10. For
            // example, page 1050 with rows 6 and columns 6 fails the second check unless 1050 is
            // that global value.
            if (pageNumber != 0 && rows != 0 && columns != 0)
            {
                if (ItemsSelectionWT.ListOfPages.Contains(pageNumber))
                {
                    entryNumber.Text = string.Empty;
                    entryNumber.HasFocus = true;
                    errorMessage = Language.Translate(2201);
                }
                else if (pageNumber >= 1000 && pageNumber <= 1100 && pageNumber != GlobalVars.FamixPlus_PageNumber)
                {
                    entryNumber.Text = string.Empty;
                    entryNumber.HasFocus = true;
                    errorMessage = string.Format(Language.Translate(2202), 1000, 1100);
                }
                else if (rows < rowMin || rows > rowsMax)
                {
                    entryRows.Text = string.Empty;
                    entryRows.HasFocus = true;
                    errorMessage = string.Format(Language.Translate(2203), rowMin, rowsMax);
                }
                else if (columns < columnMin || columns > columnsMax)
                {
                    entryColumns.Text = string.Empty;
                    entryColumns.HasFocus = true;
                    errorMessage = string.Format(Language.Translate(2204), columnMin, columnsMax);
                }
                else
                {
                    // Reached only when every check passed, so these conversions re-read text
                    // already known to parse. The properties are set before Respond so that a
                    // caller handling Accept sees them.
                    PageNumber = Convert.ToInt32(entryNumber.Text.Trim());
                    NumRows = Convert.ToInt32(entryRows.Text.Trim());
                    NumColumns = Convert.ToInt32(entryColumns.Text.Trim());
                    base.Respond(ResponseType.Accept);
                    this.Destroy();
                }
            }
            else if (pageNumber == 0)
            {
                entryNumber.Text = string.Empty;
                entryNumber.HasFocus = true;
                errorMessage = Language.Translate(2205);
            }
            else if (rows == 0)
            {
                entryRows.Text = string.Empty;
                entryRows.HasFocus = true;
                errorMessage = Language.Translate(2206);
            }
            else if (columns == 0)
            {
                entryColumns.Text = string.Empty;
                entryColumns.HasFocus = true;
                errorMessage = Language.Translate(2207);
            }

            // An error shows an info box and then destroys the dialog, so no Accept response is
            // sent and the properties keep their earlier values.
            if (!string.IsNullOrEmpty(errorMessage))
            {
                MessageDG.ShowInfo(null, Language.Translate(2200), errorMessage);
                this.Destroy();
            }
        }

        /// <summary>
        /// Sends Cancel and destroys the dialog; PageNumber, NumRows and NumColumns are left as
        /// they were.
        /// </summary>
        protected void OnButtonCancelClicked(object sender)
        {
            base.Respond(ResponseType.Cancel);
            this.Destroy();
        }

        /// <summary>
        /// Runs on each text insertion into the page number entry and enables OK whenever that
        /// entry holds text.
        /// </summary>
        protected void OnEntryNumberChanged(object sender, TextInsertedArgs args)
        {
            if (string.IsNullOrEmpty(entryNumber.Text))
                buttonOk.Sensitive = false;
            else
                buttonOk.Sensitive = true;
        }
        #endregion



        #region Properties
        /// <summary>
        /// Filled only when OK is accepted; otherwise it stays 0 unless a caller sets it.
        /// </summary>
        public int PageNumber
        {
            get;
            set;
        }
        public int NumRows
        {
            get;
            set;
        }
        public int NumColumns
        {
            get;
            set;
        }
        #endregion
	}
}
