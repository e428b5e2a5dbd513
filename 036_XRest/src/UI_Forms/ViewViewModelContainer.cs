using System;
using System.Linq;
using Autofac;
using RalnoRa.ViewModel;
using XRest.ViewModel;

namespace XRest.UI_Forms
{
    /// <summary>
    /// This classes utilizes an IOC container to provide a convention approach to
    /// registering View/ViewModel instances.
    /// </summary>
    public static class ViewViewModelContainer
    {
        private static IContainer _container;

        /// <summary>
        /// Registers every View in XRest.UI_Forms and every ViewModel in XRest.ViewModel and
        /// RalnoRa.ViewModel, choosing them by namespace prefix and name suffix.
        /// </summary>
        public static void Register()
        {
            // Register autofac container
            var builder = new ContainerBuilder();

            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // ExternallyOwned means the container will not dispose the windows it creates.
            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => t.Namespace != null && t.Namespace.StartsWith("XRest.UI_Forms") && t.Name.EndsWith("View"))
                   .ExternallyOwned();

            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => t.Namespace != null && t.Namespace.StartsWith("XRest.ViewModel") && t.Name.EndsWith("ViewModel"))
                   .ExternallyOwned();

            // The RalnoRa view models live in the assembly that holds Log.
            assembly = typeof(RalnoRa.Utils.Log).Assembly;

            builder.RegisterAssemblyTypes(assembly)
                   .Where(t => t.Namespace != null && t.Namespace.StartsWith("RalnoRa.ViewModel") && t.Name.EndsWith("ViewModel"))
                   .ExternallyOwned();


            // Initialize the container
            _container = builder.Build();
        }


        /// <summary>
        /// Register must run before this call, because the container is null until then.
        /// </summary>
        public static TWindow GetWindow<TWindow>()
        {
            return _container.Resolve<TWindow>();
        }
    }
}
