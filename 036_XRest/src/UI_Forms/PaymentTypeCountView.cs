/*
 * Bindable window for counting payment methods of one group, either currency amounts or card and
 * other payment types. The constructor subscribes to the view model's save event, creates the
 * count widget and binds it to the list that fits the group. It then builds the window around that
 * widget, with a running total label bound to the view model's Total. Each count cell pushes its
 * quantity back into its model item whenever the value changes, and saving closes the window with
 * an Ok response.
 */
using System;
using System.Collections.Generic;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.Builder;
using XRest.UI_Widget.Bindable.Builder.Containers;
using XRest.UI_Widget.Bindable.Builder.Window;
using XRest.UI_Widget.Bindable.Types;
using XRest.UI_Widget.Bindable.WidgetSettings;

namespace XRest.UI_Forms {
    /// <summary>
    /// DataContext must be set before anything else, because the event subscription and both build
    /// steps read it.
    /// </summary>
    public class PaymentTypeCountView : XDBindableWindow<PaymentTypeCountViewModel> {
        public CountWT PaymentMethods { get; }

        public PaymentTypeCountView(PaymentTypeCountViewModel dataContext) {
            DataContext = dataContext;
            // Saving through SaveCommand raises this event, which closes the window with an Ok
            // response.
            DataContext.SaveCommandEvent += DestroyWindow;
            PaymentMethods = new CountWT(5) {WidthRequest = 830, HeightRequest = 300};

            // Binding comes before MyBuild because the layout embeds PaymentMethods as a native
            // widget.
            BuildCount();
            MyBuild();
        }

        private void MyBuild() {
            const int labelHeight = 75;

            // Window of 870x430 in scaled pixels, with an exit button and a primary OK button
            // bound to the view model's SaveCommand.
            IMainBuilder buildView = XDWindowBuilder<PaymentTypeCountViewModel>.Create(this).Window()
                .Properties(new WindowProperties() {
                    Width = 870, Height = 430,
                    WidgetSizing = SizeUnits.ScaledPixels
                })
                .Buttons()
                .Exit()
                .Primary(new ButtonSettings(ButtonType.OkButton, nameof(DataContext.SaveCommand), 31, string.Empty))
                .GenerateButtons();
            // Vertical content: the first horizontal row holds the count widget, the second a
            // caption and the total.
            IBoxBuilder builder = buildView.Content(new BoxSettings(ContentOrientation.Vertical) {
                    UseAvailableSpace = true
                })
                .Box(new BoxSettings(ContentOrientation.Horizontal))
                .Widget(new NativeWidgetSettings(PaymentMethods))
                .GenerateBox()
                .Box(new BoxSettings(ContentOrientation.Horizontal));
            builder.Widget(new LabelSettings(33319) {
                    Bold = true,
                    FontSize = SkinUtilsUI.Font.FontSize.H1,
                    Height = labelHeight
                })
                .Widget(new LabelSettings(string.Format("{0:" + DataContext.Currency.MaskCurrency() + "}", 0)) {
                    // The text starts as zero in the currency's mask and is then replaced by the
                    // bound Total property.
                    Bold = true,
                    FontSize = SkinUtilsUI.Font.FontSize.H1,
                    ExtraBindings = new BindableData[] {new BindableProperty("Text", "Total")},
                    Height = labelHeight
                }).GenerateBox().Show();
        }

        private void BuildCount() {
            // Only the Currency group counts currency cells; every other group falls to the card
            // and other payment type list.
            switch (DataContext.PaymentTypeGroup) {
                case PaymentTypeGroup.Currency:
                    BindWidgetWithAction<CountWT, List<CurrencyPaymentType>>(PaymentMethods,
                        nameof(DataContext.ListCurrencyPaymentType),
                        BuildCurrencyCells);
                    break;
                default:
                    BindWidgetWithAction<CountWT, List<CardOtherPaymentType>>(PaymentMethods,
                        nameof(DataContext.ListCardOtherPaymentType),
                        BuildCardOtherCells);
                    break;
            }
        }

        private void BuildCardOtherCells(CountWT count, List<CardOtherPaymentType> listCardOther) {
            // Cells are added only while the widget has none, so a binding that runs again does
            // not duplicate them; a null cell list also skips building.
            if (count.Cells == null || count.Cells.Count != 0) return;

            foreach (CardOtherPaymentType cardOther in listCardOther) {
                // Each cell shows the payment type's description with no image, and also gets the
                // payment type's id.
                CountCell cell = new CountCell(this, string.Empty, cardOther.PaymentType.Description, decimal.One,
                    decimal.Zero, cardOther.PaymentType.Id);
                cell.OnValueChange += () => cardOther.ChangeAmount(cell.Quantity);
                count.AddCell(cell);
            }
        }

        /// <summary>
        /// Fills the count widget with one cell per currency item; it skips building in the same
        /// cases as the card builder.
        /// </summary>
        private void BuildCurrencyCells(CountWT count, List<CurrencyPaymentType> listCurrency) {
            if (count.Cells == null || count.Cells.Count != 0) return;

            foreach (CurrencyPaymentType currency in listCurrency) {
                CountCell cell = new CountCell(this, currency.Image, string.Empty, currency.CurrencyValue,
                    decimal.Zero, 0);
                // The decimal quantity is turned into an int with Convert.ToInt32, which rounds
                // half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                cell.OnValueChange += () => currency.ChangeQuantity(Convert.ToInt32(cell.Quantity));
                count.AddCell(cell);
            }
        }

        /// <summary>
        /// Sets the response before exiting, so a caller waiting for the dialog gets Ok.
        /// </summary>
        private void DestroyWindow(object sender, EventArgs e) {
            Respond(ResponseType.Ok);
            ExitWindow(null);
        }
    }
}
