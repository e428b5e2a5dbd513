/*
 * Builds an Autofac container from the types in this assembly's Steps namespace, registering each
 * as IInvoiceStep under its class name. Steps are then resolved by that name inside new lifetime
 * scopes. Register must run before GetNewScope, because until then the container field is null.
 */
using Autofac;
using System.Reflection;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoicingSteps
    {
        private static ContainerBuilder _containerBuilder;
        private static IContainer _invoicingEngineContainer;

        public static void Register()
        {
            _containerBuilder = new ContainerBuilder();

            // The terminal configuration is loaded only when it is still unset, so repeated
            // Register calls keep the existing configuration.
            if (IniFile.TerminalConfiguration == null)
            {
                IniFile.TerminalConfiguration = new TerminalProvider().Get(IniFile.Terminal);
            }

            var assembly = Assembly.GetExecutingAssembly();

            _containerBuilder.RegisterAssemblyTypes(assembly)
                .Where(t => t.Namespace == "XRest.LR_Business.InvoiceGeneration.Steps")
                .Named(t => t.Name, typeof(IInvoiceStep));

            _invoicingEngineContainer = _containerBuilder.Build();
        }

        public static ILifetimeScope GetNewScope()
        {
            var result = _invoicingEngineContainer.BeginLifetimeScope();
            return result;
        }

        public static IInvoiceStep GetNamedStep(ILifetimeScope scope, string name)
        {
            // Names are expected to match the typeof(TStep).Name strings recorded by
            // InvoicingFlow; Autofac throws if no step is registered under the name.
            return scope.ResolveNamed<IInvoiceStep>(name);
        }
    }
}
