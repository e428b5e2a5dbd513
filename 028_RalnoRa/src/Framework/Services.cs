/*
 * Holds the application's provider registries in static fields, each created when the class is
 * first used and shared by every caller for the life of the process. Four are keyed by type: view
 * factories, presenters and CRM view model factories for view model types, and entity lookup
 * presenters for any type. Three are keyed by string: custom menu item, widget and wizard
 * factories.
 */
using RalnoRa.BL.Table;
using RalnoRa.Framework;
using RalnoRa.Entities.Def;
namespace RalnoRa.Framework
{
    /// <summary>
    /// Service Locator
    /// </summary>
    public static class Services
    {
        /// <summary>
        /// Registrations made through ViewFactoryService go into this single instance, which has no
        /// setter and cannot be replaced.
        /// </summary>
        private static ServiceManager<ViewFactory, ViewModelBase> _viewFactoryService = new ServiceManager<ViewFactory, ViewModelBase>();
        private static ServiceManager<PresenterBase, ViewModelBase> _presenters = new ServiceManager<PresenterBase, ViewModelBase>();
        /// <summary>
        /// With object as the key constraint, Register&lt;T1&gt; accepts any type here, not only
        /// view models.
        /// </summary>
        private static ServiceManager<PresenterBase, object> _entityLookupService = new ServiceManager<PresenterBase, object>();
        private static ServiceManager<CrmViewModelFactory, ViewModelBase> _crmViewService = new ServiceManager<CrmViewModelFactory, ViewModelBase>();
        private static ServiceManager<CustomMenuItemViewFactory> _customMenuItemService = new ServiceManager<CustomMenuItemViewFactory>();
        private static ServiceManager<WidgetFactory> _widgetService = new ServiceManager<WidgetFactory>();
        private static ServiceManager<WizardFactory> _wizardFactoryService = new ServiceManager<WizardFactory>();


        public static ServiceManager<PresenterBase, object> EntityLookupService
        {
            get
            {
                return _entityLookupService;
            }
        }


        public static ServiceManager<PresenterBase, ViewModelBase> Presenters
        {
            get
            {
                return _presenters;
            }
        }

        public static ServiceManager<ViewFactory, ViewModelBase> ViewFactoryService
        {
            get
            {
                return _viewFactoryService;
            }
        }

        public static ServiceManager<CrmViewModelFactory, ViewModelBase> CrmViewService
        {
            get
            {
                return _crmViewService;
            }
        }

        public static ServiceManager<CustomMenuItemViewFactory> CustomMenuItemService
        {
            get
            {
                return _customMenuItemService;
            }
            // The only replaceable registry; assigning a new manager drops, for later lookups
            // through this property, everything registered in the previous one.
            set
            {
                _customMenuItemService = value;
            }
        }

        public static ServiceManager<WidgetFactory> WidgetService
        {
            get
            {
                return _widgetService;
            }
        }

        public static ServiceManager<WizardFactory> WizardFactoryService
        {
            get
            {
                return _wizardFactoryService;
            }
        }



    }
}
