/*
 * Builds a modal, undecorated dialog for an online shop and binds its widgets to an
 * OnlineShopViewModel set as DataContext. Labels and calendars show the view model's Description,
 * StartDate, EndDate and CurrentOperation properties through BindWidgetProperty. Calendar edits go
 * back to the view model through PropagateUiChange. Every button handler hands its work to
 * DataContext or its ShopClient. Which optional buttons exist is decided once, in the constructor,
 * from view model flags.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Framework;
using XRest;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using XRest.UI_Widget.Bindable;

namespace XRest
{
    public class OnlineShopUI : BindableWindow<OnlineShopViewModel>
    {
        #region Constructors

        public OnlineShopUI()
        {
            // The DataContext must be assigned first, because the bindings and the CanSyncItems,
            // UserCanConfigure and NeedsSpecificConfiguration checks below all read it.
            DataContext = new OnlineShopViewModel();

            Decorated = false;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;
            // Ties the dialog to whichever window is active when it opens, so it stays above that
            // window.
            TransientFor = WidgetUtil.GetActiveWindow();

            WidthRequest = ViewUtils.scale(400);
            HeightRequest = ViewUtils.scaleHeight(325);
            WindowPosition = WindowPosition.CenterAlways;

            Title = "OnlineShop";

            Fixed baseContainer = new Gtk.Fixed();
            baseContainer.WidthRequest = ViewUtils.scale(400);
            baseContainer.HeightRequest = ViewUtils.scaleHeight(325);

            // Paints the background at the same scaled 400 by 325 size as the container.
            SkinUtilsUI.Background.SetFixedBackgroundColor(baseContainer, ViewUtils.scale(400), ViewUtils.scaleHeight(325));
            VBox.Add(baseContainer);

            VBox vBox = new VBox();
            vBox.BorderWidth = 10;
            vBox.SetSizeRequest(ViewUtils.scale(400) - 4, ViewUtils.scaleHeight(325));
            baseContainer.Put(vBox, 0, 0);

            // "OnlineShop" is only the initial text; the binding below replaces it with the view
            // model's Description.
            Label descriptionLabel = new Label("OnlineShop");
            SkinUtilsUI.Font.SetLabelFont(descriptionLabel, true, SkinUtilsUI.Font.FontSize.H2);
            vBox.PackStart(descriptionLabel);
            BindWidgetProperty(descriptionLabel, "Text", "Description");

            HBox startDateHBox = new HBox();

            Label startDateLabel = new Label(Language.Translate(31842));
            startDateLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(startDateLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            startDateHBox.PackStart(startDateLabel, true, true, 5);

            // The binding sets the shown date from StartDate, and ValueChanged sends the user's
            // choice back to the view model.
            XDctrDateCalendarWT startDate = new XDctrDateCalendarWT();
            startDate.ValueChanged += StartDate_ValueChanged;
            startDateHBox.PackStart(startDate, false, false, 5);
            BindWidgetProperty(startDate, "Value", "StartDate");

            vBox.PackStart(startDateHBox, false, false, 5);

            HBox endDateHBox = new HBox();

            Label endDateLabel = new Label(Language.Translate(31843));
            endDateLabel.Xalign = 0;
            SkinUtilsUI.Font.SetLabelFont(endDateLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            endDateHBox.PackStart(endDateLabel, true, true, 5);

            XDctrDateCalendarWT endDate = new XDctrDateCalendarWT();
            endDate.ValueChanged += EndDate_ValueChanged;
            endDateHBox.PackStart(endDate, false, false, 5);
            BindWidgetProperty(endDate, "Value", "EndDate");

            vBox.PackStart(endDateHBox, false, false, 5);

            HBox integrateButtonHBox = new HBox();
            XDctrButtonWT integrateButton = new XDctrButtonWT(ButtonType.changeList17, Language.Translate(44008));
            integrateButton.Clicked += IntegrateButtonOnClicked;
            integrateButtonHBox.PackStart(integrateButton, true, true, 5);

            vBox.PackStart(integrateButtonHBox, false, false, 5);

            // These flags are read only here, so the export button appears or stays absent for the
            // whole life of the dialog.
            if (DataContext.CanSyncItems)
            {
                HBox exportButtonHBox = new HBox();
                XDctrButtonWT exportButton = new XDctrButtonWT(ButtonType.changeList17, Language.Translate(43301));
                exportButton.Clicked += ExportButtonOnClicked;
                exportButtonHBox.PackStart(exportButton, true, true, 5);

                vBox.PackStart(exportButtonHBox, false, false, 5);
            }

            Label currentOperationLabel = new Label();
            currentOperationLabel.Xalign = 0.5f;
            SkinUtilsUI.Font.SetLabelFont(currentOperationLabel, false, SkinUtilsUI.Font.FontSize.Paragraph1);
            vBox.PackStart(currentOperationLabel, false, false, 5);
            BindWidgetProperty(currentOperationLabel, "Text", "CurrentOperation");

            var buttonsHBox = new HBox();

            // The specific configuration button is nested in this check, so it can appear only for
            // users who can configure.
            if (DataContext.UserCanConfigure)
            {
                XDctrButtonWT globalConfigButton = new XDctrButtonWT(ButtonType.config25);
                globalConfigButton.Text = Language.Translate(39585);
                globalConfigButton.Clicked += GlobalConfigButtonOnClicked;
                buttonsHBox.PackStart(globalConfigButton, false, false, 5);

                if (DataContext.NeedsSpecificConfiguration)
                {
                    XDctrButtonWT specificConfigButton = new XDctrButtonWT(ButtonType.config25);
                    specificConfigButton.Clicked += SpecificConfigButtonOnClicked;
                    buttonsHBox.PackStart(specificConfigButton, false, false, 5);

                    // The button's caption shows the same Description as the title label.
                    BindWidgetProperty(specificConfigButton, "Text", "Description");
                }
            }

            XDctrButtonWT exitButton = new XDctrButtonWT(ButtonType.closeWindow25);
            exitButton.Clicked += ExitButtonOnClicked;
            buttonsHBox.PackEnd(exitButton, false, false, 5);

            // PackEnd places the button row at the bottom of the box, with the exit button packed
            // at the right end of that row.
            vBox.PackEnd(buttonsHBox, false, false, 5);

            // RefreshInitialClientInfo runs only after every widget exists and is bound, so the
            // values it sets can reach the screen.
            ShowAll();
            DataContext.RefreshInitialClientInfo();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Passes the chosen date to the view model property "EndDate", the same name used in the
        /// binding.
        /// </summary>
        private void EndDate_ValueChanged(XDctrDateCalendarWT sender, DateTime date)
        {
            PropagateUiChange("EndDate", date);
        }

        private void StartDate_ValueChanged(XDctrDateCalendarWT sender, DateTime date)
        {
            PropagateUiChange("StartDate", date);
        }

        private void IntegrateButtonOnClicked(XDctrButtonWT button)
        {
            DataContext.ImportOrders();
        }

        /// <summary>
        /// Shows a yes/no question built from two joined translated texts. Import runs only on Yes,
        /// and SyncItems runs afterwards whatever the answer.
        /// </summary>
        private void ExportButtonOnClicked(XDctrButtonWT button)
        {
            if (MessageDispatcher.Show(Language.Translate(44009) + Language.Translate(44010), Language.Translate(42323), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
            {
                DataContext.ImportOrders();
            }
            DataContext.SyncItems();
        }

        private void ExitButtonOnClicked(XDctrButtonWT button)
        {
            Close();
        }

        private void SpecificConfigButtonOnClicked(XDctrButtonWT button)
        {
            // When the shop client reports no configuration is needed, a click does nothing.
            // Otherwise the dialog is passed as the parent of the configuration window.
            if (DataContext.ShopClient.NeedsConfiguration)
            {
                DataContext.ShopClient.ShowConfiguration(this);
            }
        }

        private void GlobalConfigButtonOnClicked(XDctrButtonWT button)
        {
            DataContext.OpenGlobalSettings();
        }

        #endregion
    }
}
