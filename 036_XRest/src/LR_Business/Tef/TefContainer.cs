/*
 * Builds an Autofac container for the TEF payment services and hands out child scopes from it.
 * Register does nothing when no TEF is active or when a container already exists. Otherwise it
 * registers the TEF client factory, the pending-transaction manager, the transaction processor and
 * TefTransactionManager, then builds the container once. GetNewScope returns null until Register
 * has built the container, so Register must run before any scope is requested.
 */
using Autofac;
using System;
using RalnoRa.Data;
using RalnoRa.Business.Brazil.Tef;
using RalnoRa.PosDevices.Brazil.Tef;
using RalnoRa.Business;
using RalnoRa.Framework;
using RalnoRa.PosDevices;
using RalnoRa.Entities.Brazil.Tef;
using RalnoRa.Entities.Brazil.TEF.TefGeneric;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business.Brazil.NFe.Base.Enum;
namespace XRest.LR_Business.Tef
{
    public static class TefContainer
    {
        private static IContainer _container;

        public static void Register()
        {
            if (!TefUtils.AnyTefActive)
            {
                return;
            }

            if (_container != null)
            {
                return;
            }

            var builder = new ContainerBuilder();

            // The client type is read from the current TEF config when the client is resolved, not
            // at registration. The command processor is resolved as optional, so a scope that
            // registers none passes null to the factory.
            builder.Register((c) => {
                var dbContext = c.Resolve<DbUniversal>();
                var commandProcessor = c.ResolveOptional<ITefCommandProcessor>();
                return TefClientFactory.Create(TefUtils.GetCurrentTefConfig(dbContext).ClientType, dbContext, commandProcessor);
            }).As<ITefClient>().InstancePerLifetimeScope();

            builder.RegisterType<PendingTefTransactionManager>().As<IPendingTefTransactionManager>().InstancePerLifetimeScope();
            builder.RegisterType<TefTransactionProcessor>().As<ITefTransactionProcessor>().InstancePerLifetimeScope();
            builder.RegisterType<TefTransactionManager>();

            _container = builder.Build();
        }

        public static ILifetimeScope GetNewScope(Action<Autofac.ContainerBuilder> configurationAction)
        {
            return _container?.BeginLifetimeScope(configurationAction);
        }
    }
}
