/*
 * Static helpers for sales documents that answer presenter requests with modal dialogs and format
 * the sales detail grid. Each request handler builds a view model and a view, shows the view
 * modally and copies the outcome into the event arguments: attribute quantities, referenced
 * document details, payment details or a status reason. CustomizeSalesDetailColumnDisplayText
 * rewrites grid cell text. Quantities get the item unit's decimal places, and cash-out amounts get
 * a leading minus.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using DevExpress.Xpf.Core;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views.Helpers
{
    class SalesViewHelper
    {
        public static void HandleItemAttributes(object sender, ItemAttributesRequestEventArgs e )
        {
            // Items without attributes get no dialog, and e is left untouched.
            if ( e.Item.AttributeInfo.Attributes.Count > 0 )
            {
                string attributesDlgTitle = Language.Translate( 39653 );
                // The translated text is used as a format string; its placeholders receive the
                // item's key id and then its description.
                attributesDlgTitle = string.Format(attributesDlgTitle, e.Item.KeyId, e.Item.Description);
                // The fraction group is shown for inventory documents when the manager handles
                // stock, or for count documents whatever the manager.
                bool showFractionGroup = ( e.Manager.IsStock && e.Manager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.inventory ) || e.Manager.CurrentDocument.TypeEntity.StockFlow == (int)StockFlow.count;
                ItemAttributesQuantityAndPrice itemAttributesControl = new ItemAttributesQuantityAndPrice( e.Item, e.TaxIncluded, e.PriceLine, e.DetailManager, showFractionGroup, e.Manager.DocType, e.ItemSupplierData );
                GenericDialogView dlg = new GenericDialogView( itemAttributesControl 
                    , attributesDlgTitle 
                    , new Action<DXWindow>((dialog) =>
                    {
                        // Results are computed first, and only a valid result closes the dialog as
                        // accepted; an invalid one keeps it open.
                        itemAttributesControl.CalcResult();
                        if (itemAttributesControl.ValidateResult())
                        {
                            dialog.DialogResult = true;
                        }
                    })
                    , ( w ) => { w.DialogResult = false; } );

                dlg.SetExtraControls(itemAttributesControl.GetExtraControl());
                // The OK button is found by name in the dialog and handed to the control.
                itemAttributesControl.SetOkButton(dlg.FindName("OK_Button"));

                // ShowDialog returns a nullable bool; any close other than a true result sets
                // Cancel.
                if ( dlg.ShowDialog() == true )
                {
                    e.Cancel = false;
                    e.Details = itemAttributesControl.Result;
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        public static void CustomizeSalesDetailColumnDisplayText( DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs e, SalesDocumentPresenter salesPresenter)
        {
            if (salesPresenter == null)
            {
                return;
            }
            SalesDocumentDetail item = e.Row as SalesDocumentDetail;
            if (item == null)
            {
                return;
            }

            Int32 decimalPlaces;
            // Decimal places come from the item's unit; a missing unit, or -1 in it, falls back to
            // the manager's default.
            if (e.Column.FieldName == "Quantity")
            {
                if (item.Item.ItemUnit != null)
                {
                    decimalPlaces = item.Item.ItemUnit.DecimalPlaces;
                    if (decimalPlaces == -1)
                    {
                        decimalPlaces = salesPresenter.SalesManager.DefaultQuantityDecimalPlaces();
                    }
                }
                else
                {
                    decimalPlaces = salesPresenter.SalesManager.DefaultQuantityDecimalPlaces();
                }
                
                decimal quantity;
                // A failed parse leaves quantity at 0, so text that cannot be parsed is shown as a
                // formatted zero.
                decimal.TryParse(e.DisplayText, out quantity);

                // The "N" format uses the current culture; for example 1234.5 with 2 places shows
                // as "1,234.50" under en-US.
                e.DisplayText = quantity.ToString("N" + decimalPlaces.ToString());
            }
            else if (e.Column.FieldName == "UnitPrice" || e.Column.FieldName == "TotalPrintAmount")
            {
                ChangeDisplayTextToNegativeIfIsCashOutItem((RalnoRa.Utils.ItemType)item.Item.ItemType, e);
            }
        }

        static private void ChangeDisplayTextToNegativeIfIsCashOutItem(RalnoRa.Utils.ItemType itemType, DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs e)
        {
            // The minus is added only for cash-out items whose raw value parses as a non-zero
            // number and whose text has no minus yet. For example "25.00" with value 25 becomes
            // "-25.00", while a value of 0 or text "-25.00" is left as it is.
            if (itemType != RalnoRa.Utils.ItemType.CashOut || !double.TryParse(e.Value?.ToString(), out double valueToCheck) || valueToCheck == 0 || e.DisplayText.StartsWith("-"))
            {
                return;
            }
            e.DisplayText = "-" + e.DisplayText;
        }

        // Request the document reference (the point of sale's and the sales document's presenters).
        public static void HandleDocumentReference(DocumentReferenceRequestEventArgs e, SalesDocumentPresenter presenter)
        {
            DocumentReferenceViewModel documentReferenceModel = new DocumentReferenceViewModel(e.Action, presenter, e.OriginDocument);
            DocumentReferenceView viewDocumentReference = new DocumentReferenceView(documentReferenceModel);

            // Only when the current document's InvoiceType equals "NC" is option 2 set; a null
            // document or a null type skips it.
            if (presenter.CurrentDocument?.InvoiceType?.Equals("NC") == true)
            {
                documentReferenceModel.SalesmanDocConverterOption = 2;
            }

            // Details, type and series are copied back even after a cancelled dialog; only Handled
            // reflects the dialog result.
            e.Handled = viewDocumentReference.ShowDialog() == true;
            e.NewDetails = documentReferenceModel.AddedDetailsList;
            e.NewDocumentType = documentReferenceModel.CurrentDocumentType;
            e.NewDocumentSeries = documentReferenceModel.CurrentDocumentSerie;
        }

        // Request the document payment details.
        public static void HandlePaymentDetails(DocumentPaymentDetailsRequestEventArgs e, SalesDocumentViewModel document)
        {
            PaymentDetailsViewModel viewModel = new PaymentDetailsViewModel(document.Model);
            viewModel.SelectedCurrency = document.Model.Currency;
            // Currency and phone number are filled in from the document before the view is shown.
            viewModel.PhoneNumber = document.Model.Entity.MobilePhone1;

            PaymentDetailsView view = new PaymentDetailsView(viewModel);

            // On cancel, e is not changed at all.
            if (view.ShowDialog() == true)
            {
                e.Handled = true;
                e.PaymentDetails = viewModel.PaymentDetailsList;
                e.ViewModel = viewModel;
            }
        }

        // Request the status description/reason.
        public static void HandleStatusReason(DocumentStatusReasonRequestEventArgs e, Window owner)
        {
            // The two translated texts, e.TextMaxLength and the owner window are passed straight
            // to the dialog.
            TextRequestView textRequest = new TextRequestView(RalnoRa.Utils.Localization.Language.Translate(33865), RalnoRa.Utils.Localization.Language.Translate(33866), null, e.TextMaxLength, owner);

            if (textRequest.ShowDialog() == true)
            {
                e.Handled = true;
                e.StatusReason = textRequest.Text;
            }
        }
    }
}
