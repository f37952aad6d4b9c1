/*
 * Stand-in for the CMS host's initialization engine (EPiServer.Framework), which no registry serves
 * here. It finds the [InitializableModule] classes in the assemblies that use the host, orders them
 * by [ModuleDependency], lets the configurable ones fill the service container, initializes them
 * all and then raises InitComplete. The host runs it at application pre-start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    public class InitializationEngine
    {
        private readonly List<Type> _types;

        public InitializationEngine(IEnumerable<Assembly> assemblies)
        {
            var host = typeof(InitializationEngine).Assembly;
            _types = assemblies.Where(a => a == host || a.GetReferencedAssemblies().Any(r => r.Name == host.GetName().Name))
                .Distinct().SelectMany(a => a.GetTypes()).ToList();
        }

        public event EventHandler InitComplete;

        /// <summary>
        /// This engine only initializes. Nothing here ever calls Uninitialize on the modules, which
        /// EPiServer's engine does when the application shuts down.
        /// </summary>
        public void Initialize()
        {
            var order = new List<Type>();
            foreach (var type in _types.Where(t => t.IsDefined(typeof(InitializableModuleAttribute))))
            {
                AddWithDependencies(type, order);
            }
            var modules = order.Select(t => (IInitializableModule)Activator.CreateInstance(t)).ToList();
            var context = new ServiceConfigurationContext(new ServiceLocator(), _types);
            foreach (var module in modules.OfType<IConfigurableModule>())
            {
                module.ConfigureContainer(context);
            }
            foreach (var module in modules)
            {
                module.Initialize(this);
            }
            InitComplete?.Invoke(this, EventArgs.Empty);
        }

        private static void AddWithDependencies(Type type, List<Type> order)
        {
            if (order.Contains(type))
            {
                return;
            }
            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(d => d.Dependencies))
            {
                AddWithDependencies(dependency, order);
            }
            order.Add(type);
        }
    }
}
