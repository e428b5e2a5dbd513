/*
 * Two registries that map a key to a service provider. The first is keyed by type, limited at
 * compile time to subtypes of T. It resolves a request by exact type, then by the types
 * GetParentTypes yields, then by a fallback provider, and it can also search from an entity type
 * back to a registered type whose base class is generic over it. The second is keyed by string and
 * has no fallback. Both keep the first provider registered under a key.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using System.Linq;

using System.Reflection;


namespace RalnoRa.Framework
{
    public class ServiceManager<SP, T> where SP : class
    {
        public Dictionary<Type, SP> ServiceProviders
        {
            get
            {
                return _serviceProviders;
            }
        }
        /// <summary>
        /// Returned by GetService(Type) when neither the type nor any parent type is registered;
        /// null until set.
        /// </summary>
        public SP GenericServiceProvider
        {
            get
            {
                return _genericServiceProvider;
            }
            set//for load
            {
                _genericServiceProvider = value;
            }
        }

        /// <summary>
        /// Define a service provider for all views for a ViewModel 
        /// (if an specific service provider for a concrete type is already registerd, 
        /// this service provider won't be used)
        /// </summary>
        /// <param name="serviceProvider"></param>
        public void Register<T1>(SP serviceProvider) where T1 : T
        {
            try
            {
                // Dictionary.Add throws on a key that is already present and the exception is
                // discarded, so a second registration for the same type is ignored and the first
                // provider stays.
                _serviceProviders.Add(typeof(T1), serviceProvider);
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Unregister a service provider (any viewmodel that uses it will start using the default repository)
        /// </summary>
        public void Unregister<T1>() where T1 : T
        {
            try
            {
                _serviceProviders.Remove(typeof(T1));
            }
            catch (System.Exception)
            {

            }
        }
        /// <summary>
        /// Removes by each instance's runtime type, not by the declared T, so passing an object of
        /// a subclass removes the subclass's registration.
        /// </summary>
        public void Unregister(params T[] types)
        {
            foreach (T type in types)
            {
                try
                {
                    _serviceProviders.Remove(type.GetType());
                }
                catch (System.Exception)
                {

                }
            }
        }

        /// <summary>
        /// Get an entity repository: Special repository (is defined) if not, default.
        /// </summary>
        /// <returns></returns>
        public SP GetService<T1>() where T1 : T
        {
            Type nt = typeof(T1);
            return GetService(nt);
        }

        public SP GetService(Type serviceBase)
        {
            try
            {
                // The indexer's missing-key exception drives the fallback; parent types are tried
                // in the order GetParentTypes returns them, and the first registered one wins.
                return _serviceProviders[serviceBase];
            }
            catch (System.Exception)
            {
                var parentTypes = serviceBase.GetParentTypes();
                foreach (var type in parentTypes)
                {
                    if (_serviceProviders.ContainsKey(type)) return _serviceProviders[type];
                }
                return _genericServiceProvider;
            }
        }


        public SP GetServiceFromEntity(Type entityType, out Type serviceBase)
        {
            serviceBase = null;
            try
            {
                // Only non-generic entity types are searched; a generic entityType gives
                // default(SP) with serviceBase left null.
                if (!entityType.IsGenericType) //Generics have their type from BL insted of Entity.EntityType
                {
                    foreach (Type t in _serviceProviders.Keys)
                    {
                        // Matches a key whose direct base class has entityType among its generic
                        // arguments; for example, a key deriving from Repo<Customer> matches
                        // Customer. Keys are visited in dictionary order and the first match is
                        // returned, and a key whose BaseType is null throws, which the catch turns
                        // into default(SP).
                        Type[] gennericArguments = t.BaseType.GetGenericArguments();
                        foreach (Type genType in gennericArguments)
                        {
                            if (genType == entityType)
                            {
                                serviceBase = t;
                                return _serviceProviders[t];
                            }
                        }
                    }
                }
                return default(SP);
            }
            catch
            {
                return default(SP);
            }


        }

        #region IServiceManager Members

        #region Privates
        //the default service provider
        private SP _genericServiceProvider;

        private Dictionary<Type, SP> _serviceProviders = new Dictionary<Type, SP>();

        #endregion
        #endregion



    }
    public class ServiceManager<SP>
    {
        private Dictionary<string, SP> _serviceProviders = new Dictionary<string, SP>();
        public ServiceManager() { }

        public void Register(string key, SP serviceProvider)
        {
            try
            {
                // Duplicate keys are ignored, keeping the first provider.
                _serviceProviders.Add(key, serviceProvider);
            }
            catch (System.Exception)
            {

            }
        }

        public SP GetService(string serviceBase)
        {
            // An unknown key gives default(SP), which is null for reference types, rather than an
            // exception.
            if (_serviceProviders.ContainsKey(serviceBase)) return _serviceProviders[serviceBase];
            else
                return default(SP);
        }
        public List<string> GetServiceKeys()
        {
            return _serviceProviders.Keys.ToList();
        }
    }
}
