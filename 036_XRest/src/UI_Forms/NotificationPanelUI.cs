/*
 * Shows an exit-only form listing the view model's notifications in a grid with title, description
 * and time-since columns, plus a Done button. Done removes the selected row from the grid and
 * dismisses that notification; with nothing selected it does nothing.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget;
using XRest.ViewModel;

namespace XRest.UI_Forms
{
    public class NotificationPanelUI : CommonFormUI
    {
        private readonly XDctrGridView<BaseNotification> _notificationGrid;

        public NotificationPanelUI(Gtk.Window parentForm, NotificationClientViewModel viewModel)
            : base(parentForm, 1024, 768, "NotificationPanelUI", Language.Translate(LanguageIndex.Notifications))
        {
            // Initialize runs before Content and FormHBoxButtons are used below to place the grid
            // and the button.
            Initialize(FormType.ExitOnlyForm, true);

            var propertiesGrid =
                new System.Collections.Generic.List<XDctrGridViewColumn.Settings>(3)
                {
                    new XDctrGridViewColumn.Settings("Title", null, null)
                    {
                        Caption = Language.Translate(LanguageIndex.Title),
                        MaxWidth = 180,
                    },
                    new XDctrGridViewColumn.Settings("Description", null, null)
                    {
                        Caption = Language.Translate(LanguageIndex.DESCRIPTION), FixedWidth = 700,
                    },
                    new XDctrGridViewColumn.Settings("TimeSinceString", null, null)
                    {
                        Caption = Language.Translate(LanguageIndex.TIME), FixedWidth = 100,
                        HorizontalAlignment = XDctrGridViewColumn.HAlignment.right
                    },
                };

            // The grid takes its rows from viewModel.Notifications, and each column reads the
            // property named in its settings.
            _notificationGrid = GetNewGridView(viewModel.Notifications, propertiesGrid);

            Content.PackStart(_notificationGrid);

            var dismissNotificationButton = GetNewButton(Language.Translate(LanguageIndex.DONE), width: 120);
            dismissNotificationButton.ButtonClicked += OnDismissNotificationButtonClicked;

            FormHBoxButtons.PackStart(dismissNotificationButton, false, false, 10);
        }

        private void OnDismissNotificationButtonClicked(object sender, System.EventArgs args)
        {
            BaseNotification notification = _notificationGrid.SelectedItem;

            if (notification != null)
            {
                // The row leaves the grid first, then Dismiss is called on the notification object
                // kept from the selection.
                _notificationGrid.RemoveSelectedRow();
                notification.Dismiss();
            }
        }
    }
}
