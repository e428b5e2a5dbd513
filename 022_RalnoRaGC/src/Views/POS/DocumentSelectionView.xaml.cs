/*
 * Lets the user choose a document by type, series and number, and reports the choice through the
 * RequestDocumentEventArgs given to the constructor. Cancel sets Cancel and closes with a false
 * result. OK looks up the chosen type, checks the current user's permission to create that type,
 * and loads the document with a provider picked by DocumentType: 0 for sales and 2 for receipts.
 * Only when a document is found does it store it in the args, clear Cancel and close with true.
 * Because DialogResult is set, the window must be opened with ShowDialog.
 */
using DevExpress.Xpf.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static RalnoRa.GC.App;

namespace RalnoRa.GC.Views.POS
{
    public partial class DocumentSelectionView : DXWindow
    {
        private RequestDocumentEventArgs _settings;

        public DocumentSelectionView(RequestDocumentEventArgs settings, List<XConfigDocumentsTypesBE> documentList,
            List<XConfigDocumentsSeriesBE> seriesList)
        {
            _settings = settings;
            var toolWindow = new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            // Preselects the caller's current document by its identifier, or nothing when there is
            // no current document.
            DocSelectionControl.Init(documentList, seriesList,
                settings.CurrentDocument != null ? settings.CurrentDocument.GetIdentifier() : null);
            Activated += DocumentSelectionView_Activated;
            Title = settings.Title;
            PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
        }

        private void DocumentSelectionView_Activated(object sender, EventArgs e)
        {
            // Unsubscribes at once, so the list gets focus only on the first activation and not
            // each time the window regains focus.
            Activated -= DocumentSelectionView_Activated;
            DocSelectionControl.DocList.Focus();
        }

        #region EVENTS

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _settings.Cancel = true;
            DialogResult = false;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            var tipo = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == DocSelectionControl.Type);
            // An unknown type id leaves tipo null, which skips the permission check and falls
            // through to the not-found message below.
            if (tipo != null && !SystemSettings.CurrentUser.CheckActionPermission(tipo, DocAction.New))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, 
                    RalnoRa.Utils.Localization.Language.Translate(32275),
                    RalnoRa.Utils.Localization.Language.Translate(40880));
                return;
            }

            Document entity = null;
            // Any DocumentType other than 0 or 2 leaves entity null and also ends at the not-found
            // message.
            if (tipo != null && tipo.DocumentType == 0)
                entity = new SalesDocumentProvider().Get<SalesDocument>(DocSelectionControl.Type,
                    DocSelectionControl.Series, DocSelectionControl.Number);
            else if (tipo != null && tipo.DocumentType == 2)
                entity = new ReceiptDocumentProvider().Get(DocSelectionControl.Type,
                    DocSelectionControl.Series,
                    DocSelectionControl.Number);

            if (entity == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, 
                    RalnoRa.Utils.Localization.Language.Translate(41458),
                    RalnoRa.Utils.Localization.Language.Translate(41459));
                return;
            }

            // Cancel is written on both paths, so the caller reads the outcome from the same args
            // object whatever the user picked.
            _settings.SelectedDocument = (Document)entity;
            _settings.Cancel = false;
            DialogResult = true;
        }

        #endregion
    }
}
