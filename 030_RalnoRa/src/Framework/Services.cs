using RalnoRa.Framework.Charts;
using RalnoRa.Utils;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Static registry of the application's service managers; each field is created once in its
    /// initializer and lives for the whole process.
    /// </summary>
    public static class Services
    {
            /// <summary>
            /// View factories, presenters and CRM view factories are keyed against a view model
            /// type; lookups are keyed against any object.
            /// </summary>
            private static ServiceManager<ViewFactory, ViewModelBase> _viewFactoryService = new ServiceManager<ViewFactory, ViewModelBase>();
            private static ServiceManager<PresenterBase, ViewModelBase> _presenters = new ServiceManager<PresenterBase, ViewModelBase>();
            private static ServiceManager<PresenterBase, object> _entityLookupService = new ServiceManager<PresenterBase, object>();
            private static ServiceManager<CrmViewModelFactory, ViewModelBase> _crmViewService = new ServiceManager<CrmViewModelFactory, ViewModelBase>();
            private static ServiceManager<CustomMenuItemViewFactory> _customMenuItemService = new ServiceManager<CustomMenuItemViewFactory>();
            private static ServiceManager<WidgetFactory> _widgetService = new ServiceManager<WidgetFactory>();
            private static ServiceManager<WizardFactory> _wizardFactoryService = new ServiceManager<WizardFactory>();

        #region Properties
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
        /// Only this manager has a setter, so it is the one registry that can be swapped wholesale
        /// at runtime; callers holding the old instance keep seeing it.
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
        #endregion
    }
}
