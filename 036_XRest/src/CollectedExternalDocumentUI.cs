/*
 * A modal dialog for entering an external document reference as document type, series, number and
 * date. The constructor seeds its key from GlobalVars.GlobalDocRef and makes sure a document type
 * and series are available, cancelling itself if they cannot be resolved, and only then builds the
 * form. OK accepts only D or M billing-source series, rebuilds the key from the form fields and
 * writes its concatenated string back to GlobalDocRef when the key is valid. Cancel clears
 * GlobalDocRef. A keyboard button opens the on-screen keyboard for the focused entry.
 */
using System;
using System.Linq;
using RalnoRa.Entities;
using Gtk;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class CollectedExternalDocumentUI : Gtk.Dialog
    {
        /// <summary>
        /// Supplied by the caller or filled in by LoadCurrentSeries. OK reads SourceBilling from
        /// the series and InvoiceType from the type.
        /// </summary>
        internal XConfigDocumentsSeriesBE _documentSeries;
        internal XConfigDocumentsTypesBE _documentType;

        RalnoRa.Entities.CommonStructures.ExternalDocumentPrimaryKey _externalDocumentPrimaryKey;


        ComboBoxEntry cmbDocumentType;
        Entry entrySerie;
        Entry entryNumber;
        XDctrDateCalendarWT calendar;


        public RalnoRa.Entities.CommonStructures.ExternalDocumentPrimaryKey ExternalDocumentPrimaryKey
        {
            get { return _externalDocumentPrimaryKey; }
        }

        public CollectedExternalDocumentUI(Gtk.Window parent, XConfigDocumentsTypesBE documentType, XConfigDocumentsSeriesBE documentSeries)
        {
            this.Decorated = false;

            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Modal = true;
            this.TransientFor = parent;
            this.TypeHint = Gdk.WindowTypeHint.Dialog;

            this._documentType = documentType;
            this._documentSeries = documentSeries;

            _externalDocumentPrimaryKey = default(RalnoRa.Entities.CommonStructures.ExternalDocumentPrimaryKey);
            // MyBuild reads Series, Number and CreationDate from this key to prefill the form.
            _externalDocumentPrimaryKey.ConcatenatedString = GlobalVars.GlobalDocRef;

            // On failure the cancel path clears GlobalDocRef, responds Cancel and destroys the
            // dialog, and MyBuild is never run.
            if (!this.LoadCurrentSeries())
            {
                this.OnCancelclickedHandler(null);
                return;
            }

            MyBuild();
        }

        /// <summary>
        /// Returns true at once when both entities were supplied. Otherwise it selects them from
        /// the zone for the current board and the employee matching GlobalEmployeeNumber. The type
        /// is selected first because the series selector needs its Id. Single throws when zero or
        /// several employees match, and any exception is logged and reported as false.
        /// </summary>
        internal bool LoadCurrentSeries()
        {
            try
            {
                if (this._documentSeries == null || this._documentType == null)
                {
                    SaleZoneAreaObjectBE zone = RalnoRa.Business.SaleZoneAreaObjectBO.GetInstance().DbSelect(GlobalVars.GlobalBoardNumber);

                    UserBE employee = GlobalVars.GlobalListEmployee.Single(l => l.Id == GlobalVars.GlobalEmployeeNumber);


                    this._documentType = RalnoRa.Business.DocumentTypeSelector.SelectEntity(employee, zone);
                    this._documentSeries = RalnoRa.Business.DocumentSeriesSelector.SelectEntity(_documentType.Id, employee, zone);

                    return true;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        private void MyBuild()
        {
            SetSizeRequest(650, 250);

            Fixed fx_main = new Fixed();
            SkinUtilsUI.Background.SetFixedBackgroundColor(fx_main, 650, 250);

            VBox vboxMain = new VBox();
            vboxMain.BorderWidth = 10;
            vboxMain.SetSizeRequest(650, 250);
            fx_main.Put(vboxMain, 0, 0);

            // A 14-point Sans font shared by the combo, the entries and the separator label.
            Pango.FontDescription pangoEntryFont = Pango.FontDescription.FromString("Sans " + 14);


            Gtk.Label lblMainTitle = new Gtk.Label(Language.Translate(14230)); // Inserir Documento Externo
            lblMainTitle.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(lblMainTitle, false, SkinUtilsUI.Font.FontSize.H2);

            Gtk.Label label1 = new Gtk.Label("/");
            label1.ModifyFont(pangoEntryFont);
            SkinUtilsUI.Font.SetLabelFont(label1, false, SkinUtilsUI.Font.FontSize.H2);

            #region DocumentType

            // One name for each configured document type, taken from KeyId in list order. Nothing
            // is made active, so ActiveText on OK is whatever the user picks or types.
            string[] outputNames = new string[GlobalVars.GlobalListXConfigDocumentsTypes.Count];

            for (int i = 0; i < GlobalVars.GlobalListXConfigDocumentsTypes.Count; i++)
            {
                outputNames[i] = GlobalVars.GlobalListXConfigDocumentsTypes[i].KeyId;
            }

            this.cmbDocumentType = new ComboBoxEntry(outputNames);
            this.cmbDocumentType.SetSizeRequest(100, 45);
            this.cmbDocumentType.ModifyFont(pangoEntryFont);
            #endregion

            this.entrySerie = new Gtk.Entry();
            this.entrySerie.SetSizeRequest(80, 45);
            this.entrySerie.ModifyFont(pangoEntryFont);
            this.entrySerie.Xalign = 0;
            this.entrySerie.Text = this._externalDocumentPrimaryKey.Series;

            this.entryNumber = new Gtk.Entry();
            this.entryNumber.SetSizeRequest(150, 45);
            this.entryNumber.ModifyFont(pangoEntryFont);
            this.entryNumber.Xalign = 1;

            // A zero or negative number leaves the field empty instead of showing 0.
            if (this._externalDocumentPrimaryKey.Number > 0)
            {
                this.entryNumber.Text = this._externalDocumentPrimaryKey.Number.ToString();
            }

            this.calendar = new XDctrDateCalendarWT();
            this.calendar.Value = DateTime.Now.Date;
            this.calendar.SetSizeRequest(180, 45);

            // Defaults to today's date and is replaced by the stored CreationDate when there is
            // one. Convert.ToDateTime parses with the current culture.
            if (!string.IsNullOrEmpty(this._externalDocumentPrimaryKey.CreationDate))
            {
                this.calendar.Value = Convert.ToDateTime(this._externalDocumentPrimaryKey.CreationDate);
            }

            #region Bottom-BarMethods

            XDctrButtonWT buttonCancel = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.HeightRequest = 45;
            buttonCancel.BorderWidth = 5;
            buttonCancel.Clicked += OnCancelclickedHandler;

            XDctrButtonWT buttonOk = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.HeightRequest = 45;
            buttonOk.BorderWidth = 10;
            buttonOk.Clicked += OnOkclickedHandler;

            XDctrButtonWT buttonKeyBoard = new XDctrButtonWT();

            // The icon is loaded at 35 by 35 with its aspect ratio preserved, and the text is
            // blanked so only the image shows.
            buttonKeyBoard.Image = new Gdk.Pixbuf(Constant.PathImageControls + "keyboard.png", 35, 35, true);
            buttonKeyBoard.Text = "";
            buttonKeyBoard.SetSizeRequest(45, 45);
            buttonKeyBoard.Clicked += OnKeyboardClickedHandler;


            #endregion

            HBox hbox1 = new HBox();
            hbox1.PackStart(cmbDocumentType, false, false, 5);
            hbox1.PackStart(new Gtk.Label(), false, false, 5);
            hbox1.PackStart(this.entrySerie, false, false, 5);
            hbox1.PackStart(label1, false, false, 0);
            hbox1.PackStart(this.entryNumber, false, false, 5);
            hbox1.PackStart(this.calendar, false, false, 5);

            vboxMain.PackStart(lblMainTitle, true, false, 5);
            vboxMain.PackStart(hbox1, true, false, 0);

            HBox hbox2 = new HBox();
            hbox2.PackStart(buttonKeyBoard, false, false, 5);
            hbox2.PackEnd(buttonOk, false, false, 5);
            hbox2.PackEnd(buttonCancel, false, false, 5);
            vboxMain.PackEnd(hbox2, true, false, 0);
            

            // Unlike a layout that replaces the dialog's VBox, this one is added into it.
            this.VBox.Add(fx_main);
            this.ShowAll();
            
        }

        /// <summary>
        /// The type checks require an exact match, so subclasses of Entry or ComboBoxEntry do not
        /// open the keyboard. For a combo, its inner Entry is the one handed to the keyboard.
        /// </summary>
        protected void OnKeyboardClickedHandler(XDctrButtonWT sender)
        {
            if (this.Focus.GetType() == typeof(Entry))
            {
                Entry entry = (Entry)this.Focus;

                KeyboardWT keyboard = new KeyboardWT(this, ref entry, false, true);
            }
            else if (this.Focus.GetType() == typeof(ComboBoxEntry))
            {
                Entry entry = ((ComboBoxEntry)this.Focus).Entry;

                KeyboardWT keyboard = new KeyboardWT(this, ref entry, false, true);
            }
        }

        public void OnOkclickedHandler(XDctrButtonWT sender)
        {
            try
            {
                // Series from any other billing source are rejected with a message, and the dialog
                // stays open.
                if (_documentSeries.SourceBilling != (int)SourceBilling.D && _documentSeries.SourceBilling != (int)SourceBilling.M)
                {
                    MessageDG.ShowExclamation(
                        this,
                        "",
                        RalnoRa.Utils.Localization.Language.Translate(42440));
                   return;
                }


                // The key is reset so that no value from the prefilled key survives into the new
                // reference.
                _externalDocumentPrimaryKey = default(RalnoRa.Entities.CommonStructures.ExternalDocumentPrimaryKey);

                if (_documentSeries.SourceBilling == (int)SourceBilling.D)
                {
                    _externalDocumentPrimaryKey.SourceBilling = "D";
                }
                else if (_documentSeries.SourceBilling == (int)SourceBilling.M)
                {
                    _externalDocumentPrimaryKey.SourceBilling = "M";
                }

                _externalDocumentPrimaryKey.InvoiceType = this._documentType.InvoiceType;
                _externalDocumentPrimaryKey.KeyId = this.cmbDocumentType.ActiveText;
                _externalDocumentPrimaryKey.Series = this.entrySerie.Text;

                int number;

                // Text that does not parse, for example "12a", leaves Number at its reset default,
                // and the key's IsValid then decides whether that is accepted.
                if (int.TryParse(this.entryNumber.Text, out number))
                {
                    _externalDocumentPrimaryKey.Number = number;
                }

                // Stored with a four-digit year, then month and day, so the stored date does not
                // depend on the current culture.
                _externalDocumentPrimaryKey.CreationDate = this.calendar.Value.ToString("yyyy-MM-dd");

                // GlobalDocRef is only overwritten when the key is valid. An invalid key shows a
                // message and keeps the dialog open.
                if (_externalDocumentPrimaryKey.IsValid)
                {
                    GlobalVars.GlobalDocRef = _externalDocumentPrimaryKey.ConcatenatedString;
                }
                else
                {
                    MessageDG.ShowExclamation(
                        this,
                        "",
                        RalnoRa.Utils.Localization.Language.Translate(5029));
                    return;
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and the dialog stays open without responding.
                Log.Write(ex);
                return;
            };

            this.Respond(ResponseType.Ok);
            this.Destroy();
            return;

        }


        public void OnCancelclickedHandler(XDctrButtonWT sender)
        {
            // Cleared so that no earlier external reference survives a cancel.
            GlobalVars.GlobalDocRef = string.Empty;
            this.Respond(ResponseType.Cancel);
            this.Destroy();
            return;
        }


        /// <summary>
        /// Return and keypad Enter run OK, and Escape runs Cancel.
        /// </summary>
        protected void OnReleaseKeyHandler(object sender, Gtk.KeyReleaseEventArgs args)
        {
            if (args.Event.Key == Gdk.Key.Return || args.Event.Key == Gdk.Key.KP_Enter)
            {
                OnOkclickedHandler(null);
            }
            else if (args.Event.Key == Gdk.Key.Escape)
            {
                OnCancelclickedHandler(null);
            }

        }
    }
}
