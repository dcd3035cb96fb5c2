/*
 * Keeps one object per service type in a dictionary guarded by a single lock. Register adds,
 * replaces or removes an entry, and TryResolve and Resolve look one up by type argument. A second
 * Register for the same type replaces the first.
 */
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager
{
    // The service locator: start-up (ServiceInitializer) registers one implementation per service interface,
    // the static classes of namespace Daldevel.RemoteDesktopManager.Kernel resolve them.
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        private static readonly object sync = new object();

        public static void Register(Type serviceType, object service)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException(nameof(serviceType));
            }

            // This check runs before the lock and guarantees that an object stored under a type
            // implements it. The cast in TryResolve therefore cannot fail.
            if (service != null && !serviceType.IsInstanceOfType(service))
            {
                throw new ArgumentException($"{service.GetType().FullName} does not implement {serviceType.FullName}.", nameof(service));
            }

            lock (sync)
            {
                // Null means unregister. The dictionary never holds null, so a null from
                // TryResolve always means nothing is registered.
                if (service == null)
                {
                    services.Remove(serviceType);
                }
                else
                {
                    services[serviceType] = service;
                }
            }
        }

        public static T TryResolve<T>() where T : class
        {
            // The lock covers only the lookup. The returned service is then used outside it by any
            // number of threads.
            lock (sync)
            {
                return services.TryGetValue(typeof(T), out object service) ? (T)service : null;
            }
        }

        public static T Resolve<T>() where T : class
        {
            // For example, after Register(typeof(IFileService), null), FileService.Instance throws
            // InvalidOperationException naming
            // Daldevel.RemoteDesktopManager.Services.IFileService.
            return TryResolve<T>() ?? throw new InvalidOperationException($"No service is registered for {typeof(T).FullName}.");
        }
    }
}
