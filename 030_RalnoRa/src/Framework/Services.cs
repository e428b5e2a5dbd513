/*
 * Holds the program-wide registries of factories and presenters as static ServiceManager
 * instances, one for each kind of service, and exposes each through a static property. Views, view
 * models, CRM views, presenters, entity lookups, menu items, widgets, wizards, dialogs, search and
 * notification cards and cloud dashboard parts each get a separate registry. Some registries pair
 * the service type with a second type such as ViewModelBase, object or BaseNotification; the
 * others take only the service type. Static field initializers build them all on the first use of
 * Services, and apart from the custom menu registry none is ever replaced.
 */
using RalnoRa.Framework.Charts;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    public static class Services
    {
            /// <summary>
            /// Every field is assigned once here, and the only later assignment anywhere in this
            /// class is through the CustomMenuItemService setter.
            /// </summary>
            private static ServiceManager<ViewFactory, ViewModelBase> _viewFactoryService = new ServiceManager<ViewFactory, ViewModelBase>();
            private static ServiceManager<PresenterBase, ViewModelBase> _presenters = new ServiceManager<PresenterBase, ViewModelBase>();
            /// <summary>
            /// This shares PresenterBase as its service type with _presenters but pairs it with
            /// object instead of ViewModelBase, so entity lookups and view-model presenters are
            /// registered in separate instances and never see each other's entries.
            /// </summary>
            private static ServiceManager<PresenterBase, object> _entityLookupService = new ServiceManager<PresenterBase, object>();
            private static ServiceManager<CrmViewModelFactory, ViewModelBase> _crmViewService = new ServiceManager<CrmViewModelFactory, ViewModelBase>();
            /// <summary>
            /// The single-type ServiceManager form is used for five registries: custom menu items,
            /// widgets, wizards, generic dialogs and the cloud dashboard.
            /// </summary>
            private static ServiceManager<CustomMenuItemViewFactory> _customMenuItemService = new ServiceManager<CustomMenuItemViewFactory>();
            private static ServiceManager<WidgetFactory> _widgetService = new ServiceManager<WidgetFactory>();
            private static ServiceManager<WizardFactory> _wizardFactoryService = new ServiceManager<WizardFactory>();
            private static ServiceManager<DialogFactory> _genericDialogFactoryService = new ServiceManager<DialogFactory>();
            private static ServiceManager<SearchItemCardFactory, object> _searchItemCardFactoryService = new ServiceManager<SearchItemCardFactory, object>();
            private static ServiceManager<NotificationCardFactory, RalnoRa.Entities.BaseNotification> _notificationCardFactoryService = new ServiceManager<NotificationCardFactory, RalnoRa.Entities.BaseNotification>();
            private static ServiceManager<RalnoRa.GC.Widgets.ICloudDashboardService> _cloudDashboardService = new ServiceManager<RalnoRa.GC.Widgets.ICloudDashboardService>();
            private static ServiceManager<RalnoRa.GC.Widgets.ICloudWidgetFactory, object> _cloudWidgetService = new ServiceManager<RalnoRa.GC.Widgets.ICloudWidgetFactory, object>();

        #region Properties
        /// <summary>
        /// Each getter returns the same stored instance on every call, so callers register into and
        /// read from that one shared registry.
        /// </summary>
        public static ServiceManager<PresenterBase, object> EntityLookupService
        {
            get
            {
                return _entityLookupService;
            }
        }

        public static ServiceManager<PresenterBase, ViewModelBase> Presenters
        {
            get { return _presenters; }
        }

        public static ServiceManager<ViewFactory, ViewModelBase> ViewFactoryService
        {
            get { return _viewFactoryService; }
        }

        public static ServiceManager<CrmViewModelFactory, ViewModelBase> CrmViewService
        {
            get { return _crmViewService; }
        }

        /// <summary>
        /// This is the only registry with a setter. Assigning it swaps the whole registry, so
        /// anything registered in the old instance can no longer be reached through Services, and
        /// assigning null makes later reads return null.
        /// </summary>
        public static ServiceManager<CustomMenuItemViewFactory> CustomMenuItemService
        {
            get
            {
                return _customMenuItemService;
            }
            set
            {
                _customMenuItemService = value;
            }
        }

        public static ServiceManager<WidgetFactory> WidgetService
        {
            get { return _widgetService; }
        }

        public static ServiceManager<WizardFactory> WizardFactoryService
        {
            get { return _wizardFactoryService; }
        }

        /// <summary>The dialogs the core opens by name.</summary>
        public static ServiceManager<DialogFactory> GenericDialogFactoryService
        {
            get { return _genericDialogFactoryService; }
        }

        /// <summary>The cards of the main search box, by the type of the result.</summary>
        public static ServiceManager<SearchItemCardFactory, object> SearchItemCardFactoryService
        {
            get { return _searchItemCardFactoryService; }
        }

        /// <summary>The cards of the notifications, by the notification's type.</summary>
        public static ServiceManager<NotificationCardFactory, RalnoRa.Entities.BaseNotification> NotificationCardFactoryService
        {
            get { return _notificationCardFactoryService; }
        }

        /// <summary>
        /// The cloud dashboard and cloud widget registries use types from RalnoRa.GC.Widgets,
        /// written with their full names instead of an import.
        /// </summary>
        public static ServiceManager<RalnoRa.GC.Widgets.ICloudDashboardService> CloudDashboardService
        {
            get { return _cloudDashboardService; }
        }

        /// <summary>The kinds of cloud dashboard widgets, by the type each shows (its report).</summary>
        public static ServiceManager<RalnoRa.GC.Widgets.ICloudWidgetFactory, object> CloudWidgetService
        {
            get { return _cloudWidgetService; }
        }
        #endregion
    }
}
