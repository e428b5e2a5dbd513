/*
 * Builds an options form for one Brazilian fiscal document type, NFCe or NFe, with buttons to
 * check the fiscal service status and to manage number invalidations. For NFCe only, it also shows
 * a pending-notes counter and a button that resends notes issued offline. The constructor rejects
 * any other type, creates a sales provider and a services manager chosen by the type, and packs
 * the widgets into Content. The offline send refreshes the counter through RefreshView when it
 * completes, queued back onto the GTK main loop.
 */
using System;
using Autofac;
using Gtk;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Data.Providers;
using RalnoRa.Entities.Brazil;
using RalnoRa.Business.Brazil;
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.License;
using RalnoRa.GC.Widgets;
using static RalnoRa.Utils.Extensions;
using XRest.UI_Forms.Brazil;
using XRest.ViewModel.Brazil;

namespace XRest
{

    public class BRExtractMoreUI : CommonFormUI
    {
        /// <summary>
        /// After construction this holds only NFCe or NFe, because the constructor throws for any
        /// other value.
        /// </summary>
        private BRDocumentType documentType;

        /// <summary>
        /// lbAction and sendOffline are created only for NFCe; RefreshView dereferences both, so it
        /// is reachable only through the NFCe send button.
        /// </summary>
        private Label lbAction;
        XDctrButtonWT sendOffline;

        readonly SalesNFCeProvider _salesNFCeProvider;
        readonly INFeBaseServicesManager _nfeBaseServicesManager;

        public BRExtractMoreUI(Gtk.Window parentWindow, BRDocumentType docType) 
            : base(parentWindow, 700, 450, "XRest.BRExtractScheduleMoreUI", "Mais opções")
        {
            base.Initialize(CommonFormUI.FormType.ExitOnlyForm, false);

            // Any other type throws ArgumentException before the provider and manager are created.
            if (docType != BRDocumentType.NFCe && docType != BRDocumentType.NFe)
            {
                throw new ArgumentException("Tipo de documento não suportado", nameof(docType));
            }

            documentType = docType;

            _salesNFCeProvider = new SalesNFCeProvider();
            _nfeBaseServicesManager = new NFeBaseServicesManagerFactory().Create(documentType);

            if (documentType == BRDocumentType.NFCe)
            {
                // The label uses this count, while the send handler checks CountPending, so the
                // label can show a nonzero number while nothing is sendable.
                var notasPendentes = _salesNFCeProvider.CountPendingAndArchivedError();

                lbAction = new Label();
                lbAction.Text = notasPendentes + " notas pendentes";
                SkinUtilsUI.Font.SetLabelFont(lbAction, false, SkinUtilsUI.Font.FontSize.H2);
                if (notasPendentes != 0)
                {
                    SkinUtilsUI.Font.SetLabelFontColor(lbAction, "#CC0000");
                }

                Content.PackStart(lbAction, false, false, 10);

                sendOffline = GetNewButton("Enviar agora!", 230, ButtonType.ItemLevel1);
                sendOffline.HeightRequest = 45;

                // With a count of zero the send button starts disabled, matching the rule
                // RefreshView applies later.
                if (notasPendentes == 0)
                {
                    sendOffline.Sensitive = false;
                }

                sendOffline.Clicked += OnTriggerOffline;

                var hboxSendOffline = new HBox();
                hboxSendOffline.PackStart(sendOffline, true, false, 0);
                Content.PackStart(hboxSendOffline, false, true, 6);
            }

            XDctrButtonWT btnCheckService = GetNewButton("Verificar estado do serviço", 230, ButtonType.ItemLevel1);
            btnCheckService.Clicked += OnCheckServiceButtonClicked;

            btnCheckService.HeightRequest = 45;

            var hboxService = new HBox();

            hboxService.PackStart(btnCheckService, true, false, 0);
            Content.PackStart(hboxService, false, true, 6);

            XDctrButtonWT btnInut = GetNewButton("Gerir Inutilizações", 230, ButtonType.ItemLevel1);
            btnInut.Clicked += OnInutButtonClicked;

            btnInut.HeightRequest = 45;

            var hboxInut = new HBox();

            hboxInut.PackStart(btnInut, true, false, 0);
            Content.PackStart(hboxInut, false, true, 6);
        }

        protected void OnCheckServiceButtonClicked(XDctrButtonWT button)
        {
            try
            {
                var result = _nfeBaseServicesManager.CheckServiceStatus();

                if (!result.Success)
                {
                    MessageDispatcher.Show(result.GetErrorMessage(), "Status do Serviço", MessageButton.OK, MessageImage.Information);
                    return;
                }

                MessageDispatcher.Show("Serviço em operação!", "Status do serviço");
            }
            catch (Exception ex)
            {
                MessageDispatcher.Show("Falha ao consultar status do serviço\n" + ex.Message + ".", "Status do Serviço", MessageButton.OK, MessageImage.Error);                
            }
        }

        protected void OnInutButtonClicked(XDctrButtonWT button)
        {
            // A non-positive global employee number shows a translated warning and the
            // invalidation view is not opened.
            if(GlobalVars.GlobalEmployeeNumber <= 0)
            {
                MessageDG.ShowExclamation(this, "Atenção", Language.Translate(10170));
                return;
            }
                     
            new FiscalNumberInvalidationView(new FiscalNumberInvalidationViewModel(documentType));
        }

        protected void OnTriggerOffline(XDctrButtonWT button)
        {
            try
            {
                // If the label shows, say, 2 notes but this returns 0, the handler reports that
                // every pending note is archived and sends nothing.
                int numNotes = _salesNFCeProvider.CountPending();
                if (numNotes == 0)
                {
                    MessageDispatcher.Show("Todas as notas pendentes estão arquivadas (por excesso de erros). Por favor desarquive-as individualmente.", "Erro", MessageButton.OK, MessageImage.Information);
                    return;
                }

                // Only NFCeManager exposes SendDocumentsIssuedOffline, so for any other manager
                // type the click does nothing after the count check.
                if (_nfeBaseServicesManager is NFCeManager)
                {
                    var nfceManager = (NFCeManager)_nfeBaseServicesManager;

                    // The completion callback queues RefreshView through Gtk.Application.Invoke so
                    // the label and button are updated on the GTK main loop.
                    nfceManager.SendDocumentsIssuedOffline(true, () => 
                    {
                        Gtk.Application.Invoke((sender, args) =>
                        {
                            RefreshView();
                        });
                    });
                }
            }
            catch (Exception ex)
            {
                // The view is refreshed before the error is shown, so the counter reflects
                // whatever state the provider reports after the failure.
                RefreshView();
                MessageDG.ShowError(this, "", ex.Message.ToString());
            }
        }

        void RefreshView()
        {
            // Recounts with the same method the constructor used, so the label text and the
            // button's enabled state follow one rule: enabled exactly when the count is nonzero.
            int notasPendentes = _salesNFCeProvider.CountPendingAndArchivedError();

            lbAction.Text = notasPendentes + " notas pendentes";
            if (notasPendentes == 0)
            {
                sendOffline.Sensitive = false;
            }
            else
            {
                sendOffline.Sensitive = true;
            }           
        }
    }
}
