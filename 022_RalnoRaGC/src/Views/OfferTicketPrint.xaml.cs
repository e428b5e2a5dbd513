/*
 * A print dialog for an offer ticket that passes its OfferTicketPrintArgs to an embedded
 * print-settings control. One constructor hides document selection. The other fills it with
 * document types, series and a preselected document, so a sales document can be loaded and
 * converted into an OfferTicketDocument for printing. Handled on the stored args tells the caller
 * whether printing was confirmed.
 */
using DevExpress.Xpf.Core;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.GC.Views.CustomControls;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for OfferTicketPrint.xaml
    /// </summary>
    public partial class OfferTicketPrint : DXWindow
    {
        private OfferTicketPrintArgs _e;

        public OfferTicketPrint(OfferTicketPrintArgs args)
        {
            _e = args;

            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/print.png", IconPathType = System.UriKind.Absolute });
            this.InitializeComponent();
            // Document selection is hidden when no document lists are supplied.
            DocSelection.Visibility = Visibility.Collapsed;

            OfferTicketPrintControl.SetOfferTicketPrintArgs(args);
           
        }

        public OfferTicketPrint(OfferTicketPrintArgs args,List<XConfigDocumentsTypesBE> documentList, List<XConfigDocumentsSeriesBE> seriesList, RalnoRa.Entities.ItemTransactionDocument selectedDocument)
        {
            _e = args;
            new DXToolWindow(this, new DXToolWindowStyle() { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/print.png", IconPathType = System.UriKind.Absolute });
            this.InitializeComponent();
            OfferTicketPrintControl.SetOfferTicketPrintArgs(args);

            // The selector starts on the identifier of the given document, so selectedDocument
            // must not be null.
            DocSelectionControl.Init(documentList, seriesList, selectedDocument.GetIdentifier());
            DocSelectionControl.DocList.Focus();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Handled stays false on cancel, which tells the caller not to print.
            _e.Handled = false;
            this.Close();
        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            // The stored args are replaced by the control's current Settings object, which is then
            // marked as handled.
            _e = OfferTicketPrintControl.Settings;
            _e.Handled = true;
            this.Close();
        }

        private void LoadDocument_Click(object sender, RoutedEventArgs e)
        {
            // Fetches the sales document that matches the type, series and number chosen in the
            // selector. When one is found it is wrapped as an offer ticket document and shown in
            // the print control. When none is found a warning is shown and the current document is
            // kept.
            SalesDocument document = new SalesDocumentProvider().Get <SalesDocument>(DocSelectionControl.Type, DocSelectionControl.Series, DocSelectionControl.Number);
            if (document != null)
            {
                RalnoRa.Entities.OfferTicketDocument newDocument = new RalnoRa.Entities.OfferTicketDocument(document,true);
                OfferTicketPrintControl.Document = newDocument;
            }
            else 
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41402), Language.Translate(41414));
            }
        }

        private void DXWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves focus to the next control instead of activating a button.
                Utils.Utils.FocusNext();            
            }
        }
    }
}
