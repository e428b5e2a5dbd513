/*
 * Shows the same IfThenPay configuration as a Gtk form for lower program lines, with the
 * back-office key split into four entries of four characters. Show fills the entries from the
 * settings it receives, runs the form modally, and returns those settings only when btOk_Click
 * accepted the input. btOk_Click checks lengths, writes the values into the settings object, saves
 * it through ConfigHelper and closes the form. State passes between Show and the handler through
 * instance fields, so each Show call starts by resetting the result flag.
 */
using System;
using System.Linq;
using Gtk;
using RalnoRa.Framework;
using XRest;

namespace RalnoRa.IfThenPay {
    public class IfThenPayZenveVel {
        #region Methods

        public IfThenPaySettings Show(IfThenPaySettings settings, object parent) {
            this._result = false;
            this._settings = settings;

            CommonFormUI window = new CommonFormUI(parent as Gtk.Window, 410, 270, "IfThenPay", "Configurações de IfThenPay");
            this._window = window;

            // -1 marks a key part that the saved value does not have. A part that exists but is
            // not a number becomes 0, since TryParse sets its out value to 0 on failure.
            Int32 chave1 = -1;
            Int32 chave2 = -1;
            Int32 chave3 = -1;
            Int32 chave4 = -1;
            String[] chaveArr = new String[0];
            // A key that is null, empty or has no hyphen leaves chaveArr empty. All four parts
            // then stay at -1 and their entries get no saved text.
            if (!String.IsNullOrEmpty(settings.Chavebackoffice) && settings.Chavebackoffice.Contains('-')) {
                chaveArr = settings.Chavebackoffice.Split('-');
                if (chaveArr != null) {
                    // Parsing to an integer drops leading zeros, so a part 0042 comes back as 42;
                    // the entries below show a numeric part as it was saved.
                    if (chaveArr.Length > 0) Int32.TryParse(chaveArr[0], out chave1);
                    if (chaveArr.Length > 1) Int32.TryParse(chaveArr[1], out chave2);
                    if (chaveArr.Length > 2) Int32.TryParse(chaveArr[2], out chave3);
                    if (chaveArr.Length > 3) Int32.TryParse(chaveArr[3], out chave4);
                }
            }

            Gtk.Label uiEntidadeLabel = window.GetNewLabel("Entidade:");
            Gtk.Label uiSubEntidadeLabel = window.GetNewLabel("SubEntidade:");
            Gtk.Label uiChavebackofficeLabel = window.GetNewLabel("Chavebackoffice:");

            var entidade = -1;
            // When Entidade is null, empty or not a number, TryParse resets entidade from -1 to 0
            // before the entry is created.
            int.TryParse(settings.Entidade, out entidade);
            var uiEntidadeControl = window.GetNewEntryInt(entidade);
            // A number shows without its leading zeros, so a saved one is shown as it was saved.
            if (int.TryParse(settings.Entidade, out _)) uiEntidadeControl.Text = settings.Entidade;
            // MaxLength matches the five characters that btOk_Click requires; the sub-entity gets
            // 3 and each key part gets 4.
            uiEntidadeControl.MaxLength = 5;

            var subentidade = -1;
            int.TryParse(settings.Subentidade, out subentidade);
            var uiSubEntidadeControl = window.GetNewEntryInt(subentidade);
            if (int.TryParse(settings.Subentidade, out _)) uiSubEntidadeControl.Text = settings.Subentidade;
            uiSubEntidadeControl.MaxLength = 3;

            XRest.EntryXD uiChavebackofficeControl1 = window.GetNewEntryInt(chave1, width: 45);
            uiChavebackofficeControl1.MaxLength = 4;
            XRest.EntryXD uiChavebackofficeControl2 = window.GetNewEntryInt(chave2, width: 45);
            uiChavebackofficeControl2.MaxLength = 4;
            XRest.EntryXD uiChavebackofficeControl3 = window.GetNewEntryInt(chave3, width: 45);
            uiChavebackofficeControl3.MaxLength = 4;
            XRest.EntryXD uiChavebackofficeControl4 = window.GetNewEntryInt(chave4, width: 45);
            uiChavebackofficeControl4.MaxLength = 4;
            if (chaveArr.Length > 0 && Int32.TryParse(chaveArr[0], out _)) uiChavebackofficeControl1.Text = chaveArr[0];
            if (chaveArr.Length > 1 && Int32.TryParse(chaveArr[1], out _)) uiChavebackofficeControl2.Text = chaveArr[1];
            if (chaveArr.Length > 2 && Int32.TryParse(chaveArr[2], out _)) uiChavebackofficeControl3.Text = chaveArr[2];
            if (chaveArr.Length > 3 && Int32.TryParse(chaveArr[3], out _)) uiChavebackofficeControl4.Text = chaveArr[3];

            // Kept in fields because btOk_Click runs later, from the form's OK button, and reads
            // the entries through them.
            this._uiEntidadeValue = uiEntidadeControl;
            this._uiSubEntidadeValue = uiSubEntidadeControl;
            this._uiChavebackofficeValue1 = uiChavebackofficeControl1;
            this._uiChavebackofficeValue2 = uiChavebackofficeControl2;
            this._uiChavebackofficeValue3 = uiChavebackofficeControl3;
            this._uiChavebackofficeValue4 = uiChavebackofficeControl4;

            // The four key entries sit side by side with fixed hyphen labels between them. The
            // hyphens are not part of any entry's text.
            Gtk.HBox uiChavebackofficeControl = new Gtk.HBox();
            uiChavebackofficeControl.PackStart(uiChavebackofficeControl1, false, false, 0);
            uiChavebackofficeControl.PackStart(window.GetNewLabel("-", 5), false, false, 0);
            uiChavebackofficeControl.PackStart(uiChavebackofficeControl2, false, false, 0);
            uiChavebackofficeControl.PackStart(window.GetNewLabel("-", 5), false, false, 0);
            uiChavebackofficeControl.PackStart(uiChavebackofficeControl3, false, false, 0);
            uiChavebackofficeControl.PackStart(window.GetNewLabel("-", 5), false, false, 0);
            uiChavebackofficeControl.PackStart(uiChavebackofficeControl4, false, false, 0);

            // A homogeneous table of 3 rows by 100 columns lets the Attach offsets act as
            // percentages of the width. Labels take columns 13 to 44, and the entries start at 45
            // with widths suited to 5 digits, 3 digits and the key row.
            Gtk.Table contentTable = new Gtk.Table(3, 100, true);
            contentTable.Attach(uiEntidadeLabel, 13, 44, 0, 1);
            contentTable.Attach(uiSubEntidadeLabel, 13, 44, 1, 2);
            contentTable.Attach(uiChavebackofficeLabel, 13, 44, 2, 3);
            contentTable.Attach(uiEntidadeControl, 45, 58, 0, 1);
            contentTable.Attach(uiSubEntidadeControl, 45, 54, 1, 2);
            contentTable.Attach(uiChavebackofficeControl, 45, 95, 2, 3);

            Gtk.VBox contentBox = new Gtk.VBox();
            contentBox.PackStart(contentTable);

            window.Content = contentBox;


            window.FormButtonOK.Clicked += this.btOk_Click;
            window.Initialize(CommonFormUI.FormType.OkCancelForm, true);

            window.ShowAll();
            // Run blocks until the form is closed; after that, _result tells whether btOk_Click
            // accepted the input.
            window.Run();

            // _settings is the object Show received, already holding the accepted values and
            // already saved by the handler.
            if (this._result) {
                return this._settings;
            }
            return null;
        }

        #endregion
        #region Variables

        /// <summary>
        /// Set to false at the start of every Show and to true only by a successful OK.
        /// </summary>
        private Boolean _result;

        private IfThenPaySettings _settings;
        private object _window;

        private object _uiEntidadeValue;
        private object _uiSubEntidadeValue;
        private object _uiChavebackofficeValue1;
        private object _uiChavebackofficeValue2;
        private object _uiChavebackofficeValue3;
        private object _uiChavebackofficeValue4;

        #endregion
        #region Handlers

        /// <summary>
        /// Only lengths are checked here, in the order entity, sub-entity, key. The first failure
        /// shows its error and keeps the form open, so a 4-character entity is rejected before the
        /// key is looked at.
        /// </summary>
        private void btOk_Click(object button) {
            if (this._window != null && this._window is CommonFormUI &&
                this._uiEntidadeValue != null && this._uiEntidadeValue is XRest.EntryXD &&
                this._uiSubEntidadeValue != null && this._uiSubEntidadeValue is XRest.EntryXD &&
                this._uiChavebackofficeValue1 != null && this._uiChavebackofficeValue1 is XRest.EntryXD &&
                this._uiChavebackofficeValue2 != null && this._uiChavebackofficeValue2 is XRest.EntryXD &&
                this._uiChavebackofficeValue3 != null && this._uiChavebackofficeValue3 is XRest.EntryXD &&
                this._uiChavebackofficeValue4 != null && this._uiChavebackofficeValue4 is XRest.EntryXD
            ) {
                XRest.EntryXD uiEntidadeControl = (XRest.EntryXD) this._uiEntidadeValue;
                XRest.EntryXD uiSubEntidadeControl = (XRest.EntryXD) this._uiSubEntidadeValue;
                XRest.EntryXD uiChavebackofficeControl1 = (XRest.EntryXD) this._uiChavebackofficeValue1;
                XRest.EntryXD uiChavebackofficeControl2 = (XRest.EntryXD) this._uiChavebackofficeValue2;
                XRest.EntryXD uiChavebackofficeControl3 = (XRest.EntryXD) this._uiChavebackofficeValue3;
                XRest.EntryXD uiChavebackofficeControl4 = (XRest.EntryXD) this._uiChavebackofficeValue4;

                if (String.IsNullOrEmpty(uiEntidadeControl.Text) || uiEntidadeControl.Text.Length != 5) {
                    MessageDG.ShowError("Atenção", "A Entidade é inválida");
                }
                else if (String.IsNullOrEmpty(uiSubEntidadeControl.Text) || uiSubEntidadeControl.Text.Length != 3) {
                    MessageDG.ShowError("Atenção", "A SubEntidade é inválida");
                }
                else if (String.IsNullOrEmpty(uiChavebackofficeControl1.Text) || uiChavebackofficeControl1.Text.Length != 4 ||
                    String.IsNullOrEmpty(uiChavebackofficeControl2.Text) || uiChavebackofficeControl2.Text.Length != 4 ||
                    String.IsNullOrEmpty(uiChavebackofficeControl3.Text) || uiChavebackofficeControl3.Text.Length != 4 ||
                    String.IsNullOrEmpty(uiChavebackofficeControl4.Text) || uiChavebackofficeControl4.Text.Length != 4
                ) {
                    MessageDG.ShowError("Atenção", "A Chavebackoffice é inválida");
                }
                else {
                    this._result = true;
                    this._settings.Entidade = uiEntidadeControl.Text;
                    this._settings.Subentidade = uiSubEntidadeControl.Text;
                    // The four parts are joined with hyphens into the four-groups-of-four shape
                    // that the WPF dialog's mask expects, so either dialog can read what the other
                    // saved.
                    this._settings.Chavebackoffice = uiChavebackofficeControl1.Text + "-" + uiChavebackofficeControl2.Text + "-" + uiChavebackofficeControl3.Text + "-" + uiChavebackofficeControl4.Text;
                    // Unlike the WPF dialog, which saves in Show after ShowDialog returns, this
                    // one saves inside the handler and then clicks the exit button to close the
                    // form.
                    ConfigHelper.Save<IfThenPaySettings>(this._settings.Id, this._settings.SecondaryId, this._settings, false);
                    ((CommonFormUI) this._window).FormButtonExit.Click();
                }
            }
        }

        #endregion
    }
}
