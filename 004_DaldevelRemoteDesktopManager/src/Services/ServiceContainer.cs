using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>
    /// The application-wide service registry: one instance per key type, registered at startup
    /// (ServiceInitializer, ServiceMediator) and looked up by that type.
    /// </summary>
    public static class ServiceContainer
    {
        private static readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Registers the instance under the given type; a later registration of the same type
        /// replaces the earlier one.
        /// </summary>
        public static void Register(Type serviceType, object service)
        {
            lock (services)
            {
                services[serviceType] = service;
            }
        }

        /// <summary>
        /// Returns the instance registered under T, or null when none is registered.
        /// </summary>
        public static T Resolve<T>()
        {
            lock (services)
            {
                return services.TryGetValue(typeof(T), out object service) ? (T)service : default(T);
            }
        }
    }
}
