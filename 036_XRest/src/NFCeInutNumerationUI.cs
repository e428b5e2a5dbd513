/*
 * A borderless modal dialog that lets the user pick a document series, type a start number, an end
 * number and a reason, and then asks the NFe/NFCe services manager to void that number range
 * through IgnoreNumeration. The constructor sets up the window and calls Build, which loads and
 * filters the series, picks the first selection and wires the buttons. It then creates the
 * services manager for the given document type. currentDocumentSerie is the shared state: Build
 * sets it, the combo handler keeps it in step with the selection, and the Ok handler reads its Id.
 */
using System;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Label = Gtk.Label;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Business.Brazil.NFe.Base;

namespace XRest
{
    internal class NFCeInutNumerationUI : Gtk.Window
    {
        ComboBox cmbSerie;
        EntryXD txtRangeStart;
        EntryXD txtRangeEnd;
        EntryXD txtRangeReason;

        /// <summary>
        /// All active series, minus those whose SourceBilling is Z; when offline, only ids listed
        /// in the terminal's offline series are kept.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeriesFull;
        /// <summary>
        /// Holds the series in the same order as the combo entries, so a combo index maps straight
        /// to an entry here.
        /// </summary>
        private List<XConfigDocumentsSeriesBE> _listDocSeries;
        /// <summary>
        /// Stays null when no series passes the filters; the Ok handler would then throw, and its
        /// catch shows and logs the error.
        /// </summary>
        private XConfigDocumentsSeriesBE currentDocumentSerie;

        public Gtk.Window parentWindow;

        private Gtk.VBox vbox2;
        private Gtk.HBox hbox1;
        private XDctrButtonWT buttonCancel;
        private XDctrButtonWT buttonOk;
        private Gtk.Fixed fxd;
        private readonly INFeBaseServicesManager _nfeBaseServicesManager;

        /// <summary>
        /// Build and ShowAll run before the document type is checked, so the manager is created
        /// only after the widgets exist.
        /// </summary>
        public NFCeInutNumerationUI (string title, Gtk.Window parent, Gtk.DialogFlags flags, RalnoRa.Entities.Brazil.BRDocumentType docType) : base (title)
        {
            this.TransientFor = parent;
            this.parentWindow = parent;
            this.Decorated    = false;
            this.Modal        = true;
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.TypeHint       = Gdk.WindowTypeHint.Dialog;
            Build(250, 360);
            ShowAll();

            // Only NFCe and NFe are accepted; any other type throws ArgumentException.
            if (docType != RalnoRa.Entities.Brazil.BRDocumentType.NFCe && docType != RalnoRa.Entities.Brazil.BRDocumentType.NFe)
            {
                throw new ArgumentException("Tipo de documento não suportado", nameof(docType));
            }
            // The factory returns the services manager for this document type, and the Ok handler
            // sends its request through it.
            _nfeBaseServicesManager = new NFeBaseServicesManagerFactory().Create(docType);
        }

        protected virtual void Build (int width, int height)
        {
            this.Name  = "XRest.NFCeInutNumerationUI";
            this.Title = string.Format("NFCeInutNumerationUI");
            vbox2 = new Gtk.VBox();
            vbox2.SetSizeRequest(ViewUtils.scale(width), ViewUtils.scaleHeight(height));
            vbox2.Name         = "vbox2";
            vbox2.Spacing      = 6;
            vbox2.BorderWidth  = 10;
            hbox1              = new Gtk.HBox();
            hbox1.Name         = "hbox1";
            hbox1.Spacing      = 6;

            Label lblSerie      = new Gtk.Label("Série:");
            Label lblRangeStart = new Gtk.Label("Início:");
            Label lblRangeEnd   = new Gtk.Label("Final:");
            Label lblRange      = new Gtk.Label("Razão:");

            txtRangeStart = new EntryXD();
            txtRangeStart.FontSize = ViewUtils.scaleHeight(15);
            txtRangeStart.HeightRequest = ViewUtils.scaleHeight(35);
            txtRangeStart.WidthRequest = ViewUtils.scaleHeight(100);
            txtRangeStart.Text = "0";

            txtRangeEnd = new EntryXD();
            txtRangeEnd.FontSize = ViewUtils.scaleHeight(15);
            txtRangeEnd.HeightRequest = ViewUtils.scaleHeight(35);
            txtRangeEnd.WidthRequest = ViewUtils.scaleHeight(100);
            txtRangeEnd.Text = "0";

            txtRangeReason = new EntryXD();
            txtRangeReason.FontSize = ViewUtils.scaleHeight(15);
            txtRangeReason.HeightRequest = ViewUtils.scaleHeight(35);
            txtRangeReason.WidthRequest = ViewUtils.scaleHeight(100);
            txtRangeReason.Text = "";
            SkinUtilsUI.Font.SetLabelsFont(new Label[]
            {
                lblRangeStart, lblRangeEnd, lblSerie, lblRange
            },false,SkinUtilsUI.Font.FontSize.Paragraph1,false);

            int serieIndex = 0;

            // A series is kept when it is not Inactive, is in ListOfflineSeries whenever
            // GlobalVars.IsOffline is true, and has a SourceBilling other than Z.
            _listDocSeriesFull = new DocumentSeriesProvider().GetAll().Where(s => !s.Inactive
            && (GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true)
                && (s.SourceBilling != (int)SourceBilling.Z)).ToList();


            _listDocSeries = _listDocSeriesFull.Where(s => GlobalVars.IsOffline ? IniFile.TerminalConfiguration.TerminalMisc.ListOfflineSeries.Contains(s.Id) : true).ToList();

            string[] seriesDescriptions = _listDocSeries.Select(s => $"{s.Id.ToString()} - {s.Description}").ToArray();

            // Preference order is the globally selected series id when it is above zero, else the
            // terminal's DefaultSerieId.
            if (GlobalVars.GlobalSelectedSerieId > 0)
            {
                serieIndex = _listDocSeries.FindIndex(o => o.Id == GlobalVars.GlobalSelectedSerieId);
            }
            else
            {
                serieIndex = _listDocSeries.FindIndex(o => o.Id == IniFile.TerminalConfiguration.DefaultSerieId);
            }
            // When neither id is in the list, FindIndex gives -1 and the first series is used. Its
            // Id is written back to GlobalSelectedSerieId. With an empty list the index stays -1
            // and nothing is selected.
            if (serieIndex < 0 && _listDocSeries.Count > 0)
            {
                currentDocumentSerie = _listDocSeries[0];
                GlobalVars.GlobalSelectedSerieId = currentDocumentSerie.Id;
                serieIndex                       = 0;
            }
            else if (serieIndex >= 0)
            {
                currentDocumentSerie = _listDocSeries[serieIndex];
            }

            // Entries read as "Id - Description" and are built from _listDocSeries, which keeps
            // the combo index and the list index aligned.
            cmbSerie = new ComboBox(seriesDescriptions);
            cmbSerie.Active        = serieIndex;
            cmbSerie.WidthRequest  = ViewUtils.scale(60);
            cmbSerie.HeightRequest = ViewUtils.scaleHeight(35);
            cmbSerie.Changed += OnComboBoxDocumentSerieChange;

            vbox2.PackStart(lblSerie, false, false, 0);
            vbox2.PackStart(cmbSerie, false, false, 0);
            vbox2.PackStart(lblRangeStart, false, false, 0);
            vbox2.PackStart(txtRangeStart, false, false, 0);
            vbox2.PackStart(lblRangeEnd, false, false, 0);
            vbox2.PackStart(txtRangeEnd, false, false, 0);
            vbox2.PackStart(lblRange, false, false, 0);
            vbox2.PackStart(txtRangeReason, false, false, 0);

            buttonOk         = new XDctrButtonWT(ButtonType.Ok);
            buttonOk.Name    = "buttonOk";
            hbox1.PackEnd(buttonOk, false, false, 5);
            buttonCancel     = new XDctrButtonWT(ButtonType.Cancel);
            buttonCancel.Name = "buttonCancel";
            hbox1.PackEnd(buttonCancel, false, false, 5);
            vbox2.PackEnd(hbox1, false, false, 5);
           
            //Create fixed
            fxd = new Gtk.Fixed();

            SkinUtilsUI.Background.SetFixedBackgroundColor(fxd, ViewUtils.scale(width), ViewUtils.scaleHeight(height));

            fxd.Put(vbox2, 0, 0);
            this.Add(fxd);

            this.ShowAll();

            // The handlers are attached after ShowAll, so they only react to clicks from the user.
            buttonCancel.Clicked += OnButtonCancelClicked;
            buttonOk.Clicked += OnButtonOkClicked;
            
        }

        protected void OnButtonCancelClicked(object sender)
        {
            // Destroy is the only way this dialog closes itself; the Ok path leaves it open after
            // sending.
            Destroy();
        }

        protected void OnButtonOkClicked(object sender)
        {
            try
            {
                // A failed parse leaves the value at 0, so empty text, non-numeric text and "0"
                // are all rejected by the checks below.
                int.TryParse(txtRangeStart.Text, out int inutBegin);
                int.TryParse(txtRangeEnd.Text, out int inutEnd);
                var reason = txtRangeReason.Text;

                if (inutBegin == 0)
                {
                    MessageDG.ShowError("Inutilização não enviada", "O número inicial que introduziu não é válido");
                    return;
                }
                if (inutEnd == 0)
                {
                    MessageDG.ShowError("Inutilização não enviada", "O número final que introduziu não é válido");
                    return;
                }

                // The reason needs at least 15 characters; "Erro de sistema" has exactly 15 and
                // passes.
                if (reason.Length < 15)
                {
                    MessageDG.ShowError("Inutilização não enviada", "A justificação tem de ter pelo menos 15 caracteres.");
                    return;
                }

                // The series is sent as the string form of its numeric Id, together with the range
                // and the reason.
                var response = _nfeBaseServicesManager.IgnoreNumeration(inutBegin, inutEnd, currentDocumentSerie.Id.ToString(), reason);

                if (response.Success)
                {
                    MessageDispatcher.Show("Inutilização realizada com sucesso.", "Inutilização", MessageButton.Ok, MessageImage.Information);
                }
                else
                {
                    // Shows the response's own error message, or a generic failure text when none
                    // is available.
                    MessageDispatcher.Show(response?.GetErrorMessage() ?? "Falha ao realizar inutilização", "Inutilização", MessageButton.Ok, MessageImage.Error);
                }
            }
            catch (Exception err)
            {
                // Any exception, including one from the services manager, is shown over this
                // window and written to the log, and the dialog stays open.
                MessageDG.ShowError(this, "Inutilização", err.Message);
                Log.Write(err);
            }
        }

        protected void OnComboBoxDocumentSerieChange(object sender, EventArgs e)
        {
            // This relies on the combo entries being in the same order as _listDocSeries.
            currentDocumentSerie = _listDocSeries[cmbSerie.Active];
        }
    }
}
