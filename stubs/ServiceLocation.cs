/*
 * Stand-in for the CMS host's service container (EPiServer.ServiceLocation), which no registry
 * serves here. ServiceContainerInitialization registers the host's own services and every class
 * marked [ServiceConfiguration] in the scanned assemblies, which are built by their parameterless
 * constructor, once for a singleton.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web.Resources;
using EPiServer.Web.Routing;

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope
    {
        Transient,
        Singleton
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public Type ServiceType { get; set; }
        public ServiceInstanceScope Lifecycle { get; set; }
    }

    public class ServiceLocator
    {
        private readonly ConcurrentDictionary<Type, Func<object>> _factories = new ConcurrentDictionary<Type, Func<object>>();

        public static ServiceLocator Current { get; set; }

        public void Add(object instance, params Type[] serviceTypes)
        {
            foreach (var serviceType in serviceTypes)
            {
                _factories[serviceType] = () => instance;
            }
        }

        public void Add(Type serviceType, Type implementation, ServiceInstanceScope lifecycle)
        {
            // Implementations are built only through their parameterless constructor, with nothing
            // injected, whereas EPiServer's container fills constructor parameters from its
            // registrations.
            var singleton = new Lazy<object>(() => Activator.CreateInstance(implementation));
            _factories[serviceType] = lifecycle == ServiceInstanceScope.Singleton ? () => singleton.Value : (Func<object>)(() => Activator.CreateInstance(implementation));
        }

        public T GetInstance<T>()
        {
            if (!_factories.TryGetValue(typeof(T), out var factory))
            {
                // EPiServer's locator throws its ActivationException for an unregistered service
                // rather than InvalidOperationException.
                throw new InvalidOperationException($"No service is registered for {typeof(T).FullName}.");
            }
            return (T)factory();
        }
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(ServiceLocator services, IEnumerable<Type> types)
        {
            Services = services;
            Types = types;
        }

        public ServiceLocator Services { get; }

        public IEnumerable<Type> Types { get; }
    }

    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    [InitializableModule]
    public class ServiceContainerInitialization : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            var languages = new LanguageBranchRepository();
            var contentStore = new ContentStore(languages);
            var urlResolver = new UrlResolver(contentStore);
            context.Services.Add(languages, typeof(ILanguageBranchRepository), typeof(LanguageBranchRepository));
            context.Services.Add(contentStore, typeof(IContentLoader), typeof(IContentRepository), typeof(IContentEvents), typeof(ContentStore));
            context.Services.Add(urlResolver, typeof(UrlResolver));
            context.Services.Add(new ContentRouteHelper(urlResolver), typeof(IContentRouteHelper));
            context.Services.Add(new ClientResourceService(), typeof(IClientResourceService));
            foreach (var type in context.Types)
            {
                foreach (var configuration in type.GetCustomAttributes<ServiceConfigurationAttribute>())
                {
                    context.Services.Add(configuration.ServiceType ?? type, type, configuration.Lifecycle);
                }
            }
            ServiceLocator.Current = context.Services;
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
